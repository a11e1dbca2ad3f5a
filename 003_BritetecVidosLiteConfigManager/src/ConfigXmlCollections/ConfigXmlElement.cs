/*
 * Builds element nodes of the configuration tree, mostly from XML. The XML constructor turns the
 * tag name into a control attribute unless the tag is the generic element. It copies every XML
 * attribute into the attribute map, sets ID and CID from id and cid, and derives a CID when none
 * is given. Child nodes then supply a label, C# source handed to the collection's ParseCsSrc, or
 * further attributes. Plain text content becomes the label. The copy constructors pass straight
 * through to ConfigXmlNode.
 */
using System.Xml;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlElement : ConfigXmlNode
    {
        /// <summary>
        /// Counter shared by all instances for generated IDs; it is increased before use, so the
        /// first generated ID is _id#1.
        /// </summary>
        private static int dummyId;

        /// <summary>
        /// sourceNode is not read; the element starts empty.
        /// </summary>
        public ConfigXmlElement(XmlNode sourceNode = null) : base((XmlNode)null)
        {
        }

        public ConfigXmlElement(string absoluteCID, ConfigXmlPage page, string control)
                : base((XmlNode)null)
        {
            AbsoluteCID = absoluteCID;
            Page = page;
            SetAttribute("control", control);
        }

        public ConfigXmlElement(ConfigXmlElement configXmlElement)
            : this(configXmlElement, false, null)
        {
        }

        public ConfigXmlElement(ConfigXmlElement configXmlElement, bool copyChildNodes, Func<string, string, string> attrResolver = null)
                               : base(configXmlElement, copyChildNodes, attrResolver)
        {
        }

        public ConfigXmlElement(XmlNode node, ConfigXmlPage page, ConfigXmlCollection collection)
                : base((XmlNode)null)
        {
            // Any tag other than element names the control, e.g. <textbox> gives control=textbox.
            if (node.Name != "element")
            {
                SetAttribute("control", node.Name);
            }
            if (page != null)
            {
                Page = page;
            }
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    // id and cid are also stored as attributes by the SetAttribute call below, not
                    // only in the fields.
                    if (attribute.Name == "id")
                    {
                        ID = attribute.Value;
                    }
                    else if (attribute.Name == "cid")
                    {
                        CID = attribute.Value;
                    }
                    SetAttribute(attribute.Name, attribute.Value);
                }
            }
            // Derives a CID when the XML gives none. With no id either, a generated ID such as
            // _id#1 is used. An id of cm:a:b yields CID b, the text after the last colon. Any
            // other id becomes the CID unchanged. The derived CID is also stored as an attribute.
            if (string.IsNullOrEmpty(CID))
            {
                if (string.IsNullOrEmpty(ID))
                {
                    dummyId++;
                    ID = "_id#" + dummyId;
                }
                string cid = ID;
                if (ID.StartsWith("cm:"))
                {
                    cid = ID.Substring(ID.LastIndexOf(':') + 1);
                }
                CID = cid;
                SetAttribute("cid", cid);
            }
            if (node.HasChildNodes)
            {
                bool hasLabel = false;
                // label and cssrc children are handled and then skipped by continue. Other
                // children whose name starts with a letter become attributes holding their inner
                // XML. This drops text, CDATA and comment nodes, whose names start with #.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    switch (node.ChildNodes[i].Name)
                    {
                        case "label":
                            Label = node.ChildNodes[i].InnerText;
                            hasLabel = true;
                            continue;
                        case "cssrc":
                            collection.ParseCsSrc(node.ChildNodes[i].InnerText, this);
                            continue;
                    }
                    if (node.ChildNodes[i].Name.Length > 0 && char.IsLetter(node.ChildNodes[i].Name.First()))
                    {
                        SetAttribute(node.ChildNodes[i].Name, node.ChildNodes[i].InnerXml);
                    }
                }
                // Falls back to the whole inner text as label only when no label child was seen,
                // the ConfigXmlCsSrc dictionary is still null and the first child is text or
                // CDATA, e.g. <button id="ok">OK</button> gets label OK.
                if (!hasLabel && base.ConfigXmlCsSrc == null && node.HasChildNodes && (node.FirstChild.NodeType == XmlNodeType.Text || node.FirstChild.NodeType == XmlNodeType.CDATA))
                {
                    Label = node.InnerText;
                }
            }
            else
            {
                // A node without children has empty inner text, so the label becomes an empty
                // string.
                Label = node.InnerText;
            }
        }
    }
}
