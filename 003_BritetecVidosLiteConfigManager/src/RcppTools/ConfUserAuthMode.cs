/*
 * Reads and edits the set of active user authentication modes kept in an 8-byte buffer. Bytes 4 to
 * 7 form the flag word, and the low three bits of byte 7 hold the password, certificate and ADFS
 * flags. The setter and Clear touch only those three bits. GetArray returns the same buffer, so
 * edits show up in it directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfUserAuthMode : IValueView, IReflectionAware
    {
        /// <summary>
        /// Holds either the caller's array, kept without copying, or the default buffer built in
        /// the constructor.
        /// </summary>
        private byte[] m_rawValue;

        private static string tr(string text)
        {
            return Translator.Translate("AuthMode", text);
        }

        public string[,] VVItems
        {
            get
            {
                // Pairs the display label with the name of the property that supplies its value.
                return new string[,] {
                    { "Active User Auth Modes", "ActiveUserAuthModesString" },
                };
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfUserAuthMode confGeneral = new ConfUserAuthMode(value);

            return RcppValueView.Get(typeof(ConfUserAuthMode), confGeneral);
        }

        [Flags]
        public enum ActiveUserAuthModesEn
        {
            PasswordAuth = 1,
            CertificateAuth = 2,
            ActiveDirectoryADFSAuth = 4,
        }

        public ActiveUserAuthModesEn ActiveUserAuthModes
        {
            get
            {
                return (ActiveUserAuthModesEn)ConvertArray.ToUInt32(m_rawValue, 4);
            }
            set
            {
                // Clears first so the new value replaces the old flags instead of adding to them.
                // Only the low byte of the value is ORed in. Example: PasswordAuth |
                // CertificateAuth = 3 leaves byte 7 as (old & 0xF8) | 3.
                Clear();
                uint val = (uint)value;
                m_rawValue[7] = (byte)(m_rawValue[7] | val);
            }
        }


        public static string GetAuthModes(uint value)
        {
            StringBuilder sb = new StringBuilder();

            // Names are listed ADFS first, then Certificate, then Password, separated by ", ". A
            // value with none of these bits set gives an empty string, and other bits are ignored.
            if ((0x00000004 & value) != 0)
            {
                sb.Append(tr("ADFS"));
            }

            if ((0x00000002 & value) != 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(tr("Certificate"));
            }

            if ((0x00000001 & value) != 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(tr("Password"));
            }

            return sb.ToString();
        }

        public string ActiveUserAuthModesString
        {
            get
            {
                return EnumTools.GetStringSetFlagsFromIntEnumValue<ActiveUserAuthModesEn>(this.ActiveUserAuthModes, ',');
            }
        }

        public bool IsAnyFlagSet
        {
            get
            {
                // Masks the three mode bits, so the higher bits of byte 7 do not count.
                return (m_rawValue[7] & 7) > 0;
            }
        }

        public ConfUserAuthMode(byte[] arr)
        {
            // Any array of at least 8 bytes is accepted, and a longer array keeps its extra bytes.
            if (IsValid(arr))
            {
                m_rawValue = arr;
            }
            else
            {
                m_rawValue = new byte[8];
                m_rawValue[0] = 0;
                m_rawValue[1] = 8;   // Size = 8 bytes
                m_rawValue[2] = 0;
                m_rawValue[3] = 0;
                m_rawValue[4] = 0;
                m_rawValue[5] = 0;
                m_rawValue[6] = 0;
                m_rawValue[7] = 1;   // Password auth active as default on empty buffer >> same as on device
            }
        }

        private bool IsValid(byte[] arr)
        {
            return arr != null && (arr.Length >= 8);
        }

        public byte[] GetArray()
        {
            return m_rawValue;
        }

        public void Clear()
        {
            // 0xF8 keeps the upper five bits of byte 7 and clears the three mode bits.
            m_rawValue[7] = (byte)(m_rawValue[7] & 0xf8);
        }
    }
}
