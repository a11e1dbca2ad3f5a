/*
 * Builds pipe-separated value maps of "key=value" entries and counts how many times each entry was
 * added, so callers can keep only entries that occurred a given number of times.
 * ValueMapCreatorCollection keeps one ValueMapCreator per tag and merges them, keeping entries
 * found under an expected number of tags, with CountContainer holding the merged counts. Static
 * helpers parse, sort and generate such strings. UtRandom is separate: it draws random integers
 * from a half-open range without repeating any until the range is used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class UtRandom
    {
        /// <summary>
        /// Shared by FirstInt32 and NextInt32; FirstInt32 must run first to set the range, since
        /// with both bounds still 0 NextInt32 only returns 0.
        /// </summary>
        private Random m_rnd;
        private int m_minVal;
        private int m_maxVal;
        /// <summary>
        /// Values already drawn since the last FirstInt32, used as a set (key and value are the
        /// same number).
        /// </summary>
        private System.Collections.Hashtable m_history;

        public UtRandom()
        {
            m_rnd = new Random();
            m_history = new System.Collections.Hashtable();
        }

        /// <summary>
        /// Starts a new sequence. The range includes minVal and excludes maxVal, as with
        /// Random.Next: FirstInt32(1, 4) draws from 1, 2 and 3. Clearing the history first is what
        /// keeps the Add below from finding a duplicate.
        /// </summary>
        public int FirstInt32(int minVal, int maxVal)
        {
            m_history.Clear();
            m_minVal = minVal;
            m_maxVal = maxVal;
            if (m_maxVal-m_minVal <= 0)
            {
                return 0;
            }

            int randomVal = m_rnd.Next(m_minVal, m_maxVal);
            m_history.Add(randomVal, randomVal);

            return randomVal;
        }

        public int NextInt32()
        {

            if (m_maxVal - m_minVal <= 0)
            {
                return 0;
            }

            // The history holds only values within the range, so its size equal to the range width
            // means all were drawn. With FirstInt32(1, 4), after three draws Count is 3 == 4 - 1.
            if (m_history.Count == m_maxVal - m_minVal)
            {
                //all values created, return 0
                return 0;
            }

            // Redraws until it finds an unused value; the number of retries tends to grow as the
            // range fills.
            int randomVal = m_rnd.Next(m_minVal, m_maxVal);

            bool boRetry = true;
            while(boRetry)
            {
                boRetry = false;
                if (m_history.Contains(randomVal))
                {
                    randomVal = m_rnd.Next(m_minVal, m_maxVal);
                    boRetry = true;
                }
                else
                {
                    m_history.Add(randomVal, randomVal);
                }
            }

            return randomVal;
        }
    }

    public class ValueMapCreator
    {
        /// <summary>
        /// Maps each whole "key=value" entry to the number of times it was added; every stored
        /// count is at least 1.
        /// </summary>
        Dictionary<string, int> m_countByValue = new Dictionary<string, int>();

        public Dictionary<string, int> Items
        {
            get { return m_countByValue; }
        }

        /// <summary>
        /// Uses the value as its own key, so Add("5") twice stores "5=5" with count 2.
        /// </summary>
        public void Add(string val)
        {
            string key = val + "=" + val;
            int count;

            if (m_countByValue.TryGetValue(key, out count))
            {
                count += 1;  
                m_countByValue[key] = count;
                return;
            }

            m_countByValue.Add(key, 1);
        }

        /// <summary>
        /// Note the order: the entry is written "key=guiValue", so Add("On", "1") stores "1=On".
        /// </summary>
        public void Add(string guiValue, string key)
        {
            string valueMapEntry = key + "=" + guiValue;
            int count;

            if (m_countByValue.TryGetValue(valueMapEntry, out count))
            {
                count += 1;
                m_countByValue[valueMapEntry] = count;
                return;
            }

            m_countByValue.Add(valueMapEntry, 1);
        }

        /// <summary>
        /// AddRange(3, 10) adds "10=10", "11=11" and "12=12"; a count of 0 or less adds nothing.
        /// </summary>
        public void AddRange(int count, int start)
        {
            for (int i = 0; i < count; i++)
            {
                Add(start.ToString());
                start++;
            }
        }

        /// <summary>
        /// Each dictionary key becomes the entry key and its value the shown text.
        /// </summary>
        public void AddRange(Dictionary<string, string> valmap)
        {
            foreach (KeyValuePair<string, string> item in valmap)
            {
                Add(item.Value, item.Key);
            }
        }

        public enum UIValueType
        {
            Signed
        }

        /// <summary>
        /// All entries, ordered by their key as a signed number: "-1=Off|0=Auto|3=High".
        /// </summary>
        public string Create(UIValueType valueType)
        {
            // Entries whose key does not parse as a long sort as 0; OrderBy is stable, so entries
            // with equal keys keep dictionary order.
            return string.Join("|", m_countByValue.Keys.OrderBy(entry =>
            {
                long key;
                long.TryParse(GetKey(entry), out key);
                return key;
            }));
        }

        /// <summary>
        /// With expectedCount 0 or less every entry is joined; otherwise only entries added exactly
        /// that many times. With "1=1" added twice and "2=2" once, Create(2) gives "1=1".
        /// </summary>
        public string Create(int expectedCount = 0)
        {
            string valueMap = "";
            foreach (KeyValuePair<string, int> item in m_countByValue)
            {
                if (expectedCount <=0 || item.Value == expectedCount)
                {
                    if (valueMap.Length > 0)
                    {
                        valueMap += "|";
                    }
                    valueMap += item.Key;
                }
            }

            return valueMap;
        }

        /// <summary>
        /// CreateAscending(3) gives "1=1|2=2|3=3"; zero or a negative count gives "".
        /// </summary>
        public static string CreateAscending(int count)
        {
            var sb = new StringBuilder();

            for (int i = 1; i <= count; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                sb.Append(i.ToString()).Append('=').Append(i.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// "First" is the first entry in the dictionary's enumeration order, reduced to its key
        /// part.
        /// </summary>
        public string GetFirstKey()
        {
            if (m_countByValue.Count == 0)
            {
                return "";
            }

            foreach (KeyValuePair<string, int> item in m_countByValue)
            {
                return GetKey(item.Key);
            }

            return "";
        }

        /// <summary>
        /// Returns null, not an empty array, when the map is empty. A key stored with two different
        /// values, such as "1=A" and "1=B", appears twice.
        /// </summary>
        public string[] GetKeys()
        {
            if (m_countByValue.Count == 0)
            {
                return null;
            }

            string[] keys = new string[m_countByValue.Count];
            int i = 0;

            foreach (KeyValuePair<string, int> item in m_countByValue)
            {
                keys[i] = GetKey(item.Key);
                i++;
            }

            return keys;
        }

        public List<string> GetKeys(int expectedCount)
        {
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, int> item in m_countByValue)
            {
                if (expectedCount <= 0 || item.Value == expectedCount)
                {
                    // Requires '=' after at least one character, so an entry like "=x" is skipped
                    // here although GetKey would return "" for it.
                    var idx = item.Key.IndexOf("=");
                    if (idx > 0)
                    {
                        keys.Add(item.Key.Substring(0, idx));
                    }
                }
            }

            return keys;
        }

        /// <summary>
        /// Cuts at the first '=': "a=b=c" gives "a"; text without '=' is returned whole.
        /// </summary>
        public static string GetKey(string valueMapItem)
        {
            var idx = valueMapItem.IndexOf("=");
            if (idx < 0)
            {
                return valueMapItem;
            }

            return valueMapItem.Substring(0, idx);
        }

        /// <summary>
        /// Highest add count of any entry, 0 when empty.
        /// </summary>
        public int GetMaxCount()
        {
            int maxCount = 0;
            foreach (KeyValuePair<string, int> item in m_countByValue)
            {
                if (maxCount < item.Value)
                {
                    maxCount = item.Value;
                }
            }

            return maxCount;
        }

        /// <summary>
        /// All entries, whatever their count; 0 when the map is empty.
        /// </summary>
        public int GetItemsCount()
        {
            return m_countByValue.Count;
        }

        /// <summary>
        /// Exact match only; unlike Create, a 0 here does not mean "all" and yields 0, since stored
        /// counts start at 1.
        /// </summary>
        public int GetItemsCount(int expectedCount)
        {
            var itemCount = 0;

            foreach (KeyValuePair<string, int> item in m_countByValue)
            {
                if (item.Value == expectedCount)
                {
                    itemCount++;
                }
            }

            return itemCount;
        }

        public bool KeyExists(string key)
        {
            if (m_countByValue.Count == 0)
            {
                return false;
            }

            foreach (KeyValuePair<string, int> item in m_countByValue)
            {
                // Compares only the key part, with ordinal string equality.
                if (GetKey(item.Key) == key)
                {
                    return true;
                }
            }

            return false;
        }

        public void Clear()
        {
            m_countByValue.Clear();
        }


        /// <summary>
        /// The value must not be null. Splits on '|' and then '='; parts without exactly one '='
        /// (such as "a" or "a=b=c") are dropped, and for a repeated key the first entry wins. An
        /// empty string gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ParseValueMap(string val)
        {
            var listo = new Dictionary<string, string>();

            var items = val.Split("|".ToCharArray());
            foreach (var item in items)
            {
                var tt0 = item.Split("=".ToCharArray());
                if (tt0 != null && tt0.Length == 2 && !listo.ContainsKey(tt0[0]))
                {
                    listo.Add(tt0[0], tt0[1]);
                }
            }

            return listo;
        }

        /// <summary>
        /// Orders entries by their shown value with the default string comparer, reversed when
        /// descending: "1=B|2=A" ascending gives "2=A|1=B".
        /// </summary>
        public static string Sort(string valueMap, bool descending)
        {
            if (string.IsNullOrEmpty(valueMap))
            {
                return "";
            }

            var valueMapValues = ParseValueMap(valueMap);
            SortedList<string, string> sortedList = null;
            if (descending)
            {
                sortedList = new SortedList<string, string>(Comparer<string>.Create((x, y) => y.CompareTo(x)));
            }
            else
            {
                sortedList = new SortedList<string, string>();
            }

            foreach (var item in valueMapValues)
            {
                // The value is the sort key, so of entries sharing a value only the first from
                // ParseValueMap is kept.
                if (!sortedList.ContainsKey(item.Value))
                {
                    sortedList.Add(item.Value, item.Key);
                }
            }

            var sb = new StringBuilder();
            foreach (var item in sortedList)
            {
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.Append(item.Value + "=" + item.Key);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Orders by the integer GuardedConvert.ToInt32 yields for StringTools.GetNumber of each
        /// value, and writes entries back unchanged as "key=value". Entries mapping to the same
        /// integer keep only the first.
        /// </summary>
        public static string SortResolution(string valueMap, bool descending)
        {
            if (string.IsNullOrEmpty(valueMap))
            {
                return "";
            }

            var valueMapValues = ParseValueMap(valueMap);
            SortedList<int, string> sortedList = null;
            if (descending)
            {
                sortedList = new SortedList<int, string>(Comparer<int>.Create((x, y) => y.CompareTo(x)));
            }
            else
            {
                sortedList = new SortedList<int, string>();
            }

            foreach (var item in valueMapValues)
            {
                var val = GuardedConvert.ToInt32(StringTools.GetNumber(item.Value));
                if (!sortedList.ContainsKey(val))
                {
                    sortedList.Add(val, item.Key + "=" + item.Value);
                }
            }

            var sb = new StringBuilder();
            foreach (var item in sortedList)
            {
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.Append(item.Value);
            }

            return sb.ToString();

        }
    }

    public class ValueMapCreatorCollection
    {
        /// <summary>
        /// Tags are dictionary keys, so a tag must not be null.
        /// </summary>
        Dictionary<object, ValueMapCreator> m_valueMapCreatorByTag = new Dictionary<object, ValueMapCreator>();

        /// <summary>
        /// Stores "key=val" in the creator for this tag, creating that creator on first use.
        /// </summary>
        public void Add(string val, string key, object tag)
        {
            ValueMapCreator vmc = null;
            if (!m_valueMapCreatorByTag.TryGetValue(tag, out vmc))
            {
                vmc = new ValueMapCreator();
                m_valueMapCreatorByTag.Add(tag, vmc);
            }

            vmc.Add(val, key);
        }

        /// <summary>
        /// Each creator's Items holds an entry at most once, so TagCount ends as the number of tags
        /// holding that entry. With tags A and B both holding "1=On" and only A holding "2=Off",
        /// Create(2) gives "1=On".
        /// </summary>
        public string Create(int expectedTagCount)
        {
            Dictionary<string, CountContainer> countByValue = new Dictionary<string, CountContainer>();

            CountContainer cc;
            foreach (KeyValuePair<object, ValueMapCreator> item in m_valueMapCreatorByTag)
            {
                foreach (var kvp in item.Value.Items)
                {
                    cc = null;
                    if (!countByValue.TryGetValue(kvp.Key, out cc))
                    {
                        cc = new CountContainer();
                        countByValue.Add(kvp.Key, cc);
                    }
                    // ItemCount sums the add counts across tags, while TagCount grows by one per
                    // tag.
                    cc.ItemCount += kvp.Value;
                    cc.TagCount++;
                }
            }

            string valMap = "";

            foreach (var item in countByValue)
            {
                if (item.Value.TagCount == expectedTagCount)
                {
                    if (valMap.Length > 0)
                    {
                        valMap += "|";
                    }
                    valMap += item.Key;
                }
            }
            
            return valMap;
        }
    }

    /// <summary>
    /// Totals for one merged entry, filled in by ValueMapCreatorCollection.Create.
    /// </summary>
    public class CountContainer
    {
        public int TagCount;
        public int ItemCount;
    }
}
