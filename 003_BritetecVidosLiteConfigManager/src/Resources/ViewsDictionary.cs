using Britetec.VidosLite.ConfigManager.Controls;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Britetec.VidosLite.ConfigManager.Resources
{
  /// <summary>
  /// Dictionary that raises ItemAdded and ItemRemoved. Calls made through a Dictionary or
  /// IDictionary reference bypass these methods, so no events are raised.
  /// </summary>
  public class ViewsDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IObservableViewsDictionary
    where TValue : IConfigView

  {
    // ItemAdded event
    public event ItemAddedDelegate ItemAdded;
    public event ItemRemovedDelegate ItemRemoved;

    // Performe add with event triger
    public void Add(TKey key, TValue value)
    {
      // The event fires only after a successful add, because a duplicate key throws first.
      base.Add(key, value);

      if (this.ItemAdded != null)
      {
        this.ItemAdded(value);
      }
    }

    // Performe Remove with event triger
    public bool Remove(TKey key)
    {
      // ItemRemoved fires before the item is actually removed, and not at all for a missing key.
      if (this.ContainsKey(key))
      {
        if (this.ItemRemoved != null)
        {
          this.ItemRemoved(this[key]);
        }
      }

      return base.Remove(key);
    }


    // Performe add with event triger
    public new void Add(KeyValuePair<TKey, TValue> item)
    {
      Add(item.Key, item.Value);
    }

    // Performe Remove with event triger
    public new bool Remove(KeyValuePair<TKey, TValue> item)
    {
      return Remove(item.Key);
    }

    // Performe Clear with event triger
    public new void Clear()
    {
      // A handler that changes the dictionary during this loop makes the enumerator throw.
      foreach (KeyValuePair<TKey, TValue> item in this)
      {
        if (this.ItemRemoved != null)
        {
          this.ItemRemoved(item.Value);
        }
      }

      base.Clear();
    }
  }
}
