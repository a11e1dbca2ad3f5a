/*
 * Shows a dialog that compares settings for several devices side by side. Column 0 holds the
 * setting name, and each Diff gets its own pair of read-only columns for its two revisions. The
 * constructor first creates every column pair, storing the pair's indices on the Diff and the
 * Diff's UrlID under both indices in the grid's HeadersByColumns. Only then does it fill rows, so
 * each new row can be given one cell per column. Rows are shared across devices by absolute CID,
 * the nested DiffrenceGrid paints a labelled band above each column pair, and the form highlights
 * the row under the mouse.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Components;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class DiffrenceView2 : IxdalinForm
    {
        /// <summary>
        /// Looks text up in the "DiffrencesView" translation context, the same one DiffrencesView
        /// uses.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("DiffrencesView", text);
        }

        /// <summary>
        /// Built at the end of the constructor from the grid's fore colour and font with a light
        /// grey back colour; OnEnterCell applies it to the hovered row.
        /// </summary>
        DataGridViewCellStyle HighlightStyle;

        private DiffrenceView2.DiffrenceGrid m_gridView;

        /// <summary>
        /// Maps a setting's AbosluteCID to its row, so the same setting reported by several devices
        /// lands on one row, with each device writing into its own column pair.
        /// </summary>
        Dictionary<string, DataGridViewRow> m_absCidToRow = new Dictionary<string, DataGridViewRow>();

        public DiffrenceView2(string name, IEnumerable<Diff> diffrences)
        {
            // InitializeComponent must run first: it creates m_gridView, which every following
            // step uses, and it sets Text to "Diff", which the name assignment below replaces.
            this.InitializeComponent();

            this.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.CmIcon;

            Text = name;

            DataGridViewTextBoxColumn nameColumn = new DataGridViewTextBoxColumn();
            nameColumn.HeaderText = tr("Setting");
            nameColumn.Name = "Setting";
            nameColumn.ReadOnly = true;
            nameColumn.Width = 300;
            m_gridView.Columns.Add(nameColumn);

            m_gridView.CellMouseEnter += new DataGridViewCellEventHandler(OnEnterCell);

            // All column pairs are added before any row exists. GetRow sizes each new row from the
            // current column count, so a row created before a later pair was added would lack
            // cells for that pair.
            foreach (var it in diffrences)
            {
                CreateDevColum(it);
            }
                

            // This second pass reads the ColumRevA and ColumRevB values that CreateDevColum wrote
            // onto each Diff, so diffrences must yield the same Diff objects on both enumerations.
            // A setting seen under two devices fills two column pairs of one row, and the cells of
            // devices that lack it stay empty.
            foreach (var dev in diffrences)
            {
                foreach (var setting in dev.Diffrences)
                {
                    var row = GetRow(setting);

                    row.Cells[dev.ColumRevA].Value = setting.ValueRevA;
                    row.Cells[dev.ColumRevB].Value = setting.ValueRevB;
                }                 
            }

            HighlightStyle = new DataGridViewCellStyle();
            HighlightStyle.ForeColor = m_gridView.ForeColor;
            HighlightStyle.BackColor = Design.IxdalinColors.IxdalinGray10;
            HighlightStyle.Font = m_gridView.Font;

        }


        /// <summary>
        /// Index of the row currently drawn with HighlightStyle, or -1 when none is highlighted.
        /// </summary>
        int rowHighligtedRow = -1;
        private void OnEnterCell(object sender, DataGridViewCellEventArgs e)
        {
            // The previous row is reset with a null style, falling back to the grid's default,
            // before the new row is styled. Entering a header cell gives RowIndex -1, which clears
            // the highlight without setting a new one.
            if (rowHighligtedRow != -1)
            {
                SetRowStyle(m_gridView.Rows[rowHighligtedRow], null);
            }
            if (e.RowIndex != -1)
            {
                SetRowStyle(m_gridView.Rows[e.RowIndex], HighlightStyle);
            }
            rowHighligtedRow = e.RowIndex;
        }

        private void SetRowStyle(DataGridViewRow row, DataGridViewCellStyle style)
        {
            for (int c = 1; c < row.Cells.Count; c++)//Skip heading cell in column 0!
            {
                row.Cells[c].Style = style;
            }
        }

        private DataGridViewRow GetRow(ConfigDiffrence diff)
        {
            DataGridViewRow row = null;


            // Returns the existing row for a CID already seen, so a repeated setting never adds a
            // second row.
            if (m_absCidToRow.TryGetValue(diff.AbosluteCID, out row))
                return row;

            //Create a new row
            row = new DataGridViewRow();

            var name = diff.Name;
            // Falls back to the CID as the row label when the setting has no name.
            if (string.IsNullOrEmpty(name))
                name = diff.AbosluteCID;


            for (int c = 0; c < m_gridView.Columns.Count; c++)
            {
                DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                row.Cells.Add(cell);
            }


             row.Cells[0].Value = name;
            m_gridView.Rows.Add(row);


            // Registered after the row is added. Dictionary.Add would throw on a duplicate CID,
            // but the lookup at the top rules that out.
            m_absCidToRow.Add(diff.AbosluteCID, row);
            return row;

        }

        /// <summary>
        /// Appends the Old and New columns for one Diff and writes their indices back onto it.
        /// Since column 0 is the setting name, the first Diff gets columns 1 and 2 and the second
        /// gets 3 and 4, so every pair starts at an odd index, which is what DiffrenceGrid.OnPaint
        /// steps through.
        /// </summary>
        private void CreateDevColum(Diff diffrence)
        {
            DataGridViewTextBoxColumn columnOld = new DataGridViewTextBoxColumn();
            columnOld.HeaderText = diffrence.Old; 
            columnOld.Name = "Old";
            columnOld.ReadOnly = true;
            columnOld.Width = DiffrenceGrid.DeviceColumnwidth;
            m_gridView.Columns.Add(columnOld);

            diffrence.ColumRevA = m_gridView.Columns.IndexOf(columnOld);
            // Both columns of the pair map to the same UrlID; OnPaint reads only the odd one.
            m_gridView.HeadersByColumns[diffrence.ColumRevA] = diffrence.UrlID;
        
            DataGridViewTextBoxColumn columnNew = new DataGridViewTextBoxColumn();
            columnNew.HeaderText = diffrence.New;
            columnNew.Name = "New";
            columnNew.ReadOnly = true;
            columnNew.Width = DiffrenceGrid.DeviceColumnwidth;
            m_gridView.Columns.Add(columnNew);
         
            diffrence.ColumRevB = m_gridView.Columns.IndexOf(columnNew);
            m_gridView.HeadersByColumns[diffrence.ColumRevB] = diffrence.UrlID;


           
        }
         
        private IContainer components;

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
            this.m_gridView = new DiffrenceView2.DiffrenceGrid();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            this.SuspendLayout();
            // 
            // m_gridView
            // 
            this.m_gridView.AllowUserToAddRows = false;
            this.m_gridView.AllowUserToDeleteRows = false;
            this.m_gridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_gridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_gridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.m_gridView.Location = new System.Drawing.Point(0, 0);
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.RowHeadersVisible = false;
            this.m_gridView.Size = new System.Drawing.Size(784, 561);
            this.m_gridView.TabIndex = 0;
            // 
            // DiffrenceView2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.m_gridView);
            this.Name = "DiffrencesView";
            this.Text = "Diff";
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Grid with a 50 pixel header. A 25 pixel band spanning each column pair is painted over
        /// the top of the header, and the header style's 27 pixel top padding with bottom-left
        /// alignment places each column's own header text below that band.
        /// </summary>
        public class DiffrenceGrid : DataGridView
        {
            private const int groupHeader = 25;

          
            private static Color BorderColor = IxdalinColors.IxdalinGray50;
            private static Color EvenRow = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.TreeEvenRowsColor;
            private static Color OfflineText = IxdalinColors.IxdalinGray75;
            private static Color ErrorText = IxdalinColors.IxdalinRed;
            private static Color HoverColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.TreeHoverRowColor;
            private static Color SelectionText = IxdalinColors.IxdalinWhite;
            private static Color BGColor = IxdalinColors.IxdalinWhite;

            private Font HeaderFont;
            private DataGridViewCellStyle style;

            private static Color HeaderBG = IxdalinColors.IxdalinGray25;

            private static Color HeaderBG2 = IxdalinColors.IxdalinGray25;
            private static Color HeaderBorderColor = System.Drawing.Color.FromArgb(128, IxdalinColors.IxdalinGray5);
            private static Color HeaderBorderColor2 = IxdalinColors.IxdalinGray100;
            private static Color NormalText = IxdalinColors.IxdalinBlack;

            /// <summary>
            /// Maps a column index to its group label and is filled by the owning form. OnPaint
            /// looks up only odd indices and draws no text where nothing is stored.
            /// </summary>
            public Dictionary<int, string> HeadersByColumns = new Dictionary<int, string>();

            public const int DeviceColumnwidth = 200;


            /// <summary>
            /// Two sets of two brushes; OnPaint picks from the first set, alternating per column
            /// pair.
            /// </summary>
            private System.Drawing.SolidBrush[][] HeaderBgColors;

            public DiffrenceGrid()
            {
                this.ColumnHeadersHeight = 50;

                this.style = new DataGridViewCellStyle(base.ColumnHeadersDefaultCellStyle);
                this.style.Padding = new System.Windows.Forms.Padding(style.Padding.Left, 27, style.Padding.Right, style.Padding.Bottom);
                this.style.WrapMode = DataGridViewTriState.True;
                this.style.Alignment = DataGridViewContentAlignment.BottomLeft;
                this.style.BackColor = HeaderBG;
                this.style.ForeColor = NormalText;
                // Column headers use italic, and HeaderFont, bold italic, is used for the band
                // text; Dispose releases both fonts.
                this.style.Font = new Font(Font, System.Drawing.FontStyle.Italic);
                this.HeaderFont = new Font(this.style.Font, System.Drawing.FontStyle.Bold);
                

                this.ColumnHeadersDefaultCellStyle = this.style;

                HeaderBgColors = new System.Drawing.SolidBrush[2][];
                HeaderBgColors[0] = new System.Drawing.SolidBrush[]{ new System.Drawing.SolidBrush(IxdalinColors.IxdalinGray50),
                                                                     new System.Drawing.SolidBrush(IxdalinColors.IxdalinGray75) };
                HeaderBgColors[1] = new System.Drawing.SolidBrush[] {new System.Drawing.SolidBrush(IxdalinColors.IxdalinGray5),
                                                                     new System.Drawing.SolidBrush(IxdalinColors.IxdalinGray35) };

         

                base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

                this.Scroll += DiffrenceGrid_Scroll;
                this.SizeChanged += DiffrenceGrid_SizeChanged;
                this.ColumnWidthChanged += DiffrenceGrid_ColumnWidthChanged;

            }

            protected override void Dispose(bool disposing)
            {
               

                style.Font?.Dispose();
                this.HeaderFont?.Dispose();



                foreach (var array in HeaderBgColors)
                {
                    foreach (var it in array)
                        it.Dispose();
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Scrolling, resizing or changing a column width may repaint only part of the grid.
            /// Invalidating the whole header strip makes OnPaint redraw every band across both of
            /// its columns.
            /// </summary>
            private void DiffrenceGrid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
            {
                this.Invalidate(new System.Drawing.Rectangle(0, 0, this.Width, this.ColumnHeadersHeight));
            }

            private void DiffrenceGrid_SizeChanged(object sender, EventArgs e)
            {
                this.Invalidate(new System.Drawing.Rectangle(0, 0, this.Width, this.ColumnHeadersHeight));
            }

            private void DiffrenceGrid_Scroll(object sender, ScrollEventArgs e)
            {
                this.Invalidate(new System.Drawing.Rectangle(0, 0, this.Width, this.ColumnHeadersHeight));
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                // Visits the first column of each pair: 1, 3, 5 and so on.
                for (int i = 1; i < Columns.Count; i += 2)
                {
                    //Get header
                    string header = string.Empty;
                    HeadersByColumns.TryGetValue(i, out header);

                    //Calculate cell position
                    Rectangle r = GetCellDisplayRectangle(i, -1, true);
                    // A zero width means the column is not displayed, so no band is drawn for that
                    // pair.
                    if (r.Width == 0)
                        continue;

                    // Widens the band over the pair's second column. If that column is off screen
                    // its width is 0, and the band covers only the first column.
                    r.Width = r.Width + GetCellDisplayRectangle(i + 1, -1, true).Width;

                    // Shifting down one pixel and narrowing by one leaves a line of the header
                    // visible between neighbouring bands.
                    r.Y += 1;
                    r.Width -= 1;

                    r.Height = groupHeader;
                    // i/2 % 2 alternates the two shades per pair: i = 1 gives index 0, i = 3 gives
                    // 1, and i = 5 gives 0 again.
                    e.Graphics.FillRectangle(HeaderBgColors[0][i/2 % 2], r);

                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.EllipsisWord;
                    sf.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip; // format string rectangle - no wrap, no clip

                    if (!string.IsNullOrEmpty(header))
                    {
                        using (SolidBrush b = new SolidBrush(ColumnHeadersDefaultCellStyle.ForeColor))
                        {
                            e.Graphics.DrawString(header, HeaderFont, b, r, sf);
                        }
                    }
                }
            }
        }
    }
}
