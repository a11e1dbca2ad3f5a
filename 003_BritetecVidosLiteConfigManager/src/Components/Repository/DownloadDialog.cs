/*
 * Downloads each device's settings file over HTTP into a local file and reports per-device status
 * and progress. CreateTask skips devices without settings support. For an ONVIF device whose
 * backup URI is still unknown, it first requests that URI asynchronously; OnvifDownloadUriResponse
 * stores the URI on the device and then continues with Step2. Step2 builds the request through
 * GetTranferRequest, streams the body into the file named by TargetPath, and hands the finished
 * response to OnAdvHttpClientResponse, which marks the node completed or failed. OnStart may ask
 * for a backup password before the base class starts the transfers, and subclasses can redirect
 * the file and the completion handling through the two virtual methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.IO;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Dialog which handle the download of unit settings. Download from all devices will be started.
    /// </summary>
    public partial class DownloadDialog : HttpTransferDialog
    {
        /// <summary>
        /// This request id is sent with the ONVIF request and is compared again in the response
        /// callback to recognise the answer.
        /// </summary>
        private const string OnvifBackupURI = "onvif:/Device/GetSystemUris/SystemBackupUri";

        // translate function
        private static string tr(string text)
        {
            return Translator.Translate("HttpTransferDialog", text);
        }

        /// <summary>
        /// Get mode name for dialog. Is read by dialog.
        /// </summary>
        public override string ModeName => tr("Download");

        /// <summary>
        /// Constructor which initializes form.
        /// </summary>
        /// <param name="devices"></param>
        public DownloadDialog(IEnumerable<IDevice> devices) :
            base(devices)
        {
            InitializeComponent();

            Text = tr("Download of Settings");
        }

        /// <summary>
        /// Create task object to download settings and save it in a file.
        /// </summary>
        /// <param name="deviceNode">Current device</param>
        protected override void CreateTask(DeviceNode deviceNode)
        {
            // An unsupported device gets no task and no status change here.
            if (!SettingsSupported(deviceNode))
            {
                return;
            }

            // After one successful lookup the URI stays on the device, so later runs of this
            // dialog go straight to Step2.
            if (deviceNode.Device.DeviceClassType == DeviceClassType.Onvif &&
                (deviceNode.Device.OnvifDeviceClass.SystemBackupUri == null))
            {
                SetStatus(deviceNode, DeviceNode.StatusEn.ResolvingURL);
                deviceNode.Device.OnvifDeviceClass.RequestAsync(new[] { new DeviceValueRequest(OnvifBackupURI,
                    new ValueOptions(OnvifDownloadUriResponse, deviceNode)) });
                return;
            }

            Step2(deviceNode); // Rcpp, Onvif
        }

        private void OnvifDownloadUriResponse(string id, object value, ValueOptions vo)
        {
            // Responses carrying any other id are ignored and leave the node's status unchanged.
            if (id == OnvifBackupURI)
            {
                DeviceNode deviceNode = (DeviceNode) vo.Tag;
                if (!vo.Error && (value != null))
                {
                    string backupUri = value.ToString();
                    // An XmlNode value would otherwise yield its type name from ToString, so its
                    // InnerText is used instead.
                    if (value is XmlNode)
                    {
                        backupUri = (value as XmlNode).InnerText;
                    }

                    ((OnvifDevice) vo.Device).SystemBackupUri = backupUri;
                    Step2(deviceNode);
                    return;
                }

                // Reached when the request reported an error or returned no value.
                SetError(deviceNode, tr("Backup not supported"), tr("Backup not supported"));
            }
        }

        /// <summary>
        /// Second step is create HttpFileTransferRequest object and do the transfer of settings.
        /// </summary>
        /// <param name="deviceNode"></param>
        private void Step2(DeviceNode deviceNode)
        {
            IDevice device = deviceNode.Device;
            // Null when the device has neither an RCPP nor an ONVIF class, or when the ONVIF
            // backup URI is empty or not HTTP.
            HttpFileTransferRequest ftr = GetTranferRequest(device);

            SetStatus(deviceNode, DeviceNode.StatusEn.Downloading);
            if (ftr != null)
            {
                string filePath = TargetPath(deviceNode);

                // The dialog's cancellation token stops the transfer. Responses that are not yet
                // complete only update the progress bar as a percentage of 100, while the
                // completed response goes to OnAdvHttpClientResponse. An existing file is
                // truncated so that no bytes from a longer earlier download remain.
                ftr.Send(CTS.Token, 10,
                    (r) =>
                    {
                        if (r.Completed)
                        {
                            OnAdvHttpClientResponse(deviceNode, r);
                        }
                        else
                        {
                            deviceNode.SetProgress(r.PercentDone, 100);
                        }
                    }, new FileStream(filePath, File.Exists(filePath) ? FileMode.Truncate : FileMode.Create, FileAccess.ReadWrite));
            }
            else
            {
                SetError(deviceNode, tr("Request error"), tr("HTTP transfer request can not be created"));
            }
        }

        /// <summary>
        /// Get HTTP transfer request of device.
        /// </summary>
        /// <param name="device">Device</param>
        protected HttpFileTransferRequest GetTranferRequest(IDevice device)
        {
            HttpFileTransferRequest ftr = null;
            if (device.RcppDeviceClass != null)
            {
                RtcImageType it;
                string remoteFileName = UploadDialog.RtcImage.GetRemoteFileName(device.RcppDeviceClass, out it);
                // An encrypted image with a known password is fetched by posting a form body
                // "pwd=…", escaped so that characters such as & or = in the password cannot split
                // the form. Without a password, even an encrypted image is requested plainly.
                if (it == RtcImageType.Encrypted && BackupPassword != null)
                    ftr = new HttpFileTransferRequestWithByteArray(device.HttpUrl, remoteFileName, device, ConvertArray.FromString("pwd=" + Uri.EscapeDataString(BackupPassword),false), "application/x-www-form-urlencoded");
                else
                    ftr = new HttpFileTransferRequest(device.HttpUrl, remoteFileName, device);
            }
            else if (device.OnvifDeviceClass != null)
            {
                // The "http" prefix check also accepts https URIs. Any other scheme returns null,
                // which Step2 reports as a request error.
                if (string.IsNullOrEmpty(device.OnvifDeviceClass.SystemBackupUri) ||
                    !device.OnvifDeviceClass.SystemBackupUri.StartsWith("http"))
                {
                    return null;
                }

                ftr = new HttpFileTransferRequest((device as OnvifDevice).SystemBackupUri, device);
            }

            return ftr;
        }

        /// <summary>
        /// Return path for temperary downloaded HTTP-Transfered file
        /// </summary>
        /// <param name="deviceNode"></param>
        /// <returns></returns>
        protected virtual string TargetPath(DeviceNode deviceNode)
        {
            // Joins the dialog's Path and the image file name with a backslash.
            string targetFilePath = Path + @"\" + UploadDialog.RtcImage.GetTargetFileName(deviceNode.Device);
            return targetFilePath;
        }

        /// <summary>
        /// Callback when reponse object is received, will finish task or go to next step of action (except downloadMode = Repository)                                
        /// </summary>
        /// <param name="deviceNode">Device node</param>
        /// <param name="r">Client response, which will be checked and save file object</param>
        protected virtual void OnAdvHttpClientResponse(DeviceNode deviceNode, AdvHttpClientResponse r)
        {
            string targetFile;
            // An invalid target file only replaces the message with the file name. The node fails
            // only if r.Error is set.
            if (!r.ValidFileStream(out targetFile))
            {
                r.ErrorMessage = "Invalid target file " + targetFile;
            }

            if (r.Error)
            {
                SetError(deviceNode, tr("Connection error"), r.ErrorMessage);
            }
            else
            {
                SetStatus(deviceNode, DeviceNode.StatusEn.Completed);
            }
        }

        #region Buttons
        protected override void OnStart(object sender, EventArgs e)
        {
            // Ignores Start while the dialog is closing, already cancelled, or already has a
            // result.
            if (IsDisposed || Disposing || CTS.IsCancellationRequested || DialogResult != DialogResult.None)
            {
                return;
            }

            // With devices at SWVersionInt 1590 and 1600, the second one triggers the prompt; with
            // all devices below 1600 no password is asked. The prompt is shown only once per
            // dialog, because a stored password skips it.
            if (m_treeView.DeviceNodes.Any((d) => 
                (d.Device.SWVersionInt >= 1600)) &&
                (BackupPassword == null))
            {
                if (!GetBackupPassword())
                {
                    // A declined prompt leaves all transfers unstarted and the dialog open.
                    return; //Cancel start of transfer
                }
            }
            base.OnStart(sender, e);
        }

        #endregion
    }
}
