/*
 * Shows a message-box-style dialog on the Ixdalin frame: an optional large headline and a
 * word-wrapped message drawn under the divider, an optional checkbox from a DialogExtension, and
 * buttons chosen from MessageBoxButtons with labels that can be overridden per result. The
 * constructor measures the texts to size the window, picks icon, title and alert colour from
 * MessageBoxIcon, and centres the dialog over the main window. A system beep plays when it
 * appears, and closing copies the checkbox state back into the extension.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Runtime;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class MessageIxdalinDialog : IxdalinDialog
	{
		#region Fields
		private string m_headline = "";
		private string m_message = "";
		private int m_headlineY;
		private int m_messageY;
		private FontInfo m_fontInfoHeadline = IxdalinStyle.GetFontContent(IxdalinStyle.Size.XLBold);
		private FontInfo m_fontInfoMessage = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard);

		private DialogExtension m_dialogExtension;
		private CheckBox m_auxCheckBox;
		private Dictionary<DialogResult, string> m_buttonsMap;

		#endregion

		private string tr(string text)
		{
			return (Translator.Translate("MessageIxdalinDialog", text));
		}

		#region Interface
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buttons"></param>
		public MessageIxdalinDialog(string message, string headline, MessageBoxButtons buttons, MessageBoxIcon icon, DialogExtension dlgExt = null, Dictionary<DialogResult, string> buttonsMap = null)
		{
			// Explicit labels take precedence over CustomDialogButtons.Current; either may be
			// null, leaving the translated defaults.
			m_buttonsMap = buttonsMap ?? CustomDialogButtons.Current;
			m_dialogExtension = dlgExt;

			SizeF headlineSize = new SizeF();
			SizeF messageSize = new SizeF();
			Graphics graphics = this.CreateGraphics();
			// The layout stacks downward from the divider: a 1.5 rem gap, the headline, then a 1
			// rem gap before the message; a missing text drops its gap.
			m_headlineY = m_dividerY;
			this.m_headline = headline;
			if (!string.IsNullOrEmpty(this.m_headline))
			{
				headlineSize = graphics.MeasureString(this.m_headline, m_fontInfoHeadline.Font);
				m_headlineY += REM_1_5;
				m_messageY = m_headlineY + (int)headlineSize.Height;
			}
			else
			{
				m_messageY = m_headlineY;
			}
			if (!string.IsNullOrEmpty(message))
			{
				// Lines are wrapped to 36 rem before measuring, so the measured height counts
				// every wrapped line.
				m_message = StringTools.WordWrap(message, WinUtil.REM(36), graphics, m_fontInfoMessage.Font);
				messageSize = graphics.MeasureString(m_message, m_fontInfoMessage.Font);
				m_messageY += REM_1;
			}
			int auxHeight = 0;
			if (m_dialogExtension != null)
			{
				m_auxCheckBox = new CheckBox();
				m_auxCheckBox.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
				// Placed against the current Height just above the button row; the bottom anchor
				// carries it along when Height is set below.
				m_auxCheckBox.Location = new Point(REM_1, this.Height - REM_1 - m_auxCheckBox.Height - m_buttonHigh - m_buttonMarginBottom);
				m_auxCheckBox.Name = "m_auxCheckBox";
				m_auxCheckBox.Text = m_dialogExtension.CheckboxText;
				m_auxCheckBox.UseVisualStyleBackColor = true;
				m_auxCheckBox.Checked = m_dialogExtension.CheckboxChecked;
				this.Controls.Add(m_auxCheckBox);
				auxHeight = m_auxCheckBox.Height;
			}
			// Example with the divider at 3 rem, no headline and no checkbox: the message starts
			// at 3 + 1 = 4 rem, and Height becomes 4 rem + message height + 1 + 2 + 1.5 rem for
			// the gap, buttons and bottom margin.
			this.Height = m_messageY + auxHeight + (int)messageSize.Height + REM_1 + m_buttonHigh + m_buttonMarginBottom;
			// Only Hand, Asterisk and Exclamation, which are also the values of Error/Stop,
			// Information and Warning, set an icon, title and marker colour; other values leave
			// the header plain.
			switch (icon)
			{
				case MessageBoxIcon.Hand:
					SetIcon("alert_error");
					this.Title = tr("Error"); ;
					this.AlertColorMarker = new SolidBrush(IxdalinColors2.IxdalinRed);
					break;
				case MessageBoxIcon.Asterisk:
					SetIcon("info");
					this.Title = tr("Information");
					this.AlertColorMarker = new SolidBrush(IxdalinColors2.IxdalinBlue);
					break;
				case MessageBoxIcon.Exclamation:
					SetIcon("alert_warning");
					this.Title = tr("Warning"); ;
					this.AlertColorMarker = new SolidBrush(IxdalinColors2.IxdalinYellow);
					break;
			}

			// button handling
			Dictionary<string, DialogResult> buttonMap = new();

			string tOk = tr("OK");
			string tCancel = tr("Cancel");
			string tYes = tr("Yes");
			string tNo = tr("No");
			if(m_buttonsMap != null)
			{
				string txt;
				if (m_buttonsMap.TryGetValue(DialogResult.OK, out txt))
					tOk = txt;
				if (m_buttonsMap.TryGetValue(DialogResult.Cancel, out txt))
					tCancel = txt;
                if (m_buttonsMap.TryGetValue(DialogResult.Yes, out txt))
                    tYes = txt;
                if (m_buttonsMap.TryGetValue(DialogResult.No, out txt))
                    tNo = txt;
            }

            // The first entry ends up rightmost.
            switch (buttons)
			{
				case MessageBoxButtons.OK:
					buttonMap.Add(tOk, DialogResult.OK);
					break;
				case MessageBoxButtons.OKCancel:
                    buttonMap.Add(tCancel, DialogResult.Cancel);
                    buttonMap.Add(tOk, DialogResult.OK);
					break;
				case MessageBoxButtons.YesNo:
					buttonMap.Add(tNo, DialogResult.No);
					buttonMap.Add(tYes, DialogResult.Yes);
					break;
				case MessageBoxButtons.YesNoCancel:
                    buttonMap.Add(tCancel, DialogResult.Cancel);
                    buttonMap.Add(tNo, DialogResult.No);
					buttonMap.Add(tYes, DialogResult.Yes);
					break;
				case MessageBoxButtons.AbortRetryIgnore:
					// Abort, Retry and Ignore labels always come from translation; the label map
					// does not override them.
					buttonMap.Add(tr("Ignore"), DialogResult.Ignore);
					buttonMap.Add(tr("Retry"), DialogResult.Retry);
					buttonMap.Add(tr("Abort"), DialogResult.Abort);
					break;
				case MessageBoxButtons.RetryCancel:
					buttonMap.Add(tCancel, DialogResult.Cancel);
					buttonMap.Add(tr("Retry"), DialogResult.Retry);
					break;
			}
			// An unhandled MessageBoxButtons value leaves the map empty, so no buttons are added;
			// otherwise the checkbox is tabbed after the buttons, which use 0 to Count - 1.
			if (buttonMap.Count > 0)
			{
				this.AddButtons(buttonMap);
				if (m_auxCheckBox != null)
					m_auxCheckBox.TabIndex = buttonMap.Count;
			}

			this.TopMost = true;
			IxdalinDialog.SetStartPosition(this);
			this.Shown += DialogShown;
			this.FormClosing += DialogClosing;
		}

		private void DialogShown(object sender, EventArgs e)
		{
			SystemSounds.Beep.Play();
		}

		private void DialogClosing(object sender, FormClosingEventArgs e)
		{
			// Runs on every close path, including the buttons and the header cross, since both
			// call Close.
			if (m_dialogExtension != null)
				m_dialogExtension.CheckboxChecked = m_auxCheckBox.Checked;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The base frame is painted first; headline and message are then drawn over it 2 rem
			// from the left.
			base.OnPaint(e);
            if (!string.IsNullOrEmpty(m_headline))
				e.Graphics.DrawString(m_headline, m_fontInfoHeadline.Font, m_sbFont, new PointF(REM_2, m_headlineY));
            if (!string.IsNullOrEmpty(m_message))
                e.Graphics.DrawString(m_message, m_fontInfoMessage.Font, m_sbFont, new PointF(REM_2, m_messageY));
        }

		#endregion
	}
}
