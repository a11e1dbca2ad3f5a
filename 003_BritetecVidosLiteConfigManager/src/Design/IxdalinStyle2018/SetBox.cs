/*
 * An owner-drawn control that holds check items in columns and treats them as one multi-choice
 * value. AddColumn appends items tagged with the next column number. LayoutItems then splits the
 * width evenly between the columns, stacks each column's items in rows and sets Height to the
 * tallest column. Mouse clicks and the Space key both go through Toggle, which enforces read-only
 * and enabled, ends the mixed display and raises TextChanged. SelectedItems reads or writes the
 * choice as indices into the flat item list. OnPaint draws a glyph and text for each item inside
 * its Bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Set of check items laid out in columns; any number of them can be chosen. Each change of
    /// the choice made by the user raises TextChanged. With MultipleValue set (devices differ)
    /// the items show no choice until the user picks one.
    /// </summary>
    public class SetBox : Control, IIxdalinControl, IControl, IStatus
    {
        /// <summary>
        /// Column is set by AddColumn and Bounds by LayoutItems, in client coordinates; Selected
        /// holds the choice even while MultipleValue hides it.
        /// </summary>
        public class Item
        {
            public string Text;
            public bool Selected;
            public int Column;
            public Rectangle Bounds;
        }

        private class SetBoxStyle : IxdalinStyle
        {
            public SetBoxStyle(IIxdalinControl control)
                : base(control, Size.Standard)
            {
            }
        }

        private readonly SetBoxStyle m_style;
        private readonly List<Item> m_items = new List<Item>();
        /// <summary>
        /// The number of AddColumn calls so far; LayoutItems divides the width by it.
        /// </summary>
        private int m_columns;
        /// <summary>
        /// The item that keyboard navigation points at, or -1 when none has been reached yet.
        /// </summary>
        private int m_focusIndex = -1;
        private bool m_readOnly;
        private bool m_multipleValue;

        public event EventHandler ReadOnlyChanged;

        public SetBox()
        {
            // Selectable lets the control take focus for keyboard use; UserPaint with double
            // buffering leaves all drawing to OnPaint, and ResizeRedraw repaints on every size
            // change.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.Selectable | ControlStyles.UserPaint, true);
            m_style = new SetBoxStyle(this);
            Font = m_style.FontContent.Font;
            BackColor = ColorScheme.ControlBackgroundColor;
            Width = IxdalinStyle.ControlWidth;
            TabStop = true;
        }

        public IxdalinStyle Style
        {
            get { return m_style; }
        }

        public string Label { get; set; }

        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                if (m_readOnly != value)
                {
                    m_readOnly = value;
                    ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
                    // The repaint is needed because read-only items are drawn with disabled glyphs
                    // and text.
                    Invalidate();
                }
            }
        }

        public bool MultipleValue
        {
            get { return m_multipleValue; }
            set
            {
                // Setting this leaves each item's Selected untouched; while it is true, every
                // glyph is drawn as mixed.
                m_multipleValue = value;
                Invalidate();
            }
        }

        public ControlStatus Status { get; private set; }

        public bool HasStatusArea
        {
            get { return false; }
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            Status = state;
            Invalidate();
        }

        /// <summary>
        /// Indices of the chosen items, in item order.
        /// </summary>
        public List<int> SelectedItems
        {
            get
            {
                // Items are stored in the order their columns were added, so indices run down one
                // column and then on to the next; with columns {A, B} and {C}, item C has index 2.
                List<int> selected = new List<int>();
                for (int ix = 0; ix < m_items.Count; ix++)
                {
                    if (m_items[ix].Selected)
                        selected.Add(ix);
                }
                return selected;
            }
            set
            {
                for (int ix = 0; ix < m_items.Count; ix++)
                    m_items[ix].Selected = value != null && value.Contains(ix);
                Invalidate();
            }
        }

        /// <summary>
        /// Adds a column with one item per text.
        /// </summary>
        public void AddColumn(IEnumerable<string> texts)
        {
            // An empty sequence still counts as a column and takes its share of the width.
            foreach (string text in texts)
                m_items.Add(new Item { Text = text, Column = m_columns });
            // The column number is assigned before the counter moves, so columns are numbered from
            // 0.
            m_columns++;
            LayoutItems();
        }

        public virtual void Clear()
        {
            m_items.Clear();
            m_columns = 0;
            m_focusIndex = -1;
            LayoutItems();
        }

        private int RowHeight
        {
            // One row is the font height plus half a rem, and the glyph and text are centred
            // inside it.
            get { return Font.Height + WinUtil.REM_0_5; }
        }

        private void LayoutItems()
        {
            int rows = 0;
            // Integer division drops the remainder; for example, Width 301 with 3 columns gives
            // columns 100 pixels wide and leaves 1 pixel unused.
            int columnWidth = m_columns > 0 ? Width / m_columns : Width;
            for (int column = 0; column < m_columns; column++)
            {
                int row = 0;
                foreach (Item item in m_items.Where(i => i.Column == column))
                {
                    // Row positions restart at 0 in each column, so columns line up at the top.
                    item.Bounds = new Rectangle(column * columnWidth, row * RowHeight, columnWidth, RowHeight);
                    row++;
                }
                rows = Math.Max(rows, row);
            }
            // The height is never less than one row, even when there are no items.
            Height = Math.Max(RowHeight, rows * RowHeight);
            Invalidate();
        }

        private void Toggle(int index)
        {
            // An index of -1 from a click that misses every item falls into this guard, as do
            // clicks while read-only or disabled.
            if (m_readOnly || !Enabled || index < 0 || index >= m_items.Count)
                return;
            if (m_multipleValue)
                m_multipleValue = false;
            m_items[index].Selected = !m_items[index].Selected;
            m_focusIndex = index;
            Invalidate();
            // TextChanged serves as the change event; Text itself is not altered.
            OnTextChanged(EventArgs.Empty);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Focus is taken before the toggle, so the box gains focus even when the click misses
            // every item or the box is read-only.
            Focus();
            Toggle(m_items.FindIndex(i => i.Bounds.Contains(e.Location)));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            // Without this, Up and Down would move focus to another control instead of reaching
            // OnKeyDown.
            return key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (m_items.Count == 0)
                return;
            switch (e.KeyCode)
            {
                case Keys.Down:
                    // Navigation follows the flat item order, so Down from the last item of one
                    // column moves to the first item of the next; from -1 it goes to item 0.
                    m_focusIndex = Math.Min(m_items.Count - 1, m_focusIndex + 1);
                    Invalidate();
                    break;
                case Keys.Up:
                    m_focusIndex = Math.Max(0, m_focusIndex - 1);
                    Invalidate();
                    break;
                case Keys.Space:
                    // Space with no focused item toggles item 0.
                    Toggle(Math.Max(0, m_focusIndex));
                    break;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The layout depends on Width, so it must be redone after a resize; an empty box keeps
            // the one-row height from its last layout.
            if (m_items.Count > 0)
                LayoutItems();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            // Read-only items are drawn like disabled ones.
            bool active = Enabled && !m_readOnly;
            for (int ix = 0; ix < m_items.Count; ix++)
            {
                Item item = m_items[ix];
                // The mixed glyph always uses its normal state, even when the box is disabled or
                // read-only.
                System.Windows.Forms.VisualStyles.CheckBoxState state = m_multipleValue
                    ? System.Windows.Forms.VisualStyles.CheckBoxState.MixedNormal
                    : item.Selected
                        ? (active ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.CheckedDisabled)
                        : (active ? System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedDisabled);
                Size glyph = CheckBoxRenderer.GetGlyphSize(e.Graphics, state);
                // The glyph sits 2 pixels in from the item's left edge and is centred vertically
                // in the row.
                Point at = new Point(item.Bounds.X + 2, item.Bounds.Y + (item.Bounds.Height - glyph.Height) / 2);
                CheckBoxRenderer.DrawCheckBox(e.Graphics, at, state);
                // The text starts 4 pixels after the glyph; its width is the item width minus the
                // glyph and 6 pixels, so it ends exactly at the item's right edge.
                Rectangle textRect = new Rectangle(at.X + glyph.Width + 4, item.Bounds.Y, item.Bounds.Width - glyph.Width - 6, item.Bounds.Height);
                TextRenderer.DrawText(e.Graphics, item.Text, Font, textRect, active ? ForeColor : ColorScheme.TextDisabled,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                // The focus rectangle spans the whole item and is drawn only while the control has
                // focus.
                if (Focused && ix == m_focusIndex)
                    ControlPaint.DrawFocusRectangle(e.Graphics, item.Bounds);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_style.Dispose();
            base.Dispose(disposing);
        }
    }
}
