/*
 * Reads and writes a list of holiday recording entries. Each entry takes 4 date bytes (day, month,
 * year as an offset from 2000, number of days) followed by one HDRecordScheduleItem of
 * HDRecordScheduleItem.BytesCount bytes. Set(byte[]) cuts the buffer into entries and drops any
 * whose date bytes contain a zero. Get concatenates HDRecordHoliday.Get results in order.
 * Set(List), TrimHolidayItemsToCount and the copy constructor build new HDRecordHoliday objects
 * rather than storing the ones passed in.
 */
using System;
using System.Web;
using System.Linq;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	#region HDRecordHolidays
	public class HDRecordHolidays
	{
		private HDRecordHoliday[] m_holidaySchedule = new HDRecordHoliday[0];
		public HDRecordHoliday[] HolidaySchedule
		{
			get { return m_holidaySchedule; }
		}

		public static int MaxEntries = 25;

		public HDRecordHolidays() : this(new List<HDRecordHoliday>()) { }

		public HDRecordHolidays(List<HDRecordHoliday> holidays)
		{
			Set(holidays);
		}

		public HDRecordHolidays(byte[] arr)
		{
			Set(arr);
		}

		/// <summary>
		/// Makes one view node per parsed holiday, labelled "Schedule 1", "Schedule 2" and so on.
		/// Short or null input gives an empty list.
		/// </summary>
		public static List<ValueViewItem> GetValueViewItems(byte[] value)
		{
			HDRecordHolidays item = new HDRecordHolidays(value);
			List<ValueViewItem> list = new List<ValueViewItem>();
			for (int i = 0; i < item.HolidaySchedule.Length; i++)
			{
				ValueViewItem viewItem = new ValueViewItem("Schedule " + (i + 1).ToString());
				viewItem.Nodes = RcppValueView.Get(typeof(HDRecordHoliday), item.HolidaySchedule[i]);
				list.Add(viewItem);
			}
			return list;
		}

		public void Set(byte[] arr)
		{
			// Null input, or input shorter than one entry, keeps the earlier schedule.
			if (arr == null || arr.Length < HDRecordHoliday.BytesCount)
				return;

			List<HDRecordHoliday> tmpList = new List<HDRecordHoliday>();

			// Integer division leaves out a trailing partial entry.
			for (int i = 0; i < arr.Length / HDRecordHoliday.BytesCount; i++)
			{
				// Because zero-date entries are skipped, the resulting array can be shorter than
				// the number of entries in the buffer, and later entries move down to lower
				// indexes.
				int pos = i * HDRecordHoliday.BytesCount;
				// Exclude record where any of the first 4 bytes is 0
				if (arr.Skip(pos).Take(4).Any(val => val == 0))
					continue;
				if (pos + HDRecordHoliday.BytesCount > arr.Length)
					break;
				tmpList.Add(new HDRecordHoliday(arr[pos + 2], arr[pos + 1], arr[pos + 0]/*date*/, arr[pos + 3]/*num*/, new ArraySegment<byte>(arr, pos + 4, HDRecordScheduleItem.BytesCount)));
			}
			m_holidaySchedule = tmpList.ToArray();
		}

		/// <summary>
		/// A null list throws when it is enumerated. Null items are skipped.
		/// </summary>
		public void Set(List<HDRecordHoliday> hdRecordHoliday)
		{
			List<HDRecordHoliday> list = new List<HDRecordHoliday>();
			foreach (HDRecordHoliday item in hdRecordHoliday)
				if (item != null)
					list.Add(new HDRecordHoliday(item));

			m_holidaySchedule = list.ToArray();
		}

		public byte[] Get()
		{
			// An empty schedule gives a zero-length array, not null.
			if (HolidaySchedule.Length == 0)
				return new byte[0];
			byte[] arr = new byte[HDRecordHoliday.BytesCount * HolidaySchedule.Length];
			for (int i = 0; i < HolidaySchedule.Length; i++)
				ConvertArray.Copy(ref arr, i * HDRecordHoliday.BytesCount, HDRecordHoliday.BytesCount, HolidaySchedule[i].Get());
			return arr;
		}

		public HDRecordHoliday Get(int index)
		{
			// Out-of-range indexes give null.
			if (index < 0 || index >= HolidaySchedule.Length)
				return null;
			return HolidaySchedule[index];
		}

		/// <summary>
		/// The loop copies the first count entries, so count must not exceed
		/// HolidaySchedule.Length.
		/// </summary>
		public void TrimHolidayItemsToCount(int count)
		{
			if (count < 0)
				return;

			if (HolidaySchedule.Length == count)
				return;

			HDRecordHoliday[] tmp = new HDRecordHoliday[count];

			for (int i = 0; i < count; i++)
				tmp[i] = new HDRecordHoliday(HolidaySchedule[i]);
			m_holidaySchedule = tmp;
		}

	}
	#endregion
	#region HDRecordHoliday
	public class HDRecordHoliday : IValueView, IReflectionAware
	{
		public byte Day;
		public byte Month;
		public byte Year;
		public byte NumberOfDays;
		public HDRecordScheduleItem HDRecordScheduleItem;

		/// <summary>
		/// One entry is the schedule item bytes plus the 4 date bytes.
		/// </summary>
		public static int BytesCount = HDRecordScheduleItem.BytesCount + 4;

		public HDRecordHoliday()
		{
		}

		/// <summary>
		/// Years above 2000 become an offset, so 2024 is stored as 24. Every value must fit a byte
		/// after this step, because SetDates uses Convert.ToByte, which throws OverflowException
		/// outside 0 to 255.
		/// </summary>
		public HDRecordHoliday(int year, int month, int day, int numberOfDays)
		{
			if (year > 2000)
				year -= 2000;
			this.SetDates(year, month, day, numberOfDays);
			this.HDRecordScheduleItem = new HDRecordScheduleItem(HDRecordScheduleItem.BytesCount * 2);
		}

		public HDRecordHoliday(HDRecordHoliday rh)
		{
			// A null source leaves every field at its default and HDRecordScheduleItem null.
			if (rh == null)
				return;
			this.SetDates(rh.Year, rh.Month, rh.Day, rh.NumberOfDays);
			this.HDRecordScheduleItem = new HDRecordScheduleItem(rh.HDRecordScheduleItem);
		}

		public HDRecordHoliday(int year, int month, int day, int numberOfDays, ArraySegment<byte> segment) : this(year, month, day, numberOfDays)
		{
			// When the segment is missing or too short, the schedule item made by the chained
			// constructor is kept.
			if (segment.Array == null || segment.Count < HDRecordScheduleItem.BytesCount)
				return;

			this.HDRecordScheduleItem = new HDRecordScheduleItem(segment);
		}

		public byte[] Get()
		{
			byte[] arr = new byte[BytesCount];
			// The order of the first four bytes, day, month, year and number of days, matches the
			// positions Set(byte[]) reads.
			arr[0] = Day;
			arr[1] = Month;
			arr[2] = Year;
			arr[3] = NumberOfDays;
			ConvertArray.Copy(ref arr, 4, HDRecordScheduleItem.BytesCount, HDRecordScheduleItem.Get());
			return arr;
		}
		public int YearAD
		{
			// For example, a stored 24 reads as 2024.
			get { return Year + 2000; }
			set { Year = (byte)(value - 2000); }
		}

		/// <summary>
		/// Being generic lets both int and byte callers share one path, and each value goes through
		/// Convert.ToByte.
		/// </summary>
		private void SetDates<T>(T year, T month, T day, T numberOfDays) where T : struct
		{
			Day = Convert.ToByte(day);
			Month = Convert.ToByte(month);
			Year = Convert.ToByte(year);
			NumberOfDays = Convert.ToByte(numberOfDays);
		}

		public bool TimeRangeEquals(HDRecordHoliday holiday)
		{
			return this.Year == holiday.Year
				   && this.Month == holiday.Month
				   && this.Day == holiday.Day
				   && this.NumberOfDays == holiday.NumberOfDays;
		}
		/// <summary>
		/// The year is compared through YearAD, and the number of days against Duration rounded
		/// down, so 3.9 days counts as 3.
		/// </summary>
		public bool TimeRangeEquals(Britetec.VidosLite.ConfigManager.Controls.HolidaysPeriod holiday)
		{
			return this.YearAD == holiday.StartDate.Year
				   && this.Month == holiday.StartDate.Month
				   && this.Day == holiday.StartDate.Day
				   && this.NumberOfDays == Convert.ToInt32(Math.Floor(holiday.Duration.TotalDays));
		}

		/// <summary>
		/// Each row pairs a display label with the name of a field of this class.
		/// </summary>
		public string[,] VVItems
		{
			get
			{
				return new string[,] 
			{
				{ "Day", "Day" },
				{ "Month", "Month" },
				{ "Year", "Year" },
				{ "Number of days", "NumberOfDays" }
			};
			}
		}
	}
	#endregion
}
