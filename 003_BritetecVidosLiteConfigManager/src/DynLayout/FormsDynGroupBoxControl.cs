/*
 * Lays out dynamically configured controls in a grid that sits below a header row spanning every
 * column, and keeps its own list of the controls it was given. The parameterized constructor runs
 * SetAttributes before Construct, so the column count and column styles read from the attributes
 * exist when Construct rebuilds the grid and puts the header into row 0. AddControl places each
 * control at the cell chosen from its row, column and span attributes, or on a new row, growing
 * RowCount and ColumnCount as needed. RemoveControl clears the list slot and drops every control
 * in that row. The Paint handler draws a bottom underline and each labelled field's caption in the
 * top margin reserved when the field was placed.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.Design;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxControlNS;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;

    /// <summary>
    /// Class FormsDynGroupBoxControl.
    /// </summary>
    public class FormsDynGroupBoxControl : TableLayoutPanel, IGroup, IControlGroup
    {
        /// <summary>
        /// Read from the application config in SetAttributes; when true, OnCellPaint fills each
        /// cell with a random colour. The default constructor never sets it, so it stays false
        /// there.
        /// </summary>
        private bool m_customPaint;

        /// <summary>
        /// Occurs when [head mouse down].
        /// </summary>
        public event HeadMouseDownDelegate? headMouseDown;

        /// <summary>
        /// Occurs when [head mouse up].
        /// </summary>
        public event HeadMouseDownDelegate? headMouseUp;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FormsDynGroupBoxControl"/> is collapsed.
        /// </summary>
        /// <value><c>true</c> if collapsed; otherwise, <c>false</c>.</value>
        public bool Collapsed
        {
            // Collapsed state is held by the header. The setter turns AutoSize off while collapsed
            // so that the fixed Height clips the rows below the header; expanding turns AutoSize
            // back on and forces a layout so the panel grows again.
            get => this.m_panelHead.Collapsed;
            set
            {
                this.AutoSize = !value;
                this.m_panelHead.Collapsed = value;
                if (value)
                {
                    this.Height = this.HeadHeight;
                }
                else
                {
                    this.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="ColumnCount" />.
        /// </summary>
        /// <value>
        /// The <see cref="ColumnCount" />.
        /// </value>
        public new int ColumnCount
        {
            get => base.ColumnCount;
            set
            {
                base.ColumnCount = value;
                // Re-spans the header over the new column count, so the header stays full width
                // when AddControlSingleColumn adds columns through this property.
                this.SetColumnSpan(this.m_panelHead, this.ColumnCount);
            }
        }

        /// <summary>
        /// Gets the height of the head.
        /// </summary>
        /// <value>The height of the head.</value>
        public int HeadHeight => this.m_headHeight;

        /// <summary>
        /// Gets or sets a value indicating whether [show header].
        /// </summary>
        /// <value><c>true</c> if [show header]; otherwise, <c>false</c>.</value>
        public bool ShowHeader
        {
            get => this.m_showHeader;
            set
            {
                // Hiding the header also drops the group's bottom margin to zero. HeadHeight is
                // not recomputed here; it was fixed in Construct.
                this.m_showHeader = value;
                this.m_panelHead.Visible = value;
                this.Margin = new Padding(0, 0, 0, value ? Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_75 : 0);
            }
        }

        /// <summary>
        /// Gets the <see cref="FormsDynGroupBox" />.
        /// </summary>
        /// <value>
        /// The <see cref="FormsDynGroupBox" />.
        /// </value>
        internal FormsDynGroupBox? DynGroupBox => this.Tag as FormsDynGroupBox;

        /// <summary>
        /// Gets or sets the text associated with this control.
        /// </summary>
        /// <returns>The text associated with this control.</returns>
        public new string Text
        {
            get => base.Text;
            set
            {
                // The caption is shown by the header, so the value goes there as well as to the
                // base control.
                this.m_panelHead.Text = value;
                base.Text = value;
            }
        }

        /// <summary>
        /// Desactivate element in Config.
        /// </summary>
        /// <param name="idcElement">The IDC element.</param>
        public void RemoveControl(IDynControl idcElement)
        {
            // The lookup compares references in the slot array; a control that was never added is
            // ignored. The slot is set to null and not compacted, so m_index does not shrink and
            // ChildControls skips the hole. Every control whose start row matches is then removed,
            // including neighbours in a multi-column row. RowCount is not reduced, and any
            // exception is swallowed after the slot has already been cleared.
            int index = Array.IndexOf(this.m_childControls, idcElement);
            if (index == -1)
            {
                return;
            }

            this.m_childControls[index] = null;
            int row = -1;
            try
            {
                row = this.GetRow(idcElement.Control);
                List<Control> controlsToRemove = new List<Control>();

                // Matches are collected first and removed afterwards, because removing controls
                // while enumerating Controls would change the collection during the loop.
                foreach (Control control in this.Controls)
                {
                    if (this.GetRow(control) == row)
                    {
                        controlsToRemove.Add(control);
                    }
                }

                foreach (Control ctl in controlsToRemove)
                {
                    this.Controls.Remove(ctl);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Yields the non-null slots in the order they were filled, skipping those cleared by
        /// RemoveControl.
        /// </summary>
        public IEnumerable<IDynControl> ChildControls
        {
            get
            {
                foreach (IDynControl control in m_childControls)
                {
                    if (control != null)
                    {
                        yield return control;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the control.
        /// </summary>
        /// <param name="idcElement">The IDC element.</param>
        public void AddControl(IDynControl idcElement)
        {
            // A control already in the array is ignored. It is laid out before it is recorded. It
            // is recorded even when AddControlSingleColumn skipped placing it.
            int index = Array.IndexOf(this.m_childControls, idcElement);

            if (index == -1)
            {
                this.AddControlSingleColumn(idcElement);

                IDynControl[] elements = this.m_childControls;

                // The array doubles when full. For example, the 33rd control finds m_index equal
                // to the length 32, so the entries are copied into a 64-slot array.
                if (this.m_index == this.m_childControls.Length)
                {
                    IDynControl[] temp = elements;
                    elements = new IDynControl[temp.Length * 2];
                    Array.Copy(temp, 0, elements, 0, temp.Length);
                    this.m_childControls = elements;
                }

                elements[this.m_index++] = idcElement;
            }
        }

        /// <summary>
        /// Controls that are null, that are a Form or that are a DynIndexTabControl are not put
        /// into the grid.
        /// </summary>
        private void AddControlSingleColumn(IDynControl idcElement)
        {
            if (idcElement.Control == null)
            {
                return;
            }

            if (idcElement.Control is Form)
            {
                return;
            }

            if (idcElement.Control is DynIndexTabControl)
            {
                return;
            }

            int column = -1;
            int row = -1;
            int rowspan = 1;
            int colspan = 1;
            string c = string.Empty;
            string r = string.Empty;
            string rowspanS = string.Empty;
            string colspanS = string.Empty;

            // A span attribute that is missing or not numeric leaves a span of 1.
            if (idcElement.Info.ConfigXmlNode.Attributes.TryGetValue("rowspan", out rowspanS))
            {
                if (!int.TryParse(rowspanS, out rowspan))
                {
                    rowspan = 1;
                }
            }

            if (idcElement.Info.ConfigXmlNode.Attributes.TryGetValue("colspan", out colspanS))
            {
                if (!int.TryParse(colspanS, out colspan))
                {
                    colspan = 1;
                }
            }

            // Position attributes are read only when both row and column are present; either one
            // that fails to parse becomes -1 and falls back to a default below.
            if (idcElement.Info.ConfigXmlNode.Attributes.TryGetValue("column", out c) && idcElement.Info.ConfigXmlNode.Attributes.TryGetValue("row", out r))
            {
                if (!int.TryParse(c, out column))
                {
                    column = -1;
                }

                if (!int.TryParse(r, out row))
                {
                    row = -1;
                }
            }

            // Without a row, the control goes on a new row below all existing ones. The header
            // takes row 0, so the first appended control lands in row 1.
            if (row == -1)
            {
                row = this.RowCount;
            }

            // Without a column, the control goes into the last configured column, which is column
            // 0 for a single-column group.
            if (column == -1)
            {
                column = this.m_columns - 1;
            }

            // In flow mode, controls fill rows left to right. With three columns and no
            // attributes, the first control resets m_lastColumn to 0 and goes to row 1, column 0.
            // The second sees RowCount 2, steps back to row 1 and takes column 1. The third takes
            // column 2. The fourth resets to column 0 on new row 2.
            if (m_columns > 1 && ControlsInRow)
            {
                if (this.m_lastColumn == -1)
                {
                    this.m_lastColumn = 0;
                }
                else if (this.m_lastColumn < (this.m_columns - 1))
                {
                    row--;
                    this.m_lastColumn++;
                }
                else
                {
                    this.m_lastColumn = 0;
                }

                column = this.m_lastColumn;
            }

            // Null when the control does not implement IIxdalinControl; no caption space is
            // reserved then.
            IIxdalinControl bCtrl = idcElement.Control as IIxdalinControl;

            // Adds AutoSize rows until the bottom spanned row exists. For example, with RowCount
            // 2, row 3 and rowspan 2, rows are added up to 5.
            int addRowCount = row + rowspan;
            while (this.RowCount < addRowCount)
            {
                this.RowCount++;
                RowStyle rs = new RowStyle(SizeType.AutoSize);
                this.RowStyles.Add(rs);
            }

            // Adds columns until the rightmost spanned index exists. With ColumnCount 2, column 1
            // and colspan 2, index 2 is needed, so ColumnCount becomes 3. Added columns are
            // AutoSize, not taken from m_columnStyles.
            while ((this.ColumnCount - 1) < column + colspan - 1)
            {
                this.ColumnCount++;
                this.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            // The rightmost column used, which the flow-mode branch reads for the next control.
            this.m_lastColumn = column + colspan - 1;

            DynAlignStyles alignStyle = idcElement.AlignStyle;
            // Position within the panel is set by the cell, so the offsets are zeroed.
            idcElement.Control.Top = 0;
            idcElement.Control.Left = 0;

            // This runs before the caption margin below, so a labelled field still gets its top
            // caption space.
            if (this.m_noPadding)
            {
                idcElement.Control.Margin = new Padding(0);
            }

            // Right, Fill and HFill dock the control inside its cell. Left anchors it to the
            // top-left. None, RightFromCenter and Center clear the anchors, which centres it in
            // the cell. Other values leave Dock and Anchor as they were.
            switch (alignStyle)
            {
                case DynAlignStyles.Left:
                    idcElement.Control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    break;
                case DynAlignStyles.Right:
                    idcElement.Control.Dock = DockStyle.Right;
                    break;
                case DynAlignStyles.None:
                case DynAlignStyles.RightFromCenter:
                    idcElement.Control.Anchor = AnchorStyles.None;
                    break;
                case DynAlignStyles.Center:
                    idcElement.Control.Anchor = AnchorStyles.None;
                    break;
                case DynAlignStyles.Fill:
                    idcElement.Control.Dock = DockStyle.Fill;
                    break;
                case DynAlignStyles.HFill:
                    idcElement.Control.Dock = DockStyle.Top;
                    break;
            }
            
            // (not for a button, which shows its label as its text)
            if (!string.IsNullOrEmpty(bCtrl?.Label) && !(bCtrl is Design.IxdalinStyle2018.Button))
            {
                // room above the field for its caption, which the group paints there
                idcElement.Control.Margin = new Padding(idcElement.Control.Margin.Left, IxdalinStyle.GetFontLabel().LetterHeight + WinUtil.REM_0_375, idcElement.Control.Margin.Right, idcElement.Control.Margin.Bottom);
            }

            this.Controls.Add(idcElement.Control, column, row);

            // A span of 1 is the cell default, so only other values are set.
            if (rowspan != 1)
            {
                this.SetRowSpan(idcElement.Control, rowspan);
            }

            if (colspan != -1)
            {
                this.SetColumnSpan(idcElement.Control, colspan);
            }
        }

        /// <summary>
        /// Sets the attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        public void SetAttributes(Attributes attributes)
        {
            // The custom-paint flag is re-read from the application config on every call. Unknown
            // keys and booleans that fail to parse are ignored. Column styles are applied to the
            // grid only in Construct, so calling this after construction can change ColumnCount
            // but not ColumnStyles.
            this.m_customPaint = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/ColorScheme/RainbowEffect", false);
            bool bval = false;
            foreach (KeyValuePair<string, string> att in attributes)
            {
                switch (att.Key)
                {
                    case "collapsed":
                        if (bool.TryParse(att.Value, out bval))
                        {
                            this.Collapsed = bval;
                        }

                        break;
                    case "hideHeader":
                        if (bool.TryParse(att.Value, out bval))
                        {
                            this.ShowHeader = !bval;
                        }

                        break;
                    case "visible":
                        if (bool.TryParse(att.Value, out bval))
                        {
                            this.Visible = bval;
                        }

                        break;
                    case "help":
                        this.m_panelHead.HelpLink = att.Value;
                        break;
                    case "text":
                        // The value goes to the header's SetIcon together with a fixed glyph code;
                        // the Text property is not changed.
                        this.m_panelHead.SetIcon("\uE8AB", att.Value);
                        break;
                    case "columnswidth":
                        // The value is split on '|', and each part is turned by
                        // ColumnDescriptor.Parse into a size type and size. If a later columns
                        // attribute follows, it replaces these styles.
                        string[] columnDescriptions = att.Value.Split('|');
                        List<ColumnStyle> styles = new List<ColumnStyle>();
                        foreach(string d in columnDescriptions)
                        {
                            SizeType style = SizeType.AutoSize;
                            float value = ColumnDescriptor.Parse(d, out style);
                            styles.Add(new ColumnStyle(style, value));
                        }

                        this.m_columnStyles = styles.ToArray();
                        break;
                    case "columns":
                        // A value that is not numeric is ignored. For example, columns=4 yields
                        // four 25% styles; with 0 the loop adds none.
                        int cval = 0;
                        if (int.TryParse(att.Value, out cval))
                        {
                            this.m_columns = cval;
                            this.m_columnStyles = new ColumnStyle[this.m_columns];

                            for (int i = 0; i < this.m_columns; i++)
                            {
                                this.m_columnStyles[i] = new ColumnStyle(SizeType.Percent, 100.0f / this.m_columns);
                            }

                            this.ColumnCount = this.m_columns;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Used only for cell colours. Next(0, 255) excludes 255, so each component is 0 to 254.
        /// </summary>
        private Random random = new Random();

        /// <summary>
        /// One brush per cell position, so a cell keeps the same colour across repaints; the
        /// brushes are disposed in Dispose.
        /// </summary>
        private Dictionary<TableLayoutPanelCellPosition, Brush> m_cellBrushes = new Dictionary<TableLayoutPanelCellPosition, Brush>();

        /// <summary>
        /// Shared by all instances; its colour is read once, when the type is initialized.
        /// </summary>
        private static Pen underlinePen = new Pen(ColorScheme.GroupBoxHeaderColor, 1.5f);

        /// <summary>
        /// The index.
        /// </summary>
        public static int Index = 0;

        private bool m_showHeader = true;

        private GroupHeader m_panelHead = new GroupHeader(Index++);

        private int m_columns = 1;

        /// <summary>
        /// Two 50% styles by default; with the default single column, Construct uses only the
        /// first.
        /// </summary>
        private ColumnStyle[] m_columnStyles = new ColumnStyle[2] { new ColumnStyle(SizeType.Percent, 50), new ColumnStyle(SizeType.Percent, 50) };

        /// <summary>
        /// When true and there is more than one column, AddControlSingleColumn fills rows left to
        /// right instead of using the column attribute.
        /// </summary>
        internal bool ControlsInRow = false;

        /// <summary>
        /// -1 means no control has been placed yet, so the first flow-mode control starts a fresh
        /// row at column 0.
        /// </summary>
        private int m_lastColumn = -1;

        internal bool m_noPadding = false;

        /// <summary>
        /// Next free slot in m_childControls; it only grows, because removal leaves holes.
        /// </summary>
        private int m_index = 0;

        private IDynControl[] m_childControls = new IDynControl[32];

        private int m_headHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormsDynGroupBoxControl" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="attributes">The attributes.</param>
        public FormsDynGroupBoxControl(IDynControl parent, Attributes attributes)
        {
            // Tag is set first so GetResourceView and DynGroupBox can reach the parent. Attributes
            // are applied before Construct so it builds the grid with the configured columns.
            this.Tag = parent;
            this.SetAttributes(attributes);
            this.Construct();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormsDynGroupBoxControl" /> class.
        /// </summary>
        public FormsDynGroupBoxControl()
        {
            // Without attributes the group has one column, a visible header, no custom paint and a
            // null Tag.
            this.Construct();
        }

        private void Construct()
        {
            // The header asks for the resource view through this delegate when it needs it, so the
            // lookup happens later rather than here.
            this.m_panelHead.GetResourceView = this.GetResourceView;
            // The header is 3 rem high, or 0 when hidden. This value stays fixed after
            // construction.
            this.m_headHeight = this.m_showHeader ? Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM(3) : 0;
            this.BackColor = ColorScheme.GroupBoxBackColor;
            this.AutoSize = !this.Collapsed;
            if (this.Collapsed)
            {
                this.Height = this.m_headHeight;
            }

            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Margin = new Padding(0, 0, 0, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_75);
            this.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.Padding = new Padding(0, 0, 0, 0);

            // Rows and columns are cleared and rebuilt. Each column takes the matching entry of
            // m_columnStyles, and columns beyond that array get AutoSize.
            this.RowCount = 0;
            this.RowStyles.Clear();
            this.ColumnCount = this.m_columns;
            this.ColumnStyles.Clear();
            for (int i = 0; i < this.m_columns; i++)
            {
                if (this.m_columnStyles.Length > i)
                {
                    this.ColumnStyles.Add(this.m_columnStyles[i]);
                } else
                {
                    this.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }
            }

            this.Paint += (m_tableLayoutPanel_Paint);

            // Row 0 is reserved for the header.
            this.RowCount++;
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            this.m_panelHead.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.m_panelHead.Height = this.m_headHeight;
            this.m_panelHead.Width = this.Width;
            this.m_panelHead.MouseDown += this.DynGroupBoxControl_MouseDown;
            this.m_panelHead.MouseUp += this.DynGroupBoxControl_MouseUp;
            this.m_panelHead.Margin = new Padding(0, 0, 0, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_1);
            // The header sits at cell (0,0) and spans every configured column.
            this.Controls.Add(this.m_panelHead, 0, 0);
            this.SetColumnSpan(this.m_panelHead, this.m_columns);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The cached cell brushes are disposed here; the dictionary itself is not cleared.
            foreach (KeyValuePair<TableLayoutPanelCellPosition, Brush> entry in this.m_cellBrushes)
            {
                entry.Value.Dispose();
            }
        }

        /// <summary>
        /// The resource view comes from the parent's own parent control; it is null when Tag is not
        /// an IDynControl.
        /// </summary>
        private IResourceView? GetResourceView()
        {
            if (this.Tag is IDynControl c)
            {
                return c.Info.IDynParentControl.IResourceView;
            }

            return null;
        }

        /// <summary>
        /// Raises the <see cref="E:Resize" /> event.
        /// </summary>
        /// <param name="eventargs">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
        }

        /// <summary>
        /// Raises the <see cref="E:SizeChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Only presses and releases on the header are forwarded; clicks on the rest of the panel
        /// are not.
        /// </summary>
        private void DynGroupBoxControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.headMouseUp != null)
            {
                this.headMouseUp();
            }
        }

        private void DynGroupBoxControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.headMouseDown != null)
            {
                this.headMouseDown();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:CellPaint" /> event.
        /// </summary>
        /// <param name="e">The <see cref="TableLayoutCellPaintEventArgs" /> instance containing the event data.</param>
        protected override void OnCellPaint(TableLayoutCellPaintEventArgs e)
        {
            // The base painting runs first, and the random fill is drawn over it.
            base.OnCellPaint(e);
            if (this.m_customPaint)
            {
                this.PaintCell(e);
            }
        }

        /// <summary>
        /// Paints the cell.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.TableLayoutCellPaintEventArgs"/> instance containing the event data.</param>
        protected void PaintCell(TableLayoutCellPaintEventArgs e)
        {
            // A brush is created the first time each (column, row) cell is painted. Brushes of
            // removed rows stay cached.
            var p = new TableLayoutPanelCellPosition(e.Column, e.Row);
            Brush? brush = null;
            if (!this.m_cellBrushes.TryGetValue(p, out brush) || brush == null)
            {
                brush = new SolidBrush(Color.FromArgb(this.random.Next(0, 255), this.random.Next(0, 255), this.random.Next(0, 255)));
                this.m_cellBrushes.Add(p, brush);
            }

            e.Graphics.FillRectangle(brush, e.CellBounds);
        }

        private void m_tableLayoutPanel_Paint(object sender, PaintEventArgs e)
        {
            TableLayoutPanel root = sender as TableLayoutPanel;
            if (root == null)
            {
                return;
            }

            var graphics = e.Graphics;
            // The underline runs along the panel's bottom pixel row (Height - 1), and only while
            // the group is expanded and has a header height.
            if (!this.m_panelHead.Collapsed && this.m_headHeight > 0)
            {
                graphics.DrawLine(underlinePen, new Point(0, root.Height - 1), new Point(root.Width, root.Height - 1));
            }

            // the captions of the fields, above each field in its top margin
            foreach (Control control in this.Controls)
            {
                // The test is a positive top margin, not that a label exists. The caption is drawn
                // at the control's left edge, at the top of its margin (Top - Margin.Top).
                if (control.Visible && control is IIxdalinControl ctrl && control.Margin.Top > 0)
                {
                    IxdalinStyle.RenderLabel(ctrl.Label, graphics, Color.Empty, this.BackColor, IxdalinStyle.GetFontLabel(), control.Left, 0, control.Top - control.Margin.Top);
                }
            }
        }
    }
}
