/*
 * Replaces the standard message box with a topmost form that has no control box: a message label
 * and up to three right-aligned buttons. Their captions and results follow a MessageBoxButtons
 * value, or a single Abort or Cancel button is shown when a caption string is given.
 * AlignDialogPriv sizes the label and the form to the text and chooses which buttons appear; the
 * rightmost button always carries the last choice. Message and AlignDialog go through BeginInvoke,
 * so other threads can update an open dialog. Click handlers set DialogResult, record that a
 * button was clicked and close the form; Closing supplies a default result when the form closes
 * any other way.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class MsgDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by every click handler before Close, so that Closing does not overwrite the result
		/// the button chose.
		/// </summary>
		private bool m_buttonClicked;
		private System.Windows.Forms.MessageBoxButtons m_messageBoxButtons;
		private System.Windows.Forms.Label m_labelMessage;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button3;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button2;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button1;
		private System.ComponentModel.Container components;

		/// <summary>
		/// A non-empty caption takes precedence over m_messageBoxButtons. Only the exact values
		/// "Abort" and "Cancel" produce a button; any other non-empty caption shows none.
		/// </summary>
		private string m_buttonCaption = "";
		/// <summary>
		/// Stored for callers only; nothing in this class reads it.
		/// </summary>
		private string m_id = "";
		
		public string ID
		{
			get
			{
				return this.m_id;
			}
			set
			{
				this.m_id = value;
			}
		}

		public string Message
		{
			set
			{
				// There is no getter, and the update is queued with BeginInvoke, which needs the
				// window handle to exist already.
				this.SetMessageInvoke(value);
			}
		}


		private string tr(string text)
		{
			return Britetec.Translator.Translate("MsgDialog", text);
		}

		public MsgDialog(string msg, string caption, MessageBoxButtons mbb, string buttonCaption)
		{
			InitializeComponent();

			this.Text = caption;
			this.m_labelMessage.Text = msg;
			this.m_messageBoxButtons = mbb;

			this.m_buttonCaption = buttonCaption;

			this.BackColor = ColorScheme.DialogBackgroundColor;
			IxdalinDialog.SetStartPosition(this);

			// Called directly rather than through BeginInvoke, because the constructor runs on the
			// creating thread, possibly before any handle exists.
			AlignDialogPriv();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_labelMessage = new System.Windows.Forms.Label();
			this.m_button3 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_button2 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_button1 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_labelMessage
			// 
			this.m_labelMessage.Location = new System.Drawing.Point(8, 8);
			this.m_labelMessage.Name = "m_labelMessage";
			this.m_labelMessage.Size = new System.Drawing.Size(400, 24);
			this.m_labelMessage.TabIndex = 6;
			this.m_labelMessage.Text = "Message";
			// 
			// button3
			// 
			this.m_button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_button3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_button3.Location = new System.Drawing.Point(304, 40);
			this.m_button3.Name = "m_button3";
			this.m_button3.Size = new System.Drawing.Size(104, 23);
			this.m_button3.TabIndex = 9;
			this.m_button3.Text = "3";
			this.m_button3.Visible = false;
			this.m_button3.Click += new System.EventHandler(this.m_button3_Click);
			// 
			// button2
			// 
			this.m_button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_button2.Location = new System.Drawing.Point(192, 40);
			this.m_button2.Name = "m_button2";
			this.m_button2.Size = new System.Drawing.Size(104, 23);
			this.m_button2.TabIndex = 8;
			this.m_button2.Text = "2";
			this.m_button2.Visible = false;
			this.m_button2.Click += new System.EventHandler(this.m_button2_Click);
			// 
			// button1
			// 
			this.m_button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_button1.Location = new System.Drawing.Point(80, 40);
			this.m_button1.Name = "m_button1";
			this.m_button1.Size = new System.Drawing.Size(104, 23);
			this.m_button1.TabIndex = 7;
			this.m_button1.Text = "1";
			this.m_button1.Visible = false;
			this.m_button1.Click += new System.EventHandler(this.m_button1_Click);
			// 
			// MsgDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(418, 74);
			this.ControlBox = false;
			this.Controls.Add(this.m_button3);
			this.Controls.Add(this.m_button2);
			this.Controls.Add(this.m_button1);
			this.Controls.Add(this.m_labelMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MsgDialog";
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MsgDialog_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		#region Multithreading Invoke Wrapper
		private delegate void AlignDialogDelegate();
		public void AlignDialog() 
		{
			AlignDialogDelegate ad = new AlignDialogDelegate(AlignDialogPriv);
			// BeginInvoke queues the layout on the UI thread and returns without waiting for it.
			this.BeginInvoke(ad);
		}
		
		private void AlignDialogPriv() 
		{
			// adjust new height
			int newH = Britetec.VidosLite.ConfigManager.Utility.StringTools.LineCount(
				this.m_labelMessage.Text);
			// The label gets one font line per text line plus 5 px. For example, 3 lines at 13.2
			// px gives (int)39.6 + 5 = 44. With zero lines, the designer height is kept.
			if (newH > 0) 
				m_labelMessage.Height = (int)(newH * m_labelMessage.Font.GetHeight()) + 5;

			// adjust new width
			m_labelMessage.AutoSize = true;
			int newW = this.m_labelMessage.Width;
			m_labelMessage.AutoSize = false;
			m_labelMessage.Width = newW;

			// adjust dialog width
			if (m_labelMessage.Width + 20 > this.Width)	// 2 x 10 for margin
				this.Width = m_labelMessage.Width + 20; 

			// The 80 px below the label leaves room for the button row and the frame; a label at y
			// 8 with height 44 ends at 52, so the form becomes 132 high.
			this.Height = m_labelMessage.Bottom + 80;

			// This method only makes buttons visible and never hides them, so repeated calls keep
			// any buttons already shown.
			if (m_buttonCaption.Length > 0)
			{
				if (m_buttonCaption.Equals("Abort"))
				{
					m_button3.Text = tr("Abort");
					m_button3.Visible = true;
				}
				else if (m_buttonCaption.Equals("Cancel"))
				{
					m_button3.Text = tr("Cancel");
					m_button3.Visible = true;
				}
			}
			else
			{
				// Buttons fill from the right: three-choice sets use buttons 1 to 3, two-choice
				// sets use 2 and 3, and OK uses only 3. The click handlers below map the same
				// positions back to results.
				switch (m_messageBoxButtons)
				{
					case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
						m_button1.Text = tr("Abort");
						m_button2.Text = tr("Retry");
						m_button3.Text = tr("Ignore");
						m_button1.Visible = true;
						m_button2.Visible = true;
						m_button3.Visible = true;
						break;
					case System.Windows.Forms.MessageBoxButtons.OK:
						m_button3.Text = tr("OK");
						m_button3.Visible = true;
						break;
					case System.Windows.Forms.MessageBoxButtons.OKCancel:
						m_button2.Text = tr("OK");
						m_button3.Text = tr("Cancel");
						m_button2.Visible = true;
						m_button3.Visible = true;
						break;
					case System.Windows.Forms.MessageBoxButtons.RetryCancel:
						m_button2.Text = tr("Retry");
						m_button3.Text = tr("Cancel");
						m_button2.Visible = true;
						m_button3.Visible = true;
						break;
					case System.Windows.Forms.MessageBoxButtons.YesNo:
						m_button2.Text = tr("Yes");
						m_button3.Text = tr("No");
						m_button2.Visible = true;
						m_button3.Visible = true;
						break;
					case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
						m_button1.Text = tr("Yes");
						m_button2.Text = tr("No");
						m_button3.Text = tr("Cancel");
						m_button1.Visible = true;
						m_button2.Visible = true;
						m_button3.Visible = true;
						break;
				}
			}
		}

		private delegate void SetMessageDelegate(string message);
		public void SetMessageInvoke(string message)
		{
			SetMessageDelegate sm = new SetMessageDelegate(SetMessage);
			// The message travels to SetMessage on the UI thread inside the argument array.
			this.BeginInvoke(sm, new Object[] {message});
		}
		private void SetMessage(string message)
		{
			this.m_labelMessage.Text = message;
			AlignDialogPriv();
		}
		#endregion

		#region Events
		private void m_button1_Click(object sender, System.EventArgs e)
		{
			// Button 1 is only shown for the two three-choice sets, so only those cases set a
			// result.
			switch (m_messageBoxButtons)
			{
				case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
					this.DialogResult = System.Windows.Forms.DialogResult.Abort; 
					break;
				case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
					this.DialogResult = System.Windows.Forms.DialogResult.Yes; 
					break;
			}
			m_buttonClicked = true;
			this.Close();
		}

		private void m_button2_Click(object sender, System.EventArgs e)
		{
			switch (m_messageBoxButtons)
			{
				case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
				case System.Windows.Forms.MessageBoxButtons.RetryCancel:
					this.DialogResult = System.Windows.Forms.DialogResult.Retry; 
					break;
				case System.Windows.Forms.MessageBoxButtons.OKCancel:
					this.DialogResult = System.Windows.Forms.DialogResult.OK; 
					break;
				case System.Windows.Forms.MessageBoxButtons.YesNo:
					this.DialogResult = System.Windows.Forms.DialogResult.Yes; 
					break;
				case System.Windows.Forms.MessageBoxButtons.YesNoCancel: 
					this.DialogResult = System.Windows.Forms.DialogResult.No; 
					break;
			}
			m_buttonClicked = true;
			this.Close();
		}

		private void m_button3_Click(object sender, System.EventArgs e)
		{
			// The same caption rule as in AlignDialogPriv applies, so the one visible custom
			// button returns Abort or Cancel.
			if (m_buttonCaption.Length > 0)
			{
				if (m_buttonCaption.Equals("Abort"))
				{
					this.DialogResult = System.Windows.Forms.DialogResult.Abort;
				}
				else if (m_buttonCaption.Equals("Cancel"))
				{
					this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				}
			}
			else
			{
				switch (m_messageBoxButtons)
				{
					case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
						this.DialogResult = System.Windows.Forms.DialogResult.Ignore; 
						break;
					case System.Windows.Forms.MessageBoxButtons.OK: 
						this.DialogResult = System.Windows.Forms.DialogResult.OK; 
						break;
					case System.Windows.Forms.MessageBoxButtons.OKCancel:
					case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
					case System.Windows.Forms.MessageBoxButtons.RetryCancel: 
						this.DialogResult = System.Windows.Forms.DialogResult.Cancel; 
						break;
					case System.Windows.Forms.MessageBoxButtons.YesNo: 
						this.DialogResult = System.Windows.Forms.DialogResult.No; 
						break;
				}
			}
			m_buttonClicked = true;
			this.Close();
		}

		private void MsgDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing without a click, for example with Alt+F4 or a Close call from code, gives
			// the default: Abort for AbortRetryIgnore, OK for OK, No for YesNo and Cancel
			// otherwise. With a custom Abort or Cancel caption the result is set to None.
			if (!m_buttonClicked)
			{
				if (m_buttonCaption.Length > 0)
				{
					if (m_buttonCaption.Equals("Abort") || m_buttonCaption.Equals("Cancel"))
					{
						this.DialogResult = System.Windows.Forms.DialogResult.None;
					}
				}
				else
				{
					switch (m_messageBoxButtons)
					{
						case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
							this.DialogResult = System.Windows.Forms.DialogResult.Abort; 
							break;
						case System.Windows.Forms.MessageBoxButtons.OK: 
							this.DialogResult = System.Windows.Forms.DialogResult.OK; 
							break;
						case System.Windows.Forms.MessageBoxButtons.OKCancel:
						case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
						case System.Windows.Forms.MessageBoxButtons.RetryCancel: 
							this.DialogResult = System.Windows.Forms.DialogResult.Cancel; 
							break;
						case System.Windows.Forms.MessageBoxButtons.YesNo: 
							this.DialogResult = System.Windows.Forms.DialogResult.No; 
							break;
					}
				}
			}
		}
		#endregion
	}
}
