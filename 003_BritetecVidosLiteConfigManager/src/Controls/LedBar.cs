/*
 * Shows a grid of coloured rectangles laid out as columns of rows. InitLEDs builds the grid, and
 * SetLED, SetLEDVisible, Clear and ClearVisibleLED change the stored colours and visibility.
 * OnPaint divides the control's size evenly among the cells with one-pixel gaps. None of these
 * setters repaints the control, so changes appear only at its next paint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class LedBar : UserControl
    {
        /// <summary>
        /// Indexed [column][row]; every column built by InitLEDs has the same number of rows.
        /// </summary>
        List<List<LedItem>> m_ledList = new List<List<LedItem>>();
        Color m_defaultColor = Color.Gray;
        private System.ComponentModel.IContainer components;

        public int LedCols
        {
            get { return m_ledList.Count; }
        }

        public int LedRows
        {
            // Taken from the first column, since all columns are built with equal length.
            get { return (m_ledList.Count > 0) ? m_ledList[0].Count : 0; }
        }

        /// <summary>
        /// Leaves the grid empty, so nothing is painted until InitLEDs is called.
        /// </summary>
        public LedBar(Color defaultColor)
        {
            InitializeComponent();
            m_defaultColor = defaultColor;
        }

        public LedBar(int cols, int rows, Color defaultColor)
        {
            InitializeComponent();
            m_defaultColor = defaultColor;
            InitLEDs(cols, rows);
        }

        public void InitLEDs(int cols, int rows)
        {
            // Replaces any previous grid, so earlier colours and visibility are lost.
            m_ledList.Clear();

            for (int i = 0; i < cols; i++)
            {
                List<LedItem> col = new List<LedItem>();

                for (int k = 0; k < rows; k++)
                {
                    LedItem led = new LedItem(m_defaultColor);
                    col.Add(led);
                }    
                m_ledList.Add(col);
            }
        }

        public void SetLED(int col, int row, Color color)
        {
            // An index past the grid is ignored without error.
            if (col >= m_ledList.Count) return;
            if (row >= m_ledList[0].Count) return;
 
			m_ledList[col][row].Color = color;
        }

        public void SetLEDVisible(int col, int row, bool visible)
        {
            if (col >= m_ledList.Count) return;
            if (row >= m_ledList[0].Count) return;

            m_ledList[col][row].Visible = visible;
        }


        public void Clear()
        {
            foreach (List<LedItem> col in m_ledList)
            {
                for (int k = 0; k < col.Count; k++)
                {
                    col[k].Color = m_defaultColor;
                    col[k].Visible = true;
                }
            }
        }

        /// <summary>
        /// Hidden LEDs keep their colour and stay hidden, unlike Clear, which also makes them all
        /// visible again.
        /// </summary>
        public void ClearVisibleLED()
        {
            foreach (List<LedItem> col in m_ledList)
            {
                for (int k = 0; k < col.Count; k++)
                {
                    if (col[k].Visible == true )
                    {
                        col[k].Color = m_defaultColor;
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_ledList.Count == 0) return;
            if (m_ledList[0].Count == 0) return;
            
            Graphics g = e.Graphics;
            int x = 0;
            int y = 0;

            // For example, a width of 31 with 2 columns gives 15, less 1 for the gap, so 14; the
            // columns start at x = 0 and x = 15.
            int width = this.Width / m_ledList.Count;
            if( m_ledList.Count > 1 ) 
                width--;

            int height = 0;
            int verticalSpace = m_ledList[0].Count-1;
            // For example, a height of 60 with 4 rows leaves 57 after the 3 gaps, so each cell is
            // 14 high at y = 0, 15, 30 and 45.
            height = (this.Height - verticalSpace) / m_ledList[0].Count;
            
           
            foreach(List<LedItem> col in m_ledList )
            {
        
                foreach(LedItem led in col )
                {
                    if (led.Visible)
                    {
                        using (SolidBrush fillBrush = new SolidBrush(led.Color) )
                            g.FillRectangle(fillBrush, x, y, width, height );
                    }
                    
                    // Hidden LEDs still advance the position, so they leave an empty slot and the
                    // others keep their places.
                    y += height+1;
                }
                x += width+1;
                y = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "LedBar";
            this.Size = new System.Drawing.Size(15, 60);
            this.ResumeLayout(false);

        }

        #endregion

        public class LedItem
        {
            public Color Color = Color.Gray;
            public bool Visible = true;

            public LedItem(Color color)
            {
                Color = color;
            }

        }
    }
}
