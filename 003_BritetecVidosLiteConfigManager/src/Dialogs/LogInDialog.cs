/*
 * Shows a login form in which a user is picked from a fixed drop-down list and a password is typed
 * into a masked box, then returns both as strings through User and Password. The caller fills the
 * list with SetUsers and may preselect an entry with SelectUser before showing the form. OK and
 * Cancel set the dialog result and are also the Accept and Cancel buttons, so Enter and Escape
 * close the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Icons;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class LogInDialog : System.Windows.Forms.Form
	{
		public string User
		{
			get
			{
				// With the DropDownList style, the text is the selected item, or empty when
				// nothing is selected.
				return m_comboBoxUser.Text;
			}
		}

		public string Password
		{
			get
			{
				return m_textBoxPassword.Text;
			}
		}


		private string tr(string text)
		{
			return Britetec.Translator.Translate("LogInDialog", text);
		}

		public LogInDialog()
		{
			InitializeComponent();

			// Captions are translated after InitializeComponent, so they overwrite the designer's
			// literal texts.
			this.Text = tr("Login");
			m_labelUser.Text = tr("User");
			m_labelPassword.Text = tr("Password");
			m_buttonOk.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");

			m_buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

			IxdalinDialog.SetStartPosition(this);
			this.BackColor = ColorScheme.DialogBackgroundColor;
			this.Icon = IconManager.CmIcon;
		}

		public void SetUsers(string[] users)
		{
			// AddRange appends, so calling SetUsers twice lists the names twice.
			m_comboBoxUser.Items.AddRange(users);
		}

		public void SetUsers(System.Collections.Specialized.StringCollection users)
		{
			// The StringCollection is copied into an array of the same size so it can reuse the
			// array overload.
			string[] array = new string[users.Count];
			users.CopyTo(array, 0);
			SetUsers(array);
		}

		public void SelectUser(string name)
		{
			// An unknown name falls back to the first entry; with an empty list nothing is
			// selected and User returns an empty string.
			if (m_comboBoxUser.Items.IndexOf(name) >= 0)
				m_comboBoxUser.SelectedItem = name;
			else
			{
				if (m_comboBoxUser.Items.Count > 0)
					m_comboBoxUser.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogInDialog));
			this.m_labelUser = new System.Windows.Forms.Label();
			this.m_comboBoxUser = new System.Windows.Forms.ComboBox();
			this.m_labelPassword = new System.Windows.Forms.Label();
			this.m_textBoxPassword = new System.Windows.Forms.TextBox();
			this.m_buttonOk = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_labelUser
			// 
			this.m_labelUser.AutoSize = true;
			this.m_labelUser.Location = new System.Drawing.Point(12, 9);
			this.m_labelUser.Name = "m_labelUser";
			this.m_labelUser.Size = new System.Drawing.Size(29, 13);
			this.m_labelUser.TabIndex = 0;
			this.m_labelUser.Text = "User";
			// 
			// m_comboBoxUser
			// 
			this.m_comboBoxUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_comboBoxUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxUser.FormattingEnabled = true;
			this.m_comboBoxUser.Location = new System.Drawing.Point(133, 6);
			this.m_comboBoxUser.Name = "m_comboBoxUser";
			this.m_comboBoxUser.Size = new System.Drawing.Size(161, 21);
			this.m_comboBoxUser.TabIndex = 0;
			// 
			// m_labelPassword
			// 
			this.m_labelPassword.AutoSize = true;
			this.m_labelPassword.Location = new System.Drawing.Point(12, 43);
			this.m_labelPassword.Name = "m_labelPassword";
			this.m_labelPassword.Size = new System.Drawing.Size(53, 13);
			this.m_labelPassword.TabIndex = 2;
			this.m_labelPassword.Text = "Password";
			// 
			// m_textBoxPassword
			// 
			this.m_textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_textBoxPassword.Location = new System.Drawing.Point(133, 40);
			this.m_textBoxPassword.Name = "m_textBoxPassword";
			this.m_textBoxPassword.PasswordChar = '*';
			this.m_textBoxPassword.Size = new System.Drawing.Size(161, 20);
			this.m_textBoxPassword.TabIndex = 1;
			// 
			// m_buttonOk
			// 
			this.m_buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonOk.Location = new System.Drawing.Point(133, 78);
			this.m_buttonOk.Name = "m_buttonOk";
			this.m_buttonOk.Size = new System.Drawing.Size(75, 23);
			this.m_buttonOk.TabIndex = 2;
			this.m_buttonOk.Text = "OK";
			this.m_buttonOk.UseVisualStyleBackColor = true;
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_buttonCancel.Location = new System.Drawing.Point(219, 78);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.m_buttonCancel.TabIndex = 3;
			this.m_buttonCancel.Text = "Cancel";
			this.m_buttonCancel.UseVisualStyleBackColor = true;
			// 
			// LogInDialog
			// 
			this.AcceptButton = this.m_buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_buttonCancel;
			this.ClientSize = new System.Drawing.Size(302, 109);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOk);
			this.Controls.Add(this.m_textBoxPassword);
			this.Controls.Add(this.m_labelPassword);
			this.Controls.Add(this.m_comboBoxUser);
			this.Controls.Add(this.m_labelUser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogInDialog";
			this.Text = "Login";
			this.ResumeLayout(false);
			this.PerformLayout();

        }
		#endregion

		private System.ComponentModel.IContainer components;
		private Label m_labelUser;
		private ComboBox m_comboBoxUser;
		private Label m_labelPassword;
		private TextBox m_textBoxPassword;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOk;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
	}
}
