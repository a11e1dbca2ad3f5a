using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    // Implements the manual sorting of items by columns.
	public class ListViewItemComparer : System.Collections.IComparer
	{
		private SortOrder m_sortOrder;
		private int m_col;

		/// <summary>
		/// Sorts ListView rows by the text of one column, in either direction.
		/// </summary>
		public ListViewItemComparer(int col, SortOrder so)
		{
			m_col = col;
			m_sortOrder = so;
		}
		public int Compare(object a, object b)
		{
			// A row without the column sorts before rows that have it. If both lack it, they
			// compare as equal.
			if (((ListViewItem)a).SubItems.Count < m_col + 1) return ((ListViewItem)b).SubItems.Count < m_col + 1 ? 0 : -1;
			if (((ListViewItem)b).SubItems.Count < m_col + 1) return 1;

			string x, y;
			if(m_sortOrder == SortOrder.Ascending)
			{
				x = ((ListViewItem)a).SubItems[m_col].Text;
				y = ((ListViewItem)b).SubItems[m_col].Text;
			}
			else
			{
				// Descending order is obtained by swapping the operands, not by negating the
				// result.
				x = ((ListViewItem)b).SubItems[m_col].Text;
				y = ((ListViewItem)a).SubItems[m_col].Text;
			}
			// Comparison is by culture-sensitive text, so "10" sorts before "9".
			return String.Compare(x, y);
		}
	}
}
