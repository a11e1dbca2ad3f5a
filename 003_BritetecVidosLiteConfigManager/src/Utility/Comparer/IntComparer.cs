/*
 * Compares two boxed int values for a non-generic sort. Any SortOrder other than Ascending,
 * including None, swaps the operands so the same test yields descending order.
 */
using System.Collections;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    class IntComparer : IComparer
    {
        private SortOrder m_sortOrder;

        public IntComparer(SortOrder sortOrder)
        {
            this.m_sortOrder = sortOrder;
        }

        public int Compare(object a, object b)
        {
            int val1, val2;
            // The casts throw InvalidCastException if either value is not a boxed int.
            if (this.m_sortOrder == SortOrder.Ascending)
            {
                val1 = (int)a;
                val2 = (int)b;
            }
            else
            {
                val1 = (int)b;
                val2 = (int)a;
            }
            if (val1 == val2)
            {
                return 0;
            }
            if (val1 > val2)
            {
                return 1;
            }
            if (val1 < val2)
            {
                return -1;
            }

            return 0;
        }
    }
}
