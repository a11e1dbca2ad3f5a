/*
 * Builds an absolute, position-indexed XPath for an XmlElement by walking up from it through its
 * element ancestors, e.g. /devices[1]/device[2]/camera[1].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService
{
    public static class XPath
    {
        /// <summary>
        /// Throws ArgumentNullException for null. The walk stops at the first parent that is not an
        /// XmlElement, such as the document.
        /// </summary>
        public static string GetAbsoluteXPath(this XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Func<XmlElement, string> relativeXPathFunc =
                e =>
                {
                    // The index is the 1-based position among siblings with the same local name
                    // and namespace. An element with no parent gets -1 and no brackets. A root
                    // element has the document as its parent, so it gets [1].
                    int index = e.ParentNode == null ? -1 : 0;

                    if (e.ParentNode != null)
                    {
                        foreach (var sibling in e.ParentNode.ChildNodes.OfType<XmlElement>()
                                     .Where(s => s.LocalName == e.LocalName && s.NamespaceURI == e.NamespaceURI))
                        {
                            ++index;
                            if (sibling == e)
                            {
                                break;
                            }
                        }
                    }

                    string name = e.LocalName;

                    return index == -1 ? "/" + name : string.Format("/{0}[{1}]", name, index.ToString());
                };

            var            relativeXPaths = new List<string>();
            XmlElement     current = element;
            do
            {
                relativeXPaths.Add(relativeXPathFunc(current));
                current = current.ParentNode as XmlElement;
            }
            while (current != null);

            // Segments were gathered from the element upward, so they are reversed to read from
            // the root down.
            relativeXPaths.Reverse();

            return String.Concat(relativeXPaths.ToArray());
        }
    }
}
