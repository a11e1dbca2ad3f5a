/*
 * Edits the preferred recording storage of every target device in the current system configuration
 * through three child controls: Mode, Primary and Secondary. Loading connects to the configuration
 * asynchronously, then fills Primary and Secondary with an Off entry plus one "storage/target"
 * entry per target of the storages in the selected pool, and adds each device's stored values. It
 * can also ask the device for its load-balancing mode, and AddValue switches both targets to
 * automatic when the reply is 1. Saving writes or removes per-device XPath nodes.
 * m_systemConfigSupportPools is set during loading and steers saving, change handling and Mode
 * visibility, while m_loadBalancingMode from the device reply steers validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Britetec.VidosLite.Config;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Works only through its child controls, whose values are read and written as strings;
    /// m_control is a bare placeholder object.
    /// </summary>
    public class RecTargetPreference
        : DynControlManager<object>
    {
        /// <summary>
        /// The four selectable modes with translated labels, written into the Mode value map as
        /// "0=...|1=...|2=...|3=..."; Off is left out here and is offered only as the "-1" entry of
        /// Primary and Secondary.
        /// </summary>
        private Dictionary<Modes, string> m_modes = new Dictionary<Modes, string>() {
            { Modes.All, tr("All") },
            { Modes.Restricted, tr("Restricted") },
            { Modes.Failover, tr("Failover") },
            { Modes.Preferred, tr("Preferred") }
        };

        /// <summary>
        /// AddValue compares the parsed reply id against both op codes, and LoadValues picks which
        /// one to read from the device's firmware version.
        /// </summary>
        private const uint LOAD_BALANCING_MODE_OP_CODE = 0xD01C0430;
        private const uint POOL_LOAD_BALANCING_MODE_OP_CODE = 0xD0260430;

        /// <summary>
        /// Created on the first GetClassInfo call and reused for every later call.
        /// </summary>
        private static ClassInfo m_classInfo;

        public RecTargetPreference()
        {
            m_control = new object();
        }

        /// <summary>
        /// Holds one storage address and target ID, which appear in the combo boxes as
        /// "address/target".
        /// </summary>
        private class PrefStorage
        {
            public string Url
            {
                get
                {
                    return m_url;
                }
            }

            public string TargetID
            {
                get
                {
                    return m_targetID;
                }
            }

            private string m_url = "";
            private string m_targetID = "";

            public PrefStorage(string url, string targetID)
            {
                m_url = url;
                m_targetID = targetID;
            }

            public PrefStorage(string comboboxvalue)
            {
                var paths = comboboxvalue.Split('/');
                if (paths.Length == 2)
                {
                    m_url = paths[0];
                    m_targetID = paths[1];
                }
                else
                {
                    m_url = "";
                    m_targetID = "";
                }
            }

            /// <summary>
            /// Matches only when both address and target are equal; ps is dereferenced, so it must
            /// not be null.
            /// </summary>
            public bool Equals(PrefStorage ps)
            {
                if (m_url == ps.Url && m_targetID == ps.TargetID)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Set from the configuration on each load; when true, Mode is hidden and not saved, and
        /// the Mode auto-switch in OnValueChanged is skipped.
        /// </summary>
        private bool m_systemConfigSupportPools = false;
        /// <summary>
        /// Filled from the device reply in AddValue, where 1 means automatic; it stays 0 until a
        /// reply arrives.
        /// </summary>
        private int m_loadBalancingMode;

        /// <summary>
        /// Keys passed to GetSlave to reach the three child controls.
        /// </summary>
        private class Controls
        {
            public const string Mode = "Mode";
            public const string Primary = "Primary";
            public const string Secondary = "Secondary";
        }

        #region ValueMap
        /// <summary>
        /// These integers are the strings stored in the Mode combo box and in the /mode node; Off
        /// (-1) is the "no target" value of Primary and Secondary.
        /// </summary>
        enum Modes
        {
            Off = -1,
            All = 0,
            Restricted = 1,
            Failover = 2,
            Preferred = 3
        }
        #endregion

        #region error handling
        /// <summary>
        /// Records the message and then shows it on the parent group.
        /// </summary>
        private void SetError(string error)
        {
            AddErrorMessage(error);
            SetErrorMessageInGroup(ParentControl);
        }

        #endregion

        /// <summary>
        /// Every status other than Opened queues a full reload through the parent's Sync object;
        /// the reload is queued even when frozen, because UpdateTargetList itself checks for
        /// Freeze.
        /// </summary>
        private void SystemConfigCollection_connectionStateChanged(string srvID, SCConnectEventArgs result)
        {
            if (result.Status != DbStatus.Opened)
            {
                Info.IDynParentControl.Sync.BeginInvoke(new System.Action(this.UpdateTargetList), null);
                if (State == ControlState.Freeze)
                {
                    return;
                }

                if (result.Status == DbStatus.ConnectionLost)
                {
                    SetError(tr("Connection lost."));
                }
            }
        }

        /// <summary>
        /// Does nothing while frozen; otherwise clears the controls and starts a new asynchronous
        /// load.
        /// </summary>
        public void UpdateTargetList()
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            Reset();
            LoadValues();
        }

        /// <summary>
        /// Hides the base translator so every text in this class is translated under the
        /// "RecTargetPreference" context.
        /// </summary>
        public static new string tr(string text)
        {
            return Translator.Translate("RecTargetPreference", text);
        }

        private string GetXpathPrevStorage(SCDevice scDevice)
        {
            return "/system/devices/device[@id='" + scDevice.ID + "']/prefstorage";
        }

        private string GetXpathMode(SCDevice scDevice)
        {
            return GetXpathPrevStorage(scDevice) + "/mode";
        }
        private string GetXpathPrimary(SCDevice scDevice)
        {
            return GetXpathPrevStorage(scDevice) + "/primary";
        }
        private string GetXpathPrimaryAddress(SCDevice scDevice)
        {
            return GetXpathPrimary(scDevice) + "/address";
        }
        private string GetXpathPrimaryTarget(SCDevice scDevice)
        {
            return GetXpathPrimary(scDevice) + "/target";
        }
        private string GetXpathSecondary(SCDevice scDevice)
        {
            return GetXpathPrevStorage(scDevice) + "/secondary";
        }
        private string GetXpathSecondaryAddress(SCDevice scDevice)
        {
            return GetXpathSecondary(scDevice) + "/address";
        }
        private string GetXpathSecondaryTarget(SCDevice scDevice)
        {
            return GetXpathSecondary(scDevice) + "/target";
        }

        /// <summary>
        /// Returns -1 when the collection is null, the device is not found or the stored text is
        /// not an integer; a missing node yields the default "-1".
        /// </summary>
        private int GetMode(ISystemConfig systemConfig, SCDeviceCollection scDevices, IDevice dev)
        {
            if (scDevices == null)
            {
                return -1;
            }

            var scDevice = scDevices.GetDeviceByUrlID(dev.URL.ID);
            if (scDevice == null)
            {
                return -1;
            }

            int result = -1;
            try
            {
                result = Convert.ToInt32(GetValue(systemConfig, GetXpathMode(scDevice), "-1"));
            }
            catch
            {
                return -1;
            }
            return result;
        }

        /// <summary>
        /// May return null; every caller checks for that before use.
        /// </summary>
        private ISystemConfig GetCurrentISystemConfig()
        {
            return Info.IDynParentControl.IResourceView.CurrentISystemConfig;
        }

        private string GetValue(ISystemConfig config, string path, string defaultValue)
        {
            return config.GetValue(path, defaultValue);
        }

        /// <summary>
        /// returns the current ISystemConfig if it holds the device with the given url
        /// </summary>
        /// <param name="urlID"></param>
        /// <returns></returns>
        private ISystemConfig GetSystemConfigBySCDevice(string urlID)
        {
            var systemConfig = GetCurrentISystemConfig();
            if (systemConfig == null)
            {
                return null;
            }

            var scDevice = systemConfig.SCDeviceCollection.GetDeviceByUrlID(urlID);

            if (scDevice != null)
            {
                return systemConfig;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null only when the device is not in the collection; missing nodes give empty
        /// strings, so the combo value built from the result is "/".
        /// </summary>
        private PrefStorage GetPrimary(ISystemConfig systemConfig, SCDeviceCollection scDevices, IDevice dev)
        {
            var scDevice = scDevices.GetDeviceByUrlID(dev.URL.ID);
            if (scDevice == null)
            {
                return null;
            }
            var address = GetValue(systemConfig, GetXpathPrimaryAddress(scDevice), "");
            var target = GetValue(systemConfig, GetXpathPrimaryTarget(scDevice), "");

            return new PrefStorage(address, target);
        }

        private PrefStorage GetSecondary(ISystemConfig systemConfig, SCDeviceCollection scDevices, IDevice dev)
        {
            var scDevice = scDevices.GetDeviceByUrlID(dev.URL.ID);
            if (scDevice == null)
            {
                return null;
            }
            var address = GetValue(systemConfig, GetXpathSecondaryAddress(scDevice), "");
            var target = GetValue(systemConfig, GetXpathSecondaryTarget(scDevice), "");

            if (address == "")
            {
                address = "0.0.0.0";
            }

            if (target == "")
            {
                target = "0";
            }

            return new PrefStorage(address, target);
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        /// <summary>
        /// Set the pool id in primary and secondary recording target to automatic
        /// </summary>
        private void SetTargetInAutomaticMode()
        {
            // Each target control gets a single entry, "automatic" with its translated label, and
            // is locked so the user cannot choose a storage.
            string values = string.Format("{0}={1}", "automatic", tr("Automatic"));
            var primarySlave = GetSlave(Controls.Primary);
            var secondarySlave = GetSlave(Controls.Secondary);
            primarySlave.SetAttribute("valuemap", values);
            secondarySlave.SetAttribute("valuemap", values);
            primarySlave.ValueString = "automatic";
            secondarySlave.ValueString = "automatic";
            primarySlave.AlwaysDisabled = true;
            secondarySlave.AlwaysDisabled = true;
        }

        /// <summary>
        /// selectedPool ends as -1 when pools are not supported, on a missing configuration or on
        /// mixed pools, so the storage filter below then keeps only storages whose PoolID is -1.
        /// Every exit path calls SendEventValueReceived so the load can complete.
        /// </summary>
        private void SetValuesToControls(out int selectedPool)
        {
            selectedPool = -1;
            ISystemConfig systemConfig = GetCurrentISystemConfig();
            if (systemConfig == null)
            {
                SetError(tr("I/O error"));
                SendEventValueReceived();
                return;
            }

            IDynControl slavePrimary = GetSlave(Controls.Primary);
            IDynControl slaveSecondary = GetSlave(Controls.Secondary);

            m_systemConfigSupportPools = systemConfig.SupportPools;

            var slaveMode = GetSlave(Controls.Mode);

            // Mode is shown only without pool support; with pools every device is forced to
            // Failover further down.
            slaveMode.Visible = !m_systemConfigSupportPools;

            if (m_systemConfigSupportPools)
            {
                List<int> poolIDs = new List<int>();
                // Collects the distinct pool IDs of the target devices; one target missing from
                // the configuration stops the whole load with an activation error.
                if ((systemConfig.SCPoolCollection != null) && systemConfig.SCPoolCollection.Count > 0)
                {
                    foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
                    {
                        var scDevice = systemConfig.GetDeviceByUrlID(device.URL.ID);
                        if (scDevice != null)
                        {
                            if (!poolIDs.Contains(scDevice.PoolID))
                            {
                                poolIDs.Add(scDevice.PoolID);
                            }
                        }
                        else
                        {
                            SetError(tr("Please activate configuration."));
                            SendEventValueReceived();
                            return;
                        }
                    }
                }

                // Decides the pool: no IDs (also when the pool collection is null or empty) gives
                // 0, pools {2,2} give 2, and pools {1,2} give an error.
                if (poolIDs.Count == 0) //No pool is configured.
                {
                    selectedPool = 0;
                }
                else if (poolIDs.Count == 1)
                {
                    selectedPool = poolIDs.First();
                }
                else if (poolIDs.Count > 1) //Mixed pools are not supported.
                {
                    selectedPool = -1;
                    SetError(tr("Multiple pools"));
                    SendEventValueReceived();
                    return;
                }

                var pool = systemConfig.SCPoolCollection != null ? systemConfig.SCPoolCollection.GetPool(selectedPool) : null;
                if (pool != null)
                {
                    // Secondary is shown only when the pool's load-balancing mode is non-zero or
                    // the pool has a secondary target; mode 1 switches to automatic and returns
                    // before any per-device values are added.
                    slaveSecondary.Visible = pool.LoadBalancingMode != 0 || pool.SecondaryTarget;

                    if (pool.LoadBalancingMode == 1)
                    {
                        SetTargetInAutomaticMode();
                        SendEventValueReceived();
                        return;
                    }
                }
            }

            // Maps the storage ID to its target IDs for storages in the selected pool that have at
            // least one target; a repeated storage ID keeps the later list, and the sorted keys
            // fix the order of the entries.
            SortedDictionary<string, List<string>> dict = new SortedDictionary<string, List<string>>();
            foreach (SCiSCSI storage in systemConfig.SCStorageCollection.Elements)
            {
                if (storage.PoolID == selectedPool)
                {
                    List<string> targets = new List<string>();
                    foreach (SCTarget target in storage.Elements)
                    {
                        targets.Add(target.ID);
                    }
                    if (targets.Count > 0)
                    {
                        if (dict.ContainsKey(storage.ID))
                            dict.Remove(storage.ID);
                        dict.Add(storage.ID, targets);
                    }
                }
            }

            ValueMapBuilder bmitems = new ValueMapBuilder();
            var valueOff = string.Format("{0}", (int)Modes.Off);
            bmitems.AddItem(valueOff, tr("Off"));
            foreach (var kv in dict)
            {
                foreach (var v in kv.Value)
                {
                    var value = kv.Key + "/" + v.ToString();
                    bmitems.AddItem(value, value);
                }
            }
            slavePrimary.SetAttribute("valuemap", bmitems.Value);
            slaveSecondary.SetAttribute("valuemap", bmitems.Value);

            #region Setting available values in the combo box
            slaveMode.SetAttribute("valuemap",
                string.Join("|", m_modes.Select(x => string.Format("{0}={1}", (int)x.Key, x.Value))));
            #endregion

            var alert_allDevicesNotActivated = false;
            // Adds one value per target device to each child control; SaveValues later writes only
            // when MultipleValue is false, so a single selection is applied to every device.
            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                var prefStorage = GetPrimary(systemConfig, systemConfig.SCDeviceCollection, dev);
                slavePrimary.AddValue(null, prefStorage != null ? prefStorage.Url + "/" + prefStorage.TargetID : valueOff);

                prefStorage = GetSecondary(systemConfig, systemConfig.SCDeviceCollection, dev);
                slaveSecondary.AddValue(null, prefStorage != null ? prefStorage.Url + "/" + prefStorage.TargetID : valueOff);

                // Without pool support the stored /mode is used, and a missing or invalid value
                // falls back to 0 (All); with pools the value is always Failover.
                int mode = 0;
                if (!m_systemConfigSupportPools)
                {
                    mode = GetMode(systemConfig, systemConfig.SCDeviceCollection, dev);
                    if (mode < 0)
                    {
                        mode = 0; // "All";
                    }
                }
                else
                {
                    mode = (int)Modes.Failover; // "Failover";
                }

                slaveMode.AddValue(null, mode.ToString());
            }

            SendEventValueReceived();

            if (alert_allDevicesNotActivated)
            {
                SetError(tr("Please activate configuration."));
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new RecTargetPreference();
        }

        /// <summary>
        /// Registers the control name and factory once, caching the result in m_classInfo.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("recTargetPreference");
                m_classInfo.createControl = RecTargetPreference.CreateDynControl;
            }
            return m_classInfo;
        }

        public override void FinishControlCreation()
        {
            base.FinishControlCreation();
            // Subscribes only after base creation has finished; Dispose removes it again, which
            // works because delegates with the same target and method compare equal.
            SystemConfigCollection.connectionStateChanged += new SystemConfig.SystemConfig.ConnectionStateChangedEvent(SystemConfigCollection_connectionStateChanged);
        }

        public override void Dispose()
        {
            SystemConfigCollection.connectionStateChanged -= new SystemConfig.SystemConfig.ConnectionStateChangedEvent(SystemConfigCollection_connectionStateChanged);
            base.Dispose();
        }

        /// <summary>
        /// The continuation runs on the synchronization context captured here, so this must be
        /// called from a thread that has one, normally the UI thread.
        /// </summary>
        public override void LoadValues()
        {
            Reset();
            if (State == ControlState.Freeze)
            {
                return;
            }

            var systemConfig = GetCurrentISystemConfig(); 
            if (systemConfig == null)
            {
                SetError(tr("I/O error"));
                SendEventValueReceived();
                return;
            }
            systemConfig.ConnectAsync().ContinueWith(this.LoadValues, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The task result is ignored; the connection state is checked again on the configuration
        /// itself.
        /// </summary>
        private void LoadValues(Task<DbStatus> status)
        {
            ISystemConfig systemConfig = GetCurrentISystemConfig();
            if (systemConfig == null || systemConfig.ConnectionStatus != SystemConfig.SCDBConnectionStatus.Connected)
            {
                AddErrorMessage(tr("Please activate configuration."));
                SendEventValueReceived();
                return;
            }

            int selectedPoolId;
            SetValuesToControls(out selectedPoolId);

            // BeginLoad and EndLoad bracket the optional device read, whose reply is counted
            // through m_requestCount and arrives later in AddValue.
            BeginLoad(0);
            // The read happens only for a valid pool and a known device whose firmware passes the
            // first version check; firmware that also passes the later check uses the pool op code
            // instead.
            if (selectedPoolId >= 0 && systemConfig != null && systemConfig.Device != null &&
                VersionTools.IsFirmwareVersion(systemConfig.Device.SWVersion, ">=", "02000215"))
            {
                uint LoadBalancingModeOpCode = LOAD_BALANCING_MODE_OP_CODE;
                if (VersionTools.IsFirmwareVersion(systemConfig.Device.SWVersion, ">=", "02000300"))
                {
                    LoadBalancingModeOpCode = POOL_LOAD_BALANCING_MODE_OP_CODE;
                }
                {
                    var v3 = SystemConfigCollection.GetSystemConfigAndSCDevice(Info.IDynParentControl.IResourceView.Targets.Devices.First().URL.ID);
                    // The pool address comes from the first target device's PoolID; if that device
                    // is missing or the lookup throws, it stays 0.
                    ushort PoolAddress = 0; //Default pool

                    try
                    {
                        var scdev = systemConfig.GetDeviceByUrlID(Info.IDynParentControl.IResourceView.Targets.Devices.First().URL.ID);
                        if (scdev != null)
                        {
                            PoolAddress = (ushort)scdev.PoolID;

                        }
                    }
                    catch { }

                    m_requestCount++;
                    systemConfig.Device.ReadDeviceValue((OpCode)LoadBalancingModeOpCode, PoolAddress, GetValueOptions());
                }
            }
            EndLoad();
        }

        /// <summary>
        /// Returns the number of write requests issued, 0 or 1, which SaveValues adds to
        /// m_requestCount.
        /// </summary>
        private int SetMode(IDevice dev, int mode)
        {
            ISystemConfig systemConfig = GetSystemConfigBySCDevice(dev.URL.ID);
            if (systemConfig == null)
            {
                return 0;
            }

            var scDevice = systemConfig.SCDeviceCollection.GetDeviceByUrlID(dev.URL.ID);
            if (scDevice == null)
            {
                return 0;
            }

            /// <remarks>
            /// The /mode gathered from SCDeviceCollection was not updated unless the webservice was restarted. 
            /// Hence object is updated via an Xpath query in-order to reflect the latest changes. /// </remarks>
            string xpathMode = GetXpathMode(scDevice);
            systemConfig.SetValue(xpathMode, mode.ToString(), GetValueOptions());

            return 1;
        }

        /// <summary>
        /// Returns 0 when the device is not in the current configuration, otherwise 2 for the
        /// address and target writes.
        /// </summary>
        private int SetTarget(IDevice dev, PrefStorage val, bool secondary = false)
        {
            ISystemConfig systemConfig = GetSystemConfigBySCDevice(dev.URL.ID);
            if (systemConfig == null)
            {
                return 0;
            }

            var scDevice = systemConfig.SCDeviceCollection.GetDeviceByUrlID(dev.URL.ID);
            if (scDevice == null)
            {
                return 0;
            }

            /// <remarks>
            /// The /prefstorage gathered from SCDeviceCollection was not updated unless the webservice was restarted. 
            /// Hence object is updated via an Xpath query in-order to reflect the latest changes. /// </remarks>
            string xpathAddress = secondary ? GetXpathSecondaryAddress(scDevice) : GetXpathPrimaryAddress(scDevice);
            systemConfig.SetValue(xpathAddress, val.Url, GetValueOptions());

            string xpathTarget = secondary ? GetXpathSecondaryTarget(scDevice) : GetXpathPrimaryTarget(scDevice);
            systemConfig.SetValue(xpathTarget, val.TargetID, GetValueOptions());

            return 2;
        }

        /// <summary>
        /// For every target device that is in the current configuration, writes only the child
        /// values that changed and have one value across all devices. An Off ("-1") selection
        /// removes the whole /primary or /secondary node, and any other value is split into address
        /// and target. The control stays disabled during the loop.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();

            SetControlEnabled(false);


            var devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            for (int i = 0; i < devices.Count; i++)
            {
                var dev = devices[i];

                if (dev == null)
                {
                    continue;
                }

                var systemConfig = GetSystemConfigBySCDevice(dev.URL.ID);
                if (systemConfig == null)
                {
                    continue;
                }

                var scDevice = systemConfig.SCDeviceCollection.GetDeviceByUrlID(dev.URL.ID);
                if (scDevice == null)
                {
                    continue;
                }

                // Mode is saved only without pool support, matching the hidden Mode control in
                // that case.
                if (!m_systemConfigSupportPools)
                {
                    var slaveMode = GetSlave(Controls.Mode);
                    int mode;
                    if (slaveMode.IsValueChanged && !slaveMode.MultipleValue
                        && int.TryParse(slaveMode.ValueString, out mode))
                    {
                        m_requestCount += SetMode(dev, mode);
                    }
                }

                var primarySlave = GetSlave(Controls.Primary);
                if (primarySlave.IsValueChanged && !primarySlave.MultipleValue)
                {
                    int val;
                    if (int.TryParse(primarySlave.ValueString, out val) && val == (int)Modes.Off)
                    {
                        systemConfig.RemoveValue(GetXpathPrimary(scDevice), GetValueOptions());
                        m_requestCount++;
                    }
                    else
                    {
                        m_requestCount += SetTarget(dev, new PrefStorage(primarySlave.ValueString));
                    }
                }

                var secondarySlave = GetSlave(Controls.Secondary);
                // Also requires Secondary to be visible, so a secondary hidden by the pool
                // settings is never written.
                if (secondarySlave.Visible && secondarySlave.IsValueChanged && !secondarySlave.MultipleValue)
                {
                    int val;
                    if (int.TryParse(secondarySlave.ValueString, out val) && val == (int)Modes.Off)
                    {
                        systemConfig.RemoveValue(GetXpathSecondary(scDevice), GetValueOptions());
                        m_requestCount++;
                    }
                    else
                    {
                        m_requestCount += SetTarget(dev, new PrefStorage(secondarySlave.ValueString), true);
                    }
                }
            }
            SetControlEnabled(true);
            EndSave();
        }


        /// <summary>
        /// Handles device replies. They are ignored in Error or Freeze state, when value or options
        /// are null, or when the id cannot be parsed; unmatched op codes are not counted but still
        /// pass through the automatic check and CheckReceiveStatus.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Error ||
                State == ControlState.Freeze)
            {
                return;
            }

            if (vo == null || val == null)
            {
                return;
            }

            uint opcode = 0;
            ushort addressLow = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref addressLow))
            {
                return;
            }

            if (opcode == LOAD_BALANCING_MODE_OP_CODE)
            {
                ReceivedCount++;
                m_loadBalancingMode = (int)val;
            }
            else if (opcode == POOL_LOAD_BALANCING_MODE_OP_CODE)
            {
                ReceivedCount++;
                // The pool op code carries the mode in the top byte: 0x01000000 shifted right by
                // 24 gives 1. val must be a boxed int for either cast.
                m_loadBalancingMode = (int)val >> 24;
            }

            if (m_loadBalancingMode == 1) // automatic
            {
                SetTargetInAutomaticMode();
            }
            CheckReceiveStatus();
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Changes made while values are being loaded are ignored, so filling the controls does
            // not mark the control as changed.
            if (State == ControlState.Loading)
            {
                return;
            }
            int intval;
            if (GetKey(iDynControl) == Controls.Mode && int.TryParse(iDynControl.ValueString, out intval))
            {
                // Selecting All locks both target controls, and any other mode unlocks them.
                GetSlave(Controls.Primary).AlwaysDisabled = intval == (int)Modes.All;
                GetSlave(Controls.Secondary).AlwaysDisabled = intval == (int)Modes.All;

                if (!m_systemConfigSupportPools)
                {
                    if (intval != (int)Modes.All)
                    {
                        string primaryValueString = GetSlave(Controls.Primary).ValueString;
                        string secondaryAddressString = GetSlave(Controls.Secondary).ValueString;

                        // For Restricted or Failover with both targets "Off", the mode is switched
                        // to All, the only mode that needs no primary target (see ValidGuiValues).
                        if (intval != (int)Modes.Preferred && primaryValueString == secondaryAddressString)
                        {
                            if (primaryValueString == ((int)Modes.Off).ToString())
                            {
                                iDynControl.ValueString = ((int)Modes.All).ToString();
                            }
                        }
                    }
                }
            }
            // Any change outside loading marks the composite control as changed, including changes
            // to Primary and Secondary.
            IsValueChanged = true;
        }

        /// <summary>
        /// Adds the validation message to the control's errors when the values are rejected.
        /// </summary>
        public override bool IsValidData()
        {
            string message = null;
            bool ret = ValidGuiValues(ref message);
            if (!ret)
            {
                AddErrorMessage(message);
            }
            return ret;
        }

        public bool ValidGuiValues(ref string message)
        {
            if (m_loadBalancingMode != 1) // 1 == automatic
            {
                string valModeString = GetSlave(Controls.Mode).ValueString;

                int valMode;
                int valPrimary;

                if (int.TryParse(valModeString, out valMode) &&
                    int.TryParse(GetSlave(Controls.Primary).ValueString, out valPrimary) &&
                    valPrimary == (int)Modes.Off)
                {
                    switch (valMode)
                    {
                        case (int)Modes.Restricted:
                        case (int)Modes.Preferred:
                        case (int)Modes.Failover:
                            // Report error
                            message = tr("Primary target is a required value and cannot be set to 'Off'.");
                            return false;
                    }
                }
            }
            return true;
        }
    }
}
