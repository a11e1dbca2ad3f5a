/*
 * Stores an interval both as DateTime values and as milliseconds since 2000-01-01.
 * StartUTCMsec2000 and EndUTCMsec2000 serve the millisecond values, which TLMark reads for its
 * offset start and end.
 */
using System;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.MediaDatabase;

namespace Ixdalin.VideoSDK.Timeline
{
	public class TimeInterval64 : ITimeInterval
	{
        private UInt64 msec2000Start;
        private UInt64 msec2000End;
        private DateTime m_start;
        private DateTime m_end;
        private static DateTime offset = new DateTime(2000, 1,1,0,0,0,0);

        public TimeInterval64(Time64 start, Time64 end)
            :this(start.UTC, end.UTC)
        { }

        public TimeInterval64(DateTime startUTC, DateTime endUTC)
        {
            Init(startUTC, endUTC);
        }

        private void Init(DateTime start, DateTime end)
        {
            // Equal or reversed inputs are swapped, so the stored start is never after the stored
            // end at construction.
            if (start < end)
            {
                this.msec2000Start = getms2000(start);
                this.msec2000End = getms2000(end);
                this.m_start = start;
                this.m_end = end;
            }
            else 
            {
                this.msec2000Start = getms2000(end);
                this.msec2000End = getms2000(start);
                this.m_start = end;
                this.m_end = start;
            }
        }

        /// <summary>
        /// Times before 2000 clamp to 0: 1999-12-31 gives 0; fractional milliseconds are dropped.
        /// </summary>
        private UInt64 getms2000(DateTime t)
        {
            UInt64 ret = 0;
            double tmpret = (t-offset).TotalMilliseconds;
            if (tmpret > 0)
                ret = (ulong)tmpret;
                
            return ret;              
        }
          
        public Time64 Start
        {
            // Builds a new Time64 on each read, so changing the returned object does not change
            // this interval.
            get { return (Time.getTime64(this.m_start)); }
            // The setters do not reorder, so they can leave the start after the end.
            set 
            {
                this.msec2000Start = getms2000(value.UTC);
                this.m_start = value.UTC;
            }
        }

        public Time64 End
        {
            get {  return (Time.getTime64(this.m_end)); }
            set 
            {
                this.msec2000End = getms2000(value.UTC);
                this.m_end = value.UTC;
            }
        }

        public UInt64 StartUTCMsec2000
        {
            get { return (this.msec2000Start); }
        }

        public UInt64 EndUTCMsec2000
        {
            get { return (this.msec2000End); }
        }
	}
}
