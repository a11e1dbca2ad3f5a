// Stand-in for DevComponents.AdvTree Node, Cell and their collections: the rows and cells of the multi-column tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace DevComponents.AdvTree
{
    /// <summary>
    /// One row of the tree. Cell 0 holds the node's own text and image; more cells fill the other
    /// columns.
    /// </summary>
    public class Node : Component
    {
        private readonly CellCollection m_cells;
        private NodeCollection m_nodes;
        private bool m_expanded;
        private bool m_visible = true;
        internal AdvTree m_tree;

        public Node()
        {
            m_cells = new CellCollection(this);
            m_cells.Add(new Cell());
        }

        public Node(string text) : this()
        {
            Text = text;
        }

        public CellCollection Cells => m_cells;

        public NodeCollection Nodes => m_nodes ?? (m_nodes = new NodeCollection(this));

        public Node Parent { get; internal set; }

        /// <summary>
        /// The tree that holds this node, found through the root node.
        /// </summary>
        public AdvTree TreeControl
        {
            get
            {
                Node n = this;
                while (n.Parent != null)
                {
                    n = n.Parent;
                }
                return n.m_tree;
            }
        }

        public object Tag { get; set; }

        public string Name { get; set; } = "";

        public string Text
        {
            get { return m_cells[0].Text; }
            set { m_cells[0].Text = value; }
        }

        public int ImageIndex
        {
            get { return m_cells[0].Images.ImageIndex; }
            set { m_cells[0].Images.ImageIndex = value; Invalidate(); }
        }

        public bool Selectable { get; set; } = true;

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Shown as a tooltip while the mouse is over the node.
        /// </summary>
        public string Tooltip { get; set; } = "";

        public bool IsMouseOver => TreeControl != null && TreeControl.MouseOverNode == this;

        /// <summary>
        /// Whether the row is currently in the tree's client area.
        /// </summary>
        public bool IsDisplayed => TreeControl != null && IsVisible && TreeControl.IsDisplayed(this);

        /// <summary>
        /// The sibling before this node, or null.
        /// </summary>
        public Node PrevNode
        {
            get
            {
                int index = Index;
                return index > 0 ? OwnerCollection[index - 1] : null;
            }
        }

        public bool FullRowBackground { get; set; }

        public Control HostedControl
        {
            get { return m_cells[0].HostedControl; }
            set { m_cells[0].HostedControl = value; }
        }

        public ElementStyle Style { get; set; }
        public ElementStyle StyleMouseOver { get; set; }
        public ElementStyle StyleSelected { get; set; }
        public ElementStyle StyleExpanded { get; set; }

        /// <summary>
        /// Row rectangle in the tree's content coordinates (not scrolled).
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                TreeControl?.EnsureLayout();
                return LayoutBounds;
            }
        }

        internal Rectangle LayoutBounds { get; set; }

        internal NodeCollection OwnerCollection => Parent != null ? Parent.Nodes : m_tree?.Nodes;

        public int Index => OwnerCollection != null ? OwnerCollection.IndexOf(this) : -1;

        public int Level => Parent == null ? 0 : Parent.Level + 1;

        public bool HasChildNodes => m_nodes != null && m_nodes.Count > 0;

        /// <summary>
        /// Texts from the root down to this node, joined by the tree's PathSeparator.
        /// </summary>
        public string FullPath
        {
            get
            {
                string sep = TreeControl?.PathSeparator ?? ";";
                return Parent == null ? Text : Parent.FullPath + sep + Text;
            }
        }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    TreeControl?.InvalidateLayout();
                }
            }
        }

        /// <summary>
        /// Shown: visible itself and under expanded, visible parents.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (!m_visible)
                {
                    return false;
                }
                for (Node p = Parent; p != null; p = p.Parent)
                {
                    if (!p.m_visible || !p.m_expanded)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                if (value) Expand(); else Collapse();
            }
        }

        public bool IsSelected => TreeControl != null && TreeControl.SelectedNodes.Contains(this);

        public bool CanSelect => Selectable && Enabled && m_visible;

        public Cell SelectedCell { get; private set; }

        public void SetSelectedCell(Cell cell, eTreeAction action)
        {
            SelectedCell = cell;
            TreeControl?.OnCellSelected(cell, action);
        }

        public void Expand()
        {
            SetExpanded(true, eTreeAction.Code);
        }

        public void Collapse()
        {
            SetExpanded(false, eTreeAction.Code);
        }

        internal void SetExpanded(bool expanded, eTreeAction action)
        {
            if (m_expanded == expanded)
            {
                return;
            }
            AdvTree tree = TreeControl;
            m_expanded = expanded;
            if (tree != null)
            {
                tree.InvalidateLayout();
                tree.OnAfterExpandCollapse(this, expanded, action);
            }
        }

        public void ExpandAll()
        {
            Expand();
            foreach (Node n in Nodes)
            {
                n.ExpandAll();
            }
        }

        public void CollapseAll()
        {
            foreach (Node n in Nodes)
            {
                n.CollapseAll();
            }
            Collapse();
        }

        /// <summary>
        /// Expands the parents and scrolls the tree so that this node is in view.
        /// </summary>
        public void EnsureVisible()
        {
            for (Node p = Parent; p != null; p = p.Parent)
            {
                p.Expand();
            }
            TreeControl?.EnsureVisible(this);
        }

        public void BeginEdit()
        {
            TreeControl?.EditCell(m_cells[0], eTreeAction.Code);
        }

        public void Invalidate()
        {
            TreeControl?.RequestPaint();
        }

        public void Remove()
        {
            OwnerCollection?.Remove(this);
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Image shown in front of a cell's text: an Image, or an index into the tree's ImageList.
    /// </summary>
    public class CellImages : IDisposable
    {
        public Image Image { get; set; }

        public int ImageIndex { get; set; } = -1;

        internal Image Resolve(ImageList list)
        {
            if (Image != null)
            {
                return Image;
            }
            if (list != null && ImageIndex >= 0 && ImageIndex < list.Images.Count)
            {
                return list.Images[ImageIndex];
            }
            return null;
        }

        public void Dispose()
        {
            Image = null;
        }
    }

    /// <summary>
    /// One cell of a node, drawn in the column of the same index.
    /// </summary>
    public class Cell : IDisposable
    {
        private string m_text = "";
        private bool m_checked;
        private Control m_hostedControl;

        public Cell()
        {
        }

        public Cell(string text)
        {
            m_text = text ?? "";
        }

        public Node Parent { get; internal set; }

        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? "";
                Parent?.Invalidate();
            }
        }

        public CellImages Images { get; } = new CellImages();

        public bool Enabled { get; set; } = true;

        public bool Selectable { get; set; } = true;

        /// <summary>
        /// Mouse cursor over the cell; null keeps the default.
        /// </summary>
        public Cursor Cursor { get; set; }

        public bool ShowToolTips { get; set; } = true;

        public string Tooltip { get; set; } = "";

        public bool Checked
        {
            get { return m_checked; }
            set
            {
                m_checked = value;
                Parent?.Invalidate();
            }
        }

        /// <summary>
        /// A control shown over the cell; the tree adds it to its Controls and keeps it on the cell.
        /// </summary>
        public Control HostedControl
        {
            get { return m_hostedControl; }
            set
            {
                if (m_hostedControl == value)
                {
                    return;
                }
                AdvTree tree = Parent?.TreeControl;
                if (m_hostedControl != null && tree != null)
                {
                    tree.Controls.Remove(m_hostedControl);
                }
                m_hostedControl = value;
                tree?.InvalidateLayout();
            }
        }

        public ElementStyle StyleNormal { get; set; }
        public ElementStyle StyleSelected { get; set; }
        public ElementStyle StyleMouseOver { get; set; }
        public ElementStyle StyleMouseDown { get; set; }
        public ElementStyle StyleDisabled { get; set; }

        /// <summary>
        /// Cell rectangle in the tree's content coordinates (not scrolled).
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                Parent?.TreeControl?.EnsureLayout();
                return LayoutBounds;
            }
        }

        internal Rectangle LayoutBounds { get; set; }

        internal Rectangle TextBounds { get; set; }

        public void EnsureVisible()
        {
            Parent?.EnsureVisible();
        }

        public void Dispose()
        {
            HostedControl = null;
        }

        public override string ToString()
        {
            return m_text;
        }
    }

    public class CellCollection : IEnumerable<Cell>, IEnumerable
    {
        private readonly List<Cell> m_list = new List<Cell>();
        private readonly Node m_owner;

        internal CellCollection(Node owner)
        {
            m_owner = owner;
        }

        public int Count => m_list.Count;

        public Cell this[int index] => m_list[index];

        public int Add(Cell cell)
        {
            cell.Parent = m_owner;
            m_list.Add(cell);
            m_owner.TreeControl?.InvalidateLayout();
            return m_list.Count - 1;
        }

        public void Insert(int index, Cell cell)
        {
            cell.Parent = m_owner;
            m_list.Insert(index, cell);
            m_owner.TreeControl?.InvalidateLayout();
        }

        public void Remove(Cell cell)
        {
            m_list.Remove(cell);
            m_owner.TreeControl?.InvalidateLayout();
        }

        public void RemoveAt(int index)
        {
            m_list.RemoveAt(index);
            m_owner.TreeControl?.InvalidateLayout();
        }

        public int IndexOf(Cell cell) => m_list.IndexOf(cell);

        public bool Contains(Cell cell) => m_list.Contains(cell);

        /// <summary>
        /// Removes every cell after the first one, which carries the node's own text.
        /// </summary>
        public void Clear()
        {
            if (m_list.Count > 1)
            {
                m_list.RemoveRange(1, m_list.Count - 1);
            }
            m_owner.TreeControl?.InvalidateLayout();
        }

        public IEnumerator<Cell> GetEnumerator() => m_list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_list.GetEnumerator();
    }

    /// <summary>
    /// The child nodes of a node or the root nodes of a tree. Adding and removing raise the tree's
    /// node insert and remove events.
    /// </summary>
    public class NodeCollection : IList, IEnumerable<Node>
    {
        internal readonly List<Node> List = new List<Node>();
        private readonly Node m_ownerNode;
        private readonly AdvTree m_ownerTree;

        internal NodeCollection(Node owner)
        {
            m_ownerNode = owner;
        }

        internal NodeCollection(AdvTree owner)
        {
            m_ownerTree = owner;
        }

        private AdvTree Tree => m_ownerTree ?? m_ownerNode?.TreeControl;

        public int Count => List.Count;

        public Node this[int index] => List[index];

        public int Add(Node node)
        {
            return Add(node, eTreeAction.Code);
        }

        public virtual int Add(Node node, eTreeAction action)
        {
            InsertNode(List.Count, node, action);
            return List.IndexOf(node);
        }

        public void AddRange(Node[] nodes)
        {
            foreach (Node n in nodes)
            {
                Add(n);
            }
        }

        public virtual void Insert(int index, Node node)
        {
            InsertNode(index, node, eTreeAction.Code);
        }

        private void InsertNode(int index, Node node, eTreeAction action)
        {
            NodeCollection old = node.OwnerCollection;
            if (old != null)
            {
                int oldIndex = old.IndexOf(node);
                old.Remove(node, action);
                if (old == this && oldIndex < index)
                {
                    index--;
                }
            }
            AdvTree tree = Tree;
            node.Parent = m_ownerNode;
            node.m_tree = m_ownerTree;
            List.Insert(index, node);
            if (tree != null)
            {
                tree.InvalidateLayout();
                tree.OnAfterNodeInsert(node, action);
            }
        }

        public void Remove(Node node)
        {
            Remove(node, eTreeAction.Code);
        }

        public virtual void Remove(Node node, eTreeAction action)
        {
            int index = List.IndexOf(node);
            if (index >= 0)
            {
                RemoveNodeAt(index, action);
            }
        }

        private void RemoveNodeAt(int index, eTreeAction action)
        {
            Node node = List[index];
            AdvTree tree = Tree;
            tree?.OnBeforeNodeRemove(node, action);
            List.RemoveAt(index);
            tree?.ForgetNode(node);
            node.Parent = null;
            node.m_tree = null;
            if (tree != null)
            {
                tree.InvalidateLayout();
                tree.OnAfterNodeRemove(node, action);
            }
        }

        public virtual void Clear()
        {
            for (int i = List.Count - 1; i >= 0; i--)
            {
                RemoveNodeAt(i, eTreeAction.Code);
            }
        }

        public bool Contains(Node node) => List.Contains(node);

        public int IndexOf(Node node) => List.IndexOf(node);

        public void CopyTo(Node[] array, int index) => List.CopyTo(array, index);

        /// <summary>
        /// Sorts count nodes from index with an IComparer that receives the nodes; the sort is
        /// stable, so equal nodes keep their order.
        /// </summary>
        public void Sort(int index, int count, IComparer comparer)
        {
            var part = List.GetRange(index, count);
            var order = new Dictionary<Node, int>();
            for (int i = 0; i < part.Count; i++)
            {
                order[part[i]] = i;
            }
            part.Sort((a, b) =>
            {
                int r = comparer.Compare(a, b);
                return r != 0 ? r : order[a].CompareTo(order[b]);
            });
            for (int i = 0; i < count; i++)
            {
                List[index + i] = part[i];
            }
            Tree?.InvalidateLayout();
        }

        public IEnumerator<Node> GetEnumerator() => List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();

        object IList.this[int index]
        {
            get { return List[index]; }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsFixedSize => false;

        bool IList.IsReadOnly => false;

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => List;

        int IList.Add(object value) => Add((Node)value);

        bool IList.Contains(object value) => List.Contains(value as Node);

        int IList.IndexOf(object value) => List.IndexOf(value as Node);

        void IList.Insert(int index, object value) => Insert(index, (Node)value);

        void IList.Remove(object value) => Remove((Node)value);

        void IList.RemoveAt(int index) => Remove(List[index]);

        void ICollection.CopyTo(Array array, int index) => ((ICollection)List).CopyTo(array, index);
    }
}
