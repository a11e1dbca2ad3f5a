/*
 * Hosts a calibration UI from a native library inside a WinForms control, and keeps a cache that
 * lets live video objects be reused between controls. Every CameraCalibrationControl shares one
 * static native handle. The first handle creation initializes it, applies proxy settings and
 * attaches it to the window. Window destruction unloads the project and detaches it. Only the
 * static Shutdown destroys it. LiveVideoCache is a lazily created singleton: Cache parks a video,
 * Get claims it for a control, OnOwnerDisposed releases it, and a 500 ms timer disconnects unowned
 * items whose TTL has passed.
 */
using Ixdalin.VideoSDK.Live;
using System;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
    /// <summary>
    /// Shows the native calibration UI in this control's window when calibration is supported, and
    /// otherwise shows a read-only info box.
    /// </summary>
    public class CameraCalibrationControl : Control
    {
        /// <summary>
        /// Shared by every instance of the control. Zero means no native instance exists: it was
        /// never created, calibration is unsupported, or Shutdown has run.
        /// </summary>
        static System.IntPtr ca_api_ = IntPtr.Zero;

        /// <summary>
        /// Set by LoadOrCreateCalibrationProject. SaveCalibrationProject does nothing while this is
        /// null.
        /// </summary>
        private string ca_active_project_path_;
        /// <summary>
        /// Passed to SaveProject together with the active project path.
        /// </summary>
        private string ca_project_file_encryption_pwd_;

        //Show the information about the functions like firware version, missing camera information, light condition etc. This will be
        //Visible when the system requirement for the calibration is not fullfilled.
        private RichTextBox m_richTextBoxInfo;

        //Path to the project file folder, which keeps track of the user's downloaded projects.
        private static string ca_user_projects_path_ = null;

        // This method set the value of the informational message.
        public void SetInfoMessage(string message, bool isRTF = false)
        {

            // The box exists only when InitCaAPI found calibration unsupported, so messages are
            // dropped while the native UI is in use.
            if (m_richTextBoxInfo != null)
            {
                // Returning early keeps the Text assignment below from replacing the formatted
                // content.
                if (isRTF)
                {
                    m_richTextBoxInfo.Rtf = message;
                    return;
                }
                m_richTextBoxInfo.Text = message;

            }
        }

        public CameraCalibrationControl()
        {

            this.Name = "CameraCalibrationControl";
            this.MinimumSize = new System.Drawing.Size(1024, 768);
            this.Size = MinimumSize;

            this.Padding = new Padding(0);
            this.Margin = new Padding(0);
        }

        /// <summary>
        /// Forwards DPI changes so the native UI can rescale. Nothing is sent while no instance
        /// exists.
        /// </summary>
        protected override void RescaleConstantsForDpi(int deviceDpiOld, int deviceDpiNew)
        {
            base.RescaleConstantsForDpi(deviceDpiOld, deviceDpiNew);

            if (ca_api_ != System.IntPtr.Zero)
            {
                CaAPI.NotifyDPIChanged(ca_api_, deviceDpiOld, deviceDpiNew);
            }
        }

        /// <summary>
        /// Called from OnHandleCreated only while ca_api_ is zero, so Handle already exists when
        /// Create binds the instance to it. Proxy settings are applied last, after the instance
        /// exists.
        /// </summary>
        private void InitCaAPI()
        {
            string language = Application.CurrentCulture.Name;
            string appRootDir = Config.GetAppRootDirectory();
            string binPath = Config.GetBinPath();
            string tempPath = Britetec.VidosLite.ConfigManager.ConfigXmlCollections.ConfigXmlTools.GetTempPath();
            string tmpPath = Config.GetTmpPath();

            string installDir = Config.VcaSamplePath;
            // Every folder derives from VcaSamplePath: a root of X gives X\calibration\data,
            // X\calibration\cache and X\calibration\projects.
            string calibrationDir = installDir + "\\calibration";
            string dataDir = calibrationDir + "\\data";
            string cacheDir = calibrationDir + "\\cache";

            // Stored statically so that LoadOrCreateCalibrationProject can build project file
            // paths under it. CreateDirectory leaves an existing folder as it is.
            ca_user_projects_path_ = calibrationDir + "\\projects";
            System.IO.Directory.CreateDirectory(ca_user_projects_path_);

            // Initializing the ca_desc structure.
            CaAPI.Desc ca_desc =  new CaAPI.Desc();
            ca_desc.language = language;
            ca_desc.host_application_id = "com.ixdalin.bt.video.configmanager";

            ca_desc.storage_user_app_data_path = dataDir;
            ca_desc.storage_user_cache_path = cacheDir;


            // Every font slot uses the regular Arial file except bold, which uses the bold file.
            // All of them are scaled by 1.05.
            ca_desc.fonts_family_light.name = "Arial";
            ca_desc.fonts_family_light.path = "C:\\WINDOWS\\Fonts\\arial.ttf";
            ca_desc.fonts_family_light.scaling = 1.05f;

            ca_desc.fonts_family_regular.name = "Arial";
            ca_desc.fonts_family_regular.path = "C:\\WINDOWS\\Fonts\\arial.ttf";
            ca_desc.fonts_family_regular.scaling = 1.05f;

            ca_desc.fonts_family_regular_italic.name = "Arial";
            ca_desc.fonts_family_regular_italic.path = "C:\\WINDOWS\\Fonts\\arial.ttf";
            ca_desc.fonts_family_regular_italic.scaling = 1.05f;

            ca_desc.fonts_family_medium.name = "Arial";
            ca_desc.fonts_family_medium.path = "C:\\WINDOWS\\Fonts\\arial.ttf";
            ca_desc.fonts_family_medium.scaling = 1.05f;

            ca_desc.fonts_family_bold.name = "Arial";
            ca_desc.fonts_family_bold.path = "C:\\WINDOWS\\Fonts\\arialbd.ttf";
            ca_desc.fonts_family_bold.scaling = 1.05f;

            ca_desc.flags = 1ul;

            // Creating Camera Calibration API instance
            if (VCA.CameraCalibration.IsSupported())
            {
                // The instance is static, so it outlives this control. Later controls only attach
                // their own handles to it in OnHandleCreated.
                ca_api_ = CaAPI.Create(this.Handle, ref ca_desc);

            }
            else
            {
                // Unsupported case: the info box fills the control, and clicked links open through
                // DeviceTools.ShowInWebBrowser.
                m_richTextBoxInfo = new RichTextBox();
                m_richTextBoxInfo.Dock = DockStyle.Fill;
                m_richTextBoxInfo.ReadOnly = true;
                m_richTextBoxInfo.BorderStyle = BorderStyle.None;
                m_richTextBoxInfo.BackColor = this.BackColor;
                m_richTextBoxInfo.LinkClicked += delegate (Object sender, LinkClickedEventArgs e)
                { DeviceTools.ShowInWebBrowser(e.LinkText); };

                Controls.Add(m_richTextBoxInfo);
            }

            // Does nothing when ca_api_ stayed zero, which is the unsupported case.
            ApplyProxySettings();
        }

        /// <summary>
        /// Copies the application's proxy configuration into the native instance. It runs on every
        /// handle creation, so settings changed since the last handle reach the library.
        /// </summary>
        private void ApplyProxySettings()
        {
            if (ca_api_ != System.IntPtr.Zero)
            {
                string[] exceptions = ProxyConfig.Instance.ProxyExceptions;
                string hostname = ProxyConfig.Instance.ProxyHost;
                ushort port = ProxyConfig.Instance.ProxyPort;
                ProxyConfig.ProxyModes mode = ProxyConfig.Instance.ProxyMode;
                string pac = ProxyConfig.Instance.ProxyPAC;

                CaAPI.ProxyConfig ca_proxy_cfg = new CaAPI.ProxyConfig();

                // Off maps to Off, Auto to System, Manual to host, port and exceptions, and PAC to
                // the script value. Any other mode sends the default-constructed struct.
                switch (mode)
                {
                    case ProxyConfig.ProxyModes.Off:
                        ca_proxy_cfg.mode = CaAPI.ProxyMode.Off;
                        break;
                    case ProxyConfig.ProxyModes.Auto:
                        ca_proxy_cfg.mode = CaAPI.ProxyMode.System;
                        break;
                    case ProxyConfig.ProxyModes.Manual:
                        ca_proxy_cfg.mode = CaAPI.ProxyMode.Manual;
                        ca_proxy_cfg.hostname = hostname;
                        ca_proxy_cfg.port = port;
                        if (exceptions != null)
                            ca_proxy_cfg.exceptions = string.Join(";", exceptions);
                        break;
                    case ProxyConfig.ProxyModes.PAC:
                        ca_proxy_cfg.mode = CaAPI.ProxyMode.PAC;
                        ca_proxy_cfg.pac = pac;
                        break;
                    default:
                        break;
                };

                CaAPI.SetProxyConfig(ca_api_, ca_proxy_cfg);
            }
        }

        /// <summary>
        /// The shared native instance is not touched here; only Shutdown destroys it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        
        public void Freeze(bool on)
        {

        }


        #region Overrides for proper operation
        /// <summary>
        /// The first handle creates and configures the instance. Recreated handles and other
        /// controls only refresh the proxy. In both cases the instance is then attached to the
        /// current handle.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (ca_api_ == IntPtr.Zero)
            {
                InitCaAPI();
            }
            else
            {
                ApplyProxySettings();
            }

            if (ca_api_ != System.IntPtr.Zero)
                CaAPI.AttachWindow(ca_api_, this.Handle);
        }

        /// <summary>
        /// Unloads the project and detaches before the base handles WM_DESTROY, while the window is
        /// still valid.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if ((m.Msg == CaAPI.WM_DESTROY) && ca_api_ != System.IntPtr.Zero)
            {
                CaAPI.UnloadProject(ca_api_);
                CaAPI.DetachWindow(ca_api_);
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Runs the same teardown as WndProc. base.DestroyHandle destroys the window and so
        /// delivers WM_DESTROY, which means the WndProc branch can repeat the unload and detach.
        /// </summary>
        protected override void DestroyHandle()
        {
            if (ca_api_ != System.IntPtr.Zero)
            {
                CaAPI.UnloadProject(ca_api_);
                CaAPI.DetachWindow(ca_api_);
            }
            base.DestroyHandle();
        }

        
#endregion

        /// <summary>
        /// Sends the new size and DPI on every resize. Under Mono, DPI comes from a Graphics object
        /// because DeviceDpi is not available there.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (ca_api_ != System.IntPtr.Zero)
            {
                CaAPI.SetWindowSize(ca_api_, this.Width, this.Height, Type.GetType("Mono.Runtime") == null ? WindowsDeviceDpi() : GraphicsDpi());
            }
        }

        // Mono has no Control.DeviceDpi, so a method naming it cannot be compiled there: it is read in a method of its own.
        private int WindowsDeviceDpi() => this.DeviceDpi;

        /// <summary>
        /// Reads the horizontal DPI from a temporary Graphics, which the using block disposes; for
        /// example, 144 at 150% scaling.
        /// </summary>
        private int GraphicsDpi()
        {
            using (System.Drawing.Graphics graphics = CreateGraphics())
                return (int)graphics.DpiX;
        }

        /// <summary>
        /// Destroys the shared instance and resets the handle to zero, so the next handle creation
        /// runs InitCaAPI again. Dispose does not call this.
        /// </summary>
        public static void Shutdown()
        {
            if (ca_api_ != System.IntPtr.Zero)
            {
                CaAPI.Destroy(ca_api_);
                ca_api_ = System.IntPtr.Zero;
            }
        }

        //Do not exit the project workflow if there are unsaved changes.
        public bool HasUnsavedChanges()
        {
            // Without an instance there is nothing to lose, so the answer is false.
            if (ca_api_ == System.IntPtr.Zero)
            {
                return false;
            }

            bool hasUnsavedChanges = (CaAPI.HasUnsavedChanges(ca_api_) != 0);
            CaAPI.ProjectWorkingState ws = (CaAPI.ProjectWorkingState)CaAPI.GetProjectWorkingState(ca_api_);
            // True when the library reports unsaved changes, or when the working state is
            // Available even with nothing unsaved.
            return hasUnsavedChanges || (ws == CaAPI.ProjectWorkingState.Available);
        }

        public CaAPI.ProjectWorkingState GetProjectWorkingState()
        {
            // Without an instance the state is reported as Unknown.
            if (ca_api_ == System.IntPtr.Zero)
            {
                return CaAPI.ProjectWorkingState.Unknown;
            }

            CaAPI.ProjectWorkingState ws = (CaAPI.ProjectWorkingState)CaAPI.GetProjectWorkingState(ca_api_);
            return ws;
        }

        public void ShowCalibrationActivationDialog()
        {
            CaAPI.ShowCalibrationSaveToDeviceDialog(ca_api_);
        }
        public bool IsShowingCalibrationActivationDialog()
        {
            // False without an instance. Otherwise any nonzero native result means the dialog is
            // showing.
            return ca_api_ != System.IntPtr.Zero && (CaAPI.IsShowingCalibrationSaveToDeviceDialog(ca_api_) != 0);
        }

        //Saves the calibration to the specified local file path
        public void SaveCalibrationProject()
        {
            // Saves only after a project has been loaded or created, to the path chosen there.
            if (ca_active_project_path_ != null)
            {
                CaAPI.SaveProject(ca_api_, ca_active_project_path_, ca_project_file_encryption_pwd_);
            }
        }

        public void LoadOrCreateCalibrationProject(string camera_display_name, string url, string url_username, string url_password, int video_input, string mac_address)
        {
            // One file per device and input: MAC "AB12" and input 2 give projects\AB12_2.calproj.
            // Reopening the same camera and input reuses that file.
            ca_active_project_path_ = ca_user_projects_path_ + "\\" + mac_address + "_" + video_input.ToString() + ".calproj";
            
            
            CaAPI.ProjectDesc ca_project_desc = new CaAPI.ProjectDesc();
            ca_project_desc.file_path_abs_utf8 = ca_active_project_path_;
            ca_project_desc.project_name_utf8 = camera_display_name;
            ca_project_desc.uri_utf8 = url;
            ca_project_desc.uri_username_utf8 = url_username;
            ca_project_desc.uri_password_utf8 = url_password;
            ca_project_desc.video_line = video_input;
            ca_project_desc.mac_address = mac_address;

            // The descriptor is passed by ref to the native call.
            CaAPI.LoadOrCreateProject(ca_api_, ref ca_project_desc);
        }
    }

    /// <summary>
    /// One cached live video. Owner is non-null while a control has claimed it, and TTL is the
    /// earliest time the timer may drop it while unowned.
    /// </summary>
    internal class LiveVideoCacheItem
    {
        public ILiveVideo Video;
        /// <summary>
        /// Controls that have cached or fetched this video. OnOwnerDisposed removes the item once
        /// this list is empty.
        /// </summary>
        public System.Collections.Generic.List<Control> Parents = new System.Collections.Generic.List<Control>();
        public int Stream;
        public int VideoInput;
        public Control Owner;
        public DateTime TTL;
        public LiveVideoCacheItem()
        {
        }
    }

    /// <summary>
    /// Every member locks on the instance, so the timer and UI calls never change Items at the same
    /// time.
    /// </summary>
    internal class LiveVideoCache
    {
        private LiveVideoCache()
        {
            m_timer.Interval = 500d;
            // Elapsed events are marshalled through the device manager's synchronizing object
            // rather than raised on a pool thread.
            m_timer.SynchronizingObject = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject;

            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimer);
            m_timer.Start();
        }
        private static LiveVideoCache s_instance;
        /// <summary>
        /// Created on first access, without locking, and that access starts the timer.
        /// </summary>
        public static LiveVideoCache Instnace
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new LiveVideoCache();
                }
                return s_instance;
            }
        }
        private System.Timers.Timer m_timer = new System.Timers.Timer();

        private System.Collections.Generic.List<LiveVideoCacheItem> Items =
            new System.Collections.Generic.List<LiveVideoCacheItem>();

        private void OnTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                // Only unowned items whose TTL has passed are disconnected. ToList copies the
                // matches so that removing from Items does not disturb the enumeration.
                var remove = Items.Where(i => i.TTL < System.DateTime.Now && i.Owner == null).ToList();
                foreach (var item in remove)
                {
                    item.Video.Disconnect();
                    Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Parks a video that a control has finished showing, so that a later Get for the same
        /// device, input and stream can reuse it.
        /// </summary>
        public void Cache(Control control, ILiveVideo video, int videoInput)
        {
            lock (this)
            {
                if (video == null || video.Control == null)
                {
                    return;
                }

                // A disposed video control cannot be reused, so the video is released instead. The
                // lock is re-entrant, so the nested lock in OnOwnerDisposed does not block.
                if (video.Control.IsDisposed || video.Control.Disposing)
                {
                    OnOwnerDisposed(control, video);
                    return;
                }

                // Turns off the analytics overlay while the video is parked.
                if (video.Vca != null)
                    video.Vca.VcaDisplayModes = Ixdalin.VideoSDK.Live.VcaDisplayModes.None;

                //In order to support live windows in map and videoview, parent could be panel 
                if (video.Control.Parent != null && video.Control.Parent.Controls != null)
                    video.Control.Parent.Controls.Remove(video.Control);


                // Matches either the same video object or an item that this control has used
                // before.
                var item = Items.FirstOrDefault(i => i.Video == video || i.Parents.Contains(control));
                // A new item is unowned and expires 2 s later unless Get claims it. An existing
                // item is released only by its owner. Its TTL is not renewed, so an item cached at
                // t=0 and released at t=5 is dropped on the next tick, within 500 ms.
                if (item == null)
                    Items.Add(new LiveVideoCacheItem()
                    {
                        Video = video,
                        Owner = null,
                        Parents = new System.Collections.Generic.List<Control>() { control },
                        Stream = video.Stream,
                        VideoInput = videoInput,
                        TTL = System.DateTime.Now + TimeSpan.FromSeconds(2)
                    });
                else if (item.Owner == control)
                {
                    item.Owner = null;
                    item.Video = video;
                }
            }
        }

        /// <summary>
        /// ONVIF devices match by host, or by stream URL ID when a profile token and protocol are
        /// both given. Other devices match by host and port. The video input must then be equal,
        /// and the stream must be equal too.
        /// </summary>
        private bool IsItemMatching(LiveVideoCacheItem item, IDevice device, int videoInput, int stream = -1, string profileToken = "", string protocol = "")
        {
            if (device.OnvifDeviceClass != null)
            {
                if (string.IsNullOrEmpty(profileToken) || string.IsNullOrEmpty(protocol))
                {
                    if (item.Video.Url.Host != device.URL.Host)
                        return false;
                }
                else
                {
                    Url streamToPlay = device.OnvifDeviceClass.GetStreamUrl(profileToken, protocol);
                    if (streamToPlay == null || streamToPlay.ID != item.Video.Url.ID)
                        return false;
                }
            }
            else if (item.Video.Url == null || device.URL.Host != item.Video.Url.Host
                || device.URL.Port != item.Video.Url.Port)
                return false;

            // A requested stream of -1 matches a cached Stream 1, so Get(…, -1) finds an item with
            // Stream 1 but not one with Stream 2.
            return item.VideoInput == videoInput && (item.Stream == stream || (item.Stream == 1 && stream == -1));
        }

        public ILiveVideo Get(Control control, IDevice device, int videoInput, int stream, string profileToken = "", string protocol = "")
        {
            lock (this)
            {
                // Only the first matching item is checked. If another control owns it, null is
                // returned.
                var item = Items.FirstOrDefault(i => IsItemMatching(i, device, videoInput, stream, profileToken, protocol));   

                if (item != null && (item.Owner == null || item.Owner == control))
                {
                    item.Owner = control;
                    if (!item.Parents.Contains(control))
                        item.Parents.Add(control);

                    // An item whose video is gone or disposed is removed, and null is returned, so
                    // the caller has to create a new video.
                    if (item.Video == null || item.Video.Control.IsDisposed || item.Video.Control.Disposing)
                    {
                        Items.Remove(item);
                    }
                    else
                        return item.Video;
                }
            }

            return null;
        }

        public void ClearCache()
        {
            lock (this)
            {
                // Items are dropped without Disconnect being called on their videos.
                Items.Clear();
            }
        }

        /// <summary>
        /// Looks up the item by video first, then by parent. It drops this control's ownership and
        /// membership, and disconnects and removes the item once no parents remain or its video
        /// control is disposed.
        /// </summary>
        public void OnOwnerDisposed(Control control, ILiveVideo video)
        {
            lock (this)
            {
                var item = Items.FirstOrDefault(i => i.Video == video);
                if (item == null)
                    item = Items.FirstOrDefault(i => i.Parents.Contains(control));

                if (item != null)
                {
                    if (item.Owner == control)
                        item.Owner = null;

                    if (item.Parents.Contains(control))
                        item.Parents.Remove(control);

                    if (item.Parents.Count == 0 || (item.Video != null && item.Video.Control != null && (item.Video.Control.Disposing || item.Video.Control.IsDisposed)))
                    {
                        // Errors from Disconnect are ignored so that the item is still removed.
                        try
                        {
                            item.Video?.Disconnect();
                        }
                        catch
                        {
                        }
                        item.Video = null;
                        Items.Remove(item);
                    }
                }
            }
        }
    }
}
