/*
 * Value type for a half-open time span [begin, end), with helpers to build, shift, widen,
 * intersect and test spans; ToString prints the span in that "[a, b[" form.
 */
using System;

namespace Ixdalin.VideoSDK.Timeline
{
	public struct TimeInterval
	{
		public DateTime begin;
		public DateTime end;

		public override string ToString()
		{
			return "["+begin.ToString()+", "+end.ToString()+"[";
		}
		public TimeInterval(DateTime b, DateTime e)
		{
			// Puts the ends in order, so begin is never after end for spans built this way.
			if( b < e )
			{
				begin = b;
				end = e;
			}
			else
			{
				begin = e;
				end = b;
			}
		}
		
		/// <summary>
		/// Does not reorder: a negative length gives an end before begin.
		/// </summary>
		public TimeInterval(DateTime b, TimeSpan length)
		{
			begin = b;
			end = b + length;
		}

		public static TimeInterval FromCenterLength(
			DateTime center,
			TimeSpan length
			)
		{
			// Integer halving drops an odd tick, so the result can be one tick shorter than
			// length.
			TimeSpan half = TimeSpan.FromTicks(length.Ticks/2);
			return new TimeInterval( center - half, center + half ); 
		}

		public TimeSpan Length
		{
			get
			{
				return end - begin;
			}
		}

		public bool Contains(DateTime t)
		{
			return
				begin <= t &&
				t < end;
		}

		public DateTime Center
		{
			get
			{
				return
					begin + TimeSpan.FromTicks( Length.Ticks/2 );
			}
		}

		public TimeInterval Grow(TimeSpan t)
		{
			return new TimeInterval(begin - t, end + t);
		}

		public TimeInterval Grow(double fraction)
		{
			// Each side grows by the fraction of the length: a 10 s span with 0.1 gains 1 s at
			// each end and becomes 12 s.
			return Grow( TimeSpan.FromSeconds( Length.TotalSeconds *  fraction ));
		}

		public bool Intersects(TimeInterval t)
		{
			// Spans overlap if either one begins inside the other; touching spans such as [1,3)
			// and [3,5) do not.
			return
				Contains(t.begin) ||
				t.Contains(begin);
		}

		public TimeInterval Add(TimeSpan t){
			return new TimeInterval(begin+t,end+t);
		}

		public TimeInterval And(TimeInterval c)
		{
			TimeInterval r;
			r.begin = begin < c.begin ? c.begin:begin;
			r.end =   end < c.end ? end : c.end ;

			// Disjoint spans clamp to empty: [1,3) and [5,7) give begin 5, end 3, clamped to end
			// 5.
			r.end = r.begin < r.end ? r.end : r.begin;
			return  r;
		}

		public bool Includes(
			TimeInterval time
			)
		{
			return
				begin <= time.begin &&
				time.end <= end;
		}

		public static TimeInterval LastDays(
			int n
			)
		{
			// Today's local midnight in UTC; n = 1 gives just today's 24 hours, and n = 7 reaches
			// back 6 more days.
			DateTime e = DateTime.Today.ToUniversalTime();
			return new TimeInterval(
				e - new TimeSpan(n-1, 0, 0, 0, 0) ,
				e + new TimeSpan(1,0,0,0,0)
				);
		}
	}
}
