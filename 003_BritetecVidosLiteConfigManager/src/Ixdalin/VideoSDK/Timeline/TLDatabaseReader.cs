/*
 * Reads recording and event marks for one track index from the media database and supplies them to
 * the timeline. Two search sessions are created up front: a timeline search that is rerun for each
 * visible range, and a recording search that runs once and merges results into precise recording
 * spans. A third, per-call position search feeds marks into the line set through Line. The
 * timeline search is serialized through m_searchRunning and m_searchPending, so a new range
 * requested mid-search is started from the progress handler once the running search reports 100.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixdalin.VideoSDK.Timeline
{
    using System.Windows.Forms;
    using System;
    using Ixdalin.VideoSDK.MediaDatabase;
    using Timer = System.Windows.Forms.Timer;

    /// <summary>
    /// Implements access to the video SDK database to retrieve the markings.
    /// </summary>
    internal class TLDatabaseReader : IDisposable
    {
        /// <summary>
        /// Static, so one subscription receives notifications from every reader instance.
        /// </summary>
        public delegate void DataChangedEvent();
        public static event DataChangedEvent DataChanged;
        /// <summary>
        /// Raised once in the constructor to obtain a playback controller; the first handler result
        /// decides whether playback time is tracked.
        /// </summary>
        public delegate PlaybackController PlaybackControlRequestedEvent();
        public static event PlaybackControlRequestedEvent PlaybackControlRequested;

        /// <summary>
        /// Raised when the recording search reports 100, after the last merged recording span has
        /// been stored.
        /// </summary>
        public delegate void TimelineAvailableEvent();
        public static event TimelineAvailableEvent TimelineAvailable;

        private Ixdalin.VideoSDK.GCALib.IMediaDatabase mdb;
        private int index;
        private SearchSession ssTimeline;
        private SearchSession ssRecording;

        /// <summary>
        /// One collection per event category; each collection object also serves as the lock in its
        /// property getter.
        /// </summary>
        private TLMarkCollection marksVideoRecorded;
        private TLMarkCollection marksMotion;
        private TLMarkCollection marksAudioRecorded;
        private TLMarkCollection marksContact;
        private TLMarkCollection marksNone;
        private TLMarkCollection marksProtected;
        private TLMarkCollection marksRelay;
        private TLMarkCollection marksSystem;
        private TLMarkCollection marksVideoLoss;
        private TLMarkCollection marksVideoSignal;
        private TLMarkCollection marksOffline;
        private TLMarkCollection marksVideoRecordedPrecise;

        /// <summary>
        /// Recording span still being extended by the recording search; it is added to
        /// marksVideoRecordedPrecise only once a later result no longer touches it or the search
        /// completes.
        /// </summary>
        private TLMark lastMark;
        private DateTime lastCheck;

        /// <summary>
        /// Visible range of the last StartTLSearch call; the actual query covers three times this
        /// length.
        /// </summary>
        private TimeInterval m_range;
        /// <summary>
        /// Inner part of the queried window, shrunk by 10 percent of the window length on each
        /// side, used by rangeIncluded to judge whether results still cover a range.
        /// </summary>
        private TimeInterval minSearchRange;

        /// <summary>
        /// This is the settings object how the Position Search must return its results.
        /// Note: per default it returns the results in not chronological order.
        /// </summary>
        private Ixdalin.VideoSDK.GCALib.ISearchSession ess;

        /// <summary>
        /// 0 when a position search starts, then the session's reported percentage; stopEventSearch
        /// forces it to 100.
        /// </summary>
        private int essProgress;
        private TLLine line;
        private TLHopSearch m_hopSearch = null;
        public TimeInterval Range
        {
            get
            {
                return m_range;
            }
        }

        public TLHopSearch HopSearch
        {
            get
            {
                return m_hopSearch;
            }
        }

        /// <summary>
        /// Null when no hop search exists; otherwise the hop search's own buffer.
        /// </summary>
        public TLMarkCollection HopBuffer
        {
            get
            {
                if (m_hopSearch == null)
                {
                    return null;
                }

                return m_hopSearch.HopBuffer;
            }
        }

        public Dictionary<Object, TLMarkCollection> HopBufferSorted
        {
            get
            {
                if (m_hopSearch == null)
                {
                    return null;
                }

                return m_hopSearch.HopBufferSorted;
            }
        }

        /// <summary>
        /// Sets the line that receives the marks of the position search.
        /// </summary>
        public TLLine Line
        {
            // Must be set before startEventSearch, because eventSS_ResultAvailable adds marks
            // straight into this line's Marks.
            set
            {
                line = value;
            }
        }

        /// <summary>
        /// Gets the progress of the position search.
        /// </summary>
        public int Progress
        {
            get
            {
                return essProgress;
            }
        }

        /// <summary>
        /// Last playback time reported by the playback controller, as UTC.
        /// </summary>
        private DateTime m_curReplayPos;

        private PlaybackController m_playbackController = null;

        /// <summary>
        /// Only the final report matters: at 100 the still-open span is flushed so the last
        /// recording interval is not lost.
        /// </summary>
        private void SsRecording_Progress(int Progress, SearchSession pSearchSession)
        {
            if (Progress == 100)
            {
                if (lastMark != null)
                    marksVideoRecordedPrecise.Add(lastMark);

                if (TimelineAvailable != null)
                {
                    TimelineAvailable();
                }
            }
        }

        /// <summary>
        /// Merges consecutive recording results into spans. Example: with a mark 10:00 to 10:05, a
        /// result 10:04 to 10:08 extends it to 10:08, a result 10:06 to 10:07 changes nothing, and
        /// a result 10:10 to 10:12 stores the 10:00 to 10:08 mark and opens a new one.
        /// </summary>
        private void SsRecording_ResultAvailable(SearchTypeEnum Type, SearchResult pResult, SearchSession pSearchSession)
        {
            // Ignores reports from other sessions, such as the timeline or position search, in
            // case they share this handler.
            if (pSearchSession != ssRecording)
            {
                return;
            }
            if (lastMark != null)
            {
                // A start at or before the current end counts as touching, so abutting spans are
                // joined rather than stored separately.
                if (pResult.StartTime.UTC <= lastMark.TimeInterval.End.UTC)
                {
                    if (pResult.EndTime.UTC > lastMark.TimeInterval.End.UTC)
                    {
                        lastMark.TimeInterval.End = pResult.EndTime;
                    }
                }
                else
                {
                    marksVideoRecordedPrecise.Add(lastMark);
                    lastMark = new TLMark(MarkTypes.NormalRecording, new TimeInterval64(pResult.StartTime, pResult.EndTime));
                }
            }
            else
            {
                lastMark = new TLMark(MarkTypes.NormalRecording, new TimeInterval64(pResult.StartTime, pResult.EndTime));
            }
        }

        /// <summary>
        /// m_searchRunning is true from a successful timeline start until the timeline session
        /// reports 100; m_searchPending records that a newer range arrived meanwhile.
        /// </summary>
        bool m_searchRunning = false;
        bool m_searchPending = false;

        /// <summary>
        /// Subscribed to both the timeline and the recording session, so a report from either can
        /// start a pending timeline search.
        /// </summary>
        private void OnTimelineProgress(int Progress, SearchSession pSearchSession)
        {
            if (Progress == 100)
            {
                // Only the timeline session's completion frees the slot; the recording session's
                // completion leaves m_searchRunning as it was.
                if (pSearchSession == ssTimeline)
                    m_searchRunning = false;
            }

            // Runs the queued search with the latest m_range and m_tlWidth, so intermediate ranges
            // requested during a search are skipped and only the newest is searched.
            if (m_searchPending)
                StartTLSearchImpl();
        }


        int m_tlWidth;
        /// <summary>
        /// Tracks which filter set is on the timeline session: false means only the non-alarm
        /// filters, true means alarm filters added on top.
        /// </summary>
        bool m_searchAlarms = false;

        /// <summary>
        /// Reads the marks of track index from the media database: the timeline search runs per
        /// visible range, the recording search once for the precise recording spans.
        /// </summary>
        public TLDatabaseReader(Ixdalin.VideoSDK.GCALib.IMediaDatabase mdb, int index)
        {
            this.mdb = mdb;
            this.index = index;
            marksVideoRecorded = new TLMarkCollection();
            marksMotion = new TLMarkCollection();
            marksAudioRecorded = new TLMarkCollection();
            marksContact = new TLMarkCollection();
            marksNone = new TLMarkCollection();
            marksProtected = new TLMarkCollection();
            marksRelay = new TLMarkCollection();
            marksSystem = new TLMarkCollection();
            marksVideoLoss = new TLMarkCollection();
            marksVideoSignal = new TLMarkCollection();
            marksOffline = new TLMarkCollection();
            marksVideoRecordedPrecise = new TLMarkCollection();
            lastCheck = DateTime.Now;
            // Created before the null check on mdb, so HopSearch and the hop buffers exist even
            // without a database.
            m_hopSearch = new TLHopSearch(mdb, index, this);

            // The controller is requested only here; handlers attached to PlaybackControlRequested
            // after construction have no effect on this instance.
            if (PlaybackControlRequested != null)
            {
                m_playbackController = PlaybackControlRequested();
                if (m_playbackController != null)
                    m_playbackController.PlaybackTime += PlaybackController_PlaybackTime;
            }
            // Without a database both search sessions stay null; StopTLSearch and
            // StartTLSearchImpl check for this and do nothing.
            if (mdb == null)
                return;

            // The timeline session starts with only the non-alarm filters; alarm filters are added
            // later by SearchAlarms when a window is short enough.
            ssTimeline = mdb.CreateSearchSession();
            ssTimeline.Progress += OnTimelineProgress;
            AddAllTimelineEventFilterBesideAlarm();

            ssRecording = mdb.CreateSearchSession();
            ssRecording.ResultAvailable += SsRecording_ResultAvailable;
            ssRecording.Progress += SsRecording_Progress;
            // The recording session is also wired to OnTimelineProgress, so its progress can
            // trigger a pending timeline search.
            ssRecording.Progress += OnTimelineProgress;
            try
            {
                ssRecording.AddIdentifierFilter(index);
                ssRecording.AddEventFilter(EventTypeEnum.eteVideoRecorded);
                // Any failure while configuring or starting is logged and swallowed; the reader
                // then simply has no precise recording spans.
                ssRecording.Start(5000);
            }
            catch (Exception ee)
            {
                Logger.LogMessage(this.GetType().Name, "TLDatabaseReader", ee.Message, ee.ToString());
            }
        }

        /// <summary>
        /// Starts a position search for the marks of the given types between start and end; the
        /// marks go to the line set through Line. A running search is stopped first.
        /// </summary>
        public void startEventSearch(MarkTypes type, Time64 start, Time64 end)
        {
            // Stopping first means only one position search is active; ess is replaced below, so
            // results from the old session fail the SearchSession == ess check.
            stopEventSearch();
            if (mdb == null)
                return;
            try
            {
                SearchSession ss = mdb.CreateSearchSession();
                ss.ResultAvailable += eventSS_ResultAvailable;
                ss.Progress += eventSS_Progress;
                ss.AddIdentifierFilter(index);
                ss.StartTimeFilter = start;
                ss.EndTimeFilter = end;
                // Mark types are flags, so several can be combined; each set flag adds its event
                // filters. InputAlarmRecording maps to contact and relay events,
                // VideoLossRecording to video loss, system and video signal events.
                if ((type & MarkTypes.NormalRecording) != 0)
                    ss.AddEventFilter(EventTypeEnum.eteVideoRecorded);
                if ((type & MarkTypes.MotionRecording) != 0)
                    ss.AddEventFilter(EventTypeEnum.eteMotion);
                if ((type & MarkTypes.InputAlarmRecording) != 0)
                {
                    ss.AddEventFilter(EventTypeEnum.eteContact);
                    ss.AddEventFilter(EventTypeEnum.eteRelay);
                }
                if ((type & MarkTypes.VideoLossRecording) != 0)
                {
                    ss.AddEventFilter(EventTypeEnum.eteVideoLoss);
                    ss.AddEventFilter(EventTypeEnum.eteSystem);
                    ss.AddEventFilter(EventTypeEnum.eteVideoSignal);
                }
                if ((type & MarkTypes.Audio) != 0)
                    ss.AddEventFilter(EventTypeEnum.eteAudioRecorded);
                if ((type & MarkTypes.Protected) != 0)
                    ss.AddEventFilter(EventTypeEnum.eteProtected);
                // Progress is reset before ess is reassigned, so readers of Progress see 0 rather
                // than the 100 left by stopEventSearch.
                essProgress = 0;
                ess = ss;
                ss.Start(5000);
            }
            catch (Exception ee)
            {
                Logger.LogMessage(this.GetType().Name, "startEventSearch", ee.Message, ee.ToString());
            }
        }

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set; the playback controller is
        /// released only by an explicit Dispose.
        /// </summary>
        ~TLDatabaseReader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Compares against the inner window set by the last StartTLSearchImpl.
        /// </summary>
        public bool rangeIncluded(TimeInterval range)
        {
            return minSearchRange.Includes(range);
        }

        /// <summary>
        /// Seconds per timeline pixel, minus 0.5 and truncated. Example: one hour over 600 pixels
        /// gives 3600 / 600 - 0.5 = 5.5, so 5. Any value that truncates to 0 becomes 1, so the
        /// granularity is at least 1.
        /// </summary>
        private int Granularity(TimeInterval interval, int timelineWidth)
        {
            double seconds = interval.Length.TotalSeconds / timelineWidth - 0.5;
            if ((int)seconds == 0)
            {
                return 1;
            }
            return (int)seconds;
        }

        /// <summary>
        /// Stop failures are logged only; callers continue as if the search stopped.
        /// </summary>
        public void StopTLSearch()
        {
            if (ssTimeline != null)
            {
                try
                {
                    ssTimeline.Stop();
                }
                catch (Exception ee)
                {
                    Logger.LogMessage(this.GetType().Name, "StopTLSearch", ee.Message, ee.ToString());
                }
            }
        }

        /// <summary>
        /// The range and width are stored before the running check, so a queued search started
        /// later from OnTimelineProgress uses the newest values. The hopSearch argument is not used
        /// here.
        /// </summary>
        public void StartTLSearch(TimeInterval interval, TimeInterval hopSearch, int timelineWidth)
        {
            m_range = interval;
            m_tlWidth = timelineWidth;
            // Stop is requested even when queuing, so the running search can finish early and
            // report the progress that starts the pending one.
            StopTLSearch();
            if (m_searchRunning)
            {
                m_searchPending = true;
                return;
            }
            else
            {
                StartTLSearchImpl();
            }
        }

        /// <summary>
        /// Queries one visible length before and after the range so scrolling by up to a full width
        /// needs no new search. Example: range 10:00 to 11:00 queries 09:00 to 12:00.
        /// </summary>
        public void StartTLSearchImpl()
        {
            if (ssTimeline != null)
            {
                try
                {
                    Time64 startTimeFilter = new Ixdalin.VideoSDK.MediaDatabase.Time64Class();
                    // We query more rows than needed for a smooth scrolling
                    startTimeFilter.UTC = m_range.begin.AddSeconds(-1.0 * m_range.Length.TotalSeconds);
                    ssTimeline.StartTimeFilter = startTimeFilter;

                    Time64 endTimeFilter = new Time64Class();
                    // We query more rows than needed for a smooth scrolling
                    endTimeFilter.UTC = m_range.end.AddSeconds(1.0 * m_range.Length.TotalSeconds);
                    ssTimeline.EndTimeFilter = endTimeFilter;

                    // Ten percent of the queried span; for the 09:00 to 12:00 example this is 18
                    // minutes, giving an inner window of 09:18 to 11:42.
                    double seconds = (endTimeFilter.UTC - startTimeFilter.UTC).TotalSeconds * 0.1;
                    // Range if the search results should be valid for hop search
                    minSearchRange = new TimeInterval(startTimeFilter.UTC.AddSeconds(seconds), endTimeFilter.UTC.AddSeconds(-1.0 * seconds));

                    // Granularity is computed from the visible range, not the extended query
                    // window, so the column size matches the displayed pixels.
                    ssTimeline.TimelineGranularity = Granularity(m_range, m_tlWidth);

                    ssTimeline.AddIdentifierFilter(index);

                    // The queried span is three times the visible range, so alarms are searched
                    // only when the visible range is at most one hour.
                    if ((endTimeFilter.UTC - startTimeFilter.UTC).TotalHours <= 3)
                    {
                        SearchAlarms = true;
                    }
                    else
                    {
                        SearchAlarms = false;
                    }

                    // The search should be synchron. Otherwise it could cause an
                    // infinite recursion. The ResultAvailable event is raised before all
                    // data in the database has been read (sql queuing).
                    ssTimeline.Start(5000);
                    // Set only after Start returns without an exception; on failure the flags keep
                    // their previous values.
                    m_searchRunning = true;
                    m_searchPending = false;
                }
                catch (Exception eee)
                {
                    Logger.LogMessage(this.GetType().Name, "StartTLSearch", eee.Message, eee.ToString());
                }
            }
        }

        /// <summary>
        /// The lock is held only while the reference is read; it does not guard later use of the
        /// collection. The same pattern repeats for each mark collection below.
        /// </summary>
        public TLMarkCollection MarksVideoRecorded
        {
            get
            {
                lock (marksVideoRecorded)
                {
                    return marksVideoRecorded;
                }
            }
        }

        public TLMarkCollection MarksVideoRecordedPrecise
        {
            get
            {
                lock (marksVideoRecordedPrecise)
                {
                    return marksVideoRecordedPrecise;
                }
            }
        }

        public TLMarkCollection MarksMotion
        {
            get
            {
                lock (marksMotion)
                {
                    return marksMotion;
                }
            }
        }

        public TLMarkCollection MarksAudioRecorded
        {
            get
            {
                lock (marksAudioRecorded)
                {
                    return marksAudioRecorded;
                }
            }
        }

        public TLMarkCollection MarksContact
        {
            get
            {
                lock (marksContact)
                {
                    return marksContact;
                }
            }
        }

        public TLMarkCollection MarksNone
        {
            get
            {
                lock (marksNone)
                {
                    return marksNone;
                }
            }
        }

        public TLMarkCollection MarksProtected
        {
            get
            {
                lock (marksProtected)
                {
                    return marksProtected;
                }
            }
        }

        public TLMarkCollection MarksRelay
        {
            get
            {
                lock (marksRelay)
                {
                    return marksRelay;
                }
            }
        }

        public TLMarkCollection MarksSystem
        {
            get
            {
                lock (marksSystem)
                {
                    return marksSystem;
                }
            }
        }

        public TLMarkCollection MarksVideoLoss
        {
            get
            {
                lock (marksVideoLoss)
                {
                    return marksVideoLoss;
                }
            }
        }

        public TLMarkCollection MarksVideoSignal
        {
            get
            {
                lock (marksVideoSignal)
                {
                    return marksVideoSignal;
                }
            }
        }

        public TLMarkCollection MarksOffline
        {
            get
            {
                lock (marksOffline)
                {
                    return marksOffline;
                }
            }
        }

        /// <summary>
        /// Setting this is done from StartTLSearchImpl before each timeline start; the hop search
        /// receives every value, while the timeline session filters change only when the value
        /// differs from the stored one.
        /// </summary>
        private bool SearchAlarms
        {
            get
            {
                return m_searchAlarms;
            }
            set
            {
                if (m_hopSearch != null)
                {
                    m_hopSearch.SearchAlarms = value;
                }

                // Without this check, repeated true values would add the same alarm filters again
                // to the session.
                if (value != m_searchAlarms)
                {
                    m_searchAlarms = value;

                    // Alarm filters are added on top of the existing non-alarm filters, each in
                    // its own try block so one failing event type does not prevent the others.
                    if (value)
                    {
                        try
                        {
                            ssTimeline.AddEventFilter(EventTypeEnum.eteMotion);
                        }
                        catch (Exception e)
                        {
                            PrintMessage(e.ToString() + ": EventTypeEnum.eteMotion");
                        }

                        try
                        {
                            ssTimeline.AddEventFilter(EventTypeEnum.eteVideoLoss);
                        }
                        catch (Exception e)
                        {
                            PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoLoss");
                        }

                        try
                        {
                            ssTimeline.AddEventFilter(EventTypeEnum.eteContact);
                        }
                        catch (Exception e)
                        {
                            PrintMessage(e.ToString() + ": EventTypeEnum.eteContact");
                        }

                    }
                    else
                    {
                        // Removing alarm filters is done by clearing everything and re-adding the
                        // non-alarm set, since only a clear operation is used on the session.
                        ssTimeline.ClearEventFilter();

                        AddAllTimelineEventFilterBesideAlarm();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the base filters for the timeline search; each type has its own try block so a
        /// failure for one is passed to PrintMessage and the rest are still added.
        /// </summary>
        private void AddAllTimelineEventFilterBesideAlarm()
        {
            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteAudioRecorded);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteAudioRecorded");
            }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteNone);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteNone");
            }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteProtected);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteProtected");
            }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteRelay);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteRelay");
            }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteSystem);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteSystem");
            }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteVideoRecorded);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoRecorded");
            }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteVideoSignal);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoSignal");
            }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteOffline);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteOffline");
            }

        }

        /// <summary>
        /// Receives the filter failure messages; the body is empty, so they are discarded.
        /// </summary>
        private void PrintMessage(string message)
        {
        }


        /// <summary>
        /// Converts one event row of a timeline bitmap into marks. The array holds resColCount
        /// columns, each packing all rows as bits, and every contiguous run of set bits in the
        /// chosen row becomes one mark. All marks are typed NormalRecording whatever the event
        /// type.
        /// </summary>
        private TLMarkCollection getTimelineData(Ixdalin.VideoSDK.GCALib.ITimeline Result,
            DateTime resStartTime, DateTime resEndTime, int resColCount, int resRowCount,
            byte[] array, EventTypeEnum type)
        {
            // Seconds per column. Example: a two-hour result over 720 columns gives 10 seconds per
            // column.
            double colResolution = (resEndTime - resStartTime).TotalSeconds / resColCount;
            TLMarkCollection timeLine = new TLMarkCollection();
            // Placeholder only; start is always reassigned when a run begins, before any mark is
            // built.
            DateTime start = new DateTime(2000, 1, 1);
            DateTime end;
            bool isRecorded = false;
            int index = 0, bitpos = 0, bit = 0;
            bool newStart = false;

            // Bytes per column, rounded up. Example: 10 rows need 2 bytes, 8 rows need 1.
            int bytesPerRow = (resRowCount / 8) + ((resRowCount % 8 > 0) ? 1 : 0);

            // Find the first row of interest		
            int row = 0;
            bool isHidden = true;
            // Row info is indexed from 1; the first row whose event type matches is used and
            // converted to a 0-based bit row.
            for (int resrow = 1; resrow <= resRowCount; resrow++)
            {
                Ixdalin.VideoSDK.MediaDatabase.TimelineRowInfo resTimelineRowInfo = Result.get_TimelineInfo(resrow);
                if (resTimelineRowInfo.EventType == type)
                {
                    row = resrow - 1;
                    isHidden = false;
                    break;
                }
            }
            // If the recorded video row is hidden we get an empty mark collection
            if (isHidden)
            {
                return timeLine;
            }
            // Byte within a column that holds the row. Example: bit row 9 lies in byte 1 at bit
            // position 1. The local index here is a byte offset, not the reader's track index.
            int startIndex = row / 8;
            newStart = false;
            for (int col = 0; col < resColCount; col++)
            {
                index = (col * bytesPerRow) + startIndex;
                bitpos = row % 8;
                bit = 1 << bitpos;
                // A set bit means the column contains the event.
                isRecorded = (array[index] & bit) != 0 ? true : false;
                if (isRecorded)
                {
                    if (!newStart)
                    {
                        newStart = true;
                        // A run starts at the left edge of its first set column.
                        start = resStartTime.AddSeconds(col * colResolution);
                    }
                }
                else
                {
                    if (newStart)
                    {
                        newStart = false;
                        // A run ends at the left edge of the first clear column, so its end is
                        // exclusive.
                        end = resStartTime.AddSeconds(col * colResolution);
                        timeLine.Add(new TLMark(MarkTypes.NormalRecording, new TimeInterval64(start, end)));
                    }
                }
            }
            // A run still open after the last column is closed at resEndTime.
            if (newStart)
            {
                newStart = false;
                timeLine.Add(new TLMark(MarkTypes.NormalRecording, new TimeInterval64(start, resEndTime)));
            }
            return timeLine;
        }

        /// <summary>
        /// Stops a currently running position search.
        /// </summary>
        public void stopEventSearch()
        {
            try
            {
                // With no position search ever started only the progress is updated.
                if (ess != null)
                    ess.Stop();

                // Progress is forced to 100 even when Stop had nothing to stop, so pollers treat
                // the search as finished.
                essProgress = 100;
            }
            catch (Exception ee)
            {
                Logger.LogMessage(this.GetType().Name, "stopEventSearch", ee.Message, ee.ToString());
            }
        }

        /// <summary>
        /// Only results of the current position session and of position type are turned into marks;
        /// results of other event types are ignored.
        /// </summary>
        private void eventSS_ResultAvailable(SearchTypeEnum Type, SearchResult Result, SearchSession SearchSession)
        {
            if (SearchSession == ess)
            {
                if (Type == SearchTypeEnum.etePosition)
                {
                    // Contact and relay both become input alarm marks; video loss, system and
                    // video signal all become video loss marks.
                    if (Result.EventType == EventTypeEnum.eteContact)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.InputAlarmRecording, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteRelay)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.InputAlarmRecording, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteVideoLoss)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.VideoLossRecording, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteMotion)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.MotionRecording, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteSystem)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.VideoLossRecording, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteVideoRecorded)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.NormalRecording, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteAudioRecorded)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.Audio, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteVideoSignal)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.VideoLossRecording, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                    else if (Result.EventType == EventTypeEnum.eteProtected)
                    {
                        line.Marks.Add(new TLMark(MarkTypes.Protected, new TimeInterval64(Result.StartTime, Result.EndTime)));
                    }
                }
            }
        }

        /// <summary>
        /// Progress from an older, replaced session is ignored so it cannot overwrite the current
        /// value.
        /// </summary>
        private void eventSS_Progress(int Progress, SearchSession SearchSession)
        {
            if (SearchSession == ess)
            {
                essProgress = Progress;
            }
        }

        private void PlaybackController_PlaybackTime(Ixdalin.VideoSDK.MediaDatabase.Time64 CurrentPlaybackTime)
        {
            m_curReplayPos = CurrentPlaybackTime.UTC;
        }

        bool m_isDisposed;

        /// <summary>
        /// Only the playback controller is released; the flag makes repeated calls do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_isDisposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // The controller is set to null after disposal, so a later call cannot dispose
                    // it twice.
                    if (m_playbackController != null)
                    {
                        m_playbackController.Dispose();
                        m_playbackController = null;
                    }
                }
                m_isDisposed = true;
            }
        }
    }
}
