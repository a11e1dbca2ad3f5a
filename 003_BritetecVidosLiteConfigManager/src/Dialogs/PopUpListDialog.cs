/*
 * Shows a caption and a list of key/value pairs in a borderless, always-on-top window, and reports
 * a choice by its key rather than by its index. The constructor fills the list once, and setting
 * Sorted to true afterwards reorders it by display text. Both child controls send MouseLeave to
 * one handler, which raises mouseLeave only when the pointer is outside the whole window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Borderless list that opens at the cursor. Clicking an entry raises selectedIndexChanged with
    /// its key; leaving the window raises mouseLeave.
    /// </summary>
    public class PopUpListDialog : Form
    {
        public delegate void SelectedIndexChangedDelegate(string key);
        public delegate void MouseLeaveDelegate();
        public event SelectedIndexChangedDelegate selectedIndexChanged;
        public event MouseLeaveDelegate mouseLeave;

        private readonly Label m_label = new Label();
        private readonly ListBox m_listBox = new ListBox();

        public PopUpListDialog(string caption, Dictionary<string, string> items)
        {
            BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            // Manual placement means the window opens wherever the caller sets Location.
            StartPosition = FormStartPosition.Manual;
            Size = new Size(320, 220);

            m_label.Dock = DockStyle.Top;
            m_label.Text = caption;
            m_listBox.Dock = DockStyle.Fill;
            m_listBox.IntegralHeight = false;
            m_listBox.DisplayMember = "Value";
            // Entries stay KeyValuePair objects so the click handler can read the key back, while
            // DisplayMember shows only the value.
            m_listBox.Items.AddRange(items.Select(item => (object)item).ToArray());
            m_listBox.Click += (s, e) =>
            {
                // A click while no entry is selected raises nothing.
                if (m_listBox.SelectedItem is KeyValuePair<string, string> item)
                    selectedIndexChanged?.Invoke(item.Key);
            };
            // The label is added last, so it docks to the top first and the list fills what is
            // left.
            Controls.Add(m_listBox);
            Controls.Add(m_label);
            m_listBox.MouseLeave += OnLeave;
            m_label.MouseLeave += OnLeave;
        }

        public bool Sorted
        {
            set
            {
                if (!value)
                    return;
                var items = m_listBox.Items.Cast<KeyValuePair<string, string>>().OrderBy(item => item.Value).Select(item => (object)item).ToArray();
                m_listBox.Items.Clear();
                m_listBox.Items.AddRange(items);
            }
        }

        private void OnLeave(object sender, EventArgs e)
        {
            // Moving from the label into the list also fires MouseLeave, so the cursor is tested
            // against the window bounds to ignore moves that stay inside.
            if (!Bounds.Contains(Cursor.Position))
                mouseLeave?.Invoke();
        }
    }
}
