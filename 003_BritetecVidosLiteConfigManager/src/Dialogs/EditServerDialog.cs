/*
 * Modal form for entering a server URL, a user name and a password typed twice. The Url, User and
 * Password properties read and write the text boxes directly, so a caller fills them before
 * showing the form and reads them back after OK. Each text box's TextChanged handler calls
 * CheckOkButton, which keeps the OK button in step with the input. OK starts disabled in the
 * designer, so it only becomes usable once that check passes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class EditServerDialog : System.Windows.Forms.Form
	{
		#region UI-Elemente
		private System.Windows.Forms.Label m_labelUrl;
		private System.Windows.Forms.TextBox m_textBoxUrl;
		private System.Windows.Forms.Label m_labelUser;
		private System.Windows.Forms.TextBox m_textBoxUser;
		private System.Windows.Forms.TextBox m_textBoxConfirmPassword;
		private System.Windows.Forms.TextBox m_textBoxPassword;
		private System.Windows.Forms.Label m_labelConfirmPassword;
		private System.Windows.Forms.Label m_labelPassword;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
		#endregion

		#region Eigenschaften
		/// <summary>
		/// Setting Url raises TextChanged on the box, so the OK state is recalculated right away.
		/// </summary>
		public string Url
		{
			get {return m_textBoxUrl.Text;} 
			set {m_textBoxUrl.Text = value;}
			
		}

		public string User
		{
			get {return m_textBoxUser.Text;} 
			set {m_textBoxUser.Text = value;}
		}

		public string Password
		{
			get {return m_textBoxPassword.Text;} 
			// Both boxes receive the same value, so a prefilled password already passes the match
			// check; filling only one box would leave OK disabled.
			set {m_textBoxPassword.Text = value; m_textBoxConfirmPassword.Text = value;}
		}
		#endregion

		/// <summary>
		///  Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Looks up the caption under the "EditServerDialog" context, so the same English text can
		/// be translated differently per dialog.
		/// </summary>
		private string tr(string text)
		{return Britetec.Translator.Translate("EditServerDialog",text);}

		public EditServerDialog()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			// Captions are set only after InitializeComponent, because the controls do not exist
			// before it runs.
			Text = tr("Server");
			m_labelUrl.Text = tr("URL");
			m_labelUser.Text = tr("User");
			m_labelPassword.Text = tr("Password");
			m_labelConfirmPassword.Text = tr("Confirm password");
			m_buttonOK.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");
			
			// Escape triggers the Cancel button, and the DialogResult values tell the caller which
			// button ended the dialog.
			CancelButton = m_buttonCancel;
			m_buttonOK.DialogResult = DialogResult.OK;
			m_buttonCancel.DialogResult = DialogResult.Cancel;

			IxdalinDialog.SetStartPosition(this);

			Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetIcon("server");

			BackColor =  Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditServerDialog));
			this.m_labelUrl = new System.Windows.Forms.Label();
			this.m_textBoxUrl = new System.Windows.Forms.TextBox();
			this.m_labelUser = new System.Windows.Forms.Label();
			this.m_textBoxUser = new System.Windows.Forms.TextBox();
			this.m_textBoxConfirmPassword = new System.Windows.Forms.TextBox();
			this.m_textBoxPassword = new System.Windows.Forms.TextBox();
			this.m_labelConfirmPassword = new System.Windows.Forms.Label();
			this.m_labelPassword = new System.Windows.Forms.Label();
			this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_labelUrl
			// 
			this.m_labelUrl.AutoSize = true;
			this.m_labelUrl.Location = new System.Drawing.Point(8, 8);
			this.m_labelUrl.MaximumSize = new System.Drawing.Size(160, 0);
			this.m_labelUrl.Name = "m_labelUrl";
			this.m_labelUrl.Size = new System.Drawing.Size(29, 13);
			this.m_labelUrl.TabIndex = 0;
			this.m_labelUrl.Text = "URL";
			// 
			// m_textBoxUrl
			// 
			this.m_textBoxUrl.Location = new System.Drawing.Point(176, 8);
			this.m_textBoxUrl.Name = "m_textBoxUrl";
			this.m_textBoxUrl.Size = new System.Drawing.Size(152, 20);
			this.m_textBoxUrl.TabIndex = 0;
			this.m_textBoxUrl.TextChanged += new System.EventHandler(this.m_textBoxUrl_TextChanged);
			// 
			// m_labelUser
			// 
			this.m_labelUser.AutoSize = true;
			this.m_labelUser.Location = new System.Drawing.Point(8, 40);
			this.m_labelUser.MaximumSize = new System.Drawing.Size(160, 0);
			this.m_labelUser.Name = "m_labelUser";
			this.m_labelUser.Size = new System.Drawing.Size(29, 13);
			this.m_labelUser.TabIndex = 2;
			this.m_labelUser.Text = "User";
			// 
			// m_textBoxUser
			// 
			this.m_textBoxUser.Location = new System.Drawing.Point(176, 40);
			this.m_textBoxUser.Name = "m_textBoxUser";
			this.m_textBoxUser.Size = new System.Drawing.Size(152, 20);
			this.m_textBoxUser.TabIndex = 1;
			this.m_textBoxUser.TextChanged += new System.EventHandler(this.m_textBoxUser_TextChanged);
			// 
			// m_textBoxConfirmPassword
			// 
			this.m_textBoxConfirmPassword.Location = new System.Drawing.Point(176, 104);
			this.m_textBoxConfirmPassword.Name = "m_textBoxConfirmPassword";
			this.m_textBoxConfirmPassword.PasswordChar = '*';
			this.m_textBoxConfirmPassword.Size = new System.Drawing.Size(152, 20);
			this.m_textBoxConfirmPassword.TabIndex = 3;
			this.m_textBoxConfirmPassword.TextChanged += new System.EventHandler(this.m_textBoxConfirmPassword_TextChanged);
			// 
			// m_textBoxPassword
			// 
			this.m_textBoxPassword.Location = new System.Drawing.Point(176, 72);
			this.m_textBoxPassword.Name = "m_textBoxPassword";
			this.m_textBoxPassword.PasswordChar = '*';
			this.m_textBoxPassword.Size = new System.Drawing.Size(152, 20);
			this.m_textBoxPassword.TabIndex = 2;
			this.m_textBoxPassword.TextChanged += new System.EventHandler(this.m_textBoxPassword_TextChanged);
			// 
			// m_labelConfirmPassword
			// 
			this.m_labelConfirmPassword.AutoSize = true;
			this.m_labelConfirmPassword.Location = new System.Drawing.Point(8, 104);
			this.m_labelConfirmPassword.MaximumSize = new System.Drawing.Size(160, 0);
			this.m_labelConfirmPassword.Name = "m_labelConfirmPassword";
			this.m_labelConfirmPassword.Size = new System.Drawing.Size(90, 13);
			this.m_labelConfirmPassword.TabIndex = 17;
			this.m_labelConfirmPassword.Text = "Confirm password";
			// 
			// m_labelPassword
			// 
			this.m_labelPassword.AutoSize = true;
			this.m_labelPassword.Location = new System.Drawing.Point(8, 72);
			this.m_labelPassword.MaximumSize = new System.Drawing.Size(160, 0);
			this.m_labelPassword.Name = "m_labelPassword";
			this.m_labelPassword.Size = new System.Drawing.Size(53, 13);
			this.m_labelPassword.TabIndex = 15;
			this.m_labelPassword.Text = "Password";
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonCancel.Location = new System.Drawing.Point(256, 144);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.m_buttonCancel.TabIndex = 5;
			this.m_buttonCancel.Text = "Cancel";
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.Enabled = false;
			this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonOK.Location = new System.Drawing.Point(176, 144);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
			this.m_buttonOK.TabIndex = 4;
			this.m_buttonOK.Text = "OK";
			// 
			// EditServerDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 176);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOK);
			this.Controls.Add(this.m_textBoxConfirmPassword);
			this.Controls.Add(this.m_textBoxPassword);
			this.Controls.Add(this.m_labelConfirmPassword);
			this.Controls.Add(this.m_labelPassword);
			this.Controls.Add(this.m_textBoxUser);
			this.Controls.Add(this.m_labelUser);
			this.Controls.Add(this.m_textBoxUrl);
			this.Controls.Add(this.m_labelUrl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditServerDialog";
			this.Text = "Server";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// OK needs a non-empty URL, a non-empty user and identical password fields; two empty
		/// passwords count as a match. For example, URL "x", user "admin", password "a" and
		/// confirmation "" leaves OK disabled until the confirmation is also "a".
		/// </summary>
		private void CheckOkButton()
		{
			if((m_textBoxPassword.Text != m_textBoxConfirmPassword.Text) ||
				(m_textBoxUrl.Text.Length == 0) ||
				(m_textBoxUser.Text.Length == 0)
				)
			{
				m_buttonOK.Enabled = false;
			}
			else
			{
				m_buttonOK.Enabled = true;
			}
		}

		/// <summary>
		/// All four TextChanged handlers only rerun the same check, so editing any field can enable
		/// or disable OK.
		/// </summary>
		private void m_textBoxUrl_TextChanged(object sender, System.EventArgs e)
		{
			CheckOkButton();
		}

		private void m_textBoxUser_TextChanged(object sender, System.EventArgs e)
		{
			CheckOkButton();
		}

		private void m_textBoxPassword_TextChanged(object sender, System.EventArgs e)
		{
			CheckOkButton();
		}

		private void m_textBoxConfirmPassword_TextChanged(object sender, System.EventArgs e)
		{
			CheckOkButton();	
		}
	}
}
