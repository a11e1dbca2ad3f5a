using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    /// <summary>
    /// Convert n keys to a unique id
    /// </summary>
	public class NKeysToIdMap
	{
        /// <summary>
        /// Keys are the two values joined by '|', mapped to IDs assigned in order of first request.
        /// </summary>
        System.Collections.Generic.Dictionary<string, uint> m_map = new Dictionary<string, uint>();
        uint m_id;
        

        /// <summary>
        /// Return an ID based on two arguments.
        /// </summary>
        /// <param name="runtimeID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public uint Get(uint runtimeID, uint type)
        {
            // The same pair always returns the same ID until Clear is called.
            string curKey = string.Format("{0}|{1}", runtimeID, type);

            if (m_map.ContainsKey(curKey))
                return m_map[curKey];

            // IDs start at 1, so 0 never names a stored key and CheckGet can return it for "not
            // found".
            m_id++;
            m_map.Add(curKey, m_id);
            return m_id;
        }

        /// <summary>
        /// Return and ID, but not create it if it doesn't exist
        /// </summary>
        /// <param name="k1"></param>
        /// <param name="k2"></param>
        /// <param name="ok"></param>
        /// <returns></returns>
        public uint CheckGet(object k1, object k2, ref bool ok)
        {
            if (k1 == null || k2 == null)
            {
                ok = false;
                return 0;
            }

            // Key text must match the Get format, for example 5 and 3 give '5|3'.
            string curKey = k1.ToString() + "|" + k2.ToString();

            if (m_map.ContainsKey(curKey))
            {
                ok = true;
                return m_map[curKey];
            }

            ok = false;
            return 0;
        }

        /// <summary>
        /// Reset all ids to 0;
        /// </summary>
        public void Clear()
        {
            // After Clear, numbering restarts at 1, so earlier IDs can be handed out again for
            // other keys.
            m_id = 0;
            m_map.Clear();
        }
	}
}
