/*
 * A custom vertical scrollbar for the timeline, with up and down image buttons docked at the ends
 * and a slider handle drawn between them from three bitmaps per state (default, mouse over,
 * pressed). The integer Value lies between Minimum and Maximum; setSliderTop maps it linearly onto
 * the handle's pixel top, m_position, and OnMouseMove maps the other way while dragging. The
 * buttons step Value by one, a click in the track steps it by LargeChange, and changes of Value
 * raise ValueChanged and repaint. Colors come from a TLAppearanceProvider that is refreshed on
 * AppearanceChanged, and the bitmaps are reloaded when the static
 * TLAppearance.ScrollbarImagesChanged fires; Dispose drops both subscriptions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Britetec.Forms;

namespace Ixdalin.VideoSDK.Timeline
{
    /// <summary>
    /// Summary description for VScrollbar.
    /// </summary>
    internal class TLVScrollbar : UserControl
    {
        private System.ComponentModel.Container components = null;

        #region TLAppearance

        private TLArea m_tlArea;
        private TLAppearance m_tlAppearance;
        private TLAppearanceProvider m_tlAppearanceProvider;
        public TLAppearanceProvider TLAppearanceProvider
        {
            get
            {
                return m_tlAppearanceProvider;
            }
        }
        #endregion

        //------------------------------

        #region HandleStates enum

        enum HandleStates
        {
            Default,
            MouseOver,
            Pressed
        }
        #endregion

        //------------------------------

        #region SliderHandleBitmaps embedded structure

        struct SliderHandleBitmaps
        {
            /// <summary>
            /// The top and bottom caps are drawn at their own size and the middle fills the space
            /// between them, so a handle can take any height of at least both caps.
            /// </summary>
            public Bitmap top;
            public Bitmap middle;
            public Bitmap bottom;
        }
        #endregion

        #region member variables

        /// <summary>
        /// Taken by both UpdateAppearance and OnPaint, so the provider's values are not read in the
        /// middle of an update.
        /// </summary>
        private object m_updateAppearanceLock = new object();

        private int m_maximum; // maximum value of the Scrollbar
        private int m_minimum; // minimum value of the Scrollbar

        private SliderHandleBitmaps sliderBitmapsDefault;
        private SliderHandleBitmaps sliderBitmapsMouseOver;
        private SliderHandleBitmaps sliderBitmapsPressed;
        /// <summary>
        /// Pixel y of the handle's top in control coordinates, so it includes the height of the up
        /// button.
        /// </summary>
        private int m_position; // pixel position of the slider
        private int m_value;    // scrollbar value
        /// <summary>
        /// A public field with no range check; the Value setter clamps whatever value results from
        /// using it.
        /// </summary>
        public int LargeChange; // the value by which the scrollbar is changed by clicking beside the slider

        /// <summary>
        /// The sum of the default top and bottom cap heights, set in the constructor.
        /// getSliderHeight never returns less, so the middle part of a default handle never gets a
        /// negative height.
        /// </summary>
        private int minSliderHeight;

        private ImageButton down;
        private ImageButton up;

        private HandleStates m_state = HandleStates.Default;

        /// <summary>
        /// The mouse's offset within the handle when a drag started; -1 means no drag is in
        /// progress.
        /// </summary>
        private int mouseReferenceVPos;

        #endregion

        public event EventHandler ValueChanged;

        public TLVScrollbar(TLArea tlArea, TLAppearance appearance)
        {
            m_tlAppearance = appearance;
            m_tlAppearance.AppearanceChanged += this.m_tlAppearance_AppearanceChanged;

            m_tlAppearanceProvider = new TLAppearanceProvider();
            // Fills the provider before BackColor and the slider bitmaps are read from it further
            // down.
            this.UpdateAppearance(appearance);

            m_tlArea = tlArea;

            InitializeComponent();

            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.Opaque, true);

            //----------

            m_maximum = 10;
            m_minimum = 0;
            m_value = 0;
            LargeChange = 5;
            this.mouseReferenceVPos = -1;           

            //----------

            this.BackColor = this.TLAppearanceProvider.ScrollbarBackColor;

            // Load images for the appearance. 
            if (this.sliderBitmapsDefault.top == null)
            {
                // Called here, after InitializeComponent, because the handler also sets the images
                // of the up and down buttons.
                this.TLAppearance_ScrollbarImagesChanged();
            }
            // If the provider has no default top or bottom bitmap, the as-cast yields null and
            // this line throws.
            minSliderHeight = this.sliderBitmapsDefault.top.Height + this.sliderBitmapsDefault.bottom.Height;

            SetStyle(ControlStyles.Selectable, false);
            // Must come after InitializeComponent, because the position calculation reads the
            // heights of the up and down buttons.
            setSliderTop();

            //--------

            TLAppearance.ScrollbarImagesChanged += this.TLAppearance_ScrollbarImagesChanged;
        }

        private void UpdateAppearance(TLAppearance appearance)
        {
            lock (m_updateAppearanceLock)
            {
                this.TLAppearanceProvider.UpdateApperance(m_tlAppearance);
            }
        }

        private void m_tlAppearance_AppearanceChanged(TLAppearance appearance)
        {
            this.UpdateAppearance(appearance);
        }

        private void drawSliderHandle(PaintEventArgs e, int top, int height)
        {
            // Picks the bitmap set for the current m_state, falling back to the default set.
            SliderHandleBitmaps shb = sliderBitmapsDefault;
            if (m_state == HandleStates.Pressed)
            {
                shb = sliderBitmapsPressed;
            }
            else if (m_state == HandleStates.MouseOver)
            {
                shb = sliderBitmapsMouseOver;
            }

            e.Graphics.DrawImageUnscaled(shb.top, 0, top);
            System.Drawing.Imaging.ImageAttributes imgAttr = new System.Drawing.Imaging.ImageAttributes();
            imgAttr.SetWrapMode(WrapMode.Tile);
            // The middle bitmap is stretched across the full control width, over the handle height
            // minus both caps. The bottom cap is then placed flush with the handle's bottom edge.
            Rectangle dest = new Rectangle(0, top + shb.top.Height, this.Width, height - shb.top.Height - shb.bottom.Height);
            e.Graphics.DrawImage(shb.middle, dest, 0, 0, shb.middle.Width, shb.middle.Height, GraphicsUnit.Pixel, imgAttr);
            e.Graphics.DrawImageUnscaled(shb.bottom, 0, top + height - shb.bottom.Height);
        }

        private void setSliderTop()
        {
            int sliderHeight = getSliderHeight();
            int range = m_maximum - m_minimum;
            // Maps Value to pixels: the handle top travels getSliderPath() pixels as Value goes
            // from Minimum to Maximum. With Height 192, 15-pixel buttons, range 0..10 and
            // minSliderHeight 20: the track is 162, the handle is 20, the path is 142, and Value 5
            // puts the top at 15 + 142*5/10 = 86. A zero range puts the handle at the top of the
            // track.
            m_position = up.Height + (range != 0 ? (getSliderPath() * (m_value - m_minimum)) / range : 0);
        }

        private int getSliderTop()
        {
            int sliderHeight = getSliderHeight();
            return up.Height + (sliderHeight * (m_value - m_minimum));
        }

        private int getSliderHeight()
        {
            // The track between the buttons is split evenly over range+1 values. A large range
            // would make the handle tiny, so it is floored at minSliderHeight.
            int height = this.Height - up.Height - down.Height;
            height /= (m_maximum - m_minimum) + 1;
            if (height < minSliderHeight)
            {
                height = minSliderHeight;
            }
            return height;
        }

        private int getSliderPath()
        {
            // The number of pixels the handle top can travel; it is zero when the handle fills the
            // whole track.
            return (this.Height - up.Height - down.Height) - getSliderHeight();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (m_updateAppearanceLock)
            {
                int UPHeight = up.Height;
                int middleHeight = this.Height - UPHeight - down.Height;
                // With ControlStyles.Opaque no background is erased first, so the track is filled
                // here before the handle is drawn; the buttons paint themselves.
                e.Graphics.FillRectangle(new SolidBrush(this.TLAppearanceProvider.ScrollbarBackColor), 0, UPHeight, this.Width, middleHeight);

                drawSliderHandle(e, m_position, getSliderHeight());
            }

            base.OnPaint(e);
        }

        private void InitializeComponent()
        {
            this.up = new ImageButton();
            this.down = new ImageButton();

            this.SuspendLayout();
            // 
            // up
            // 
            this.up.Dock = DockStyle.Top;
            this.up.ImageCount = 4;
            this.up.Location = new Point(0, 0);
            this.up.Name = "up";
            this.up.Size = new Size(15, 15);
            this.up.TabIndex = 0;
            this.up.Click += new EventHandler(this.onUp);
            // 
            // down
            // 
            this.down.Dock = DockStyle.Bottom;
            this.down.ImageCount = 4;
            this.down.Location = new Point(0, 0);
            this.down.Name = "up";
            this.down.Size = new Size(15, 15);
            this.down.TabIndex = 0;
            this.down.Click += new EventHandler(this.onDown);
            // 
            // VScrollBar
            // 
            this.Controls.Add(this.up);
            this.Controls.Add(this.down);
            this.Name = "VScrollBar";
            this.Size = new Size(15, 192);
            this.ResumeLayout(false);
        }

        #region Destructor

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_tlAppearance.AppearanceChanged -= this.m_tlAppearance_AppearanceChanged;

                // TLAppearance is a type here, so this is a static event. Without this removal it
                // would keep the disposed scrollbar reachable.
                TLAppearance.ScrollbarImagesChanged -= this.TLAppearance_ScrollbarImagesChanged;

                up.Click -= new EventHandler(this.onUp);
                down.Click -= new EventHandler(this.onDown);

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        private void onUp(object sender, EventArgs e)
        {
            // Goes through the Value setter, so clamping, repositioning and ValueChanged all
            // apply.
            Value--;
        }

        private void onDown(object sender, EventArgs e)
        {
            Value++;
        }


        protected void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, System.EventArgs.Empty);
            }
        }

        #region PublicInterface

        /// <summary>
        /// Gets or sets the value of the Scrollbar. 
        /// </summary>
        public int Value
        {
            get
            {
                return m_value;
            }
            set
            {
                if (m_value != value)
                {
                    // Clamped into Minimum..Maximum and the handle is moved before ValueChanged is
                    // raised, so handlers see the final value and position.
                    m_value = value;
                    if (m_value > m_maximum) m_value = m_maximum;
                    if (m_value < m_minimum) m_value = m_minimum;
                    setSliderTop();
                    OnValueChanged();
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value of the Scrollbar. 
        /// </summary>
        public int Minimum
        {
            get
            {
                return m_minimum;
            }
            set
            {
                m_minimum = value;
                int oldValue = m_value;
                // Only raises Value up to the new minimum when it falls below it.
                if (m_value < value)
                {
                    m_value = value;
                }
                setSliderTop();
                if (oldValue != m_value) OnValueChanged();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the maximum value of the Scrollbar. 
        /// </summary>
        public int Maximum
        {
            get { return m_maximum; }
            set
            {
                if (m_maximum != value)
                {
                    int oldValue = m_value;
                    m_maximum = value;

                    if (m_value > value)
                    {
                        m_value = value;
                    }

                    // Keeps Maximum above Minimum, so the range stays at least 1 for the
                    // positioning math.
                    if (value <= m_minimum)
                    {
                        m_maximum = m_minimum + 1;
                    }

                    setSliderTop();
                    if (oldValue != m_value) OnValueChanged();
                    this.Invalidate();
                }
            }
        }
        #endregion

        #region MouseEvents

        /// <summary>
        /// On MouseDown if there is no drag ongoing the drag operation is started. 
        /// The position of the slider is updated. 
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press inside the handle starts a drag by storing the grab offset; a press above
            // the handle pages up by LargeChange; a press below it pages down. For example, with
            // the handle at 86 and height 20, a click at y 90 stores offset 4.
            int top = m_position;
            int height = getSliderHeight();
            if (e.Y >= top && e.Y < top + height)
            {
                mouseReferenceVPos = e.Y - top;
            }
            else if (e.Y < top)
            {
                this.Value -= this.LargeChange;
            }
            else if (e.Y > top + height)
            {
                this.Value += this.LargeChange;
            }
            base.OnMouseDown(e);

            // The pressed state is set for any click, not only clicks on the handle, so the handle
            // is drawn pressed until mouse up.
            m_state = HandleStates.Pressed;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mouseReferenceVPos >= 0)
            {
                int oldValue = m_value;
                // during drag the new position is calculated and used for redrawing
                int newPos = e.Y - mouseReferenceVPos;
                // While dragging, the handle follows the mouse pixel for pixel and Value is
                // derived from its position, instead of the handle snapping to a Value position.
                // With path 142, range 10, up height 15 and grab offset 4, a mouse at y 100 gives
                // newPos 96, which is 81 past the track top, and Value 10*81/142 = 5.
                m_position = newPos;
                // the value is then calculated
                newPos -= up.Height;
                // When the handle fills the whole track the path is 0, so the division is skipped
                // and the clamps below decide the value.
                if (getSliderPath() != 0)
                    m_value = m_minimum + (((m_maximum - m_minimum) * newPos) / getSliderPath());
                else
                    m_value = m_minimum + ((m_maximum - m_minimum) * newPos);
                if (m_value < m_minimum) m_value = m_minimum;
                if (m_value > m_maximum) m_value = m_maximum;
                // The pixel position is clamped to the track separately from the value clamp
                // above.
                if (m_position < up.Height) m_position = up.Height;
                if (m_position > this.Height - down.Height - getSliderHeight())
                {
                    m_position = this.Height - down.Height - getSliderHeight();
                }
                // fire event ValueChanged if necessary
                if (oldValue != m_value)
                {
                    OnValueChanged();
                }
                this.Invalidate();
            }
            else
            {
                // Outside a drag, only hovering over the handle changes the state, and a repaint
                // is requested only when the state actually changes.
                if (e.Y >= m_position && e.Y < m_position + getSliderHeight())
                {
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
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Ends any drag. The handle stays where it was dropped until a later change of Value,
            // Minimum or Maximum recalculates its position.
            mouseReferenceVPos = -1;

            base.OnMouseUp(e);

            m_state = HandleStates.Default;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // Leaving the control resets the hover look; a drag in progress is not ended here.
            m_state = HandleStates.Default;
            Invalidate();
        }
        #endregion

        private void TLAppearance_ScrollbarImagesChanged()
        {
            // Reads all nine handle bitmaps and both button image sets from the provider. Entries
            // that are missing or are not bitmaps become null through the as-cast.
            this.sliderBitmapsDefault.top = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderDefaultTop] as Bitmap;
            this.sliderBitmapsDefault.middle = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderDefaultMiddle] as Bitmap;
            this.sliderBitmapsDefault.bottom = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderDefaultBottom] as Bitmap;

            this.sliderBitmapsMouseOver.top = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderMouseOverTop] as Bitmap;
            this.sliderBitmapsMouseOver.middle = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderMouseOverMiddle] as Bitmap;
            this.sliderBitmapsMouseOver.bottom = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderMouseOverBottom] as Bitmap;

            this.sliderBitmapsPressed.top = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderPressedTop] as Bitmap;
            this.sliderBitmapsPressed.middle = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderPressedMiddle] as Bitmap;
            this.sliderBitmapsPressed.bottom = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.SliderPressedBottom] as Bitmap;

            this.up.ImageSet = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.ButtonUp] as Bitmap;
            this.up.Invalidate();

            this.down.ImageSet = this.TLAppearanceProvider.ScrollbarElements[ScrollbarElements.ButtonDown] as Bitmap;
            this.down.Invalidate();

            // Repaints the handle with the new bitmaps.
            this.Invalidate();
        }
    }
}
