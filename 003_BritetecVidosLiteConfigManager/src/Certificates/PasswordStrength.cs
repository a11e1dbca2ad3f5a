/*
 * Draws a horizontal bar whose length shows a value from 0 to 100, filled with a gradient that
 * runs from red through yellow to green across the whole control width. Setting Strength stores
 * the value and invalidates the control, so OnPaint redraws with the new fill width. The getter
 * caps the value at 100, and OnPaint treats zero or below as an empty bar. The constructor
 * switches on user painting, double buffering and redraw on resize.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class PasswordStrength : UserControl
    {
        /// <summary>
        /// -1 means no value has been set; the getter returns it unchanged, and OnPaint draws
        /// nothing for it.
        /// </summary>
        private int m_strength = -1;
        public int Strength
        {
            get
            {
                // Only the upper bound is clamped; negative values are returned exactly as stored.
                if (m_strength > max)
                {
                    return max;
                }
                else
                {
                    return m_strength;
                }
            }
            set
            {
                m_strength = value;
                Invalidate();
            }
        }

        private const int max = 100;

        public PasswordStrength()
        {
            InitializeComponent();

            SetStyle(ControlStyles.UserPaint, true);

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            SetStyle(ControlStyles.DoubleBuffer, true);

            // A resize repaints the whole control, so the fill width follows the new Width.
            SetStyle(ControlStyles.ResizeRedraw, true);

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The gradient spans the full control rather than just the filled part, so each x
            // position keeps the same colour whatever Strength is.
            using (LinearGradientBrush br = new LinearGradientBrush(new Rectangle(0, 0, this.Width, this.Height), Color.Transparent, Color.Transparent, 0, true))
            {
                ColorBlend cb = new ColorBlend();

                List<Color> cl = new List<Color>();
                cl.Add(Color.Red);
                cl.Add(Color.Yellow);
                cl.Add(Color.Green);
                List<float> fl = new List<float>();
                // Positions 0, 0.5 and 1 put red at the left edge, yellow at the middle and green
                // at the right edge.
                fl.Add(0);
                fl.Add(0.5f);
                fl.Add(1);

                cb.Colors = cl.ToArray();
                cb.Positions = fl.ToArray();

                float prozent = 0;
                if (Strength > 0)
                {
                    // Example: Strength 40 gives 0.4, so a 200 pixel control is filled 80 pixels
                    // wide, ending between red and yellow.
                    prozent = Strength / 100f;
                }
                br.InterpolationColors = cb;
                // Width is taken from the control, so a partial repaint draws the clipped part
                // of the same bar.
                e.Graphics.FillRectangle(br, new Rectangle(0, 0, (int)(this.Width * prozent), this.Height));
            }
        }

        #region Designer code
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion
    }
}
