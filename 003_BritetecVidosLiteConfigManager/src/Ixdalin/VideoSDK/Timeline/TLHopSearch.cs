/*
 * Keeps the marks of one track that the media database holds around the replay position, for
 * hopping between events. Setting Position, directly, from the static playback controller's
 * PlaybackTime event or after a filter change, decides whether the loaded marks still cover that
 * position. If they don't, DoHopSearch runs DoSliceSearch, which restarts one search session for
 * the time before the position and one for the time after it. Both sessions feed
 * SliceSearch_ResultAvailableRequired, which passes each result to AddResult to fill
 * m_hopBufferNew and m_hopBufferSortedNew. When both sessions report progress 100,
 * SliceSearch_ProgressRequired publishes those buffers as HopBuffer and HopBufferSorted and raises
 * the static HopSearchFinished. m_firstEvent and m_lastEvent hold the span of loaded marks that
 * decides the next search.
 */
using System;
using Ixdalin.VideoSDK.GCALib;
using System.Collections.Generic;
using EventTypeEnum = Ixdalin.VideoSDK.MediaDatabase.EventTypeEnum;

namespace Ixdalin.VideoSDK.Timeline
{
	internal partial class TLHopSearch : IDisposable
	{
        /// <summary>
        /// Ticks of the position that started the last search; Position skips a new search while
        /// the position stays within 30 seconds of it, unless the filters changed.
        /// </summary>
        private long m_posmTickLastSearch = 0;
        /// <summary>
        /// Published flat list of every mark from the last completed search; it is replaced whole
        /// when a search completes, never filled in place.
        /// </summary>
        private TLMarkCollection m_hopBuffer;
        /// <summary>
        /// Published marks grouped by MarkTypes key; each list is sorted by start when it is
        /// assigned through HopBufferSorted.
        /// </summary>
        private Dictionary<Object, TLMarkCollection> m_hopBufferSorted;
        /// <summary>
        /// Collection that AddResult fills while a search runs; DoSliceSearch puts an empty one
        /// here before starting the sessions.
        /// </summary>
        private TLMarkCollection m_hopBufferNew;
        /// <summary>
        /// Per-type partner of m_hopBufferNew, keyed by the MarkTypes that AddResult chooses.
        /// </summary>
        private Dictionary<Object, TLMarkCollection> m_hopBufferSortedNew;
        private IMediaDatabase m_mdb;
        private int m_trackIndex;

        private ISearchSession2 m_ssForward;
        private LockHelper m_lhForward = new LockHelper();

        private ISearchSession2 m_ssBackward;
        private LockHelper m_lhBackward = new LockHelper();
    
        /// <summary>
        /// Forward session over the time from the replay position to m_maxTime; it and
        /// m_ssBackwardRequired are the sessions the constructor creates and DoSliceSearch starts.
        /// </summary>
        private ISearchSession2 m_ssForwardRequired;
        /// <summary>
        /// Running flag and result count for m_ssForwardRequired; the result handler also locks on
        /// this object.
        /// </summary>
        private LockHelper m_lhForwardRequired = new LockHelper();

        private ISearchSession2 m_ssBackwardRequired;
        private LockHelper m_lhBackwardRequired = new LockHelper();

        /// <summary>
        /// Set to false only inside DoSliceSearch and back to true in its finally block; Position
        /// starts nothing while it is false.
        /// </summary>
        private bool m_ssTimeSliceFinished = true;
        private LockHelper m_ssTimeSliceLock = new LockHelper();

        /// <summary>
        /// Lower bound of the backward search, 2000-01-01 UTC as set by the constructor.
        /// </summary>
        private DateTime m_minTime;
        private DateTime m_minTimeInit;
        /// <summary>
        /// Upper bound of the forward search, one day after the construction time, so neither
        /// search covers marks later than that.
        /// </summary>
        private DateTime m_maxTime;
        private DateTime m_maxTimeInit;
        /// <summary>
        /// Position handed to the latest DoHopSearch; it splits the backward and forward search
        /// windows.
        /// </summary>
        private DateTime m_curReplayPos;
        /// <summary>
        /// 10 × 60 × 1000 × 1000 ticks of 100 ns each is 60 seconds; Position searches again once
        /// more wall-clock time than this has passed since the last search.
        /// </summary>
        private static long s_minuteTick = 10 * 60 * 1000 * 1000;

