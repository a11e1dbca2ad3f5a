/*
 * Holds one timeline mark: its type, time interval and optional text. For motion, video-loss and
 * input-alarm marks, StartUTCMsec2000Offset and EndUTCMsec2000Offset widen the interval on both
 * sides by a pre-event offset that all marks share. Hop search and the collection sorts compare
 * those offset values.
 */
using System;

namespace Ixdalin.VideoSDK.Timeline
{
	public class TLMark : IMark, IDisposable
	{
        private ITimeInterval interval;
		private MarkTypes type;
        private string text;

        private static UInt64 s_preEventOffset = 0;
        /// <summary>
        /// A multiplier of 1 or 0 applied to the shared offset; Init and the Type setter both
        /// derive it from the type, so it follows any type change.
        /// </summary>
        private UInt64 m_useOffset = 0;

		public TLMark(MarkTypes type, ITimeInterval interval)
		{
			Init(type, interval, null);
		}

		public TLMark(MarkTypes type, ITimeInterval interval, string additionInfo)
		{
			Init(type, interval, additionInfo);
		}

		private void Init(MarkTypes type, ITimeInterval interval, string additionInfo)
		{
			this.interval = interval;
			this.type = type;
            if (this.type == MarkTypes.MotionRecording || this.type == MarkTypes.VideoLossRecording || this.type == MarkTypes.InputAlarmRecording)
                m_useOffset = 1;
            else
                m_useOffset = 0;
			this.text = additionInfo;
		}        
        ~TLMark()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool is_disposed;
        /// <summary>
        /// Only sets a flag; a mark holds nothing of its own to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!is_disposed)
            {
                is_disposed = true;
            }
        }


        public ITimeInterval TimeInterval
		{
			get
			{
				return interval;
			}
			set
			{
				interval = value;
			}
		}
		
		public MarkTypes Type
		{
			get
			{
				return type;
			}
			set
			{
                if (value == MarkTypes.MotionRecording || value == MarkTypes.VideoLossRecording || value == MarkTypes.InputAlarmRecording)
                    m_useOffset = 1;
                else
                    m_useOffset = 0;

				type = value;
			}
		}

		public string Text 
		{ 
			get 
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

        /// <summary>
        /// Static, so a new value shifts the offset start and end of every existing motion,
        /// video-loss and input-alarm mark at once.
        /// </summary>
        internal static UInt64 PreEventOffset
        {
            set
            {
                if (s_preEventOffset != value)
                {
                    s_preEventOffset = value;
                }
            }
        }

        public UInt64 StartUTCMsec2000Offset
        {
            get
            {
                // E.g. a start of 10,000 ms and an offset of 2,000 give 8,000 for a motion mark
                // and 10,000 for a normal one. The values are unsigned, so in an unchecked context
                // an offset larger than the start wraps around instead of going below zero.
                return (TimeInterval.StartUTCMsec2000 - s_preEventOffset * m_useOffset);
            }
        }
        public UInt64 EndUTCMsec2000Offset
        {
            get
            {
                return (TimeInterval.EndUTCMsec2000 + s_preEventOffset * m_useOffset);
            }
        }

	}
}
