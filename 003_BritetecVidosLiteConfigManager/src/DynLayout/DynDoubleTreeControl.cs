/*
 * Wraps a two-pane tree editor in a panel and keeps, for each side, a lookup from node ID to the
 * CNode model that was added, alongside the visible DBTreeListView nodes. Callers fill a side
 * through AddNodes or AddNode, which register each CNode, create a tree node tagged with it and
 * recurse into its children; later lookups search either the tree tags or that lookup. Bulk loads
 * and programmatic selection set m_lockEvents so the select and drop handlers stay silent, while
 * user selections and drops are forwarded as nodeSelected and valueChanged. Both sides share one
 * image list.
 */
#region imports

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.DBControls;

using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

#endregion imports

namespace Britetec.VidosLite.ConfigManager.DynLayout {
    public class DynDoubleTreeControl : System.Windows.Forms.Panel, IDynDoubleTree, IControl {
        #region variables

        /// <summary>
        /// Holds both tree panes; it is created in the constructor and not reassigned anywhere in
        /// this class.
        /// </summary>
        private DoubleTreeEditor m_doubleTreeEditor;
        private ImageList m_imageList = new ImageList();
        /// <summary>
        /// Per-side map from CNode ID to the last CNode registered under that ID. Both keys are
        /// added in the constructor, so indexing by Left or Right does not throw; a duplicate ID
        /// overwrites the earlier entry.
        /// </summary>
        private Dictionary<TreeEn, Dictionary<string, CNode>> m_cnodes = new Dictionary<TreeEn, Dictionary<string, CNode>>();
        /// <summary>
        /// True while the control itself changes the trees; the AfterNodeSelect and AfterNodeDrop
        /// handlers return early so nothing reaches the owner.
        /// </summary>
        private bool m_lockEvents;

        #endregion variables


        #region properties

        public DoubleTreeEditor Editor => m_doubleTreeEditor;

        #endregion properties


        #region constructors

        /// <summary>
        /// Both panes start with the CreateLabel capability and no further parameter, and both
        /// trees route their select and drop events to the same handlers, which do not look at the
        /// sender.
        /// </summary>
        public DynDoubleTreeControl() {
            m_doubleTreeEditor = new DoubleTreeEditor (
                new DoubleTreeEditor.InitialParams(DoubleTreeEditor.ControlCapabilitiesEn.CreateLabel, null),
                new DoubleTreeEditor.InitialParams(DoubleTreeEditor.ControlCapabilitiesEn.CreateLabel, null));
            m_doubleTreeEditor.Dock = DockStyle.Fill;
            Controls.Add (m_doubleTreeEditor);

            m_cnodes.Add (TreeEn.Left, new Dictionary<string, CNode>());
            m_cnodes.Add (TreeEn.Right, new Dictionary<string, CNode>());

            m_doubleTreeEditor.TreeControlLeft.TreeView.AfterNodeSelect += TreeView_AfterNodeSelect;
            m_doubleTreeEditor.TreeControlRight.TreeView.AfterNodeSelect += TreeView_AfterNodeSelect;
            m_doubleTreeEditor.TreeControlLeft.TreeView.AfterNodeDrop += TreeView_AfterNodeDrop;
            m_doubleTreeEditor.TreeControlRight.TreeView.AfterNodeDrop += TreeView_AfterNodeDrop;
        }

        #endregion constructors


        #region functions


        public event DynLayoutDefs.NodeSelectedDelegate? nodeSelected;
        public event DynLayoutDefs.ValueChangedDelegate? valueChanged;
        public event System.Action<TreeEn, DBTreeListViewNode, CNode>? nodeAdded; 