        /// <summary>
        /// Mark with the latest start seen by the current search, later pulled earlier by
        /// HopBufferSorted; with m_firstEvent it bounds the span that Position treats as loaded.
        /// </summary>
        private TLMark m_lastEvent;
        private TLMark m_firstEvent;
        private bool m_searchAlarms = false;
        /// <summary>
        /// When true, the next DoSliceSearch rebuilds the event and identifier filters, and
        /// Position searches without the 30-second check.
        /// </summary>
        private bool m_ssTimeSliceUpdateFilters = true;
        private DateTime m_posUtc;
        /// <summary>
        /// Position as milliseconds since 2000, the unit of the mark offsets it is compared with.
        /// </summary>
        private UInt64 m_posMSec2000Utc;
        /// <summary>
        /// Wall-clock ticks (DateTime.Now) at the last search start, used for the one-minute
        /// refresh.
        /// </summary>
        private long m_lastSearch = 0;
        private int mycount;

        private static int s_numEvents = 75;
        private static MarkTypes s_hopFilter = MarkTypes.No;
        private static int count = 0;

        private delegate void HopFilterChangedEvent();
        private static event HopFilterChangedEvent HopFilterChanged;
        /// <summary>
        /// Static, so one assignment changes the filter for every instance and raises
        /// HopFilterChanged, which makes each subscribed instance rebuild its filters and search
        /// again.
        /// </summary>
        public static MarkTypes HopFilter
        {
            set
            {
                s_hopFilter = value;
                if (HopFilterChanged != null) HopFilterChanged();
            }
        }
        
        public bool SearchAlarms
        {
            set
            {
                // A repeated value does nothing; a change flags the filters and reapplies the
                // current position, so alarm event types are added or dropped right away.
                if (m_searchAlarms != value)
                {
                    m_searchAlarms = value;
                    m_ssTimeSliceUpdateFilters = true;
                    Position = m_posUtc;
                }
            }
        }

        static Ixdalin.VideoSDK.MediaDatabase.PlaybackController s_playbackController = null;
        /// <summary>
        /// Instances subscribe to PlaybackTime only in their constructor, so only instances created
        /// after this is set follow the controller.
        /// </summary>
        public static Ixdalin.VideoSDK.MediaDatabase.PlaybackController PlaybackController
        {
            set
            {
                s_playbackController = value;
            }
        }

