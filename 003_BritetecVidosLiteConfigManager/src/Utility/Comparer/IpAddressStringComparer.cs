/*
 * Parses the string forms of two objects as IP addresses and orders them byte by byte. Any
 * SortOrder other than Ascending swaps the operands. Null values and text that cannot be parsed
 * compare as equal to anything.
 */
using System;
using System.Collections;
using System.Net;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    public class IpAddressStringComparer : IComparer
    {
        private SortOrder m_sortOrder;

        public IpAddressStringComparer(SortOrder sortOrder)
        {
            m_sortOrder = sortOrder;
        }

        public int Compare(object x, object y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            IPAddress p1, p2;
            try
            {
                if (m_sortOrder == SortOrder.Ascending)
                {
                    p1 = IPAddress.Parse(x.ToString());
                    p2 = IPAddress.Parse(y.ToString());
                }
                else
                {
                    p1 = IPAddress.Parse(y.ToString());
                    p2 = IPAddress.Parse(x.ToString());
                }
            }
            catch
            {
                return 0;
            }

            byte[] bytes1 = p1.GetAddressBytes();
            byte[] bytes2 = p2.GetAddressBytes();

            // A 4-byte IPv4 address sorts before a 16-byte IPv6 address before any bytes are
            // compared.
            if (bytes1.Length != bytes2.Length)
            {
                if (bytes1.Length > bytes2.Length)
                    return 1;
                else
                    return -1;
            }

            int cmp = 0;

            for (int i = 0; i < bytes1.Length; i++)
            {
                cmp = bytes1[i].CompareTo(bytes2[i]);
                if (cmp != 0)
                    break;
            }

            // byte.CompareTo can return the difference of the two values, so the result is clamped
            // to -1, 0 or 1.
            if (cmp < -1)
                cmp = -1;
            if (cmp > 1)
                cmp = 1;

            return cmp;
        }
    }
}
