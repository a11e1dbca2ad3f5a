/*
 * Modal dialog for entering a group name, titled for adding or editing, whose OK button is enabled
 * only while the typed name is absent from the list of groups passed in. The typed name is read
 * and preset through GroupName.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using System.Windows.Forms;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class AddEditGroup : Form
	{
		public enum Mode
		{
			Add,
			Edit
		}

		string m_stringAddUser;
		string m_stringEditUser;
		Mode m_mode;
		List<string> m_currentGroups; // current global groups
		private System.ComponentModel.IContainer components;
		private Label m_labelName;
		private TextBox m_textBoxName;
		private Button m_buttonOK;
		private Button m_buttonCancel;

		public string GroupName
		{
			get { return m_textBoxName.Text; }
			set { m_textBoxName.Text = value; }
		}

		private string tr(string text)
		{
			return (Translator.Translate("AddEditGroup", text));
		}
		
		public AddEditGroup(Mode mode, List<string> groups)
		{
			InitializeComponent();

			m_stringAddUser = tr("Add Group");
			m_stringEditUser = tr("Edit Group");
			m_labelName.Text = tr("Name");
			m_buttonOK.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");

			m_currentGroups = groups;
			m_mode = mode;
			if (mode == Mode.Add)
			{
				this.Text = m_stringAddUser;
			}
			else
			{
				this.Text = m_stringEditUser;
			}
			this.StartPosition = FormStartPosition.CenterScreen;
			this.BackColor = ColorScheme.DialogBackgroundColor;
			m_buttonCancel.DialogResult = DialogResult.Cancel;
			m_buttonOK.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Runs on every text change, including a GroupName assignment, so presetting a name
		/// already in the list disables OK. List.Contains makes the check exact and case-sensitive,
		/// and an empty name is accepted unless the list holds an empty string.
		/// </summary>
		private void m_textBoxName_TextChanged(object sender, EventArgs e)
		{
			if (!m_currentGroups.Contains(m_textBoxName.Text))
				m_buttonOK.Enabled = true;
			else
				m_buttonOK.Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_labelName = new System.Windows.Forms.Label();
			this.m_textBoxName = new System.Windows.Forms.TextBox();
			this.m_buttonOK = new Button();
			this.m_buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// m_labelName
			// 
			this.m_labelName.AutoSize = true;
			this.m_labelName.Location = new System.Drawing.Point(12, 9);
			this.m_labelName.MaximumSize = new System.Drawing.Size(136, 0);
			this.m_labelName.Name = "m_labelName";
			this.m_labelName.Size = new System.Drawing.Size(35, 13);
			this.m_labelName.TabIndex = 1;
			this.m_labelName.Text = "Name";
			// 
			// m_textBoxName
			// 
			this.m_textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_textBoxName.Location = new System.Drawing.Point(129, 6);
			this.m_textBoxName.MaxLength = 32;
			this.m_textBoxName.Name = "m_textBoxName";
			this.m_textBoxName.Size = new System.Drawing.Size(156, 20);
			this.m_textBoxName.TabIndex = 2;
			this.m_textBoxName.TextChanged += new System.EventHandler(this.m_textBoxName_TextChanged);
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonOK.Enabled = false;
			this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonOK.Location = new System.Drawing.Point(129, 32);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
			this.m_buttonOK.TabIndex = 4;
			this.m_buttonOK.Text = "OK";
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonCancel.Location = new System.Drawing.Point(210, 32);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.m_buttonCancel.TabIndex = 5;
			this.m_buttonCancel.Text = "Cancel";
			// 
			// AddEditGroup
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(297, 59);
			this.ControlBox = false;
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOK);
			this.Controls.Add(this.m_textBoxName);
			this.Controls.Add(this.m_labelName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddEditGroup";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "AddEditGroup";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
