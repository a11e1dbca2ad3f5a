/*
 * Builds three static lookups from TimeZoneInformation.EnumZones and picks the best zone for a
 * POSIX time zone string. Init must run first; until then every lookup is empty and GetTimeZone
 * returns null. GetTimeZone tries an exact normalized match including the name, then a unique
 * match without the name, then scores the zones that share the string's bias.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class TimeZoneInformationCollection
    {
        /// <summary>
        /// Keyed by PosixIdentifierInclName, holding one zone per key; the first zone enumerated
        /// for a key wins.
        /// </summary>
        public static Dictionary<string, TimeZoneInformation> TimeZoneInformationByIdentifierInclName = new Dictionary<string, TimeZoneInformation>();

        /// <summary>
        /// Zones grouped by identifier without the name, so several zones can share one key.
        /// </summary>
        public static Dictionary<string, List<TimeZoneInformation>> TimeZoneInformationByIdentifier = new Dictionary<string, List<TimeZoneInformation>>();
        public static Dictionary<int, List<TimeZoneInformation>> TimeZoneInformationByBias = new Dictionary<int, List<TimeZoneInformation>>();

        /// <summary>
        /// Initialize collections
        /// </summary>
        public static void Init()
        {
            // Calling Init again adds nothing, because every zone's key is already present and its
            // body is skipped.
            foreach (var tz in TimeZoneInformation.EnumZones())
            {
                if (!TimeZoneInformationByIdentifierInclName.ContainsKey(tz.PosixIdentifierInclName))
                {
                    TimeZoneInformationByIdentifierInclName.Add(tz.PosixIdentifierInclName, tz);

                    List<TimeZoneInformation> items = null;
                    if (!TimeZoneInformationByIdentifier.TryGetValue(tz.PosixIdentifier, out items))
                    {
                        items = new List<TimeZoneInformation>();
                        TimeZoneInformationByIdentifier.Add(tz.PosixIdentifier, items);
                    }

                    if (items != null) items.Add(tz);

                    // Keys use the bias as TimeZoneInformation gives it; GetTimeZone looks them up
                    // with the parsed POSIX bias negated.
                    var bias = tz.Bias;
                    if (!TimeZoneInformationByBias.ContainsKey(bias))
                    {
                        TimeZoneInformationByBias[bias] = new List<TimeZoneInformation>();
                    }
                    TimeZoneInformationByBias[bias].Add(tz);
                }
            }
        }

        /// <summary>
        /// Returns closest (best match) TimeZoneInformation for given PosixTimeZone
        /// </summary>
        /// <param name="posixTimeZone">PosixTimeZone to test</param>
        /// <returns>Found TimeZoneInformation item or otherwise null</returns>
        public static TimeZoneInformation GetTimeZone(string posixTimeZone)
        {
            // An empty string returns null before any parsing.
            if(posixTimeZone.Length == 0) return null;

            TimeZoneInformation tz = null;
            var posix = new PosixTimeZone(posixTimeZone);
            var identifier = posix.Normalized;

            if (TimeZoneInformationByIdentifierInclName.TryGetValue(identifier, out tz))
                return tz;

            List<TimeZoneInformation> list = null;
            // An identifier shared by two or more zones is ambiguous, so it falls through to the
            // bias search.
            if (TimeZoneInformationByIdentifier.TryGetValue(identifier, out list) && list != null && list.Count == 1)
            {
                return list[0];
            }

            // Search by bias and date parts with best match
            if (TimeZoneInformationByBias.TryGetValue(-posix.Bias, out list))
            {
                // If no candidate scores above zero, the first zone of the bias group is returned.
                var matchingChars = 0;
                var found = list[0];
                foreach (var info in list)
                {
                    var parts = info.PosixIdentifier.Split(',');
                    // Only identifiers with exactly a start rule and an end rule after the first
                    // comma are scored.
                    if (parts.Length != 3) continue;
                    var same = PosixTimeZone.SameCharacters(identifier, PosixTimeZone.NormalizeChangeDate(parts[1])) +
                        PosixTimeZone.SameCharacters(posix.End, PosixTimeZone.NormalizeChangeDate(parts[2]));
                    // Strictly greater, so on a tie the earlier zone in the list is kept.
                    if (same > matchingChars)
                    {
                        found = info;
                        matchingChars = same;
                    }
                }

                return found;
            }

            // Not found
            return null;
        }
    }
}
