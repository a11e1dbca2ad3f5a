/*
 * Reads and writes the fields of a stamp attribute setting directly in the raw byte array that
 * ConfBase keeps. X and Y sit at the start, the attribute bits in bytes 5 and 6, a flags byte at
 * 11, and two little-endian 32-bit colours at 12 and 16. The *Available properties tell callers
 * which of these regions the array is long enough to hold. LogoPositionValue folds the three logo
 * flags into one selector string. For display, GetValueViewItems wraps a byte array in an instance
 * and passes it to RcppValueView with the property names listed in VVItems.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfStampAttr : ConfBase, IValueView, IReflectionAware
    {
        /// <summary>
        /// Pairs of property name and display label for the value view; here both columns are
        /// identical, and each first entry names a public property of this class.
        /// </summary>
        public string[,] VVItems
        {
            get
            {
                return new string[,] {
                        {"X", "X"},
                        {"Y", "Y"},
                        {"TextHight", "TextHight"},
                        {"AttributesTextBackground", "AttributesTextBackground"},
                        {"AttributesTextAsBanner", "AttributesTextAsBanner"},
                        {"FlagEnableLogoStamping", "FlagEnableLogoStamping"},
                        {"FlagLogoPositionRelativeToFont", "FlagLogoPositionRelativeToFont"},
                        {"FlagDisplayOnlyLogo", "FlagDisplayOnlyLogo"},
                        {"Color", "Color"},
                        {"BackgroundColor", "BackgroundColor"}
                    };
            }
        }
        /// <summary>
        /// Wraps the given bytes in a new instance and lets RcppValueView build the view items from
        /// its type and that instance.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfStampAttr confStampAttr = new ConfStampAttr(value);
            return RcppValueView.Get(typeof(ConfStampAttr), confStampAttr);
        }


        //---------------------
        //Position:
        //---------------------
        public byte X { get { return GetByte(0); } set { SetByte(0, value); } }
        public byte Y { get { return GetByte(1); } set { SetByte(1, value); } }

        //---------------------
        //Attributes:
        //---------------------
        public byte TextHight { get { var b = GetByte(6); return (byte)(b >> 4); } set { var b = (byte)(value << 4); SetByte(6, b); } }
        /// <summary>
        /// Byte 5 holds the text background and banner switches; these accessors check only for a
        /// null array, reading false and ignoring writes in that case. TextHight above keeps its
        /// value in the upper four bits of byte 6: the setter writes value &lt;&lt; 4 as the whole
        /// byte, so 5 is stored as 0x50 with the lower four bits zero, and the getter shifts right,
        /// so 0x5A reads back as 5.
        /// </summary>
        public bool AttributesTextBackground
        {
            get { if (m_valArr == null) return false; return ByteTools.BitSet(0x04, m_valArr[5]); }
            set { if (m_valArr == null) return; ByteTools.SetBit(0x04, value, ref m_valArr[5]); }
        }
        public bool AttributesTextAsBanner
        {
            get { if (m_valArr == null) return false; return ByteTools.BitSet(0x05, m_valArr[5]); }
            set { if (m_valArr == null) return; ByteTools.SetBit(0x05, value, ref m_valArr[5]); }
        }

        //---------------------
        //Flags:
        //---------------------
        public bool FlagEnableLogoStamping
        {
            // Byte 11 is the flags byte; each flag accessor changes only its own bit through
            // ByteTools, whereas SetFlags replaces the whole byte.
            get { if (m_valArr == null) return false; return ByteTools.BitSet(0x01, m_valArr[11]); }
            set { if (m_valArr == null) return; ByteTools.SetBit(0x01, value, ref m_valArr[11]); }
        }
        public int FlagLogoPositionRelativeToFont
        {
            // An int rather than a bool: it reads 1 when the bit is set and 0 otherwise, and on
            // write only the value 1 sets the bit while any other number clears it.
            get { if (m_valArr == null) return 0; return (ByteTools.BitSet(0x02, m_valArr[11])) ? 1 : 0; }
            set { if (m_valArr == null) return; ByteTools.SetBit(0x02, value == 1, ref m_valArr[11]); }
        }
        public bool FlagDisplayOnlyLogo
        {
            get { if (m_valArr == null) return false; return ByteTools.BitSet(0x03, m_valArr[11]); }
            set { if (m_valArr == null) return; ByteTools.SetBit(0x03, value, ref m_valArr[11]); }
        }

        //---------------------
        //Color
        //---------------------
        public uint Color
        {
            // Four bytes at offsets 12 to 15, least significant first, so bytes 01 02 03 04 read
            // as 0x04030201.
            get { return GetUInt(12, 4, ByteOrder.LittleEndian); }
            set { SetUInt(12, value, 4, ByteOrder.LittleEndian); }
        }

        //---------------------
        //BackgroundColor
        //---------------------
        public uint BackgroundColor
        {
            // Same layout as Color, in the four bytes at offsets 16 to 19.
            get { return GetUInt(16, 4, ByteOrder.LittleEndian); }
            set { SetUInt(16, value, 4, ByteOrder.LittleEndian); }
        }

        /// <summary>
        /// Minimum lengths per region: 2 for X and Y, 8 for the attribute bytes, 12 to reach the
        /// flags at index 11, 16 for Color ending at index 15, and 20 for BackgroundColor ending at
        /// index 19.
        /// </summary>
        public bool XYAvailable { get { return m_valArr != null && m_valArr.Length >= 2; } }
        public bool AttributesAvailable { get { return m_valArr != null && m_valArr.Length >= 8; } }
        public bool FlagsAvailable { get { return m_valArr != null && m_valArr.Length >= 12; } }
        public bool ColorAvailable { get { return m_valArr != null && m_valArr.Length >= 16; } }
        public bool BackgroundColorAvailable { get { return m_valArr != null && m_valArr.Length >= 20; } }

        public string LogoPositionValue
        {
            get
            {
                // With logo stamping off the result is "0", whatever the other two bits hold.
                // Otherwise relative positioning is checked first, so relative plus display-only
                // still reads "2"; display-only alone gives "3", and neither gives "1".
                if (FlagEnableLogoStamping)
                {
                    if (FlagLogoPositionRelativeToFont > 0)
                        return "2";
                    if (FlagDisplayOnlyLogo)
                        return "3";
                    return "1";
                }
                return "0";
            }
            // Writes the whole flags byte through SetFlags, so any other bits in byte 11 are
            // replaced. A string other than "0" to "3" leaves the byte unchanged, and so does an
            // array too short to hold the flags.
            set
            {
                switch (value)
                {
                    case "0":
                        SetFlags(0x00);
                        break;
                    case "1":
                        SetFlags(0x02);
                        break;
                    case "2":
                        SetFlags(0x06);
                        break;
                    case "3":
                        SetFlags(0x0A);
                        break;
                }
            }
        }

        public ConfStampAttr(byte[] arr) : base(arr) { }

        /// <summary>
        /// Overwrites byte 11 as a whole, and does nothing unless FlagsAvailable, so null or short
        /// arrays are left untouched.
        /// </summary>
        public void SetFlags(byte val)
        {
            if (!FlagsAvailable)
                return;
            m_valArr[11] = val;
        }
    }
}
