/*
 * Shows a progress bar while the configuration of each given device is loaded, then closes itself
 * with a result. On Load each device is asked to load its configuration. The dialog listens to
 * every device's propertyChanged event and counts each ConfigJS change as received or failed. On
 * the UI thread it then steps the bar and checks whether every device has answered. Closing
 * unsubscribes from all devices.
 */
namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Britetec.VidosLite.ConfigManager.DBControls;
    using Britetec.VidosLite.ConfigManager.Icons;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;

    public class DownloadConfigJSDialog : Form
    {
        List<IDevice> m_devices = new List<IDevice>();
        /// <summary>
        /// Counts of ConfigJS notifications: received when the device reports a BiCom capability,
        /// failed otherwise; their sum reaching m_devices.Count ends the wait.
        /// </summary>
        int m_received = 0;
        int m_failed = 0;
        Timer m_closeTimer;

        public DownloadConfigJSDialog(IEnumerable<IDevice> devices)
        {
            InitializeComponent();
            this.Icon = IconManager.GetIcon("info");
            BackColor = ColorScheme.DialogBackgroundColor;

            foreach (IDevice device in devices)
            {
                m_devices.Add(device);
            }
            // One bar step per device, so Maximum equals the device count.
            m_progressBar.Maximum = m_devices.Count;

            foreach (IDevice device in devices)
            {
                device.propertyChanged += OnDevicePropertyChanged;
            }

            m_closeTimer = new Timer();
            m_closeTimer.Interval = 10;
            m_closeTimer.Tick += new System.EventHandler(this.CloseTimerEventProcessor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DownloadConfigJSDialog));
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            //
            // m_progressBar
            //
            this.m_progressBar.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_progressBar.Location = new System.Drawing.Point(8, 8);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(336, 23);
            this.m_progressBar.Step = 1;
            this.m_progressBar.TabIndex = 0;
            //
            // DownloadConfigJSDialog
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(352, 38);
            this.Controls.Add(this.m_progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadConfigJSDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Download settings";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DownloadConfigJSDialog_Closing);
            this.Load += new System.EventHandler(this.DownloadConfigJSDialog_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// All received gives OK; any failure gives Abort once the rest have answered. E.g. with 3
        /// devices, 2 received and 1 failed: 2 != 3, but 2 + 1 == 3, so Abort. Either way the form
        /// is closed on the timer's next tick, about 10 ms later.
        /// </summary>
        private void CheckProgress()
        {
            if (m_received == m_devices.Count)
            {
                DialogResult = DialogResult.OK;
                m_closeTimer.Start();
            }
            else if ((m_received + m_failed) == m_devices.Count)
            {
                DialogResult = DialogResult.Abort;
                m_closeTimer.Start();
            }
        }

        private bool DeviceExists(IDevice device)
        {
            foreach (IDevice d in m_devices)
            {
                if (d == device)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnDevicePropertyChanged(IDeviceBase source, DBProperty property)
        {
            if (property == DBProperty.ConfigJS
                && source is IDevice
            )
            {
                IDevice dev = source as IDevice;
                // Events from devices not passed to the constructor are ignored.
                if (m_devices.Contains(dev))
                {
                    if (!dev.Capabilities.TryGetBiCom(out var dsp))
                    {
                        m_failed++;
                    }
                    else
                    {
                        m_received++;
                    }

                    // The counters are updated here, but the bar step and completion check are
                    // queued with BeginInvoke onto the thread that owns the form's handle, where
                    // the controls may be touched.
                    EventHandler handler = delegate
                    {
                        m_progressBar.Value++;
                        CheckProgress();
                    };
                    BeginInvoke(handler);
                }
            }
        }

        /// <summary>
        /// Stops the timer first so Close runs once and is not repeated on later ticks.
        /// </summary>
        private void CloseTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            m_closeTimer.Stop();
            Close();
        }

        private void DownloadConfigJSDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (IDevice device in m_devices)
            {
                device.propertyChanged -= OnDevicePropertyChanged;
            }
        }

        private void DownloadConfigJSDialog_Load(object sender, System.EventArgs e)
        {
            foreach (IDevice device in m_devices)
            {
                device.RcppDeviceClass.LoadConfigJS();
            }
        }
    }
}
