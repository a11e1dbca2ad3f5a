/*
 * Draws a warning box: an optional warning icon at the top left, the message wrapped in the space
 * to its right, and a thin gray line along the top edge. An optional button, hidden until
 * SetupButton is called, sits at the right edge just below the wrapped text. The text height is
 * measured during painting whenever WarningText has changed, and the button is then moved through
 * the same handler that runs on resize.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
namespace Britetec.VidosLite.ConfigManager.Controls
    {
    public class WarningLabel : UserControl, IDisposable
        {
        #region control declare

        private string m_message;
        /// <summary>
        /// Static, so the icon is loaded by the first instance and shared by all later ones.
        /// </summary>
        private static Image m_warning;
        public Design.IxdalinStyle2018.Button Button;
        
        /// <summary>
        /// Height of the wrapped message as last measured in OnPaint; it sets where the button
        /// goes.
        /// </summary>
        private int m_textHeight = 0;
        #endregion
        #region control definition

        private void InitializeComponent()
            {
            this.Button = new Design.IxdalinStyle2018.Button();
            this.SuspendLayout();
            // 
            // m_button
            // 
            this.Button.Location = new System.Drawing.Point(260, 59);
            this.Button.Name = "m_button";
            this.Button.Size = new System.Drawing.Size(89, 23);
            this.Button.TabIndex = 0;
            this.Button.Text = "Resolve";
            this.Button.UseVisualStyleBackColor = true;
            // 
            // WarningLabel
            // 
            this.Controls.Add(this.Button);
            this.Name = "WarningLabel";
            this.Size = new System.Drawing.Size(379, 97);
            this.ResumeLayout(false);
            }

        #endregion

        #region public functions

        public string WarningText
            {
            get
                {
                return m_message;
                }
            set
                {
                m_message = value;
                // Makes the next paint measure the text again and move the button.
                m_textChanged = true;
                Invalidate();
                }
            }

        public bool ShowImage
            {
            get { return m_showImage; }
            set { m_showImage = value; Invalidate(); }
            }
        #endregion

        #region data

        private Point m_offset = new Point(10, 8);
        /// <summary>
        /// Starts true so that the first paint measures the text.
        /// </summary>
        private bool m_textChanged = true;
        private bool m_showImage = true;

        #endregion
        #region consturctors


        public WarningLabel()
            {
            InitializeComponent();
            if (m_warning == null)
                m_warning = IconManager.GetImage("warning_big");
            Button.Visible = false;

            SizeChanged += WarningLabel_SizeChanged;
            }

        #endregion

        /// <summary>
        /// Each call adds clickAction again, so calling it twice makes one click run the handler
        /// twice.
        /// </summary>
        public void SetupButton(EventHandler clickAction, string name)
            {
            Button.Visible = true;
            Button.Text = name;
            Button.Click += clickAction;
            }

        public void SetupButton(EventHandler clickAction)
            {
            Button.Visible = true;
            Button.Click += clickAction;
            }

        /// <summary>
        /// Only hides the button; any click handlers already added stay attached.
        /// </summary>
        public void RemoveButton()
            {
            Button.Visible = false;
            }

        private void WarningLabel_SizeChanged(object sender, EventArgs e)
            {
            // Right-aligned with a 10-pixel gap and placed 8 pixels plus the default control
            // margin below the text; at width 379 with an 89-pixel button, X is 280.
            Button.Location = new Point(this.Width - m_offset.X - Button.Width, m_textHeight + m_offset.Y + DefaultMargin.All);
            }
        #region drawing

        protected override void OnPaint(PaintEventArgs e)
            {
            Graphics g = e.Graphics;

            using (Font textFont = new Font("Arial", 8))
                {
                using (Brush brush = new SolidBrush(Color.Black))
                    {
                    using (Pen border = new Pen(Color.FromArgb(223, 223, 223), 1))
                        {
                        if (m_showImage)
                            g.DrawImage(m_warning, m_offset.X, m_offset.Y, m_warning.Width, m_warning.Height);

                        Rectangle textRect = new Rectangle();
                        // Space for the icon is kept even when ShowImage is false, so the text
                        // starts at the same place either way.
                        textRect.X = 2 * m_offset.X + m_warning.Width;
                        textRect.Y = m_offset.Y;
                        textRect.Height = Height - 2 * m_offset.Y;
                        textRect.Width = Width - textRect.Location.X - m_offset.Y;

                        g.DrawString(m_message, textFont, brush, textRect);

                        g.DrawLine(border, m_offset.Y, 0, Width - m_offset.X, 0);

                        // need to resize if text size changes and button re located only row text height chnaged
                        if (m_textChanged)

                            {
                            // Measures with the same font and wrapping width used for drawing,
                            // then moves the button to the new text height.
                            m_textHeight = (int)g.MeasureString(m_message, textFont, textRect.Width).Height;
                            m_textChanged = false;
                            WarningLabel_SizeChanged(this, e);
                            }
                        };
                    }
                }
            }
        #endregion


        /// <summary>
        /// Always returns null.
        /// </summary>
        public IDynControl DynControl => null;
    }


    }
#pragma warning restore 1591
