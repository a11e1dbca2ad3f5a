/*
 * A custom-drawn slider whose decimal Value stays between Minimum and Maximum and is kept in step
 * with a DynNumMapper in both directions. Every user input (dragging the marker, clicking the
 * track, the mouse wheel, and the arrow, page, Home and End keys) ends in SetValue, which clamps
 * the value and, on a real change, calls OnValueChanged to write DisplayValue back to the mapper
 * unless m_valueChangeEnabled is off. Mapper notifications come in through OnMapperValueChanged,
 * which switches that write-back off for some sources. Painting stores the marker rectangle that
 * the mouse handlers then use for hit tests, so those tests always reflect the most recent paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class TrackBar : Control, IIxdalinControl, IControl, IStatus
    {
        const int WM_MOUSEWHEEL = 0x20A;
        const int WM_MOUSEHWHEEL = 0x20E;
        /// <summary>
        /// Only key-down messages of these two kinds are checked for mapped keys in ProcessCmdKey.
        /// </summary>
        const int WM_KEYDOWN = 0x100;
        const int WM_SYSKEYDOWN = 0x104;

        /// <summary>
        /// Upper limit used by UpdateTicks so that position counts stay within the int range.
        /// </summary>
        public static decimal s_maxInt = Convert.ToDecimal(int.MaxValue);
        public static decimal s_minInt = Convert.ToDecimal(int.MinValue);

        private decimal m_value;
        private decimal m_minimum = 0;
        private decimal m_maximum = 100;

        private decimal m_tickFrequency = 1;

        private DynNumMapper m_mapper;

        /// <summary>
        /// Static key table shared by all instances: arrows step by the mapper increment, page keys
        /// by the larger of TickFrequency and that increment, and Home and End jump to the bounds.
        /// keyData includes modifier bits, so a combination such as Shift+Left finds no entry here.
        /// </summary>
        private static Dictionary<Keys, TrackBar.Operation> Operations = new Dictionary<Keys, Operation>()
        {
            { Keys.Left, new Operation(decimal.MinusOne,false) },
            { Keys.Down, new Operation(decimal.MinusOne, false) },
            { Keys.Right, new Operation(decimal.One, false) },
            { Keys.Up, new Operation(decimal.One, false) },
            { Keys.PageUp, new Operation(decimal.One, true) },
            { Keys.PageDown, new Operation(decimal.MinusOne, true) },
            { Keys.Home ,new OperationMin() },
            { Keys.End, new OperationMax() }
        };

        /// <summary>
        /// Written only by the paint methods; it stays empty until the first paint, so clicks made
        /// before then never count as hits on the marker.
        /// </summary>
        private RectangleF m_markerRect = RectangleF.Empty;
        private bool m_mouseDownOnMarker = false;

        private bool m_mouseHoverOnMarker = false;
        private bool m_readonly;

        /// <summary>
        /// While false, value changes are not pushed to the mapper; this is how the constructor and
        /// mapper callbacks apply values without sending them back.
        /// </summary>
        private bool m_valueChangeEnabled = true;
        /// <summary>
        /// Holds the latest drag position, which the paint methods turn into the value they draw
        /// while the marker is held down.
        /// </summary>
        private Point m_mousePos = Point.Empty;
        /// <summary>
        /// Passes the marker's centre x in pixels and the value drawn at that position.
        /// </summary>
        public event Action<int, decimal> MarkerPosChanged;
        public event EventHandler ReadOnlyChanged;
        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            // ReadOnlyChanged fires only on a real change, but the control repaints on every
            // assignment.
            set
            {
                if (m_readonly != value)
                {
                    m_readonly = value;
                    ReadOnlyChanged?.Invoke(this, new EventArgs());
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// The target pixel spacing between ticks in UpdateTicks, also used there as a rounding
        /// step.
        /// </summary>
        const int pixelperTick = 10;

        internal TrackBarStyle m_style;
        public IxdalinStyle Style
        {
            get { return m_style; }
        }

        public decimal TickFrequency
        {
            get { return m_tickFrequency; }
            set
            {
                m_tickFrequency = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Raising the minimum above the value moves m_value directly instead of calling SetValue,
        /// so no change is sent to the mapper; a minimum above the maximum also raises the maximum.
        /// </summary>
        public decimal Minimum
        {
            get { return m_minimum; }
            set
            {
                m_minimum = value;
                if (m_minimum > m_value)
                    m_value = m_minimum;

                if (m_minimum > m_maximum)
                    m_maximum = m_minimum;
                this.Invalidate();
            }
        }


        /// <summary>
        /// Lowering the maximum below the value clamps it through SetValue, which sends the change
        /// to the mapper whenever write-back is enabled.
        /// </summary>
        public decimal Maximum
        {
            get { return m_maximum; }
            set
            {
                m_maximum = value;

                if (m_maximum < m_value)
                    SetValue(m_maximum);
                if (m_maximum < m_minimum)
                    m_minimum = m_maximum;
                this.Invalidate();
            }
        }

        public decimal Value
        {
            get
            {
                return m_value;
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// The fine step, taken from the mapper's increment; the wheel, track clicks and keys
        /// compare it with TickFrequency.
        /// </summary>
        private decimal IncStepSmall
        {
            get { return m_mapper.Increment; }
        }

        /// <summary>
        /// Write-back is switched off while the initial bounds and value come from the mapper, so
        /// building the control never writes to it. Minimum is assigned before Maximum, so a mapper
        /// minimum above the default maximum of 100 first raises the maximum and is then
        /// overwritten with the mapper's maximum.
        /// </summary>
        public TrackBar(DynNumMapper mapper)
            : base()
        {
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font; ;
            m_mapper = mapper;
            m_valueChangeEnabled = false;
            Minimum = mapper.Min;
            Maximum = mapper.Max;
            Value = mapper.DisplayValue;
            m_valueChangeEnabled = true;
            // Subscribed only after initialisation, so the assignments above trigger no callbacks.
            mapper.onValueChanged += OnMapperValueChanged;

            this.Width = IxdalinStyle.GetControlWidth(this);
            this.Height = WinUtil.REM_1_5;
            // Runs after the width is set above, so the tick count comes from the control's
            // actual width.
            UpdateTicks();

            m_style = new TrackBarStyle(this);
            m_style.SetStyleChangedhandler(OnStatechanges);
        }

        /// <summary>
        /// Chooses TickFrequency from the value range and the control width, aiming for roughly one
        /// tick every pixelperTick pixels. When the mapper reports default bounds it returns early
        /// and leaves TickFrequency unchanged.
        /// </summary>
        void UpdateTicks()
        {
            if (m_mapper.IsDefaultMinMax)
                return;

            if (m_mapper.Increment < 1)
            {
                // Example: increment 0.5 over 0..100 gives 200 positions; a width of 200 gives 20
                // ticks, so 10 positions per tick times 0.5 makes TickFrequency 5.
                decimal positionCount = (this.Maximum - this.Minimum) / m_mapper.Increment;
                if (positionCount == 0)
                    return;

                if (positionCount > s_maxInt)
                    positionCount = s_maxInt;

                // The width is divided as int before the cast, so a width of 205 also gives 20
                // ticks.
                decimal tickCount = (decimal)(this.Width / pixelperTick);

                if (tickCount > 1)
                {
                    decimal newTickFrequency = GuardedConvert.DivideDecimal(positionCount, tickCount) * m_mapper.Increment;
                    // The int cast drops any fractional part of the computed frequency.
                    this.TickFrequency = (int)newTickFrequency;
                }
            }
            else
            {
                // This branch reads the range from the mapper rather than from Minimum and
                // Maximum.
                decimal diff = m_mapper.Max - m_mapper.Min;
                if (diff == 0)
                    return;

                if (diff > int.MaxValue)
                    diff = s_maxInt;

                int width = this.Width;
                decimal tickCount = (decimal)(width / pixelperTick);

                if (tickCount > 0)
                {
                    decimal newTickFrequency = GuardedConvert.DivideDecimal(diff, tickCount);
                    // Frequencies above 10 are rounded down to a multiple of 10, those from 5 to
                    // 10 become 10, and those between 1 and 5 become 5. Example with width 200 (20
                    // ticks): range 1000 gives 50, range 100 gives 5 and so 10, range 30 gives 1.5
                    // and so 5, and range 10 gives 0.5, which stays below 1 and becomes 1 through
                    // Ceiling.
                    if (newTickFrequency > 1)
                    {
                        if (newTickFrequency > pixelperTick)
                        {
                            newTickFrequency = Convert.ToDecimal(((int)(newTickFrequency) / pixelperTick) * pixelperTick);
                        }
                        else if (newTickFrequency >= 5)
                        {
                            newTickFrequency = (decimal)pixelperTick;
                        }
                        else
                        {
                            newTickFrequency = (decimal)5;
                        }
                    }
                    this.TickFrequency = Convert.ToInt32(Math.Ceiling(newTickFrequency));
                }
            }
        }

        /// <summary>
        /// Clamps into [Minimum, Maximum] and notifies and repaints only when the stored value
        /// actually changes. With bounds 0..100, setting 150 stores 100; setting 150 again does
        /// nothing.
        /// </summary>
        void SetValue(decimal value)
        {
            decimal oldValue = m_value;
            m_value = value;

            if (m_value < m_minimum)
                m_value = m_minimum;

            if (m_value > m_maximum)
                m_value = m_maximum;

            if (oldValue != m_value)
            {
                OnValueChanged();
                this.Invalidate();
            }
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            Status = state;
            Invalidate();
        }

        /// <summary>
        /// Handles a click on the track away from the marker by stepping one TickFrequency toward
        /// the click, but only when the click lies beyond where that step would put the marker.
        /// Example: bounds 0..100, value 50, tick 10, PaddingLR 10, width 220 puts the centre at
        /// 110; a step up would land at 130, so a click at 180 gives 60 while a click at 120 does
        /// nothing.
        /// </summary>
        private void IncDec(Point location)
        {
            if (Enabled == false || m_readonly)
                return;

            // Clicks on the marker itself belong to the drag handling in OnMouseUp.
            if (m_markerRect.Contains(location))
                return;

            int centerX = (int)Math.Round(m_markerRect.X + (m_markerRect.Width / 2f));

            decimal incrementValue = this.TickFrequency;

            if (location.X < centerX)
                incrementValue = incrementValue * -1;

            // Returns before the division below, which would divide by zero for an empty range.
            if (Maximum == Minimum)
                return;

            float perc = (float)((this.Value + incrementValue - this.Minimum) / (Maximum - Minimum));
            int maxLocation = (int)Math.Round(map(perc, 0f, 1, m_style.PaddingLR, Width - m_style.PaddingLR));

            if ((location.X) < centerX && maxLocation < location.X)
                return;

            if ((location.X) > centerX && maxLocation > location.X)
                return;

            // When the mapper increment exceeds TickFrequency, the step uses the increment
            // instead, in the same direction.
            if (IncStepSmall > TickFrequency)
            {
                incrementValue = IncStepSmall;
                if (location.X < centerX)
                    incrementValue = incrementValue * -1;
            }
            SetValue(Value + incrementValue);
        }
        /// <summary>
        /// Clamps x to the track, maps it linearly onto the value range, then walks the grid
        /// Minimum, Minimum + increment, ... and returns the first grid value at or above the
        /// mapped value. This rounds up onto the grid, and the loop runs in time proportional to
        /// the range divided by the increment. Example: bounds 0..10 with increment 2 and a mapped
        /// value of 3.1 returns 4.
        /// </summary>
        private decimal LocationToValue(Point location)
        {
            decimal locX = location.X;
            decimal trackX2 = Width - m_style.PaddingLR;
            if (locX < m_style.PaddingLR)
                locX = m_style.PaddingLR;
            if (locX > trackX2)
                locX = trackX2;

            decimal perc = map(locX, m_style.PaddingLR, trackX2, Minimum, Maximum);

            decimal value = Minimum;

            for (decimal v = Minimum; v <= Maximum; v += m_mapper.Increment)
            {
                value = v;
                if (perc <= (value))
                    break;
            }
            return value;
        }

        /// <summary>
        /// Linear remap from one range to another; map(0.25, 0, 1, 10, 210) gives 60.
        /// </summary>
        private float map(float x, float in_min, float in_max, float out_min, float out_max)
        {
            return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
        }

        private decimal map(decimal x, decimal in_min, decimal in_max, decimal out_min, decimal out_max)
        {
            return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
        }
        /// <summary>
        /// Only ForeColor is copied from the style, even when the difference found was in
        /// BackColor.
        /// </summary>
        private void OnStatechanges(IxdalinStyle.State obj)
        {

            if (this.ForeColor != m_style.ForeColor || this.BackColor != m_style.BackColor)
            {
                this.ForeColor = m_style.ForeColor;
            }
        }

        /// <summary>
        /// ValueString and Configuration updates apply the mapper's state with write-back off, then
        /// restore the previous flag rather than setting true, so calls that arrive while it is
        /// already off keep it off. Display updates leave write-back as it is, so a value clamped
        /// by this control is written back to the mapper. For Configuration, the bounds are set
        /// before the ticks are recomputed and the value applied, so that the value is clamped to
        /// the new range.
        /// </summary>
        private void OnMapperValueChanged(DynNumMapper.Source source)
        {
            bool oldvalueChangeEnabled = m_valueChangeEnabled;
            switch (source)
            {
                case DynNumMapper.Source.ValueString:
                    m_valueChangeEnabled = false;
                    this.Value = m_mapper.DisplayValue;
                    m_valueChangeEnabled = oldvalueChangeEnabled;
                    break;
                case DynNumMapper.Source.Display:
                    this.Value = m_mapper.DisplayValue;
                    break;
                case DynNumMapper.Source.Configuration:
                    m_valueChangeEnabled = false;
                    this.Minimum = m_mapper.Min;
                    this.Maximum = m_mapper.Max;
                    this.UpdateTicks();
                    this.Value = m_mapper.DisplayValue;
                    m_valueChangeEnabled = oldvalueChangeEnabled;
                    break;
            }
        }

        /// <summary>
        /// The single place where this control pushes a value into the mapper.
        /// </summary>
        protected void OnValueChanged()
        {
            if (m_valueChangeEnabled == false)
                return;
            m_mapper.DisplayValue = this.Value;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // Takes focus on click because the wheel handler acts only while focused, and key
            // handling needs focus.
            Focus();
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (Enabled == false || m_readonly)
                return;

            if (Focused == true)
            {
                // A wheel notch steps by the larger of the mapper increment and TickFrequency,
                // downward for a negative Delta.
                decimal step = IncStepSmall > TickFrequency ? IncStepSmall : TickFrequency;
                if (e.Delta < 0)
                    step *= decimal.MinusOne;

                SetValue(Value + step);
                HandledMouseEventArgs eh = e as HandledMouseEventArgs;
                // Marks the wheel event as handled when the event args support it.
                if (eh != null) eh.Handled = true;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Only keys with a mapped operation are reported as handled; others go to the base
            // handling.
            bool isHandled = false;
            if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN)
            {
                // Disabled or read-only controls leave every key to the base handling.
                if (Enabled == false || m_readonly)
                    return base.ProcessCmdKey(ref msg, keyData);
                Operation tmpOp = null;
                Operations.TryGetValue(keyData, out tmpOp);
                if (tmpOp != null)
                {
                    tmpOp.Perform(this);
                    isHandled = true;
                }
            }
            return isHandled || base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (Enabled == false || m_readonly)
                return;

            // Mouse input is ignored while Maximum and Minimum equal exactly these two fixed
            // bounds; OnMouseUp and OnMouseMove apply the same check.
            if (Maximum == 214748364 && Minimum == -214748364)
                return;

            m_mousePos = e.Location;
            // Hit-tests against the marker rectangle stored by the last paint.
            m_mouseDownOnMarker = m_markerRect.Contains(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (Enabled == false || m_readonly)
                return;

            if (Maximum == 214748364 && Minimum == -214748364)
                return;

            // Drag state is cleared before the value is set, so later paints draw from Value
            // instead of the mouse position.
            bool downwasOnMarker = m_mouseDownOnMarker;
            m_mouseDownOnMarker = false;
            m_mousePos = Point.Empty;

            // A press that started on the marker sets the value from the release position; any
            // other press becomes a track click handled by IncDec.
            if (downwasOnMarker)
            {
                SetValue(LocationToValue(e.Location));
            }
            else
            {
                IncDec(e.Location);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Enabled == false | m_readonly)
                return;

            if (Maximum == 214748364 && Minimum == -214748364)
                return;

            // Repaints only when the hover state flips, for the hover styling in PaintReactPrime.
            bool hwasOnMarker = m_mouseHoverOnMarker;
            m_mouseHoverOnMarker = m_markerRect.Contains(e.Location);
            if (hwasOnMarker != m_mouseHoverOnMarker)
                Invalidate();

            // While dragging, the value follows the mouse and is sent to the mapper on every move.
            if (m_mouseDownOnMarker == true)
            {
                m_mousePos = e.Location;
                SetValue(LocationToValue(e.Location));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(this.BackColor);
            
            // The painter is chosen from the active colour scheme on each paint.
            bool isModernReactPrime = ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime;
            
            if (isModernReactPrime)
            {
                PaintReactPrime(e.Graphics);
            }
            else
            {
                PaintDefault(e.Graphics);
            }
        }

        /// <summary>
        /// Draws the full track in the inactive colour, the part up to the marker in ForeColor,
        /// then a filled circle. An empty range puts the marker in the middle. Example: PaddingLR
        /// 10, width 220, bounds 0..100 and value 25 put the marker centre at 60.
        /// </summary>
        private void PaintDefault(Graphics g)
        {
            var oldrect = m_markerRect;

            decimal value = Value;
            // While dragging, the marker is drawn at the grid value under the mouse.
            if (m_mouseDownOnMarker == true)
                value = LocationToValue(m_mousePos);

            float trackX1 = m_style.PaddingLR;
            float trackX2 = Width - m_style.PaddingLR;
            float perc = 0.5f; // arbitrary default
            if (Maximum != Minimum)
                perc = (float)((value - Minimum) / (Maximum - Minimum));
            float markerX = map(perc, 0, 1, trackX1, trackX2);
            float trackY = Height / 2.0f;

            using (Pen inactivePen = new Pen(m_style.InactiveLine, m_style.LineHeight))
            {
                g.DrawLine(inactivePen, new PointF(trackX1, trackY), new PointF(trackX2, trackY));
            }

            using (Pen activePen = new Pen(this.ForeColor, m_style.LineHeight))
            {
                g.DrawLine(activePen, new PointF(trackX1, trackY), new PointF(markerX, trackY));
            }

            using (SolidBrush markerBrush = new SolidBrush(this.ForeColor))
            {
                float halfMarkerSize = m_style.MarkerSize / 2.0f;
                markerX -= halfMarkerSize;
                trackY -= halfMarkerSize;
                m_markerRect = new RectangleF(markerX, trackY, m_style.MarkerSize, m_style.MarkerSize);
                // The stored rectangle is shrunk by one pixel on each side, and that smaller area
                // is both drawn and hit-tested.
                m_markerRect.Inflate(-1, -1);

                var origSmoothMode = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.FillEllipse(markerBrush, m_markerRect);
                g.SmoothingMode = origSmoothMode;
            }

            // Only a horizontal move of the marker raises MarkerPosChanged.
            if (m_markerRect.X != oldrect.X)
                MarkerPosChanged?.Invoke((int)(m_markerRect.X + (m_markerRect.Width / 2.0f)), value);
        }
        
        /// <summary>
        /// Same geometry as PaintDefault but with round-capped lines and a white handle. The border
        /// colour follows this precedence: dragging, then hover or focus, then disabled, then
        /// read-only, otherwise ForeColor. A shadow is drawn only when the control is enabled and
        /// editable, and a focus ring only when it has focus and the scheme's ring width is
        /// positive.
        /// </summary>
        private void PaintReactPrime(Graphics g)
        {
            var oldrect = m_markerRect;

            decimal value = Value;
            if (m_mouseDownOnMarker == true)
                value = LocationToValue(m_mousePos);

            float trackX1 = m_style.PaddingLR;
            float trackX2 = Width - m_style.PaddingLR;
            float perc = 0.5f;
            if (Maximum != Minimum)
                perc = (float)((value - Minimum) / (Maximum - Minimum));
            float markerX = map(perc, 0, 1, trackX1, trackX2);
            float trackY = Height / 2.0f;
            
            // Smoothing is reset to Default at the end rather than to the mode the Graphics had
            // before.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            
            using (Pen inactivePen = new Pen(m_style.InactiveLine, m_style.ReactPrimeTrackHeight))
            {
                inactivePen.StartCap = LineCap.Round;
                inactivePen.EndCap = LineCap.Round;
                g.DrawLine(inactivePen, new PointF(trackX1, trackY), new PointF(trackX2, trackY));
            }

            // At the minimum, the active segment is skipped so no round-capped stub shows.
            if (perc > 0)
            {
                using (Pen activePen = new Pen(this.ForeColor, m_style.ReactPrimeTrackHeight))
                {
                    activePen.StartCap = LineCap.Round;
                    activePen.EndCap = LineCap.Round;
                    g.DrawLine(activePen, new PointF(trackX1, trackY), new PointF(markerX, trackY));
                }
            }

            var handleStrokeColor = this.ForeColor;
            var handleSize = m_style.ReactPrimeHandleSize;
            // Set stroke color based on state
            if (m_mouseDownOnMarker)
            {
                handleStrokeColor = ColorScheme.GetTrackBarColor(IxdalinStyle.TrackBarItem.MouseDown);
            }
            else if (m_mouseHoverOnMarker || Focused || ContainsFocus)
            {
                handleStrokeColor = ColorScheme.GetTrackBarColor(IxdalinStyle.TrackBarItem.Hover);
            }
            else if (!Enabled)
            {
                handleStrokeColor = ColorScheme.GetTrackBarColor(IxdalinStyle.TrackBarItem.Disabled);
            }
            else if (ReadOnly)
            {
                handleStrokeColor = ColorScheme.GetTrackBarColor(IxdalinStyle.TrackBarItem.ReadOnly);
            }

            float halfHandleSize = handleSize / 2.0f;
            float handleY = markerX - halfHandleSize;
            trackY = trackY - halfHandleSize;
            // Unlike PaintDefault, the rectangle is not shrunk, so the whole handle counts as the
            // hit area.
            m_markerRect = new RectangleF(handleY, trackY, handleSize, handleSize);
            
            if (Enabled == true && ReadOnly == false)
            {
                using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(50, 0, 0, 0)))
                {
                    var markerShadow = m_markerRect;
                    // The shadow sits 2 pixels lower and is one pixel larger on each side.
                    markerShadow.Offset(0, 2);
                    markerShadow.Inflate(1, 1);
                    g.FillEllipse(shadowBrush, markerShadow);
                }
            }
            
            using (SolidBrush b = new SolidBrush(Color.White))
            {
                g.FillEllipse(b, m_markerRect);
            }
            
            using (Pen p = new Pen(handleStrokeColor, m_style.ReactPrimeHandleBorderWidth))
                g.DrawEllipse(p, m_markerRect);
            
            if ((Focused || ContainsFocus) && ColorScheme.FocusRingWidth > 0)
            {
                var focusRingRect = m_markerRect;
                focusRingRect.Inflate(ColorScheme.FocusRingWidth, ColorScheme.FocusRingWidth);
                using (Pen focusPen = new Pen(ColorScheme.FocusRing, ColorScheme.FocusRingWidth))
                    g.DrawEllipse(focusPen, focusRingRect);
            }
            
            g.SmoothingMode = SmoothingMode.Default;

            if (m_markerRect.X != oldrect.X)
                MarkerPosChanged?.Invoke((int)(m_markerRect.X + (m_markerRect.Width / 2.0f)), value);
        }

        #region IIxdalinControl

        /// <summary>
        /// Each explicit interface event forwards to the matching Control event, so handlers added
        /// through the interface receive the control's own events.
        /// </summary>
        event EventHandler IIxdalinControl.MouseEnter
        {
            add { MouseEnter += value; }
            remove { MouseEnter -= value; }
        }

        event EventHandler IIxdalinControl.MouseLeave
        {
            add { MouseLeave += value; }
            remove { MouseLeave -= value; }
        }

        event MouseEventHandler IIxdalinControl.MouseMove
        {
            add { MouseMove += value; }
            remove { MouseMove -= value; }
        }

        event MouseEventHandler IIxdalinControl.MouseUp
        {
            add { MouseUp += value; }
            remove { MouseUp -= value; }
        }

        event MouseEventHandler IIxdalinControl.MouseDown
        {
            add { MouseDown += value; }
            remove { MouseDown -= value; }
        }

        event EventHandler IIxdalinControl.LostFocus
        {
            add { LostFocus += value; }
            remove { LostFocus -= value; }
        }

        event EventHandler IIxdalinControl.GotFocus
        {
            add { GotFocus += value; }
            remove { GotFocus -= value; }
        }

        event EventHandler IIxdalinControl.EnabledChanged
        {
            add { EnabledChanged += value; }
            remove { EnabledChanged -= value; }
        }
        #endregion

        #region IControl<int>
        event EventHandler IControl.TextChanged
        {
            add { TextChanged += value; }
            remove { TextChanged -= value; }
        }

        event EventHandler IControl.Click
        {
            add { Click += value; }
            remove { Click -= value; }
        }

        /// <summary>
        /// Explicit interface members that read and write the matching Control properties.
        /// </summary>
        bool IControl.Enabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }

        int IControl.Left
        {
            get { return this.Left; }
            set { this.Left = value; }
        }

        int IControl.Top
        {
            get { return this.Top; }
            set { this.Top = value; }
        }

        int IControl.Width
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        int IControl.Height
        {
            get { return this.Height; }
            set { this.Height = value; }
        }

        string IControl.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        #endregion IControl

        #region IStatus
        /// <summary>
        /// The getter always returns null and the setter discards its value.
        /// </summary>
        public string Label
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Always reports Default, and the setter discards its value.
        /// </summary>
        public ControlStatus Status
        {
            get { return ControlStatus.Default; }
            private set { }
        }



        public bool HasStatusArea
        {
            get
            {
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Steps by the mapper increment, or by TickFrequency for big steps when it is larger; Mult
        /// gives the direction. Example: increment 1, tick 10, PageDown moves by -10 and Down by
        /// -1; SetValue then clamps the result.
        /// </summary>
        protected class Operation
        {
            internal virtual void Perform(TrackBar tb)
            {
                decimal incValue = tb.IncStepSmall;
                if (isBigStep && tb.TickFrequency > tb.IncStepSmall)
                    incValue = tb.TickFrequency;
                tb.SetValue(tb.Value + (Mult * incValue));
            }

            internal decimal Mult = decimal.One;
            internal bool isBigStep = false;

            public Operation()
            {
            }

            public Operation(decimal multby, bool bigStep)
            {
                Mult = multby;
                isBigStep = bigStep;
            }
        }

        /// <summary>
        /// Jumps straight to the bound, clamped and notified through SetValue like any other step.
        /// </summary>
        protected class OperationMax : Operation
        {
            internal override void Perform(TrackBar tb)
            {
                tb.SetValue(tb.Maximum);
            }
        }

        protected class OperationMin : Operation
        {
            internal override void Perform(TrackBar tb)
            {
                tb.SetValue(tb.Minimum);
            }
        }
    }
}
