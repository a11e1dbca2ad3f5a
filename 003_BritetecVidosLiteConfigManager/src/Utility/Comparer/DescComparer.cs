using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    /// <summary>
    /// IComparer implementation for sorting a list in descending order.
    /// </summary>
    /// <typeparam name="T">Type of object to compare.</typeparam>
    public class DescComparer<T> : IComparer<T> 
    {
        public int Compare(T x, T y)
        {
            // Swapping the arguments reverses the default order, so null and equal values still
            // follow the default comparer's rules.
            return Comparer<T>.Default.Compare(y, x);
        }
    }
}
