/*
 * Hosts one video view in a WinForms user control, with an optional VideoButtons strip below it
 * and an optional floating SingleVideoDialog. The view is a LiveVideo when the encoder is H264 and
 * a SnapshotView otherwise. Setting ParentDynControl or calling Initialize builds the view through
 * InitLiveVideoControl, which reuses an entry from LiveVideoCache when one exists; Freeze(true)
 * hands the view back to that cache and Freeze(false) rebuilds from it. SetValue applies a
 * LiveVideoConfig to the VCA helper and uses the last state recorded in States to choose between
 * connecting, reloading the plugin or refreshing the configuration. Video-status and resize events
 * run FitVideoSize, which keeps m_lastSize as the reference for later size checks.
 */
using Ixdalin.VideoSDK;
using Ixdalin.VideoSDK.AxCameoLib;
using Ixdalin.VideoSDK.CameoLib;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.Live;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout;

public partial class DynSnapshotViewControl : UserControl, IDynSnapshotViewControl, IPropertyPanel
{
    /// <summary>
    /// Handled in WndProc together with WM_CONFIGCHANGED; the WParam value, not the message number,
    /// decides whether a selection or a configuration change is reported.
    /// </summary>
    public const int WM_COPYDATA = 74;

    public const int WM_CONFIGCHANGED = 1092;

    private IDynControl m_parent;

    /// <summary>
    /// Defaults to 1. GetCamera and GetDevice overwrite it with the ID of the first selected
    /// camera, or with 1 when none is selected.
    /// </summary>
    internal int m_videoInput = 1;

    /// <summary>
    /// H264 makes InitLiveVideoControl create a LiveVideo, any other value a SnapshotView; JPEG
    /// also makes Connect and OnVideoStatusChanged use snapshot URLs.
    /// </summary>
    private MonitorEncoder m_monitorEncoder;

    private int m_maxwidth;

    private int m_maxheight;

    /// <summary>
    /// Sentinel for m_maxheight: while it holds -1000, MaxHeight is derived from the active tab
    /// page instead of being returned as stored.
    /// </summary>
    internal const int PageMaxHeight = -1000;

    /// <summary>
    /// Subtracted from the active tab page height when MaxHeight is derived from the page.
    /// </summary>
    private int m_heightOffset = WinUtil.REM(10.0);

    private bool m_videoButtonsEnabled = true;

    private Url m_url;

    private SnapshotView m_snapshotView;

    private ILiveVideo m_liveVideo;

    private VideoButtons m_videoButtons;

    /// <summary>
    /// Set from the high 16 bits of a selection message; while true, double-clicks do not open or
    /// drive the dialog.
    /// </summary>
    private bool m_graphicObjectSelected;

    private LiveVideoConfig m_config;

    private SingleVideoDialog m_dialog;

    private bool m_ptz;

    private bool m_recording;

    private bool m_export;

    private bool m_delete;

    private bool m_openFile;

    private bool m_timeline;

    private bool m_streamSelector;

    /// <summary>
    /// -1 means no fixed stream, which also makes StreamSelector report true.
    /// </summary>
    private int m_stream = -1;

    /// <summary>
    /// Every VCA state seen is appended here; only the last entry is read, through ConnectionState.
    /// </summary>
    internal List<VcaConfigStates> States = new List<VcaConfigStates>();

    /// <summary>
    /// Reference size compared by OnVideoStatusChanged, FitVideoSize and OnResize; clearing it to
    /// Size.Empty forces the next comparison to count as a change.
    /// </summary>
    private Size m_lastSize = Size.Empty;

    private bool m_enableDoubleClick = true;

    private bool m_buttons = true;

    private bool m_autoconnect = true;

    private Container components;