        public DateTime Position
        {
            set
            {
                m_posUtc = value;
                // Kept in milliseconds since 2000 so the test below can compare it directly with
                // the marks' UInt64 offsets.
                m_posMSec2000Utc = Time.getms2000(m_posUtc);
                if (m_ssTimeSliceFinished == true)
                {

                    // If the parent reader has marks of a kind but the published buffer has no key
                    // for it, the filters are rebuilt; relay, contact and system all map to
                    // InputAlarmRecording, so they share one key check.
                    if (!HopBufferSorted.ContainsKey(MarkTypes.MotionRecording) && m_parent.MarksMotion.Count > 0)
                        m_ssTimeSliceUpdateFilters = true;
                    else if (!HopBufferSorted.ContainsKey(MarkTypes.InputAlarmRecording) && m_parent.MarksRelay.Count > 0)
                        m_ssTimeSliceUpdateFilters = true;
                    else if (!HopBufferSorted.ContainsKey(MarkTypes.InputAlarmRecording) && m_parent.MarksContact.Count > 0)
                        m_ssTimeSliceUpdateFilters = true;
                    else if (!HopBufferSorted.ContainsKey(MarkTypes.InputAlarmRecording) && m_parent.MarksSystem.Count > 0)
                        m_ssTimeSliceUpdateFilters = true;
                    else if (!HopBufferSorted.ContainsKey(MarkTypes.VideoLossRecording) && m_parent.MarksVideoLoss.Count > 0)
                        m_ssTimeSliceUpdateFilters = true;

                    // With no filter change, positions less than 300,000,000 ticks (30 seconds)
                    // from the last search position return early, e.g. moving from 12:00:00 to
                    // 12:00:20.
                    if (!m_ssTimeSliceUpdateFilters)
                    {
                        long tickDiff = 0;
                        // The absolute difference is built by branch, so moving backward and
                        // forward count the same.
                        if (this.m_posmTickLastSearch > value.Ticks)
                            tickDiff = this.m_posmTickLastSearch - value.Ticks;
                        else
                            tickDiff = value.Ticks - this.m_posmTickLastSearch;

                        if (tickDiff < 30 * 10 * 1000 * 1000)
                            return;
                    }

                        
                    // A search starts when nothing is loaded, when the position is at or before
                    // the first loaded mark or at or after the last while the matching helper
                    // counted results, when a minute has passed, or when the filters changed.
                    // m_lastEvent is read only after m_firstEvent is found non-null; UpdateRange
                    // sets both on the same call.
                    if (  this.m_firstEvent == null ||
                            (this.m_firstEvent.StartUTCMsec2000Offset >= m_posMSec2000Utc && this.m_lhBackward.NoResults > 0) ||
                            (this.m_lastEvent.EndUTCMsec2000Offset <= m_posMSec2000Utc && this.m_lhForward.NoResults > 0) ||
                            (DateTime.Now.Ticks - m_lastSearch > s_minuteTick) ||
                            (m_ssTimeSliceUpdateFilters) )
                    {
                        // Both clocks are recorded before the search starts, so the 30-second and
                        // one-minute checks measure from this call.
                        m_lastSearch = DateTime.Now.Ticks;
                        m_posmTickLastSearch = value.Ticks;
                        DoHopSearch(value);  
                    }
                                      
                }

            }
        }

        public Dictionary<Object, TLMarkCollection> HopBufferSorted
        {
            get 
            {
                // Only the read of the reference is locked; callers then use the dictionary
                // without the lock.
                lock (this.m_hopBufferSorted)
                {
                    return this.m_hopBufferSorted;
                }
            }
            set 
            {
                // Locks the dictionary being replaced, then puts the new one in its place and
                // works on it.
                lock (this.m_hopBufferSorted)
                {
                    this.m_hopBufferSorted = value;
                    // Keys are stored as object and cast to MarkTypes by the foreach, so every key
                    // must be a MarkTypes value.
                    foreach (MarkTypes tmpType in this.m_hopBufferSorted.Keys)
                    {
                        TLMarkCollection tmpColl = this.m_hopBufferSorted[tmpType];
                        // Sorts each list in place by offset start, so the index picks below take
                        // marks in time order.
                        tmpColl.SortByStart();
                        TLMark tmpMarkFirst = null;
                        TLMark tmpMarkLast = null;
                        
                        // With more than 11 marks the fifth from each end is taken, e.g. 20 marks
                        // give indexes 4 and 15, so the loaded span stops four marks short of each
                        // edge and Position can search again before the outermost marks. With 3 to
                        // 11 marks the end marks are used, and with 0 to 2 none.
                        if (tmpColl.Count > 11) //Number in sortedcollection is not limited
                        {
                            tmpMarkFirst = tmpColl[4] as TLMark;
                            tmpMarkLast = tmpColl[tmpColl.Count-5] as TLMark;
                        }
                        else if (tmpColl.Count > 2)
                        {
                            tmpMarkFirst = tmpColl[0] as TLMark;
                            tmpMarkLast = tmpColl[tmpColl.Count-1] as TLMark;
                        }
                        // Only narrows: the first mark can move later and the last mark earlier,
                        // so across all types the tightest bounds win.
                        if (tmpMarkFirst != null && tmpMarkFirst.StartUTCMsec2000Offset > this.m_firstEvent.StartUTCMsec2000Offset)
                            this.m_firstEvent = tmpMarkFirst;
                        if (tmpMarkLast != null && tmpMarkLast.EndUTCMsec2000Offset < this.m_lastEvent.EndUTCMsec2000Offset)
                            this.m_lastEvent = tmpMarkLast;
                    }
                }
            }
        }

