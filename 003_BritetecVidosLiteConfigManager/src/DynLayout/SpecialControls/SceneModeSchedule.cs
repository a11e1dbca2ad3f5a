/*
 * Converts a week of per-quarter-hour scene modes to and from a marked block of event-script text.
 * The constructor fills every quarter with one mode. If the script holds the marked section, it
 * parses the BicomCommand, Timer and if entries there and replays them quarter by quarter through
 * FastExpressionProvider to rebuild the schedule. ToString goes the other way: it run-length
 * encodes each day into ProfileSpan runs, groups identical runs over consecutive days, and emits
 * commands, timers and ifs. EventScript splices that text back into the original script, and the
 * static helpers turn spans into day names or holiday dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.BoolEngineScript;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public partial class SceneModeSchedule : HDRecordSchedule
    {
        private static string s_cmdScene = "cmdMode";
        private static string ifString = "if";
        private static string BicomCmd = "BicomCommand";
        private static string Timer = "Timer";
        private static string TBegin = "TimeBegin";
        private static string TEnd = "TimeEnd";
        private static string DBegin = "DayBegin";
        private static string DEnd = "DayEnd";
        private static string IsActiv = "IsActivated";
        internal static string Server = "Server";
        internal static string CameraSrv = "CameraSrv";
        internal static string ObjectId = "ObjectId";
        /// <summary>
        /// Kept as text because IsValidBiComCmd compares it with the ToString of the parsed
        /// parameter value.
        /// </summary>
        internal static string ObjectIdVal = "0x0200";
        internal static string Payload = "Payload";
        private static string ServerCmd = string.Format("{0}({1})", Server, CameraSrv);
        private static string ObjectCmd = string.Format("{0}({1})", ObjectId, ObjectIdVal);
        /// <summary>
        /// Start and end markers of the generated block; the constructor searches for SStart, and
        /// ToString wraps its output in both.
        /// </summary>
        private static string SStart = "//{{modeSchedule_start";
        private static string SEnd = "//}}modeSchedule_end";
        private static string RN = "\r\n";

        /// <summary>
        /// The full script given to the constructor, including any earlier schedule section;
        /// EventScript copies the text outside that section from here.
        /// </summary>
        public string OrginalEventScript;

        /// <summary>
        /// Collects each distinct byte over all days, in order of first appearance; e.g. day rows
        /// [2,2,5] and [5,7] give [2,5,7].
        /// </summary>
        public List<byte> UsedModes
        {
            get
            {
                List<byte> usedModes = new List<byte>();
                foreach (var HDRecScheduleItem in m_schedule)
                    usedModes.AddRange(HDRecScheduleItem.GetOneByteRepresentation().Distinct().Where(val => !usedModes.Contains(val)));
                return usedModes;
            }
        }

        public string EventScript
        {
            get
            {
                // Without a parsed section the generated block is appended to the end of the
                // original script; otherwise it replaces the span between the two recorded
                // offsets.
                if (m_startSection == -1 || m_endSection == -1)
                    return OrginalEventScript + this.ToString();
                string ret = OrginalEventScript.Substring(0, m_startSection);

                ret += this.ToString();
                ret += OrginalEventScript.Substring(m_endSection);
                return ret;
            }
        }

        public static string[] DayNamesFull = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        public static string[] DayNames = { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" };

        public static string DateFormat = "{0:yyyy-MM-dd}";



        /// <summary>
        /// Defaults to the whole week, Monday (0) to Sunday (6), when both names are empty. Once
        /// either is given both are looked up, so a missing or unknown name yields -1.
        /// </summary>
        internal static void GetDays(out int beginDay, out int endDay, string begin = null, string end = null)
        {
            beginDay = 0;
            endDay = DayNames.Length - 1;
            if (String.IsNullOrEmpty(begin) && String.IsNullOrEmpty(end))
                return;

            beginDay = Array.IndexOf(DayNames, begin);
            endDay = Array.IndexOf(DayNames, end);
        }

        /// <summary>
        /// Offsets into OrginalEventScript of the old schedule section; -1 means none was found and
        /// EventScript appends instead of replacing.
        /// </summary>
        private int m_startSection = -1;
        private int m_endSection = -1;

        /// <summary>
        /// Every quarter of all seven days starts with the low four bits of sceneMode repeated in
        /// both halves of the byte, e.g. mode 3 becomes 0x33.
        /// </summary>
        public SceneModeSchedule(string eventScript, ushort sceneMode) : 
            base((Enumerable.Repeat((byte)(((sceneMode & 15) << 4) | (sceneMode & 15)), HDRecordScheduleItem.BytesCount * 7).ToArray()))
        {
            OrginalEventScript = eventScript;
            // Find section of web form scheduler
            m_startSection = m_endSection = eventScript.IndexOf(SStart);

            BesSection section = null;
            if (m_startSection == -1)
                return;
            section = BesManager.ParseSection(ref eventScript, ref m_endSection, 4);

            // Only BicomCommand keywords that pass IsValidBiComCmd can be looked up later as
            // constants; invalid ones are dropped here.
            BesKeyword[] bicomCMDs = section.Objects.Cast<BesObject>().Where(obj=> obj.Name == BicomCmd).Cast<BesKeyword>().Where
                    (kw => (IsValidBiComCmd(kw))).ToArray();

            BesKeyword[] timers = section.Objects.Cast<BesObject>().Where(obj => obj.Name == Timer).Cast<BesKeyword>().ToArray();

            BesStatement[] conditions = section.Objects.Cast<BesObject>().Where(obj => obj.Name == ifString).Cast<BesStatement>().ToArray();

            // All three kinds of entry must be present; otherwise the schedule keeps the single
            // mode set by the base constructor.
            if (bicomCMDs.Count() >= 1 && timers.Count() >= 1 && conditions.Count() >= 1)
                ResolveScript(bicomCMDs, timers, conditions);
        }
 
        /// <summary>
        /// Accepts only exactly three non-null parameters, in order: Server(CameraSrv),
        /// ObjectId(0x0200) and a Payload with one value. This is the same shape that
        /// GenBiComCommand writes.
        /// </summary>
        private bool IsValidBiComCmd(BesKeyword kw)
        {
            // Check the format of BicomCmd keyword
            if (kw.Name != BicomCmd)
                return false;
            if (kw.Params.Count != 3)
                return false;

            BesParam[] kwParams = kw.Params.Cast<BesParam>().Where(param => param != null).ToArray();
            if (kwParams.Count() != 3)
                return false;

            if (kwParams[0].Name != Server || kwParams[0].Values.Count != 1 || kwParams[0].Values[0].ToString() != CameraSrv)
                return false;

            if (kwParams[1].Name != ObjectId || kwParams[1].Values.Count != 1 || kwParams[1].Values[0].ToString() != ObjectIdVal)
                return false;

            if (kwParams[2].Name != Payload || kwParams[2].Values.Count != 1)
                return false;

            return true;


        }

        /// <summary>
        /// Returns the instance name and writes the whole definition to result. For value 5 and no
        /// name it gives cmdMode5 with Payload("0x0005"); for name "Day" it gives cmdModeDay.
        /// </summary>
        private string GenBiComCommand(out string result, byte value,  string name="")
        {
            string bicomName = string.Format("{0}{1}", s_cmdScene, String.IsNullOrEmpty(name)? value.ToString(): name, value);
            string valueString = string.Format("{0}(\"0x{1:X4}\")", Payload, value);
            result = string.Format("{0} {1}:={{{2}{3}{4}}};{5}", BicomCmd, bicomName, ServerCmd, ObjectCmd, valueString, RN);

            return bicomName;
        }

        /// <summary>
        /// Returns the timer name and writes its definition to result. Day bounds are written only
        /// when the range is not the full week Mo..Su. Default names drop the colons: e.g.
        /// 06:00-18:00 on Mo..Fr becomes timer_MoFr_0600_1800.
        /// </summary>
        private string GenTimer(out string result, ProfileSpan<byte> profileSpan, int dayFrom=0, int dayTo=6, string name=null)
        {
            string days = string.Empty;
            if(dayFrom != 0 || dayTo != 6)
                days = String.Format("{0}({1}){2}({3})", DBegin, DayNames[dayFrom], DEnd, DayNames[dayTo]);
            if (name == null)
            {
                if (dayFrom == 0 && dayTo == 6)
                    name = string.Format("{0}_{1}_{2}", Timer.ToLowerInvariant(), profileSpan.StartTime.Replace(":", ""), profileSpan.EndTime.Replace(":", ""));
                else if (dayFrom == dayTo)
                    name = String.Format("{0}_{1}_{2}_{3}", Timer.ToLowerInvariant(), DayNames[dayFrom], profileSpan.StartTime.Replace(":", ""), profileSpan.EndTime.Replace(":", ""));
                else
                    name = name = string.Format("{0}_{1}{2}_{3}_{4}", Timer.ToLowerInvariant(), DayNames[dayFrom], DayNames[dayTo],
                        profileSpan.StartTime.Replace(":", ""), profileSpan.EndTime.Replace(":", ""));
            }
            result =    string.Format("{0} {1}:=" +
                                      "{{" +
                                        "{2}({3}){4}({5}){6}" +
                                      "}};\r\n", Timer, name, TBegin, profileSpan.StartTime, TEnd, profileSpan.EndTime, days);

            return name;
        }

        /// <summary>
        /// Builds "if(IsActivated(timer))then cmd;" and adds an else branch only when
        /// inactiveProfile is given, as in the Day/Night legacy form.
        /// </summary>
        private string GenIf(string activeProfile, string inactiveProfile, string timerName)
        {
            if(String.IsNullOrEmpty(inactiveProfile))
                return string.Format("{0}({1}({2}))then {3};{4}", ifString, IsActiv, timerName, activeProfile, RN);
            else
                return string.Format("{0}({1}({2}))then {3} else {4};{5}", ifString, IsActiv, timerName, activeProfile, inactiveProfile, RN);
        }
        /// <summary>
        /// Rebuilds the schedule by evaluating every condition for each of the 7 days and 96
        /// quarters. Day index i matches DayNames[i] and writes into slot DayMapRcpp[i]. When
        /// several conditions yield a value for the same quarter, the last one in script order
        /// wins. Results that do not parse as a byte leave the entry unchanged.
        /// </summary>
        private void ResolveScript(BesKeyword[] bicomCMDs, BesKeyword[] timers, BesStatement[] conditions)
        {
            FastExpressionProvider provider = new FastExpressionProvider(timers, bicomCMDs);
            FastExpression exprs = new FastExpression(provider);

            for (int i = 0 ; i < 7 ; i++)
            {
                var hour = m_schedule[DayMapRcpp[i]];
                provider.Day = i;
                for (int j = 0 ; j < 96 ; j++)
                {
                    provider.QuarterToCheck = j;
                    foreach (var condition in conditions)
                    {
                        var eval = provider.EvalIfElse( exprs.EvaluateSecure(string.Format("{0}({1})", condition.Name, condition.Expression)), condition.Statement );
                        byte value;
                        if (eval != null && byte.TryParse(eval, out value))
                            hour.SetEntry(j, value);
                    }

                }
            }
        }

        /// <summary>
        /// True only when all days share one pattern that uses exactly two values in two runs, or
        /// in three runs when the day starts and ends with the same value. For example, night 0–23,
        /// day 24–71 and night 72–95 gives three runs.
        /// </summary>
        public bool LegencyMode<T>(out List<ProfileSpan<T>> profileSpans, T[] scheduleItem) where T: struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            profileSpans = new List<ProfileSpan<T>>();
            // Compares every day's entries with the first day's, so any difference between days
            // rules out the compact Day/Night form.
            if (!m_schedule.All(toTest => toTest.Entry.SequenceEqual(m_schedule.First().Entry)))
                return false;

            if (scheduleItem.Distinct().Count() != 2)
                return false;

            profileSpans = GetProfileSpans(scheduleItem);
            return profileSpans.Count == ((scheduleItem.First().CompareTo(scheduleItem.Last()))!=0?2:3);
        }

        /// <summary>
        /// Emits nothing when a single mode covers the whole week. Uses the compact Day/Night form
        /// when LegencyMode holds. Otherwise writes one command per mode, then every timer, then
        /// every if.
        /// </summary>
        public override string ToString()
        {
            byte[][] decomposed;
            Dictionary<ProfileSpan<byte>, List<DaysRange>> dayRanges;
            List<byte> usedModes = new List<byte>();
            foreach (var HDRecScheduleItem in m_schedule)
                usedModes.AddRange(HDRecScheduleItem.GetOneByteRepresentation().Distinct().Where(val => !usedModes.Contains(val)));

            if (usedModes.Count() == 1) // One scene mode used over the whole day - nothing to add to present profiles
                return String.Empty;

            List<ProfileSpan<byte>> profileSpans;
            StringBuilder sb = new System.Text.StringBuilder();
            if (usedModes.Count == 2 && LegencyMode(out profileSpans, m_schedule.First().GetOneByteRepresentation()))
            {
                ProfileSpan<byte> daySpan = profileSpans.First();
                // With three runs the day span is the one whose value occurs in only one run, i.e.
                // the middle run, not the wrapping night.
                if (profileSpans.Count == 3)
                    daySpan = profileSpans.First(profile => profile.Value == usedModes.First(mode => profileSpans.Where(ps => ps.Value == mode).Count() == 1));
                sb.Append(string.Format("{0}{1}", SStart, RN));
                string cmd_0, cmd_1, tmr;
                // The daily timer is built with days 0..6, so no day bounds are written and the
                // Day command is chosen while that timer is active, with Night as the else branch.
                string cons = GenIf(GenBiComCommand(out cmd_0, daySpan.Value, "Day"),
                    GenBiComCommand(out cmd_1, usedModes.First(val => val != daySpan.Value), "Night"),
                    GenTimer(out tmr, daySpan, 0, 6, "daily"));
                sb.Append(cmd_0);
                sb.Append(cmd_1);
                sb.Append(tmr);
                sb.Append(cons);

                sb.Append(string.Format("{0}{1}", SEnd, RN));
                return sb.ToString();
            }

            Dictionary<byte, string> cmdDict = new Dictionary<byte, string>();
            sb.Append(string.Format("{0}{1}", SStart, RN));
            // Each mode gets a command named by its decimal value; cmdDict maps the mode back to
            // that name for the ifs below.
            usedModes.ForEach(mode => { string cmd; cmdDict.Add(mode, GenBiComCommand(out cmd, mode)); sb.Append(cmd); });
            decomposed = new byte[m_schedule.Length][];
            for (int i = 0; i < m_schedule.Length; i++)
                decomposed[i] = m_schedule[i].GetOneByteRepresentation();

            dayRanges = DayRangesForProfiles<byte>(decomposed);
            List<string> timers = new List<string>();
            List<string> ifs = new List<string>();
            // One timer and one if are produced for each span and each run of consecutive days
            // that shares it. The timers list holds the timer definition text, not the names.
            foreach (var kvp in dayRanges)
                kvp.Value.ForEach(daysRange =>
                {
                    string timerName;
                    ifs.Add(GenIf(cmdDict[kvp.Key.Value], null, GenTimer(out timerName, kvp.Key, daysRange.From, daysRange.To)));
                    timers.Add(timerName);
                });
            timers.ForEach(timer => sb.Append(timer));
            ifs.ForEach(ifcmd => sb.Append(ifcmd));
            sb.Append(string.Format("{0}{1}", SEnd, RN));
            return sb.ToString();
        }

        // Profile span for hourly schedule extracts quarter span
        public class ProfileSpan<T> where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            internal int StartQuarter;
            internal int EndQuarter;
            public T Value;

            public TimeSpan StartSpan
            {
                get { return GetTimeSpan(StartQuarter); }
            }

            public TimeSpan EndSpan
            {
                get { return GetTimeSpan(EndQuarter+1); }
            }

            public string StartTime
            {
                get { return GetTime(StartQuarter); }
            }

            /// <summary>
            /// For 24–71 this reads 06:00–18:00. A span ending at quarter 95 gives 96 quarters, a
            /// full day, whose Hours part is 0, so it reads 00:00; IsActivated reads 00:00 back as
            /// 24:00.
            /// </summary>
            public string EndTime
            {
                get { return GetTime(EndQuarter+1); }
            }

            public ProfileSpan(T value, int start, int end)
            {
                Value = value;
                StartQuarter = start;
                EndQuarter = end;
            }

            /// <summary>
            /// Together with Equals, this lets spans with the same value and bounds on different
            /// days act as one dictionary key in DaysForProfiles.
            /// </summary>
            public override int GetHashCode()
            {
                return Value.ToInt32( CultureInfo.InvariantCulture ) + StartQuarter + EndQuarter;
            }


            public override bool Equals(object obj)
            {
                var pf = obj as ProfileSpan<T>;
                if (pf == null)
                    return false;
                return pf.Value.CompareTo(this.Value) == 0 && pf.StartQuarter == StartQuarter && pf.EndQuarter == EndQuarter ;
            }

            private TimeSpan GetTimeSpan(int quarter)
            {
                return TimeSpan.FromMinutes((double)(quarter * 15));
            }

            private string GetTime(int quarter)
            {
                var ts = GetTimeSpan(quarter);
                return $"{ts.Hours:D2}:{ts.Minutes:D2}";
            }
        }

        /// <summary>
        /// Run-length encodes one day: [1,1,2,2,2,1] gives (1,0,1), (2,2,4) and (1,5,5). An empty
        /// array gives an empty list.
        /// </summary>
        public static List<ProfileSpan<T>> GetProfileSpans<T>(T[] scheduleItem) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            var profileSpans = new List<ProfileSpan<T>>();
            for (int i = 0; i < scheduleItem.Length; i++)
            {
                if (profileSpans.Count == 0 || profileSpans.Last().Value.CompareTo(scheduleItem[i]) != 0)
                    profileSpans.Add(new ProfileSpan<T>(scheduleItem[i], i, i));
                else
                    profileSpans.Last().EndQuarter = i;
            }
            return profileSpans;
        }

        /// <summary>
        /// The key is the day index i, matching DayNames, while the data comes from slot
        /// DayMapRcpp[i].
        /// </summary>
        public static Dictionary<int, List<ProfileSpan<T>>> ProfileSpansOverDays<T>(T[][] scheduleDecomposed) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            var ret = new Dictionary<int, List<ProfileSpan<T>>>();
            for (int i = 0; i < scheduleDecomposed.Length; i++)
                ret.Add(i, GetProfileSpans(scheduleDecomposed[DayMapRcpp[i]]));

            return ret;
        }

        /// <summary>
        /// Maps each distinct span to the days it occurs on, without repeated days, in the order
        /// they are first met.
        /// </summary>
        public static Dictionary<ProfileSpan<T>, List<int>> DaysForProfiles<T>(Dictionary<int, List<ProfileSpan<T>>> profileSpansOverDays) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            var ret = new Dictionary<ProfileSpan<T>, List<int>>();
            foreach (KeyValuePair<int, List<ProfileSpan<T>>> kvp in profileSpansOverDays)
                foreach (ProfileSpan<T> pf in kvp.Value)
                {
                    if (!ret.ContainsKey(pf))
                        ret.Add(pf, new List<int>(new int[] { kvp.Key }));
                    else if (!ret[pf].Contains(kvp.Key))
                        ret[pf].Add(kvp.Key);
                }


            return ret;
        }

        public class DaysRange
        {
            public int From;
            public int To;

            public DaysRange(int from, int to)
            {
                this.From = from;
                this.To = to;
            }
        }

        /// <summary>
        /// Splits a flat week into seven equal slices, e.g. 672 entries become 7 rows of 96. Any
        /// length not divisible by 7 throws.
        /// </summary>
        public static T[][] Decompose<T>(T[] weekSchedule) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            var ret = new T[7][];
            if (weekSchedule.Length % 7 != 0)
                throw new ArgumentException("The array doesn't represent week scheduler");

            int scheduleLength = weekSchedule.Length / 7;
            for (int i = 0; i < 7; i++)
            {
                ret[i] = new T[scheduleLength];
                Array.Copy(weekSchedule, i * scheduleLength, ret[i], 0, scheduleLength);
            }
            return ret;
        }

        public static Dictionary<ProfileSpan<T>, List<DaysRange>> DayRangesForProfiles<T>(T[] weekSchedule) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            return DayRangesForProfiles(Decompose(weekSchedule));
        }

        public static Dictionary<ProfileSpan<T>, string[]> DaysAsTokenForProfiles<T>(T[] weekSchedule) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            return DaysAsTokenForProfiles(Decompose(weekSchedule));
        }

        /// <summary>
        /// Each period covers StartDate up to but not including EndDate. Dates of periods that
        /// share an identical span are merged without duplicates and written in DateFormat.
        /// </summary>
        public static Dictionary<ProfileSpan<int>, string[]> DaysAsTokenForProfiles(List<HolidaysPeriod> periods)
        {
            var ret = new Dictionary<ProfileSpan<int>, string[]>();
            Dictionary<ProfileSpan<int>, List<DateTime>> dayScheduleForProfiles = new Dictionary<ProfileSpan<int>, List<DateTime>>();
            foreach (var period in periods)
            {
                List <DateTime>  dates = new List<DateTime>();
                for (DateTime i = period.StartDate; i< period.EndDate; i = i.AddDays(1))
                    dates.Add(i);
                foreach (ProfileSpan<int> pf in GetProfileSpans(period.Values))
                {
                    if (!dayScheduleForProfiles.ContainsKey(pf))
                        dayScheduleForProfiles.Add(pf, new List<DateTime>(dates));
                    else 
                        foreach (var date in dates)
                            if  (!( dayScheduleForProfiles[pf].Contains(date)))
                                dayScheduleForProfiles[pf].Add(date);
                }
            }

            foreach (var kvp in dayScheduleForProfiles)
            {
                List<string> dates = new List<string>();
                foreach(var date in kvp.Value)
                    dates.Add(String.Format(DateFormat, date));
                ret.Add(kvp.Key, dates.ToArray());
            }

                return ret;
        }

        /// <summary>
        /// Every span of the single period gets the same list of dates, from StartDate up to but
        /// not including EndDate.
        /// </summary>
        public static Dictionary<ProfileSpan<int>, string[]> DaysAsTokenForProfiles(HolidaysPeriod period)
        {
            var ret = new Dictionary<ProfileSpan<int>, string[]>();
            List<ProfileSpan<int>> profiles = GetProfileSpans(period.Values);

            foreach (ProfileSpan<int> profile in profiles)
            {
                List<string> dates = new List<string>();
                for (DateTime i = period.StartDate; i< period.EndDate; i = i.AddDays(1))
                    dates.Add(String.Format("{0:yyyy-MM-dd}",i ));
                ret.Add(profile, dates.ToArray());
            }
            return ret;
        }

        /// <summary>
        /// Day indices are sorted and turned into full names, e.g. {4,0} becomes Monday, Friday.
        /// </summary>
        public static Dictionary<ProfileSpan<T>, string[]> DaysAsTokenForProfiles<T>(T[][] decomposed) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            var ret = new Dictionary<ProfileSpan<T>, string[]>();
            var daySpan = DaysForProfiles(ProfileSpansOverDays(decomposed));
            foreach (var kvp in daySpan)
            {
                kvp.Value.Sort();
                ret.Add(kvp.Key,  kvp.Value.Select<int, string>(d => DayNamesFull[d]).ToArray());
            }

            return ret;
        }

        /// <summary>
        /// Sorted days are grouped into runs of consecutive indices: [0,1,2,4,6] gives 0–2, 4–4 and
        /// 6–6. Sunday (6) and Monday (0) are never joined into one run.
        /// </summary>
        public static Dictionary<ProfileSpan<T>, List<DaysRange>> DayRangesForProfiles<T>(T[][] decomposed) where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            var daySpan = DaysForProfiles(ProfileSpansOverDays(decomposed));
            var ret = new Dictionary<ProfileSpan<T>, List<DaysRange>>();
            foreach (var kvp in daySpan)
            {
                kvp.Value.Sort();
                var daysRanges = new List<DaysRange>();
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    daysRanges.Add(new DaysRange(kvp.Value[i], kvp.Value[i]));
                        // The loop index is advanced inside the condition, so days absorbed into
                        // the current run are not visited again by the outer loop.
                        while (i + 1 < kvp.Value.Count && kvp.Value[i] + 1 == kvp.Value[i + 1])
                            daysRanges.Last().To = kvp.Value[i = i + 1];
                }
                ret.Add(kvp.Key, daysRanges);
            }

            return ret;
        }


    }
}
