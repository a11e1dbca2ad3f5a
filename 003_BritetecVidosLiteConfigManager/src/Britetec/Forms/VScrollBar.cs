/*
 * Bitmap-drawn vertical scroll bar. Image buttons docked at the top and bottom step the value by
 * one, and the track between them holds a slider handle whose bitmap set follows the mouse state.
 * Value is kept within Minimum..Maximum. m_position caches the handle's pixel top: setSliderTop
 * recomputes it after value or range changes, and dragging sets it directly. ValueChanged fires
 * from the Value setter and from drags, but not when Minimum or Maximum clamp the value.
 */
namespace Britetec.Forms
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    public class VScrollBar : UserControl
    {
        private System.ComponentModel.Container components = null;

        private int m_maximum;
        private int m_minimum;
        private int m_value;
        private struct SliderHandleBitmaps
        {
            public Bitmap top;
            public Bitmap middle;
            public Bitmap bottom;
        };
        /// <summary>
        /// These bitmap sets are static, so all instances share them; the first constructed
        /// instance loads them.
        /// </summary>
        private static SliderHandleBitmaps sliderBitmapsDefault;
        private static SliderHandleBitmaps sliderBitmapsMouseOver;
        private static SliderHandleBitmaps sliderBitmapsPressed;

        /// <summary>
        /// Amount a track click above or below the handle adds to or subtracts from Value.
        /// </summary>
        public int LargeChange;
        /// <summary>
        /// Pixel top of the handle in control coordinates, which includes the up button height.
        /// </summary>
        private int m_position;
        private int minSliderHeight;

        private ImageButton down;
        private ImageButton up;
        private enum HandleStates { Default, MouseOver, Pressed }
        private HandleStates m_state;
        /// <summary>
        /// Set to -1 when no drag is active. During a drag it holds the press point's offset inside
        /// the handle, so the handle keeps the same grab point.
        /// </summary>
        private int mouseReferenceVPos;

        public event EventHandler ValueChanged;

        public VScrollBar()
        {
            InitializeComponent();

            m_maximum = 10;
            m_minimum = 0;
            m_value = 0;
            LargeChange = 5;
            mouseReferenceVPos = -1;
            this.BackColor = System.Drawing.Color.FromArgb(51, 57, 71);

            // load the images
            if (sliderBitmapsDefault.top == null)
            {
                sliderBitmapsDefault.top = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_top_default.png"));
                sliderBitmapsDefault.middle = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_body_default.png"));
                sliderBitmapsDefault.bottom = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_bottom_default.png"));
                sliderBitmapsMouseOver.top = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_top_over.png"));
                sliderBitmapsMouseOver.middle = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_body_over.png"));
                sliderBitmapsMouseOver.bottom = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_bottom_over.png"));
                sliderBitmapsPressed.top = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_top_pressed.png"));
                sliderBitmapsPressed.middle = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_body_pressed.png"));
                sliderBitmapsPressed.bottom = new Bitmap(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("vsb_slider_bottom_pressed.png"));
            }

            // The handle is never shorter than its two caps, so the middle section drawn between
            // them never gets a negative height.
            minSliderHeight = sliderBitmapsDefault.top.Height + sliderBitmapsDefault.bottom.Height;
            this.SetStyle(ControlStyles.Selectable, false);

            setSliderTop();	// minSliderHeight must be initialized
        }


        public int Value
        {
            get { return this.m_value; }
            set
            {
                // The change test uses the unclamped value. Setting a value past a bound while
                // already at that bound therefore still repositions the handle, raises
                // ValueChanged and repaints; for example, Value++ at Maximum does this.
                if (this.m_value != value)
                {
                    this.m_value = value;
                    if (this.m_value > this.m_maximum)
                        this.m_value = this.m_maximum;
                    if (this.m_value < this.m_minimum)
                        this.m_value = this.m_minimum;
                    setSliderTop();
                    OnValueChanged();
                    this.Invalidate();
                }
            }
        }

        public int Minimum
        {
            get { return this.m_minimum; }
            set
            {
                // No check against Maximum is made here, and moving the value up to the new
                // minimum raises no ValueChanged.
                this.m_minimum = value;
                if (m_value < value)
                    m_value = value;
                setSliderTop();
                this.Invalidate();
            }
        }

        public int Maximum
        {
            get { return m_maximum; }
            set
            {
                // The value is clamped to the new maximum first. A maximum at or below Minimum is
                // then raised to Minimum + 1: with Minimum 0, setting Maximum to 0 stores 1 while
                // Value stays 0.
                if (m_maximum != value)
                {
                    this.m_maximum = value;
                    if (this.m_value > value)
                        this.m_value = value;
                    if (value <= m_minimum)
                        m_maximum = m_minimum + 1;
                    setSliderTop();
                    this.Invalidate();
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.up = new ImageButton();
            this.down = new ImageButton();
            this.SuspendLayout();

            this.up.Dock = System.Windows.Forms.DockStyle.Top;
            this.up.ImageCount = 4;
            this.up.Images = "vsb_button_up.png";
            this.up.Location = new System.Drawing.Point(0, 0);
            this.up.Name = "up";
            this.up.Size = new System.Drawing.Size(15, 15);
            this.up.TabIndex = 0;
            this.up.Click += new System.EventHandler(this.onUp);

            this.down.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.down.ImageCount = 4;
            this.down.Images = "vsb_button_down.png";
            this.down.Location = new System.Drawing.Point(0, 0);
            this.down.Name = "up";
            this.down.Size = new System.Drawing.Size(15, 15);
            this.down.TabIndex = 0;
            this.down.Click += new System.EventHandler(this.onDown);

            this.Controls.Add(this.up);
            this.Controls.Add(this.down);

            this.Name = "VScrollBar";
            this.Size = new System.Drawing.Size(15, 192);
            this.ResumeLayout(false);
        }

        private void drawSliderHandle(PaintEventArgs e,
                                      int top,
                                      int height)
        {
            // Picks the pressed set, then the hover set, and falls back to the default set.
            SliderHandleBitmaps set = sliderBitmapsDefault;
            if (m_state == HandleStates.Pressed)
                set = sliderBitmapsPressed;
            else if (m_state == HandleStates.MouseOver)
                set = sliderBitmapsMouseOver;
            // The top cap is drawn at natural size at the handle top and the bottom cap ends at
            // top + height. The middle bitmap is drawn into the gap between them with Tile wrap
            // mode set.
            e.Graphics.DrawImageUnscaled(set.top, 0, top);
            ImageAttributes imageAttribs = new ImageAttributes();
            imageAttribs.SetWrapMode(WrapMode.Tile);
            Rectangle r = new Rectangle(0,
                                        top + set.top.Height,
                                        this.Width,
                                        height - set.top.Height - set.bottom.Height);
            e.Graphics.DrawImage(set.middle, r, 0, 0,
                                 set.middle.Width, set.middle.Height, GraphicsUnit.Pixel, imageAttribs);
            e.Graphics.DrawImageUnscaled(set.bottom, 0, top + height - set.bottom.Height);
        }

        private void setSliderTop()
        {
            int sliderHeight = getSliderHeight();
            int range = m_maximum - m_minimum;
            // Maps the value linearly onto the path below the up button. Example: Height 192,
            // 15-pixel buttons and range 0..10 give a 162-pixel track and a 14-pixel handle (when
            // minSliderHeight is 14 or less), so the path is 148. Value 5 then gives 15 + 148*5/10
            // = 89. A range of 0 puts the handle right under the up button.
            m_position = up.Height + (range > 0 ? (getSliderPath() * (m_value - m_minimum)) / range : 0);
        }

        private int getSliderTop()
        {
            int sliderHeight = getSliderHeight();
            return up.Height + sliderHeight * (m_value - m_minimum);
        }

        private int getSliderHeight()
        {
            // The track is shared equally among the range + 1 values, for example 162 / 11 = 14,
            // but the handle is never shorter than minSliderHeight.
            int sliderHeight = this.Height - up.Height - down.Height;
            sliderHeight /= m_maximum - m_minimum + 1;
            if (sliderHeight < minSliderHeight)
                sliderHeight = minSliderHeight;
            return sliderHeight;
        }

        private int getSliderPath()
        {
            // Pixels the handle top can travel. This is zero or negative when the handle fills the
            // track.
            return this.Height - up.Height - down.Height - getSliderHeight();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int top = up.Height;
            int height = this.Height - top - down.Height;
            using (SolidBrush brush = new SolidBrush(this.BackColor))
            {
                // Only the track between the buttons is filled; the buttons paint themselves.
                e.Graphics.FillRectangle(brush, 0, top, this.Width, height);
            }
            // Uses the cached m_position, so during a drag the handle is drawn where the mouse
            // left it rather than snapped to the value.
            drawSliderHandle(e, m_position, getSliderHeight());
            base.OnPaint(e);
        }

        private void onUp(object sender, EventArgs e)
        {
            Value--;
        }

        private void onDown(object sender, EventArgs e)
        {
            Value++;
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            int sliderTop = m_position;
            int sliderHeight = getSliderHeight();
            // A press inside the handle starts a drag and stores the offset. A press above or
            // below the handle pages by LargeChange. A press exactly at sliderTop + sliderHeight
            // matches none of the branches and neither drags nor pages.
            if (e.Y >= sliderTop && e.Y < sliderTop + sliderHeight)
            {
                mouseReferenceVPos = e.Y - sliderTop;
            }
            else if (e.Y < sliderTop)
            {
                Value -= LargeChange;
            }
            else if (e.Y > sliderTop + sliderHeight)
            {
                Value += LargeChange;
            }
            base.OnMouseDown(e);
            // The pressed state is set for every press, so the pressed bitmaps also show after a
            // track click.
            m_state = HandleStates.Pressed;
            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mouseReferenceVPos >= 0)
            {
                int oldValue = m_value;
                // The handle top follows the mouse minus the grab offset. The value is derived
                // from that position and clamped, and then the position itself is clamped to the
                // track. Example: with path 148 and range 0..10, a top 74 pixels into the path
                // gives 0 + 10*74/148 = 5.
                int newMposition = e.Y - mouseReferenceVPos;
                m_position = newMposition;

                newMposition -= up.Height;

                int path = getSliderPath();
                // When the path is zero or negative, m_value keeps its previous value.
                if (path > 0)
                    m_value = m_minimum + ((m_maximum - m_minimum) * newMposition) / path;
                if (m_value < m_minimum)
                    m_value = m_minimum;
                if (m_value > m_maximum)
                    m_value = m_maximum;
                if (m_position < up.Height)
                    m_position = up.Height;
                if (m_position > Height - down.Height - getSliderHeight())
                    m_position = Height - down.Height - getSliderHeight();
                // Raised only when the integer value actually changes, not on every pixel of
                // movement.
                if (oldValue != m_value)
                    OnValueChanged();
                this.Invalidate();
            }
            else if (e.Y >= m_position && e.Y < m_position + getSliderHeight())
            {
                // Hovering over the handle switches to the hover bitmaps; the control repaints
                // only when the state actually changes.
                if (m_state != HandleStates.MouseOver)
                {
                    m_state = HandleStates.MouseOver;
                    this.Invalidate();
                }
            }
            else if (m_state != HandleStates.Default)
            {
                m_state = HandleStates.Default;
                this.Invalidate();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Ends any drag. m_position stays where the drag left it until the next setSliderTop
            // call.
            mouseReferenceVPos = -1;
            base.OnMouseUp(e);
            m_state = HandleStates.Default;
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the control returns the handle to its default bitmaps without touching an
            // active drag reference.
            m_state = HandleStates.Default;
            this.Invalidate();
        }

    }
}
