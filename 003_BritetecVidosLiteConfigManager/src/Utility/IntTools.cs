/*
 * Small bit and hex-text helpers for 32-bit values: trimmed hex formatting, merging and comparing
 * 16-bit halves, bit reversal and rotation.
 */
using System;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class IntTools
    {
        public IntTools()
        {
        }

        /// <summary>
        /// Starts from eight upper-case digits and drops leading "00" pairs only while at least
        /// minLen digits would remain. Example 0x1F: minLen 2 gives "1F", while minLen 3 gives
        /// "001F" because removing another pair would leave 2. A minLen above 6 keeps all eight
        /// digits, and minLen 0 turns zero into an empty string.
        /// </summary>
        public static string ConvertToHexString(UInt32 val, int minLen = 2, bool prefix0x = false)
        {
            string val_s = string.Format("{0:X8}", val);
            while (true)
            {
                if ((val_s[0] == '0') && (val_s[1] == '0') && ((val_s.Length - 2) >= minLen))
                {
                    val_s = val_s.Substring(2);
                    if (val_s.Length <= minLen)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            if (prefix0x == true)
            {
                val_s = "0x" + val_s;
            }

            return val_s;
        }

        /// <summary>
        /// Negative values format as their 32-bit two's complement, so -1 gives "FFFFFFFF" and
        /// nothing is trimmed.
        /// </summary>
        public static string ConvertToHexString(int val, int minLen = 2, bool prefix0x = false)
        {
            string val_s = string.Format("{0:X8}", val);
            while (true)
            {
                if ((val_s[0] == '0') && (val_s[1] == '0') && ((val_s.Length - 2) >= minLen))
                {
                    val_s = val_s.Substring(2);
                    if (val_s.Length <= minLen)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            if (prefix0x == true)
            {
                val_s = "0x" + val_s;
            }

            return val_s;
        }

        /// <summary>
        /// Example: MergeHalf(0x12345678, 0xABCDEF01) gives 0x1234EF01.
        /// </summary>
        public static UInt32 MergeHalf(UInt32 vl, UInt32 vr)    // Left == Left, Right == Right
        {
            UInt32 left = (0xffff0000u & vl);
            UInt32 right = (0x0000ffffu & vr);
            return (left | right);
        }

        /// <summary>
        /// 'l' compares the upper 16 bits and 'r' the lower 16; any other char leaves both halves 0
        /// and returns true.
        /// </summary>
        public static bool EqualHalf(char half, UInt32 v1, UInt32 v2)
        {
            UInt32 h1 = 0;
            UInt32 h2 = 0;
            switch (half)
            {
                case 'l':
                    h1 = (0xffff0000u & v1);
                    h2 = (0xffff0000u & v2);
                    break;
                case 'r':
                    h1 = (0x0000ffffu & v1);
                    h2 = (0x0000ffffu & v2);
                    break;
            }
            return (h1 == h2);
        }

        public static UInt32 Mirror(UInt32 val)
        {
            UInt32 res = 0;
            int j = 32;
            // i walks bits 0 to 31 and becomes 0 after the 32nd shift, which ends the loop. Bit i
            // is copied to bit 31 - i, so 0x0000000F becomes 0xF0000000.
            for (UInt32 i = 1; i != 0; i <<= 1)
            {
                --j;
                if ((val & i) != 0)
                    res |= 1u << j;
            }

            return res;
        }

        public static Int32 RotateLeft(Int32 value, Int32 count)
        {
            unchecked
            {
                uint uvalue = (uint)value;
                // C# masks a 32-bit shift count to five bits, so count 0 shifts right by 32, which
                // acts as 0, and the value comes back unchanged. Example: RotateLeft(0x12345678,
                // 8) gives 0x34567812.
                return (int)((uvalue << count) | (uvalue >> (32 - count)));
            }
        }

        public static Int32 RotateRight(Int32 value, Int32 count)
        {
            unchecked
            {
                uint uvalue = (uint)value;
                // Example: RotateRight(0x12345678, 8) gives 0x78123456.
                return (Int32)(uvalue >> count | uvalue << (32 - count));
            }
        }
    }
}
