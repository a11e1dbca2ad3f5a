/*
 * Shows a TreeView below a 20-pixel header strip that this control paints itself, with one caption
 * per column. The view's ColumnTabs array holds each column's left x and is shared by header
 * painting, click hit-testing and width updates. Clicking the strip sets the view's Sorting to a
 * signed one-based column number, and the sign flips on a repeated click. The view's scrollbar,
 * clipboard and context-menu events are forwarded to this control's own events. When nobody
 * subscribes to the clipboard or menu events, built-in defaults are used instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.Forms {
    public class MultiColumnTreeView : Control {
        public delegate void CopyToClipboardEvent(object sender);
        public delegate ContextMenu GetContextMenuEvent();
        public delegate void ScrollBarVisibleEvent(object sender, bool visible);
        public event ScrollBarVisibleEvent ScrollBarVisible;
        public event CopyToClipboardEvent CopyToClipboard;
        public event GetContextMenuEvent GetContextMenu;

        public MouseButtons SelectButtons {
            get { return View.SelectButtons; }
            set { View.SelectButtons = value; }
        }

        public bool CopyToClipboardEnabled {
            get { return View.CopyToClipboardEnabled; }
            set { View.CopyToClipboardEnabled = value; }
        }

        /// <summary>
        /// The embedded tree that does the row drawing, selection and sorting; it sits at (1, 20)
        /// below the header strip.
        /// </summary>
        public TreeView View;
        public bool ScrollbarVisible {
            get { return View.ScrollbarVisible; }
        }
    
        public int ScrollbarWidth {
            get{ return View.ScrollbarWidth; }
        }

        public Color HeaderColor = Color.FromArgb(71, 77, 91);
        public Color LightEdgeColor = Color.FromArgb(161, 177, 181);
        public Color DarkEdgeColor = Color.FromArgb(32, 41, 51);

        string[] headers;
        /// <summary>
        /// Per-column flag, indexed by zero-based column; the flag for the sorted column is handed
        /// to the view before each sort.
        /// </summary>
        bool[] colIsIpAddress;

        public string[] Headers {
            get { return headers; }
            // Fresh zeroed tab and data-type arrays of the new length make UpdateHeadersWidth
            // treat the layout as unset, so columns get spread evenly again.
            set { headers = value;
                View.ColumnTabs = new int[headers.Length];
                View.ColumnDataType = new Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType[value.Length];
                UpdateHeadersWidth();
                Invalidate();
            }
        }

        public bool[] ColIsIpAddress {
            get { return colIsIpAddress; }
            set { colIsIpAddress = value; }
        }

        /// <summary>
        /// Width at which the tabs were last laid out; resizes shift the tabs by comparing against
        /// it.
        /// </summary>
        int m_lastHeaderWidth;

        public TreeNodeCollection Nodes {
            get { return View.Nodes; }
        }

        public MultiColumnTreeView(string[] _headers) {
            this.headers = _headers;
            View = new TreeView();
            View.ScrollBarVisible += new TreeView.ScrollBarVisibleEvent(View_ScrollBarVisible);
            View.CopyToClipboard += new TreeView.CopyToClipboardEvent(View_CopyToClipboard);
            View.GetContextMenu += new TreeView.GetContextMenuEvent(View_GetContextMenu);
            View.Location = new Point(1, 20);
            View.ColumnTabs = new int[headers.Length];
            for (int i = 0; i < headers.Length; i++) {
                // Evenly spaced tabs for the width at construction time; UpdateHeadersWidth
                // redistributes them once a non-zero width arrives.
                View.ColumnTabs[i] = (i * Width) / headers.Length;
            }
            this.Controls.Add(View);
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        public MultiColumnTreeView() {
            View = new TreeView();
            View.ScrollBarVisible += new TreeView.ScrollBarVisibleEvent(View_ScrollBarVisible);
            View.CopyToClipboard += new TreeView.CopyToClipboardEvent(View_CopyToClipboard);
            View.GetContextMenu += new TreeView.GetContextMenuEvent(View_GetContextMenu);
            View.Location = new Point(1, 20);
            this.Controls.Add(View);
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        public void UseWindowsLook() {
            HeaderColor = Color.FromKnownColor(KnownColor.Control);
            LightEdgeColor = Color.FromKnownColor(KnownColor.ControlLightLight);
            DarkEdgeColor = Color.FromKnownColor(KnownColor.ControlDark);
            BackColor = Color.FromKnownColor(KnownColor.ControlLightLight);
            View.SelectColor = Color.FromKnownColor(KnownColor.Highlight);
            View.SelectTextColor = Color.FromKnownColor(KnownColor.HighlightText);

        }
        public void UseWindowsLookXP() {
            HeaderColor = Color.FromArgb(249, 250, 253);
            LightEdgeColor = Color.FromArgb(127, 157, 185);
            DarkEdgeColor = Color.FromArgb(127, 157, 185);
            BackColor = Color.FromKnownColor(KnownColor.ControlLightLight);
            View.SelectColor = Color.FromKnownColor(KnownColor.Highlight);
            View.SelectTextColor = Color.FromKnownColor(KnownColor.HighlightText);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            // Only clicks inside the 20-pixel strip re-sort, and only when the view allows user
            // sorting.
            if (!View.UserSort)
                return;

            if (e.Y >= 20)
                return;

            int s = 0;
            // s counts the tabs at or left of the click: tabs {0,100,200} and X=150 give s=2, the
            // second column.
            foreach (int tab in View.ColumnTabs) {
                if (e.X < tab)
                    break;
                s++;
            }
            // Clicking the sorted column again negates Sorting (2 becomes -2); any other column
            // starts at +s.
            if (View.Sorting == s || View.Sorting == -s)
                View.Sorting *= -1;
            else View.Sorting = s;

            if (colIsIpAddress != null) {
                // Math.Abs(Sorting)-1 turns the signed one-based column back into an array index.
                View.ColIsIpAddress = colIsIpAddress[Math.Abs(View.Sorting)-1];
            }

            View.Sort();

            Invalidate();
            View.Invalidate();
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            View.Size = new Size(Width, Height - 20);
            UpdateHeadersWidth();
        }

        /// <summary>
        /// Draws the left edge, then the raised header band and, per column, its caption, a
        /// separator and, on the sorted column, a small triangle; the band is drawn only once
        /// ColumnTabs exists.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {

            Pen LightPen = new Pen(LightEdgeColor);
            Pen DarkPen = new Pen(DarkEdgeColor);
            SolidBrush FGBrush = new SolidBrush(ForeColor);
            SolidBrush BKBrush = new SolidBrush(HeaderColor);
            
            e.Graphics.DrawLine(DarkPen, 0, 0, 0, Height);
            if (View.ColumnTabs != null) {
                
                e.Graphics.DrawLine(LightPen, 0, 0, Width, 0);
                e.Graphics.DrawLine(LightPen, 0, 0, 0, 20);
                e.Graphics.DrawLine(DarkPen, 0, 19, Width, 19);
                e.Graphics.FillRectangle(BKBrush, 1, 1, Width - 2, 18);
                int i = 0;
                foreach (string str in Headers) {
                    // Right bound of the column: the next tab, or the control width for the last
                    // column.
                    int next = (i + 1 < View.ColumnTabs.Length) ? View.ColumnTabs[i + 1] : Width;
                    int middle = (next + View.ColumnTabs[i]) / 2;
                    SizeF size = e.Graphics.MeasureString(str, Font);

                    if (i + 1 < Headers.Length) {
                        // Captions other than the last are drawn into a rectangle a column wide so
                        // long text is clipped at the next column.
                        RectangleF rec = new RectangleF(View.ColumnTabs[i] + 4, 2, View.ColumnTabs[i + 1] + 4 - View.ColumnTabs[i], Font.Height);
                        e.Graphics.DrawString(str, Font, FGBrush, rec);
                    }
                    else {
                        e.Graphics.DrawString(str, Font, FGBrush, View.ColumnTabs[i] + 4, 2);
                    }

                    // The first column starts at 0 and gets no separator; the others get a dark
                    // line plus a light line one pixel to its right.
                    if (View.ColumnTabs[i] > 0) {
                        using (Pen pen = new Pen(DarkEdgeColor))
                            e.Graphics.DrawLine(pen, View.ColumnTabs[i], 0, View.ColumnTabs[i], 20);
                        using (Pen lightPen = new Pen(LightEdgeColor))
                            e.Graphics.DrawLine(lightPen, View.ColumnTabs[i] + 1, 0, View.ColumnTabs[i] + 1, 20);
                    }

                    // The indicator sits 10 pixels to the right of the caption text, with its top
                    // at y=6.
                    int X = View.ColumnTabs[i] + 4 + (int)size.Width + 10;
                    int Y = 6;

                    // Positive Sorting draws a triangle with its point downward, negative Sorting
                    // one with its point upward; each is 7 pixels wide and tall.
                    if (View.Sorting == i + 1) {
                        e.Graphics.DrawLine(DarkPen, X, Y, X + 3, Y + 7);
                        e.Graphics.DrawLine(LightPen, X + 4, Y + 7, X + 7, Y);
                        e.Graphics.DrawLine(DarkPen, X, Y, X + 7, Y);
                    }
                    else if (View.Sorting == -(i + 1)) {
                        e.Graphics.DrawLine(DarkPen, X, Y + 7, X + 3, Y);
                        e.Graphics.DrawLine(LightPen, X + 4, Y, X + 7, Y + 7);
                        e.Graphics.DrawLine(DarkPen, X, Y + 7, X + 7, Y + 7);
                    }
                    i++;
                }
            }
            LightPen.Dispose();
            DarkPen.Dispose();
            FGBrush.Dispose();
            BKBrush.Dispose();
            base.OnPaint(e);
        }

        /// <summary>
        /// Hides the base Size, so only callers using this type see it; it also resizes the view to
        /// one pixel narrower and 20 pixels shorter.
        /// </summary>
        public new Size Size {
            get {
                return base.Size;
            }
            set {
                base.Size = value;
                View.Size = new Size(Width - 1, Height - 20);
            }
        }

        /// <summary>
        /// Lays out the tabs: if all are zero, they are spread evenly (width 300, three columns: 0,
        /// 100, 200). Otherwise a width change is split equally across the columns and added to
        /// each non-zero tab, so 300 to 360 gives 0, 120, 220; the division remainder is dropped.
        /// </summary>
        void UpdateHeadersWidth() {
            // A zero width would lay every tab at 0, so layout waits for a real size.
            if (Width == 0)
                return;
            bool prelayout = true;

            for (int i = 0; i < headers.Length; i++) {
                if (View.ColumnTabs[i] != 0) {
                    prelayout = false;
                    break;
                }
            }

            if (m_lastHeaderWidth <= 0) {
                m_lastHeaderWidth = Width;
            }
            if (prelayout) {
                for (int i = 0; i < headers.Length; i++) {
                    View.ColumnTabs[i] = (i * Width) / headers.Length;
                }
            }
            else if (m_lastHeaderWidth != Width) {
                int d = Width - m_lastHeaderWidth;
                d /= headers.Length;
                for (int i = 0; i < headers.Length; i++) {
                    if (View.ColumnTabs[i] != 0) {
                        View.ColumnTabs[i] += d;
                    }
                }
                m_lastHeaderWidth = Width;
            }
        }

        void View_ScrollBarVisible(object sender, bool visible) {
            if (this.ScrollBarVisible != null) {
                ScrollBarVisible(this, visible);
            }
        }

        /// <summary>
        /// Subscribers replace the default. Otherwise the header row and each top-level node are
        /// copied as tab-separated lines, with the final newline trimmed.
        /// </summary>
        void View_CopyToClipboard(object sender) {
            if (this.CopyToClipboard != null) {
                CopyToClipboard(this);
            }
            else {
                string clipBoardContent = "";
                if (headers.Length > 0) {
                    clipBoardContent += headers[0];
                    for (int i = 1; i < headers.Length; i++) {
                        clipBoardContent += "\t" + headers[i];
                    }
                    clipBoardContent += "\n";
                }
                for (int i = 0; i < Nodes.Count; i++) {
                    TreeNode node = Nodes.Item(i);
                    if (node != null) {
                        if (headers.Length > 0) {
                            clipBoardContent += node.GetText(0);
                            for (int j = 1; j < headers.Length; j++) {
                                clipBoardContent += "\t" + node.GetText(j);
                            }
                            clipBoardContent += "\n";
                        }
                    }
                }
                if (clipBoardContent.EndsWith("\n")) {
                    clipBoardContent = clipBoardContent.Substring(0, clipBoardContent.Length - 1);
                }
                // The true argument asks Windows Forms to keep the text on the clipboard after the
                // application exits.
                Clipboard.SetDataObject(clipBoardContent, true);
            }
        }

        /// <summary>
        /// The view always gets a menu: the subscriber's, or a new empty one.
        /// </summary>
        ContextMenu View_GetContextMenu() {
            if (this.GetContextMenu != null) {
                return GetContextMenu();
            }
            else {
                return new ContextMenu();
            }
        }

        /// <summary>
        /// Generiert den Tooltiptext für die TreeNode
        /// und setzt das eigene Tooltip Property der TreeNode
        /// </summary>
        /// <param name="node">TreeNode</param>
        public void GenerateToolTipText(TreeNode node) {
            // Builds one "caption: cell" line per column for the node, then trims the final
            // newline.
            string clipBoardContent = "";
            string title = "";
            string value = "";
            for (int j = 0; j < headers.Length; j++) {
                title = headers[j];
                value = node.GetText(j);
                clipBoardContent += title + ": " + value + "\n";
            }
            if (clipBoardContent.EndsWith("\n")) {
                clipBoardContent = clipBoardContent.Substring(0, clipBoardContent.Length - 1);
            }
            node.ToolTipText = clipBoardContent;
        }

        protected override void Dispose(bool disposing) {

            base.Dispose(disposing);
        }
    }
}
