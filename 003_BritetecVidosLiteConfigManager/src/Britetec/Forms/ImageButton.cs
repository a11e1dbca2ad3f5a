/*
 * Draws a button from a strip of state images held by the ImageControl base, and picks the image
 * from mouse, enabled and read-only state plus an optional checked flag. The mouse overrides keep
 * three flags: button down, pointer over while down, and pointer inside. Each change to them goes
 * through UpdateState, which sets ImageIndex from State and Checked. Click is raised by OnMouseUp
 * itself, not by the framework, and a checkable button toggles in OnClick relative to its state at
 * mouse down. Read-only blocks clicks and shows the disabled image.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.Forms
{
    [ToolboxBitmap(typeof(Button))]
    public class ImageButton : ImageControl, IButtonControl
    {
        /// <summary>
        /// These values double as image indexes 0 to 3 in the strip; the checked images follow at 4
        /// to 7.
        /// </summary>
        protected enum ButtonState : int
        {
            Normal,
            Hover,
            Pressed,
            Disabled,
        }

        private bool m_checkable = false;
        private bool m_buttonChecked = false;

        private bool m_mouseDown = false;
        private bool m_mouseOver = false;
        private bool m_mouseHover = false;
        private bool m_checkStateOnMouseDown = false;
        private bool m_readOnly = false;
        private ButtonState m_oldState;



        [DefaultValue(false)]
        public bool Checkable
        {
            get { return m_checkable; }
            set
            {
                m_checkable = value;
                // Turning Checkable off clears Checked, but the Checked setter then takes its
                // non-checkable branch, which stores false with no UpdateImage or Invalidate call.
                if (!m_checkable)
                    this.Checked = false;
            }
        }

        [DefaultValue(false)]
        public virtual bool Checked
        {
            get { return m_buttonChecked; }
            set
            {
                // On a button that is not checkable every assignment leaves Checked false, so
                // Checkable must be set before Checked.
                if (Checkable == true)
                {
                    if (m_buttonChecked != value)
                    {
                        m_buttonChecked = value;

                        UpdateImage();
                        this.Invalidate();
                    }

                }
                else
                {
                    m_buttonChecked = false;
                }
            }
        }

        protected ButtonState State
        {
            // The order sets priority: disabled or read-only wins over pressed, and pressed wins
            // over hover. For example, a read-only button under a held mouse still reports
            // Disabled.
            get
            {
                if (Enabled == false || m_readOnly)
                    return ButtonState.Disabled;

                // m_mouseOver is only true while the left button is held and the pointer is
                // inside, so it marks the pressed look.
                if (m_mouseOver == true)
                    return ButtonState.Pressed;

                if (m_mouseHover == true)
                    return ButtonState.Hover;

                return ButtonState.Normal;
            }
        }

        public bool Readonly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                m_readOnly = value;
                UpdateState();
                UpdateImage();

                this.Invalidate();

                // The hand cursor shows the button can be clicked, so a read-only button gets the
                // default arrow.
                this.Cursor = value ? Cursors.Default : HdpiCursor.SystemHandCursor;
            }
        }


        public void SetImage(System.Drawing.Image source, int targetH = -1)
        {

            if (source != null)
            {
                // Only a request larger than the source takes this branch, and the image is
                // redrawn at a height of 54 pixels with width from the aspect ratio. For example,
                // a 100x40 source with targetH 60 gives factor 2.5 and becomes ceil(54 × 2.5) =
                // 135 by 54.
                if (targetH != -1 && targetH > source.Height)
                {
                    double factor = (double)source.Width / (double)source.Height;
                    double cH = 54.0f;
                    int cW = (int)System.Math.Ceiling(cH * factor);
                    if (cH == 0 || cW == 0)
                    {
                        return;
                    }
                    Bitmap resizedOrig = new Bitmap(cW, (int)cH);
                    resizedOrig.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(resizedOrig))
                    {
                        // SourceCopy overwrites destination pixels, so transparent parts of the
                        // source stay transparent instead of blending with the new bitmap.
                        g.CompositingMode = CompositingMode.SourceCopy;
                        g.CompositingQuality = CompositingQuality.Default;
                        g.InterpolationMode = InterpolationMode.Default;
                        g.SmoothingMode = SmoothingMode.Default;
                        g.PixelOffsetMode = PixelOffsetMode.Default;

                        g.DrawImage(source, new Rectangle(0, 0, cW, (int)cH), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel);

                    }
                    m_images.SetRawImageSet(resizedOrig, this.BackColor);
                }
                else
                {
                    // A clone is handed over so the strip does not share the caller's image
                    // object.
                    m_images.SetRawImageSet((Image)source.Clone(), this.BackColor);
                }  
            }
        }

        /// <summary>
        /// The strip of state images, as SetImage takes it.
        /// </summary>
        public Image ImageSet
        {
            get { return m_images.RawImageSet; }
            set { SetImage(value); }
        }

        //
        // Button Properties
        //

        public DialogResult DialogResult { get; set; }

        //
        // Methods
        //
        public ImageButton()
        {
            // Prevent click thru on forms
            SetStyle(ControlStyles.StandardDoubleClick, false);
            // With standard click handling off, the framework raises no Click on its own.
            // OnMouseUp calls OnClick, so a click only counts when press and release both land on
            // the button.
            SetStyle(ControlStyles.StandardClick, false);

            Cursor = HdpiCursor.SystemHandCursor;

            EnabledChanged += ImageButton_EnabledChanged;

        }

        private void ImageButton_EnabledChanged(object sender, EventArgs e)
        {
            UpdateState();
            UpdateImage();
            this.Invalidate();
        }

        private void UpdateState()
        {
            m_oldState = State;
            UpdateImage();
        }

        protected void UpdateImage()
        {
            // Example: pressed (2) and checked gives index 6.
            int imageIndex = (int)State;
            if (Checked == true)
                imageIndex += 4;

            ImageIndex = imageIndex;
        }

        //
        // Overrides to capture mouse movements so we can show visual
        // representation of mouse actions
        //

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (m_readOnly)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                // Remembered so OnClick sets Checked to the opposite of the value seen at press
                // time.
                m_checkStateOnMouseDown = this.Checked;

                m_mouseDown = true;
                m_mouseOver = true;
                UpdateState();
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if (m_readOnly)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                // m_mouseOver is false if the pointer was dragged off before release, which
                // cancels the click.
                if (m_mouseDown == true && m_mouseOver == true)
                    OnClick(EventArgs.Empty);

                m_mouseDown = false;
                m_mouseOver = false;

                UpdateState();
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (m_mouseDown == true)
            {
                bool oldState = m_mouseOver;
                // With a Region set, hit-testing follows the control's shape instead of its
                // bounding rectangle.
                if (this.Region == null)
                    m_mouseOver = this.ClientRectangle.Contains(e.X, e.Y);
                else
                    m_mouseOver = this.Region.IsVisible(e.X, e.Y);

                // Redraws only when the pointer crosses the button's edge, not on every move.
                if (m_mouseOver != oldState)
                    UpdateState();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            m_mouseHover = true;

            base.OnMouseEnter(e);

            UpdateState();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            m_mouseHover = false;

            base.OnMouseLeave(e);

            UpdateState();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            UpdateState();
        }

        protected override void OnClick(EventArgs e)
        {
            if (m_readOnly)
            {
                return;
            }

            if (Checkable == true)
                Checked = !m_checkStateOnMouseDown;

            base.OnClick(e);
        }

        public void NotifyDefault(bool value)
        {

        }

        public void PerformClick()
        {

        }
    }
}
