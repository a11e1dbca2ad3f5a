/*
 * Uploads stored settings images to devices and follows each device through resolving, uploading,
 * rebooting and completion. CreateTask resolves an ONVIF restore URI when needed, Step2 sends the
 * request from GetRequest, HttpTransferDone starts the Step3 reset wait, and PingDone marks the
 * result. Alongside this, a subscribed progress message from each device updates the same node.
 * RtcImage classifies files as plain, encrypted or ONVIF, and builds and parses the names that tie
 * an image to device id, hardware id and software version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using System.Xml;

using Britetec.VidosLite.ConfigManager.Properties;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Threading.Tasks;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

using Britetec.RcpPlus;


namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class UploadDialog : HttpTransferDialog, IMessageConsumer
    {
        private System.ComponentModel.IContainer components;

        private static string tr(string text)
        {
            return Translator.Translate("HttpTransferDialog", text);
        }

        /// <summary>
        /// The single message opcode subscribed on every device; MessageReceived compares against
        /// the same value.
        /// </summary>
        private OpCode[] m_messageOpcodes = new OpCode[] { (OpCode)(0x07010130) };

        /// <summary>
        /// Patterns passed to FileTools.GetFiles when looking up a device's stored image.
        /// </summary>
        private static string[] extensions = { "*.xml", "*.ct", "*.onvif" };

        public override string ModeName
        {
            get
            {
                return tr("Upload");
            }
        }

        protected override string RunningMessage
        {
            get
            {
                return
                tr("Upload in progress.") + "\n" +
                tr("If you abort the upload device(s) will stand in inconsistent state.") + "\n\n" +
                tr("Do you want to abort the settings upload?");
            }
        }

        static string uploadPassword = tr("Please enter the password for the selected configuration file.");

        public UploadDialog(IEnumerable<IDevice> devices)
            : base(devices)
        {
            InitializeComponent();
            m_useOnetimePassword.Visible = true;
            Text = tr("Upload of Settings");

            // Each subscription here is balanced by UnSubscribeMessage in OnClosing.
            foreach (IDevice d in Devices)
                d.SubscribeMessage(this, m_messageOpcodes, this);
        }

        public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
        {
            // Values 0 to 100 are upload percentages and anything higher is an error code. Code
            // 137 on an encrypted image gets the wrong-password-or-corrupt text; every other code
            // gets the text from ConfUploadProgress.GetErrorString.
            if (opCode == (OpCode)(0x07010130) && val != null)
            {
                DeviceNode dn = GetDeviceNode(device);
                byte progress = Convert.ToByte(val);
                if (dn == null)
                    return;
                if (progress <= 100)
                {
                    dn.SetProgress(progress, 100);
                    return;
                }
                if (progress == 137 && dn.Encrypted)
                {
                    // Decryption error
                    SetError(dn, tr("Cannot parse file"), tr("Either a wrong password has been provided or the file is corrupt."));
                    return;
                }
                SetError(dn, tr("Upload error"), ConfUploadProgress.GetErrorString(progress));
                return;
            }
        }

        protected override void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing before the base close stops progress messages from reaching nodes of a
            // closing dialog.
            foreach (IDevice d in Devices)
                d.UnSubscribeMessage(this);
            base.OnClosing(sender, e);
        }

        protected virtual bool TryGetRCTFile(IDevice device, out RtcImage rtcImage, out string error)
        {
            rtcImage = null;
            error = null;
            rtcImage = null;
            string file = null;

            // Candidates are files in the Path folder that match the extensions and start with the
            // device id plus an underscore, such as cam1_hid1A_sv12345678_.ct for id cam1.
            List<string> list = FileTools.GetFiles(Path, extensions, device.URL.GetIdAsFileName() + "_");
            if (list.Count > 0)
            {
                // Try to matching sw version
                foreach (string f in list)
                {
                    // The last candidate whose name contains the device's software version wins.
                    // If none match, the user picks one, and cancelling fails the device with
                    // Operation canceled.
                    if (f.Contains(device.SWVersion))
                        file = f;
                }
                if (file == null)
                {
                    if (DeviceReplacementDialog.SelectFile(list, out file, device.SWVersion) != DialogResult.OK)
                    {
                        error = tr("Operation canceled");
                        return false;
                    }
                }
            }

            // An empty candidate list leaves file null and ends the lookup here.
            if (string.IsNullOrEmpty(file))
            {
                error = tr("Invalid file name");
                return false;
            }

            // The chosen name is joined to the folder with a backslash, and Valid then requires
            // the file to exist and be non-empty.
            file = Path + "\\" + file;
            try
            {
                rtcImage = new RtcImage(file);
                return rtcImage.Valid;
            }
            catch (Exception e)
            { error = e.Message; }
            return false;
        }

        protected override void CreateTask(DeviceNode deviceNode)
        {
            // Devices that fail SettingsSupported get no task at all.
            if (!SettingsSupported(deviceNode)) return;

            // An ONVIF device needs its restore upload URI before a request can be built. The URI
            // is stored on the device class, so once it is set, later uploads go straight to
            // Step2.
            if ((deviceNode.Device.DeviceClassType == DeviceClassType.Onvif) && (deviceNode.Device.OnvifDeviceClass.SystemRestoreUploadUri == null))
            {
                SetStatus(deviceNode, DeviceNode.StatusEn.ResolvingURL);
                deviceNode.Device.OnvifDeviceClass.RequestAsync(new DeviceValueRequest[]
                {
                    new DeviceValueRequest("onvif:/Device/StartSystemRestore", new ValueOptions(OnvifUploadUriResponse, deviceNode))
                });
                return;
            }
            else
            {
                Step2(deviceNode);
            }
        }

        private void OnvifUploadUriResponse(string id, object value, ValueOptions vo)
        {
            if (id == "onvif:/Device/StartSystemRestore")
            {
                DeviceNode deviceNode = (DeviceNode)vo.Tag;
                // Drops the text up to the first slash, so "onvif:/Device/StartSystemRestore"
                // becomes "/Device/StartSystemRestore", the key passed to GetServiceOperationNode.
                string op = "onvif:/Device/StartSystemRestore".Substring("onvif:/Device/StartSystemRestore".IndexOf('/'));
                OnvifDevice onvifDevice = (OnvifDevice)vo.Device;
                System.Xml.XmlNode node = onvifDevice.GetServiceOperationNode(op, false, false);
                if (node != null)
                {
                    // Every child named UploadUri is taken and the last one wins; a missing node
                    // or empty text fails the device.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        string nodeName = child.LocalName;
                        if (nodeName == "UploadUri") onvifDevice.SystemRestoreUploadUri = child.InnerText;
                    }
                }
                if (string.IsNullOrEmpty(onvifDevice.SystemRestoreUploadUri))
                {
                    SetError(deviceNode, tr("Invalid or missing URL"));
                }
                else
                {
                    Step2(deviceNode);
                }
            }
        }

        void Step2(DeviceNode deviceNode)
        {
            string errorMessage = null;
            // A null request means the image or password could not be obtained, and errorMessage
            // holds the reason when one was set.
            HttpFileTransferRequest request = GetRequest(deviceNode, out errorMessage);
            if (request != null)
            {
                SetStatus(deviceNode, DeviceNode.StatusEn.Uploading);
                IDevice d = deviceNode.Device;
                // Progress callbacks update the node until Response.Completed; after that,
                // HttpTransferDone chooses between error and the reboot step. CTS.Token is shared
                // by all uploads of the dialog.
                request.Send(CTS.Token, 60, (Response) =>
                {
                    if (Response.Completed)
                        HttpTransferDone(deviceNode, Response);
                    else
                        deviceNode.SetProgress(Response.PercentDone, 100);
                }, null);
            }
            else
            {
                SetError(deviceNode, tr("Upload error"), errorMessage);
            }
        }

        HttpFileTransferRequest GetRequest(DeviceNode deviceNode, out string errorMessage)
        {
            IDevice device = deviceNode.Device;
            errorMessage = null;
            RtcImage image;
            if (!TryGetRCTFile(device, out image, out errorMessage))
                return null;
            // Stored on the node so MessageReceived can tell code 137 on an encrypted image apart
            // from other upload errors.
            deviceNode.Encrypted = (image.ImageType == RtcImageType.Encrypted);

            // An encrypted image needs a password. If none was preset, GetBackupPassword is asked
            // for one, and a false result fails this device.
            if (image.ImageType == RtcImageType.Encrypted && string.IsNullOrEmpty(BackupPassword))
                if (!GetBackupPassword())
                {
                    errorMessage = tr("Password not provided");
                    return null;
                }

            HttpFileTransferRequest request = null;
            // ONVIF devices get the raw image as a stream to the resolved restore URI.
            if (device.DeviceClassType == DeviceClassType.Onvif)
            {
                request = new HttpFileTransferRequestWithStreamContent(
                    new RcppTools.Url(device.OnvifDeviceClass.SystemRestoreUploadUri).URL,
                    string.Empty,
                    device,
                    new AdvStreamContent(image.ImageFile, "application/octet-stream"));
            }
            if (device.DeviceClassType == DeviceClassType.Rcpp)
            {
                // RCPP firmware at or above EncryptedFromFw takes a multipart form at upload.htm.
                // Its first part is the UTF-8 password followed by CR LF, with an empty password
                // for a plain image; its second is the image, named net.bin with filename
                // rtc_image.ct. Older firmware takes the file as a plain stream with xml.
                bool multiPart = (device.SWVersionInt >= RtcImage.EncryptedFromFw);
                string pwd = (image.ImageType == RtcImageType.Encrypted) ? BackupPassword : "";

                if (multiPart)
                {
                    List<AdvMultiPartContent> collection = new List<AdvMultiPartContent>();
                    collection.Add(new AdvMultiPartContentMemory(
                        ConvertArray.Concat(Encoding.UTF8.GetBytes(pwd), new byte[] { 0x0D, 0x0A }),
                                "name=\"pwd\"",
                                "application/x-www-form-urlencoded; charset=utf-8"));
                    collection.Add(new AdvMultiPartContentFile(image.ImageFile,
                        String.Format("name=\"net.bin\"; filename=\"{0}\"", RtcImage.RTC_image_ct),
                        "application/octet-stream"));
                    request = new HttpFileTransferRequestWithMultiPart(
                        NetUtil.Combine(device.HttpUrl, "upload.htm"), collection, device);
                }
                else
                {
                    request = new HttpFileTransferRequestWithStreamContent(
                        device.HttpUrl, "xml", device,
                        new AdvStreamContent(image.ImageFile, "application/octet-stream"));
                }
            }
            // A device type other than ONVIF or RCPP leaves request null with errorMessage still
            // null, so Step2 reports Upload error without detail.
            return request;
        }

        private void HttpTransferDone(DeviceNode deviceNode, AdvHttpClientResponse r)
        {
            if (r.Error)
            {
                string status = tr("Connection error");
                string error = r.ErrorMessage;

                // Earlier node error and tooltip text are put in front, so a failure already
                // reported, for example by MessageReceived, stays visible next to the connection
                // error.
                if (!string.IsNullOrEmpty(deviceNode.Error))
                {
                    status = deviceNode.Error + " " + status;
                }
                if (!string.IsNullOrEmpty(deviceNode.ToolTipText))
                {
                    error = deviceNode.ToolTipText + " " + error;
                }

                SetError(deviceNode, 
                    status, 
                    error);
                return;
            }

            // A node already set to Error, for example by a progress error code during the
            // transfer, does not go on to the reboot wait.
            if (deviceNode.Status != DeviceNode.StatusEn.Error)
                Step3(deviceNode);
        }

        /// <summary>
        /// Step 3: start a device reset
        /// </summary>
        /// <param name="deviceNode"></param>
        void Step3(DeviceNode deviceNode)
        {
            // Step 3 wait for device to reset
            SetStatus(deviceNode, DeviceNode.StatusEn.RebootingDevice);

            // DeviceReset also receives the dialog's token, and CreateTask gets 60 * 1000 = 60000.
            // ContinueWith has no options, so PingDone runs however the task ends.
            DeviceReset pingDevice = new DeviceReset(deviceNode.Device, CTS.Token);
            Task<DeviceReset> t = pingDevice.CreateTask(60 * 1000);
            t.ContinueWith((task) => { PingDone(deviceNode, task); });
        }

        /// <summary>
        /// Step 3: when device is available signal done
        /// </summary>
        /// <param name="deviceNode"></param>
        /// <param name="task"></param>
        void PingDone(DeviceNode deviceNode, Task<DeviceReset> task)
        {
            // Marks the device Completed only when it came back after the reset; a timeout or a
            // reset error marks it with an error.
            if (deviceNode != null)
            {
                // Cancelled and faulted tasks both take the error branch; a cancelled task has a
                // null Exception, so its message is null.
                if (task.Status == TaskStatus.RanToCompletion)
                    SetStatus(deviceNode, DeviceNode.StatusEn.Completed);
                else
                    SetError(deviceNode, tr("Connection error"), task.Exception?.InnerException?.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "UploadDialog";
        }

        /// <summary>
        /// One settings image file and its type, plus the naming and classification rules.
        /// EncryptedFromFw is the RCPP firmware number from which images are treated as encrypted
        /// .ct files instead of plain XML.
        /// </summary>
        public class RtcImage
        {
            internal const int EncryptedFromFw = 1600;
            internal const int PasswordRequestedFromFw = 1616;

            public const string rtcExtension = ".ct";
            public const string xmlExtension = ".xml";
            public const string onvifExtension = ".onvif";
            internal const string RTC_image = "rtc_image";
            internal const string RTC_image_xml = "rtc_image_xml";
            internal const string RTC_image_ct = "rtc_image.ct";

            public const string Extension_CT = "ct";
            public const string Extension_XML = "xml";
            public const string Extension_ONVIF = "onvif";

            public static string[] Extensions = { rtcExtension, xmlExtension, onvifExtension };

            public RtcImageType ImageType;
            public string ImageFile;

            /// <summary>
            /// Checked each time it is read, so a file deleted after construction reads as invalid.
            /// </summary>
            public bool Valid
            {
                get
                {
                    return (
                        !string.IsNullOrEmpty(ImageFile) &&
                        System.IO.File.Exists(ImageFile) &&
                        new FileInfo(ImageFile).Length > 0);
                }
            }

            /// <summary>
            /// The type is fixed at construction from the path: its extension and, for .ct, the
            /// file's content.
            /// </summary>
            public RtcImage(string path)
                : this(path, GetImageType(path))
            { }

            private RtcImage(string path, RtcImageType imageType)
            {
                ImageFile = path;
                ImageType = imageType;
            }

            /// <summary>
            /// Picks the device-side image name by firmware: the XML name as Plain below
            /// EncryptedFromFw, and rtc_image.ct as Encrypted from it on.
            /// </summary>
            public static string GetRemoteFileName(RcppDevice device, out RtcImageType imageType)
            {
                imageType = RtcImageType.Plain;
                string filename = RTC_image_xml;

                if (device == null)
                    throw new ArgumentNullException();
                if (device.SWVersionInt >= EncryptedFromFw)
                {
                    filename = RTC_image_ct;
                    imageType = RtcImageType.Encrypted;
                }
                return filename;
            }

            protected static RtcImageType GetImageType(string path)
            {
                // The extension match is exact and case-sensitive, so .CT or .XML fall to the
                // default, Plain.
                string ext = System.IO.Path.GetExtension(path);
                switch (ext)
                {
                    case xmlExtension:
                        return RtcImageType.Plain;

                    case rtcExtension:
                        // A .ct file longer than four bytes that starts with the four header bytes
                        // is Plain. Otherwise its length decides: 1024 bytes, a multiple of 16, is
                        // Encrypted, and 1000 bytes, remainder 8, is Plain. If the file cannot be
                        // opened, length stays 0, a multiple of 16, so the result is Encrypted.
                        long length = 0;
                        try
                        {
                            using (FileStream fs = File.OpenRead(path))
                            {
                                length = fs.Length;
                                // Check for ZIP header
                                if (length > 4)
                                {
                                    byte[] header = new byte[4];
                                    int r = fs.Read(header, 0, 4);
                                    fs.Close();
                                    if (r == 4 && header[0] == 0x50 && header[1] == 0x4B && header[2] == 0x03 && header[3] == 0x04)
                                        return RtcImageType.Plain;
                                }
                            }
                        }
                        catch { }
                        if ((length % 16) != 0)
                        {
                            return RtcImageType.Plain;
                        }
                        return RtcImageType.Encrypted;

                    case onvifExtension:
                        return RtcImageType.Onvif;

                    default:
                        return RtcImageType.Plain;
                }
            }

            public static RtcImageType GetImageType(IDevice device)
            {
                // ONVIF is checked first, so a device with both classes counts as ONVIF. RCPP
                // below EncryptedFromFw, and any other device, is Plain.
                if (device.OnvifDeviceClass != null)
                    return RtcImageType.Onvif;

                if (device.RcppDeviceClass != null)
                {
                    if (device.SWVersionInt >= EncryptedFromFw)
                        return RtcImageType.Encrypted;
                }
                return RtcImageType.Plain;
            }

            private static string SetExtension(IDevice device, string path)
            {
                string newpath = path;
                // Only RCPP devices for which AllDeviceFamilyMatch with the two family names is
                // true get .ct or .xml by firmware. ONVIF devices get .onvif, and any other device
                // keeps the .ct name from GetTargetFileName.
                if ((device is RcppDevice) && RcppUtil.AllDeviceFamilyMatch(device, "vipx_v4", "nbc"))
                {
                    if (device.SWVersionInt >= EncryptedFromFw)
                    {
                        newpath = System.IO.Path.ChangeExtension(newpath, Extension_CT);
                    }
                    else
                    {
                        newpath = System.IO.Path.ChangeExtension(newpath, Extension_XML);
                    }
                }
                if (device is OnvifDevice)
                {
                    newpath = System.IO.Path.ChangeExtension(newpath, Extension_ONVIF);
                }
                return newpath;
            }

            const string SW_id = "_sv";
            const string HW_id = "_hid";

            public static string GetTargetFileName(IDevice device)
            {
                string urlID = string.Empty;
                string cmIDStr = string.Empty;
                string swVerStr = string.Empty;
                string filename = device.URL.GetIdAsFileName();

                // Only RCPP devices with a hardware version get the id and version parts.
                // HWVersion is read as hex, mapped by DeviceTypes.GetRcppHwId and printed as at
                // least two uppercase hex digits. So id cam1, mapped id 0x1A and software 12345678
                // give cam1_hid1A_sv12345678_.ct before SetExtension, while other devices give
                // cam1_.ct.
                if (device is RcppDevice && !string.IsNullOrEmpty(device.HWVersion))
                {
                    cmIDStr = HW_id +
                        string.Format("{0:X2}", DeviceTypes.GetRcppHwId(Convert.ToUInt32(device.HWVersion, 16)));
                    swVerStr = SW_id + device.SWVersion;
                }
                // Format: <device>_hid<id>_sv<sw_version>_.extension
                filename = String.Format("{0}{1}{2}_.{3}", filename, cmIDStr, swVerStr, Extension_CT);
                return SetExtension(device, filename);
            }

            public static bool TryParseFileName(string filePath, string file, out string urlID, out string hwId, out string swID, out string type, out RtcImageType imageType)
            {
                urlID = null;
                hwId = null;
                swID = null;
                type = null;
                string extension = null;
                // A recognised extension is cut off and remembered. The method returns true only
                // when one was found, even if the rest of the name cannot be parsed.
                foreach (string ext in Extensions)
                {
                    if (file.EndsWith(ext))
                    {
                        extension = ext;
                        file = file.Substring(0, file.Length - ext.Length);
                    }
                }

                int u1 = file.IndexOf(HW_id);
                int u2 = file.IndexOf(SW_id);

                // Both markers must be present with _sv after _hid; otherwise the whole name
                // without extension becomes urlID, and hwId, swID and type stay null.
                if ((u1 != -1) && (u2 != -1) && (u2 > u1))
                {
                    // For cam1_hid1A_sv12345678_ the markers sit at 4 and 10. So swID is 12345678
                    // once its trailing underscore is removed, the id text is the 1A between
                    // positions 8 and 10, and urlID is cam1.
                    swID = file.Substring(u2 + SW_id.Length);
                    if (swID.EndsWith("_"))
                        swID = swID.Substring(0, swID.Length - 1);

                    int s = u1 + HW_id.Length;

                    // Both outputs default to the translated Unknown text when no device type
                    // matches.
                    type = hwId = tr("Unknown");
                    uint hwhex = Ut.ParseAsciiHex(file.Substring(s, u2 - s));
                    foreach (DeviceType type2 in Enum.GetValues(typeof(DeviceType)))
                    {
                        // A DeviceType qualifies when its top four bits are zero and its low byte
                        // equals the value from the name. The last qualifying type wins, giving
                        // its display name and its full value in hex.
                        if (((uint)type2 & 0xF0000000) == 0 && ((uint)type2 & 0xFF) == hwhex)
                        {
                            DeviceTypeInfo info = DeviceTypes.GetDeviceTypeInfo(type2);
                            type = info.Name;
                            hwId = string.Format("{0:X}", (uint)type2);
                        }
                    }
                }
                else
                {
                    u1 = file.Length;
                }
                urlID = file.Substring(0, u1);
                // The type comes from filePath, not from the shortened file name, and for .ct it
                // reads the file's content.
                imageType = GetImageType(filePath);

                return extension != null;
            }
        }
    }
}
