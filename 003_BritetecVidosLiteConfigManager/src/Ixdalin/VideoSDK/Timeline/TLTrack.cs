/*
 * Pairs a media database with a track index, creates the TLDatabaseReader for that track on
 * construction, and disposes the reader when Dispose is called explicitly.
 */
using System;
using Ixdalin.VideoSDK.GCALib;

namespace Ixdalin.VideoSDK.Timeline
{
	public class TLTrack : ITLTrack, IDisposable
	{
        private IMediaDatabase    mdb;
        private int              index;
        private TLDatabaseReader dbr;
        private bool m_isDisposed;

		public TLTrack(IMediaDatabase mdb, int trackIndex)
		{
            this.mdb = mdb;
            this.index = trackIndex;
            // The reader is built once from the values given here; the Database and TrackIndex
            // setters only replace the fields in this class.
            this.dbr = new TLDatabaseReader(mdb, index);
        }

        public IMediaDatabase Database
        {
            get { return mdb; }
            set { this.mdb = value; }
        }

        public int TrackIndex
        {
            get { return index; }
            set { this.index = value; }
        }

        internal TLDatabaseReader DatabaseReader
        {
            get { return dbr; }
        }

        ~TLTrack()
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
            if (!m_isDisposed)
            {
                // The reader is disposed only through Dispose(), not from the finalizer; the flag
                // makes repeated calls do nothing.
                if (disposing)
                {
                    // Dispose managed resources.
                    DatabaseReader.Dispose();
                }

                // Note disposing has been done.
                m_isDisposed = true;
            }
        }
    }
}
