/*
 * Runs module firmware uploads as one modal step. When the form is shown, all devices start at
 * once, and each device sends the files one after another in list order. Each file upload is a
 * TaskCompletionSource that the device's status event completes, with null or an error text, so
 * the per-device loop can await it and stop at the first failure. SetState writes progress and
 * results into the device's row, moving to the UI thread when needed. The shared m_failed flag
 * decides whether the form ends with OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    /// <summary>
    /// Uploads the firmware files of dome modules, in the given order, to each device one file
    /// after the other, and shows each device's progress. Closes with OK when all uploads ended
    /// without error.
    /// </summary>
    public class FirmwareComponentUploadDialog : Form
    {
        private readonly List<IDevice> m_devices;
        private readonly List<FirmwareFile> m_files;
        private readonly ListView m_listView = new ListView();
        private readonly Button m_buttonClose = new Button();
        /// <summary>
        /// Any device's loop sets this on its first failed file, and nothing clears it. It is read
        /// once, after all devices have finished.
        /// </summary>
        private bool m_failed;

        private static string tr(string text)
        {
            return Translator.Translate("FirmwareUploadDialog", text);
        }

        /// <param name="firmwareFiles">module firmware files (FirmwareFile) in upload order</param>
        /// <param name="componentIds">family ids of the modules to update</param>
        public FirmwareComponentUploadDialog(IEnumerable<IDevice> devices, ArrayList firmwareFiles, ArrayList componentIds)
        {
            m_devices = devices.ToList();
            // Cast throws if an entry is not a FirmwareFile. The list order is the upload order.
            m_files = firmwareFiles.Cast<FirmwareFile>().ToList();
            Text = tr("Module firmware upload");
            BackColor = ColorScheme.DialogBackgroundColor;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(560, 300);

            m_listView.SetBounds(12, 12, 536, 236);
            m_listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_listView.View = View.Details;
            m_listView.Columns.Add(tr("Device"), 180);
            m_listView.Columns.Add(tr("File"), 180);
            m_listView.Columns.Add(tr("State"), 160);
            m_buttonClose.SetBounds(428, 258, 120, 30);
            m_buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_buttonClose.Text = tr("Cancel");
            m_buttonClose.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { m_listView, m_buttonClose });
            CancelButton = m_buttonClose;
            foreach (var device in m_devices)
                m_listView.Items.Add(new ListViewItem(new[] { device.Name, string.Empty, string.Empty }) { Tag = device });
            IxdalinDialog.SetStartPosition(this);
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The devices run in parallel. WhenAll waits until every device's loop has ended,
            // whether by success, by its first error or by a closed form.
            await Task.WhenAll(m_devices.Select(Upload));
            // The user may have closed the dialog with Cancel during the wait, so its controls
            // must not be touched.
            if (IsDisposed)
                return;
            m_buttonClose.Text = tr("Close");
            // Setting DialogResult on a modal form closes it, so a fully successful run closes by
            // itself. After a failure the form stays open with the errors in view.
            if (!m_failed)
                DialogResult = DialogResult.OK;
        }

        private async Task Upload(IDevice device)
        {
            foreach (var file in m_files)
            {
                // A closed dialog stops the loop before the next file; a file already under way is
                // not stopped here.
                if (IsDisposed)
                    return;
                SetState(device, file.FileInfo.Name, tr("Uploading"));
                string result = await Upload(device, file);
                // A null result means success. Otherwise the error text stays in the row as its
                // final state.
                SetState(device, file.FileInfo.Name, result ?? tr("Completed"));
                if (result != null)
                {
                    m_failed = true;
                    return;
                }
            }
        }

        /// <summary> Uploads one file; the error text, or null when the device reports completion. </summary>
        private Task<string> Upload(IDevice device, FirmwareFile file)
        {
            var done = new TaskCompletionSource<string>();
            // The handler is declared as null first so that the lambda can refer to itself and
            // unsubscribe itself.
            Device.FirmwareUploadStatusChangedEvent handler = null;
            handler = (args) =>
            {
                // Events whose args name another device are ignored.
                if (args.Device != device)
                    return;
                if (args.FirmwareUploadStatus == FirmwareUploadStatusEn.UpdatingDevice)
                    SetState(device, file.FileInfo.Name, args.Progress + " %");
                else if (args.FirmwareUploadStatus == FirmwareUploadStatusEn.Completed || args.FirmwareUploadStatus == FirmwareUploadStatusEn.Failed)
                {
                    device.firmwareUploadStatusChanged -= handler;
                    // TrySetResult does nothing if the task is already complete, e.g. when a
                    // failed start completed it first.
                    done.TrySetResult(args.FirmwareUploadStatus == FirmwareUploadStatusEn.Completed ? null : args.Message ?? tr("Failed"));
                }
            };
            device.firmwareUploadStatusChanged += handler;
            var uploadArgs = new StartFirmwareUploadArgs(new TargetFile(file.FileInfo.Name, file.FileInfo.DirectoryName));
            // Start runs only if Prepare succeeded. If either call fails, the handler is removed
            // and the task ends at once with that error text, so its result does not depend on a
            // status event.
            var result = device.PrepareToFirmwareUpload(uploadArgs);
            if (!result.Error)
                result = device.StartFirmwareUpload(uploadArgs);
            if (result.Error)
            {
                device.firmwareUploadStatusChanged -= handler;
                done.TrySetResult(result.ErrorMessage);
            }
            return done.Task;
        }

        private void SetState(IDevice device, string file, string state)
        {
            if (IsDisposed)
                return;
            // Status events and awaits may run off the UI thread, so BeginInvoke queues the same
            // call there without waiting for it.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetState(device, file, state)));
                return;
            }
            // First throws if no row holds this device; the constructor adds a row for every
            // device.
            var item = m_listView.Items.Cast<ListViewItem>().First(i => i.Tag == device);
            item.SubItems[1].Text = file;
            item.SubItems[2].Text = state;
        }
    }
}
