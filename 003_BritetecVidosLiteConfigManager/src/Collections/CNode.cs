using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    /// <summary>
    /// A node for a tree view.
    /// </summary>
	public class CNode
	{
        #region Variables and Members

        /// <summary>
        /// Tree node with column texts keyed by column number; column 0 is the name.
        /// </summary>
        string m_id = "";
        CNode m_parentNode = null;
        /// <summary>
        /// Stays null until a column is set, so readers must allow for a null ColText.
        /// </summary>
        System.Collections.Generic.SortedList<int, string> m_colText = null;
        object m_tag = null;
        int m_imageIndex = -1;
        bool m_enabled = true;
        int m_index = 0;

        /// <summary>A unique ID</summary>
        public string ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>Name (colum=0)</summary>
        public string Name
        {
            get {
                // Returns empty rather than null when no column 0 text exists.
                if (m_colText == null)
                    return string.Empty;
                string txt;
                if (!m_colText.TryGetValue(0, out txt))
                    txt = string.Empty;
                return txt;
            }
            // Setting the name writes column 0, creating the column list if needed.
            set { AddColumn(0, value); }
        }

        /// <summary>Parent node</summary>
        public CNode ParentNode
        {
            get { return m_parentNode; }
            set { m_parentNode = value; }
        }

        /// <summary>Child node(s)</summary>
        public List<CNode> ChildNodes = new List<CNode>();

        /// <summary>Enable status</summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>A tag object. For example a object in a subclass that can be added to the node.</summary>
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        /// <summary>Column text for each column and the node itself.</summary>
        public System.Collections.Generic.SortedList<int, string> ColText
        {
            get { return m_colText; }
            set { m_colText = value; }
        }

        public int ImageIndex
        {
            get { return m_imageIndex; }
            set { m_imageIndex = value; }
        }

        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        /// <summary>Used for tooltip header</summary>
        public string ToolTipTextHeader { get; set; } = "";

        /// <summary>Used for tooltip body</summary>
        public string ToolTipTextBody { get; set; } = "";
        public Image ToolTipBodyImage { get; set; }

        #endregion Variables and Members

        public CNode() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of node (first column)</param>
        public CNode(string name) { Name = name; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of node (first column)</param>
        /// <param name="id">Node id</param>
        /// <param name="tag">Tag object</param>
        public CNode(string name, string id, object tag = null)
        {
            Name = name;
            // The ID and tag are assigned directly; only the name goes through column 0.
            m_id = id;
            m_tag = tag; 
        }

        /// <summary>Add column text</summary>
        /// <param name="column">Column</param>
        /// <param name="text">Text </param>
        public void AddColumn(int column, string text)
        {
            if (m_colText == null)
                m_colText = new System.Collections.Generic.SortedList<int, string>();

            // Setting an existing column replaces its text rather than adding a duplicate.
            if (m_colText.ContainsKey(column))
                m_colText[column] = text;
            else
                m_colText.Add(column, text);

        }

        /// <summary>Add child node</summary>
        /// <param name="node">Node to be added</param>
        public CNode AddChild(CNode node)
        {
            // A null node is ignored and null is returned.
            if (node == null)
                return node;

            // The parent is set before the add; a node added to a second parent is not removed
            // from the first.
            node.ParentNode = this;
            ChildNodes.Add(node);

            return node;
        }

        /// <summary>Utility method for listing node structure</summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Format is 'ID:Name' followed by the remaining columns, for example 'a1:Cam 1 on,
            // 25'.
            var colText = ColText;
            string text = $"{ID}:{Name}";

            if ((colText != null) && (colText.Count > 1))
                text += $" {String.Join(", ", colText.Values.Skip(1).ToArray())}";

              return text;
        }
    }
}
