/*
 * Converts between DateTime and milliseconds since 2000-01-01, and wraps a UTC DateTime in a new
 * Time64 object.
 */
using System;
using Ixdalin.VideoSDK.GCALib;

namespace Ixdalin.VideoSDK.Timeline
{
	/// <summary>
	/// Creation and manipulation of Time Objects
	/// </summary>
	internal class Time
	{
		public Time()
		{
		}
		/// <summary>
		/// The offset has unspecified Kind, and DateTime subtraction ignores Kind, so inputs are
		/// measured as though in the same zone.
		/// </summary>
		static DateTime offset = new DateTime(2000, 1,1,0,0,0,0);

		public static ulong getms2000( DateTime t)
		{
			// The cast to ulong drops the fractional milliseconds.
			return (ulong)( (t-offset).TotalMilliseconds );
		}

		public static DateTime getTime(ulong msSince2000)
		{
			return offset.AddMilliseconds((double)msSince2000);
		}

		public static Ixdalin.VideoSDK.MediaDatabase.Time64 getTime64(DateTime timeUTC)
		{
			Ixdalin.VideoSDK.MediaDatabase.Time64 time = new Ixdalin.VideoSDK.MediaDatabase.Time64Class();
			time.UTC = timeUTC;
			return time;
		}
	}
}
