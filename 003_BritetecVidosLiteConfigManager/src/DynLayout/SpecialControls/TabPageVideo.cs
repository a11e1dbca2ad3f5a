/*
 * Runs the VCA mode tab for the selected cameras: it reads each device's analysis mode, profile
 * count, profile names and PTZ scene assignments, then builds the mode combo box and a matching
 * mode control. LoadValues and Reload start a batch of reads through LoadValuesInitial. AddValue
 * and RWError count the answers against m_valuesToReceive, and CheckReceive finishes the load once
 * every answer has arrived. Per-camera state is kept in DeviceValueContainer objects keyed by
 * device and line. Profile locks from LockManager feed LockState, which decides whether the
 * controls are enabled. Choosing a mode in the combo box writes it to the devices, and
 * ValueWritten then schedules a reload.
 */
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using DevComponents.DotNetBar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixdalin.VideoSDK.Live;
using Microsoft.Win32;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Device = Britetec.VidosLite.ConfigManager.Resources.Devices.Device;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using VidosLite.ConfigManager.Dialogs;
    using VidosLite.ConfigManager.Settings;

    public class TabPageVideo
    {
        #region private members

        /// <summary>
        /// Writes a message to the VCA logging category; used for registry and read/write error
        /// diagnostics.
        /// </summary>
        private static void Log(String msg)
        {
            CmLog.Log(LoggingCategory.VCA, msg);
        }
        public VCA m_parent;

        /// <summary>
        /// False while LoadValuesInitial is still sending requests, so CheckReceive cannot finish a
        /// load when early answers happen to match a count that is still growing.
        /// </summary>
        private bool m_sendRequestDone = true;
        private bool m_active = false;
        private bool m_locked = false;
        /// <summary>
        /// Set during Reset so that AddValue, ValueWritten, RWError, MessageReceived and
        /// VcaStateChanged ignore callbacks arriving mid-reset.
        /// </summary>
        private bool m_resetRunning = false;
        private bool m_disabled = false;

        private IDynSnapshotViewControl m_snapshot;
        private ConfigHelper m_config;
        private bool m_globalvca = false;
        /// <summary>
        /// Set when a combo box mode change needs a full Reload instead of a plain finish;
        /// CheckReceive consumes it once the pending reads are all in.
        /// </summary>
        private bool m_mustReload = false;
        /// <summary>
        /// Counts consecutive Viproc_Mode answers that disagree with the container's mode while a
        /// scene is recorded for it. Below 5 a delayed reload is retried; at 5 the device's value
        /// is accepted.
        /// </summary>
        private int m_reloaded = 0;
        /// <summary>
        /// Marks that the layout must be rebuilt; ReloadLayout only acts when this is set or when
        /// it is forced.
        /// </summary>
        private bool m_layoutDirty = false;

        /// <summary>
        /// Holds the major, minor and patch numbers of the installed video SDK, parsed in the
        /// constructor; MessageReceived checks major 4 with minor below 40.
        /// </summary>
        private int[] m_vsdk_version = new int[3]; // will be overwritten from registry

        /// <summary>
        /// RCP+ value ids in the textual form that RcppUtil.ConvertValueIDTo0 produces, so the
        /// AddValue and RWError switches can match them directly.
        /// </summary>
        private const string Viproc_Mode = "rcpp:0A650130n0";
        private const string Viproc_DLL_ID = "rcpp:08030830n0";
        private const string Viproc_DLL_Name_List = "rcpp:08081030n0";
        private const string Viproc_DLL_Name = "rcpp:08041030n0";
        private const string Number_Of_Ctrja_Configs = "rcpp:0A3C0830n0";
        private const string List_of_Ctrja_Scenes = "rcpp:0A410C30n0";
        private const string enable_vca = "rcpp:08130030n0";
        private const string Viproc_Tagged_Config = "rcpp:0A420C30n0";
        private const string Viproc_Set_Reference_Image_File_Name = "rcpp:08061030n0";
        private const OpCode CONF_PTZ_CONTROLLER_AVAILABLE = (OpCode)0x0A510030;

        /// <summary>
        /// Numeric opcodes reported by ValueWritten after a tagged config or a mode write; each is
        /// compared against the opcode parsed from the written id.
        /// </summary>
        private const UInt32 ViprocTaggedConfigWritten = 0x0A420C31;
        private const UInt32 ViprocModeWritten = 0x0A650131;
        /// <summary>
        /// Item tags inside a ViprocTaggedConfig payload: one carries a profile's PTZ scene, the
        /// other its name.
        /// </summary>
        private const UInt16 ItemViprocScene = 0x0A3B;
        private const UInt16 ItemProfileName = 0x0A40;
        /// <summary>
        /// CurrentProfile value of a camera lock that marks the profile as held elsewhere;
        /// UpdateProfile treats it as LockedByOther.
        /// </summary>
        private const int ProfileLockedByOther = -2;

        #region ViprocModeVariables

        /// <summary>
        /// Load bookkeeping: each request adds the number of answers it expects to
        /// m_valuesToReceive, and each answer or tolerated error adds one to m_receivedCount.
        /// </summary>
        private int m_receivedCount = 0;
        private int m_valuesToReceive = 0;
        /// <summary>
        /// First read/write error message of the current load; while it is set, CheckReceive locks
        /// the page instead of finishing.
        /// </summary>
        private string m_rwError = null;
        /// <summary>
        /// Whether mode 0 means a global configuration; set by AddGlobalSilent and GetSilentVCAName
        /// and read when InitViprocModeControl picks a control for mode 0.
        /// </summary>
        private bool m_hasGlobalConfig = false;
        /// <summary>
        /// Tagged configs that came back without a scene item, keyed by profile id;
        /// GetViprocConfigNameList reads profile names from them.
        /// </summary>
        private Dictionary<UInt32, ViprocTaggedConfig> m_viprocTaggedConfig = new Dictionary<UInt32, ViprocTaggedConfig>();
        private Dictionary<DeviceValueKey, DeviceValueContainer> m_deviceValueContainer = new Dictionary<DeviceValueKey, DeviceValueContainer>();

        // The key is the devices n-th scene in TaggedConfigs see Bos-Rcpp Update spec for explanation
        private Dictionary<int, int> m_usedViprocScenes = new Dictionary<int, int>();
        /// <summary>
        /// Suppresses m_comboBoxViprocMode_SelectedIndexChanged and UpdateProfile while the combo
        /// box is being refilled programmatically.
        /// </summary>
        private bool m_comboBoxViprocModeLocked = false;
        private bool m_ptzControllerAvailable = false;
        private bool m_enableVCA = false;
        /// <summary>
        /// Set when the system controller reports VCA disabled; AddValue then discards all further
        /// answers until Reset clears it.
        /// </summary>
        private bool m_lockControl = false;
        /// <summary>
        /// Requests that CheckReceive initialise and activate the mode control after the next
        /// completed load; cleared once that has happened.
        /// </summary>
        private bool m_reloadIViprocModeControl = true;
        private byte m_lastcontainerViprocMode = 240; // we begin with an unrealistic value to force a reload at initialization

        /// <summary>
        /// Scene number of the current profile; exposed through CurrentScene, whose setter can also
        /// push it to a PTZ controller.
        /// </summary>
        private int m_viprocScene;

        public VcaTrackingSettings.TrackingModeTypes? m_trackingMode;

        #endregion ViprocModeVariables



        #endregion private members

        #region public members

        #region TranslatedMessages

        /// <summary>
        /// Translated user messages shared by the lock state and error handling.
        /// </summary>
        public class TranslatedMessages
        {
            public static string ConfigurationInProgress
            {
                get { return tr("VCA profile configuration is already in progress (e.g. via Web browser)."); }
            }

            public static string ConfigurationBroken
            {
                get { return tr("VCA configuration not available."); }
            }
        }

        #endregion TranslatedMessages

        #region TabPageVideo

        /// <summary>
        /// Sets up the initial disabled state from the lock-VCA restriction, reads the installed
        /// video SDK version from the registry and creates the reload timer. Every subkey that
        /// matches the version pattern overwrites m_vsdk_version, so the last match wins. For
        /// example, subkey "4.38.0" yields [4, 38, 0]. The timer starts at a one-second interval,
        /// but AddValue and MessageReceived change it before they start it.
        /// </summary>
        public TabPageVideo(VCA parent)
        {
            m_parent = parent;
            CurrentAnalysisType = "";
            ConfigurationDisabled = (Britetec.VidosLite.ConfigManager.Settings.Settings.Restrictions & Britetec.VidosLite.ConfigManager.Settings.Settings.RestrictionFlags.LockVCA) != 0;

            //Read vsdk dll version
            bool evaluationFailed = false; //vsdk (and thus this app) is probably not installed
            RegistryKey vsdk_key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixdalin\VideoSDK5");
            if (vsdk_key != null)
            {
                String[] subKeys = vsdk_key.GetSubKeyNames();
                if (subKeys != null)
                {
                    for (int x = 0; x < subKeys.Length; x++)
                    {
                        if (Regex.IsMatch(subKeys[x], @"[0-9]+.[0-9]+.[0-9]+"))
                        {
                            String[] vals = subKeys[x].Split('.');
                            for (int y = 0; y < 3; y++)
                            {
                                m_vsdk_version[y] = Convert.ToInt32(vals[y]);
                            }
                        }
                    }
                }
                else
                {
                    evaluationFailed = true;
                }
            }
            if (evaluationFailed)
            {
                LockControl(true);
                Log("Invalid VCA plugin registry keys.");
            }


            // A Windows Forms timer raises Tick on the UI thread, so ReloadEvent can touch
            // controls directly.
            m_reloadTimer = new System.Windows.Forms.Timer();
            m_reloadTimer.Interval = 1000;
            m_reloadTimer.Tick += new EventHandler(ReloadEvent);
        }

        /// <summary>
        /// Shows a status text and hides the label when the text is null or empty. It does nothing
        /// until InitControls has found the label.
        /// </summary>
        public void SetLabel(string text)
        {
            if (m_labelStatus != null)
            {
                m_labelStatus.ValueString = text;
                m_labelStatus.Visible = !String.IsNullOrEmpty(text);
            }
        }

        /// <summary>
        /// The setter acts only while the page is active. LockedByMe runs a pending Reload,
        /// initialises the mode control, shows the scheduling hint for a scheduled control and
        /// unlocks the page. Any other state shows the in-progress or loading text and locks the
        /// page. In both cases the combo box and the mode control stay enabled only for LockedByMe.
        /// The new value is stored even when the page is inactive.
        /// </summary>
        public LockState LockState
        {
            get { return m_lockState; }
            set
            {
                if (m_active)
                {
                    if (value == LockState.LockedByMe)
                    {
                        if (m_reload)
                        {
                            Reload();
                        }

                        if (m_iViprocModeControl != null)
                        {
                            m_iViprocModeControl.Init();
                        }

                        m_reloadIViprocModeControl = false;

                        if ((m_iViprocModeControl != null) && (m_iViprocModeControl is ViprocModeControlScheduled))
                        {
                            SetLabel("Scheduling is active.\r\nTo configure the schedule, go to:\r\nRecording -> Recording Scheduler.");
                        }
                        else
                        {
                            SetLabel(null);
                        }

                        LockControl(false);
                    }
                    else
                    {
                        SetLabel((value == LockState.LockedByOther) ? TranslatedMessages.ConfigurationInProgress : tr("Loading..."));
                        LockControl(true);
                    }

                    m_comboBoxViprocMode.AlwaysDisabled = !(value == LockState.LockedByMe);
                    if (m_iViprocModeControl != null)
                    {
                        m_iViprocModeControl.AlwaysDisabled(!(value == LockState.LockedByMe));
                    }
                }

                m_lockState = value;
            }
        }

        /// <summary>
        /// Collects the profile lock of every camera that has a value container; containers whose
        /// line no longer resolves to a camera are skipped.
        /// </summary>
        public List<ProfileLock> Profiles
        {
            get
            {
                List<ProfileLock> plocks = new List<ProfileLock>();
                foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> kvp in m_deviceValueContainer)
                {
                    Camera cam;
                    if (kvp.Key.Device.TryGetCamera(kvp.Key.Line, out cam))
                    {
                        plocks.Add(cam.Lock);
                    }
                }
                return plocks;
            }
        }

        /// <summary>
        /// With exactly one target device and a PTZ controller present, setting the scene also
        /// sends it to the first target camera's PTZ controller as the last VCA profile. The value
        /// is stored in every case.
        /// </summary>
        public int CurrentScene
        {
            get { return m_viprocScene; }
            set
            {
                if (VCAControl.SharedSettings.Targets.Devices.Count() == 1)
                {
                    Camera mycam = (Camera)VCAControl.SharedSettings.Targets.Cameras.First();

                    if (m_ptzControllerAvailable)
                    {
                        // send the scene to PTZ controller
                        mycam.Device.RcppDeviceClass?.AddRcppValue(OpCode.PTZ_LAST_VCA_PROFILE, (ushort)mycam.ID, (object)value);
                    }
                }

                m_viprocScene = value;
            }
        }

        public string CurrentAnalysisType { get; set; }

        public VCA VCAControl { get { return m_parent; } }

        public bool GlobalVCA
        {
            get { return m_globalvca; }
            set { m_globalvca = value; }
        }

        public ConfigHelper Data { get { return m_config; } }

        /// <summary>
        /// The setter flips m_locked before calling LockControl with its old value. This gets past
        /// LockControl's change check, so every slave's disabled flag is reapplied with the new
        /// m_disabled while the lock state stays the same.
        /// </summary>
        public bool ConfigurationDisabled
        {
            get { return m_disabled; }
            set
            {
                m_disabled = value;
                var locked = m_locked;
                m_locked = !locked;
                LockControl(locked);
            }
        }

        public Dictionary<DeviceValueKey, DeviceValueContainer> DeviceValueContainer { get { return m_deviceValueContainer; } }

        #region Behavior
        /// <summary>
        /// Folds the selected mode into a category: profiles 1 to 252 all become 1, while 0, 253,
        /// 254 and 255 are returned unchanged. For example, "7" yields 1, "254" yields 254, and
        /// text that does not parse yields 0.
        /// </summary>
        private byte ContainerViprocMode()
        {
            byte mode;
            Byte.TryParse(m_comboBoxViprocMode.ValueString, out mode);

            //only mode 0, 253 and 254 support ProfileNames
            return mode > 0 && mode < 253 ? (byte)1 : mode;
        }
        #endregion Behavior

        #region static methods

        public static string tr(string text)
        {
            return Translator.Translate("TabPageVideo", text);
        }

        #endregion static methods

        #region override

        public void SetLayoutDirty()
        {
            m_layoutDirty = true;
        }

        /// <summary>
        /// Rebuilds the parent tab's layout for this page. Rebuilding discards per-camera VCA
        /// state, so every target camera's VCA config is reset first, and the snapshot view is
        /// reconnected afterwards so the live video resumes.
        /// </summary>
        public void ReloadLayout(bool force = false)
        {
            if (m_layoutDirty | force)
            {
                m_layoutDirty = false;
                var irv = VCAControl.Info.IDynParentControl.IResourceView;
                // emulate initIwop because layout deletion desctroy it
                irv.Targets.Cameras.ForEach(c =>
                {
                    (c as Camera)?.VcaConfigReset();
                });
                var parentTab = VCAControl.Info.IDynParentControl.DynTabControl;
                parentTab?.ReloadLayout(new[] { VCAControl.Info.IDynParentControl.ConfigXmlPage.AbsoluteCID });

                if (m_snapshot != null)
                {
                    m_snapshot.Connect();
                }
            }
        }


        /// <summary>
        /// Returns the scene recorded for a profile index, or 0 when none has been received for it.
        /// </summary>
        public int UsedViprocScene(int index)
        {
            if (!m_usedViprocScenes.ContainsKey(index))
                return 0;
            return m_usedViprocScenes[index];
        }

        public void AddViprocScene(int index, int scene)
        {
            m_usedViprocScenes[index] = scene;
        }

        /// <summary>
        /// True if any profile index has this scene recorded.
        /// </summary>
        public bool ContainsScene(int scene)
        {
            return m_usedViprocScenes.ContainsValue(scene);
        }
        #endregion overrides

        /// <summary>
        /// A device has a global configuration when its firmware is at least 1600 and its RCP+
        /// capabilities report IsPTZInVCD. A device without capabilities fails the check.
        /// </summary>
        private bool hasGlobalConfig(IDevice device)
        {
            ConfDeviceCapabilities configDeviceCap;

            return (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1600)) &&
                    device.Capabilities != null &&
                    device.Capabilities.TryGetRcpp(out configDeviceCap) &&
                    configDeviceCap.IsPTZInVCD;
        }

        #endregion public members

        #endregion public methods

        #region Controls
        /// <summary>
        /// Looks up the named slave controls of the VCA layout and wires the mode combo box and
        /// rename button handlers; this must run before LoadValues, which uses these fields.
        /// </summary>
        public void InitControls()
        {
            ConfigurationDisabled = (Britetec.VidosLite.ConfigManager.Settings.Settings.Restrictions & Britetec.VidosLite.ConfigManager.Settings.Settings.RestrictionFlags.LockVCA) != 0;
            // The "as" casts yield null if the layout lacks a control or has another type, and the
            // code that follows calls into these controls straight away.
            m_comboBoxViprocMode = VCAControl.GetSlave("ViprocMode") as DynComboBox;
            m_comboBoxViprocMode.DControl.SelectedIndexChanged += new EventHandler(m_comboBoxViprocMode_SelectedIndexChanged);
            m_comboBoxViprocMode.AlwaysDisabled = ConfigurationDisabled;

            m_textboxLicenses = VCAControl.GetSlave("Licenses") as DynTextBox;
            m_labelStatus = VCAControl.GetSlave("LabelStatus") as FormsDynLabel;
            m_labelStatus.SetAttribute("forecolor", "FFFF0000");
            m_labelVideo = VCAControl.GetSlave("LabelVideo");
            m_buttonRenameViprocConfigName = VCAControl.GetSlave("ChangeName") as DynImageButton;
            m_buttonRenameViprocConfigName.valueChanged += new DynLayoutDefs.ValueChangedDelegate(m_buttonRenameViprocConfigName_Click);
        }

        /// <summary>
        /// Shows the rename/configure button only for a single camera (or any stream target) that
        /// is not disabled, whose mode is a profile or, for device targets, scheduled, and whose
        /// combo box does not hold differing values. In scheduled mode the same button opens the
        /// scheduler, hence the other tooltip and image.
        /// </summary>
        private void SetDefaultControlsVisible()
        {
            var visible = ((VCAControl.SharedSettings.Targets.Cameras.Count() == 1) && !ConfigurationDisabled);

            if (VCAControl.SharedSettings.TargetMode == TargetMode.Streams)
            {
                visible = !ConfigurationDisabled;
            }

            if (ContainerViprocMode() > 0)
            {
                var mode = ContainerViprocMode();
                visible &= ((mode == 1) || (mode == (byte)VcaMode.SCHEDULED && VCAControl.SharedSettings.TargetMode == TargetMode.Devices));
                m_buttonRenameViprocConfigName.SetAttribute("tooltip", (mode == (byte)VcaMode.SCHEDULED) ? tr("Configure...") : tr("Rename..."));
                m_buttonRenameViprocConfigName.SetAttribute("image", (mode == (byte)VcaMode.SCHEDULED) ? "Button_Edit2.png" : "Button_Edit.png");
            }
            else
            {
                visible = false;
            }

            if (m_comboBoxViprocMode.MultipleValue)
            {
                visible = false;
            }

            m_buttonRenameViprocConfigName.Visible = visible;
        }

        private Controls.DynLayout.SpecialControls.VCA.IViprocModeControl m_iViprocModeControl = null;

        DynLayout.DynComboBox m_comboBoxViprocMode;
        DynLayout.DynTextBox m_textboxLicenses;
        DynLayout.FormsDynLabel m_labelStatus;
        DynLayout.DynImageButton m_buttonRenameViprocConfigName;
        DynLayout.IDynControl m_labelVideo;
        private LockState m_lockState;
        #endregion

        #region Events

        #region DynSnapshotViewControl

        private System.Windows.Forms.Timer m_reloadTimer;
        private bool m_reload = false;
        private bool m_loadCausedByReload = false;

        #endregion DynSnapshotViewControl

        /// <summary>
        /// Only a real change is acted on. Deactivating stops the reload timer so that no delayed
        /// Reload fires on a hidden page, and the mode control is told the new state.
        /// </summary>
        public void Activate(bool active)
        {
            if (m_active != active)
            {
                m_active = active;
                
                if (!m_active)
                {
                    m_reloadTimer?.Stop();
                }

                m_iViprocModeControl?.Activate(m_active);
            }
        }

        /// <summary>
        /// Entry point when the tab is shown. The sequence is: activate the page, lock domes until
        /// loaded, attach the snapshot's VCA helper, ensure a container exists for each target
        /// camera, subscribe to lock changes, reset state, start video or show the multi-selection
        /// hint, fill the license list, and finally send the initial reads.
        /// </summary>
        public void LoadValues()
        {
            Activate(true);


            if (IsDome)
            {
                LockControl(true);
                SetLabel(tr("Loading..."));
            }

            m_snapshot = (VCAControl.GetSlave("LiveVideo") as FormsDynSnapshotView)?.DControl;
            if (m_snapshot != null)
            {
                // Resets the snapshot's VCA helper and keeps it as m_config; every later plugin
                // reload and SupportVcaConfig change goes through this object.
                m_snapshot.Vca.Reset();
                m_config = m_snapshot.Vca;
            }
            else
            {
                m_config = null;
            }

            if (m_config != null)
            {
                // The handler is removed before it is added again, so calling LoadValues
                // repeatedly leaves exactly one subscription.
                m_config.vcaStateChanged -= VcaStateChanged;

                try
                {
                    if (m_snapshot?.LiveVideo != null)
                    {
                        if (m_snapshot.LiveVideo is LiveVideo)
                            (m_snapshot.LiveVideo as LiveVideo).EnableInWinPTZ = false;

                        m_snapshot.LiveVideo.OverlayMode = 0;
                    }
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingCategory.Error, ex.Message);
                }

                m_config.SupportVcaConfig = true;
                // Enables preview, JPEG overlay, metadata and debug display for the configuration
                // view.
                m_config.VcaDisplayModes = VcaDisplayModes.Preview | VcaDisplayModes.JpegOverlay |
                                           VcaDisplayModes.Metadata | VcaDisplayModes.DebugData;

                m_config.vcaStateChanged += VcaStateChanged;
            }

            // Containers are added only for cameras that do not have one yet; existing containers
            // keep their modes and profile counts across loads.
            foreach (Camera cam in VCAControl.SharedSettings.Targets.Cameras)
            {
                var dvKey = new DeviceValueKey(cam.Device, cam.ID);
                if (!m_deviceValueContainer.ContainsKey(dvKey))
                {
                    DeviceValueContainer dv = new DeviceValueContainer(this, cam.Device);
                    m_deviceValueContainer.Add(dvKey, dv);
                }
            }

            // Removed first so that repeated loads do not subscribe OnLockChanged more than once.
            LockManager.lockChanged -= OnLockChanged;
            LockManager.lockChanged += OnLockChanged;

            Reset();

            m_reloadIViprocModeControl = true;

            if (VCAControl.SharedSettings.Targets.Cameras.Count() == 1)
            {
                // hide the hint label
                m_labelVideo.Visible = false;

                if (m_config != null)
                {
                    if (!m_config.IsConnected)
                    {
                        // start video -> results in VCA metadata request
                        m_snapshot?.Connect();
                    }
                    else
                    {
                        // Video is already connected, so the plugin is reloaded directly instead
                        // of waiting for a connection.
                        m_config.ReloadPlugin();
                    }
                }
            }
            else
            {
                // hide only video
                m_snapshot?.Hide();

                m_labelVideo.Visible = true;
                m_labelVideo.SetAttribute("icon", "information");
                m_labelVideo.ValueString = tr("For video and full IVA configuration, please select one subdevice first");
            }

            //Update license list at tab creation so the ExecuteLoaded isn't needed 
            UpdateLicenseList();

            LoadValuesInitial();
        }

        /// <summary>
        /// Replaces the license text box content with the IVA license packs of the current resource
        /// view.
        /// </summary>
        private void UpdateLicenseList()
        {
            if (m_textboxLicenses != null)
            {
                m_textboxLicenses.Reset();
                string licenses = DynLayoutTools.GPV_IVAPacks(null, VCAControl.Info.IDynParentControl.IResourceView, "");
                m_textboxLicenses.AddValue(null, licenses, null);
            }
        }

        /// <summary>
        /// Clears the pending reload flag, but re-reads only when no load is outstanding; a call
        /// during a load is dropped. m_loadCausedByReload keeps CheckReceive from raising the
        /// value-received event a second time. The plugin is reloaded only when exactly one
        /// container exists.
        /// </summary>
        public void Reload()
        {
            m_reload = false;

            if (m_valuesToReceive == 0)
            {
                VCAControl.ExecuteScript(Methods.OnReload);
                Reset();

                m_reloadIViprocModeControl = true;
                m_loadCausedByReload = true;
                LoadValuesInitial(true);

                if (DeviceValueContainer.Count == 1)
                {
                    m_config?.ReloadPlugin();
                }
            }
        }

        /// <summary>
        /// These overloads forward to the VCA control; the overloads that take a tag or object
        /// identify or parameterise a request.
        /// </summary>
        public void LoadValue(string id)
        {
            VCAControl.LoadValue(id);
        }

        public void LoadValue(string id, int voTag)
        {
            VCAControl.LoadValue(id, voTag);
        }

        public void LoadDeviceValue(string id, int voTag)
        {
            VCAControl.LoadDeviceValue(id, voTag);
        }

        public void LoadValue(string id, object val)
        {
            VCAControl.LoadValue(id, val);
        }

        /// <summary>
        /// Sends every read of a load and works out how many answers to expect. Example: one camera
        /// on one device with no PTZ controller expects 1 (profile count per device) + 1 (enable
        /// flag) + 3 (mode, plugin id, plugin name) = 5. Answers to the profile count then add more
        /// requests in AddValue. On a reload the PTZ controller check and the scene requests are
        /// skipped, and the scenes collected earlier are kept.
        /// </summary>
        private void LoadValuesInitial(bool reload = false)
        {
            m_sendRequestDone = false;
            m_receivedCount = 0;
            m_rwError = null;
            var numberOfCameras = VCAControl.SharedSettings.Targets.Cameras.Count();

            m_valuesToReceive = 0;
            m_valuesToReceive += VCAControl.SharedSettings.Targets.Devices.Count();
            VCAControl.LoadDeviceValue(Number_Of_Ctrja_Configs);

            if (numberOfCameras == 1 && !reload)
            {
                // The PTZ controller flag is read from a device value that is already cached, not
                // requested, so it adds nothing to the count.
                m_ptzControllerAvailable = VCAControl.SharedSettings.Targets.Cameras.First().Device.GetDeviceValue(CONF_PTZ_CONTROLLER_AVAILABLE).GetBool(0);
                if (m_ptzControllerAvailable)
                {
                    m_valuesToReceive += numberOfCameras;
                    LoadValue(List_of_Ctrja_Scenes);
                }
            }

            if (numberOfCameras == 1)
            {
                m_valuesToReceive += numberOfCameras;
                LoadValue(enable_vca);
            }

            m_valuesToReceive += numberOfCameras;
            LoadValue(Viproc_Mode);

            m_valuesToReceive += numberOfCameras;
            LoadValue(Viproc_DLL_ID);

            m_valuesToReceive += numberOfCameras;
            LoadValue(Viproc_DLL_Name);

            // For a single device behind a PTZ controller, each known profile is asked for its
            // scene by sending a tagged config whose scene item is zero-filled. The answers fill
            // m_usedViprocScenes.
            if ((VCAControl.SharedSettings.Targets.Devices.Count() == 1) && m_ptzControllerAvailable)
            {
                if (!reload)
                {
                    m_usedViprocScenes.Clear();
                    DeviceValueContainer container = null;
                    var firstCamera = VCAControl.SharedSettings.Targets.Cameras.First();
                    var containerKey = new DeviceValueKey(firstCamera.Device, firstCamera.ID);
                    if (m_deviceValueContainer.TryGetValue(containerKey, out container) && container != null)
                    {
                        for (int idx = 1; idx <= container.ViprocModeProfilesCount; ++idx)
                        {
                            m_valuesToReceive += numberOfCameras;
                            ViprocTaggedConfig vc = new ViprocTaggedConfig((UInt32)idx);
                            // get used scene
                            vc.AddItem(ItemViprocScene, new byte[4]);
                            LoadValue(Viproc_Tagged_Config, vc.GetByteArray());
                        }
                    }
                }
            }

            // All requests are out; from now on a matching count lets CheckReceive finish the
            // load.
            m_sendRequestDone = true;
        }

        public void SaveValues()
        {
            if (m_iViprocModeControl != null)
            {
                m_iViprocModeControl.SaveValues();
            }
        }

        /// <summary>
        /// Handles each read answer. Answers are dropped while inactive, blocked by the controller
        /// check, resetting, or missing options or a value. An answer tagged with the mode
        /// control's ID goes straight to that control. Anything else is parsed into opcode and line
        /// and matched against the page's own value ids, and every answer that gets through the
        /// switch is counted toward the load.
        /// </summary>
        public void AddValue(string id, object val, ValueOptions vo)
        {
            #region check for error

            if (!m_active)
                return;
            if (m_lockControl)
                return;
            if (m_resetRunning)
                return;
            if (vo == null)
                return;
            if (val == null)
                return;

            #endregion check for error

            if ((vo.Tag != null) && (m_iViprocModeControl != null) && (m_iViprocModeControl.ID == (int)vo.Tag))
            {
                m_iViprocModeControl.AddValue(id, val, vo);
                return;
            }

            UInt32 opCode = 0;
            UInt16 lineNumber = 0;
            bool parsed = RcpPlusValue.ParseControlId(id, ref opCode, ref lineNumber);
            if (!parsed)
                return;

            DeviceValueContainer container = null;
            if (lineNumber == 0)
                lineNumber = 1;
            DeviceValueKey containerKey = new DeviceValueKey(vo.Device, lineNumber);
            m_deviceValueContainer.TryGetValue(containerKey, out container);

            #region read values

            // The id is normalised to its line-0 textual form so that it matches the const ids,
            // whatever line it came from.
            switch (RcppUtil.ConvertValueIDTo0(id))
            {
                case Viproc_DLL_Name:
                    if (vo.Device.TryGetCamera((int)lineNumber, out Camera cam))
                    {
                        cam.VCAAlgorithm = (string)val;
                    }
                    break;
                case Viproc_DLL_ID:
                    container.ViprocId = Convert.ToUInt32(val);
                    break;
                // If the container has no mode yet (0), the device's mode is taken. If the device
                // reports another mode while the stored mode has a recorded scene, the page locks
                // and a reload is retried after 10 seconds. On the fifth consecutive mismatch the
                // device's mode is accepted. Example: stored 2 with scene 5, device sends 3,
                // m_reloaded becomes 1 and the timer starts.
                case Viproc_Mode:
                    if (container != null)
                    {
                        if (container.ViprocMode == 0)
                        {
                            container.ViprocMode = (byte)val;
                            m_reloaded = 0;
                        }
                        else if (container.ViprocMode != (byte)val && UsedViprocScene(container.ViprocMode) != 0)
                        {
                            LockControl(true);
                            m_reloaded++;
                            if (m_reloaded < 5)
                            {
                                m_reloadTimer.Interval = 10000; //give the dome 10 secs for reload
                                m_reloadTimer.Start();
                            }
                            else
                            {
                                // Device did not send a valid Viproc Config
                                container.ViprocMode = (byte)val;
                            }
                        }
                        else
                        {
                            // the device's mode is taken (a reload reads a mode changed elsewhere)
                            container.ViprocMode = (byte)val;
                            m_reloaded = 0;
                        }

                        // The scene combo box is synchronised only after an accepted mode that was
                        // read as part of a reload.
                        if (m_reloaded == 0 && m_loadCausedByReload)
                        {
                            // set combobox viproc config
                            CurrentScene = UsedViprocScene(container.ViprocMode);
                        }

                        if (m_config != null)
                        {
                            // VCA configuration in the helper is allowed for profile modes; mode 0
                            // also counts when the device has a global configuration, while Off,
                            // Scheduled and Event triggered never do.
                            if (hasGlobalConfig(vo.Device))
                            {
                                // this check excludes the value 255 and 254 which is the Tracking and the Scheduled mode
                                m_config.SupportVcaConfig = container.ViprocMode >= 0 && container.ViprocMode < 253;
                            }
                            else
                            {
                                m_config.SupportVcaConfig = container.ViprocMode > 0 && container.ViprocMode < 253;
                            }
                        }
                    }
                    break;

                // Applies the device's profile count to every one of its cameras that has a
                // container, then asks for each profile's name. minProfiles starts at 32, so at
                // most 32 names are requested. Example: a count of 16 with two target cameras
                // sends 16 name requests and adds 2 expected answers for each, 32 in all.
                case Number_Of_Ctrja_Configs:
                    Int32 minProfiles = 32;
                    Int32 numberedCameras = 0; // Could be less than 1 if scaled view is active and the video maximum is exceeded
                    foreach (KeyValuePair<int, ISubDevice> kvp in vo.Device.Camera)
                    {
                        Camera camera = kvp.Value as Camera;
                        if (camera != null)
                        {
                            containerKey.Line = camera.ID;
                            m_deviceValueContainer.TryGetValue(containerKey, out container);
                            if (container != null)
                            {
                                numberedCameras++;
                                container.NumberOfViprocConfigs = Convert.ToInt32(val);
                                if (minProfiles > container.NumberOfViprocConfigs)
                                {
                                    minProfiles = container.NumberOfViprocConfigs;
                                }
                            }
                        }
                    }

                    if (numberedCameras >= 1)
                    {
                        KeyValuePair<int, ISubDevice> firstCamera = vo.Device.Camera.First();
                        ((Camera)firstCamera.Value).NumberOfVcaProfiles = Convert.ToUInt32(val);

                        // Each profile-name request expects one answer per target camera, so the
                        // expected count grows by the number of target cameras for every profile
                        // index.
                        var valuesToAdd = VCAControl.SharedSettings.Targets.Cameras.Count();

                        //here is no violation regarding the main principle of the taggedValues because we are requesting data from first profiles and not receiving it
                        for (int idx = 1; idx <= minProfiles; ++idx)
                        {
                            // get profile name
                            var vc = new ViprocTaggedConfig((UInt32)idx);
                            vc.AddItem(ItemProfileName);
                            m_valuesToReceive += valuesToAdd;
                            LoadValue(Viproc_Tagged_Config, vc.GetByteArray());
                        }
                    }

                    break;

                case List_of_Ctrja_Scenes:
                    if (container != null)
                    {
                        // Keeps the device's scene list as tagged values so that the mode controls
                        // can offer scenes.
                        container.ListOfViprocScenes = new TaggedValues((byte[])val, 1, 1);
                    }
                    break;

                // With a PTZ controller present and VCA disabled, the page shows the
                // controller-version error and returns before the answer is counted. m_lockControl
                // then discards every later answer until the next Reset.
                case enable_vca:
                    m_enableVCA = (bool)val;

                    if (m_ptzControllerAvailable && !m_enableVCA)
                    {
                        m_lockControl = true;
                        VCAControl.SetErrorMessageInGroup(VCAControl.ParentControl, new HashSet<string>(new[]
                        {
                            tr("The installed system controller software does not support the VCA configuration.\nThe required version is 1.10.00.02 or higher.")
                        }));
                        return;
                    }
                    break;

                // A tagged config answer carries either a scene (from the LoadValuesInitial
                // requests) or a profile name. Scenes go into m_usedViprocScenes, and the current
                // scene is updated when the answer is for the active profile. Configs without a
                // scene item are stored for GetViprocConfigNameList.
                case Viproc_Tagged_Config:
                    ViprocTaggedConfig vtc = new ViprocTaggedConfig((byte[])val);
                    if (vtc != null)
                    {
                        ViprocTaggedConfigItem vtci = vtc.GetItem(ItemViprocScene);
                        if (vtci != null)
                        {
                            m_usedViprocScenes[(int)vtc.ConfigID] = ConvertArray.ToInt32(vtci.Payload, 0);

                            if (container.ViprocMode == vtc.ConfigID)
                            {
                                // set combobox viproc config
                                CurrentScene = UsedViprocScene((int)vtc.ConfigID);
                            }
                        }
                        else
                        {
                            m_viprocTaggedConfig[vtc.ConfigID] = vtc;
                        }
                    }
                    break;
                default:
                    break;
            }

            #endregion

            m_receivedCount++;
            CheckReceive();
        }

        /// <summary>
        /// Write confirmations are handled only when they carry an IoCount tag, as the combo box
        /// and rename writes do. A successful mode write marks the page so that the next LockedByMe
        /// transition reloads the values and rebuilds the mode control.
        /// </summary>
        public void ValueWritten(string id, ValueOptions vo)
        {
            if (!m_active)
                return;
            if (m_resetRunning)
                return;
            if (vo == null)
                return;

            IoCount ioc = vo.Tag as IoCount;
            if (ioc == null)
                return;

            UInt32 opCode = 0;
            UInt16 lineNumber = 0;
            bool parsed = RcpPlusValue.ParseControlId(id, ref opCode, ref lineNumber);
            if (!parsed)
                return;

            DeviceValueContainer container = null;
            DeviceValueKey containerKey = new DeviceValueKey(vo.Device, lineNumber);
            m_deviceValueContainer.TryGetValue(containerKey, out container);

            switch (opCode)
            {
                case ViprocTaggedConfigWritten:
                    if (ioc.Success())
                    {
                        ioc.Controls.All((IDynControl c) =>
                        {
                            c.SendEventValueSaved();
                            return false;
                        });
                    }
                    break;
                case ViprocModeWritten:
                    if (ioc.Success())
                    {
                        ioc.Controls.All((IDynControl c) =>
                        {
                            c.SendEventValueSaved();
                            return false;
                        });

                        m_reload = true;
                        m_reloadIViprocModeControl = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs for every lock change. Changes for cameras outside the target set are ignored. The
        /// combined state is LockedByMe only when every target camera's lock is LockedByMe;
        /// otherwise it is the first state that differs. A change is marshalled to the device
        /// manager's synchronizing object, because the LockState setter touches UI controls.
        /// </summary>
        private void OnLockChanged(ProfileLock plock, LockState state)
        {
            bool isInView = false;
            if (plock.Camera != null && VCAControl.SharedSettings.Targets.Cameras.Contains(plock.Camera))
            {
                isInView = true;
            }

            if (!isInView)
            {
                return;
            }

            state = LockState.LockedByMe;
            foreach (Camera cam in VCAControl.SharedSettings.Targets.Cameras)
            {
                if (cam.Lock.State != state)
                {
                    state = cam.Lock.State;
                    break;
                }
            }

            if (LockState != state)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    LockChanged(plock, state);
                }), null);
            }
        }

        /// <summary>
        /// Does nothing while the parent is frozen or when the lock's camera has no container. It
        /// records the state on the container and raises the page to LockedByMe from Unknown or
        /// LockedByOther, or drops it to LockedByOther. Any other state, such as Unknown, leaves
        /// LockState as it is.
        /// </summary>
        private void LockChanged(ProfileLock plock, LockState state)
        {
            if (m_parent.State == ControlState.Freeze)
            {
                return;
            }

            DeviceValueContainer container = null;
            DeviceValueKey containerKey = new DeviceValueKey(plock.Camera.Device, plock.Line);

            m_deviceValueContainer.TryGetValue(containerKey, out container);

            if (container == null)
            {
                return; // !!! error invalid key
            }

            container.ConfigLockState = state;

            if (state == LockState.LockedByMe)
            {
                if (LockState == LockState.LockedByMe)
                {
                    // ok
                }
                else if (LockState == LockState.Unknown)
                {
                    LockState = LockState.LockedByMe;
                }
                else if (LockState == LockState.LockedByOther)
                {
                    LockState = LockState.LockedByMe;
                }
            }
            else if (state == LockState.LockedByOther)
            {
                LockState = LockState.LockedByOther;
            }
        }

        /// <summary>
        /// Sorts read/write errors by value id. A plugin-name-list error marks the configuration as
        /// unavailable. Tagged config, plugin name, scene list and reference image errors are
        /// counted as answers so the load can still finish. Any other error is stored, and it
        /// either stops the load through CheckReceive or locks the page as a write error.
        /// </summary>
        public void RWError(string id, ValueOptions vo)
        {
            if (!m_active)
                return;
            if (m_resetRunning)
                return;

            Log("TabPageVideo: RWError " + id);

            UInt32 opCode = 0;
            UInt16 lineNumber = 0;
            bool parsed = RcpPlusValue.ParseControlId(id, ref opCode, ref lineNumber);
            if (!parsed)
                return;

            // Ids are normalised to their read, line-0 form so that the answers to reads and
            // writes match the same case.
            switch (RcppUtil.ConvertValueToReadAndIDTo0(id))
            {
                case Viproc_DLL_Name_List:
                    SetLabel(TranslatedMessages.ConfigurationBroken);
                    m_rwError = vo.ErrorMessage;
                    if (vo.IsReadOperation)
                    {
                        CheckReceive();
                    }
                    else
                    {
                        OnWriteError(vo.ErrorMessage);
                    }

                    break;
                case Viproc_Tagged_Config:
                case Viproc_DLL_Name:
                case List_of_Ctrja_Scenes:
                case Viproc_Set_Reference_Image_File_Name:
                    //Just decrease the value to receive, these are not critical errors and don't need device reload
                    m_receivedCount++;
                    CheckReceive();
                    break;
                default:
                    m_rwError = vo.ErrorMessage;

                    if (vo.IsReadOperation)
                    {
                        CheckReceive();
                    }
                    else
                    {
                        OnWriteError(vo.ErrorMessage);
                    }

                    break;
            }
        }

        /// <summary>
        /// Locks the page with the message on every slave and flags the read/write error on the VCA
        /// control.
        /// </summary>
        internal void OnWriteError(string message)
        {
            m_rwError = message;
            LockControl(true, message);
            VCAControl.ReadWriteError = true;
        }

        /// <summary>
        /// Device notifications are forwarded to the mode control, and nothing happens while there
        /// is none. A config-available notification updates the helper's plugin id. It then either
        /// reloads the plugin at once or, with SDK major 4 and minor below 40, schedules a full
        /// Reload after one second.
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opcode, UInt16 num, object val)
        {
            if (!m_active)
                return;
            if (m_resetRunning)
                return;

            if (m_iViprocModeControl == null)
                return;

            m_iViprocModeControl.MessageReceived(device, opcode, num, val);

            if (m_config != null)
            {
                if (opcode == OpCode.VIPROC_Config_Available)
                {
                    m_config.ViprocId = Convert.ToUInt32(val);

                    if (m_vsdk_version[0] == 4 && m_vsdk_version[1] < 40)
                    {
                        m_reloadTimer.Interval = 1000;
                        m_reloadTimer.Start();
                    }
                    else
                    {
                        m_config.ReloadPlugin(false);
                    }
                }
            }
        }

        /// <summary>
        /// Completes a load. A stored error locks the page and shows the error. Otherwise, once all
        /// requests are out and every expected answer has arrived, the counters are reset. Then
        /// either the Reload requested by a mode change runs, or the page is finalised: global VCA
        /// support, the PTZ button, the combo box and the mode control. The value-received event is
        /// raised unless this load came from Reload, and the page is unlocked if the profile is
        /// ours and no mode retry is pending.
        /// </summary>
        private void CheckReceive()
        {
            if (m_rwError != null)
            {
                LockControl(true, m_rwError);
                VCAControl.ReadWriteError = true;
            }
            else if (m_receivedCount == m_valuesToReceive && m_sendRequestDone)
            {
                m_valuesToReceive = 0;
                m_receivedCount = 0;

                if (m_mustReload)
                {
                    m_mustReload = false;
                    Reload();
                }
                else
                {
                    //Check if IVA own Videosettings feature is supported
                    ArrayList devices = VCAControl.SharedSettings.Targets.Devices.ToArrayList();
                    GlobalVCA = (DynLayoutTools.GPV_globalVcaPages(devices, VCAControl.Info.IDynParentControl.IResourceView, "").ToLower() == true.ToString().ToLower());

                    // Update the liveVideo PTZ button
                    VCAControl.GetSlave("LiveVideo").SetAttribute("ptzButtonVisible", GlobalVCA.ToString());

                    InitComboBoxViprocMode();
                    if (m_reloadIViprocModeControl)
                    {
                        m_reloadIViprocModeControl = false;
                        // The mode control is initialised only once the lock state is known;
                        // otherwise the LockState setter initialises it when LockedByMe arrives.
                        if ((m_iViprocModeControl != null) && (LockState != LockState.Unknown))
                        {
                            m_iViprocModeControl.Init();
                            m_iViprocModeControl.Activate(true);
                        }
                    }

                    if (!m_loadCausedByReload)
                    {
                        VCAControl.SendEventValueReceived();
                    }

                    m_loadCausedByReload = false;

                    // unlock all if we got at least one response
                    if ((LockState == LockState.LockedByMe) && (m_reloaded == 0))
                    {
                        LockControl(false);
                    }
                }
            }
        }

        /// <summary>
        /// Valid when no mode control exists; otherwise the mode control decides and may set the
        /// message.
        /// </summary>
        public bool IsValidData(ref string message)
        {
            bool result = true;

            if (m_iViprocModeControl != null)
            {
                result = m_iViprocModeControl.IsValidData(ref message);
            }

            return result;
        }

        /// <summary>
        /// Puts the page back into its pre-load state. The combo box handler is detached while the
        /// combo box is cleared, so clearing does not trigger a mode write. The mode control is
        /// destroyed, the load counters and tagged configs are cleared, and the VCA control is
        /// marked unchanged. Containers, recorded scenes and m_lastcontainerViprocMode are kept.
        /// </summary>
        public void Reset()
        {
            m_viprocScene = 0;
            m_resetRunning = true;
            m_comboBoxViprocModeLocked = true;
            var l = m_comboBoxViprocMode?.DControl;
            if (l != null) l.SelectedIndexChanged -= m_comboBoxViprocMode_SelectedIndexChanged;
            m_comboBoxViprocMode?.Reset();
            if (l != null)
                l.SelectedIndexChanged += m_comboBoxViprocMode_SelectedIndexChanged;
            m_comboBoxViprocModeLocked = false;

            m_iViprocModeControl?.Kill();
            m_iViprocModeControl = null;
            VCA par = VCAControl != null ? VCAControl : null;
            if (par != null) par.IsValueChanged = false;
            m_enableVCA = false;
            m_lockControl = false;
            if (m_viprocTaggedConfig != null && m_viprocTaggedConfig.Count > 0) m_viprocTaggedConfig.Clear();
            m_sendRequestDone = true;
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            m_rwError = null;
            m_resetRunning = false;
        }

        /// <summary>
        /// True if any target device has the PTZ feature flag or is a PTZ camera; domes get no
        /// Scheduled or Event triggered entries and are locked while loading.
        /// </summary>
        internal bool IsDome
        {
            get
            {
                var res = false;
                foreach (var subDevice in VCAControl.SharedSettings.Targets.Devices)
                {
                    if ((subDevice.TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ)) || (subDevice.IsPTZCamera))
                    {
                        res = true;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Rebuilds the mode combo box as a "value=label|..." map, then adds each container's mode
        /// as a value. Example for a non-dome with global support and one named profile:
        /// "253=Off|0=Global VCA|1=Profile #1|254=Scheduled|255=Event triggered". The parent is
        /// suspended during the rebuild, and the handler is kept from writing modes through
        /// m_comboBoxViprocModeLocked.
        /// </summary>
        private void InitComboBoxViprocMode()
        {
            m_parent.Suspend();
            m_comboBoxViprocModeLocked = true;
            m_comboBoxViprocMode.Reset();
            // One value per container is expected, so the combo box can tell whether the selected
            // cameras share a mode.
            m_comboBoxViprocMode.RequestCount = m_deviceValueContainer.Count;

            #region build ComboBox ViprocMode map for ths first Device type

            string map = "";
            Dictionary<int, string> map2 = GetViprocConfigNameList();
            var zeroIsGlobalOrSilent = true;

            // The first target device's type and a fire detection setup decide whether the Off
            // entry is offered.
            switch (VCAControl.SharedSettings.Targets.Devices.First().Type)
            {
                case DeviceType.DELTA_MC_V3_RES_1280x960:
                case DeviceType.DELTA_MC_V3_RES_1280x960_H:
                case DeviceType.DELTA_MC_V3_RES_1280x720_H:
                case DeviceType.DELTA_MC_V3_RES_1280x720:
                    if (!VCAControl.SharedSettings.IsFwVersionBE450)
                    {
                        zeroIsGlobalOrSilent = false;
                    }

                    break;
                case DeviceType.MIC_BULL650_IP:
                    zeroIsGlobalOrSilent = false;
                    break;
            }

            if (DynLayoutTools.FireDetection(VCAControl.SharedSettings.Targets.Devices, VCAControl.SharedSettings.Targets))
            {
                zeroIsGlobalOrSilent = false;
            }

            if (zeroIsGlobalOrSilent)
            {
                map = ((byte)VcaMode.OFF).ToString() + "=" + tr("Off");
            }

            foreach (KeyValuePair<int, string> pair in map2)
            {
                if (map.Length > 0)
                {
                    map += "|";
                }

                map += pair.Key + "=" + pair.Value;
            }

            if (!IsDome)
            {
                // add Scheduled
                if (map.Length > 0)
                {
                    map += "|";
                }

                map += ((byte)VcaMode.SCHEDULED).ToString() + "=" + tr("Scheduled");

                // add Tracking
                string trackingMode = string.Format("{0}={1}", (byte)VcaMode.EVENT_TRIGGERED, (tr("Event triggered")));

                // check for RCPP connections with auth level 255
                bool showTracking = !VCAControl.SharedSettings.Targets.Devices.Any((d) =>
                    d is RcppDevice && (d as RcppDevice).LastAuthLevel == 255);

                // do not show the mode to the users that are not able to access it anyway
                if (showTracking)
                {
                    map += "|" +
                           trackingMode
                        ;
                }
                else
                {
                    m_comboBoxViprocMode.SetAttribute("displaymap", string.Format("{0}={1}", (byte)VcaMode.EVENT_TRIGGERED,
                        (tr("Event triggered"))));
                }
            }

            m_comboBoxViprocMode.SetValueMap(map);

            // lastMode ends as the mode of the last container enumerated. A change against the
            // remembered mode marks the layout dirty; the start value 240 makes the first fill
            // always do so.
            byte lastMode = 0;
            foreach (var dvp in m_deviceValueContainer)
            {
                int mode = dvp.Value.ViprocMode;
                var strInt = mode.ToString();
                m_comboBoxViprocMode.AddValue(null, strInt, null);
                lastMode = dvp.Value.ViprocMode;
            }

            if (m_lastcontainerViprocMode != lastMode)
            {
                SetLayoutDirty();
                m_lastcontainerViprocMode = lastMode;
            }

            #endregion

            m_comboBoxViprocModeLocked = false;
            InitViprocModeControl();
            UpdateProfile();

            // A dome locked by LoadValues would stay locked if no mode control exists to finish
            // initialisation, so it is unlocked here.
            if (IsDome && m_iViprocModeControl == null)
            {
                LockControl(false);
            }

            m_parent.Resume();
        }

        /// <summary>
        /// Creates the mode control for the first camera's mode category: a manual control for
        /// global mode 0 or for profiles, a scheduled control, or a script control for Event
        /// triggered with a single line and no auth-level-255 connection. Off, and mode 0 without a
        /// global configuration, create none. For any mode but a profile the layout is rebuilt if
        /// dirty, and without a control every combo box, image button and slider except the mode
        /// combo box is hidden.
        /// </summary>
        private void InitViprocModeControl()
        {
            DeviceValueContainer container = GetFirstDeviceValueContainer();
            if (container == null)
            {
                return;
            }

            SetDefaultControlsVisible();

            // When the combo box holds differing modes for several cameras, no mode control is
            // created.
            if (!m_comboBoxViprocMode.MultipleValue)
            {
                switch (ContainerViprocMode())
                {
                    case 0:
                        //check for global configuration
                        if (m_hasGlobalConfig)
                        {
                            m_iViprocModeControl = new ViprocModeControlManual(this, false, 10, false, false);
                        }
                        break;
                    case 1:
                        m_iViprocModeControl = new ViprocModeControlManual(this, m_ptzControllerAvailable, 10, true, true);
                        break;
                    case (byte)VcaMode.SCHEDULED:
                        m_iViprocModeControl = new ViprocModeControlScheduled(this, (byte)VcaMode.SCHEDULED);
                        break;
                    case (byte)VcaMode.EVENT_TRIGGERED:
                        bool hasLowerLevelRcppConnection = VCAControl.SharedSettings.Targets.Devices.Any((d) =>
                            d is RcppDevice && (d as RcppDevice).LastAuthLevel == 255);

                        if (DeviceValueContainer.Count == 1 && !hasLowerLevelRcppConnection)
                        {
                            m_iViprocModeControl = new ViprocModeControlScript(this, (byte)VcaMode.EVENT_TRIGGERED);
                        }
                        else
                        {
                            // tracking not supported with multiple selection
                            m_comboBoxViprocMode?.SetStatus(ControlStatus.Warning, tr("Configuration possibile only for single video line"));
                        }
                        break;
                }

                if (ContainerViprocMode() != 1)
                {
                    ReloadLayout();
                }

                if (m_iViprocModeControl == null)
                {
                    // hide every VideoControl
                    foreach (IDynControl control in VCAControl.RegisteredControls)
                    {
                        if ((control.ClassInfo.Name == "combobox") || (control.ClassInfo.Name == "imagebutton") ||
                            (control.ClassInfo.Name == "slider"))
                        {
                            if (control != m_comboBoxViprocMode)
                            {
                                control.Visible = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Special mode values stored in the same byte as profile numbers: values below 251 are
        /// profile numbers or 0, which is why ContainerViprocMode folds 1 to 252 into 1.
        /// </summary>
        public enum VcaMode : byte
        {
            VCA_Mode_Configured = 251,
            VCA_Mode_Live = 252,
            OFF = 253,
            SCHEDULED = 254,
            EVENT_TRIGGERED = 255
        }

        /// <summary>
        /// Builds the profile-id-to-name map for the combo box: the optional entry 0 from
        /// AddGlobalSilent, then one name per received tagged config that has a name item. Multiple
        /// video lines, or a name that is empty or starts with NUL, get the default name plus the
        /// id; for example, profile 3 becomes "Profile #3" (or "Fire #3" with fire detection).
        /// </summary>
        public Dictionary<int, string> GetViprocConfigNameList()
        {
            var viprocConfigMap = new Dictionary<int, string>();
            var tempViprocConfigName = "";
            var multipleVideoLines = (DeviceValueContainer.Count > 1);
            var defaultProfileName = GetDefaultProfileName();

            AddGlobalSilent(viprocConfigMap);

            // We have already all profile NumberOfViprocConfigs
            // just report them
            foreach (var tvcKvp in m_viprocTaggedConfig)
            {
                var tvc = tvcKvp.Value;
                ViprocTaggedConfigItem vtci =
                    tvc.GetItem(ItemProfileName);
                if (vtci != null)
                {
                    tempViprocConfigName = ConvertArray.ToStringFromUnicode(vtci.Payload);
                    if (multipleVideoLines || (tempViprocConfigName.Length == 0) ||
                        tempViprocConfigName.StartsWith("\0"))
                    {
                        tempViprocConfigName = defaultProfileName + tvc.ConfigID;
                    }

                    viprocConfigMap.Add((int)tvc.ConfigID, tempViprocConfigName);
                }
            }

            return viprocConfigMap;
        }

        private string GetDefaultProfileName()
        {
            if (DynLayoutTools.FireDetection(VCAControl.SharedSettings.Targets.Devices, VCAControl.SharedSettings.Targets))
            {
                return tr("Fire #");
            }

            return tr("Profile #");
        }

        /// <summary>
        /// With fire detection active, mode 0 is named Fire and also counts as a global
        /// configuration.
        /// </summary>
        private string GetSilentVCAName()
        {
            if (DynLayoutTools.FireDetection(VCAControl.SharedSettings.Targets.Devices, VCAControl.SharedSettings.Targets))
            {
                m_hasGlobalConfig = true;
                return tr("Fire");
            }

            return tr("Silent VCA");
        }

        /// <summary>
        /// Adds the entry for mode 0. Firmware below 1600 on the first device gives the silent (or
        /// Fire) name. On newer firmware, if every target device has a global configuration the
        /// entry becomes Global VCA; if none has one it gets the silent name; with a mix, no mode 0
        /// entry is added. m_hasGlobalConfig is updated along the way.
        /// </summary>
        private void AddGlobalSilent(Dictionary<int, string> dict)
        {
            string silentString = "";
            if (!RcppUtil.IsDeviceFirmwareVersion(VCAControl.SharedSettings.Targets.Devices.First(), ">=", 1600))
            {
                // global configuration not supported
                silentString = GetSilentVCAName();
                dict.Add(0, silentString);
            }
            else
            {
                int globalSupportCounter = VCAControl.SharedSettings.Targets.Devices.Count();
                foreach (var device in VCAControl.SharedSettings.Targets.Devices)
                {
                    if (!hasGlobalConfig(device))
                    {
                        globalSupportCounter--;
                    }
                }

                m_hasGlobalConfig = false;
                if (globalSupportCounter == VCAControl.SharedSettings.Targets.Devices.Count())
                {
                    silentString = tr("Global VCA");
                    dict.Add(0, silentString);
                    m_hasGlobalConfig = true;
                }
                else if (globalSupportCounter == 0)
                {
                    silentString = GetSilentVCAName();
                    dict.Add(0, silentString);
                }
            }
        }

        /// <summary>
        /// Returns the container of the first target camera, or null when there are no containers
        /// or that camera has none.
        /// </summary>
        private DeviceValueContainer GetFirstDeviceValueContainer()
        {
            if (m_deviceValueContainer.Count == 0)
            {
                return null;
            }

            var device = VCAControl.SharedSettings.Targets.Cameras.First();
            var containerKey = new DeviceValueKey(device.Device, device.ID);
            m_deviceValueContainer.TryGetValue(containerKey, out var container);
            return container;
        }

        /// <summary>
        /// Applies the lock only when it changes: every slave except table layout panels and the
        /// status label is disabled while the page is locked or configuration is disabled. The mode
        /// control is also disabled whenever more than one container exists. An error message is
        /// added to the slaves and the label even when the lock state is unchanged.
        /// </summary>
        public void LockControl(bool locked, string err = null)
        {
            if (m_locked != locked)
            {
                m_locked = locked;
                bool disableControls = (m_locked || m_disabled);
                foreach (IDynControl slave in VCAControl.GetSlaves())
                {
                    if ((slave is DynTableLayoutPanel) || (slave == m_labelStatus))
                    {
                        continue;
                    }

                    slave.AlwaysDisabled = disableControls;
                }

                m_iViprocModeControl?.AlwaysDisabled(disableControls || (!(DeviceValueContainer.Count == 1)));
            }

            if (err != null)
            {
                foreach (IDynControl slave in VCAControl.GetSlaves())
                {
                    if ((slave is DynTableLayoutPanel) || (slave == m_labelStatus))
                    {
                        continue;
                    }

                    slave.AddErrorMessage(err);
                }
                SetLabel(err);
            }
        }

        /// <summary>
        /// Stops the one-shot reload timer before reloading, so it does not fire again.
        /// </summary>
        private void ReloadEvent(Object myObject, EventArgs myEventArgs)
        {
            m_reloadTimer.Stop();
            Reload();
        }

        /// <summary>
        /// Passes VCA helper state changes to the mode control while the page is active and not
        /// resetting.
        /// </summary>
        private void VcaStateChanged(VcaConfigStates state)
        {
            if (!m_active)
                return;
            if (m_resetRunning)
                return;

            m_iViprocModeControl?.VcaStateChanged(state);
        }

        /// <summary>
        /// Handles a user-selected mode. A full reload is needed when the mode enters or leaves the
        /// special range (253 to 255), or switches between 0 and non-zero; moving between profiles
        /// does not need one. Example: 1 to 254 or 0 to 1 sets m_mustReload, 1 to 2 does not. The
        /// handler then updates every container, writes the mode to all target cameras, resets the
        /// lock state and requests the new profile's lock.
        /// </summary>
        private void m_comboBoxViprocMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_comboBoxViprocModeLocked)
                return;
            if (m_comboBoxViprocMode.MultipleValue)
                return;
            if (m_comboBoxViprocMode.ValueString.Length == 0)
                return;

            byte mode;
            Byte.TryParse(m_comboBoxViprocMode.ValueString, out mode);

            if ((((mode >= 253) || (m_lastcontainerViprocMode >= 253)) && (mode != m_lastcontainerViprocMode)) ||
                ((mode > 0) != (m_lastcontainerViprocMode > 0)))
            {
                m_mustReload = true;
            }

            if (mode != m_lastcontainerViprocMode)
            {
                SetLayoutDirty();
                m_lastcontainerViprocMode = mode;
            }

            // Clearing the changed flag keeps a mode write from also counting as an unsaved edit.
            VCAControl.SetValueNotChanged();

            // reset plugins
            foreach (Camera camera in VCAControl.SharedSettings.Targets.Cameras)
            {
                // Each camera's cached algorithm name is cleared; the next Viproc_DLL_Name answer
                // fills it again.
                camera.VCAAlgorithm = "";
            }

            bool changed = false;
            bool modeIs0toFD = mode >= 0 && mode < 253;
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> dvp in m_deviceValueContainer)
            {
                //update containers

                if (dvp.Value.ViprocMode != mode)
                {
                    changed = true;
                    dvp.Value.ViprocMode = mode;
                }

                if ((m_deviceValueContainer.Count == 1) && (m_config != null))
                {
                    m_config.SupportVcaConfig = modeIs0toFD;
                }

                // changed stays true once set, so this container and every container after it get
                // a TemplateScenario of 255.
                if (changed)
                {
                    dvp.Value.TemplateScenario = 255;
                }
            }

            // Switching to mode 0 or a profile disables the controls until the new configuration
            // has been read back.
            if (changed && modeIs0toFD)
            {
                // make GUI inaccessible until the revised configuration is read from the devices.
                m_iViprocModeControl?.AlwaysDisabled(true);
                m_comboBoxViprocMode.AlwaysDisabled = true;
            }

            int sentValues = VCAControl.SharedSettings.Targets.Cameras.Count();
            VCAControl.SaveValue(Viproc_Mode, mode, new IoCount(sentValues, m_comboBoxViprocMode));
            LockState = LockState.Unknown;
            UpdateProfile();
        }

        /// <summary>
        /// Works out the lock state for the selected profile. It is LockedByMe when every target
        /// camera's lock holds that profile, LockedByOther when any camera's lock is held
        /// elsewhere, and Unknown otherwise. Any state but LockedByMe makes it ask LockManager to
        /// lock the selected profile on all target cameras. Nothing happens while the combo box is
        /// being refilled, has mixed values, is empty, or holds a value that is not a byte.
        /// </summary>
        private void UpdateProfile()
        {
            if (m_comboBoxViprocModeLocked || (m_comboBoxViprocMode == null) || m_comboBoxViprocMode.MultipleValue ||
                (m_comboBoxViprocMode.ValueString.Length == 0))
            {
                return;
            }

            byte _val = 0;

            try
            {
                _val = Convert.ToByte(m_comboBoxViprocMode.ValueString);
            }
            catch
            {
                return;
            }

            var cameras = VCAControl.SharedSettings.Targets.Cameras.Cast<Camera>();
            bool isLockedByOther = cameras.Any((c) => (c.Lock != null) && (c.Lock.CurrentProfile == ProfileLockedByOther));
            bool isLockedByMe = cameras.All((c) => (c.Lock != null) && (c.Lock.CurrentProfile == _val));
            LockState state = LockState.Unknown;
            if (isLockedByMe)
            {
                state = LockState.LockedByMe;
            }
            else if (isLockedByOther)
            {
                state = LockState.LockedByOther;
            }

            LockState = state;

            if (state != LockState.LockedByMe)
            {
                LockManager.Lock(VCAControl, VCAControl.SharedSettings.Targets.Cameras, _val);
            }
        }

        /// <summary>
        /// Replaces the label of the entry whose key equals the container's mode and keeps the
        /// other entries and their order. Example: "1=A|2=B" with mode 2 and name "C" gives
        /// "1=A|2=C". Keys that do not parse are compared as 0.
        /// </summary>
        private string updateValueMap(DeviceValueContainer dvc, string map, string name)
        {
            if (!string.IsNullOrEmpty(map))
            {
                string[] maps = map.Split('|');
                map = "";
                for (int i = 0; i < maps.Length; i++)
                {
                    string[] singlemap = maps[i].Split('=');
                    Int32.TryParse(singlemap[0], out var key);
                    if (key == dvc.ViprocMode)
                    {
                        map += dvc.ViprocMode.ToString() + "=" + name;

                    }
                    else
                    {
                        map += maps[i];
                    }

                    if (i != maps.Length - 1)
                    {
                        map += "|";
                    }
                }
            }

            return map;
        }
        /// <summary>
        /// Renames the current profile, but not mode 0. The name is written to the devices as a
        /// Unicode array of 16 units in a tagged config. An empty name is sent as empty and shown
        /// as the default name plus the mode number. The name maps of the cameras and the combo box
        /// are updated right away, and the page stays locked until the write and reload cycle
        /// unlocks it.
        /// </summary>
        public void ChangeName(string name)
        {
            DeviceValueContainer dvc = GetFirstDeviceValueContainer();
            if (dvc == null)
                return;
            if (dvc.ViprocMode == 0)
                return;

            LockControl(true);

            ViprocTaggedConfig vtc = new ViprocTaggedConfig((UInt32)dvc.ViprocMode);
            vtc.AddItem(ItemProfileName, ConvertArray.ToUnicodeArr(name, 16));
            name = name == "" ? GetDefaultProfileName() + dvc.ViprocMode.ToString() : name;

            foreach (ISubDevice isd in VCAControl.SharedSettings.Targets.Cameras)
            {
                var cam = isd as Camera;
                if (cam != null)
                {
                    string map = updateValueMap(dvc, cam.VcaProfileNameMap, name);
                    cam.VcaProfileNameMap = map;
                }
            }

            m_comboBoxViprocMode.SetValueMap(updateValueMap(dvc, m_comboBoxViprocMode.GetValueMap(), name));

            var sentValues = VCAControl.SharedSettings.Targets.Cameras.Count();
            VCAControl.SaveValue(Viproc_Tagged_Config, vtc.GetByteArray(), new IoCount(sentValues, m_comboBoxViprocMode));

            UpdateProfile();
        }

        /// <summary>
        /// In scheduled mode the button opens the Recording Scheduler page. Otherwise a dialog
        /// limited to 15 characters, within the 16 units written by ChangeName, asks for a new
        /// profile name. Cancelling only disposes the dialog.
        /// </summary>
        private void m_buttonRenameViprocConfigName_Click(IDynControl control)
        {
            byte mode;
            if (Byte.TryParse(m_comboBoxViprocMode.ValueString, out mode))
            {
                if (mode == (byte)VcaMode.SCHEDULED)
                {
                    if (VCAControl.Info == null)
                        return;
                    VCAControl.Info.SelectPage("Recording Scheduler");
                    return;
                }
            }

            StringInputDialog dialog = new StringInputDialog(
                m_comboBoxViprocMode.DControl.Text,
                tr("Name"),
                tr("Edit"));

            dialog.ValueMaxLength = 15;
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                dialog.Dispose();
                return;
            }

            ChangeName(dialog.Value);
            dialog.Dispose();
        }
        #endregion

    }
}
