/*
 * Keeps a navigation control in a borderless window with no taskbar entry, fixed to the bottom of
 * a video dialog. It follows the dialog's size, location and visibility events, so its width
 * matches the dialog's client width and its height matches the navigation control. Key presses go
 * to the dialog first. When the dialog closes, it unhooks every handler and closes itself.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class SingleVideoDialogPlayer : Form
    {
        SingleVideoDialog m_videoWindow;
        Control m_targetControl;

        public SingleVideoDialogPlayer(SingleVideoDialog videoWindow, Control control)
        {
            m_videoWindow = videoWindow;
            m_targetControl = control;

            this.BackColor = ColorScheme.DialogBackgroundColor;
            // The minimum and maximum are equal, so the user cannot resize the window; only these
            // handlers change its size.
            this.MaximumSize = this.MinimumSize = new System.Drawing.Size(videoWindow.ClientRectangle.Width, m_targetControl.Height);
            m_targetControl.SizeChanged += OnTargetSizeChanged;
            this.MinimizeBox = false;
            this.MaximizeBox = false;

            this.Name = "SingleVideoDialogPlayer";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;

            videoWindow.SizeChanged += VideoWindow_SizeChanged;
            videoWindow.LocationChanged += VideoWindow_SizeChanged;
            videoWindow.FormClosed += VideoWindow_FormClosed;
            videoWindow.VisibleChanged += VideoWindow_SizeChanged;

            // Docked to the top, the navigation control fills the window's width.
            m_targetControl.Dock = DockStyle.Top;
            Controls.Add(m_targetControl);

            // Shown as a window owned by the dialog, so it stays in front of it.
            Show(videoWindow);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

        }


        private void OnTargetSizeChanged(object sender, EventArgs e)
        {
            this.MaximumSize = this.MinimumSize = new System.Drawing.Size(this.Width, m_targetControl.Height);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The dialog handles Escape and Z first; other keys fall through to normal processing.
            return m_videoWindow.SendKeys(ref msg, keyData) || base.ProcessCmdKey(ref msg, keyData);
        }

        private void VideoWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_targetControl.SizeChanged -= OnTargetSizeChanged;

            m_videoWindow.SizeChanged -= VideoWindow_SizeChanged;
            m_videoWindow.LocationChanged -= VideoWindow_SizeChanged;
            m_videoWindow.FormClosed -= VideoWindow_FormClosed;
            m_videoWindow.VisibleChanged -= VideoWindow_SizeChanged;
            // The navigation control is removed before Close, so it is not disposed along with
            // this window.
            Controls.Clear();
            this.Close();
        }

        void VideoWindow_SizeChanged(object sender, EventArgs e)
        {
            this.MaximumSize = this.MinimumSize = new System.Drawing.Size(m_videoWindow.ClientRectangle.Width, m_targetControl.Height);
            // Half the difference between the outer and client widths; for example, 816 minus 800
            // gives 8.
            var padding = (m_videoWindow.Width - m_videoWindow.ClientRectangle.Width) / 2;

            // In full screen the window overlays the strip that Scale reserves at the dialog's
            // bottom. When windowed, it sits at the dialog's bottom edge, raised by the padding.
            if (m_videoWindow.FormBorderStyle == FormBorderStyle.None)
            {
                this.Location = new System.Drawing.Point(m_videoWindow.Location.X + padding, m_videoWindow.Bottom-this.Height);
            }
            else
            {
                this.Location = new System.Drawing.Point(m_videoWindow.Location.X + padding, m_videoWindow.Bottom - padding);
            }
        }
    }
}