        public TLMarkCollection HopBuffer
        {
            get 
            {
                lock (this.m_hopBuffer)
                {
                    return this.m_hopBuffer;
                }
            }
            set 
            {
                lock (this.m_hopBuffer)
                {
                    this.m_hopBuffer = value;
                }
            }
        }

        private void s_playbackController_PlaybackTime(Ixdalin.VideoSDK.MediaDatabase.Time64 CurrentPlaybackTime)
        {
            // Hands the controller's playback time to Position, which decides whether a search is
            // needed.
            Position = CurrentPlaybackTime.UTC;
        }

        /// <summary>
        /// Reader whose MarksMotion, MarksRelay, MarksContact, MarksSystem, MarksVideoLoss and
        /// MarksVideoSignal counts decide which alarm types get searched.
        /// </summary>
        private TLDatabaseReader m_parent;

        /// <summary>
        /// Searches the hop marks of one track, backward and forward from the replay position.
        /// </summary>
        public TLHopSearch(IMediaDatabase mdb, int trackIndex, TLDatabaseReader parent)
        {
            m_mdb = mdb;
            m_trackIndex = trackIndex;
            m_parent = parent;
            m_hopBuffer = new TLMarkCollection();
            m_hopBufferSorted = new Dictionary<Object, TLMarkCollection>();
            m_hopBufferNew = new TLMarkCollection();
            m_hopBufferSortedNew = new Dictionary<Object, TLMarkCollection>();
            m_minTimeInit = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            m_maxTimeInit = DateTime.UtcNow.AddDays(1);
            m_minTime = m_minTimeInit;
            m_maxTime = m_maxTimeInit;
            // Without a database no sessions exist; DoHopSearch then returns at once and
            // DoSliceSearch would return at its null check.
            if (m_mdb != null)
            {
                // Both sessions share one pair of handlers, which tell them apart by comparing
                // references.
                Ixdalin.VideoSDK.MediaDatabase.SearchSession backward = m_mdb.CreateSearchSession();
                backward.ResultAvailable += SliceSearch_ResultAvailableRequired;
                backward.Progress += SliceSearch_ProgressRequired;
                m_ssBackwardRequired = backward;
                Ixdalin.VideoSDK.MediaDatabase.SearchSession forward = m_mdb.CreateSearchSession();
                forward.ResultAvailable += SliceSearch_ResultAvailableRequired;
                forward.Progress += SliceSearch_ProgressRequired;
                m_ssForwardRequired = forward;
            }
            // The static event keeps a reference to this instance until Dispose removes the
            // handler.
            HopFilterChanged += TLHopSearch_HopFilterChanged;
            if (s_playbackController != null)
                s_playbackController.PlaybackTime += s_playbackController_PlaybackTime;
        }

