/*
 * A small modal dialog that lists '|'-separated names as checkboxes, all initially checked, and
 * returns the checked ones through Names. OK and Cancel set the DialogResult, and captions are
 * translated under the "MergeNamesDialog" context.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	public class MergeNamesDialog : Form
	{
		private IContainer components = null;
		private Label m_labelCaption;
		private CheckedListBox m_checkedListBox;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOk;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;

		public string Names
		{
			get
			{
				// Checked items are joined in list order with '|' between them: items "A", "B",
				// "C" with B unchecked give "A|C". If none are checked the result is "".
				int count = m_checkedListBox.CheckedItems.Count;
				if (count > 0)
				{
					String[] ss = new string[count];
					ss[0] = m_checkedListBox.CheckedItems[0].ToString();
					for (int i = 1; i < count; i++)
					{
						ss[i] = "|" + m_checkedListBox.CheckedItems[i].ToString();
					}
					return String.Join("", ss);
				}
				return "";
			}
			set
			{
				// Items are appended, and the checkbox is found by split index, so the indices
				// match only when the list was empty before assignment. An empty string adds one
				// empty item, and null throws on Split.
				String[] ss = value.Split('|');
				for (int i = 0; i < ss.Length; i++)
				{
					m_checkedListBox.Items.Add(ss[i]);
					m_checkedListBox.SetItemChecked(i, true);
				}
			}
		}
		private string tr(string text)
		{
			return Britetec.Translator.Translate("MergeNamesDialog", text);
		}

		public MergeNamesDialog()
		{
			InitializeComponent();
         this.BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
			Text = tr("VCA");
			m_labelCaption.Text = tr("Use the following settings of the configuration:");
			m_buttonOk.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");

			// When the form is shown with ShowDialog, these results close it, and Enter and Esc
			// map to OK and Cancel.
			AcceptButton = m_buttonOk;
			m_buttonOk.DialogResult = DialogResult.OK;
			m_buttonCancel.DialogResult = DialogResult.Cancel;
			CancelButton = m_buttonCancel;

			StartPosition = FormStartPosition.CenterScreen;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_labelCaption = new Label();
			this.m_checkedListBox = new CheckedListBox();
			this.m_buttonOk = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_labelCaption
			// 
			this.m_labelCaption.AutoSize = true;
			this.m_labelCaption.Location = new Point(12, 9);
			this.m_labelCaption.Name = "m_labelCaption";
			this.m_labelCaption.Size = new Size(224, 13);
			this.m_labelCaption.TabIndex = 0;
			this.m_labelCaption.Text = "Use the following settings of the configuration:";
			// 
			// m_checkedListBox
			// 
			this.m_checkedListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.m_checkedListBox.CheckOnClick = true;
			this.m_checkedListBox.FormattingEnabled = true;
			this.m_checkedListBox.Location = new Point(15, 25);
			this.m_checkedListBox.Name = "m_checkedListBox";
			this.m_checkedListBox.Size = new Size(265, 109);
			this.m_checkedListBox.TabIndex = 1;
			// 
			// m_buttonOk
			// 
			this.m_buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.m_buttonOk.Location = new Point(124, 142);
			this.m_buttonOk.Name = "m_buttonOk";
			this.m_buttonOk.Size = new Size(75, 23);
			this.m_buttonOk.TabIndex = 2;
			this.m_buttonOk.Text = "OK";
			this.m_buttonOk.UseVisualStyleBackColor = true;
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.m_buttonCancel.Location = new Point(205, 142);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new Size(75, 23);
			this.m_buttonCancel.TabIndex = 3;
			this.m_buttonCancel.Text = "Cancel";
			this.m_buttonCancel.UseVisualStyleBackColor = true;
			// 
			// MergeNamesDialog
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(292, 173);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOk);
			this.Controls.Add(this.m_checkedListBox);
			this.Controls.Add(this.m_labelCaption);
			this.Name = "MergeNamesDialog";
			this.Text = "VCA";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
