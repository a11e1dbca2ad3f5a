/*
 * Wraps an ArrayList as an ICollection of TLItem objects, with internal add, remove and index
 * access and public count and enumeration; it takes no locks of its own.
 */
using System;
using System.Collections;

namespace Ixdalin.VideoSDK.Timeline
{
	public class TLItemCollection : ICollection
	{
		internal TLItemCollection()
		{
			list = new ArrayList();
		}

		private ArrayList list;
		internal TLItem this[int index]
		{
			get
			{
				// The as cast yields null for a stored object that is not a TLItem.
				return list[index] as TLItem;
			}
			set 
			{
				list[index] = value;
			}
		}
		

		internal void Add(TLItem item)
		{
			list.Add(item);
		}

		internal void Remove(TLItem item)
		{
			list.Remove(item);
		}

		internal void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		internal int IndexOf(TLItem item)
		{
			return list.IndexOf(item);
		}
		
		public bool IsSynchronized
		{
			get
			{ 
				return list.IsSynchronized;
			}
		}

		public int Count
		{
			get 
			{
				return list.Count;
			}
		}
		
		public void CopyTo(Array array, int index)
		{
			// The foreach casts each element to TLItem, so a stored object of another type throws
			// here.
			foreach (TLItem tmpItem in list)
			{
				array.SetValue (tmpItem, index);
				index++;
			}
		}

		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
