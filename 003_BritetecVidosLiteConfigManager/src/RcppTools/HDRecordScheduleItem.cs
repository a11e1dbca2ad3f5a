/*
 * Stores one day of a recording schedule as packed 4-bit values, two per byte: even indexes in the
 * high nibble, odd ones in the low nibble. Count, GetEntry and SetEntry address values by nibble
 * index; Get and Entry expose the packed bytes. GetOneByteRepresentation unpacks them one value
 * per byte. SetFromDay fills the nibbles from a DayTimeUnits object.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class HDRecordScheduleItem
    {
        /// <summary>
        /// Packed bytes per day, which gives 96 nibble values.
        /// </summary>
        public static int BytesCount = 48;

        private byte[] m_entry;
        public byte [] Entry { get => m_entry; set => m_entry = value; }

        // This is the number of nibbles
        public int Count
        {
            get
            {
                if (m_entry == null)
                    return 0;

                return m_entry.Length * 2;
            }
        }

        /// <summary>
        /// Requires m_entry to be set. Reads the current bytes as one value each and packs them in
        /// pairs into half as many bytes: [0x01, 0x02, 0x03, 0x04] becomes [0x12, 0x34].
        /// </summary>
        public void ConvertFromTwoBytesToOneByte()
        {
            byte[] tempArr = new byte[m_entry.Length];
            Array.Copy(m_entry, tempArr, m_entry.Length);

            m_entry = new byte[m_entry.Length / 2];

            for (int i = 0; i < tempArr.Length; i++)
                SetEntry(i, tempArr[i]);
        }

        public HDRecordScheduleItem()
        {
        }

        /// <summary>
        /// entrySize is a nibble count: 96 gives 48 bytes, and below 96 m_entry stays null.
        /// </summary>
        public HDRecordScheduleItem(int entrySize)
        {
            if (entrySize < BytesCount * 2)
                return;

            m_entry = new byte[entrySize / 2];
        }

        /// <summary>
        /// Makes its own copy of the source bytes, so later changes to either item do not affect
        /// the other; sources under 48 bytes leave m_entry null.
        /// </summary>
        public HDRecordScheduleItem(HDRecordScheduleItem rsi)
        {
            if (rsi == null || rsi.Count < BytesCount * 2)
                return;

            int count = rsi.Count / 2;
            m_entry = new byte[count];

            for (int i = 0; i < count; i++)
                m_entry[i] = rsi.Entry[i];
        }

        /// <summary>
        /// Only a segment of exactly 48 bytes is accepted, and its bytes are copied out of the
        /// shared buffer.
        /// </summary>
        public HDRecordScheduleItem(ArraySegment<byte> segment)
        {
            if (segment.Count != HDRecordScheduleItem.BytesCount)
                return;

            m_entry = new byte[HDRecordScheduleItem.BytesCount];
            Array.Copy(segment.Array, segment.Offset, m_entry, 0, segment.Count);
        }

        // or to use the bytes directly
        public HDRecordScheduleItem(byte []enty)
        {
            // Keeps the caller's array itself, so changes on either side are seen by both.
            m_entry = enty;
        }

        public byte [] GetOneByteRepresentation()
        {
            // Example: byte 0xA3 becomes 0x0A followed by 0x03.
            byte[] arrRet = new byte[m_entry.Length * 2];
            for (int i = 0; i < m_entry.Length; i++)
            {
                arrRet[i*2] = (byte)((m_entry[i] & 0xF0) >> 4);
                arrRet[i * 2 + 1] = (byte)(m_entry[i] & 0x0F);
            }
            return arrRet;
        }

        public byte GetEntry(int index)
        {
            // Indexes at or past Count read as 0 rather than throwing.
            if (m_entry == null || index >= m_entry.Length * 2)
                return 0;

            // Even index selects the high nibble: index 5 is the low nibble of byte 2, index 4 its
            // high nibble.
            if (((index / 2) * 2) == index)
                return (byte)((m_entry[index / 2] & 0xF0) >> 4);

            return (byte)(m_entry[index / 2] & 0x0F);
        }

        public byte[] Get()
        {
            // Returns the internal array, not a copy.
            return m_entry;
        }

        public void SetEntry(int index, int val)
        {
            // Negatives become 0; the byte cast then keeps only the low 8 bits of larger values.
            if(val < 0)
                val = 0;

            SetEntry(index, (byte)val);
        }

        public void SetEntry(int index, byte val)
        {
            if (m_entry == null || index >= m_entry.Length * 2)
                return;

            // Each branch clears its own nibble before ORing, leaving the neighbouring value
            // intact.
            if (((index / 2) * 2) == index)
            {
                m_entry[index / 2] &= 0x0F;
                m_entry[index / 2] |= (byte)(val << 4);
                return;
            }

            m_entry[index / 2] &= 0xF0;
            m_entry[index / 2] |= val;
        }

        // Simple extractor, value is connected to the color, mapping is done in the application
        private byte Extractor(int val)
        {
            // Clamps a color id into 0 to 255 so Convert.ToByte never overflows.
            if (val < 0)
                val = 0;

            if (val > 255)
                val = 255;

            return Convert.ToByte(val);
        }

        public void SetFromDay(Controls.DayTimeUnits dtu, Func<int, byte> extractor = null)
        {
            // The day must have exactly one unit per nibble (96 for a 48-byte entry), or nothing
            // is changed.
            if (dtu == null || dtu.Count != Count)
                return;

            if (extractor == null)
                extractor = Extractor;

            for (int i = 0; i < Count; i++)
            {
                // Multiple -> leave
                if (dtu.IsMultiple(i))
                    continue;

                if (dtu.IsUnset(i))
                    SetEntry(i, 0);

                SetEntry(i, extractor(dtu.UnitColorId[i]));
            }
        }
    }
}
