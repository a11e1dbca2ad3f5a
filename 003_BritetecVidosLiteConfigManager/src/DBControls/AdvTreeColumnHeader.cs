/*
 * Column header for a DevComponents AdvTree that separates a single click, which sorts, from a
 * double click, which resizes the column to fit its widest text. A click starts a 300 ms timer.
 * MouseUp and DoubleClick set flags during that window, and when the timer fires it sorts only if
 * the mouse was released and no double click came. Sorting moves this column through its
 * directions, clears the direction on every other column, and then sorts the node tree
 * recursively, child lists first. Auto-sizing measures the header texts, any open edit control and
 * every reachable cell of this column, then takes the largest width.
 */
using DevComponents.AdvTree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// Acts as both a sort trigger and an auto-size trigger for one column of a DBTreeListView or a
    /// plain AdvTree.
    /// </summary>
    public class AdvTreeColumnHeader : DevComponents.AdvTree.ColumnHeader, IAdvTreeColumnHeader
    {
        /// <summary>
        /// When true, the sort cycle is None → Ascending → Descending → None, and None restores the
        /// order given by s_orderComparer. When false, Descending goes back to Ascending.
        /// </summary>
        public bool TripleState;

        /// <summary>
        /// Set by AutoSize and cleared by each Click. If it is set while the click timer is
        /// pending, that timer does not sort.
        /// </summary>
        private bool m_doubleClick = false;
        /// <summary>
        /// Set by MouseUp. The timer sorts only when the button was released within the 300 ms
        /// window.
        /// </summary>
        private bool m_mouseReleased = false;

        /// <summary>
        /// Column position used for cell lookups. -1 means AutoSize looks it up with
        /// Columns.IndexOf at call time.
        /// </summary>
        private int m_index = -1;

        /// <summary>
        /// Shared by all headers. SortNodes(NodeCollection) uses it whenever SortDirection is None.
        /// </summary>
        static OrderAdvTreeComparer s_orderComparer = new OrderAdvTreeComparer();

        public AdvTreeColumnHeader() : base()
        {
            // Create header for add empty column
            AdvTreeColumnHeaderPriv();
        }

        public AdvTreeColumnHeader(int index, bool tripleState = false)
        {
            m_index = index;
            TripleState = tripleState;

            // Turns off the base header's own sorting. Ordering is applied only by SortNodes,
            // which the click timer calls.
            SortingEnabled = false;

            // Comparer used by SortNodes(NodeCollection) for both Ascending and Descending, built
            // for this header and its column index.
            SortComparer = new StringAdvTreeComparer(this, index);

            AdvTreeColumnHeaderPriv();
        }

        /// <summary>
        /// Setup shared by both constructors. It routes DoubleClick to AutoSize, and turns off the
        /// base auto-width and double-click auto-size so that only the Width.Absolute set here
        /// applies.
        /// </summary>
        private void AdvTreeColumnHeaderPriv()
        {
            Click += AdvTreeColumnHeader_Click;
            MouseUp += AdvTreeColumnHeader_MouseUp;
            DoubleClick += AutoSize;
            Width.AutoSize = false;
            DoubleClickAutoSize = false;
        }

        void AdvTreeColumnHeader_MouseUp(object sender, MouseEventArgs e)
        {
            m_mouseReleased = true;
        }

        /// <summary>
        /// DoubleClick handler. Going through AutoSize also sets m_doubleClick, which cancels the
        /// sort the first click of the double click scheduled.
        /// </summary>
        public void AutoSize(object sender, EventArgs e)
        {
            AutoSize(false);
        }

        /// <summary>
        /// Collects candidate widths and sets Width.Absolute to their maximum. Candidates are the
        /// header, group and aux texts plus 14, the active edit control's text, and each node cell
        /// of this column plus 14. Example: header 60 gives 74, cells 40 and 90 give 54 and 104, so
        /// the width becomes 104. With withCurrent true and a current width of 120, the result is
        /// 120, so the column never shrinks.
        /// </summary>
        public void AutoSize(bool withCurrent = false)
        {
            // Set before anything else, so a pending click timer skips sorting even if this method
            // throws.
            m_doubleClick = true;
            var tree = AdvTree;
            if (tree == null)
            {
                throw new InvalidOperationException("Cannot obtain reference to parent tree control, column might not be parented.");
            }
            List<int> widths = new List<int>();

            // This entry is always added, so the list is never empty and Max() cannot throw.
            widths.Add(TextRenderer.MeasureText(Text, tree.Font).Width + 14);
            var pageColumn = Tag as ColumnsDescriptor;
            if (pageColumn != null)
            {
                if (!string.IsNullOrEmpty(pageColumn.GroupHeader))
                {
                    widths.Add(TextRenderer.MeasureText(pageColumn.GroupHeader, tree.Font).Width + 14);
                }
                if (!string.IsNullOrEmpty(pageColumn.AuxHeader))
                {
                    widths.Add(TextRenderer.MeasureText(pageColumn.AuxHeader, tree.Font).Width + 14);
                }
            }

            // Only a DBTreeListView adds cell widths. On a plain AdvTree only the header texts are
            // measured.
            var treeList = tree as DBTreeListView;
            if (treeList != null)
            {
                int index = m_index;
                if (index == -1)
                {
                    // If the header is not found, index stays -1 and GetNodesWidth measures no
                    // cells.
                    index = treeList.Columns.IndexOf(this);
                }

                // We have to compute the width of cell in edition mode because when we are in this mode, the value is stored in the edit control
                var editControInfo = treeList.ActiveEditControl?.Invoke();
                // While a cell is being edited, its value lives in the edit control, so that
                // control's text is measured instead. This happens only when the edited cell sits
                // in this column.
                if (editControInfo != null && editControInfo.Cell.Parent.Cells.IndexOf(editControInfo.Cell) == index)
                {
                    var sizeActiveCell = TextRenderer.MeasureText(editControInfo.Control.Text, editControInfo.Control.Font);
                    widths.Add(sizeActiveCell.Width);
                }
                GetNodesWidth(tree, treeList.Nodes, widths, index);
            }

            if (withCurrent)
            {
                widths.Add(Width.Absolute);
            }
            Width.Absolute = widths.Max();

            // Notifies the DBTreeListView after the width changes. Nothing is sent for other tree
            // types.
            treeList?.SendColumSizeChanged(this);
        }

        /// <summary>
        /// Walks nodes depth first and adds a width for each node's Cell text and each
        /// DBTreeListViewNode cell-info text at the given index. It descends only into children of
        /// DBTreeListViewNode nodes. With index -1 it measures nothing but still recurses.
        /// </summary>
        private void GetNodesWidth(AdvTree tree, NodeCollection nodes, List<int> widths, int index)
        {
            foreach (Node node in nodes)
            {
                int margin = 14;
                if (node != null)
                {
                    if (index != -1 && node.Cells.Count > index)
                    {
                        Cell cell = node.Cells[index];
                        if (cell != null)
                        {
                            Size sizeCell = TextRenderer.MeasureText(cell.Text, tree.Font);
                            widths.Add(margin + sizeCell.Width);
                        }
                    }

                    DBTreeListViewNode dbNode = node.DbNode();
                    if (dbNode != null)
                    {
                        DBTreeListViewNode.CellInfo cellInfo = null;
                        if (index != -1)
                        {
                            cellInfo = dbNode.GetCellInfo(index);
                        }

                        if (cellInfo != null)
                        {
                            Size size = TextRenderer.MeasureText(cellInfo.Text, tree.Font);
                            widths.Add(margin + size.Width);
                        }

                        if (node.HasChildNodes)
                        {
                            GetNodesWidth(tree, node.Nodes, widths, index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the direction to the next step: None → Ascending, Ascending → Descending,
        /// Descending → None or Ascending depending on TripleState. It then re-sorts the whole tree
        /// and re-marks odd/even rows, because the row positions have changed. It does nothing when
        /// the header is not in a tree.
        /// </summary>
        public void SortNodes()
        {
            if (AdvTree == null)
            {
                return;
            }

            //Reset sort direction for other colomns
            foreach (DevComponents.AdvTree.ColumnHeader column in AdvTree.Columns)
            {
                if (column != this)
                {
                    column.SortDirection = eSortDirection.None;
                }
            }

            switch (SortDirection)
            {
                case eSortDirection.Ascending:
                    SortDirection = eSortDirection.Descending;
                    break;
                case eSortDirection.Descending:
                    SortDirection = (TripleState) ? eSortDirection.None : eSortDirection.Ascending;
                    break;
                default:
                    SortDirection = eSortDirection.Ascending;
                    break;
            }

            var treeList = AdvTree as DBTreeListView;
            if (treeList != null)
            {
                SortNodes(treeList.Nodes);
                treeList.MarkOddEven();
            }
        }

        // validate nodes
        private bool IsValidCollection(NodeCollection nodes)
        {
            // A null or empty collection, or one holding any null entry, is rejected so that
            // SortNodes skips it.
            if (nodes == null || nodes.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sorts children before their parent list. Only the first subNodeCount entries are sorted,
        /// where subNodeCount counts the DBTreeListViewNode items. Entries past that count keep
        /// their positions.
        /// </summary>
        public void SortNodes(NodeCollection nodes)
        {
            if (AdvTree == null || !IsValidCollection(nodes))
            {
                return;
            }

            // Number of subnodes
            int subNodeCount = 0;

            // Sort subnodes first

            // Do not sort unconstructed nodes
            for (int i = 0, n = nodes.Count; i < n; i++)
            {
                var node = nodes[i] as DBTreeListViewNode;
                if (node != null)
                {
                    // sort sub-nodes
                    bool expandOnDemand = (node.Type & (uint)eTreeListViewType.ExpandOnDemandNode) != 0;
                    bool sortedOnDemand = (node.Type & (uint)eTreeListViewType.SortedOnDemandNode) != 0;

                    if ((node.Nodes != null && (!expandOnDemand || sortedOnDemand)))
                    {
                        SortNodes(node.Nodes);
                    }
                    subNodeCount++;
                }
            }
            if (subNodeCount > 0)
            {
                // Direction None falls back to the shared order comparer, so going back to None
                // restores that order rather than leaving the last sort in place.
                nodes.Sort(0, subNodeCount, (SortDirection != eSortDirection.None) ? SortComparer : s_orderComparer);
            }
        }

        /// <summary>
        /// Each click starts a fresh one-shot 300 ms timer. SynchronizingObject makes Elapsed run
        /// on the tree's UI thread, so SortNodes can touch the controls.
        /// </summary>
        private void AdvTreeColumnHeader_Click(object sender, EventArgs e)
        {
            m_doubleClick = false;
            m_mouseReleased = false;
            var timer = new System.Timers.Timer(300);
            timer.Elapsed += Timer_Elapsed;
            timer.SynchronizingObject = AdvTree;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var timer = sender as System.Timers.Timer;
            if (timer == null)
            {
                return;
            }
            // Unhooking and stopping makes each timer fire only once.
            timer.Elapsed -= Timer_Elapsed;
            timer.Stop();
            if (!m_doubleClick && m_mouseReleased)
            {
                SortNodes();
            }

            // Clears both flags so the next click starts from a known state.
            m_doubleClick = m_mouseReleased = false;
        }
    }
}
