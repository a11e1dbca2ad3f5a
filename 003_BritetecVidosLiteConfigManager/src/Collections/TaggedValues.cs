/*
 * Splits a byte array into tagged items, each being an ID field, a length field and that many
 * value bytes, and indexes them by ID. Field widths come from the constructor and are read through
 * GetValue, which supports 1, 2 or 4 bytes via ConvertArray. Items are looked up afterwards
 * through Values or GetItem.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class TaggedValues
    {
        #region Variables and Members

        /// <summary>
        /// Width in bytes of each ID field; GetValue handles 1, 2 or 4.
        /// </summary>
        private int m_bytesID;           // Number of bytes in ID
        private int m_bytesValueLen;     // Number of bytes for value length
        public Dictionary<int, TaggedValue> Values
        {
            get { return m_valuesByID; }
        }
        private Dictionary<int, TaggedValue> m_valuesByID = new Dictionary<int, TaggedValue>();

        #endregion Variables and Members

        /// <summary>
        /// Parsing happens entirely here; the array must not be null.
        /// </summary>
        public TaggedValues(byte[] val, int bytesID, int bytesValueLen)
        {
            m_bytesID = bytesID;
            m_bytesValueLen = bytesValueLen;

            int valLen = 0;
            int curPos = 0;
            int minLen = bytesID + bytesValueLen;
            // Reading continues while a whole header fits; with widths 1 and 2, a 10-byte array
            // whose first length field is 4 consumes 7 bytes, and the remaining 3 still hold a
            // header, so another item is read.
            while (val.Length >= curPos + minLen)
            {
                TaggedValue item = new TaggedValue();
                item.ID = GetValue(ref val, bytesID, curPos);
                curPos += bytesID;
                valLen = GetValue(ref val, bytesValueLen, curPos);
                curPos += bytesValueLen;
                item.Value = ConvertArray.GetSub(val, curPos, valLen);
                curPos += valLen;

                // The first item with a given ID wins; later duplicates are dropped.
                if (!m_valuesByID.ContainsKey(item.ID))
                    m_valuesByID.Add(item.ID, item);
            }

        }

        /// <summary>
        /// Returns null when no item has that ID.
        /// </summary>
        public TaggedValue GetItem(int id)
        {
            if (m_valuesByID.TryGetValue(id, out TaggedValue val))
                return val;
                
            return null;
        }


        /// <summary>
        /// Any width other than 1, 2 or 4 gives -1.
        /// </summary>
        private int GetValue(ref byte[] val, int len, int curItemPos)
        {
            switch (len)
            {
                case 1: return val[curItemPos];
                case 2: return ConvertArray.ToUInt16(val, curItemPos);
                // The cast keeps the low 32 bits, so a value above int.MaxValue comes back
                // negative.
                case 4: return (int)ConvertArray.ToUInt32(val, curItemPos);
                default: return -1;
            }
        }

    }

    public class TaggedValue
    {
        public int ID;
        public byte[] Value;
    }

}