        /// <summary>
        /// Starts the backward search up to the replay position and the forward search from it
        /// into fresh buffers that replace the visible ones
        /// when both finish. The filters are rebuilt first when they changed.
        /// </summary>
        private void DoSliceSearch()
        {
            // Serialises calls that can come from the playback event and from filter changes.
            lock (m_ssTimeSliceLock)
            {
                // After Dispose the sessions are null and no search starts.
                if (m_ssBackwardRequired == null || m_ssForwardRequired == null)
                    return;
                m_ssTimeSliceFinished = false;
                try
                {
                    // Both sessions are stopped before the buffers and range are reset for the new
                    // run.
                    m_ssBackwardRequired.Stop();
                    m_ssForwardRequired.Stop();
                    m_hopBufferNew = new TLMarkCollection();
                    m_hopBufferSortedNew = new Dictionary<Object, TLMarkCollection>();
                    // Clearing the range lets UpdateRange start a new span from the first result;
                    // Position reads a null m_firstEvent as nothing loaded.
                    m_firstEvent = null;
                    m_lastEvent = null;
                    if (m_ssTimeSliceUpdateFilters)
                    {
                        AddEventFilter(m_ssBackwardRequired, m_searchAlarms);
                        AddEventFilter(m_ssForwardRequired, m_searchAlarms);
                        m_ssBackwardRequired.AddIdentifierFilter(m_trackIndex);
                        m_ssForwardRequired.AddIdentifierFilter(m_trackIndex);
                        m_ssTimeSliceUpdateFilters = false;
                    }
                    // Backward covers m_minTime to the replay position and forward covers the
                    // replay position to m_maxTime.
                    Ixdalin.VideoSDK.MediaDatabase.Time64 min = new Ixdalin.VideoSDK.MediaDatabase.Time64Class();
                    min.UTC = m_minTime;
                    Ixdalin.VideoSDK.MediaDatabase.Time64 pos = new Ixdalin.VideoSDK.MediaDatabase.Time64Class();
                    pos.UTC = m_curReplayPos;
                    Ixdalin.VideoSDK.MediaDatabase.Time64 max = new Ixdalin.VideoSDK.MediaDatabase.Time64Class();
                    max.UTC = m_maxTime;
                    m_ssBackwardRequired.StartTimeFilter = min;
                    m_ssBackwardRequired.EndTimeFilter = pos;
                    m_ssForwardRequired.StartTimeFilter = pos;
                    m_ssForwardRequired.EndTimeFilter = max;
                    // Counters are reset under the same locks the result handler takes, and before
                    // Start, so results of this run are counted from zero.
                    lock (m_lhBackwardRequired)
                    {
                        m_lhBackwardRequired.Running = true;
                        m_lhBackwardRequired.NoResults = 0;
                    }
                    lock (m_lhForwardRequired)
                    {
                        m_lhForwardRequired.Running = true;
                        m_lhForwardRequired.NoResults = 0;
                    }
                    m_ssBackwardRequired.Start(5000);
                    m_ssForwardRequired.Start(5000);
                }
                catch (Exception ex)
                {
                    PrintMessage(ex.ToString() + ": DoSliceSearch");
                }
                finally
                {
                    // Runs after an exception too, so a failed start does not leave Position
                    // blocked.
                    m_ssTimeSliceFinished = true;
                }
            }
        }

        public void Dispose()
        {
            // Removing this instance from the static events stops them from calling it after
            // disposal.
            HopFilterChanged -= TLHopSearch_HopFilterChanged;
            if (s_playbackController != null)
                s_playbackController.PlaybackTime -= s_playbackController_PlaybackTime;
            var backward = m_ssBackwardRequired as Ixdalin.VideoSDK.MediaDatabase.SearchSession;
            if (backward != null)
            {
                backward.ResultAvailable -= SliceSearch_ResultAvailableRequired;
                backward.Progress -= SliceSearch_ProgressRequired;
                backward.Stop();
            }
            var forward = m_ssForwardRequired as Ixdalin.VideoSDK.MediaDatabase.SearchSession;
            if (forward != null)
            {
                forward.ResultAvailable -= SliceSearch_ResultAvailableRequired;
                forward.Progress -= SliceSearch_ProgressRequired;
                forward.Stop();
            }
            // Cleared so any later DoSliceSearch returns at its null check.
            m_ssBackwardRequired = null;
            m_ssForwardRequired = null;
        }

        private void DoHopSearch(DateTime curReplayPos)
        {
            // Returns without a database; otherwise the position is stored for DoSliceSearch to
            // read.
            if (m_mdb == null) return;
            
            this.m_curReplayPos = curReplayPos;
            DoSliceSearch();
        }

        /// <summary>
        /// Raised by the static HopFilter setter; flagging the filters makes Position skip the
        /// 30-second check and search.
        /// </summary>
        private void TLHopSearch_HopFilterChanged()
        {
            m_ssTimeSliceUpdateFilters = true;
            Position = m_posUtc;
        }

        private void SliceSearch_ResultAvailable(Ixdalin.VideoSDK.MediaDatabase.SearchTypeEnum Type, Ixdalin.VideoSDK.MediaDatabase.SearchResult Result, Ixdalin.VideoSDK.MediaDatabase.SearchSession SearchSession)
        {
            if ((object)SearchSession == (object)m_ssBackward)
            {
                lock (m_lhBackward)
                {
                    if (m_lhBackward.Running == true)
                    {
                        m_lhBackward.NoResults++;
                        AddResult(Result);
                    }
                }
            }
            else if ((object)SearchSession == (object)m_ssForward)
            {
                lock (m_lhForward)
                {
                    if (m_lhForward.Running == true)
                    {
                        m_lhForward.NoResults++;
                        AddResult(Result);
                    }
                }
            }
        }

