/*
 * Wraps a DBTreeListView in a WinForms panel and drives it from CNode descriptions: every CNode
 * added becomes a tree node whose Tag holds that CNode, with its children added recursively. It
 * also keeps an ID-keyed CNode dictionary. Lookups by ID walk the tree and match on the Tag's ID,
 * so the Tag link is what ties the two together. Selection changes become nodeSelected(ID) events
 * unless m_lockEvents is set, which the code sets during bulk loads and programmatic selection. An
 * optional filter box feeds its text into the tree's Filter method, and validation text appears in
 * a label created on first use. WebDynTreeControl implements the same interfaces with members that
 * do nothing and return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Collections;
using DevComponents.Editors;
using Britetec.VidosLite.ConfigManager.DBControls;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynTreeControl : Panel, IDynTree, IControl
    {
        TableLayoutPanel m_tableLayoutPanel;
        FilterControl m_filterControl = null;
        DBTreeListView m_treeView = null;
        ImageList m_imageList = new ImageList();
        /// <summary>
        /// ID-keyed registry of the CNodes added through AddNodeDBT, including every child reached
        /// by recursion. A later node with the same ID overwrites the entry.
        /// </summary>
        Dictionary<string, CNode> m_cnodes = new Dictionary<string, CNode>();
        /// <summary>
        /// While true, TreeView_AfterNodeSelect returns early, so selection changes made during
        /// AddNodes or the SelectedNodeID setter raise no nodeSelected event.
        /// </summary>
        bool m_lockEvents = false;
        /// <summary>
        /// This flag and m_noDropToOwnTree are only stored and exposed here; this class never reads
        /// them itself.
        /// </summary>
        bool m_noDropToChildNodes = false;
        bool m_noDropToOwnTree = false;
        private ControlStatus m_validationState = ControlStatus.NONE;
        private Label m_validationLabel = null;           

        public event DynLayoutDefs.NodeSelectedDelegate nodeSelected;
        /// <summary>
        /// Both accessors discard the handler, so subscribing is accepted but this event is never
        /// raised.
        /// </summary>
        public new event DynLayoutDefs.ValueChangedDelegate valueChanged  // has to be here because of Interface IDynFormItem
        {
            add
            {
                // ignore
            }
            remove
            {
                // ignore
            }
        }
        public event Action<DBTreeListViewNode, CNode> nodeAdded;

        public string ValidationMessage
        {
            get
            {
                // Returns null until a message has been set once, because the label is only
                // created then.
                return m_validationLabel !=null ? m_validationLabel.Text : null;
            }
            set
            {
                // The label is created lazily, docked to the bottom of the panel itself rather
                // than inside the table layout. It is coloured from the current validation state.
                if (m_validationLabel == null)
                {
                    m_validationLabel = new Label();
                    m_validationLabel.Font = IxdalinStyle.GetFontLabel().Font;
                    m_validationLabel.Dock = DockStyle.Bottom;
                    base.Controls.Add(m_validationLabel);
                }                

                m_validationLabel.ForeColor = IxdalinStyle.ColorByState(m_validationState);
                m_validationLabel.Text = value;
                Invalidate();
            }
        }

        public ControlStatus ValidationResult
        {
            get
            {
                return m_validationState;
            }
            set
            {
                m_validationState = value;
                // Only recolours an existing label. If no message was set yet, the colour is
                // applied later when ValidationMessage creates the label.
                if (m_validationLabel != null)
                {
                    m_validationLabel.ForeColor = IxdalinStyle.ColorByState(m_validationState);
                }
            }
        }    

        /// <summary>
        /// Gets the inner DBTreeListView 
        /// </summary>
        public DBTreeListView TreeView
        {
            get { return m_treeView; }
        }

        public string SelectedNodeID
        {
            // Returns an empty string when nothing is selected, which is the same value
            // TreeView_AfterNodeSelect sends for a missing node.
            get
            {
                Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode node = (Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode)m_treeView.SelectedNode;
                if (node == null)
                    return "";
                return node.ID;
            }
            set
            {
                // Both locks suppress selection events, so assigning an ID never raises
                // nodeSelected. If the ID is not found, the selection simply stays cleared.
                m_lockEvents = true;
                m_treeView.LockSelectedIndexChangedEvent = true;
                m_treeView.SelectedNodes.Clear();
                m_treeView.SelectedNode = null;
                SelectNode(value, m_treeView.Nodes);
                m_treeView.LockSelectedIndexChangedEvent = false;
                m_lockEvents = false;
            }
        }

        public bool DragDropEnabled
        {
            get { return m_treeView.DragDropEnabled; }
            set { m_treeView.DragDropEnabled = value; }
        }

        public bool NoDropToChildNodes
        {
            get { return m_noDropToChildNodes; }
            set { m_noDropToChildNodes = value; }
        }

        public bool NoDropToOwnTree
        {
            get { return m_noDropToOwnTree; }
            set { m_noDropToOwnTree = value; }
        }
        
        public bool ToolTipEnabled
        {
            set { m_treeView.ToolTipEnabled = value; }
        }

        public bool MultiSelect
        {
            set { m_treeView.MultiSelect = value; }
        }

        public string GuiValue
        {
            get
            {
                // Joins, comma-separated, the CNode ToString text of each top-level node ID from
                // GetNodesID. Example: two roots whose CNodes print "A" and "B" give "A, B".
                StringBuilder sb = new StringBuilder();
                   
                List<string> selectedIDs = GetNodesID();

                foreach(string id in selectedIDs)
                {
                    var cnode = GetNode(id);
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(cnode.ToString());
                }
                return sb.ToString();
            }
        }  

        /// <summary>
        /// Builds a one-column table. Row 0 is reserved for the filter box that CreateFilterControl
        /// adds, and row 1 holds the tree filling the panel.
        /// </summary>
        public DynTreeControl()
        {
            m_tableLayoutPanel = new TableLayoutPanel();
            m_tableLayoutPanel.SuspendLayout();
            m_tableLayoutPanel.AutoSize = true;
            m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_tableLayoutPanel.Dock = DockStyle.Fill;
            m_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.RowCount = 2;
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());

            m_treeView = new DBTreeListView(true, true);
            m_treeView.m_isDeviceTree = false;
            m_treeView.BeginInit();
            m_treeView.Dock = DockStyle.Fill;
            m_treeView.Name = "m_treeView";
            m_treeView.TabIndex = 0;
            m_treeView.DragDropEnabled = false;
            // The only link from tree selection to this control. It forwards the selection to
            // nodeSelected via TreeView_AfterNodeSelect.
            m_treeView.AfterNodeSelect += new AdvTreeNodeEventHandler(TreeView_AfterNodeSelect);
            m_treeView.EndInit();

            m_imageList.ColorDepth = ColorDepth.Depth32Bit;
            // The square image size also sets the render height for icons drawn in SetImages.
            m_imageList.ImageSize = new Size(WinUtil.REM_1_75, WinUtil.REM_1_75);
            m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            m_tableLayoutPanel.Controls.Add(m_treeView, 0, 1);
            m_tableLayoutPanel.ResumeLayout(false);
            m_tableLayoutPanel.PerformLayout();

            Controls.Add(m_tableLayoutPanel);
        }

        public void CreateFilterControl()
        {
            // Repeated calls are ignored, so at most one built-in filter box is created.
            if (m_filterControl != null)
                return;
            m_filterControl = new FilterControl(false, false);
            m_filterControl.Name = "FilterControl";
            m_filterControl.BackColor = Britetec.VidosLite.ConfigManager.Design.IxdalinColors.IxdalinBackgroundColor;
            m_filterControl.ReflectionAutocompleteEnabled = true;
            m_filterControl.Width = 500;
            m_filterControl.Dock = DockStyle.Left;
            m_filterControl.SetReflectionAutocompleteParent(this);
            // Each text change in the filter is passed straight to the tree's Filter method.
            m_filterControl.textChangedEvent += new FilterControl.TextChangedEvent(m_treeView.Filter);
            m_tableLayoutPanel.Controls.Add(m_filterControl, 0, 0);
        }

        /// <summary>
        /// Uses a filter placed elsewhere by the caller. It is not added to this control's layout.
        /// A previously attached filter keeps its subscription to the tree's Filter.
        /// </summary>
        public void AddFilterControl(FilterControl filterControl)
        {
            if (filterControl == null)
                return;
            m_filterControl = filterControl;
            filterControl.ReflectionAutocompleteEnabled = true;
            filterControl.SetReflectionAutocompleteParent(this);
            filterControl.textChangedEvent += new FilterControl.TextChangedEvent(m_treeView.Filter);
        }

        public void AddColumnHeads(List<KeyValuePair<string, int>> columns)
        {
            m_treeView.BeginInit();
            // Only the first column gets show = true; every later column gets false.
            bool show = true;
            foreach (KeyValuePair<string, int> column in columns)
            {
                // A negative width is made positive and the call form changes. Example: ("Name",
                // 200), ("IP", -120) adds Name as (200, true, null) and IP as (120, false, false).
                if (column.Value < 0)  // could be negative behind the header name with '-'
                {
                    m_treeView.AddColumnHead(column.Key, column.Value * -1, false, show);
                }
                else
                    m_treeView.AddColumnHead(column.Key, column.Value, show, null);
                show = false;
            }
            m_treeView.EndInit();
        }

        public void AddSortComparer(string comparer, int column)
        {
            // Column indexes outside the existing columns are ignored, as are unrecognised
            // comparer names in the switch below.
            if (m_treeView.Columns.Count <= column || column < 0)
                return;
            switch (comparer)
            {
                case "IpAddressAdvTreeComparer":
                    m_treeView.Columns[column].SortComparer = new Utility.Comparer.IpAddressAdvTreeComparer(m_treeView.Columns[column], column);
                    break;
                case "StringAdvTreeComparer":
                    m_treeView.Columns[column].SortComparer = new Utility.Comparer.StringAdvTreeComparer(m_treeView.Columns[column], column, null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With clear set, the tree and the registry are emptied first; otherwise the nodes are
        /// appended. Each node in nodes is added at top level together with its whole subtree.
        /// </summary>
        public void AddNodes(IEnumerable<CNode> nodes, bool clear = true)
        {
            // Event locks are taken before rebuilding, so the selection resets caused by ClearTree
            // and AddNode raise no nodeSelected.
            m_lockEvents = true;
            m_treeView.ManagedBeginUpdate();
            {
                m_treeView.LockSelectedIndexChangedEvent = true;
                if (clear)
                {
                    m_treeView.ClearTree();
                    m_cnodes.Clear();
                }
                if (nodes != null)
                {
                    foreach (CNode node in nodes)
                    {
                        AddNode(null, node);
                    }
                }
                m_treeView.LockSelectedIndexChangedEvent = false;
            }
            m_lockEvents = false;
            // Columns are fitted after all nodes exist and before the managed update ends.
            m_treeView.AdjustToContent();
            m_treeView.ManagedEndUpdate();
        }
        public DBTreeListViewNode AddNode(CNode node)
        {
            return AddNode(null, node);
        }

        public DBTreeListViewNode AddNode(CNode parent, CNode node)
        {
            // The parent is found by walking the tree for a node whose Tag CNode has parent.ID. If
            // none is found, null is passed, the same as for a top-level node.
            return AddNodeDBT(parent != null ? (Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode)GetOTNode(parent.ID) : null, node);   
        }

        private DBTreeListViewNode AddNodeDBT(DBTreeListViewNode parent, CNode node)
        {
            if (node == null)
                return null;
            // A duplicate ID replaces the registry entry, but a second tree node is still created
            // below.
            if (m_cnodes.ContainsKey(node.ID))
            {
                m_cnodes[node.ID] = node;
            }
            else
                m_cnodes.Add(node.ID, node);

            DBTreeListViewNode nodeTree = m_treeView.AddNode(parent, new DBTreeListViewNode(node.Name, node.ID), true, -1);
            FinishAddInsertNode(nodeTree, node);
            return nodeTree;
        }

        /// <summary>
        /// The inserted node itself is not put into m_cnodes here; only its children are, through
        /// AddNodeDBT. It is still found through its Tag by GetOTNode and GetNode.
        /// </summary>
        public DBTreeListViewNode InsertNode(int index, CNode node)
        {
            DBTreeListViewNode nodeTree = m_treeView.InsertNode(index, new DBTreeListViewNode(node.Name, node.ID), true);
            FinishAddInsertNode(nodeTree, node);
            return nodeTree;
        }

        /// <summary>
        /// Shared completion for AddNodeDBT and InsertNode: it attaches the CNode, copies display
        /// data and adds children recursively.
        /// </summary>
        private void FinishAddInsertNode(DBTreeListViewNode nodeTree, CNode node)
        {
            if (nodeTree != null)
            {
                // Storing the CNode in Tag is what GetOTNode, GetNode, GetSelectedNodes and
                // GetNodes rely on.
                nodeTree.Tag = node;

                // A negative ImageIndex leaves the tree node's default image index untouched.
                if (node.ImageIndex >= 0)
                    nodeTree.ImageIndex = node.ImageIndex;

                if (node != null && node.ColText != null)
                    foreach (var colText2 in node.ColText)
                    {
                        // ColText keys are used as column indexes for the cell text.
                        nodeTree.GetCellInfo(colText2.Key).Text = colText2.Value;
                    }
                nodeTree.SetEnabled(node.Enabled);

                nodeTree.ExpandAll();
                // A tooltip is only set when at least one of header, body or image is present.
                if (!string.IsNullOrEmpty(node.ToolTipTextHeader) || !string.IsNullOrEmpty(node.ToolTipTextBody) || node.ToolTipBodyImage != null)
                {
                    m_treeView.SetTooltipText(nodeTree, node.ToolTipTextHeader, node.ToolTipTextBody, node.ToolTipBodyImage);
                }
            }

            // Children are added through AddNodeDBT, so they are registered and their own children
            // follow depth-first.
            foreach (CNode child in node.ChildNodes)
            {
                AddNodeDBT(nodeTree, child);
            }
            // Raised after the subtree is complete, so handlers see all children already in place.
            // It is also raised when the tree returned a null node.
            if (nodeAdded != null)
            {
                nodeAdded(nodeTree, node);
            }
        }

        public void RemoveNode(string id)
        {
            // A node missing from the tree leaves the registry untouched, even if its ID is
            // registered there.
            Node node = m_treeView.GetNodeByID(id);
            if (node == null)
                return;
            m_treeView.RemoveNode(node);
            if (m_cnodes.ContainsKey(id))
            {
                m_cnodes.Remove(id);
            }
        }

        public void RemoveNodes()
        {
            m_cnodes.Clear();
            m_treeView.RemoveChildNodes(null);
            m_treeView.ClearTree();
        }

        public void ClearColumns()
        {
            m_treeView.ClearColumns();
        }

        public void ReplaceNode(CNode oldNode, CNode newNode)
        {
            // The old registry entry is dropped before the tree lookup, so it is gone even when
            // the method returns early.
            DBTreeListViewNode node = (Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode)GetOTNode(oldNode.ID);
            if (m_cnodes.ContainsKey(oldNode.ID))
            {
                m_cnodes.Remove(oldNode.ID);
            }
            if (node == null)
                return;
            node.Tag = newNode;
            node.Name = newNode.Name;
            node.ImageIndex = newNode.ImageIndex;
            if (newNode.ColText != null)
                foreach (var colText2 in newNode.ColText)
                {
                    node.GetCellInfo(colText2.Key).Text = colText2.Value;
                }
            // Unlike FinishAddInsertNode, the tooltip is set here even when all three parts are
            // empty.
            m_treeView.SetTooltipText(node, newNode.ToolTipTextHeader, newNode.ToolTipTextBody, newNode.ToolTipBodyImage);
            // Dictionary.Add throws if newNode.ID is already registered, unless it is the old ID
            // just removed.
            m_cnodes.Add(newNode.ID, newNode);
        }

        /// <summary>
        /// Refreshes only the display of the tree node matched by ID; its Tag and the registry
        /// entry stay as they were.
        /// </summary>
        public void Update(CNode node)
        {
            DBTreeListViewNode treeNode = (Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode)GetOTNode(node.ID);
            if (treeNode == null)
                return;
            treeNode.Name = node.Name;
            treeNode.ImageIndex = node.ImageIndex;
            if (node.ColText != null)
                foreach (var colText2 in node.ColText)
                {
                    treeNode.GetCellInfo(colText2.Key).Text = colText2.Value;
                }
            if (node.ImageIndex >= 0)
                treeNode.ImageIndex = node.ImageIndex;
            m_treeView.SetTooltipText(treeNode, node.ToolTipTextHeader, node.ToolTipTextBody, node.ToolTipBodyImage);
        }

        /// <summary>
        /// Reads only the top-level nodes; children are not included.
        /// </summary>
        public List<string> GetNodesID()
        {
            List<string> result = new List<string>();
            foreach (DBTreeListViewNode node in m_treeView.Nodes)
            {
                result.Add(node.ID);
            }
            return result;
        }

        public List<CNode> GetSelectedNodes()
        {
            List<CNode> res = new List<CNode>();
            // Registry entries are returned as they are. A selected node missing from the registry
            // gets a new CNode with its ID and a Tag unwrapped from a CNode Tag.
            foreach (DBTreeListViewNode node in m_treeView.SelectedNodes)
            {
                CNode cnode = new CNode();
                if (!m_cnodes.TryGetValue(node.ID, out cnode))    //not in node Dictionary due to reloading node.
                {
                    cnode = new CNode();
                    cnode.ID = node.ID;
                    if (node.Tag != null && node.Tag is CNode)
                    {
                        cnode.Tag = ((CNode)node.Tag).Tag;
                    }
                    else
                        cnode.Tag = node.Tag;
                }
                res.Add(cnode);
            }
            return res;
        }

        /// <summary>
        /// Covers top-level nodes only and always builds new CNodes carrying just the ID and the
        /// unwrapped Tag, never registry entries.
        /// </summary>
        public List<CNode> GetNodes()
        {
            List<CNode> res = new List<CNode>();
            foreach (DBTreeListViewNode node in m_treeView.Nodes)
            {
                CNode cnode = new CNode();
                cnode.ID = node.ID;
                
                if (node.Tag != null && node.Tag is CNode)
                    cnode.Tag = ((CNode)node.Tag).Tag;
                else
                    cnode.Tag = node.Tag;

                res.Add(cnode);
            }
            return res;
        }

        public CNode GetNode(string id)
        {
            Node node = GetOTNode(id);
            if (node == null)
                return null;
            if (!(node.Tag is CNode))
                return null;
            return (CNode)node.Tag;
        }

        protected Node GetOTNode(string id)
        {
            return GetOTNode(id, m_treeView.Nodes);
        }

        /// <summary>
        /// Depth-first, pre-order search that matches on the Tag CNode's ID. A node whose Tag is
        /// not a CNode is skipped together with its whole subtree. The first match wins.
        /// </summary>
        protected Node GetOTNode(string id, NodeCollection nodes)
        {
            foreach (DBTreeListViewNode node in nodes)
            {
                if (node.Tag is CNode)
                {
                    if (((CNode)node.Tag).ID == id)
                        return node;
                    else if (node.HasChildNodes)
                        {
                            Node child = GetOTNode(id, node.Nodes);
                            if (child != null)
                                return child;
                        }
                }
            }
            return null;
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            // The state is set before the message, so a label created by the message setter takes
            // the colour of the new state.
            ValidationResult = state;
            ValidationMessage = message;
            this.Invalidate();
        }

        /// <summary>
        /// Images are appended to the current list in order, so their positions match
        /// CNode.ImageIndex values. A null or empty array returns without assigning the list to the
        /// tree.
        /// </summary>
        public void SetImages(string[] images)
        {
            if (images == null || images.Length == 0)
                return;
            foreach (string img in images)
            {
                DynImageButton.Icon icon;
                // Names known as icon-font icons are drawn at the list's image height, using the
                // icon's first colour when it has colours; any other name is loaded as an image
                // file.
                if (DynImageButton.TryGetIxdalinIcon(img, out icon))
                {
                    if (icon.Colors != null && icon.Colors.Length > 0)
                        Galrodor.Imagelist.AddFromImage(Icons.IconManager.GetImageFromIxdalinFont(icon.IconText, icon.Colors[0], m_imageList.ImageSize.Height), m_imageList);
                    else
                        Galrodor.Imagelist.AddFromImage(Icons.IconManager.GetImageFromIxdalinFont(icon.IconText, m_imageList.ImageSize.Height), m_imageList);
                }
                else
                    m_imageList.Images.Add(Icons.IconManager.GetImage(img));
            }
            m_treeView.ImageList = m_imageList;
        }

        /// <summary>
        /// Replaces the list instead of appending; later calls with names add to this new list.
        /// </summary>
        public void SetImages(ImageList images)
        {
            m_imageList = images;
            m_treeView.ImageList = m_imageList;
        }

        public void SetNodeText(int indexNode, int indexCol, string text)
        {
            // Indexes count nodes in flat display order, not per level.
            DBTreeListViewNode node = m_treeView.GetNodeByFlatIndex(indexNode).DbNode();
            if (node != null)
                node.GetCellInfo(indexCol).Text = text;
        }

        public void SetNodeText(string nodeID, int indexCol, string text)
        {
            DBTreeListViewNode node = m_treeView.GetNode(nodeID);
            if (node != null)
                node.GetCellInfo(indexCol).Text = text;
        }

        public void SetNodeEnabled(string nodeID, bool enabled)
        {
            DBTreeListViewNode node = m_treeView.GetNode(nodeID);
            if (node != null)
                node.SetEnabled(enabled);
        }

        public void SetColumnVisible(int column, bool visible)
        {
            m_treeView.SetColumnVisible(column, visible);
        }

        public void SetColumnWidth(int column, int width, bool absolute)
        {
            m_treeView.SetColumnWidth(column, width, absolute);
        }

        /// <summary>
        /// Pre-order search on the tree node's own ID. Returning true stops the search at the first
        /// match.
        /// </summary>
        private bool SelectNode(string id, NodeCollection nodes)
        {
            foreach (Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode node in nodes)
            {
                if (node.ID == id)
                {
                    m_treeView.SelectedNode = node;
                    return true;
                }
                if (node.HasChildNodes)
                    if (SelectNode(id, node.Nodes))
                        return true;
            }
            return false;
        }

        public void Sort(int colIndex, DevComponents.AdvTree.eSortDirection sortDirection)
        {
            // Column and direction are set before sorting, because SortNodes uses them.
            m_treeView.SortColumnIndex = colIndex;
            m_treeView.ColumnHeaderSortDirection = sortDirection;
            m_treeView.SortNodes(m_treeView.Nodes, true);
        }

        private void TreeView_AfterNodeSelect(object sender, AdvTreeNodeEventArgs e)
        {
            if (this.m_lockEvents)
            {
                return;
            }
            Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode node = (Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode)e.Node;
            if (nodeSelected != null)
                nodeSelected(node!=null ? node.ID : "");
        }

        /// <summary>
        /// Explicit IControl members forward to the inherited Control events and properties, so
        /// both views stay the same.
        /// </summary>
        event EventHandler IControl.TextChanged
        {
            add
            {
                this.TextChanged += value;
            }
            remove
            {
                this.TextChanged -= value;
            }
        }

        event EventHandler IControl.Click
        {
            add
            {
                this.Click += value;
            }
            remove
            {
                this.Click -= value;
            }
        }

        bool IControl.Enabled { get => this.Enabled; set => this.Enabled = value;}

        int IControl.Height { get => this.Height; set => this.Height = value;}

        int IControl.Left { get => this.Left; set => this.Left = value; }

        string IControl.Name { get => this.Name;  set => this.Name = value; }

        int IControl.Top { get => this.Top; set => this.Top = value; }

        int IControl.Width { get => this.Width; set => this.Width = value; }
    }

    /// <summary>
    /// Binds the generic DynTreeBase to the WinForms tree control; it adds nothing of its own.
    /// </summary>
    public class FormsDynTree : DynTreeBase<DynTreeControl>
    {
       
        public FormsDynTree()
        {}
    }


    /// <summary>
    /// Web counterpart of the tree: events drop their handlers, methods do nothing, and getters
    /// return fixed values such as "", false and null.
    /// </summary>
    public class WebDynTreeControl : Controls.Web.Control, IDynTree, IControl
    {
        public event DynLayoutDefs.NodeSelectedDelegate nodeSelected
        {
            add
            {
            }
            remove
            {
            }
        }
        public new event DynLayoutDefs.ValueChangedDelegate valueChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public string SelectedNodeID
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public void AddColumnHeads(List<KeyValuePair<string, int>> columns)
        {
        }  

        public void AddNodes(IEnumerable<CNode> nodes, bool clear = true)
        {
        }

        public DBTreeListViewNode AddNode(CNode node)
        {
            return null;
        }

        public List<string> GetNodesID()
        {
            // Returns null rather than an empty list, so callers must check for null.
            return null;
        }

        public void RemoveNode(string id)
        {
        }


        public void Sort(int colIndex, DevComponents.AdvTree.eSortDirection sortDirection)
        {
        }

        public void SetImages(string[] images)
        {
        }

        public void SetNodeText(int indexNode, int indexCol, string text)
        {
        }

        public bool DragDropEnabled
        {
            get { return false; }
            set { }
        }

        public bool NoDropToChildNodes
        {
            get { return false; }
            set { }
        }

        public bool ToolTipEnabled
        {
            set {}
        }

        public bool MultiSelect
        {
            set {}
        }

        public string GuiValue
        {
            get { return ""; }
        }

        public void CreateFilterControl()
        {
        }
    }

    /// <summary>
    /// Binds the generic DynTreeBase to the web tree control; it adds nothing of its own.
    /// </summary>
    public class WebDynTree : DynTreeBase<WebDynTreeControl>
    {
        
        public WebDynTree()
        {}
    }

}
