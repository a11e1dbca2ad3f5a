// Stand-in for the video SDK's media database layer (namespace Ixdalin.VideoSDK.MediaDatabase): time values, search sessions and results, playback control.
using System;
using Ixdalin.VideoSDK.GCALib;

namespace Ixdalin.VideoSDK.MediaDatabase
{
    public class Time64 : ITime64
    {
        public DateTime UTC { get; set; }
    }

    public class Time64Class : Time64
    {
    }

    public enum EventTypeEnum
    {
        eteNone,
        eteVideoRecorded,
        eteAudioRecorded,
        eteMotion,
        eteContact,
        eteRelay,
        eteSystem,
        eteVideoLoss,
        eteVideoSignal,
        eteProtected,
        eteBookmark,
        eteOffline,
        Recording
    }

    public enum SearchTypeEnum
    {
        eteEvent,
        etePosition,
        eteTimeline
    }

    public interface SearchResult
    {
        Time64 StartTime { get; }
        Time64 EndTime { get; }
        EventTypeEnum EventType { get; }
        string Text { get; }
    }

    public interface TimelineRowInfo
    {
        EventTypeEnum EventType { get; }
    }

    public delegate void _ISearchSessionEvents_ResultAvailableEventHandler(SearchTypeEnum Type, SearchResult pResult, SearchSession pSearchSession);
    public delegate void _ISearchSessionEvents_ProgressEventHandler(int Progress, SearchSession pSearchSession);

    public interface SearchSession : ISearchSession2
    {
        event _ISearchSessionEvents_ResultAvailableEventHandler ResultAvailable;
        event _ISearchSessionEvents_ProgressEventHandler Progress;
    }

    public interface MediaDatabase : IMediaDatabase
    {
    }

    /// <summary>The media database of a connected device; the stand-in holds no recordings.</summary>
    public class MediaDatabaseClass : MediaDatabase
    {
        public SearchSession CreateSearchSession()
        {
            return new SearchSessionClass();
        }
    }

    /// <summary>
    /// A search over the media database. With no recordings behind it, Start finds nothing and reports
    /// completion (100) afterwards on the caller's synchronization context, as the real session reports
    /// on the UI thread.
    /// </summary>
    public class SearchSessionClass : SearchSession
    {
        public event _ISearchSessionEvents_ResultAvailableEventHandler ResultAvailable;
        public event _ISearchSessionEvents_ProgressEventHandler Progress;

        public Time64 StartTimeFilter { get; set; }
        public Time64 EndTimeFilter { get; set; }
        public long TimelineGranularity { get; set; }

        public void AddEventFilter(EventTypeEnum eventType)
        {
        }

        public void ClearEventFilter()
        {
        }

        public void AddIdentifierFilter(int identifier)
        {
        }

        public void Start(int maxResults)
        {
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SendOrPostCallback raise = s => Progress?.Invoke(100, this);
            if (context != null)
                context.Post(raise, null);
            else
                System.Threading.ThreadPool.QueueUserWorkItem(_ => raise(null));
        }

        public void Stop()
        {
        }
    }

    public interface MediaSession
    {
    }

    public delegate void _IPlaybackControllerEvents_PlaybackTimeEventHandler(Time64 CurrentPlaybackTime);
    public delegate void _IPlaybackControllerEvents_PlaybackSpeedEventHandler(int Rate);

    /// <summary>Controls replay: the speed and position it is given are kept and reported back.</summary>
    public class PlaybackController : IDisposable
    {
        private Time64 m_position = new Time64Class();

        public event _IPlaybackControllerEvents_PlaybackTimeEventHandler PlaybackTime;
        public event _IPlaybackControllerEvents_PlaybackSpeedEventHandler PlaybackSpeed;

        public int Speed { get; private set; }

        public void Play(int speed)
        {
            Speed = speed;
            PlaybackSpeed?.Invoke(speed);
        }

        public void Step(Time64 from, int steps)
        {
        }

        public void Seek(Time64 time)
        {
            m_position = time;
            PlaybackTime?.Invoke(time);
        }

        public Time64 GetCurrentDisplayTime()
        {
            return m_position;
        }

        public void Dispose()
        {
        }
    }
}
