/*
 * Wraps a VCA configuration plugin for one camera's live view: it chooses which plugin to attach,
 * loads or downloads its configuration, shows it, and writes it back to the device. Parent connect
 * and disconnect calls bind and release the plugin object, and every state change goes through
 * OnVcaStateChanged, which raises vcaStateChanged and starts the next step. ReloadPlugin chooses a
 * branch by support flag and detector mode, AttachPlugin waits for the Attached state, and
 * TrySetConfig or the download callback then fills the plugin with external or downloaded data.
 * Calls that come from other threads are sent to the UI thread through the ISynchronizeInvoke
 * object.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using System.Security.AccessControl;

using Ixdalin.VideoSDK;
using Ixdalin.VideoSDK.Live;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public partial class ConfigHelper
    {
        /// <summary>
        /// Pairs a processor ID with a plugin ID, so the IDs that are wanted and the IDs that are
        /// attached can be compared as one unit.
        /// </summary>
        private struct ConfigIDs
        {
            public uint PluginId;
            public uint ViprocId;
        }

        /// <summary>
        /// States in which a change of plugin ID causes an immediate reload in SetPluginID; in any
        /// other state the new ID is only stored.
        /// </summary>
        private static VcaConfigStates[] ReloadNeeded = 
        {
           VcaConfigStates.VcaNotConfigured, VcaConfigStates.VcaNotAttached 
        };

        public event Action<VcaConfigStates> vcaStateChanged;
        private bool m_useSnapshot = false;
        private bool m_supportVcaConfig = false;
        /// <summary>
        /// IDs asked for through the PluginId and ViprocId properties.
        /// </summary>
        private ConfigIDs m_desired;
        /// <summary>
        /// IDs recorded only after a plugin reports Attached; AttachPlugin compares them with its
        /// arguments to skip attaching again.
        /// </summary>
        private ConfigIDs m_attached;
        private VcaDisplayModes m_displayMode = VcaDisplayModes.None;
        /// <summary>
        /// Last state accepted by OnVcaStateChanged; duplicate notifications are filtered against
        /// it.
        /// </summary>
        private VcaConfigStates m_state = VcaConfigStates.Uninitialized; // set by event handler
        /// <summary>
        /// When not null, this buffer takes precedence over downloaded data in OnDownload,
        /// UseExternalConfig and TrySetConfig.
        /// </summary>
        internal byte[] ExternalConfig;
        internal bool LoadingConfig;
        internal VcaConfig Config; // VCA config plugin, set by event handler
        private VCAConfigDownloader Downloader;
        private Camera m_camera;
        private ISynchronizeInvoke m_sync;

        public VcaConfig.DetectorModes VcaConfigDetectorMode { get { return m_detectorMode; } set { m_detectorMode = value; } }
        /// <summary>
        /// The setter goes through SetPluginID, so setting the property can reload the plugin.
        /// </summary>
        public uint PluginId { get { return m_desired.PluginId; } set { SetPluginID(value); } }
        public bool UseSnapshot { get { return m_useSnapshot; } set { m_useSnapshot = value; } }

        public VcaDisplayModes VcaDisplayModes
        {
            get
            {
                return m_displayMode;
            }
            set
            {
                m_displayMode = value;
                // The field is stored before the plugin is updated, so a later Display state can
                // apply the mode again even if the plugin was not ready.
                SetDisplayMode(value);
            }
        }

        private void SetDisplayMode(VcaDisplayModes mode)
        {
            // Runs again on the sync object's thread when called from elsewhere; this is queued
            // with BeginInvoke, so the caller does not wait for it.
            if (m_sync != null && m_sync.InvokeRequired)
            {
                m_sync.BeginInvoke(new Action(() => { SetDisplayMode(mode); }), null);
                return;
            }
            Log("LiveVideo: set display mode 0x" + mode.ToString("x") + ' ' + mode.ToString());
            try
            {
                if ((Config != null))
                {
                    // A mode with the Disabled flag set is applied only while in the Display
                    // state; any other mode is applied whenever a plugin exists.
                    if (((mode & VcaDisplayModes.Disabled) == 0) || (m_state == VcaConfigStates.Display))
                    {
                        Config.DisplayMode = mode;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log("LiveVideo: set display mode exception: " + ex.Message);
            }
            
        }


        public bool SupportVcaConfig
        {
            get
            {
                return m_supportVcaConfig;
            }
            set
            {
                m_supportVcaConfig = value;
            }
        }

        public uint ViprocId { get { return m_desired.ViprocId; } set { m_desired.ViprocId = value; } }

        public byte[] ExternalConfiguration
        {
            get { return ExternalConfig; }
            set 
            {
                ExternalConfig = value;
                // Building and printing the configuration happens only when the VCA logging
                // category is active, so nothing is parsed when logging is off.
                if ((value != null) && Britetec.VidosLite.ConfigManager.Logging.CmLog.Active.HasFlag(Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.VCA))
                {
                    VcaConfiguration vcd = new VcaConfiguration(ExternalConfig);
                    Log("SetConfig: " + vcd.Print(40));
                }
            }
        }

        public VcaConfigStates ConnectionState
        {
            get
            {
                // Reading this property changes state: without a plugin object the stored state is
                // reset to Uninitialized.
                if (Config == null)
                    m_state = VcaConfigStates.Uninitialized;
                return m_state;
            }
        }

        public bool IsConnected
        {
            get
            {
                bool connected = false;
                // Only Attached and Display count as connected; every other state gives false.
                switch (ConnectionState)
                {
                    case VcaConfigStates.Attached:
                    case VcaConfigStates.Display:
                        connected = true;
                        break;
                }
                return connected;
            }
        }

        private IntPtr m_propertyPanel = IntPtr.Zero;
        public event Action removePropertyPanel;
        public IntPtr PropertyPanel
        {
            get
            {
                return m_propertyPanel;
            }
            set
            {
                // The previous handle is kept so that the removal event fires only on a change
                // from a real panel to IntPtr.Zero.
                IntPtr old = m_propertyPanel;
                m_propertyPanel = value;
                try
                {
                    if (Config != null)
                    {
                        Log("LiveVideo.SetOption propertyPanel " + value.ToString("x"));
                        // The handle is passed to the plugin as its decimal string form.
                        Config.SetOption(PropertyPanelOption, value.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log("LiveVideo set propertyPanel failed: " + ex.Message);
                }
                // Clearing an already empty panel raises no event, and the event fires even if
                // passing the handle to the plugin failed.
                if (value == IntPtr.Zero && old != IntPtr.Zero)
                {
                    if (removePropertyPanel != null)
                    removePropertyPanel();
                    Log("LiveVideo remove property panel: " + old.ToString("x"));
                }
            }
        }
        public const string PropertyPanelOption = "propertyPanel";

        public async Task<bool> SetSnapshot(ILiveVideo video, TimeLineControl timeLine = null, string vcdresolution = null)
        {
            // Without snapshot mode or a camera, no snapshot is requested.
            if (!UseSnapshot || m_camera == null)
            {
                return false;
            }

            try
            {
                var task = await SnapshotUtil.GetSnapshotAsync(m_camera, video);
                if (task.Success)
                {
                    Log("Get snapshot!");
                    // While an attached timeline is playing the image is not passed on, but the
                    // method still returns true because a snapshot was obtained.
                    if (timeLine == null || !timeLine.IsPlaying)
                    {
                        try
                        {
                            if (Config != null)
                            {
                                // The resolution option is set before the image path, so the
                                // plugin has it when the image arrives.
                                if (vcdresolution != null)
                                {
                                    Config.SetOption("vcdresolution", vcdresolution);
                                }
                                Config.SetOption("image", task.Path);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log($"SetSnapshot({task.Path}) Error: {ex.Message}");
                        }
                    }
                    return true;
                }

                Log("SetSnapshot: No snapshot available after 6s!");
                return false;
            }
            catch (Exception ex)
            {
                Log($"SetSnapshot: {ex.Message}");
                return false;
            }
        }

        public ConfigHelper(ISynchronizeInvoke sync, Camera camera)
        {
            m_sync = sync;
            // With a null camera, m_camera and Downloader stay null; later methods check for null
            // and skip the download, snapshot and upload steps.
            if (camera == null)
            {
                CmLog.Log(LoggingCategory.Error, "ConfigHelper constructor: camera object is null.");
                return;
            }

            m_camera = camera;
            Downloader = new VCAConfigDownloader(sync, camera);
        }

        internal void OnParentFreeze(bool freeze)
        {
            try
            {
                // Sends "True" or "False" from bool.ToString; any error from the plugin is
                // ignored.
                Config?.SetOption("pause", freeze.ToString());
            }
            catch (Exception)
            {
            }
        }

        internal void OnParentConnect(VcaConfig config)
        {
            // Connecting the same plugin again does nothing, so event handlers are not added
            // twice.
            if (config == Config)
                return;
            Config = config;
            SetConfigEventHandler();

            // When VCD rendering is enabled and configuration is not supported, overlays are
            // always shown; otherwise only the ApplyAlways mode is cleared, and any other chosen
            // mode is kept.
            if (Settings.Settings.RenderVCD && !SupportVcaConfig)
            {
                VcaDisplayModes = VcaDisplayModes.ApplyAlways;
            }
            else
            {
                if (VcaDisplayModes == VcaDisplayModes.ApplyAlways)
                    VcaDisplayModes = VcaDisplayModes.None;
            }
        }

        internal void OnParentDisconnect()
        {
            // Clearing the attached IDs makes the next AttachPlugin attach again instead of taking
            // the short path.
            m_attached = new ConfigIDs();
            // Assigning through the property, not the field, raises removePropertyPanel if a panel
            // was set.
            PropertyPanel = IntPtr.Zero;
            if (Config != null)
            {
                SetDisplayMode(VcaDisplayModes.None);
                Config.Uninitialize();
                // Forces the state back to Uninitialized, which also raises vcaStateChanged for
                // listeners.
                OnVcaStateChanged(Config, VcaConfigStates.Uninitialized);
            }
            if (Downloader != null)
            {
                Downloader.Cancel();
            }
            if (m_camera != null)
            {
                SnapshotUtil.DeleteSnapshot(m_camera);
            }
        }
        
        private VcaConfig.DetectorModes m_detectorMode = VcaConfig.DetectorModes.Alarm;

        /// <summary>
        /// A notification equal to the current state is dropped, and so is Attached while in
        /// Display; in Display the event is still raised again, so listeners refresh. Any other
        /// state is stored and raised first, then acted on: VcaNotAttached reloads, Display applies
        /// the display mode, and Attached loads the configuration when configuration is supported.
        /// </summary>
        private void OnVcaStateChanged(VcaConfig EventSource, VcaConfigStates state)
        {

            // ignore duplicate notifications and simulated events
            if (m_state == state || (m_state == VcaConfigStates.Display && state == VcaConfigStates.Attached))
            {
                if (m_state == VcaConfigStates.Display)
                {
                    vcaStateChanged?.Invoke(m_state);
                }
                return;
            }
            m_state = state;
            Log("LiveVideo.OnVcaStateChanged: " + m_state.ToString());
            vcaStateChanged?.Invoke(m_state);

            if (Config == null)
                return;

            switch (state)
            {
                case VcaConfigStates.VcaNotAttached:
                    ReloadPlugin(false);
                    break;

                case VcaConfigStates.Display:
                    SetDisplayMode(m_displayMode);
                    break;

                case VcaConfigStates.Attached:
                        // if VCA is running and we can configure -> try to change and display the configuration
                        if (m_supportVcaConfig)
                        {
                            TrySetConfig();
                        }
                    break;
            }
        }

        public uint GetViprocID()
        {
            try
            {
                // A missing configuration, a missing buffer, or an eight-byte buffer of only zeros
                // leaves the stored ViprocId unchanged.
                if ((Config == null) || ((Config.Configuration == null) || (Config.Configuration.Buffer == null)) || ((Config.Configuration.Buffer.Length == 8) && Config.Configuration.Buffer.All(c => c == 0)))
                {
                    return ViprocId;
                }
                // The plugin's configuration ID is used only while no processor ID has been
                // recorded by an attach; after that the attached ID wins.
                if ((m_attached.ViprocId == 0) && (Config.Configuration != null) && (Config.Configuration.ID != 0))
                {
                    ViprocId = Config.Configuration.ID;
                }
                else
                {
                    ViprocId = m_attached.ViprocId;
                }
            }
            catch (COMException ex)
            {
                CmLog.Log(LoggingCategory.VCA, ex.Message);
            }
            return ViprocId;
        }

        internal static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.LiveVideo, msg);
        }

        /// <summary>
        /// Returns true only when the ID changed and the current state is one of ReloadNeeded, so a
        /// reload was started.
        /// </summary>
        internal bool SetPluginID(uint pluginId)
        {
            Log($"SetPlugnID 0x{pluginId:X8}");
            bool PluginChanged = false;
            if (m_desired.PluginId != pluginId)
            {
                m_desired.PluginId = pluginId;
                if (ReloadNeeded.Contains(m_state))
                {
                    // Clearing the plugin ID also resets the detector mode to Alarm and drops the
                    // external configuration, so the reload starts from defaults.
                    if (pluginId == 0)
                    {
                        m_detectorMode = VcaConfig.DetectorModes.Alarm; // default;
                        ExternalConfiguration = null;
                    }

                    ReloadPlugin();
                    PluginChanged = true;
                }
            }
            return PluginChanged;
        }

        static readonly List<VcaConfigStates> allowedStates = new List<VcaConfigStates>() { VcaConfigStates.Uninitialized, VcaConfigStates.VcaNotAttached, VcaConfigStates.VcaNotConfigured };

        /// <summary>
        /// Clears the requested and attached IDs, the external configuration and the detector mode,
        /// but leaves m_state and the plugin object as they are.
        /// </summary>
        internal void Reset()
        {
            ExternalConfig = null;
            m_desired = new ConfigIDs();
            m_attached = new ConfigIDs();
            VcaConfigDetectorMode = VcaConfig.DetectorModes.Alarm;
        }
        
        /// <summary>
        /// Keeps a forced download requested before the plugin reached VcaNotAttached, so the next
        /// allowed ReloadPlugin performs it.
        /// </summary>
        bool m_forcedReloadPending = false;

        internal void DownloadConfig()
        {
            // Terminated means a download is already running, and Display means one finished, so
            // either state stops a second download.
            if (!SupportVcaConfig || m_state == VcaConfigStates.Terminated || m_state == VcaConfigStates.Display)
                return;

            // Moving to Terminated first makes repeated calls return early until OnDownload moves
            // the state on.
            OnVcaStateChanged(Config, VcaConfigStates.Terminated);
            if (Downloader != null)
            {
                Downloader.Download(OnDownload, this);
            }
        }

        void OnDownload(uint viproc, byte[] result)
        {
            // A null result means nothing was downloaded, so the view moves straight to Display
            // with whatever the plugin holds.
            if (result == null)
            {
                OnVcaStateChanged(Config, VcaConfigStates.Display);
                return;
            }

            // Runs only after the downloaded processor ID is attached, so the configuration is
            // written into the plugin that belongs to it.
            Action onArracched = () => {


                try
                {
                    if (Config != null)
                    {
                        if (ExternalConfig != null) // external config overrules downloaded config
                        {
                            // Switching to Terminated before the write lets the Display afterwards
                            // count as a new state; the later Display below is then a duplicate,
                            // which OnVcaStateChanged only raises again.
                            OnVcaStateChanged(Config, VcaConfigStates.Terminated);
                            Config.Configuration = new VcaConfigDataClass() { Buffer = ExternalConfig };
                            OnVcaStateChanged(Config, VcaConfigStates.Display);
                        }
                        else
                        {
                            Config.Configuration = new VcaConfigDataClass() { Buffer = result };
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.ReloadConfiguration() download failed: " + ex.Message);
                    return;
                }
                OnVcaStateChanged(Config, VcaConfigStates.Display);


            };

            // Attaches in Alarm mode whatever detector mode is set; the lambda above runs when the
            // Attached state arrives.
            AttachPlugin(viproc, PluginId, (uint)VcaConfig.DetectorModes.Alarm, onArracched, null);
        }
        public void ReloadPlugin(bool forceDownload = false)
        {
            // Any state with an enum value below VcaNotAttached is too early to attach; a forced
            // request is remembered, and repeated calls combine with OR.
            if (m_state < VcaConfigStates.VcaNotAttached)
            {
                m_forcedReloadPending |= forceDownload;
                return;
            }

            if (m_forcedReloadPending)
            {
                m_forcedReloadPending = false;
                forceDownload = true;
            }

            // A download is needed when it is forced or when neither a processor ID nor a plugin
            // ID is known.
            if (forceDownload || (GetViprocID() == 0 && PluginId == 0))
            {
                Action<uint, byte[]> onDownload = (viproc, result) =>
                {
                    // A control whose handle has not been created cannot take BeginInvoke, so the
                    // result is dropped.
                    var control = m_sync as Control;
                    if (control != null && !control.IsHandleCreated)
                        return;
                    m_sync.BeginInvoke(new Action(() =>
                    {
                        OnDownload(viproc, result);

                        // If the download supplied both IDs, a normal reload follows; with both
                        // now nonzero it takes one of the attach branches instead of downloading
                        // again.
                        if (GetViprocID() > 0 && PluginId > 0)
                        {
                            ReloadPlugin(false);
                        }
                    }), null);
                };

                if (Downloader != null)
                {
                    Downloader.Download(onDownload, this);
                }
            }
            else
            if (!SupportVcaConfig)
            {
                try
                {
                    AttachPlugin(0, 0xF0001, (uint)m_detectorMode, null, "Display");
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
            else
            if (m_detectorMode == VcaConfig.DetectorModes.Tamper)
            {
                try
                {
                    AttachPlugin(0, 0x50001, (uint)m_detectorMode, null, "Tamper");
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
            else
            if ((int)m_detectorMode == unchecked((int)0xfa000001))
            {
                try
                {
                    AttachPlugin(0, 0xfa000001, (uint)m_detectorMode, null, "ONVIF");
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
            else
            {
                try
                {
                    uint viprocID = 0;
                    // A processor ID is looked up only when no plugin ID was requested; with a
                    // requested plugin it stays 0.
                    if (m_desired.PluginId == 0)
                    {
                        viprocID = GetViprocID();
                        if (viprocID == 0xffffff00 || viprocID == 0)
                        {
                            return; // viproc is temporarily in use by another task
                        }
                    }
                    AttachPlugin(viprocID, PluginId, (uint)m_detectorMode);
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
                catch (ArgumentException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }

        }
        /// <summary>
        /// The response is called exactly once with Status -1 when the camera is missing or not
        /// locked by this client; otherwise it is called when the writes finish or as soon as one
        /// of them fails.
        /// </summary>
        public void UploadConfig(Device.ValueResponseEvent response, object tag = null)
        {
            try
            {
                Camera cam = m_camera;
                var vo = new ValueOptions(response, tag);
                vo.CommandID = "VCAconfig";
                if (cam == null || cam.Lock.State != LockState.LockedByMe)
                {
                    vo.Status = -1;
                    response?.Invoke("VCAconfig", null, vo);
                    return;
                }
                // Counts outstanding writes: one for the processor data, one more if a rule engine
                // part exists. With two writes, the first success leaves 1 and the second leaves 0
                // and reports; an error sets 0 and reports at once.
                int toSave = 1;
                var wr = new Device.ValueResponseEvent((cmd, val, v) => 
                {
                    if (v.Error)
                        toSave = 0;
                    else
                        toSave--;

                    if (toSave == 0)
                    {
                        response?.Invoke("VCAconfig", val, vo);
                        // Clearing the captured response stops a later write result from reporting
                        // a second time.
                        response = null;
                    }

                });

                if (Config == null || cam == null)
                {
                    Log("Config or camera is null");
                    vo.Status = -1;
                    response?.Invoke("VCAconfig", null, vo);
                    return;
                }

                var vcd = new VcaConfiguration(Config.Configuration.Buffer);
                var write = vcd.GetViproc().Buffer;
                // Writes to PTZ cameras get a timeout of 30000 instead of 5000.
                int timeout = cam.Device.IsPTZCamera ? 30000 : 5000;
                if (vcd.HasContainer()) // ruleengine available
                {
                    try
                    {
                        var op = vcd.GetOperator().Buffer;
                        // The counter is raised before the write starts, so a fast reply cannot
                        // reach zero before the second write is sent.
                        toSave++;
                        cam.Device.WriteDeviceValue((OpCode)0x0A1B0C31, (ushort)cam.ID, op, new ValueOptions(wr) { WriteTimeout=timeout });
                    }
                    catch (Exception)
                    {
                        // Any failure while reading or writing the rule engine part is only
                        // logged; the processor data is still written.
                        Log("LiveVideo.UploadConfig() no rule engine config available.");
                    }
                }

                cam.Device.WriteDeviceValue((OpCode)0x08020C31, (ushort)cam.ID, write, new ValueOptions(wr) { WriteTimeout = timeout });
            }
            catch (Exception ex)
            {
                Log("LiveVideo.UploadConfig() upload failed: " + ex.Message);
                // The handler is taken and cleared before the call, so a write callback cannot
                // report again after this failure.
                var failed = response;
                response = null;
                failed?.Invoke("VCAconfig", null, new ValueOptions(failed, tag) { CommandID = "VCAconfig", Status = -1 });
            }
        }
        /// <summary>
        /// Returns true whenever an external configuration exists, even if writing it failed and
        /// the state became Error; false means the caller must get the configuration some other
        /// way.
        /// </summary>
        internal bool UseExternalConfig()
        {
            if (ExternalConfig != null) // external config overrules all
            {
                OnVcaStateChanged(Config, VcaConfigStates.Terminated);
                try
                {
                    if (Config != null)
                        Config.Configuration = new VcaConfigDataClass() { Buffer = ExternalConfig };
                }
                catch (System.Exception ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.ReloadConfiguration() failed: " + ex.Message);
                    return true;
                }
                OnVcaStateChanged(Config, VcaConfigStates.Display);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the external configuration if there is one, otherwise starts a download when
        /// download is true; then reapplies the property panel and display mode to the plugin.
        /// </summary>
        internal void TrySetConfig(bool download = true)
        {
            try
            {
                if (ExternalConfig != null) // external config overrules downloaded config
                {
                    OnVcaStateChanged(Config, VcaConfigStates.Terminated);
                    try
                    {
                        if (Config != null)
                            Config.Configuration = new VcaConfigDataClass() { Buffer = ExternalConfig };
                    }
                    catch (System.Exception ex)
                    {
                        OnVcaStateChanged(Config, VcaConfigStates.Error);
                        Log("LiveVideo.ReloadConfiguration() failed: " + ex.Message);
                        return;
                    }
                    OnVcaStateChanged(Config, VcaConfigStates.Display);
                }
                else
                if (download)
                {
                    DownloadConfig();
                }

                if (m_propertyPanel != IntPtr.Zero)
                    PropertyPanel = m_propertyPanel;

                if (Config != null)
                    Config.DisplayMode = m_displayMode; 
            }
            catch (COMException ex)
            {
                Log("LiveVideo.OnVcaStateChanged failed: " + ex.Message);
            }
        }

        internal void AttachDisplayPlugin()
        {
            // The continuation moves to Display once the plugin reports Attached, or right away if
            // it is already attached.
            Action finish = () => { OnVcaStateChanged(Config, VcaConfigStates.Display); };
            AttachPlugin(0, PluginId, 0xF0001, finish);
        }

        void AttachPlugin(uint viprocID, uint pluginID, uint mode, Action continueWith = null, string hint = null)
        {
            // When the same IDs are already attached and active, only the configuration is
            // reapplied without download and the continuation runs, with no new attach.
            if (viprocID == m_attached.ViprocId && pluginID == m_attached.PluginId)
            {
                if (m_state == VcaConfigStates.Attached 
                 || m_state == VcaConfigStates.Display)
                {
                    TrySetConfig(false);
                    continueWith?.Invoke();
                    return;
                }
            }

            m_attached = new ConfigIDs();
            Action<VcaConfigStates> onAttached = null;
            bool attached = false;

            // One-shot handler on vcaStateChanged: it ignores every state but Attached, records
            // the IDs, then removes itself before reapplying the configuration.
            onAttached = (VcaConfigStates state) =>
            {
                if (state != VcaConfigStates.Attached)
                    return;

                m_attached.ViprocId = viprocID;
                m_attached.PluginId = pluginID;
                attached = true;

                vcaStateChanged -= onAttached;

                Log($"LiveVideo Attached Plugin ViprocID: 0x{viprocID:X} PluginID 0x{pluginID:X}, mode {mode}");
                TrySetConfig(false);
                continueWith?.Invoke();
            };

            vcaStateChanged += onAttached;
            if (hint != null)
            {
                Log($"LiveVideo Attach Plugin ViprocID: 0x{viprocID:X} PluginID 0x{pluginID:X}, mode {mode}, ({hint})");
            }
            else
            {
                Log($"LiveVideo Attach Plugin ViprocID: 0x{viprocID:X} PluginID 0x{pluginID:X}, mode {mode}");
            }

            try
            {
                Config.AttachPlugin(viprocID, pluginID, mode, Ut.GetLanguage());
                if (PropertyPanel != IntPtr.Zero)
                {
                    // Sends the background color as six hex digits in red, green, blue order; for
                    // example R 255, G 128, B 0 gives "FF8000".
                    Config.SetOption("bgcolor", $"{ColorScheme.BackGroundColor.R:X2}{ColorScheme.BackGroundColor.G:X2}{ColorScheme.BackGroundColor.B:X2}");
                }
            }
            catch (Exception ex)
            {
                // If the handler already ran during the call, the recorded attachment stands and
                // the error is not reported; otherwise the handler is removed so a later Attached
                // cannot trigger it.
                if (!attached)
                {
                    vcaStateChanged -= onAttached;
                    OnVcaStateChanged(Config, VcaConfigStates.Error);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
        }
    }
}
