/*
 * A form that takes a new password and makes the user retype the current one when one exists,
 * enabling OK only when its checks pass. CheckOkButton runs again whenever the current-password
 * box or the PasswordEdit changes. Callers set OldPassword before showing the form and read
 * Password and Remember after it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public partial class PasswordDialog : Form
    {
        /// <summary>
        /// Starts empty, so if OldPassword is never set, no current password is required.
        /// </summary>
        System.Security.SecureString m_oldPassword = new System.Security.SecureString();

        static private string tr(string text)
        {
            return Translator.Translate("PasswordDialog", text);
        }


        public PasswordDialog()
        {
            InitializeComponent();

            Icon = Icons.IconManager.GetIcon("keys");

            this.BackColor = ColorScheme.DialogBackgroundColor;

            m_textBoxCurrentPassword.Label = tr("Current password");
            m_checkBoxRemember.Text = tr("Remember");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            // Passing false skips every check, so OK stays disabled until the first edit.
            CheckOkButton(false);
        }

        private void CheckOkButton(bool changed = true)
        {
            bool enable = false;
            if(changed)
            {
                // Example: the stored password is non-empty and the retyped text differs, so OK
                // stays disabled whatever the new-password boxes hold.
                if (m_oldPassword.Length > 0)
                    enable = SecureStringTools.IsEqual(m_oldPassword, m_textBoxCurrentPassword.Text);
                else
                    enable = true;
                if (enable)
                {
                    // When both new-password boxes are empty the policy check is skipped and OK
                    // stays enabled, so the dialog can be accepted without a new password.
                    if (m_passwordEdit.TextBoxPassword1.Text.Length != 0 || m_passwordEdit.TextBoxPassword2.Text.Length != 0)
                    {
                        Controls.PasswordEdit.InvalidStatus invalidStatus = 0;
                        Controls.PasswordEdit.PolicyCheck policyCheck = 0;
                        // Only the boolean result is used; the status and policy details are
                        // discarded.
                        enable = m_passwordEdit.IsValid(out invalidStatus, out policyCheck);
                    }
                }
            }
            m_buttonOK.Enabled = enable;
        }

        private void m_textBoxCurrentPassword_TextChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        private void OnPasswordChanged(Controls.PasswordEdit sender)
        {
            CheckOkButton();
        }

    }
}
