/*
 * Keeps timeline marks in an ArrayList guarded by locks on that list, and raises DataChanged after
 * changes. The methods that change the list only enable a 20 ms WinForms timer, and only when the
 * event has subscribers. The timer tick disables the timer and raises DataChanged once, so a burst
 * of changes gives one notification from the message loop. SortByStart and SortByEnd order the
 * marks by their offset start or end.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Ixdalin.VideoSDK.Timeline
{
	public class TLMarkCollection : IMarkCollection
	{ 
        private Timer m_DataChangedTimer;
        private bool is_disposed;

        public delegate void DataChangedEvent();
        public event DataChangedEvent DataChanged;
	
		public TLMarkCollection()
		{
			list = new ArrayList();
            m_DataChangedTimer = new Timer();
            // 20 ms is the window in which several changes merge into one DataChanged.
            m_DataChangedTimer.Interval = 20;
            m_DataChangedTimer.Enabled = false;
            m_DataChangedTimer.Tick += new EventHandler(m_DataChangedTimer_Elapsed);
        }
        ~TLMarkCollection()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!is_disposed)
            {
                m_DataChangedTimer.Tick -= new EventHandler(m_DataChangedTimer_Elapsed);
                // Disposes every mark and empties the list; the foreach needs every element to be
                // a TLMark.
                foreach (TLMark tmpMarks in list) { tmpMarks.Dispose(); }
                list.Clear();
                is_disposed = true;
            } 
        }

        private ArrayList list = new ArrayList();
		public IMark this[int index]
		{
			get
			{
				if (list == null) return null;
				TLMark _mark = null;
				lock (list)
				{
					_mark = list[index] as TLMark;
				}
				return _mark;
			}
			set 
			{
				if (list == null) return;
				lock (list)
				{
					list[index] = value;

					// The timer is enabled only when someone listens, so with no subscribers a
					// change raises nothing later.
					if (DataChanged != null) m_DataChangedTimer.Enabled = true;
				}
			}
		}
		

		public void Add(IMark mark)
		{
			lock (list)
			{
				list.Add(mark);

                if (DataChanged != null) m_DataChangedTimer.Enabled = true;
            }
		}

		public void Remove(IMark mark)
		{
			lock (list)
			{
				list.Remove(mark);
            }

            if (DataChanged != null) m_DataChangedTimer.Enabled = true;
        }

        /// <summary>
        /// Keeps a mark only if its type is not fully within types: with types = MotionRecording |
        /// Audio, a MotionRecording mark is removed and a NormalRecording mark stays.
        /// </summary>
        public void Remove(MarkTypes types)
        {
            lock (list)
            {
                ArrayList keep = new ArrayList();
                for (int i = 0; i < list.Count; i++)
                {
                    if (((list[i] as IMark).Type & types) != (list[i] as IMark).Type)
                        keep.Add(list[i]);
                }
                list.Clear();
                list.AddRange(keep);
            }

            if (DataChanged != null) m_DataChangedTimer.Enabled = true;
        }

		public void RemoveAt(int index)
		{
			lock (list)
			{
				list.RemoveAt(index);
			}

            if (DataChanged != null) m_DataChangedTimer.Enabled = true;
        }

		public int IndexOf(IMark mark)
		{
			lock (list)
			{
				return list.IndexOf(mark);
			}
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
				lock (list)
				{
					return list.Count;
				}
			}
		}
		
		public void CopyTo(Array array, int index)
		{
			lock (list)
			{
				foreach (TLMark tmpMark in list)
				{
					array.SetValue (tmpMark, index);
					index++;
				}
			}

            if (DataChanged != null) m_DataChangedTimer.Enabled = true;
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
			// Returns the list's own enumerator without the lock; an ArrayList enumerator throws
			// if the list changes during enumeration.
			return list.GetEnumerator();
		}

        private void m_DataChangedTimer_Elapsed(object sender, System.EventArgs e)
        {
            // Disabling first makes each burst of changes yield a single DataChanged.
            m_DataChangedTimer.Enabled = false;
            if (DataChanged != null) DataChanged();
        }

        public void SortByStart()
        {
            lock (list)
            {
                // ArrayList.Sort is not stable, so marks with equal starts may swap places;
                // sorting raises no DataChanged.
                list.Sort(new CompareStart());
            }
        }

        public void SortByEnd()
        {
            lock (list)
            {
                list.Sort(new CompareEnd());
            }
        }

        /// <summary>
        /// Casts both items to TLMark and compares offset values, so a motion mark sorts by its
        /// widened start.
        /// </summary>
        private class CompareStart : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                if ((x as TLMark).StartUTCMsec2000Offset < (y as TLMark).StartUTCMsec2000Offset)
                    return (-1);
                if ((x as TLMark).StartUTCMsec2000Offset > (y as TLMark).StartUTCMsec2000Offset)
                    return (1);

                return (0);
            }

        }

        private class CompareEnd : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                if ((x as TLMark).EndUTCMsec2000Offset < (y as TLMark).EndUTCMsec2000Offset)
                    return (-1);
                if ((x as TLMark).EndUTCMsec2000Offset > (y as TLMark).EndUTCMsec2000Offset)
                    return (1);
                
                return (0);
            }

        }
    }
}
