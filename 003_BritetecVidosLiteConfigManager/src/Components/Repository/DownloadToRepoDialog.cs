using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Net;
using System.IO;
using Britetec.VidosLite.ConfigManager.Resources;
using System.Diagnostics.CodeAnalysis;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public partial class DownloadToRepoDialog : DownloadDialog
    {
        private static string tr(string text)
        {
            return Translator.Translate("HttpTransferDialog", text);
        }

        private static string SealReadError = tr("Reading seal error");
        private static string SealWriteError = tr("Sealing error");

        public static string InitialValuesError = tr("Loading initial values failed.");

        #region Members on Form

        internal string Key;

        #endregion

        #region Properties

        protected BackupData BackupData
        {
            get
            {
                if (m_backupData == null)
                {
                    m_backupData = new BackupData(m_pathTextBox.Text);
                }

                return m_backupData;
            }
        }

        #endregion

        #region Details from Backup

        protected BackupData m_backupData;

        #endregion

        /// <summary>
        /// Constructor which initializes form
        /// </summary>
        /// <param name="devices">Devices  to backup</param>
        public DownloadToRepoDialog(IEnumerable<IDevice> devices, string message = null, bool autostart = false) :
            base(devices)
        {
            // The key is built before the form exists so Show and FormClosed can find this
            // instance by the same device set.
            Key = GetKey(devices);
            InitializeComponent();

            // translation
            Text = tr("Backup to repository");
            m_sealConfig.Text = tr("Seal configuration");

            // config
            m_sealConfig.Checked = Config.GetBoolValue(Config.ConfigFile.AppConfig,
                "/config/ConfigManager/Repository/SealConfig", false);

            // visibility
            m_sealConfig.Visible = true;
            m_panelBrowse.Visible = true;
            BrowseType = BrowseType.Dir;

            m_message.Visible = true;
            m_message.Text = message;
            m_message.Label = tr("Description");

            // Up to ten device tasks run at the same time.
            m_taskstoRunAtOnce = 10;

            // Autostart also closes the dialog when all devices are done.
            if (autostart)
            {
                m_closeOnDone = true;
                OnStart(null, new EventArgs());
            }
        }

        /// <summary>
        /// Get key to use for active dialog windows.
        /// </summary>
        /// <param name="devices"></param>
        /// <returns>Generated key</returns>
        private static string GetKey(IEnumerable<IDevice> devices)
        {
            // Each device adds "_" plus its URL ID, so the key depends on order; devices A then B
            // give "_A_B", and no devices give an empty key.
            StringBuilder sb = new StringBuilder();
            if (devices != null)
            {
                foreach (var device in devices)
                {
                    sb.Append("_");
                    sb.Append(device.URL.ID);
                }
            }

            return sb.ToString();
        }
        /// <summary>
        ///  A dialog where the set-up will be backuped to a repository.  Show it and could be stored loctaly or uploaded to a server.
        /// </summary>
        /// <param name="devices">List of devices to backup</param>
        /// <param name="message">Default messages before backup where create when dialog is active and is shown</param>
        /// <param name="autostart">Start backup automatically when dialog is shown</param>
        public static void Show(IEnumerable<IDevice> devices, string message = null, bool autostart = false)
        {
            string key = GetKey(devices);
            DownloadToRepoDialog view = null;

            // Only one live dialog exists per device set; a second request brings the existing one
            // to the front.
            if (DownloadToRepoDialogViews.TryGetValue(key, out view) &&
                view != null && !view.Disposing && !view.IsDisposed)
            {
                view.BringToFront();
                return;
            }

            view = new DownloadToRepoDialog(devices, message, autostart);
            DownloadToRepoDialogViews[key] = view;
            // The handler removes the entry on close so the same devices can open a new dialog.
            view.FormClosed += View_FormClosed;
            view.Show();
        }

        private static Dictionary<string, DownloadToRepoDialog> DownloadToRepoDialogViews = new Dictionary<string, DownloadToRepoDialog>();

        /// <summary>
        /// Step3, load all initial values. When done, step4 will be started in event-method.
        /// </summary>
        /// <param name="deviceNode">Current device</param>
        private void Step3(DeviceNode deviceNode)
        {
            SetStatus(deviceNode, DeviceNode.StatusEn.LoadingInitialValues);

            Device.InitialValuesReceivedEvent handler = null;
            // The handler removes itself before continuing so later initial value events do not
            // start Step4 again.
            handler = (d, s) =>
            {
                deviceNode.Device.initialValuesReceived -= handler;
                Step4(deviceNode);
            };

            deviceNode.Device.initialValuesReceived += handler;
            deviceNode.Device.LoadInitialValues(LoadInitialValuesMode.All, null);
        }

        /// <summary>
        /// Step4, get settings from device and save them in file. Step5 will be started in anonymous method.
        /// </summary>
        /// <param name="deviceNode">Current device</param>
        private void Step4(DeviceNode deviceNode)
        {
            // Counted before the backup starts, so failed devices are included in the count.
            BackupData.DeviceCount++;

            SetStatus(deviceNode, DeviceNode.StatusEn.BackingupSettings);

            SettingsBackup sb = new SettingsBackup(BackupData.Directory, deviceNode.Device, CTS.Token);
            // add device information to backup settings
            DeviceBackupData deviceInfo = new DeviceBackupData(BackupData.Directory, deviceNode.Device,
                UploadDialog.RtcImage.GetTargetFileName(deviceNode.Device),
                UploadDialog.RtcImage.GetImageType(deviceNode.Device), sb);
            BackupData.Add(deviceInfo);

            Task t = sb.CreateTask(CTS.Token);
            // Progress is subscribed after the task is created; updates raised earlier are not
            // shown.
            sb.progress += deviceNode.SetProgress;

            t.ContinueWith((task) => {
                if (task.Exception != null || task.IsCanceled ||
                        task.IsFaulted)
                {
                    string str = task.Exception != null ? task.Exception.Message : tr("Error");
                    SetError(deviceNode, str, str);
                }
                else
                {
                    Step5(deviceNode, deviceInfo);
                }
            });
        }

        /// <summary>
        /// Step5, read seal data from device and save in backup. If no data is found Setep 6 will be started which will seal device.
        /// </summary>
        /// <param name="deviceNode"></param>
        private void Step5(DeviceNode deviceNode, DeviceBackupData deviceInfo)
        {
            // Sealing is skipped when unchecked, for non-RCPP devices, below software version 1616
            // and for the VH_IP_ANTIPASS type; the backup alone counts as completed.
            if (!m_sealConfig.Checked || deviceNode.Device.RcppDeviceClass == null ||
                (deviceNode.Device.SWVersionInt < 1616) ||
                (deviceNode.Device.Type == DeviceType.VH_IP_ANTIPASS))
            {
                SetStatus(deviceNode, DeviceNode.StatusEn.Completed);
                return;
            }

            SoftwareSeal seal = new SoftwareSeal(deviceNode.Device.RcppDeviceClass);
            Task task = seal.GetSealStatus(CTS.Token);

            SetStatus(deviceNode, DeviceNode.StatusEn.Sealing);
            task.ContinueWith((t) =>
            {
                if (t.Exception != null || t.IsCanceled ||
                        t.IsFaulted)
                {
                    string str = t.Exception != null ? t.Exception.Message : tr("Error");
                    SetError(deviceNode, str, str);
                }
                else if (seal.Status == SoftwareSeal.SealStatus.Broken || seal.Status == SoftwareSeal.SealStatus.None)
                {
                    Step6(deviceNode, deviceInfo);
                }
                else
                {
                    deviceInfo.UpdateSealData(seal.SealData);
                    // Seal data is stored first even when the status is not Enabled, then the node
                    // is marked as failed.
                    if (seal.Status != SoftwareSeal.SealStatus.Enabled)
                    {
                        SetError(deviceNode, SealReadError, SealReadError);
                    }
                    else
                    {
                        SetStatus(deviceNode, DeviceNode.StatusEn.Completed);
                    }
                }
            });
        }

        /// <summary>
        /// Seal the device software and save that data in backup.
        /// </summary>
        /// <param name="deviceNode">Current device</param>
        /// <param name="deviceInfo">Current backup data for device</param>
        private void Step6(DeviceNode deviceNode, DeviceBackupData deviceInfo)
        {
            SoftwareSeal seal = new SoftwareSeal(deviceNode.Device.RcppDeviceClass);
            Task task = seal.SealSoftware(CTS.Token);
            task.ContinueWith((t) =>
            {
                if (t.Exception != null || t.IsCanceled ||
                        t.IsFaulted)
                {
                    string str = t.Exception != null ? t.Exception.Message : tr("Error");
                    SetError(deviceNode, str, str);
                }
                else
                {
                    // The returned seal data is recorded before the status check, whatever the
                    // outcome.
                    deviceInfo.UpdateSealData(seal.SealData);
                    if (seal.Status == SoftwareSeal.SealStatus.Enabled)
                    {
                        SetStatus(deviceNode, DeviceNode.StatusEn.Completed);
                    }
                    else
                    {
                        SetError(deviceNode, SealWriteError, SealWriteError);
                    }
                }
            });
        }


        /// <summary>
        /// Overrite to save backup when all transfers are completed
        /// </summary>
        /// <returns>If all tasks are completed</returns>
        protected override bool CheckAllDone()
        {
            // Devices finish on different threads; the lock keeps two callers from saving the same
            // backup.
            lock (this)
            {
                bool alldone = base.CheckAllDone();

                if (alldone)
                {
                    // The backup is saved once, and only if at least one device completed; it
                    // holds the description entered at save time.
                    if (!BackupData.Saved)
                    {
                        if (m_treeView.DeviceNodes.Any((dn) => dn.Status == DeviceNode.StatusEn.Completed))
                        {
                            BackupData.Message = m_message.Text;
                            BackupData.Save();
                        }
                    }
                }
                return alldone;
            }
        }

        #region Buttons

        /// <summary>
        /// Start task or stop task
        /// </summary>
        protected override void OnStart(object sender, EventArgs e)
        {
            if (IsDisposed || Disposing || CTS.IsCancellationRequested || DialogResult != DialogResult.None)
            {
                return;
            }

            if (!GetBackupPassword())
            {
                //Cancel start of transfer
                Close();
                return;
            }

            // The password is copied into the backup data before transfers begin.
            BackupData.RtcPassword = BackupPassword;
            base.OnStart(sender, e);
        }
        #endregion

        private static void View_FormClosed(object sender, FormClosedEventArgs e)
        {
            DownloadToRepoDialog dlg = sender as DownloadToRepoDialog;
            if (dlg == null)
            {
                return;
            }

            DownloadToRepoDialog dlg2 = null;
            // The entry is removed only if it still points to this dialog, so a newer dialog for
            // the same key stays registered.
            if (DownloadToRepoDialogViews.TryGetValue(dlg.Key, out dlg2) && dlg == dlg2)
            {
                DownloadToRepoDialogViews.Remove(dlg.Key);
            }

            // An active live comparison is restarted so it picks up the new backup.
            if (LiveCompare.Active)
            {
                LiveCompare.ResetLastTarget();
                LiveCompare.StartComparasion();
            }
        }

        /// <summary>
        /// Return path for temperary downloaded HTTP-Transfered file
        /// </summary>
        /// <param name="deviceNode"></param>
        /// <returns></returns>
        protected override string TargetPath(DeviceNode deviceNode)
        {
            string targetFilePath = BackupData.Directory + @"/" + UploadDialog.RtcImage.GetTargetFileName(deviceNode.Device);
            return targetFilePath;
        }

        /// <summary>
        /// Callback when reponse object is received, will finish task or go to next step of action (except downloadMode = Repository)                                
        /// </summary>
        /// <param name="deviceNode">Device node</param>
        /// <param name="r">Client response, which will be checked and save file object</param>
        protected override void OnAdvHttpClientResponse(DeviceNode deviceNode, AdvHttpClientResponse r)
        {
            // Unlike the base class, errors are reported before the file check, and the message
            // names the expected target path.
            if (r.Error)
            {
                SetError(deviceNode, tr("Connection error"), r.ErrorMessage);
            }
            else
            {
                string targetFile;
                if (!r.ValidFileStream(out targetFile))
                {
                    string message = "Invalid target file " + TargetPath(deviceNode);
                    r.ErrorMessage = message;
                    SetError(deviceNode, tr("File error"), r.ErrorMessage);
                }
            }

            if (!r.Error)
            {
                // Step3 runs through the device manager's synchronizing object instead of on the
                // transfer callback thread.
                DeviceManager.SynchronizingObject.
                BeginInvoke(new Action(() =>
                    {
                        Step3(deviceNode);
                    }), null);
            }
        }
    }
}
