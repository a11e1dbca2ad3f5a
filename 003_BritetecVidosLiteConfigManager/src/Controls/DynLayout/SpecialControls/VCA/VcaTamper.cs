/*
 * Drives a tamper-detection VCA editor. LoadValues checks the selected camera and requests the
 * tamper configuration and the reference image file name. The answers return through AddValue and
 * RWError, which count loaded values against m_valuesToLoad and switch the control to Loaded once
 * the counts match. The file name becomes a path that a WebImageLoader fetches; its callbacks lock
 * or unlock the control and pass the image back into AddValue. Two timers share the device
 * manager's synchronizing object: one redraws a "Loading..." placeholder and one rechecks the
 * reference image after loading. Edits raise IsValueChanged through the configuration-changed
 * event, SaveValues writes the configuration, and GuiValue renders its masks as text.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Timers;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class VcaTamper : DynControl<VCATamperControl>
    {
        #region Static variable definition
        /// <summary>
        /// Built once by GetClassInfo and then shared by every instance, since the field is static.
        /// </summary>
        private static ClassInfo m_classInfo;
        #endregion

        #region Variable definition
        /// <summary>
        /// Baseline copy of the configuration bytes; ViprocConfigurationChanged compares incoming
        /// configurations against it to decide whether the user changed anything.
        /// </summary>
        private byte[] m_config;
        /// <summary>
        /// Stays empty until a reference image file name arrives, and the timer handler skips
        /// rechecks while it is empty.
        /// </summary>
        private string m_referenceImagePath = "";
        /// <summary>
        /// Minimum width enforced by SetAspectRatio; the "width" attribute overwrites it.
        /// </summary>
        private int m_width = 100;

        /// <summary>
        /// Number of answers LoadValues expects; -1 marks loading as finished, so the completion
        /// check in AddValue and RWError cannot fire again until Reset sets it back to 0.
        /// </summary>
        private int m_valuesToLoad;
        /// <summary>
        /// Incremented by each counted answer in AddValue and by a failed TamperConfig read in
        /// RWError.
        /// </summary>
        private int m_valuesLoaded;
        /// <summary>
        /// True while a timer-started reference image check is outstanding, so
        /// OnRefereceImageTimerElapsed does not start a second one; cleared when the image or an
        /// error arrives.
        /// </summary>
        private bool m_referenceImageToLoad;
        private Timer m_referenceImageTimer;
        private Timer m_refreshTimer;

        /// <summary>
        /// Id used for loading, saving and matching ValueWritten; AddValue replaces it according to
        /// firmware and the received bytes, and Reset does not restore it.
        /// </summary>
        public string TamperConfig = "vca:B0012";
        private int m_resX;
        private int m_resY;
        /// <summary>
        /// Set whenever width, resx or resy parse, so the next received image applies
        /// SetAspectRatio.
        /// </summary>
        private bool m_setAspectRatio;
        private WebImageLoader m_webImageLoader;
        /// <summary>
        /// Text and size of the last placeholder drawn, used by SetLoadingImage to skip redrawing
        /// an identical bitmap.
        /// </summary>
        private string m_text = "";
        private Size m_loadingImageSize = Size.Empty;

        // Reference image file name
        public const OpCode CONF_VIPROC_REFERENCE_IMAGE_FILENAME = (OpCode)134615088u;

        // Tagged configuration
        public const OpCode CONF_VIPROC_TAGGED_CONFIG = (OpCode)172100656u;

        // Tags images when image is checked
        public const string m_imageChecked = "img:imageChecked";

        private Camera m_camera;

        #endregion

        public VcaTamper()
        {
            // Created disabled; it is only enabled when a load completes, so periodic rechecks
            // never run before the reference image path is known.
            m_referenceImageTimer = new Timer();
            // With SynchronizingObject set, System.Timers raises Elapsed through that object
            // rather than on a thread-pool thread, so the handlers can touch the control.
            m_referenceImageTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
            m_referenceImageTimer.Interval = 3000;
            m_referenceImageTimer.Elapsed += OnRefereceImageTimerElapsed;
            m_referenceImageTimer.Enabled = false;

            // Runs from construction on, every 500 ms; Freeze turns it off and on again.
            m_refreshTimer = new Timer();
            m_refreshTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
            m_refreshTimer.Interval = 500;
            m_refreshTimer.Elapsed += RefreshVCA;
            m_refreshTimer.Start();

            m_control = new VCATamperControl(this);
        }

        #region General DynLayout Functions
        /// <summary>
        /// Output to log
        /// </summary>
        /// <param name="msg">Message</param>
        private static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.VCA, msg);
        }

        /// <summary>
        /// Get class information for all implemented dynld attributes
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Returns a new DynLayout control of type vcaTamper.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new VcaTamper();
        }

        /// <summary>
        /// Returns the name, properties and class of vcaTamper.
        /// </summary>
        /// <returns></returns>
        public static ClassInfo GetClassInfo()
        {
            // Lazy creation: the first call builds the ClassInfo, later calls return the same
            // object.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("vcaTamper");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        private static string NoReferenceImage
        {
            get
            {
                return tr("No reference image has been set");
            }
        }
        /// <summary>
        /// Stops and disposes the timers.
        /// </summary>
        public override void Dispose()
        {
            // The refresh timer is stopped before disposal so RefreshVCA no longer draws into a
            // control being torn down.
            if (m_refreshTimer != null)
            {
                m_refreshTimer.Stop();
                m_refreshTimer.Dispose();
                m_refreshTimer = null;
            }

            // DControl cleanup and base.Dispose run only while the reference timer still exists,
            // so a repeated Dispose call does not reach them a second time.
            if (m_referenceImageTimer != null)
            {
                DControl.Cleanup();
                m_referenceImageTimer.Stop();
                m_referenceImageTimer.Dispose();
                m_referenceImageTimer = null;
                base.Dispose();
            }
        }
        #endregion

        #region Reference Image
        /// <summary>
        /// Check if the reference image does still exists
        /// </summary>
        /// <param name="device"></param>
        /// <param name="path"></param>
        private void CheckIfImageExists(IDevice device, string path)
        {
            // The loader is created once and reused; this also means the 404 entry is added to
            // MessageMap only once.
            if (m_webImageLoader == null)
            {
                m_webImageLoader = new WebImageLoader(Control);
                m_webImageLoader.imageReceived = WebImageLoaderImageReceived;
                m_webImageLoader.error = WebImageLoaderError;
                m_webImageLoader.MessageMap.Add(404, NoReferenceImage);
                m_webImageLoader.Timeout = 20000;
            }

            // Each call starts a new load; the result comes back asynchronously through
            // WebImageLoaderImageReceived or WebImageLoaderError.
            m_webImageLoader.LoadPicture(path, device);
        }

        /// <summary>
        /// Received web picture
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="image"></param>
        private void WebImageLoaderImageReceived(object sender, Image image)
        {
            // A frozen control ignores late answers from the loader.
            if (State == ControlState.Freeze)
            {
                return;
            }
            try
            {
                // Only an image with positive size is forwarded, and it goes through AddValue
                // under m_imageChecked so the load counting there sees it.
                if (image != null
                    && image.Width > 0
                    && image.Height > 0)
                {
                    ValueOptions vo = new ValueOptions();
                    AddValue(m_imageChecked, image, vo);
                }
            }
            catch (ArgumentException)
            {
                // Cannot convert the image. Do nothing
            }

            // Unlocks even when the image was empty or could not be converted, because the request
            // itself succeeded.
            UnLock();
        }

        /// <summary>
        /// Error while loading reference image. Lock control if the image doesn't exist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        private void WebImageLoaderError(object sender, string message)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            // The plain "Not Found" message is replaced with the translated no-reference-image
            // text; other messages are shown as received.
            if (message == "Not Found")
            {
                Lock(NoReferenceImage);
            }
            else
            {
                Lock(message);
            }

            // Clearing the pending flag lets the reference image timer schedule another check on
            // its next tick.
            if (m_referenceImageToLoad)
            {
                m_referenceImageToLoad = false;
            }

            // The error text is also drawn as the background placeholder, so the user sees it in
            // the video area.
            SetLoadingImage(message);
            DControl.Invalidate();
            sendEventValueReceivedLocal();
        }
        #endregion

        private void sendEventValueReceivedLocal()
        {
            // Signals value-received only while the control has not reached Loaded, so an error
            // after loading does not report a second completion.
            if (State != ControlState.Loaded)
            {
                SendEventValueReceived();
            }
        }

        #region Value getter and setter
        public override void ValueWritten(string id, ValueOptions vo)
        {
            // Compared against the current TamperConfig, which may differ from the initial id
            // after AddValue has chosen one for the device.
            if (id == TamperConfig)
            {
                IsValueChanged = false;

                SendEventValueSaved();
            }
        }

        /// <summary>
        /// Write all uploaded vca configurations
        /// </summary>
        public override void SaveValues()
        {
            // Without a resource view there is no target to save to, so nothing is written.
            if (Info.IDynParentControl.IResourceView == null)
            {
                return;
            }

            IProtocolManager pm = Info.ProtocolManager(TamperConfig);
            if (pm != null)
            {
                // Writes the whole configuration bytes held by the embedded control to the camera
                // picked in LoadValues, under the id that loading selected.
                pm.SaveValue(DControl.Configuration, TamperConfig, GetValueOptions(null), new IoTarget(m_camera), this);
            }
        }

        /// <summary>
        /// Set the local parameter in the camera
        /// </summary>
        /// <param name="id"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (DControl == null)
            {
                return;
            }
            if (State == ControlState.Freeze)
            {
                return;
            }

            // Answers tagged for another camera or device are dropped, because they belong to an
            // earlier or different selection.
            if (vo.Tag != null)
            {
                if (vo.Device != m_camera.Device || m_camera != vo.Tag)
                {
                    return;
                }
            }

            // The tamper configuration answer: stores the bytes in the embedded control and picks
            // the id used from now on.
            if (id == TamperConfig)
            {
                byte[] val_bytes = val as byte[];
                DControl.Configuration = val_bytes;
                // Firmware at or above this threshold uses "vca:B004e" regardless of the bytes.
                bool isVcaTamperVersion53 = RcppUtil.IsDeviceFirmwareVersion(m_camera.Device, ">=", 1552);
                if (isVcaTamperVersion53)
                {
                    TamperConfig = "vca:B004e";
                }
                else if (val_bytes.Length > 2 && val_bytes[2] == 15)
                {
                    TamperConfig = "vca:B0049";
                }
                else
                {
                    TamperConfig = "vca:B0012";
                }
                DControl.CreateVCAConfiguration(327681u);
                m_valuesLoaded++;
            }

            // Get the value for the reference image and parameters
            if (RcppUtil.IsEqualTag(id, CONF_VIPROC_TAGGED_CONFIG))
            {
                // The tagged configuration becomes both the change-tracking baseline and the
                // editor content, and counts as one loaded value.
                m_config = (byte[])val;
                DControl.Configuration = (byte[])val;
                m_valuesLoaded++;
            }

            if (RcppUtil.IsEqualTag(id, CONF_VIPROC_REFERENCE_IMAGE_FILENAME))
            {
                if (val != null)
                {
                    // The received file name is placed under the "/ext/vol_2/" folder to build the
                    // path the loader requests.
                    m_referenceImagePath = "/ext/vol_2/" + val.ToString();
                }
                else
                {
                    // No file name: loading is marked finished with an error, and the check below
                    // still runs with whatever path is already stored.
                    m_valuesToLoad = -1;
                    ReadWriteError = true;
                }
                CheckIfImageExists(m_camera.Device, m_referenceImagePath);
            }

            if (id == m_imageChecked)
            {
                // The image is copied into a new Bitmap before being handed to the control; if
                // copying throws, the exception text is drawn as a placeholder instead.
                if (val != null && val is Image)
                {
                    if (m_setAspectRatio)
                    {
                        SetAspectRatio();
                    }
                    try
                    {
                        DControl.VideoBackgroundImage = new Bitmap(val as Image);
                    }
                    catch (Exception e)
                    {
                        SetLoadingImage(e.Message);
                    }
                }
                if (m_referenceImageToLoad)
                {
                    m_referenceImageToLoad = false;
                }

                // Counts only while a load is in progress; timer rechecks after completion, when
                // m_valuesToLoad is -1, leave the counter alone.
                if (m_valuesToLoad > 0)
                {
                    m_valuesLoaded++;
                }
            }

            // Example: with a protocol manager LoadValues expects 2; the tamper configuration
            // raises the count to 1 and the checked image raises it to 2, so this block runs,
            // unlocks, sets Loaded and starts the reference image timer.
            if (m_valuesToLoad == m_valuesLoaded)
            {
                m_valuesToLoad = -1;
                if (!AlwaysDisabled)
                {
                    UnLock();
                }
                SetState(ControlState.Loaded);
                if (m_referenceImageTimer != null)
                {
                    m_referenceImageTimer.Enabled = true;
                }
            }
        }

        private void SetAspectRatio()
        {
            // Stays 0 when resx or resy is missing, e.g. 1920 and 1080 give about 1.78 while 1920
            // and 0 give 0.
            float aspectRatio = 0;
            if (m_resX != 0 && m_resY != 0)
            {
                aspectRatio = (float)m_resX / (float)m_resY;
            }

            // The minimum width is applied even when no ratio can be computed.
            if (DControl.Width < m_width)
            {
                DControl.Width = m_width;
            }

            // The flag is cleared only once a ratio is applied, so a missing resolution is retried
            // on the next received image.
            if (aspectRatio != 0)
            {
                m_setAspectRatio = false;

                DControl.aspectRatio = aspectRatio;
            }
        }
        /// <summary>
        /// Leave the control with RWError
        /// </summary>
        /// <param name="id"></param>
        /// <param name="vo"></param>
        public override void RWError(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            // A failed read or write leaves nothing pending to save and marks the control with a
            // read/write error.
            IsValueChanged = false;

            ReadWriteError = true;
            // A failed tamper configuration read still counts as answered, so loading can finish
            // instead of waiting forever; unlike AddValue, completion here does not unlock the
            // control.
            if (id == TamperConfig && m_valuesToLoad > 0)
            {
                m_valuesLoaded++;
            }
            if (m_valuesLoaded == m_valuesToLoad)
            {
                m_valuesToLoad = -1;
                SetState(ControlState.Loaded);
                if (m_referenceImageTimer != null)
                {
                    m_referenceImageTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Get value for edit mode.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override object Get(string key)
        {
            // Case-insensitive match; the only key known here is "editmode", answered as "0" or
            // "1".
            if (key.Equals("editmode", StringComparison.InvariantCultureIgnoreCase))
            {
                if (DControl.EditMode == false)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            else
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Get settings from the dynld pages for edit mode and color display.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public override void SetAttribute(string key, string val)
        {
            // Base handling runs first, then the keys this control understands are read.
            base.SetAttribute(key, val);
            int m;

            switch (key.ToLower())
            {
                case "width":
                    // int.TryParse writes 0 to the out field on failure, so an unparsable width
                    // sets m_width to 0 without setting the aspect ratio flag; resx and resy
                    // behave the same way.
                    if (int.TryParse(val, out m_width))
                    {
                        m_setAspectRatio = true;
                    }
                    break;

                case "resx":
                    if (int.TryParse(val, out m_resX))
                    {
                        m_setAspectRatio = true;
                    }
                    break;

                case "resy":
                    if (int.TryParse(val, out m_resY))
                    {
                        m_setAspectRatio = true;
                    }
                    break;

                case "editmode":
                    // Only the value 1 turns edit mode on; any other number turns it off, and
                    // unparsable text leaves it unchanged.
                    if (int.TryParse(val, out m))
                    {
                        DControl.EditMode = m == 1;
                    }
                    break;
            }
        }
        #endregion

        private static string tr(string text)
        {
            return Translator.Translate("VCA", text);
        }

        /// <summary>
        /// Create a picture with overlayed text
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap GetImage(int w, int h, string text)
        {
            // Non-positive sizes give null instead of a bitmap; callers must handle null.
            if (w <= 0 || h <= 0)
            {
                return null;
            }
            Bitmap bitmap = null;
            try
            {
                // Bitmap creation can throw, for example for sizes too large to allocate, and then
                // null is returned as well.
                bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            }
            catch (Exception)
            {
                return null;
            }

            using (var gfx = Graphics.FromImage(bitmap))
            {
                gfx.Clear(IxdalinColors2.IxdalinDarkGray);

                var sFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);
                var font = IxdalinStyle.GetFontInfo(FontStyle.Regular, WinUtil.REM_2).Font;

                using (var sBrush = new SolidBrush(IxdalinColors2.IxdalinRed_Error))
                {
                    var textSize = SizeF.Empty;
                    try
                    {
                        // Measuring is limited to the width minus a margin so long text wraps; if
                        // measuring throws, textSize stays empty and the text starts at the centre
                        // point.
                        textSize = gfx.MeasureString(text, font, w - WinUtil.REM(6), sFormat);
                    }
                    catch (Exception)
                    {
                        // ignore draw exception
                    }
                    // Centres the measured block: for a 400 x 300 bitmap and text measuring 200 x
                    // 40 it is drawn at (100, 130).
                    gfx.DrawString(text, font,
                        sBrush,
                        (w - textSize.Width) / 2,
                        (h - textSize.Height) / 2,
                        sFormat);
                }
            }

            return bitmap;
        }

        private void SetLoadingImage(string text)
        {
            // Redraws only when the text or the control size changed; the 500 ms refresh calls
            // with the same text therefore rebuild nothing.
            if (m_text != text || !m_loadingImageSize.Equals(DControl.Size))
            {
                // The text is stored before drawing, but the size only after a bitmap was built,
                // so a failed draw at zero size is retried once the control has a size.
                m_text = text;

                Bitmap bitmap = GetImage(DControl.Size.Width, DControl.Size.Height, text);
                if (bitmap == null)
                {
                    return;
                }

                m_loadingImageSize = bitmap.Size;

                DControl.VideoBackgroundImage = bitmap;
            }
        }
        #region LoadValues
        /// <summary>
        /// Get the vca module configuration and reference image path.
        /// </summary>
        public override void LoadValues()
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            // Clears counters and the baseline before deciding anything, so every early return
            // below leaves a fresh state.
            Reset();

            IIoTarget io = Info.IDynParentControl.IResourceView.Targets;
            // If any target camera is not locked by this client, the load stops quietly and only
            // reports that values were received.
            if (io.Cameras.Any(subDevice =>
            {
                Camera c = subDevice as Camera;
                return c != null && c.Lock.State != LockState.LockedByMe;
            }))
            {
                sendEventValueReceivedLocal();
                return;
            }

            if (io.Devices == null || io.Devices.Count() == 0)
            {
                LockControl(tr("No device selected."));
                sendEventValueReceivedLocal();
                return;
            }

            // Several cameras cannot share one tamper editor, so the control is locked; no
            // value-received event is sent in this case.
            if (io.Cameras.Count() > 1)
            {
                LockControl(tr("Multiselection"));
                return;
            }

            m_camera = io.Cameras.First() as Camera;
            ConfCapabilityList l;
            // The common capability list only has to be present; l is not read afterwards.
            if (!m_camera.Device.Capabilities.TryGetCommon(out l))
            {
                LockControl(tr("Device capability unknown."));
                sendEventValueReceivedLocal();
                return;
            }

            DControl.EditPossible = true;           
            bool isNewTamperDevice = false;
            bool isOldTamperDevice = false;
            bool isOldInexistentTamperDevice = false;
            // The listed device types are split by this firmware threshold; every other type falls
            // to the default branch.
            bool isVcaTamperVersion53 = RcppUtil.IsDeviceFirmwareVersion(m_camera.Device, ">=", 1104);

            switch (m_camera.Device.Type)
            {
                case DeviceType.DINION_IP_Starlight_8000MP:
                case DeviceType.DINION_IP_Starlight_7000HD:
                case DeviceType.UHD_BOX:
                case DeviceType.MIC_IP_starlight_7000I:
                case DeviceType.MIC_IP_fusion_9000I:
                case DeviceType.MIC_IP_fusion_9000I_HDR:
                    if (isVcaTamperVersion53)
                    {
                        isNewTamperDevice = true;
                    }
                    else
                    {
                        isOldInexistentTamperDevice = true;
                    }
                    break;

                default:
                    isOldTamperDevice = true;
                    break;
            }

            if (!isNewTamperDevice && !isOldTamperDevice && !isOldInexistentTamperDevice)
            {
                LockControl(tr("No device selected."));
                sendEventValueReceivedLocal();
                return;
            }

            // Devices reporting no video input are locked out with an untranslated message.
            if (m_camera.Device.Capabilities.VideoInputCount <= 0)
            {
                LockControl("Video input count is 0.");
                sendEventValueReceivedLocal();
                return;
            }

            IProtocolManager pm = Info.ProtocolManager(TamperConfig);
            // One expected answer is counted unconditionally and a second only when a protocol
            // manager exists to load the tamper configuration.
            m_valuesToLoad++;

            if (pm != null)
            {
                m_valuesToLoad++;
                pm.LoadValue(TamperConfig, GetValueOptions(null), new IoTarget(m_camera), null);
            }
            // The reference image file name is read for the selected camera's ID; its answer
            // arrives in AddValue and starts the image check.
            m_camera.Device.ReadDeviceValue(CONF_VIPROC_REFERENCE_IMAGE_FILENAME, (ushort)m_camera.ID, GetValueOptions(null));
        }

        private void OnRefereceImageTimerElapsed(object sender, ElapsedEventArgs args)
        {
            // Rechecks only after loading finished, when a path is known, and when no earlier
            // check is still waiting for an answer.
            if (m_valuesToLoad == -1
                && !string.IsNullOrEmpty(m_referenceImagePath)
                && !m_referenceImageToLoad)
            {
                m_referenceImageToLoad = true;
                CheckIfImageExists(m_camera.Device, m_referenceImagePath);
            }
        }
        #endregion

        #region Reload/Reset
        public override void Reset()
        {
            // When called off the UI thread, Reset queues itself through BeginInvoke and returns
            // at once, so the reset runs later on that thread.
            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Action(Reset));
                return;
            }
            if (Control != null)
            {
                Control.Enabled = true;
            }
            m_valuesLoaded = 0;
            m_valuesToLoad = 0;
            // Dropping the baseline makes the next configuration-changed event become the new
            // baseline rather than a user change.
            m_config = null;
            DControl.Reset();
            base.Reset();
            // The timer is stopped until the next completed load enables it again.
            m_referenceImageTimer?.Stop();
        }
        #endregion

        #region Freeze
        /// <summary>
        /// Freezes the async loading image thread and stops timer
        /// </summary>
        /// <param name="on"></param>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            // The handler is always removed first and only re-added when unfreezing, so repeated
            // Freeze(false) calls never subscribe it twice.
            DControl.vcaConfigurationChanged -= ViprocConfigurationChanged;
            if (!on)
            {
                DControl.vcaConfigurationChanged += ViprocConfigurationChanged;
            }
            else
            {
                m_referenceImageTimer.Enabled = false;
            }
            // Placeholder redraws stop while frozen and resume when the freeze is lifted.
            m_refreshTimer.Enabled = !on;
        }

        private void RefreshVCA(object sender, ElapsedEventArgs e)
        {
            // The "Loading..." placeholder is shown only before loading completes; afterwards the
            // tick just repaints.
            if (State == ControlState.Idle
                || State == ControlState.Loading)
            {
                SetLoadingImage(tr("Loading..."));
            }
            DControl?.Invalidate();
        }

        private void ViprocConfigurationChanged(byte[] configuration)
        {
            // The first configuration after a reset is taken as the baseline and never counts as a
            // change.
            if (m_config == null)
            {
                m_config = configuration;
                return;
            }
            // Only edits in edit mode count; outside it differing configurations are ignored and
            // the baseline is kept.
            if (DControl.EditMode)
            {
                if (!m_config.SequenceEqual(configuration))
                {
                    m_config = configuration;
                    // Mask editor value is changed
                    IsValueChanged = true;
                }
            }
        }
        #endregion

        // A locked control can't be used. The goal is to show for the user to load the reference image
        private void Lock(string msg)
        {
            // Besides locking this control, the reference-image switch on the same page is
            // disabled so it cannot be used without an image.
            LockControl(msg);
            IDynControl autoSwitch = m_info.IDynParentControl.GetControlByCID("/TamperFW6/GlobalChangeIIReferenceImageCheck/UseReferenceImage");
            if (autoSwitch != null)
            {
                autoSwitch.AlwaysDisabled = true;
            }
        }

        // Unlock the control after receiving the image or hte configuration parameters.
        private void UnLock()
        {
            // Reverses Lock: clears the locked status and enables the reference-image switch again
            // if it exists.
            ClearStatus(ControlStatus.Locked);
            IDynControl autoSwitch = m_info.IDynParentControl.GetControlByCID("/TamperFW6/GlobalChangeIIReferenceImageCheck/UseReferenceImage");
            if (autoSwitch != null)
            {
                autoSwitch.AlwaysDisabled = false;
            }
        }


        public string StringRepresentation(VcaSensitivityMaskPolygonBased polygon)
        {
            StringBuilder result = new StringBuilder();
            // Output for one polygon with three vertices reads "Number of polygons: 1. Polygon 1:
            // number of vertices 3, vertices: (x,y) (x,y) (x,y)", with polygons numbered from 1.
            result.AppendFormat(@"Number of polygons: {0}." , polygon.NumberOfImageAreas.ToString());
            for (uint i=0; i < polygon.NumberOfImageAreas; i++)
            {
                result.AppendFormat(" Polygon {0}:",(i+1));
                result.Append(" ");
                uint numOfVertcies = polygon.NumberOfVertices(i);
                result.AppendFormat("number of vertices {0}, vertices:",numOfVertcies);
                for (uint j = 0; j < numOfVertcies; j++)
                {
                    result.AppendFormat(" ({0},{1})", polygon.VertexX(i,j), polygon.VertexY(i, j));
                }
            }
            return result.ToString();
        }

        public string StringRepresentation(VcaSensitiveArea area)
        {
            // Polygon-based areas use the polygon text; otherwise the block mask is drawn as a
            // grid.
            if (area.UsePolygon)
            {
                return StringRepresentation(area.SensitivityPolygonMask);
            }
            // The verbatim literal holds a line break, so the grid starts on a new line.
            StringBuilder result = new StringBuilder(@"
");
            VcaSensitivityMaskBlockBased mask = area.SensitivityBlockMask;
            // Rows run over y and cells over x; a 3 x 2 mask with only the first cell set prints
            // "*.." and then "...", each row ending with a line break.
            for (byte y = 0; y < mask.CellsY; y++)
            {
                for (byte x = 0; x < mask.CellsX; x++)
                {
                    if (mask.Mask(x, y))
                    {
                        result.Append("*");
                    }
                    else
                    {
                        result.Append(".");
                    }
                }
                result.Append(@"
");
            }
            return result.ToString();
        }

        public string StringRepresentation(VcaConfigTamperDetection2 area)
        {
            StringBuilder result = new StringBuilder(@"
");
            BitArray mask = area.Mask;
            for (byte y = 0; y < area.CellsY; y++)
            {
                for (byte x = 0; x < area.CellsX; x++)
                {
                    // The BitArray is read row by row: with CellsX = 4, cell (x = 1, y = 2) is bit
                    // 2 * 4 + 1 = 9.
                    result.Append(mask[y * area.CellsX + x] ? "*" : ".");
                }
                result.Append(@"
");
            }
            return result.ToString();
        }

        public override string GuiValue
        {
            get
            {
                StringBuilder result = new StringBuilder();
                // Parses the current configuration and looks up four tags by number; tags missing
                // from the configuration give null and are skipped.
                VcaConfiguration vcaControl = new VcaConfiguration(DControl.Configuration);
                VcaConfigTamperDetection2 t6 = vcaControl.GetTag(18u) as VcaConfigTamperDetection2;
                VcaConfigTamperDetection3 rs2 = vcaControl.GetTag(73u) as VcaConfigTamperDetection3;
                VcaConfigTamperDetection4 rs3 = vcaControl.GetTag(78u) as VcaConfigTamperDetection4;
                VcaSensitiveArea ipve = vcaControl.GetTag(77u) as VcaSensitiveArea;

                if (t6 != null)
                {
                    result.Append(StringRepresentation(t6));
                }

                if (rs2 != null)
                {
                    // A line break is inserted only between parts, so the text never starts with
                    // an extra separator added here.
                    if (result.Length > 0)
                    {
                        result.Append(@"
");
                    }

                    result.Append(StringRepresentation(rs2.SensitivityMask));
                }

                if (rs3 != null)
                {
                    if (result.Length > 0)
                    {
                        result.Append(@"
");
                    }
                    result.Append(StringRepresentation(rs3.SensitiveArea));
                }

                if (ipve != null)
                {
                    if (result.Length > 0)
                    {
                        result.Append(@"
");
                    }
                    result.Append(StringRepresentation(ipve));
                }

                return result.ToString();
            }
            // The setter ignores assignments; the text is always derived from the configuration.
            set { }
        }
    }
}
