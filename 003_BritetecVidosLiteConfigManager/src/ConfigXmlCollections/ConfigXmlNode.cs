/*
 * Base node of the configuration tree, shared by elements and groups: identifiers, a label, a
 * parent link, an attribute map, child nodes and a per-method dictionary of C# source.
 * SetAbsoluteCid resolves a node's CID against its parent's absolute CID in a path-like way. The
 * copy constructor deep-copies children, attributes and source entries. It can optionally rewrite
 * every attribute value and both CIDs through a resolver. The parent link and the label carry over
 * as they are. Page walks up to the root and returns a page only when the root is a group.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.DynLayout;



namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlNode
    {
        public string ID;

        /// <summary>
        /// Relative to the parent, or absolute when it starts with '/'; SetAbsoluteCid turns it
        /// into AbsoluteCID.
        /// </summary>
        public string CID;

        /// <summary>
        /// Full path-like identifier, set by SetAbsoluteCid or copied; the Find methods in
        /// ConfigXmlTools match nodes on it.
        /// </summary>
        public string AbsoluteCID;

        public string Label;

        /// <summary>
        /// A copy keeps the same Parent reference as its source, not a copied parent.
        /// </summary>
        public ConfigXmlNode Parent;

        private AttributesClass m_attributes = new AttributesClass();

        /// <summary>
        /// Read-only view of the private map; writes go through SetAttribute.
        /// </summary>
        public IAttributesGetter Attributes => m_attributes;

        public List<ConfigXmlNode> ConfigXmlChildNodes = new List<ConfigXmlNode>();

        /// <summary>
        /// Stays null until C# source is attached; a copy allocates a new dictionary only when its
        /// source has one.
        /// </summary>
        public Dictionary<Methods, ConfigXmlCsSrc> ConfigXmlCsSrc;

        /// <summary>
        /// Resolution order: an empty CID keeps the parent's path, and a CID starting with '/' is
        /// taken as absolute. If the parent path holds '/.' past its first character, the CID
        /// replaces everything after that slash, e.g. /a/.tab with b gives /a/b. Leading '../'
        /// segments each climb one level. Otherwise the CID is appended after a slash.
        /// parentAbsoluteCID must not be null when the CID is relative.
        /// </summary>
        public void SetAbsoluteCid(string parentAbsoluteCID)
        {
            AbsoluteCID = parentAbsoluteCID;
            if (string.IsNullOrEmpty(CID))
            {
                return;
            }
            if (CID[0] == '/')
            {
                AbsoluteCID = CID;
                return;
            }
            int dotIndex = AbsoluteCID.IndexOf("/.");
            if (dotIndex > 0)
            {
                AbsoluteCID = AbsoluteCID.Substring(0, dotIndex + 1) + CID;
                return;
            }
            int parentEnd = AbsoluteCID.Length;
            int index;
            // With parent "/a/b/c" and CID "../../d", index ends at 6, parentEnd points at "/b", and
            // the result is "/a/d".
            for (index = 0; CID.IndexOf("../", index) == index; index += 3)
            {
                // Climbing past the root sets parentEnd to -1.
                parentEnd = parentEnd > 0 ? AbsoluteCID.LastIndexOf("/", parentEnd - 1) : -1;
            }
            // If parentEnd is -1, the code falls through and appends the whole CID with its '../'
            // parts, e.g. parent /a with ../../d gives /a/../../d. Parent /a with ../d gives /d.
            if (index > 0 && parentEnd >= 0)
            {
                AbsoluteCID = AbsoluteCID.Substring(0, parentEnd) + "/" + CID.Substring(index);
                return;
            }
            // Plain relative case, e.g. parent /a with CID b gives /a/b.
            AbsoluteCID += "/";
            AbsoluteCID += CID;
        }

        public void SetAttribute(string key, string value)
        {
            m_attributes[key] = value;
        }

        public bool TryGetAttribute(string key, out string value)
        {
            return m_attributes.TryGetValue(key, out value);
        }

        /// <summary>
        /// Climbs Parent links to the root and returns a page only when that root is a
        /// ConfigXmlGroup, so nodes under a root element get null. The setter ignores the value;
        /// ConfigXmlGroup overrides the property to store one.
        /// </summary>
        public virtual ConfigXmlPage Page
        {
            get
            {
                for (ConfigXmlNode configXmlNode = this; configXmlNode != null; configXmlNode = configXmlNode.Parent)
                {
                    if (configXmlNode.Parent == null && configXmlNode is ConfigXmlGroup)
                    {
                        return (configXmlNode as ConfigXmlGroup).Page;
                    }
                }
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// sourceNode is not read; the node starts with an empty attribute map and child list.
        /// </summary>
        public ConfigXmlNode(XmlNode sourceNode = null) { }

        /// <summary>
        /// The overloads are picked by static type, so the copy loop creates a copy of the matching
        /// subclass.
        /// </summary>
        public static ConfigXmlNode Construct(ConfigXmlElement toBeCopied, bool copyChild, Func<string, string, string> attrResolver = null) { return new ConfigXmlElement(toBeCopied, copyChild, attrResolver); }

        public static ConfigXmlNode Construct(ConfigXmlGroup toBeCopied, bool copyChild, Func<string, string, string> attrResolver = null) { return new ConfigXmlGroup(toBeCopied, copyChild, attrResolver); }

        public ConfigXmlNode(ConfigXmlNode configXmlNode, bool copyChildNodes, Func<string, string, string> attrResolver = null)
        {
            // A null source leaves every member at its default.
            if (configXmlNode == null)
            {
                return;
            }
            if (copyChildNodes && configXmlNode.ConfigXmlChildNodes != null)
            {
                // Children are copied recursively, with their own children and the same resolver.
                // Children that are neither elements nor groups are dropped.
                ConfigXmlChildNodes = new List<ConfigXmlNode>();
                foreach (ConfigXmlNode xmlChildNode in configXmlNode.ConfigXmlChildNodes)
                {
                    ConfigXmlNode cxn = null;
                    if (xmlChildNode is ConfigXmlElement) { cxn = ConfigXmlNode.Construct(xmlChildNode as ConfigXmlElement, true, attrResolver); }
                    if (xmlChildNode is ConfigXmlGroup) { cxn = ConfigXmlNode.Construct(xmlChildNode as ConfigXmlGroup, true, attrResolver); }
                    if (cxn != null) { ConfigXmlChildNodes.Add(cxn); }
                }
            }
            // With a resolver, each attribute value passes through it together with its key, e.g.
            // (k, v) => v.Replace("$n", "2") rewrites every value containing $n.
            if (attrResolver != null)
            {
                m_attributes = new AttributesClass();
                foreach (KeyValuePair<string, string> attribute in configXmlNode.Attributes)
                {
                    m_attributes.Add(attribute.Key, attrResolver(attribute.Key, attribute.Value));
                }
            }
            else
            {
                m_attributes = new AttributesClass(configXmlNode.m_attributes);
            }
            // Each entry becomes a new ConfigXmlCsSrc, so edits to the copy's entries leave the
            // source's entries untouched.
            if (configXmlNode.ConfigXmlCsSrc != null)
            {
                ConfigXmlCsSrc = new Dictionary<Methods, ConfigXmlCsSrc>();
                foreach (KeyValuePair<Methods, ConfigXmlCsSrc> configXmlCsSrc in configXmlNode.ConfigXmlCsSrc)
                {
                    ConfigXmlCsSrc.Add(configXmlCsSrc.Key, new ConfigXmlCsSrc(configXmlCsSrc.Value));
                }
            }
            ID = configXmlNode.ID;
            // The resolver also sees CID and AbsoluteCID, under the keys "CID" and "AbsoluteCID";
            // ID and Label never pass through it.
            if (attrResolver != null)
            {
                CID = attrResolver("CID", configXmlNode.CID);
                AbsoluteCID = attrResolver("AbsoluteCID", configXmlNode.AbsoluteCID);
            }
            else
            {
                CID = configXmlNode.CID;
                AbsoluteCID = configXmlNode.AbsoluteCID;
            }
            Parent = configXmlNode.Parent;
            Label = configXmlNode.Label;
        }

        protected static string serializationNodedsIDsName = "nodesIDs";
    }
}
