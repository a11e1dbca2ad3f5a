using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Describes one holiday span as a start date plus a duration, optionally taken from an iCal
    /// entry with summary and description. Optional per-slot schedule values come from paired
    /// recording and VCA byte arrays. Periods convert to and from HDRecordHoliday in whole days.
    /// Equality and hashing rest on start and duration, and SpansConflicted checks two lists for
    /// nesting periods.
    /// </summary>
    public class HolidaysPeriod
    {
        public bool isICal;

        public string iCallSummary;
        public string iCallDescription;
        public DateTime StartDate;
        public TimeSpan Duration;

        /// <summary>
        /// Null unless a constructor with byte arrays ran. It is empty when either array is null or
        /// the two lengths differ.
        /// </summary>
        public int[] Values;

        public int PrimaryID = -1;
        public DateTime EndDate
        {
            get
            {
                return StartDate.Add(Duration);
            }
        }



        private void SetValues(byte[] recording, byte[] vca)
        {
            if (recording == null || vca == null || vca.Length != recording.Length)
            {
                Values = new int[0];
                return;
            }

            Values = new int[recording.Length];
            for (int i = 0; i < recording.Length; i++)
            {
                // Each slot combines the recording and VCA bytes at the same index into one value
                // through TabPageRecScheduler.GetIndex.
                Values[i] = TabPageRecScheduler.GetIndex(recording[i], vca[i]);
            }
        }
        public HolidaysPeriod(HolidaysPeriod period, byte[] recording, byte[] vca) : this(period)
        {
            SetValues(recording, vca);
        }
        /// <summary>
        /// Copies start, duration, summary and description only. isICal stays false, and Values and
        /// PrimaryID are not copied.
        /// </summary>
        public HolidaysPeriod(HolidaysPeriod period) : this(period.StartDate, period.Duration)
        {
            iCallSummary = period.iCallSummary;
            iCallDescription = period.iCallDescription;
        }
        public HolidaysPeriod(DateTime startDate, TimeSpan duration, byte[] recording, byte[] vca) : this(startDate, duration)
        {
            SetValues(recording, vca);
        }
        public HolidaysPeriod(DateTime startDate, TimeSpan duration)
        {
            StartDate = startDate;
            Duration = duration;
        }

        public HolidaysPeriod(string summary, string description, DateTime startTime, TimeSpan duration) : this(
            startTime, duration)
        {
            isICal = true;
            iCallDescription = description;
            iCallSummary = summary;
        }

        public HolidaysPeriod(HDRecordHoliday holiday) : this(
            new DateTime(holiday.YearAD, holiday.Month, holiday.Day), TimeSpan.FromDays(holiday.NumberOfDays))
        {
        }

        // Gleichheit
        public override bool Equals(object obj)
        {
            if (!(obj is HolidaysPeriod))
            {
                return false;
            }
            HolidaysPeriod tmp = obj as HolidaysPeriod;
            // Only start and duration are compared. Summary, description, isICal and Values do not
            // affect equality.
            if (DateTime.Compare(StartDate, tmp.StartDate) != 0)
            {
                return false;
            }
            if (Duration.Ticks != tmp.Duration.Ticks)
            {
                return false;
            }
            return true;
        }

        // HashCode
        public static int GetHashCode(HolidaysPeriod period)
        {
            return GetHashCode(period.StartDate);
        }
        public static int GetHashCode(DateTime startDate)
        {
            // Seconds since 1970-01-01. For example, 1970-01-02 gives 86400. Equal periods share a
            // start date and so share a hash. Convert.ToInt32 throws OverflowException once the
            // seconds exceed the int range.
            return Convert.ToInt32(startDate.Subtract(s_unix).TotalSeconds);
        }
        public override int GetHashCode()
        {
            return GetHashCode(this);
        }




        public HDRecordHoliday GetHDRecordHoliday()
        {
            HDRecordHoliday hdh = new HDRecordHoliday(
                            StartDate.Year, StartDate.Month, StartDate.Day, Convert.ToInt32(Math.Floor(Duration.TotalDays)));
            return hdh;
        }
        public void SetHDRecordHoliday(HDRecordHoliday hd)
        {
            hd.YearAD = StartDate.Year;
            hd.Month = Convert.ToByte(StartDate.Month);
            hd.Day = Convert.ToByte(StartDate.Day);
            // Convert.ToByte throws OverflowException for durations of 256 days or more.
            hd.NumberOfDays = Convert.ToByte(Math.Floor(Duration.TotalDays));
        }
        public bool ContainsPeriod(HolidaysPeriod period)
        {
            // Containment is inclusive at both ends. 1 Jan for 10 days contains 3 Jan for 2 days
            // and also contains itself.
            return StartDate.CompareTo(period.StartDate) <= 0 && EndDate >= period.EndDate;
        }



        /// <summary>
        /// Returns true as soon as any pair of unequal periods nests, one inside the other. Equal
        /// pairs are skipped, and partial overlap does not count. So 1 to 10 Jan against 3 to 5 Jan
        /// conflicts, but 1 to 5 Jan against 3 to 8 Jan does not.
        /// </summary>
        public static bool SpansConflicted(IEnumerable<HolidaysPeriod> spanList1, IEnumerable<HolidaysPeriod> spanList2)
        {
            bool conflict = false;
            foreach (var period1 in spanList1)
            {
                foreach (var period2 in spanList2)
                {
                    if (!period1.Equals(period2))
                    {
                        if (period1.ContainsPeriod(period2) || period2.ContainsPeriod(period1))
                        {
                            conflict = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                if (conflict)
                {
                    break;
                }
            }
            return conflict;
        }


        private static DateTime s_unix = new DateTime(1970, 1, 1);
    }
}
