/*
 * Keeps an XML element as an editable tree of name, attributes, child nodes and raw inner XML,
 * built either from System.Xml nodes or by hand, then written back out as an XML string. Children
 * added through SetNode or SetNodes are keyed by element name, so a later sibling with the same
 * name replaces an earlier one. ParseNode keys children by position instead. Typed getters turn
 * missing or malformed values into 0, false or "". Dispose recursively disposes every child and
 * clears the tree, after which the collection properties return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;



namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// Summary description for SCXmlNode.
    /// </summary>
    public class SCXmlNode : IDisposable
    {
        /// <summary>
        /// Setters and GetXMLString do not escape names or InnerXml, which are written exactly as
        /// stored; attribute values are escaped when written.
        /// </summary>
        public string NodeName { get { return m_nodeName; } set { m_nodeName = value; } }
        public Dictionary<string, string> Attributes { get { return m_attributes; } }
        /// <summary>
        /// Keys are element names for SetNode and SetNodes entries, but position indexes ("0", "1",
        /// ...) for trees built by ParseNode.
        /// </summary>
        public Dictionary<string, SCXmlNode> Nodes { get { return m_nodes; } }
        public string InnerXml { get { return m_innerXml; } set { m_innerXml = value; } }

        protected string m_nodeName = "";
        protected Dictionary<string, string> m_attributes = new Dictionary<string, string>();
        protected Dictionary<string, SCXmlNode> m_nodes = new Dictionary<string, SCXmlNode>();
        protected string m_innerXml = "";

        public SCXmlNode()
        { }

        public SCXmlNode(string nodeName)
        {
            m_nodeName = nodeName;
        }

        public SCXmlNode(string nodeName, string innerXml)
        {
            m_nodeName = nodeName;
            m_innerXml = innerXml;
        }

        /// <summary>
        /// Field initializers run before Copy, so this fills empty collections and yields a deep
        /// copy of the source tree; a null source leaves an empty node.
        /// </summary>
        public SCXmlNode(SCXmlNode node)
        {
            this.Copy(node);
        }

        /// <summary>
        /// Takes the name, attributes and raw InnerXml of the element; child elements stay inside
        /// InnerXml and are not added to Nodes.
        /// </summary>
        public SCXmlNode(XmlNode node)
        {
            m_nodeName = node.Name;
            this.SetAttributes(node);
            m_innerXml = node.InnerXml;
        }

        public string GetAttribute(string key)
        {
            string value = "";
            if (!m_attributes.TryGetValue(key, out value)) return "";
            return value;
        }

        public int GetAttributeInt(string key)
        {
            string value = "";
            // A missing key leaves value null, which the next line turns into 0.
            m_attributes.TryGetValue(key, out value);
            if (value == null || value.Length == 0) return 0;
            Int32 result = 0;
            // Unparsable text gives 0 rather than an exception, e.g. "12" gives 12 but "abc" or
            // "99999999999" gives 0.
            try
            {
                result = Convert.ToInt32(value);
            }
            catch { }
            return result;
        }

        public SCXmlNode GetNode(string key)
        {
            SCXmlNode node = null;
            if (m_nodes.TryGetValue(key, out node))
            {
                return node;
            }
            return null;
        }

        public string GetNodeInnerXML(string key)
        {
            SCXmlNode node = null;
            if (m_nodes.TryGetValue(key, out node))
            {
                return node.InnerXml;
            }
            return "";
        }

        public int GetNodeInnerXMLInt(string key)
        {
            SCXmlNode node = null;
            if (!m_nodes.TryGetValue(key, out node)) return 0;
            if (node.InnerXml.Length == 0) return 0;
            Int32 result = 0;
            try
            {
                result = Convert.ToInt32(node.InnerXml);
            }
            catch { }
            return result;
        }

        public bool GetNodeInnerXMLBool(string key)
        {
            SCXmlNode node = null;
            if (!m_nodes.TryGetValue(key, out node)) return false;
            if (node.InnerXml.Length == 0) return false;
            bool result = false;
            try
            {
                // Convert.ToBoolean accepts only "True" or "False" in any letter case, with
                // surrounding whitespace allowed; text such as "1" throws and yields false.
                result = System.Convert.ToBoolean(node.InnerXml);
            }
            catch { }
            return result;
        }

        public virtual string GetXMLString()
        {
            // <SCSConfig>
            // <Node attributes> InnerText </Node> 
            // <Node attributes></Node>
            //</SCSConfig>
            string value;
            // Writes this node's attributes and child elements but not its own InnerXml.
            value = "<" + m_nodeName + this.GetXMLAttributesString() + ">";
            value += this.GetXMLChildNodesString();
            value = value + "</" + m_nodeName + ">";

            return value;
        }

        public virtual string GetXMLAttributesString()
        {
            // <SCSConfig Key="Value">
            string value = "";
            foreach (KeyValuePair<string, string> keyPair in m_attributes)
            {
                // Only the value is escaped: SecurityElement.Escape turns <, >, &, " and ' into
                // entities.
                value = value + " " + keyPair.Key + "=\"" + System.Security.SecurityElement.Escape(keyPair.Value) + "\"";
            }

            return value;
        }

        public virtual string GetXMLChildNodesString()
        {
            System.Text.StringBuilder nodes = new System.Text.StringBuilder();
            foreach (KeyValuePair<string, SCXmlNode> n in m_nodes)
            {
                // Each child is written as its start tag, its InnerXml, then its own children
                // recursively, in the dictionary's enumeration order.
                nodes.Append("<" + n.Value.NodeName + n.Value.GetXMLAttributesString() + ">" + n.Value.InnerXml + n.Value.GetXMLChildNodesString() + "</" + n.Value.NodeName + ">");
            }
            return nodes.ToString();
        }

        public void SetAttributes(XmlNode node)
        {
            if (node.Attributes == null) return;
            foreach (XmlAttribute attr in node.Attributes)
            {
                // Existing keys are overwritten, so attributes from the XmlNode replace values
                // already held under the same names.
                SetAttribute(attr.Name, attr.Value);
            }
        }

        public void SetAttribute(string key, string val)
        {

            if (!m_attributes.ContainsKey(key))
            {
                m_attributes.Add(key, val);
            }
            else
            {
                m_attributes[key] = val;
            }
        }

        /// <summary>
        /// Keyed by element name, so a second sibling with the same name replaces the first entry.
        /// </summary>
        public void SetNode(XmlNode node)
        {
            if (!m_nodes.ContainsKey(node.Name))
            {
                m_nodes.Add(node.Name, new SCXmlNode(node));
            }
            else
            {
                m_nodes[node.Name] = new SCXmlNode(node);
            }
        }

        /// <summary>
        /// Stores the given instance itself, so Dispose on this node also disposes that instance.
        /// </summary>
        public void SetNode(string key, SCXmlNode node)
        {
            if (!m_nodes.ContainsKey(key))
            {
                m_nodes.Add(key, node);
            }
            else
            {
                m_nodes[key] = node;
            }
        }

        /// <summary>
        /// For an existing key, only InnerXml changes; that child's name and attributes are kept.
        /// </summary>
        public void SetNode(string key, string val)
        {
            if (!m_nodes.ContainsKey(key))
            {
                m_nodes.Add(key, new SCXmlNode(key, val));
            }
            else
            {
                m_nodes[key].InnerXml = val;
            }
        }

        /// <summary>
        /// Siblings sharing a name collapse to one entry, and the last one wins; for example, two
        /// &lt;Cam&gt; elements leave a single "Cam" node.
        /// </summary>
        public void SetNodes(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if (!m_nodes.ContainsKey(node.Name))
                {
                    m_nodes.Add(node.Name, new SCXmlNode(node));
                }
                else
                {
                    m_nodes[node.Name] = new SCXmlNode(node);
                }
            }
        }

        /// <summary>
        /// Merges rather than replaces: same-key attributes and children are overwritten, and keys
        /// absent from the source stay. Children are copied recursively through the copy
        /// constructor.
        /// </summary>
        public void Copy(SCXmlNode node)
        {
            if (node == null) return;
            m_nodeName = node.NodeName;
            foreach (KeyValuePair<string, string> keyValue in node.Attributes)
            {
                if (m_attributes.ContainsKey(keyValue.Key))
                {
                    m_attributes[keyValue.Key] = keyValue.Value;
                }
                else
                {
                    m_attributes.Add(keyValue.Key, keyValue.Value);
                }
            }
            foreach (KeyValuePair<string, SCXmlNode> keyValue in node.Nodes)
            {
                if (m_nodes.ContainsKey(keyValue.Key))
                {
                    m_nodes[keyValue.Key] = new SCXmlNode(keyValue.Value);
                }
                else
                {
                    m_nodes.Add(keyValue.Key, new SCXmlNode(keyValue.Value));
                }
            }
            m_innerXml = node.InnerXml;
        }

        /// <summary>
        /// Node must not be null. Attributes and children are compared by key, so the order of
        /// entries does not matter.
        /// </summary>
        public bool Equals(SCXmlNode node)
        {
            if (this.m_nodeName != node.NodeName) return false;
            if (this.Attributes.Count != node.Attributes.Count) return false;
            foreach (KeyValuePair<string, string> keyValue in node.Attributes)
            {
                string val = "";
                if (!this.Attributes.TryGetValue(keyValue.Key, out val)) return false;
                if (keyValue.Value != val) return false;
            }

            if (this.Nodes.Count != node.Nodes.Count) return false;
            foreach (KeyValuePair<string, SCXmlNode> keyValue in node.Nodes)
            {
                SCXmlNode n = null;
                if (!Nodes.TryGetValue(keyValue.Key, out n)) return false;
                // Recurses into each child pair. With matching counts and keys, any difference
                // deeper in the tree returns false.
                if (!keyValue.Value.Equals(n)) return false;
            }
            if (m_innerXml != node.InnerXml) return false;
            return true;
        }

        // -----------------------------------------------------------------------
        public static List<SCXmlNode> ParseNodes(XmlNode root)
        {
            List<SCXmlNode> nodes = new List<SCXmlNode>();
            if (root == null) return nodes;

            SCXmlNode node = null;
            if (root.HasChildNodes)
            {
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    // The new instance only serves as the target of the call. ParseNode returns a
                    // separate node and leaves the instance unchanged.
                    node = new SCXmlNode().ParseNode(root.ChildNodes[i]);
                    if (node != null)
                    {
                        nodes.Add(node);
                    }
                }
            }
            return nodes;
        }


        /// <summary>
        /// Copies names and attributes and recurses into all children, but sets no InnerXml on any
        /// node it builds.
        /// </summary>
        public SCXmlNode ParseNode(XmlNode root)
        {
            if (root == null) return null;
            SCXmlNode node = new SCXmlNode(root.Name);
            if (root.Attributes != null)
            {
                foreach (XmlAttribute attr in root.Attributes)
                {
                    // XML forbids duplicate attribute names, so this check only keeps the first
                    // name if one repeats.
                    if (!node.Attributes.ContainsKey(attr.Name))
                    {
                        node.Attributes.Add(attr.Name, attr.Value);
                    }
                }
            }
            if (root.HasChildNodes)
            {
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    SCXmlNode cNode = new SCXmlNode().ParseNode(root.ChildNodes[i]);
                    if (cNode != null)
                    {
                        // Keys are the child's position as text, so name lookups such as
                        // GetNode("Camera") find nothing in a parsed tree. Children are kept in
                        // the same order as in the XmlNode.
                        node.Nodes.Add(i.ToString(), cNode);
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Leaves m_innerXml and does not dispose child nodes. Afterwards Attributes and Nodes
        /// return null, and the attribute and child getters throw.
        /// </summary>
        public void Shutdown()
        {
            m_nodeName = null;
            if (m_attributes != null) m_attributes.Clear();
            if (m_nodes != null) m_nodes.Clear();
            m_attributes = null;
            m_nodes = null;

        }
        void Clear()
        {
            if (m_attributes != null) m_attributes.Clear();
            if (m_nodes != null) m_nodes.Clear();
        }
        /// <summary>
        /// Children are disposed before the collections are cleared, so nodes shared through
        /// SetNode(string, SCXmlNode) are disposed as well.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_nodes != null)
            {
                foreach (SCXmlNode n in m_nodes.Values)
                {
                    n.Dispose();
                }
            }
            Clear();
            m_nodes = null;
            m_attributes = null;
            m_nodeName = null;
            m_innerXml = null;
        }
    } // class SCXmlNode
} // namespace Britetec.VidosLite.ConfigManager.SystemConfig
