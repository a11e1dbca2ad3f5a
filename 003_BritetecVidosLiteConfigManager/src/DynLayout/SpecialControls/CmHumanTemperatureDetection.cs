/*
 * Reads human temperature detection settings from every target device, caches them per device,
 * shows the values of one selected camera channel in a dynamic form and writes back only the
 * settings the user edited. LoadValues starts stage 1, which reads permissions and global settings
 * on each device. ValueForwarderDoneRead counts the answers, and when all have arrived
 * ProcessReceivedValuesFromValueForwarder stores them. It then starts stage 2, which reads the
 * profile and the per-channel settings, sized by each device's channel count. After stage 2,
 * InitGUI sets units, ranges, values and enable state. OnValueChanged records edited keys in
 * m_changedControls and adjusts dependent ranges, and SaveValues writes those keys from the cache
 * for the channel held in m_lastSelectedCamera.
 */
#region using

using System;
using System.IO;
using System.Net.Http;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
#endregion using

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Manages access to HTD device settings.
    /// </summary>
    public class CmHumanTemperatureDetection : DynControlManager<object>
    {
        /// <summary>
        /// Keys of the form's controls. Both capability dictionaries are looked up with these
        /// constants, so each string here must equal the key added for that setting in the
        /// constructor.
        /// </summary>
        public class CIDs
        {
            public const String Camera = "Camera";
            public const String Profile = "Profile";
            public const String DetectionThresholdMode = "DetectionThresholdMode";
            public const String DetectionThreshold = "DetectionThreshold";
            public const String MinimumDetectionSize = "MinimumDetectionSize";
            public const String WorkingPointMode = "WorkingPointMode";
            public const String WorkingPoint = "WorkingPoint";
            public const String WorkingPointTemperatureMode = "WorkingPointTemperatureMode";
            public const String WorkingPointTemperature = "WorkingPointTemperature";
            public const String AveragePersonTemperature = "AveragePersonTemperature";
            public const String ReferenceDeviceSurfaceTemperatureThreshold = "ReferenceDeviceSurfaceTemperatureThreshold";
            public const String ReferenceDeviceActualSurfaceTemperature = "ReferenceDeviceActualSurfaceTemperature";
            public const String AlarmThresholdMode = "AlarmThresholdMode";
            public const String AlarmThreshold = "AlarmThreshold";
            public const String TargetFalsePositiveRatio = "TargetFalsePositiveRatio";
            public const String RandomAlarmRatio = "RandomAlarmRatio";
            public const String ClosedFaceTracksCacheCapacity = "ClosedFaceTracksCacheCapacity";
            public const String ClosedFaceTracksShrinkInterval = "ClosedFaceTracksShrinkInterval";
            public const String ProposalUpdateInterval = "ProposalUpdateInterval";
            public const String OutlierRatio = "OutlierRatio";
            public const String ClosedFaceTracksCacheTimeout = "ClosedFaceTracksCacheTimeout";
            public const String TargetOperationalModeID = "TargetOperationalModeID";
            public const String TargetPersonProcessingMode = "TargetPersonProcessingMode";
            public const String DigitalOutputMode = "DigitalOutputMode";
            public const String NumberOfLicensedHTDChannels = "NumberOfLicensedHTDChannels";
            public const String TemperatureUnit = "TemperatureUnit";
            public const String CameraSetupMode = "CameraSetupMode";
            public const String Permissions = "Permissions";
        }

        #region ClassInfo
        /// <summary>
        /// Built once by GetClassInfo and then shared by all instances.
        /// </summary>
        private static ClassInfo m_classInfo;

        /// <summary>
        /// Implements <see cref="DynLayout.ClassInfo.CreateControlDelegate"/>
        /// </summary>
        /// <param name="a">New properties</param>
        /// <returns>New control</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            // The attributes are not read, so every instance starts with empty caches that
            // LoadValues fills.
            return new CmHumanTemperatureDetection();
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <returns>Instance of CmHumanTemperatureDetection</returns>
        public static IDynControl CreateDynControlParams()
        {
            return new CmHumanTemperatureDetection();
        }

        /// <summary>
        /// Returns an instance of ClassInfo.
        /// </summary>
        /// <returns>Instance of ClassInfo</returns>
        public static ClassInfo GetClassInfo()
        {
            // Created lazily on the first call, and later calls return the same object; the
            // desktop and web factories both point to CreateDynControl.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.SetName("CmHumanTemperatureDetection");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }

            return m_classInfo;
        }
        #endregion ClassInfo

        #region Properties
        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// The Camera control's value parsed as an integer. It is the 1-based channel index used as
        /// the key into each device's Profile and HTDSettings dictionaries.
        /// </summary>
        private int SelectedCameraIndex
        {
            get
            {
                return GuardedConvert.ToInt32(GetSlave(CIDs.Camera).ValueString);
            }
        }
        #endregion Properties

        #region Members

        // RCP+ command numbers of the HTD values.
        private const ushort CmdHtdPermissions = 0xE237;
        private const ushort CmdHtdSettings = 0xE238;
        private const ushort CmdHtdGlobalSettings = 0xE239;
        private const ushort CmdHtdProfile = 0xE23A;

        // RCP+ op codes for reading and writing the HTD values.
        private const OpCode OpReadHtdPermissions = (OpCode)0xE2370430u;
        private const OpCode OpWriteHtdPermissions = (OpCode)0xE2370431u;
        private const OpCode OpReadHtdSettings = (OpCode)0xE2380C30u;
        private const OpCode OpWriteHtdSettings = (OpCode)0xE2380C31u;
        private const OpCode OpReadHtdGlobalSettings = (OpCode)0xE2390C30u;
        private const OpCode OpWriteHtdGlobalSettings = (OpCode)0xE2390C31u;
        private const OpCode OpReadHtdProfile = (OpCode)0xE23A0430u;
        private const OpCode OpWriteHtdProfile = (OpCode)0xE23A0431u;

        /// <summary>
        /// Per-device cache of everything read during a load. InitControls fills the form from it,
        /// and SaveValues updates it and writes from it.
        /// </summary>
        CmHumanTemperatureDetection.DeviceValueCollection m_deviceValueCollection = new CmHumanTemperatureDetection.DeviceValueCollection();

        // Holds IDs of all controls being modified in this dialog by the user.
        HashSet<String> m_changedControls = new HashSet<String>();

        /// <summary>
        /// Channel shown in the form, kept across reloads so that a reload after saving returns to
        /// the same channel. SaveValues writes to this index, and InitCameraList resets it to 1
        /// when the new list has fewer channels.
        /// </summary>
        int m_lastSelectedCamera = 1;

        /// <summary>
        /// Tag, type, allowed raw ranges and GUI divisor of each per-channel setting, keyed by
        /// control ID. Where a setting has two ranges, range 0 or range 1 is chosen by the related
        /// mode control.
        /// </summary>
        Dictionary<String, RcppTaggedValueCapabilities> m_tvcHtdSettings = new Dictionary<String, RcppTaggedValueCapabilities>();
        Dictionary<String, RcppTaggedValueCapabilities> m_tvcHtdGlobalSettings = new Dictionary<String, RcppTaggedValueCapabilities>();

        /// <summary>
        /// Tag-to-type maps used to decode raw answers into tagged values. They are built from the
        /// capability dictionaries in the constructor.
        /// </summary>
        Dictionary<ushort, Type> m_valDescrHtdSettings = new Dictionary<ushort, Type>();
        Dictionary<ushort, Type> m_valDescrHtdGlobalSettings = new Dictionary<ushort, Type>();

        /// <summary>
        /// Snapshot of the target devices taken in LoadValues, iterated in both load stages.
        /// </summary>
        List<IDevice> m_devices;

        /// <summary>
        /// 0 before the first load, 1 while permissions and global settings are read, 2 while
        /// profiles and per-channel settings are read.
        /// </summary>
        int m_loadValuesStage =0;

        /// <summary>
        /// Taken from the first cached device's TemperatureUnit setting; a non-zero value selects
        /// the Fahrenheit display.
        /// </summary>
        bool m_fahrendheit = false;

        /// <summary>
        /// Lets InitControlRanges run once. InitGUI clears it when the unit changes, so the bounds
        /// are recomputed with the new scale.
        /// </summary>
        bool m_controlRangesInitialized = false;

        // Set when any device's answer in the current stage reports a receive error.
        bool m_receiveErrorSeen = false;
        #endregion Members

        #region Constructors

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public CmHumanTemperatureDetection()
            : base()
        {
            m_control = new object();

            // Temperature ranges are raw device values shown in °C after division by 1000, so
            // 36000 shows as 36. The negative range goes with mode 0 and the positive range with
            // mode 1; InitControls picks the mode from the sign of the stored value.
            m_tvcHtdSettings.Add("DetectionThreshold", new RcppTaggedValueCapabilities(1, typeof(int), new List<VRange>() { new VRange(-15000, -200), new VRange(23000, 38000) }, Decimal.One));
            // A GUI divisor of 10 makes SetMinMaxRange show the raw bounds 0..999 as 0..99.9.
            m_tvcHtdSettings.Add("MinimumDetectionSize", new RcppTaggedValueCapabilities(2, typeof(int), new List<VRange>() { new VRange(0, 999) }, (Decimal)10));
            m_tvcHtdSettings.Add("WorkingPointMode", new RcppTaggedValueCapabilities(10, typeof(int), new List<VRange>() { new VRange(0, 1) }, Decimal.One));
            m_tvcHtdSettings.Add("WorkingPoint", new RcppTaggedValueCapabilities(11, typeof(int), new List<VRange>() { new VRange(23200, 42800) }, Decimal.One));
            m_tvcHtdSettings.Add("WorkingPointTemperature", new RcppTaggedValueCapabilities(12, typeof(int), new List<VRange>() { new VRange(-5000, -100), new VRange(20000, 45000) }, Decimal.One));
            m_tvcHtdSettings.Add("AveragePersonTemperature", new RcppTaggedValueCapabilities(13, typeof(int), new List<VRange>() { new VRange(30000, 40000) }, Decimal.One));
            m_tvcHtdSettings.Add("ReferenceDeviceSurfaceTemperatureThreshold", new RcppTaggedValueCapabilities(14, typeof(int), new List<VRange>() { new VRange(25000, 35000) }, Decimal.One));
            m_tvcHtdSettings.Add("ReferenceDeviceActualSurfaceTemperature", new RcppTaggedValueCapabilities(15, typeof(int), new List<VRange>() { new VRange(33000, 37000) }, Decimal.One));
            m_tvcHtdSettings.Add("AlarmThresholdMode", new RcppTaggedValueCapabilities(20, typeof(int), new List<VRange>() { new VRange(0, 1) }, Decimal.One));
            m_tvcHtdSettings.Add("AlarmThreshold", new RcppTaggedValueCapabilities(21, typeof(int), new List<VRange>() { new VRange(200, 15000), new VRange(28000, 43000) }, Decimal.One));
            // A GUI divisor of 10000 shows the raw bounds 1000..400000 as 0.1..40.
            m_tvcHtdSettings.Add("TargetFalsePositiveRatio", new RcppTaggedValueCapabilities(22, typeof(int), new List<VRange>() { new VRange(1000, 400000) }, (Decimal)10000));
            m_tvcHtdSettings.Add("RandomAlarmRatio", new RcppTaggedValueCapabilities(23, typeof(int), new List<VRange>() { new VRange(0, 400000) }, (Decimal)10000));
            m_tvcHtdSettings.Add("ClosedFaceTracksCacheCapacity", new RcppTaggedValueCapabilities(31, typeof(int), new List<VRange>() { new VRange(20, 5000) }, Decimal.One));
            m_tvcHtdSettings.Add("ClosedFaceTracksShrinkInterval", new RcppTaggedValueCapabilities(32, typeof(int), new List<VRange>() { new VRange(2, 32) }, Decimal.One));
            m_tvcHtdSettings.Add("ProposalUpdateInterval", new RcppTaggedValueCapabilities(33, typeof(int), new List<VRange>() { new VRange(1, 20) }, Decimal.One));
            m_tvcHtdSettings.Add("OutlierRatio", new RcppTaggedValueCapabilities(34, typeof(int), new List<VRange>() { new VRange(0, 40) }, Decimal.One));
            m_tvcHtdSettings.Add("ClosedFaceTracksCacheTimeout", new RcppTaggedValueCapabilities(35, typeof(int), new List<VRange>() { new VRange(0, 1440) }, Decimal.One));
            m_tvcHtdSettings.Add("TargetOperationalModeID", new RcppTaggedValueCapabilities(40, typeof(int), new List<VRange>() { new VRange(0, 18) }, Decimal.One));
            m_tvcHtdSettings.Add("TargetPersonProcessingMode", new RcppTaggedValueCapabilities(41, typeof(int), new List<VRange>() { new VRange(0, 1) }, Decimal.One));
            m_tvcHtdSettings.Add("DigitalOutputMode", new RcppTaggedValueCapabilities(50, typeof(int), new List<VRange>() { new VRange(0, 1) }, Decimal.One));

            // Every per-channel tag is decoded as an int.
            foreach (KeyValuePair<String, RcppTaggedValueCapabilities> kvp in m_tvcHtdSettings)
            {
                m_valDescrHtdSettings.Add(kvp.Value.Tag, typeof(int));
            }

            // This entry has no range list. InitControlRanges walks only the per-channel
            // dictionary, so no global setting gets min/max bounds from this class.
            m_tvcHtdGlobalSettings.Add("NumberOfLicensedHTDChannels", new RcppTaggedValueCapabilities(0, typeof(int)));
            m_tvcHtdGlobalSettings.Add("TemperatureUnit", new RcppTaggedValueCapabilities(1, typeof(int), new List<VRange>() { new VRange(0, 1) }, Decimal.One));
            m_tvcHtdGlobalSettings.Add("CameraSetupMode", new RcppTaggedValueCapabilities(2, typeof(int), new List<VRange>() { new VRange(0, 1) }, Decimal.One));

            foreach (KeyValuePair<String, RcppTaggedValueCapabilities> kvp in m_tvcHtdGlobalSettings)
            {
                m_valDescrHtdGlobalSettings.Add(kvp.Value.Tag, typeof(int));
            }
        }

        /// <summary>
        /// Bit flags of the Permissions value. CheckEnableControls and OnValueChanged test single
        /// bits; for example, 4097 (4096 | 1) allows profile changes and detection threshold
        /// changes.
        /// </summary>
        [Flags]
        public enum PrivilegesEn : int
        {
            SetDetectionThresholds = 1,
            SetWorkingPointValue = 2,
            SetWorkingPointMode = 4,
            SetWorkingPointTemperature = 8,
            SetAlarmThresholdValue = 16,
            SetAlarmThresholdMode = 32,
            SetTargetFalsePositiveRatio = 64,
            ChangeHistory = 128,
            ResetToDefaults = 256,
            InspectHistory = 512,
            SetTargetOperationalMode = 1024,
            ConfigureHotspotAreas = 2048,
            SetHTDProfile = 4096,
        }

        #endregion Constructors

        #region Methods

        #region ValueForwarder
        /// <summary>
        /// Runs once every device has answered the current stage. In stage 1 it stores permissions
        /// and decodes global settings for each device, then starts the stage 2 reads. In stage 2
        /// it stores the profile and settings of each channel, then builds the form through
        /// InitGUI.
        /// </summary>
        private void ProcessReceivedValuesFromValueForwarder(bool knocker = false)
        {
            foreach (var item in m_devices)
            {
                // Stage 2 reads HTDGlobalSettings from this entry, so it relies on receiving the
                // same entry that stage 1 filled.
                var n_deviceValueCollection = m_deviceValueCollection.CreateAddValueCollection(item);
                RcpPlusValue _value = null;

                int n_profiles = 0;
                switch (m_loadValuesStage)
                {
                    case 1:
                        // Permissions
                        _value = item.GetDeviceValue(CmdHtdPermissions);
                        if (_value != null)
                        {
                            n_deviceValueCollection.Permissions = _value.GetUInt32(0);
                        }
                        // HTDGlobalSettings
                        _value = item.GetDeviceValue(CmdHtdGlobalSettings);
                        if (_value != null)
                        {
                            n_deviceValueCollection.HTDGlobalSettings = new RcppTaggedValues(m_valDescrHtdGlobalSettings, _value.GetByteArray());
                        }
                        break;
                    case 2:
                        // Global tag 0 is the licensed channel count. For example, 2 stores
                        // channels 1 and 2, and 0 stores nothing for that device.
                        n_profiles = GuardedConvert.ToUInt16(n_deviceValueCollection.HTDGlobalSettings.Get(0));
                        if (n_profiles > 0)
                        {
                            // Profiles
                            _value = item.GetDeviceValue(CmdHtdProfile);
                            if (_value != null)
                            {
                                // Channels are numbered from 1, matching the Camera values built
                                // by InitCameraList.
                                for (ushort i = 1; i <= n_profiles; i++)
                                {
                                    n_deviceValueCollection.Profile.Add(i, _value.GetInt(i));
                                }
                            }
                            // HTDSettings
                            _value = item.GetDeviceValue(CmdHtdSettings);
                            if (_value != null)
                            {
                                for (ushort i = 1; i <= n_profiles; i++)
                                {
                                    n_deviceValueCollection.HTDSettings.Add(i, new RcppTaggedValues(m_valDescrHtdSettings, _value.GetByteArray(i)));
                                }                            
                            }
                        }
                        break;
                }
            }
            switch (m_loadValuesStage)
            {
                case 1:
                    // The counter is reset before the new tasks start, so ValueForwarderDoneRead
                    // compares only stage 2 answers with RequestCount.
                    m_loadValuesStage = 2;
                    ReceivedCount = 0;
                    foreach (var item in m_devices)
                    {
                        var n_deviceValueCollection = m_deviceValueCollection.CreateAddValueCollection(item);
                        // Each device requests as many items as it has licensed channels, so
                        // devices with different counts get differently sized reads.
                        uint n_profiles = GuardedConvert.ToUInt16(n_deviceValueCollection.HTDGlobalSettings.Get(0));
                        
                        List<ForwarderValue> values = new List<ForwarderValue>()
                        {
                            // Profiles
                            new ForwarderValue(OpReadHtdSettings, 1, n_profiles),
                            // HTDSettings
                            new ForwarderValue(OpReadHtdProfile, 1, n_profiles)
                        };

                        // Each task reports to ValueForwarderDoneRead; the task object itself is
                        // not kept.
                        new ValueForwarderLoadTask(this, item, values, ValueForwarderDoneRead);
                    }
                    break;
                case 2:
                    // All data is now cached, so the form is built from it.
                    InitGUI();
                    break;
            }
        }
        /// <summary>
        /// Callback for each finished read task of either stage, ignored while the control is
        /// frozen. It counts the answers, and when ReceivedCount equals RequestCount it either
        /// shows an error in the group or processes the stage.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            AddErrorMessages(args);
            foreach (var value in args.Values)
            {
                // The flag stays set for the rest of the load, so an error in an earlier device's
                // answer still blocks processing when the last answer arrives.
                if (value.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    m_receiveErrorSeen = true;
                }
            }

            ReceivedCount++;

            if (ReceivedCount == RequestCount)
            {
                Boolean _readData = m_receiveErrorSeen;
                foreach (var item in m_devices)
                {
                    if (!_readData)
                    {
                        // A receive error in any answer of this stage (m_receiveErrorSeen) stops
                        // processing and shows the error in the group instead of partial data.
                        foreach (var value in args.Values)
                        {
                            if (value.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                ReadWriteError = true;
                                _readData = true;
                            }
                        }
                    }
                }
                // On an error nothing from this stage is stored and the next stage is not started.
                if (_readData)
                {
                    ReadWriteError = true;
                    SetErrorMessageInGroup(ParentControl);
                }
                else
                {
                    ProcessReceivedValuesFromValueForwarder();
                }
            }
        }
        #endregion ValueForwarder

        /// <summary>
        /// Starts reading the HTD permissions and global settings from all target devices.
        /// </summary>
        public override void LoadValues()
        {
            // Clears the cached values and the edited keys first, so nothing from a previous load
            // mixes into the new one.
            Reset();
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            m_loadValuesStage = 1;
            ReceivedCount = 0;
            // This is the only place the flag is reset, so it covers both stages of one load.
            m_receiveErrorSeen = false;

            // The same request list is sent to every device, since these values exist once per
            // device rather than once per channel.
            List<ForwarderValue> values = new List<ForwarderValue>()
            {
                // Permissions
                new ForwarderValue(OpReadHtdPermissions, 0, 1),
                // HTDGlobalSettings
                new ForwarderValue(OpReadHtdGlobalSettings, 0, 1)
            };

            foreach (var item in m_devices)
            {
                new ValueForwarderLoadTask(this, item, values, ValueForwarderDoneRead);
            }
        }

        /// <summary>
        /// Reacts to a value change of an input control.
        /// </summary>
        /// <param name="iDynControl">Control</param>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // The flag is cleared on the child control; the manager's own change state is set
            // through SetValueChanged instead.
            iDynControl.IsValueChanged = false;

            string n_key = GetKey(iDynControl);
            RcppTaggedValueCapabilities n_tvc = null;
            int n_newIndex = 0;
            PrivilegesEn n_perm = 0;
            
            // If the devices report different permissions, no bits are assumed, so every
            // permission-gated control ends up disabled.
            if (!GetSlave("Permissions").MultipleValue)
            {
                n_perm = (PrivilegesEn)GuardedConvert.ToUInt32(GetSlave("Permissions").ValueString, 10);
            }

            switch (n_key)
            {
                case CIDs.Camera:
                    // If there are unsaved edits and the user chooses to save, the parent's save
                    // starts and the camera switch goes no further. If the user declines, the
                    // edits are dropped by clearing the edited keys and resetting the other
                    // controls.
                    if (ShallSaveValues())
                    {
                        return;
                    }
                    m_changedControls.Clear();

                    IsValueChanged = false;
                    foreach (KeyValuePair<String, IDynControl> pair in m_registeredControlsByKey)
                    {
                        String n_key2 = GetKey(pair.Value);
                        if (n_key2 != n_key)
                        {
                            pair.Value.Reset();
                        }
                    }
                    // The new index is stored before InitControls reads that channel's values from
                    // the cache; no device is read again.
                    m_lastSelectedCamera = SelectedCameraIndex;
                    InitControls();
                    CheckEnableControls();
                    break;
                case CIDs.Profile:
                    m_changedControls.Clear();

                    foreach (KeyValuePair<String, IDynControl> pair in m_registeredControlsByKey)
                    {
                        String n_key2 = GetKey(pair.Value);
                        if (n_key2 != n_key)
                        {
                            pair.Value.Reset();
                        }
                    }
                    // A profile change is never kept as a pending edit. Yes saves it at once, and
                    // because the edited keys were just cleared, only the profile is written. No
                    // restores the control and reloads everything from the devices.
                    DialogResult n_result = TopMostMessageBox.Show(tr("Changing profile need immediately save before continue configuration."),
                        FormsDynTabPage.InfoText.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null);
                    if (n_result == DialogResult.Yes)
                    {
                        m_changedControls.Add(CIDs.Profile);
                        SetValueChanged();
                        Info.IDynParentControl.SaveValues();                        
                    }
                    else
                    {
                        IsValueChanged = false;
                        GetSlave(CIDs.Profile).Reset();
                        Info.IDynParentControl.LoadValues();                        
                    }
                    break;
                // Values params
                case CIDs.DetectionThresholdMode:
                    SetValueChanged();
                    if (m_tvcHtdSettings.TryGetValue(CIDs.DetectionThreshold, out n_tvc))
                    {
                        // Mode 0 selects the negative range (-15000..-200) and any other mode the
                        // positive range (23000..38000). The value moves to the new range's
                        // minimum so it stays valid; for example, switching to 1 sets 23000.
                        n_newIndex = GuardedConvert.ToUInt32(iDynControl.ValueString, 10) == 0 ? 0 : 1;
                        SetMinMaxRangeScale(GetSlave(CIDs.DetectionThreshold), n_tvc, n_newIndex);
                        GetSlave(CIDs.DetectionThreshold).ValueString = n_tvc.Range[n_newIndex].MinVal.ToString();
                    }
                    break;
                case CIDs.WorkingPointTemperatureMode:
                    SetValueChanged();
                    if (m_tvcHtdSettings.TryGetValue(CIDs.WorkingPointTemperature, out n_tvc))
                    {
                        // Same rule for the working point temperature: mode 0 uses -5000..-100,
                        // any other mode 20000..45000.
                        n_newIndex = GuardedConvert.ToUInt32(iDynControl.ValueString, 10) == 0 ? 0 : 1;
                        SetMinMaxRangeScale(GetSlave(CIDs.WorkingPointTemperature), n_tvc, n_newIndex);
                        GetSlave(CIDs.WorkingPointTemperature).ValueString = n_tvc.Range[n_newIndex].MinVal.ToString();
                    }
                    break;
                case CIDs.WorkingPointMode:
                    SetValueChanged();
                    // The working point is editable only when its mode is not "0" and the
                    // SetWorkingPointValue bit is set, the same rule CheckEnableControls applies.
                    GetSlave(CIDs.WorkingPoint).AlwaysDisabled = (iDynControl.ValueString == "0" || !n_perm.HasFlag(PrivilegesEn.SetWorkingPointValue));
                    break;
                case CIDs.AlarmThresholdMode:
                    SetValueChanged();
                    
                    Boolean n_enabled = true;
                    // The values match the ATM constants. "0" (auto) disables the threshold. "10"
                    // (relative) uses range 0, 200..15000. "11" (absolute) uses range 1,
                    // 28000..43000. Any other value keeps the threshold enabled with range 0.
                    switch (iDynControl.ValueString)
                    {
                        case "0":
                            n_enabled = false;
                            break;
                        case "10":
                            n_newIndex = 0;
                            break;
                        case "11":
                            n_newIndex = 1;
                            break;
                    }
                    GetSlave(CIDs.AlarmThreshold).AlwaysDisabled = (!n_enabled || !n_perm.HasFlag(PrivilegesEn.SetAlarmThresholdValue));

                    // Even in auto mode the threshold is given range 0 and its minimum of 200.
                    if (m_tvcHtdSettings.TryGetValue(CIDs.AlarmThreshold, out n_tvc))
                    {
                        SetMinMaxRangeScale(GetSlave(CIDs.AlarmThreshold), n_tvc, n_newIndex);
                        GetSlave(CIDs.AlarmThreshold).ValueString = n_tvc.Range[n_newIndex].MinVal.ToString();
                    }
                    break;
                case CIDs.Permissions:
                    SetValueChanged();
                    // Permission bits were edited, so the enable state of the gated controls is
                    // recomputed.
                    CheckEnableControls();
                    break;
                default:
                    SetValueChanged();
                    break;
            }
            // Every handled key is recorded. The mode controls and Camera are not in the
            // capability dictionaries, so SaveValues skips them; a detection or working point
            // temperature mode reaches the device only through the sign of its threshold value.
            m_changedControls.Add(n_key);
        }

        /// <summary>
        /// Called once stage 2 has finished.
        /// </summary>
        private void InitGUI()
        {
            // Scale temperatures
            KeyValuePair<IDevice, ValueCollection> n_vc = m_deviceValueCollection.FirstOrDefault();
            Boolean n_oldState = m_fahrendheit;
            // The unit comes from the first cached device only, global tag 1.
            m_fahrendheit = GuardedConvert.ToInt32(n_vc.Value.HTDGlobalSettings.Get(1)) != 0;
            if (m_fahrendheit != n_oldState)
            {
                m_controlRangesInitialized = false;
            }
            // The seven temperature controls share one scale and offset. Raw 36000 shows as 36 °C,
            // or as 36000 / 555.56 + 32 ≈ 96.8 °F, the same formula that scale() uses for the
            // bounds.
            if (m_fahrendheit)
            {
                foreach (var item in GetSlaves(new String[] { CIDs.DetectionThreshold, CIDs.WorkingPoint,
                    CIDs.WorkingPointTemperature, CIDs.AveragePersonTemperature, CIDs.ReferenceDeviceSurfaceTemperatureThreshold,
                    CIDs.ReferenceDeviceActualSurfaceTemperature, CIDs.AlarmThreshold }))
                {
                    item.SetAttribute("unit", "°F");
                    item.SetAttribute("scale", "555.56");
                    item.SetAttribute("offset", "32");
                }
            }
            else
            {
                foreach (var item in GetSlaves(new String[] { CIDs.DetectionThreshold, CIDs.WorkingPoint,
                    CIDs.WorkingPointTemperature, CIDs.AveragePersonTemperature, CIDs.ReferenceDeviceSurfaceTemperatureThreshold,
                    CIDs.ReferenceDeviceActualSurfaceTemperature, CIDs.AlarmThreshold }))
                {
                    item.SetAttribute("unit", "°C");
                    item.SetAttribute("scale", "1000");
                    item.SetAttribute("offset", "0");
                }
            }
            // The order matters. The camera list sets the Camera value that InitControls reads,
            // ranges are set before values, and the enable check reads the mode and permission
            // values that InitControls has just set.
            InitCameraList();
            InitControlRanges();
            InitControls();
            CheckEnableControls();
            SendEventValueReceived();
        }
        /// <summary>
        /// Adds the choices "1" to "n" to the value map for each device, where n is that device's
        /// licensed channel count.
        /// </summary>
        private void InitCameraList()
        {
            int n_numCameras = 0;
            var n_vm = new ValueMapCreator();
            
            foreach (ValueCollection n_vc in m_deviceValueCollection.Values)
            {
                n_numCameras = GuardedConvert.ToInt32(n_vc.HTDGlobalSettings.Get(0));
                for (int i = 1; i <= n_numCameras; i++)
                {
                    n_vm.Add(i.ToString());
                }
            }
            
            // The map is created for the number of devices, and the number of items it reports
            // decides whether a camera is selected.
            GetSlave(CIDs.Camera).SetAttribute("valuemap", n_vm.Create(m_devices.Count()));
            n_numCameras = n_vm.GetItemsCount(m_devices.Count());
            if (n_numCameras > 0)
            {
                // For example, if channel 3 was selected but only 2 channels are now listed, the
                // selection falls back to 1.
                if (n_numCameras < m_lastSelectedCamera)
                {
                    m_lastSelectedCamera = 1;
                }
                GetSlave(CIDs.Camera).ValueString = m_lastSelectedCamera.ToString();
            }
        }

        /// <summary>
        /// Initializes matching rcppUI controls with current device settings.
        /// </summary>
        private void InitControls()
        {
            // Holds the control indices which have to be disabled.
            HashSet<String> disabledControls = new HashSet<String>();

            // Each device's values are added in turn to the same controls, always for the channel
            // given by SelectedCameraIndex.
            foreach(ValueCollection n_vc in m_deviceValueCollection.Values)
            {
                int n_intValue = 0,
                    n_alarmValue = 0,
                    n_alarmThreshold = 0;
                RcppTaggedValueCapabilities n_tvcAlarmThreshold = null;

                // The profile stored for the selected channel.
                GetSlave(CIDs.Profile).AddValue("", n_vc.Profile[SelectedCameraIndex], null);

                foreach(KeyValuePair<String, RcppTaggedValueCapabilities> kvp in m_tvcHtdSettings)
                {
                    // A tag missing on any device hides that control below; hiding uses the union
                    // over all devices.
                    Object n_value = n_vc.HTDSettings[SelectedCameraIndex].Get(kvp.Value.Tag);
                    
                    if (n_value == null)
                    {
                        disabledControls.Add(kvp.Key);
                        continue;
                    }
                    n_intValue = (int)n_value;

                    IDynControl n_control = GetSlave(kvp.Key);
                    switch (kvp.Key)
                    {
                        // The sign selects the mode. A negative value sets mode "0" with range 0,
                        // and any other value sets mode "1" with range 1; for example, -500 gives
                        // mode 0 and 30000 gives mode 1.
                        case CIDs.DetectionThreshold:
                            if (n_intValue < 0)
                            {
                                GetSlave(CIDs.DetectionThresholdMode).ValueString = "0";
                                SetMinMaxRangeScale(n_control, kvp.Value, 0);
                            }
                            else
                            {
                                GetSlave(CIDs.DetectionThresholdMode).ValueString = "1";
                                SetMinMaxRangeScale(n_control, kvp.Value, 1);
                            }
                            n_control.AddValue("", n_intValue, null);
                            continue;
                        case CIDs.WorkingPointTemperature:
                            if (n_intValue < 0)
                            {
                                GetSlave(CIDs.WorkingPointTemperatureMode).ValueString = "0";
                                SetMinMaxRangeScale(n_control, kvp.Value, 0);
                            }
                            else
                            {
                                GetSlave(CIDs.WorkingPointTemperatureMode).ValueString = "1";
                                SetMinMaxRangeScale(n_control, kvp.Value, 1);
                            }
                            n_control.AddValue("", n_intValue, null);
                            continue;
                        // The alarm mode and threshold are only collected here and handled after
                        // the loop, because the displayed mode depends on both values.
                        case CIDs.AlarmThresholdMode:
                            n_alarmValue = n_intValue;
                            continue;
                        case CIDs.AlarmThreshold:
                            n_alarmThreshold = n_intValue;
                            n_tvcAlarmThreshold = kvp.Value;
                            continue;
                        case CIDs.WorkingPoint:
                        case CIDs.ReferenceDeviceSurfaceTemperatureThreshold:
                        case CIDs.ReferenceDeviceActualSurfaceTemperature:
                            n_control.AddValue("", n_intValue, null);
                            continue;
                    }
                    n_control.AddValue("", n_intValue, null);
                }

                // The device stores the alarm mode only as off or on, so the displayed mode is
                // derived. Off gives auto (0). On with a threshold of at most 15000, the top of
                // range 0, gives relative (10); otherwise it gives absolute (11). For example, on
                // with 500 gives 10, and on with 36500 gives 11.
                if (n_tvcAlarmThreshold != null)
                {
                    UInt32 n_index = ATM_Auto;
                    if (n_alarmValue != 0)
                    {
                        if (n_alarmThreshold <= (int)n_tvcAlarmThreshold.Range[0].MaxVal)
                        {
                            n_index = ATM_Relative;
                        }
                        else
                        {
                            n_index = ATM_Absolute;
                        }
                    }
                    GetSlave(CIDs.AlarmThresholdMode).AddValue("", n_index, null);
                    IDynControl n_control = GetSlave(CIDs.AlarmThreshold);
                    SetMinMaxRangeScale(n_control, n_tvcAlarmThreshold, n_index == ATM_Absolute ? 1 : 0);
                    n_control.AddValue("", n_alarmThreshold, null);
                }
                // The global settings and permissions of each device are added as well.
                foreach (KeyValuePair<String, RcppTaggedValueCapabilities> kvp in m_tvcHtdGlobalSettings)
                {
                    GetSlave(kvp.Key).AddValue("", n_vc.HTDGlobalSettings.Get(kvp.Value.Tag), null);
                }
                GetSlave(CIDs.Permissions).AddValue("", n_vc.Permissions, null);
            }

            // The detection threshold mode is shown or hidden together with its threshold.
            foreach (KeyValuePair<String, RcppTaggedValueCapabilities> kvp in m_tvcHtdSettings)
            {
                Boolean n_enabled = !disabledControls.Contains(kvp.Key);

                GetSlave(kvp.Key).Visible = n_enabled;
                switch (kvp.Key)
                {
                    case CIDs.DetectionThreshold:
                        GetSlave(CIDs.DetectionThresholdMode).Visible = n_enabled;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the min/max bounds once per unit. Single-range temperatures are scaled by the unit.
        /// The three dual-range settings get their bounds once the mode is known, in InitControls
        /// or OnValueChanged. All others are divided by their GUI divisor.
        /// </summary>
        private void InitControlRanges()
        {
            if (m_controlRangesInitialized)
            {
                return;
            }
            m_controlRangesInitialized = true;

            foreach (KeyValuePair<String, RcppTaggedValueCapabilities> kvp in m_tvcHtdSettings)
            {
                IDynControl n_control = GetSlave(kvp.Key);
                switch (kvp.Key)
                {
                    case CIDs.WorkingPoint:
                    case CIDs.AveragePersonTemperature:
                    case CIDs.ReferenceDeviceSurfaceTemperatureThreshold:
                    case CIDs.ReferenceDeviceActualSurfaceTemperature:
                        SetMinMaxRangeScale(n_control, kvp.Value, 0);
                        break;
                    case CIDs.DetectionThreshold:
                    case CIDs.AlarmThreshold:
                    case CIDs.WorkingPointTemperature:
                        // Will conigure later
                        break;
                    default:
                        SetMinMaxRange(n_control, kvp.Value, 0);
                        break;
                }
            }


            // Timeout choices are "No timeout" for 0, then every 5 minutes up to 1440, shown as
            // hours:minutes. For example, 95 becomes "01:35" and 1440 becomes "24:00", for 289
            // entries in all.
            ValueMapCreator n_vm = new ValueMapCreator();
            n_vm.Add(tr("No timeout"), "0");
            for (int i = 5; i <= 1440; i += 5)
            {
                int n_hour = i / 60;
                int n_minute = i - n_hour * 60;
                n_vm.Add(String.Format("{0:d2}:{1:d2}", n_hour, n_minute), i.ToString());
            }
            GetSlave(CIDs.ClosedFaceTracksCacheTimeout).SetAttribute("valuemap", n_vm.Create(1));
        }

        /// <summary>
        /// Each listed control is disabled when its permission bit is missing; if the devices
        /// report different permissions, all of them are disabled. Controls not listed here keep
        /// their state.
        /// </summary>
        private void CheckEnableControls()
        {
            PrivilegesEn n_perm = 0;
            if (!GetSlave("Permissions").MultipleValue)
            {
                n_perm = (PrivilegesEn)GuardedConvert.ToUInt32(GetSlave("Permissions").ValueString, 10);
            }

            GetSlave(CIDs.Profile).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetHTDProfile);
            GetSlave(CIDs.DetectionThresholdMode).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetDetectionThresholds);
            GetSlave(CIDs.DetectionThreshold).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetDetectionThresholds);
            GetSlave(CIDs.WorkingPointMode).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetWorkingPointMode);
            GetSlave(CIDs.WorkingPoint).AlwaysDisabled = (!n_perm.HasFlag(PrivilegesEn.SetWorkingPointValue) || GetSlave(CIDs.WorkingPointMode).ValueString == "0");
            GetSlave(CIDs.WorkingPointTemperatureMode).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetWorkingPointTemperature);
            GetSlave(CIDs.WorkingPointTemperature).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetWorkingPointTemperature);
            GetSlave(CIDs.AlarmThresholdMode).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetAlarmThresholdMode);
            GetSlave(CIDs.AlarmThreshold).AlwaysDisabled = (!n_perm.HasFlag(PrivilegesEn.SetAlarmThresholdValue) || GetSlave(CIDs.AlarmThresholdMode).ValueString == "0");
            GetSlave(CIDs.TargetFalsePositiveRatio).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetTargetFalsePositiveRatio);
            GetSlave(CIDs.TargetOperationalModeID).AlwaysDisabled = !n_perm.HasFlag(PrivilegesEn.SetTargetOperationalMode);
        }

        /// <summary>
        /// Uses scale(), so the bounds follow the current unit, and the invariant culture keeps '.'
        /// as the decimal separator. For example, 30000..40000 gives "30"/"40" in °C, or about
        /// 86/104 in °F.
        /// </summary>
        private void SetMinMaxRangeScale(IDynControl _idc, RcppTaggedValueCapabilities capabilities, int rangeIndex)
        {
            _idc.SetAttribute("minval", scale((int)capabilities.Range[rangeIndex].MinVal).ToString(System.Globalization.CultureInfo.InvariantCulture));
            _idc.SetAttribute("maxval", scale((int)capabilities.Range[rangeIndex].MaxVal).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Divides the raw bounds by the GUI divisor as decimals; for example, 1000..400000 with a
        /// divisor of 10000 gives "0.1" and "40".
        /// </summary>
        private void SetMinMaxRange(IDynControl _idc, RcppTaggedValueCapabilities capabilities, int rangeIndex)
        {
            _idc.SetAttribute("minval", ((Decimal)((int)capabilities.Range[rangeIndex].MinVal) / capabilities.GUIScale).ToString(System.Globalization.CultureInfo.InvariantCulture));
            _idc.SetAttribute("maxval", ((Decimal)((int)capabilities.Range[rangeIndex].MaxVal) / capabilities.GUIScale).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The same conversion as the scale and offset attributes set in InitGUI, so the bounds
        /// agree with the displayed values.
        /// </summary>
        private float scale(int val)
        {
            if (m_fahrendheit)
            {
                return (float)val / 555.56f + 32f;
            }
            else
            {
                return (float)val / 1000f;
            }
        }

        /// <summary>
        /// Returns true only when the user chose to save and the parent's save was started. It
        /// returns false when there are no pending edits or when the user declines, and the caller
        /// then carries on and discards the edits.
        /// </summary>
        private Boolean ShallSaveValues()
        {
            if (!IsValueChanged)
            {
                return false;
            }
            DialogResult n_result = TopMostMessageBox.Show(tr("Settings contain unsaved changes.") + "\n" + FormsDynTabPage.InfoText.DoYouWantToSave,
                FormsDynTabPage.InfoText.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null);
            if (n_result != DialogResult.Yes)
            {
                return false;
            }
            Info.IDynParentControl.SaveValues();
            return true;
        }

        /// <summary>
        /// Writes the changed settings to all devices.
        /// </summary>
        public override void SaveValues()
        {
            // The writes are issued between BeginSave and EndSave, and each write increments
            // m_requestCount.
            BeginSave();

            // Writes apply only to the camera index whose values are shown, on every device.
            int n_selectedCamera = m_lastSelectedCamera;
            // Every cached device gets the same edited values.
            foreach (var n_deviceItem in m_deviceValueCollection)
            {
                ValueCollection n_vc = n_deviceItem.Value;

                #region HTD Profile
                if (m_changedControls.Contains(CIDs.Profile))
                {
                    m_requestCount++;
                    // The profile is written with the channel number as the index.
                    n_deviceItem.Key.WriteDeviceValue(OpWriteHtdProfile, (ushort)n_selectedCamera,
                        GuardedConvert.ToInt32(GetSlave(CIDs.Profile).ValueString), GetValueOptions());
                }
                #endregion

                #region HTD settings
                Boolean n_update = false;
                // Only edited tags are overwritten in the cached tagged values, but the whole
                // array of the channel is written, so unchanged tags are sent with the values read
                // at load time.
                foreach (KeyValuePair<String, RcppTaggedValueCapabilities> iter2 in m_tvcHtdSettings)
                {
                    if (m_changedControls.Contains(iter2.Key))
                    {
                        n_update = true;
                        int n_value = 0;
                        var n_idc = GetSlave(iter2.Key) as IDynNumeric;
                        if (n_idc != null)
                        {
                            // decimal.ToInt32 drops any fractional part of the control's value.
                            n_value = decimal.ToInt32(n_idc.ValueDecimal);
                        }
                        else
                        {
                            n_value = GuardedConvert.ToInt32(GetSlave(iter2.Key).ValueString);
                        }

                        switch (iter2.Key)
                        {
                            case CIDs.AlarmThresholdMode:
                                // The device gets 0 for auto and 1 for relative (10) or absolute
                                // (11). The choice between relative and absolute survives only
                                // through the range the threshold value falls in.
                                n_value = (Int64)n_value != 0 ? 1 : 0;
                                break;
                        }
                        n_vc.HTDSettings[n_selectedCamera].Set(iter2.Value.Tag, n_value);
                    }
                }
                if (n_update)
                {
                    m_requestCount++;
                    n_deviceItem.Key.WriteDeviceValue(OpWriteHtdSettings, (ushort)n_selectedCamera,
                        n_vc.HTDSettings[n_selectedCamera].GetArray(), GetValueOptions());
                }
                #endregion

                // The flag is reused for the global settings of the same device.
                n_update = false;
                foreach (KeyValuePair<String, RcppTaggedValueCapabilities> iter2 in m_tvcHtdGlobalSettings)
                {
                    if (m_changedControls.Contains(iter2.Key))
                    {
                        n_update = true;
                        n_vc.HTDGlobalSettings.Set(iter2.Value.Tag, GuardedConvert.ToInt32(GetSlave(iter2.Key).ValueString));
                    }
                }
                if (n_update)
                {
                    m_requestCount++;
                    // Global settings exist once per device, so index 0 is used.
                    n_deviceItem.Key.WriteDeviceValue(OpWriteHtdGlobalSettings, (ushort)0,
                        n_vc.HTDGlobalSettings.GetArray(), GetValueOptions());
                }

                if (m_changedControls.Contains(CIDs.Permissions))
                {
                    // The permission bits are parsed from the control as a decimal number, cached,
                    // then written.
                    n_vc.Permissions = GuardedConvert.ToUInt32(GetSlave(CIDs.Permissions).ValueString, 10);
                    m_requestCount++;
                    n_deviceItem.Key.WriteDeviceValue(OpWriteHtdPermissions, (ushort)0, n_vc.Permissions, GetValueOptions());
                }
            }
            EndSave();
        }

        /// <summary>
        /// Resets data.
        /// </summary>
        public override void Reset()
        {
            // The per-device cache and the edited keys are cleared before the base reset.
            m_deviceValueCollection.Clear();
            m_changedControls.Clear();

            base.Reset();
        }

        public override void Freeze(Boolean on)
        {
            base.Freeze(on);
        } // Freeze

        #endregion Methods

        #region Localization

        /// <summary>
        /// Translations are looked up under this class's name.
        /// </summary>
        private static String tr(String text)
        {
            return Translator.Translate("CmHumanTemperatureDetection", text);
        }

        #endregion Localization

        
        #region Sub Classes / Structures

        /// <summary>
        /// Per-device map of ValueCollection. It is enumerated as IDevice to ValueCollection pairs
        /// in InitGUI and SaveValues.
        /// </summary>
        public class DeviceValueCollection : DeviceValueCollectionBase<CmHumanTemperatureDetection.ValueCollection>
        {

        }


        /// <summary>
        /// Cached answers of one device. Profile and settings are keyed by channel index from 1;
        /// global settings and permission bits exist once per device.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public Dictionary<int, int> Profile = new Dictionary<int, int>();
            public Dictionary<int, RcppTaggedValues> HTDSettings = new Dictionary<int,RcppTaggedValues>();
            public RcppTaggedValues HTDGlobalSettings;
            public UInt32 Permissions;            
        }
        #endregion

        // These constants are used for setting the AlarmThresholdMode UI control.
        private const UInt32 ATM_Auto = 0;
        private const UInt32 ATM_RelativeOrAbsolute = 1;
        /// <summary>
        /// Relative selects range 0 of AlarmThreshold and absolute selects range 1, both in
        /// InitControls and in OnValueChanged.
        /// </summary>
        private const UInt32 ATM_Relative = 10;
        private const UInt32 ATM_Absolute = 11;
    }
}
