using System;
using System.Collections;

namespace Ixdalin.VideoSDK.Timeline
{
	/// <summary>
	/// Implements a collection of ITmTrack objects. This collection is used by the <see cref="Timeline"/> component.
	/// </summary>
	public class TLTrackCollection : ITLTrackCollection
	{

		/// <summary>
		/// Constructor.
		/// </summary>
		public TLTrackCollection()
		{
            // No locking in this collection; callers coordinate access between threads themselves.
            list = new ArrayList();
		}

		private ArrayList list;
		/// <summary>
		/// Returns the timetrack with the given index. 
		/// </summary>
		public ITLTrack this[int index]
		{
			get
			{
				// Returns the ITLTrack stored in the slot.
				return (ITLTrack)list[index];
			}
			set 
			{
				list[index] = value;
			}
		}
		
		/// <summary>
		/// Adds the given timetrack to the collection. 
		/// </summary>
		public void Add(ITLTrack track)
		{
			list.Add(track);
		}

		/// <summary>
		/// Removes the given timetrack from the collection. 
		/// </summary>
		public void Remove(ITLTrack track)
		{
			list.Remove(track);
		}

		/// <summary>
		/// Removes the timetrack with the given index from the collection. 
		/// </summary>
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		/// <summary>
		/// Returns the index of the giben timetrack.
		/// </summary>
		/// <param name="track">A <see cref="TLTrack"/> object.</param>
		/// <returns>Returns the index or -1 if the object is not conatined in the collection.</returns>
		public int IndexOf(ITLTrack track)
		{
			return list.IndexOf(track);
		}
		
		/// <summary>
		/// Checks wether this collection is thread safe.
		/// </summary>
		public bool IsSynchronized
		{
			get
			{ 
				// Returns whatever the inner ArrayList reports; a plain ArrayList reports false.
				return list.IsSynchronized;
			}
		}

		/// <summary>
		/// Returns the number of tracks conatined in the collection. 
		/// </summary>
		public int Count
		{
			get 
			{
				return list.Count;
			}
		}
		
		public void CopyTo(Array array, int index)
		{
			// Every element must be an ITLTrack, or the foreach cast throws.
			foreach (ITLTrack tmpTrack in list)
			{
				array.SetValue (tmpTrack, index);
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
