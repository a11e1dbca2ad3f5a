/*
 * Hosts one video control, taken from its own parent, in its own window and puts it back when the
 * window closes. SetVideoControl records the control's parent and layout in a ControlInfo, moves
 * the control onto this form and takes its aspect ratio. OnSizeChanged then fits the control to
 * the client area at that ratio and centres it. SetSize switches between a bordered window and
 * borderless full screen, keeping the windowed bounds in m_bounds and raising
 * fullScreenModeChanged. The Escape and Z keys reach ProcessCmdKey directly or through SendKeys
 * from the player window, and a dialog opened with defaultLocation reads its position and size
 * from the app config and saves them back on close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Dialog for showing a single video fullscreen. Player controls are not implemented in here, but passed into instance.
    /// </summary>
    public class SingleVideoDialog : Form
    {
        /// <summary>
        /// Holds the hosted control's original parent and layout. It is non-null while a control is
        /// hosted and cleared on close after the control is put back.
        /// </summary>
        private ControlInfo controlInfo;
        /// <summary>
        /// Width divided by height of the control when it was handed over; for example, 640x480
        /// gives 1.333, and Scale divides or multiplies by it.
        /// </summary>
        private double m_aspectRatio;
        private bool m_useDefaultSize;
        /// <summary>
        /// Windowed bounds saved on entering full screen and applied again on leaving it.
        /// </summary>
        private Rectangle m_bounds;
        public event Action fullScreenModeChanged;
        /// <summary>
        /// Set only by ShowPlayerNavigation; while it is set, full screen reserves a bottom strip
        /// for it.
        /// </summary>
        private SingleVideoDialogPlayer m_player;

        public SingleVideoDialog(bool defaultLocation, ILiveVideo video)
        {
            // Also decides whether closing writes the bounds back to the config.
            m_useDefaultSize = defaultLocation;
            InitializeComponent();
            BackColor = ColorScheme.DialogBackgroundColor;
            if (defaultLocation)
            {
                // The config value has the form "x,y,width,height"; the default string is used
                // when the key is absent.
                var values = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/SingleVideoArea", "300,100,400,200").Split(',');
                try
                {
                    // If a part is not an integer, the exception is swallowed and the designer
                    // size stays in place.
                    var coordinates = Array.ConvertAll(values, int.Parse);
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = new Point(coordinates[0], coordinates[1]);
                    ClientSize = new Size(coordinates[2], coordinates[3]);
                }
                catch (Exception)
                {

                }
            }
            if (video.Control != null)
            {
                SetVideoControl(video.Control);
            }
            Padding = new Padding(0);
            Margin = new Padding(0);
        }

        public void SetVideoControl(Control control)
        {
            // Moves the call onto the UI thread; BeginInvoke returns at once, so the caller does
            // not wait for the swap.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetVideoControl(control)));
                return;
            }
            lock (this)
            {
                // A different control already hosted is returned to its own parent before the new
                // one is taken.
                if (controlInfo != null && controlInfo.Control != control)
                {
                    controlInfo.Restore();
                }
                // The snapshot is taken before the control is detached and restyled below, so it
                // records the original parent and layout.
                controlInfo = new ControlInfo(control);

                // An empty size keeps the previous aspect ratio and client size.
                if (!control.ClientSize.IsEmpty)
                {
                    // NVR has bugged controlheights, thus use AR of width & height instead
                    m_aspectRatio = Convert.ToDouble(control.Width) / Convert.ToDouble(control.Height);
                    ClientSize = control.ClientSize;
                }

                if (control.Parent != null)
                {
                    control.Parent.Controls.Remove(control);
                }
                Controls.Clear();

                control.Location = new Point(0, 0);

                control.Padding = new Padding(0);
                control.Margin = new Padding(0);

                // With a top-left anchor and no docking, only OnSizeChanged sizes and places the
                // control.
                control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                control.Dock = DockStyle.None;

                Controls.Add(control);

                // The title shows the device name, type and URL ID when the URL resolves to a
                // known device; otherwise the previous title stays.
                if (control is ILiveVideo)
                {
                    var url = (control as ILiveVideo).Url;
                    if (url.IsValidHost)
                    {
                        var device = DeviceManager.GetDeviceByUrlID(url.ID);

                        if (device != null)
                        {
                            Text = $"{device.Name} [{device.TypeStringOEM}, {device.URL.ID}]";
                        }
                    }
                }

                control.Invalidate();
                Invalidate();
            }
        }

        /// <summary>
        /// Copies a control's layout values into a spare, unparented Control and writes them back
        /// later, re-adding the control to the parent it had when recorded.
        /// </summary>
        protected class ControlInfo
        {
            public Control Control;
            private Control m_backup;
            private Control m_parent;

            public ControlInfo(Control control)
            {
                Control = control;
                m_parent = control.Parent;
                m_backup = new Control();
                m_backup.Padding = control.Padding;
                m_backup.Size = control.Size;
                m_backup.MaximumSize = control.MaximumSize;
                m_backup.MinimumSize = control.MinimumSize;
                m_backup.Anchor = control.Anchor;
                m_backup.Dock = control.Dock;
                m_backup.Location = control.Location;
            }

            /// <summary>
            /// The minimum and maximum sizes are restored before Size, so the old size is not
            /// clamped by the fixed limits that OnSizeChanged set.
            /// </summary>
            public void Restore()
            {
                Control.Padding = m_backup.Padding;
                Control.MinimumSize = m_backup.MinimumSize;
                Control.MaximumSize = m_backup.MaximumSize;
                Control.Size = m_backup.Size;
                Control.Anchor = m_backup.Anchor;
                Control.Dock = m_backup.Dock;
                Control.Location = m_backup.Location;
                m_parent.Controls.Add(Control);
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int message, bool wParam, int lParam);

        /// <summary>
        /// Fits the aspect ratio into the client area minus the bottom padding. For example, an
        /// 800x600 client at 1.333 with a 60-pixel player in full screen gives a height budget of
        /// 540; the width-based 800x600 is too tall, so the result is 720x540.
        /// </summary>
        private Size Scale()
        {
            // set padding to bottom to virtually add a player panel to the size measurements. Also the window title is pushed down by this.
            if (m_player != null && FormBorderStyle == FormBorderStyle.None)
            {
                // The player window sits over the bottom of this form in full screen, so its
                // height is kept free only in that mode.
                this.Padding = new Padding(0, 0, 0, m_player.Height);
            }
            else
            {
                this.Padding = new Padding(0);
            }

            var clientHeight = ClientSize.Height - Padding.Bottom;
            var targetSize = new Size(ClientSize.Width, Convert.ToInt32(Convert.ToDouble(ClientSize.Width) / m_aspectRatio));
            if (clientHeight < targetSize.Height)
            {
                targetSize.Height = clientHeight;
                targetSize.Width = Convert.ToInt32(Convert.ToDouble(clientHeight) * m_aspectRatio);
            }

            return targetSize;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // A maximize is turned into this form's own borderless full screen, so m_bounds
            // captures the restored bounds.
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;
                SetSize(true);
            }

            // Nothing is scaled until a control with a nonzero width is hosted.
            if (controlInfo == null || controlInfo.Control.Size.Width == 0)
                return;

            var imageSize = Scale();
            // Size and both limits are pinned to the same value, so the control's own layout
            // cannot resize it.
            controlInfo.Control.Size = controlInfo.Control.MaximumSize = controlInfo.Control.MinimumSize = imageSize;

            // Centres the control in the inner area; an inner area of 800x540 holding a 720x540
            // image gives offX 40 and offY 0.
            int offY = 0;
            int offX = 0;
            int innerHeight = this.ClientSize.Height - this.Padding.Vertical;
            int innerWidth = this.ClientSize.Width - this.Padding.Horizontal;
            if (imageSize.Height < innerHeight)
            {
                int paddingV = innerHeight - imageSize.Height;
                offY = paddingV / 2;
            }
            if (imageSize.Width < innerWidth)
            {
                int paddingH = innerWidth - imageSize.Width;
                offX = paddingH / 2;
            }

            controlInfo.Control.Left = offX;
            controlInfo.Control.Top = offY;
        }

        /// <summary>
        /// Enters full screen from a bordered window and leaves it when borderless.
        /// </summary>
        public void OnDoubleClick()
        {
            SetSize(FormBorderStyle != FormBorderStyle.None);
        }

        /// <summary>
        /// m_bounds is saved only on entering full screen. Screen.GetBounds covers the whole screen
        /// that holds the form, including the taskbar area.
        /// </summary>
        public void SetSize(bool maximized)
        {
            if (maximized)
            {
                m_bounds = this.Bounds;
                FormBorderStyle = FormBorderStyle.None;
                Bounds = Screen.GetBounds(this);
            }
            else
            {
                FormBorderStyle = FormBorderStyle.Sizable;
                Bounds = m_bounds;
            }

            fullScreenModeChanged?.Invoke();
        }

        /// <summary>
        /// Lets the player window pass its key presses into this form's key handling.
        /// </summary>
        public bool SendKeys(ref Message msg, Keys keyData)
        {
            return ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Escape leaves full screen first, and a further Escape while windowed closes the dialog.
        /// The Close is deferred through BeginInvoke so it runs after key processing returns. Both
        /// Escape and Z are marked handled.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                if (FormBorderStyle == FormBorderStyle.None)
                    SetSize(false);
                else
                {
                    EventHandler c = (a, b) => {
                        this.Close();
                    };

                    this.BeginInvoke(c);
                }
                return true;
            }
            if (keyData == Keys.Z)
            {
                OnDoubleClick();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The position and client size are saved so the next dialog opened with
            // defaultLocation reappears in the same place.
            if (m_useDefaultSize)
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/SingleVideoArea", Location.X.ToString() + "," + Location.Y.ToString() + "," + ClientSize.Width.ToString() + "," + ClientSize.Height.ToString());
            }
            // The control goes back to its original parent before the base class closes the form.
            controlInfo?.Restore();
            controlInfo = null;
            base.OnClosing(e);
        }

        public void ShowPlayerNavigation(Control navigation)
        {
            // The constructor of the player window shows it at once as a window owned by this
            // dialog.
            m_player = new SingleVideoDialogPlayer(this, navigation);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.SuspendLayout();
            // 
            // SingleVideoDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 200);
            this.Name = "SingleVideoDialog";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "SingleVideoDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
    }
}
