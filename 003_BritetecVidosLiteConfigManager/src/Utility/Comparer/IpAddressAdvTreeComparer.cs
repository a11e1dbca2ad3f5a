/*
 * Orders AdvTree nodes by the text of one column and treats dotted or colon-separated numbers as
 * fixed-width groups, so addresses sort numerically. Compare takes the sort text from
 * DBTreeListViewNode.GetSortValue, or else from the node's cell. It then puts empty values last,
 * zero-pads strings that start with a digit through expandV4, and applies the column header's
 * current direction.
 */
using System.Collections;
using System.Text;

using DevComponents.AdvTree;

using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    public class IpAddressAdvTreeComparer : IComparer
    {
        private ColumnHeader m_columnHeader;
        private int m_col;

        public IpAddressAdvTreeComparer(ColumnHeader columnHeader, int col)
        {
            m_columnHeader = columnHeader;
            m_col = col;
        }

        private string expandV4(string url)
        {
            StringBuilder expanded = new StringBuilder();
            int val = 0;
            foreach (char ch in url)
            {
                if (char.IsDigit(ch))
                {
                    val = val * 10 + (ch - '0');
                }
                if (ch == '.' || ch == ':')
                {
                    expanded.Append(val.ToString("D3"));
                    val = 0;
                }
            }
            expanded.Append(val.ToString("D3"));
            return expanded.ToString();
        }

        public int Compare(object x, object y)
        {
            // The direction is read on every call, so a change to the header's SortDirection takes
            // effect without a new comparer.
            int orderMult = (m_columnHeader.SortDirection == eSortDirection.Ascending) ? 1 : -1;
            if (x == null || y == null)
            {
                return 0;
            }
            string xStr = string.Empty;
            string yStr = string.Empty;

            var Node1 = x as DBTreeListViewNode;
            var Node2 = y as DBTreeListViewNode;
            if (Node1 != null)
            {
                xStr = Node1.GetSortValue(m_col);
            }
            else
            {
                // For a plain Node, a column index outside its cells leaves the text empty.
                var Node = x as Node;
                if (m_col >= 0 && Node.Cells.Count > m_col)
                {
                    xStr = Node.Cells[m_col].Text;
                }
            }
            if (Node2 != null)
            {
                yStr = Node2.GetSortValue(m_col);
            }
            else
            {
                var Node = y as Node;
                if (m_col >= 0 && Node.Cells.Count > m_col)
                {
                    yStr = Node.Cells[m_col].Text;
                }
            }
            // Empty text sorts after non-empty text in both directions, because these results are
            // not multiplied by orderMult.
            if (xStr.Length == 0 || yStr.Length == 0)
            {
                if (xStr.Length == 0 && yStr.Length == 0)
                {
                    return 0;
                }
                else if (xStr.Length == 0 && yStr.Length != 0)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            // Strings are expanded only when both start with a digit. Otherwise they use
            // culture-sensitive string order.
            if (char.IsDigit(xStr[0]) && char.IsDigit(yStr[0]))
            {
                xStr = expandV4(xStr);
                yStr = expandV4(yStr);
            }
            return orderMult * xStr.CompareTo(yStr);
        }
    }
}
