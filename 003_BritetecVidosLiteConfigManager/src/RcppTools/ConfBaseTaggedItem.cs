/*
 * Holds one tagged item as a copy of all its bytes, header included, so Length and Tag are read at
 * offsets 0 and 2 and payload fields start at offset 4. Create checks the header before the
 * constructor copies the item and moves the caller's offset past it. That step is what lets
 * ConfBaseTagged walk an array item by item.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using System.Security;


namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfBaseTaggedItem
    {
        public UInt16 Length 
        { 
            get
            { 
                return GetUInt16(0); 
            }
        }

        public UInt16 Tag
        {
            get
            {
                return GetUInt16(2);
            }
        }
        protected byte[] m_valArr;

        #region Public functions (get)
        /// <summary>
        /// Offsets passed to these getters count from the start of the item, not of the payload.
        /// </summary>
        public bool GetBool(int index)
        {
            if (m_valArr == null || (index >= m_valArr.Length))
            {
                return false;
            }
            return m_valArr[index] == 1;
        }   // GetBool()

        public byte GetByte(int index)
        {
            if (m_valArr == null || (index >= m_valArr.Length))
            {
                return 0;
            }
            return m_valArr[index];
        }   // GetByte()

        public Int32 GetInt32(int index, int len = 1, ByteOrder byteOrder = ByteOrder.BigEndian)
        {
            return ConvertArray.ToInt32(m_valArr, index, len, byteOrder);
        }	// GetInt32()

        public UInt32 GetUInt32(int index)
        {
            return ConvertArray.ToUInt32(m_valArr, index);
        }	// GetUInt32()

        public UInt16 GetUInt16(int index)
        {
            return ConvertArray.ToUInt16(m_valArr, index);
        }	// GetUInt16()

        #endregion

        /// <summary>
        /// Relies on Create's checks; copies len bytes starting at index and advances index by len.
        /// </summary>
        public ConfBaseTaggedItem(byte[] arr, ref int index)
        {
            int len = ConvertArray.ToInt16(arr, index);
            m_valArr = new byte[len];
            ConvertArray.Copy(ref m_valArr, 0, len, arr, index);
            index += len;
        }

        public static ConfBaseTaggedItem Create (byte[] arr, ref int start)
		{
			if (arr == null || start < 0 || arr.Length < start + 4)
			{
				return null;
			}

			int len = ConvertArray.ToInt16(arr, start);
			// A length under 4 cannot cover the header itself, and zero would never advance start,
			// so such an item ends parsing.
			if (len < 4 || start + len > arr.Length)
			{
				return null;
			}

			return new ConfBaseTaggedItem (arr, ref start);
		}
    }
}
