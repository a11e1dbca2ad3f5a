/*
 * Draws a single line of text inside a one-pixel gray border on an info-colored background, either
 * across the control or rotated to run upward, in black when enabled and light gray when disabled.
 * Setting Text also sets the tooltip to the same string and repaints at once; the tooltip shows
 * only after ToolTipActive is turned on.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    public class SLabel : UserControl
    {
        public enum TextAlignmentEn
        {
            Horizontal=0,
            Vertical=1
        }

        private ToolTip m_toolTip;
        private System.ComponentModel.Container components;
        
        /// <summary>
        /// Read only in OnPaint; changing it does not trigger a repaint, so a new value shows on
        /// the next paint.
        /// </summary>
        private TextAlignmentEn m_textAlignment = TextAlignmentEn.Horizontal;
        public SLabel.TextAlignmentEn TextAlignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        private string m_text = "";
        public override string Text
        {
            get { return m_text; }
            set 
            { 
                // The tooltip always mirrors the current text; Refresh repaints synchronously
                // rather than waiting for the next paint message.
                m_toolTip.SetToolTip(this, value);                              
                m_text = value;
                this.Refresh();
            }
        }

        public bool ToolTipActive
        {
            get { return m_toolTip.Active; }
            set { m_toolTip.Active = value; }
        }

        public SLabel()
        {
            InitializeComponent();

            // UserPaint with double buffering lets OnPaint draw everything without flicker, and
            // ResizeRedraw repaints the whole control on every resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.DoubleBuffer, true);
            m_toolTip = new ToolTip();
            // The tooltip starts inactive, so text set through Text shows as a tooltip only after
            // ToolTipActive is set to true.
            m_toolTip.Active = false;
            Font = new Font("Arial", 12.0f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
                      
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Name = "SLabel";
            this.Size = new System.Drawing.Size(150, 16);          
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            #region Text
            SolidBrush sb = null;
            if (Enabled)
                sb = new SolidBrush(Color.Black);
            else
                sb = new SolidBrush(Color.LightGray);
            StringFormat sf = new StringFormat();
            if (m_textAlignment == TextAlignmentEn.Horizontal)
            {
                // Centers the text line vertically using integer division; with Height 16 and a
                // font height of 14, offsetY = 8 - 7 = 1.
                int offsetY = Height / 2 - Font.Height / 2;
                using (Pen bp = new Pen(Color.Gray, 1))
                {
                    g.DrawRectangle(bp, 0, 0, Width - 1, Height);
                    g.DrawString(m_text, Font, sb, 4, offsetY, sf);
                }
            }
            else
            {
                using (Pen bp = new Pen(Color.Gray, 1))
                {
                    g.DrawRectangle(bp, 0, 0, Width, Height-1);
                    // The origin moves to 4 pixels above the bottom edge and, after the 270-degree
                    // rotation, the text runs upward from there; x centers the line horizontally,
                    // e.g. Width 16 and font height 14 give x = 1.
                    float ang = Height - 4;
                    float x = Width / 2 - Font.Height / 2;
                    g.TranslateTransform(x, ang);  //Translate the Graphics cordinate, drawing the value from 0,0                    
                    g.RotateTransform(270);
                    g.DrawString(m_text, Font, sb, 0, 0, sf); //rotate and draw the text
                }
            }
            sb.Dispose();
            #endregion            
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public IDynControl DynControl
        {
            get { return null; }
        }
    }
}
