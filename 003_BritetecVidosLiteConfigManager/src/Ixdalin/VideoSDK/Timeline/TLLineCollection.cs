using System;

namespace Ixdalin.VideoSDK.Timeline
{
	using System.Collections;

	/// <summary>
	/// Implements a list of ILine objects.
	/// </summary>
	public class TLLineCollection : ILineCollection, ICollection, IEnumerable
	{
		/// <summary>
		/// The action that is performed on the collection.
		/// </summary>
		public enum Action
		{
			Add,
			Remove
		}

		private ArrayList list;

		/// <summary>
		/// Constructs a new (empty) line collection.
		/// </summary>
		public TLLineCollection()
		{
			list = new ArrayList();
		}

		/// <summary>
		/// Constructs a new line collection with one initial member.
		/// </summary>
		/// <param name="line">The initial member.</param>
		public TLLineCollection(ILine line)
		{
			list = new ArrayList();
			Add(line);
		}

		/// <summary>
		/// Indicates that the collection has changed.
		/// </summary>
		public event CollectionChangedEvent CollectionChanged;
		
		/// <summary>
		/// Event delegate for the CollectionChanged event.
		/// </summary>
		/// <param name="action">The performed manipulation on the collection.</param>
		/// <param name="line">The item being involved in the manipulation.</param>
		public delegate void CollectionChangedEvent(Action action, ILine line);

		/// <summary>
		/// Gets or sets an item in the line collection.
		/// </summary>
		public ILine this[int index] 
		{ 
			get
			{ 
				// The getter uses "as TLLine", so any other ILine implementation stored here reads
				// back as null.
				return list[index] as TLLine; 
			}
			set
			{ 
				// The setter replaces an item without raising CollectionChanged, so listeners are
				// not told about the old or new line.
				list[index] = value; 
			}
		} 

		/// <summary>
		/// Adds an item to the line collection.
		/// </summary>
		/// <param name="line">The item to add.</param>
		public void Add(ILine line)
		{
			list.Add(line);
			if (CollectionChanged != null)  CollectionChanged(Action.Add, line);
		}

		/// <summary>
		/// Removes an item from the line collection.
		/// </summary>
		/// <param name="line">The item to remove.</param>
		public void Remove(ILine line)
		{
			// If the line is not in the list, Remove does nothing, but the Remove notification is
			// still raised.
			list.Remove(line);
			if (CollectionChanged != null)  CollectionChanged(Action.Remove, line);
		}

		/// <summary>
		/// Clears the collection of lines.
		/// </summary>
		public void Clear()
		{
			// Removal is reported for every line before the list is emptied, so handlers still see
			// the old contents while they run.
			foreach (ILine line in list)
			{
				if (CollectionChanged != null)  CollectionChanged(Action.Remove, line);
			}

			list.Clear();
		}

		/// <summary>
		/// Removes an item at a specific position from the line collection.
		/// </summary>
		/// <param name="index">Position indicator for the wanted item.</param>
		public void RemoveAt(int index)
		{
			// The line is read before removal so it can be passed to listeners. An index out of
			// range throws before anything changes.
			ILine line = list[index] as ILine;
			list.RemoveAt(index);
			if (CollectionChanged != null)  CollectionChanged(Action.Remove, line);
		}

		/// <summary>
		/// Gets the index of a specific line.
		/// </summary>
		/// <param name="line">The line to search in the collection.</param>
		/// <returns>Returns the position in the line collection if the specfied line is member of the collection, otherwise -1.</returns>
		public int IndexOf(ILine line)
		{
			return list.IndexOf(line);
		}
		
		/// <summary>
		/// Gets a value indicating whether access to the ICollection is synchronized (thread-safe).
		/// </summary>
		public bool IsSynchronized
		{
			get
			{ 
				return list.IsSynchronized;
			}
		}

		/// <summary>
		/// Gets the number of items in the line collection.
		/// </summary>
		public int Count
		{
			get
			{	
				return list.Count;
			}
		}
		
		/// <summary>
		/// Copies the entire ICollection to a compatible one-dimensional Array starting at a particular index.
		/// </summary>
		/// <param name="array">The destination array for the items.</param>
		/// <param name="index">The index to start.</param>
		public void CopyTo(Array array, int index)
		{
			// Every element must be a TLLine, or the cast throws. No bounds check is done before
			// copying, so Array.SetValue throws once index passes the array's end.
			foreach(TLLine line in list)
			{
				array.SetValue(line, index);
				index++;
			}
		}

		/// <summary>
		/// Gets an object to synchronize access to the CollectionBase.
		/// </summary>
		public object SyncRoot
		{
			get
			{	
				return list.SyncRoot;
			}
		}

		/// <summary>
		/// Gets the enumerator of the collection.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
