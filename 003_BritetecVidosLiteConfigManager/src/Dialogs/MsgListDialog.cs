/*
 * Shows a message box with a message above a list, a question below the list and up to three
 * buttons that mirror the standard MessageBoxButtons sets. One constructor puts plain strings into
 * a list box, the other puts rows of strings into a multi-column list view. Both call one setup
 * routine that fills the list, sizes the labels to their text, stacks the controls and grows the
 * form. The chosen button set is stored once and read again by every click handler and by the
 * Closing handler, which together decide the DialogResult. A shared flag tells Closing whether a
 * button has already set the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	/// <summary>
	/// A message box that shows a list of items together with a message and a question.
	/// </summary>
	public class MsgListDialog : Form
	{
		/// <summary>
		/// Buttons fill from the right. m_button3 is used by every button set, m_button2 by the
		/// two- and three-button sets, and m_button1 only by AbortRetryIgnore and YesNoCancel.
		/// </summary>
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button1;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button2;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button3;
		private Label m_labelMessage;
		private Label m_labelQuestion;
		private ListView m_listView;
		private ListBox m_listBox;

		/// <summary>
		/// Each button handler sets this just before Close. The Closing handler then keeps the
		/// result the button chose and only supplies a default when the form closes without a
		/// button click.
		/// </summary>
		private bool m_buttonClicked = false;
		/// <summary>
		/// Holds the button set passed in. Setup reads it to pick captions, and each click handler
		/// reads it to map its button to a DialogResult.
		/// </summary>
		private MessageBoxButtons m_messageBoxButtons;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;
		/// <summary>
		/// Win32 call that sounds a tone at the given frequency in hertz for the given number of
		/// milliseconds. It is called only from the Load handler.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern bool Beep(int frequency, int duration);

		#region API

		/// <summary>
		/// Translates the text for this dialog.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		string tr(string text)
		{
			return Britetec.Translator.Translate("MsgListDialog", text);
		}

		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="MsgListDialog"/> class.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		/// <param name="question">The question.</param>
		/// <param name="listItems">The list items.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="mbb">The MBB.</param>
		public MsgListDialog(string msg, string question, StringCollection listItems, string caption, MessageBoxButtons mbb)
		{
			// When listItems is not null, the list view is hidden and the strings go into the list
			// box.
			MsgListDialogPriv(msg, question, listItems, null, null, caption, mbb);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MsgListDialog"/> class.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		/// <param name="question">The question.</param>
		/// <param name="colNames">The col names.</param>
		/// <param name="listItems">The list items.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="mbb">The MBB.</param>
		public MsgListDialog(string msg, string question, List<string> colNames, List<List<string>> listItems, string caption, MessageBoxButtons mbb)
		{
			// colNames becomes the list view headers and each inner list becomes one row. When
			// listItems is not null, the list box is hidden, and columns and rows are added only
			// when both arguments are non-null.
			MsgListDialogPriv(msg, question, null, colNames, listItems, caption, mbb);
		}

		#endregion

		#region Helpers
		/// <summary>
		/// MSGs the list dialog priv.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		/// <param name="question">The question.</param>
		/// <param name="listItemsSC">The list items SC.</param>
		/// <param name="colNames">The col names.</param>
		/// <param name="listItemsList">The list items list.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="mbb">The MBB.</param>
		private void MsgListDialogPriv(string msg, string question, StringCollection listItemsSC, List<string> colNames, List<List<string>> listItemsList, string caption, MessageBoxButtons mbb)
		{
			// InitializeComponent must run first, because every later line works on controls it
			// creates.
			InitializeComponent();

			this.Icon = IconManager.GetIcon("info");
			this.BackColor = ColorScheme.DialogBackgroundColor;
			IxdalinDialog.SetStartPosition(this);
			// Which list stays visible depends on which list argument is non-null. If both are
			// null, both lists stay visible and empty.
			if (listItemsSC != null)
			{
				m_listView.Visible = false;
			}
			if (listItemsList != null)
			{
				m_listBox.Visible = false;
			}
			Text = caption;
			m_messageBoxButtons = mbb;
			m_labelMessage.Text = msg;
			m_labelQuestion.Text = question;

			if (listItemsSC != null)
			{
				foreach (string s in listItemsSC)
					m_listBox.Items.Add(s.ToString());
			}


			// colNames must hold at least one name, because the column width is divided by its
			// count.
			if (colNames != null && listItemsList != null)
			{
				m_listView.AllowColumnReorder = true;
				// The columns share the list view width minus 25 pixels equally. With the designer
				// width of 398 and three columns, each gets (398 - 25) / 3 = 124.
				int colWidth = (m_listView.Width - 25) / colNames.Count;
				foreach (string s in colNames)
				{
					m_listView.Columns.Add(s, colWidth, HorizontalAlignment.Left);
				}
				foreach (List<string> ls in listItemsList)
				{
					ListViewItem lvi = new ListViewItem();
					int col = 0;
					foreach (string s in ls)
					{
						if (col == 0)
						{
							lvi.Text = s;
						}
						else
						{
							lvi.SubItems.Add(s);
						}
						col++;
					}
					m_listView.Items.Add(lvi);
				}
			}

			// Adjust size of message label to number of lines
			int numLines = StringTools.LineCount(msg);
			// A three-line message with a 13-pixel font height gets (int)(3 * 13) + 5 = 44 pixels.
			// When LineCount gives 0, the designer height stays.
			if (numLines > 0)
				m_labelMessage.Height = (int)(numLines * m_labelMessage.Font.GetHeight()) + 5;


			// Set label to minimum needed width
			m_labelMessage.AutoSize = true;
			// Switching AutoSize on lets the label measure the width its text needs. Reading that
			// width and switching AutoSize off keeps it fixed for the form-width check below.
			int width = m_labelMessage.Width;
			m_labelMessage.AutoSize = false;
			m_labelMessage.Width = width;

			// This must follow the label sizing. Both lists are moved, and the question
			// follows the list box bottom even when the list view is shown.
			m_listBox.Top = m_labelMessage.Bottom + 10;
			m_listView.Top = m_labelMessage.Bottom + 10;

			m_labelQuestion.Top = m_listBox.Bottom + 10;

			// The question label is measured the same way. Its height is set only afterwards, so
			// the AutoSize toggle cannot override that height.
			m_labelQuestion.AutoSize = true;
			width = m_labelQuestion.Width;
			m_labelQuestion.AutoSize = false;
			m_labelQuestion.Width = width;

			// Adjust size of message label to number of lines
			numLines = StringTools.LineCount(question);
			if (numLines > 0)
				m_labelQuestion.Height = (int)(numLines * m_labelQuestion.Font.GetHeight()) + 5;

			// Adjust message box dimensions to content.
			if (m_labelMessage.Width + 20 > Width)
			{
				// The form only ever widens, keeping 20 pixels beside the label. A 500-pixel label
				// makes Width 520, while a shorter one leaves the designer width.
				Width = m_labelMessage.Width + 20;
			}
			if (m_labelQuestion.Width + 20 > Width)
			{
				Width = m_labelQuestion.Width + 20;
			}
			// The height is the question's bottom plus 80 pixels, which leaves room for the
			// buttons anchored to the bottom.
			Height = m_labelQuestion.Bottom + 80;

			// Show appropriate buttons
			switch (m_messageBoxButtons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					m_button1.Text = tr("Abort");
					m_button2.Text = tr("Retry");
					m_button3.Text = tr("Ignore");
					m_button1.Visible = true;
					m_button2.Visible = true;
					m_button3.Visible = true;
					break;
				case MessageBoxButtons.OK:
					m_button3.Text = tr("OK");
					m_button3.Visible = true;
					break;
				case MessageBoxButtons.OKCancel:
					m_button2.Text = tr("OK");
					m_button3.Text = tr("Cancel");
					m_button2.Visible = true;
					m_button3.Visible = true;
					break;
				case MessageBoxButtons.RetryCancel:
					m_button2.Text = tr("Retry");
					m_button3.Text = tr("Cancel");
					m_button2.Visible = true;
					m_button3.Visible = true;
					break;
				case MessageBoxButtons.YesNo:
					m_button2.Text = tr("Yes");
					m_button3.Text = tr("No");
					m_button2.Visible = true;
					m_button3.Visible = true;
					break;
				case MessageBoxButtons.YesNoCancel:
					m_button1.Text = tr("Yes");
					m_button2.Text = tr("No");
					m_button3.Text = tr("Cancel");
					m_button1.Visible = true;
					m_button2.Visible = true;
					m_button3.Visible = true;
					break;
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer container is disposed only on an explicit Dispose call, not on the
			// finalizer path.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Generated code
		/// <summary>
		/// All three buttons start hidden and anchored bottom-right, and both lists sit at the same
		/// spot below the message, so setup decides which list and which buttons appear. ControlBox
		/// is off, so the title bar shows no close button.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MsgListDialog));
			this.m_button1 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_button2 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_button3 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_labelMessage = new System.Windows.Forms.Label();
			this.m_labelQuestion = new System.Windows.Forms.Label();
			this.m_listView = new System.Windows.Forms.ListView();
			this.m_listBox = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// m_button1
			// 
			this.m_button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_button1.Location = new System.Drawing.Point(82, 150);
			this.m_button1.Name = "m_button1";
			this.m_button1.Size = new System.Drawing.Size(104, 23);
			this.m_button1.TabIndex = 1;
			this.m_button1.Text = "1";
			this.m_button1.Visible = false;
			this.m_button1.Click += new System.EventHandler(this.m_button1_Click);
			// 
			// m_button2
			// 
			this.m_button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_button2.Location = new System.Drawing.Point(194, 150);
			this.m_button2.Name = "m_button2";
			this.m_button2.Size = new System.Drawing.Size(104, 23);
			this.m_button2.TabIndex = 2;
			this.m_button2.Text = "2";
			this.m_button2.Visible = false;
			this.m_button2.Click += new System.EventHandler(this.m_button2_Click);
			// 
			// m_button3
			// 
			this.m_button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_button3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_button3.Location = new System.Drawing.Point(306, 150);
			this.m_button3.Name = "m_button3";
			this.m_button3.Size = new System.Drawing.Size(104, 23);
			this.m_button3.TabIndex = 3;
			this.m_button3.Text = "3";
			this.m_button3.Visible = false;
			this.m_button3.Click += new System.EventHandler(this.m_button3_Click);
			// 
			// m_labelMessage
			// 
			this.m_labelMessage.Location = new System.Drawing.Point(8, 8);
			this.m_labelMessage.Name = "m_labelMessage";
			this.m_labelMessage.Size = new System.Drawing.Size(400, 24);
			this.m_labelMessage.TabIndex = 5;
			this.m_labelMessage.Text = "Message";
			// 
			// m_labelQuestion
			// 
			this.m_labelQuestion.Location = new System.Drawing.Point(8, 128);
			this.m_labelQuestion.Name = "m_labelQuestion";
			this.m_labelQuestion.Size = new System.Drawing.Size(400, 16);
			this.m_labelQuestion.TabIndex = 6;
			this.m_labelQuestion.Text = "Question";
			// 
			// m_listView
			// 
			this.m_listView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_listView.FullRowSelect = true;
			this.m_listView.Location = new System.Drawing.Point(12, 28);
			this.m_listView.Name = "m_listView";
			this.m_listView.Size = new System.Drawing.Size(398, 97);
			this.m_listView.TabIndex = 7;
			this.m_listView.UseCompatibleStateImageBehavior = false;
			this.m_listView.View = System.Windows.Forms.View.Details;
			// 
			// m_listBox
			// 
			this.m_listBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_listBox.FormattingEnabled = true;
			this.m_listBox.HorizontalScrollbar = true;
			this.m_listBox.Location = new System.Drawing.Point(12, 28);
			this.m_listBox.Name = "m_listBox";
			this.m_listBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.m_listBox.Size = new System.Drawing.Size(398, 95);
			this.m_listBox.TabIndex = 8;
			// 
			// MsgListDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(418, 184);
			this.ControlBox = false;
			this.Controls.Add(this.m_listBox);
			this.Controls.Add(this.m_listView);
			this.Controls.Add(this.m_labelQuestion);
			this.Controls.Add(this.m_labelMessage);
			this.Controls.Add(this.m_button3);
			this.Controls.Add(this.m_button2);
			this.Controls.Add(this.m_button1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MsgListDialog";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MsgListDialog_Closing);
			this.Load += new System.EventHandler(this.MsgListDialog_Load);
			this.Resize += new System.EventHandler(this.MsgListDialog_Resize);
			this.ResumeLayout(false);
        }
		#endregion

		#region Private methods
		/// <summary>
		/// Only the three-button sets show m_button1, so only those two cases set a result here.
		/// </summary>
		private void m_button1_Click(object sender, System.EventArgs e)
		{
			switch (m_messageBoxButtons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					DialogResult = DialogResult.Abort;
					break;
				case MessageBoxButtons.YesNoCancel:
					DialogResult = DialogResult.Yes;
					break;
			}
			m_buttonClicked = true;
			Close();
		}

		/// <summary>
		/// m_button2 is the left button in two-button sets and the middle one in three-button sets.
		/// Retry is shared by AbortRetryIgnore and RetryCancel.
		/// </summary>
		private void m_button2_Click(object sender, System.EventArgs e)
		{
			switch (m_messageBoxButtons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
				case MessageBoxButtons.RetryCancel:
					DialogResult = DialogResult.Retry;
					break;
				case MessageBoxButtons.OKCancel:
					DialogResult = DialogResult.OK;
					break;
				case MessageBoxButtons.YesNo:
					DialogResult = DialogResult.Yes;
					break;
				case MessageBoxButtons.YesNoCancel:
					DialogResult = DialogResult.No;
					break;
			}
			m_buttonClicked = true;
			Close();
		}

		/// <summary>
		/// The rightmost button ends every set, so it maps to that set's last choice: Ignore, OK,
		/// Cancel or No.
		/// </summary>
		private void m_button3_Click(object sender, System.EventArgs e)
		{
			switch (m_messageBoxButtons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					DialogResult = DialogResult.Ignore;
					break;
				case MessageBoxButtons.OK:
					DialogResult = DialogResult.OK;
					break;
				case MessageBoxButtons.OKCancel:
				case MessageBoxButtons.YesNoCancel:
				case MessageBoxButtons.RetryCancel:
					DialogResult = DialogResult.Cancel;
					break;
				case MessageBoxButtons.YesNo:
					DialogResult = DialogResult.No;
					break;
			}
			m_buttonClicked = true;
			Close();
		}

		/// <summary>
		/// Runs on every close. When no button has set the result, it picks a default for the set:
		/// Abort, OK, No or Cancel.
		/// </summary>
		private void MsgListDialog_Closing(object sender, CancelEventArgs e)
		{
			if (!m_buttonClicked)
			{
				switch (m_messageBoxButtons)
				{
					case MessageBoxButtons.AbortRetryIgnore:
						DialogResult = DialogResult.Abort;
						break;
					case MessageBoxButtons.OK:
						DialogResult = DialogResult.OK;
						break;
					case MessageBoxButtons.YesNo:
						DialogResult = DialogResult.No;
						break;
					case MessageBoxButtons.OKCancel:
					case MessageBoxButtons.YesNoCancel:
					case MessageBoxButtons.RetryCancel:
						DialogResult = DialogResult.Cancel;
						break;
				}
			}
		}

		private void MsgListDialog_Load(object sender, System.EventArgs e)
		{
			// Outside Mono, the dialog sounds a 433 Hz tone for 70 ms as it loads.
			if (Type.GetType("Mono.Runtime") == null) // Mono has no kernel32 Beep
				Beep(433, 70);
		}

		/// <summary>
		/// The list view stretches left and right with the form, so each resize divides its width
		/// minus 25 among the columns again, as setup did. With no columns nothing changes, which
		/// also keeps the division away from zero.
		/// </summary>
		private void MsgListDialog_Resize(object sender, System.EventArgs e)
		{
			if (m_listView.Columns != null && m_listView.Columns.Count > 0)
			{
				int colWidth = (m_listView.Width - 25) / m_listView.Columns.Count;
				foreach (ColumnHeader ch in m_listView.Columns)
				{
					ch.Width = colWidth;
				}
			}

		}
		#endregion
	}
}
