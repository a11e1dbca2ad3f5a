/*
 * Lays out one column of group boxes for a dynamic tab page. DynTabPageColumn stacks its children
 * top-down in a single column that does not wrap. It keeps a 1px transparent panel first among its
 * children, and that panel's width follows the column. It raises updateWidth or updateHeight when
 * a child tagged with a FormsDynGroupBox grows past the column's edges. ColumnDescriptor turns
 * width strings such as "25%" or "120px" into a ColumnWidth, which the column then adopts, and
 * Parse reads the same strings into a WinForms SizeType and a float.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public class DynTabPageColumn : FlowLayoutPanel
    {
        /// <summary>
        /// Added before ControlAdded is hooked, so it never gets the SizeChanged handler. It has no
        /// Tag, so its size never raises the events, and FirstGroupName passes over it.
        /// </summary>
        private Panel m_oneColumnForcer = new Panel();
        /// <summary>
        /// The ColumnDescriptor constructor replaces this with the descriptor's own instance, so
        /// the column and the descriptor then share one ColumnWidth object.
        /// </summary>
        private ColumnWidth m_columnWidth = new ColumnWidth();

        /// <summary>
        /// Raised with the child's FormsDynGroupBox tag when that child sticks out sideways; the
        /// test is in target_SizeChanged.
        /// </summary>
        public event Action<FormsDynGroupBox> updateWidth;
        public event Action<DynTabPageColumn> updateHeight;
        Random random = new Random();
        /// <summary>
        /// The descriptor's column position, or -1 when none is given; it sets the left margin and
        /// the FirstGroupName fallback.
        /// </summary>
        internal int m_index;

        public ColumnWidth WidthMode
        {
            get { return m_columnWidth; }
            set
            {
                // An equal mode and value keeps the current instance. A null value throws, because
                // its members are read before any check.
                if (m_columnWidth.Mode != value.Mode || m_columnWidth.Value != value.Value)
                {
                    m_columnWidth = value;
                }
            }
        }

        public string FirstGroupName
        {
            get
            {
                // Returns the CID of the first group-box control in Controls order; with only the
                // forcer present and index 2, the result is "Empty col 2".
                foreach (Control control in Controls)
                {
                    if (control is FormsDynGroupBoxControl)
                    {
                        return (control as FormsDynGroupBoxControl).DynGroupBox.Info.AbsoluteCID;
                    }
                }
                return "Empty col " + m_index;
            }
        }


        public DynTabPageColumn(ColumnDescriptor cd) : this(cd.Index)
        {
            WidthMode = cd.Width;
            // Needed after the setter, which keeps the old default object when the descriptor's
            // width is also Default with Value 0.
            m_columnWidth = cd.Width;

        }

        /// <summary>
        /// Column 0 and the -1 default get no left gap; every later column gets WinUtil.REM_0_75.
        /// </summary>
        public void SetMargin(int column)
        {
            Margin = new Padding(column > 0 ? WinUtil.REM_0_75 : 0, 0, 0, 0);// 0.75rem
        }


        public DynTabPageColumn(int index = -1)
        {
            Padding = new Padding(0, 0, 0, 0);
            SetMargin(index);

            m_oneColumnForcer.Padding = new Padding(0, 0, 0, 0);
            m_oneColumnForcer.Margin = new Padding(0, 0, 0, 0);
            m_index = index;
            m_oneColumnForcer.Height = 1;
            m_oneColumnForcer.BackColor = Color.Transparent;

            BackColor = Color.Transparent;
            // The preferred size then comes from the children, including the forcer, whose width
            // is set from the column's own width in Width, Size and OnSizeChanged.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;


            Controls.Add(m_oneColumnForcer);

            FlowDirection = FlowDirection.TopDown;
            WrapContents = false; // one column: Mono wraps a top-down flow at the height it has before growing

            ControlAdded += DynTabPageColumn_ControlAdded;
            ControlRemoved += DynTabPageColumn_ControlRemoved;
        }

        private void DynTabPageColumn_ControlRemoved(object sender, ControlEventArgs e)
        {
            var control = e.Control;

            if (control == null)
            {
                return;
            }
            // Unhooked on removal so a control moved elsewhere stops reporting into this column.
            control.SizeChanged -= target_SizeChanged;
        }

        private void DynTabPageColumn_ControlAdded(object sender, ControlEventArgs e)
        {
            var control = e.Control;

            if (control == null)
            {
                return;
            }
            // Removing first means a control added twice still runs target_SizeChanged only once
            // per resize.
            control.SizeChanged -= target_SizeChanged;
            control.SizeChanged += target_SizeChanged;
        }
        protected void target_SizeChanged(object sender, EventArgs e)
        {
            Control target = sender as Control;
            if (target == null)
            {
                return;
            }
            // Only children whose Tag holds a FormsDynGroupBox are checked.
            FormsDynGroupBox groupBox = target.Tag as FormsDynGroupBox;

            if (groupBox != null)
            {
                // && binds tighter than ||, so this reads (wider than the column and starting left
                // of 0) or (right edge past Width). Example: Width 300, child Left 0 and Width 320
                // give Right 320 > 300, so updateWidth is raised.
                if (target.Width > Width && target.Left < 0 || target.Right > Width)
                {
                    if (updateWidth != null)
                    {
                        updateWidth(target.Tag as FormsDynGroupBox);
                    }
                }
                // Example: with Height 400, a child at Top 350 with Height 80 has Bottom 430, so
                // updateHeight is raised.
                if (target.Bottom > Height)
                {
                    if (updateHeight != null)
                    {
                        updateHeight(this);
                    }
                }
            }
        }
        /// <summary>
        /// Hides Control.SuspendLayout, so the cascade to direct children happens only through a
        /// DynTabPageColumn reference. Each call must be paired with ResumeLayout.
        /// </summary>
        public void SuspendLayout()
        {
            base.SuspendLayout();
            foreach (Control control in Controls)
            {
                control.SuspendLayout();
            }
        }
        public void ResumeLayout()
        {
            base.ResumeLayout();
            foreach (Control control in Controls)
            {
                control.ResumeLayout();
            }
        }
        /// <summary>
        /// Hides Control.Width. The setter sizes every child, forcer included, before the panel
        /// itself; the panel's OnSizeChanged then trims the forcer to the inner width.
        /// </summary>
        public new int Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                foreach (Control control in Controls)
                {
                    control.Width = value;
                }
                base.Width = value;
            }
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            // Writes only on a real difference. With the zero padding set in the constructor, the
            // inner width equals Width.
            if (m_oneColumnForcer.Width != Width - (Padding.Left + Padding.Right))
            {
                m_oneColumnForcer.Width = Width - (Padding.Left + Padding.Right);
            }
            base.OnSizeChanged(e);
        }

        public new Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                // The forcer takes the full width first; base.Size then runs OnSizeChanged, which
                // subtracts the horizontal padding.
                m_oneColumnForcer.Width = value.Width;
                base.Size = value;
            }
        }
    }

    public class ColumnDescriptor
    {
        public int Index;
        public ColumnWidth Width = new ColumnWidth();
        public int Span=1;
        public int RowSpan = 1;
        public ColumnDescriptor(int index, string columnWidth = null)
        {
            Index = index;
            // A null string leaves Mode at Default and Value at 0.
            if (columnWidth != null)
            {
                string processedWidth = columnWidth;
                double divider = 1;
                double width=0;

                // Checked in order: "%" sets Relative and divides by 100, so "25%" gives 0.25;
                // "px" sets Fixed in pixels, so "120px" gives 120.
                if (columnWidth.EndsWith("%"))
                {
                    Width.Mode = ColumnWidth.WidthMode.Relative;
                    processedWidth = processedWidth.Substring(0, processedWidth.Length-1);
                    divider = 100;
                }
                else if (columnWidth.EndsWith("px"))
                {
                    Width.Mode = ColumnWidth.WidthMode.Fixed;
                    processedWidth = processedWidth.Substring(0, processedWidth.Length-2);
                }
                else if(WinUtil.TryGetSizeDouble(processedWidth, out width)) {
                    Width.Mode = ColumnWidth.WidthMode.Fixed;// assume we have rem
                    Width.Value = width;
                    return;
                }
                // Suffix-less strings that WinUtil rejects reach this line with Mode still
                // Default. A failed parse leaves Value at 0.
                if (double.TryParse(processedWidth, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out width))
                {
                    Width.Value = width/divider;
                }
            }
        }

        /// <summary>
        /// Unlike the constructor, this does not divide percentages: "25%" returns 25 with
        /// SizeType.Percent. A null string throws.
        /// </summary>
        public static float Parse(string width, out SizeType type)
        {
            type = SizeType.AutoSize;
            float parsedWidth = 0;

            if (width == null)
            {
                throw new ArgumentNullException();
            }
            if (width.EndsWith("%"))
            {
                type = SizeType.Percent;
                width = width.Substring(0, width.Length - 1);
            }
            else if (width.EndsWith("px"))
            {
                type = SizeType.Absolute;
                width = width.Substring(0, width.Length - 2);
            }
            else if(WinUtil.TryGetSizeFloat(width, out parsedWidth)) {
                type = SizeType.Absolute;
                return parsedWidth;
            }
            // Suffix-less strings that WinUtil rejects keep AutoSize. A failed TryParse sets
            // parsedWidth to 0, and that 0 is returned.
            float.TryParse(width, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out parsedWidth);
            return parsedWidth;
        }
    }

    /// <summary>
    /// Value holds a fraction for Relative (0.25 for "25%"), pixels for "px", and the WinUtil
    /// result otherwise.
    /// </summary>
    public class ColumnWidth
    {
        public enum WidthMode
        {
            Default,
            Fixed,
            Relative
        }
        public WidthMode Mode;
        public double Value;
    }
}
