namespace Britetec.VidosLite.ConfigManager.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Utility;

    /// <summary>
    /// Summary description for ValueHistory.
    /// </summary>
    public class ValueHistory : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Raised once when the mouse is released, with the final threshold.
        /// </summary>
        public delegate void ThresholdValueChangedEndEvent(int val);
        /// <summary>
        /// Raised during dragging on every threshold update, but only while the threshold is shown.
        /// </summary>
        public delegate void ThresholdValueChangedEvent(int val);

        // The threshold value changed
        public event ThresholdValueChangedEvent thresholdValueChanged;

        // The threshold value change ended
        public event ThresholdValueChangedEndEvent thresholdValueChangedEnd;

        private int m_valMin;
        private int m_valMax;
        private int m_curValue;
        private int m_curArrayIndex = -1;
        private int m_thresholdValue;
        private bool m_showThresholdValue;
        /// <summary>
        /// Ring buffer with one slot per pixel column. Slots holding -1 have never been written.
        /// </summary>
        private int[] m_valueArray;
        private Rect m_visibleAreaRect;
        private float m_scaleY;
        private bool m_mousePressed;

        /// <summary>
        /// Controlls
        /// </summary>
        /// 
        private System.ComponentModel.Container components = null;

        // Fluid getters and setters
        #region GetMethods

        public int ValMin
        {
            get { return m_valMin; }
            // Rescales immediately. The control does not repaint until the next Refresh.
            set { m_valMin = value; CalcValues(); }
        }

        public int ValMax
        {
            get { return m_valMax; }
            set { m_valMax = value; CalcValues(); }
        }

        public int ThresholdValue
        {
            get { return m_thresholdValue; }
            set { m_thresholdValue = value; Refresh(); }
        }

        public bool ShowThresholdValue
        {
            get { return m_showThresholdValue; }
            // Setting this does not repaint. It also gates both threshold events.
            set { m_showThresholdValue = value; }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
		public ValueHistory()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Uses the designer width, and OnResize rebuilds the buffer for the real width.
            InitValueArray();

            m_visibleAreaRect = new Rect(0, 0, Width, Height);

            CalcValues();

            MouseUp += OnMouseUp;
            MouseMove += OnMouseMove;
            MouseDown += OnMouseDown;
            Resize += OnResize;
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.Color.Black;
            this.Name = "ValueHistory";
            this.Size = new System.Drawing.Size(160, 128);
        }
        #endregion

        /// <summary>
        /// Calc the scaling, etc. if something changes
        /// </summary>
        private void CalcValues()
        {
            // Pixels per value unit over the span |min|+|max|. For example, a height of 128 with a
            // range of 0..100 gives 1.28. A span of 0 makes the result infinite.
            m_scaleY = (float)(((float)m_visibleAreaRect.Height / (Math.Abs(m_valMin) + Math.Abs(m_valMax))));
        }

        /// <summary>
        /// Clear the values
        /// </summary>
        public void ClearWidget()
        {
            m_curValue = 0;
            // Resets to 0, not -1, so the next value is written at slot 1.
            m_curArrayIndex = 0;
            InitValueArray();
            Refresh();
        }

        /// <summary>
        /// Setup the array which holds all the values for the graph
        /// </summary>
        public void InitValueArray()
        {
            // The history is discarded whenever the width changes.
            m_valueArray = new int[this.Width];
            for (int i = 0; i < m_valueArray.Length; i++)
            {
                m_valueArray[i] = -1;
            }
        }

        /// <summary>
        /// Set the current value for the widget
        /// </summary>
        /// <param name="val">The value to set the history widget to</param>
        public void SetCurValue(int val)
        {
            if (val < this.m_valMin)
            {
                this.m_curValue = this.m_valMin;
            }
            else if (val > this.m_valMax)
            {
                this.m_curValue = this.m_valMax;
            }
            else
            {
                this.m_curValue = val;
            }
            // Advances before writing, so m_curArrayIndex always points at the newest sample. It
            // wraps at the buffer length or the visible width, whichever is smaller.
            m_curArrayIndex++;
            if (m_curArrayIndex >= m_valueArray.Length || m_curArrayIndex >= m_visibleAreaRect.Width)
            {
                m_curArrayIndex = 0;
            }
            // Set value in all
            m_valueArray[m_curArrayIndex] = this.m_curValue;
            this.Refresh();
        }

        private void SetMouseThresholdValue(System.Windows.Forms.MouseEventArgs e)
        {
            // Inverse of m_scaleY. For example, a height of 128 with a range of 0..100 makes a
            // click 64 pixels above the bottom a threshold of 50.
            float aScale = (float)(((float)(Math.Abs(m_valMin) + Math.Abs(m_valMax)) / (float)m_visibleAreaRect.Height));
            m_thresholdValue = (int)(aScale * (m_visibleAreaRect.Bottom - e.Y));
            if (m_thresholdValue < m_valMin)
            {
                m_thresholdValue = m_valMin;
            }
            else if (m_thresholdValue > m_valMax)
            {
                m_thresholdValue = m_valMax;
            }
            // Signal that the threshold value changed
            if (m_showThresholdValue == true && thresholdValueChanged != null)
            {
                thresholdValueChanged(m_thresholdValue);
            }
        }

        /// <summary>
        /// Paint the historic values
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Walks back from the newest sample while x moves left from the right edge, so the
            // newest value is drawn at the right.
            int startIndex = m_curArrayIndex;
            // Despite its name, this holds the previous x. The first segment starts at (Right, 0),
            // the top-right corner.
            int pastY = this.m_visibleAreaRect.Right;
            int curPastY = 0;
            int curX = this.m_visibleAreaRect.Right;
            int curY = 0;
            // The threshold is measured from the Height, while samples are measured from the
            // Bottom. The two agree because the rect starts at 0.
            int tY = this.m_visibleAreaRect.Height - (int)(m_thresholdValue * m_scaleY);
            Pen penA = new Pen(Color.LightGreen, 1);
            Pen penB = new Pen(Color.Red, 1);
            Pen penC = new Pen(Color.Yellow, 1);
            for (int i = 0; i < m_valueArray.Length; i++)
            {
                if (startIndex < 0) break;
                // Unwritten slots (-1) map just below the bottom and are clamped to the last row.
                curY = this.m_visibleAreaRect.Bottom - (int)(m_valueArray[startIndex] * m_scaleY);
                if (curY + 1 > this.m_visibleAreaRect.Bottom)
                {
                    curY = this.m_visibleAreaRect.Bottom - 1;
                }
                if (curY < 0)
                {
                    curY = 0;
                }
                else if (i >= m_valueArray.Length)
                {
                    break;
                }
                if (m_showThresholdValue)
                {
                    // Segments above the threshold (smaller y) are red, segments below are green,
                    // and a crossing segment is split at the threshold y.
                    if (curPastY < tY && curY < tY)
                    {
                        g.DrawLine(penB, pastY, curPastY, curX, curY);
                    }
                    else if (curPastY > tY && curY > tY)
                    {
                        g.DrawLine(penA, pastY, curPastY, curX, curY);
                    }
                    else if (curPastY >= tY && curY <= tY)
                    {
                        g.DrawLine(penA, pastY, curPastY, curX, tY);
                        g.DrawLine(penB, pastY, tY, curX, curY);
                    }
                    else if (curPastY <= tY && curY >= tY)
                    {
                        g.DrawLine(penB, pastY, curPastY, curX, tY);
                        g.DrawLine(penA, pastY, tY, curX, curY);
                    }
                }
                else
                {
                    g.DrawLine(penA, pastY, curPastY, curX, curY);
                }
                pastY = curX;
                curPastY = curY;
                startIndex--;
                curX--;
                if (startIndex < 0)
                {
                    startIndex = m_valueArray.Length - 1;
                }
                // break if we have drawn the last value in history
                if (startIndex == m_curArrayIndex) break;
            }
            // Draw the threshold line
            if (m_showThresholdValue)
            {
                g.DrawLine(penC, this.m_visibleAreaRect.Left, tY, this.m_visibleAreaRect.Right, tY);
            }
            penA.Dispose();
            penB.Dispose();
            penC.Dispose();
        }

        /// <summary>
        /// Mouse down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseDown(object sender,MouseEventArgs e)
        {
            this.m_mousePressed = true;
        }

        /// <summary>
        /// Mouse up - set threshold value if enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseUp(object sender,MouseEventArgs e)
        {
            m_mousePressed = false;

            // Calculate the threshold value
            SetMouseThresholdValue(e);
            // Signal that the threshold value changed end
            if( m_showThresholdValue && thresholdValueChangedEnd != null )
            {
                thresholdValueChangedEnd( m_thresholdValue );
            }
            this.Refresh();
        }

        /// <summary>
        /// Mouse move - set threshold value if enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseMove(object sender,MouseEventArgs e)
        {
            // Right-button drags are ignored, but a right-button release still sets the threshold
            // in OnMouseUp.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                return;
            }
            // Only process when the mouse was been pressed
            if (this.m_mousePressed == false) return;
            // Calculate the threshold value
            SetMouseThresholdValue(e);
            if (m_showThresholdValue)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Resize the value history widget
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnResize(object sender,EventArgs e)
        {
            // Also fires after the control is set up, so the rect follows the control size. The
            // Height is not compared, so a height-only change keeps the history.
            m_visibleAreaRect.Left   = 0;
            m_visibleAreaRect.Top    = 0;
            m_visibleAreaRect.Right  = this.Width;
            m_visibleAreaRect.Bottom = this.Height;
            if (m_valueArray.Length != m_visibleAreaRect.Width)
            {
                InitValueArray();
                m_curArrayIndex = -1;
            }
            CalcValues();
        }
	}
}
