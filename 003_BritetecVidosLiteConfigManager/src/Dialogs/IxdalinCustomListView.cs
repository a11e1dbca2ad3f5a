/*
 * An owner-drawn ListView that paints its rows, sub-items and column headers itself with fixed
 * palette colors, and can size its columns to fit their header text. The constructor hooks the
 * three draw events and Dispose unhooks them. OnDrawItem picks colors from the selection state and
 * from whether the item's name contains "Header", writes them onto the item, and then draws each
 * sub-item by calling OnDrawSubItem directly. When the last column header is drawn, a strip past
 * its right edge is also filled on the header control itself. ResizeColumns does nothing unless
 * RecalculateColumns has been set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class IxdalinCustomListView : ListView
    {
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr ReleaseDC(IntPtr hwnd, IntPtr hdc);

        /// <summary>
        /// This is the list-view message base 0x1000 plus 31, which asks the control for the handle
        /// of its header window.
        /// </summary>
        public const int LVM_GETHEADER = (0x1000 + 31);

        [DllImport("User32.dll")]
        private extern static IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        public static IntPtr GetHeaderControl(ListView list) { 
            return SendMessage(list.Handle, LVM_GETHEADER, new IntPtr(0), new IntPtr(0));
        }

        /// <summary>
        /// Sub-item and header text share these flags: a single line, tabs expanded, and an
        /// ellipsis where the text is cut off.
        /// </summary>
        TextFormatFlags flags = TextFormatFlags.EndEllipsis
                                            | TextFormatFlags.ExpandTabs
                                            | TextFormatFlags.SingleLine;

        public IxdalinCustomListView()
        {
            DoubleBuffered = true;
            OwnerDraw = true;
            DrawItem += OnDrawItem;
            DrawSubItem += OnDrawSubItem;
            DrawColumnHeader += OnDrawColumn;

        }

        bool m_recalculateColumns;
        public bool RecalculateColumns
        {
            get { return m_recalculateColumns;  }
            set { 
                m_recalculateColumns = value; 
            }
        }

        /// <summary>
        /// Each column gets the larger of its current width and its header text width. The column
        /// is auto-sized first, and a fixed width is applied only when auto-size comes out
        /// narrower.
        /// </summary>
        public void ResizeColumns()
        {
            if (!RecalculateColumns)
            {
                return;
            }

            SuspendLayout();

            // The columns are copied and sorted by DisplayIndex, so position iIndex here is the
            // column shown at that place on screen.
            var sortedColumns = new List<ColumnHeader>();

            foreach (ColumnHeader col in Columns)
            {
                sortedColumns.Add(col);
            }

            sortedColumns.Sort(delegate (ColumnHeader cheaderA, ColumnHeader cheaderB)
            {
                return cheaderA.DisplayIndex.CompareTo(cheaderB.DisplayIndex);
            });

            // The text is measured from the column at this display position, but widths are read
            // and set on the column at this collection index.
            for (int iIndex = 0; iIndex < Columns.Count; iIndex++)
            {
                // The measured header text is widened by 1.7 to leave room for padding. For
                // example, text 50 px wide gives colWidth 85.
                var colWidth = (int)(TextRenderer.MeasureText(sortedColumns[iIndex].Text, Font).Width * 1.7);
                var longestColWidth = Columns[iIndex].Width;

                if (colWidth > longestColWidth)
                {
                    longestColWidth = colWidth;
                }

                // Setting -2 auto-sizes the column to fit both header and contents. Reading Width
                // back on the next line returns the resulting pixel width.
                Columns[iIndex].Width = -2;

                // Example: the column was 60 wide and colWidth is 85, so the target is 85. If
                // auto-size gives 70, the width is set to 85. If the column was 120 and auto-size
                // gives 100, then 85 is not above 100, and the width is set to -1 instead.
                if (Columns[iIndex].Width < longestColWidth)
                {
                    if (colWidth > Columns[iIndex].Width)
                    {
                        Columns[iIndex].Width = colWidth;
                    }
                    else
                    {
                        // Setting -1 auto-sizes the column to its contents only.
                        Columns[iIndex].Width = -1;
                    }
                    
                }

            }

            ResumeLayout();

        }

        private void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs args)
        {
            args.DrawBackground();

            // The text is inset 2 px on every side of the cell.
            var rect = new Rectangle(args.Bounds.X + 2, args.Bounds.Y + 2, args.Bounds.Width - 4, args.Bounds.Height - 4);

            TextRenderer.DrawText(args.Graphics,
                                    args.SubItem.Text,
                                    args.Item.ListView.Font,
                                    rect,
                                    args.SubItem.ForeColor,
                                    flags);

        }

        private void OnDrawColumn(object sender, DrawListViewColumnHeaderEventArgs args)
        {
            // Only the last header does this. A rectangle 1000 px wide is filled from its right
            // edge, which paints over the empty header area to the right of the final column.
            if (args.ColumnIndex + 1 == Columns.Count)
            {

                // Mono has no user32 GetDC/ReleaseDC: there the strip is drawn with the header's paint Graphics
                bool mono = Type.GetType("Mono.Runtime") != null;
                IntPtr headerHandle = mono ? IntPtr.Zero : GetHeaderControl(this);
                IntPtr hdc = mono ? IntPtr.Zero : GetDC(headerHandle);

                var iGraphics = mono ? args.Graphics : Graphics.FromHdc(hdc);

                // The rectangle starts 2 px left of the edge and reaches 1 px beyond the top and
                // bottom.
                var borderRect = new Rectangle(args.Bounds.Right - 2, args.Bounds.Top - 1, 1000, args.Bounds.Height + 2);
                iGraphics.FillRectangle(new SolidBrush(IxdalinColors.IxdalinGray25), borderRect);

                if (!mono)
                {
                    // The Graphics made from the device context is disposed before ReleaseDC gives
                    // the context back.
                    iGraphics.Dispose();
                    ReleaseDC(headerHandle, hdc);
                }
            }

            var itemRect = new Rectangle(args.Bounds.X, args.Bounds.Y, args.Bounds.Width, args.Bounds.Height);
            args.Graphics.FillRectangle(new SolidBrush(IxdalinColors.IxdalinGray25), itemRect);

            var rect = new Rectangle(args.Bounds.X + 4, args.Bounds.Y + 4, args.Bounds.Width - 8, args.Bounds.Height - 8);
            // The bold copy of the header font is disposed once the text is drawn.
            using (Font font = new Font(args.Font, FontStyle.Bold))
            {
                TextRenderer.DrawText(args.Graphics,
                                        args.Header.Text,
                                        font,
                                        rect,
                                        args.ForeColor,
                                        flags);
            };          
        }

        private void OnDrawItem(object sender, DrawListViewItemEventArgs args)
        {
            var backColor = args.Item.BackColor;
            var foreColor = args.Item.ForeColor;
            // Four cases: a selected header row, a selected normal row, an unselected header row
            // and an unselected normal row.
            if (args.Item.Selected == true)
            {
                if (args.Item.Name.Contains("Header"))
                {
                    backColor = IxdalinColors.IxdalinGray10;
                    foreColor = IxdalinColors.IxdalinBlack;

                }
                else
                {
                    backColor = IxdalinColors.IxdalinBlue25;
                    foreColor = IxdalinColors.IxdalinWhite;
                }

            }
            else
            {
                if (args.Item.Name.Contains("Header"))
                {
                    backColor = IxdalinColors.IxdalinGray5;
                    foreColor = IxdalinColors.IxdalinBlack;
                   
                }
                else
                {
                    backColor = IxdalinColors.IxdalinWhite;
                    foreColor = IxdalinColors.IxdalinBlack;
           
                }
            }

            // The chosen colors are written onto the item, so DrawBackground, DrawText and the
            // sub-item loop below all use them.
            if (backColor != args.Item.BackColor)
            {
                args.Item.BackColor = backColor;
            }

            if (foreColor != args.Item.ForeColor)
            {
                args.Item.ForeColor = foreColor;
            }

            args.DrawBackground();

            args.DrawText();

            // Each sub-item takes the item's colors and font before it is painted with the
            // sub-item drawing routine.
            foreach (ListViewItem.ListViewSubItem subitem in args.Item.SubItems)
            {
                if(subitem.BackColor != args.Item.BackColor)
                {
                    subitem.BackColor = args.Item.BackColor;
                }

                if (subitem.ForeColor != args.Item.ForeColor)
                {
                    subitem.ForeColor = args.Item.ForeColor;
                }
                subitem.Font = args.Item.Font;

                // OnDrawSubItem reads only Graphics, Bounds, Item and SubItem, so the zero
                // indexes, the zero state and the null header passed here are never used.
                var e = new DrawListViewSubItemEventArgs(args.Graphics, subitem.Bounds, args.Item, subitem, 0, 0, null, 0);
                OnDrawSubItem(sender, e);
            }                           
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The handlers are removed after the base class has been disposed.
            DrawItem -= OnDrawItem;
            DrawSubItem -= OnDrawSubItem;
            DrawColumnHeader -= OnDrawColumn;

        }
    }
}
