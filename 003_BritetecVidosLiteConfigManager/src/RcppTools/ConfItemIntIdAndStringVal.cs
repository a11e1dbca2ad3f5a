/*
 * Reads one entry as a 4-byte numeric ID followed by a string of a caller-given length, advancing
 * the caller's index past both; for example, valLen 8 moves the index by 12.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfItemIntIdAndStringVal
	{
		public UInt32 ID;
		public string Value = "";

		public ConfItemIntIdAndStringVal (byte[] arr, ref int index, int valLen)
		{
			ID = ConvertArray.ToUInt32 (arr, index);
			index += 4;
			Value = ConvertArray.ToString (arr, index, valLen);
			index += valLen;
		}
	}
}
