using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// A list view cell that works as a check box: its text shows the state (a check mark while
    /// checked, empty while hidden), and CheckedChanged follows every change of Checked.
    /// </summary>
    public class CheckBoxListViewSubItem : ListViewItem.ListViewSubItem
    {
        private bool m_checked;
        private bool m_visible = true;

        public event EventHandler CheckedChanged;

        public CheckBoxListViewSubItem(ListViewItem owner) : base(owner, "")
        {
            UpdateText();
        }

        public bool Checked
        {
            get { return m_checked; }
            set
            {
                if (m_checked == value)
                    return;
                m_checked = value;
                UpdateText();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Enabled { get; set; } = true;

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                m_visible = value;
                UpdateText();
            }
        }

        private void UpdateText()
        {
            Text = !m_visible ? "" : m_checked ? "\u2611" : "\u2610";
        }
    }
}
