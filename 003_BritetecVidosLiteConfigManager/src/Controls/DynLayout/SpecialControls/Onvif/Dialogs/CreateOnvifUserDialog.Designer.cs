namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Dialogs
{
    partial class CreateOnvifUserDialog
    {
        /// <summary>
        /// Required designer variable.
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
            this.m_labelName = new System.Windows.Forms.Label();
            this.m_textBoxName = new System.Windows.Forms.TextBox();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.m_textBoxPassword = new System.Windows.Forms.TextBox();
            this.m_labelPasswordRepeat = new System.Windows.Forms.Label();
            this.m_textBoxPasswordRepeat = new System.Windows.Forms.TextBox();
            this.m_labelUserLevel = new System.Windows.Forms.Label();
            this.m_comboBoxUserLevel = new System.Windows.Forms.ComboBox();
            this.m_buttonOk = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.SuspendLayout();
            // 
            // m_labelName
            // 
            this.m_labelName.AutoSize = true;
            this.m_labelName.Location = new System.Drawing.Point(12, 19);
            this.m_labelName.Name = "m_labelName";
            this.m_labelName.Size = new System.Drawing.Size(35, 13);
            this.m_labelName.TabIndex = 0;
            this.m_labelName.Text = "Name";
            // 
            // m_textBoxName
            // 
            this.m_textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxName.Location = new System.Drawing.Point(183, 16);
            this.m_textBoxName.MaxLength = 32;
            this.m_textBoxName.Name = "m_textBoxName";
            this.m_textBoxName.Size = new System.Drawing.Size(212, 20);
            this.m_textBoxName.TabIndex = 1;
            this.m_textBoxName.TextChanged += new System.EventHandler(this.m_textBoxName_TextChanged);
            // 
            // m_labelPassword
            // 
            this.m_labelPassword.AutoSize = true;
            this.m_labelPassword.Location = new System.Drawing.Point(12, 53);
            this.m_labelPassword.Name = "m_labelPassword";
            this.m_labelPassword.Size = new System.Drawing.Size(53, 13);
            this.m_labelPassword.TabIndex = 2;
            this.m_labelPassword.Text = "Password";
            // 
            // m_textBoxPassword
            // 
            this.m_textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxPassword.Location = new System.Drawing.Point(183, 50);
            this.m_textBoxPassword.MaxLength = 28;
            this.m_textBoxPassword.Name = "m_textBoxPassword";
            this.m_textBoxPassword.PasswordChar = '*';
            this.m_textBoxPassword.Size = new System.Drawing.Size(212, 20);
            this.m_textBoxPassword.TabIndex = 3;
            this.m_textBoxPassword.TextChanged += new System.EventHandler(this.m_textBoxPassword_TextChanged);
            // 
            // m_labelPasswordRepeat
            // 
            this.m_labelPasswordRepeat.AutoSize = true;
            this.m_labelPasswordRepeat.Location = new System.Drawing.Point(12, 87);
            this.m_labelPasswordRepeat.Name = "m_labelPasswordRepeat";
            this.m_labelPasswordRepeat.Size = new System.Drawing.Size(90, 13);
            this.m_labelPasswordRepeat.TabIndex = 4;
            this.m_labelPasswordRepeat.Text = "Confirm password";
            // 
            // m_textBoxPasswordRepeat
            // 
            this.m_textBoxPasswordRepeat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxPasswordRepeat.Location = new System.Drawing.Point(183, 84);
            this.m_textBoxPasswordRepeat.MaxLength = 28;
            this.m_textBoxPasswordRepeat.Name = "m_textBoxPasswordRepeat";
            this.m_textBoxPasswordRepeat.PasswordChar = '*';
            this.m_textBoxPasswordRepeat.Size = new System.Drawing.Size(212, 20);
            this.m_textBoxPasswordRepeat.TabIndex = 5;
            this.m_textBoxPasswordRepeat.TextChanged += new System.EventHandler(this.m_textBoxPasswordRepeat_TextChanged);
            // 
            // m_labelUserLevel
            // 
            this.m_labelUserLevel.AutoSize = true;
            this.m_labelUserLevel.Location = new System.Drawing.Point(12, 121);
            this.m_labelUserLevel.Name = "m_labelUserLevel";
            this.m_labelUserLevel.Size = new System.Drawing.Size(29, 13);
            this.m_labelUserLevel.TabIndex = 6;
            this.m_labelUserLevel.Text = "Role";
            // 
            // m_comboBoxUserLevel
            // 
            this.m_comboBoxUserLevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboBoxUserLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxUserLevel.FormattingEnabled = true;
            this.m_comboBoxUserLevel.Location = new System.Drawing.Point(183, 118);
            this.m_comboBoxUserLevel.Name = "m_comboBoxUserLevel";
            this.m_comboBoxUserLevel.Size = new System.Drawing.Size(212, 21);
            this.m_comboBoxUserLevel.TabIndex = 7;
            this.m_comboBoxUserLevel.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxUserLevel_SelectedIndexChanged);
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonOk.Enabled = false;
            this.m_buttonOk.Location = new System.Drawing.Point(183, 165);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new System.Drawing.Size(100, 23);
            this.m_buttonOk.TabIndex = 8;
            this.m_buttonOk.Text = "OK";
            this.m_buttonOk.UseVisualStyleBackColor = true;
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(295, 165);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(100, 23);
            this.m_buttonCancel.TabIndex = 9;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // CreateOnvifUserDialog
            // 
            this.AcceptButton = this.m_buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(407, 200);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOk);
            this.Controls.Add(this.m_comboBoxUserLevel);
            this.Controls.Add(this.m_labelUserLevel);
            this.Controls.Add(this.m_textBoxPasswordRepeat);
            this.Controls.Add(this.m_labelPasswordRepeat);
            this.Controls.Add(this.m_textBoxPassword);
            this.Controls.Add(this.m_labelPassword);
            this.Controls.Add(this.m_textBoxName);
            this.Controls.Add(this.m_labelName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateOnvifUserDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add User";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label m_labelName;
        private System.Windows.Forms.TextBox m_textBoxName;
        private System.Windows.Forms.Label m_labelPassword;
        private System.Windows.Forms.TextBox m_textBoxPassword;
        private System.Windows.Forms.Label m_labelPasswordRepeat;
        private System.Windows.Forms.TextBox m_textBoxPasswordRepeat;
        private System.Windows.Forms.Label m_labelUserLevel;
        private System.Windows.Forms.ComboBox m_comboBoxUserLevel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOk;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
    }
}
