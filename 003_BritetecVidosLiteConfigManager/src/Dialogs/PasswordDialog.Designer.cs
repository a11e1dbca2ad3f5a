namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    partial class PasswordDialog
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordDialog));
            this.m_textBoxCurrentPassword = new Design.IxdalinStyle2018.TextBox();
            this.m_buttonOK = new Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Design.IxdalinStyle2018.Button();
            this.m_checkBoxRemember = new Design.IxdalinStyle2018.CheckBox();
            this.SuspendLayout();
            // 
            // PasswordDialog
            // 
            this.Width = Design.IxdalinStyle2018.WinUtil.REM(25);
            // 
            // m_textBoxCurrentPassword
            // 
            this.m_textBoxCurrentPassword.Enabled = false;
            this.m_textBoxCurrentPassword.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.m_textBoxCurrentPassword.Location = new System.Drawing.Point(Design.IxdalinStyle2018.WinUtil.REM_0_5, Design.IxdalinStyle2018.WinUtil.REM_0_5);
            this.m_textBoxCurrentPassword.Name = "m_textBoxCurrentPassword";
            this.m_textBoxCurrentPassword.PasswordChar = '*';
            this.m_textBoxCurrentPassword.Width = this.Width - Design.IxdalinStyle2018.WinUtil.REM_1;
            this.m_textBoxCurrentPassword.TabIndex = 1;
            this.m_textBoxCurrentPassword.TextChanged += new System.EventHandler(this.m_textBoxCurrentPassword_TextChanged);
            this.m_textBoxCurrentPassword.Label = "Current password";
            this.m_passwordEdit = new Britetec.VidosLite.ConfigManager.Controls.PasswordEdit();
            this.m_passwordEdit.Location = new System.Drawing.Point(Design.IxdalinStyle2018.WinUtil.REM_0_5, m_textBoxCurrentPassword.Bottom + Design.IxdalinStyle2018.WinUtil.REM_0_5);
            this.m_passwordEdit.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
            this.m_passwordEdit.Width = this.Width - Design.IxdalinStyle2018.WinUtil.REM_1;
            this.m_passwordEdit.MaxLength = 32;
            this.m_passwordEdit.TabIndex = 2;
            this.m_passwordEdit.CharsDenied = "@:<>";
            this.m_passwordEdit.passwordChanged += new Britetec.VidosLite.ConfigManager.Controls.PasswordEdit.PasswordChangedEvent(this.OnPasswordChanged);
            // 
            // m_checkBoxRemember
            // 
            this.m_checkBoxRemember.AutoSize = true;
            this.m_checkBoxRemember.Location = new System.Drawing.Point(Design.IxdalinStyle2018.WinUtil.REM_0_5, m_passwordEdit.Bottom);
            this.m_checkBoxRemember.Name = "m_checkBoxRemember";
            this.m_checkBoxRemember.TabIndex = 5;
            this.m_checkBoxRemember.Text = "Remember";
            this.m_checkBoxRemember.UseVisualStyleBackColor = true;
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(this.Width - m_buttonCancel.Width - Design.IxdalinStyle2018.WinUtil.REM_1, m_checkBoxRemember.Bottom + Design.IxdalinStyle2018.WinUtil.REM_1);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Cancel";
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonOK.Location = new System.Drawing.Point(m_buttonCancel.Left - m_buttonOK.Width - Design.IxdalinStyle2018.WinUtil.REM_0_5, m_checkBoxRemember.Bottom + Design.IxdalinStyle2018.WinUtil.REM_1);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.TabIndex = 3;
            this.m_buttonOK.Text = "OK";
            // 
            // PasswordDialog
            // 
            this.AcceptButton = this.m_buttonOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(this.Width, m_buttonCancel.Bottom + Design.IxdalinStyle2018.WinUtil.REM_0_5);
            this.Controls.Add(this.m_checkBoxRemember);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_textBoxCurrentPassword);
            this.Controls.Add(this.m_passwordEdit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordDialog";
            this.BackColor = Design.IxdalinColors.IxdalinWhite;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Password";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Controls.PasswordEdit m_passwordEdit;
        private Design.IxdalinStyle2018.TextBox m_textBoxCurrentPassword;
        private Design.IxdalinStyle2018.Button m_buttonOK;
        private Design.IxdalinStyle2018.Button m_buttonCancel;
        private Design.IxdalinStyle2018.CheckBox m_checkBoxRemember;
        public System.Security.SecureString OldPassword
        {
            set
            {
                m_oldPassword = value;
                m_textBoxCurrentPassword.Enabled = m_oldPassword.Length > 0;
            }
        }
        public string Password
        {
            get { return m_passwordEdit.Password; }
        }
        public bool Remember
        {
            get { return m_checkBoxRemember.Checked; }
        }
    }
}
