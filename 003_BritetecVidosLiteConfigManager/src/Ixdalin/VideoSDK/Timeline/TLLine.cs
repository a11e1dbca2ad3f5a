using System;

namespace Ixdalin.VideoSDK.Timeline
{
	using System;

	/// <summary>
	/// Implementation of the ILine interface.
	/// </summary>
	public class TLLine : ILine, IDisposable
	{
		private string name;
		private ITLTrackCollection tracks;
		private IMarkCollection marks;
		private IMarkCollection selectedSlices; 

		bool m_isDisposed;

		public delegate void MarkDataChangedEvent();
		/// <summary>
		/// This event is static, so a change in any line's marks notifies every subscriber, and the
		/// sender line is not passed.
		/// </summary>
		public static event MarkDataChangedEvent MarkDataChanged;
		
		/// <summary>
		/// marks must be a TLMarkCollection. With any other IMarkCollection the cast gives null and
		/// the subscription throws NullReferenceException.
		/// </summary>
		public TLLine(string deviceName, ITLTrackCollection tracks, IMarkCollection marks)
		{
			this.name = deviceName;
			this.tracks = tracks;
			this.marks = marks;
			selectedSlices = new TLMarkCollection();

			(this.marks as TLMarkCollection).DataChanged +=new TLMarkCollection.DataChangedEvent(TLLine_DataChanged);

		}

		public TLLine(string deviceName, ITLTrackCollection tracks)
		{
			this.name = deviceName;
			this.tracks = tracks;
			this.marks = new TLMarkCollection();
			selectedSlices = new TLMarkCollection();

			(this.marks as TLMarkCollection).DataChanged +=new TLMarkCollection.DataChangedEvent(TLLine_DataChanged);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The DataChanged subscription must be removed here, or the marks collection keeps this
		/// line alive. Every track must be a TLTrack, or the foreach cast throws.
		/// </summary>
		public void Dispose(bool disposing)    
		{    
			// Check to see if Dispose has already been called.
			if(!this.m_isDisposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if(disposing)
				{
					(this.marks as TLMarkCollection).DataChanged -=new TLMarkCollection.DataChangedEvent(TLLine_DataChanged);
					foreach (TLTrack track in this.tracks)
					{
						track.Dispose();
					}
				}
				this.m_isDisposed = true;
			}
		}

		/// <summary>
		/// Gets a list of all video tracks.
		/// </summary>
		public ITLTrackCollection Tracks
		{
			get
			{
				return tracks;
			}
		}

		/// <summary>
		/// Gets or sets the name of the line.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// gets a list of all marks of this line.
		/// </summary>
		public IMarkCollection Marks
		{
			get
			{
				return marks;
			}
		}

		/// <summary>
		/// gets or sets the list of all selected slices
		/// </summary>
		public IMarkCollection SelectedSlices
		{
			get 
			{
				lock(selectedSlices)
				{
					return selectedSlices;
				}
			}

			// The lock is on the old collection object, so a reader that locks the new one is not
			// excluded. Assigning null makes the next get throw.
			set 
			{ 
				lock(selectedSlices)
				{
					selectedSlices = value;
				}
			}
		}

		#region Database Handling (marks collection notification)

		private void TLLine_DataChanged()
		{
			if (MarkDataChanged != null)
				MarkDataChanged();
		}

		#endregion
	}
}
