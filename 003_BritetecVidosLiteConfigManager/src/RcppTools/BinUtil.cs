/*
 * Maps each DataType to one function that writes a value as bytes and one that reads it back.
 * Converters take a boxed value, convert it with Convert and append it to a caller's MemoryStream.
 * Integers wider than a byte pass through ArrayMethods.EnsureNBO, and strings are re-encoded from
 * UTF-16 and end with a zero terminator. Parsers take an ArraySegment and read multi-byte integers
 * as big-endian, reversing the bytes first on a little-endian host. Both dictionaries are public,
 * static and shared by every caller; Tag stores one delegate of each kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class BinUtil
	{
		/// <summary>
		/// Receives only the value bytes and returns the parsed value boxed as object.
		/// </summary>
		public delegate object ParseDelegate(ArraySegment<byte> segment);


		public delegate void ToArrayDelegate(object value, MemoryStream ms);

		public static Dictionary<DataType, ToArrayDelegate> Converters = new() {
			{
				DataType.Boolean, (object x, MemoryStream m) => {
					// BitConverter writes a bool as one byte: 1 for true, 0 for false.
					ArrayMethods.Write(m, BitConverter.GetBytes(Convert.ToBoolean(x)));
				}
			},
			{
				DataType.SByte, (object x, MemoryStream m) => {
					// The cast keeps the two's-complement bit pattern, so -1 is written as 0xFF
					// and the SByte parser casts it back to -1.
					ArrayMethods.Write(m, new byte[] { (byte)Convert.ToSByte(x) });
				}
			},
			{
				DataType.Byte, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, new byte[] { Convert.ToByte(x) });
				}
			},
			{
				DataType.UInt16, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, ArrayMethods.EnsureNBO(BitConverter.GetBytes(Convert.ToUInt16(x))));
				}
			},
			{
				DataType.Int16, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, ArrayMethods.EnsureNBO(BitConverter.GetBytes(Convert.ToInt16(x))));
				}
			},
			{
				DataType.Int32, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, ArrayMethods.EnsureNBO(BitConverter.GetBytes(Convert.ToInt32(x))));
				}
			},
			{
				DataType.UInt32, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, ArrayMethods.EnsureNBO(BitConverter.GetBytes(Convert.ToUInt32(x))));
				}
			},
			{
				DataType.Int64, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, ArrayMethods.EnsureNBO(BitConverter.GetBytes(Convert.ToInt64(x))));
				}
			},
			{
				DataType.UInt64, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, ArrayMethods.EnsureNBO(BitConverter.GetBytes(Convert.ToUInt64(x))));
				}
			},
			{
				DataType.String, (object x, MemoryStream m) => {
					// Characters outside ASCII are replaced by the ASCII encoder's fallback
					// character, and a single zero byte ends the string.
					ArrayMethods.Write(m, Encoding.Convert(Encoding.Unicode, Encoding.ASCII, Encoding.Unicode.GetBytes(x.ToString())));
					m.WriteByte(0);
				}
			},
			{
				DataType.StringUTF8, (object x, MemoryStream m) => {
					ArrayMethods.Write(m, Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(x.ToString())));
					m.WriteByte(0);
				}
			},
			{
				DataType.UnicodeString, (object x, MemoryStream m) => {
					// Big-endian UTF-16 needs a two-byte terminator, so "A" is written as 00 41 00
					// 00.
					ArrayMethods.Write(m, Encoding.Convert(Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.Unicode.GetBytes(x.ToString())));
					m.WriteByte(0);
					m.WriteByte(0);
				}
			}
		};

		public static Dictionary<DataType, ParseDelegate> Parsers = new() {
			{
				DataType.Boolean, (ArraySegment<byte> x) => {
					// Reads the one byte at Offset; any nonzero byte yields true.
					return BitConverter.ToBoolean(x.Array, x.Offset);
				}
			},
			{
				DataType.SByte, (ArraySegment<byte> x) => {
					return (sbyte)x.Array[x.Offset];
				}
			},
			{
				DataType.Byte, (ArraySegment<byte> x) => {
					return x.Array[x.Offset];
				}
			},
			{
				DataType.UInt16, (ArraySegment<byte> x) => {
					// The segment must be exactly the type's width. The bytes are copied, reversed
					// and read as little-endian, so 01 02 gives 0x0102 = 258 on either kind of
					// host.
					return (BitConverter.IsLittleEndian) ? BitConverter.ToUInt16(x.Array.Skip(x.Offset).Take(x.Count).Reverse().ToArray(), 0) : BitConverter.ToUInt16(x.Array, x.Offset);
				}
			},
			{
				DataType.Int16, (ArraySegment<byte> x) => {
					return (BitConverter.IsLittleEndian) ? BitConverter.ToInt16(x.Array.Skip(x.Offset).Take(x.Count).Reverse().ToArray(), 0) : BitConverter.ToInt16(x.Array, x.Offset);
				}
			},
			{
				DataType.Int32, (ArraySegment<byte> x) => {
					return (BitConverter.IsLittleEndian) ? BitConverter.ToInt32(x.Array.Skip(x.Offset).Take(x.Count).Reverse().ToArray(), 0) : BitConverter.ToInt32(x.Array, x.Offset);
				}
			},
			{
				DataType.UInt32, (ArraySegment<byte> x) => {
					return (BitConverter.IsLittleEndian) ? BitConverter.ToUInt32(x.Array.Skip(x.Offset).Take(x.Count).Reverse().ToArray(), 0) : BitConverter.ToUInt32(x.Array, x.Offset);
				}
			},
			{
				DataType.Int64, (ArraySegment<byte> x) => {
					return (BitConverter.IsLittleEndian) ? BitConverter.ToInt64(x.Array.Skip(x.Offset).Take(x.Count).Reverse().ToArray(), 0) : BitConverter.ToInt64(x.Array, x.Offset);
				}
			},
			{
				DataType.UInt64, (ArraySegment<byte> x) => {
					return (BitConverter.IsLittleEndian) ? BitConverter.ToUInt64(x.Array.Skip(x.Offset).Take(x.Count).Reverse().ToArray(), 0) : BitConverter.ToUInt64(x.Array, x.Offset);
				}
			},
			{
				DataType.String, (ArraySegment<byte> x) => {
					// Decodes every byte of the segment, so a zero terminator left in it comes
					// back as a '\0' character.
					return Encoding.ASCII.GetString(x.Array, x.Offset, x.Count);
				}
			},
			{
				DataType.StringUTF8, (ArraySegment<byte> x) => {
					return Encoding.UTF8.GetString(x.Array, x.Offset, x.Count);
				}
			},
			{
				DataType.UnicodeString, (ArraySegment<byte> x) => {
					int count = x.Count;
					// Drops a trailing 00 00 terminator before decoding, so 00 41 00 00 yields
					// "A"; a segment without one is decoded whole.
					if (count >= 2 && x.Array[x.Offset + count - 2] == 0 && x.Array[x.Offset + count - 1] == 0)
					{
						count -= 2;
					}
					return Encoding.BigEndianUnicode.GetString(x.Array, x.Offset, count);
				}
			}
		};
	}
}
