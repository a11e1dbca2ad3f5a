using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// List view whose cells can be check boxes (CheckBoxListViewSubItem): drawn as such when the
    /// list is owner drawn, toggled by a click on the cell while enabled and visible.
    /// </summary>
    public class CustomListView : ListView
    {
        public CustomListView()
        {
            DoubleBuffered = true;
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            var box = e.SubItem as CheckBoxListViewSubItem;
            if (box == null)
            {
                e.DrawDefault = true;
                return;
            }
            e.DrawBackground();
            if (box.Visible)
            {
                CheckBoxState state = box.Checked
                    ? (box.Enabled ? CheckBoxState.CheckedNormal : CheckBoxState.CheckedDisabled)
                    : (box.Enabled ? CheckBoxState.UncheckedNormal : CheckBoxState.UncheckedDisabled);
                Size glyph = CheckBoxRenderer.GetGlyphSize(e.Graphics, state);
                var location = new Point(e.Bounds.Left + (e.Bounds.Width - glyph.Width) / 2, e.Bounds.Top + (e.Bounds.Height - glyph.Height) / 2);
                CheckBoxRenderer.DrawCheckBox(e.Graphics, location, state);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.SubItem is CheckBoxListViewSubItem box && box.Enabled && box.Visible)
            {
                box.Checked = !box.Checked;
                Invalidate(hit.SubItem.Bounds);
            }
        }
    }
}
