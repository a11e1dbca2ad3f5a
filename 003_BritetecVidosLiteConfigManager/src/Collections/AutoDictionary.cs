/*
 * Dictionary keyed by string whose indexer returns the stored T for a key, first creating, adding
 * and returning a new T when the key is missing, so reads never throw KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    class AutoDictionary<T> : Dictionary<string, T> where T : class, new()
    {
        public new T this[string i]
        {
            get
            {
                if (!TryGetValue(i, out var value))
                {
                    value = new T();
                    Add(i, value);
                }

                return value;
            }
        }
    }
}