        /// <summary>
        /// Called by both sessions; a result is counted and kept only while the matching helper is
        /// Running, so anything that arrives after that session reported 100 percent is dropped.
        /// </summary>
        private void SliceSearch_ResultAvailableRequired(Ixdalin.VideoSDK.MediaDatabase.SearchTypeEnum Type, Ixdalin.VideoSDK.MediaDatabase.SearchResult Result, Ixdalin.VideoSDK.MediaDatabase.SearchSession SearchSession)
        {
            if ((object)SearchSession == (object)m_ssBackwardRequired)
            {
                lock (m_lhBackwardRequired)
                {
                    if (m_lhBackwardRequired.Running == true)
                    {
                        m_lhBackwardRequired.NoResults++;
                        AddResult(Result);
                    }
                }
            }
            else if ((object)SearchSession == (object)m_ssForwardRequired)
            {
                lock (m_lhForwardRequired)
                {
                    if (m_lhForwardRequired.Running == true)
                    {
                        m_lhForwardRequired.NoResults++;
                        AddResult(Result);
                    }
                }
            }
        }
    
        private void SliceSearch_ProgressRequired(int Progress, Ixdalin.VideoSDK.MediaDatabase.SearchSession SearchSession)
        {
            // Progress 100 marks a session as done; the new buffers are published only once both
            // are done.
            if (Progress == 100)
            {
                if ((object)SearchSession == (object)m_ssBackwardRequired)
                {
                    this.m_lhBackwardRequired.Running = false;
                }
                else if ((object)SearchSession == (object)m_ssForwardRequired)
                {
                    this.m_lhForwardRequired.Running = false;
                }

                if (this.m_lhBackwardRequired.Running == false && this.m_lhForwardRequired.Running == false)
                {
                    // Publishing goes through the setters, so HopBufferSorted also sorts each list
                    // and narrows the loaded range.
                    this.HopBuffer = this.m_hopBufferNew;
                    this.HopBufferSorted = this.m_hopBufferSortedNew;
                    // HopSearchFinished is static, so its subscribers hear about completed
                    // searches from every instance.
                    if (HopSearchFinished != null) HopSearchFinished();
                }
            }
        }

        public delegate void HopSearchFinishedEvent();
        public static event HopSearchFinishedEvent HopSearchFinished;

        /// <summary>
        /// Maps a database event type to a mark type: contact, relay and system all become
        /// InputAlarmRecording, and video loss and video signal both become VideoLossRecording;
        /// unlisted types stay No and are dropped.
        /// </summary>
        private void AddResult(Ixdalin.VideoSDK.MediaDatabase.SearchResult Result)
        {            
            MarkTypes tmpType = MarkTypes.No;

            switch (Result.EventType)
            {
                case EventTypeEnum.eteAudioRecorded:
                    tmpType = MarkTypes.Audio;
                    break;
                case EventTypeEnum.eteContact:
                    tmpType = MarkTypes.InputAlarmRecording;
                    break;
                case EventTypeEnum.eteMotion:
                    tmpType = MarkTypes.MotionRecording;
                    break;
                case EventTypeEnum.eteNone:
                    tmpType = MarkTypes.NoRecording;
                    break;
                case EventTypeEnum.eteProtected:
                    tmpType = MarkTypes.Protected;
                    break;
                case EventTypeEnum.eteRelay:
                    tmpType = MarkTypes.InputAlarmRecording;
                    break;
                case EventTypeEnum.eteSystem:
                    tmpType = MarkTypes.InputAlarmRecording;
                    break;
                case EventTypeEnum.eteVideoLoss:
                    tmpType = MarkTypes.VideoLossRecording;
                    break;
                case EventTypeEnum.eteVideoRecorded:
                    tmpType = MarkTypes.NormalRecording;
                    break;
                case EventTypeEnum.eteVideoSignal:
                    tmpType = MarkTypes.VideoLossRecording;
                    break;
                case EventTypeEnum.eteBookmark:
                    tmpType = MarkTypes.Bookmark;
                    break;
            }
            if (tmpType != MarkTypes.No)
            {
                    // TimeInterval64 puts start and end in order if reversed and clamps times
                    // before 2000 to zero.
                    TLMark tmpMark = new TLMark(tmpType, new TimeInterval64(Result.StartTime, Result.EndTime), Result.Text);
            
                    UpdateRange(tmpMark, ref this.m_firstEvent, ref this.m_lastEvent);

                // Each mark goes into the flat list and into its type's list, which is created on
                // the first mark of that type.
                this.m_hopBufferNew.Add(tmpMark);
                TLMarkCollection tmpColl = null;

                if (!this.m_hopBufferSortedNew.TryGetValue(tmpType, out tmpColl))
                {
                    tmpColl = new TLMarkCollection();
                    this.m_hopBufferSortedNew.Add(tmpType, tmpColl);
                }
                tmpColl.Add(tmpMark);

            }
        }

