/*
 * Checks whether a line number appears in a virtual line list. The list is a little-endian 16-bit
 * count followed, from byte 4, by 4-byte entries whose first two bytes hold the line number.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;
using ByteOrder = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte.ByteOrder;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVirtualLines : ConfBase
    {
        public int LinesCount
        {
            get
            {
                return GetInt(0, 2, ByteOrder.LittleEndian);
            }
        }

        public ConfVirtualLines() : base()
        {
        }

        public ConfVirtualLines(byte[] arr) : base(arr)
        {
        }

        public bool IsVirtualLine(int index)
        {
            // A buffer of 4 bytes or less holds no entries.
            if (m_valArr == null || m_valArr.Length <= 4)
            {
                return false;
            }

            int count = this.LinesCount;
            int pos = 4;
            for (int i = 0; i < count; i++)
            {
                // Example: with a count of 2, the line numbers are read at offsets 4 and 8.
                if (index == GetInt(pos, 2, ByteOrder.LittleEndian))
                {
                    return true;
                }
                pos = pos + 4;
            }
            return false;
        }
    }
}
