/*
 * Draws a horizontal time ruler for a Windows Forms timeline and lets the user pan and zoom it.
 * The visible interval m_time and its pixel scale (m_timeToPixels, m_pixelsToTime) are the state
 * that every conversion (toX, toTime) and every paint step reads, and ActualRange rebuilds them.
 * Range requests go through the Range setter into two TLSpring targets; a 30 ms animation timer
 * advances the springs and feeds their values to ActualRange until they settle, while
 * SetRangeDirect applies a range at once. Painting picks a tick step from a fixed table so that
 * labels fit, cross-fades the old and new scales when that step changes, and marks Position with a
 * triangle. Mouse drags, wheel notches, ZoomIn/ZoomOut and Position changes all end in the Range
 * setter or in Zoom, which raise RangeChanged and ZoomFactorChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Ixdalin.VideoSDK.Timeline
{
	internal class TLScale : System.Windows.Forms.Control
	{
        /// <summary>
        /// Time of the last user activity. The Position setter only moves the visible range
        /// automatically once more than 2 seconds have passed since this value.
        /// </summary>
        DateTime actionStart = DateTime.Now;
        /// <summary>
        /// Starts a year in the past, so the first mouse move over the timeline area always takes a
        /// new reference point.
        /// </summary>
        DateTime m_lastCheck = DateTime.Now.AddYears(-1);
        Point m_lastPos = new Point(0, 0);

        /// <summary>
        /// OnPaint and UpdateAppearance both take this lock, so a paint never reads brushes or
        /// fonts while the appearance provider is being updated.
        /// </summary>
        object m_updateAppearanceLock = new object();

        TLArea m_tlArea;

        private TLAppearance m_tlAppearance;

        public DateTime ActionStart
        {
            set 
            { 
                actionStart = value;
            }
        }

        /// <summary>
        /// One row of the tick table: the distance between major ticks and the DateTime format
        /// string used for their labels.
        /// </summary>
        struct TickStepData
        {
            public TimeSpan m_step;
            public string   m_format;

            public TickStepData(TimeSpan step, string format)
            { m_step = step; m_format = format; }
        }

        /// <summary>
        /// Major tick candidates in descending order, from 7 days down to 10 ms. Day steps are
        /// labelled with the short date ("d"), 3 to 12 hour steps with short date and time ("g"),
        /// and shorter steps with the long time ("T"). nextGreaterTickStep depends on the
        /// descending order.
        /// </summary>
        static TLScale.TickStepData[] s_tickSteps = new TickStepData[]
        {
            new TickStepData(new TimeSpan(7, 0, 0, 0),              "d"),
            new TickStepData(new TimeSpan(2, 0, 0, 0),              "d"),
            new TickStepData(new TimeSpan(1, 0, 0, 0),              "d"),
            new TickStepData(new TimeSpan(0, 12, 0, 0),             "g"),
            new TickStepData(new TimeSpan(0, 6, 0, 0),              "g"),
            new TickStepData(new TimeSpan(0, 3, 0, 0),              "g"),
            new TickStepData(new TimeSpan(0, 2, 0, 0),              "T"),
            new TickStepData(new TimeSpan(0, 1, 0, 0),              "T"),
            new TickStepData(new TimeSpan(0, 0, 30, 0),             "T"),
            new TickStepData(new TimeSpan(0, 0, 10, 0),             "T"),
            new TickStepData(new TimeSpan(0, 0, 5, 0),              "T"),
            new TickStepData(new TimeSpan(0, 0, 2, 0),              "T"),
            new TickStepData(new TimeSpan(0, 0, 1, 0),              "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 30),             "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 10),             "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 5),              "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 2),              "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 1),              "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 0, 500),         "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 0, 250),         "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 0, 100),         "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 0, 50),          "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 0, 25),          "T"),
            new TickStepData(new TimeSpan(0, 0, 0, 0, 10),          "T")
        };

        /// <summary>
        /// A named unit for HumanReadableString; factor converts a number of seconds into that
        /// unit.
        /// </summary>
        struct UnitDescription
        {
            public double    factor;
            public string    name;

            public UnitDescription(double a_factor, string a_name)
            { factor = a_factor; name = a_name; }
        }
    
        /// <summary>
        /// Ordered from the largest unit to the smallest, so the first unit that yields a value of
        /// at least 1 is the coarsest one that fits.
        /// </summary>
        static UnitDescription [] m_timeSpanUnits = new UnitDescription []
	    {
            new UnitDescription(3.1709791983764586e-08,   "year"),
            new UnitDescription(3.8580246913580245e-07,   "months"),
            new UnitDescription(1.6534391534391533e-06,   "weeks"),
            new UnitDescription(1.1574074074074073e-05,   "days"),
            new UnitDescription(0.0002777777777777778,    "hours"),
            new UnitDescription(0.016666666666666666,     "minutes"),
            new UnitDescription(1.0,                      "seconds"),
            new UnitDescription(1000.0,                   "milliseconds"),
            new UnitDescription(1e+06,                    "microseconds"),
            new UnitDescription(9.999999999999999e+08,    "nanoseconds")            
	    };

        /// <summary>
        /// Visible-range lengths for the discrete zoom levels, in descending order. A higher index
        /// means a shorter span, that is, closer zoom.
        /// </summary>
        static TimeSpan [] s_zoomSteps = new TimeSpan []
	    {
            new TimeSpan(365, 0, 0, 0),
            new TimeSpan(180, 0, 0, 0),
            new TimeSpan(62, 0, 0, 0),
            new TimeSpan(31, 0, 0, 0),
            new TimeSpan(7, 0, 0, 0),
            new TimeSpan(2, 0, 0, 0),
            new TimeSpan(1, 0, 0, 0),
            new TimeSpan(0, 12, 0, 0),
            new TimeSpan(0, 4, 0, 0),
            new TimeSpan(0, 2, 0, 0),
            new TimeSpan(0, 1, 0, 0),
            new TimeSpan(0, 0, 30, 0),
            new TimeSpan(0, 0, 15, 0),
            new TimeSpan(0, 0, 5, 0),
            new TimeSpan(0, 0, 2, 0),
            new TimeSpan(0, 0, 1, 0),
            new TimeSpan(0, 0, 0, 30),
	    };
        const int m_rulerHeight = 20;
        /// <summary>
        /// Outer bounds for any range or position; requests outside them are ignored.
        /// </summary>
        static TimeInterval              m_rangeMax = new TimeInterval(new DateTime(1999, 12, 31), new DateTime(2100, 1, 1));
        /// <summary>
        /// Shortest visible range the Range setters accept.
        /// </summary>
        static TimeSpan                  m_rangeLengthMin = new TimeSpan(0, 0, 0, 1);
        /// <summary>
        /// Horizontal pixel budget for one label. It sets the first estimate of how many labels fit
        /// across the width, and half of it is the spacing below which drawScale stops drawing.
        /// </summary>
        const int                        m_rulerTextWidthMax = 80;
        public ArrayList m_items = new ArrayList();
        public TimeInterval              m_time;
        public DateTime                  m_position;
        public bool                      m_positionValid;
        /// <summary>
        /// Both factors are reciprocals and are set together by ActualRange. Example: 1 hour over
        /// 800 px gives 36,000,000,000 ticks / 800 = 45,000,000 ticks (4.5 s) per pixel.
        /// </summary>
        double                           m_timeToPixels;
        double                           m_pixelsToTime;
        /// <summary>
        /// Small ticks are drawn from this y down to the bottom of the ruler, so they are shorter
        /// than the major ticks, which start at m_bigTickStartY.
        /// </summary>
        const int                        m_smallTickStartY = 12;
        int                              m_bigTickStartY = 0;
        const int                        m_animationInterval = 30;

        const string M_TOOLTIP_TIMEFORMAT_LITERAL = "dd.MM.yyyy HH:mm:ss.fff";
        string m_toolTipTimeFormat = M_TOOLTIP_TIMEFORMAT_LITERAL;
        System.Windows.Forms.ToolTip m_toolTip;
        /// <summary>
        /// X position for which the tooltip text was last built; -1 makes sure the first mouse move
        /// builds it.
        /// </summary>
        int m_toolTipSetOnMouseMoveX = -1;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private TLAppearanceProvider m_tlAppearanceProvider;

        private TLAppearanceProvider TLAppearanceProvider
        {
            get { return m_tlAppearanceProvider; }
        }
        /// <summary>
        /// Receives the shared appearance and the timeline area whose mouse moves count as user
        /// activity.
        /// </summary>
        public TLScale(TLArea tlArea, TLAppearance appearance)
        {
            m_tlAppearance = appearance;
            // The provider has to exist and be filled before the colours and fonts are read
            // further down.
            m_tlAppearanceProvider = new TLAppearanceProvider();
            UpdateAppearance(appearance);
            m_tlAppearance.AppearanceChanged += new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);

            m_tlArea = tlArea;
            // Mouse movement over the area refreshes ActionStart, which holds back automatic
            // scrolling while the user works.
            m_tlArea.MouseMove += new MouseEventHandler(TLArea_MouseMove);

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            Height = m_rulerHeight;
            BackColor = this.TLAppearanceProvider.ScaleBackColor;
            ForeColor = this.TLAppearanceProvider.ScaleForeColor;
            // Sets an initial one-hour range starting at today's midnight right away, so the scale
            // factors are valid before the first paint or conversion.
            SetRangeDirect(new TimeInterval(DateTime.Today, DateTime.Today + new TimeSpan(1, 0, 0)));

            // Opaque plus double buffering: the background is not erased for each paint, and
            // paintRuler fills the ruler band itself.
            SetStyle(ControlStyles.UserMouse | ControlStyles.DoubleBuffer | ControlStyles.Opaque, true);

            BackColor = this.TLAppearanceProvider.ScaleBackColor;

            m_toolTip = new ToolTip();

            ContextMenu = new ContextMenu();
            ContextMenu.Popup += new EventHandler(ContextMenu_Popup);

            m_animationTimer.Tick += new EventHandler(m_animationTimer_Tick);

            // The position is kept in UTC; labels and tooltips turn it back into local time.
            this.Position = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Refreshes the provider from the stored m_tlAppearance under the paint lock. The
        /// appearance passed as the parameter is not used.
        /// </summary>
        void UpdateAppearance(TLAppearance appearance)
        {
            lock (m_updateAppearanceLock)
            {
                this.TLAppearanceProvider.UpdateApperance(m_tlAppearance);
            }
        }

        void m_tlAppearance_AppearanceChanged(TLAppearance appearance)
        {
            UpdateAppearance(appearance);
        }  


        bool disposeCalled = false;
        /// <summary>
        /// Unhooks from the appearance and the timeline area, which live outside this control, so
        /// they no longer call into it after disposal.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Makes ActualRange skip its fast pan path from now on.
                disposeCalled = true;
                m_tlAppearance.AppearanceChanged -= new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);
                m_tlArea.MouseMove     -= new MouseEventHandler(TLArea_MouseMove);
                this.ContextMenu.Popup -= new System.EventHandler(ContextMenu_Popup);
                this.m_animationTimer.Tick -= new System.EventHandler(m_animationTimer_Tick);

                // The retry timer only exists once the Position setter has been called during the
                // quiet period after user activity.
                if(   m_setPosRetryTimer != null)
                {
                    m_setPosRetryTimer.Stop();
                    m_setPosRetryTimer.Tick -= new EventHandler(m_setPosRetryTimer_Elapsed);
                }

                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
		}

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Ruler first, then the position marker on top, both under the appearance lock.
            lock (m_updateAppearanceLock)
            {
                Graphics g = pe.Graphics;

                paintRuler(pe);
                paintPositionIndicator(pe);
            }

            base.OnPaint(pe);
        }

        /// <summary>
        /// Returns the smallest table entry strictly greater than t, with its label format.
        /// Example: 45 minutes or exactly 30 minutes both give 1 hour. Below 10 ms it returns 10
        /// ms, and exactly 7 days gives 7 days.
        /// </summary>
        TickStepData nextGreaterTickStep(TimeSpan t)
        {
            // Longer than the largest table entry: keep the day format and round t down to a whole
            // number of weeks, e.g. 20 days gives 14 days. ts is a copy of the struct, so the
            // table itself is not changed.
            if (t > s_tickSteps[0].m_step)
            {
                TickStepData ts = s_tickSteps[0];
                ts.m_step = floor(t, s_tickSteps[0].m_step);
                return ts;
            }
            // Walks the table from coarse to fine and stops at the entry just above the first
            // entry that is not larger than t.
            for (int i = 0; i < s_tickSteps.Length - 1; i++)
            {
                if (s_tickSteps[i + 1].m_step <= t)
                    return s_tickSteps[i];
            }
            return s_tickSteps[s_tickSteps.Length - 1];
        }

        /// <summary>
        /// Tick step of the scale that is fading out during a cross-fade; zero until the step has
        /// changed once.
        /// </summary>
        TimeSpan m_lastTickStep = TimeSpan.Zero;

        /// <summary>
        /// Animation Time is from 1 to 0, while animation triggering new value
        /// </summary>
        float m_animationTime = 1.0f;

        /// <summary>
        /// multiply animation time with this, so that last value will be still visible
        /// </summary>
        float m_adaptiveStep = 1.0f;

        /// <summary>
        /// Tick step chosen by the latest paint, compared with the previous one to detect a change.
        /// </summary>
        TimeSpan m_targetTickStep = TimeSpan.Zero;
        DateTime m_lastWheelAction = DateTime.Now;
        int m_wheelDelay = 50;

        /// <summary>
        /// Chooses the major tick step and draws the ruler, cross-fading between the previous and
        /// the new step over several paints whenever the step changes.
        /// </summary>
        private void paintRuler(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            DateTimeFormatInfo dtf = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            DateTime pos;

            // Remembers the previous paint's step and format before they are replaced below.
            TimeSpan last = m_targetTickStep;
            string lastFormat = m_targetTimeFormat;

            long totalticks = m_time.Length.Ticks;
            // First estimate: the length divided by the number of 80 px labels that fit, at least
            // one. Example: 1 hour over 800 px gives 10 labels, so 6 minutes, which the table then
            // raises to 10 minutes.
            long estimatedticks = totalticks / Math.Max(1, Width / m_rulerTextWidthMax);
            m_targetTickStep = TimeSpan.FromTicks(estimatedticks);
            TickStepData ts;
            // Accepts a step only if a sample label plus two spaces fits between two ticks.
            // Otherwise the step is doubled and raised to the next table entry, e.g. 10 min
            // becomes 20 min, then 30 min.
            while (true)
            {
                ts = nextGreaterTickStep(m_targetTickStep);
                m_targetTickStep = ts.m_step;
                m_targetTimeFormat = ts.m_format;
                pos = floor(m_time.begin - m_targetTickStep, m_targetTickStep);

                // Measures a label for a tick just before the visible start, as a typical label
                // width for this format.
                SizeF maxz = g.MeasureString(pos.ToLocalTime().ToString(m_targetTimeFormat, dtf) + "  ", this.TLAppearanceProvider.ScaleTextFont);
                if (maxz.Width < toX(m_targetTickStep))
                    break;
                m_targetTickStep = TimeSpan.FromTicks(m_targetTickStep.Ticks * 2);
            }
            // On the first paint there is no previous format yet, so the fading layer uses the
            // current one.
            if (m_lastTimeFormat == null)
                m_lastTimeFormat = m_targetTimeFormat;

            g.FillRectangle(this.TLAppearanceProvider.RulerBackground, 0, 0, Width, m_rulerHeight);
            g.DrawLine(this.TLAppearanceProvider.RulerTickPen, 0, m_rulerHeight - 1, Width, m_rulerHeight - 1);

            // A zero previous step means this is the first paint, so there is nothing to fade
            // from.
            bool hasLast = last.Ticks != 0;
            bool tickStepChanged = m_targetTickStep != last;

            if (hasLast)
            {
                // On each real change the step that was just on screen becomes the layer that
                // fades out.
                if (tickStepChanged)
                    m_lastTickStep = last;

                if (m_lastTickStep != m_targetTickStep)
                {

                    // Each paint removes 0.1 from the animation time; once it is at 0.1 or below,
                    // the fade ends. The animation timer keeps repainting while the value is below
                    // 1.
                    if (m_animationTime > 0.1f)
                    {
                        // The step changed again during a fade. The adaptive factor makes the old
                        // layer's alpha start again from full: at 0.6 the factor is 1/0.5 = 2, the
                        // time drops to 0.5, and 0.5 * 2 * 255 = 255.
                        if (tickStepChanged && m_animationTime < 1.0f)
                        {
                            m_adaptiveStep = 1.0f / (m_animationTime - 0.1f);
                            m_lastTimeFormat = lastFormat;
                        }
                        m_animationTime -= 0.1f;
                    }
                    else
                    {
                        // Fade finished: the new step is now the only one drawn.
                        m_adaptiveStep = 1.0f;
                        m_animationTime = 1.0f;
                        // set as drawn
                        m_lastTickStep = m_targetTickStep;
                        m_lastTimeFormat = lastFormat;
                    }
                }
            }

            // During a fade both scales are drawn, the new one growing more opaque as the
            // animation time falls and the old one less.
            if (m_animationTime != 1.0f && m_lastTickStep != TimeSpan.Zero)
            {
                // Example: at an animation time of 0.7 the new scale is drawn with alpha 255 - 178
                // = 77.
                int alpha = 255 - (int)(m_animationTime * 255.0f);

                drawScale(g, m_targetTickStep, m_targetTimeFormat, alpha);

                alpha = (int)(m_animationTime * m_adaptiveStep * 255.0f);
                drawScale(g, m_lastTickStep, m_lastTimeFormat, alpha);
            }
            else
            {
                drawScale(g, m_targetTickStep, m_targetTimeFormat, 255);
            }
        }

        /// <summary>
        /// Draws major ticks with labels every span, then, if they are not crowded, minor ticks,
        /// all with the given alpha.
        /// </summary>
        private void drawScale(Graphics g, TimeSpan span, string timeFormat, int alpha)
        {
            int xpos, last = 0;
            DateTime pos;
            DateTimeFormatInfo dtf = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            // Tick pen and label brush take the appearance colours with the fade alpha applied; a
            // text brush that is not a SolidBrush is replaced with black.
            Pen p = new Pen(Color.FromArgb(alpha, this.TLAppearanceProvider.RulerTickPen.Color), 1);
            SolidBrush s = new SolidBrush(Color.Black);

            if (this.TLAppearanceProvider.RulerTextBrush is SolidBrush)
                s.Color = Color.FromArgb(alpha, ((SolidBrush)this.TLAppearanceProvider.RulerTextBrush).Color);
            else
                s.Color = Color.Black;

            bool m_drawSmallSteps = true;
            int m_rulerTextWidthMax_Half = m_rulerTextWidthMax / 2;

            // Rounding the start down places ticks on whole multiples of span; the first tick can
            // therefore sit at or left of x = 0.
            pos = floor(m_time.begin, span);


            // Labels are drawn to the right of their tick at y = 0.
            while (pos < m_time.end && m_drawSmallSteps)
            {
                xpos = toX(pos);
                g.DrawLine(p, xpos, m_bigTickStartY, xpos, m_rulerHeight);

                g.DrawString(pos.ToLocalTime().ToString(timeFormat, dtf), this.TLAppearanceProvider.ScaleTextFont, s, new Point(xpos, 0));

                // Once two major ticks are less than 40 px apart, drawing stops: no further major
                // ticks in this call and no minor ticks.
                if (last > 0 && xpos - last < m_rulerTextWidthMax_Half)
                    m_drawSmallSteps = false;
                last = xpos;

                pos += span;
            }
            if (m_drawSmallSteps)
            {
                // Minor step: the smallest table entry above a tenth of the major step, e.g. 10
                // minutes gives 1 minute, which is raised to 2 minutes.
                span = nextGreaterTickStep(TimeSpan.FromTicks(span.Ticks / 10)).m_step;
                pos = floor(m_time.begin, span);
                while (pos < m_time.end)
                {
                    xpos = toX(pos);
                    g.DrawLine(p, xpos, m_smallTickStartY, xpos, m_rulerHeight);
                    pos += span;
                }
            }

        }

        /// <summary>
        /// Pixel offset of a time from the visible start; times before the start give negative
        /// values, and the fraction is cut off.
        /// </summary>
        public int toX(DateTime time)
        {
            return (int)((time - m_time.begin).Ticks * m_timeToPixels);
        }

        public int toX(TimeSpan time)
        {
            return (int)((time).Ticks * m_timeToPixels);
        }

        /// <summary>
        /// Inverse of toX, used for mouse positions and to recompute the visible end from the
        /// width.
        /// </summary>
        public DateTime toTime(int x)
        {
            return m_time.begin + System.TimeSpan.FromTicks((long)((double)x * m_pixelsToTime));
        }

        public TimeSpan toTimeSpan(int x)
        {
            return TimeSpan.FromTicks((long)((double)x * m_pixelsToTime));
        }

        /// <summary>
        /// Rounds t down to a whole multiple of s, counted in ticks from DateTime.MinValue.
        /// Example: 10:47 with a 15-minute step gives 10:45. The result has an unspecified kind.
        /// </summary>
        static DateTime floor(DateTime t, TimeSpan s)
        {
            return new DateTime(t.Ticks / s.Ticks * s.Ticks);
        }

        static TimeSpan floor(TimeSpan t, TimeSpan s)
        {
            return TimeSpan.FromTicks(t.Ticks / s.Ticks * s.Ticks);
        }

        public delegate void TimelineEventHandler(object sender, TimelineEventArgs e);
        /// <summary>
        /// Receives the horizontal distance in pixels by which the visible range moved.
        /// </summary>
        public delegate void ScrollEvent(int x);

        /// <summary>
        /// Raised with the time under the cursor when the left button is pressed below the ruler
        /// band.
        /// </summary>
        public event TimelineEventHandler TimeClicked;
        public event ScrollEvent          Scroll;

        internal class TimelineEventArgs : System.EventArgs
        {
            public DateTime m_time;
            public TimelineEventArgs()
            {
            }
        }
        private enum DragMode
		{
            Off,
			Shift,
        }
        private enum SubSteps
        {
            Month,
            Week,
            Day,
            Hour,
        }

        DragMode m_dragMode = DragMode.Off;
        /// <summary>
        /// Visible interval stored when a drag starts; each drag offset is applied to it, not to
        /// the range that keeps changing.
        /// </summary>
        TimeInterval m_time0;
        MouseEventArgs m_mouseDownEvent;
        bool mouseIsDown;

        public delegate void ZoomFactorChangedEvent(DateTime start, DateTime stop);
		public event ZoomFactorChangedEvent ZoomFactorChanged;


		/// <summary>
		/// A left press inside the ruler band starts a pan drag; a left press below it reports the
		/// clicked time instead.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (e.Y < m_rulerHeight)
                {
                    mouseIsDown = true;
                    m_dragMode = DragMode.Shift;
                    m_mouseDownEvent = e;
                    m_time0 = this.m_time;
                }
                else
                {
                    TimelineEventArgs args = new TimelineEventArgs();
                    args.m_time = toTime(e.X);
                    if (TimeClicked != null)
                    {
                        TimeClicked(this, args);
                    }
                }
            }
            base.OnMouseDown(e);
        }

        public bool MouseIsDown
        {
            get { return this.mouseIsDown; }
        }
        bool mouseHovers;
        public bool MouseHovers
        {
            get { return this.mouseHovers; }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            this.mouseHovers = true;
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            this.mouseHovers = false;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Takes the focus on every move, because OnMouseWheel only zooms while the control is
        /// focused.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!this.Focused)
            {
                this.Focus();
            }

            // The tooltip is only rebuilt when the x position changes and no button is held.
            if (this.m_toolTipSetOnMouseMoveX != e.X && e.Button == System.Windows.Forms.MouseButtons.None)
            {
                this.m_toolTipSetOnMouseMoveX = e.X;
                // A window of ±5 px around the cursor, clipped to the control, is turned into a
                // time interval in which marks are looked for.
                int toolNeighborhoodXLeft = e.X - 5;
                if (toolNeighborhoodXLeft < 0)
                    toolNeighborhoodXLeft = 0;
                int toolNeighborhoodXRight = e.X + 5;
                if (toolNeighborhoodXRight > this.Width)
                    toolNeighborhoodXRight = this.Width;

                DateTime toolNeighborhoodTimeLeft = toTime(toolNeighborhoodXLeft);
                DateTime toolNeighborhoodTimeRight = toTime(toolNeighborhoodXRight);
                
                TimeInterval64 toolNeighborhood = new TimeInterval64(
                    Time.getTime64(toolNeighborhoodTimeLeft),
                    Time.getTime64(toolNeighborhoodTimeRight));

                TLMarkCollection marks = new TLMarkCollection();
                TLItemCollection items = this.m_tlArea.TLItmes;
                for(int itemI = 0; itemI < items.Count; ++itemI)
                {
                    TLItem item = items[itemI];
                    for(int lineI = 0; lineI < item.lines.Count; ++lineI)
                    {
                        TLMarkCollection lineMarks = item.lines[lineI].Marks as TLMarkCollection;
                        for (int markI = 0; markI < lineMarks.Count; ++markI)
                        {
                            TLMark mark = lineMarks[markI] as TLMark;
                            // Only bookmarks and clipmarks are listed. A mark matches if its start
                            // or its end lies in the window, or if it covers the whole window.
                            if (mark.Type == MarkTypes.Bookmark || mark.Type == MarkTypes.Clipmark)
                            {
                                if ((mark.TimeInterval.StartUTCMsec2000 >= toolNeighborhood.StartUTCMsec2000 && mark.TimeInterval.StartUTCMsec2000 <= toolNeighborhood.EndUTCMsec2000) ||
                                    (mark.TimeInterval.EndUTCMsec2000 >= toolNeighborhood.StartUTCMsec2000 && mark.TimeInterval.EndUTCMsec2000 <= toolNeighborhood.EndUTCMsec2000) ||
                                    (mark.TimeInterval.StartUTCMsec2000 <= toolNeighborhood.StartUTCMsec2000 && mark.TimeInterval.EndUTCMsec2000 >= toolNeighborhood.EndUTCMsec2000))
                                    marks.Add(mark);
                            }
                        }
                    }
                }

                // Tooltip text: the local time under the cursor followed by the text of each
                // matching mark on its own line.
                DateTime ct = toTime(e.X);
                ct = ct.ToLocalTime();
                string str = ct.ToString(this.m_toolTipTimeFormat);
                for (int i = 0; i < marks.Count; ++i)
                {
                    str += "\n" + marks[i].Text;
                }
                this.m_toolTip.SetToolTip(this, str);
            }

            switch (m_dragMode)
            {
                case DragMode.Off:
                    if (e.Y < m_rulerHeight)
                        Cursor = Cursors.SizeWE;
                    else
                        Cursor = Cursors.Hand;
                    break;
                // Each move while dragging counts as user activity and shifts the stored start
                // range by the negated pixel offset, so dragging to the right shows earlier times.
                case DragMode.Shift:
                    ActionStart = DateTime.Now;
                    Point cp = new System.Drawing.Point(e.X - m_mouseDownEvent.X, e.Y - m_mouseDownEvent.Y);
                    TimeSpan mo = toTimeSpan(-cp.X);
                    Range = m_time0.Add(mo);
                    break;
            }

            base.OnMouseMove(e);
        }

		/// <summary>
		/// Applies the final drag offset and ends the drag.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
        {
			if (e.Button == MouseButtons.Left)
				mouseIsDown = false;

            switch (m_dragMode)
            {
                case DragMode.Shift:
                    Point cp = new System.Drawing.Point(e.X - m_mouseDownEvent.X, e.Y - m_mouseDownEvent.Y);
                    TimeSpan tx = toTimeSpan(-cp.X);
                    Range = m_time0.Add(tx);
                    Invalidate();
                    m_dragMode = DragMode.Off;
                    break;
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Expresses t in the coarsest unit that gives at least 1, rounded to a whole number.
        /// Example: 7200 seconds is below 1 in years, months, weeks and days, so the result is "2
        /// hours".
        /// </summary>
        public string HumanReadableString(TimeSpan t)
        {
            double secs = t.TotalSeconds;
            foreach (UnitDescription unit in m_timeSpanUnits)
            {
                if (secs * unit.factor >= 1)
                {
                    return System.String.Format("{0:F0} {1}", secs * unit.factor, unit.name);
                }
            }
            // Reached only if no unit gives at least 1, for example a zero or negative span.
            return t.TotalSeconds.ToString();
        }

        /// <summary>
        /// Index of the shortest zoom step strictly longer than t, found by scanning from the
        /// shortest step upwards; 0 if t is 365 days or more. Example: 1 hour gives the 2-hour
        /// index.
        /// </summary>
        int nextGreaterTickStepIndex(TimeSpan t)
        {
            for (int i = s_zoomSteps.Length - 1; i >= 0; --i)
            {
                if (s_zoomSteps[i] > t)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Index of the longest zoom step strictly shorter than t; the last index if none is.
        /// Example: 1 hour gives the 30-minute index.
        /// </summary>
        int nextMinorTickStepIndex(TimeSpan t)
        {
            for (int i = 0; i < s_zoomSteps.Length; ++i)
            {
                if (s_zoomSteps[i] < t)
                    return i;
            }
            return s_zoomSteps.Length - 1;
        }

        bool m_inRangeChangedEvent = false;
        Timer m_wheelDelayTimer = null;
        MouseEventArgs m_lastMouseEvent = null;
        /// <summary>
        /// Net wheel notches not yet applied; positive zooms in, negative zooms out.
        /// </summary>
        int m_stepsToPerform = 0;
        /// <summary>
        /// Wheel zoom works only while the cursor is over the control, the control is focused and
        /// the modifiers are not exactly Shift+Control; otherwise the event goes to the base class.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (this.MouseHovers 
                && this.Focused 
                && ModifierKeys != (Keys.Shift | Keys.Control))
            {
                ((HandledMouseEventArgs)e).Handled = true;
                // The latest event is kept so that the delay timer can apply the collected notches
                // with its cursor position.
                m_lastMouseEvent = e;
                if (e.Delta < 0)
                    --m_stepsToPerform;
                else
                    ++m_stepsToPerform;

                if (m_stepsToPerform != 0)
                {
                    if (m_wheelDelayTimer == null)
                    {
                        m_wheelDelayTimer = new Timer();
                        m_wheelDelayTimer.Interval = m_wheelDelay;
                        m_wheelDelayTimer.Tick += new EventHandler(m_wheelDelayTimer_Tick);
                        m_wheelDelayTimer.Start();

                        // The first notch of a burst is applied at once. Later notches within 50
                        // ms of each other restart the timer and are applied together when it
                        // fires.
                        if (m_stepsToPerform == -1 || m_stepsToPerform == 1)
                        {
                            m_lastMouseEvent = null;
                            ExecuteOnMouseWheel(e);
                        }
                        return;
                    }
                    else
                    {
                        m_wheelDelayTimer.Stop();
                        m_wheelDelayTimer.Start();
                    }
                }
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Timer has expired: it is removed and any notches still pending are applied.
        /// </summary>
        private void m_wheelDelayTimer_Tick(object sender, System.EventArgs e)
        {
            m_wheelDelayTimer.Tick -= new EventHandler(m_wheelDelayTimer_Tick);
            m_wheelDelayTimer.Dispose();
            m_wheelDelayTimer = null;
            if (m_lastMouseEvent != null)
                ExecuteOnMouseWheel(m_lastMouseEvent);
        }

        /// <summary>
        /// Applies the pending notches as whole zoom levels, keeping the anchor time at the same
        /// pixel.
        /// </summary>
        protected void ExecuteOnMouseWheel(MouseEventArgs e)
        {
            if (m_stepsToPerform == 0)
                return;

            if (this.MouseHovers 
                && this.Focused 
                && ModifierKeys != (Keys.Shift | Keys.Control))
            {
                // A cursor within 16 px of the position marker anchors the zoom on the marker
                // itself.
                int px = e.X;
                int nx = toX(this.Position);
                if (e.X >= nx - 16 && e.X < nx + 16)
                    px = nx;
                DateTime pt = toTime(px);

                if (m_stepsToPerform < 0)
                {
                    // For zoom out the level starts from the step just above the current length,
                    // moved one level in, so that one notch gives that longer step. Example: 1
                    // hour gives index 9 (2 h), moved to 10; one notch gives 9, i.e. 2 hours.
                    if (!this.hasFirstIndex)
                    {
                        this.firstIndex = this.nextGreaterTickStepIndex(this.Range.Length);
                        this.hasFirstIndex = true;
                        if (this.firstIndex < s_zoomSteps.Length - 1)
                            ++this.firstIndex;
                    }
                    
                    this.firstIndex += m_stepsToPerform;
                    if (this.firstIndex <= 0)
                        this.firstIndex = 0;
                }
                else
                {
                    // For zoom in the level starts one level out from the step just below the
                    // current length. Example: 1 hour gives 11 (30 min), moved to 10; one notch
                    // gives 11, i.e. 30 minutes.
                    if (!this.hasFirstIndex)
                    {
                        this.firstIndex = this.nextMinorTickStepIndex(this.Range.Length);
                        this.hasFirstIndex = true;
                        if (this.firstIndex > 0)
                            --this.firstIndex;
                    }

                    this.firstIndex += m_stepsToPerform;
                    if (this.firstIndex > s_zoomSteps.Length - 1)
                        this.firstIndex = s_zoomSteps.Length - 1;
                }
                // All pending notches are used up here.
                m_stepsToPerform = 0;
                m_lastMouseEvent = null;

                // Splits the new span around the anchor in the cursor's proportion. Example: px
                // 200 of 800 with a 1-hour level gives 15 minutes before the anchor and 45 minutes
                // after it.
                double rel_px = ((double)px) / ((double)Width);

                double rel_ms = (double)s_zoomSteps[this.firstIndex].TotalSeconds * rel_px;

                double b_z = (double)s_zoomSteps[this.firstIndex].TotalSeconds * (1.0 - ((double)px) / (double)Width);

                Zoom(pt.AddSeconds(-1.0 * rel_ms), pt.AddSeconds(b_z));

                this.m_toolTip.SetToolTip(this, this.HumanReadableString(this.Range.Length));
            }
        }

        /// <summary>
        /// Once set, zoom levels carry on from firstIndex instead of being derived again from the
        /// current length; Zoom(TimeSpan) clears the flag.
        /// </summary>
        bool hasFirstIndex = false;
        int firstIndex = 0;

        /// <summary>
        /// Moves one zoom level closer, centred on Position. Example: from 1 hour the level becomes
        /// 30 minutes, so Position ± 15 minutes.
        /// </summary>
        public void ZoomIn()
        {
            DateTime pt = this.Position;

            if(!this.hasFirstIndex)
            {
                this.firstIndex = this.nextMinorTickStepIndex(this.Range.Length);
                this.hasFirstIndex = true;
                if(this.firstIndex > 0)
                    --this.firstIndex;
            }
            //In case that the factor is greater than 30 sec reduce it because there is an irregularity
            if (this.firstIndex < TLScale.s_zoomSteps.Length - 1 && TLScale.s_zoomSteps[this.firstIndex + 1].TotalSeconds >= 30)
                ++this.firstIndex;

            double hz = s_zoomSteps[this.firstIndex].TotalSeconds / 2.0;

            Zoom(pt.AddSeconds(-1.0 * hz), pt.AddSeconds(hz));
            this.m_toolTip.SetToolTip(this, this.HumanReadableString(this.Range.Length));
        }
        /// <summary>
        /// Moves one zoom level out, centred on Position. Example: from 1 hour it becomes 2 hours;
        /// at level 0 it stays at 365 days.
        /// </summary>
        public void ZoomOut()
        {
            DateTime pt = this.Position;

            if(!this.hasFirstIndex)
            {
                this.firstIndex = this.nextGreaterTickStepIndex(this.Range.Length);
                this.hasFirstIndex = true;
                if(this.firstIndex < s_zoomSteps.Length - 1)
                    ++this.firstIndex;
            }

            if(this.firstIndex > 0)
                --this.firstIndex;

            double hz = s_zoomSteps[this.firstIndex].TotalSeconds / 2.0;

            Zoom(pt.AddSeconds(-1.0 * hz), pt.AddSeconds(hz));
            this.m_toolTip.SetToolTip(this, this.HumanReadableString(this.Range.Length));
        }


        /// <summary>
        /// Scales every distance from t by 1/z, so z &gt; 1 zooms in. Example: 10:00–12:00 around
        /// 11:00 with z = 2 gives 10:30–11:30.
        /// </summary>
        public void Zoom(double z, DateTime t)
        {
            ActionStart = DateTime.Now;

            if(z == 0)
                return;

            TimeInterval r = Range;
            TimeInterval n = new TimeInterval(
                                                    t + TimeSpan.FromSeconds((r.begin - t).TotalSeconds / z),
                                                    t + TimeSpan.FromSeconds((r.end - t).TotalSeconds / z));

            // Results shorter than 8 seconds are not applied, yet ZoomFactorChanged is still
            // raised with the computed interval.
            if (n.Length.TotalSeconds >= 8)
            {
                Range = n;
            }

            if(this.ZoomFactorChanged != null)
                this.ZoomFactorChanged(n.begin, n.end);
        }

        /// <summary>
        /// Requests an animated move to the given interval and reports the requested bounds even if
        /// the Range setter rejects them.
        /// </summary>
        public void Zoom(DateTime startTime, DateTime endTime)
        {
            ActionStart = DateTime.Now;

            Range = new TimeInterval(startTime, endTime);

            if(this.ZoomFactorChanged != null)
                this.ZoomFactorChanged(startTime, endTime);
        }

        /// <summary>
        /// Zooms about the centre of the interval drawn right now.
        /// </summary>
        public void Zoom(double factor)
        {
            Zoom(factor, m_time.Center);
        }          

        /// <summary>
        /// Sets the span directly, centred on Position, and drops the stored zoom level so that the
        /// next step starts from the new length.
        /// </summary>
        public void Zoom(TimeSpan span)
        {
            double hz = span.TotalSeconds / 2.0;
            Zoom(this.Position.AddSeconds(-1.0 * hz), this.Position.AddSeconds(hz));
            this.hasFirstIndex = false;
        }
        /// <summary>
        /// Applies a range to the drawn scale at once. A pure pan keeps the scale and only shifts
        /// it; any other change rebuilds the pixel factors and repaints.
        /// </summary>
        public TimeInterval ActualRange
        {
            set
            {
                // Same bounds check as the Range setter, so nothing invalid reaches the scale.
                if (!m_rangeMax.Includes(value) || value.Length < m_rangeLengthMin)
                    return;

                // Fast pan path: a new start within one range length before the current start, or
                // inside the current range, with the length unchanged.
                TimeInterval r = new TimeInterval(m_time.begin - m_time.Length, m_time.end);

                if (r.Contains(value.begin))
                {
                    TimeSpan TmpTimespan = value.Length;
                    if (TmpTimespan.Equals(m_time.Length))
                    {
                        if (!this.disposeCalled)
                        {
                            // The shift is rounded to whole pixels, so m_time moves by exactly ns
                            // pixels' worth of time and the Scroll listeners get the same number.
                            int ns = toX(value.begin - m_time.begin);
                            m_time = m_time.Add(toTimeSpan(ns));

                            Microsoft.Win32.RECT rc = new Microsoft.Win32.RECT(ClientRectangle);

                            if (Scroll != null)
                                Scroll(ns);

                            return;
                        }
                    }
                }

                // Before the control has a width, 100 px is used so that the factors stay finite.
                int w = Width;
                if (w == 0)
                    w = 100;

                TimeSpan m_TmpTimespan = value.Length;
                m_timeToPixels = w / (double)m_TmpTimespan.Ticks;
                m_pixelsToTime = 1 / m_timeToPixels;
                m_time.begin = value.begin;
                // The end is taken from the width in pixels, so it matches what can be drawn.
                m_time.end = toTime(w);
                Invalidate();
            }
            get
            {
                return m_time;
            }
        }





        /// <summary>
        /// Animated start and end of the range, stored as DateTime ticks.
        /// </summary>
        TLSpring m_range1_start = new TLSpring(0);
        TLSpring m_range1_end = new TLSpring(0);

        /// <summary>
        /// With direct false only the targets change and the animation moves towards them; with
        /// direct true the current values are set.
        /// </summary>
        void SetRange1(TimeInterval time, bool direct)
        {
            if (!direct)
            {
                m_range1_start.TargetValue = (ulong)time.begin.Ticks;
                m_range1_end.TargetValue = (ulong)time.end.Ticks;
            }
            else
            {
                m_range1_start.CurrentValue = (ulong)time.begin.Ticks;
                m_range1_end.CurrentValue = (ulong)time.end.Ticks;
            }
        }

        /// <summary>
        /// Passing false returns the springs' current values; passing true returns their targets.
        /// </summary>
        TimeInterval GetRange1(bool direct)
        {
            if (!direct)
                return new TimeInterval(new DateTime((long)(m_range1_start.CurrentValue)), new DateTime((long)(m_range1_end.CurrentValue)));
            else
                return new TimeInterval(new DateTime((long)(m_range1_start.TargetValue)), new DateTime((long)(m_range1_end.TargetValue)));
        }

        System.Windows.Forms.Timer m_animationTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Applies a range right away without animation and reports it. It is ignored while
        /// RangeChanged handlers run and for out-of-bounds or too short ranges.
        /// </summary>
        public void SetRangeDirect(TimeInterval value)
        {
            if (m_inRangeChangedEvent)
                return;
            if (!m_rangeMax.Includes(value) || value.Length < m_rangeLengthMin)
                return;
            SetRange1(value, true);
            ActualRange = value;
            OnRangeChanged();
            if (this.ZoomFactorChanged != null)
                this.ZoomFactorChanged(value.begin, value.end);
        }
        /// <summary>
        /// Setting starts an animated move towards the value; reading returns the springs' current
        /// values, which can differ from both the target and m_time.
        /// </summary>
        public TimeInterval Range
        {
            set 
            {
                if (m_inRangeChangedEvent)
                    return;
                if (!m_rangeMax.Includes(value) || value.Length < m_rangeLengthMin)
                    return;

                SetRange1(value, false);
                // The animation timer is only started if it is not already running; it stops
                // itself once the range has settled.
                if (m_animationTimer.Enabled == false)
                {
                    m_animationTimer.Interval = m_animationInterval;
                    m_animationTimer.Start();
                }
                OnRangeChanged();
            }

            get { 
                return GetRange1(false);
            }
        }

        /// <summary>
        /// One animation step: advance both springs and apply the result to the drawn scale.
        /// </summary>
        void m_animationTimer_Tick(object sender, EventArgs e)
        {
            // Closeness threshold in ticks (45,000 ticks = 4.5 ms).
            ulong epsylon = 45000;
            m_range1_start.Advance();
            m_range1_end.Advance();

            // The timer keeps running during a tick-step cross-fade or while the mouse is held,
            // even if the springs have settled.
            bool animationPending = m_animationTime != 1.0f || mouseIsDown;

            if (!animationPending
                && m_range1_start.AbsoluteDifference < epsylon
                && m_range1_end.AbsoluteDifference < epsylon)
            {
                m_animationTimer.Stop();
                // When finished, the exact targets are applied so that no leftover spring offset
                // stays on screen.
                ActualRange = GetRange1(true);
            }
            else
            {
                ActualRange = GetRange1(false);
            }
            Invalidate();
        }

        /// <summary>
        /// Keeps the current length and centres the range on the time only if the time is not
        /// already shown.
        /// </summary>
        public void EnsureVisible(DateTime time)
        {
            if (!Range.Contains(time))
                Range = TimeInterval.FromCenterLength(time, Range.Length);
        }

        public event EventHandler RangeChanged;

        /// <summary>
        /// While handlers run, the Range and SetRangeDirect setters ignore new values, so a handler
        /// cannot start nested range changes.
        /// </summary>
        protected virtual void OnRangeChanged()
        {
            if (RangeChanged != null)
            {
                m_inRangeChangedEvent = true;
                RangeChanged(this, EventArgs.Empty);
                m_inRangeChangedEvent = false;
            }
        }

        /// <summary>
        /// Triangle whose point is 2 px below the origin and whose base is 8 px above it; it is
        /// drawn at the bottom edge of the ruler.
        /// </summary>
        static Point[] piShape = new Point[] { new Point(0, 2),
												   new Point(5, -8),
												   new Point(-5, -8) };
        
        /// <summary>
        /// Draws the position marker only for a valid position inside the visible interval.
        /// </summary>
        private void paintPositionIndicator(PaintEventArgs pe)
        {
            if (!m_positionValid)
                return;

            if (m_position < m_time.begin || m_position > m_time.end)
                return;

            Graphics g = pe.Graphics;

            int x = toX(m_position);

            // The translation is undone by restoring the saved state, so later drawing is not
            // shifted.
            System.Drawing.Drawing2D.GraphicsState gs = g.Save();

            g.TranslateTransform(x, m_rulerHeight);
            g.FillPolygon(this.TLAppearanceProvider.HarilineBrush, piShape, System.Drawing.Drawing2D.FillMode.Alternate);

            g.Restore(gs);

        }

        /// <summary>
        /// Counts mouse movement over the timeline area as user activity.
        /// </summary>
        void TLArea_MouseMove(object sender, MouseEventArgs e)
        {
            // At most once a second, the current point becomes the reference.
            if (DateTime.Now.AddSeconds(-1.0) > m_lastCheck)
            {
                m_lastCheck = DateTime.Now;
                m_lastPos = new Point(e.X, e.Y);
            }

            // A move of more than 20 px from the reference on either axis counts as activity.
            if (Math.Abs(Math.Abs(e.X) - Math.Abs(m_lastPos.X)) > 20
                || Math.Abs(Math.Abs(e.Y) - Math.Abs(m_lastPos.Y)) > 20)
            {
                ActionStart = DateTime.Now;
            }
        }

        /// <summary>
        /// Repaints a 16 px wide strip around the marker. It is called before and after the
        /// position changes, so the old and the new spot are both redrawn.
        /// </summary>
        private void InvalidateIndicator()
        {
            int x = toX(m_position);
            Invalidate(new Rectangle(x - 8, 0, 16, this.Height));
        }

        Timer m_setPosRetryTimer = null;

        /// <summary>
        /// Setting moves the marker and, when the user has been idle for more than 2 seconds,
        /// scrolls the range so the new position stays in view.
        /// </summary>
        public DateTime Position
        {
            get { return m_position; }
            set
            {
                // Positions outside the allowed bounds hide the marker.
                if (m_rangeMax.Contains(value))
                {
                    // An unchanged value does nothing, not even the follow logic.
                    if (m_position == value)
                        return;

                    if (m_dragMode != DragMode.Shift)
                    {
                        // Automatic scrolling waits until 2 seconds after the last activity and
                        // never happens during a drag.
                        TimeSpan span = DateTime.Now - actionStart;
                        if (span.TotalSeconds > 2)
                        {
                            bool isVisible = m_time.Contains(m_position);

                            // If the marker was visible and the new position leaves the range, the
                            // range jumps so the position sits 2% in from the left. Example: 1
                            // hour gives value − 72 s to value + 58.8 min.
                            if (isVisible && !Range.Contains(value))
                            {
                                TimeSpan t0 = TimeSpan.FromSeconds(m_time.Length.TotalSeconds * 0.02);
                                TimeSpan t1 = TimeSpan.FromSeconds(m_time.Length.TotalSeconds * 0.98);
                                Range = new TimeInterval(value - t0, value + t1);
                            }

                            // A position in the outer 2% margins of the drawn interval also causes
                            // the jump, and the new bounds are reported.
                            double off = m_time.Length.TotalSeconds * 0.02;
                            TimeInterval timeDetectInterval = new TimeInterval(
                                m_time.begin.AddSeconds(off), 
                                m_time.end.AddSeconds(-1.0 * off));

                            if (!timeDetectInterval.Contains(value))
                            {
                                TimeSpan t0 = TimeSpan.FromSeconds(m_time.Length.TotalSeconds * 0.02);
                                TimeSpan t1 = TimeSpan.FromSeconds(m_time.Length.TotalSeconds * 0.98);
                                Range = new TimeInterval(value - t0, value + t1);
                                if (this.ZoomFactorChanged != null)
                                    this.ZoomFactorChanged(value - t0, value + t1);
                            }
                        }
                        else
                        {
                            // During the quiet period the first call only creates the retry timer;
                            // later calls start it. Its 2.1 s interval is just over the 2 s wait.
                            if (this.m_setPosRetryTimer == null)
                            {
                                this.m_setPosRetryTimer = new Timer();
                                this.m_setPosRetryTimer.Interval = 2100;
                                this.m_setPosRetryTimer.Tick += new EventHandler(m_setPosRetryTimer_Elapsed);
                            }
                            else
                                this.m_setPosRetryTimer.Start();
                        }
                    }

                    InvalidateIndicator();
                    m_position = value;
                    m_positionValid = true;
                    InvalidateIndicator();
                }
                else
                {
                    InvalidateIndicator();
                    m_position = m_rangeMax.begin;
                    m_positionValid = false;
                    InvalidateIndicator();
                }
            }
        }
        /// <summary>
        /// Retries the follow logic after the quiet period. Adding 1 ms makes the value differ from
        /// the stored one, so the setter's equality check does not return early.
        /// </summary>
        public void m_setPosRetryTimer_Elapsed(object sender, EventArgs e)
        {
            this.m_setPosRetryTimer.Stop();
            this.Position = this.m_position.AddMilliseconds(1.0);
        }

		/// <summary>
		/// Applies the current range again so the pixel factors are computed for the new width.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
        {
            Zoom(Range.begin, Range.end);
            // The visible end is taken from the new width right away, using the scale that is
            // still in place.
            m_time.end = toTime(Width);
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Moves the start to t, scrolls the painted pixels by the same amount through the Win32
        /// window scroll call, and tells Scroll listeners.
        /// </summary>
        private void ScrollTo(DateTime t)
        {
            if (t == m_time.begin)
                return;

            // Positive when t is earlier than the current start, so the content moves right; a
            // shift of less than one pixel is ignored.
            int ns = toX(m_time.begin - t);
            if (ns == 0)
                return;

            m_time.begin = t;
            m_time.end = toTime(Width);

            Microsoft.Win32.RECT rc = new Microsoft.Win32.RECT(ClientRectangle);
            Microsoft.Win32.Api.ScrollWindowEx(Handle, ns, 0, rc, rc, 0, null, 0x02);
            if (Scroll != null)
                Scroll(ns);
        }
        bool exportLicenseExpired = false;
        public bool ExportLicenseExpired
        {
            set { exportLicenseExpired = value; }
        }
        bool showMenu = false;
        public bool ShowMenu
        {
            get { return showMenu; }
            set { showMenu = value; }
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
        }

        string m_lastTimeFormat = null;
        string m_targetTimeFormat;
    }
}
