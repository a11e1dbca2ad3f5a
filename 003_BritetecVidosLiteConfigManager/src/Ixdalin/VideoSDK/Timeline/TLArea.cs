/*
 * Draws the timeline rows below a time scale. It turns mouse input into seeks, scrubbing, range
 * selection, wheel speed changes and single steps on a PlaybackController. Line collection changes
 * become TLItems: one per line, or one shared item when collapsed. OnPaint lays the items out from
 * the scrollbar's first index, then draws the playhead, the selection and the search progress.
 * Every seek passes through CheckHopMode, which, when HopFilter is set, can move the target to
 * mark borders using cached span fields. ResetHopValue clears those fields on seeks, speed changes
 * and mark changes.
 */
namespace Ixdalin.VideoSDK.Timeline
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Ixdalin.VideoSDK.GCALib;
    using Ixdalin.VideoSDK.MediaDatabase;
    using System.Drawing.Drawing2D;
    using System.Collections;

    /// <summary>
    /// Area of the timeline that shows the lines, marks, playhead and selection.
    /// </summary>
    internal class TLArea : Panel
    {
        /// <summary>
        /// Held by OnPaint for the whole paint and by UpdateAppearance while the provider's brushes
        /// are refreshed, so a paint never uses a half-updated provider.
        /// </summary>
        private object m_updateAppearanceLock = new object(); 
        /// <summary>
        /// Guards mouseX and mouseY while HoveredPosition, HoveredLine and the right-click hit test
        /// read them; OnMouseMove writes both without taking it.
        /// </summary>
        object mouseLock = new object();
        /// <summary>
        /// Raised from PlaybackController_PlaybackTime with the first time reported after Seek has
        /// set m_seeking.
        /// </summary>
        public delegate void SeekPerformedEvent(Time64 Seek);
        public event SeekPerformedEvent SeekPerformed;

        /// <summary>
        /// The selection setters and the mouse-up that completes a drag pass the earlier time
        /// first; the deselect notification in OnMouseUp passes the two fields as stored.
        /// </summary>
        public delegate void SelectionChangedEvent(DateTime startTimeUTC, DateTime endTimeUTC);
        public event SelectionChangedEvent SelectionChanged;

        /// <summary>
        /// StepPerformed fires once after a burst of Step calls settles (see Stepping);
        /// SteppingStarted fires at the start of every Step that has a controller.
        /// </summary>
        public delegate void StepPerformedEvent();
        public event StepPerformedEvent StepPerformed;
        public event StepPerformedEvent SteppingStarted;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private Container components;

        /// <summary>Provides Playback Control functionality for the Timeline</summary>
        /// <remarks>The UIRC can change the playing speed, step frame-wise, changed the displayed position in the Timeline and sets the PlaybackScale of the Timeline.
        ///  <para>This is done via the PlaybackContoller.</para></remarks>
        private PlaybackController m_playbackController;
        /// <summary>
        /// May stay null: Play still records the speed, while Step, Seek and the wheel handler then
        /// leave playback untouched.
        /// </summary>
        public PlaybackController PlaybackController
        {
            get { return m_playbackController; }
            set { m_playbackController = value; }
        }

        /// <summary>
        /// Source appearance; its AppearanceChanged event makes the provider below rebuild its
        /// brushes.
        /// </summary>
        private TLAppearance m_tlAppearance;
        /// <summary>
        /// Derived drawing resources read by OnPaint, plus the TimelineSearchFilter that every
        /// HopBuffer mark must pass in the mark seeks and the hop border searches.
        /// </summary>
        private TLAppearanceProvider m_tlAppearanceProvider;
        public TLAppearanceProvider TLAppearanceProvider
        { get { return m_tlAppearanceProvider; } }

        /// <summary>
        /// lastValidTime is the target of the last mark seek and lastSearch the moment of the last
        /// mark search; a mark search within two seconds of the previous one starts from
        /// lastValidTime rather than the scale position, so quick repeated presses keep moving from
        /// mark to mark.
        /// </summary>
        private DateTime lastValidTime = DateTime.Now;
        private DateTime lastSearch = DateTime.Now;
        /// <summary>
        /// Chooses which end the progress fill shrinks from in OnPaint; SearchStart resets it to
        /// forward only for internal searches.
        /// </summary>
        private bool searchProgressDirectionIsForward = true;
        /// <summary>
        /// True: OnPaint averages the progress of the TLItems. False: progress comes only from
        /// SearchProgress.
        /// </summary>
        private bool searchIntern = true;
        private TLScale scale;
        private TLVScrollbar scrollbar;
        /// <summary>
        /// Caller-owned line collection; tlItems are built from its change notifications and
        /// reordered to its order when layout suspension ends.
        /// </summary>
        private TLLineCollection lines;

        /// <summary>
        /// While true, line collection changes are queued instead of applied. Setting false replays
        /// the queue oldest first, then reorders tlItems to the order of lines. Setting false when
        /// already false still runs the reorder.
        /// </summary>
        public bool SupendingLayout
        {
            get
            {
                return m_supendingLayout;
            }
            set
            {
                // The flag must be stored before the replay: with it still true,
                // lines_CollectionChanged would put each replayed entry straight back into the
                // queue and the loop would never shrink the queue.
                m_supendingLayout = value;
                if (!value)
                {
                    lock (m_LineCollectionChangedQueue)
                    {
                        while (m_LineCollectionChangedQueue.Count > 0)
                        {
                            lines_CollectionChanged((m_LineCollectionChangedQueue[0] as LineCollectionChangedItem).Action,
                                                    (m_LineCollectionChangedQueue[0] as LineCollectionChangedItem).Line);
                            m_LineCollectionChangedQueue.RemoveAt(0);
                        }
                    }
                    SupendingLayout_UpdateTLItmes();
                }
            }
        }

        private bool collapsed;
        /// <summary>
        /// Rows currently shown. Collapsed, SupendingLayout_UpdateTLItmes and the collapsed add
        /// path replace the whole collection, while the other paths add or remove in place.
        /// </summary>
        private TLItemCollection tlItems;
        /// <summary>
        /// Returns the current collection object; a reference taken earlier keeps pointing at the
        /// old object after tlItems is replaced.
        /// </summary>
        public TLItemCollection TLItmes
        {
            get
            {
                return tlItems;
            }
        }
        /// <summary>
        /// Invalidated whenever the set of TLItems changes so it can redraw to match.
        /// </summary>
        private TLCameraArea cameraArea;
        private int mouseY;
        private int mouseX;
        /// <summary>
        /// X where the left button last went down; a left drag must leave this point by more than
        /// five pixels before a new selection becomes active.
        /// </summary>
        private int mouseXSelection;
        /// <summary>
        /// True between a left press and the next mouse-up; OnMouseMove only scrubs while it is
        /// set.
        /// </summary>
        private bool mouseDown;
        /// <summary>
        /// Filled only by a right press: Bookmark when a bookmark lies within three pixels of the
        /// cursor, Selection when the cursor time lies inside the selection.
        /// </summary>
        private MarkTypes hoveredMarks;
        /// <summary>
        /// True while a non-empty selection is shown; OnPaint draws the selection band only then.
        /// </summary>
        private bool selectionModeActive;
        /// <summary>
        /// Set by hover in OnMouseMove when the cursor is within five pixels of a selection edge; a
        /// following drag moves that edge instead of starting a new selection.
        /// </summary>
        private bool selectionStartHovered;
        private bool selectionEndHovered;
        private string hoveredMarkText = "";
        /// <summary>
        /// Start of the bookmark found by the last right press; HoveredPosition returns it only
        /// while the Bookmark bit is set.
        /// </summary>
        private Time64 hoveredPositionMouseDown = new Time64Class();
        private DateTime selectionStart = DateTime.Now;
        private DateTime selectionEnd = DateTime.Now;
        /// <summary>
        /// Set after a completed selection is reported, so a later mouse-up that leaves no active
        /// selection sends one SelectionChanged to announce the deselection.
        /// </summary>
        private bool throwDeselectEvent;
        /// <summary>
        /// searchStarted blocks selection editing and new searches; searchProgress is a percentage
        /// from 0 to 100 that sizes the progress fill.
        /// </summary>
        private bool searchStarted;
        private int searchProgress;

        /// <summary>
        /// When a drag starts during playback the speed is saved in m_scratchBeforeSpeed and
        /// playback pauses; the next left mouse-up resumes at the saved speed.
        /// </summary>
        private bool m_scratchSpeedHandlingOn;
        private int m_scratchBeforeSpeed;
        /// <summary>
        /// Set by Seek and cleared by the next playback time report, which is then treated as the
        /// seek's answer instead of being hop-checked.
        /// </summary>
        private bool m_seeking = false;
        /// <summary>
        /// Last speed given to Play or reported through PlaybackController_PlaybackSpeed; zero
        /// means paused and the sign gives the direction used by wheel, step and hop decisions.
        /// </summary>
        private int m_playbackSpeed = 0;

        private object m_hopFilterLock = new object();
        private MarkTypes m_hopFilter = MarkTypes.No;
        /// <summary>
        /// Mark types that hop mode plays through; MarkTypes.No turns hop mode off. Each set is
        /// also pushed to TLHopSearch.HopFilter under the same lock.
        /// </summary>
        public MarkTypes HopFilter
        {
            get
            {
                lock (m_hopFilterLock)
                {
                    return m_hopFilter;
                }
            }
            set
            {
                lock (m_hopFilterLock)
                {
                    m_hopFilter = value;
                    TLHopSearch.HopFilter = value;
                }
            }
        }
        /// <summary>Holds the most applicable MarkTypes to be used for HopFilter in calculations</summary>
        private MarkTypes m_hopFilterWork = MarkTypes.No;
        /// <summary>
        /// Cached hop span: m_minHopTime to m_maxHopTime is the union of overlapping filtered marks
        /// that contains the last checked position. Starting values of now plus and minus five
        /// years mean no span, since min then lies after max.
        /// </summary>
        private DateTime m_minHopTime = DateTime.Now.AddYears(5);
        private DateTime m_maxHopTime = DateTime.Now.AddYears(-5);
        /// <summary>
        /// Each DateTime border has a twin in ms2000 form, compared against the marks' millisecond
        /// offsets; both forms are always updated together.
        /// </summary>
        private ulong m_minHopTimeMs2000 = Time.getms2000(DateTime.Now.AddYears(5));
        private ulong m_maxHopTimeMs2000 = Time.getms2000(DateTime.Now.AddYears(-5));
        /// <summary>
        /// Jump borders: the nearest filtered mark end before the span and the nearest mark start
        /// after it, computed by ExpandHopBorders once the span stops growing.
        /// </summary>
        private DateTime m_minHopTimeJump = DateTime.Now.AddYears(5);
        private DateTime m_maxHopTimeJump = DateTime.Now.AddYears(-5);
        private ulong m_minHopTimeJumpMs2000 = Time.getms2000(DateTime.Now.AddYears(5));
        private ulong m_maxHopTimeJumpMs2000 = Time.getms2000(DateTime.Now.AddYears(-5));
        /// <summary>
        /// Copies of the jump borders taken before the neighbour scan; a jump border still equal to
        /// its copy means no neighbouring mark was found on that side, and CheckHopMode's shortcut
        /// then stays off.
        /// </summary>
        private DateTime m_minHopTimeJumpInit = DateTime.Now.AddYears(5);
        private DateTime m_maxHopTimeJumpInit = DateTime.Now.AddYears(-5);
        private ulong m_minHopTimeJumpInitMs2000 = Time.getms2000(DateTime.Now.AddYears(5));
        private ulong m_maxHopTimeJumpInitMs2000 = Time.getms2000(DateTime.Now.AddYears(-5));
        /// <summary>
        /// Limits border computation to once per reset; CheckHopMode sets it before any nested seek
        /// and ResetHopValue clears it.
        /// </summary>
        private bool m_hopDataChecked = false;

        private bool m_supendingLayout;
        /// <summary>
        /// Queue of LineCollectionChangedItem entries, locked on itself, filled while
        /// SupendingLayout is true.
        /// </summary>
        private ArrayList m_LineCollectionChangedQueue = new ArrayList();

        ///<summary>Used to detect dragging after a left mouse down</summary>
        private int m_lastMouseDownPosX;
        /// <summary>
        /// Time of the previous left press; a press within 100 ms of it does not seek.
        /// </summary>
        private DateTime m_lastMouseDown = DateTime.Now;
        /// <summary>
        /// Immutable record of one deferred line collection notification.
        /// </summary>
        private class LineCollectionChangedItem
        {
            TLLineCollection.Action m_action;
            public TLLineCollection.Action Action
            {
                get
                {
                    return m_action;
                }
            }
            ILine m_line;
            public ILine Line
            {
                get
                {
                    return m_line;
                }
            }
            public LineCollectionChangedItem(TLLineCollection.Action action,
                                             ILine line)
            {
                m_action = action;
                m_line = line;
            }
        }

        ///<summary>Provides customizations for the timeline based on controlling by the user</summary>
        ///<param name="lines">Lines that should be availabla as default</param>
        public TLArea(TLLineCollection lines, TLAppearance appearance)
        {
            m_tlAppearance = appearance;
            // Subscribing here makes every later appearance change rebuild the provider through
            // UpdateAppearance; the call below fills it once before any child control exists.
            m_tlAppearance.AppearanceChanged += new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);
            m_tlAppearanceProvider = new TLAppearanceProvider();
            UpdateAppearance(appearance);

            // Required designer variable.
            this.InitializeComponent();


            // OnPaint redraws every row, the playhead and the selection on each invalidate;
            // painting everything in WM_PAINT into a double buffer keeps those full redraws from
            // flickering.
            this.SetStyle(ControlStyles.UserPaint
                        | ControlStyles.AllPaintingInWmPaint
                        | ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserMouse, true);

            // The scrollbar's value is the index of the first TLItem drawn, so its maximum is kept
            // at one less than the item count as items come and go.
            scrollbar = new TLVScrollbar(this, appearance);
            scrollbar.Dock = DockStyle.Right;

            scrollbar.Maximum = 0;
            scrollbar.Minimum = 0;
            scrollbar.Value = 0;

            scrollbar.ValueChanged += new EventHandler(scrollbar_ValueChanged);

            this.Controls.Add(scrollbar);

            // The scale sits on top; its height is the vertical offset of the first row in
            // painting, hit testing and fitting.
            scale = new TLScale(this, appearance);
            scale.Dock = DockStyle.Top;
            scale.Scroll += new TLScale.ScrollEvent(scale_Scroll);
            this.Controls.Add(scale);

            this.lines = lines;

            this.lines.CollectionChanged += new TLLineCollection.CollectionChangedEvent(lines_CollectionChanged);
            // TLDatabaseReader.DataChanged, TLHopSearch.HopSearchFinished and
            // TLLine.MarkDataChanged are static events; they keep this instance reachable until
            // Dispose removes the handlers.
            TLDatabaseReader.DataChanged += new TLDatabaseReader.DataChangedEvent(TLDatabaseReader_DataChanged);

            // Every scale repaint invalidates the area so the playhead line and the selection band
            // follow the scale.
            scale.Paint += new System.Windows.Forms.PaintEventHandler(scale_Paint);

            // Create timeline of lines with only one lane
            tlItems = new TLItemCollection();

            TLHopSearch.HopSearchFinished += new TLHopSearch.HopSearchFinishedEvent(TLHopSearch_HopSearchFinished);
            TLLine.MarkDataChanged += new TLLine.MarkDataChangedEvent(TLLine_MarkDataChanged);

            scale.MouseUp += new MouseEventHandler(scale_MouseUp);
        }    

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Each -= passes a new delegate; removal still works because delegates compare equal
            // by target and method.
            if (disposing == true)
            {
                m_tlAppearance.AppearanceChanged -= new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);
                scrollbar.ValueChanged -= new EventHandler(scrollbar_ValueChanged);
                scale.Scroll -= new Ixdalin.VideoSDK.Timeline.TLScale.ScrollEvent(scale_Scroll);
                lines.CollectionChanged -= new TLLineCollection.CollectionChangedEvent(lines_CollectionChanged);
                TLDatabaseReader.DataChanged -= new TLDatabaseReader.DataChangedEvent(TLDatabaseReader_DataChanged);
                scale.Paint -= new System.Windows.Forms.PaintEventHandler(scale_Paint);
                TLHopSearch.HopSearchFinished -= new TLHopSearch.HopSearchFinishedEvent(TLHopSearch_HopSearchFinished);
                TLLine.MarkDataChanged -= new TLLine.MarkDataChangedEvent(TLLine_MarkDataChanged);
                scale.MouseUp -= new MouseEventHandler(scale_MouseUp);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        /// <summary>holds the beginning of the selected timeline</summary>
        public DateTime SelectionStart
        {
            get
            {
                return selectionStart;
            }
            set
            {
                // Writing the property, unlike the direct field writes made by the mouse handlers,
                // recomputes selectionModeActive, reports the ordered range, rebuilds the selected
                // slices and repaints.
                selectionStart = value;
                if (selectionStart != selectionEnd)
                {
                    selectionModeActive = true;
                }
                else
                {
                    selectionModeActive = false;
                }
                if (this.SelectionChanged != null)
                {
                    if (selectionStart < selectionEnd)
                    {
                        this.SelectionChanged(selectionStart, selectionEnd);
                    }
                    else
                    {
                        this.SelectionChanged(selectionEnd, selectionStart);
                    }
                }

                // Slices are cleared first so a selection that became empty leaves none behind.
                ClearSelectedSlices();
                if (selectionModeActive)
                {
                    FillSelectedSlices();
                }
                Invalidate();
            }
        }

        /// <summary>holds the end of the selected timeline</summary>
        public DateTime SelectionEnd
        {
            get
            {
                return selectionEnd;
            }
            set
            {
                // Same steps as SelectionStart, except that no repaint is requested here.
                selectionEnd = value;
                if (selectionStart != selectionEnd)
                {
                    selectionModeActive = true;
                }
                else
                {
                    selectionModeActive = false;
                }
                if (this.SelectionChanged != null)
                {
                    if (selectionStart < selectionEnd)
                    {
                        this.SelectionChanged(selectionStart, selectionEnd);
                    }
                    else
                    {
                        this.SelectionChanged(selectionEnd, selectionStart);
                    }
                }

                ClearSelectedSlices();
                if (selectionModeActive)
                {
                    FillSelectedSlices();
                }
            }
        }

        /// <summary>Flags which Mark is highlighted </summary>
        public MarkTypes HoveredMarks
        {
            get
            {
                return hoveredMarks;
            }
        }

        /// <summary>Holds the Description of a Bookmark, when a Bookmark is hovered in the Timeline.</summary>
        public string HoveredMarkText
        {
            get
            {
                // Empty unless the last right press found a bookmark.
                if ((hoveredMarks & MarkTypes.Bookmark) == MarkTypes.Bookmark)
                {
                    return hoveredMarkText;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>Holds the position in the TimelineLine when a Bookmark is hovered </summary>
        public Time64 HoveredPosition
        {
            get
            {
                // Bookmark hovered: its start. Otherwise the time under the last recorded mouse X,
                // which moves with every mouse move.
                if ((hoveredMarks & MarkTypes.Bookmark) == MarkTypes.Bookmark)
                {
                    return hoveredPositionMouseDown;
                }
                else
                {
                    DateTime hoveredTime;
                    lock (mouseLock)
                    {
                        hoveredTime = TimelineScale.toTime(mouseX);
                    }
                    Time64 hoveredTime64 = new Time64Class();
                    hoveredTime64.UTC = hoveredTime;
                    return hoveredTime64;
                }
            }
        }

        /// <summary>Holds the hovered line in the TimelineLine</summary>
        public ILineCollection HoveredLine
        {
            get
            {
                ILineCollection hoveredLines;
                lock (tlItems)
                {
                    // Refreshes every line's selected slices as a side effect of reading this
                    // property.
                    FillSelectedSlices();
                    if (collapsed)
                    {
                        // Collapsed: all lines share one row, so the area's own line collection is
                        // returned, not a copy.
                        hoveredLines = this.lines;
                    }
                    else
                    {
                        int i;
                        bool found = false;
                        lock (mouseLock)
                        {
                            // Rows are stacked from the bottom of the scale, beginning with item
                            // zero. Example: scale 20 px, rows 30 px each, mouseY 55: item 0
                            // covers 20 to 49, item 1 covers 50 to 79, so i ends at 1.
                            int height = scale.Height;
                            for (i = 0; i < tlItems.Count; i++)
                            {
                                if (height <= mouseY && mouseY < tlItems[i].m_height + height)
                                {
                                    found = true;
                                    break;
                                }
                                else if (i == tlItems.Count - 1)
                                {
                                    // Last item reached without a hit: found stays false and an
                                    // empty collection is returned.
                                    break;
                                }
                                else
                                {
                                    height = height + tlItems[i].m_height;
                                }
                            }
                        }
                        if (found)
                        {
                            // A new collection holding only the row's first line.
                            hoveredLines = new TLLineCollection(tlItems[i].FirstLine);
                        }
                        else
                        {
                            hoveredLines = new TLLineCollection();
                        }
                    }
                }
                return hoveredLines;
            }
        }

        /// <summary>Every TimelineArea that is supposed to display the shown timeline, has to have the CameraArea assigned </summary>
        public TLCameraArea CameraArea
        {
            get
            {
                return cameraArea;
            }
            set
            {
                cameraArea = value;
            }
        }

        /// <summary>Holds the available time range in the Timeline</summary>
        /// <remarks>This is used to check for wrong inputs or wrong calculated time points</remarks>
        public TimeInterval Range
        {
            get
            {
                // Seek compares this range's length against five minutes to decide whether to drop
                // milliseconds.
                return scale.ActualRange;
            }
        }

        /// <summary>Collapses all lines to one, if they are shown simultaneous in the timeline</summary>
        /// <remarks>The mulitple time lines are created again when set to false.</remarks>
        public bool Collapsed
        {
            get
            {
                return collapsed;
            }
            set
            {
                // The flag is stored before the early returns, so it changes even when no rebuild
                // happens.
                collapsed = value;

                if (tlItems == null)
                {
                    return; //It seems, that there has been added a line before
                }
                else if (value && tlItems.Count < 2)
                {
                    return;
                }
                else if (!value && tlItems.Count != 1)
                {
                    return;
                }
                lock (tlItems)
                {
                    TLItemCollection newTLItems = new TLItemCollection();
                    //If the area set to be collapsed, create from the line collection a single TLItem
                    if (value)
                    {
                        // Example: three rows holding one line each become one row holding those
                        // three lines in row order.
                        TLLineCollection newTLLines = new TLLineCollection();
                        for (int i = 0; i < tlItems.Count; i++)
                        {
                            for (int j = 0; j < tlItems[i].lines.Count; j++)
                            {
                                newTLLines.Add(tlItems[i].lines[j]);
                            }
                        }
                        newTLItems.Add(new TLItem(newTLLines, this));
                    }
                    else //If the area set to be not collapsed, create from each line in a seperated line collection a single TLItem
                    {
                        // Each line gets its own row, in the order it had in the collapsed row.
                        for (int i = 0; i < tlItems.Count; i++)
                        {
                            for (int j = 0; j < tlItems[i].lines.Count; j++)
                            {
                                newTLItems.Add(new TLItem(new TLLineCollection(tlItems[i].lines[j]), this));
                            }
                        }
                    }
                    tlItems = newTLItems;
                }

                // The scrollbar limit and the visible window are refitted to the new row count,
                // and the camera area is told to redraw.
                scrollbar.Maximum = tlItems.Count - 1;
                FitTimeLineItems();

                if (CameraArea != null)
                {
                    CameraArea.Invalidate();
                }
            }
        }

        /// <summary>Holds the Time Scale of the Timeline</summary>
        public TLScale TimelineScale
        {
            get
            {
                return scale;
            }
        }

        /// <summary>Holds the scrollbar of the Timeline</summary>
        public TLVScrollbar TimelineScrollbar
        {
            get
            {
                return scrollbar;
            }
        }

        /// <summary>Holds the line collection and timing structure of each line of the Timeline.</summary>
        public TLItemCollection Timelines
        {
            // Same object as TLItmes.
            get
            {
                return tlItems;
            }
        }

        //Shows all marks and the timeline
        protected override void OnPaint(PaintEventArgs e)
        {
            // Lock order is appearance lock, then tlItems; the other methods here that take
            // tlItems do not take the appearance lock.
            lock (m_updateAppearanceLock)
            {
                lock (tlItems)
                {
                    bool scrollbarVisible = false;
                    int height = scale.Height;
                    // Rows from scrollbar.Value get their top and are painted until one starts
                    // below the visible height. Example: control 200 px, scale 20 px, rows 50 px:
                    // tops 20, 70, 120, 170 and 220; the row at 220 is still painted, then the
                    // loop stops and the scrollbar is shown.
                    for (int i = scrollbar.Value; i < tlItems.Count; i++)
                    {
                        tlItems[i].m_top = height;
                        height = height + tlItems[i].m_height;
                        tlItems[i].Paint(e);
                        if (height - tlItems[i].m_height > this.Height - TimelineScale.Height)
                        {
                            scrollbarVisible = true;
                            break;
                        }
                    }
                    // A scrolled view always keeps the scrollbar visible so the user can scroll
                    // back.
                    if (scrollbar.Value != 0)
                    {
                        scrollbarVisible = true;
                    }
                    scrollbar.Visible = scrollbarVisible;

                    // Without a valid scale position nothing else is drawn, and the return also
                    // skips base.OnPaint.
                    if (!TimelineScale.m_positionValid)
                    {
                        return;
                    }

                    Graphics g = e.Graphics;
                    TimeInterval An = TimelineScale.m_time;
                    // The playhead is a one-pixel column drawn only when the position lies within
                    // the scale's shown interval.
                    if (!(TimelineScale.Position < An.begin)
                        && !(TimelineScale.Position > An.end))
                    {
                        int x = TimelineScale.toX(TimelineScale.Position);
                        g.FillRectangle(
                            this.TLAppearanceProvider.HarilineBrush,
                            x,
                            TimelineScale.Height,
                            1,
                            this.Height - TimelineScale.Height
                            );
                    }

                    if (selectionModeActive)
                    {
                        // The band runs from the earlier to the later edge, each clamped to
                        // 0..Width. Example: Width 400, start at x -30, end at 500: band from 0 to
                        // 400.
                        int x1;
                        int x2;
                        if (selectionEnd > selectionStart)
                        {
                            x1 = TimelineScale.toX(selectionStart);
                            x2 = TimelineScale.toX(selectionEnd);
                        }
                        else
                        {
                            x2 = TimelineScale.toX(selectionStart);
                            x1 = TimelineScale.toX(selectionEnd);
                        }

                        if (x1 < 0)
                        {
                            x1 = 0;
                        }
                        else if (x1 > this.Width)
                        {
                            x1 = this.Width;
                        }

                        if (x2 > this.Width)
                        {
                            x2 = this.Width;
                        }
                        else if (x2 < 0)
                        {
                            x2 = 0;
                        }


                        g.FillRectangle(
                            this.TLAppearanceProvider.MarkBrushSelection,
                            x1,
                            scale.Height,
                            x2 - x1,
                            this.Height - scale.Height
                            );

                        if (this.searchStarted)
                        {
                            if (searchIntern)
                            {
                                // Internal search: the mean of the rows' progress values in
                                // integer division, e.g. 50, 75 and 100 give 75. Reaching 100 ends
                                // the search.
                                int progressCount = 0;
                                for (int i = 0; i < tlItems.Count; i++)
                                {
                                    progressCount += tlItems[i].Progress;
                                }
                                if (tlItems.Count == 0)
                                {
                                    searchProgress = 0;
                                }
                                else
                                {
                                    searchProgress = progressCount / tlItems.Count;
                                }
                                if (searchProgress >= 100)
                                {
                                    searchStarted = false;
                                }
                            }
                            // The progress fill covers the part still to be searched. Forward, x1
                            // moves right: a band from 100 to 300 at 25 percent gives a fill from
                            // 150 to 300. Backward, x2 moves left: the same input gives 100 to
                            // 250.
                            if (searchProgressDirectionIsForward)
                            {
                                x1 = (int)(x1 + (x2 - x1) * (searchProgress / 100d));
                                g.FillRectangle(this.TLAppearanceProvider.ProgressBrush,
                                    x1,
                                    scale.Height,
                                    x2 - x1,
                                    this.Height - scale.Height);
                            }
                            else
                            {
                                x2 = x2 - (int)((x2 - x1) * (searchProgress / 100d));
                                g.FillRectangle(this.TLAppearanceProvider.ProgressBrush,
                                    x1,
                                    scale.Height,
                                    x2 - x1,
                                    this.Height - scale.Height);
                            }
                        }
                    }
                }
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Maps a time to an x coordinate on the scale; the playhead, selection and hit tests all
        /// use this same mapping.
        /// </summary>
        public int toX(DateTime time)
        {
            return this.scale.toX(time);
        }

        private void TLDatabaseReader_DataChanged()
        {
            // New database data can change the marks the rows draw, so the whole area repaints.
            Invalidate();
        }

        private void scale_Paint(object sender, PaintEventArgs e)
        {
            this.Invalidate();
        }

        private void UpdateAppearance(TLAppearance appearance)
        {
            lock (m_updateAppearanceLock)
            {
                // Reads m_tlAppearance rather than the argument; the lock keeps OnPaint from
                // running in between.
                this.TLAppearanceProvider.UpdateApperance(m_tlAppearance);
            }
        }
        private void m_tlAppearance_AppearanceChanged(TLAppearance appearance)
        {
            UpdateAppearance(appearance);
        }
        private void SupendingLayout_UpdateTLItmes()
        {
            // Rebuilds tlItems in the order of lines, taking for each line the first row whose
            // FirstLine is that line; rows with no matching line drop out and lines without a row
            // get none. Example: lines B, A with rows for A and B yield rows B, A. A collapsed
            // area keeps its single row.
            TLItemCollection newTLItems = new TLItemCollection();
            TLLineCollection newTLLines = new TLLineCollection();

            lock (tlItems)
            {
                if (this.Collapsed)
                {
                    newTLItems = tlItems;
                }
                else
                {
                    for (int i = 0; i < lines.Count; i++)
                    {
                        for (int k = 0; k < tlItems.Count; k++)
                        {
                            if (tlItems[k].FirstLine == lines[i])
                            {
                                newTLItems.Add(tlItems[k]);
                                // Setting k to Count ends the inner scan, so at most one row is
                                // taken per line.
                                k = tlItems.Count; //End for
                            }
                        }
                    }
                }
                tlItems = newTLItems;

                // The camera area redraws for the reordered rows.
                if (CameraArea != null)
                {
                    CameraArea.Invalidate();
                }
            }
        }
        /// <summary>Updates the TLItemCollection if a line is removed or added </summary>
        /// <remarks>Triggers event to invalidate the TimeLine</remarks>
        private void lines_CollectionChanged(TLLineCollection.Action action, ILine line)
        {
            // Under suspension only the action and line are recorded; the SupendingLayout setter
            // replays them later in order.
            if (m_supendingLayout)
            {
                lock (m_LineCollectionChangedQueue)
                {
                    m_LineCollectionChangedQueue.Add(
                        new LineCollectionChangedItem(action, line));
                }
                return;
            }

            lock (tlItems)
            {

                // Expanded mode: one row per line.
                if (!Collapsed) //handle multi lines
                {
                    switch (action)
                    {
                        case TLLineCollection.Action.Add:
                            //Requirement: Data is only shown once per track
                            //With newly added line that results in duplicated timeline area,
                            //if the the line uses the same track as the ones already used.
                            for (int i = 0; i < line.Tracks.Count; i++)
                            {
                                ((TLTrack)line.Tracks[i]).DatabaseReader.Line = line as TLLine;
                            }

                            // The new line's row goes at the end and the scrollbar limit follows
                            // the count.
                            tlItems.Add(new TLItem(new TLLineCollection(line), this));
                            scrollbar.Maximum = tlItems.Count - 1;
                            break;
                        case TLLineCollection.Action.Remove:
                            // Only the first row whose FirstLine is the removed line is disposed
                            // and dropped; FitTimeLineItems then pulls the scroll position back if
                            // the rows no longer fill the view.
                            for (int i = 0; i < tlItems.Count; i++)
                            {
                                if (tlItems[i].FirstLine == line)
                                {
                                    tlItems[i].Dispose();
                                    tlItems.RemoveAt(i);
                                    break;
                                }
                            }
                            FitTimeLineItems();
                            break;
                    }
                }
                else //handle single line
                {
                    // Collapsed mode: every line lives in one shared row.
                    switch (action)
                    {
                        case TLLineCollection.Action.Add:
                            //With newly added line that results in duplicated timeline area
                            for (int i = 0; i < line.Tracks.Count; i++)
                            {
                                ((TLTrack)line.Tracks[i]).DatabaseReader.Line = line as TLLine;
                            }

                            //create first collection
                            if (tlItems.Count == 0)
                            {
                                // First line: a row of its own.
                                tlItems.Add(new TLItem(new TLLineCollection(line), this));
                            }
                            else
                            {
                                // Later lines: a fresh row is built from all current lines plus
                                // the new one, replacing the old collection.
                                TLItemCollection newTLItems = new TLItemCollection();
                                TLLineCollection newTLLines = new TLLineCollection();
                                for (int i = 0; i < tlItems.Count; i++)
                                {
                                    for (int j = 0; j < tlItems[i].lines.Count; j++)
                                    {
                                        newTLLines.Add(tlItems[i].lines[j]);
                                    }
                                }
                                newTLLines.Add(line);
                                newTLItems.Add(new TLItem(newTLLines, this));
                                tlItems = newTLItems;
                            }
                            break;
                        case TLLineCollection.Action.Remove:
                            // Removes the line from every row holding it. A row left empty is
                            // disposed and removed, and i is not advanced because the next row has
                            // moved into slot i.
                            for (int i = 0; i < tlItems.Count; )
                            {
                                bool itemRemoved = false;
                                for (int j = 0; j < tlItems[i].lines.Count; j++)
                                {
                                    if (tlItems[i].lines[j] == line)
                                    {
                                        tlItems[i].lines.RemoveAt(j);
                                        if (tlItems[i].lines.Count == 0)
                                        {
                                            tlItems[i].Dispose();
                                            tlItems.RemoveAt(i);
                                            itemRemoved = true;
                                            break;
                                        }
                                    }
                                }
                                if (!itemRemoved)
                                {
                                    i++;
                                }
                            }
                            break;
                    }
                    // The scrollbar limit follows the row count in collapsed mode.
                    scrollbar.Maximum = tlItems.Count - 1;
                }

                // The repaint is requested while still holding the row lock; the camera area
                // follows after the lock is released.
                Invalidate();
            }
            if (CameraArea != null)
            {
                CameraArea.Invalidate();
            }
        }

        /// <summary>Starts a search in the timeline.</summary>
        /// <param name="type">Sets the data type, that should be looked for</param>
        /// <param name="intern">Flags wheter updating the internal timeline area should be done or not</param>
        public void SearchStart(MarkTypes type, bool intern)
        {
            //if searching is not started yet (to ensure, that no other searching is ongoing)
            if (searchStarted == false)
            {
                //save information
                searchIntern = intern;
                // Calls made while a search runs are ignored entirely, including their type. The
                // flag also blocks selection edits until the search ends, and searchIntern tells
                // SearchStop whether the rows must be told.
                searchStarted = true;
                searchProgress = 0;
                // Resets any resize cursor left from hovering a selection edge, since edges cannot
                // be dragged during a search.
                this.Cursor = Cursors.Default;
                //start timeline internal searching only, if intern-flag is true
                if (intern)
                {
                    // Internal searches always fill forward; an external one keeps the direction
                    // from the last SearchProgress call.
                    searchProgressDirectionIsForward = true;
                    //inform all TLItems about the search
                    if (tlItems != null)
                    {
                        for (int i = 0; i < tlItems.Count; i++)
                        {
                            tlItems[i].SearchStart(type);
                        }
                    }
                }
            }
        }
        
        public void SearchStop()
        {
            // Rows are told to stop only for an internal search; the repaint removes the progress
            // fill.
            if (searchIntern)
            {
                //inform all TLItems about the end of the search
                if (tlItems != null)
                {
                    for (int i = 0; i < tlItems.Count; i++)
                    {
                        tlItems[i].SearchStop();
                    }
                }
            }
            searchStarted = false;
            Invalidate();
        }

        public void SearchProgress(int progress, bool paintDirectionIsForward)
        {
            // Used by external searches; a value of exactly 100 ends the search, while for an
            // internal search OnPaint replaces the value with the rows' average.
            searchProgress = progress;
            searchProgressDirectionIsForward = paintDirectionIsForward;
            if (progress == 100)
            {
                searchStarted = false;
            }
            Invalidate();
        }

        /// <summary>Updates the mouse position, if the selection is currently hovered</summary>
        /// <remarks>Triggers the ScalaBar to update and the TimelineArea to invalidate</remarks>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Right press: records the cursor and rebuilds hoveredMarks, which the Hovered
            // properties then read.
            if (e.Button == MouseButtons.Right)
            {
                lock (mouseLock)
                {
                    mouseY = e.Y;
                    mouseX = e.X;
                    this.hoveredMarks = MarkTypes.No;
                    // Bookmarks are hit within three pixels either side: a cursor at 200 hits x
                    // 197 to 203. Both the lines' marks and each track's HopBuffer are checked;
                    // when several hit, the last one found supplies the position and text.
                    for (int i = 0; i < lines.Count; i++)
                    {
                        for (int j = 0; j < lines[i].Marks.Count; j++)
                        {
                            switch (lines[i].Marks[j].Type)
                            {
                                case MarkTypes.Bookmark:
                                    int x = TimelineScale.toX(lines[i].Marks[j].TimeInterval.Start.UTC);
                                    if (mouseX - 3 <= x && x <= mouseX + 3)
                                    {
                                        this.hoveredMarks |= lines[i].Marks[j].Type;
                                        hoveredPositionMouseDown = lines[i].Marks[j].TimeInterval.Start;
                                        hoveredMarkText = lines[i].Marks[j].Text;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        foreach (TLTrack track in lines[i].Tracks)
                        {
                            if (track != null && track.DatabaseReader != null && track.DatabaseReader.HopBuffer != null)
                            {
                                foreach (IMark mark in track.DatabaseReader.HopBuffer)
                                {
                                    switch (mark.Type)
                                    {
                                        case MarkTypes.Bookmark:
                                            int x_hop = TimelineScale.toX(mark.TimeInterval.Start.UTC);
                                            if (mouseX - 3 <= x_hop && x_hop <= mouseX + 3)
                                            {
                                                this.hoveredMarks |= mark.Type;
                                                hoveredPositionMouseDown = mark.TimeInterval.Start;
                                                hoveredMarkText = mark.Text;
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                }
                            }
                        }
                    }
                    DateTime time = TimelineScale.toTime(e.X);
                    // The Selection bit is added when the cursor time lies between the two edges
                    // in either order, including on an edge.
                    if (((selectionStart <= time) && (time <= selectionEnd)) ||
                        ((selectionEnd <= time) && (time <= selectionStart)))
                    {
                        this.hoveredMarks |= MarkTypes.Selection;
                    }
                }
            }
            if (e.Button == MouseButtons.Left)
            {
                // A left press always marks a possible drag start for OnMouseMove.
                mouseDown = true;
                DateTime time = TimelineScale.toTime(e.X);

                m_lastMouseDownPosX = e.X;

                // 100 ms without a new MouseDown-call.
                DateTime dateTime = DateTime.Now;
                // A press within 100 ms of the previous one does not seek; the stamp is updated on
                // every press, so a fast series of presses only seeks on the first.
                if ((dateTime - m_lastMouseDown).TotalMilliseconds > 100)
                {
                    Seek(time);
                }
                m_lastMouseDown = dateTime;
                    
                // During a search the selection is left untouched. Otherwise the press moves a
                // hovered edge, or collapses the selection to the press time and deactivates it;
                // the fields are written directly, so no SelectionChanged fires yet.
                if (!searchStarted) //Set new selection time
                {
                    this.mouseXSelection = e.X;
                    if (selectionStartHovered)
                    {
                        selectionStart = TimelineScale.toTime(e.X);
                    }
                    else if (selectionEndHovered)
                    {
                        selectionEnd = TimelineScale.toTime(e.X);
                    }
                    else
                    {
                        this.selectionModeActive = false;
                        selectionStart = time;
                        selectionEnd = time;
                    }
                }
            }

            // The base call raises the MouseDown event after the area's own handling.
            base.OnMouseDown(e);
        }

        ///<summary>Activates the selection and move the playhead toolbar (if not during timeline searching)</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            mouseDown = false;
            
            // Only a left release outside a search finishes a selection, restores the scrub speed
            // or sends the deselect notice.
            if (e.Button == MouseButtons.Left && searchStarted == false)
            {
                if (selectionStartHovered)
                {
                    selectionStart = TimelineScale.toTime(e.X);
                }
                else if (selectionEndHovered)
                {
                    selectionEnd = TimelineScale.toTime(e.X);
                }
                else
                {
                    // Without a hovered edge the release time becomes the selection end, pairing
                    // with the start set on press.
                    selectionEnd = TimelineScale.toTime(e.X);
                }


                // A completed, active selection fills the slices and is reported in time order;
                // throwDeselectEvent is armed only when a handler is attached.
                if (selectionEnd != selectionStart && selectionModeActive)
                {
                    FillSelectedSlices();
                    if (this.SelectionChanged != null)
                    {
                        throwDeselectEvent = true;
                        if (selectionStart < selectionEnd)
                        {
                            this.SelectionChanged(selectionStart, selectionEnd);
                        }
                        else
                        {
                            this.SelectionChanged(selectionEnd, selectionStart);
                        }
                    }
                }

                // Ends a scrub started during playback by resuming the speed saved when the drag
                // began.
                if (m_scratchSpeedHandlingOn)
                {
                    m_scratchSpeedHandlingOn = false;
                    Play(m_scratchBeforeSpeed);
                }

                // A previously reported selection that is no longer active gets cleared slices and
                // one notification with the edges as stored.
                if (throwDeselectEvent && !this.selectionModeActive)
                {
                    ClearSelectedSlices();
                    if (SelectionChanged != null)
                    {
                        throwDeselectEvent = false;
                        SelectionChanged(selectionStart, selectionEnd);
                    }
                }

                // A zero-length result never stays active.
                if (this.selectionEnd == this.selectionStart)
                {
                    this.selectionModeActive = false;
                }
            }


            base.OnMouseUp(e);
        }

        /// <summary>Checks for timeline action and current cursor event</summary>
        /// <remarks>Triggers the TimelineArea to invalidate, sets the cursor and  the playbackspeed</remarks>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            mouseX = e.X;
            mouseY = e.Y;

            // Takes focus when the cursor is over the rows, below the scale and left of the
            // scrollbar; OnMouseWheel acts only on a focused area.
            if (!this.Focused)
            {
                if ((mouseY > TimelineScale.Height) &&
                    (mouseX < (this.Width - scrollbar.Width)))
                {
                    this.Focus();
                }
            }

            if (mouseDown)
            {
                // Scrub: each move more than two pixels from the last seek point seeks again and
                // becomes the new point. Example: after a press at 100, moves to 102 and 103 seek
                // only at 103.
                int xRelToLastMouseDown = e.X - m_lastMouseDownPosX;
                if (Math.Abs(xRelToLastMouseDown) > 2)
                {
                    //if playing, set back to stop (speed = 0)
                    if (!m_scratchSpeedHandlingOn)
                    {
                        // The first scrub step during playback pauses playback once and saves the
                        // speed for OnMouseUp.
                        if (m_playbackSpeed != 0)
                        {
                            m_scratchSpeedHandlingOn = true;
                            m_scratchBeforeSpeed = m_playbackSpeed;
                            Play(0);
                        }
                    }
                    Seek(TimelineScale.toTime(e.X));

                    m_lastMouseDownPosX = e.X;
                }

            }

            // Selection editing and edge hover run only when the appearance enables selection.
            if (m_tlAppearance.SelectionEnabled)
            {

                if (e.Button == MouseButtons.Left && this.searchStarted == false)
                {
                    if (!selectionModeActive)
                    {
                        // A drag must travel more than five pixels from the press, e.g. from 100
                        // to 106 or to 94, before it turns into a selection.
                        if ((mouseXSelection - 5 > e.X) || mouseXSelection + 5 < e.X)
                        {
                            this.selectionModeActive = true;
                        }
                    }    
                    
                    // A new selection drags its end; a hovered edge drags only that edge.
                    if (!selectionStartHovered && !selectionEndHovered && selectionModeActive)
                    {
                        selectionEnd = TimelineScale.toTime(e.X);
                    }

                    if (selectionStartHovered)
                    {
                        selectionStart = TimelineScale.toTime(e.X);
                    }

                    if (selectionEndHovered)
                    {
                        selectionEnd = TimelineScale.toTime(e.X);
                    }
                }

                // Button-free hover decides which edge, if any, the next press grabs. The start
                // edge is tested first, so when both edges are within five pixels the start wins.
                if (e.Button == MouseButtons.None)
                {
                    int x1 = TimelineScale.toX(selectionStart);
                    int x2 = TimelineScale.toX(selectionEnd);
                    if ((e.X - 5 <= x1 && x1 <= e.X + 5) && selectionStart != selectionEnd && selectionModeActive && !searchStarted)
                    {
                        this.Cursor = Cursors.SizeWE;
                        selectionStartHovered = true;
                        selectionEndHovered = false;
                    }
                    else if ((e.X - 5 <= x2 && x2 <= e.X + 5) && selectionStart != selectionEnd && selectionModeActive && !searchStarted)
                    {
                        this.Cursor = Cursors.SizeWE;
                        selectionStartHovered = false;
                        selectionEndHovered = true;
                    }
                    else
                    {
                        this.Cursor = Cursors.Default;
                        selectionStartHovered = false;
                        selectionEndHovered = false;
                    }
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>Increase and decrease the playback speed, or play/pause the playback</summary>
        /// <remarks>Triggers the TimelineArea to play with special speed</remarks>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (this.m_playbackController != null)
            {
                //no speed changing when ctrl+shift are pressed in combination with mouse weel
                if (ModifierKeys != (Keys.Shift | Keys.Control))
                {
                    // The wheel acts only when the held modifiers are not exactly Ctrl+Shift and
                    // the area is focused; the event is then marked handled.
                    if (this.Focused)
                    {
                        ((HandledMouseEventArgs)e).Handled = true;

                        // Playing: each notch adds or removes 20 speed units. A result below 20 in
                        // magnitude becomes 20 in the wheel's direction, so the wheel never
                        // reaches zero speed: from 20 a downward notch gives -20, from 40 it gives
                        // 20.
                        if (m_playbackSpeed != 0)
                        {
                            int tempSpeed = m_playbackSpeed + ((e.Delta > 0) ? 20 : -20);
                            if (Math.Abs(tempSpeed) < 20)
                            {
                                //keep the minimum speed in the direction of the wheel
                                tempSpeed = ((e.Delta > 0) ? 20 : -20);
                            }
                            Play(tempSpeed);
                        }
                        else
                        {
                            // Paused: each notch steps one unit forward or back.
                            if (e.Delta > 0)
                            {
                                Step(1);
                            }
                            else
                            {
                                Step(-1);
                            } 
                        }
                    }
                }
            }
            base.OnMouseWheel(e);
        }

        /// <summary>Initialize the Play feature.</summary>
        public void Play(int speed)
        {
            // The speed is stored even without a controller, so scrub, wheel and hop decisions see
            // it.
            m_playbackSpeed = speed;
            if (m_playbackController != null)
            {
                m_playbackController.Play(speed);
            }
        }

        /// <summary>
        /// Counts Step calls since the last StepPerformed.
        /// </summary>
        private int stepping = 0;
        private async void Stepping()
        {
            // Debounce: each call takes the next number and waits 333 ms; only the call whose
            // number is still current when it wakes raises StepPerformed and resets the count.
            // Example: three steps 100 ms apart get 1, 2 and 3; the first two wake to a count of 3
            // and stay silent, the third fires once.
            ++stepping;
            int mystep = stepping;
            await Task.Delay(333);
            if (stepping > 0)
            {
                if (mystep == stepping)
                {
                    stepping = 0;
                    if (StepPerformed != null)
                    {
                        StepPerformed();
                    }
                }
            }
        }

        ///<summary>Steps the playback into past (negative values) or future (positive values)</summary>
        ///<param name="steps">How many steps should the playback go</param>
        public void Step(int steps)
        {
            // Any exception from the controller or a handler is swallowed; if one occurs between
            // Play(0) and the restore, playback stays paused.
            try
            {
                if (this.m_playbackController != null)
                {
                    // SteppingStarted fires before the step, on every call.
                    if (this.SteppingStarted != null)
                    {
                        this.SteppingStarted();
                    }
                    // While playing, the step is taken in pause and the previous speed is then
                    // restored.
                    if (m_playbackSpeed != 0)
                    {
                        m_playbackController.Play(0);
                        m_playbackController.Step(null, steps);
                        m_playbackController.Play(m_playbackSpeed);
                    }
                    else
                    {
                        m_playbackController.Step(null, steps);
                    }
                    // Starts the debounce that raises StepPerformed after stepping settles.
                    Stepping();
                }
            }
            catch (Exception)
            {
            }
        }
        
        ///<summary>Jumps to the given time point in the TimelineArea</summary>
        ///<param name="time">Sets the playhead to the time point fo given time</param>
        public void Seek(DateTime time)
        {
            // Set even without a controller, so the next playback time report is taken as a seek
            // answer.
            m_seeking = true;
            if (this.m_playbackController != null)
            {
                // In hop mode the target may be moved to a mark border before seeking; the return
                // value is not needed here.
                CheckHopMode(ref time);

                Time64 newTime = new Time64Class();
                // Over a range longer than five minutes the milliseconds are dropped: 12:00:05.750
                // becomes 12:00:05.000. Shorter ranges seek to the exact time.
                if (this.Range.Length.TotalMinutes > 5)
                {
                    newTime.UTC = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, 0);
                }
                else
                {
                    newTime.UTC = time;
                }
                // New Seek during one Hopping Seek hangs
                ResetHopValue();

                // ResetHopValue runs after the hop check, so borders found during that check are
                // cleared and rebuilt on a later time report.
                scale.ActionStart = DateTime.Now.AddSeconds(-10);
                this.m_playbackController.Seek(newTime);
            }
        }

        /// <summary>Looks up the start of the last normal recording of all tracks</summary>
        ///<param name="offsetinSec">Offset in seconds</param>
        public void SeekLastRecordingPosition(int offsetinSec)
        {
            // Starts from a floor five years before now and walks every track's
            // MarksVideoRecorded; newTime ends as the StartUTCMsec2000Offset of the last mark in
            // iteration order that carries the NormalRecording bit.
            ulong newTime = Time.getms2000(DateTime.Now.AddYears(-5));

            for (int i = 0; i < tlItems.Count; i++)
            {
                TLItem item = tlItems[i];
                for (int j = 0; j < item.lines.Count; j++)
                {
                    for (int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
                    {
                        TLTrack track = tlItems[i].lines[j].Tracks[k] as TLTrack;
                        TLMarkCollection vMarks = (tlItems[i].lines[j].Tracks[k] as TLTrack).DatabaseReader.MarksVideoRecorded;
                        for (int m = 0; m < vMarks.Count; m++)
                        {
                            TLMark mark = vMarks[m] as TLMark;
                            if ((mark.Type & (MarkTypes.NormalRecording)) != 0)
                            {
                                newTime = mark.StartUTCMsec2000Offset;
                            }
                        }

                    }

                }
            }
        }

        /// <summary>Seeks to the beginning of the mark previous to the current playhead of the given Marktype</summary>
        ///<param name="mark">Marktype of the interest</param>
        public void SeekPreviousMark(MarkTypes mark)
        {
            // Public entry: the two-second click handling is on and the pause guard off.
            SeekPreviousMark(mark, false, true);
        }

        private void SeekPreviousMark(MarkTypes mark, bool pauseAfterLastMark, bool delayClickHanding)
        {
            DateTime currentTime;
            ulong currenttime2000 = 0;
            // Within two seconds of the previous mark search, the search starts from the last seek
            // target instead of the scale position.
            if (delayClickHanding)
            {
                if ((DateTime.Now - lastSearch).TotalSeconds > 2)
                {
                    currentTime = TimelineScale.Position;
                }
                else
                {
                    currentTime = lastValidTime;
                }
            }
            else
            {
                currentTime = TimelineScale.Position;
            }
            currenttime2000 = Time.getms2000(currentTime);

            lastSearch = DateTime.Now;

            // Floor five years before now; a result still equal to it means no mark was found.
            ulong newTime = Time.getms2000(DateTime.Now.AddYears(-5));
            ulong peviousValue = newTime;

            for (int i = 0; i < tlItems.Count; i++)
            {
                TLItem item = tlItems[i];
                for (int j = 0; j < item.lines.Count; j++)
                {
                    ILine line = item.lines[j];
                    for (int k = 0; k < line.Marks.Count; k++)
                    {
                        TLMark newMark = line.Marks[k] as TLMark;
                        // A mark matches when all its type bits lie in the requested set;
                        // HopBuffer marks must also lie in the appearance's TimelineSearchFilter.
                        // The latest start strictly before the current time wins. Example: current
                        // 10:00:00 with starts 09:50, 09:58 and 10:00 picks 09:58.
                        if ((newMark.Type & mark) == newMark.Type)
                        {
                            if (newMark.StartUTCMsec2000Offset > newTime)
                            {
                                if (newMark.StartUTCMsec2000Offset < currenttime2000)
                                {
                                    newTime = newMark.StartUTCMsec2000Offset;
                                }
                            }
                        }
                    }

                    for (int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
                    {
                        TLMarkCollection markBuffer = (tlItems[i].lines[j].Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
                        for (int m = 0; m < markBuffer.Count; m++)
                        {
                            TLMark mark1 = markBuffer[m] as TLMark;
                            if ((mark1.Type & mark) == mark1.Type)
                            {
                                if ((mark1.Type & this.TLAppearanceProvider.TimelineSearchFilter) == mark1.Type)
                                {
                                    if (mark1.StartUTCMsec2000Offset > newTime)
                                    {
                                        if (mark1.StartUTCMsec2000Offset < currenttime2000)
                                        {
                                            newTime = mark1.StartUTCMsec2000Offset;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Nothing found leaves playback where it is; otherwise it seeks and remembers the
            // target for the next quick press.
            if (newTime != peviousValue)
            {
                DateTime dateNewTime = Time.getTime(newTime);
                if ((m_playbackSpeed <= 0 && currenttime2000 <= newTime) 
                    && (pauseAfterLastMark))
                {
                    // Move at last mark in normal speed down in backward mode.
                    // Otherwise seek to an manual enty mark will never work again.
                    return;
                }
                Seek(dateNewTime);
                lastValidTime = dateNewTime;
            }
        }

        /// <summary>Seeks to the ending of the mark previous to the current playhead of the given Marktype</summary>
        ///<param name="mark">Marktype of the interest</param>
        private void SeekPreviousMarkEnd(MarkTypes mark)
        {
            // Same search as SeekPreviousMark but over mark ends, always from the scale position
            // and without updating lastSearch; hop mode uses it to land on the end of the previous
            // span when playing backward.
            DateTime currentTime = TimelineScale.Position;
            ulong currenttime2000 = Time.getms2000(currentTime);

            ulong newTime = Time.getms2000(DateTime.Now.AddYears(-5));

            ulong peviousValue = newTime;

            for (int i = 0; i < tlItems.Count; i++)
            {
                TLItem item = tlItems[i];
                for (int j = 0; j < item.lines.Count; j++)
                {
                    ILine line = item.lines[j];
                    for (int k = 0; k < line.Marks.Count; k++)
                    {
                        IMark newMark = line.Marks[k];
                        if ((newMark.Type & mark) == newMark.Type)
                        {
                            // Latest end strictly before the current time. Example: current 10:00
                            // with ends 09:40 and 09:55 picks 09:55.
                            if (newMark.TimeInterval.EndUTCMsec2000 > newTime)
                            {
                                if (newMark.TimeInterval.EndUTCMsec2000 < currenttime2000)
                                {
                                    newTime = newMark.TimeInterval.EndUTCMsec2000;
                                }
                            }
                        }
                    }

                    for (int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
                    {
                        TLMarkCollection markBuffer = (tlItems[i].lines[j].Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
                        for (int m = 0; m < markBuffer.Count; m++)
                        {
                            IMark mark1 = markBuffer[m];
                            if ((mark1.Type & mark) == mark1.Type)
                            {
                                if ((mark1.Type & this.TLAppearanceProvider.TimelineSearchFilter) == mark1.Type)
                                {
                                    if (mark1.TimeInterval.EndUTCMsec2000 > newTime)
                                    {
                                        if (mark1.TimeInterval.EndUTCMsec2000 < currenttime2000)
                                        {
                                            newTime = mark1.TimeInterval.EndUTCMsec2000;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (newTime != peviousValue)
            {
                DateTime dateNewTime = Time.getTime(newTime);
                if (m_playbackSpeed <= 0 && currenttime2000 <= newTime)
                {
                    // Do not jump back if the same end will be founded again
                    return;
                }

                Seek(dateNewTime);
                lastValidTime = dateNewTime;
            }
        }

        /// <summary>Seeks to the beginning of the mark next to the current playhead of the given Marktype</summary>
        ///<param name="mark">Marktype of the interest</param>
        public void SeekNextMark(MarkTypes mark)
        {
            // Public entry with the two-second click handling on and the pause guard off.
            SeekNextMark(mark, false, true);
        }
        private void SeekNextMark(MarkTypes mark, bool pauseAfterLastMark, bool delayClickHanding)
        {
            DateTime currentTime;
            ulong currenttime2000 = 0;
            if (delayClickHanding)
            {
                if ((DateTime.Now - lastSearch).TotalSeconds > 2)
                {
                    currentTime = TimelineScale.Position;
                }
                else
                {
                    currentTime = lastValidTime;
                }
            }
            else
            {
                currentTime = TimelineScale.Position;
            }
            currenttime2000 = Time.getms2000(currentTime);

            lastSearch = DateTime.Now;

            // Ceiling five years after now; a result still equal to it means no later mark.
            ulong newTime = Time.getms2000(DateTime.Now.AddYears(5));
            ulong nextValue = newTime;

            for (int i = 0; i < tlItems.Count; i++)
            {
                TLItem item = tlItems[i];
                for (int j = 0; j < item.lines.Count; j++)
                {
                    ILine line = item.lines[j];
                    for (int k = 0; k < line.Marks.Count; k++)
                    {
                        TLMark newMark = line.Marks[k] as TLMark;
                        // Earliest start strictly after the current time among matching marks;
                        // HopBuffer marks must also pass TimelineSearchFilter. Example: current
                        // 10:00:00 with starts 10:00, 10:03 and 10:07 picks 10:03.
                        if ((newMark.Type & mark) == newMark.Type)
                        {
                            if (newMark.StartUTCMsec2000Offset < newTime)
                            {
                                if (newMark.StartUTCMsec2000Offset > currenttime2000)
                                {
                                    newTime = newMark.StartUTCMsec2000Offset;
                                }
                            }
                        }
                    }

                    for (int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
                    {
                        TLMarkCollection markBuffer = (tlItems[i].lines[j].Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
                        for (int m = 0; m < markBuffer.Count; m++)
                        {
                            TLMark mark1 = markBuffer[m] as TLMark;
                            if ((mark1.Type & mark) == mark1.Type)
                            {
                                if ((mark1.Type & this.TLAppearanceProvider.TimelineSearchFilter) == mark1.Type)
                                {
                                    if (mark1.StartUTCMsec2000Offset < newTime)
                                    {
                                        if (mark1.StartUTCMsec2000Offset > currenttime2000)
                                        {
                                            newTime = mark1.StartUTCMsec2000Offset;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (newTime != nextValue)
            {
                DateTime newTimeDate = Time.getTime(newTime);
                if ((m_playbackSpeed >= 0 && currentTime >= newTimeDate)
                   && (pauseAfterLastMark))
                {
                    // Move at last mark in normal speed down in forward mode.
                    // Otherwise seek to an manual enty mark will never work again.
                    return;
                }
                Seek(newTimeDate);
                lastValidTime = newTimeDate;
            }
        }

        private void TLHopSearch_HopSearchFinished()
        {
            // Cached borders are dropped so the next check is computed from the current buffers.
            ResetHopValue();
        }

        private void TLLine_MarkDataChanged()
        {
            // Mark changes invalidate the cached hop span; the repaint shows the new marks.
            ResetHopValue();
            Invalidate();
        }

        ///<summary>Clear the hop value after setting a new time, to prevent seek-jumps in event hop mode</summary>
        private void ResetHopValue()
        {
            // Sentinels: min five years ahead, max five years back, so no span exists; both
            // jump-init values take the min-jump sentinel. With these values the CheckHopMode
            // shortcut cannot fire for any position within five years of now, and clearing
            // m_hopDataChecked forces a fresh border search.
            m_minHopTime = DateTime.Now.AddYears(5);
            m_maxHopTime = DateTime.Now.AddYears(-5);
            m_minHopTimeJump = DateTime.Now.AddYears(5);
            m_maxHopTimeJump = DateTime.Now.AddYears(-5);
            m_minHopTimeJumpInit = m_minHopTimeJump;
            m_maxHopTimeJumpInit = m_minHopTimeJump;

            m_minHopTimeMs2000 = Time.getms2000(m_minHopTime);
            m_maxHopTimeMs2000 = Time.getms2000(m_maxHopTime);
            m_minHopTimeJumpMs2000 = Time.getms2000(m_minHopTimeJump);
            m_maxHopTimeJumpMs2000 = Time.getms2000(m_maxHopTimeJump);
            m_minHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
            m_maxHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);

            m_hopDataChecked = false;
        }

        /// <summary>Checks if the given DateTime is within the hop borders or not. A correction of the timepoint is calculated if hop mode is active and no jump position was found.</summary>
        /// <param name="posUtc">Holds the timepoint that was requested for a seek. Could be automatically changed to the next valid event start..</param>
        /// <returns>Is set to true, if a new seek command should be triggered. </returns>
        private bool CheckHopMode(ref DateTime posUtc)
        {
            // Snapshot of HopFilter taken under its lock, used for the rest of this check and by
            // the border searches.
            m_hopFilterWork = HopFilter;
            if (m_hopFilterWork == MarkTypes.No)
            {
                return false;
            }

            ulong posms2000;

            // Recording hop mode works only on the precise recording marks of each track and
            // returns true when a jump position was found, so the caller seeks there.
            if (m_hopFilterWork == MarkTypes.NormalRecording)
            {
                // Hopping
                DateTime currentHopPosUtc = new DateTime();
                // Recording hop: the walk over each track's precise recording marks yields a
                // candidate, and the candidate with the smallest posUtc minus candidate, the
                // latest one, wins. currentHopPosUtc starts at DateTime's minimum value, so the
                // first candidate always replaces it.
                bool changedHopPosUtc = false;
                foreach (TLItem item in this.tlItems)
                {
                    foreach (TLLine line in item.lines)
                    {
                        foreach (TLTrack track in line.Tracks)
                        {
                            DateTime jumpTime = new DateTime();
                            TLMarkCollection replayVideoRecordingMarksPrecise = track.DatabaseReader.MarksVideoRecordedPrecise;
                            // A track without precise marks ends the walk over the remaining
                            // tracks of that line.
                            if (replayVideoRecordingMarksPrecise.Count <= 0)
                            {
                                break;
                            }

                            // Next start, not ongoing.
                            DateTime nextNormalRecordingStart = replayVideoRecordingMarksPrecise[0].TimeInterval.Start.UTC;
                            // Default candidate when no mark decides otherwise: five seconds after
                            // the first mark's start.
                            jumpTime = nextNormalRecordingStart.AddSeconds(5);

                            foreach (TLMark normalRecordingMarks in replayVideoRecordingMarksPrecise)
                            {
                                // Marks ending before the position move the candidate to their
                                // end. A position strictly inside a mark returns false, so
                                // playback goes on normally. The first mark starting after the
                                // position ends the walk: forward, the candidate becomes its start
                                // plus two seconds; backward, it stays at the last end. A position
                                // exactly on a mark's start or end matches none of these, and the
                                // walk goes on.
                                if ((normalRecordingMarks.Type & MarkTypes.NormalRecording) != 0)
                                {
                                    if (normalRecordingMarks.TimeInterval.End.UTC < posUtc)
                                    {
                                        jumpTime = normalRecordingMarks.TimeInterval.End.UTC;
                                        //Continue to search
                                    }
                                    else if (normalRecordingMarks.TimeInterval.Start.UTC < posUtc
                                             && posUtc < normalRecordingMarks.TimeInterval.End.UTC)
                                    {
                                        //Normal recording found
                                        //Leave the whole search and trigger normal playing
                                        return false;
                                    }
                                    else
                                    {
                                        //Found one end and one start before. Use this as next jump time
                                        if (normalRecordingMarks.TimeInterval.Start.UTC > posUtc)
                                        {
                                            if (m_playbackSpeed < 0)
                                            {
                                                //Stop searching, in backward it is the last found recording end
                                                //Leave the whole search and trigger normal playing
                                                break;
                                            }
                                            nextNormalRecordingStart = normalRecordingMarks.TimeInterval.Start.UTC;
                                            jumpTime = nextNormalRecordingStart.AddSeconds(2);
                                            break;
                                        }
                                    }
                                }
                            }
                            if ((posUtc - jumpTime).TotalSeconds < (posUtc - currentHopPosUtc).TotalSeconds) //Is there a better position?
                            {
                                currentHopPosUtc = jumpTime;
                                changedHopPosUtc = true;
                            }
                        }
                    }
                }
                if (changedHopPosUtc)
                {
                    // Example: position 10:00:00 with marks 09:00 to 09:30 and 10:10 to 10:20.
                    // Forward gives 10:10:02, stored as 10:10:01; backward keeps 09:30:00, stored
                    // as 09:29:59. True tells the caller to seek there.
                    posUtc = currentHopPosUtc.AddSeconds(-1);
                }
                return changedHopPosUtc;
            }
            // Other hop filters use the cached span and its jump borders.
            posms2000 = Time.getms2000(posUtc);

            // Speed up search for clicking in timeline.
            // No hop jumping related.
            // Some amount of HopMode are speeded up:
            if (m_minHopTimeJumpMs2000 != m_maxHopTimeJumpMs2000)
            {
                // Shortcut, reached only once the jump borders differ and while the position lies
                // outside the cached span. Forward: a position past the span but before the next
                // mark start, when one was found, takes that start as target.
                if (posms2000 < m_minHopTimeMs2000 || posms2000 > m_maxHopTimeMs2000)
                {
                    if ((m_playbackSpeed > 0)
                        && (posms2000 > m_maxHopTimeMs2000) && (posms2000 < m_maxHopTimeJumpMs2000)
                        && (m_maxHopTimeJumpMs2000 != m_maxHopTimeJumpInitMs2000))
                    {
                        posUtc = m_maxHopTimeJump;
                        return true;
                    }
                    // Backward: the position must lie after the previous mark end that was found
                    // and before the span end.
                    if ((m_playbackSpeed < 0)
                        && (posms2000 > m_minHopTimeJumpMs2000) && (posms2000 < m_maxHopTimeMs2000)
                        && (m_minHopTimeJumpMs2000 != m_minHopTimeJumpInitMs2000))
                    {
                        // Backward: take the lower jump time for the caller first, then seek to
                        // the previous mark end.
                        posUtc = m_minHopTimeJump;
                        SeekPreviousMarkEnd(m_hopFilterWork);
                        return true;
                    }
                }
            }

            // Full border search at most once per reset. The flag is set first, so Seek calls
            // reached from SeekNextMark or SeekPreviousMarkEnd below skip this block.
            if (m_hopDataChecked == false)
            {
                m_hopDataChecked = true;

                // Only a position outside the cached span needs new borders. When a filtered mark
                // contains it, the span grows until stable. Otherwise playback moves to the next
                // mark start when going forward or to the previous mark end when going backward,
                // and a paused player is left alone.
                if (posUtc < m_minHopTime || posUtc > m_maxHopTime)
                {
                    if (InitHopBorders(posUtc))
                    {
                        while (ExpandHopBorders())
                        {
                        }
                    }
                    else if (m_playbackSpeed > 0)
                    {
                        SeekNextMark(m_hopFilterWork, true, false);
                    }
                    else if (m_playbackSpeed < 0)
                    {
                        SeekPreviousMarkEnd(m_hopFilterWork);
                    }
                }
            }
            // False: any seek needed here has already been issued above.
            return false;
        }

        /// <summary>Search span function, part 1</summary>
        /// <remarks>Initial step to find expand borders, detecting next/previous time point of the marks</remarks>
        /// <param name="posUtc">Current playback positon</param>
        /// <returns>Determines if new mark search failed and old one should be kept</returns>
        private bool InitHopBorders(DateTime posUtc)
        {
            // Sentinels relative to the position: min five years after it, max five years before
            // it, and jump borders five years away. The CheckHopMode shortcut therefore cannot
            // fire for positions near this one until ExpandHopBorders finds neighbours.
            m_minHopTime = posUtc.AddYears(5);
            m_maxHopTime = posUtc.AddYears(-5);
            m_minHopTimeJump = m_minHopTime;
            m_maxHopTimeJump = m_maxHopTime;
            m_minHopTimeJumpInit = m_minHopTimeJump;
            m_maxHopTimeJumpInit = m_minHopTimeJump;

            m_minHopTimeMs2000 = Time.getms2000(m_minHopTime);
            m_maxHopTimeMs2000 = Time.getms2000(m_maxHopTime);
            m_minHopTimeJumpMs2000 = Time.getms2000(m_minHopTimeJump);
            m_maxHopTimeJumpMs2000 = Time.getms2000(m_maxHopTimeJump);
            m_minHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
            m_maxHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);

            // Takes the first filtered mark, searching the line marks and then the HopBuffers that
            // pass TimelineSearchFilter, whose start and end enclose the position inclusively.
            // Example: position 10:02 inside 10:00 to 10:05 sets the span to 10:00..10:05 and
            // returns true; with no such mark it returns false and keeps the sentinels.
            ulong posms2000 = Time.getms2000(posUtc);

            bool returnValue = false;
            for (int i = 0; i < tlItems.Count; i++)
            {
                TLItem item = tlItems[i];
                for (int j = 0; j < item.lines.Count; j++)
                {
                    ILine line = item.lines[j];

                    IMarkCollection markBuffer = line.Marks;
                    for (int m = 0; m < markBuffer.Count; m++)
                    {
                        TLMark mark = markBuffer[m] as TLMark;
                        if ((mark.Type & m_hopFilterWork) == mark.Type)
                        {
                            if (mark.StartUTCMsec2000Offset <= posms2000
                                && posms2000 <= mark.EndUTCMsec2000Offset)
                            {
                                m_minHopTimeMs2000 = mark.StartUTCMsec2000Offset;
                                m_maxHopTimeMs2000 = mark.EndUTCMsec2000Offset;

                                m_minHopTime = mark.TimeInterval.Start.UTC;
                                m_maxHopTime = mark.TimeInterval.End.UTC;

                                return true;
                            }
                        }
                    }

                    for (int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
                    {
                        TLTrack track = (tlItems[i].lines[j].Tracks[k] as TLTrack);
                        markBuffer = track.DatabaseReader.HopBuffer;
                        for (int m = 0; m < markBuffer.Count; m++)
                        {
                            TLMark mark1 = markBuffer[m] as TLMark;
                            if ((mark1.Type & m_hopFilterWork) == mark1.Type)
                            {
                                if ((mark1.Type & this.TLAppearanceProvider.TimelineSearchFilter) == mark1.Type)
                                {
                                    if (mark1.StartUTCMsec2000Offset <= posms2000
                                        && posms2000 <= mark1.EndUTCMsec2000Offset)
                                    {
                                        m_minHopTimeMs2000 = mark1.StartUTCMsec2000Offset;
                                        m_maxHopTimeMs2000 = mark1.EndUTCMsec2000Offset;

                                        m_minHopTime = mark1.TimeInterval.Start.UTC;
                                        m_maxHopTime = mark1.TimeInterval.End.UTC;

                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>Search span function, part 2</summary>
        /// <remarks>In dependency of search span and step, the end/start time point of the timeline marks get updated and expand the search bord</remarks>
        /// <returns>Determines if new mark search failed and old one should be kept</returns>
        private bool ExpandHopBorders()
        {
            // One widening pass: a mark starting before the span and ending at or after its start
            // moves the start back; a mark ending after the span and starting at or before its end
            // moves the end forward. Example: span 10:00 to 10:05 with marks 09:58 to 10:01 and
            // 10:04 to 10:09 becomes 09:58 to 10:09 after one pass; the next pass changes nothing.
            bool returnValue = false;
            for (int i = 0; i < tlItems.Count; i++)
            {
                TLItem item = tlItems[i];
                for (int j = 0; j < item.lines.Count; j++)
                {
                    ILine line = item.lines[j];
                    IMarkCollection markBuffer = line.Marks;
                    for (int m = 0; m < markBuffer.Count; m++)
                    {
                        TLMark mark = markBuffer[m] as TLMark;
                        if ((mark.Type & m_hopFilterWork) == mark.Type)
                        {
                            if (mark.StartUTCMsec2000Offset < m_minHopTimeMs2000
                                && m_minHopTimeMs2000 <= mark.EndUTCMsec2000Offset)
                            {
                                m_minHopTimeMs2000 = mark.StartUTCMsec2000Offset;
                                m_minHopTime = mark.TimeInterval.Start.UTC;
                                returnValue = true;
                            }
                            if (mark.EndUTCMsec2000Offset > m_maxHopTimeMs2000
                                && mark.StartUTCMsec2000Offset <= m_maxHopTimeMs2000)
                            {
                                m_maxHopTimeMs2000 = mark.EndUTCMsec2000Offset;
                                m_maxHopTime = mark.TimeInterval.End.UTC;
                                returnValue = true;
                            }
                        }
                    }

                    for (int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
                    {
                        TLTrack track = tlItems[i].lines[j].Tracks[k] as TLTrack;
                        markBuffer = track.DatabaseReader.HopBuffer;
                        for (int m = 0; m < markBuffer.Count; m++)
                        {
                            TLMark mark1 = markBuffer[m] as TLMark;
                            if ((mark1.Type & m_hopFilterWork) == mark1.Type)
                            {
                                if ((mark1.Type & this.TLAppearanceProvider.TimelineSearchFilter) == mark1.Type)
                                {
                                    if (mark1.StartUTCMsec2000Offset < m_minHopTimeMs2000
                                        && m_minHopTimeMs2000 <= mark1.EndUTCMsec2000Offset)
                                    {
                                        m_minHopTimeMs2000 = mark1.StartUTCMsec2000Offset;
                                        m_minHopTime = mark1.TimeInterval.Start.UTC;
                                        returnValue = true;
                                    }
                                    if (mark1.EndUTCMsec2000Offset > m_maxHopTimeMs2000
                                        && mark1.StartUTCMsec2000Offset <= m_maxHopTimeMs2000)
                                    {
                                        m_maxHopTimeMs2000 = mark1.EndUTCMsec2000Offset;
                                        m_maxHopTime = mark1.TimeInterval.End.UTC;
                                        returnValue = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The span is stable, so its neighbours are searched. The jump borders start five
            // years beyond the span, and their init copies record that start.
            if (returnValue == false)
            {
                //Also store the time point of the next/previous recordings start/end for a faster seek
                m_minHopTimeJump = m_minHopTime.AddYears(-5);
                m_minHopTimeJumpInit = m_minHopTimeJump;
                m_maxHopTimeJump = m_maxHopTime.AddYears(5);
                m_maxHopTimeJumpInit = m_maxHopTimeJump;

                m_minHopTimeJumpMs2000 = Time.getms2000(m_minHopTimeJump);
                m_maxHopTimeJumpMs2000 = Time.getms2000(m_maxHopTimeJump);
                m_minHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
                m_maxHopTimeJumpInitMs2000 = Time.getms2000(m_maxHopTimeJumpInit);

                for (int i = 0; i < tlItems.Count; i++)
                {
                    TLItem item = tlItems[i];
                    for (int j = 0; j < item.lines.Count; j++)
                    {
                        ILine line = item.lines[j];
                        IMarkCollection markBuffer = line.Marks;
                        for (int m = 0; m < markBuffer.Count; m++)
                        {
                            TLMark mark = markBuffer[m] as TLMark;
                            if ((mark.Type & m_hopFilterWork) == mark.Type)
                            {
                                // The latest end strictly before the span becomes the lower jump
                                // border and the earliest start strictly after it the upper one.
                                // Example: span 10:00 to 10:10 with an end at 09:50 and a start at
                                // 10:20 gives jump borders 09:50 and 10:20. A border left at its
                                // init copy means no neighbour on that side.
                                if (mark.EndUTCMsec2000Offset < m_minHopTimeMs2000
                                    && mark.EndUTCMsec2000Offset > m_minHopTimeJumpMs2000)
                                {
                                    m_minHopTimeJumpMs2000 = mark.EndUTCMsec2000Offset;
                                    m_minHopTimeJump = mark.TimeInterval.End.UTC;
                                }
                                if (mark.StartUTCMsec2000Offset > m_maxHopTimeMs2000
                                    && mark.StartUTCMsec2000Offset < m_maxHopTimeJumpMs2000)
                                {
                                    m_maxHopTimeJumpMs2000 = mark.StartUTCMsec2000Offset;
                                    m_maxHopTimeJump = mark.TimeInterval.Start.UTC;
                                }
                            }
                        }

                        for (int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
                        {
                            TLTrack track = tlItems[i].lines[j].Tracks[k] as TLTrack;
                            markBuffer = track.DatabaseReader.HopBuffer;
                            for (int m = 0; m < markBuffer.Count; m++)
                            {
                                TLMark mark1 = markBuffer[m] as TLMark;
                                if ((mark1.Type & m_hopFilterWork) == mark1.Type)
                                {
                                    if ((mark1.Type & this.TLAppearanceProvider.TimelineSearchFilter) == mark1.Type)
                                    {
                                        if (mark1.EndUTCMsec2000Offset < m_minHopTimeMs2000
                                            && mark1.EndUTCMsec2000Offset > m_minHopTimeJumpMs2000)
                                        {
                                            m_minHopTimeJumpMs2000 = mark1.EndUTCMsec2000Offset;
                                            m_minHopTimeJump = mark1.TimeInterval.End.UTC;
                                        }
                                        if (mark1.StartUTCMsec2000Offset > m_maxHopTimeMs2000
                                            && mark1.StartUTCMsec2000Offset < m_maxHopTimeJumpMs2000)
                                        {
                                            m_maxHopTimeJumpMs2000 = mark1.StartUTCMsec2000Offset;
                                            m_maxHopTimeJump = mark1.TimeInterval.Start.UTC;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // True means the span grew and CheckHopMode runs another pass.
            return returnValue;
        }

        ///<summary>Updates the position of the playhead</summary>
        ///<param name="CurrentPlaybackTime"></param>
        private void PlaybackController_PlaybackTime(Time64 CurrentPlaybackTime)
        {
            // The reported playback time moves the playhead on the scale.
            DateTime currentPlaybackTime = CurrentPlaybackTime.UTC;
            this.TimelineScale.Position = currentPlaybackTime;

            // The first report after a Seek is the seek's answer: it raises SeekPerformed and
            // skips the hop check, so a hop cannot at once override the position just sought.
            if (this.m_seeking)
            {
                //One Seek via Database sucessfull.
                //Hop could be needed, but triggers seek again.
                //Wait for the next Time64 event after seek.
                this.m_seeking = false;

                if (SeekPerformed != null)
                {
                    SeekPerformed(CurrentPlaybackTime);
                }
            }
            else
            {
                // Later reports are hop-checked; CheckHopMode returns true only from the recording
                // hop and the shortcut, and the adjusted time is then sought.
                if (CheckHopMode(ref currentPlaybackTime))
                {
                    Seek(currentPlaybackTime);
                }
            }
        }

        ///<summary>Updates the value of the playback speed and all dependant logic</summary>
        ///<param name="Rate">Given playback speed</param>
        private void PlaybackController_PlaybackSpeed(Int32 Rate)
        {
            // Hop spans and jump directions depend on the sign of the speed, so the cache is
            // cleared on every speed report.
            this.m_playbackSpeed = Rate;
            ResetHopValue();
        }

        private void scrollbar_ValueChanged(object sender, EventArgs e)
        {
            // The first drawn row follows the scrollbar value.
            this.Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // A taller area may show rows hidden before, so the scroll position is refitted.
            FitTimeLineItems();
        }

        private void FitTimeLineItems()
        {
            // Pulls the first visible row back while the rows from it end above the visible
            // height, one step per call, recursing until the view is filled or the value reaches
            // zero. Example: four 50 px rows, control 200 px, scale 20 px, value 3: the rows end
            // at 70, then at 120 for value 2 and 170 for value 1, each below 180, so it stops at
            // value 0.
            if (scrollbar.Value > 0)
            {
                int height = scale.Height;
                int i;
                for (i = scrollbar.Value; i < tlItems.Count; i++)
                {
                    tlItems[i].m_top = height;
                    height = height + tlItems[i].m_height;
                    if (height - tlItems[i].m_height > this.Height - TimelineScale.Height)
                    {
                        break;
                    }
                }
                if (i == tlItems.Count && height < this.Height - TimelineScale.Height)
                {
                    scrollbar.Value--;
                    this.Invalidate();
                    FitTimeLineItems();
                }
            }
        }

        private void FillSelectedSlices()
        {
            // An empty selection only clears the slices.
            if (this.SelectionEnd == this.SelectionStart)
            {
                ClearSelectedSlices();
                return;
            }
            DateTime selStart;
            DateTime selEnd;

            // The edges are ordered, so a selection dragged leftwards works the same.
            if (this.SelectionEnd > this.SelectionStart)
            {
                selStart = this.SelectionStart;
                selEnd = this.SelectionEnd;
            }
            else
            {
                selEnd = this.SelectionStart;
                selStart = this.SelectionEnd;
            }
            for (int k = 0; k < tlItems.Count; k++)
            {
                for (int i = 0; i < tlItems[k].lines.Count; i++)
                {
                    TLMarkCollection mc = new TLMarkCollection();
                    for (int j = 0; j < tlItems[k].lines[i].Tracks.Count; j++)
                    {
                        TLMarkCollection markBuffer = (tlItems[k].lines[i].Tracks[j] as TLTrack).DatabaseReader.HopBuffer;
                        for (int m = 0; m < markBuffer.Count; m++)
                        {
                            // For each line, collects from every track's HopBuffer the marks
                            // carrying all NormalRecording bits that start strictly inside, end
                            // strictly inside, or strictly cover the selection. Example: selection
                            // 10:00 to 10:10 takes 09:55 to 10:02 and 10:08 to 10:20, but not a
                            // mark running exactly from 10:00 to 10:10.
                            if ((markBuffer[m].Type & MarkTypes.NormalRecording) == MarkTypes.NormalRecording)
                            {
                                if ((selStart < markBuffer[m].TimeInterval.Start.UTC && markBuffer[m].TimeInterval.Start.UTC < selEnd)
                                    || (selStart < markBuffer[m].TimeInterval.End.UTC && markBuffer[m].TimeInterval.End.UTC < selEnd)
                                    || (markBuffer[m].TimeInterval.Start.UTC < selStart && markBuffer[m].TimeInterval.End.UTC > selEnd))
                                {
                                    mc.Add(markBuffer[m]);
                                }
                            }
                        }
                    }
                    (tlItems[k].lines[i] as TLLine).SelectedSlices = mc;
                }
            }
        }

        private void ClearSelectedSlices()
        {
            // Gives every line a new empty slice collection.
            for (int k = 0; k < tlItems.Count; k++)
            {
                for (int i = 0; i < tlItems[k].lines.Count; i++)
                {
                    (tlItems[k].lines[i] as TLLine).SelectedSlices = new TLMarkCollection();
                }
            }
        }

        public Time64 getTime64(DateTime timeUTC)
        {
            // Wraps a UTC DateTime in a new Time64Class.
            Time64 newTime = new Time64Class();
            newTime.UTC = timeUTC;
            return newTime;
        }

        private void ScrollTo(int x)
        {
            // Shifts the client area x pixels to the left through the Win32 ScrollWindowEx call,
            // clipped to the client rectangle; the uncovered strip is invalidated and repainted.
            RECT recClip = new Microsoft.Win32.RECT(this.ClientRectangle);
            Microsoft.Win32.Api.ScrollWindowEx(this.Handle, -x, 0, recClip, recClip, IntPtr.Zero, null,
                                                Microsoft.Win32.ScrollFlags.SW_INVALIDATE);
        }

        private void scale_Scroll(int x)
        {
            // The scale's horizontal scroll moves the rows by the same amount.
            this.ScrollTo(x);
        }

        private void scale_MouseUp(object sender, MouseEventArgs e)
        {
            // Calls the Panel base handler directly: the area raises its MouseUp event with the
            // scale's coordinates and skips the selection and scrub logic in its own OnMouseUp.
            base.OnMouseUp(e);
        }
    }
}
