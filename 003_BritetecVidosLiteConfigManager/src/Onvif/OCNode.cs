/*
 * Builds namespace-prefixed XML element strings from a tree of nodes. Each OCNode holds a prefix,
 * a name, optional inner text and child nodes. GetXML renders a node recursively. OCNodeCollection
 * keeps a flat list of top-level nodes, finds nodes by name and joins their rendered text.
 * OCNameToken is a separate name/token pair that the other types here do not use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OCNameToken
    {
        public string Name = "";
        public string Token = "";
        public OCNameToken(string name, string token)
        {
            Name = name;
            Token = token;
        }
    }

    public class OCNode
    {
        public string Namespace
        {
            get { return m_namespace; }
            set { m_namespace = value; }
        }
        private string m_namespace = "";

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        private string m_name = "";

        public string InnerText
        {
            get { return m_innerText; }
            set { m_innerText = value; }
        }
        private string m_innerText = "";

        public string Arrtibutes
        {
            get { return m_arrtibutes; }
            set { m_arrtibutes = value; }
        }
        private string m_arrtibutes = "";


        public List<OCNode> ChildNodes
        {
            get { return m_childNodes; }
        }
        private List<OCNode> m_childNodes = new List<OCNode>();

        public OCNode()
        { }
        public OCNode(string ns, string name)
        {
            m_namespace = ns;
            m_name = name;
        }

        public OCNode(string ns, string name, string innerText)
        {
            m_namespace = ns;
            m_name = name;
            m_innerText = innerText;
        }

        /// <summary>
        /// Inner text wins over children: a node with non-empty text is written as
        /// &lt;ns:name&gt;text&lt;/ns:name&gt; and its children are ignored. Otherwise the children
        /// are rendered recursively and wrapped. A node whose children all render empty returns "",
        /// so empty branches drop out of the output. Example: ns "tt", name "Name", text "Cam1"
        /// gives &lt;tt:Name&gt;Cam1&lt;/tt:Name&gt;.
        /// </summary>
        public string GetXML()
        {
            if (!string.IsNullOrEmpty(m_innerText))
            {
                return string.Format(@"<{0}:{1}>{2}</{0}:{1}>", m_namespace, m_name, m_innerText);
            }
            else if (m_childNodes.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (OCNode node in m_childNodes)
                {
                    sb.Append(node.GetXML());
                }
                if (sb.Length > 0)
                {
                    return string.Format(@"<{0}:{1}>{2}</{0}:{1}>", m_namespace, m_name, sb.ToString());
                }
            }
            return "";
        }
    }

    public class OCNodeCollection
    {
        public List<OCNode> Nodes = new List<OCNode>();

        /// <summary>
        /// Searches only two levels. Each top-level node is tested, then its direct children,
        /// before the next top-level node is tried. The first name match wins, and null means no
        /// match at those two depths.
        /// </summary>
        public OCNode GetNode(string name)
        {
            foreach (OCNode node in Nodes)
            {
                if (node.Name == name)
                {
                    return node;
                }
                foreach (OCNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == name)
                    {
                        return childNode;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Gives the same text as joining GetXML of each top-level node in list order, with no
        /// enclosing element. Top-level nodes that render empty add nothing.
        /// </summary>
        public string CreateXML()
        {
            StringBuilder sb = new StringBuilder();
            foreach (OCNode node in Nodes)
            {
                if (!string.IsNullOrEmpty(node.InnerText))
                {
                    sb.Append(string.Format(@"<{0}:{1}>{2}</{0}:{1}>", node.Namespace, node.Name, node.InnerText));
                }
                else if (node.ChildNodes.Count > 0)
                {
                    StringBuilder sb2 = new StringBuilder();
                    foreach (OCNode childNode in node.ChildNodes)
                    {
                        sb2.Append(childNode.GetXML());
                    }
                    if (sb2.Length > 0)
                    {
                        sb.Append(string.Format(@"<{0}:{1}>{2}</{0}:{1}>", node.Namespace, node.Name, sb2.ToString()));
                    }
                }
            }

            return sb.ToString();
        }
    }
}