        /// <summary>
        /// Adds one column head per pair, in list order. The sign of the width chooses the argument
        /// pattern: a value such as -80 is passed as width 80 with the first-column flag as the
        /// fourth argument, while a positive value passes the flag as the third. Only the first
        /// pair gets true for that flag, and BeginInit and EndInit bracket the batch.
        /// </summary>
        public void AddColumnHeads(TreeEn tree, List<KeyValuePair<string, int>> columns) {
            DBTreeListView dbTree = GetTreeListView (tree);

            dbTree.BeginInit();
            var first = true;
            foreach (var pair in columns) {
                if (pair.Value < 0) {
                    dbTree.AddColumnHead (pair.Key, pair.Value * -1, false, first);
                } else {
                    dbTree.AddColumnHead (pair.Key, pair.Value, first, null);
                }
                first = false;
            }
            dbTree.EndInit();
        }

        /// <summary>
        /// Replaces or extends the top level of one side. The tree is cleared unless clear is
        /// false, so a null sequence leaves it empty or unchanged; every node goes through AddNode
        /// with no parent, and children follow by recursion.
        /// </summary>
        public void AddNodes(TreeEn tree, IEnumerable<CNode> nodes, bool clear = true) {
            DBTreeListView dbTree = GetTreeListView (tree);

            // Both the local flag and the tree's own SelectedIndexChanged lock are held for the
            // whole batch, so adding nodes raises no selection events.
            m_lockEvents = true;
            dbTree.ManagedBeginUpdate();
            dbTree.LockSelectedIndexChangedEvent = true;
            if (clear) {
                dbTree.Nodes.Clear();
            }
            if (nodes != null) {
                foreach (var node in nodes)
                    AddNode (tree, null, node);
            }
            dbTree.LockSelectedIndexChangedEvent = false;
            m_lockEvents = false;
            dbTree.ManagedEndUpdate();
        }

        public DBTreeListViewNode? AddNode(TreeEn tree, CNode node) => AddNode(tree, null, node);

        /// <summary>
        /// The parent is found by searching the tree for a node whose tagged CNode has parent.ID;
        /// if none matches, the node is added at the top level.
        /// </summary>
        public DBTreeListViewNode? AddNode(TreeEn tree, CNode? parent, CNode node) => AddNodeDBT (tree, parent != null ? (DBTreeListViewNode?)GetOTNode (tree, parent.ID) : null, node);

        /// <summary>
        /// Registers the CNode in the side's lookup, appends a new tree node built from its name
        /// and ID under the given parent, then lets FinishAddInsertNode copy the display data and
        /// add the children. A null node adds nothing and returns null.
        /// </summary>
        private DBTreeListViewNode? AddNodeDBT(TreeEn tree, DBTreeListViewNode? parent, CNode? node) {
            DBTreeListView dbTree = GetTreeListView (tree);

            if (node == null) {
                return null;
            }

            if (m_cnodes[tree].ContainsKey (node.ID)) {
                m_cnodes[tree][node.ID] = node;
            } else {
                m_cnodes[tree].Add (node.ID, node);
            }

            var nodeTree = dbTree.AddNode (parent, new DBTreeListViewNode (node.Name, node.ID), true, -1);
            FinishAddInsertNode (tree, nodeTree, node);
            return nodeTree;
        }

        /// <summary>
        /// Places the node at the given top-level index instead of appending it, then finishes it
        /// the same way as an appended node.
        /// </summary>
        public DBTreeListViewNode? InsertNode(TreeEn tree, int index, CNode node) {
            DBTreeListView dbTree = GetTreeListView (tree);

            DBTreeListViewNode nodeTree = dbTree.InsertNode (index, new DBTreeListViewNode (node.Name, node.ID), true);
            FinishAddInsertNode (tree, nodeTree, node);
            return nodeTree;
        }

