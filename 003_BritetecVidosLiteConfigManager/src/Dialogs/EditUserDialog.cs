/*
 * Modal form for creating or editing a user: name, password with confirmation, and group. With the
 * constructor that takes a list of existing names, a name already in that list is refused unless
 * it is the name the dialog was opened with; the parameterless constructor skips this check. The
 * caller fills the group list with SetGroups, sets the properties, and may call RemoveGroupContend
 * to hide the group row and shrink the form. Every change to the name, either password or the
 * group reruns CheckOkButton. Key handlers drop '/' and Ctrl+C/V/X in the three text boxes and
 * filter name characters through an external check.
 */
using System;
using System.Drawing;
using System.ComponentModel;

using System.Windows.Forms;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class EditUserDialog : System.Windows.Forms.Form
	{
		#region UI-Elemente
		private System.Windows.Forms.ComboBox m_comboBoxGroup;
		private System.Windows.Forms.Label m_labelGroup;
		private Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox m_textBoxConfirmPassword;
		private System.Windows.Forms.Label m_labelConfirmPassword;
		private Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox m_textBoxPassword;
		private System.Windows.Forms.Label m_labelPassword;
		private System.Windows.Forms.TextBox m_textBoxName;
		private System.Windows.Forms.Label m_labelName;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
		/// <summary>
		/// Names that already exist; stays null when the parameterless constructor is used, which
		/// turns off the duplicate check.
		/// </summary>
		private List<string> m_curUsers;

		#endregion

		/// <summary>
		/// Name the dialog was opened with, recorded by the UserName setter, so keeping that same
		/// name is not treated as a clash with m_curUsers.
		/// </summary>
		string m_initialUserName = "";

		#region Eigenschaften
		public string UserName
		{
			get {return m_textBoxName.Text;} 
			set 
			{
				m_initialUserName = value;
				m_textBoxName.Text = value;
			}
		}

		public string Password 
		{
			get {return m_textBoxPassword.Text;} 
			set {m_textBoxPassword.Text = value; m_textBoxConfirmPassword.Text = value;}
		}

		public string Group 
		{
			// Reads the selected item's text, so a group must be selected before this getter is
			// used.
			get {return m_comboBoxGroup.SelectedItem.ToString();} 
			set
			{
				// FindString returns the first item starting with the value, ignoring case, or -1
				// when none does, which clears the selection. SetGroups must run first, or nothing
				// can be found.
				m_comboBoxGroup.SelectedIndex = m_comboBoxGroup.FindString(value);
			}
		}

		public bool NameEnabled
		{
			get {return m_textBoxName.Enabled;} 
			set {m_textBoxName.Enabled = value;}
		}

		public bool GroupEnabled
		{
			get {return m_comboBoxGroup.Enabled;} 
			set {m_comboBoxGroup.Enabled = value;}
		}
		#endregion

		/// <summary>
		/// Cleared by RemoveGroupContend so that CheckOkButton no longer demands a group selection.
		/// </summary>
		bool m_showGroupContend = true;


		/// <summary>
		///  Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Looks up the caption under the "EditUserDialog" context.
		/// </summary>
		private string tr(string text)
		{return Britetec.Translator.Translate("EditUserDialog",text);}

		public EditUserDialog(List<string> users)
		{
			ConstructorBase();
			// Assigned after InitializeComponent; no TextChanged fires with a name during setup,
			// so the check has not yet run against this list.
			m_curUsers = users;
		}
		public EditUserDialog()
		{
			ConstructorBase();
		}

		/// <summary>
		/// Shared setup for both constructors: builds the controls, sets translated captions and
		/// applies the input restrictions.
		/// </summary>
		private void ConstructorBase()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			Text = tr("User");
			m_labelName.Text = tr("Name");
			m_labelGroup.Text = tr("Group");
			m_labelPassword.Text = tr("Password");
			m_labelConfirmPassword.Text = tr("Confirm password");
			m_buttonOK.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");
			
			CancelButton = m_buttonCancel;
			m_buttonOK.DialogResult = DialogResult.OK;
			m_buttonCancel.DialogResult = DialogResult.Cancel;

			IxdalinDialog.SetStartPosition(this);

			Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.CmIcon;

			BackColor =  Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;

			// ShortcutsEnabled false turns off the box's shortcut keys and context menu. Together
			// with KeyDownPriv, this blocks copying or pasting a password.
			m_textBoxPassword.ShortcutsEnabled = false;
			m_textBoxPassword.MaxLength = 19;
			m_textBoxPassword.KeyPress += new KeyPressEventHandler(m_textBox_KeyPress);

			m_textBoxConfirmPassword.ShortcutsEnabled = false;
			m_textBoxConfirmPassword.MaxLength = 19;
			m_textBoxConfirmPassword.KeyPress += new KeyPressEventHandler(m_textBox_KeyPress);

			m_textBoxName.MaxLength = 19;
			// The name box ends up with two KeyPress handlers: m_textBoxName_KeyPress from
			// InitializeComponent runs first, then this one. As a result, '/' is refused even if
			// the character filter would accept it.
			m_textBoxName.KeyPress += new KeyPressEventHandler(m_textBox_KeyPress);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditUserDialog));
			this.m_comboBoxGroup = new System.Windows.Forms.ComboBox();
			this.m_labelGroup = new System.Windows.Forms.Label();
			this.m_textBoxConfirmPassword = new Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox();
			this.m_labelConfirmPassword = new System.Windows.Forms.Label();
			this.m_textBoxPassword = new Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox();
			this.m_labelPassword = new System.Windows.Forms.Label();
			this.m_textBoxName = new System.Windows.Forms.TextBox();
			this.m_labelName = new System.Windows.Forms.Label();
			this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_comboBoxGroup
			// 
			this.m_comboBoxGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxGroup.Location = new System.Drawing.Point(176, 104);
			this.m_comboBoxGroup.Name = "m_comboBoxGroup";
			this.m_comboBoxGroup.Size = new System.Drawing.Size(152, 21);
			this.m_comboBoxGroup.TabIndex = 3;
			this.m_comboBoxGroup.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxGroup_SelectedIndexChanged);
			// 
			// m_labelGroup
			// 
			this.m_labelGroup.AutoSize = true;
			this.m_labelGroup.Location = new System.Drawing.Point(8, 104);
			this.m_labelGroup.MaximumSize = new System.Drawing.Size(160, 0);
			this.m_labelGroup.Name = "m_labelGroup";
			this.m_labelGroup.Size = new System.Drawing.Size(36, 13);
			this.m_labelGroup.TabIndex = 15;
			this.m_labelGroup.Text = "Group";
			// 
			// m_textBoxConfirmPassword
			// 
			this.m_textBoxConfirmPassword.Location = new System.Drawing.Point(176, 72);
			this.m_textBoxConfirmPassword.MaxLength = 19;
			this.m_textBoxConfirmPassword.Name = "m_textBoxConfirmPassword";
			this.m_textBoxConfirmPassword.PasswordChar = '*';
			this.m_textBoxConfirmPassword.Size = new System.Drawing.Size(152, 20);
			this.m_textBoxConfirmPassword.TabIndex = 2;
			this.m_textBoxConfirmPassword.TextChanged += new System.EventHandler(this.m_textBoxConfirmPassword_TextChanged);
			this.m_textBoxConfirmPassword.KeyDown += new KeyEventHandler(KeyDownPriv);		
			// 
			// m_labelConfirmPassword
			// 
			this.m_labelConfirmPassword.Location = new System.Drawing.Point(8, 72);
			this.m_labelConfirmPassword.Name = "m_labelConfirmPassword";
			this.m_labelConfirmPassword.Size = new System.Drawing.Size(160, 23);
			this.m_labelConfirmPassword.TabIndex = 13;
			// 
			// m_textBoxPassword
			// 
			this.m_textBoxPassword.Location = new System.Drawing.Point(176, 40);
			this.m_textBoxPassword.MaxLength = 19;
			this.m_textBoxPassword.Name = "m_textBoxPassword";
			this.m_textBoxPassword.PasswordChar = '*';
			this.m_textBoxPassword.Size = new System.Drawing.Size(152, 20);
			this.m_textBoxPassword.TabIndex = 1;
			this.m_textBoxPassword.TextChanged += new System.EventHandler(this.m_textBoxPassword_TextChanged);
			this.m_textBoxPassword.KeyDown += new KeyEventHandler(KeyDownPriv);
			// 
			// m_labelPassword
			// 
			this.m_labelPassword.AutoSize = true;
			this.m_labelPassword.Location = new System.Drawing.Point(8, 40);
			this.m_labelPassword.MaximumSize = new System.Drawing.Size(160, 0);
			this.m_labelPassword.Name = "m_labelPassword";
			this.m_labelPassword.Size = new System.Drawing.Size(53, 13);
			this.m_labelPassword.TabIndex = 11;
			this.m_labelPassword.Text = "Password";
			// 
			// m_textBoxName
			// 
			this.m_textBoxName.Location = new System.Drawing.Point(176, 8);
			this.m_textBoxName.MaxLength = 19;
			this.m_textBoxName.Name = "m_textBoxName";
			this.m_textBoxName.ShortcutsEnabled = false;
			this.m_textBoxName.Size = new System.Drawing.Size(152, 20);
			this.m_textBoxName.TabIndex = 0;
			this.m_textBoxName.TextChanged += new System.EventHandler(this.m_textBoxName_TextChanged);
			this.m_textBoxName.KeyDown += new KeyEventHandler(KeyDownPriv);
			this.m_textBoxName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(m_textBoxName_KeyPress);
			// 
			// m_labelName
			// 
			this.m_labelName.AutoSize = true;
			this.m_labelName.Location = new System.Drawing.Point(8, 8);
			this.m_labelName.MaximumSize = new System.Drawing.Size(160, 0);
			this.m_labelName.Name = "m_labelName";
			this.m_labelName.Size = new System.Drawing.Size(35, 13);
			this.m_labelName.TabIndex = 9;
			this.m_labelName.Text = "Name";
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
			// m_buttonCancel
			// 
			this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonCancel.Location = new System.Drawing.Point(256, 144);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.m_buttonCancel.TabIndex = 5;
			this.m_buttonCancel.Text = "Cancel";
			// 
			// EditUserDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(338, 176);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOK);
			this.Controls.Add(this.m_comboBoxGroup);
			this.Controls.Add(this.m_labelGroup);
			this.Controls.Add(this.m_textBoxConfirmPassword);
			this.Controls.Add(this.m_textBoxPassword);
			this.Controls.Add(this.m_textBoxName);
			this.Controls.Add(this.m_labelConfirmPassword);
			this.Controls.Add(this.m_labelPassword);
			this.Controls.Add(this.m_labelName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditUserDialog";
			this.Text = "User";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public void SetGroups(System.Collections.Specialized.StringCollection groups)
		{
			// Appends without clearing, so a second call duplicates the entries.
			foreach(string possible in groups)
			{m_comboBoxGroup.Items.Add(possible);}
		}

		public void RemoveGroupContend()
		{
			m_showGroupContend = false;
			SuspendLayout();
			// Shrinks the form by the gap between the group row and the buttons; with the designer
			// positions, 144 - 104 = 40 pixels. The buttons then move up to the group row's y of
			// 104.
			Height -= m_buttonOK.Location.Y - m_labelGroup.Location.Y;
			m_labelGroup.Visible = false;
			m_comboBoxGroup.Visible = false;
			m_buttonOK.Location = new System.Drawing.Point(m_buttonOK.Location.X, m_labelGroup.Location.Y);
			m_buttonCancel.Location = new System.Drawing.Point(m_buttonCancel.Location.X, m_labelGroup.Location.Y);
			ResumeLayout();
		}

		private void CheckOkButton()
		{
			bool userAlreadyExists = false;
			if(m_curUsers != null)
			{
				// List.Contains compares exactly, so "Bob" and "bob" count as different names.
				userAlreadyExists = m_curUsers.Contains(m_textBoxName.Text);
			}

			bool userChanged = false;

			// Example: editing "bob" with "bob" in the list passes, because the text still equals
			// the initial name; typing "alice" while "alice" is in the list blocks OK.
			if(userAlreadyExists && m_initialUserName != m_textBoxName.Text)
			{
				userChanged = true;
			}

			// OK also requires the password box's own IsValid check to pass. The group is required
			// only while the group row is shown.
			if((m_textBoxPassword.Text != m_textBoxConfirmPassword.Text) ||
				(m_textBoxName.Text.Length == 0) ||
				((m_comboBoxGroup.SelectedIndex < 0) && m_showGroupContend) ||
				(userChanged) ||
				(!m_textBoxPassword.IsValid()))
			{
				m_buttonOK.Enabled = false;
			}
			else
			{
				m_buttonOK.Enabled = true;
			}
		}

		private void m_textBoxName_TextChanged(object sender, System.EventArgs e)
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

		private void m_comboBoxGroup_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			CheckOkButton();
		}

		private void m_textBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Setting Handled drops the '/' character before it reaches the box.
			if(e.KeyChar == '/')
			{
				e.Handled = true;
			}
		}

		private void KeyDownPriv(object sender,KeyEventArgs e)
		{
			// Suppressing KeyDown stops Ctrl+C, Ctrl+V and Ctrl+X from acting in the boxes wired
			// to this handler: the name and both password boxes.
			if((e.Control && (e.KeyCode == Keys.C))
				||(e.Control && (e.KeyCode == Keys.V))
				||(e.Control && (e.KeyCode == Keys.X))
				)
			{
				e.SuppressKeyPress = true;
			}
		}

		private void m_textBoxName_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Any character that KeyPassed rejects is discarded.
			e.Handled = !Britetec.VidosLite.ConfigManager.Utility.XmlStringValueController.KeyPassed(e.KeyChar);
		}
	}
}
