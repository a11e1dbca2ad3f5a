/*
 * Converts between byte arrays and hex text, two characters per byte.
 */
using System;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class HexBinary
    {
        public static byte[] FromString(string val)
        {
            if (String.IsNullOrEmpty(val) == true)
            {
                return null;
            }
 
            // Null, empty or odd-length input returns null: "ABC" yields null, while "ABCD" yields
            // two bytes.
            Int32 retValLen = val.Length / 2;

            if (val.Length != (retValLen * 2))
            {
                //invalid input length
                return null;
            }
            byte[] retVal = new byte[retValLen];

            int idx = 0;
            for (int i = 0; (i < val.Length - 1); i += 2)
            {
                // The value looked up for the first character of each pair fills the high four
                // bits of the byte, and the value for the second fills the low four.
                byte lsnib = (byte)Ut.hex_digit[val[i]];
                byte msnib = (byte)Ut.hex_digit[val[i + 1]];

                retVal[idx++] = (byte)((lsnib << 4) | msnib);
            }

            return retVal;
        }

        public static string ToString(byte[] val)
        {
            if ((val == null) || (val.Length == 0))
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
 
            foreach (byte b in val) 
            {
                // Upper-case, two digits per byte with a leading zero, so {0x0A, 0xFF} becomes
                // "0AFF"; null or empty input gives an empty string.
                sb.Append(string.Format("{0:X2}", b)); 
            }
            return sb.ToString();
        }
    }
}
