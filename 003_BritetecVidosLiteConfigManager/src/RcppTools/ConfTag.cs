/*
 * Wraps one tag record laid out as a 2-byte total length (header included), a 2-byte tag and an
 * optional payload. The constructors build such a record from a tag plus a number, string or byte
 * payload. Create cuts one record out of a larger buffer and advances the caller's offset past it,
 * so repeated calls walk a sequence of records.
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfTag
    {
        private byte[] m_tagArr;

        /// <summary>
        /// Returns 0 when the array is null or too short to hold the field; Tag does the same for
        /// its field.
        /// </summary>
        public short Length
        {
            get
            {
                if (m_tagArr == null || m_tagArr.Length < 2)
                {
                    return 0;
                }

                return ConvertArray.ToInt16(m_tagArr, 0);
            }
        }

        public short Tag
        {
            get
            {
                if (m_tagArr == null || m_tagArr.Length < 4)
                {
                    return 0;
                }

                return ConvertArray.ToInt16(m_tagArr, 2);
            }
        }

        public ConfTag(byte[] tagArr)
        {
            m_tagArr = tagArr;
        }

        public ConfTag(ushort tag)
        {
            m_tagArr = new byte[4];
            // The length written is the whole array size, so a tag with no payload records 4.
            ConvertArray.FromUInt16(ref m_tagArr, 0, (ushort)m_tagArr.Length);
            ConvertArray.FromUInt16(ref m_tagArr, 2, tag);
        }

        public ConfTag(ushort tag, uint payload)
        {
            m_tagArr = new byte[8];
            ConvertArray.FromUInt16(ref m_tagArr, 0, (ushort)m_tagArr.Length);
            ConvertArray.FromUInt16(ref m_tagArr, 2, tag);
            ConvertArray.FromUInt32(ref m_tagArr, 4, payload);
        }

        public ConfTag(ushort tag, string payload)
        {
            // The record grows by one byte for each character of the string.
            m_tagArr = new byte[4 + payload.Length];
            ConvertArray.FromUInt16(ref m_tagArr, 0, (ushort)m_tagArr.Length);
            ConvertArray.FromUInt16(ref m_tagArr, 2, tag);
            ConvertArray.FromString(ref m_tagArr, 4, payload.Length, payload);
        }

        public ConfTag(ushort tag, byte[] payload)
        {
            m_tagArr = new byte[4 + payload.Length];
            ConvertArray.FromUInt16(ref m_tagArr, 0, (ushort)m_tagArr.Length);
            ConvertArray.FromUInt16(ref m_tagArr, 2, tag);
            ConvertArray.Copy(ref m_tagArr, 4, payload.Length, payload);
        }

        public byte[] GetArray()
        {
            // Returns the held array itself, so changes made through it alter this tag.
            return m_tagArr;
        }

        public byte[] GetValue()
        {
            int len = Length;

            // A length of 4 or less means there is no payload, which is reported as null rather
            // than as an empty array.
            if (len <= 4)
            {
                return null;
            }

            byte[] arr = new byte[len - 4];
            ConvertArray.Copy(ref arr, 0, len - 4, m_tagArr, 4);
            return arr;
        }

        public static ConfTag Create(byte[] arr, ref int index)
        {
            if (arr == null || arr.Length < 4 || index < 0 || index > arr.Length - 4)
            {
                return null;
            }

            int len = ConvertArray.ToUInt16(arr, index);

            // Rejects a length smaller than the header or longer than the bytes left. Example: in
            // a 10-byte buffer at index 0 with length 8, the record is copied and index becomes 8.
            // The next call then fails the first check, since 8 > 10 - 4.
            if (len < 4 || len > arr.Length - index)
            {
                return null;
            }

            byte[] tagArr = new byte[len];
            ConvertArray.Copy(ref tagArr, 0, len, arr, index);

            ConfTag confTag = new ConfTag(tagArr);

            index = index + len;

            return confTag;
        }
    }
}
