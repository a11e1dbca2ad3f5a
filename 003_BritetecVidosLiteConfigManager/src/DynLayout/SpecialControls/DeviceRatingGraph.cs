/*
 * Draws a horizontal bar chart of rated items, one labelled row per entry, and shows each row's
 * info text as a tooltip when the mouse hovers it. SetItems stores the values, info texts and key
 * order, then repaints and resizes the control to fit the rows. OnPaint and GetRowIndex place row
 * i at the same vertical band, rowHeight*i + marginTop*(i+1), so hit-testing matches the drawing.
 * Bar colours come from the network setting held in SeciuritySettings. MouseMove is subscribed
 * only while the mouse is inside the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class DeviceRatingGraph : UserControl
    {
        private Task m_waitingTask;
        private ToolTip m_toolTip = new ToolTip();
        private const float marginTop = 10;
        private const float rowHeight = 28;
        /// <summary>
        /// Index of the row whose tooltip was last set, or -1 when none is active, so the tooltip
        /// is only replaced when the pointer moves to another row.
        /// </summary>
        private int lastIndex = -1;
        /// <summary>
        /// Cancels the pending two-second reset of lastIndex when the pointer moves to a new row.
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();

        /// <summary>
        /// Row order for hit-testing, taken from the item dictionary's key order so it lines up
        /// with the painted rows.
        /// </summary>
        private List<string> m_keyList = new List<string>();
        private Dictionary<string, float> m_values = new Dictionary<string, float>();
        private Dictionary<string, string> m_info = new Dictionary<string, string>();

        public DeviceRatingGraph()
        {
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // MouseMove is attached on enter and detached on leave, so the control does not track
            // the pointer while it is outside.
            MouseEnter += DeviceRatingGraph_MouseEnter;
            MouseLeave += DeviceRatingGraph_MouseLeave;

            Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
        }

        private void DeviceRatingGraph_MouseLeave(object sender, EventArgs e)
        {
            MouseMove -= DeviceRatingGraph_MouseMove;
            m_toolTip.RemoveAll();
        }

        /// <summary>
        /// Walks the rows top to bottom, adding the gap and then the row height each time. With
        /// marginTop 10 and rowHeight 28, row 0 spans y 10 to 38 and row 1 spans 48 to 76, so y 40
        /// falls in a gap and returns -1.
        /// </summary>
        private int GetRowIndex(int yPos)
        {
            float accumulatedHeight = 0;
            for (int i = 0; i < m_keyList.Count; i++)
            {
                accumulatedHeight += marginTop;

                if (yPos >= (int) accumulatedHeight && yPos <= accumulatedHeight + rowHeight)
                {
                    return i;
                }

                accumulatedHeight += rowHeight;
            }

            return -1;
        }

        private void DeviceRatingGraph_MouseMove(object sender, MouseEventArgs e)
        {
            int index = GetRowIndex(e.Y);

            if (m_info == null)
            {
                return;
            }

            if (index == -1 || index >= m_keyList.Count)
            {
                lastIndex = -1;
                return;
            }
            // On entering a new row, cancels the previous timer, sets the tooltip and starts a
            // two-second delay that clears lastIndex, so the same row can set its tooltip again
            // later.
            if (lastIndex != index)
            {
                m_cts.Cancel();
                m_cts = new CancellationTokenSource();
                var token = m_cts.Token;
                m_toolTip.SetToolTip(this, GetInfo(index));
                lastIndex = index;
                m_waitingTask = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(2), token);
                        lastIndex = -1;
                    }
                    catch { }
                }, token);
            }
        }

        /// <summary>
        /// A key with no entry in m_info gives null, because TryGetValue overwrites the out value
        /// with the default.
        /// </summary>
        private string GetInfo(int index)
        {
            string result = string.Empty;
            m_info.TryGetValue(m_keyList[index], out result);
            return result;
        }

        private void DeviceRatingGraph_MouseEnter(object sender, EventArgs e)
        {
            // Removing first keeps the handler from being attached twice if MouseEnter fires
            // repeatedly.
            MouseMove -= DeviceRatingGraph_MouseMove;
            MouseMove += DeviceRatingGraph_MouseMove;
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size proposal = base.GetPreferredSize(proposedSize);

            // Height is all rows plus a gap above each row and one below the last, plus room for
            // the percentage labels under the grid. For 3 items this is 84 + 40 + 2 + Font.Height.
            var height = (rowHeight * m_values.Count) + (marginTop * (m_values.Count + 1)) + 2 + Font.Height;
            return new Size(proposal.Width, (int)height);
        }

        /// <summary>
        /// A null items argument clears the graph and also replaces info with an empty dictionary.
        /// </summary>
        public void SetItems(Dictionary<string, float> items, Dictionary<string, string> info)
        {
            if (items == null)
            {
                items = new Dictionary<string, float>();
                info = new Dictionary<string, string>();
            }

            m_keyList = items.Keys.ToList();
            m_values = items;
            m_info = info;

            Invalidate();

            // Only the height changes. Setting Size is still limited by the minimum and maximum
            // sizes set in InitializeComponent.
            Size = GetPreferredSize(Size);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Dictionary<string, float> localCopy = m_values;

            if (m_values.Count == 0)
            {
                return;
            }

            using (var blackBrush = new SolidBrush(Color.Black))
            using (var labelBrush = new SolidBrush(Design.IxdalinColors.IxdalinGray25))
            using (var backGroundBackPen = new Pen(Design.IxdalinColors.IxdalinGray25))
            using (var labelsFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular))
            using (var boldFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold))
            {
                // Labels are right-aligned against the widest name, and the bars start 8 pixels to
                // the right of it.
                float maxLabelWidth = localCopy.Keys.Select(name => (float)e.Graphics.MeasureString(name, labelsFont).Width).Max();
                float left = maxLabelWidth + 8;
                var nameList = localCopy.Keys.ToList();

                for (int i = 0; i < localCopy.Count; i++)
                {
                    var textSize = e.Graphics.MeasureString(nameList[i], labelsFont);
                    float nameX = maxLabelWidth - textSize.Width;
                    float nameY = rowHeight * i + marginTop * (i + 1);
                    nameY += (rowHeight - textSize.Height) /2;

                    e.Graphics.DrawString(nameList[i], boldFont, blackBrush, nameX, nameY);
                }

                int rowCount = localCopy.Count;
                float height = rowHeight * rowCount + marginTop * (rowCount + 1);

                // Bar area width, keeping a 10 pixel margin on the right. With Width 400 and a
                // widest label of 60, left is 68 and maxWidth is 322, so a value of 0.5 draws a
                // bar 161 wide.
                float maxWidth = Width - 10 - left;

                // Draws vertical grid lines at steps of 0.2 across the bar area, each labelled
                // with its percentage centred just below the last row.
                for (float perc = 0; perc <= 1.0f; perc += 0.2f)
                {
                    float posX = left + maxWidth * perc;
                    e.Graphics.DrawLine(backGroundBackPen, posX, 0, posX, height);
                    string value = ((int)(perc * 100)).ToString();
                    var textSize = e.Graphics.MeasureString(value, labelsFont);
                    e.Graphics.DrawString(value, labelsFont, labelBrush, posX - (textSize.Width /2), height + 2);
                }

                //Draw the values
                int i2 = 0;
                foreach (float item in localCopy.Values)
                {
                    // A negative value leaves its row empty but still advances the row counter, so
                    // later bars stay aligned with their labels.
                    if (item < 0)
                    {
                        i2++;
                        continue;
                    }

                    float posY = rowHeight * i2 + marginTop * (i2 + 1);

                    using (var brush = new SolidBrush(GetColor(item)))
                    {
                        e.Graphics.FillRectangle(brush, left, posY, maxWidth * item, rowHeight);
                    }
                    i2++;
                }
            }
            
            base.OnPaint(e);
        }

        /// <summary>
        /// Bars are grey unless the network type is Internet. Otherwise the colour steps down by
        /// tenths: 0.85 is Yellow, 0.65 is OrangeRed, and anything below 0.6 is Red.
        /// </summary>
        private Color GetColor(float value)
        {
            if (SeciuritySettings.Network != SeciuritySettings.NetworkType.Internet)
            {
                return Design.IxdalinColors.IxdalinGray25;
            }

            if (value >= 1)
            {
                return Color.Green;
            }
            else if (value >= 0.9f)
            {
                return Color.GreenYellow;
            }
            else if (value >= 0.8f)
            {
                return Color.Yellow;
            }
            else if (value >= 0.7f)
            {
                return Color.Orange;
            }
            else if (value >= 0.6f)
            {
                return Color.OrangeRed;
            }
            else
            {
                return Color.Red;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The tooltip is created in a field initializer rather than added to components, so it
            // is disposed here separately.
            m_toolTip?.Dispose();
            base.Dispose(disposing);
        }

        private IContainer components;

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // DeviceRatingGraph
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            MaximumSize = new Size(400, 600);
            MinimumSize = new Size(400, 50);
            Name = "DeviceRatingGraph";
            Size = new Size(400, 50);
            ResumeLayout(false);
        }
    }
}
