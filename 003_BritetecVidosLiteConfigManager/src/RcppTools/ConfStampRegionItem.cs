/*
 * Represents one tagged stamp region record as a byte array: a 2-byte tag, a 2-byte payload
 * length, then the payload from offset 4. A record is either built empty for a tag, with the array
 * sized for that tag and the header filled in, or cut out of a larger buffer at a moving offset so
 * that consecutive records can be read one after another. The typed properties read or write
 * payload bytes. Several of them share offset 4, so which one is meaningful depends on Tag.
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfStampRegionItem : ConfBase
    {
        public enum PositionTypes : byte
        {
            Off = 0,
            On = 0x01,
            Custom = 0x03
        }

        /// <summary>
        /// Set by either constructor; Tag exposes it read-only, though the field itself is public.
        /// </summary>
        public ConfStampTagIDEn m_tag;
        public ConfStampTagIDEn Tag { get { return m_tag; } }

        /// <summary>
        /// Size of the whole record, including the four header bytes; 0 when no array is held.
        /// </summary>
        public int Length
        {
            get
            {
                if (m_valArr == null)
                    return 0;
                return m_valArr.Length;
            }
        }

        /// <summary>
        /// Taken from the stored header, not from the array size; 0 when even the header is
        /// incomplete.
        /// </summary>
        public int PayloadLength
        {
            get
            {
                if (m_valArr == null || m_valArr.Length < 4)
                    return 0;
                return ConvertArray.ToInt16(m_valArr, 2);
            }
        }

        //---------------------------------------------
        // Visibility
        //---------------------------------------------
        public byte Visibility { get { return GetByte(4); } set { SetByte(4, value); } }

        //---------------------------------------------
        // Position
        //---------------------------------------------
        public byte PositionType { get { return GetByte(4); } set { SetByte(4, value); } }
        /// <summary>
        /// A position record holds type, X and Y in bytes 4, 5 and 6, matching the 7-byte array the
        /// constructor creates for that tag.
        /// </summary>
        public byte PositionX { get { return GetByte(5); } set { SetByte(5, value); } }
        public byte PositionY { get { return GetByte(6); } set { SetByte(6, value); } }

        //---------------------------------------------
        // Text
        //---------------------------------------------
        public string Text { get { return GetString(4, PayloadLength); } set { SetString(4, value, value.Length); } }

        //---------------------------------------------
        // Font
        //---------------------------------------------
        public byte FontMode { get { return GetByte(4); } set { SetByte(4, value); } }
        /// <summary>
        /// Uses the 16-bit value at offset 6 only when the array extends past index 6, so the
        /// default 5-byte font record reads 0 and ignores writes.
        /// </summary>
        public ushort FontSize
        {
            get
            {
                if (this.m_valArr.Length > 6)
                    return this.GetUInt16(6);
                return 0;
            }
            set
            {
                if (this.m_valArr.Length > 6)
                    this.SetUInt16(6, value);
            }
        }

        //---------------------------------------------
        // TransparentBackground
        //---------------------------------------------
        public byte TransparentBackground { get { return GetByte(4); } set { SetByte(4, value); } }

        //---------------------------------------------
        // Color
        //---------------------------------------------
        public byte ColorMode { get { return GetByte(4); } set { SetByte(4, value); } }
        /// <summary>
        /// Colour records use the 16-byte layout from the constructor: mode at 4, background red,
        /// green and blue at 8 to 10, and text red, green and blue at 12 to 14.
        /// </summary>
        public byte BackgroundRed { get { return GetByte(8); } set { SetByte(8, value); } }
        public byte BackgroundGreen { get { return GetByte(9); } set { SetByte(9, value); } }
        public byte BackgroundBlue { get { return GetByte(10); } set { SetByte(10, value); } }
        public byte TextRed { get { return GetByte(12); } set { SetByte(12, value); } }
        public byte TextGreen { get { return GetByte(13); } set { SetByte(13, value); } }
        public byte TextBlue { get { return GetByte(14); } set { SetByte(14, value); } }

        //---------------------------------------------
        // Constructor
        //---------------------------------------------
        public ConfStampRegionItem(ConfStampTagIDEn tag, int len)
        {
            m_tag = tag;
            // Chooses the array size per tag, and the payload is that size minus the 4 header
            // bytes. For example, Color gets 16 bytes and so a payload length of 12, while Text
            // starts with no payload.
            switch (m_tag)
            {
                case ConfStampTagIDEn.Visbility:
                    m_valArr = new byte[5];
                    break;
                case ConfStampTagIDEn.Position:
                    m_valArr = new byte[7];
                    break;
                case ConfStampTagIDEn.Text:
                    m_valArr = new byte[4];
                    break;
                case ConfStampTagIDEn.FontSize:
                    // A non-zero len is taken as the full record size including the header, not as
                    // the payload size alone.
                    if (len == 0)
                        m_valArr = new byte[5];
                    else
                        m_valArr = new byte[len];
                    break;
                case ConfStampTagIDEn.TransparentBackground:
                    m_valArr = new byte[5];
                    break;
                case ConfStampTagIDEn.Color:
                    m_valArr = new byte[16];
                    break;
                default:
                    m_valArr = new byte[4];
                    break;
            }

            // Writes the tag at offset 0 and the payload length at offset 2, so PayloadLength
            // matches the array from the start.
            if (m_valArr != null)
            {
                ConvertArray.FromUInt16(ref m_valArr, 0, (ushort)m_tag);
                ConvertArray.FromUInt16(ref m_valArr, 2, (ushort)(m_valArr.Length - 4));
            }
        }

        /// <summary>
        /// Reads the tag and payload length at start, copies the whole record (payload plus 4
        /// header bytes) and moves start past it. With start 10 and a payload length of 3, bytes 10
        /// to 16 are copied and start becomes 17.
        /// </summary>
        public ConfStampRegionItem(byte[] arr, ref int start)
        {
            m_tag = (ConfStampTagIDEn)ConvertArray.ToInt16(arr, start);
            var sub = ConvertArray.ToInt16(arr, start + 2);
            m_valArr = ConvertArray.GetSub(arr, start, sub + 4);
            start = start + (sub + 4);
        }

        /// <summary>
        /// Returns null for a null array or one shorter than a header; otherwise it parses at start
        /// and advances it.
        /// </summary>
        public static ConfStampRegionItem Create(byte[] arr, ref int start)
        {
            if (arr == null || arr.Length < 4)
                return null;
            return new ConfStampRegionItem(arr, ref start);
        }
    }
}
