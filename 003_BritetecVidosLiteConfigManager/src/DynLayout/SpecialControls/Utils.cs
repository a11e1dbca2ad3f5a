/*
 * Reads 16- and 32-bit integers from a byte array at an offset, following one static byte-order
 * flag shared by all callers. When the flag is false the bytes are reversed before BitConverter,
 * so on a little-endian machine {0x01, 0x02} reads as 258.
 */
using System;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    #region Utils

    public class Utils
    {
        private static bool m_isLittleEndian = false;

        public static bool IsLittleEndian
        {
            get { return m_isLittleEndian; }
            set { m_isLittleEndian = value; }
        }

        public static UInt16 ToUInt16(Byte[] value, int startIndex)
        {
            // Validate input parameters
            if (startIndex < 0 || value.Length < startIndex + 2) {
                // An offset that is negative, or that leaves fewer than the needed bytes, returns
                // 0, which cannot be told apart from a stored zero.
                return 0;
            }
            
            var _value = value.Skip(startIndex).Take(2);
            if (!IsLittleEndian)
                _value = _value.Reverse();

            return BitConverter.ToUInt16(_value.ToArray(), 0);
        }

        public static UInt32 ToUInt32(Byte[] value, int startIndex)
        {
            // Validate input parameters
            if (startIndex < 0 || value.Length < startIndex + 4) {
                return 0;
            }
            
            var _value = value.Skip(startIndex).Take(4);
            if (!IsLittleEndian)
                _value = _value.Reverse();

            return BitConverter.ToUInt32(_value.ToArray(), 0);
        }

        public static Int32 ToInt32(Byte[] value, int startIndex)
        {
            // Validate input parameters
            if (startIndex < 0 || value.Length < startIndex + 4) {
                return 0;
            }
            
            var _value = value.Skip(startIndex).Take(4);
            if (!IsLittleEndian)
                _value = _value.Reverse();

            return BitConverter.ToInt32(_value.ToArray(), 0);
        }
    }

    #endregion
}
