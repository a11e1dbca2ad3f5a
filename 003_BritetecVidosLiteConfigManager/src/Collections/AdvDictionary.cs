/*
 * Wraps a generic dictionary so that Add keeps the first value for a key and lookups report
 * success through a ref flag, plus a linear lookup from value back to key.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class AdvDictionary<TKey, TValue>
    {
        private Dictionary<TKey, TValue> m_dictionary = new Dictionary<TKey, TValue>();

        public int Count { get { return m_dictionary.Count; } }

        /// <summary>
        /// For a key already present, the first value stays and the new one is silently dropped; no
        /// exception is thrown.
        /// </summary>
        public void Add(TKey key, TValue val)
        {
            if (!m_dictionary.ContainsKey(key))
            {
                m_dictionary.Add(key, val);
            }
        }

        /// <summary>
        /// On a miss, succeed becomes false and default(TValue) is returned, such as null or 0.
        /// </summary>
        public TValue GetValue(TKey key, ref bool succeed)
        {
            TValue val = default;
            if (m_dictionary.TryGetValue(key, out val))
            {
                succeed = true;
                return val;
            }
            succeed = false;
            return val;
        }

        /// <summary>
        /// Scans entries in enumeration order and returns the first key whose value Equals val. val
        /// must not be null, since Equals is called on it.
        /// </summary>
        public TKey GetKey(TValue val, ref bool succeed)
        {
            foreach (KeyValuePair<TKey, TValue> kv in m_dictionary)
            {
                if (val.Equals(kv.Value))
                {
                    succeed = true;
                    return kv.Key;
                }
            }
            succeed = false;
            return default;
        }

        public bool ContainsKey(TKey key)
        {
            return m_dictionary.ContainsKey(key);
        }

        public bool ContainsValue(TValue val)
        {
            return m_dictionary.ContainsValue(val);
        }

        public void Clear()
        {
            m_dictionary.Clear();
        }
    }
}
