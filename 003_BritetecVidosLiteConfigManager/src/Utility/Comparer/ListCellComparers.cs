/*
 * Sorts list view items or grid rows by the text of one column. CellComparer reads the chosen cell
 * of each item as a string and hands both strings to CompareText, which each subclass fills in:
 * culture-aware text ignoring case, whole numbers, or IP addresses. Compare then negates the
 * subclass's result for a descending sort. Items of the wrong kind, or with too few cells, read as
 * an empty string, so they sort together with empty cells. CompareIp is public and static, so it
 * can order address strings without a list view or grid.
 */
using System;
using System.Collections;
using System.Net;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Controls;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    /// <summary>
    /// Sorts list view items or grid rows by the text of one column; descending sort order turns
    /// the result round.
    /// </summary>
    public abstract class CellComparer : IComparer
    {
        /// <summary>
        /// Picks how CellText reads an item: DataGridViewRow reads grid cells, and any other value
        /// treats the items as ListViewItem.
        /// </summary>
        private readonly ControlType m_controlType;
        /// <summary>
        /// Zero-based index into the row's cells or the item's subitems; for a ListViewItem,
        /// subitem 0 is the item's own text.
        /// </summary>
        private readonly int m_column;
        private readonly SortOrder m_sortOrder;

        protected CellComparer(ControlType controlType, int column, SortOrder sortOrder)
        {
            m_controlType = controlType;
            m_column = column;
            m_sortOrder = sortOrder;
        }

        public int Compare(object x, object y)
        {
            int result = CompareText(CellText(x), CellText(y));
            // Any order other than Descending, None included, keeps the ascending result; for
            // example, an ascending result of 1 becomes -1 when descending.
            return m_sortOrder == SortOrder.Descending ? -result : result;
        }

        protected abstract int CompareText(string a, string b);

        private string CellText(object item)
        {
            if (m_controlType == ControlType.DataGridViewRow)
            {
                var row = item as DataGridViewRow;
                // Convert.ToString turns a null cell value into an empty string, so a cell with no
                // value sorts like an empty cell.
                return row != null && m_column < row.Cells.Count ? Convert.ToString(row.Cells[m_column].Value) : "";
            }
            var listItem = item as ListViewItem;
            return listItem != null && m_column < listItem.SubItems.Count ? listItem.SubItems[m_column].Text : "";
        }
    }

    public class StringComparer : CellComparer
    {
        public StringComparer(ControlType controlType, int column, SortOrder sortOrder) : base(controlType, column, sortOrder)
        {
        }

        protected override int CompareText(string a, string b)
        {
            // Case is ignored under the current culture, so "abc" and "ABC" compare equal and keep
            // no fixed order between them.
            return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Numbers by value; text that is no number sorts before the numbers.
    /// </summary>
    public class LVIIntComparer : CellComparer
    {
        public LVIIntComparer(ControlType controlType, int column, SortOrder sortOrder) : base(controlType, column, sortOrder)
        {
        }

        protected override int CompareText(string a, string b)
        {
            long va, vb;
            // Only whole numbers in long range parse; "1,000", "2.5" and an empty cell count as
            // text.
            bool na = long.TryParse(a, out va), nb = long.TryParse(b, out vb);
            if (na && nb)
                return va.CompareTo(vb);
            // Reached when at least one side is text: false.CompareTo(true) is -1, so "n/a"
            // against "5" gives -1, and two texts compare as equal.
            return na.CompareTo(nb);
        }
    }

    public class IpAddressComparer2 : CellComparer
    {
        public IpAddressComparer2(ControlType controlType, int column, SortOrder sortOrder) : base(controlType, column, sortOrder)
        {
        }

        protected override int CompareText(string a, string b)
        {
            return CompareIp(a, b);
        }

        /// <summary>
        /// Addresses by their bytes, so "10.0.0.9" comes before "10.0.0.10"; IPv4 before IPv6, and
        /// text that is no address after both, by its letters.
        /// </summary>
        public static int CompareIp(string a, string b)
        {
            IPAddress ipA, ipB;
            // Null becomes an empty string, which does not parse, so a null cell counts as text.
            bool validA = IPAddress.TryParse(a ?? "", out ipA), validB = IPAddress.TryParse(b ?? "", out ipB);
            if (!validA || !validB)
                return validA != validB ? (validA ? -1 : 1) : string.CompareOrdinal(a, b);
            byte[] bytesA = ipA.GetAddressBytes(), bytesB = ipB.GetAddressBytes();
            if (bytesA.Length != bytesB.Length)
                return bytesA.Length.CompareTo(bytesB.Length);
            for (int i = 0; i < bytesA.Length; i++)
            {
                if (bytesA[i] != bytesB[i])
                    return bytesA[i].CompareTo(bytesB[i]);
            }
            return 0;
        }
    }
}
