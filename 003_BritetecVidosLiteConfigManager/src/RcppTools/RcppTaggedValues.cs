/*
 * Parses a byte array of tagged records into a tag-to-value map and serializes that map back into
 * records. Each record is a 2-byte length covering the whole record, a 2-byte tag, then the
 * payload. Only tags that the description maps to int are read or written back. Get returns null
 * for a tag that is absent. RcppTaggedValueCapabilities and VRange hold each tag's type, allowed
 * ranges and GUI divisor.
 */
using System;
using System.Collections.Generic;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class RcppTaggedValues
	{
		private Dictionary<ushort, Type> m_valDescr = new Dictionary<ushort, Type>();
		private Dictionary<ushort, object> m_values = new Dictionary<ushort, object>();
		/// <summary>
		/// constructor; reads tag values from ARRAY
		/// </summary>
		public RcppTaggedValues(Dictionary<ushort, Type> valDescr, byte[] arr)
		{
			// The caller's dictionary is kept by reference, not copied.
			m_valDescr = valDescr;
			if (m_valDescr == null || m_valDescr.Count == 0)
			{
				return;
			}
			// Fewer than 4 bytes cannot hold even one record header.
			if (arr == null || arr.Length < 4)
			{
				return;
			}
			int arrIdx = 0; // INDEX in the ARRAY
			ushort tag = 0;
			ushort length = 0;
			object value = 0;
			Type type = null;
			while (arrIdx < arr.Length)
			{
				length = ConvertArray.ToUInt16(arr, arrIdx);
				tag = ConvertArray.ToUInt16(arr, arrIdx + 2);
				// An unknown tag is skipped, but its length still advances the index.
				if (m_valDescr.TryGetValue(tag, out type))
				{
					bool retVal = true;
					if (type == typeof(int))
					{
						value = ConvertArray.ToInt32(arr, arrIdx + 4);
					}
					else
					{
						retVal = false;
					}
					if (retVal)
					{
						// When a tag is repeated, the first value found is kept.
						if (!m_values.ContainsKey(tag))
						{
							m_values.Add(tag, value);
						}
					}
				}
				// A zero length would never move the index, so parsing stops there.
				if (length == 0)
				{
					break;
				}
				// For example, a record with length 8 at index 0 holds its int at bytes 4 to 7,
				// and the next record starts at 8.
				arrIdx += length;
			}
		}
		public object Get(ushort tag)
		{
			object value = 0;
			if (m_values.TryGetValue(tag, out value))
			{
				return value;
			}
			return null;
		}
		public byte[] GetArray()
		{
			List<byte> arr = new List<byte>();
			foreach (var tagVal in m_values)
			{
				Type type = null;
				if (m_valDescr.TryGetValue(tagVal.Key, out type))
				{
					ushort len = 0;
					byte[] valAsArr = null;
					if (type == typeof(int))
					{
						len = 4;
						valAsArr = new byte[len];
						ConvertArray.FromInt32(ref valAsArr, 0, (int)tagVal.Value, ByteOrder.LittleEndian);
					}
					else
					{
						// Values whose tag is not described as int are left out of the output.
						continue;
					}
					// The length written is the payload plus the 4 header bytes, so 8 for an int.
					arr.AddRange(ConvertArray.FromUInt16((ushort)(len + 4)));
					arr.AddRange(ConvertArray.FromUInt16(tagVal.Key));
					arr.AddRange(valAsArr);
				}
			}
			return arr.ToArray();
		}
		/// <summary>
		/// For a tag described as int, value must be a boxed int, because GetArray unboxes it with
		/// an int cast.
		/// </summary>
		public void Set(ushort tag, object value)
		{
			if (m_values.ContainsKey(tag))
			{
				m_values[tag] = value;
			}
			else
			{
				m_values.Add(tag, value);
			}
		}
	}
	public class RcppTaggedValueCapabilities
	{
		public ushort Tag;
		public Type DataType;
		public List<VRange> Range;
		public decimal GUIScale = 1; // >> What to divide every value when shown in GUI. Eg: CGAIN needs /10 in GUI
		public RcppTaggedValueCapabilities(ushort tag, Type dataType)
		{
			Tag = tag;
			DataType = dataType;
		}
		public RcppTaggedValueCapabilities(ushort tag, Type dataType, List<VRange> range, decimal guiDivisor = 1)
		{
			Tag = tag;
			DataType = dataType;
			Range = range;
			GUIScale = guiDivisor;
		}
	}
	public class VRange
	{
		public object MinVal;
		public object MaxVal;
		public VRange(object minVal, object maxVal)
		{
			MinVal = minVal;
			MaxVal = maxVal;
		}
	}
}
