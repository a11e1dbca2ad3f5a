/*
 * Lays out dynamic controls in a WinForms table that is configured by string key/value attributes.
 * SetAttribute stores counts, column widths, a fixed row height and header text. The first
 * AddControl, made while ColumnCount is still 0, runs Init, which builds the column and row styles
 * from those settings. When the owning DynTableLayoutPanel reports Header, Init puts header labels
 * in row 0, and AddControl moves every later control down one row. Rows and columns are hidden by
 * giving them a zero-size style, and column widths are saved in m_columnsWidthBackup so they can
 * be restored. GetPreferredSize and OnCellPaint read the same fixed row height and Header flag.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Custom type expands TableLayoutPanel to set attributes of the control
    /// </summary>
    public class DynTableLayoutPanelControl : TableLayoutPanel, ITableControl, ITable
    {
        #region Members

        /// <summary>
        /// A value of -1 means no fixed height, so new or shown rows are AutoSize. Any other value,
        /// set through the "rowHeight" attribute, makes them Absolute with this height and switches
        /// GetPreferredSize to its own summing.
        /// </summary>
        private int m_fixedRowHeight = -1;

        /// <summary>
        /// The DynTableLayoutPanel constructor assigns this back-reference. Painting, Init,
        /// AddRowStyle and HeaderVisible read its Header flag, so it has to be set before any of
        /// them run.
        /// </summary>
        internal DynTableLayoutPanel DynTableLayoutPanel;

        /// <summary>
        /// The ITable counts pass straight to the base properties, so setting them through the
        /// interface does not run Init or add row or column styles.
        /// </summary>
        int ITable.RowCount
        {
            get
            {
                return base.RowCount;
            }
            set
            {
                base.RowCount = value;
            }
        }

        int ITable.ColumnCount
        {
            get
            {
                return base.ColumnCount;
            }
            set
            {
                base.ColumnCount = value;
            }
        }

        /// <summary>
        /// These come from the "controlcols" and "controlrows" attributes and stay 0 until set.
        /// Init reads them, and "rowVisible" keys are checked against m_controlRows.
        /// </summary>
        int m_controlCols = 0;
        int m_controlRows = 0;

        /// <summary>
        /// This holds the raw "headtext" value. Init splits it with
        /// DynLayoutTools.GetCleanHeadText.
        /// </summary>
        string m_headerVM ;
        /// <summary>
        /// The key is the column index and the value is a width descriptor: "auto", a number
        /// followed by 'p' for a percentage, or a size string that WinUtil parses. SetColumnVisible
        /// writes "0" here for a hidden column.
        /// </summary>
        Dictionary<int, string> m_columnsWidth = new Dictionary<int, string>();
        /// <summary>
        /// This keeps the width a column had when it was first hidden, so that showing it again
        /// restores that width.
        /// </summary>
        Dictionary<int, string> m_columnsWidthBackup = new Dictionary<int, string>();
        /// <summary>
        /// This is the thickness of the header underline drawn in OnCellPaint. It is also
        /// subtracted from the header label height in Init.
        /// </summary>
        float LineHeight = WinUtil.LU(1.5f);
        #endregion

        #region Statics

        /// <summary>
        /// Splits a comma-separated list, skipping entries that Convert.ToInt32 rejects and
        /// negative values; duplicates are kept. For example, "0,x,-1,3" gives labelCols [0,3] and
        /// returns 2. Null or empty input returns 0 with an empty list.
        /// </summary>
        public static int GetColLabelsCount(string colLabels, out List<int> labelCols)
        {
            labelCols = new List<int>();
            if (!String.IsNullOrEmpty(colLabels))
            {
                var cols = colLabels.Split(',');
                foreach (var col in cols)
                {
                    int i = -1;
                    try
                    {
                        i = Convert.ToInt32(col);
                    }
                    catch
                    {
                        continue;
                    }
                    if (i >= 0)
                    {
                        labelCols.Add(i);
                    }
                }
            }
            return labelCols.Count;
        }

        #endregion

        #region Properties

        public string HeaderVM
        {
            get
            {
                return m_headerVM;
            }
        }

        #endregion

        #region Init
        /// <summary>
        /// The table starts at a fixed minimum size and then grows or shrinks to fit its content
        /// because of AutoSize with GrowAndShrink.
        /// </summary>
        public DynTableLayoutPanelControl()
        {
            // Init table size to "empty"
            MinimumSize = Size = new Size(200, WinUtil.REM_3_0);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TabStop = true;
        }
        #endregion

        #region Interface

        /// <summary>
        /// This property can only be set. When Header is true it shows or hides each control whose
        /// cell is in row 0, but it leaves the row style alone, so the header row keeps its height.
        /// </summary>
        public bool HeaderVisible
        {
            set
            {
                if (DynTableLayoutPanel.Header)
                {
                    foreach (var ctrl in Controls)
                    {
                        if (GetRow((Control)ctrl) == 0)
                        {
                            ((Control)ctrl).Visible = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hiding a column the first time saves its current width. The saved value comes from
        /// m_columnsWidth if present; otherwise it is "auto" for an AutoSize style or the
        /// whole-number width for an Absolute style, and a Percent style saves nothing. The backup
        /// is not removed when the column is shown, so every later hide keeps the first saved
        /// value. Example: column 2 at "120" is hidden as Absolute 0 and shown again as Absolute
        /// 120. The column index must already exist in ColumnStyles.
        /// </summary>
        public void SetColumnVisible(bool visible, int column)
        {
            if (column < 0)
            {
                return;
            }
            string width;
            if (!visible)
            {
                if (!m_columnsWidthBackup.ContainsKey(column))
                {
                    if (m_columnsWidth.TryGetValue(column, out width))
                    {
                        m_columnsWidthBackup.Add(column, width);
                    }
                    else
                    {
                        if (ColumnStyles[column].SizeType == SizeType.AutoSize)
                        {
                            m_columnsWidthBackup.Add(column, "auto");
                        }
                        if (ColumnStyles[column].SizeType == SizeType.Absolute)
                        {
                            m_columnsWidthBackup.Add(column, ((int)ColumnStyles[column].Width).ToString());
                        }
                    }
                }
                width = "0";
            }
            else
            {
                // A column that was never hidden, or whose width was never saved, comes back as
                // AutoSize.
                if (!m_columnsWidthBackup.TryGetValue(column, out width))
                {
                    width = "auto";
                }
            }
            SizeType type = SizeType.Absolute;
            float w = 100;
            if (width == "auto")
            {
                type = SizeType.AutoSize;
            }
            else
            {
                // Any saved value that float.TryParse rejects, such as a percentage descriptor,
                // gives an Absolute width of 100.
                if (!float.TryParse(width, out w))
                {
                    w = 100;
                }
            }
            m_columnsWidth[column] = width;
            ColumnStyles[column] = new ColumnStyle(type, w);
        }

        /// <summary>
        /// Missing row styles are first added through AddRowStyle, which also raises RowCount.
        /// Showing a row applies the current default style (AutoSize or the fixed height), not the
        /// style the row had before. This means a header row made visible this way loses its REM_4
        /// height.
        /// </summary>
        public void SetRowVisible(bool visible, int row)
        {
            if (row < 0)
            {
                return;
            }
            while (RowStyles.Count <= row)
            {
                AddRowStyle();
            }
            RowStyle st = RowStyles[row];
            if (visible)
            {
                st = (m_fixedRowHeight == -1) ?
                            new RowStyle(SizeType.AutoSize) :
                            new RowStyle(SizeType.Absolute, m_fixedRowHeight);
            }
            else
            {
                st = new RowStyle(SizeType.Absolute, 0);
            }
            RowStyles[row] = st;
        }

        #endregion

        #region Layout handling
        /// <summary>
        /// In each header-row cell this fills a band LineHeight thick whose bottom edge sits REM_1
        /// above the cell's bottom. The result is one underline across the whole header.
        /// </summary>
        protected override void OnCellPaint(TableLayoutCellPaintEventArgs e)
        {
            base.OnCellPaint(e);
            if (DynTableLayoutPanel.Header)
            {
                if (e.Row == 0)
                {
                    using (Brush b = new SolidBrush(IxdalinColors2.IxdalinLightGray))
                    {
                        e.Graphics.FillRectangle(
                            b,
                            new RectangleF(
                                e.CellBounds.Left,
                                (e.CellBounds.Bottom - (WinUtil.REM_1 + LineHeight)),
                                e.CellBounds.Width,
                                LineHeight));
                    }
                }
            }
        }

        /// <summary>
        /// GetPreferredSize uses this to get a row's height. For an AutoSize row it returns the
        /// tallest control whose starting row is this row, margins included, and it counts hidden
        /// controls too. For a Percent row it multiplies the current Height by the style's stored
        /// Height value. Indexes out of range give 0.
        /// </summary>
        float RowHeight(int row)
        {
            if (row < 0 || row >= RowStyles.Count)
            {
                return 0;
            }
            RowStyle rowStyle = RowStyles[row];
            switch (rowStyle.SizeType)
            {
                case SizeType.Absolute:
                    return rowStyle.Height;
                case SizeType.AutoSize:
                    float h = 0;
                    foreach (Control c in Controls)
                    {
                        if (GetRow(c) == row)
                        {
                            int t = c.Height;
                            t += c.Margin.Top + c.Margin.Bottom;
                            h = Math.Max(h, t);
                        }
                    }
                    return h;
                case SizeType.Percent:
                    return Height * rowStyle.Height;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// This works like RowHeight, but an AutoSize column counts only visible controls and adds
        /// left and right margins. This lets a hidden control shrink its column.
        /// </summary>
        float ColumnWidth(int column)
        {
            if (column < 0 || column >= ColumnStyles.Count)
            {
                return 0;
            }
            switch (ColumnStyles[column].SizeType)
            {
                case SizeType.Absolute:
                    return ColumnStyles[column].Width;
                case SizeType.AutoSize:
                    float h = 0;
                    foreach (Control c in Controls)
                    {
                        if ((GetColumn(c) == column) && (c.Visible))
                        {
                            h = Math.Max(h, (c.Width + c.Margin.Left + c.Margin.Right));
                        }
                    }
                    return h;
                case SizeType.Percent:
                    return Width * ColumnStyles[column].Width;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// With a fixed row height and a grid that is not empty, the size is the sum of RowHeight
        /// over all rows by the sum of ColumnWidth over all columns, with each column width
        /// truncated to int. An empty grid returns proposedSize unchanged. Without a fixed height
        /// the base calculation is used.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            Size size = proposedSize;
            if (m_fixedRowHeight != -1)
            {
                if ((RowCount != 0) && (ColumnCount != 0))
                {
                    float height = 0;
                    for (int iRow = 0; iRow < RowCount; iRow++)
                    {
                        height += RowHeight(iRow);
                    }
                    int width = 0;
                    for (int iCol = 0; iCol < ColumnCount; iCol++)
                    {
                        width += (int)(ColumnWidth(iCol));
                    }
                    size = new Size(width, (int)height);
                }
            }
            else
            {
                size = base.GetPreferredSize(proposedSize);
            }

            // When the table spans several columns of a parent table, it reports only one column's
            // share and raises MinimumSize.Width to the full width. For example, a width of 600
            // spanning 3 columns returns 200. An unanchored table that spans every parent column
            // keeps its full size.
            TableLayoutPanel p = Parent as TableLayoutPanel;
            if (p != null)
            {
                int colSpan = p.GetColumnSpan(this);
                if (colSpan != 1)
                {
                    if ((Anchor == AnchorStyles.None) && (colSpan == p.ColumnCount))
                    {
                        return size;
                    }
                    MinimumSize = new Size(size.Width, MinimumSize.Height);
                    size = new Size(size.Width / colSpan, size.Height);
                }
            }
            return size;
        }

        /// <summary>
        /// The table is invalidated only when the visibility actually changes.
        /// </summary>
        public void SetControlVisible(bool visible, IDynControl control)
        {
            if (control.Visible != visible)
            {
                control.Visible = visible;
                this.Invalidate();
            }
        }

        #endregion

        #region Private Layout

        /// <summary>
        /// Bad values are ignored without any error. "minwidth", "headtextbycol" and "rowVisible"
        /// act at once. Column and row counts, "columnswidth" and "headtext" only take effect when
        /// Init runs, so they have to be set before the first AddControl.
        /// </summary>
        public void SetAttribute(string key, string val)
        {
            int iRow;
            switch (key)
            {
                case "minwidth":
                    if (!int.TryParse(val, out iRow))
                    {
                        break;
                    }
                    MinimumSize = new Size(iRow, MinimumSize.Height);
                    break;
                // The format is "index=width" pairs separated by '|'. For example, "0=auto|3=120"
                // stores two entries. An entry without '=', with an empty side or with an index
                // that is not an integer is skipped, and a later entry for the same index replaces
                // the earlier one.
                case "columnswidth":
                    var cols = val.Split('|');
                    if (cols.Length == 0)
                    {
                        break;
                    }
                    foreach (var col in cols)
                    {
                        if (col.Contains('='))
                        {
                            var len = col.Split('=');
                            if (len.Length == 2)
                            {
                                if (!String.IsNullOrEmpty(len[0]))
                                {
                                    if (!String.IsNullOrEmpty(len[1]))
                                    {
                                        if (int.TryParse(len[0], out iRow))
                                        {
                                            m_columnsWidth[iRow] = len[1];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case "controlcols":
                    try
                    {
                        m_controlCols = Convert.ToInt32(val);
                    }
                    catch
                    { ;}
                    break;
                case "controlrows":
                    try
                    {
                        m_controlRows = Convert.ToInt32(val);
                    }
                    catch
                    { ;}
                    break;
                case "rowHeight":
                    // The bool result is not checked, so whatever value TryGetSize writes to its
                    // out parameter becomes m_fixedRowHeight.
                    WinUtil.TryGetSize(val, out m_fixedRowHeight);
                    break;
                case "headtext":
                    m_headerVM =  val;
                    break;
                // The expected value is "col=text", such as "2=Name". It sets the text of the
                // control at that column in row 0, so it only has an effect after Init has created
                // the header labels. If the cell is empty, the exception that follows is
                // swallowed. Text that contains '=' splits into more than two parts and is
                // ignored.
                case "headtextbycol":
                    if (val == null || val.Length == 0)
                    {
                        break;
                    }
                    var parms = val.Split("=".ToCharArray());
                    if (parms.Length != 2)
                    {
                        break;
                    }
                    int pos = 0;
                    if (!int.TryParse(parms[0], out pos))
                    {
                        break;
                    }
                    try
                    {
                        Control c = GetControlFromPosition(pos, 0);
                        c.Text = parms[1];
                        this.Invalidate();
                    }
                    catch{}
                    break;
                default:
                    // The row number is read after the 10-character "rowVisible" prefix, so the
                    // key "rowVisible3" with "false" hides row 3. The number must not exceed
                    // m_controlRows. It is a raw table row, so it does not get the header shift
                    // that AddControl applies.
                    if (key.StartsWith("rowVisible"))
                    {
                        iRow = -1;
                        bool visible = false;
                        if (int.TryParse(key.Substring(10), out iRow))
                        {
                            if (iRow <= m_controlRows)
                            {
                                if (bool.TryParse(val, out visible))
                                {
                                    SetRowVisible(visible, iRow);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Column- and Row-Helpers

        /// <summary>
        /// "auto" gives AutoSize with a width of 0. Any descriptor that contains 'p' is treated as
        /// a percentage of the current Width: the number before the first 'p' is parsed with the
        /// invariant culture and the result is returned as an Absolute width. For example, "25p"
        /// with Width 400 gives 100. The width is computed once, so it does not follow later
        /// resizing. Anything else goes to WinUtil.TryGetSizeFloat.
        /// </summary>
        private float ParseColumnWidth(string descr, out SizeType type)
        {
            float result = 0;
            type = SizeType.Absolute;
            if (descr == "auto")
            {
                type = SizeType.AutoSize;
                return result;
            }
            int i = descr.IndexOf('p');
            if (i != -1)
            {
                // percentage
                type = SizeType.Absolute;
                string s = descr.Substring(0, i);
                if (float.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out result))
                {
                    result = result / 100;
                    result *= Width;
                }
                return result;
            }
            WinUtil.TryGetSizeFloat(descr, out result);
            return result;
        }

        // recalculate the ColumnStyles
        private void SetColumnStyles()
        {
            // When ColumnStyles is empty, as it is after Init clears it, one style is added per
            // column: the parsed style for configured columns and AutoSize for the rest. When
            // styles already exist, only the Width of configured columns is updated and their
            // SizeType stays the same.
            bool blAdd = ColumnStyles.Count == 0;
            for (int iCol = 0; iCol < ColumnCount; iCol++)
            {
                string width;
                if (m_columnsWidth.TryGetValue(iCol, out width))
                {
                    SizeType type = SizeType.Absolute;
                    float w = ParseColumnWidth(width, out type);
                    if (blAdd)
                    {
                        ColumnStyles.Add(new ColumnStyle(type, w));
                    }
                    else
                    {
                        if (ColumnStyles[iCol].Width != w)
                        {
                            ColumnStyles[iCol].Width = w;
                        }
                    }
                }
                else
                {
                    if (blAdd)
                    {
                        ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    }
                }
            }
        }

        // Adds 1 row to the end of the table
        private void AddRowStyle()
        {
            // With Header set, the first row gets the fixed REM_4 height; every other row follows
            // m_fixedRowHeight. RowCount is synced to the number of styles after each row is
            // added.
            int cnt = RowStyles.Count;
            RowStyle rs = null;
            if (cnt == 0 && DynTableLayoutPanel.Header)
            {
                rs = new RowStyle(SizeType.Absolute, WinUtil.REM_4);
            }
            else if (m_fixedRowHeight == -1)
            {
                rs = new RowStyle(SizeType.AutoSize);
            }
            else
            {
                rs = new RowStyle(SizeType.Absolute, m_fixedRowHeight);
            }
            RowStyles.Add(rs);
            RowCount = RowStyles.Count;
        }

        #endregion

        #region Init the whole table

        /// <summary>
        /// Runs from AddControl while ColumnCount is 0. ColumnCount has to be set before
        /// SetColumnStyles because that method loops over ColumnCount. The `&lt;=` loop adds cnt+1
        /// row styles, so RowCount ends one above cnt. For example, controlrows 3 with a header
        /// gives cnt 4 and five rows.
        /// </summary>
        private void Init()
        {
            ColumnStyles.Clear();
            ColumnCount = m_controlCols;
            SetColumnStyles();
            int cnt = m_controlRows;
            string[] headText = null;
            if (DynTableLayoutPanel.Header)
            {
                headText = DynLayoutTools.GetCleanHeadText(m_headerVM);
                cnt = m_controlRows + 1;
            }
            //row could exist with height 0 if setting it to visible at runtime
            RowCount = cnt; 
            RowStyles.Clear();
            while (RowStyles.Count <= cnt)
            {
                AddRowStyle();
            }
            if (!DynTableLayoutPanel.Header)
            {
                return;
            }
            // An empty header entry leaves its column without a label but still moves on to the
            // next column.
            int col = 0;
            foreach (var header in headText)
            {
                if (header.Length <= 0)
                {
                    col++;
                    continue;
                }
                var label = new DynTableHeader();
                label.Info.TableLayoutPanel = DynTableLayoutPanel;
                label.DControl.Name = header;
                label.DControl.Text = header.Replace("\\n", Environment.NewLine);
                label.DControl.AutoSize = true;
                // Header entries beyond ColumnCount get no label.
                if (ColumnCount > col)
                {
                    var colStyle = ColumnStyles[col];
                    int maxW = label.DControl.MaximumSize.Width;
                    int maxH = (int)(WinUtil.REM_3_0 - LineHeight);
                    int h = WinUtil.REM_3_0;
                    // For Absolute columns the label's maximum width is the column width. Other
                    // columns keep the label's existing MaximumSize width.
                    if (colStyle.SizeType == SizeType.Absolute)
                    {
                        maxW = (int)ColumnStyles[col].Width;
                        h = (int)ColumnStyles[col].Width;
                    }
                    if (label.DControl.Text.Count(x => x == ' ') == 0)
                    {
                        var widthHeight = TextRenderer.MeasureText(label.DControl.Text, label.DControl.Font);
                        if ((widthHeight.Width + WinUtil.REM_1) > h)
                        {
                            h = widthHeight.Width + WinUtil.REM_1;
                        }
                    }
                    // The label height is REM_3_0 minus the underline thickness that OnCellPaint
                    // draws.
                    label.DControl.Height = maxH;
                    label.DControl.Width = maxW;
                    label.DControl.MaximumSize = new Size(maxW, maxH);
                    label.DControl.Padding = new Padding(WinUtil.REM_1, WinUtil.REM_0_5, 0, 0);
                    label.DControl.PerformLayout();
                    // Header labels go straight to row 0 through AddControlPriv, so they skip the
                    // row shift and margin handling in AddControl.
                    AddControlPriv(col, 0, label, 1, 1, AnchorStyles.Left | AnchorStyles.Top);
                }
                col++;
            }
        }

        #endregion

        #region Interface

        /// <summary>
        /// Adds a Control to the table
        /// </summary>
        /// <param name="col"></param>
        /// <param name="row"></param>
        /// <param name="iDynControl"></param>
        public void AddControl(int col, int row, IDynControl iDynControl, int columnSpan = 1, int rowSpan = 1)
        {
            // A wrapper with a null Control is ignored, and Init does not run in that case.
            if(iDynControl.Control == null)
            {
                return; 
            }

            // Init runs when the first control is added, so all configuration attributes have to
            // be set before this call.
            if (ColumnCount == 0)
            {
                Init();
            }
            var control = iDynControl.Control;
            // With a header, the caller's row 0 becomes table row 1.
            if (DynTableLayoutPanel.Header)
            {
                ++row; // never go into row 0; 
            }
            try
            {
                // Margin
                var margin = control.Margin;
                int top = margin.Top;
                int bottom = margin.Bottom;
                int left = WinUtil.REM_0_125;
                int right = WinUtil.REM_0_125;
                // Vertical margins of 3 or less become 0, and larger ones are kept. The control's
                // own horizontal margins are replaced by REM_0_125 unless the attributes below set
                // them.
                if (top <= 3)
                {
                    top = 0;
                }
                if (bottom <= 3)
                {
                    bottom = 0;
                }
                string sm;
                // Each value in the comma list is converted with WinUtil.GetSize. With four
                // values, the first gives left and the third gives right, and top and bottom are
                // ignored. With one value, it applies to both sides, and any other count changes
                // nothing. "margin-left" and "margin-right" are read after this and override it.
                if (iDynControl.Info.ConfigXmlNode.Attributes.TryGetValue("margin", out sm))
                {
                    var ma = Array.ConvertAll<string, int>(sm.Split(','), WinUtil.GetSize);
                    if (ma.Length == 4)
                    {
                        left = ma[0];
                        right = ma[2];
                    }
                    else if (ma.Length == 1)
                    {
                        left = ma[0];
                        right = ma[0];
                    }
                }
                string sml;
                if (iDynControl.Info.ConfigXmlNode.Attributes.TryGetValue("margin-left", out sml))
                {
                    int ml;
                    if (WinUtil.TryGetSize(sml, out ml))
                    {
                        left = ml;
                    }
                }
                string smr;
                if (iDynControl.Info.ConfigXmlNode.Attributes.TryGetValue("margin-right", out smr))
                {
                    int mr;
                    if (WinUtil.TryGetSize(smr, out mr))
                    {
                        right = mr;
                    }
                }
                control.Margin = new Padding(left, top, right, bottom);

                // Width
                float totalWidth = 0;
                float charWith;
                WinUtil.TryGetSizeFloat("1char", out charWith);
                string sWidth;
                int width;
                // An integer width above 100 is used as a size as given, so 150 gives 150. A value
                // of 100 or less is a character count converted through "<n>chars", so 20 is sized
                // as "20chars". Values that are not integers are ignored.
                if (iDynControl.Info.ConfigXmlNode.Attributes.TryGetValue("width", out sWidth))
                {
                    if (int.TryParse(sWidth, out width))
                    {
                        if (width > 100)
                        {
                            totalWidth = width;
                        }
                        else
                        {
                            float fTemp;
                            if (WinUtil.TryGetSizeFloat($"{width}chars", out fTemp))
                            {
                                totalWidth = fTemp;
                            }
                        }
                    }
                }
                // Without a usable width, the Absolute widths of the spanned columns configured in
                // m_columnsWidth are added up; columns that are not configured add nothing. An
                // "auto" column resets the total to 0 and stops the sum. Percentage columns count,
                // because ParseColumnWidth returns them as Absolute.
                if (totalWidth == 0)
                {
                    for (int iColTmp = col; iColTmp < (columnSpan+col); ++iColTmp)
                    {
                        string s;
                        if (m_columnsWidth.TryGetValue(iColTmp, out s))
                        {
                            SizeType type = SizeType.Absolute;
                            float w = ParseColumnWidth(s, out type);
                            if (type != SizeType.Absolute)
                            {
                                totalWidth = 0;
                                break;
                            }
                            totalWidth += w;
                        }
                    }
                }
                // The horizontal margins are subtracted and the rest is written back as a "width"
                // in characters. For example, a total of 220 with margins of 10 and 10 and a
                // character width of 8 gives 200 / 8 = "25".
                if (totalWidth > 0 && charWith > 0)
                {
                    totalWidth -= (control.Margin.Left + control.Margin.Right);
                    iDynControl.SetAttribute("width", ((int)(totalWidth / charWith)).ToString());
                }

                AddControlPriv(col, row, iDynControl, columnSpan, rowSpan);
            }
            catch(Exception ex)
            {
                // Any exception in the steps above is logged, and the control is then not added.
                CmLog.Log(LoggingType.Error, ex.Message.ToString());
            }
        }

        private void AddControlPriv(int col, int row, IDynControl iDynControl, int columnSpan, int rowSpan, AnchorStyles anchor = AnchorStyles.Top | AnchorStyles.Left)
        {
            // Tab order runs row by row while there are fewer than 10 columns. For example, row 2,
            // column 3 gives 23, but row 1, column 12 gives 22, the same as row 2, column 2.
            iDynControl.Control.TabIndex = row * 10 + col;
            // Position and Dock are reset so the table cell and the anchor decide where the
            // control goes.
            iDynControl.Control.Top = 0;
            iDynControl.Control.Left = 0;
            iDynControl.Control.Dock = DockStyle.None;
            iDynControl.Control.Anchor = anchor;
            // Row styles are added until the target row exists, which also raises RowCount.
            while (RowStyles.Count <= row)
            {
                AddRowStyle();
            }
            Controls.Add(iDynControl.Control, col, row);
            if (columnSpan != 1)
            {
                SetColumnSpan(iDynControl.Control, columnSpan);
            }
            if (rowSpan != 1)
            {
                SetRowSpan(iDynControl.Control, rowSpan);
            }
        }

        /// <summary>
        /// Reads the Label in row 0 at the control's Info.Col. It returns null for a null control,
        /// or when that cell holds no Label, for example when the table has no header.
        /// </summary>
        public string GetHeaderText(IDynControl control)
        {
            if (control != null)
            {
                Label label = GetControlFromPosition(control.Info.Col, 0) as Label;
                if (label != null)
                {
                    return label.Text;
                }
            }
            return null;
        }

        #endregion

        #region Nested

        /// <summary>
        /// This Label wrapper is registered with ClassInfo as "tableheader" and sets the font,
        /// alignment and padding. Init then replaces the padding and the size limits.
        /// </summary>
        internal class DynTableHeader : DynControl<Label>
        {
            private static readonly ClassInfo s_classInfo = new ClassInfo("tableheader", a => new DynTableHeader(), null);

            public override ClassInfo ClassInfo => s_classInfo;

            public DynTableHeader()
            {
                var label = new Label();
                label.Font = ElementSizeHelper.GroupBoxHeaderFont;
                label.Padding = new Padding(WinUtil.REM_1, 0, WinUtil.REM_1, 0);
                label.TextAlign = ContentAlignment.MiddleLeft;
                m_control = label;
            }
        }

        #endregion

    }
}
