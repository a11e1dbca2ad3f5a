/*
 * Extracts JPEG stream setup options, each an ID with a width and height, from length-prefixed
 * records. It shows them as one "JPEGOptions" row with an expanded child per ID listing its size.
 * Records are walked the same way as in ConfJpegStreamFrameRates: zero-length fillers advance two
 * bytes, a bad length ends the scan, and other records are stepped over by their length.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	using System;
	using System.Collections.Generic;
	using Britetec.VidosLite.ConfigManager.Utility;

	public class ConfJpegStreamSetupOptionsVerbose : IValueView, IReflectionAware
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
			ConfJpegStreamSetupOptionsVerbose dest = new ConfJpegStreamSetupOptionsVerbose(value);

			List<ValueViewItem> itemList = new List<ValueViewItem>();

			ValueViewItem item = null;
			ValueViewItem itemSub = null;

			item = new ValueViewItem(
				"JPEGOptions",
				"");
			item.Expand = true;
			item.Nodes = new List<ValueViewItem>();
			
			foreach (JPEGOptions option in dest.JpegOptions)
			{
				itemSub = new ValueViewItem(
					"ID",
					option.ID.ToString());
				itemSub.Expand = true;
				itemSub.Nodes = new List<ValueViewItem>();

				itemSub.Nodes.Add(new ValueViewItem(
					"Width",
					 option.Width.ToString()));

				itemSub.Nodes.Add(new ValueViewItem(
					"Height",
					 option.Height.ToString()));
				
				item.Nodes.Add(itemSub);
			}
			itemList.Add(item);

			return itemList;
		}

		private List<JPEGOptions> m_jpegOptions = new List<JPEGOptions>();

		public List<JPEGOptions> JpegOptions
		{
			get
			{
				return m_jpegOptions;
			}
		}

		public ConfJpegStreamSetupOptionsVerbose(byte[] arr)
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
			// Only records whose 16-bit field after the length is 0 and whose length is at least
			// 16 become options. The option data starts four bytes into the record, so 16 bytes
			// cover the header plus three four-byte values.
			if (c == 0 && count >= 16)
			{
				s += 2;
				m_jpegOptions.Add(new JPEGOptions(arr, s));
			}
			start = start + count;
			return true;
		}
	}

	public class JPEGOptions
	{
		public int ID;
		public uint Width;
		public uint Height;

		/// <summary>
		/// Reads three consecutive four-byte fields through ConvertArray: a signed ID, then
		/// unsigned width and height.
		/// </summary>
		public JPEGOptions(byte[] arr, int start)
		{
			int i = start;
			ID = ConvertArray.ToInt32(arr, i);
			i += 4;
			Width = ConvertArray.ToUInt32(arr, i);
			i += 4;
			Height = ConvertArray.ToUInt32(arr, i);
		}
	}
}
