/*
 * Lets the user choose one string from a list in a resizable modal dialog, then reports the chosen
 * index or item after OK. OK starts disabled and follows the selection through a
 * SelectedIndexChanged handler. The Items setter selects the first entry, which fires that handler
 * and enables OK, so an empty list leaves OK disabled. The inner ComboBox and OK button are
 * exposed so callers can adjust them before showing the dialog.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Lets the user pick one entry of a list (or type one when the owner allows it). OK is
    /// enabled once an entry is selected.
    /// </summary>
    public class ComboBoxDialog : Form
    {
        private readonly Label m_label = new Label();
        private readonly ComboBox m_comboBox = new ComboBox();
        private readonly Button m_buttonOK = new Button();
        private readonly Button m_buttonCancel = new Button();

        static string tr(string text) => Translator.Translate("ComboBoxDialog", text);

        public ComboBoxDialog(List<string> items, string caption, string labelText)
        {
            Text = caption;
            BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 130);
            MinimumSize = new Size(250, 170);

            m_label.SetBounds(12, 8, 376, 40);
            // The label is anchored on all four sides, so it takes any extra height when the
            // dialog is enlarged, while the combo box and buttons, anchored to the bottom, move
            // down with that edge.
            m_label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            m_label.Text = labelText;
            m_comboBox.SetBounds(12, 52, 376, 24);
            m_comboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Keeps OK in step with the selection: a SelectedIndex of -1 disables it and any entry
            // enables it.
            m_comboBox.SelectedIndexChanged += (s, e) => m_buttonOK.Enabled = m_comboBox.SelectedIndex >= 0;
            m_buttonOK.SetBounds(140, 88, 120, 30);
            m_buttonOK.Anchor = m_buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_buttonOK.Text = tr("OK");
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonOK.Enabled = false;
            m_buttonCancel.SetBounds(268, 88, 120, 30);
            m_buttonCancel.Text = tr("Cancel");
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { m_label, m_comboBox, m_buttonOK, m_buttonCancel });
            AcceptButton = m_buttonOK;
            CancelButton = m_buttonCancel;

            // The Items setter calls ToArray on its value and would throw on null, so with null
            // the list simply stays empty and OK stays disabled.
            if (items != null)
                Items = items;
            IxdalinDialog.SetStartPosition(this);
        }

        public ComboBox ComboBox => m_comboBox;
        public Button ButtonOK => m_buttonOK;

        /// <summary>
        /// Replaces the entries; the first one is selected.
        /// </summary>
        public List<string> Items
        {
            set
            {
                m_comboBox.Items.Clear();
                m_comboBox.Items.AddRange(value.ToArray());
                // Selecting index 0 raises SelectedIndexChanged, which enables OK; an empty list
                // selects nothing.
                if (m_comboBox.Items.Count > 0)
                    m_comboBox.SelectedIndex = 0;
            }
        }

        public int SelectedIndex => m_comboBox.SelectedIndex;
        public object SelectedItem => m_comboBox.SelectedItem;
    }
}
