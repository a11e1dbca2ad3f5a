/*
 * Wraps one decoder group record held in ConfBase's value array. The record holds a 4-byte IPv4
 * address at offset 0, the screen count at 4 and the maximum screen count at 5. From offset 6
 * there is one 4-byte entry per monitor, holding a 16-bit start key followed by a 16-bit maximum
 * number. The monitor accessors turn a 1-based monitor number into those offsets, and setting
 * MaxScreens resizes the array to match.
 */
using System;
using System.Net;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Decoder group item. Dual and and quad monitor support.
    /// </summary>
    public class ConfDecoderGroupItem : ConfBase
    {
        #region member variables
        private const int posIP = 0;
        private const int posScreens = 4;
        private const int posMaxScreens = 5;
        #endregion

        #region properties
        public string IP
        {
            get
            {
                IPAddress ipa = null;
                // Any exception while reading the four bytes or building the address results in an
                // empty string.
                try
                {
                    ipa = new IPAddress(GetBytes(posIP, 4));
                }
                catch
                {
                    return "";
                }
                return ipa.ToString();
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    SetBytes(posIP, new byte[] { 0, 0, 0, 0 });
                    return;
                }
                Url url = new Url(value);
                byte[] bytes = url.GetAddressBytes();
                // Only a 4-byte result is written; anything else leaves the stored address
                // unchanged without an error.
                if (bytes != null && bytes.Length == 4)
                {
                    SetBytes(posIP, bytes);
                }
            }
        }

        public byte Screens
        {
            get
            {
                return GetByte(posScreens);
            }
            set
            {
                SetByte(posScreens, value);
            }
        }

        public byte MaxScreens
        {
            get
            {
                return GetByte(posMaxScreens);
            }
            set
            {
                // The count byte is written before the copy below, so the resized array carries
                // the new value.
                SetByte(posMaxScreens, value);
                byte[] arrDefault = new byte[6 + (4 * value)];
                int len = arrDefault.Length;
                int defaultScreens = value;
                // When the current array is shorter, only its monitors are kept and the rest get
                // defaults. For example, a 14-byte array set to 4 gives len 22 and defaultScreens
                // 4 - 8 / 4 = 2. It then copies 14 bytes and fills monitors 3 and 4 at offsets 14
                // and 18. A smaller value truncates the array to 6 + 4 * value bytes.
                if (m_valArr.Length < len)
                {
                    defaultScreens = value - ((len - m_valArr.Length) / 4);
                    len = m_valArr.Length;
                }
                Array.Copy(m_valArr, 0, arrDefault, 0, len);
                for (int i = defaultScreens; i < value; i++)
                {
                    Array.Copy(new byte[] { 0, 1, 0, 4 }, 0, arrDefault, 6 + (4 * i), 4);
                }
                m_valArr = arrDefault;
            }
        }
        #endregion

        #region ctors
        public ConfDecoderGroupItem(int screenCount)
        {
            // Any count other than 2 gets the four-monitor layout. Both layouts leave Max. screens
            // at 0.
            if(screenCount == 2)
            {
            m_valArr = new byte[] { 0, 0, 0, 0, // IP
                                2,              // Screens
                                0,              // Max. screens
                                0, 1, 0, 4,     // Monitor 1, start key 1, max. number 4
                                0, 10, 0, 4     // Monitor 2, start key 10, max. number 4
                                };
            }
            else
            {
            m_valArr = new byte[] { 0, 0, 0, 0, // IP
                                4,              // Screens
                                0,              // Max. screens
                                0, 1, 0, 4,     // Monitor 1, start key 1, max. number 4
                                0, 10, 0, 4,    // Monitor 2, start key 10, max. number 4
                                0, 20, 0, 4,    // Monitor 3, start key 20, max. number 4
                                0, 30, 0, 4     // Monitor 4, start key 30, max. number 4
                                };
            }
        }
        public ConfDecoderGroupItem(byte[] arr) : base(arr) { }
        #endregion

        #region methods
        public UInt16 GetMonitorStartKey(int monitor)
        {
            int pos = GetMonitorStartKeyPos(monitor);
            return GetUInt16(pos);
        }

        public UInt16 GetMonitorMaxNumber(int monitor)
        {
            int pos = GetMonitorMaxNumberPos(monitor);
            return GetUInt16(pos);
        }

        /// <summary>
        /// Monitor numbers start at 1: monitor 1 starts at offset 6 and monitor 3 at offset 14.
        /// Nothing here checks the result against the array length.
        /// </summary>
        private int GetMonitorStartKeyPos(int monitor)
        {
            return 6 + ((monitor - 1) * 4);
        }

        /// <summary>
        /// The maximum number sits 2 bytes after the start key, so monitor 1 uses offset 8.
        /// </summary>
        private int GetMonitorMaxNumberPos(int monitor)
        {
            return GetMonitorStartKeyPos(monitor) + 2;
        }

        public void SetMonitorStartKey(int monitor, UInt16 key)
        {
            SetUInt16(GetMonitorStartKeyPos(monitor), key);
        }

        public void SetMonitorMaxNumber(int monitor, UInt16 maxNumber)
        {
            SetUInt16(GetMonitorMaxNumberPos(monitor), maxNumber);
        }
        #endregion
    }
}
