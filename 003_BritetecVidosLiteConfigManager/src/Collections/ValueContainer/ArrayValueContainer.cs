using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Array value container.
    /// </summary>
    public class ArrayValueContainer<T>
    {
        #region Variables and Properties

        /// <summary>
        /// List of values
        /// </summary>
        private Dictionary<T, int> m_items = new Dictionary<T, int>();
        /// <summary>
        /// Maps each distinct item to the number of times it was added.
        /// </summary>
        public Dictionary<T, int> Items
        {
            get { return m_items; }
        }

        #endregion Variables and Properties

        /// <summary>
        /// Add a new item
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            // The first add stores 1; each later add increments the count.
            if (!m_items.TryGetValue(item, out var count))
            {
                m_items.Add(item, 1);
                return;
            }

            m_items[item] = count + 1;
        }

        /// <summary>
        /// Return the occurancies for a item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int GetItemCount(T item)
        {
            // Items never added report 0.
            if (m_items.TryGetValue(item, out var count))
                return count;

            return 0;
        }

    }
}