        /// <summary>
        /// Shared tail of adding and inserting: tags the tree node with its CNode so later searches
        /// can find it, and copies the image index (negative values keep the default), the column
        /// texts and the enabled state. It then expands the node and adds each child CNode beneath
        /// it, depth first. nodeAdded fires after the children, so a child's notification comes
        /// before its parent's.
        /// </summary>
        private void FinishAddInsertNode(TreeEn tree, DBTreeListViewNode? nodeTree, CNode node) {
            if (nodeTree != null) {
                nodeTree.Tag = node;
                if (node.ImageIndex >= 0) {
                    nodeTree.ImageIndex = node.ImageIndex;
                }

                if (node != null && node.ColText != null) {
                    foreach (var c in node.ColText) {
                        nodeTree.GetCellInfo (c.Key).Text = c.Value;
                    }
                }
                nodeTree.SetEnabled (node.Enabled);
                nodeTree.ExpandAll();
            }

            foreach (var n in node.ChildNodes) {
                AddNodeDBT (tree, nodeTree, n);
            }

            nodeAdded?.Invoke (tree, nodeTree, node);
        }

        /// <summary>
        /// Looks the node up by its tree ID, removes it from the view and drops the matching lookup
        /// entry; an unknown ID changes nothing.
        /// </summary>
        public void RemoveNode(TreeEn tree, string id) {
            var node = GetTreeListView (tree).GetNodeByID (id);
            if (node == null) {
                return;
            }
            GetTreeListView (tree).RemoveNode (node);
            if (m_cnodes[tree].ContainsKey (id)) {
                m_cnodes[tree].Remove (id);
            }
        }

        /// <summary>
        /// Clears the ID lookups of both sides before emptying the given tree's nodes.
        /// </summary>
        public void RemoveNodes(TreeEn tree) {
            m_cnodes[TreeEn.Left].Clear();
            m_cnodes[TreeEn.Right].Clear();

            GetTreeListView (tree).RemoveChildNodes (null);
            GetTreeListView (tree).ClearTree();
        }

        /// <summary>
        /// Keeps the existing tree node and its position but swaps in the new tag, name and the
        /// column texts listed by the new CNode, and moves the lookup entry from the old ID to the
        /// new one. The old entry is removed even when no tree node carries the old ID, in which
        /// case nothing is added.
        /// </summary>
        public void ReplaceNode(TreeEn tree, CNode oldNode, CNode newNode) {
            var node = (DBTreeListViewNode?)GetOTNode (tree, oldNode.ID);
            if (m_cnodes[tree].ContainsKey (oldNode.ID)) {
                m_cnodes[tree].Remove (oldNode.ID);
            }
            if (node == null) {
                return;
            }

            node.Tag = newNode;
            node.Name = newNode.Name;

            if (newNode.ColText != null) {
                foreach (var c in newNode.ColText) {
                    node.GetCellInfo (c.Key).Text = c.Value;
                }
            }

            // Dictionary.Add throws if another CNode is already registered under the new ID.
            m_cnodes[tree].Add (newNode.ID, newNode);
        }

        /// <summary>
        /// Any value other than Left selects the right pane.
        /// </summary>
        public DBTreeListView GetTreeListView(TreeEn tree) => tree == TreeEn.Left ? m_doubleTreeEditor.TreeControlLeft.TreeView : m_doubleTreeEditor.TreeControlRight.TreeView;

        #region nodeID/Nodes
        /// <summary>
        /// Only top-level nodes are listed, in display order; children are not visited.
        /// </summary>
        public List<string> GetNodesID(TreeEn tree) {
            var ids = new List<string>();
            foreach (DBTreeListViewNode node in GetTreeListView (tree).Nodes) {
                ids.Add (node.ID);
            }
            return ids;
        }

        /// <summary>
        /// Prefers the registered CNode for each selected ID. For an unregistered node it builds a
        /// bare CNode with that ID, whose Tag is the tagged CNode's own Tag, or the raw tree tag
        /// otherwise.
        /// </summary>
        public List<CNode> GetSelectedNodes(TreeEn tree) {
            var nodes = new List<CNode>();

            foreach (DBTreeListViewNode n in GetTreeListView (tree).SelectedNodes) {
                if (!m_cnodes[tree].TryGetValue (n.ID, out var cNode)) {
                    cNode = new CNode() {
                        ID = n.ID,
                    };
                    if (n.Tag != null && n.Tag is CNode) {
                        cNode.Tag = ((CNode)n.Tag).Tag;
                    } else {
                        cNode.Tag = n.Tag;
                    }
                }

                nodes.Add (cNode);
            }

            return nodes;
        }

