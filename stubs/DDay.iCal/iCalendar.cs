// Stand-in for DDay.iCal: loads the VEVENTs of iCalendar files and expands their occurrences (RRULE with FREQ, INTERVAL, COUNT, UNTIL, BYMONTH, BYMONTHDAY, BYDAY; EXDATE).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace DDay.iCal
{
    public interface IICalendar
    {
        IList<IEvent> Events { get; }
    }

    public interface IICalendarCollection : IEnumerable<IICalendar>
    {
        void Clear();
    }

    public interface IEvent
    {
        string Summary { get; }
        string Description { get; }
        IList<Occurrence> GetOccurrences(iCalDateTime startTime, iCalDateTime endTime);
    }

    public class iCalDateTime
    {
        public iCalDateTime(DateTime value)
        {
            Value = value;
        }

        public DateTime Value { get; }
    }

    public class Period
    {
        public Period(iCalDateTime startTime, TimeSpan duration)
        {
            StartTime = startTime;
            Duration = duration;
        }

        public iCalDateTime StartTime { get; }
        public TimeSpan Duration { get; }
    }

    public class Occurrence
    {
        public Occurrence(Period period)
        {
            Period = period;
        }

        public Period Period { get; }
    }

    public class iCalendarCollection : List<IICalendar>, IICalendarCollection
    {
    }

    public class iCalendar : IICalendar
    {
        public IList<IEvent> Events { get; } = new List<IEvent>();

        public static IICalendarCollection LoadFromFile(string path, Encoding encoding)
        {
            return Load(File.ReadAllText(path, encoding));
        }

        public static IICalendarCollection LoadFromUri(Uri uri)
        {
            if (uri.IsFile)
                return Load(File.ReadAllText(uri.LocalPath, Encoding.UTF8));
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return Load(client.DownloadString(uri));
        }

        /// <summary>Parses every VCALENDAR of the text; lines folded with a leading space or tab are joined first.</summary>
        public static IICalendarCollection Load(string text)
        {
            var result = new iCalendarCollection();
            iCalendar calendar = null;
            Event evt = null;
            string unfolded = text.Replace("\r\n", "\n").Replace("\n ", "").Replace("\n\t", "");
            foreach (var line in unfolded.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                string[] head = line.Substring(0, colon).Split(';');
                string name = head[0].Trim().ToUpperInvariant();
                string value = line.Substring(colon + 1).Trim();
                if (name == "BEGIN" && value == "VCALENDAR")
                    result.Add(calendar = new iCalendar());
                else if (name == "BEGIN" && value == "VEVENT" && calendar != null)
                    evt = new Event();
                else if (name == "END" && value == "VEVENT" && evt != null)
                {
                    if (evt.Start.HasValue)
                        calendar.Events.Add(evt);
                    evt = null;
                }
                else if (evt != null)
                    evt.Set(name, head.Skip(1).ToArray(), value);
            }
            return result;
        }
    }

    internal class Event : IEvent
    {
        public string Summary { get; private set; } = "";
        public string Description { get; private set; } = "";
        public DateTime? Start;
        private DateTime? m_end;
        private TimeSpan? m_duration;
        private bool m_allDay;
        private readonly Dictionary<string, string> m_rule = new Dictionary<string, string>();
        private readonly HashSet<DateTime> m_exceptions = new HashSet<DateTime>();

        public void Set(string name, string[] parameters, string value)
        {
            switch (name)
            {
                case "SUMMARY": Summary = Unescape(value); break;
                case "DESCRIPTION": Description = Unescape(value); break;
                case "DTSTART":
                    Start = ParseDate(value, out m_allDay);
                    break;
                case "DTEND": m_end = ParseDate(value, out _); break;
                case "DURATION": m_duration = ParseDuration(value); break;
                case "RRULE":
                    foreach (var part in value.Split(';').Select(p => p.Split('=')).Where(p => p.Length == 2))
                        m_rule[part[0].ToUpperInvariant()] = part[1].ToUpperInvariant();
                    break;
                case "EXDATE":
                    foreach (var d in value.Split(','))
                        m_exceptions.Add(ParseDate(d, out _));
                    break;
            }
        }

        public IList<Occurrence> GetOccurrences(iCalDateTime startTime, iCalDateTime endTime)
        {
            TimeSpan length = m_duration ?? (m_end.HasValue ? m_end.Value - Start.Value : (m_allDay ? TimeSpan.FromDays(1) : TimeSpan.Zero));
            return Starts(endTime.Value)
                .Where(s => !m_exceptions.Contains(s))
                .Where(s => s + length > startTime.Value || s >= startTime.Value)
                .Select(s => new Occurrence(new Period(new iCalDateTime(s), length)))
                .ToList();
        }

        /// <summary>The start of every occurrence before the end of the range, the first one included.</summary>
        private IEnumerable<DateTime> Starts(DateTime rangeEnd)
        {
            DateTime first = Start.Value;
            if (!m_rule.TryGetValue("FREQ", out var freq))
            {
                if (first < rangeEnd)
                    yield return first;
                yield break;
            }
            int interval = m_rule.TryGetValue("INTERVAL", out var i) ? int.Parse(i, CultureInfo.InvariantCulture) : 1;
            int count = m_rule.TryGetValue("COUNT", out var c) ? int.Parse(c, CultureInfo.InvariantCulture) : int.MaxValue;
            DateTime until = m_rule.TryGetValue("UNTIL", out var u) ? ParseDate(u, out _) : DateTime.MaxValue;
            int found = 0;
            for (int step = 0; step < 100000; step++)
            {
                DateTime period = freq == "DAILY" ? first.AddDays(step * interval)
                    : freq == "WEEKLY" ? first.AddDays(7 * step * interval)
                    : freq == "MONTHLY" ? first.AddMonths(step * interval)
                    : freq == "YEARLY" ? first.AddYears(step * interval)
                    : DateTime.MaxValue;
                if (period == DateTime.MaxValue || period.Date > rangeEnd.Date.AddYears(1))
                    yield break;
                foreach (var s in Expand(freq, period).Where(s => s >= first).OrderBy(s => s))
                {
                    if (found++ >= count || s > until || s >= rangeEnd)
                        yield break;
                    yield return s;
                }
            }
        }

        /// <summary>The starts within one period of a MONTHLY or YEARLY rule, from BYMONTH, BYMONTHDAY and BYDAY.</summary>
        private IEnumerable<DateTime> Expand(string freq, DateTime period)
        {
            if (freq != "MONTHLY" && freq != "YEARLY")
                return new[] { period };
            IEnumerable<int> months = freq == "MONTHLY" ? new[] { period.Month }
                : m_rule.TryGetValue("BYMONTH", out var bm) ? bm.Split(',').Select(int.Parse) : new[] { period.Month };
            var result = new List<DateTime>();
            foreach (int month in months)
            {
                var monthStart = new DateTime(period.Year, month, 1) + period.TimeOfDay;
                int days = DateTime.DaysInMonth(period.Year, month);
                if (m_rule.TryGetValue("BYMONTHDAY", out var bmd))
                    result.AddRange(bmd.Split(',').Select(int.Parse).Select(d => d > 0 ? d : days + d + 1)
                        .Where(d => d >= 1 && d <= days).Select(d => monthStart.AddDays(d - 1)));
                else if (m_rule.TryGetValue("BYDAY", out var bd))
                    foreach (var day in bd.Split(','))
                    {
                        var weekday = (DayOfWeek)Array.IndexOf(new[] { "SU", "MO", "TU", "WE", "TH", "FR", "SA" }, day.Substring(day.Length - 2));
                        var all = Enumerable.Range(0, days).Select(d => monthStart.AddDays(d)).Where(d => d.DayOfWeek == weekday).ToList();
                        int n = day.Length > 2 ? int.Parse(day.Substring(0, day.Length - 2), CultureInfo.InvariantCulture) : 0;
                        if (n == 0)
                            result.AddRange(all);
                        else if (Math.Abs(n) <= all.Count)
                            result.Add(n > 0 ? all[n - 1] : all[all.Count + n]);
                    }
                else if (period.Day <= days)
                    result.Add(monthStart.AddDays(period.Day - 1));
            }
            return result;
        }

        private static DateTime ParseDate(string value, out bool dateOnly)
        {
            dateOnly = value.Length == 8;
            if (dateOnly)
                return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            bool utc = value.EndsWith("Z");
            var time = DateTime.ParseExact(value.TrimEnd('Z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            return utc ? DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime() : time;
        }

        /// <summary>An RFC 5545 duration such as P1D, PT1H30M or -P1W.</summary>
        private static TimeSpan ParseDuration(string value)
        {
            var result = TimeSpan.Zero;
            int number = 0;
            foreach (char ch in value.TrimStart('+', '-'))
            {
                if (char.IsDigit(ch))
                    number = number * 10 + (ch - '0');
                else
                {
                    result += ch == 'W' ? TimeSpan.FromDays(7 * number) : ch == 'D' ? TimeSpan.FromDays(number)
                        : ch == 'H' ? TimeSpan.FromHours(number) : ch == 'M' ? TimeSpan.FromMinutes(number)
                        : ch == 'S' ? TimeSpan.FromSeconds(number) : TimeSpan.Zero;
                    number = 0;
                }
            }
            return value.StartsWith("-") ? -result : result;
        }

        private static string Unescape(string value)
        {
            return value.Replace("\\n", "\n").Replace("\\N", "\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\");
        }
    }
}
