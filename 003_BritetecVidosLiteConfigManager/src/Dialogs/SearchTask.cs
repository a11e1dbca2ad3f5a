/*
 * Adds find-in-text to a rich text box through a shared SearchOptions object. OnKeyDown is meant
 * to be attached to the box's KeyDown event. Ctrl+F opens a single modeless dialog, which copies
 * its fields into the options on each Find click. F3 runs FindNext with whatever options were
 * stored last, so a search set up in the dialog can be repeated after the dialog is closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary> What to search for, and how. </summary>
    public class SearchOptions
    {
        /// <summary>
        /// Empty text makes FindNext do nothing and return false.
        /// </summary>
        public string Text = string.Empty;
        public bool MatchCase;
        public bool WholeWord;
    }

    /// <summary>
    /// Text search in a rich text box: Ctrl+F opens the search dialog, F3 finds the next
    /// occurrence after the selection, starting again at the top at the end.
    /// </summary>
    public class SearchTask
    {
        private readonly RichTextBox m_richTextBox;
        private readonly SearchOptions m_options;
        private Form m_dialog;

        static string tr(string text) => Translator.Translate("SearchTask", text);

        public SearchTask(RichTextBox richTextBox, SearchOptions options)
        {
            m_richTextBox = richTextBox;
            m_options = options;
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F)
            {
                ShowSearchDialog();
                // Handled stops the box from also processing the key.
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F3)
            {
                FindNext();
                e.Handled = true;
            }
        }

        /// <summary> Selects the next occurrence; false when there is none. </summary>
        public bool FindNext()
        {
            if (string.IsNullOrEmpty(m_options.Text))
                return false;
            // With both flags off this is None, a case-insensitive substring search.
            var finds = (m_options.MatchCase ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None)
                      | (m_options.WholeWord ? RichTextBoxFinds.WholeWord : RichTextBoxFinds.None);
            // Starting after the current selection keeps F3 from finding the same match again.
            int start = m_richTextBox.SelectionStart + m_richTextBox.SelectionLength;
            // Find selects the match it finds. When the selection already ends at the end of the
            // text there is nothing left to search, so the call is skipped.
            int found = start < m_richTextBox.TextLength ? m_richTextBox.Find(m_options.Text, start, finds) : -1;
            // Wraps around. In "abcabc" with the second "abc" selected, start is 6, the first
            // search is skipped, and the search from 0 selects position 0. With start 0 the whole
            // text was already searched, so there is no second pass.
            if (found < 0 && start > 0)
                found = m_richTextBox.Find(m_options.Text, 0, finds);
            if (found >= 0)
                m_richTextBox.ScrollToCaret();
            return found >= 0;
        }

        public void ShowSearchDialog()
        {
            // Only one dialog exists at a time; a second Ctrl+F brings it to the front.
            if (m_dialog != null)
            {
                m_dialog.Activate();
                return;
            }
            var text = new TextBox { Text = m_options.Text, Bounds = new Rectangle(12, 12, 276, 24) };
            var matchCase = new CheckBox { Text = tr("Match case"), Checked = m_options.MatchCase, Bounds = new Rectangle(12, 44, 140, 24) };
            var wholeWord = new CheckBox { Text = tr("Whole word"), Checked = m_options.WholeWord, Bounds = new Rectangle(156, 44, 140, 24) };
            var find = new Button { Text = tr("Find next"), Bounds = new Rectangle(168, 76, 120, 30) };
            // Owner keeps the dialog above the editor's form and closes it with that form;
            // AcceptButton lets Enter run Find next.
            m_dialog = new Form
            {
                Text = tr("Search"),
                BackColor = ColorScheme.DialogBackgroundColor,
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ClientSize = new Size(300, 118),
                ShowInTaskbar = false,
                AcceptButton = find,
                Owner = m_richTextBox.FindForm()
            };
            m_dialog.Controls.AddRange(new Control[] { text, matchCase, wholeWord, find });
            find.Click += (s, e) =>
            {
                m_options.Text = text.Text;
                m_options.MatchCase = matchCase.Checked;
                m_options.WholeWord = wholeWord.Checked;
                if (!FindNext())
                    TopMostMessageBox.Show(string.Format(tr("'{0}' not found."), m_options.Text), tr("Search"));
            };
            // Clearing the field on close lets the next call build a fresh dialog.
            m_dialog.FormClosed += (s, e) => m_dialog = null;
            m_dialog.Show();
        }

        public void KillSearchDialog()
        {
            // Close raises FormClosed, which also clears the field.
            m_dialog?.Close();
            m_dialog = null;
        }
    }
}
