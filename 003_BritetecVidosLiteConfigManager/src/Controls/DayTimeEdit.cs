/*
 * Draws one day as a strip of 96 cells and lets the user paint, erase and move value bands in it
 * with the mouse. Each cell of m_unitValue holds either a value id, which the owning WeekTimeEdit
 * turns into a brush, or one of the negative markers for unset, locked or multiple. The
 * SetIntervals overloads load cells from time tables or 96-element arrays. When several sources
 * are loaded after Clear, later loads are compared with earlier ones and differences are shown as
 * multiple. Mouse down picks an action, mouse move tracks the hover and anchor cells so UnitBrush
 * can preview the change, mouse up writes it and raises valueChanged, and GetIntervals turns the
 * cells back into start/stop pairs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Britetec;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    
    public class DayTimeEdit : UserControl
    {        
        /// <summary>
        /// Raised from OnMouseMove with the start of the hovered cell in seconds, 900 per cell, and
        /// with 0 from OnMouseLeave.
        /// </summary>
        public delegate void CursorTimeChangedEvent(int seconds);
        public event CursorTimeChangedEvent cursorTimeChanged;
        /// <summary>
        /// Raised on every mouse move with the selected span in seconds, or with 0 and 0 when no
        /// button is held or the mouse has left.
        /// </summary>
        public delegate void CursorTimeSpanChangedEvent(int from, int to);
        public event CursorTimeSpanChangedEvent cursorTimeSpanChanged;
        /// <summary>
        /// Raised only from OnMouseUp, after any release that followed an accepted press, whether
        /// or not a cell actually changed.
        /// </summary>
        public delegate void ValueChangedEvent();
        public event ValueChangedEvent valueChanged;
        private int m_id;
        private Label m_dayTimeLabel;
        /// <summary>
        /// Value id written into cells by left-button painting, by SetAllIntervals(true) and by the
        /// time-table SetIntervals.
        /// </summary>
        private int m_currentUnitValue;
        /// <summary>
        /// Number of loads expected before the status turns Valid; -1 switches the status check in
        /// SetIntervals off.
        /// </summary>
        private int m_requestedValues=-1;

        // value for day
        internal static int UnsetValue=-1;
        /// <summary>
        /// These negative markers share the cells with value ids. Locked cells are skipped by every
        /// mouse edit and by UpdateIntervals, and multiple cells mark positions where loaded arrays
        /// disagreed.
        /// </summary>
        internal static int LockedValue=-2;
        internal static int MultipleValue=-3;
        /// <summary>
        /// Left-button painting is refused once the day already holds this many runs; the
        /// constructor replaces this default.
        /// </summary>
        private int m_maxIntervalsCount = 16;
        /// <summary>
        /// Anchor cells. Under the hand cursor both equal the cell under the mouse; under the split
        /// cursor they are the cells on each side of the boundary. A drag selects from the hover
        /// cell to the nearer anchor.
        /// </summary>
        private int m_leftUnit = -1, m_rightUnit = -1;
        private int m_hoverCell = -1;
        /// <summary>
        /// The array from this initializer is replaced in the constructor by one filled with
        /// UnsetValue.
        /// </summary>
        private int[] m_unitValue = new int[m_units];
        /// <summary>
        /// Every fourth edge gets a long tick in PaintBackground; with 15-minute cells that is
        /// every hour.
        /// </summary>
        private int m_marker = 4;
        private WeekTimeEdit m_weekTimeEdit;
        public HolidaysPeriod HolidaysPeriod;
        private System.ComponentModel.Container components;

        public enum MouseAction 
        {
            Idle,
            AddUnit,
            RemoveUnit,
            MoveUnit
        }

        public enum Status
        {
            Valid,
            Multiple,
            RemoveByUser,
            EventInPast
        }
        /// <summary>
        /// Pixel tolerance on each side of a cell edge within which ShowVSplit still reports the
        /// boundary.
        /// </summary>
        internal static int SplitterWidth = 2;

        public int ID 
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public CheckBox EnableCheckBox;
        public bool SelectAll = false;

        /// <summary>
        /// A centered format is built on first use and shared by all instances for the status and
        /// holiday text.
        /// </summary>
        private static System.Drawing.StringFormat StringFormat
        {
            get {
                if (s_stringFormat == null) {
                    s_stringFormat = new System.Drawing.StringFormat();
                    s_stringFormat.Alignment = System.Drawing.StringAlignment.Center;
                    s_stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
                }
                return s_stringFormat;
            }
        }
        /// <summary>
        /// True until the first load after construction or Clear; the first load writes the cells,
        /// and later loads compare against them.
        /// </summary>
        private bool m_firstRun = true;
        /// <summary>
        /// One cell per 15 minutes gives 96 cells for a day.
        /// </summary>
        private const int m_units = 96;
        /// <summary>
        /// Set while dragging on the same boundary the split cursor was pressed on, so that a move
        /// writes each anchor with its own value.
        /// </summary>
        private bool m_isBetweenCells = false;
        private bool m_mousePressed = false;
        /// <summary>
        /// Cell width in whole pixels, (Width - 1) / 96; for the default width of 577 that is 6.
        /// </summary>
        private int m_unitWidth;

        private MouseAction m_mouseAction;

        public int MaxIntervalsCount { get => m_maxIntervalsCount; }

        private bool m_multipleMode = false;
        private bool m_multiple = false;
        /// <summary>
        /// Copy of the previous time-table load for this day, with row 0 holding the starts and row
        /// 1 the stops, used in multiple mode to spot loads that differ.
        /// </summary>
        private ushort[,] m_lastStartStop;

        public bool MultipleMode
        {
            get { return m_multipleMode; }
        }

        /// <summary>
        /// Counts calls to the loading SetIntervals overloads since Clear; it is compared with
        /// m_requestedValues to choose the edit status.
        /// </summary>
        private int m_valueCount;
        private bool m_changed = false;

        private Status m_editStatus = Status.Valid;
        /// <summary>
        /// Setting this redraws the strip, because PaintTime and UnitBrush depend on the status; it
        /// does not raise editStatusChanged.
        /// </summary>
        public Status EditStatus { 
            get {
                return m_editStatus;
            }
            set {
                m_editStatus = value;
                Invalidate();
            }
        }

        private static string tr(string text) {
            return Britetec.Translator.Translate("DayTimeEdit", text);
        }

        public bool Multiple
        {
            get { return m_multiple; }
            set { m_multiple = value; }
        }
        public int CurrentUnitValue
        {
            set { m_currentUnitValue = value; }
        }       
        /// <summary>
        /// Builds a new DayTimeUnits on each read from the id and the live cell array, not from the
        /// copy that UnitIDs returns.
        /// </summary>
        public DayTimeUnits DayTimeUnits
        {
            get { return new DayTimeUnits(this, m_id, m_unitValue); }
        }
        public Label DayTimeLabel
        {
            get { return m_dayTimeLabel; }
        }
        public int ValueCount
        {
            get { return m_valueCount; }
            set { m_valueCount = value; }
        }
        public bool Changed
        {
            get { return m_changed; }
            set { m_changed = value; }
        }

        /// <summary>
        /// Returns a copy, so changing the result does not change the cells.
        /// </summary>
        public int[] UnitIDs
        {
            get { 
                int[] uids = new int[m_units];
                for (int i = 0; i < m_units; i++) {
                    uids[i] = m_unitValue[i];
                }
                return uids;
            }
        }

        public event Action<DayTimeEdit> editStatusChanged;

        /// <summary>
        /// Width should be at least 97 so that m_unitWidth is not zero, since ShowVSplit divides by
        /// it.
        /// </summary>
        public DayTimeEdit(int width, int height, int id, WeekTimeEdit weekTimeEdit, Label dayTimeLabel, bool multipleMode, int maxIntervals, int requestedValues)
        {
             InitializeComponent ();
             
             this.Width = width;
             this.Height = height;

             m_weekTimeEdit = weekTimeEdit;
             m_id = id;
             m_dayTimeLabel = dayTimeLabel;
             m_multipleMode = multipleMode;
             m_maxIntervalsCount = maxIntervals;
             m_requestedValues = requestedValues;

            m_unitValue = Enumerable.Repeat<int>(UnsetValue, m_units).ToArray();
            this.BackColor = WeekTimeEdit.colorBackground;

            // double buffer and no erase background;
            SetStyle (ControlStyles.UserPaint | ControlStyles.ResizeRedraw 
                | ControlStyles.AllPaintingInWmPaint |ControlStyles.DoubleBuffer, true);

            // Dispose removes these same subscriptions again.
            this.MouseUp += OnMouseUp;
            this.MouseMove += OnMouseMove;
            this.MouseDown += OnMouseDown;
            this.MouseLeave += OnMouseLeave;

            m_unitWidth = (this.Width-1) / m_units;
            // Keeps the cell width in step with resizes, since ShowVSplit hit testing, hover lines
            // and band widths all use it.
            this.SizeChanged += (object s, EventArgs a) => { m_unitWidth = (this.Width-1) / m_units; };

            this.Font = new Font("Arial", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

        }           

        protected override void Dispose (bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose ();
            }
            base.Dispose (disposing);
            
            this.MouseUp -= OnMouseUp;
            this.MouseMove -= OnMouseMove;
            this.MouseDown -= OnMouseDown;
            this.MouseLeave -= OnMouseLeave;
            
        }

        private void InitializeComponent()
        {
            this.Name = "DayTimeEdit";
            this.Size = new System.Drawing.Size(577, 25);
        }

        /// <summary>
        /// Returns the control to its state before any load: all cells unset, the first-run flag
        /// set again, and the stored comparison and counters dropped. EditStatus is left unchanged.
        /// </summary>
        public void Clear ()
        {
            SetAllIntervals(false);
            m_multiple = false;
            m_firstRun = true;
            m_lastStartStop = null;

            m_valueCount = 0;
            m_changed = false;
        }

        /// <summary>
        /// Fills every cell with the current value id when state is true and with UnsetValue
        /// otherwise, overwriting locked and multiple cells as well.
        /// </summary>
        public void SetAllIntervals(bool state)
        {
            m_unitValue = Enumerable.Repeat<int>(state? m_currentUnitValue : UnsetValue, m_units).ToArray();
            Invalidate();
        }

        /// <summary>
        /// Adds the runs of one day of a time table on top of the existing cells, all with
        /// m_currentUnitValue, and skips entries whose start and stop are both zero. In multiple
        /// mode, each call after the first compares its entries with the stored copy from the
        /// previous call. A difference at any index sets m_multiple and returns, and every later
        /// load is then only counted.
        /// </summary>
        public void SetIntervals (Britetec.VidosLite.ConfigManager.RcppTools.HDTimeTable tt, int day)
        {
            m_valueCount++;

            if (!m_multiple) {

                ushort[,] start = tt.Start;
                ushort[,] stop = tt.Stop;
               
                for (int i = 0; i < tt.EntryCount; i++)
                {
                    // SetUnit may have set m_multiple while filling an earlier entry of this loop.
                    if (m_multiple) {
                        // stop because multiple, we can't read all unit
                        return;
                    }
                    
                    if ((start[day, i] > 0) || (stop[day, i] > 0))
                    {
                        SetInterval(start[day, i], stop[day, i], true);
                    }
                }
                 
                if (m_multipleMode) {
                    if (m_firstRun) {
                        // save the last config for the next comparison
                        m_lastStartStop = new ushort[2, tt.EntryCount];
                        for (int i = 0; i < tt.EntryCount; i++) {
                            m_lastStartStop[0, i] = start[day, i];
                            m_lastStartStop[1, i] = stop[day, i];
                        }
                    }
                    else {
                        // The comparison runs only when the entry counts match; otherwise the new
                        // entries are simply stored for the next call.
                        if (!m_multiple && m_lastStartStop != null && m_lastStartStop.Length / 2 == tt.EntryCount) {
                            for (int i = 0; i < tt.EntryCount; i++) {
                                if (m_lastStartStop[0, i] != start[day, i] || m_lastStartStop[1, i] != stop[day, i]) {
                                    // only 1 entry count is enough to say that is multiple value
                                    // exit the loop, to display the editstatus as multiple as m_multiple = true
                                    m_firstRun = false;
                                    m_multiple = true;
                                    return;
                                }
                            }
                        }               
                        
                        // save the last config for the next comparison
                        m_lastStartStop = new ushort[2, tt.EntryCount];
                        for (int i = 0; i < tt.EntryCount; i++) {
                            m_lastStartStop[0, i] = start[day, i];
                            m_lastStartStop[1, i] = stop[day, i];
                        }
                    }
                  
                    m_firstRun = false;
                }
            }
        }

        /// <summary>
        /// change all old values to new new values. Used foruser actions.
        /// </summary>
        public void UpdateIntervals(int oldVal, int newVal) {
           // Skipped while multiple, because the cells no longer hold one set of values. Locked
           // cells are never rewritten, so passing LockedValue as oldVal changes nothing.
           if (m_multiple) {
                return;
            }

            for (int i = 0; i < m_units; i++)
            {
                if (m_unitValue[i]!=LockedValue && m_unitValue[i] == oldVal) {
                    m_unitValue[i] = newVal;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// Loads a daytime-edit with a 96-element array, where each element matches a 15 minute-interval.
        /// </summary>
        public void SetIntervals<T>(T[] config, bool checkEditStatus = true) where T:struct, IComparable
        {
            // A null array, or one of any length other than 96, is ignored and is not counted as a
            // load.
            if (config == null || config.Length != m_units) return;
            this.SetIntervals(config.AsEnumerable(), checkEditStatus);
        }

        /// <summary>
        /// Loads a daytime-edit with a recording schedule.
        /// </summary>
        public void SetIntervals(HDRecordScheduleItem rsi) {
            // A null item is ignored; the byte array still has to hold 96 entries to pass the
            // length check of the public overload.
            if (rsi == null) return;
            this.SetIntervals(rsi.GetOneByteRepresentation());
        }

        /// <summary>
        /// On the first load the cells are written. After that, each cell whose new value differs
        /// is set to MultipleValue, so disagreement is shown cell by cell. Example: if the first
        /// load sets cell 5 to 2 and the second sets it to 3, cell 5 becomes -3 while matching
        /// cells keep their value.
        /// </summary>
        private void SetIntervals<T>(IEnumerable<T> config, bool checkEditStatus = true)
        where T : struct, IComparable 
        {
            m_valueCount++;
            if (m_multiple) {
                return;
            }

            int i = 0;
            foreach (T b in config) {
                // Each element is converted to int, so a byte 0 becomes value id 0, which is
                // distinct from UnsetValue.
                int val = Convert.ToInt32(b);
                if (m_firstRun) {
                    m_unitValue[i]=val;
                }
                else {
                    // set at value or multiple
                    if (val != m_unitValue[i])
                    {
                        m_unitValue[i] = MultipleValue;
                    }
                }
                ++i;
            };

            m_firstRun = false;
            Invalidate();

            // Example: with m_requestedValues at 3, the first two loads leave the status Multiple
            // and the third makes it Valid. A load with checkEditStatus false always makes it
            // Valid.
            if (m_requestedValues > -1) {
                Status oldStatus = EditStatus;
                // remove status by user, no requested value is required for this case
                // or request edit as needed
                if (m_requestedValues != m_valueCount && checkEditStatus) {
                    // Writes the field rather than the property, because Invalidate has already
                    // been called above.
                    m_editStatus = Status.Multiple;
                }
                else {
                    m_editStatus = Status.Valid;
                }

                // value has changed, call back the event
                if (oldStatus != EditStatus && editStatusChanged!=null) {
                    editStatusChanged(this);
                }
            }
        }

        /// <summary>
        /// Marks the runs of one day of a time table as locked. Unlike SetIntervals, this does not
        /// count a load or check for multiple values, and it overwrites whatever the cells held.
        /// </summary>
        public void SetLockedIntervals (Britetec.VidosLite.ConfigManager.RcppTools.HDTimeTable tt, int day)
        {
            ushort[,] start = tt.Start;
            ushort[,] stop = tt.Stop;

            for (int i = 0; i < tt.EntryCount; i++)
            {
                if ((start[day, i] > 0) || (stop[day, i] > 0))
                {
                    SetLockedInterval(start[day, i], stop[day, i]);
                }
            }
        }

        /// <summary>
        /// Converts times to cells by dividing by 450 and truncating. Example: 1800 and 3600 give 4
        /// and 8, which fills cells 4 to 7; a stop of 43200 gives 96, the end of the day.
        /// </summary>
        public void SetInterval(int startSeconds, int stopSeconds, bool state)
        {
            SetUnit (startSeconds / 450, stopSeconds / 450, state); 
        }
                       
        private void SetLockedInterval (int startSeconds, int stopSeconds)
        {
            SetLockedUnit (startSeconds / 450, stopSeconds / 450);
        }

        /// <summary>
        /// Fills the half-open range from start to stop, so stop may be 96 but start at most 95.
        /// Out-of-range calls do nothing, and a reversed pair is swapped after the range check. In
        /// multiple mode after the first load, the first cell that would change sets m_multiple and
        /// ends the fill, leaving the cells before it written.
        /// </summary>
        private void SetUnit (int start, int stop, bool state)
        {
            if (start < 0 || start >= m_units)
                return;
            if (stop < 0 || stop > m_units)
                return;

            if (stop < start)
            {
                int swap = start;
                start = stop;
                stop = swap;
            }

            int value = state ? m_currentUnitValue : UnsetValue ;
            for (int i = start; i < stop; i++)
            {
                if (m_multipleMode && !m_firstRun && m_unitValue[i] != value) {
                    m_multiple = true;
                    break;
                }
                m_unitValue[i] = value;
            }
        }

        /// <summary>
        /// Uses the same range rules as SetUnit but always writes LockedValue.
        /// </summary>
        private void SetLockedUnit(int start, int stop)
        {
            if (start < 0 || start >= m_units)
                return;
            if (stop < 0 || stop > m_units)
                return;

            if (stop < start)
            {
                int swap = start;
                start = stop;
                stop = swap;
            }

            for (int i = start; i < stop; i++) {
                m_unitValue[i] = LockedValue;
            }
        }

        /// <summary>
        /// Counts runs of consecutive cells that are not UnsetValue; locked, multiple and differing
        /// value ids inside one run count once. Example: cells 0 to 3 set, cell 4 unset and cells 5
        /// to 7 set give 2.
        /// </summary>
        public int GetIntervalsCount ()
        {
            int count = 0;
            bool bStart = false;

            for (int i = 0; i < m_units; i++)
            {
                if (m_unitValue[i] != UnsetValue)
                {
                    if (bStart == false)
                    {
                        bStart = true;
                        count++;
                    }
                }
                else
                {
                    if (bStart)
                        bStart = false;
                }
            }
            return count;
        }
        
        /// <summary>
        /// Returns one UInt16PairObject start/stop pair, at 450 per cell, for each run of non-unset
        /// cells, whatever value ids the run holds. Example: cells 4 to 7 set and cell 8 unset give
        /// (1800, 3600). A run reaching cell 95 ends at 43200, which is 96 times 450.
        /// </summary>
        public ArrayList GetIntervals ()
        {
            ArrayList intervals = new ArrayList();
            bool bStart = false;
            UInt16 start = 0; 
            
            for (int i = 0; i < m_units; i++)
            {
                if (m_unitValue[i] != UnsetValue)
                {
                    if (bStart == false)
                    {
                        bStart = true;
                        start = (UInt16)(i * 450); // x times 15 minutes
                    }
                }
                else
                {
                    if (bStart)
                    {
                        bStart = false;
                        // x times 15 minutes
                        intervals.Add( new UInt16PairObject(start, (UInt16)(i * 450)));
                    }
                }
            }
            if (bStart)
            {
                // end of day
                intervals.Add( new UInt16PairObject(start, 43200));
            }
            return intervals;
        }

        /// <summary>
        /// Seconds at the start of a cell, at 900 per cell; indexes outside 0 to 95 give 0.
        /// </summary>
        private int GetSeconds(int index)
        {
            if (index < 0 || index >= m_units)
                return 0;
            return index * 60 * 15; // units = 15 minutes
        }

        /// <summary>
        /// Same as GetSeconds, but it also accepts 96, the end of the day, which gives 86400.
        /// </summary>
        private int GetSecondsCursorTime(int index)
        {
            if (index < 0 || index > m_units)
                return 0;
            return index * 60 * 15; // units = 15 minutes
        }


        /// <summary>
        /// First selected cell of a drag: the hover cell if it lies left of the left anchor,
        /// otherwise the left anchor; 0 when no button is held.
        /// </summary>
        private int GetSelectedStart()
        {
            if (m_mousePressed) {
                if (m_hoverCell < m_leftUnit) {
                    return m_hoverCell;
                }
                else {
                    return m_leftUnit;	
                }
            }
            else {
                return 0;
            }
        }

        /// <summary>
        /// Exclusive end of a drag: one past whichever of the hover cell and the right anchor lies
        /// further right; 0 when no button is held. Example: with both anchors at 10 and the hover
        /// cell at 14 this gives 15, which GetSeconds turns into 13500.
        /// </summary>
        private int GetSelectedStop()
        {
            int unit = 0;
            if (m_mousePressed) {
                if (m_hoverCell > m_rightUnit) {
                    unit = m_hoverCell;
                }
                else {
                    unit = m_rightUnit;	
                }
                return unit+1;
            }
            else {
                return unit;
            }
        }

        /// <summary>
        /// Left pixel edge of a cell. Example with Width 577: cell 0 gives 0, cell 1 gives 576 / 96
        /// = 6, and cell 96 gives 576.
        /// </summary>
        private int unitPoint(int unit) {
            return (unit * this.Width - 1) / m_units;
        }

        /// <summary>
        /// Cell under a pixel column, clamped to 0 to 95. Example with Width 577: x 13 gives 14 *
        /// 96 / 576 = 2.
        /// </summary>
        private int unitAt(int xpos) {
            int index = ((xpos + 1) * m_units) / (this.Width-1);
            if (index >= m_units) {
                index = 95;
            }
            if (index < 0) {
                index = 0;
            }
            return index;
        }

        /// <summary>
        /// Finds the boundary under xpos. Exactly on a cell edge, or within SplitterWidth of the
        /// start of cell i, it gives cells i-1 and i; within SplitterWidth of the end of cell i it
        /// gives i and i+1. Example with a cell width of 6: x 13 gives left 1 and right 2, x 17
        /// gives 2 and 3, and x 15 gives none. Returns true only when the owner allows moving and
        /// the two cells hold different values; at x 0 both sides clamp to cell 0, so no split is
        /// reported there.
        /// </summary>
        internal bool ShowVSplit(int xpos, out int right, out int left) {
            left = -1;
            right = -1;

            if (!m_weekTimeEdit.m_moveAllowed) {
                return false;
            }
            
            int i = xpos / m_unitWidth;
                        
            if (i < 0) {
                i = 0;
            }
            if (i > 95) {
                i = 95;
            }
            
            int mod = xpos % m_unitWidth ;
            
            if (mod == 0) {
                right = i;
                left = i-1;
            }
            else {
                int minx = i * m_unitWidth;
                int maxx = minx + m_unitWidth;

                if (xpos >= minx && xpos <= minx+SplitterWidth) {
                    right = i;
                    left = i - 1;
                }
                if (xpos <= maxx && xpos >=maxx-SplitterWidth) {
                    right = i + 1;
                    left = i;
                }
            }
            
            if (right > 95) {
                right = 95;
            }
            if (left < 0) {
                left = 0;
            }

            return (left >= 0 && right >= 0 && right < m_units && left < m_units && 
                m_unitValue[right]!=m_unitValue[left]);
        }

        /// <summary>
        /// Order matters: bands are drawn first, then the locked overlay, the tick marks and
        /// finally the drag line, each over the previous.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            
            PaintTime(g);
            PaintLockedTime(g);
            PaintBackground (g);  
            PaintHover (g); 
        }

        /// <summary>
        /// Draws the split line only under the split cursor. While dragging, the line sits at the
        /// left edge of the hover cell when that cell lies left of the left anchor or on the right
        /// anchor, and at its right edge when it lies beyond the right anchor.
        /// </summary>
        private void PaintHover (Graphics g)
        {
            if (this.Cursor != Cursors.VSplit) return;

            if (m_hoverCell != -1) {
                int HoverX = -1;
                if (m_hoverCell < m_leftUnit || m_hoverCell == m_rightUnit) {
                    HoverX = m_unitWidth * (m_hoverCell);
                }
                if (m_hoverCell > m_rightUnit) {
                    HoverX = m_unitWidth * (m_hoverCell + 1);
                }
            
                if (HoverX > -1) {
                    g.DrawLine(WeekTimeEdit.penHover, HoverX, 0, HoverX, this.Height);
                }
            }
            else if (m_leftUnit != -1 && m_rightUnit != -1) {
                int HoverX = m_unitWidth * (m_rightUnit);
                g.DrawLine(WeekTimeEdit.penHover, HoverX, 0, HoverX, this.Height);
            }
        }
        /// <summary>
        /// Draws a tick at each of the 97 cell edges, from the top and from the bottom, and every
        /// m_marker-th tick is longer. Example with Height 25: long ticks run from 0 to 6 and from
        /// 19 to 25, short ones from 0 to 1 and from 23 to 25.
        /// </summary>
        private void PaintBackground (Graphics g)
        {
            int notMarkedTop = Convert.ToInt32 (this.Height * 0.25);
            int notMarkedBottom = Convert.ToInt32 (this.Height * 0.04);
            int markedTop = Convert.ToInt32 (this.Height * 0.24);
            
            for (int i = 0; i <= m_units; i++) {
                int x = unitPoint(i);
                int xTop = i % m_marker == 0 ? notMarkedTop : notMarkedBottom;
                int xBottom = i % m_marker == 0 ? this.Height - markedTop : this.Height - 2*notMarkedBottom;
                    
                g.DrawLine (WeekTimeEdit.penGray, x, 0, x, xTop); 
                g.DrawLine (WeekTimeEdit.penGray, x, this.Height, x, xBottom); 
            }
        }

        /// <summary>
        /// Picks the brush for one cell: the brush of its value id when the status is Valid and
        /// gray otherwise, replaced during a drag by the brush the cell will get on release. A cell
        /// is hatched when SelectAll is set, when it is under the hand cursor, or when the preview
        /// changed its brush. The hatch foreground is gray on bright colours and white otherwise,
        /// and each hatched cell gets a new brush object.
        /// </summary>
        private Brush UnitBrush(int unit) {
            Brush brush = new SolidBrush(Color.Transparent);
            
            var HatchBrush = EditStatus == Status.Valid ? m_weekTimeEdit.GetBrushById(m_unitValue[unit]) : WeekTimeEdit.solidBrushGray;
                        
            Brush realBrush =  HatchBrush;
            
            if (Enabled) {
                // The move preview mirrors OnMouseUp. Cells between the hover cell and the left
                // anchor take the right anchor's value, and cells between the right anchor and the
                // hover cell take the left anchor's value.
                if (Cursor == Cursors.VSplit && m_mouseAction == MouseAction.MoveUnit) {
                    if (m_isBetweenCells) {
                        if (unit == m_leftUnit) {
                            HatchBrush = m_weekTimeEdit.GetBrushById(m_unitValue[m_leftUnit]);
                        }
                        if (unit == m_rightUnit) {
                            HatchBrush = m_weekTimeEdit.GetBrushById(m_unitValue[m_rightUnit]);
                        }
                    }
                    else {
                        if (unit <= m_leftUnit && unit >= m_hoverCell) {
                            HatchBrush = m_weekTimeEdit.GetBrushById(m_unitValue[m_rightUnit]);
                        }
                        else if (unit >= m_rightUnit && unit <= m_hoverCell) {
                           HatchBrush = m_weekTimeEdit.GetBrushById(m_unitValue[m_leftUnit]);
                        }
                    }
                }
                
                // The add and remove preview covers the same range that OnMouseUp writes.
                if ((Cursor == HdpiCursor.SystemHandCursor && m_mouseAction == MouseAction.AddUnit) ||
                    m_mouseAction == MouseAction.RemoveUnit) {
                    if ((unit <= m_leftUnit && unit >= m_hoverCell) ||
                        (unit >= m_rightUnit && unit <= m_hoverCell)) {
                        HatchBrush = m_weekTimeEdit.GetBrushById(
                            m_mouseAction == MouseAction.AddUnit ? m_currentUnitValue : UnsetValue);
                    }
                }
            }
                            
            // realBrush != HatchBrush compares references, so a preview that yields the same brush
            // object does not hatch the cell.
            if ( EditStatus == Status.Valid && (SelectAll || (Cursor == HdpiCursor.SystemHandCursor && unit == m_hoverCell) || realBrush != HatchBrush )) {
                brush = new HatchBrush(HatchStyle.Percent50, 
                    HatchBrush.Color.GetBrightness() > 0.85 ? Color.Gray : Color.White, 
                    HatchBrush.Color);
            }
            else {
                brush = HatchBrush;
            }
            
            return brush;
        }

        /// <summary>
        /// A run of consecutive cells drawn with one brush; Count grows as cells join the run.
        /// </summary>
        class Range {
            public Brush Brush;
            public int UnitID;
            public int From;
            public int Count;

            public Range(int unitID, int from, Brush brush) {
                UnitID = unitID;
                From = from;
                Count = 0;
                Brush = brush;
            }
        }

        /// <summary>
        /// Groups the cells into runs and starts a new run when the value id changes or UnitBrush
        /// returns a different brush object. Since hatched cells get fresh brushes, each hatched
        /// cell forms a run of its own.
        /// </summary>
        private List<Range> Ranges
        {
            get
            {
                var ranges = new List<Range>();
                for (int i = 0; i < m_units; i++)
                {
                    Range range = null;
                    Brush brush = UnitBrush(i);
                    if (ranges.Count == 0 || ranges.Last().UnitID != m_unitValue[i]
                        || brush != ranges.Last().Brush)
                    {

                        range = new Range(m_unitValue[i], i, brush);
                        ranges.Add(range);
                    }
                    else
                    {
                        range = ranges.Last();
                    }

                    range.Count++;
                }

                return ranges;
            }
        }

        /// <summary>
        /// When the day is multiple or the status is not Valid, fills the whole strip with one
        /// brush and centered text and draws no bands. Otherwise it draws one rectangle per run,
        /// starting 16% down and 68% of the height tall, and, while no mouse action is running,
        /// centers the holiday summary over the bands.
        /// </summary>
        private void PaintTime(Graphics g)
        {
         
            int rectY = Convert.ToInt32(this.Height * 0.16f);
            int rectHeight = Convert.ToInt32(this.Height * 0.68f);

            string editText = null;
            if (m_multiple) {
                editText = Britetec.VidosLite.ConfigManager.DynLayout.Translations.Multiple;
            }

            // The status text replaces the multiple text chosen above.
            switch (EditStatus) {
                case Status.EventInPast:
                    editText = tr("Overdue - auto remove") ;
                    break;
                case Status.RemoveByUser:
                    editText = tr("Remove requested");
                    break;
                case Status.Multiple:
                    editText = Britetec.VidosLite.ConfigManager.DynLayout.Translations.Multiple;
                    break;
            }

            if (editText != null) {
                g.FillRectangle(WeekTimeEdit.brushMultiple, unitPoint(0), rectY, unitPoint(m_units), rectHeight);
                g.DrawString(editText, this.Font, WeekTimeEdit.bHeadText, ClientRectangle, StringFormat);
                return;
            }

            SizeF holidaySize = SizeF.Empty;
            RectangleF holidayRect = RectangleF.Empty;
            if (EditStatus == Status.Valid && m_mouseAction == MouseAction.Idle
                && HolidaysPeriod != null && !string.IsNullOrEmpty(HolidaysPeriod.iCallSummary)) {

                holidaySize = g.MeasureString(HolidaysPeriod.iCallSummary, this.Font, ClientRectangle.Size, StringFormat);
                holidayRect = new RectangleF(new PointF((this.Width - holidaySize.Width) / 2, (this.Height - holidaySize.Height) / 2), 
                    holidaySize);
            }

            var bandColors = new List<Color>();
            var ranges = Ranges;
            foreach (var range in ranges) {
                int rectX = unitPoint(range.From);

                var thisBandRect = new RectangleF(rectX, rectY, m_unitWidth * range.Count, rectHeight);
                g.FillRectangle(range.Brush, thisBandRect);

                // Collects the colour of each run under the holiday text, taking the colour of a
                // solid brush or the background colour of a hatched one.
                if (holidayRect != RectangleF.Empty) {
                    if (holidayRect.IntersectsWith(thisBandRect)) {

                        Color thisColor = Color.Transparent;
                        if (range.Brush is SolidBrush) {
                            thisColor = (range.Brush as SolidBrush).Color;
                        }
                        if (range.Brush is HatchBrush) {
                            thisColor = (range.Brush as HatchBrush).BackgroundColor;
                        }                        
                        bandColors.Add(thisColor);
                    }
                }
            }

            // Uses the most frequent colour under the text. On a dark colour the text is white, or
            // the second gray if white is among the colours; on a bright colour it is black.
            // Example: three dark runs and one white run under the text give gray.
            if (holidayRect != RectangleF.Empty && bandColors.Count > 0) {
                var groupedColors = bandColors.GroupBy(color => color);
                var orderedGroup = groupedColors.OrderByDescending(gp => gp.Count());

                Brush holidaybrush;
                if (orderedGroup.First().Key.GetBrightness() < 0.5) {
                    if (!orderedGroup.Any(gr => gr.Key == Color.White)) {
                        holidaybrush = WeekTimeEdit.solidBrushWhite;
                    }
                    else {
                        holidaybrush = WeekTimeEdit.solidBrushGray2;
                    }
                }
                else {
                    holidaybrush = WeekTimeEdit.solidBrushBlack;
                }
                g.DrawString(HolidaysPeriod.iCallSummary, this.Font, holidaybrush, ClientRectangle, StringFormat);
            }
            bandColors.Clear();
        }

        /// <summary>
        /// Overlays each locked cell with a fixed box 4 pixels down and 17 pixels high, as wide as
        /// unitPoint(1).
        /// </summary>
        private void PaintLockedTime (Graphics g)
        {
            for (int i = 0; i < m_units; i++) {
                if (m_unitValue[i] == LockedValue) {
                    g.FillRectangle(WeekTimeEdit.lockedBrush, unitPoint(i), 4, unitPoint(1), 17);
                }
            }
        }

        protected override void OnEnabledChanged (EventArgs e)
        {
            this.BackColor = Enabled ? WeekTimeEdit.colorBackground : WeekTimeEdit.colorBackgroundDisabled;
            base.OnEnabledChanged (e);
        }       
        
        /// <summary>
        /// The left button moves a boundary when the split cursor shows and adds otherwise. The
        /// right button removes only when the owner allows it; if not, the previous action,
        /// normally Idle, stays. Adding is refused once the day has m_maxIntervalsCount runs. An
        /// accepted press on a multiple day first clears all cells, so the edit starts from an
        /// empty day.
        /// </summary>
        internal void OnMouseDown (object sender, MouseEventArgs e)
        {
            m_mousePressed = true;
            switch (e.Button) 
            {
                case MouseButtons.Left : 
                    m_mouseAction = Cursor == Cursors.VSplit ? MouseAction.MoveUnit : MouseAction.AddUnit ;
                    break;
                case MouseButtons.Right : 
                    if (m_weekTimeEdit.m_removeAllowed) {
                        m_mouseAction = MouseAction.RemoveUnit;
                    }
                    break; 
            }

            if (m_mouseAction == MouseAction.AddUnit && (GetIntervalsCount() >= m_maxIntervalsCount)) {
                m_mouseAction = MouseAction.Idle;
                m_mousePressed = false;
                return;
            }

            if (m_multiple) {
                m_multiple = false;
                SetAllIntervals(false);
            }
        }
        
        /// <summary>
        /// Writes the previewed change into every non-locked cell, then clears the anchors and
        /// action, marks the control changed and raises valueChanged. Example move: with anchors 10
        /// and 11 holding values 1 and -1, releasing on cell 14 sets cells 11 to 14 to 1.
        /// </summary>
        internal void OnMouseUp (object sender, MouseEventArgs e)
        {
            if (!m_mousePressed) {
                return;
            }
          
            m_mousePressed = false;
            
            int c = unitAt (e.X);
            if (m_mouseAction == MouseAction.MoveUnit)
            {               
                for (int i = 0; i < m_units; i++) {
                    if (m_unitValue[i] != LockedValue) {
                        // Still on the pressed boundary: each anchor is written with its own
                        // value, so the cells stay as they were.
                        if (m_isBetweenCells) {
                            if (i == m_leftUnit) {
                                m_unitValue[i] = m_unitValue[m_leftUnit];
                            }
                            if (i == m_rightUnit) {
                                m_unitValue[i] = m_unitValue[m_rightUnit];
                            }
                        }
                        else {
                            if (i <= m_leftUnit && i >= m_hoverCell) {
                                m_unitValue[i] = m_unitValue[m_rightUnit];
                            }
                            else if (i >= m_rightUnit && i <= m_hoverCell) {
                                m_unitValue[i] = m_unitValue[m_leftUnit];
                            }
                        }
                    }
                }
            }
            else if (m_mouseAction == MouseAction.RemoveUnit || m_mouseAction == MouseAction.AddUnit)
            {
                int value = (m_mouseAction == MouseAction.RemoveUnit) ? 
                    DayTimeEdit.UnsetValue : m_currentUnitValue;

                for (int i = 0; i < m_units; i++) 
                {
                    if (m_unitValue[i] != LockedValue) 
                    {
                        // Example: with both anchors at 10 from the hand cursor, releasing on cell
                        // 7 gives cells 7 to 10 the value.
                        if ((i <= m_leftUnit && i >= m_hoverCell) || (i >= m_rightUnit && i <= m_hoverCell))
                        {
                            m_unitValue[i] = value;
                        }
                    }
                }
            }		
            
            m_rightUnit = m_leftUnit = m_hoverCell = -1;
            m_isBetweenCells = false;
            m_mouseAction = MouseAction.Idle;

            Invalidate();
            
            m_changed = true;
            if (valueChanged != null)
                valueChanged();
        }

        /// <summary>
        /// While a button is held, this only tracks the hover cell and whether the mouse is back on
        /// the pressed boundary; the anchors stay put. With no button held and a Valid status, it
        /// picks the cursor and the anchors: ShowVSplit writes the anchors directly, and the hand
        /// cursor then sets both to the hover cell.
        /// </summary>
        internal void OnMouseMove (object sender, MouseEventArgs e)
        {
            int c = unitAt (e.X);
            m_hoverCell = c;

            if (m_mousePressed) {
                int right, left;
                m_isBetweenCells = ShowVSplit (e.X, out right, out left) && (right == m_rightUnit && left == m_leftUnit);
                Invalidate ();
            }
            else {
                if (EditStatus == Status.Valid) {
                    // the event may come from the owning WeekTimeEdit; in that case only
                    // follow its split cursor, otherwise use the hand cursor
                    bool isWeekTimeEditEvent = (sender != null && sender as Control != null && sender != this);

                    // A call from another control follows the split cursor only when that control
                    // is showing it; calls from this control always test for a split.
                    if (!isWeekTimeEditEvent || (sender as Control).Cursor == Cursors.VSplit) {
                        this.Cursor = ShowVSplit(e.X, out m_rightUnit, out m_leftUnit) ? Cursors.VSplit : HdpiCursor.SystemHandCursor;
                    }
                    else {
                        this.Cursor = HdpiCursor.SystemHandCursor;
                    }

                    if (this.Cursor == HdpiCursor.SystemHandCursor) {
                        m_rightUnit = m_leftUnit = c;
                    }

                    Invalidate();
                }
            }

            // Example: hovering on cell 4 reports 3600 seconds.
            if (cursorTimeChanged != null) {
                cursorTimeChanged (GetSecondsCursorTime (c));
            }

            if (cursorTimeSpanChanged != null) {
                cursorTimeSpanChanged (GetSeconds (GetSelectedStart ()), GetSeconds (GetSelectedStop ()));
            }
        }

        /// <summary>
        /// Reports zero times and drops the hover state; the pressed flag and the current action
        /// are kept.
        /// </summary>
        internal void OnMouseLeave (object sender, EventArgs e)
        {
			if (cursorTimeChanged != null) {
				cursorTimeChanged (0);
			}
			if (cursorTimeSpanChanged != null) {
				cursorTimeSpanChanged (0, 0);
			}
			ResetMouseStatus ();
        }

        /// <summary>
        /// Clears the anchors, the hover cell and the cursor, so no preview or split line is drawn.
        /// </summary>
        internal void ResetMouseStatus ()
        {
            m_isBetweenCells = false;
            this.Cursor = Cursors.Default;
            m_rightUnit = m_leftUnit = m_hoverCell = -1;
            Invalidate ();
        }
        
        /// <summary>
        /// Backing field of the StringFormat property, created on first use.
        /// </summary>
        private static System.Drawing.StringFormat s_stringFormat = null;
    }
}
