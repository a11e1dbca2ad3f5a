/*
 * Counts how often each distinct value has been set, as a map from value to count, and tracks
 * whether all distinct values have been seen the same number of times. Set raises a count and
 * rechecks that flag; the count properties, GetValue and GetValues read the map. "First" here
 * means the first entry in the dictionary's enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    public class MultiValueContainer<T>
    {
        Dictionary<T, int> m_value = new Dictionary<T, int>();
        /// <summary>
        /// An untouched container reports false, while after Reset it reports true until the next
        /// Set.
        /// </summary>
        bool m_equalNumberOfDifferentValues=false;

        public Dictionary<T, int> Values
        {
            get
            {
                return m_value;
            }
        }

        public bool EqualNumberOfDifferentValues
        {
            get
            {
                return m_equalNumberOfDifferentValues;
            }
            set
            {
                m_equalNumberOfDifferentValues = value;
            }
        }

        public int DifferentValuesCount
        {
            get
            {
                return m_value.Count;
            }
        }

        /// <summary>
        /// -1 when the counts differ, 0 when the flag is set but the map is empty, and otherwise
        /// the shared count taken from the first entry. Example: Set("a") then Set("b") gives 1; a
        /// second Set("a") makes the counts 2 and 1, so it gives -1.
        /// </summary>
        public int EqualValuesCount
        {
            get
            {
                if (!m_equalNumberOfDifferentValues)
                {
                    return -1;
                }
                else
                {
                    if(m_value.Count==0)
                    {
                        return 0;
                    }
                    var key = m_value.ElementAt(0);
                    return key.Value;
                }
            }
        }

        /// <summary>
        /// Sum of all counts, which equals the number of Set calls since the last Reset unless
        /// SetCountForAllValues has changed them.
        /// </summary>
        public int TotalValuesCount
        {
            get
            {
                int cnt = 0;
                foreach(var d in m_value)
                {
                    cnt += d.Value;
                }
                return cnt;
            }
        }

        public void Set(T val)
        {
            int cnt = 0;
            if (m_value.TryGetValue(val, out cnt))
            {
                cnt++;
                m_value[val] = cnt;
            }
            else
            {
                m_value.Add(val, 1);
            }
            CheckEqualNumberOfDifferentValues();
        }

        /// <summary>
        /// Overwrites every count with cnt; the equal-counts flag is not recomputed here.
        /// </summary>
        public void SetCountForAllValues(int cnt)
        {
            for(int i=0; i< m_value.Count; i++)
            {
                var d = m_value.ElementAt(i);
                m_value[d.Key] = cnt;
            }
        }

        /// <summary>
        /// Returns the first key, or default(T) when the map is empty; when only one distinct value
        /// was set, that is the value returned.
        /// </summary>
        public T GetValue()
        {
            if (m_value.Count == 0)
            {
                return default(T);
            }
            var d = m_value.ElementAt(0);
            return d.Key;
        }

        public List<T> GetValues()
        {
            List<T> values = new List<T>();
            foreach(var d in m_value)
            {
                values.Add(d.Key);
            }
            return values;
        }

        public int GetValueCount(T val)
        {
            int cnt = 0;
            if (m_value.TryGetValue(val, out cnt))
            {
                return cnt;
            }
            return 0;   
        }

        public void Reset()
        {
            m_value.Clear();
            m_equalNumberOfDifferentValues = true;
        }

        /// <summary>
        /// Compares every count with the first one; an empty map counts as equal.
        /// </summary>
        void CheckEqualNumberOfDifferentValues()
        {
            int firstValue = -1;
            foreach (var d in m_value)
            {
                if (firstValue < 0)
                {
                    firstValue = d.Value;
                }
                else
                {
                    if (firstValue != d.Value)
                    {
                        m_equalNumberOfDifferentValues = false;
                        return;
                    }
                }
            }
            m_equalNumberOfDifferentValues = true;
        }
    }
}