        /// <summary>
        /// Builds fresh CNode objects for the top-level nodes only, carrying just the ID and the
        /// unwrapped tag; name, columns and children are not filled in.
        /// </summary>
        public List<CNode> GetNodes(TreeEn tree) {
            var nodes = new List<CNode>();

            foreach (DBTreeListViewNode n in GetTreeListView (tree).Nodes) {
                var cNode = new CNode() {
                    ID = n.ID,
                };
                if (n.Tag != null && n.Tag is CNode) {
                    cNode.Tag = ((CNode)n.Tag).Tag;
                } else {
                    cNode.Tag = n.Tag;
                }

                nodes.Add (cNode);
            }

            return nodes;
        }

        /// <summary>
        /// Returns the CNode attached to the first tree node whose tagged ID matches, or null when
        /// there is none.
        /// </summary>
        public CNode? GetNode(TreeEn tree, string id) {
            Node node = GetOTNode (tree, id);
            if (node == null) {
                return null;
            }
            if (!(node.Tag is CNode)) {
                return null; ;
            }
            return (CNode)node.Tag;
        }
        protected Node? GetOTNode(TreeEn tree, string id) => GetOTNode (id, GetTreeListView (tree).Nodes);

        /// <summary>
        /// Depth-first search by the ID of the tagged CNode rather than by the tree node's own ID.
        /// A node whose tag is not a CNode is skipped together with its whole subtree.
        /// </summary>
        protected Node? GetOTNode(string id, NodeCollection nodes) {
            foreach (DBTreeListViewNode n in nodes) {
                if (n.Tag is CNode) {
                    if (((CNode)n.Tag).ID == id) {
                        return n;
                    } else if (n.HasChildNodes) {
                        var result = GetOTNode (id, n.Nodes);
                        if (result != null) {
                            return result;
                        }
                    }
                }
            }
            return null;
        }
        #endregion nodeID/Nodes

        /// <summary>
        /// Clears the current selection and selects the first node, in depth-first order, whose
        /// tree ID matches; an unknown ID leaves nothing selected. The locks keep this programmatic
        /// selection from being reported through nodeSelected.
        /// </summary>
        public void SetSelectedNodeID(TreeEn tree, string id) {
            m_lockEvents = true;
            var dbTree = GetTreeListView (tree);
            dbTree.LockSelectedIndexChangedEvent = true;
            dbTree.SelectedNodes.Clear();
            dbTree.SelectedNode = null;
            SelectNode (tree, id, dbTree.Nodes);
            dbTree.LockSelectedIndexChangedEvent = false;
            m_lockEvents = false;
        }

        // Adds the images to the image list
        public void SetImages(string[] images) {
            // Images are appended to the current list, so a second call extends it and the
            // existing image indexes stay valid. A null or empty array leaves the list and the
            // trees untouched.
            if (images == null || images.Length == 0) {
                return;
            }
            // The icon size comes from the standard font size, truncated to an integer, so 9.75
            // becomes 9.
            var iconSize = (int)IxdalinStyle.GetFontContent (IxdalinStyle.Size.Standard).Font.Size;
            foreach (var image in images) {
                // Names known as font icons are rendered from the icon font, in the icon's first
                // color when it has one; other names are loaded as ordinary images.
                if (DynImageButton.TryGetIxdalinIcon (image, out var icon)) {
                    if (icon.Colors != null && icon.Colors.Length > 0) {
                        m_imageList.Images.Add (IconManager.GetImageFromIxdalinFont (icon.IconText, icon.Colors[0], iconSize));
                    } else {
                        m_imageList.Images.Add (IconManager.GetImageFromIxdalinFont (icon.IconText, iconSize));
                    }
                } else {
                    m_imageList.Images.Add (IconManager.GetImage (image));    
                }
            }
            m_doubleTreeEditor.TreeControlLeft.TreeView.ImageList = m_imageList;
            m_doubleTreeEditor.TreeControlRight.TreeView.ImageList = m_imageList;
        }

