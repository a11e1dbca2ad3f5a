/*
 * Extends ListView with a parameterless selectionChanged event that fires once per user gesture
 * rather than once per selection change. A mouse press clears m_selectedIndexChanged,
 * OnSelectedIndexChanged sets it, and the release fires the event only if the flag was set and the
 * left or right button was used. Releasing PageUp, PageDown, Up or Down fires it whether or not
 * the selection actually moved.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class DBListView : ListView
    {
        public delegate void SelectionChangedEvent();
        public event SelectionChangedEvent selectionChanged;

        /// <summary>
        /// Set by any selection change after the latest mouse press; each mouse press resets it, so
        /// a change made with the keyboard earlier does not count for the next click.
        /// </summary>
        private bool m_selectedIndexChanged = false;

        /// <summary>
        /// Builds a new list on every call by scanning all items, so the cost grows with the item
        /// count; the list is empty when nothing is selected.
        /// </summary>
        public List<ListViewItem> SelectedListViewItems
        {
            get
            {
                List<ListViewItem> selectedItms = new List<ListViewItem>();
                foreach (ListViewItem itm in this.Items)
                {
                    if (itm.Selected == true)
                        selectedItms.Add(itm);
                }

                return selectedItms;
            }
        }

        public DBListView() : base () 
        {

        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            m_selectedIndexChanged = false;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (m_selectedIndexChanged == true)
            {
                MouseButtons btn = e.Button;
                if (btn == MouseButtons.Left || btn == MouseButtons.Right)
                {
                    if (selectionChanged != null)
                        selectionChanged();
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            Keys key = e.KeyCode;
            if (key == Keys.PageUp || key == Keys.PageDown || key == Keys.Up || key == Keys.Down)
            {
                if (selectionChanged != null)
                    selectionChanged();
            }
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            m_selectedIndexChanged = true;
            base.OnSelectedIndexChanged(e);
        }        
    }
}
