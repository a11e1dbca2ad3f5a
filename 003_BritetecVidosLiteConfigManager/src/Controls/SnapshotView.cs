/*
 * Shows a camera picture as a series of still images, either fetched by a WebImageLoader from the
 * device's snapshot URL or pushed in by a process-wide external provider. Setting the static
 * ExternalProvider reaches every live instance through a static event. Each instance then drops
 * its loader and timer, and either subscribes to the provider or rebuilds the loader and
 * reconnects. Every image passes through OnImageReceived, which hands it to the VCA display
 * control or keeps it for OnPaint, raises Running or Restart status, and requests the next picture
 * when no refresh timer exists. Start, reached through Connect or RefreshInterval, wires the
 * loader callbacks and sets m_active, which gates external data and error retries.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
    using Britetec.VidosLite.ConfigManager.Logging;
    using Britetec.VidosLite.ConfigManager.Net;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Design;
    using System.Threading.Tasks;
    using Britetec.VidosLite.ConfigManager.Utility;
    using Britetec.VidosLite.ConfigManager.Settings;
    using Ixdalin.VideoSDK.CameoLib;
    using Ixdalin.VideoSDK.AxCameoLib;

    public class SnapshotView : UserControl, ILiveVideo
    {
        /// <summary>
        /// Replaced by CreateImageLoader and by the Connect overloads; the value reaches the loader
        /// only through UseUnsafe callbacks that call SetUrl.
        /// </summary>
        public Url Url { get; private set; } = new Url();

        /// <summary>
        /// Source that replaces HTTP loading; FreezeFrame calls OnControl with false when freezing
        /// and true when unfreezing.
        /// </summary>
        public interface ExternalDataProvider
        {
            event ExternalParameters DataAvailable;
            void OnControl(bool active);
        }

        /// <summary>
        /// Static event, so every live instance switches source when the provider is set. Instances
        /// subscribe in the constructor and unsubscribe in Dispose.
        /// </summary>
        private static event Action<ExternalDataProvider> externalProviderChanged;

        /// <summary>
        /// Kept so that an instance constructed after the provider was set still picks it up in its
        /// constructor.
        /// </summary>
        private static ExternalDataProvider externalProvider;

        /// <summary>
        /// Write-only; setting null switches every live instance back to loading pictures itself.
        /// </summary>
        public static ExternalDataProvider ExternalProvider
        {
            set
            {
                externalProvider = value;
                externalProviderChanged?.Invoke(value);
            }
        }

        private ExternalDataProvider m_externalProvider;
        /// <summary>
        /// Either argument may be null; OnExternalDataAvialable checks each one separately.
        /// </summary>
        public delegate void ExternalParameters(byte[] rtpMetadataPacket, Image image);
        public event LiveVideo.VideoStatusChanged videoStatusChanged;
        public event Action doubleClicked;
        public event Action<bool> playbackChanged;
        public event Action<bool> onDecodeAudioClicked;
        public event Action<ILiveVideo> onFirstFrame;

        /// <summary>
        /// Returns -1 when there is no timer, which means each image chains the next load.
        /// </summary>
        public int RefreshInterval
        {
            get
            {
                if (m_refreshTimer == null)
                {
                    return -1;
                }
                return m_refreshTimer.Interval;
            }
            set
            {
                // A positive value creates or retimes the timer. Zero or a negative value drops
                // the timer so loads chain. Zero also makes the next image end playback, for
                // example: timer removed, Start loads one picture, and OnImageReceived then raises
                // playbackChanged(false) instead of loading again. Start runs in every case.
                if (value > 0)
                {
                    if (m_refreshTimer == null)
                    {
                        CreateRefreshTimer(value);
                    }
                    else
                    {
                        m_refreshTimer.Interval = value;
                    }
                }
                else
                {
                    m_refreshTimer?.Stop();
                    m_refreshTimer = null;
                    if (value == 0)
                    {
                        m_stopOnNextImage = true;
                    }
                }
                Start();
            }
        }

        public bool FreezeFrame
        {
            get => m_freeze;
            set
            {
                // Notifies the static provider, not m_externalProvider, with the inverted flag.
                externalProvider?.OnControl(!value);

                if (value)
                {
                    // Only a freeze stops the loader. Unfreezing re-enables the timer, or restarts
                    // the chained loads when there is no timer.
                    m_imageLoader?.Stop();
                }
                else if (m_freeze && m_refreshTimer == null && m_active)
                {
                    // m_freeze still holds the old value here, so this reload runs only on a real
                    // change from frozen to unfrozen while active and with no timer; with a timer,
                    // re-enabling it below resumes loading.
                    m_imageLoader?.LoadPicture(null, false);
                }

                if (Vca != null)
                {
                    Vca.OnParentFreeze(value);
                }

                // Assigned after the checks above, which depend on the previous value.
                m_freeze = value;
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Enabled = !value;
                }
            }
        }

        public DeviceClassType DeviceClassType
        {
            get
            {
                if (m_camera == null)
                {
                    return DeviceClassType.Unknown;
                }
                return m_camera.Device.DeviceClassType;
            }
        }

        public ConfigHelper Vca
        {
            get
            {
                return m_vca;
            }
        }

        /// <summary>
        /// Null when the media feature is not installed, or when the helper's config is not a
        /// SimpleVcaConfig.
        /// </summary>
        private SimpleVcaConfig JpegConfig
        {
            get
            {
                if (m_vca == null)
                {
                    return null;
                }
                return m_vca.Config as SimpleVcaConfig;
            }
        }

        /// <summary>
        /// Writes only into the loader that exists at that moment; with no loader the value is
        /// dropped.
        /// </summary>
        public float RotateImageAngle
        {
            set
            {
                if (m_imageLoader != null)
                {
                    m_imageLoader.m_rotateImageAngle = value;
                }
            }
        }

        public OverlaySchema OverlaySchema { get; set; }

        /// <summary>
        /// Reads the loader's count while a loader exists, otherwise the counter that the
        /// external-data path increments.
        /// </summary>
        private int ImageCount
        {
            get
            {
                if (m_imageLoader != null)
                {
                    return m_imageLoader.ImageCount;
                }
                return m_imageCount;
            }
            set
            {
                m_imageCount = value;
            }
        }

        /// <summary>
        /// Used to marshal provider callbacks onto the thread that owns the control.
        /// </summary>
        private ISynchronizeInvoke m_sync;
        private WebImageLoader m_imageLoader;
        private Bitmap m_errorBitmap;
        private int m_retries;
        private System.Windows.Forms.Timer m_refreshTimer;
        private Camera m_camera;
        private ConfigHelper m_vca;
        private Image ixdalinLogo;
        private Image m_backgroundImage = null;
        private bool m_freeze;
        private bool m_stopOnNextImage;
        private int m_imageCount;
        private bool m_active = false;
        private Container components = null;
        /// <summary>
        /// Width divided by height of the last image; -1 until the first image, so OnResize leaves
        /// the height alone until then.
        /// </summary>
        private double ratio = -1d;
        private Size m_lastImageSize = Size.Empty;


        /// <summary>
        /// The VCA helper exists only when the media feature is installed. Subscribing and then
        /// applying the current provider immediately builds the loader and connects when no
        /// provider is set.
        /// </summary>
        public SnapshotView(System.ComponentModel.ISynchronizeInvoke sync, Camera cam)
        {
            InitializeComponent();
            m_sync = sync;
            m_camera = cam;
            if (Settings.MediaFeatureInstaled())
            {
                m_vca = new ConfigHelper(sync, m_camera);
            }
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            externalProviderChanged += OnExternalProviderChanged;
            OnExternalProviderChanged(externalProvider);
        }

        private void OnExternalProviderChanged(ExternalDataProvider provider)
        {
            // The static setter may run on any thread, so the switch is re-posted to the UI
            // thread.
            if (m_sync.InvokeRequired)
            {
                m_sync.BeginInvoke(new Action<ExternalDataProvider>(OnExternalProviderChanged), new object[] { provider });
                return;
            }

            if (m_externalProvider != null)
            {
                m_externalProvider.DataAvailable -= OnExternalDataAvialable;
            }

            // Both branches start from no loader and no timer, so a provider never competes with
            // HTTP loads.
            DestoryImageLoader();
            if (provider == null)
            {
                CreateImageLoader();

                if (m_camera != null)
                {
                    Url.UseUnsafe(u => m_imageLoader?.SetUrl(u, m_camera.Device.HttpClient));
                }
                Connect();
            }
            else
            {
                m_externalProvider = provider;
                provider.DataAvailable += OnExternalDataAvialable;
            }
        }

        private void OnExternalDataAvialable(byte[] rtpMetadataPacket, Image image)
        {
            // Frozen or inactive views drop pushed data before marshaling, so no UI-thread work is
            // queued for it.
            if (m_active == false || m_freeze)
            {
                return;
            }

            if (m_sync != null && m_sync.InvokeRequired)
            {
                m_sync.BeginInvoke(new Action<byte[], Image>(OnExternalDataAvialable), new object[] { rtpMetadataPacket, image });
                return;
            }

            // The counter is raised before the call, so the first pushed image reads ImageCount 1
            // and raises Running. Metadata below is still pushed after a stop-on-next-image.
            if (image != null && m_stopOnNextImage == false)
            {
                this.ImageCount++;
                OnImageReceived(this, image);
            }

            if (rtpMetadataPacket != null)
            {
                JpegConfig?.PushMetadata(rtpMetadataPacket);
            }
        }

        /// <summary>
        /// The Tick handler is detached so that the stopped timer no longer holds this view.
        /// </summary>
        private void DestoryImageLoader()
        {
            m_imageLoader?.Stop();
            m_imageLoader?.Dispose();
            m_imageLoader = null;

            if (m_refreshTimer != null)
            {
                m_refreshTimer.Stop();
                m_refreshTimer.Tick -= TimerEventProcessor;
                m_refreshTimer = null;
            }
        }

        private void CreateImageLoader()
        {
            if (m_camera == null)
            {
                return;
            }

            m_imageLoader = new WebImageLoader(m_sync);
            Url = new Url(m_camera.Device.GetSnapshotURL(m_camera.ID, "", true));
            Url.UseUnsafe(u => m_imageLoader?.SetUrl(u, m_camera.Device.HttpClient));
            int iMsHTTPcheck = -1; // default -1 msec
            // The setting is in seconds with a default of 1; for example 2 gives a 2000 ms timer.
            // Zero or less gives -1, meaning no timer and chained loads, so this setting never
            // triggers stop-on-next-image.
            int MonitorRefreshInterval = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/Video/MonitorRefreshInterval", 1);
            if (MonitorRefreshInterval > 0)
            {
                iMsHTTPcheck = MonitorRefreshInterval * 1000;
            }

            CreateRefreshTimer(iMsHTTPcheck);
        }

        /// <summary>
        /// Only builds the timer; Start is what starts it. A negative interval does nothing.
        /// </summary>
        private void CreateRefreshTimer(int interval)
        {
            if (interval > 0)
            {
                m_refreshTimer = new System.Windows.Forms.Timer();
                m_refreshTimer.Interval = interval;
                m_refreshTimer.Tick += TimerEventProcessor;
            }
            else if (interval == 0)
            {
                m_stopOnNextImage = true;
            }

        }

        protected override void Dispose( bool disposing )
        {
            m_active = false;
            // Removing the handler from the static event first ensures that later provider changes
            // never call into this control.
            externalProviderChanged -= OnExternalProviderChanged;
            if( disposing )
			{
                m_refreshTimer?.Stop();
                if (components != null) 
				{
					components.Dispose();
				}
                if (m_imageLoader != null)
                {
                    // Clearing the callbacks stops late pictures from reaching the control;
                    // OnImageReceived also checks IsDisposed.
                    m_imageLoader.imageReceived = null;
                    m_imageLoader.error = null;
                    m_imageLoader = null;
                }
			}
			base.Dispose( disposing );
		}

        public void Cleanup()
        {
            // After this, Start has no loader to use until a provider change builds a new one.
            Disconnect();
            m_imageLoader?.Dispose();
            m_imageLoader = null;
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "SnapshotView";
            this.Size = new System.Drawing.Size(352, 288);
        }
        #endregion


        public void Connect()
        {
            // OnImageReceivedError pre-decrements this count, so 3 allows two reloads and the
            // third error stops. Successful images do not reset it.
            m_retries = 3;

            // A fresh config is built on every Connect and handed to the VCA helper before it is
            // initialized.
            SimpleVcaConfig jpegConfig = new SimpleVcaConfig(this, m_camera);

            if (Vca != null)
            {
                Vca.OnParentConnect(jpegConfig);
            }

            jpegConfig.Initialize();

            Start();
        }

        private void Start()
        {
            // Under this restriction the view stays inactive: no load, no timer and m_active stays
            // false.
            if (Settings.Restrictions.HasFlag(Settings.RestrictionFlags.SnapshotOnly))
            {
                return;
            }

            if (m_imageLoader != null)
            {
                // Callbacks are wired again here because Disconnect clears them. The first picture
                // is requested at once instead of waiting for the first tick.
                m_imageLoader.imageReceived = OnImageReceived;
                m_imageLoader.error = OnImageReceivedError;
                m_imageLoader.LoadPicture(null, false);

            }
            if (m_refreshTimer != null)
            {
                m_refreshTimer.Start();
            }

            m_active = true;
        }

        protected override void OnPaint( PaintEventArgs e )
        {
            // When the VCA config holds the image, its child control paints it.
            if (JpegConfig != null && JpegConfig.BackgroundImageSet)
            {
                base.OnPaint(e);
                return;
            }

            Graphics g = e.Graphics;

            if (Controls.Count == 0)
            {
                Image imgToDraw = m_backgroundImage;
                // A set error bitmap takes precedence over the last image.
                Image imgFallback = m_errorBitmap != null ? m_errorBitmap as Image : imgToDraw;

                // The overlay is drawn only over an image with a nonzero pixel format; otherwise
                // the area is cleared.
                if (imgFallback != null && imgFallback.PixelFormat != 0)
                {
                    g.DrawImage(imgFallback, 0, 0, Width, Height);

                    if (OverlaySchema != null)
                    {
                        Utility.Overlays.Draw(g, Width, Height, Font, OverlaySchema);
                    }
                }
                else
                {
                    g.Clear(IxdalinColors2.IxdalinWhite);
                }
            }
            else
            {
                base.OnPaint(e);
            }
        }

        public async Task<bool> SaveSnapshot(string path)
        {
            bool result = false;

            // Starts at zero, so the wait below only ends when the callback releases it or after
            // the timeout.
            SemaphoreSlim sem = new SemaphoreSlim(0, 1);

            Action<Image, string> callback = (img, m) =>
            {
                try
                {
                    // A failed save is swallowed and leaves the result false; the semaphore is
                    // released either way.
                    img.Save(path);
                    result = true;
                }
                catch { }
                finally { sem.Release(); }
            };

            if (m_imageLoader != null)
            {
                // Requests one extra picture that goes to the callback.
                m_imageLoader.LoadPicture(callback, true);
            }
            else if (m_externalProvider != null)
            {
                ExternalParameters onData = null;
                // This handler subscribes directly and removes itself on the first non-null image,
                // so freeze and inactive state do not block it.
                onData = (d, i) =>
                {
                    if (i != null)
                    {
                        m_externalProvider.DataAvailable -= onData;
                        callback(i, "");
                    }
                };
                m_externalProvider.DataAvailable += onData;
            }
            else
            {
                return result;
            }

            try
            {
                // The wait gives up after 10000 ms, and the method then returns false.
                await sem.WaitAsync(10000);
            }
            catch { }

            return result;
        }

        private void OnImageReceivedError( object sender, string message )
        {
            // Also skipped when frozen, disconnected or after Cleanup.
            if( --m_retries > 0 && m_imageLoader != null && m_freeze == false && m_active == true)
            {
                m_imageLoader.LoadPicture(null, false);
            }
        }

        private void OnImageReceived(object sender, System.Drawing.Image image)
        {
            if( IsDisposed || Disposing )
			{
                return;
            }
            // The ratio is recorded for OnResize, for example 640x480 gives 1.333.
            ratio = (double)image.Width / image.Height;
            var jpegConfig = JpegConfig;
            // Except for one plugin id, the VCA display control replaces any other children and
            // receives the image.
            if (jpegConfig != null && Vca != null && Vca.PluginId != 33554433u)
            {
                if (jpegConfig.DisplayControl != null && !Controls.Contains(jpegConfig.DisplayControl))
                {
                    Controls.Clear();
                    jpegConfig.DisplayControl.Dock = DockStyle.Fill;
                    Controls.Add(jpegConfig.DisplayControl);
                }

                jpegConfig.BackgroundImage = image;
            }

            // The view keeps the image only when no config accepted it, and disposes the previous
            // one.
            if (JpegConfig == null || JpegConfig.BackgroundImageSet == false)
            {
                m_backgroundImage?.Dispose();
                m_backgroundImage = image;
            }

            // The first image reports Running; a later change of size reports Restart.
            if (ImageCount == 1)
            {
                m_lastImageSize = image.Size;
                videoStatusChanged?.Invoke(this, new _ICameoEvents_VideoStatusEvent(VideoStatusEnum.Running, null, null));
            }
            else if (m_lastImageSize.Equals(image.Size) == false)
            {
                videoStatusChanged?.Invoke(this, new _ICameoEvents_VideoStatusEvent(VideoStatusEnum.Restart, null, null));
            }
            m_lastImageSize = image.Size;

            Invalidate();         
            // Without a timer, each image triggers the next load unless a stop was requested, in
            // which case playback is reported as ended.
            if (m_refreshTimer == null)
            {
                if (m_stopOnNextImage == false)
                {
                    m_imageLoader?.LoadPicture(null, false);
                }
                else
                {
                    playbackChanged?.Invoke(false);
                }
            }
        }

        private void TimerEventProcessor(System.Object myObject, EventArgs myEventArgs)
        {
            // Each tick requests exactly one picture.
            m_imageLoader?.LoadPicture(null, false);
        }

        public void Disconnect()
        {
            // m_active is cleared first, so pending error retries and pushed data are ignored. The
            // loader is kept so Start can wire it again.
            m_active = false;
            m_refreshTimer?.Stop();

            if (Vca != null)
            {
                Vca.OnParentDisconnect();
            }
            if (m_imageLoader != null)
            {
                m_imageLoader.Stop();
                m_imageLoader.imageReceived = null;
                m_imageLoader.error = null;
            }
        }

        public void SetPictureAsError(string text)
        {
            // Null or empty text removes the error picture; no repaint is requested here.
            m_errorBitmap = string.IsNullOrEmpty(text) ? null : LiveVideo.GetErrorBitmap(text, this);
        }

        public void Connect(ISubDevice camera, Url url, string onvifMediaProfileToken = null)
        {
            // When there is no loader, as in provider mode, only the URL and camera are stored.
            Url = url;
            m_camera = camera as Camera;
            Url.UseUnsafe(u => m_imageLoader?.SetUrl(u, (camera as Camera)?.Device.HttpClient));
            Connect();
        }

        public void Connect(ISubDevice camera, int encoder = -1)
        {
            // Builds the snapshot URL the same way CreateImageLoader does.
            Url = new Url(camera.Device.GetSnapshotURL(camera.ID, "", true));
            m_camera = camera as Camera;
            Url.UseUnsafe(u => m_imageLoader?.SetUrl(u, (camera as Camera)?.Device.HttpClient));
            Connect();
        }

        public void Connect(IDevice device, Url url)
        {
            // Does nothing unless the device has an ONVIF class; the URL is applied and Connect
            // runs only while a loader exists. The first camera of the device is used.
            Camera camera = device.Camera.FirstOrDefault().Value as Camera;
            if (device.OnvifDeviceClass != null)
            {
                Url = url;
                if (m_imageLoader != null)
                {
                    m_camera = camera;
                    url.UseUnsafe(u => m_imageLoader.SetUrl(u, camera.Device.HttpClient));
                    Connect();
                }
            }
        }

        public bool ContextMenuEnabled { get; set; }

        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public int Stream { get; set; }

        public bool FreezeWithVCA { get; set; }

        public OverlayModeEnum OverlayMode { get; set; }

        public bool EnableInWinPTZ { get; set; }

        /// <summary>
        /// Size of the last image; empty before the first one.
        /// </summary>
        public Size VideoResolution => m_lastImageSize;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (ratio > 0)
            {
                // Keeps the image's aspect ratio by deriving the height from the width, for
                // example a width of 352 at a ratio of 1.333 gives a height of 264.
                Height = (int)(Width / ratio);
            }
        }
    }
}
