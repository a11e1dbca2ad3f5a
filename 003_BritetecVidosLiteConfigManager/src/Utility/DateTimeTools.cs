/*
 * Formats durations, date ranges and time-zone rules as text, and fingerprints a folder's file
 * timestamps. The duration and date helpers work only on their arguments. GetDateTimeSHA1 reads
 * the file system and hashes through Cryptography.ComputeSHA1. The time-zone helpers turn a
 * TimeZoneInformation into a POSIX-TZ-like string, using BiasFromMinutes to render each offset.
 */
using System;
using System.IO;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class DateTimeTools
    {
        /// <summary>
        /// Splits the seconds into whole hours and remaining minutes and drops any leftover
        /// seconds: 3725 gives 1 h and 2 min, so "01:02". Hours above 99 print all their digits.
        /// </summary>
        public static string ToStringHM(int seconds)
        {
            int hours = seconds / 3600;
            int minutes = (seconds - hours * 3600) / 60;
            return String.Format("{0:00}:{1:00}", hours, minutes);
        }

        /// <summary>
        /// Uses the same split as ToStringHM and adds the remaining seconds: 3725 gives "01:02:05".
        /// </summary>
        public static string ToStringHMS(int seconds)
        {
            int hours = seconds / 3600;
            int minutes = (seconds - hours * 3600) / 60;
            return String.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds - hours * 3600 - minutes * 60);
        }

        public static string ToStringDMY(DateTime dateFrom, DateTime dateTo)
        {
            return ToStringDMY(dateFrom, dateTo, false);
        }

        /// <summary>
        /// A span of more than zero and at most one day prints only the start date. Any other span,
        /// including zero or negative ones, prints "from-to".
        /// </summary>
        public static string ToStringDMY(DateTime dateFrom, DateTime dateTo, bool cultureSpecific)
        {
            double totalDays = (dateTo - dateFrom).TotalDays;
            if (totalDays > 0 && totalDays <= 1)
            {
                return dateFrom.ToString(cultureSpecific ? System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern : @"dd.MM.yyyy");
            }
            string sFrom = string.Empty;
            string sTo = string.Empty;
            string format = cultureSpecific ? System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern : @"dd.MM.yyyy";
            sTo = sFrom = format;
            if (dateFrom.Year == dateTo.Year)
            {
                // For a range within one year, the year and its adjacent separator are removed
                // from the start date's format only: "dd.MM.yyyy" becomes "dd.MM", so the output
                // has the form "dd.MM-dd.MM.yyyy".
                sFrom = System.Text.RegularExpressions.Regex.Replace(sFrom, @"(yy(yy)?[/\.\- ]|[/\.\- ]yy(yy)?)", "");
            }
            return dateFrom.ToString(sFrom) + "-" + dateTo.ToString(sTo);
        }

        /// <summary>
        /// Returns a SHA-1 fingerprint of the last-write times of the files matching pattern, so
        /// touching, adding or removing a matching file changes it. A missing directory or any
        /// error while listing returns null. If no files match, the empty string is hashed.
        /// </summary>
        public static string GetDateTimeSHA1(string path, string pattern)
        {
            if (!Directory.Exists(path))
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            try
            {
                DirectoryInfo diDir = new DirectoryInfo(path);
                FileInfo[] fiFiles = diDir.GetFiles(pattern);
                foreach (FileInfo fi in fiFiles)
                {
                    // ToFileTime gives a Windows file time, a count of 100-ns ticks, so each write
                    // time is appended as a plain integer with no separator.
                    sb.Append(fi.LastWriteTime.ToFileTime().ToString());
                }
            }
            catch
            {
                return null;
            }
            return Cryptography.ComputeSHA1(sb.ToString());
        }
        // Fixed time zone identifier decoder
        // https://stackoverflow.com/questions/37904141/what-is-the-value-of-the-tz-environment-variable-for-win32

        public static string CreateTimeZoneIdentifier()
        {
            // Returns an empty string when no current zone is available; otherwise it returns the
            // identifier with the zone name included.
            TimeZoneInformation tzinfo = TimeZoneInformation.CurrentTimeZone;
            if (tzinfo == null)
            {
                return "";
            }
            return CreateTimeZoneIdentifier(tzinfo, true);
        }

        /// <summary>
        /// Starts with the standard offset. The DST part is added only when the two biases differ
        /// and a daylight start month is set, because a zero wMonth means the zone defines no
        /// transition. The transition rules are appended from tzinfo.ToString(includeName).
        /// </summary>
        public static string CreateTimeZoneIdentifier(TimeZoneInformation tzinfo, bool includeName)
        {
            var tzi = tzinfo.TIMEZONEINFORMATION;
            // UTC[hh]:[mm]
            // (where a UTC offset of 1 means 1h West of Grennwich)
            string bias = "UTC" + BiasFromMinutes(-tzinfo.StandardBias);
            // is there daylight saving time?
            if (tzi.daylightBias != tzi.standardBias
                && tzi.daylightDate.wMonth != 0)
            {
                // Optional[dst]:[dstHHHh]:[dstmm]
                bias += "UTC";
                // A daylight bias exactly 60 minutes below the standard bias leaves the DST offset
                // implicit; otherwise the difference is written. For example, a standard bias of 0
                // and a daylight bias of -30 give 30, which is rendered as "0:30".
                if ((tzi.daylightBias + 60) != tzi.standardBias)
                {
                    bias += BiasFromMinutes(tzi.standardBias - tzi.daylightBias);
                }
                //      [start{/time}]
                //      [,end{/time}]
                // Start and end dates are how Microsoft encodes the start and end of DST.
                // start refers to when to switch TO DST and end refers to when to switch FROM DST.
                // The generic format is '[dst],Mm.w.d/time,Mm.w.d/time'.
                bias += tzinfo.ToString(includeName);
            }
            return bias;
        }

        /// <summary>
        /// Whole hours come from truncating division, and the minutes remainder is printed unpadded
        /// and unsigned: -90 gives "-1:30", 5 gives "0:5", and -30 gives "0:30", the same as 30,
        /// because its hour quotient is 0.
        /// </summary>
        public static string BiasFromMinutes(int bias)
        {
            string outBiasTxt = (bias / 60).ToString();
            if (0 != bias % 60)
            {
                outBiasTxt += ":" + Math.Abs(bias % 60).ToString();
            }
            return outBiasTxt;
        }

        /// <summary>
        /// Appends an offset to s with its sign inverted: a negative bias is written unsigned,
        /// while a positive or zero bias gets a leading '-'. For example, 330 appends "-5:30", -60
        /// appends "1", and 0 appends "-0".
        /// </summary>
        public static void printMinutesToPosixString(int bias, ref string s)
        {
            if (bias < 0)
            {
                bias = -bias;
            }
            else
            {
                s += '-';
            }

            int part = bias / 60;
            s += string.Format("{0}", part);

            part = bias % 60;
            if (part != 0)
            {
                s += string.Format(":{0}", part);
            }
        }

    }
}
