/*
 * Converts integers and strings to and from byte arrays for binary data, and slices, copies,
 * compares and formats such arrays. Unless a ByteOrder argument says otherwise, multi-byte numbers
 * are written and read most significant byte first, and 16-bit text is written as big-endian
 * UTF-16 code units. The in-place writers take the array by ref and return without writing when it
 * is null or too short, and several readers return 0, an empty string or null on such input. All
 * hex output shares one lookup table built at type initialisation, and Read serialises its copies
 * through one process-wide static mutex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Contains utilities for array wizardry
    /// </summary>
    public class ConvertArray
    {
        /// <summary>
        /// Converts from short to byte array (MSB first)
        /// </summary>
        /// <param name="arr">Array will be modified in place</param>
        /// <param name="start">Start position in the array</param>
        /// <param name="val">The 16-bit value</param>
        /// <returns>Number of bytes added</returns>
        public static int FromUInt16(ref byte[] arr, int start, ushort val)
        {
            // Needs room for two bytes from start; on a null or short array nothing is written and
            // 0 is returned as the byte count.
            if (arr == null || arr.Length < start + 2)
            {
                return 0;
            }

            // Example: val 0x1234 stores 0x12 at start and 0x34 at start + 1.
            arr[start] = (byte)((val & 0xff00) >> 8);
            arr[start + 1] = (byte)(val & 0x00ff);
            return 2;
        }

        /// <summary>
        /// 16-bit unsigned integer to byte array
        /// </summary>
        /// <param name="val">16-bit value</param>
        /// <returns>Array of two bytes</returns>
        public static byte[] FromUInt16(ushort val)
        {
            // Same big-endian layout as the in-place overload: 0xABCD gives {0xAB, 0xCD}.
            byte[] arr = new byte[2];
            arr[0] = (byte)((val & 0xff00) >> 8);
            arr[1] = (byte)(val & 0x00ff);
            return arr;
        }

        /// <summary>
        /// 32-bit integer value to byte array
        /// </summary>
        /// <param name="arr">Array will be modified in place</param>
        /// <param name="start">Start position in the array</param>
        /// <param name="val">32-bit value</param>
        public static void FromUInt32(ref byte[] arr, int start, uint val)
        {
            // Returns without writing when fewer than four bytes fit from start; unlike FromUInt16
            // no count tells the caller.
            if (arr == null || arr.Length < start + 4)
            {
                return;
            }

            // Big-endian: 0x01020304 is stored as 01 02 03 04 from start.
            arr[start] = (byte)((val & 0xff000000) >> 24);
            arr[start + 1] = (byte)((val & 0x00ff0000) >> 16);
            arr[start + 2] = (byte)((val & 0x0000ff00) >> 8);
            arr[start + 3] = (byte)(val & 0x000000ff);
        }

        /// <summary>
        /// 32-bit unsigned integer to byte array
        /// </summary>
        /// <param name="val">32-bit value</param>
        /// <returns>Array of four bytes</returns>
        public static byte[] FromUInt32(uint val)
        {
            byte[] arr = new byte[4];
            arr[0] = (byte)((val & 0xff000000) >> 24);
            arr[1] = (byte)((val & 0x00ff0000) >> 16);
            arr[2] = (byte)((val & 0x0000ff00) >> 8);
            arr[3] = (byte)(val & 0x000000ff);
            return arr;
        }

        #region CONVERT from STRING

        /// <summary>
        /// Convert from string to byte array
        /// </summary>
        /// <param name="arr">Array will be modified in place</param>
        /// <param name="start">Start position in the array</param>
        /// <param name="len">Max length of the output. Values are fit into array if the string is shorter, trancated if longer</param>
        /// <param name="val">The string value</param>
        public static void FromString(ref byte[] arr, int start, int len, string val)
        {
            // The whole field of len bytes must fit in arr; val is not checked, so a null string
            // with room in the array throws at val.Length.
            if (arr == null || arr.Length < start + len)
            {
                return;
            }

            int i = 0;
            // Writes exactly len bytes: one per character, then zero padding, dropping characters
            // past len. Example: "AB" with len 4 gives 41 42 00 00.
            for (int j = start; j < start + len; j++)
            {
                if (i < val.Length)
                {
                    ushort v = val[i];
                    // Characters above 0xff keep only their low byte through the cast, because
                    // Convert.ToByte throws OverflowException for them.
                    if (v > 0xff)
                    {
                        arr[j] = (byte)v;
                    }
                    else
                    {
                        arr[j] = Convert.ToByte(val[i]);
                    }
                }
                else
                {
                    arr[j] = 0;
                }

                i++;
            }
        }

        /// <summary>
        /// Convert a string into a byte array
        /// </summary>
        /// <param name="val">The string</param>
        /// <param name="terminate">True if array should be terminated with a zero</param>
        /// <returns>Returns the newly created array</returns>
        public static byte[] FromString(string val, bool terminate)
        {
            byte[] arr;
            // size counts output bytes and len the characters copied; with terminate the extra
            // last byte stays 0 from array creation.
            int size = val.Length;
            int len = size;
            if (terminate)
            {
                size++;
            }

            // Only reached for an empty string without terminate; a single zero byte is returned
            // instead of an empty array.
            if (size == 0)
            {
                return new byte[1];
            }

            arr = new byte[size];
            for (int i = 0; i < len; i++)
            {
                // The mask keeps the low byte of each UTF-16 code unit, so characters above 0xff
                // lose their high byte.
                arr[i] = (byte)(val[i] & 0xff);
            }

            return arr;
        }

        /// <summary>
        /// Create a byte array from a string
        /// </summary>
        /// <param name="val">The string</param>
        /// <param name="len">The desired length</param>
        /// <returns>Returns the newly created array</returns>
        public static byte[] FromString(string val, int len)
        {
            // Output is exactly len bytes, truncating val or padding with zeros; no terminator is
            // added when val fills it.
            byte[] arr = new byte[len];
            for (int i = 0; i < len; i++)
            {
                if (i < val.Length)
                {
                    // Masking to 0xff first keeps Convert.ToByte in range, so it never throws
                    // here.
                    arr[i] = Convert.ToByte((val[i] & 0xff));
                }
                else
                {
                    arr[i] = 0;
                }
            }

            return arr;
        }

        #endregion

        /// <summary>
        /// Convert from string to unicode byte array
        /// </summary>
        /// <param name="arr">Array will be modified in place</param>
        /// <param name="start">Start position in the array</param>
        /// <param name="len">Max length of the output. Values are fit into array if the string is shorter, trancated if longer. Note this is in characters, not bytes - characters are two bytes</param>
        /// <param name="val">The string value</param>
        public static void FromUnicodeString(ref byte[] arr, int start, int len, string val)
        {
            // len counts characters, so 2 * len bytes must fit from start; otherwise nothing is
            // written.
            if (arr == null || arr.Length < start + (len * 2))
            {
                return;
            }

            ushort i;
            int j = start;

            // Each character becomes two bytes, high byte first; positions past val.Length are
            // zero-filled. Example: "A" with len 2 gives 00 41 00 00.
            for (int k = 0; k < len; k++)
            {
                if (k < val.Length)
                {
                    i = Convert.ToUInt16(val[k]);
                    arr[j] = (byte)((i & 0xff00) >> 8);
                    j++;
                    arr[j] = (byte)(i & 0x00ff);
                    j++;
                }
                else
                {
                    arr[j] = 0;
                    j++;
                    arr[j] = 0;
                    j++;
                }
            }
        }

        /// <summary>
        /// Convert a string to a byte array using unicode
        /// </summary>
        /// <param name="val">The string</param>
        /// <param name="terminate">True if the array should be terminated with two bytes of zero value</param>
        /// <returns>The new byte array</returns>
        public static byte[] FromUnicodeString(string val, bool terminate)
        {
            byte[] arr;
            // An empty string yields two zero bytes whether or not terminate is set.
            if (val.Length == 0)
            {
                arr = new byte[2];
                arr[0] = 0;
                arr[1] = 0;
                return arr;
            }
            int j = 0;
            // Two bytes per UTF-16 code unit, plus two for the terminator when requested.
            int size = val.Length * 2;
            if (terminate)
            {
                size += 2;
            }

            ushort i;
            arr = new byte[size];
            // Without terminate these zero writes are overwritten by the loop; with it the last
            // two bytes stay zero as the terminator.
            arr[0] = 0;
            arr[size - 1] = 0;
            arr[size - 2] = 0;
            // Example: "Hi" with terminate gives 00 48 00 69 00 00.
            for (int k = 0; k < val.Length; k++)
            {
                i = Convert.ToUInt16(val[k]);
                arr[j] = (byte)((i & 0xff00) >> 8);
                j++;
                arr[j] = (byte)(i & 0x00ff);
                j++;
            }

            return arr;
        }


        /// <summary>
        /// Convert from string to byte array
        /// </summary>
        /// <param name="arr">Array will be modified in place</param>
        /// <param name="start">Start position in the array</param>
        /// <param name="len">Max length of the output. Values are fit into array if the string is shorter, trancated if longer</param>
        /// <param name="val">The string value</param>
        public static void FromStringUTF8(ref byte[] arr, int start, int len, string val)
        {
            // Encodes the whole string, then copies at most len bytes to start; later positions
            // keep their old contents, a multi-byte character can be cut at len, and an array too
            // short for the copied bytes throws IndexOutOfRangeException.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(val);

            for (int i = 0; i < bytes.Length && i < len; ++i)
            {
                arr[start + i] = bytes[i];
            }
        }


        public static byte[] FromStringUTF8(string val)
        {
            // Encoding.UTF8.GetBytes adds no byte-order mark and no terminator.
            return System.Text.Encoding.UTF8.GetBytes(val);
        }


        public static void FromUInt32(ref byte[] arr, int start, uint val, ByteOrder arrByteOrder)
        {
            if (arr == null || (arr.Length < start + 4))
            {
                return;
            }

            // MSB_First stores 0x01020304 as 01 02 03 04; any other ByteOrder value stores 04 03
            // 02 01.
            if (arrByteOrder == ByteOrder.MSB_First)
            {
                arr[start] = (byte)((val & 0xff000000) >> 24);
                arr[start + 1] = (byte)((val & 0x00ff0000) >> 16);
                arr[start + 2] = (byte)((val & 0x0000ff00) >> 8);
                arr[start + 3] = (byte)(val & 0x000000ff);
            }
            else
            {
                arr[start + 3] = (byte)((val & 0xff000000) >> 24);
                arr[start + 2] = (byte)((val & 0x00ff0000) >> 16);
                arr[start + 1] = (byte)((val & 0x0000ff00) >> 8);
                arr[start] = (byte)(val & 0x000000ff);
            }
        }

        /// <summary>
        /// A negative value is written as its two's-complement bytes: -1 gives FF FF FF FF in
        /// either order.
        /// </summary>
        public static void FromInt32(ref byte[]? arr, int start, int val, ByteOrder arrByteOrder)
        {
            if (arr == null || (arr.Length < start + 4) == true)
                return;

            if (arrByteOrder == ByteOrder.MSB_First)
            {
                arr[start] = (byte)((val & 0xff000000) >> 24);
                arr[start + 1] = (byte)((val & 0x00ff0000) >> 16);
                arr[start + 2] = (byte)((val & 0x0000ff00) >> 8);
                arr[start + 3] = (byte)(val & 0x000000ff);
            }
            else
            {
                arr[start + 3] = (byte)((val & 0xff000000) >> 24);
                arr[start + 2] = (byte)((val & 0x00ff0000) >> 16);
                arr[start + 1] = (byte)((val & 0x0000ff00) >> 8);
                arr[start + 0] = (byte)(val & 0x000000ff);
            }
        }

        public static bool ToBool(byte[] arr)
        {
            return ToBool(arr, 0);
        }

        public static bool ToBool(byte[] arr, int start)
        {
            // Returns false for a null array or a start past its end; any nonzero byte converts to
            // true.
            if (arr == null || (arr.Length < start + 1))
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

        public static sbyte ToSByte(byte[] arr, int start)
        {
            if (arr == null || (arr.Length < start + 1))
            {
                return 0;
            }

            // The cast reinterprets the byte as two's complement, so 0xFF becomes -1.
            return (sbyte)arr[start];
        }


        public static Int16 ToInt16(byte[] arr, int start)
        {
            if (arr == null || (arr.Length < start + 2))
            {
                return 0;
            }

            ushort val = 0;

            val = arr[start];
            val <<= 8;
            val |= arr[start + 1];

            // Read big-endian, then reinterpreted as signed: FF FE gives 0xFFFE, which casts to
            // -2.
            return (Int16)val;
        }

        public static ushort ToUInt16(byte[] arr, int start)
        {
            if (arr == null || (arr.Length < start + 2))
            {
                return 0;
            }

            ushort val = 0;

            // Big-endian: 12 34 gives 0x1234.
            val = arr[start];
            val <<= 8;
            val |= arr[start + 1];

            return val;
        }


        public static Int32 ToInt32(byte[] arr, int start)
        {
            if (arr == null || (arr.Length < start + 4))
            {
                return 0;
            }

            uint val = 0;

            val = arr[start];
            val <<= 8;
            val |= arr[start + 1];
            val <<= 8;
            val |= arr[start + 2];
            val <<= 8;
            val |= arr[start + 3];
            // Built as unsigned and then cast, so 80 00 00 00 gives int.MinValue.
            return (int)val;
        }

        public static List<Int32>? ToInt32List(byte[] arr, int start)
        {
            // The bytes from start to the end must split evenly into four-byte groups, else null;
            // each group is read big-endian by ToInt32, and start equal to the length gives an
            // empty list.
            if (arr == null || ((arr.Length - start) % 4) != 0)
            {
                return null;
            }

            List<Int32> retArrLst = new List<Int32>();

            for (int i = start; i < arr.Length; i += 4)
            {
                retArrLst.Add(ToInt32(arr, i));
            }

            return retArrLst;
        }

        public static Int32 ToInt32(byte[] arr, int start, int length, ByteOrder arrByteOrder)
        {
            // length is a byte count; with more than four bytes the earliest-shifted bytes fall
            // off the top of the 32-bit result.
            if (arr == null || (arr.Length < start + length))
            {
                return 0;
            }

            uint val = 0;

            if (arrByteOrder == ByteOrder.MSB_First)
            {
                for (int i = 0; i < length; i++)
                {
                    val <<= 8;
                    val |= arr[start + i];
                }
            }
            else
            {
                // Any order other than MSB_First reads from the last byte back: 01 02 with length
                // 2 gives 0x0201 = 513, while MSB_First gives 0x0102 = 258.
                for (int i = length - 1; i >= 0; i--)
                {
                    val <<= 8;
                    val |= arr[start + i];
                }
            }
            // Values shorter than four bytes are not sign-extended: FF with length 1 gives 255.
            return (int)val;
        }




        public static uint ToUInt32(byte[] arr, int start)
        {
            if (arr == null || (arr.Length < start + 4))
            {
                return 0;
            }

            uint val = 0;

            val = arr[start];
            val <<= 8;
            val |= arr[start + 1];
            val <<= 8;
            val |= arr[start + 2];
            val <<= 8;
            val |= arr[start + 3];
            return val;
        }

        public static ulong ToUInt64(byte[] arr, int start)
        {
            if (arr == null || (arr.Length < start + 8))
            {
                return 0;
            }

            ulong val = 0;

            // Each start++ moves to the next of eight bytes, read big-endian with a shift of 8
            // before every OR.
            val = arr[start++];
            val = (val << 8) | arr[start++];
            val = (val << 8) | arr[start++];
            val = (val << 8) | arr[start++];
            val = (val << 8) | arr[start++];
            val = (val << 8) | arr[start++];
            val = (val << 8) | arr[start++];
            val = (val << 8) | arr[start++];
            return val;
        }

        public static string ToString(byte[] arr, int start, int len)
        {
            if (arr == null || (arr.Length < start + len))
            {
                return string.Empty;
            }

            //Look for terminating zeros
            for (int i = 0; i < len; i++)
            {
                // Setting len to the zero's offset also ends the loop, so the text stops at the
                // first NUL. Example: 41 42 00 43 with len 4 gives "AB".
                if (arr[start + i] == 0)
                {
                    len = i;
                }
            }

            try
            {
                // ASCII decoding turns bytes above 0x7F into '?'.
                return Encoding.ASCII.GetString(arr, start, len);
            }
            catch
            {
                return "";
            }
        }

        public static string ToStringFromUTF8(byte[] arr, int start, int len)
        {
            if (arr == null || (arr.Length < start + len))
            {
                return string.Empty;
            }

            //Look for terminating zeros
            for (int i = 0; i < len; i++)
            {
                // Same first-NUL cut as ToString; invalid UTF-8 sequences decode to replacement
                // characters instead of throwing.
                if (arr[start + i] == 0)
                {
                    len = i;
                }
            }

            try
            {
                return Encoding.UTF8.GetString(arr, start, len);
            }
            catch
            {
                return "";
            }
        }

        public static string ToString(object? target)
        {

            // Anything that is not a byte array, including null, gives an empty string; a byte
            // array is decoded whole as NUL-terminated ASCII.
            if ((target is byte[]) == false)
                return string.Empty;

            var arrTarget = target as byte[];

            return ToString(target as byte[], 0, arrTarget.Length);
        }

        public static string ToStringFromUnicode(byte[] arr)
        {
            if (arr == null)
                return "";

            try
            {
                // Decodes big-endian UTF-16 and cuts at the first NUL character, so zero padding
                // written by FromUnicodeString is dropped.
                string retString = Encoding.BigEndianUnicode.GetString(arr);
                int indx = retString.IndexOf('\0');
                if (indx >= 0)
                    retString = retString.Substring(0, indx);

                return retString;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ToStringFromUnicode(byte[] arr, int start, int len)
        {
            if (arr == null)
                return "";

            try
            {
                // start and len are byte offsets; an out-of-range pair makes GetString throw, and
                // the catch turns that into an empty string.
                string retString = Encoding.BigEndianUnicode.GetString(arr, start, len);
                int indx = retString.IndexOf('\0');
                if (indx >= 0)
                    retString = retString.Remove(indx);

                return retString;
            }
            catch (Exception)
            {
                return "";
            }
        }

        //optimized version because speed!!!
        private static readonly uint[] _lookup32 = CreateLookup32();

        /// <summary>
        /// Each entry packs the two uppercase hex digits of its index, the first in the low 16 bits
        /// and the second in the high 16 bits. Example: index 0x3C holds '3' + ('C' &lt;&lt; 16).
        /// </summary>
        private static uint[] CreateLookup32()
        {
            var result = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                string s = i.ToString("X2");
                result[i] = (uint)s[0] + ((uint)s[1] << 16);
            }
            return result;
        }

        public static string ToBinAscii(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return "";

            // Each byte costs one lookup and two char writes: the low half of the entry is the
            // first digit, the high half the second.
            var lookup32 = _lookup32;
            var result = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                var val = lookup32[bytes[i]];
                result[2 * i] = (char)val;
                result[2 * i + 1] = (char)(val >> 16);
            }
            return new string(result);
        }


        /// <summary>
        /// Always eight digits, most significant byte first and zero-padded: 0x00AB0001 gives
        /// "00AB0001".
        /// </summary>
        public static string ToBinAscii(uint value)
        {
            var lookup32 = _lookup32;

            var result = new char[8];
            uint val;

            val = lookup32[value >> 24];
            result[0] = (char)val;
            result[1] = (char)(val >> 16);
            val = lookup32[(value >> 16) & 0xff];
            result[2] = (char)val;
            result[3] = (char)(val >> 16);
            val = lookup32[(value >> 8) & 0xff];
            result[4] = (char)val;
            result[5] = (char)(val >> 16);
            val = lookup32[value & 0xff];
            result[6] = (char)val;
            result[7] = (char)(val >> 16);

            return new string(result);
        }


        public static string ToBinAscii(byte[] bytes, int start, int len)
        {
            // Returns empty when the range does not fit; the output has 2 * len characters indexed
            // from 0 through i - start.
            if (bytes == null || bytes.Length < start + len)
                return "";

            var lookup32 = _lookup32;
            var result = new char[len * 2];
            for (int i = start; i < start + len; i++)
            {
                var val = lookup32[bytes[i]];
                result[2 * (i - start)] = (char)val;
                result[2 * (i - start) + 1] = (char)(val >> 16);
            }
            return new string(result);
        }


        public static byte CharsToByte(char ch1, char ch2)
        {
            // Example: '1' and 'F' give (1 << 4) + 15 = 0x1F.
            return (byte)((ToHex(ch1) << 4) + ToHex(ch2));
        }


        public static byte[] StringToByteArray(string hexString)
        {
            // An odd digit count throws a plain Exception with no message.
            if (hexString.Length % 2 == 1)
                throw new Exception();

            int arrayLength = hexString.Length / 2;
            byte[] retArray = new byte[arrayLength];
            int i = 0;
            while (i < hexString.Length)
            {
                int index = i / 2;
                // C# evaluates the two i++ left to right, so the first character of each pair
                // becomes the high nibble: "1F2A" gives {0x1F, 0x2A}.
                var val = (ToHex(hexString[i++]) << 4) | ToHex(hexString[i++]);
                retArray[index] = (byte)val;
            }
            return retArray;
        }


        /// <summary>
        /// Characters up to '9' subtract '0'; above it, lowercase letters subtract 'a' - 10 and
        /// everything else 'A' - 10, so 'f' and 'F' both give 15.
        /// </summary>
        public static int ToHex(char @char)
        {
            //0x30-0x39 = 0-9, 0xA-0xF
            return @char - (@char > (char)'9'
              ? @char >= (char)'a' ? 'a' - 10 : 'A' - 10 // a-f, A-F
              : '0'); // 0-9
        }


        public static byte[] ToInt16Arr(short val)
        {
            byte[] arr = new byte[2];
            // Big-endian: -2 gives FF FE.
            arr[0] = (byte)(val >> 8);
            arr[1] = (byte)(val);
            return arr;
        }

        public static byte[]? ToInt16Arr(short val, ByteOrder valByteOrder)
        {
            byte[] arr = new byte[2];

            // Any order other than MSB_First puts the low byte first: 0x1234 gives 34 12.
            if (valByteOrder == ByteOrder.MSB_First)
            {
                arr[0] = (byte)(val >> 8);
                arr[1] = (byte)(val);
            }
            else
            {
                arr[0] = (byte)(val);
                arr[1] = (byte)(val >> 8);
            }

            return arr;
        }

        public static byte[] ToUInt16Arr(ushort val)
        {
            byte[] arr = new byte[2];
            arr[0] = (byte)(val >> 8);
            arr[1] = (byte)(val);
            return arr;
        }

        public static byte[] ToUInt16Arr(ushort val, ByteOrder valByteOrder)
        {
            byte[] arr = new byte[2];

            if (valByteOrder == ByteOrder.MSB_First)
            {
                arr[0] = (byte)(val >> 8);
                arr[1] = (byte)(val);
            }
            else
            {
                arr[0] = (byte)(val);
                arr[1] = (byte)(val >> 8);
            }

            return arr;
        }


        public static byte[] ToInt32Arr(int val)
        {
            byte[] arr = new byte[4];
            // Right shift on int keeps the sign, but each byte cast keeps only the low 8 bits, so
            // -1 gives FF FF FF FF.
            arr[0] = (byte)(val >> 24);
            arr[1] = (byte)(val >> 16);
            arr[2] = (byte)(val >> 8);
            arr[3] = (byte)(val);
            return arr;
        }

        public static byte[] ToInt32Arr(int val, ByteOrder valByteOrder)
        {
            byte[] arr = new byte[4];

            if (valByteOrder == ByteOrder.MSB_First)
            {
                arr[0] = (byte)(val >> 24);
                arr[1] = (byte)(val >> 16);
                arr[2] = (byte)(val >> 8);
                arr[3] = (byte)(val);
            }
            else
            {
                arr[0] = (byte)(val);
                arr[1] = (byte)(val >> 8);
                arr[2] = (byte)(val >> 16);
                arr[3] = (byte)(val >> 24);
            }

            return arr;
        }

        public static byte[] ToUInt32Arr(uint val)
        {
            byte[] arr = new byte[4];
            arr[0] = (byte)(val >> 24);
            arr[1] = (byte)(val >> 16);
            arr[2] = (byte)(val >> 8);
            arr[3] = (byte)(val);
            return arr;
        }

        public static byte[] ToUInt64Arr(ulong val)
        {
            byte[] arr = new byte[8];
            // Eight bytes, most significant first, the layout ToUInt64 reads back.
            arr[0] = (byte)(val >> 56);
            arr[1] = (byte)(val >> 48);
            arr[2] = (byte)(val >> 40);
            arr[3] = (byte)(val >> 32);
            arr[4] = (byte)(val >> 24);
            arr[5] = (byte)(val >> 16);
            arr[6] = (byte)(val >> 8);
            arr[7] = (byte)(val);
            return arr;
        }

        public static byte[] ToUInt32Arr(uint val, ByteOrder valByteOrder)
        {
            byte[] arr = new byte[4];

            if (valByteOrder == ByteOrder.MSB_First)
            {
                arr[0] = (byte)(val >> 24);
                arr[1] = (byte)(val >> 16);
                arr[2] = (byte)(val >> 8);
                arr[3] = (byte)(val);
            }
            else
            {
                arr[0] = (byte)(val);
                arr[1] = (byte)(val >> 8);
                arr[2] = (byte)(val >> 16);
                arr[3] = (byte)(val >> 24);
            }

            return arr;
        }


        public static byte[] ToUnicodeArr(string val)
        {
            // Each UTF-16 code unit becomes two bytes, high byte first; a surrogate pair stays two
            // separate units and no terminator is added.
            char[] chArr = val.ToCharArray();
            byte[] arr = new byte[chArr.Length * 2];
            ushort convCh = 0;
            int arrPos = 0;
            for (int i = 0; i < chArr.Length; i++)
            {
                convCh = chArr[i];
                arr[arrPos++] = (byte)(convCh >> 8);
                arr[arrPos++] = (byte)(convCh);
            }

            return arr;
        }

        public static byte[] ToUnicodeArr(string val, int len)
        {
            char[] chArr = val.ToCharArray();
            // Output is exactly 2 * len bytes: the string is cut to len code units or padded with
            // zero pairs.
            byte[] arr = new byte[len * 2];
            ushort convCh = 0;
            int arrPos = 0;
            for (int i = 0; i < len; i++)
            {
                if (i < chArr.Length)
                {
                    convCh = chArr[i];
                    arr[arrPos++] = (byte)(convCh >> 8);
                    arr[arrPos++] = (byte)(convCh);
                }
                else
                {
                    arr[arrPos++] = 0;
                    arr[arrPos++] = 0;
                }
            }

            return arr;
        }

        public static byte[] ToUnicodeArr(string val, ByteOrder valByteOrder)
        {
            char[] chArr = val.ToCharArray();
            byte[] arr = new byte[chArr.Length * 2];
            ushort convCh = 0;
            int arrPos = 0;
            for (int i = 0; i < chArr.Length; i++)
            {
                convCh = chArr[i];
                // MSB_First gives big-endian UTF-16; any other value gives little-endian, so 'A'
                // becomes 41 00.
                if (valByteOrder == ByteOrder.MSB_First)
                {
                    arr[arrPos++] = (byte)(convCh >> 8);
                    arr[arrPos++] = (byte)(convCh);
                }
                else
                {
                    arr[arrPos++] = (byte)(convCh);
                    arr[arrPos++] = (byte)(convCh >> 8);
                }
            }

            return arr;
        }


        public static string ToHexView(byte[] arr)
        {
            if (arr == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            // Column header matching the row layout: sixteen byte columns in four groups, then the
            // character column.
            sb.Append("      00 01 02 03  04 05 06 07  08 09 0A 0B  0C 0D 0E 0F   0123456789ABCDEF\n\n");

            // outStr builds the current row, a four-digit hex offset followed by the byte values;
            // source collects the matching characters.
            string outStr = "0000";
            string source = "";

            int pos = 0;
            int blocks = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                // A row is flushed only when the 17th byte arrives, so the last row is written
                // after the loop.
                if (pos == 16)
                {
                    pos = 0;
                    blocks += 16;
                    // Every row is padded to 59 characters so the character column lines up,
                    // including a short last row.
                    sb.Append(outStr.PadRight(59) + source + "\n");
                    outStr = String.Format("{0:X4}", blocks);
                    source = "";
                }

                // An extra space before every fourth byte splits each row into four groups.
                if ((pos % 4) == 0)
                {
                    outStr += " ";
                }

                outStr += String.Format(" {0:X2}", arr[i]);

                // Bytes below 32 and from 127 to 159 print as '.'; others print as the char with
                // that code, so 160 to 255 appear as Latin-1 characters.
                if (arr[i] < 32 || (arr[i] > 126 && arr[i] < 160))
                {
                    source += ".";
                }
                else
                {
                    source += System.Convert.ToChar(arr[i]).ToString();
                }

                pos++;
            }

            // The last, possibly partial row is appended without a trailing newline; an empty
            // array returns only the header.
            if (pos != 0)
            {
                sb.Append(outStr.PadRight(59) + source);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts an IP address in octet form to a string.  Either v4 or v6 format
        /// </summary>
        /// <param name="arr">The bytes to convert</param>
        /// <param name="index">Start index into the bytes</param>
        /// <param name="length">How many bytes to read</param>
        /// <returns></returns>
        public static string ToIpAddressString(byte[] arr, int index, int length)
        {
            // Returns empty when the range does not fit; only lengths 4 and 16 are formatted, any
            // other length gives an empty string.
            if (arr == null || (arr.Length < index + length))
                return string.Empty;

            try
            {
                if (length == 4)
                {
                    //IPv4 address
                    return string.Format("{0}.{1}.{2}.{3}", arr[index], arr[index + 1], arr[index + 2], arr[index + 3]);
                }
                else if (length == 16)
                {
                    //IPv6 address
                    StringBuilder sb = new StringBuilder();
                    //For every 16 bit combination, add a : and a hex string
                    for (int i = 0; i < 16; i += 2)
                    {
                        if (i > 0)
                            sb.Append(":");

                        // Each 16-bit group is read big-endian and printed in lowercase hex
                        // without leading zeros; zero groups are not shortened, so the loopback
                        // address gives 0:0:0:0:0:0:0:1.
                        ushort val = ToUInt16(arr, index + i);
                        sb.AppendFormat("{0:x}", val);
                    }

                    return sb.ToString();
                }
                else
                    return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Converts a MAC address from raw bytes to a string
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string ToMacAddressString(byte[] arr, int index, int length)
        {
            if (arr == null || arr.Length < index + length)
                return string.Empty;

            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < length; i++)
                {
                    if (i > 0)
                        sb.Append(":");

                    // Each byte is two uppercase hex digits, joined by colons as in 00:1A:2B;
                    // length 0 gives an empty string.
                    sb.AppendFormat("{0:X2}", arr[index + i]);
                }

                return sb.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// No bounds checks: an index outside either array throws IndexOutOfRangeException partway
        /// through, leaving earlier elements already written. Returns len.
        /// </summary>
        public static int Copy(ref byte[] dest, int destStart, int len, byte[] src)
        {
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[i];
            }

            return len;
        }

        /// <summary>
        /// Same copy, but reading from srcStart in src.
        /// </summary>
        public static void Copy(ref byte[] dest, int destStart, int len, byte[] src, int srcStart)
        {
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[srcStart + i];
            }
        }


        /// <summary>
        /// Copies string references element by element from the start of src, with no bounds
        /// checks.
        /// </summary>
        public static void Copy(ref string[] dest, int destStart, int len, string[] src)
        {
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[i];
            }
        }

        public static void Copy(ref string[] dest, int destStart, int len, string[] src, int srcStart)
        {
            for (int i = 0; i < len; i++)
            {
                dest[destStart + i] = src[srcStart + i];
            }
        }

        public static byte[]? GetSub(byte[] arr, int index, int len)
        {
            // Null when the range runs past the end of arr; len 0 gives an empty array.
            if (arr == null || index + len > arr.Length)
            {
                return null;
            }

            byte[] sub = new byte[len];
            for (int i = 0; i < len; i++)
            {
                sub[i] = arr[index + i];
            }

            return sub;
        }

        public static byte[]? GetSub(byte[] arr, int indexByte, int lenByte, int indexBit, int lenBit)
        {
            if (arr == null || indexByte + lenByte > arr.Length)
            {
                return null;
            }

            byte[] sub = null;
            // lenBit > 0 selects a bit slice; otherwise lenByte whole bytes are copied from
            // indexByte.
            if (lenBit > 0)
            {
                // BitArray numbers bits from the least significant bit of the first byte, so
                // indexBit 0 is bit 0 of arr[indexByte] and indexBit 9 is bit 1 of the next byte.
                BitArray bits = new BitArray(GetSub(arr, indexByte, lenByte));
                BitArray bitsSub = new BitArray(lenBit);
                int ind = 0;
                for (int i = indexBit; i < indexBit + lenBit; i++)
                {
                    bitsSub.Set(ind, bits.Get(i));
                    ind++;
                }

                // Rounds the bit count up to whole bytes: lenBit 10 gives 1, then 2 bytes.
                int len = lenBit / 8;
                if (lenBit != len * 8)
                {
                    len++;
                }

                sub = new byte[len];
                // The extracted bits are packed from bit 0 of sub[0], so the slice comes out
                // right-aligned and unused high bits of the last byte stay 0.
                bitsSub.CopyTo(sub, 0);
            }
            else
            {
                sub = new byte[lenByte];
                for (int i = 0; i < lenByte; i++)
                {
                    sub[i] = arr[indexByte + i];
                }
            }

            return sub;
        }


        public static string[]? GetSub(string[] arr, int index, int len)
        {
            // Null when the range runs past the end; the new array holds the same string
            // references.
            if (arr == null || index + len > arr.Length)
            {
                return null;
            }

            string[] tmp = new string[len];
            for (int i = 0; i < len; i++)
            {
                tmp[i] = arr[index + i];
            }

            return tmp;
        }

        public static byte[]? GetStringSub(byte[] arr, int index)
        {
            // index equal to the length gives an empty array; the result stops before the first
            // zero byte and excludes it.
            if (arr == null || index > arr.Length)
            {
                return null;
            }

            List<byte> tmp = new List<byte>();
            for (int i = index; i < arr.Length; i++)
            {
                if (arr[i] == 0)
                {
                    break;
                }

                tmp.Add(arr[i]);
            }

            return tmp.ToArray();
        }


        public static string GetDeviceSerialNumber(object byteArr)
        {
            if (byteArr == null) {
                return "";
            }

            string serialNumber = "";
            // A non-byte[] argument makes this cast throw InvalidCastException.
            byte[] bytes = (byte[])byteArr;
            if (bytes == null)
            {
                return "";
            }

            int len = bytes.Length;
            for (int i = 0; i < len; i++)
            {
                // Each byte is offset by 48, the code of '0', so bytes 0 to 9 become the digits:
                // {1, 2, 3} gives "123"; larger bytes give other characters.
                serialNumber += ((char)(48 + bytes[i])).ToString();
            }

            return serialNumber;
        }


        public static void SetSub(ref byte[] arrDest, byte[] arrSrc, int indexByte, int lenByte, int indexBit, int lenBit)
        {
            if (arrDest == null || arrSrc == null)
            {
                return;
            }

            // Bit mode reads lenByte bytes of both arrays at indexByte, overwrites lenBit
            // destination bits from indexBit with source bits taken from bit 0 of the source
            // range, and writes the whole byte range back, keeping all other bits.
            if (lenBit > 0)
            {
                BitArray bitsNew = new BitArray(GetSub(arrSrc, indexByte, lenByte));
                BitArray bits = new BitArray(GetSub(arrDest, indexByte, lenByte));
                int ind = indexBit;
                for (int i = 0; i < lenBit; i++)
                {
                    bits.Set(ind, bitsNew.Get(i));
                    ind++;
                }

                bits.CopyTo(arrDest, indexByte);
            }
            else
            {
                // Byte mode copies lenByte bytes from the start of arrSrc into arrDest at
                // indexByte.
                Copy(ref arrDest, indexByte, lenByte, arrSrc);
            }
        }

        public static void SetSub(ref byte[] arrDest, byte[] arrSrc, int indexByteDest, int lenByteDest, int indexBitDest, int lenBitDest, int indexByteSrc, int lenByteSrc)
        {
            if (arrDest == null || arrSrc == null)
            {
                return;
            }

            // Bit mode takes source bits from lenByteSrc bytes at indexByteSrc and writes them
            // from indexBitDest into the lenByteDest-byte destination range at indexByteDest,
            // keeping all other bits.
            if (lenBitDest > 0)
            {
                BitArray bitsNew = new BitArray(GetSub(arrSrc, indexByteSrc, lenByteSrc));
                BitArray bits = new BitArray(GetSub(arrDest, indexByteDest, lenByteDest));
                int ind = indexBitDest;
                for (int i = 0; i < lenBitDest; i++)
                {
                    bits.Set(ind, bitsNew.Get(i));
                    ind++;
                }
                bits.CopyTo(arrDest, indexByteDest);
            }
            else
            {
                // Byte mode copies lenByteDest bytes from the start of arrSrc; indexByteSrc and
                // lenByteSrc are not read here.
                Copy(ref arrDest, indexByteDest, lenByteDest, arrSrc);
            }
        }


        public static byte[]? Concat(params byte[][] arr)
        {
            if (arr == null)
                return null;

            // The first pass sums the lengths so the result is allocated once; the second copies
            // each part in argument order, and no arguments give an empty array.
            int totLen = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                totLen += arr[i].Length;
            }

            byte[] newArr = new byte[totLen];
            int pos = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                Copy(ref newArr, pos, arr[i].Length, arr[i]);
                pos += arr[i].Length;
            }

            return newArr;
        }


        public static byte[]? Read(byte[]? arr, int index, int len)
        {
            byte[] arrRead = null;
            // Every call takes the same static mutex, so reads run one at a time across threads;
            // each early return releases it first.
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

            int length = len;
            // Clamps to the bytes left: array length 10, index 8, len 5 gives 2 bytes.
            if (index + len > arr.Length)
            {
                length = arr.Length - index;
            }

            arrRead = new byte[length];
            for (int i = 0; i < length; i++)
            {
                arrRead[i] = arr[index + i];
            }

            m_mutexRead.ReleaseMutex();

            return arrRead;
        }

        public static byte[]? Reverse(byte[] arr)
        {
            if (arr == null)
                return null;

            // Returns a new reversed copy; the input array is left unchanged.
            byte[] newArr = new byte[arr.Length];
            int pos = arr.Length - 1;
            for (int i = 0; i < arr.Length; i++)
            {
                newArr[i] = arr[pos];
                pos--;
            }

            return newArr;
        }

        public static int[]? Reverse(int[] arr)
        {
            if (arr == null)
                return null;

            int[] newArr = new int[arr.Length];
            int pos = arr.Length - 1;
            for (int i = 0; i < arr.Length; i++)
            {
                newArr[i] = arr[pos];
                pos--;
            }

            return newArr;
        }

        public static string[]? Remove(int index, string[] arr)
        {
            // Null when index is past the end or the array has one element or none, so removing
            // the only element never gives an empty array.
            if (index >= arr.Length || arr.Length <= 1)
            {
                return null;
            }

            string[] newArr = new string[arr.Length - 1];
            int pos = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                if (i != index)
                {
                    newArr[pos] = arr[i];
                    pos++;
                }
            }

            return newArr;
        }


        public static bool Equals(byte[] arr1, byte[] arr2)
        {
            // Two nulls compare equal; otherwise lengths and then bytes are compared, returning at
            // the first difference.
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

        public static byte[] Resize(byte[] arr, int len)
        {
            // Copies the first min(len, arr.Length) bytes: growing leaves zeros at the end,
            // shrinking truncates.
            byte[] newArr = new byte[len];

            for (int i = 0; i < len; i++)
            {
                if (i >= arr.Length)
                {
                    break;
                }

                newArr[i] = arr[i];
            }

            return newArr;
        }



        #region Mutex

        /// <summary>
        /// One mutex for the whole process, taken only by Read.
        /// </summary>
        private static Mutex m_mutexRead = new Mutex();

        #endregion
    }
}
