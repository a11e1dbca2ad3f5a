/*
 * Reads maximum JPEG frame rates from a sequence of length-prefixed records and shows them as one
 * expanded "Maximum frame rates" row with an unnamed child per rate. The constructor calls Parse
 * repeatedly, each call consuming one record, until the data ends or a record is malformed.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	using System;
	using System.Collections.Generic;
	using Britetec.VidosLite.ConfigManager.Utility;

	public class ConfJpegStreamFrameRates : IValueView, IReflectionAware
	{
		public string[,] VVItems
		{
			get
			{
				return new string[0, 0];

			}
		}
		public static List<ValueViewItem> GetValueViewItems(Byte[] value)
		{
			ConfJpegStreamFrameRates dest = new ConfJpegStreamFrameRates(value);

			List<ValueViewItem> itemList = new List<ValueViewItem>();

			ValueViewItem item = new ValueViewItem(
				"Maximum frame rates",
				"");

			item.Expand = true;
			item.Nodes = new List<ValueViewItem>();

			foreach (uint v in dest.MaximumFrameRates)
				item.Nodes.Add(new ValueViewItem(
					"",
					 v.ToString()));

			itemList.Add(item);

			return itemList;
		}
		
		List<uint> m_maximumFrameRates = new List<uint>();

		public List<uint> MaximumFrameRates
		{
			get
			{
				return m_maximumFrameRates;
			}
		}

		public ConfJpegStreamFrameRates(byte[] arr)
		{
			if (arr == null || arr.Length < 4)
				return;

			int i = 0;
			while (i < arr.Length)
			{
				if (!Parse(arr, ref i))
					break;
			}
		}

		/// <summary>
		/// A zero length field is a two-byte filler skipped on its own. A length below 4 or past
		/// the array end returns false and stops the scan. Only records whose second 16-bit field
		/// is 1 add rates: a record of length 16 yields (16 - 4) / 4 = 3 values, and other records
		/// are stepped over whole.
		/// </summary>
		private bool Parse(byte[] arr, ref int start)
		{

			int s = start;
			if (arr.Length - s < 2)
				return false;
			int count = ConvertArray.ToInt16(arr, s);
			s += 2;
			if (count == 0)
			{
				start = start + 2;
				return true;
			}
			if (count < 4 || count > arr.Length - start)
				return false;
			Int16 c = ConvertArray.ToInt16(arr, s);
			s += 2;
			if (c == 1)
			{
				int n = (count - 4) / 4;
				for (int i = 0; i < n; i++)
				{
					m_maximumFrameRates.Add(ConvertArray.ToUInt32(arr, s));
					s += 4;
				}
			}
			start = start + count;
			return true;
		}
	}
}
