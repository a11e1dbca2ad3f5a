using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Small parsing helpers: ASCII hex and decimal numbers inside control ids and values, the
    /// language of the user interface, free numbers in a range.
    /// </summary>
    public static partial class Ut
    {
        /// <summary>
        /// Value of each hex digit character, indexed by the character; other characters give 0.
        /// </summary>
        public static readonly int[] hex_digit = CreateHexDigits();

        private static int[] CreateHexDigits()
        {
            int[] digits = new int[256];
            for (int i = 0; i < 10; i++)
                digits['0' + i] = i;
            for (int i = 0; i < 6; i++)
            {
                digits['A' + i] = 10 + i;
                digits['a' + i] = 10 + i;
            }
            return digits;
        }

        /// <summary>
        /// Two-letter code of the user interface language, e.g. "en" or "de".
        /// </summary>
        public static string GetLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Reads length hex digits from start, or all to the end when length is 0:
        /// ("rcpp:0D450C30n0", 5, 8) gives 0x0D450C30. No digits (the empty hardware version of a
        /// device not yet read) give 0. Throws on anything that is not hex.
        /// </summary>
        public static uint ParseAsciiHex(string val, int start = 0, int length = 0)
        {
            string digits = length == 0 ? val.Substring(start) : val.Substring(start, length);
            return digits.Length == 0 ? 0 : uint.Parse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Bytes of an ASCII hex text, two digits each ("0A1B" gives {0x0A, 0x1B}); white space is
        /// skipped. Null for an odd count of digits or a character that is not hex.
        /// </summary>
        public static byte[] ParseAsciiHexToByteArr(string val, int start = 0, int length = 0)
        {
            string text = length == 0 ? val.Substring(start) : val.Substring(start, length);
            var digits = new List<int>(text.Length);
            foreach (char c in text)
            {
                if (char.IsWhiteSpace(c))
                    continue;
                if (!Uri.IsHexDigit(c))
                    return null;
                digits.Add(hex_digit[c]);
            }
            if (digits.Count % 2 != 0)
                return null;
            byte[] bytes = new byte[digits.Count / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)((digits[2 * i] << 4) | digits[2 * i + 1]);
            return bytes;
        }

        public static bool IsHexString(string val)
        {
            if (string.IsNullOrEmpty(val))
                return false;
            foreach (char c in val)
            {
                if (!Uri.IsHexDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The decimal number that starts at start, e.g. ("rcpp:0D450C30n12p3", 14) gives 12; 0 when
        /// no digit stands there.
        /// </summary>
        public static int ParseInt(string val, int start)
        {
            int end;
            return ParseInt(val, start, out end);
        }

        /// <summary>
        /// As ParseInt; end is the index of the first character after the number.
        /// </summary>
        public static int ParseInt(string val, int start, out int end)
        {
            end = start;
            while (end < val.Length && char.IsDigit(val[end]))
                end++;
            return end > start ? int.Parse(val.Substring(start, end - start), CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// The number in brackets of a key such as "displayString[3]"; -1 without one.
        /// </summary>
        public static int GetIndex(string key)
        {
            int open = key.IndexOf('[');
            int close = key.IndexOf(']', open + 1);
            int index;
            if (open < 0 || close < 0 || !int.TryParse(key.Substring(open + 1, close - open - 1), out index))
                return -1;
            return index;
        }

        /// <summary>
        /// The lowest value from min to max that used does not hold; false when all are taken.
        /// </summary>
        public static bool GetFirstFreeValue(ref ushort value, ICollection<ushort> used, ushort min, ushort max)
        {
            for (int v = min; v <= max; v++)
            {
                if (!used.Contains((ushort)v))
                {
                    value = (ushort)v;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The version part of an assembly's full name, e.g. "1.2.3.4".
        /// </summary>
        public static string GetAssemblyVersion(string assemblyFullName)
        {
            return new AssemblyName(assemblyFullName).Version?.ToString() ?? "";
        }
    }
}
