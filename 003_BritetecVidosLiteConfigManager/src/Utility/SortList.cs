using System.Collections;
using System.Collections.Generic;


namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    ///A key/value collection class that sorts itself as each item is added using the IComparer Method
    /// </summary>
    public class CMSortedList
    {
        /// <summary>
        /// Items stay in ascending key order as defined by the comparer given to the constructor.
        /// </summary>
        private List<CMSortedListItem> m_items = new();
        public List<CMSortedListItem> Items { get { return m_items; } }

        private IComparer m_comparer;

        /// <summary>
        /// The constructor takes in an IComparer object that will be used with the Add() method.
        /// </summary>
        /// <param name="comparer">The IComparer object is an interface used by many .NET classes
        /// for implementing custom object comparisons.</param>
        public CMSortedList(IComparer comparer)
        {
            m_comparer = comparer;
        }


        /// <summary>
        /// Adding an item inserts it at its sorted position, or at the end of the list.
        /// </summary>
        /// <param name="key">The key to sort on</param>
        /// <param name="value">The value data to store with the key</param>
        public void Add(object key, object value)
        {
            // Null keys are silently dropped and never stored.
            if (key == null)
                return;

            // The value -1 means no insert position has been found yet.
            int insertIndex = -1;
            for (int i = 0; i < m_items.Count; i++)
            {
                // The comparer result is reduced to its sign, so any negative value is handled
                // as -1 and any positive value as 1.
                switch (System.Math.Sign(m_comparer.Compare(m_items[i].Key, key)))
                {
                    case 0:
                        // An equal key goes directly after the first equal item met.
                        insertIndex = i + 1;
                        break;
                    case 1:
                        // The existing key sorts after the new one, so the new item takes its
                        // place.
                        insertIndex = i;
                        break;
                    case -1:
                        continue;
                }
                if (insertIndex >= 0)
                {
                    m_items.Insert(insertIndex, new CMSortedListItem(key, value));
                    break;
                }
            }
            // No existing key sorted after or equal to the new one, so it belongs at the end. This
            // also covers an empty list.
            if (insertIndex < 0)
                m_items.Add(new CMSortedListItem(key, value));
        }
    }


    /// <summary>
    /// This is the object stored into our CMSortedList.
    /// It makes sure our key and value pairs are linked together the same way Key/Value collection classes do.
    /// </summary>
    public class CMSortedListItem
    {
        private object m_key;
        private object m_value;

        public object Key { get { return m_key; } }
        public object Value { get { return m_value; } }

        public CMSortedListItem(object key, object value)
        {
            m_key = key;
            m_value = value;
        }
    }

}