        /// <summary>
        /// Tracks the earliest and latest marks by start time: the first call sets both; later
        /// marks replace last if they start after it, or else first if they start before it. Starts
        /// 100, 50, 200 give first 50 and last 200; equal starts change nothing.
        /// </summary>
        private void UpdateRange(TLMark newVal, ref TLMark first, ref TLMark last)
        {
            if (first == null && last == null)
            {
                first = newVal;
                last = newVal;
                return;
            }
            if (newVal.StartUTCMsec2000Offset > last.StartUTCMsec2000Offset)
            {
                last = newVal;
                return;
            }
            if (newVal.StartUTCMsec2000Offset < first.StartUTCMsec2000Offset)
            {
                first = newVal;
                return;
            }
        }

        private void AddEventFilter(ISearchSession ss, bool searchAlarms)
        {
            // The filter is cleared and rebuilt. Alarm types are added only when searchAlarms is
            // set, each when HopFilter has the matching flag or the parent reader already has
            // marks of that kind; the recording types below are added every time.
            ss.ClearEventFilter();

            if (searchAlarms)
            {
                // Each add has its own try, so a type the session rejects does not keep the other
                // types out.
                try
                {
                    if ((s_hopFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording ||m_parent.MarksContact.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteContact);
                }
                catch (Exception ex)
                {
                    PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteContact");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording ||m_parent.MarksRelay.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteRelay);
                }
                catch (Exception ex)
                {
                    PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteRelay");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording ||m_parent.MarksSystem.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteSystem);
                }
                catch (Exception ex)
                {
                    PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteSystem");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.MotionRecording) == MarkTypes.MotionRecording ||m_parent.MarksMotion.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteMotion);
                }
                catch (Exception ex)
                {
                    PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteMotion");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording ||m_parent.MarksVideoLoss.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteVideoLoss);
                }
                catch (Exception ex)
                {
                    PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteVideoLoss");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording ||m_parent.MarksVideoSignal.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteVideoSignal);
                }
                catch (Exception ex)
                {
                    PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteVideoSignal");
                }
            }

            try
            {
                ss.AddEventFilter(EventTypeEnum.eteAudioRecorded);
            }
            catch (Exception ex)
            {
                PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteAudioRecorded");
            }
            try
            {
                ss.AddEventFilter(EventTypeEnum.eteNone);
            }
            catch (Exception ex)
            {
                PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteNone");
            }
            try
            {
                ss.AddEventFilter(EventTypeEnum.eteProtected);
            }
            catch (Exception ex)
            {
                PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteProtected");
            }
            try
            {
                ss.AddEventFilter(EventTypeEnum.eteBookmark);
            }
            catch (Exception ex)
            {
                PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteBookmark");
            }
            try
            {
                ss.AddEventFilter(EventTypeEnum.eteVideoRecorded);
            }
            catch (Exception ex)
            {
                PrintMessage(ex.ToString() + ": " + "EventTypeEnum.eteVideoRecorded");
            }
        }

        /// <summary>
        /// Receives the error texts from the catch blocks; its body is empty, so they are dropped.
        /// </summary>
        private void PrintMessage(string message)
        {
        }

        /// <summary>
        /// Holds the Running flag and result count of one session and serves as the lock for them.
        /// </summary>
        private class LockHelper
        {
            public bool Running;
            public int NoResults;
        }
    }
}
