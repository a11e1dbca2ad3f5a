/*
 * Keeps a private copy of a raw configuration value and gives derived classes reads and writes at
 * fixed offsets. A subclass parses its fields from m_valArr, edits them in place, and the array is
 * read back through ValueArray. Most getters return a default of false, 0 or empty instead of
 * throwing when the array is missing or too short, and most setters do nothing in that case.
 * Static helpers work on separate arrays: they read a field while advancing a caller's index, or
 * build a tag item with a 4-byte header of length and tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfBase : IReflectionAware
    {
		// attributes
		public byte[] ValueArray
		{
			// Returns the internal array itself, so a caller that changes it changes this object.
			get { return m_valArr; }
		}

        public int ValueArraylen 
        { 
            get
            { 
                return m_valArr != null  ? m_valArr.Length : 0;
            }
        }

        protected byte[] m_valArr;

        public ConfBase()
		{
		}

		public ConfBase(byte[] arr)
		{
			Set(arr);
		}

		#region Public Functions
        /// <summary>
        /// Copies the input, so later changes to the caller's array do not affect this object; null
        /// keeps the current contents.
        /// </summary>
        public void Set (byte[] arr)
		{
			if (arr == null)
			{
				return;
			}

			m_valArr = arr.ToArray();
		}	// Set()
		#endregion

        #region Protected functions (set)

        /// <summary>
        /// Writes past the end are dropped without an error; the array never grows.
        /// </summary>
        protected void SetByte(int index, byte val)
        {
			if (m_valArr == null || (index >= m_valArr.Length))
			{
				return;
			}
			m_valArr[index] = val;
		}	// SetByte()

        protected void SetBytes(int index, byte[] arr)
        {
			if (m_valArr == null || (index + arr.Length > m_valArr.Length))
			{
				return;
			}
            for (int i = 0; i < arr.Length; i++)
            {
                m_valArr[index + i] = arr[i];
            }

		}	// SetBytes()

		/// <summary>
		/// len is used only for the bounds check; the value is written through
		/// ConvertArray.FromUInt32 in the given byte order, big-endian by default.
		/// </summary>
		protected void SetUInt(int index, uint val, int len = 4, ByteOrder byteOrder = ByteOrder.BigEndian)
        {
			if (m_valArr == null || (index + len > m_valArr.Length))
			{
				return;
			}

			ConvertArray.FromUInt32(ref m_valArr, index, val, byteOrder);
		}	// SetUInt()

		protected void SetInt(int index, int val, int len = 4, ByteOrder byteOrder = ByteOrder.BigEndian)
        {
			if (m_valArr == null || (index + len > m_valArr.Length))
			{
				return;
			}

			ConvertArray.FromInt32(ref m_valArr, index, val, byteOrder);
		}	// SetInt()

		protected void SetUInt16(int index, UInt16 val)
        {
			if (m_valArr == null)
			{
				return;
			}

			ConvertArray.FromUInt16(ref m_valArr, index, val);
		}	// SetUInt16()

		protected void SetString(int index, string val, int len)
        {
			if (m_valArr == null || (index + len > m_valArr.Length))
			{
				return;
			}
			
            ConvertArray.FromString(ref m_valArr, index, len, val);
		}	// SetString()

        #endregion

        #region Protected functions (get)
        /// <summary>
        /// Only a byte equal to 1 reads as true; values such as 2 or 0xFF read as false.
        /// </summary>
        protected bool GetBool(int index)
        {
			if (m_valArr == null || (index >= m_valArr.Length))
			{
				return false;
			}
			return m_valArr[index] == 1;
        }	// GetBool()

        protected byte GetByte(int index)
        {
            if (m_valArr == null || (index >= m_valArr.Length))
            {
                return 0;
            }
            return m_valArr[index];
        }	// GetByte()

        protected sbyte GetSByte(int index)
        {
            if (m_valArr == null || (index >= m_valArr.Length))
            {
                return 0;
            }
            return (sbyte)m_valArr[index];
        }	// GetSByte()

        protected byte[] GetBytes(int index, int len)
        {
            return ConvertArray.GetSub(m_valArr, index, len);
        }	// GetBytes()

		/// <summary>
		/// len defaults to 1, so a call without it reads a single byte; pass 4 for a full 32-bit
		/// value.
		/// </summary>
		protected Int32 GetInt(int index, int len = 1, ByteOrder byteOrder = ByteOrder.BigEndian)
        {
			if (m_valArr == null || (index + len > m_valArr.Length))
			{
				return 0;
			}

			return ConvertArray.ToInt32(m_valArr, index, len, byteOrder);
        }	// GetInt()

		protected Int16 GetInt16(int index)
		{
			return ConvertArray.ToInt16 (m_valArr, index);
		}	// GetInt16()

		protected UInt16 GetUInt16(int index)
		{
			return ConvertArray.ToUInt16 (m_valArr, index);
		}	// GetUInt16()

		/// <summary>
		/// Reads like GetInt and reinterprets the result as unsigned.
		/// </summary>
		protected uint GetUInt(int index, int len = 1, ByteOrder byteOrder = ByteOrder.BigEndian)
        {
			if (m_valArr == null || (index + len > m_valArr.Length))
			{
				return 0;
			}
			
            return (uint)ConvertArray.ToInt32(m_valArr, index, len, byteOrder);
        }	// GetUInt()

        protected string GetString(int index, int len)
        {
			if (m_valArr == null || (index + len > m_valArr.Length))
			{
				return string.Empty;
			}
			
			return	ConvertArray.ToString (m_valArr, index, len);
        }	// GetString()

        #endregion


        /// <summary>
        /// True when the array is missing or shorter than len, letting a subclass skip parsing
        /// before it reads fixed offsets.
        /// </summary>
        protected bool ArrIsNullOrInvalidLength(int len)
		{
			return m_valArr == null || m_valArr.Length < len;
		}	// ArrIsNullOrInvalidLength()

		/// <summary>
		/// After clearing, every getter returns its default and the checked setters do nothing
		/// until Set is called again.
		/// </summary>
		public void Clear()
		{
			m_valArr = null;
		}	// Clear()
		#region Protected functions for the main array
        /// <summary>
        /// Reads a 16-bit value at index and moves index past it, for walking a caller's array
        /// field by field.
        /// </summary>
        protected static UInt16 GetUInt16(byte[] arr, ref int index)
        {
            int start = index;
            index += 2;
            return ConvertArray.ToUInt16(arr, start);
        }   // GetUInt16

		/// <summary>
		/// On a range failure it returns empty and leaves index unchanged, so the caller's position
		/// does not move.
		/// </summary>
		protected static string GetStringUTF8(byte[] arr, ref int index, int len)
		{
			if (arr == null || (index + len > arr.Length))
			{
				return string.Empty;
			}

            int start = index;
            index += len;
            return ConvertArray.ToStringFromUTF8(arr, start, len);
        }	// GetStringUTF8()


        /// <summary>
        /// The length counts the 4-byte header; for example, a 3-byte payload gives length 7,
        /// followed by the tag and the payload.
        /// </summary>
        protected static byte[] CreateTagItem (UInt16 tag, byte[] payload)
        {
            List<byte> arr = new List<byte>();
            arr.AddRange(ConvertArray.FromUInt16((ushort)(payload.Length + 4)));
            arr.AddRange(ConvertArray.FromUInt16(tag));
            arr.AddRange(payload);

            return arr.ToArray();
        }   // CreateTagItem()
        #endregion
    }
}
