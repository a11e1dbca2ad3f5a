/*
 * Shorthand accessors that read fixed attributes of an XmlElement, plus a helper that thins a list
 * of elements so that each id and inner-text pair appears once.
 */
using System.Xml;


using System;
using System.Collections.Generic;
using System.Linq;


namespace Britetec.VidosLite.ConfigManager.VDN_Files.Util
{
    #region XMLElement extensions
    internal static class XMLElementExt
    {
        /// <summary>
        /// GetAttribute returns an empty string when the attribute is absent, so these accessors
        /// yield "" rather than null.
        /// </summary>
        public static string ID( this XmlElement element )
        {
            return element.GetAttribute("id");
        }

        public static string CID(this XmlElement element)
        {
            return element.GetAttribute("cid");
        }

        public static string Path(this XmlElement element)
        {
            return element.GetAttribute("path");
        }

        public static string TranslationStatus(this XmlElement element)
        {
            return element.GetAttribute("trans");
        }

        public static string Translation(this XmlElement element)
        {
            return element.GetAttribute("translation");
        }

        public static string Param(this XmlElement element)
        {
            return element.GetAttribute("param");
        }

        public static string Context(this XmlElement element)
        {
            return element.GetAttribute("context");
        }

        public static string EntryStatus(this XmlElement element)
        {
            return element.GetAttribute("state");
        }

        public static void RemoveDuplicates( this List<XmlElement> list )
        {
            List<XmlElement> foundElements = new List<XmlElement>();
            List<XmlElement> toRemove = new List<XmlElement>();

            foreach( XmlElement e1 in list )
            {
                // Each element is counted against the whole list, so the pass is quadratic in list
                // length. Elements with no twin are never touched.
                if( list.Count( i => i.ID() == e1.ID() && i.InnerText == e1.InnerText ) > 1 )
                {
                    // The first occurrence in list order is kept, and every later one is queued
                    // for removal.
                    if( foundElements.Count( i => i.ID() == e1.ID() && i.InnerText == e1.InnerText ) == 0 )
                    {
                        foundElements.Add( e1 );
                    }
                    else
                    {
                        toRemove.Add( e1 );
                    }
                }
            }

            // Removal happens after the scan because changing a List<T> while a foreach runs over
            // it throws.
            foreach( XmlElement e in toRemove )
            {
                list.Remove( e );
            }
        }
    }

    #endregion
}
