/*
 * Shows and drives firmware updates for a set of devices, using each device's FirmwareUpdate
 * object as the source of its state. The constructor fills one row per device and subscribes to
 * each update's state, progress and message events. Every event redraws that device's row through
 * ShowState or OnUpdateMessage, which move to the UI thread when needed. Start hands all updates,
 * the files and the compatibility choice to FirmwareUpdateQueue, and Abort asks that queue to
 * stop. OnFormClosed removes the handlers, because the updates go on after the form is gone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    /// <summary>
    /// Lists the devices with their update state and progress. Start queues the updates of all
    /// devices with the chosen firmware files; Abort stops the queued and running ones. The
    /// updates go on in the background when the dialog is closed.
    /// </summary>
    public class FirmwareUploadDialog : Form
    {
        private readonly List<IDevice> m_devices;
        /// <summary>
        /// These are the full paths as given; only the title shows the bare file names.
        /// </summary>
        private readonly string[] m_files;
        private readonly ListView m_listView = new ListView();
        private readonly CheckBox m_checkCompatibility = new CheckBox();
        private readonly Button m_buttonStart = new Button();
        private readonly Button m_buttonAbort = new Button();
        private readonly Button m_buttonClose = new Button();

        public static string tr(string text)
        {
            return Translator.Translate("FirmwareUploadDialog", text);
        }

        public FirmwareUploadDialog(IEnumerable<IDevice> devices, string[] fileNames)
        {
            m_devices = devices.ToList();
            m_files = fileNames;
            // For example, the files C:\fw\a.bin and C:\fw\b.bin give the title "Firmware upload:
            // a.bin, b.bin" before translation.
            Text = tr("Firmware upload") + ": " + string.Join(", ", fileNames.Select(System.IO.Path.GetFileName));
            BackColor = ColorScheme.DialogBackgroundColor;
            MinimizeBox = false;
            ClientSize = new Size(700, 360);
            MinimumSize = new Size(400, 250);

            m_listView.SetBounds(12, 12, 676, 288);
            m_listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_listView.View = View.Details;
            m_listView.FullRowSelect = true;
            m_listView.ShowItemToolTips = true;
            m_listView.Columns.Add(tr("Device"), 160);
            m_listView.Columns.Add(tr("Address"), 120);
            m_listView.Columns.Add(tr("Firmware"), 110);
            m_listView.Columns.Add(tr("State"), 200);
            m_listView.Columns.Add(tr("Progress"), 70);
            m_checkCompatibility.SetBounds(12, 318, 250, 24);
            m_checkCompatibility.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_checkCompatibility.Text = tr("Check firmware compatibility");
            m_checkCompatibility.Checked = true;
            m_buttonStart.SetBounds(312, 314, 120, 30);
            m_buttonAbort.SetBounds(440, 314, 120, 30);
            m_buttonClose.SetBounds(568, 314, 120, 30);
            m_buttonStart.Anchor = m_buttonAbort.Anchor = m_buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_buttonStart.Text = tr("Start");
            m_buttonAbort.Text = tr("Abort");
            m_buttonAbort.Enabled = false;
            m_buttonClose.Text = tr("Close");
            m_buttonClose.DialogResult = DialogResult.Cancel;
            // Shown modeless, the dialog result alone does not close it.
            m_buttonClose.Click += (s, e) => Close();
            m_buttonStart.Click += OnStart;
            // Abort goes to the queue, not to single updates. GetInstance takes the same argument
            // here as in OnStart.
            m_buttonAbort.Click += (s, e) => FirmwareUpdateQueue.GetInstance(false).Abort();
            Controls.AddRange(new Control[] { m_listView, m_checkCompatibility, m_buttonStart, m_buttonAbort, m_buttonClose });
            CancelButton = m_buttonClose;

            foreach (var device in m_devices)
            {
                // The columns are name, address, firmware, state and progress. ShowState and
                // OnUpdateMessage write to indices 2 to 4, so this order fixes those indices.
                var item = new ListViewItem(new[] { device.Name, device.URL.ID, device.SWVersion, string.Empty, string.Empty }) { Tag = device };
                m_listView.Items.Add(item);
                var update = device.FirmwareUpdate;
                // A device without an update object keeps an empty state and is left out of Start.
                if (update != null)
                {
                    update.stateChanged += OnStateChanged;
                    update.uploadProgressChanged += OnProgressChanged;
                    update.updateMessage += OnUpdateMessage;
                    // The current state is shown at once, so an update that is already running
                    // appears without waiting for its next event.
                    ShowState(update);
                }
            }
            IxdalinDialog.SetStartPosition(this);
        }

        private void OnStart(object sender, EventArgs e)
        {
            // Start works once per dialog: the button and the compatibility choice stay disabled
            // afterwards.
            m_buttonStart.Enabled = false;
            m_checkCompatibility.Enabled = false;
            m_buttonAbort.Enabled = true;
            var updates = m_devices.Select(d => d.FirmwareUpdate).Where(u => u != null).ToList();
            // An update that ended in an earlier run keeps that run's files until it is reset.
            updates.ForEach(u => u.ResetFinishedStates());
            FirmwareUpdateQueue.GetInstance(false).Add(updates, new FirmwareHelper(m_files), m_checkCompatibility.Checked);
            // Each row is redrawn once after queueing, whether or not the queue raises events for
            // the change.
            updates.ForEach(ShowState);
        }

        private void OnStateChanged(IFirmwareUpdate update, FirmwareUpdateState oldState, FirmwareUpdateState newState)
        {
            ShowState(update);
        }

        private void OnProgressChanged(IFirmwareUpdate update, int progress)
        {
            ShowState(update);
        }

        /// <summary>
        /// The reason an update gives (e.g. why a file is refused) replaces the state text, with its details as tooltip.
        /// </summary>
        private void OnUpdateMessage(IFirmwareUpdate update, FirmwareUpdateState state, string message, string tooltip)
        {
            // An empty message is ignored, so the current state text is kept.
            if (IsDisposed || string.IsNullOrEmpty(message))
                return;
            if (InvokeRequired)
            {
                // An event may arrive on a background thread; the call is queued on the UI thread
                // with the same arguments.
                BeginInvoke(new Action<IFirmwareUpdate, FirmwareUpdateState, string, string>(OnUpdateMessage), update, state, message, tooltip);
                return;
            }
            // An update whose device has no row in this dialog is ignored.
            var item = m_listView.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag == update.Device);
            if (item == null)
                return;
            // The next ShowState overwrites this text with the state message. The tooltip stays
            // until another message replaces it.
            item.SubItems[3].Text = message;
            item.ToolTipText = tooltip;
        }

        private void ShowState(IFirmwareUpdate update)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<IFirmwareUpdate>(ShowState), update);
                return;
            }
            var item = m_listView.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag == update.Device);
            if (item == null)
                return;
            // The firmware column is read again from the device on every redraw.
            item.SubItems[2].Text = update.Device.SWVersion;
            // An error's reason follows the state text after a blank line; the row has room for one line.
            item.SubItems[3].Text = update.StateMessage.Replace("\r\n\r\n", ": ");
            // Progress shows only while the update is Running; every other state clears the cell.
            item.SubItems[4].Text = update.State == FirmwareUpdateState.Running ? update.Progress + " %" : string.Empty;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The same filter as in the constructor finds the updates whose handlers are removed,
            // so the updates no longer call into this closed form.
            foreach (var update in m_devices.Select(d => d.FirmwareUpdate).Where(u => u != null))
            {
                update.stateChanged -= OnStateChanged;
                update.uploadProgressChanged -= OnProgressChanged;
                update.updateMessage -= OnUpdateMessage;
            }
            base.OnFormClosed(e);
        }
    }
}
