using System;
using System.Collections;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    /// <summary>
    /// Sorts tree nodes by the text of one column in the header's sort direction, ignoring case;
    /// equal texts go to the second comparer when one is given. Empty cells sort last.
    /// </summary>
    public class StringAdvTreeComparer : IComparer
    {
        private readonly ColumnHeader m_columnHeader;
        private readonly int m_col;
        private readonly IComparer m_secondComparer;

        public StringAdvTreeComparer(ColumnHeader columnHeader, int col, IComparer secondComparer = null)
        {
            m_columnHeader = columnHeader;
            m_col = col;
            m_secondComparer = secondComparer;
        }

        public int Compare(object x, object y)
        {
            string xStr = CellText(x, m_col), yStr = CellText(y, m_col);
            if (xStr.Length == 0 || yStr.Length == 0)
                return xStr.Length == yStr.Length ? 0 : (xStr.Length == 0 ? 1 : -1);
            int orderMult = (m_columnHeader.SortDirection == eSortDirection.Ascending) ? 1 : -1;
            int result = string.Compare(xStr, yStr, StringComparison.CurrentCultureIgnoreCase);
            if (result == 0 && m_secondComparer != null)
                return m_secondComparer.Compare(x, y);
            return orderMult * result;
        }

        private static string CellText(object item, int col)
        {
            if (item is DBTreeListViewNode dbNode)
                return dbNode.GetSortValue(col) ?? "";
            var node = item as Node;
            return node != null && col >= 0 && col < node.Cells.Count ? node.Cells[col].Text ?? "" : "";
        }
    }

    /// <summary>
    /// The order without a sort column: nodes by their ID, numbers by value.
    /// </summary>
    public class OrderAdvTreeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            string a = (x as DBTreeListViewNode)?.ID ?? "", b = (y as DBTreeListViewNode)?.ID ?? "";
            long va, vb;
            if (long.TryParse(a, out va) && long.TryParse(b, out vb))
                return va.CompareTo(vb);
            return string.CompareOrdinal(a, b);
        }
    }
}
