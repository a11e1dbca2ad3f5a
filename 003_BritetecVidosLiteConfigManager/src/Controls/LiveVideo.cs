/*
 * Shows the live video of one camera input in a Windows Forms control and wraps the connection,
 * audio, freeze, snapshot, recording, error picture and PTZ dialog around it. Connect starts an
 * asynchronous device connection whose result arrives in OnConnectResult, which binds the video
 * input's stream to the display and adds the audio stream of the same input. Display events then
 * mark when the first real frame arrived, and a freeze requested earlier is only applied from that
 * point. For Rcpp devices the VCA helper is told about connect, disconnect, freeze and tunnelled
 * initialisation so its state follows the view. Disconnect and Dispose detach the event handlers
 * and drop the device proxy.
 */
using Ixdalin.VideoSDK;
using Ixdalin.VideoSDK.AudioLib;
using Ixdalin.VideoSDK.AxCameoLib;
using Ixdalin.VideoSDK.CameoLib;
using Ixdalin.VideoSDK.Device;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.Live;
using Ixdalin.VideoSDK.MediaDatabase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using StringFormat = System.Drawing.StringFormat;

namespace Britetec.VidosLite.ConfigManager.Controls
{

    public partial class LiveVideo : UserControl, ILiveVideo
    {
        /// <summary>
        /// Writes the message under the LiveVideo logging category.
        /// </summary>
        internal static void Log (string msg)
        {
            CmLog.Log (LoggingCategory.LiveVideo, msg);
        }


        #region Properties

        public ConfigHelper Vca   { get { return m_vca; } }
        public Control Control    { get { return this; } }
        public Url     Url        { get { return m_url; }     private set { m_url = value; } }
        public bool    FreezeWithVCA
        {
            set { m_freezeWithVCA = value; }
        }

        public OverlayModeEnum OverlayMode
        {
            set { Display.OverlayMode = value; }
        }

        public bool EnableInWinPTZ
        {
            set { Display.EnableInWinPTZ = value; }
        }

        public Size VideoResolution
        {
            get { return new Size (Display.VideoResolutionWidth, Display.VideoResolutionHeight); }
        }

        public short VideoResolutionWidth
        {
            get { return Display.VideoResolutionWidth; }
        }

        public short VideoResolutionHeight
        {
            get { return Display.VideoResolutionHeight; }
        }

        /// <summary>
        /// Tries up to 30 times, pausing 100 ms after each attempt, so the loop gives up after
        /// about three seconds. A thrown exception counts as a failed attempt. The VCA display mode
        /// is switched to VcaAll for the capture and then restored to its earlier value whether or
        /// not a frame was saved. Returns false at once when there is no display.
        /// </summary>
        public async Task<bool> SaveSnapshot (string path)
        {
            bool result = false;
            if (m_display == null)
                return false;

            m_display.CaptureFormat = ImageFormatEnum.Automatic;
            var lastdisplaymode = m_display.VcaConfig.DisplayMode;
            m_display.VcaConfig.DisplayMode = VcaDisplayModes.VcaAll;
            int retry = 0;
            while (result == false && retry++ < 30)
            {
                try
                {
                    result = m_display.CaptureSingleFrame (path);
                }
                catch (Exception ex)
                {
                    Log("LiveVideo.CaptureSingleFrame failed: " + ex.Message);
                    result = false;
                }
                await Task.Delay(100);
            }
            m_display.VcaConfig.DisplayMode = lastdisplaymode;
            return result;
        }

        /// <summary>
        /// The menu item is created only the first time PTZ is enabled. Disabling before that
        /// creates nothing, and after that the same item is only enabled or greyed out.
        /// </summary>
        public void SetPtz (bool enabled)
        {
            if (enabled && m_ptz == null)
            {
                m_ptz = new ToolStripMenuItem ();
                m_ptz.Text = LiveVideoDialog.CameraControl;
                m_ptz.Click += (o, a) => ShowCameraControlDialog ();
                m_menu.Items.Add (m_ptz);
            }
            if (m_ptz != null)
            {
                m_ptz.Enabled = enabled;
            }
        }

        public int VideoInput    { get { return m_videoInput; } }
        public int Stream        { get { return m_stream; } }
        public AxCameo Display   { get { return m_display; } }
        public bool HasRecording
        {
            set { m_hasRecording = value; }
        }