        /// <summary>
        /// Replaces the shared list outright, so later calls to the string overload append to the
        /// supplied list.
        /// </summary>
        public void SetImages(ImageList images) {
            m_imageList = images; 
            m_doubleTreeEditor.TreeControlLeft.TreeView.ImageList = m_imageList;
            m_doubleTreeEditor.TreeControlRight.TreeView.ImageList = m_imageList;
        }

        /// <summary>
        /// indexNode counts nodes in the flattened order used by GetNodeByFlatIndex; when DbNode
        /// yields null, nothing changes.
        /// </summary>
        public void SetNodeText (TreeEn tree, int indexNode, int indexCol, string text) {
            var node = GetTreeListView(tree).GetNodeByFlatIndex (indexNode).DbNode();
            if (node == null) {
                return;
            }
            node.GetCellInfo (indexCol).Text = text;
        }

        /// <summary>
        /// Stops at the first match so only one node is selected, and returns whether the ID was
        /// found in this subtree.
        /// </summary>
        private bool SelectNode(TreeEn tree, string id, NodeCollection nodes) {
            foreach (DBTreeListViewNode n in nodes) {
                if (n.ID == id) {
                    GetTreeListView (tree).SelectedNode = n;
                    return true;
                } else if (n.HasChildNodes) {
                    if (SelectNode(tree, id, n.Nodes)) {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Records the sort column and direction on the tree, then sorts the nodes of that side.
        /// </summary>
        public void Sort(TreeEn tree, int colIndex, eSortDirection sortDirection) {
            var dbTree = GetTreeListView (tree);
            dbTree.SortColumnIndex = colIndex;
            dbTree.ColumnHeaderSortDirection = sortDirection;
            dbTree.SortNodes (dbTree.Nodes, true);
        }

        #region events

        /// <summary>
        /// Reports a user selection by tree ID, or an empty string when the event carries no node.
        /// </summary>
        private void TreeView_AfterNodeSelect (object sender, AdvTreeNodeEventArgs e) {
            if (m_lockEvents) {
                return;
            }

            var node = (DBTreeListViewNode?)e.Node;
            nodeSelected?.Invoke (node != null ? node.ID : "");
        }

        /// <summary>
        /// A user drop is reported as a value change with no control argument.
        /// </summary>
        private void TreeView_AfterNodeDrop (object sender, TreeDragDropEventArgs e) {
            if (m_lockEvents) {
                return;
            }
            valueChanged?.Invoke (null);
        }
        #endregion events

        #endregion functions



        #region IControl

        #region variables

        #endregion variables

        #region properties

        #endregion properties


        #region functions

        #endregion functions


        #region events

        /// <summary>
        /// These explicit IControl members forward to the panel's own events and properties, so
        /// callers working through the interface act directly on this panel.
        /// </summary>
        event EventHandler IControl.TextChanged {
            add => TextChanged += value;
            remove => TextChanged -= value;
        }

        event EventHandler IControl.Click {
            add => this.Click += value;
            remove => this.Click -= value;
        }

        bool IControl.Enabled {
            get => this.Enabled;
            set => this.Enabled = value;
        }

        int IControl.Height {
            get => this.Height;
            set => this.Height = value;
        }

        int IControl.Left {
            get => this.Left;
            set => this.Left = value;
        }

        string IControl.Name {
            get => this.Name;
            set => this.Name = value;
        }

        int IControl.Top {
            get => this.Top;
            set => this.Top = value;
        }

        int IControl.Width {
            get => this.Width;
            set => this.Width = value;
        }
        #endregion events


        #region nested types

        #endregion nested types

        #endregion IControl
    }
}
