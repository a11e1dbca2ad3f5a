/*
 * Shows a fixed-size date picker whose MonthCalendar is exposed, so the caller can set and read
 * the selection. OK and Cancel set the dialog result, and Escape maps to Cancel. When the form
 * loads, its client area is resized around the calendar and the button row below it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class MonthCalendarDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MonthCalendar m_monthCalendar;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
		private System.ComponentModel.Container components;

		public System.Windows.Forms.MonthCalendar MonthCalendar
		{
			get
			{
				return m_monthCalendar;
			}
		}


		private string tr(string text)
		{
			return Britetec.Translator.Translate("MonthCalendarDialog", text);
		}
		
		public MonthCalendarDialog()
		{
			InitializeComponent();
			
			m_buttonOK.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");

			this.BackColor = ColorScheme.DialogBackgroundColor;
			IxdalinDialog.SetStartPosition(this);

			// No AcceptButton is set here, so the OK result comes from clicking OK.
			this.CancelButton = m_buttonCancel;
			m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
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
			this.m_monthCalendar = new System.Windows.Forms.MonthCalendar();
			this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_monthCalendar
			// 
			this.m_monthCalendar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
			this.m_monthCalendar.Location = new System.Drawing.Point(24, 8);
			this.m_monthCalendar.Name = "m_monthCalendar";
			this.m_monthCalendar.TabIndex = 1;
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonCancel.Location = new System.Drawing.Point(112, 176);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(96, 23);
			this.m_buttonCancel.TabIndex = 7;
			this.m_buttonCancel.Text = "Cancel";
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonOK.Location = new System.Drawing.Point(8, 176);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new System.Drawing.Size(96, 23);
			this.m_buttonOK.TabIndex = 6;
			this.m_buttonOK.Text = "OK";
			// 
			// MonthCalendarDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(218, 208);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOK);
			this.Controls.Add(this.m_monthCalendar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MonthCalendarDialog";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.MonthCalendarDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region Private Methods
		private void MonthCalendarDialog_Load(object sender, System.EventArgs e)
		{
			// The calendar's left margin is repeated on the right; for example, Left 24 with a
			// calendar 170 wide gives a width of 218.
			int width = this.m_monthCalendar.Width + (this.m_monthCalendar.Left*2);
			// The height is the calendar bottom plus one button height plus WinUtil.REM_2. Because
			// the buttons are anchored to the bottom, they move with the new client size instead
			// of overlapping the calendar.
			this.ClientSize = new Size(width, this.m_monthCalendar.Bottom + this.m_buttonOK.Height + WinUtil.REM_2);
		}
		#endregion
	}
}