    /// <summary>
    /// Button height last included in this control's height, so OnButtonsSizeChanged can add only
    /// the difference.
    /// </summary>
    private int lastButtonHeight;

    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd, int message, bool wParam, int lParam);

    public event ConfigChanged configurationChanged;

    public event SelectionChanged selectionChanged;

    /// <summary>
    /// WParam 1 is a selection report: the low 16 bits of LParam and the bits above them go to
    /// selectionChanged, e.g. LParam 0x00030002 gives (2, 3) and marks a graphic object selected.
    /// Any other WParam raises configurationChanged(true), but only with a VCA helper that is not
    /// downloading and a parent not in Freeze. base.WndProc runs for every message, so default
    /// handling is kept.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_COPYDATA || m.Msg == WM_CONFIGCHANGED)
        {
            if ((int)m.WParam == 1)
            {
                if (this.selectionChanged != null)
                {
                    int lParam = (int)m.LParam;
                    this.selectionChanged(lParam & 0xFFFF, lParam >> 16);
                }
                m_graphicObjectSelected = (int)m.LParam >> 16 != 0;
            }
            else if (Vca != null && Vca.ConnectionState != VcaConfigStates.Downloading && this.configurationChanged != null && ParentDynControl.State != ControlState.Freeze)
            {
                this.configurationChanged(setValueChanged: true);
            }
        }
        base.WndProc(ref m);
    }

    /// <summary>
    /// Setting the parent builds the video view at once; if the parent chain exposes no resource
    /// view, GetDevice yields null and nothing is built.
    /// </summary>
    public IDynControl ParentDynControl
    {
        get
        {
            return m_parent;
        }
        set
        {
            m_parent = value;
            InitLiveVideoControl();
        }
    }

    /// <summary>
    /// Turning this off removes the button strip and drops it; a later InitLiveVideoControl with
    /// the flag on creates a new strip.
    /// </summary>
    public bool VideoButtonsEnabled
    {
        get
        {
            return m_videoButtonsEnabled;
        }
        set
        {
            m_videoButtonsEnabled = value;
            if (m_videoButtons != null && !value)
            {
                Controls.Remove(m_videoButtons);
                m_videoButtons = null;
            }
        }
    }

    /// <summary>
    /// Setters of this and the other button flags store the value and forward it only when a button
    /// strip exists; InitLiveVideoControl pushes all stored flags to a new strip through SetModes.
    /// </summary>
    public bool TimeLine
    {
        get
        {
            return m_timeline;
        }
        set
        {
            m_timeline = value;
            if (m_videoButtons != null)
            {
                m_videoButtons.TimeLine = value;
            }
        }
    }

    /// <summary>
    /// True when explicitly enabled or when no stream is fixed; e.g. disabled with Stream 2 gives
    /// false, disabled with Stream -1 gives true.
    /// </summary>
    public bool StreamSelector
    {
        get
        {
            if (!m_streamSelector)
            {
                return m_stream == -1;
            }
            return true;
        }
        set
        {
            m_streamSelector = value;
            if (m_videoButtons != null)
            {
                m_videoButtons.StreamSelector = value;
            }
        }
    }

    /// <summary>
    /// Null unless the time line is on and a button strip exists.
    /// </summary>
    public TimeLineControl TimeLineControl
    {
        get
        {
            if (TimeLine && m_videoButtons != null)
            {
                return m_videoButtons.TimeLineControl;
            }
            return null;
        }
    }

    /// <summary>
    /// Besides the button strip, a LiveVideo view gets SetPtz; a SnapshotView is not told.
    /// </summary>
    public bool PtzButton
    {
        get
        {
            return m_ptz;
        }
        set
        {
            m_ptz = value;
            if (m_videoButtons != null)
            {
                m_videoButtons.PtzButton = value;
            }
            if (m_liveVideo is LiveVideo)
            {
                (m_liveVideo as LiveVideo).SetPtz(value);
            }
        }
    }

    public bool Recording
    {
        get
        {
            return m_recording;
        }
        set
        {
            m_recording = value;
            if (m_videoButtons != null)
            {
                m_videoButtons.Recording = value;
            }
        }
    }

    public bool Delete
    {
        get
        {
            return m_delete;
        }
        set
        {
            m_delete = value;
            if (m_videoButtons != null)
            {
                m_videoButtons.Delete = value;
            }
        }
    }

    public bool Export
    {
        get
        {
            return m_export;
        }
        set
        {
            m_export = value;
            if (m_videoButtons != null)
            {
                m_videoButtons.Export = value;
            }
        }
    }

    public bool OpenFile
    {
        get
        {
            return m_openFile;
        }
        set
        {
            m_openFile = value;
            if (m_videoButtons != null)
            {
                m_videoButtons.OpenFile = value;
            }
        }
    }

    public int HeightOffset
    {
        get
        {
            return m_heightOffset;
        }
        set
        {
            m_heightOffset = value;
        }
    }

    public int MaxWidth
    {
        set
        {
            m_maxwidth = value;
        }
    }

    /// <summary>
    /// With the -1000 sentinel, returns the active tab page height minus m_heightOffset, e.g. a
    /// 600-pixel page with offset 40 gives 560, or 0 when no page is active; any other stored value
    /// is returned unchanged.
    /// </summary>
    public int MaxHeight
    {
        get
        {
            if (m_maxheight == -1000)
            {
                if (FormsDynTabPage.ActivePage != null && FormsDynTabPage.ActivePage.TabPage != null)
                {
                    return FormsDynTabPage.ActivePage.TabPage.Height - m_heightOffset;
                }
                return 0;
            }
            return m_maxheight;
        }
        set
        {
            m_maxheight = value;
        }
    }

    public bool DoubleClickEnable
    {
        get
        {
            return m_enableDoubleClick;
        }
        set
        {
            m_enableDoubleClick = value;
        }
    }

    public bool Autoconnect
    {
        get
        {
            return m_autoconnect;
        }
        set
        {
            m_autoconnect = value;
        }
    }

    /// <summary>
    /// The setter reapplies every button mode because StreamSelector depends on m_stream.
    /// </summary>
    public int Stream
    {
        get
        {
            return m_stream;
        }
        set
        {
            m_stream = value;
            m_videoButtons?.SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
        }
    }

    /// <summary>
    /// The last recorded VCA state, or -1 cast to the enum when nothing is recorded; that value
    /// matches no case in SetValue's switch.
    /// </summary>
    private VcaConfigStates ConnectionState
    {
        get
        {
            if (States.Count != 0)
            {
                return States.Last();
            }
            return (VcaConfigStates)(-1);
        }
    }

    /// <summary>
    /// Unless the last recorded state is Connected, returns the byte configuration of the last
    /// SetValue, which is null after Reset. When connected, returns the live buffer from the VCA
    /// helper, or null if any part of that chain is missing. The lock on this is shared with the
    /// setter and OnConnectionStateChanged.
    /// </summary>
    public byte[] VCAConfig
    {
        get
        {
            lock (this)
            {
                if (ConnectionState != VcaConfigStates.Connected)
                {
                    return m_config?.ByteConfig;
                }
                if (Vca == null)
                {
                    return null;
                }
                if (Vca.Config == null || Vca.Config.Configuration == null)
                {
                    return null;
                }
                return Vca.Config.Configuration.Buffer;
            }
        }
        set
        {
            lock (this)
            {
                // A fresh buffer wrapper is built on every set. When there is no live video, Vca
                // is null and nothing is applied.
                VcaConfigData configuration = new VcaConfigData();
                configuration.Buffer = value;
                if (Vca != null)
                {
                    Vca.Config.Configuration = configuration;
                }
            }
        }
    }

    /// <summary>
    /// Used by Connect for non-JPEG encoders in place of the stream number.
    /// </summary>
    public Url Url
    {
        get
        {
            return m_url;
        }
        set
        {
            m_url = value;
        }
    }

    public ILiveVideo LiveVideo => m_liveVideo;

    public ConfigHelper Vca
    {
        get
        {
            if (m_liveVideo != null)
            {
                return m_liveVideo.Vca;
            }
            // Vca returns null when no live video exists, so the null checks on Vca elsewhere skip
            // their work in that case.
            return null;
        }
    }

    /// <summary>
    /// Does nothing without a VCA helper or with a null value. Otherwise stores the config, pushes
    /// its VCA settings and, while the view control is alive, its overlay and context-menu
    /// settings. It then decides what to do from the connection state: connect when not connected,
    /// reload the plugin when the plugin ID could not simply be switched, or refresh the
    /// configuration when the plugin stayed the same. VCA display modes are applied at the end in
    /// every case.
    /// </summary>
    public void SetValue(string id, object val, ValueOptions vo = null)
    {
        if (Vca == null)
        {
            return;
        }
        LiveVideoConfig config = val as LiveVideoConfig;
        ILiveVideo liveVideo = m_liveVideo;
        if (val == null)
        {
            return;
        }
        m_config = config;
        Vca.SupportVcaConfig = config.SupportVcaConfig;
        Vca.ViprocId = 0u;
        Vca.VcaConfigDetectorMode = config.DetectorModes;
        if (liveVideo != null && liveVideo.Control != null && !liveVideo.Control.IsDisposed)
        {
            liveVideo.OverlayMode = config.OverlayMode;
            liveVideo.ContextMenuEnabled = config.ContextMenuEnabled;
            if (liveVideo is LiveVideo)
            {
                (liveVideo as LiveVideo).EnableInWinPTZ = true;
            }
        }
        // Removing before adding keeps exactly one subscription however often SetValue runs.
        Vca.vcaStateChanged -= OnConnectionStateChanged;
        Vca.vcaStateChanged += OnConnectionStateChanged;
        Vca.ExternalConfiguration = config.ByteConfig;
        // reloadPlugin first records a plugin change. It must be read before SetPluginID, which
        // updates Vca.PluginId.
        bool reloadPlugin = Vca.PluginId != config.PluginID;
        bool isConnected = Vca.IsConnected;
        // True only when SetPluginID reports success and the helper was already connected before
        // the call.
        bool pluginSet = Vca.SetPluginID(config.PluginID) && isConnected;
        bool refreshConfig = false;
        // When not connected, Connect is started and no refresh is chosen, but a reloadPlugin
        // computed above still takes effect below.
        if (!isConnected)
        {
            Connect();
        }
        else
        {
            // Connected: a changed plugin is reloaded only if SetPluginID did not take effect, an
            // unchanged one gets a refresh. E.g. plugin 5 to 7 with SetPluginID succeeding leaves
            // both flags false. The other listed states reload unless the plugin was set; the -1
            // state and unlisted states keep reloadPlugin as computed.
            switch (ConnectionState)
            {
                case VcaConfigStates.Connected:
                    if (reloadPlugin)
                    {
                        reloadPlugin = !pluginSet;
                    }
                    else
                    {
                        refreshConfig = true;
                    }
                    break;
                case VcaConfigStates.LoadingPlugin:
                case VcaConfigStates.PluginLoaded:
                case VcaConfigStates.Uploading:
                case VcaConfigStates.Downloading:
                case VcaConfigStates.Disconnecting:
                case VcaConfigStates.Error:
                    reloadPlugin = !pluginSet;
                    break;
            }
        }
        if (reloadPlugin)
        {
            Vca.ReloadPlugin(forceDownload: false);
        }
        else if (refreshConfig)
        {
            // With VCA configuration support, the configuration is downloaded unless the external
            // one is used; without it, only the display plugin is attached.
            if (Vca.SupportVcaConfig)
            {
                if (!Vca.UseExternalConfig())
                {
                    Vca.DownloadConfig();
                }
            }
            else
            {
                Vca.AttachDisplayPlugin();
            }
        }
        Vca.VcaDisplayModes = config.VcaDisplayModes;
    }

    /// <summary>
    /// Only while the view is hosted here and not moved into the dialog: this control takes the
    /// view's width and its height plus the button height, which is recorded for later button
    /// resizes.
    /// </summary>
    private void OnLiveVideoSizeChanged(object sender, EventArgs e)
    {
        if (m_liveVideo.Control.Parent == this)
        {
            base.Width = m_liveVideo.Control.Width;
            lastButtonHeight = m_videoButtons?.Height ?? 0;
            base.Height = m_liveVideo.Control.Height + lastButtonHeight;
        }
    }

    /// <summary>
    /// Adjusts by the difference only, e.g. buttons growing from 30 to 50 pixels add 20 to this
    /// control's height.
    /// </summary>
    private void OnButtonsSizeChanged(object sender, EventArgs e)
    {
        if (m_liveVideo.Control.Parent == this)
        {
            int buttonHeight = m_videoButtons?.Height ?? 0;
            Height += buttonHeight - lastButtonHeight;
            lastButtonHeight = buttonHeight;
        }
    }

    /// <summary>
    /// Each option is applied on its own; an option that throws is skipped and the rest are still
    /// applied. A null map or a missing VCA helper applies nothing.
    /// </summary>
    private void SetVideoOptions(Dictionary<string, string> options)
    {
        if (Vca == null)
        {
            return;
        }
        if (options != null)
        {
            foreach (KeyValuePair<string, string> option in options)
            {
                try
                {
                    Vca.Config.SetOption(option.Key, option.Value);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// The PTZ button is shown for PTZ cameras that are not encoders, or for any device with an
    /// ONVIF device class; without a device it is hidden.
    /// </summary>
    public void ConfigureVideoButtons()
    {
        IDevice device = GetDevice();
        bool ptzButton = false;
        if (device != null)
        {
            ptzButton = device.IsPTZCamera && device.Type != DeviceType.Encoder;
            if (device.OnvifDeviceClass != null)
            {
                ptzButton = true;
            }
        }
        PtzButton = ptzButton;
    }

    /// <summary>
    /// Picks the first selected camera, or in device mode the first entry of the first device's
    /// camera dictionary; an empty dictionary yields a default pair whose Value is null. Also
    /// updates m_videoInput as a side effect.
    /// </summary>
    public ISubDevice GetCamera()
    {
        IIoTarget targets = m_parent.Info.IDynParentControl.IResourceView.Targets;
        ISubDevice subDevice = null;
        if (targets.SelectionMode == TargetMode.VideoInputs)
        {
            subDevice = targets.Cameras.FirstOrDefault();
        }
        if (targets.SelectionMode == TargetMode.Devices)
        {
            subDevice = targets.Devices.FirstOrDefault()?.Camera.FirstOrDefault().Value;
        }
        m_videoInput = ((subDevice != null) ? subDevice.ID : 1);
        return subDevice;
    }

    /// <summary>
    /// Returns null when the parent chain lacks a resource view. Otherwise finds the selected
    /// device, directly or through the first selected camera, updates m_videoInput and returns what
    /// LiveVideoTools.LiveVideoDevice gives for that device.
    /// </summary>
    public IDevice GetDevice()
    {
        if (m_parent?.Info?.IDynParentControl?.IResourceView == null)
        {
            return null;
        }
        IIoTarget targets = m_parent.Info.IDynParentControl.IResourceView.Targets;
        IDevice device = null;
        ISubDevice subDevice = null;
        if (targets.SelectionMode == TargetMode.VideoInputs)
        {
            subDevice = targets.Cameras.FirstOrDefault();
            if (subDevice != null)
            {
                device = subDevice.Device;
            }
        }
        if (targets.SelectionMode == TargetMode.Devices)
        {
            device = targets.Devices.FirstOrDefault();
            if (device != null)
            {
                subDevice = device.Camera.FirstOrDefault().Value;
            }
        }
        m_videoInput = ((subDevice != null) ? subDevice.ID : 1);
        return LiveVideoTools.LiveVideoDevice(device);
    }

    /// <summary>
    /// After this, VCAConfig returns null while not connected and OnConnectionStateChanged skips
    /// applying options.
    /// </summary>
    public void Reset()
    {
        m_config = null;
        if (Vca != null)
        {
            Vca.ExternalConfiguration = null;
        }
    }

    /// <summary>
    /// Paired with RemoveVideoEvents, which must run before the view is cached or replaced so the
    /// handlers are not attached twice.
    /// </summary>
    private void AttachVideoEvents()
    {
        if (Vca != null)
        {
            Vca.vcaStateChanged += OnConnectionStateChangedLocal;
        }
        ILiveVideo liveVideo = m_liveVideo;
        if (liveVideo != null)
        {
            liveVideo.doubleClicked += OnDoubleClick;
            liveVideo.videoStatusChanged += OnVideoStatusChanged;
            liveVideo.Control.SizeChanged += OnLiveVideoSizeChanged;
            liveVideo.Control.MouseDoubleClick += MouseDoubleClickSnapshotView;
        }
    }

    private void RemoveVideoEvents()
    {
        if (Vca != null)
        {
            Vca.vcaStateChanged -= OnConnectionStateChangedLocal;
        }
        ILiveVideo liveVideo = m_liveVideo;
        if (liveVideo != null)
        {
            liveVideo.doubleClicked -= OnDoubleClick;
            liveVideo.videoStatusChanged -= OnVideoStatusChanged;
            liveVideo.Control.SizeChanged -= OnLiveVideoSizeChanged;
            liveVideo.Control.MouseDoubleClick -= MouseDoubleClickSnapshotView;
        }
    }

    /// <summary>
    /// Does nothing without a device. The profile and protocol selected in the buttons are read
    /// first because they take part in the cache lookup. A cached view already hosted here is only
    /// resized, and with no cache hit a view already hosted here is kept. Otherwise the controls
    /// are rebuilt: a new view is created when none exists or its control is disposed, and the view
    /// is docked, wired to events and placed above the buttons.
    /// </summary>
    private void InitLiveVideoControl(bool withContextMenu = true)
    {
        IDevice device = GetDevice();
        if (device == null)
        {
            return;
        }
        string profile = "";
        string protocol = "";
        if (m_videoButtons != null)
        {
            if (m_videoButtons.m_comboBoxProfile != null)
            {
                profile = m_videoButtons.m_comboBoxProfile.ValueString;
            }
            if (m_videoButtons.m_comboBoxProtocol != null)
            {
                protocol = m_videoButtons.m_comboBoxProtocol.ValueString;
            }
        }
        ILiveVideo liveVideo = LiveVideoCache.Instnace.Get(this, GetDevice(), m_videoInput, m_stream, profile, protocol);
        bool reusedFromCache = false;
        if (liveVideo != null)
        {
            // reusedFromCache marks a cache hit. A hit that is already parented here only needs
            // resizing.
            liveVideo.FreezeWithVCA = true;
            m_liveVideo = liveVideo;
            reusedFromCache = true;
            if (liveVideo.Control != null && liveVideo.Control.Parent == this)
            {
                FitVideoSize(liveVideo);
                return;
            }
        }
        if (liveVideo == null && m_liveVideo != null && m_liveVideo.Control.Parent == this)
        {
            return;
        }
        // Removes the button strip as well; it is added again below when buttons are enabled.
        Controls.Clear();
        if (m_liveVideo == null || m_liveVideo.Control.IsDisposed)
        {
            if (m_monitorEncoder == MonitorEncoder.H264)
            {
                m_liveVideo = new LiveVideo(m_parent.Info.Sync, m_parent.Info.IDynParentControl.IResourceView.Targets.FirstCamera(), m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig);
            }
            else
            {
                m_liveVideo = new SnapshotView(m_parent.Info.Sync, m_parent.Info.IDynParentControl.IResourceView.Targets.FirstCamera());
            }
            reusedFromCache = false;
        }
        else if (m_liveVideo.Vca != null)
        {
            // Records the reused view's current VCA state so ConnectionState reflects it before
            // any new state event arrives.
            States.Add(m_liveVideo.Vca.ConnectionState);
        }
        if (m_liveVideo is LiveVideo)
        {
            (m_liveVideo as LiveVideo).SetPtz(m_ptz);
        }
        m_liveVideo.Control.Dock = DockStyle.Top;
        m_liveVideo.ContextMenuEnabled = withContextMenu;
        AttachVideoEvents();
        try
        {
            Controls.Add(m_liveVideo.Control);
            if (m_videoButtonsEnabled)
            {
                if (m_videoButtons == null)
                {
                    m_videoButtons = new VideoButtons(m_liveVideo, GetCamera);
                    m_videoButtons.Dock = DockStyle.Bottom;
                    m_videoButtons.onAction += Buttons_onAction;
                    m_videoButtons.SizeChanged += OnButtonsSizeChanged;
                }
                Controls.Add(m_videoButtons);
                m_videoButtons.SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
                m_videoButtons.Stream = m_liveVideo.Stream;
            }
            FitVideoSize(m_liveVideo);
            // A cached view with a known resolution is fitted again with m_lastSize cleared, so
            // the comparison against the old reference cannot skip the repaint; the resulting size
            // becomes the new reference.
            if (reusedFromCache && !m_liveVideo.VideoResolution.IsEmpty)
            {
                m_lastSize = Size.Empty;
                FitVideoSize(m_liveVideo);
                m_lastSize = new Size(m_liveVideo.Control.Width, m_liveVideo.Control.Height);
            }
        }
        catch (Exception ex)
        {
            // A failure while adding or fitting is only logged, and whatever controls were already
            // added stay in place.
            CmLog.Log(LoggingCategory.Error, ex.Message);
        }
    }

    /// <summary>
    /// Ignored without a view. Maximize opens the dialog first when none is open; Play and Pause
    /// switch FreezeFrame; PTZ and audio actions apply only to a LiveVideo.
    /// </summary>
    private void Buttons_onAction(VideoButtons.Actions targetAction)
    {
        ILiveVideo liveVideo = m_liveVideo;
        if (liveVideo == null)
        {
            return;
        }
        switch (targetAction)
        {
            case VideoButtons.Actions.SwitchToFloating:
                ShowAsForm();
                break;
            case VideoButtons.Actions.SwitchToDocked:
                m_dialog?.Close();
                break;
            case VideoButtons.Actions.Maximize:
                if (m_dialog == null)
                {
                    ShowAsForm();
                }
                m_dialog?.SetSize(maximized: true);
                break;
            case VideoButtons.Actions.ShowPTZ:
                {
                    if (liveVideo is LiveVideo)
                    {
                        (liveVideo as LiveVideo)?.ShowCameraControlDialog();
                    }
                    break;
                }
            case VideoButtons.Actions.SetStandardSize:
                m_dialog?.SetSize(maximized: false);
                break;
            case VideoButtons.Actions.Play:
                liveVideo.FreezeFrame = false;
                break;
            case VideoButtons.Actions.Pause:
                liveVideo.FreezeFrame = true;
                break;
            case VideoButtons.Actions.AudioSwitchOn:
                if (liveVideo is LiveVideo)
                {
                    (liveVideo as LiveVideo).DecodeAudio = true;
                }
                break;
            case VideoButtons.Actions.AudioSwitchOff:
                if (liveVideo is LiveVideo)
                {
                    (liveVideo as LiveVideo).DecodeAudio = false;
                }
                break;
        }
    }

    /// <summary>
    /// Without the media feature the encoder is forced to JPEG, so a SnapshotView is used. An
    /// existing view is removed, disconnected and disposed, so InitLiveVideoControl builds a new
    /// one unless the cache supplies one.
    /// </summary>
    public void Initialize(MonitorEncoder encoder, IDynControl parent, bool withContextMenu = true)
    {
        m_parent = parent;
        ILiveVideo liveVideo = m_liveVideo;
        if (!Settings.Settings.MediaFeatureInstaled())
        {
            encoder = MonitorEncoder.JPEG;
        }
        m_monitorEncoder = encoder;
        if (liveVideo != null)
        {
            Controls.Remove(liveVideo.Control);
            liveVideo.Disconnect();
            liveVideo.Control.Dispose();
        }
        InitLiveVideoControl(withContextMenu);
    }

    /// <summary>
    /// The second assignment replaces the colour-scheme value, so the control ends up RosyBrown.
    /// </summary>
    public DynSnapshotViewControl()
    {
        InitializeComponent();
        base.BackColor = ColorScheme.GroupBoxBackColor;
        BackColor = Color.RosyBrown;
    }

    /// <summary>
    /// Closes any open dialog, detaches from the view and tells the cache that this owner is gone,
    /// even when disposing is false.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        if (m_dialog != null)
        {
            m_dialog.Close();
            m_dialog = null;
        }
        RemoveVideoEvents();
        LiveVideoCache.Instnace.OnOwnerDisposed(this, m_liveVideo);
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        base.BackColor = Color.LightGray;
        base.Name = "DynSnapshotViewControl";
        base.Size = new Size(384, 288);
        ResumeLayout(false);
    }

    /// <summary>
    /// on=true: if the view is hosted here, its events are detached, it is cached under this owner
    /// and input, and a LiveVideo closes its PTZ dialog. on=false: the view is rebuilt, usually
    /// from the cache, unfrozen and refitted when its resolution is known, and the buttons are
    /// rebound to it with playback marked active.
    /// </summary>
    public void Freeze(bool on)
    {
        if (on)
        {
            ILiveVideo liveVideo = m_liveVideo;
            if (liveVideo != null && liveVideo.Control.Parent == this)
            {
                RemoveVideoEvents();
                LiveVideoCache.Instnace.Cache(this, m_liveVideo, m_videoInput);
                if (m_liveVideo is LiveVideo)
                {
                    (m_liveVideo as LiveVideo).CloseCameraControlDialog();
                }
            }
            return;
        }
        InitLiveVideoControl();
        if (m_liveVideo != null)
        {
            m_liveVideo.FreezeFrame = false;
            if (!m_liveVideo.VideoResolution.IsEmpty)
            {
                m_lastSize = Size.Empty;
                FitVideoSize(m_liveVideo);
            }
        }
        m_videoButtons?.SetVideoControl(m_liveVideo);
        m_videoButtons?.Freeze(freeze: false);
        m_videoButtons?.SetPlaybackActive(active: true);
    }

    /// <summary>
    /// Errors while detaching or disconnecting are swallowed so the button cleanup still runs.
    /// </summary>
    public void Cleanup()
    {
        m_snapshotView?.Cleanup();
        try
        {
            RemoveVideoEvents();
            m_liveVideo?.Disconnect();
        }
        catch
        {
        }
        m_videoButtons?.Cleanup();
    }

    private void MouseDoubleClickSnapshotView(object sender, MouseEventArgs e)
    {
        OnDoubleClick();
    }

    /// <summary>
    /// Ignored when double-click is disabled, a graphic object is selected, or the frame is frozen.
    /// With the dialog open, a JPEG view first reconnects to the snapshot URL for the current
    /// input, then the dialog handles the click; with no dialog, one is opened.
    /// </summary>
    private void OnDoubleClick()
    {
        if (!m_enableDoubleClick || m_graphicObjectSelected || (m_liveVideo != null && m_liveVideo.FreezeFrame))
        {
            return;
        }
        if (m_dialog != null)
        {
            if (m_monitorEncoder == MonitorEncoder.JPEG)
            {
                IDevice device = GetDevice();
                m_liveVideo.Connect(device.Camera[m_videoInput], new Url(device.GetSnapshotURL(m_videoInput, "", true)), null);
            }
            m_dialog.OnDoubleClick();
        }
        else
        {
            ShowAsForm();
        }
    }

    /// <summary>
    /// Only opens the dialog while the view is hosted here; the dialog takes the view, and the
    /// button strip is handed to it as player navigation.
    /// </summary>
    private void ShowAsForm()
    {
        Control control = m_liveVideo.Control;
        if (control != null && control.Parent == this)
        {
            m_dialog = new SingleVideoDialog(defaultLocation: true, m_liveVideo);
            m_dialog.FormClosed += DialogClosed;
            m_dialog.fullScreenModeChanged += SetButtonSatusFromDialog;
            if (m_videoButtons != null)
            {
                m_dialog.ShowPlayerNavigation(m_videoButtons);
            }
            m_dialog.Show();
        }
    }

    /// <summary>
    /// Full screen means a borderless dialog; the second argument is true while the view control
    /// sits outside this control.
    /// </summary>
    private void SetButtonSatusFromDialog()
    {
        if (m_liveVideo == null)
        {
            return;
        }
        bool fullScreen = m_dialog != null && m_dialog.FormBorderStyle == FormBorderStyle.None;
        bool docked = m_liveVideo.Control.Parent != this;
        m_videoButtons?.SetVideoState(fullScreen, docked);
    }

    /// <summary>
    /// Unhooks the dialog, then docks the button strip at the bottom of this control again before
    /// the button state is refreshed.
    /// </summary>
    private void DialogClosed(object sender, FormClosedEventArgs e)
    {
        if (m_dialog != null)
        {
            m_dialog.FormClosed -= DialogClosed;
            m_dialog.fullScreenModeChanged -= SetButtonSatusFromDialog;
            m_dialog = null;
            if (m_videoButtons != null)
            {
                m_videoButtons.Dock = DockStyle.Bottom;
                Controls.Add(m_videoButtons);
            }
        }
        SetButtonSatusFromDialog();
    }

    /// <summary>
    /// Size letter by width: up to 256 gives "S", above 700 gives "XL", anything else "M", e.g.
    /// width 800 gives "XL". A "jpegSize" attribute overrides it. The "vcd" flag defaults to true,
    /// but a present value that bool.TryParse cannot read leaves it false.
    /// </summary>
    private string GetSnapshotURL()
    {
        string jpegSize = "M";
        if (base.Width <= 256)
        {
            jpegSize = "S";
        }
        if (base.Width > 700)
        {
            jpegSize = "XL";
        }
        bool result = true;
        string value;
        if (m_parent.Info.ConfigXmlNode.Attributes.TryGetValue("vcd", out value))
        {
            bool.TryParse(value, out result);
        }
        if (m_parent.Info.ConfigXmlNode.Attributes.TryGetValue("jpegSize", out var value2))
        {
            jpegSize = value2;
        }
        return GetDevice()?.GetSnapshotURL(m_videoInput, jpegSize, result);
    }

    public void Connect()
    {
        // JPEG takes the size-dependent snapshot URL, a given Url is used as set, otherwise the
        // camera's stream is connected.
        if (m_liveVideo == null || GetDevice() == null)
        {
            return;
        }
        // GetCamera also refreshes m_videoInput, which GetSnapshotURL uses below.
        ISubDevice camera = GetCamera();
        if (camera == null)
        {
            return;
        }
        if (m_monitorEncoder == MonitorEncoder.JPEG)
        {
            m_liveVideo.Connect(camera, new Url(GetSnapshotURL()), null);
        }
        else if (m_url != null)
        {
            m_liveVideo.Connect(camera, m_url, null);
        }
        else
        {
            m_liveVideo.Connect(camera, m_stream);
        }
    }

    public void Disconnect()
    {
        // The dialog is closed before the view is disconnected.
        m_dialog?.Close();
        if (m_liveVideo != null)
        {
            m_liveVideo.Disconnect();
        }
    }

    protected override void OnResize(EventArgs e)
    {
        // A width above 10000 is reverted to the last recorded size before base handling runs.
        if (base.Size.Width > 10000)
        {
            base.Size = m_lastSize;
        }
        base.OnResize(e);
        if (m_liveVideo != null && m_liveVideo.Control.Parent == this)
        {
            FitVideoSize(m_liveVideo);
        }
        // The reference size is updated here only when the width changed.
        if (m_lastSize.Width != base.Size.Width)
        {
            m_lastSize = base.Size;
        }
        if (m_videoButtons != null && m_liveVideo != null && m_liveVideo.Control != null)
        {
            // Keeps the buttons directly below the view and drawn on top of it.
            m_videoButtons.Top = m_liveVideo.Control.Bottom;
        }
        m_videoButtons?.BringToFront();
        m_videoButtons?.Invalidate();
    }

    /// <summary>
    /// Appends every state, so ConnectionState always reports the latest one.
    /// </summary>
    private void OnConnectionStateChangedLocal(VcaConfigStates state)
    {
        States.Add(state);
    }

    /// <summary>
    /// On Connected, and only with a parent not in Freeze and a stored config, applies the config's
    /// options, notifies the parent and reapplies display modes under the same lock as VCAConfig.
    /// An Error state adds a "Cannot connect" message to the parent.
    /// </summary>
    private void OnConnectionStateChanged(VcaConfigStates state)
    {
        if (state == VcaConfigStates.Connected)
        {
            lock (this)
            {
                if (m_parent == null || m_parent.State == ControlState.Freeze || m_config == null)
                {
                    return;
                }
                SetVideoOptions(m_config.Options);
                m_parent.SendEventValueReceived();
                if (Vca != null)
                {
                    Vca.VcaDisplayModes = m_config.VcaDisplayModes;
                }
            }
        }
        else if (state == VcaConfigStates.Error)
        {
            m_parent.AddErrorMessage("Cannot connect");
        }
    }

    /// <summary>
    /// Ignored until the resolution is known. Unless the stream stopped with no dialog open, a
    /// video whose aspect ratio rounded to two places matches the last size is left alone, e.g.
    /// 1920x1080 against 640x360, both 1.78.
    /// </summary>
    private void OnVideoStatusChanged(ILiveVideo source, _ICameoEvents_VideoStatusEvent e)
    {
        if (source.VideoResolution.IsEmpty)
        {
            return;
        }
        if (m_dialog != null || e.status != VideoStatusEnum.VideoStreamStopped)
        {
            double videoAspectRatio = (double)source.VideoResolution.Width / (double)source.VideoResolution.Height;
            if (!m_lastSize.IsEmpty)
            {
                // A view taller than 90 percent of the tab page clears m_lastSize; the ratio below
                // then becomes 0/0, which is NaN and never equal, so the view is refitted.
                if (m_parent != null && source.Control != null && m_parent.Info.IDynParentControl is FormsDynTabPage && source.Control.Height > (int)((float)(m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Height * 0.9))
                {
                    m_lastSize = Size.Empty;
                }
                double lastAspectRatio = (double)m_lastSize.Width / (double)m_lastSize.Height;
                if (Math.Round(videoAspectRatio, 2) == Math.Round(lastAspectRatio, 2))
                {
                    return;
                }
            }
        }
        // Refits unless this is the first picture and the size already matches. For JPEG, a width
        // change can change the snapshot size letter, and then the view reconnects to the new URL.
        if (e.status != VideoStatusEnum.DisplayingFirstPicture || m_lastSize.IsEmpty || m_lastSize.Width != source.Control.Width || m_lastSize.Height != source.Control.Height)
        {
            FitVideoSize(source);
            if (m_monitorEncoder == MonitorEncoder.JPEG)
            {
                Url url = new Url(GetSnapshotURL());
                IDevice device = GetDevice();
                if (!m_liveVideo.Url.Equals(url) && device != null && device.Camera.TryGetValue(m_videoInput, out var value))
                {
                    m_liveVideo.Connect(value, url, null);
                }
            }
        }
        // The new reference size is stored, and the buttons show playback active unless the frame
        // is frozen.
        m_lastSize = source.Control.Size;
        m_videoButtons?.SetPlaybackActive(!m_liveVideo.FreezeFrame);
    }

    /// <summary>
    /// Available width starts from the parent's width, or m_maxwidth without a parent; 65535 is
    /// replaced by the tab page width. Inside a TableLayoutPanel it becomes the sum of the spanned
    /// column widths, and the result is capped to the tab page width and reduced by padding and
    /// margin. E.g. columns of 300 and 200 with 10 of padding and margin give 490. The repaint is
    /// forced only when the fitted size differs from the reference.
    /// </summary>
    private void FitVideoSize(ILiveVideo video)
    {
        int availableWidth = ((base.Parent != null) ? base.Parent.Width : m_maxwidth);
        if (availableWidth == 65535 && m_parent != null)
        {
            availableWidth = (m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Width;
        }
        if (base.Parent != null)
        {
            if (base.Parent is TableLayoutPanel)
            {
                TableLayoutPanel tableLayoutPanel = base.Parent as TableLayoutPanel;
                try
                {
                    TableLayoutPanelCellPosition cellPosition = tableLayoutPanel.GetCellPosition(this);
                    int columnSpan = tableLayoutPanel.GetColumnSpan(this);
                    int spannedWidth = 0;
                    for (int i = cellPosition.Column; i < cellPosition.Column + columnSpan; i++)
                    {
                        if (i >= 0)
                        {
                            spannedWidth += tableLayoutPanel.GetColumnWidths()[i];
                        }
                    }
                    availableWidth = spannedWidth;
                }
                catch
                {
                }
            }
            if (m_parent != null && availableWidth > (m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Width)
            {
                availableWidth = (m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Width;
            }
            availableWidth -= base.Padding.Left + base.Padding.Right + base.Margin.Left + base.Margin.Right;
        }
        LiveVideoTools.FitSize(video, availableWidth, MaxHeight, m_maxwidth);
        if (m_lastSize.Width != video.Control.Width || m_lastSize.Height != video.Control.Height)
        {
            Invalidate();
            Refresh();
        }
        m_lastSize = new Size(video.Control.Width, video.Control.Height);
    }

    /// <summary>
    /// Display-only settings: VCA configuration off, VCA-only detector modes, no VCA display,
    /// context menu on, no byte configuration and plugin 0.
    /// </summary>
    private static LiveVideoConfig DisplayConfig = new LiveVideoConfig
    {
        SupportVcaConfig = false,
        OverlayMode = (OverlayModeEnum)65535,
        DetectorModes = Ixdalin.VideoSDK.Live.VcaConfig.DetectorModes.VcaOnly,
        VcaDisplayModes = VcaDisplayModes.NoDisplay,
        ContextMenuEnabled = true,
        ByteConfig = null,
        PluginID = 0u
    };

    /// <summary>
    /// Explicit interface member forwarding to the control's own Hide.
    /// </summary>
    void IDynSnapshotViewControl.Hide()
    {
        Hide();
    }

    /// <summary>
    /// Connects only when the preceding step reports success; ReconnectIfSuccessful below does the
    /// same.
    /// </summary>
    private void ConnectIfSuccessful(bool successfull)
    {
        if (successfull)
        {
            Connect();
        }
    }

    private void ReconnectIfSuccessful(bool successfull)
    {
        if (successfull)
        {
            Connect();
        }
    }
}
