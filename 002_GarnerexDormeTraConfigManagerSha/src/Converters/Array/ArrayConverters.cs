/*
 * Static helpers that move values between byte arrays and integers, strings and hex text, in
 * big-endian order unless a ByteOrder argument selects little-endian. Writers either fill a
 * caller's array at an offset (most ref overloads leave it untouched when the value would not fit)
 * or return a new array. Readers take an offset and return 0, false, an empty string or null when
 * the array is null or too short, so a failed read looks like a stored zero. Text comes in
 * single-byte, UTF-8 and 16-bit forms, with fixed-length fields zero-padded and string readers
 * stopping at the first zero. A shared table of hex digit pairs drives ToBinAscii, a static mutex
 * serializes Read calls, and the bit-level GetSub and SetSub work through BitArray.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Garnerex.DormeTra.ConfigManager.Shared.Converters.Array
{
    /// <summary> ArrayConverters class </summary>
    public class ArrayConverters
    {
        /// <summary>
        /// Table indexed by byte value: each entry packs that byte's two uppercase hex digits as
        /// UTF-16 code units, with the first digit in the low 16 bits and the second in the high 16
        /// bits, so ToBinAscii gets both chars from one lookup. For 0xAB, "AB" gives 'A' (65) plus
        /// 'B' (66) shifted left 16.
        /// </summary>
        private static readonly uint[] _lookup32 = CreateLookup32();
        /// <summary>
        /// Static, so every Read call in the process waits on this one mutex; Read releases it on
        /// each return path, which is needed because a Mutex belongs to the thread that acquired
        /// it.
        /// </summary>
        private static Mutex m_mutexRead = new Mutex();

        #region Encode

        #region To Array

        /// <summary> From UInt16 </summary>
        public static int FromUInt16(ref byte[] arr, int start, UInt16 val)
        {
            // Writes val big-endian at arr[start] and returns the number of bytes written: 2 on
            // success, or 0 when arr is null or shorter than start + 2, in which case nothing
            // changes. For 0x1234 the bytes are 0x12, 0x34.
            if (arr == null || arr.Length < (start + 2))
            {
                return 0;
            }

            arr[start] = (byte)((val & 0xFF00) >> 8);
            arr[start + 1] = (byte)((val & 0x00FF) >> 0);

            return 2;
        }

        /// <summary> From UInt16 </summary>
        public static byte[] FromUInt16(UInt16 val)
        {
            // Same big-endian layout as the ref overload, but always written into a fresh 2-byte
            // array.
            return new byte[2] { (byte)((val & 0xFF00) >> 8), (byte)((val & 0x00FF) >> 0) };
        }

        /// <summary> From UInt32 </summary>
        public static void FromUInt32(ref byte[] arr, int start, UInt32 val)
        {
            // Unlike the UInt16 version there is no return value, so a caller cannot tell whether
            // the four bytes were written or skipped because the array was too short.
            if (arr == null || arr.Length < (start + 4))
            {
                return;
            }

            // Most significant byte first: 0x11223344 becomes 11 22 33 44 at start..start+3.
            arr[start] = (byte)((val & 0xFF000000) >> 24);
            arr[start + 1] = (byte)((val & 0x00FF0000) >> 16);
            arr[start + 2] = (byte)((val & 0x0000FF00) >> 8);
            arr[start + 3] = (byte)((val & 0x000000FF) >> 0);
        }

        /// <summary> From UInt32 </summary>
        public static byte[] FromUInt32(UInt32 val)
        {
            return new byte[4] { (byte)((val & 0xFF000000) >> 24), (byte)((val & 0x00FF0000) >> 16), (byte)((val & 0x0000FF00) >> 8), (byte)((val & 0x000000FF) >> 0) };
        }

        /// <summary> From string (not unicode) </summary>
        public static void FromString(ref byte[] arr, int start, int len, string val)
        {
            // Fills exactly len bytes from start, and does nothing unless arr holds start + len
            // bytes. val must not be null when len is above zero, since val.Length is read inside
            // the loop.
            if (arr == null || arr.Length < (start + len))
            {
                return;
            }

            for (int i = 0, t = start; t < (start + len); t++, i++)
            {
                if (i < val.Length)
                {

                    // Characters above 255 keep only their low byte through the cast, so U+0141 is
                    // written as 0x41; characters up to 255 are written as their code.
                    UInt16 v = val[i];
                    if (v > 255)
                    {
                        arr[t] = (byte)v;
                    }
                    else
                    {
                        arr[t] = Convert.ToByte(val[i]);
                    }
                }
                else
                {
                    // Positions past the end of val are zero-filled, so a short string becomes a
                    // zero-padded fixed-length field and a long one is cut at len.
                    arr[t] = Convert.ToByte('\0');
                }
            }
        }

        /// <summary> From string (not unicode) </summary>
        public static byte[] FromString(string val, bool terminate)
        {

            // An empty string yields a single zero byte whether or not terminate is set.
            if (val.Length == 0) { return new byte[1] { 0 }; }
            byte[] arr;
            int size = val.Length;
            int orgSize = size;
            // With terminate, the extra last byte stays zero from allocation: "AB" gives 41 42 00,
            // and without terminate it gives 41 42. Each char keeps only its low 8 bits.
            if (terminate)
            {
                size++;
            }
            arr = new byte[size];
            for (int i = 0; i < orgSize; i++)
            {
                arr[i] = ((byte)(val[i] & 0xFF));
            }
            return arr;
        }

        /// <summary> From string (not unicode) </summary>
        public static byte[] FromString(string val, int len)
        {
            // Always returns exactly len bytes: val is cut to len characters or padded with zero
            // bytes, and each char is reduced to its low 8 bits.
            byte[] arr = new byte[len];
            for (int t = 0; t < len; t++)
            {
                if (t < val.Length)
                {
                    arr[t] = Convert.ToByte((byte)(val[t] & 0xFF));
                }
                else
                {
                    arr[t] = Convert.ToByte('\0');
                }
            }
            return arr;
        }

        /// <summary> From unicode string (16 bit chars) </summary>
        public static void FromUnicodeString(ref byte[] arr, int start, int len, string val)
        {
            // len counts characters, so the field needs start + 2 * len bytes. Each character is
            // written as two bytes, high byte first, and missing characters become 00 00.
            if (arr == null || arr.Length < (start + (len * 2)))
            {
                return;
            }

            UInt16 c = 0;
            int c1 = start;
            for (int t = 0; t < len; t++)
            {
                if (t < val.Length)
                {
                    c = Convert.ToUInt16(val[t]);
                    arr[c1] = (byte)((c & 0xFF00) >> 8);
                    c1++;
                    arr[c1] = (byte)((c & 0x00FF) >> 0);
                    c1++;
                }
                else
                {
                    arr[c1] = Convert.ToByte('\0');
                    c1++;
                    arr[c1] = Convert.ToByte('\0');
                    c1++;
                }
            }
        }

        /// <summary> From unicode string (16 bit chars) </summary>
        public static byte[] FromUnicodeString(string val, bool terminate)
        {
            byte[] arr;
            // Empty input gives the two-byte terminator 00 00 regardless of terminate.
            if (val.Length == 0)
            {
                arr = new byte[2];
                arr[0] = 0x00;
                arr[1] = 0x00;
                return arr;
            }

            int b = 0;
            // Two bytes per char, plus two for the terminator when requested: "A" with terminate
            // gives 00 41 00 00.
            int size = (val.Length * 2);
            if (terminate)
            {
                size += 2;
            }

            UInt16 c = 0;
            arr = new byte[size];
            // The array is already zero on allocation; without terminate, the last two bytes set
            // here are overwritten by the final character in the loop.
            arr[0] = 0x00;
            arr[size - 1] = 0x00;
            arr[size - 2] = 0x00;

            for (int t = 0; t < val.Length; t++)
            {
                c = Convert.ToUInt16(val[t]);
                arr[b] = (byte)((c & 0xFF00) >> 8);
                b++;
                arr[b] = (byte)((c & 0x00FF) >> 0);
                b++;
            }
            return arr;
        }

        /// <summary> From string (not unicode) </summary>
        public static void FromStringUTF8(ref byte[] arr, int start, int len, string val)
        {
            // The whole string is encoded first and only its first len bytes are copied. arr is
            // not checked here, so it must be able to hold every byte copied from start.
            byte[] utf8bytes = Encoding.UTF8.GetBytes(val);
            for (int t = 0; t < utf8bytes.Length; t++)
            {
                // len is the field length from start: at most len bytes are written. Nothing is
                // padded or terminated. A multi-byte UTF-8 character at the limit is cut partway.
                if (t >= len)
                {
                    break;
                }
                arr[start + t] = utf8bytes[t];
            }
        }

        /// <summary> From string (not unicode) </summary>
        public static byte[] FromStringUTF8(string val)
        {
            // Returns UTF-8 bytes with no terminator and no length limit; Encoding.UTF8.GetBytes
            // throws ArgumentNullException for a null val.
            return Encoding.UTF8.GetBytes(val);
        }

        /// <summary> From UInt32 </summary>
        public static void FromUInt32(ref byte[] arr, int start, UInt32 val, ByteOrder arrByteOrder)
        {
            if (arr == null || arr.Length < (start + 4))
            {
                return;
            }

            // BigEndian puts the most significant byte at start; any other ByteOrder value
            // reverses the four bytes, so 0x11223344 becomes 44 33 22 11.
            if (arrByteOrder == ByteOrder.BigEndian)
            {
                arr[start] = (byte)((val & 0xFF000000) >> 24);
                arr[start + 1] = (byte)((val & 0x00FF0000) >> 16);
                arr[start + 2] = (byte)((val & 0x0000FF00) >> 8);
                arr[start + 3] = (byte)((val & 0x000000FF) >> 0);
            }
            else
            {
                arr[start + 3] = (byte)((val & 0xFF000000) >> 24);
                arr[start + 2] = (byte)((val & 0x00FF0000) >> 16);
                arr[start + 1] = (byte)((val & 0x0000FF00) >> 8);
                arr[start] = (byte)((val & 0x000000FF) >> 0);
            }
        }

        /// <summary> From Int32 </summary>
        public static void FromInt32(ref byte[] arr, int start, Int32 val, ByteOrder arrByteOrder)
        {
            if (arr == null || arr.Length < (start + 4))
            {
                return;
            }

            // The masks are uint constants, so val and the mask are widened to long before the
            // AND. The cast to byte then keeps the right byte for negative values too: -2
            // big-endian is FF FF FF FE.
            if (arrByteOrder == ByteOrder.BigEndian)
            {
                arr[start] = (byte)((val & 0xFF000000) >> 24);
                arr[start + 1] = (byte)((val & 0x00FF0000) >> 16);
                arr[start + 2] = (byte)((val & 0x0000FF00) >> 8);
                arr[start + 3] = (byte)((val & 0x000000FF) >> 0);
            }
            else
            {
                arr[start + 3] = (byte)((val & 0xFF000000) >> 24);
                arr[start + 2] = (byte)((val & 0x00FF0000) >> 16);
                arr[start + 1] = (byte)((val & 0x0000FF00) >> 8);
                arr[start] = (byte)((val & 0x000000FF) >> 0);
            }
        }

        /// <summary> From Certificate Reader </summary>
        public static byte[] FromCertificateReader(string reader)
        {
            // Null or empty input returns null rather than an empty array.
            if (string.IsNullOrEmpty(reader)) { return null; }

            // Encoding.Unicode is little-endian UTF-16, unlike the big-endian 16-bit helpers in
            // this class: "AB" becomes 41 00 42 00, and the resize below appends 00 00 as a
            // terminator.
            byte[] val = Encoding.Unicode.GetBytes(reader);
            // append two zero bytes
            System.Array.Resize(ref val, val.Length + 2);
            return val;
        }

        #endregion To Array

        #region To Base Type

        /// <summary> To bool </summary>
        public static bool ToBool(byte[] arr, int start)
        {
            // Any nonzero byte reads as true. A null array or a start past the end reads as false,
            // the same as a zero byte.
            if (arr == null || arr.Length < (start + 1))
            {
                return false;
            }
            try
            {
                return Convert.ToBoolean(arr[start]);
            }
            catch
            {
                return false;
            }
        }

        /// <summary> To Int8 </summary>
        public static sbyte ToSByte(byte[] arr, int start)
        {
            if (arr == null || arr.Length < (start + 1))
            {
                return 0;
            }
            // Reinterprets the byte as signed: 0xFF gives -1 and 0x80 gives -128.
            return (sbyte)arr[start];
        }

        /// <summary> To Int16 </summary>
        public static Int16 ToInt16(byte[] arr, int start)
        {
            if (arr == null || arr.Length < (start + 2))
            {
                return 0;
            }
            // Big-endian; the conversion to Int16 wraps, so a high first byte makes the result
            // negative and FF FE reads as -2.
            return (Int16)((Int16)(arr[start] << 8) | (Int16)arr[start + 1]);
        }

        /// <summary> To UInt16 </summary>
        public static UInt16 ToUInt16(byte[] arr, int start)
        {
            if (arr == null || arr.Length < (start + 2))
            {
                return 0;
            }
            // Big-endian, so 12 34 reads as 0x1234. A too-short array gives 0, which cannot be
            // told apart from stored zeros.
            return (UInt16)((UInt16)(arr[start] << 8) | (UInt16)arr[start + 1]);
        }

        /// <summary> To Int32 </summary>
        public static Int32 ToInt32(byte[] arr, int start)
        {
            if (arr == null || arr.Length < (start + 4))
            {
                return 0;
            }

            // Big-endian value built by shift-and-add in int arithmetic. A first byte of 0x80 or
            // more lands in the sign bit, so 80 00 00 01 reads as -2147483647.
            return (((((arr[start + 0] << 8) + arr[start + 1]) << 8) + arr[start + 2]) << 8) + arr[start + 3];
        }

        /// <summary> To Int32 </summary>
        public static List<int> ToInt32List(byte[] arr, int start)
        {
            // The bytes from start to the end must form whole 4-byte groups, otherwise null is
            // returned; start equal to arr.Length gives an empty list. Eight bytes from start 0
            // yield two big-endian ints.
            if (arr == null || ((arr.Length - start) % 4) != 0)
            {
                return null;
            }

            List<int> val = new List<int>();

            for (int i = start; i < arr.Length; i += 4)
            {
                val.Add(ToInt32(arr, i));
            }

            return val;
        }

        /// <summary> To Int32 </summary>
        public static Int32 ToInt32(byte[] arr, int start, int length, ByteOrder arrByteOrder)
        {
            if (arr == null || arr.Length < (start + length))
            {
                return 0;
            }

            // Accumulates in a uint with no sign extension, so length 2 with FF FF gives 65535,
            // not -1. With a length above 4, the earlier bytes are shifted out and only the last
            // four bytes read remain.
            uint value = 0;

            if (arrByteOrder == ByteOrder.BigEndian)
            {
                for (int i = 0; i < length; i++)
                {
                    value <<= 8;
                    value |= arr[start + i];
                }
            }
            else
            {
                // Little-endian reading goes from the highest index down, so the byte at start
                // ends up least significant: 34 12 with length 2 gives 0x1234.
                for (int i = (length - 1); i >= 0; i--)
                {
                    value <<= 8;
                    value |= arr[start + i];
                }
            }

            return (Int32)value;
        }

        /// <summary> To UInt32 </summary>
        public static UInt32 ToUInt32(byte[] arr, int start)
        {
            if (arr == null || arr.Length < (start + 4))
            {
                return 0;
            }
            // The first byte is cast to UInt32 so the whole expression is unsigned and a high
            // first byte cannot go negative: FF 00 00 00 gives 4278190080.
            return ((((((UInt32)arr[start + 0] << 8) + arr[start + 1]) << 8) + arr[start + 2]) << 8) + arr[start + 3];
        }

        /// <summary> To UInt64 </summary>
        public static UInt64 ToUInt64(byte[] arr, int start)
        {
            if (arr == null || arr.Length < (start + 8))
            {
                return 0;
            }
            // C# evaluates operands left to right, so the post-increments consume start through
            // start+7 in order, most significant first. start is a local copy, so the caller's
            // value is unchanged.
            return ((((((((((((((UInt64)arr[start++] << 8) + arr[start++]) << 8) + arr[start++]) << 8) + arr[start++]) << 8) + arr[start++]) << 8) + arr[start++]) << 8) + arr[start++]) << 8) + arr[start++];
        }


        /// <summary> To a string (ignoring unicode characters) </summary>
        public static string ToString(byte[] arr, int start, int len)
        {
            if (arr == null || arr.Length < (start + len))
            {
                return string.Empty;
            }

            // Finds the first zero byte, because setting len to i also ends the loop: 41 00 42 00
            // with len 4 decodes only "A".
            for (int i = 0; i < len; i++)
            {
                if (arr[start + i] == 0x00)
                {
                    len = i;
                }
            }
            try
            {
                // With the default Encoding.ASCII, bytes above 0x7F decode as '?'.
                return Encoding.ASCII.GetString(arr, start, len);
            }
            catch
            {
                return "";
            }
        }

        /// <summary> To string from UTF-8 </summary>
        public static string ToStringFromUTF8(byte[] arr, int start, int len)
        {
            if (arr == null || arr.Length < (start + len))
            {
                return string.Empty;
            }

            // Same first-zero cut as ToString; invalid UTF-8 sequences decode to U+FFFD under the
            // default Encoding.UTF8.
            for (int i = 0; i < len; i++)
            {
                if (arr[start + i] == 0x00)
                {
                    len = i;
                }
            }
            try
            {
                return System.Text.Encoding.UTF8.GetString(arr, start, len);
            }
            catch
            {
                return "";
            }
        }

        /// <summary> To string </summary>
        public static string ToString(object target)
        {
            // Anything that is not a byte[], null included, gives an empty string; otherwise the
            // whole array is decoded as ASCII up to its first zero.
            byte[] targetArr = target as byte[];
            if (targetArr == null)
            {
                return string.Empty;
            }

            return ToString(targetArr, 0, targetArr.Length);
        }

        /// <summary> To string from Unicode (16 bits)</summary>
        public static string ToStringFromUnicode(byte[] arr)
        {
            if (arr == null)
            {
                return "";
            }

            try
            {
                // Decodes big-endian UTF-16, matching FromUnicodeString and ToUnicodeArr. The
                // IndexOf below cuts at the first U+0000, so any text after an embedded terminator
                // is dropped.
                string resString = Encoding.BigEndianUnicode.GetString(arr);

                // Remove last '\0' character (Unicode Text '\0' terminator)
                int index = resString.IndexOf('\0');
                if (index >= 0)
                {
                    resString = resString.Substring(0, index);
                }
                return resString;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary> To string from Unicode (16 bits)</summary>
        public static string ToStringFromUnicode(byte[] arr, int start, int len)
        {
            if (arr == null)
            {
                return "";
            }

            try
            {
                // start and len are byte counts here, not characters. An out-of-range pair makes
                // GetString throw, and the catch turns that into an empty string.
                string resString = Encoding.BigEndianUnicode.GetString(arr, start, len);

                // Remove ending '\0' character (Unicode Text '\0' terminator)
                int index = resString.IndexOf('\0');
                if (index >= 0)
                {
                    resString = resString.Remove(index);
                }
                return resString;
            }
            catch (Exception)
            {
                return "";
            }
        }

        #endregion To Base Type

        #endregion Encode

        #region Utils

        private static uint[] CreateLookup32()
        {
            // Built once for the static field above; "X2" gives two uppercase hex digits for each
            // value 0..255.
            var result = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                string s = i.ToString("X2");
                result[i] = (uint)s[0] + ((uint)s[1] << 16);
            }
            return result;
        }

        /// <summary> Byte array to readable hex text </summary>
        public static string ToBinAscii(byte[] bytes, bool withSpaces = false)
        {
            if (bytes == null || bytes.Length == 0) { return ""; }

            var lookup32 = _lookup32;

            // Spaced output uses three chars per byte, so a space follows every byte including the
            // last: {0x0A, 0xFF} gives "0A FF " with spaces and "0AFF" without.
            int len = withSpaces ? 3 : 2;
            var result = new char[bytes.Length * len];

            for (int i = 0; i < bytes.Length; i++)
            {
                var val = lookup32[bytes[i]];
                var pos = len * i;
                result[pos] = (char)val;
                result[pos + 1] = (char)(val >> 16);
                if (withSpaces) { result[pos + 2] = ' '; }
            }
            return new string(result);
        }

        /// <summary> Byte array to readable hex text </summary>
        public static string ToBinAscii(uint value)
        {
            var lookup32 = _lookup32;

            int len = 8;
            var result = new char[len];

            // Bytes of value are looked up most significant first, so the result is always eight
            // digits with leading zeros: 0x1234ABCD gives "1234ABCD" and 0x1F gives "0000001F".
            var val = lookup32[value >> 24];
            result[0] = (char)val;
            result[1] = (char)(val >> 16);
            val = lookup32[(value & 0xFF0000) >> 16];
            result[2] = (char)val;
            result[3] = (char)(val >> 16);
            val = lookup32[(value & 0xFF00) >> 8];
            result[4] = (char)val;
            result[5] = (char)(val >> 16);
            val = lookup32[value & 0xFF];
            result[6] = (char)val;
            result[7] = (char)(val >> 16);

            return new string(result);
        }

        /// <summary> Same as ToBinAscii, but with Start and Length scopes </summary>
        public static string ToBinAscii(byte[] bytes, int start, int len)
        {
            // An out-of-range window yields an empty string. Output has no spaces and pos is
            // relative to start, so result index 0 holds the digits of bytes[start].
            if (bytes == null || bytes.Length < (start + len)) { return ""; }

            var lookup32 = _lookup32;

            var result = new char[len * 2];

            for (int i = start; i < (start + len); i++)
            {
                var val = lookup32[bytes[i]];
                var pos = 2 * (i - start);
                result[pos] = (char)val;
                result[pos + 1] = (char)(val >> 16);
            }
            return new string(result);
        }

        /// <summary> Two hex chars to byte </summary>
        public static byte CharsToByte(char ch1, char ch2)
        {
            // The high nibble comes from ch1 and the low nibble from ch2: ('4','f') is (4 << 4) +
            // 15 = 0x4F.
            return (byte)((ToHex(ch1) << 4) + (ToHex(ch2)));
        }

        /// <summary> StringToByteArray </summary>
        public static byte[] StringToByteArray(string hexString)
        {
            // An odd number of digits throws a plain Exception; no other validation happens, and
            // each pair is decoded by ToHex. "0aFF" gives {0x0A, 0xFF}.
            if ((hexString.Length % 2) == 1)
            {
                throw new Exception();
            }

            var arrBytes = new byte[hexString.Length >> 1];

            int i = 0;
            while (i < hexString.Length)
            {
                var j = (i >> 1);
                var val = ((ToHex(hexString[i]) << 4) | ToHex(hexString[i + 1]));
                arrBytes[j] = (byte)val;
                i += 2;
            }
            return arrBytes;
        }

        /// <summary> ToHex </summary>
        public static int ToHex(char @char)
        {
            // Maps '0'-'9' (48-57) by subtracting 48, 'A'-'F' by subtracting 55 and 'a'-'f' by
            // subtracting 87. Other characters are not rejected and give values outside 0..15;
            // 'g', for example, gives 16.
            return @char - (@char < 58 ? 48 : (@char < 97 ? 55 : 87));
        }

        /// <summary> To Int16 array </summary>
        public static byte[] ToInt16Arr(Int16 val)
        {
            // Big-endian; the casts keep the low 8 bits, so -2 becomes FF FE.
            return new byte[2] { (byte)(val >> 8), (byte)val };
        }

        /// <summary> To Int16 array </summary>
        public static byte[] ToInt16Arr(Int16 val, ByteOrder valByteOrder)
        {
            byte[] temp = new byte[2];

            if (valByteOrder == ByteOrder.BigEndian)
            {
                temp[0] = (byte)(val >> 8);
                temp[1] = (byte)(val);
            }
            else
            {
                // Any ByteOrder other than BigEndian writes the low byte first.
                temp[0] = (byte)(val);
                temp[1] = (byte)(val >> 8);
            }

            return temp;
        }

        /// <summary> To UInt16 array </summary>
        public static byte[] ToUInt16Arr(UInt16 val)
        {
            return new byte[2] { (byte)(val >> 8), (byte)val };
        }

        /// <summary> To UInt16 array </summary>
        public static byte[] ToUInt16Arr(UInt16 val, ByteOrder valByteOrder)
        {
            byte[] temp = new byte[2];

            if (valByteOrder == ByteOrder.BigEndian)
            {
                temp[0] = (byte)(val >> 8);
                temp[1] = (byte)(val);
            }
            else
            {
                temp[0] = (byte)(val);
                temp[1] = (byte)(val >> 8);
            }

            return temp;
        }

        /// <summary> To Int32 array </summary>
        public static byte[] ToInt32Arr(Int32 val)
        {
            // Most significant byte first: 0x11223344 gives 11 22 33 44, and the UInt32 and UInt64
            // versions use the same layout.
            return new byte[4] { (byte)(val >> 24), (byte)(val >> 16), (byte)(val >> 8), (byte)val };
        }

        /// <summary> To Int32 array </summary>
        public static byte[] ToInt32Arr(Int32 val, ByteOrder valByteOrder)
        {
            byte[] temp = new byte[4];

            if (valByteOrder == ByteOrder.BigEndian)
            {
                temp[0] = (byte)(val >> 24);
                temp[1] = (byte)(val >> 16);
                temp[2] = (byte)(val >> 8);
                temp[3] = (byte)(val);
            }
            else
            {
                temp[0] = (byte)(val);
                temp[1] = (byte)(val >> 8);
                temp[2] = (byte)(val >> 16);
                temp[3] = (byte)(val >> 24);
            }

            return temp;
        }

        /// <summary> To UInt32 array </summary>
        public static byte[] ToUInt32Arr(UInt32 val)
        {
            return new byte[4] { (byte)(val >> 24), (byte)(val >> 16), (byte)(val >> 8), (byte)val };
        }

        /// <summary> To UInt64 array </summary>
        public static byte[] ToUInt64Arr(UInt64 val)
        {
            // Eight bytes, most significant first: 1 gives 00 00 00 00 00 00 00 01.
            return new byte[8] { (byte)(val >> 56), (byte)(val >> 48), (byte)(val >> 40), (byte)(val >> 32), (byte)(val >> 24), (byte)(val >> 16), (byte)(val >> 8), (byte)val };
        }

        /// <summary> To UInt32 array </summary>
        public static byte[] ToUInt32Arr(UInt32 val, ByteOrder valByteOrder)
        {
            byte[] temp = new byte[4];

            if (valByteOrder == ByteOrder.BigEndian)
            {
                temp[0] = (byte)(val >> 24);
                temp[1] = (byte)(val >> 16);
                temp[2] = (byte)(val >> 8);
                temp[3] = (byte)(val);
            }
            else
            {
                temp[0] = (byte)(val);
                temp[1] = (byte)(val >> 8);
                temp[2] = (byte)(val >> 16);
                temp[3] = (byte)(val >> 24);
            }

            return temp;
        }

        /// <summary> To Unicode array </summary>
        public static byte[] ToUnicodeArr(string val)
        {
            // Note: Tricky piece of manual (eyebreaking byte handling) rather than using
            // the C# Encoding.Unicode.GetBytes function, has to remain like this. Encoding
            // doesn't work well with irregular characters. This version simply assign the
            // char into the bytes without taking it at all into account.
            char[] vals = val.ToCharArray();
            // Each UTF-16 code unit, surrogate halves included, is written as two bytes with the
            // high byte first and no terminator: "A" gives 00 41.
            var result = new byte[vals.Length * 2];
            UInt16 a = 0;
            int pos = 0;

            for (int i = 0; i < vals.Length; i++)
            {
                a = vals[i];
                result[pos++] = (byte)(a >> 8);
                result[pos++] = (byte)(a);
            }
            return result;
        }

        /// <summary> To Unicode array </summary>
        public static byte[] ToUnicodeArr(string val, int len)
        {
            // Note: Tricky piece of manual (eyebreaking byte handling) rather than using
            // the C# Encoding.Unicode.GetBytes function, has to remain like this. Encoding
            // doesn't work well with irregular characters. This version simply assign the
            // char into the bytes without taking it at all into account.
            char[] vals = val.ToCharArray();
            // Always 2 * len bytes: characters beyond len are dropped and missing ones become 00
            // 00.
            var result = new byte[len * 2];
            UInt16 a = 0;
            int pos = 0;

            for (int i = 0; i < len; i++)
            {
                if (i < vals.Length)
                {
                    a = vals[i];
                    result[pos++] = (byte)(a >> 8);
                    result[pos++] = (byte)(a);
                }
                else
                {
                    result[pos++] = 0;
                    result[pos++] = 0;
                }
            }
            return result;
        }

        /// <summary> To Unicode array </summary>
        public static byte[] ToUnicodeArr(string val, ByteOrder valByteOrder)
        {
            // Note: Tricky piece of manual (eyebreaking byte handling) rather than using
            // the C# Encoding.Unicode.GetBytes function, has to remain like this. Encoding
            // doesn't work well with irregular characters. This version simply assign the
            // char into the bytes without taking it at all into account.
            char[] vals = val.ToCharArray();
            var result = new byte[vals.Length * 2];
            UInt16 a = 0;
            int pos = 0;

            for (int i = 0; i < vals.Length; i++)
            {
                a = vals[i];
                // The order test runs for each character; any value other than BigEndian writes
                // the low byte first, so "A" gives 41 00.
                if (valByteOrder == ByteOrder.BigEndian)
                {
                    result[pos++] = (byte)(a >> 8);
                    result[pos++] = (byte)(a);
                }
                else
                {
                    result[pos++] = (byte)(a);
                    result[pos++] = (byte)(a >> 8);
                }
            }
            return result;
        }
        /// <summary> Transform byte[] to ByteView as string </summary>
        public static string ToHexView(byte[] arr)
        {
            if (arr == null)
            {
                return "";
            }

            var str = new StringBuilder();

            // Header and rows share column positions: a row starts with a 4-digit offset, each
            // byte adds " XX" and every fourth byte adds an extra space, so a row's first hex pair
            // sits under "00".
            str.Append("      00 01 02 03  04 05 06 07  08 09 0A 0B  0C 0D 0E 0F   0123456789ABCDEF\n\n");

            string line = "0000";
            string text = string.Empty;
            int c = 0;
            int a = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                // A row is written only when the 17th byte arrives, so the last row, full or
                // partial, is written by the check after the loop; an empty array gives just the
                // header.
                if (c == 16)
                {
                    c = 0;
                    a += 16;
                    // PadRight(59) aligns the character column: a full row is 4 + 4 + 16 * 3 = 56
                    // chars, so three spaces come before the text.
                    str.Append(line.PadRight(59) + text + "\n");
                    line = string.Format("{0:X4}", a);
                    text = string.Empty;
                }

                if (c % 4 == 0)
                {
                    line += " ";
                }
                line += string.Format(" {0:X2}", arr[i]);

                // Bytes below 32 and from 127 to 159 show as '.'; all others go through
                // Convert.ToChar, so 160..255 appear as the Latin-1 characters with those codes.
                if ((arr[i] < 32) || ((arr[i] > 126) && (arr[i] < 160)))
                {
                    text += ".";
                }
                else
                {
                    text += Convert.ToChar(arr[i]).ToString();
                }
                c++;
            }

            if (c != 0)
            {
                // The final row has no newline, unlike the rows written inside the loop.
                str.Append(line.PadRight(59) + text);
            }
            return str.ToString();
        }

        /// <summary> Copy </summary>
        public static int Copy(ref byte[] dest, int destStart, int len, byte[] src)
        {
            // No bounds or null checks: src must hold len bytes and dest must hold destStart + len
            // bytes, or indexing throws. Returns len so callers can advance an offset.
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[i];
            }
            return len;
        }

        /// <summary> Copy </summary>
        public static void Copy(ref byte[] dest, int destStart, int len, byte[] src, int srcStart)
        {
            // Reads from src[srcStart] onward and copies forward, so when dest and src are the
            // same array and the target range starts higher and overlaps, source bytes are
            // overwritten before they are read.
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[srcStart + i];
            }
        }

        /// <summary> Copy </summary>
        public static void Copy(ref string[] dest, int destStart, int len, string[] src)
        {
            // Copies references, not string contents; the same bounds rules as the byte overloads
            // apply.
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[i];
            }
        }

        /// <summary> Copy </summary>
        public static void Copy(ref string[] dest, int destStart, int len, string[] src, int srcStart)
        {
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[srcStart + i];
            }
        }

        /// <summary> GetSub </summary>
        public static byte[] GetSub(byte[] arr, int index, int len)
        {
            // Returns null rather than a partial array when index + len runs past the end.
            if (arr == null || (index + len) > arr.Length)
            {
                return null;
            }

            byte[] val = new byte[len];

            for (int i = 0; i < len; i++)
            {
                val[i] = arr[index + i];
            }
            return val;
        }

        /// <summary> GetSub </summary>
        public static byte[] GetSub(byte[] arr, int indexByte, int lenByte, int indexBit, int lenBit)
        {
            if (arr == null || (indexByte + lenByte) > arr.Length)
            {
                return null;
            }

            byte[] val = null;
            if (lenBit > 0)
            {
                // BitArray numbers bits from the least significant bit of the first byte, so
                // indexBit counts within the lenByte-byte window starting from that end.
                BitArray src = new BitArray(GetSub(arr, indexByte, lenByte));
                BitArray dst = new BitArray(lenBit);
                int di = 0;
                for (int i = indexBit; i < (indexBit + lenBit); i++)
                {
                    dst.Set(di, src.Get(i));
                    di++;
                }

                // Rounds lenBit up to whole bytes: 3 bits need 1 byte and 9 bits need 2. CopyTo
                // packs the extracted bits least significant first, so from 0xB4 with indexBit 2
                // and lenBit 3 the bits 1, 0, 1 give {0x05}.
                int valLen = lenBit / 8;
                if (lenBit != (valLen * 8))
                {
                    valLen++;
                }

                val = new byte[valLen];
                dst.CopyTo(val, 0);
            }
            else
            {
                // A lenBit of zero or less falls back to a plain byte copy of the window.
                val = new byte[lenByte];
                for (int i = 0; i < lenByte; i++)
                {
                    val[i] = arr[indexByte + i];
                }
            }
            return val;
        }

        /// <summary> GetSub </summary>
        public static string[] GetSub(string[] arr, int index, int len)
        {
            // Copies references into a new array, or returns null when the range runs past the
            // end.
            if (arr == null || (index + len) > arr.Length)
            {
                return null;
            }

            string[] val = new string[len];

            for (int i = 0; i < len; i++)
            {
                val[i] = arr[index + i];
            }
            return val;
        }

        /// <summary> GetStringSub </summary>
        public static byte[] GetStringSub(byte[] arr, int index)
        {
            // An index equal to arr.Length gives an empty array. The returned bytes stop before
            // the first zero at or after index, so {41 42 00 43} from index 0 gives {41 42}.
            if (arr == null || index > arr.Length)
            {
                return null;
            }

            List<byte> val = new List<byte>();
            for (int i = index; i < arr.Length; i++)
            {
                if (arr[i] == 0)
                {
                    break;
                }

                val.Add(arr[i]);
            }
            return val.ToArray();
        }

        /// <summary> Returns the device serial number </summary>
        public static string GetDeviceSerialNumber(object byteArr)
        {
            if (byteArr == null)
            {
                return "";
            }

            string serialStr = string.Empty;
            // The cast throws InvalidCastException for any non-null value that is not a byte[].
            byte[] newArr = (byte[])byteArr;
            if (newArr == null)
            {
                return "";
            }

            int length = newArr.Length;
            for (int i = 0; i < length; i++)
            {
                // Each byte is offset by 48 ('0'), so values 0..9 become digits: {1, 2, 3} gives
                // "123", and 10 would give ':'.
                serialStr += ((char)(48 + newArr[i])).ToString();
            }
            return serialStr;
        }

        /// <summary> SetSub </summary>
        public static void SetSub(ref byte[] arrDest, byte[] arrSrc, int indexByte, int lenByte, int indexBit, int lenBit)
        {
            if (arrDest == null || arrSrc == null)
            {
                return;
            }

            if (lenBit > 0)
            {
                // Both windows are loaded, so bits of arrDest outside the lenBit range keep their
                // values when the window is written back. Source bits are taken from bit 0 of
                // arrSrc's window at indexByte.
                BitArray src = new BitArray(GetSub(arrSrc, indexByte, lenByte));
                BitArray dest = new BitArray(GetSub(arrDest, indexByte, lenByte));
                int di = indexBit;
                for (int i = 0; i < lenBit; i++)
                {
                    // di starts at indexBit, so the i-th source bit lands at bit indexBit + i of
                    // the destination window.
                    dest.Set(di, src.Get(i));
                    di++;
                }
                // Writes all lenByte window bytes back into arrDest at indexByte.
                dest.CopyTo(arrDest, indexByte);
            }
            else
            {
                // Copies the first lenByte bytes of arrSrc into arrDest at indexByte.
                Copy(ref arrDest, indexByte, lenByte, arrSrc);
            }
        }

        /// <summary> SetSub </summary>
        public static void SetSub(ref byte[] arrDest, byte[] arrSrc, int indexByteDest, int lenByteDest, int indexBitDest, int lenBitDest, int indexByteSrc, int lenByteSrc)
        {
            if (arrDest == null || arrSrc == null)
            {
                return;
            }

            if (lenBitDest > 0)
            {
                // Source and destination windows are positioned independently. The lenBitDest bits
                // are read from bit 0 of the source window and written from bit indexBitDest of
                // the destination window, whose other bits are kept.
                BitArray src = new BitArray(GetSub(arrSrc, indexByteSrc, lenByteSrc));
                BitArray dest = new BitArray(GetSub(arrDest, indexByteDest, lenByteDest));
                int di = indexBitDest;
                for (int i = 0; i < lenBitDest; i++)
                {
                    dest.Set(di, src.Get(i));
                    di++;
                }
                dest.CopyTo(arrDest, indexByteDest);
            }
            else
            {
                // Copies the first lenByteDest bytes of arrSrc into arrDest at indexByteDest.
                Copy(ref arrDest, indexByteDest, lenByteDest, arrSrc);
            }
        }

        /// <summary> Concatenate </summary>
        public static byte[] Concatenate(params byte[][] arr)
        {
            if (arr == null)
            {
                return null;
            }

            // The first pass sizes the result and the second copies the parts in argument order; a
            // null element throws. Called with no arguments, it returns an empty array.
            int sum = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                sum += arr[i].Length;
            }

            byte[] val = new byte[sum];
            int s = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                Copy(ref val, s, arr[i].Length, arr[i]);
                s += arr[i].Length;
            }
            return val;
        }

        /// <summary> Safe read of array </summary>
        public static byte[] Read(byte[] arr, int index, int len)
        {
            byte[] val = null;

            // The mutex is taken before the null and range checks, so each early return below must
            // release it.
            m_mutexRead.WaitOne();

            if (arr == null)
            {
                m_mutexRead.ReleaseMutex();
                return null;
            }

            if (index >= arr.Length)
            {
                m_mutexRead.ReleaseMutex();
                return null;
            }

            // Clamps the read to the bytes available: length 10, index 8 and len 5 return 2 bytes.
            // An index at or past the end returns null.
            int readLen = len;
            if ((index + len) > arr.Length)
            {
                readLen = arr.Length - index;
            }

            val = new byte[readLen];

            for (int i = 0; i < readLen; i++)
            {
                val[i] = arr[index + i];
            }
            m_mutexRead.ReleaseMutex();
            return val;
        }

        /// <summary> Reverse </summary>
        public static byte[] Reverse(byte[] arr)
        {
            if (arr == null)
            {
                return null;
            }

            // Returns a reversed copy and leaves the input as it is.
            byte[] val = new byte[arr.Length];
            int j = arr.Length - 1;

            for (int i = 0; i < arr.Length; i++)
            {
                val[i] = arr[j];
                j--;
            }
            return val;
        }

        /// <summary> Reverse </summary>
        public static int[] Reverse(int[] arr)
        {
            if (arr == null)
            {
                return null;
            }

            int[] val = new int[arr.Length];
            int j = arr.Length - 1;

            for (int i = 0; i < arr.Length; i++)
            {
                val[i] = arr[j];
                j--;
            }
            return val;
        }

        /// <summary> Remove an item from the array </summary>
        public static string[] Remove(int index, string[] arr)
        {
            // Returns null when index is out of range and also when the array has fewer than two
            // elements, so removing the only item gives null, not an empty array.
            if (index >= arr.Length || arr.Length <= 1)
            {
                return null;
            }

            string[] val = new string[arr.Length - 1];
            int j = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                if (i != index)
                {
                    val[j] = arr[i];
                    j++;
                }
            }
            return val;
        }

        /// <summary> Equals </summary>
        public static bool Equals(byte[] arr1, byte[] arr2)
        {
            // Two nulls compare equal and one null does not; otherwise the lengths and then each
            // byte must match.
            if (arr1 == null && arr2 == null)
            {
                return true;
            }

            if (arr1 == null || arr2 == null)
            {
                return false;
            }

            if (arr1.Length != arr2.Length)
            {
                return false;
            }
            for (int i = 0; i < arr1.Length; i++)
            {
                if (arr1[i] != arr2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary> Resize </summary>
        public static byte[] Resize(byte[] arr, int len)
        {
            // Copies min(len, arr.Length) bytes and the rest stays zero, so {1,2} resized to 4 is
            // {1,2,0,0} and resized to 1 is {1}.
            byte[] val = new byte[len];
            for (int i = 0; i < len; i++)
            {
                if (i >= arr.Length)
                {
                    break;
                }
                val[i] = arr[i];
            }
            return val;
        }

        #endregion Utils
    }
}
