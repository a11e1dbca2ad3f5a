/*
 * Holds a config ID and a set of tagged binary entries, parsed from and written to one byte
 * buffer. The buffer is a 4-byte ID followed, for each entry, by a 2-byte tag, a 2-byte length and
 * that many payload bytes. Entries are kept in a dictionary keyed by tag, so a repeated tag keeps
 * the last one. Length caches the buffer size that GetByteArray allocates, and AddItem clears that
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ViprocTaggedConfig
    {
        #region CONFIG_ID
        private UInt32 m_configID;
        
        public UInt32 ConfigID
        {
            get { return m_configID; }
        }
        #endregion

        #region Members
        Dictionary<UInt16, ViprocTaggedConfigItem> m_itemByTag = new Dictionary<UInt16, ViprocTaggedConfigItem>();

        /// <summary>
        /// Zero means the size has not been computed yet; Length fills it in and each AddItem
        /// resets it.
        /// </summary>
        private UInt16 m_length;
        #endregion


        public ViprocTaggedConfig(byte[] val)
        {
            // require at least id +one tag
            if (val == null || val.Length < 4)
                return;
        
            m_configID = ConvertArray.ToUInt32(val, 0);

            int index=4;
            // Each pass needs four bytes for the tag and length, and a shorter tail is ignored.
            // Example: a tag with length 3 and three payload bytes moves index from 4 to 11.
            while (val.Length >= (index + 4))
            {
                ViprocTaggedConfigItem small = new ViprocTaggedConfigItem(ConvertArray.ToUInt16(val, index));
                index += 2;
                int length = ConvertArray.ToUInt16(val, index);
                index += 2;
                // A zero length leaves Payload null, and GetByteArray writes that back as length
                // 0.
                if (length > 0)
                {
                    small.Payload = ConvertArray.GetSub(val, index, length);
                    index += length;
                }

                // A repeated tag replaces the earlier entry.
                m_itemByTag[small.Tag] = small;
            }
        }

        public ViprocTaggedConfig(UInt32 configID)
        {
            m_configID = configID;
        }

        public void AddItem(UInt16 tag)
        {
            m_length = 0;
            m_itemByTag[tag] = new ViprocTaggedConfigItem(tag);
        }

        public void AddItem(UInt16 tag, byte[] payload)
        {
            m_length = 0;
            m_itemByTag[tag] = new ViprocTaggedConfigItem(tag, payload);
        }

        public ViprocTaggedConfigItem GetItem(UInt16 tag)
        {
            ViprocTaggedConfigItem small;
            if (m_itemByTag.TryGetValue(tag, out small))
                return small;

            return null;
        }

        public UInt16 Length()
        {
            if (m_length == 0)
            {
                // configID + one tag
                m_length = 8;

                // Each entry adds 4 header bytes plus its payload. One entry with a 3-byte payload
                // gives 8 + 4 + 3 = 15.
                foreach (ViprocTaggedConfigItem item in m_itemByTag.Values)
                {
                    m_length += 4;
                    if (item.Payload != null)
                        m_length += (UInt16)item.Payload.Length;
                }
            }
            return m_length;
        }

        public byte[] GetByteArray()
        {
            // The array size comes from Length, which counts four bytes beyond the ID and the
            // entries, and those bytes stay zero. In the 15-byte example, the ID fills bytes 0-3,
            // the tag 4-5, the length 6-7 and the payload 8-10, while bytes 11-14 stay zero.
            byte[] arr = new byte[Length()];
            int index = 4;
            ConvertArray.FromUInt32(ref arr, 0, m_configID);

            foreach (KeyValuePair<UInt16, ViprocTaggedConfigItem> pair in m_itemByTag)
            {
                // Entries are written in the dictionary's enumeration order. index advances by the
                // byte counts that the ConvertArray helpers return.
                index += ConvertArray.FromUInt16(ref arr, index, pair.Value.Tag);

                // Without a payload, the length slot is skipped and keeps the zero it was
                // allocated with.
                if (pair.Value.Payload != null)
                {
                    index += ConvertArray.FromUInt16(ref arr, index, (UInt16)pair.Value.Payload.Length);
                    index += ConvertArray.Copy(ref arr, index, pair.Value.Payload.Length, pair.Value.Payload);
                }
                else
                    index += 2;
            }
            return arr;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Config ID: {0}\r\n", m_configID);
            foreach (KeyValuePair<UInt16, ViprocTaggedConfigItem> pair in m_itemByTag)
            {
                sb.AppendFormat("\tTag: {0}\r\n", pair.Value.Tag);

                if (pair.Value.Payload != null)
                    sb.AppendFormat("\tPayload: {0}\r\n", ConvertArray.ToBinAscii(pair.Value.Payload));
            }
            return sb.ToString();
        }
    }
}
