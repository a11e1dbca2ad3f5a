/*
 * Holds one privacy-mask colour as an 8-byte tag: a 16-bit length of 8, a 16-bit tag of 0, then
 * the colour mode and the red, green and blue bytes. The array constructor reads that layout at a
 * cursor and advances it, and RcppByteArray writes it back out.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PrivMaskColor
    {
        private const ushort m_length = 8;
        private const ushort m_tag = 0x0000;

        public ushort Length { get { return m_length; } }

        public byte[] RcppByteArray
        {
            get
            {
                byte[] result = new byte[8];
                int pos = 0;
                // GetBytes gives host byte order, and reversing it puts the high byte first on
                // little-endian hosts, so 8 becomes 00 08.
                Buffer.BlockCopy(BitConverter.GetBytes(m_length).Reverse().ToArray(), 0, result, pos, 2);
                pos += 2;
                Buffer.BlockCopy(BitConverter.GetBytes(m_tag).Reverse().ToArray(), 0, result, pos, 2);
                pos += 2;
                result[pos++] = ColorMode;
                result[pos++] = Red;
                result[pos++] = Green;
                result[pos++] = Blue;
                return result;
            }
        }

        public byte ColorMode;
        public byte Red;
        public byte Green;
        public byte Blue;

        public PrivMaskColor(System.Drawing.Color color)
        {
            this.Red = color.R;
            this.Green = color.G;
            this.Blue = color.B;
        }

        /// <summary>
        /// When the length or tag at pos does not match, the fields stay zero and pos is not moved;
        /// callers compare pos before and after the call to detect this.
        /// </summary>
        public PrivMaskColor(byte[] array, ref int pos)
        {
            if (m_length != Utils.ToUInt16(array, pos)) return;
            if (Utils.ToUInt16(array, pos + 2) != m_tag) return;

            ColorMode = array[pos + 4];
            Red = array[pos + 5];
            Green = array[pos + 6];
            Blue = array[pos + 7];

            pos +=  m_length;
        }
    }
}
