using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// A combo box whose drop-down is a tree with columns. The text shows the selected node;
    /// choosing a node closes the drop-down and raises SelectionChanged.
    /// </summary>
    public class CMComboTree : UserControl
    {
        private readonly TextBox m_text = new TextBox { ReadOnly = true, Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
        private readonly Button m_button = new Button { Text = "\u25BE", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat };
        private readonly AdvTree m_tree = new AdvTree();
        private readonly ToolStripDropDown m_dropDown = new ToolStripDropDown { Padding = Padding.Empty };

        public event AdvTreeNodeEventHandler SelectionChanged;

        public CMComboTree()
        {
            Height = 21;
            Controls.Add(m_text);
            Controls.Add(m_button);
            m_dropDown.Items.Add(new ToolStripControlHost(m_tree) { Padding = Padding.Empty, AutoSize = false });
            m_button.Click += (s, e) => ShowDropDown();
            m_text.Click += (s, e) => ShowDropDown();
            m_tree.AfterNodeSelect += OnAfterNodeSelect;
        }

        public NodeCollection Nodes
        {
            get { return m_tree.Nodes; }
        }

        public Node SelectedNode
        {
            get { return m_tree.SelectedNode; }
            set { m_tree.SelectedNode = value; }
        }

        public override string Text
        {
            get { return m_text.Text; }
            set { m_text.Text = value; }
        }

        /// <summary>Adds a column taking widthPercent of the drop-down's width.</summary>
        public void AddHeader(string text, int widthPercent, bool stretch)
        {
            var column = new DevComponents.AdvTree.ColumnHeader { Text = text, StretchToFill = stretch };
            column.Width.Relative = widthPercent;
            m_tree.Columns.Add(column);
        }

        /// <summary>Adds a node with text in the first column and cells in the next ones.</summary>
        public Node AddNode(string text, List<string> cells, object tag)
        {
            var node = new Node(text) { Tag = tag };
            foreach (string cell in cells)
                node.Cells.Add(new Cell(cell));
            m_tree.Nodes.Add(node);
            return node;
        }

        private void ShowDropDown()
        {
            var host = (ToolStripControlHost)m_dropDown.Items[0];
            host.Size = new Size(Width, Math.Max(60, Math.Min(300, 22 * (m_tree.Nodes.Count + 1))));
            m_tree.Size = host.Size;
            m_dropDown.Show(this, new Point(0, Height));
        }

        private void OnAfterNodeSelect(object sender, AdvTreeNodeEventArgs e)
        {
            m_text.Text = e.Node != null ? e.Node.Text : "";
            m_dropDown.Close();
            SelectionChanged?.Invoke(this, e);
        }
    }
}
