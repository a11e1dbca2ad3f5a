using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// A sorted list of integers
    /// </summary>
    public class CMSortedIntList
    {
        public SortedSet<int> SortedList = new();

        /// <summary>
        /// Get the first free item from the list
        /// </summary>
        /// <returns>Zero based integer value</returns>
        public int GetFirstFreeItem()
        {
            // An empty set has every value free, so the first free one is zero.
            if (SortedList.Count == 0) {
                return 0;
            }

            // The set iterates in ascending order without duplicates, so while there is no gap the
            // n-th item equals n. The first item greater than its position marks a hole. For {0,
            // 1, 3} this gives 2, and for {0, 1, 2} it gives 3.
            int index = 0;

            //Look for free holes in the list
            foreach (int i in SortedList)
            {
                if (index < i)
                {
                    return index;
                }
                index++;
            }

            // No hole was found, so the next value after the last item is returned.
            return index;
        }
    }

}
