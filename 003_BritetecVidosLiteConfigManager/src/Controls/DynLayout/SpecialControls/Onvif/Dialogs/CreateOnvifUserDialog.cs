/*
 * Modal form that collects a name, a password entered twice and a role for a new ONVIF user. It
 * exposes them through read-only properties. Every edit reruns one check that enables OK only when
 * the input is complete and both passwords match. The labels and role names are translated, while
 * each role item keeps its English name as its tag.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Dialogs
{
    public partial class CreateOnvifUserDialog : System.Windows.Forms.Form
    {
        public string Username { get { return m_textBoxName.Text; } }
        public string Password { get { return m_textBoxPassword.Text; } }
        /// <summary>
        /// Returns the untranslated role name stored as the tag of the selected item, or "" when
        /// nothing is selected.
        /// </summary>
        public string UserLevel
        {
            get
            {
                if (m_comboBoxUserLevel.SelectedItem == null)
                    return "";
                else
                    return ((Britetec.Controls.ComboBoxItem)m_comboBoxUserLevel.SelectedItem).Tag.ToString();
            }
        }

        private string tr(string text)
        {
            return Britetec.Translator.Translate("CreateOnvifUserDialog", text);
        }

        /// <summary>
        /// True only while the constructor runs, so setting the default role does not trigger the
        /// OK check. OK therefore stays disabled, as the designer leaves it, until the user edits a
        /// field.
        /// </summary>
        private bool m_init = true;

        public CreateOnvifUserDialog()
        {
            InitializeComponent();
            BackColor = ColorScheme.DialogBackgroundColor;

            this.Text = tr("Add User");
            m_labelName.Text = tr("Name");
            m_labelPassword.Text = tr("Password");
            m_labelPasswordRepeat.Text = tr("Confirm password");
            m_labelUserLevel.Text = tr("Role");
            m_buttonOk.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            m_comboBoxUserLevel.Items.Add(new Britetec.Controls.ComboBoxItem(tr("Administrator"), "Administrator"));
            m_comboBoxUserLevel.Items.Add(new Britetec.Controls.ComboBoxItem(tr("Operator"), "Operator"));
            m_comboBoxUserLevel.Items.Add(new Britetec.Controls.ComboBoxItem(tr("User"), "User"));
            m_comboBoxUserLevel.Items.Add(new Britetec.Controls.ComboBoxItem(tr("Anonymous"), "Anonymous"));
            // Operator, the second item, is the default role.
            m_comboBoxUserLevel.SelectedIndex = 1;

            m_init = false;
        }

        private void CheckEnableButtonOk()
        {
            if (m_init)
                return;
            // OK needs a non-empty name, a non-empty password equal to its confirmation, and a
            // selected role. For example, "abc" with "abd" keeps it disabled.
            m_buttonOk.Enabled = m_textBoxName.Text.Length > 0
                && m_textBoxPassword.Text.Length > 0
                && m_textBoxPassword.Text == m_textBoxPasswordRepeat.Text
                && m_comboBoxUserLevel.Text.Length > 0;
        }

        /// <summary>
        /// Every input handler reruns the same check, so the OK state always reflects all four
        /// fields.
        /// </summary>
        private void m_textBoxName_TextChanged(object sender, EventArgs e)
        {
            CheckEnableButtonOk();
        }

        private void m_textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            CheckEnableButtonOk();
        }

        private void m_textBoxPasswordRepeat_TextChanged(object sender, EventArgs e)
        {
            CheckEnableButtonOk();
        }

        private void m_comboBoxUserLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckEnableButtonOk();
        }
    }
}
