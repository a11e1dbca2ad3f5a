using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    /// <summary>
    /// IComparer for sorted lists that hold several entries with the same key: equal keys compare
    /// as greater, so a later one is put behind the earlier ones instead of being refused.
    /// </summary>
    /// <typeparam name="T">Type of the key.</typeparam>
    public class SameKeyComparer<T> : IComparer<T>
    {
        public int Compare(T x, T y)
        {
            int result = Comparer<T>.Default.Compare(x, y);
            return result == 0 ? 1 : result;
        }
    }
}