        /// <summary>
        /// Audio is turned on and off through the volume of the audio stream, 100 for on and 0 for
        /// off. The flag is stored even when no stream exists yet, and AddAudioStream applies it
        /// later by assigning the property again. The volume is only written when it differs from
        /// the current value.
        /// </summary>
        public bool DecodeAudio
        {
            get { return m_decodeAudio; }
            set
            {
                m_decodeAudio = value;
                int volume = 0;
                if (value == true)
                    volume = 100;
                else
                    volume = 0;
                try
                {
                    if (m_audioStream != null && m_audioStream.Volume != volume)
                    {
                        m_audioStream.Volume = volume;
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Log("LiveVideo.DecodeAudio failed: " + ex.Message);
                }
            }
        }

        public bool ContextMenuEnabled
        {
            get { return m_contextMenuEnabled; }
            set { m_contextMenuEnabled = value; }
        }

        public string ProgID
        {
            set { m_progID = value; }
        }

        public DeviceClassType DeviceClassType
        {
            set { m_deviceClassType = value; }
        }

        /// <summary>
        /// When the SnapshotOnly restriction is set, any value becomes true. Until the first real
        /// frame has been seen, the freeze is only remembered in m_setFreezeFrame and
        /// Display_VideoStatus applies it later. The menu check mark is then brought into line,
        /// which also covers values that the restriction forced.
        /// </summary>
        public bool FreezeFrame
        {
            get { return m_freezeFrame; }
            set
            {
                if ((Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.SnapshotOnly) != 0)
                    value = true;

                m_freezeFrame = value;
                if (m_firstFrameWasSet)
                    SetFreezeFrame();
                else
                    m_setFreezeFrame = true;

                if (m_deviceClassType == DeviceClassType.Rcpp)
                    Vca.OnParentFreeze (value);

                if (m_menuFreezeVideo.Checked != value)
                    m_menuFreezeVideo.Checked = value;
            }
        }

        /// <summary>
        /// The display and the background picture always take opposite visibility. When locking,
        /// the picture gets a glyph drawn at the picture box width and is centred in the control.
        /// </summary>
        private bool LockScreen
        {
            set
            {
                if (m_display != null)
                    m_display.Visible = !value;

                if (m_pictureBoxBackground != null)
                    m_pictureBoxBackground.Visible = value;

                if (value)
                {
                    m_pictureBoxBackground.Image = IconManager.GetImageFromIxdalinFont ("\uE1C8", Design.IxdalinColors2.IxdalinDarkBlue, m_pictureBoxBackground.Width);
                    UpdateControlLocation ();
                }
            }
        }

        /// <summary>
        /// if camera-controller is not cashed here then it will be aquired for ONVIF-device and cashed here. 
        /// Otherwise current Camera-Controller will be obtained from camera.
        /// Also if onwif-media-profile has changed onwif-camera will be updated.
        /// </summary>
        public CameraController CurrentCameraController
        {
            // For ONVIF the URL ID can carry an alarm monitor suffix, which must be stripped
            // before the device lookup. The controller returned for the media profile token is
            // cached in m_ptzController, and the token is pushed into a new ONVIF controller only
            // when the controller instance changes.
            get
            {
                if (m_deviceClassType == DeviceClassType.Onvif)
                {
                    string portToRemove = m_url.ID;
                    if (!string.IsNullOrEmpty(m_url.Suffix))
                    {
                        // if this liveVideo connected for alarm-monitor then m_url.ID contains a 
                        // suffix e.g url: 137#MonitorIconsView#12
                        //                                      ^^^ suffix is ID of AlarmMonitorItem.
                        portToRemove = m_url.ID.Replace(m_url.Suffix, "");
                    }
                    IDevice device = DeviceManager.GetDeviceByUrlID(portToRemove);

                    if (device == null || device.OnvifDeviceClass == null)
                    {
                        return null;
                    }

                    CameraController c = device.OnvifDeviceClass.GetCreatePtzController(m_onvifMediaProfileToken);
                    if (c != m_ptzController)
                    {
                        m_ptzController = c;
                        if (m_ptzController is OnvifPtzController)
                        {
                            ((OnvifPtzController)m_ptzController).MediaProfileToken = m_onvifMediaProfileToken;
                        }
                    }
                    return m_ptzController;
                }
                else
                {
                    // For other device classes the controller comes from the proxy's video input
                    // numbered m_videoInput. The result is null while there is no proxy or the
                    // device reports no video inputs.
                    if (m_deviceProxy == null)
                        return null;
                    if ((m_deviceProxy.VideoInputs.Count > 0) &&
                        (m_videoInput <= m_deviceProxy.VideoInputs.Count) )
                    {
                        return m_deviceProxy.VideoInputs[m_videoInput].CameraController;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// The base size 528 x 297 is multiplied by WinScale and then truncated. At a scale of 1.5
        /// this gives 792 x 445, because 445.5 becomes 445.
        /// </summary>
        public static Size ControlSize16x9Medium
        {
            get { return new Size ((int)(Design.IxdalinStyle2018.Scale.WinScale * 528), (int)(Design.IxdalinStyle2018.Scale.WinScale * 297)); }
        }
        /// <summary>
        /// At a scale of 1.5 this gives 792 x 648.
        /// </summary>
        public static Size ControlSize4x3Medium
        {
            get { return new Size ((int)(Design.IxdalinStyle2018.Scale.WinScale * 528), (int)(Design.IxdalinStyle2018.Scale.WinScale * 432)); }
        }
        public int RefreshInterval   { set { } }

        #endregion


        #region private members

        /// <summary>
        /// VCA helper, created in the constructor with the synchronising owner. It follows connect
        /// and disconnect only for Rcpp devices.
        /// </summary>
        private ConfigHelper m_vca;
        private Url          m_url;
        /// <summary>
        /// Number of the device input used to look up both the video stream and the audio stream in
        /// the proxy.
        /// </summary>
        private int          m_videoInput;
        private int          m_stream;
        /// <summary>
        /// True while a ConnectAsync attempt is pending. Connect returns early while it is set.
        /// </summary>
        private bool         m_tryToConnect;
        private bool         m_decodeAudio;
        private bool         m_hasRecording;
        private bool         m_contextMenuEnabled;

        /// <summary>
        /// Defaults to Rcpp, so the VCA calls run until a Connect overload or the property sets
        /// another class.
        /// </summary>
        private DeviceClassType m_deviceClassType = DeviceClassType.Rcpp;
        private string  m_progID;
        private bool    m_freezeFrame;
        private bool    m_freezeWithVCA;
        /// <summary>
        /// A freeze that was requested before the first frame and still waits to be applied.
        /// </summary>
        private bool    m_setFreezeFrame;
        /// <summary>
        /// Set once the display reports a video width above 64. It is reset before each new
        /// connection attempt.
        /// </summary>
        private bool    m_firstFrameWasSet = false;
        /// <summary>
        /// Set first in Dispose so that a connect result arriving later is ignored.
        /// </summary>
        private bool    m_disposed;
        /// <summary>
        /// Media profile token used to pick the ONVIF PTZ controller. It is null unless the ONVIF
        /// Connect overload supplies one.
        /// </summary>
        private string m_onvifMediaProfileToken = null;
        private CameraController m_ptzController = null;

        private DeviceConnectorClass m_deviceConnector;
        private DeviceProxy          m_deviceProxy;
        private AxCameo              m_display;
        /// <summary>
        /// Video stream of the current connection, kept so that file recording can attach to it.
        /// </summary>
        private DataStream           m_ds;
        internal ISubDevice          m_camera;
        internal ISystemConfig       SystemConfig;
        private AudioReceiver        m_audioReceiver;
        /// <summary>
        /// Audio stream added to the audio receiver. RemoveAudioStream clears it again.
        /// </summary>
        private DataStream           m_audioStream;
        private MediaFileWriter      m_mediaFileWriter;

        private CameraControlDialog m_cameraControlDialog;
        private ContextMenuStrip m_menu;
        private ToolStripMenuItem m_menuItemAudio;
        private ToolStripMenuItem m_menuFreezeVideo;
        private ToolStripMenuItem m_ptz;
        private PictureBox m_pictureBoxBackground;

        public delegate void VideoStatusChanged         (ILiveVideo source, _ICameoEvents_VideoStatusEvent e);
        public event         VideoStatusChanged         videoStatusChanged;
        public event         Action                     doubleClicked;
        public event Action<bool> playbackChanged;
        public event Action<bool> onDecodeAudioClicked;
        private IContainer components;
        /// <summary>
        /// Makes the audio setting be read only on the first Connect, so that later toggles from
        /// the menu survive reconnects.
        /// </summary>
        private bool m_firstConnect = true;

        #endregion
        #region Design stuff

        /// <summary>
        /// Translates the text in the "LiveVideo" context.
        /// </summary>
        public static string tr (string text)
        {
            return Translator.Translate ("LiveVideo", text);
        }

        /// <summary>
        /// Live video of a camera; sync is the owner whose thread the VCA configuration uses.
        /// Connect starts the stream.
        /// </summary>
        public LiveVideo (ISynchronizeInvoke sync, Camera camera, ISystemConfig systemConfig)
        {
            // Without a camera, an empty Url and input 1 are used. Stream 1 is always the start
            // value.
            m_camera = camera;
            SystemConfig = systemConfig;
            m_url = camera?.Device?.URL ?? new Url ();
            m_videoInput = camera?.ID ?? 1;
            m_stream = 1;
            m_vca = new ConfigHelper (sync, camera);
            InitializeComponent ();
            // The connector reports every asynchronous connect through OnConnectResult.
            m_deviceConnector = new DeviceConnectorClass ();
            m_deviceConnector.ConnectResult += OnConnectResult;
            m_audioReceiver = new AudioReceiver ();
            m_menuItemAudio = new ToolStripMenuItem (tr ("Audio"));
            m_menuItemAudio.Click += m_menuItemAudio_Click;
            m_menuFreezeVideo = new ToolStripMenuItem (tr ("Freeze video"));
            m_menuFreezeVideo.Click += m_menuFreezeVideo_Click;
            // The context menu starts with the audio and freeze items. The PTZ item and any caller
            // items are appended after them.
            m_menu = new ContextMenuStrip ();
            m_menu.Items.AddRange (new ToolStripItem[] { m_menuItemAudio, m_menuFreezeVideo });
        }

        /// <summary> 
        /// Bereinigung aller verwendeten Ressourcen.
        /// </summary>

        protected override void Dispose (bool disposing)
        {
            // Setting the flag before anything else makes OnConnectResult return without touching
            // the control while teardown runs.
            m_disposed = true;

            Resize -= LiveVideo_Resize;
            if (m_menuItemAudio != null)
                m_menuItemAudio.Click -= m_menuItemAudio_Click;

            if (m_menuFreezeVideo != null)
                m_menuFreezeVideo.Click -= m_menuFreezeVideo_Click;
            // The display COM object may already be released, so COM errors while detaching its
            // handlers are swallowed.
            try
            {
                if (m_deviceConnector != null)
                {
                    m_deviceConnector = null;
                }
                // m_display is cleared before its handlers are removed, so members that check for
                // null stop using the display.
                AxCameo tmpDisplay = m_display;
                m_display = null;
                if (tmpDisplay != null)
                {
                    tmpDisplay.MouseAction -= Display_MouseAction;
                    tmpDisplay.VideoStatus -= Display_VideoStatus;
                }
            }
            catch (System.Runtime.InteropServices.COMException) { }
            catch (System.Runtime.InteropServices.InvalidComObjectException) { }

            // Disconnects the proxy outside the try block above, so an error there still lets the
            // proxy be dropped.
            KillDeviceProxy ();

            if (disposing && (components != null))
                components.Dispose ();

            base.Dispose (disposing);
        }

        /// <summary>
        /// m_deviceProxy is only cleared when Disconnect returns normally. If Disconnect throws a
        /// COM error, the reference stays.
        /// </summary>
        private void KillDeviceProxy ()
        {
            if (m_deviceProxy != null)
            {
                try
                {
                    m_deviceProxy.Disconnect ();
                    m_deviceProxy = null;
                }
                catch (System.Runtime.InteropServices.COMException) { }
                catch (System.Runtime.InteropServices.InvalidComObjectException) { }
            }
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        private void InitializeComponent ()
        {
            // The display fills the control. The background picture stays hidden until an error or
            // lock image is shown in it.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveVideo));
            this.m_display = new Ixdalin.VideoSDK.AxCameoLib.AxCameo();
            this.m_pictureBoxBackground = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_display)).BeginInit();
            this.SuspendLayout();
            // 
            // m_display
            // 
            this.m_display.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_display.Enabled = true;
            this.m_display.Location = new System.Drawing.Point(0, 0);
            this.m_display.Margin = new System.Windows.Forms.Padding(0);
            this.m_display.Padding = new System.Windows.Forms.Padding(0);
            this.m_display.Name = "m_display";
            this.m_display.Size = new System.Drawing.Size(384, 216);
            this.m_display.TabIndex = 1;
            // 
            // m_pictureBoxBackground
            // 
            this.m_pictureBoxBackground.Location = new System.Drawing.Point(62, 128);
            this.m_pictureBoxBackground.Name = "m_pictureBoxBackground";
            this.m_pictureBoxBackground.Size = new System.Drawing.Size(100, 50);
            this.m_pictureBoxBackground.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_pictureBoxBackground.TabIndex = 2;
            this.m_pictureBoxBackground.TabStop = false;
            this.m_pictureBoxBackground.Visible = false;
            // 
            // LiveVideo
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // The picture box is added before the display, which puts it on top in the z-order.
            // Visibility decides which of the two is seen.
            this.Controls.Add(this.m_pictureBoxBackground);
            this.Controls.Add(this.m_display);
            this.Name = "LiveVideo";
            this.Size = new System.Drawing.Size(384, 216);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Padding = new System.Windows.Forms.Padding(0);
            // A failure in the ActiveX EndInit is swallowed so that the control can still be
            // built.
            try
            {
                this.Resize += new System.EventHandler(this.LiveVideo_Resize);
                ((System.ComponentModel.ISupportInitialize)(this.m_display)).EndInit();
            }
            catch { }
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region ILiveVideo Members

        public void Connect ()
        {
            // Nothing happens after Dispose or when the MonitorEncoder setting is negative.
            if (m_disposed || Settings.Settings.MonitorEncoder < 0)
                return;
            if (m_display != null)
            {
                // The handlers are removed before they are added, so repeated Connect calls leave
                // each handler attached only once.
                m_display.MouseAction -= Display_MouseAction;
                m_display.VideoStatus -= Display_VideoStatus;
                m_display.MouseAction += Display_MouseAction;
                m_display.VideoStatus += Display_VideoStatus;
            }
            if (m_deviceClassType == DeviceClassType.Rcpp)
                Vca.OnParentConnect (m_display?.VcaConfig);
            // Any freeze left on the display is released before connecting.
            m_display?.FreezeFrame (false, false);
            if (m_firstConnect)
            {
                m_decodeAudio = Settings.Settings.EnableAudio;
            }
            m_firstConnect = false;

            // A connect attempt is still in progress. The flag is cleared in OnConnectResult or when
            // the attempt fails to start, so calls that repeat meanwhile start no second attempt.
            if (m_tryToConnect)
                return;

            // A failed encryption check for the URL protocol shows an error picture and stops
            // here, before any connection attempt.
            if (CMSecurity.EncryptionPassed(m_url.Protocol) == CMSecurity.ConnectionReqStatus.Failed)
            {
                this.SetPictureAsError(tr("Security check failed"));
                return;
            }

            // A new connection is only started when there is no proxy yet and the URL is not
            // empty.
            if (m_deviceProxy == null && m_url.URL.Length > 0)
            {
                m_firstFrameWasSet = false;
                // A freeze requested earlier stays pending and is applied once the first frame of
                // the new stream arrives.
                m_setFreezeFrame |= m_freezeFrame;
                m_tryToConnect = true;

                m_url.Use (url =>
                {
                    try
                    {
                        Log ("LiveVideo.Connect: " + m_url);
                        m_deviceConnector.ConnectAsync (url, m_progID);
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // The flag is reset on a failed start, because no OnConnectResult will
                        // follow to clear it.
                        m_tryToConnect = false;
                        Log ("LiveVideo.Connect: " + ex.Message);
                        SetPictureAsError(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        m_tryToConnect = false;
                        Log ("LiveVideo.Connect: " + ex.Message);
                        SetPictureAsError(ex.Message);
                    }
                });
            }
            else if (m_firstFrameWasSet == true)
            {
                if (m_freezeFrame)
                    SetFreezeFrame ();
                videoStatusChanged?.Invoke (this, new _ICameoEvents_VideoStatusEvent (VideoStatusEnum.Connected, null, null));
            }
        }

        /// <summary>
        /// Connects to the device itself, using input 1 and stream 1.
        /// </summary>
        public void Connect (IDevice device, Url url)
        {
            m_progID = device.ProgID;
            DeviceClassType = device.DeviceClassType;
            m_url = url;
            m_videoInput = 1;
            m_stream = 1;

            Connect ();
        }
        /// <summary>
        /// Only the settings are replaced here. If a proxy already exists, Connect() does not open
        /// a new connection until Disconnect has dropped the old one.
        /// </summary>
        public void Connect (ISubDevice camera, Url url, string onvifMediaProfileToken = null)
        {
            m_url = url;
            m_camera = camera;
            m_progID = camera.Device.ProgID;
            m_onvifMediaProfileToken = onvifMediaProfileToken;
            m_deviceClassType = camera.Device.DeviceClassType;
            m_videoInput = camera.ID ;
            // For Rcpp the VCA helper is detached from the previous view before the new connect.
            if (m_deviceClassType == DeviceClassType.Rcpp)
                Vca.OnParentDisconnect();
            Connect ();
        }

        /// <summary>
        /// An encoder of -1 keeps the current stream number. The stream is set even when the camera
        /// then turns out to be null.
        /// </summary>
        public void Connect (ISubDevice camera, int encoder = -1)
        {
            if (encoder != -1)
                m_stream = encoder;
            if (camera == null || camera.Device == null)
                return;

            // Uses the URL stored on the camera's device.
            Connect (camera, camera.Device.URL);
        }

        public void Disconnect ()
        {
            // The VCA helper is detached even when there is no connection.
            if (m_deviceClassType == DeviceClassType.Rcpp)
                Vca.OnParentDisconnect ();

            if (m_deviceProxy == null)
                return;

            // Listeners are told that playback stopped before the stream is removed.
            playbackChanged?.Invoke(false);

            Log ("LiveVideo.Disconnect: " + m_url);
            if (m_display != null)
            {
                try
                {
                    m_display.MouseAction -= Display_MouseAction;
                    m_display.VideoStatus -= Display_VideoStatus;
                    // Clearing the display's stream stops the video before the proxy is
                    // disconnected. Each step logs and swallows its own errors so the later steps
                    // still run.
                    m_display.SetVideoStream(null);
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Log ("LiveVideo.Disconnect SetVideoStream Error: " + ex.Message);
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                {
                    Log ("LiveVideo.Disconnect SetVideoStream Error: " + ex.Message);
                }
                catch (Exception ex)
                {
                    Log ("LiveVideo.Disconnect SetVideoStream Error: " + ex.Message);
                }
                try
                {
                    // The audio stream is only removed while a display exists.
                    RemoveAudioStream ();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Log ("LiveVideo.Disconnect RemoveAudioStream Error: " + ex.Message);
                }
            }

            KillDeviceProxy ();
        }

        /// <summary>
        /// Uses the same input number as the video. When the device has fewer audio inputs, or the
        /// input has no stream, no audio is added.
        /// </summary>
        private void ConnectAudioStream ()
        {
            try
            {
                AudioInputs audioInputs = m_deviceProxy.AudioInputs;
                if (m_videoInput <= audioInputs.Count)
                {
                    DataStream audioStream = m_deviceProxy.AudioInputs[m_videoInput].Stream;
                    if (audioStream != null)
                    {
                        AddAudioStream (audioStream);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log ("LiveVideo.ConnectAudioStream connect audio stream failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Assigning DecodeAudio sets the new stream's volume from the stored flag.
        /// </summary>
        private void AddAudioStream (DataStream audioStream)
        {
            try
            {
                if (audioStream != null)
                {
                    m_audioStream = audioStream;
                    DecodeAudio = m_decodeAudio;
                    // For Rcpp an http or https URL streams audio over HTTP, and any other
                    // protocol uses RCP.
                    if (m_deviceClassType == DeviceClassType.Rcpp)
                    {
                        string protocol = m_url.Protocol;
                        if (protocol == "http" || protocol == "https")
                            audioStream.Protocol = StreamingProtocolEnum.HTTP;
                        else
                            audioStream.Protocol = StreamingProtocolEnum.RCP;
                    }
                    if (m_audioReceiver != null)
                        m_audioReceiver.AddStream (audioStream);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log ("LiveVideo.AddAudioStream failed: " + ex.Message);
            }
        }

        private void RemoveAudioStream ()
        {
            try
            {
                if (m_audioStream != null && m_audioReceiver != null)
                {
                    m_audioReceiver.RemoveStream (m_audioStream);
                    m_audioStream = null;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log ("LiveVideo.RemoveAudioStream failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The items are appended after the built-in audio, freeze and PTZ entries.
        /// </summary>
        public void AddItemsToContextMenu (List<ToolStripMenuItem> items)
        {
            foreach (ToolStripMenuItem item in items)
                m_menu.Items.Add (item);
        }

        public void StartFileRecording (string fileName, MediaFileFormatEnum format)
        {
            // A running recording is stopped first; the writer takes the video and audio streams
            // of the current connection.
            StopFileRecording ();
            // Only streams of the current connection are added. Without a connection the writer
            // starts with no stream.
            m_mediaFileWriter = new MediaFileWriter ();
            m_mediaFileWriter.RecordingStopped += M_mediaFileWriter_RecordingStopped;
            m_mediaFileWriter.NewFileCreated += M_mediaFileWriter_NewFileCreated;
            if (m_ds != null)
                m_mediaFileWriter.AddStream (m_ds);
            if (m_audioStream != null)
                m_mediaFileWriter.AddStream (m_audioStream);
            m_mediaFileWriter.StartRecording (fileName, format);
        }

        /// <summary>
        /// The writer reference is dropped even if it was already stopped.
        /// </summary>
        public void StopFileRecording ()
        {
            if (m_mediaFileWriter != null)
                m_mediaFileWriter.StopRecording ();

            m_mediaFileWriter = null;
        }

        /// <summary>
        /// Turns the stop reason into a log line. A reason not listed here is logged as an empty
        /// message.
        /// </summary>
        private void M_mediaFileWriter_RecordingStopped (RecordingStoppedEnum Reason)
        {
            string message = "";
            switch (Reason)
            {
                case RecordingStoppedEnum.ClientDisconnected:
                    message = "The client application called stop.";
                    break;
                case RecordingStoppedEnum.ConnectionLoss:
                    message = "Connection loss while writing the export.";
                    break;
                case RecordingStoppedEnum.DeviceStopped:
                    message = "The client application disconnected from the device for a stream that was being recorded.";
                    break;
                case RecordingStoppedEnum.RemovedNotStopped:
                    message = "Recording must be stopped before releasing media file writer.";
                    break;
                case RecordingStoppedEnum.RemovedTooManyFiles:
                    message = "Maximum number of files reached.";
                    break;
                case RecordingStoppedEnum.RestartFailed:
                    message = "The media file write operation could not be restarted.";
                    break;
                case RecordingStoppedEnum.StreamFinished:
                    message = "The media file write operation has been finished.";
                    break;
                case RecordingStoppedEnum.WriteError:
                    message = "The media file write operation has been finished with some error or the medium was too slow to keep up.";
                    break;
            }
            CmLog.Log (LoggingCategory.LiveVideo, message);
        }

        private void M_mediaFileWriter_NewFileCreated (string Filename)
        {

        }

        public void ShowPopUpMenu (int x, int y)
        {
            m_menu.Show(this, new Point(x, y));
        }

        #endregion

        #region Error Pictures

        /// <summary>
        /// Centres the picture on its image size. With a 384 x 216 control and a 100 x 50 image,
        /// Top is 108 - 25 = 83 and Left is 192 - 50 = 142.
        /// </summary>
        private void UpdateControlLocation ()
        {
            if (m_pictureBoxBackground.Image != null)
            {
                m_pictureBoxBackground.Top = this.Height / 2 - m_pictureBoxBackground.Image.Height / 2;
                m_pictureBoxBackground.Left = this.Width / 2 - m_pictureBoxBackground.Image.Width / 2;
            }
        }

        /// <summary>
        /// Draws red text on a dark gray bitmap the size of the target. Line wrapping is limited to
        /// the target width minus 6 REM.
        /// </summary>
        public static Bitmap GetErrorBitmap (string text, Control target)
        {
            Bitmap bm = new Bitmap (target.Width, target.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage (bm))
            {
                g.Clear (Design.IxdalinColors2.IxdalinDarkGray);
                StringFormat sf = new StringFormat (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);
                var fi = IxdalinStyle.GetFontInfo (System.Drawing.FontStyle.Regular, 72);
                var font = fi.Font;


                using (var b = new SolidBrush (Design.IxdalinColors2.IxdalinRed_Error))
                {
                    SizeF textSize = SizeF.Empty;
                    // If measuring fails, the size stays empty and the text starts at the centre
                    // point.
                    try { textSize = g.MeasureString (text, font, target.Width - WinUtil.REM (6.0), sf); } 
                    catch (Exception) { }

                    // The text is centred on its measured size. A 200 x 40 text on a 384 x 216
                    // target is drawn at (92, 88).
                    g.DrawString (text,
                                  font,
                                  b,
                                  (target.Width - textSize.Width) / 2.0f,
                                  (target.Height - textSize.Height) / 2.0f,
                                  sf);
                }
            }
            return bm;
        }

        /// <summary>
        /// Null or empty text hides the error picture and shows the video again. Any other text
        /// hides the video and shows the text drawn at the size of the control.
        /// </summary>
        public void SetPictureAsError(string text)
        {
            bool isVisible = string.IsNullOrEmpty(text) == false;
            if (m_display != null) m_display.Visible = !isVisible;
            if (m_pictureBoxBackground != null) m_pictureBoxBackground.Visible = isVisible;

            if (isVisible)
            {
                // Replace the background with our error message
                Bitmap errorBitmap = GetErrorBitmap(text, this);
                m_pictureBoxBackground.Image = errorBitmap;
                UpdateControlLocation();
            }
        }

        #endregion

        #region 4:3 vs. 16:9 aspect ratio determination

        /// <summary>
        /// Returns false, leaving is16x9 unchanged, when there is no display or no video height
        /// yet. Otherwise it stores the result and returns true.
        /// </summary>
        public bool IsAspectRatio16x9 (ref bool is16x9)
        {
            if (m_display == null)
                return false;

            float width =  m_display.VideoResolutionWidth;
            float height = m_display.VideoResolutionHeight;
            if (height == 0)
                return false;
            is16x9 = LiveVideoTools.IsAspectRatio16x9 (width, height);
            return true;
        }
        #endregion

        #region PTZ

        /// <summary>
        /// Without a controller, the PTZ menu item is removed and no dialog is shown. An open
        /// dialog is only brought to the front again.
        /// </summary>
        public void ShowCameraControlDialog ()
        {
            lock (this)
            {
                var controller = CurrentCameraController;
                if (controller == null && m_ptz != null)
                {
                    m_menu.Items.Remove (m_ptz);
                    return;
                }
                var dialog = m_cameraControlDialog;
                if (dialog == null)
                {
                    // The menu item stays greyed out while the dialog is open. controlDialogClosed
                    // enables it again.
                    SetPtz (false);
                    dialog = new CameraControlDialog(controller);
                    if (m_url != null)
                        dialog.Text = m_url.ID;
                    dialog.Closed += controlDialogClosed;
                    // The dialog is placed at the control's top right corner and moved left by its
                    // own width if it would pass the screen's right edge. For example, x 1500 with
                    // a 500 wide dialog on a screen ending at 1920 gives 1000.
                    var location      = PointToScreen (new Point (Width, 0));
                    if (Screen.FromControl (this).Bounds.Right < location.X + dialog.Width)
                    {
                        location = new Point (location.X - dialog.Width, location.Y);
                    }
                    dialog.Location = location;
                    dialog.TopMost = true;
                }
                dialog.Show();
                dialog.BringToFront ();
                dialog.Focus ();
                m_cameraControlDialog = dialog;
            }
        }

        /// <summary>
        /// Forgets the dialog so the next ShowCameraControlDialog creates a new one, and enables
        /// the PTZ item again. SetPtz creates the item if it does not exist.
        /// </summary>
        private void controlDialogClosed (Object sender, EventArgs e)
        {
            var dialog = sender as CameraControlDialog;
            if (dialog != null)
            {
                dialog.Closed -= controlDialogClosed;
            }
            m_cameraControlDialog = null;
            SetPtz (true);
        }

        /// <summary>
        /// Closing raises Closed, which clears m_cameraControlDialog through controlDialogClosed.
        /// </summary>
        public void CloseCameraControlDialog ()
        {
            lock (this)
            {
                CameraControlDialog dialog = m_cameraControlDialog;
                if (dialog != null)
                    dialog.Close ();
            }
        }

        #endregion

        #region ocx Events
        void Display_MouseAction (object sender, _ICameoEvents_MouseActionEvent e)
        {
            switch (e.evt)
            {
                // A double click is passed on to listeners as the doubleClicked event.
                case MouseEventEnum.DoubleClick:
                    {
                        doubleClicked?.Invoke ();
                    }
                    break;
                case MouseEventEnum.RightClick:
                    {
                        // Right clicks open the menu only when the context menu is enabled.
                        if (m_contextMenuEnabled)
                        {
                            // Turns the cursor position into coordinates relative to the display's
                            // top left corner.
                            Point point = m_display.PointToScreen(new Point(0, 0));
                            int x = Cursor.Position.X - point.X;
                            int y = Cursor.Position.Y - point.Y; ;

                            // The audio item appears only if the device has audio inputs and the
                            // EnableAudio setting is on. It then shows the current audio state.
                            bool showAudio = false;
                            if (m_deviceProxy != null && m_deviceProxy.AudioInputs != null)
                            {
                                if (m_deviceProxy.AudioInputs.Count > 0)
                                {
                                    showAudio = true;
                                }
                            }
                            if (Settings.Settings.EnableAudio == false)
                                showAudio = false;
                            m_menuItemAudio.Visible = showAudio;
                            if (showAudio)
                                m_menuItemAudio.Checked = DecodeAudio;

                            m_menu.Show (this, new Point (x, y));
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Events
        private void m_menuItemAudio_Click (object sender, EventArgs e)
        {
            // Listeners get the new state after the toggle.
            DecodeAudio = !DecodeAudio;
            onDecodeAudioClicked?.Invoke (DecodeAudio);
        }
        private void m_menuFreezeVideo_Click (object sender, EventArgs e)
        {
            // The check mark is toggled first. The FreezeFrame setter may then set it back to
            // checked when the SnapshotOnly restriction forces a freeze.
            m_menuFreezeVideo.Checked = !m_menuFreezeVideo.Checked;
            FreezeFrame = m_menuFreezeVideo.Checked;
        }

        /// <summary>
        /// Keeps the error or lock picture centred when the control is resized.
        /// </summary>
        private void LiveVideo_Resize (object sender, EventArgs e)
        {
            UpdateControlLocation ();
        }
        #endregion

        #region OnConnect
        private void OnConnectResult(ConnectResultEnum result, string url, DeviceProxy deviceProxy)
        {
            // Results that arrive after Dispose are dropped.
            if (m_disposed)
                return;

            Log("LiveVideo.OnConnectResult: " + result.ToString());
            // Clears the pending flag for every result, so the next Connect may start another
            // attempt.
            m_tryToConnect = false;

            // Success and Tunnelled both count as a connection. The proxy is stored even when the
            // input check below fails, and later Connect calls then skip connecting.
            if (result == ConnectResultEnum.Success || result == ConnectResultEnum.Tunnelled)
            {
                m_deviceProxy = deviceProxy;
                if (m_deviceProxy == null)
                    return;
                if ((m_deviceProxy.VideoInputs != null) &&
                    (m_deviceProxy.VideoInputs.Count > 0) &&
                    (m_videoInput <= m_deviceProxy.VideoInputs.Count))
                {
                    OnConnectResultFinish (result, url, deviceProxy);
                    return;
                }
            }
            else
            {
                // On failure any proxy that was handed over is disconnected. COM errors from that
                // are ignored.
                try
                {
                    if (deviceProxy != null)
                        deviceProxy.Disconnect();
                }
                catch (System.Runtime.InteropServices.COMException) { }
            }
        }

        /// <summary>
        /// Shows the stream of the video input and adds the audio of the same input.
        /// </summary>
        private void OnConnectResultFinish (ConnectResultEnum result, string url, DeviceProxy deviceProxy)
        {
            // Keeps the stream in m_ds so that file recording can use it.
            m_ds = deviceProxy.VideoInputs[m_videoInput].Stream;
            m_display?.SetVideoStream (m_ds);
            ConnectAudioStream ();
        }

        /// <summary>
        /// Maps a smoothness value to latency settings. The walk down the timing receiver chain
        /// stops silently at the first missing or wrong-typed link.
        /// </summary>
        private void ApplySmoothness(ILiveDataStream liveDataStream, int smoothness)
        {
            try
            {
                if (liveDataStream == null) return;

                var timingReceiver = liveDataStream.TimingReceiver;
                if (timingReceiver == null) return;

                var basicLatencyStatisticsEstimator = timingReceiver as IBasicLatencyStatisticsEstimator;
                if (basicLatencyStatisticsEstimator == null) return;

                var basicLatencyStatisticsConfig = basicLatencyStatisticsEstimator.Config;
                if (basicLatencyStatisticsConfig == null) return;

                var latencyStatisticsReceiver = basicLatencyStatisticsEstimator.LatencyStatisticsReceiver;
                if (latencyStatisticsReceiver == null) return;

                var basicLatencyController = latencyStatisticsReceiver as IBasicLatencyController;
                if (basicLatencyController == null) return;

                var basicLatencyConfig = basicLatencyController.Config;
                if (basicLatencyConfig == null) return;

                // These defaults are the values used for a smoothness of exactly 50.
                int outlierThreshold = 3;
                int debounceThresholdInMs = 20;
                int correctionWindowInMs = 1000;

                // Below 50, integer division is used. At 0 the values are 50, 0 and 500. At 25
                // they are 50 - 23 = 27, 10 and 750.
                if (smoothness < 50)
                {
                    outlierThreshold     = 50  - smoothness * 47 / 50; 
                    debounceThresholdInMs = 20 * smoothness           / 50;    
                    correctionWindowInMs = 500 + smoothness * 500     / 50;    
                }
                else if (smoothness > 50)
                {
                    outlierThreshold = 3 + (50 - smoothness) * 3 / 50;    
                    debounceThresholdInMs = 20 + (smoothness - 50) * 980 / 50;
                    correctionWindowInMs = 1000 + ((smoothness - 50)) * 9000 / 50;
                }

                basicLatencyStatisticsConfig.OutlierThreshold = outlierThreshold;
                basicLatencyConfig.DebounceThresholdInMs = debounceThresholdInMs;
                basicLatencyConfig.CorrectionWindowInMs = correctionWindowInMs;

            }
            catch (Exception ex)
            {
                Log("LiveVideo.ApplySmoothness: Failed to apply video smoothness: " + ex.Message);
            }
        }

        /// <summary>
        /// Only a Tunnelled result continues. For Rcpp devices the VCA helper is attached to the
        /// display's VCA configuration and initialised.
        /// </summary>
        public void Initialized (ConnectResultEnum result)
        {
            Log ("LiveVideo.Initialized: " + result.ToString ());
            if (result != ConnectResultEnum.Tunnelled)
                return;

            if (m_deviceClassType == DeviceClassType.Rcpp)
            {
                try
                {
                    Vca.OnParentConnect (m_display.VcaConfig);
                    Vca.Config.Initialize();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Log("LiveVideo.Initialized failed: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Listeners get the inverse of the freeze state as the playback state. While a recording
        /// exists the display itself is not frozen, and VCA overlays are frozen only when
        /// FreezeWithVCA is set. For Rcpp a snapshot task is started and not awaited.
        /// </summary>
        internal void SetFreezeFrame ()
        {
            playbackChanged?.Invoke(!m_freezeFrame);
            if (!m_hasRecording)
                m_display?.FreezeFrame(m_freezeFrame, m_freezeWithVCA && m_freezeFrame);
            if (m_freezeFrame && m_deviceClassType == DeviceClassType.Rcpp)
            {
                Task<bool> retVal = Vca.SetSnapshot(this);
            }
        }
        #endregion

        private void Display_VideoStatus (object sender, _ICameoEvents_VideoStatusEvent e)
        {
            switch (e.status)
            {
                case VideoStatusEnum.Started:
                    // A width above 64 marks the first real frame. A freeze that was waiting for
                    // it is applied now and then cleared.
                    if (m_display.VideoResolutionWidth > 64)
                    {
                        m_firstFrameWasSet = true;
                        if (m_setFreezeFrame)
                        {
                            m_setFreezeFrame = false;
                            SetFreezeFrame();
                        }
                    }
                    break;
                case VideoStatusEnum.VideoResolutionChanged:
                    // A resolution change is treated the same way, but only before the first frame
                    // has been marked.
                    if (m_display.VideoResolutionWidth > 64 && !m_firstFrameWasSet)
                    {
                        m_firstFrameWasSet = true;
                        if (m_setFreezeFrame)
                        {
                            m_setFreezeFrame = false;
                            SetFreezeFrame();
                        }
                    }
                    break;
                case VideoStatusEnum.ViewTypeChanged:
                    // A switch to the dewarping view turns dewarping off again when a dewarping
                    // configuration exists.
                    if(m_display.View.Type == ViewEnum.Dewarping)
                    {
                        var dewarpingConfig = m_display.View.Dewarping;
                        if (dewarpingConfig != null)
                            dewarpingConfig.Enabled = false;
                    }
                    break;
            }
            // Every status, handled or not, is passed on to listeners with this control as the
            // source.
            videoStatusChanged?.Invoke(this, e);
        }
    }
}
