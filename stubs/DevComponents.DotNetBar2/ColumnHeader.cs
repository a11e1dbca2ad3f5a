// Stand-in for DevComponents.AdvTree ColumnHeader, its width and collection: the column headers of the multi-column tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.AdvTree
{
    public enum eSortDirection { None, Ascending, Descending }

    /// <summary>
    /// Width of a column: Absolute pixels, or Relative percent of the tree's client width when
    /// Relative is above zero.
    /// </summary>
    public class ColumnWidth
    {
        private int m_absolute = 100;
        private int m_relative;
        internal ColumnHeader Owner;

        public int Absolute
        {
            get { return m_absolute; }
            set
            {
                if (m_absolute != value)
                {
                    m_absolute = value;
                    Owner?.OnWidthChanged();
                }
            }
        }

        public int Relative
        {
            get { return m_relative; }
            set
            {
                if (m_relative != value)
                {
                    m_relative = value;
                    Owner?.OnWidthChanged();
                }
            }
        }

        public bool AutoSize { get; set; }
    }

    public class ColumnHeader
    {
        private bool m_visible = true;
        private eSortDirection m_sortDirection;

        public ColumnHeader()
        {
            Width = new ColumnWidth { Owner = this };
        }

        public string Text { get; set; } = "";

        public string Name { get; set; } = "";

        public object Tag { get; set; }

        public ColumnWidth Width { get; }

        public int MinimumWidth { get; set; }

        public bool DoubleClickAutoSize { get; set; } = true;

        /// <summary>
        /// As the last visible column, widens to fill the rest of the tree's width.
        /// </summary>
        public bool StretchToFill { get; set; }

        /// <summary>
        /// A click on the header sorts the rows by this column when set.
        /// </summary>
        public bool SortingEnabled { get; set; } = true;

        public IComparer SortComparer { get; set; }

        public eSortDirection SortDirection
        {
            get { return m_sortDirection; }
            set
            {
                m_sortDirection = value;
                AdvTree?.RequestPaint();
            }
        }

        /// <summary>
        /// The name of an ElementStyle in the tree's Styles that draws this header.
        /// </summary>
        public string StyleNormal { get; set; } = "";

        /// <summary>
        /// Background of this column's cells in selected rows (cells drawn in the row's own style).
        /// </summary>
        public Color CellsBackColor { get; set; } = Color.Empty;

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    AdvTree?.InvalidateLayout();
                }
            }
        }

        /// <summary>
        /// Header rectangle in content coordinates (not scrolled).
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                AdvTree?.EnsureLayout();
                return LayoutBounds;
            }
        }

        internal Rectangle LayoutBounds { get; set; }

        public AdvTree AdvTree { get; internal set; }

        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;

        internal void OnWidthChanged()
        {
            AdvTree?.InvalidateLayout();
        }

        internal void RaiseClick(EventArgs e) => Click?.Invoke(this, e);
        internal void RaiseDoubleClick(EventArgs e) => DoubleClick?.Invoke(this, e);
        internal void RaiseMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        internal void RaiseMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);

        public override string ToString()
        {
            return Text;
        }
    }

    public class ColumnHeaderCollection : IEnumerable<ColumnHeader>, IEnumerable
    {
        private readonly List<ColumnHeader> m_list = new List<ColumnHeader>();
        private readonly AdvTree m_tree;

        internal ColumnHeaderCollection(AdvTree tree)
        {
            m_tree = tree;
        }

        public int Count => m_list.Count;

        public ColumnHeader this[int index] => m_list[index];

        public int Add(ColumnHeader column)
        {
            column.AdvTree = m_tree;
            m_list.Add(column);
            m_tree.InvalidateLayout();
            return m_list.Count - 1;
        }

        public void RemoveAt(int index)
        {
            m_list[index].AdvTree = null;
            m_list.RemoveAt(index);
            m_tree.InvalidateLayout();
        }

        public void Clear()
        {
            foreach (ColumnHeader c in m_list)
            {
                c.AdvTree = null;
            }
            m_list.Clear();
            m_tree.InvalidateLayout();
        }

        public int IndexOf(ColumnHeader column) => m_list.IndexOf(column);

        public IEnumerator<ColumnHeader> GetEnumerator() => m_list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_list.GetEnumerator();
    }
}
