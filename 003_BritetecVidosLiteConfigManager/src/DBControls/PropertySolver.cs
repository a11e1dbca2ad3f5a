/*
 * Turns filter text into terms and decides whether an object satisfies all of them by reading its
 * properties through reflection. GetExpression splits the text into quoted and space-separated
 * terms, and each term is resolved once to the properties whose names contain it. Evaluate then
 * tries each supported target until one matches every term. A term matches either as a true
 * boolean or numeric property, or by pairing a property term with a term found in that property's
 * value. Terms live in static caches shared by all callers, and their Match flags are reset at the
 * start of each target's evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.ReflectionUtils;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class PropertySolver
    {
        /// <summary>
        /// Built lazily on first use from SupportedTypes.
        /// </summary>
        static ReflectionUtils.ReflectionList reflectionList = null;
        public static ReflectionList ReflectionList
        {
            get
            {
                if (reflectionList == null)
                {
                    reflectionList = ReflectionUtils.Get(SupportedTypes);
                }
                return reflectionList;
            }
        }
        /// <summary>
        /// Shared by GetItemByName, GetExpression and ClearCache. It is keyed by term text as
        /// given, so differently cased terms from GetExpression get separate items, while
        /// GetItemByName uses lowercased keys.
        /// </summary>
        private static Dictionary<string, PropertyItem> CacheByPropertyName = new Dictionary<string, PropertyItem>();

        /// <summary>
        /// Maps the full filter text to its parsed, priority-ordered term list.
        /// </summary>
        private static Dictionary<string, List<PropertyItem>> CacheForExpression = new Dictionary<string, List<PropertyItem>>();

        /// <summary>
        /// Evaluate and ClearCache ignore targets that implement none of these interfaces.
        /// </summary>
        public static Type[] SupportedTypes = new Type[] { typeof(IDeviceAutocompleteFilter), typeof(ITargetNodeAutocompleteFilter), typeof(IIscsiNodeAutocompleteFilter) };

        /// <summary>
        /// Lazily captures the text between a pair of double quotes, so each quoted part is its own
        /// match, and group 1 holds it without the quotes.
        /// </summary>
        static Regex regex = new Regex("\"(.*?)\"");

        public static PropertyItem GetItemByName(string name)
        {
            name = name.ToLower();

            // Only the segment after the last dot is looked up, so device.name becomes name.
            var p = name.Split(".".ToCharArray());
            if (p != null && p.Length > 1)
            {
                name = p.Last();
            }
            PropertyItem property = null;
            // Creates and caches an item only when the name is a known property; unknown names
            // return null and are not cached.
            if (!CacheByPropertyName.TryGetValue(name, out property))
            {
                ReflectionProperty rp = null;
                if (ReflectionList.PropertiesLowerCase.TryGetValue(name, out rp))
                {
                    property = new PropertyItem(name);
                    CacheByPropertyName.Add(name, property);
                }
            }
            return property;
        }

        public static PropertyItem[] GetExpression(string text)
        {
            List<PropertyItem> items;
            if (!CacheForExpression.TryGetValue(text, out items))
            {
                string t = text;
                items = new List<PropertyItem>();
                MatchCollection matches = regex.Matches(text);
                if (matches.Count > 0)
                {
                    bool ok = true;
                    foreach (Match m in matches)
                    {
                        PropertyItem property = null;
                        // Quoted text shorter than two characters adds no term.
                        if (m.Groups[1].Value.Length >= 2)
                        {
                            var txt = m.Groups[1].Value;
                            // ok is overwritten per match, so the last quoted part of two or more
                            // characters decides whether the quoted parts are blanked out below; a
                            // part ending in '.' is not added as a term.
                            ok = txt.Last() != '.';
                            if (ok)
                            {
                                // Cached under the text without quotes. The Quoted flag is set on
                                // that shared item, so it stays set for later lookups of the same
                                // text, quoted or not.
                                if (!CacheByPropertyName.TryGetValue(txt, out property))
                                {
                                    property = new PropertyItem(txt);
                                    CacheByPropertyName.Add(txt, property);
                                }
                                items.Add(property);
                                property.Quoted = true;
                            }
                        }
                    }
                    if(ok)
                    {
                        // Blanks every quoted part so its words are not split again below. When ok
                        // is false, the quotes stay in the text, and the quoted words are split on
                        // spaces with their quote characters attached.
                        t = regex.Replace(t, " ");
                    }
                }
                // For the text "lobby cam" rec, the quoted term lobby cam comes first, then rec
                // from the remaining words; repeated spaces give empty pieces, which are skipped.
                foreach (string s in t.Split(" ".ToCharArray()).Where(s => !String.IsNullOrEmpty(s)))
                {
                    PropertyItem property = null;
                    if (!CacheByPropertyName.TryGetValue(s, out property))
                    {
                        property = new PropertyItem(s);
                        CacheByPropertyName.Add(s, property);
                    }
                    items.Add(property);
                }
                // Stable sort by Priority: terms with a bool property come first, then other
                // property terms, then plain value terms. This order decides which term is tried
                // first as the property side in EvaluateSingle.
                items = items.OrderBy(p => p?.Priority).ToList();
                CacheForExpression.Add(text, items);
            }
            // Returns a new array on each call, but the items in it are the shared cached objects.
            return items.ToArray();
        }

        /// <summary>
        /// Returns true on the first non-null, supported target that satisfies all terms; no
        /// targets, or none supported, give false.
        /// </summary>
        public static bool Evaluate(PropertyItem[] allProperties, params object[] targets)
        {
            foreach (var target in targets)
            {
                if (target != null && SupportedTypes.Any(t => t.IsAssignableFrom(target.GetType())))
                {
                    if (EvaluateSingle(allProperties, target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Marks bool terms whose property is true for the target, or false when the term is
        /// negated. The all-matched test runs only right after a bool term is checked, so a term
        /// list without bool terms never returns true here.
        /// </summary>
        private static bool CheckBoolMatch(PropertyItem[] allProperties, object target)
        {
            foreach (var p in allProperties)
            {
                if (!p.Match && p.HasBoolProperty())
                {
                    if (p.IsAnyBoolMatching(target))
                    {
                        p.Match = true;
                    }
                    if (allProperties.All(x => x.Match))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Tries three ways in order. First, every term is met by its own boolean check. Otherwise
        /// it pairs terms: a term with properties supplies the target's values, and another term
        /// matches if it occurs in one of them. Finally, the boolean check runs again on top of
        /// those pairs.
        /// </summary>
        private static bool EvaluateSingle(PropertyItem[] allProperties, object target)
        {
            if (target == null)
            {
                return false;
            }
            foreach (var p in allProperties)
            {
                p.Match = false;
            }
            if (CheckBoolMatch(allProperties, target))
            {
                return true;
            }
            // Clears flags left by the first boolean pass so that only pairing and the final
            // boolean pass count.
            foreach (var p in allProperties)
            {
                p.Match = false;
            }
            foreach (var p in allProperties)
            {
                // A term already marked as the value side of an earlier pair is not used as a
                // property side.
                if (!p.Match && p.HasProperty())
                {
                    bool found = false;
                    // Example: with terms name and lobby, where name resolves to a Name property,
                    // a target whose Name is Lobby Cam yields Lobby Cam, which contains lobby, so
                    // both terms are marked.
                    foreach (var v in p.GetValues(target))
                    {
                        foreach (var p2 in allProperties)
                        {
                            if (p2 != p)
                            {
                                var match = false;
                                // A term whose text still carries its quotes must equal the value,
                                // ignoring case; any other term only needs to occur in it.
                                if (p2.Text.StartsWith("\"") && p2.Text.EndsWith("\"") && p2.Text.Length > 2)
                                {
                                    var tt = p2.Text.Substring(1, p2.Text.Length - 2);
                                    match = String.Compare(v, tt, StringComparison.InvariantCultureIgnoreCase) == 0;
                                }
                                else
                                {
                                    match = v.IndexOf(p2.Text, StringComparison.InvariantCultureIgnoreCase) >= 0;
                                }
                                if (match)
                                {
                                    p.Match = true;
                                    p2.Match = true;
                                    if (allProperties.All(x => x.Match))
                                    {
                                        return true;
                                    }
                                    found = true;
                                    // Only the first matching partner per value counts, and found
                                    // then stops reading further values for this term.
                                    break;
                                }
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
            // With an empty term array this All is true, so an empty expression matches every
            // target that reaches this point.
            if (allProperties.All(p => p.Match))
            {
                return true;
            }
            // Flags from pairing are kept, so boolean terms can complete a set that pairing left
            // partly matched.
            return CheckBoolMatch(allProperties, target);
        }

        /// <summary>
        /// Every item from GetExpression or GetItemByName is also in CacheByPropertyName, so
        /// walking its values reaches all terms' per-target property caches.
        /// </summary>
        public static void ClearCache(params object[] targets)
        {

            foreach (var target in targets)
            {
                if (target != null && SupportedTypes.Any(t => t.IsAssignableFrom(target.GetType())))
                {
                    foreach (var item in CacheByPropertyName.Values)
                    {
                        item.ClearCache(target);
                    }
                }
            }
        }
        /// <summary>
        /// One filter term: its text, the reflected properties its text names, and the Match flag
        /// used during one evaluation.
        /// </summary>
        public class PropertyItem
        {
            enum BoolState
            {
                unknown = -1,
                isFalse= 0,
                isTrue = 1,
            }
            
            /// <summary>
            /// 0 for a term naming a bool property, 1 for any other property and 2 for a plain
            /// value; GetExpression orders terms by it.
            /// </summary>
            public int Priority { get {
                    if(HasBoolProperty())
                    {
                        return 0;
                    }
                    if(HasProperty())
                    {
                        return 1;
                    }
                    return 2;
                } }

            public string Text;

            /// <summary>
            /// Left null rather than empty when no property name contains the term, so HasProperty
            /// is just a null check.
            /// </summary>
            List<ReflectionProperty> m_properties;
            
            /// <summary>
            /// Tri-state cache for HasBoolProperty, computed on the first call.
            /// </summary>
            BoolState m_hasBool = BoolState.unknown;
            /// <summary>
            /// Set during one target's evaluation and reset by EvaluateSingle before the next one.
            /// </summary>
            public bool Match;

            private bool m_negateBoolValue = false;

            internal bool IsIpRange;
            internal uint IpRangeStart;
            internal uint IpRangeEND;
            internal bool Quoted;

            public PropertyItem(string text)
            {
                Text = text;
                IPAddress start;
                IPAddress end;
                IsIpRange = OnvifDiscoveryUnicast.TryGetIpRange(text, out start, out end);

                if (IsIpRange)
                {
                    // The bytes are reversed before BitConverter, so on a little-endian host the
                    // result is the address read as a big-endian number.
                    IpRangeStart = BitConverter.ToUInt32(start.GetAddressBytes().Reverse().ToArray(), 0);
                    IpRangeEND = BitConverter.ToUInt32(end.GetAddressBytes().Reverse().ToArray(), 0);
                }
                var textToSearch = text; 
                // A leading '!' negates the boolean test and is dropped before the name search; a
                // lone '!' is kept as it is.
                if (textToSearch.Length > 1 && textToSearch[0] == '!')
                {
                    m_negateBoolValue = true;
                    textToSearch = textToSearch.Substring(1);
                }
                var len = textToSearch.Length;
                // Terms shorter than two characters resolve to no property.
                if (len >= 2)
                {
                    foreach (var k in ReflectionList.Properties)
                    {
                        var index = k.Key.IndexOf(textToSearch, StringComparison.InvariantCultureIgnoreCase);

                        // A dotted term matches properties whose full name ends with it, ignoring
                        // case. Otherwise, or when that fails, any key containing the term
                        // matches, ignoring case.
                        if(textToSearch.Contains(".") && k.Value.FullName.EndsWith(textToSearch, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (m_properties == null)
                            {
                                m_properties = new List<ReflectionProperty>();
                            }
                            m_properties.Add(k.Value);
                        }
                        else if (((len == 2 && index == 0) || index >= 0))
                        {
                            if (m_properties == null)
                            {
                                m_properties = new List<ReflectionProperty>();
                            }
                            m_properties.Add(k.Value);
                        }
                    }
                    if (m_properties != null)
                    {
                        // Orders properties by where the term first occurs in each property's
                        // Name, so for the term me, Name (index 2) comes before HostName (index
                        // 6). This IndexOf is case-sensitive and gives -1 when only the case
                        // differs, and -1 sorts first.
                        m_properties = m_properties.OrderBy(p => p.Name.IndexOf(textToSearch)).ToList();
                    }
                }
            }

            public IEnumerable<string> GetValues(object target)
            {
                if(m_properties == null)
                {
                    yield break;
                }
                // Only properties that apply to the target's type are read, and null values are
                // skipped.
                var v  = from p in m_properties where p.IsAssignableFrom(target) select p;
                foreach (var item in v)
                {
                    var x = item.GetValue(target);
                    if (x != null)
                    {
                        var val = x.ToString();
                        yield return val;
                        // Each value also yields spelling variants, so Front Door produces Front
                        // Door, Front.Door, Front_Door and FrontDoor.
                        if (val.Contains("_"))
                        {
                            yield return val.Replace('_', '.');
                            yield return val.Replace("_", "");
                        }
                        if (val.Contains(" "))
                        {
                            yield return val.Replace(' ', '.');
                            yield return val.Replace(' ', '_');
                            yield return val.Replace(" ", "");
                        }
                    }
                }

            }

            public bool HasProperty()
            {
                return m_properties != null;
            }


            public bool HasBoolProperty()
            {
                if (m_hasBool == BoolState.unknown)
                {
                    m_hasBool = BoolState.isFalse;
                    if (m_properties != null)
                    {
                        if (m_properties.Any(x => x.IsBool))
                        {
                            m_hasBool = BoolState.isTrue;
                        }
                    }
                }

                return m_hasBool == BoolState.isTrue;

            }
            public bool IsAnyBoolMatching(object target)
            {
                if(m_properties == null)
                {
                    return false;
                }
                foreach (var item in m_properties)
                {
                    if (item.IsAssignableFrom(target))
                    {
                        bool? v = null;
                        if (item.IsBool)
                        {
                            // A bool property gives its value, and a numeric one counts as true
                            // when it is not zero; other kinds give no answer and are skipped.
                            v = item.GetValue(target) as bool?;
                        }
                        else if (item.IsNumeric)
                        {
                            v = Convert.ToInt64(item.GetValue(target)) != 0;
                        }
                        if (v != null)
                        {
                            // With '!', a false value or a zero counts as a match.
                            if ((m_negateBoolValue) ? !v.Value : v.Value)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Passes the clear on to every resolved property for that target.
            /// </summary>
            internal void ClearCache(object target)
            {
                if(m_properties == null)
                {
                    return;
                }
                foreach (var item in m_properties)
                {
                    item.ClearCache(target);
                }
            }
        }
    }
}
