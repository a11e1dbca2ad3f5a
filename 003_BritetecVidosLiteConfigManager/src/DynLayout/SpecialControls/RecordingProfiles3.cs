/*
 * Drives the recording-profile page for the selected cameras and devices. It reads each device's
 * encoder profile table and its primary and secondary recording profiles through value forwarder
 * load tasks, then merges the values of all cameras into ten shared ProfileSettings. Where cameras
 * disagree, a stream number becomes the 0xFF marker, a name becomes the Multiple marker and any
 * other field gets its ...Multiple flag. The selected tab's profile is shown in the registered
 * child controls, and SaveValues writes the edited values back to the cameras. One instance acts
 * as master: it owns the tab (index) control and does the device reads, while slave instances
 * registered under the "Master" key share the master's ProfileSettings array and fill their
 * controls once the master has merged. Reads finish when m_receivedCount reaches
 * m_forwarderTasksCount, and that target grows whenever a second read step is started for newer
 * firmware.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.RcppTools.Recorder;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// A dynamic-layout control manager that coordinates registered child controls by key. Keys
    /// prefixed "PR." or "SR." belong to the primary or secondary recording, while keys without a
    /// prefix, such as StreamProfile1 or Name, are shared by both recordings.
    /// </summary>
    public class RecordingProfiles3 : DynControlManager<Object>
    {
        /// <summary>
        /// Stays Standalone until RegisterControl sees a "Master" key or a tab attribute. A slave
        /// never sets its own mode; its master sets it to Slave in RegisterControl.
        /// </summary>
        private MasterMode          m_mode = MasterMode.Standalone;
        /// <summary>
        /// Set only on slaves. It gives them access to the master's tab control, per-coder flags
        /// and encoder profile names.
        /// </summary>
        private RecordingProfiles3  m_master;
        /// <summary>
        /// Set on the master once all reads are merged. A slave's LoadValues checks it to decide
        /// whether to fill its GUI at once or wait for the master to call InitSlave.
        /// </summary>
        private bool                m_valuesReceived = false;
        /// <summary>
        /// Completion counter for asynchronous forwarder tasks. Each done callback increments it,
        /// and work finishes only when it equals m_forwarderTasksCount. Both counters are reset
        /// before each load or save batch.
        /// </summary>
        private int                 m_receivedCount = 0;
        /// <summary>
        /// Starts at the device count and is incremented for each second-step read that
        /// ValueForwarderDoneRead queues, so the second round is awaited too.
        /// </summary>
        private int                 m_forwarderTasksCount = 0;
        /// <summary>
        /// Guards the one-time filling of the alarm, motion, video-loss and remote-alarm valuemaps
        /// in LoadValues. RegisterControl clears it so newly registered controls get their
        /// valuemaps.
        /// </summary>
        private bool                m_firstInitDone = false;
        /// <summary>
        /// The tab (IDynIndex) control whose valuemap lists the profile names. Only the master
        /// holds it; slaves reach it through DynIndexTab.
        /// </summary>
        private IDynIndex           m_indexControl = null;
        /// <summary>
        /// True only when the lowest firmware version among the devices is below 1536. Otherwise
        /// the video loss controls are neither filled nor enabled or disabled.
        /// </summary>
        private bool                m_videoLossAlarmEnabled = false;

        /// <summary>
        /// Number of profiles (tabs). Profile index 0..9 corresponds to profile number 1..10 in
        /// valuemaps and device data.
        /// </summary>
        private const int ProfileCount = 10;
        /// <summary>
        /// Primary recording is index 0 and secondary is index 1, matching the Recording enum.
        /// </summary>
        private const int RecordingCount = 2;

        /// <summary>
        /// Device value whose first entry tells ValueForwarderDoneRead whether a device uses
        /// per-coder encoder profiles. It is only requested from devices with SWVersionInt 1616 or
        /// higher.
        /// </summary>
        private const OpCode CoderSpecificEncProf = (OpCode)211486768;

        /// <summary>
        /// Stored as ProfileName by CombineRecordingProfileSettings when cameras disagree on a
        /// profile's name.
        /// </summary>
        private const string Multiple = "###Multiple###";

        #region Implementation of DynControlManager

        /// <summary>
        /// Backing store for m_guiControls. Null means the controls must be reattached from
        /// m_registeredControlsByKey.
        /// </summary>
        private GuiControls[] m_guiControlsArray = null;

        /// <summary>
        /// Maps each ControlID member name to its value. GetControlID uses it to turn the part of a
        /// control key after the dot into a ControlID.
        /// </summary>
        private Dictionary<string, ControlID> m_controlIDByName = new Dictionary<string, ControlID>();
        /// <summary>
        /// Target devices and cameras; both lists are cleared and refilled at each LoadValues.
        /// </summary>
        private List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> m_devices = new List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>();
        private List<Camera> m_cameras = new List<Camera>();
        /// <summary>
        /// Encoder profile names per camera, keyed by video ID. The key is the profile number 1..8
        /// alone, or, for per-coder devices, the profile number in the low byte with the encoder ID
        /// in the high byte.
        /// </summary>
        private Dictionary<Camera, Dictionary<ushort, string>> m_mpeg4Names = new Dictionary<Camera,Dictionary<ushort,string>>();
        /// <summary>
        /// Whether a device uses per-coder encoder profiles. It is false in VSG mode and for
        /// firmware below 1616, and otherwise taken from the device value read in the first step.
        /// </summary>
        private Dictionary<IDevice, bool> m_profilePerCoder = new Dictionary<IDevice,bool>();

        /// <summary>
        /// Merged settings of all ten profiles. A slave's array is replaced by the master's in
        /// RegisterControl, so both edit the same objects.
        /// </summary>
        private ProfileSettings[] m_profileSettings = new ProfileSettings[ProfileCount];
        /// <summary>
        /// Filled by CheckRecordingConfiguration from the devices' storage classes, starting from
        /// m_recordingAvailable.
        /// </summary>
        public bool[] m_recordingEnabled = new bool[RecordingCount];    // at least one device has recording enabled for stream index
        /// <summary>
        /// Filled in LoadValues from recorder capabilities; a capability that differs between
        /// devices counts as not available.
        /// </summary>
        public bool[] m_recordingAvailable = new bool[RecordingCount];  // all devices have recording enabled for stream index
        /// <summary>
        /// Whether stream valuemaps end with "3=I-frames only". InitGUI decides this from the
        /// firmware version and device types.
        /// </summary>
        private bool m_includeIframes = true;
        /// <summary>
        /// StreamProfile1 and StreamProfile2 controls, attached together with m_guiControlsArray.
        /// Index 0 is stream 1 and index 1 is stream 2.
        /// </summary>
        private IDynControl[] m_streamControls = null;
        /// <summary>
        /// Becomes false as soon as one device has neither audio inputs nor audio outputs.
        /// </summary>
        private bool m_audioAvailable = false;
        /// <summary>
        /// The alarm, video and virtual input counts must agree across devices, or LoadValues sets
        /// them to 0. A count of 0 disables the matching trigger controls.
        /// </summary>
        public int m_alarmInputCount = 0;
        public int m_videoInputCount = 0;
        public int m_virtualInputCount = 0;
        /// <summary>
        /// One bit per alarm input; e.g. 4 inputs give (1 &lt;&lt; 4) - 1 = 0x0F. Bits of
        /// AlarmInputAndRemoteAlarm outside the mask are treated as remote alarms.
        /// </summary>
        public uint m_alarmMask = 0;
        /// <summary>
        /// Lowest firmware version of all target devices. Each feature check compares against it,
        /// so only features that the oldest device passes are offered.
        /// </summary>
        private uint m_fwVersionMin = 0;
        /// <summary>
        /// True when profile 1's stream 1 encoder profile number is 0. In that case the profile
        /// valuemaps start with "Configured by ONVIF", and the recording and alarm profile choices
        /// are disabled.
        /// </summary>
        private bool EncoderProfileConfiguredByONVIF
        {
            get { 
                return (m_profileSettings.Length > 0)
                    && (m_profileSettings[0].StreamProfile.Length > 0)
                    && (m_profileSettings[0].StreamProfile[0] == (byte)0x00);
            }
        }

        /// <summary>
        /// Set by CheckRecordingConfiguration when a device's first recording has the VRM storage
        /// class. On firmware below 1376 it disables the FTP export choice.
        /// </summary>
        public bool m_mangedByVRM = false;
        /// <summary>
        /// Restricts stream valuemaps to stream 1. LoadValues sets it for VSG_H4S devices, and
        /// CheckRecordingConfiguration recomputes it from FrameHalfOnlyOption.
        /// </summary>
        private bool m_singleStream = false;
        /// <summary>
        /// True when any device is a VIP_X16_XF. It limits alarm streams to stream 1 and turns off
        /// the I-frames only choice.
        /// </summary>
        private bool m_VIP_X16_XF = false;
        /// <summary>
        /// Result of SetFtpServerConfigured, which only evaluates it for firmware 1104..1375. It
        /// selects the account link text.
        /// </summary>
        public bool m_ftpServerConfigured = false;
        public string m_ftpServerIpAddress = "0.0.0.0";     // all devices have ftp server set
        /// <summary>
        /// True when any target device is a VSG_H4S. It hides the encoder-related controls and
        /// skips the encoder reads and writes.
        /// </summary>
        public bool m_VSGMode = false;

        /// <summary>
        /// Builds the name-to-ControlID lookup used by GetControlID, and gives every profile index
        /// 0..9 its own ProfileSettings before any read happens.
        /// </summary>
        public RecordingProfiles3()
        {
            m_control = new object();
            this.SupportAutoSave = false;

            // Keys are the enum member names; e.g. "AlarmStream" maps to ControlID.AlarmStream.
            foreach( ControlID cid in Enum.GetValues(typeof(ControlID)) )
                m_controlIDByName.Add(Enum.GetName(typeof(ControlID), cid), cid);

            for( int i = 0; i < RecordingCount; i++ )
                m_recordingEnabled[i] = false;

            for( int i = 0; i < ProfileCount; i++ )
                m_profileSettings[i] = new ProfileSettings(i);
        }

        /// <summary>
        /// Control key names without the PR./SR. prefix, compared in RegisterControl,
        /// DeregisterControl and OnValueChanged.
        /// </summary>
        public class CtrlName
        {
            public const string StreamProfile1              = "StreamProfile1";
            public const string StreamProfile2              = "StreamProfile2";
            public const string RecordingStream             = "RecordingStream";
            public const string RecordingProfile            = "RecordingProfile";
            public const string AlarmStream                 = "AlarmStream";
            public const string AlarmProfile                = "AlarmProfile";
            public const string ProfileName                 = "Name";
            public const string DifferentProfileForPreAlarm = "DifferentProfileForPreAlarm";
        }

        /// <summary>
        /// One set of controls per recording. AttachGuiControls fills the fields by matching the
        /// key part after the dot to a field name, and gives every unmatched field a
        /// DummyDynControl, so callers use the fields without null checks.
        /// </summary>
        public class GuiControls : IReflectionAware
        {
            public IDynControl RecordingStream = null;
            public IDynControl RecordingProfile = null;
            public IDynControl AudioRecording = null;
            public IDynControl MetaRecording = null;
            public IDynControl PreAlarmTime = null;
            public IDynControl PostAlarmTime = null;
            public IDynControl AlarmStream = null;
            public IDynControl AlarmProfile = null;
            public IDynControl DifferentProfileForPreAlarm = null;
            public IDynControl AlarmInput = null;
            public IDynControl MotionAlarm = null;
            public IDynControl VideoLossAlarm = null;
            public IDynControl RemoteAlarm = null;
            public IDynControl AccountName = null;
            public IDynControl DefaultSettings = null;
            public IDynControl Name = null;
            public IDynControl Status = null;

            /// <summary>
            /// Collects every non-null IDynControl field by reflection, so a whole recording's
            /// controls can be cleared, enabled or locked in one pass.
            /// </summary>
            public List<IDynControl> All { 
                get 
                {
                    List<IDynControl> retval = new List<IDynControl>();
                    System.Reflection.FieldInfo[] fields = this.GetType().GetFields();
                    foreach( System.Reflection.FieldInfo fi in fields )
                    {
                        IDynControl c = fi.GetValue(this) as IDynControl;
                        if( c != null )
                            retval.Add(c);
                    }
                    return retval;
                }
            }
        }

        /// <summary>
        /// Attaches the controls on first access, under a lock on this. RegisterControl and
        /// DeregisterControl null the array, so the next access rebuilds it and m_streamControls
        /// from the current registrations.
        /// </summary>
        private GuiControls[] m_guiControls
        {
            get
            {
                lock( this )
                {
                    if( m_guiControlsArray == null )
                    {
                        IDynControl[] streams;
                        m_guiControlsArray = AttachGuiControls(out streams);
                        m_streamControls = streams;
                    }
                    return m_guiControlsArray;
                }
            }
        }

        /// <summary>
        /// Zero-based index of the selected tab, derived from the tab control's 1-based IdIndex. It
        /// is -1 without a tab control, which callers treat as a missing profile.
        /// </summary>
        private int m_currentProfileId
        {
            get
            {
                if (IndexCtrl == null)
                    return -1;
                return IndexCtrl.IdIndex - 1;
            }
        }

        /// <summary>
        /// Attribute names that identify the tab control when it registers. InitTabNames later sets
        /// these same attributes on it.
        /// </summary>
        static string s_valueMap = "valuemap";
        static string s_newTabName = "newTabName";
        static string s_newValueMapKey = "newValueMapKey";
        static string s_canAddTab = "canAddTab";
        static string[] s_tabControlAttributes = new string[] { s_valueMap, s_newTabName, s_newValueMapKey, s_canAddTab };

        /// <summary>
        /// Sorts a registering control into one of three roles: a slave RecordingProfiles3 (key
        /// "Master"), the tab control (registered with one of the tab attributes), or an ordinary
        /// child control handled by the base class.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                // Falls back to the control's own key when no key is passed.
                key = GetKey(iDynControl);
            }

            // A slave registers with key "Master". This instance becomes master, and the slave
            // gets a back reference and the master's ProfileSettings array, so edits in either
            // land in the same objects.
            if( key == "Master" )
            {
                // the Slave control at DYN has only this Master attribute -> make sure ist has unique key
                string slaveKey = "Slave";
                // The tab index is appended so slaves on different tabs do not overwrite each
                // other, e.g. "Slave3". Without an index control every slave uses the key "Slave".
                if( iDynControl.IndexCtrl != null )
                    slaveKey += iDynControl.IndexCtrl.IdIndex;
                m_registeredControlsByKey[slaveKey] = iDynControl;
                m_mode = MasterMode.Master;
                ((RecordingProfiles3)iDynControl).m_mode = MasterMode.Slave;
                ((RecordingProfiles3)iDynControl).m_master = this;
                ((RecordingProfiles3)iDynControl).m_profileSettings = this.m_profileSettings;
                // GUI values must be set by slave
            } 
            else if (s_tabControlAttributes.Contains(attibuteName))
            {
                // Unsubscribing first keeps a repeated registration from attaching OnValueChanged
                // twice.
                m_mode = MasterMode.Master;
                m_indexControl = iDynControl as IDynIndex;
                m_indexControl.valueChanged -= OnValueChanged;
                m_indexControl.valueChanged += OnValueChanged;
                base.RegisterControl(iDynControl, attibuteName, key);
            }
            else
            {
                base.RegisterControl(iDynControl, attibuteName, key);
            }

            // The Name text box's button deletes the current tab (see RemoveClicked).
            if (key == RecordingProfiles3.CtrlName.ProfileName)
            {
                TextBox tb = iDynControl.Control as TextBox;
                if (tb != null)
                {
                    tb.ButtonClicked += RemoveClicked;
                }
            }

            lock ( (object)this )
            {
                // reset GUI controls - at next access they will be recreated
                this.m_guiControlsArray = null;     
            }
            // Makes the next LoadValues refill the alarm-related valuemaps for the new set of
            // controls.
            this.m_firstInitDone = false;
        }

        /// <summary>
        /// Reverses RegisterControl. A slave entry is removed only if it is still the control
        /// stored under its "Slave" key, the tab control is unsubscribed and forgotten, and every
        /// other control goes to the base class.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                key = GetKey(iDynControl);
            }

            if( key == "Master" )
            {
                if( iDynControl.IndexCtrl != null )
                {
                    string slaveKey = "Slave" + iDynControl.IndexCtrl.IdIndex;
                    IDynControl d;
                    // The identity check keeps a newer slave registered under the same key from
                    // being removed.
                    if (m_registeredControlsByKey.TryGetValue(slaveKey, out d) && d == iDynControl)
                    {
                        IDynControl temp;
                        m_registeredControlsByKey.TryRemove(slaveKey, out temp);
                    }
                }
                ((RecordingProfiles3)iDynControl).m_master = null;
            }
            else if (s_tabControlAttributes.Contains(attibuteName) && this.m_indexControl == iDynControl)
            {
                m_indexControl.valueChanged -= OnValueChanged;
                m_indexControl = null;
            }
            else
            {
                base.DeregisterControl(iDynControl, attibuteName, key);
            }

            if (key == RecordingProfiles3.CtrlName.ProfileName)
            {
                TextBox tb = iDynControl.Control as TextBox;
                if (tb != null)
                {
                    tb.ButtonClicked -= RemoveClicked;
                }
            }

            lock ( (object)this )
            {
                // reset GUI controls - at next access they will be recreated
                this.m_guiControlsArray = null;
            }
        }

        /// <summary>
        /// Deletes the tab whose valuemap item value equals the current profile number, using the
        /// master's tab control when this is a slave.
        /// </summary>
        private void RemoveClicked(TextBox.ButtonInfo obj)
        {
            DynIndexTab.DeleteTabPageByItemValue(ProfileNumber);
        }
        /// <summary>
        /// Returns the own tab control, or for a slave the master's; the result may be null when
        /// neither is set.
        /// </summary>
        private IDynIndex DynIndexTab
        {
            get
            {
                var output = this.m_indexControl;
                if (output == null && m_master != null)
                {
                    output = m_master.m_indexControl;
                }
                return output;
            }
        }
        
        /// <summary>
        /// Dispatches on the key part after the dot. A tab-control change rebuilds the tab names.
        /// An edit goes into the current profile through BackupControlValuesRecording. A stream
        /// change also refreshes enable states, stream info and profile valuemaps, in that order.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            if( iDynControl == null )
                return;

            if (iDynControl == m_indexControl)
            {
                // A tab was added, renamed or removed; names and new-tab attributes are recomputed
                // against the tab control's current valuemap.
                InitTabNames(DynIndexTab.ValueMap);
                SetValueChanged();
            }
            else
            {
                string currentControlKey = GetKey(iDynControl);
                string controlIDString = GetControlIDString(currentControlKey);
                ControlID controlID = GetControlID(currentControlKey);
                // Yields 0 for a "PR." key, 1 for an "SR." key and -1 for any other key.
                int recordingID = GetCtrIdRecordingInt(currentControlKey);

                switch (controlIDString)
                {
                case RecordingProfiles3.CtrlName.ProfileName:
                    // A rename writes the new name into both recordings of the current profile and
                    // into the tab's valuemap item; SaveValues takes the names from the tab
                    // valuemap.
                    RecordingProfiles3.RecordingSettings[] recordingSettings = m_profileSettings[this.m_currentProfileId].RecordingSettings;
                    for (int rec = 0; rec < recordingSettings.Length; rec++)
                    {
                        recordingSettings[rec].HDRecordProfile.ProfileName = iDynControl.ValueString;
                    }
                    DynIndexTab?.SetValueMapItemValue(ProfileNumber, iDynControl.ValueString);
                    this.SetValueChanged();
                    break;
                case CtrlName.StreamProfile1:
                case CtrlName.StreamProfile2:
                    this.SetValueChanged();
                    break;
                case RecordingProfiles3.CtrlName.RecordingStream:
                case RecordingProfiles3.CtrlName.AlarmStream:
                    // A stream change alters which controls are usable and which profile list
                    // applies, so enable states, stream info and valuemaps are recomputed after
                    // the value is stored.
                    this.BackupControlValuesRecording(controlID, iDynControl, recordingID);
                    this.CheckEnableControls(true, recordingID);
                    this.SetValueChanged();
                    this.UpdateStreamInfo();
                    this.SetProfileValueMaps();
                    break;
                case RecordingProfiles3.CtrlName.RecordingProfile:
                case RecordingProfiles3.CtrlName.AlarmProfile:
                case RecordingProfiles3.CtrlName.DifferentProfileForPreAlarm:
                    this.BackupControlValuesRecording(controlID, iDynControl, recordingID);
                    this.UpdateStreamInfo();
                    this.SetValueChanged();
                    break;
                case "AudioRecording":
                    this.BackupControlValuesRecording(controlID, iDynControl, recordingID);
                    this.SetValueChanged();
                    break;
                case "AudioRecordingLink":
                    // The audio link only navigates when every device has audio.
                    if (m_audioAvailable)
                        Info.SelectPage("Audio");
                    break;
                case "VideoLossAlarm":
                case "MotionAlarm":
                case "RemoteAlarm":
                case "AccountName":
                case "MetaRecording":
                case "PostAlarmTime":
                case "DifferentProfileForAlarm":
                case "AlarmInput":
                    this.BackupControlValuesRecording(controlID, iDynControl, recordingID);
                    this.SetValueChanged();
                    break;
                case "PreAlarmTime":
                    this.BackupControlValuesRecording(controlID, iDynControl, recordingID);
                    this.CheckEnableControls(true, recordingID);
                    this.SetValueChanged();
                    break;
                case "AccountLink":
                    // From firmware 1376 export targets are accounts; older firmware uses an FTP
                    // server, so the link opens the matching page.
                    if (m_fwVersionMin >= 1376)
                        Info.SelectPage("Accounts");
                    else
                        Info.SelectPage("FTP Posting");
                    break;
                case "DefaultSettings":
                    // Asks for confirmation, then resets this recording of the current profile and
                    // saves immediately.
                    DefaultSettings(this.m_currentProfileId, recordingID);
                    break;
                default:
                    this.SetValueChanged();
                    break;
                }
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new RecordingProfiles3();
        }

        /// <summary>
        /// Creates the shared class descriptor "recordingprofiles3" on first use. Desktop and web
        /// creation both go through CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if( m_classInfo == null )
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("recordingprofiles3");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }
        static ClassInfo m_classInfo = null;

        #region Abstract methods implementation

        /// <summary>
        /// Collects targets and capabilities first. A master or standalone instance then queues one
        /// forwarder load per device; a slave only reports that loading finished and fills its GUI
        /// if the master already has values.
        /// </summary>
        public override void LoadValues()
        {
            // A frozen control keeps its values and only reports that loading finished.
            if( this.State == ControlState.Freeze )
            {
                this.SendEventValueReceived();
                return;
            }

            // Reset clears the per-coder flags and profile names from the previous load before new
            // reads are queued.
            this.Reset();
            SetState(ControlState.Loading);

            // Reading m_guiControls here attaches the controls before any value arrives.
            GuiControls[] guiControls = m_guiControls;

            m_devices.Clear();
            m_cameras.Clear();
            m_cameras.AddRange(Info.IDynParentControl.IResourceView.Targets.Cameras.Cast<Camera>());
            m_devices.AddRange( Info.IDynParentControl.IResourceView.Targets.Devices );

            // Audio counts as available until a device without any audio input or output is found.
            m_audioAvailable = true;
            BoolValueContainer RecAvailable, DualRecAvailable;

            foreach (var device in m_devices )
            {
                switch (device.Type)
                {
                case DeviceType.VIP_X16_XF:
                    m_VIP_X16_XF = true;
                    break;
                case DeviceType.VSG_H4S:
                    m_singleStream = true;
                    m_VSGMode = true;
                    break;
                }

                if (device.Capabilities.AudioInputCount == 0 && device.Capabilities.AudioOutputCount == 0)
                    m_audioAvailable = false;
            }

            m_fwVersionMin = RcppUtil.GetMinimalFirmwareVersion(m_devices);
            m_videoLossAlarmEnabled = (m_fwVersionMin < 1536);

            RecAvailable = new BoolValueContainer();
            DualRecAvailable = new BoolValueContainer();

            // Input counts are taken from the first device with common capabilities. Each later
            // device with a different count sets that count to 0.
            bool first = true;
            foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in m_devices)
            {
                RcppTools.ConfDeviceCapabilities confCap;

                // Each assignment records one device's value in the container. Differing values
                // make MultipleValue true, and the availability computed after the loop treats
                // that as not available.
                if (device.Capabilities.TryGetRcpp(out confCap) && confCap.Recorder.RecorderVersion > 0)
                {
                    // all devices must support the single stream type
                    RecAvailable.Value = confCap.Recorder.SupportedRecorderMode(RecorderModeEn.StandardRecording);
                    DualRecAvailable.Value = confCap.Recorder.SupportedRecorderMode(RecorderModeEn.DualRecording);
                }
                else 
                {
                    // Without recorder capabilities, standard recording is assumed and dual
                    // recording follows the resource view's "dualrecording" placeholder.
                    RecAvailable.Value = true;
                    string placeholder = DynLayoutTools.GetPlaceholderValue(Info.IDynParentControl.IResourceView, "dualrecording");
                    DualRecAvailable.Value = (placeholder == bool.TrueString);
                }

                ConfCapabilityList confCommon;
                if (device.Capabilities.TryGetCommon(out confCommon))
                {
                    if (first)
                    {
                        first = false;
                        m_alarmInputCount = device.Capabilities.DigitalInputCount;
                        m_videoInputCount = device.Capabilities.VideoInputCountNonVirtual;
                        m_virtualInputCount = confCommon.DigitalVirtualInputCount;
                        // Virtual inputs are capped at 4, except for VSG_H4S devices.
                        if (m_virtualInputCount > 4 && device.Type != DeviceType.VSG_H4S)
                            m_virtualInputCount = 4;
                    }
                    else
                    {
                        if (m_alarmInputCount != device.Capabilities.DigitalInputCount)
                            m_alarmInputCount = 0;
                        if (m_videoInputCount != device.Capabilities.VideoInputCountNonVirtual)
                            m_videoInputCount = 0;
                        if (m_virtualInputCount != confCommon.DigitalVirtualInputCount)
                            m_virtualInputCount = 0;
                    }
                }
            }

            // Computed after all devices, so it reflects the agreed alarm input count; e.g. 8
            // inputs give 0xFF.
            m_alarmMask = (uint)((m_alarmInputCount == 0) ? 0 : ((1 << m_alarmInputCount) - 1));

            m_recordingAvailable[0] = !RecAvailable.MultipleValue && RecAvailable.Value;
            m_recordingAvailable[1] = !DualRecAvailable.MultipleValue && DualRecAvailable.Value;

            // Runs once per registration set. The item counts are known at this point, so both
            // recordings' alarm, motion, video-loss and remote-alarm controls get valuemaps such
            // as "1=1|2=2|3=3".
            if( !m_firstInitDone )
            {
                m_firstInitDone = true;
                // at this time m_cameras.Count is available
                // fill valuemaps to slave parameters here
                foreach( IDynControl ctrl in GetSlaves(new string[] { "PR.AlarmInput", "SR.AlarmInput" }) )
                    ctrl.SetAttribute("valuemap", this.CreateValueMap(m_alarmInputCount));
                foreach( IDynControl ctrl in GetSlaves(new string[] { "PR.MotionAlarm", "SR.MotionAlarm" }) )
                    ctrl.SetAttribute("valuemap", this.CreateValueMap(m_videoInputCount));
                foreach( IDynControl ctrl in GetSlaves(new string[] { "PR.VideoLossAlarm", "SR.VideoLossAlarm" }) )
                    ctrl.SetAttribute("valuemap", this.CreateValueMap(m_videoInputCount));
                foreach( IDynControl ctrl in GetSlaves(new string[] { "PR.RemoteAlarm", "SR.RemoteAlarm" }) )
                    ctrl.SetAttribute("valuemap", this.CreateValueMap(m_virtualInputCount));
            }

            switch( m_mode )
            {
            case MasterMode.Standalone:
            case MasterMode.Master:
                // Each device gets one first-step load, so completion waits for m_devices.Count
                // callbacks plus any second steps.
                this.m_receivedCount = 0;
                this.m_forwarderTasksCount = m_devices.Count;
                if( m_cameras.Count > 0 )
                {
                    var svalues = SetForwarderValues();
                    foreach( IDevice device in m_devices )
                    {
                        // A fresh copy per device, so one device's extra value does not end up in
                        // the next device's list.
                        List<ForwarderValue> llist = new List<ForwarderValue>(svalues);
                        if (m_VSGMode)
                        {
                            m_profilePerCoder[device] = false;
                        }
                        else if (device.SWVersionInt >= 1616)
                        {
                            llist.Add(new ForwarderValue(CoderSpecificEncProf, 0, 1, 5000));
                        }
                        else
                        {
                            // Older firmware uses global profiles, so the names of profiles 1..8
                            // are read directly.
                            m_profilePerCoder[device] = false;
                            if (!m_VSGMode)
                                llist.Add(new ForwarderValue(OpCode.VideoH264OverLan, 1, 8, 5000));
                        }

                        new ValueForwarderLoadTask(this, device, llist, ValueForwarderDoneRead);
                    }
                }
                else
                {
                    // With no cameras, nothing is read; the page is locked and loading reports
                    // done at once.
                    ParentControl.LockControl(tr("No configured video line selected."));
                    this.SendEventValueReceived();
                }
                break;
            case MasterMode.Slave:
                // A slave does no reads. It reports done at once and fills its controls only if
                // the master has already merged; otherwise the master calls InitSlave later.
                this.SendEventValueReceived();

                if( m_master.m_valuesReceived && DynIndexTab != null )
                {
                    // Master already populated
                    if( this.m_currentProfileId >= 0 )
                    {
                        InitGUI();
                    }
                    else
                    {
                        LockControls(tr("Missing profile"), tr("Missing profile"));
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Slaves always pass; the master alone runs the pre-alarm memory check for all profiles.
        /// </summary>
        public override bool IsValidData()
        {
            if( this.m_mode == MasterMode.Slave )
                return true;

            return this.CheckSettings();
        }

        /// <summary>
        /// Only the master writes. It creates one save task per device, adds the compression table
        /// and the primary or secondary profile set of each camera, then starts all tasks and
        /// counts their completions in ValueForwarderDoneWrite.
        /// </summary>
        public override void SaveValues()
        {
            if( this.m_mode == MasterMode.Slave )
            {
                this.SendEventValueSaved();
                return;
            }

            SetState(ControlState.Saving);

            ValueForwarderSaveTasks writeTasks = new ValueForwarderSaveTasks(this, m_devices, ValueForwarderDoneWrite);

            // put MPEG-4 settings into camera config
            if (!m_VSGMode)
            {
                foreach (var camera in m_cameras)
                {
                    RcpPlusValue rcpVal = camera.Device.GetDeviceValue(OpCode.CompressionProf);
                    if (rcpVal != null)
                    {
                        // The camera's table is edited in place, for each of the 10 profiles and 2
                        // streams; where cameras disagreed, each camera keeps its own value.
                        byte[] bArr = rcpVal.GetByteArray((ushort)camera.ID);
                        for (int profileIndex = 0; profileIndex < m_profileSettings.Length; profileIndex++)
                        {
                            for (int streamIndex = 0; streamIndex < 2; streamIndex++)
                            {
                                if (m_profileSettings[profileIndex].StreamProfile[streamIndex] != 0xFF)
                                {   // Multiple-Wert -> nicht setzen
                                    VideoH264EncConfigBulk.SetValue(ref bArr, profileIndex + 1, streamIndex, m_profileSettings[profileIndex].StreamProfile[streamIndex]);
                                }
                            }
                        }
                        rcpVal.SetValue((ushort)camera.ID, bArr);
                        writeTasks[camera.Device].Add(ForwarderValue.opWrite, OpCode.CompressionProf, camera.ID);
                    }
                }
            }

            // Profile names come from the tab valuemap, where item value "n" is profile n; e.g.
            // item "3" displayed as "Night" names profile index 2. Profiles without an item get an
            // empty name.
            Dictionary<int, string> profileNames = new Dictionary<int, string>();
            ValueMap currentMap = null;
            object map = m_indexControl?.Get(s_valueMap);
            if (map != null)
            {
                if (map is ValueMap)
                {
                    currentMap = map as ValueMap;
                }
                else
                {
                    // The attribute may hold a ValueMap object or its string form.
                    currentMap = new ValueMap(map.ToString());
                }
                for (int profile = 0; profile < ProfileCount; profile++)
                {
                    profileNames.Add(profile, string.Empty);
                    if (currentMap != null && currentMap.Where(i => i.Value == ((profile + 1).ToString())).Count() > 0)
                    {
                        var valueMapItem = currentMap.Where(i => i.Value == ((profile + 1).ToString())).First();
                        profileNames[profile] = valueMapItem.DisplayString;
                    }
                }
            }

            // write MPEG-4 settings to cameras
            foreach( var camera in m_cameras )
            {
                // Both recordings are visited. A recording is written only when it is enabled and
                // the camera has a profile set for it.
                for( int i = 0; i < RecordingCount; i++ )
                {
                    if (m_recordingEnabled[i])
                    {
                        HDRecordProfiles recordingProfiles = null;
                        if (i == 0)
                        {
                            if (!camera.Device.HDRecordProfiles.ContainsKey((ushort)camera.ID))
                                continue;

                            recordingProfiles = (HDRecordProfiles)camera.Device.HDRecordProfiles[(ushort)camera.ID];
                        }
                        else
                        {
                            if (!camera.Device.HDRecordProfilesSecondary.ContainsKey((ushort)camera.ID))
                                continue;

                            recordingProfiles = (HDRecordProfiles)camera.Device.HDRecordProfilesSecondary[(ushort)camera.ID];
                        }

                        if (recordingProfiles != null)
                        {
                            HDRecordProfile[] hdRecordProfile = recordingProfiles.Profile;
                            if (hdRecordProfile != null)
                            {
                                for (int profile = 0; profile < ProfileCount; profile++)
                                {
                                    // dont write settings if profile was not be fully loaded
                                    if (profile > hdRecordProfile.Length - 1)
                                        continue;

                                    if (null == hdRecordProfile[profile])
                                        continue;

                                    RecordingSettings recSettings = this.m_profileSettings[profile].RecordingSettings[i];

                                    // A name equal to the generated multiple-value text for that
                                    // profile number is not written; any other entry, including an
                                    // empty one, replaces the camera's name.
                                    if (profileNames.ContainsKey(profile) && profileNames[profile] != GetProfileName(profile + 1, true))
                                        hdRecordProfile[profile].ProfileName = profileNames[profile];

                                    // A field is copied only when the cameras agreed on it or the
                                    // user set it, which clears its Multiple flag; otherwise the
                                    // camera keeps its own value. Streams use the 0xFF marker
                                    // instead of a flag.
                                    if (this.m_recordingEnabled[i])
                                    {
                                        if (!recSettings.AlarmRecordingPreAlarmRingFlagMultiple)
                                            hdRecordProfile[profile].ContinuousPreAlarmFlag = recSettings.HDRecordProfile.ContinuousPreAlarmFlag;

                                        if (!recSettings.AudioRecordingDisableFlagMultiple)
                                            hdRecordProfile[profile].AudioRecordingDisableFlag = recSettings.HDRecordProfile.AudioRecordingDisableFlag;

                                        if (!recSettings.MetaRecordingDisableFlagMultiple)
                                            hdRecordProfile[profile].MetaRecordingDisableFlag = recSettings.HDRecordProfile.MetaRecordingDisableFlag;

                                        if (!recSettings.AlarmFileBackupFlagMultiple)
                                            hdRecordProfile[profile].AlarmFileBackupFlag = recSettings.HDRecordProfile.AlarmFileBackupFlag;

                                        if (!recSettings.AlarmRecordingPreAlarmBufferFlagMultiple)
                                        {
                                            hdRecordProfile[profile].AlarmRecordingPreAlarmBufferFlag = recSettings.HDRecordProfile.AlarmRecordingPreAlarmBufferFlag;
                                        }

                                        if (recSettings.HDRecordProfile.PreAlarmStream != 0xFF)
                                            hdRecordProfile[profile].PreAlarmStream = recSettings.HDRecordProfile.PreAlarmStream;

                                        if (recSettings.HDRecordProfile.PostAlarmStream != 0xFF)
                                            hdRecordProfile[profile].PostAlarmStream = recSettings.HDRecordProfile.PostAlarmStream;

                                        if (!recSettings.PostAlarmProfileMultiple)
                                            hdRecordProfile[profile].PostAlarmProfile = recSettings.HDRecordProfile.PostAlarmProfile;

                                        if (!recSettings.PreAlarmTimeMultiple)
                                            hdRecordProfile[profile].PreAlarmTime = recSettings.HDRecordProfile.PreAlarmTime;

                                        if (!recSettings.PostAlarmTimeMultiple)
                                            hdRecordProfile[profile].PostAlarmTime = recSettings.HDRecordProfile.PostAlarmTime;

                                        if (!recSettings.MotionAlarmMultiple)
                                            hdRecordProfile[profile].MotionAlarm = recSettings.HDRecordProfile.MotionAlarm;

                                        if (!recSettings.AlarmInputMultiple)
                                            hdRecordProfile[profile].AlarmInput = recSettings.HDRecordProfile.AlarmInput;

                                        if (!recSettings.VideoLossAlarmMultiple)
                                            hdRecordProfile[profile].VideoLossAlarm = recSettings.HDRecordProfile.VideoLossAlarm;

                                        if (!recSettings.BackUpAccountMultiple)
                                            hdRecordProfile[profile].BackUpAccount = recSettings.HDRecordProfile.BackUpAccount;

                                    }
                                }

                                // The camera's whole profile set, with untouched entries as read,
                                // is serialized and queued as a write for that camera ID.
                                if (i == 0)
                                {   // PR
                                    RcpPlusValue rcpVal = camera.Device.GetDeviceValue(OpCode.PrimaryRecProfileSettings);
                                    if (rcpVal != null)
                                    {
                                        rcpVal.SetValue((ushort)camera.ID, recordingProfiles.Get());
                                        writeTasks[camera.Device].Add(ForwarderValue.opWrite, OpCode.PrimaryRecProfileSettings, camera.ID);
                                    }
                                }
                                if (i == 1)
                                {   // SR
                                    RcpPlusValue rcpVal = camera.Device.GetDeviceValue(OpCode.SecondaryRecProfileSettings);
                                    if (rcpVal != null)
                                    {
                                        rcpVal.SetValue((ushort)camera.ID, recordingProfiles.Get());
                                        writeTasks[camera.Device].Add(ForwarderValue.opWrite, OpCode.SecondaryRecProfileSettings, camera.ID);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The counter is reset just before starting, so each device's write callback counts
            // once.
            m_receivedCount = 0;
            m_forwarderTasksCount = m_devices.Count;

            writeTasks.Start();
        }

        /// <summary>
        /// A read or write error adds its message and locks every registered control with the
        /// current status text.
        /// </summary>
        public override void RWError( string id, ValueOptions vo)
        {
            this.AddErrorMessage( vo.ErrorMessage );
            LockControls( Status.Message, Status.Details );
        }

        public override void Reset()
        {
            // remove all new added readParams and writeParams!!
            base.Reset();
            m_profilePerCoder.Clear();
            m_mpeg4Names.Clear();
            // The getter also attaches the controls; after that, every registered control is
            // re-enabled before new values are applied.
            if( this.m_guiControls != null )
            {
                foreach( IDynControl dc in m_registeredControlsByKey.Values )
                    dc.AlwaysDisabled = false;
                this.m_receivedCount = 0;
                this.m_forwarderTasksCount = 0;
            }
        }

        #endregion

        #region Value/Error/Event Processing

        /// <summary>
        /// Completion of a second-step name read; it counts toward m_forwarderTasksCount in the
        /// same way as a first step.
        /// </summary>
        private void ValueForwarderDoneReadStep2(IDevice device, ValueForwarderEventArgs args)
        {
            if( State == ControlState.Freeze )
                return;

            m_receivedCount++;
            ValueForwarderDoneReadCheck(device, args);
        }

        /// <summary>
        /// First-step completion. For firmware 1616 or higher it reads the per-coder flag and
        /// queues a second read of profile names before the completion check runs.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
                return;

            m_receivedCount++;

            // lese Namen der SD-Streams mit Profilnummer - für 163er FW
            if (device.SWVersionInt >= 1616)
            {
                List<ForwarderValue> llist = new List<ForwarderValue>();
                RcpPlusValue profileValue = device.GetDeviceValue(CoderSpecificEncProf);
                object obj = null;
                if (profileValue != null && profileValue.TryGetValue(0, out obj))
                {
                    // If the flag value is missing, no second step is queued, so no names are read
                    // for that device.
                    bool usePerCoderProfiles = Convert.ToBoolean(obj);
                    // there may be both encoders types (VVF and SD) on a device?
                    if (m_profilePerCoder.ContainsKey(device))
                        m_profilePerCoder[device] = usePerCoderProfiles;
                    else
                        m_profilePerCoder.Add(device, usePerCoderProfiles);

                    ForwarderValue fwval = null;
                    if (!usePerCoderProfiles)
                        fwval = new ForwarderValue(OpCode.VideoH264OverLan, 1, 8, 5000);
                    else
                    {
                        // Collects video IDs for both encoders of each camera, with the profile
                        // 1..8 in the low byte and the encoder ID in the high byte; e.g. encoder
                        // ID 2 gives 0x0201..0x0208.
                        List<ushort> ids = new List<ushort>();
                        var choices = new[] { 1, 2 };
                        foreach (var j in choices)
                            foreach (var pair in device.Camera)
                            {
                                var encoderID = device.GetVideoCoderId((ushort)(pair.Key), j);
                                var startID = (ushort)(1 | (encoderID << 8));
                                ids.AddRange(Enumerable.Range(startID, 8).Select(i => (ushort)i));
                            }

                        // The forwarder starts at the first ID with count 1, and every collected
                        // ID is added as its own number descriptor.
                        fwval = new ForwarderValue(OpCode.VideoH264OverLan, (int)ids.FirstOrDefault(), 1, 5000);

                        foreach (var id in ids)
                            fwval.AddNumDescr(id);
                    }
                    llist.Add(fwval);
                } 
                // The target count is raised before the task starts, so a quick callback cannot
                // make the counts look complete too early.
                if (llist.Count > 0)
                {
                    m_forwarderTasksCount++;
                    new ValueForwarderLoadTask(this, device, llist, ValueForwarderDoneReadStep2);
                }
            }

            // Runs after the second step was queued; because the target was raised, completion
            // also waits for that step.
            ValueForwarderDoneReadCheck(device, args);
        }

        /// <summary>
        /// Runs on the UI thread. When all tasks are done it stores profile names, checks for
        /// receive errors, and then either merges as master or fills the GUI directly.
        /// </summary>
        private void ValueForwarderDoneReadCheck(IDevice device, ValueForwarderEventArgs args)
        {
            if( this.Info.Sync.InvokeRequired )
            {
                // Re-posts itself asynchronously to the synchronizing object's thread and returns;
                // the real work happens in that call.
                this.Info.Sync.BeginInvoke(new Action<IDevice, ValueForwarderEventArgs>(ValueForwarderDoneReadCheck), new object[] { device, args });
                return;
            }

            if (m_receivedCount == m_forwarderTasksCount)
            {
                bool buffer_IO_Error = false;
                // Iterates over a copy of m_devices.
                List<IDevice> temp_devices = new List<IDevice>(m_devices);
                foreach (IDevice dev in temp_devices)
                {
                    //Check for multiProfile1
                    RcpPlusValue multiProfile1Val = dev.GetDeviceValue(OpCode.VideoH264OverLan);
                    if (multiProfile1Val != null)
                    {
                        bool boolVal;
                        // Only devices with a known per-coder flag contribute names.
                        if (m_profilePerCoder.TryGetValue(dev, out boolVal))
                        {
                            foreach (Camera cam in dev.Camera.Values.Cast<Camera>())
                            {
                                if (!m_mpeg4Names.ContainsKey(cam))
                                    m_mpeg4Names[cam] = new Dictionary<ushort, string>();

                                // Each camera can have names for profile numbers 1..8.
                                foreach (byte vcId in Enumerable.Range(1, 8))
                                {
                                    ushort id = vcId;

                                    if (boolVal == true)
                                    {
                                        foreach (var j in new[] { 1, 2 })
                                        {
                                            var encoderID = dev.GetVideoCoderId((ushort)(cam.ID), j);
                                            // Per-coder names are stored under the same combined
                                            // ID that the second step requested, and
                                            // GetProfileValueMap builds the same ID when looking
                                            // them up.
                                            var videoID = (ushort)(id | (encoderID << 8));

                                            object value;
                                            if (multiProfile1Val.TryGetValue(videoID, out value))
                                                m_mpeg4Names[cam][videoID] = UnicodeConverter.DefaultToUTF8((String)value);
                                        }
                                    }
                                    else
                                    {
                                        object value;
                                        if (multiProfile1Val.TryGetValue(id, out value))
                                            m_mpeg4Names[cam][id] = UnicodeConverter.DefaultToUTF8((String)value);
                                    }
                                }
                            }
                        }

                        // Once a receive error is found, the remaining values are not scanned.
                        // Errors on FrameHalfOnlyOption are ignored.
                        if (!buffer_IO_Error)
                        {
                            foreach (var item in args.Values)
                            {
                                if (item.Value.OpCode == OpCode.FrameHalfOnlyOption)
                                    continue;
                                if (item.Value.RcpPlusValueStatus.ReceiveError > 0)
                                {
                                    ReadWriteError = true;
                                    buffer_IO_Error = true;
                                }
                            }
                        }
                    }
                }

                // On an error, the tab list becomes a single "IO Error" item and the method
                // returns before merging, so no partly read data reaches the GUI.
                if (buffer_IO_Error)
                {
                    // update valuemap
                    if (m_indexControl != null)
                        m_indexControl.SetAttribute("valuemap", "-1=IO Error");

                    SetErrorMessageInGroup(ParentControl);
                    return;
                }

                // A standalone instance fills its own controls from the values just read.
                if (m_mode != MasterMode.Master)
                {
                    // get GUI values from stored master values
                    InitGUI();
                }
                else
                {
                    // The order matters: recording availability first, then tab names, then
                    // merging, then the slaves, which read the merged values and the master's tab
                    // control.
                    m_valuesReceived = true;

                    // valuemaps must be created before index ctrl is receiving new values
                    CheckRecordingConfiguration();
                    InitTabNames();

                    CombineRecordingProfileSettings();

                    // ToList takes a snapshot of the registered controls before the slaves run.
                    foreach (var slave in m_registeredControlsByKey.Values.ToList().Where(c => c is RecordingProfiles3))
                    {
                        (slave as RecordingProfiles3).InitSlave();
                    }
                }

                this.SendEventValueReceived();
            }

            if (ReadWriteError)
                AddErrorMessages(args);
        }

        /// <summary>
        /// Called by the master after merging. It attaches this slave's controls and fills them for
        /// its tab, or locks them when the tab gives no profile index.
        /// </summary>
        private void InitSlave()
        {
            var controls = this.m_guiControls;
            if (this.m_currentProfileId >= 0)
            {
                InitGUI();
            }
            else
            {
                LockControls(tr("Missing profile"), tr("Missing profile"));
            }
        }

        /// <summary>
        /// Write completion for one device; callbacks that arrive while loading are ignored. Once
        /// every device has reported, an unsuccessful result in the last callback marks an error,
        /// otherwise saving is reported done.
        /// </summary>
        private void ValueForwarderDoneWrite(IDevice device, ValueForwarderEventArgs args)
        {
            if( this.State == ControlState.Freeze || State == ControlState.Loading )
                return;

            this.m_receivedCount++;
            AddErrorMessages(args);

            if( this.m_receivedCount == this.m_forwarderTasksCount )
            {
                foreach( IDevice device1 in m_devices )
                {
                    if( args.Success == false )
                    {
                        ReadWriteError = true;
                        SetErrorMessageInGroup(ParentControl);  // Fehler mit rotem Rahmen kennzeichnen
                        return;
                    }
                }
                this.SendEventValueSaved();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Builds "&lt;Profile&gt; n", or "&lt;Multiple&gt; n" when multiple is set; e.g. number 3
        /// gives "Profile 3" before translation.
        /// </summary>
        public static string GetProfileName(int number, bool multiple)
        {
            return string.Format(tr("{0} {1}"), multiple ? s_multiple : s_profile, number);
        }
        /// <summary>
        /// Returns the stored name when cameras agree on a non-empty one. Otherwise it builds a
        /// name from the number, using the multiple text when cameras disagree.
        /// </summary>
        private string GetProfileName(int profileNumber, StringValueContainer profileName = null)
        {
            string alt = s_profile;
            if (profileName != null)
            {
                if (profileName.MultipleValue)
                    alt = s_multiple;
                else if (!String.IsNullOrEmpty(profileName.Value))
                    return profileName.Value;
            }
            return string.Format(tr("{0} {1}"), alt, profileNumber);
        }
        public static string GetInvalidProfileName(int number)
        {
            return string.Format(tr("{0} {1}"), s_profileInvalid, number);
        }
        /// <summary>
        /// Feeds each camera's trimmed primary profile name into a value container, so differing
        /// names set MultipleValue. Only primary profiles are consulted.
        /// </summary>
        private StringValueContainer GetProfileNameSVC(int profile)
        {
            StringValueContainer retval = new StringValueContainer();
            foreach (Camera camera in m_cameras)
            {
                HDRecordProfiles recordingProfiles = (HDRecordProfiles)camera.Device.HDRecordProfiles[(ushort)camera.ID];
                if (recordingProfiles != null)
                {
                    HDRecordProfile[] hdRecordProfile = recordingProfiles.Profile;
                    retval.Value = hdRecordProfile[profile].ProfileName.TrimEnd();
                }
            }
            return retval;
        }
        /// <summary>
        /// Returns the agreed name, or a generated one; e.g. index 0 with no names gives "Profile
        /// 1".
        /// </summary>
        private string GetProfileNameFromSVC(int profileIndex, out bool multiple)
        {
            StringValueContainer name = GetProfileNameSVC(profileIndex);
            multiple = name.MultipleValue;
            return (name.MultipleValue || name.Value.Length > 0) ? GetProfileName(profileIndex + 1, name) : GetProfileName(profileIndex + 1);
        }

        /// <summary>
        /// Works in two modes. With the tab control's valuemap, it updates the current profile's
        /// name and finds the first profile number without a tab. Without a valuemap, it builds the
        /// tab list from the device names. In both modes it tells the tab control whether a tab can
        /// be added, and with what name and key.
        /// </summary>
        private void InitTabNames(ValueMap currentMap = null)
        {
            string valueMap = "";
            int profileId = 1;
            bool UseFirstEmptySlot = false;
            string firstFreeProfileName = string.Empty;
            string firstFreeProfileKey = string.Empty;

            for (int index = 0; index < m_profileSettings.Length; index++)
            {
                ValueMapItem currentValue = null;
                if (currentMap != null)
                {
                    // A tab matches a profile when its item value equals the profile number.
                    currentValue = currentMap.Where(vmi => vmi.Value == (profileId).ToString()).DefaultIfEmpty(null).First();
                }
                if (currentMap != null)
                {
                    // The first number without a tab becomes the slot for a new tab, and the scan
                    // stops there.
                    if (currentValue == null)
                    {
                        firstFreeProfileName = GetProfileName(profileId);
                        firstFreeProfileKey = (profileId).ToString();
                        UseFirstEmptySlot = true;
                        break;
                    }
                    if (m_currentProfileId == index)
                    {
                        foreach (var rs in m_profileSettings[index].RecordingSettings)
                        {
                            rs.HDRecordProfile.ProfileName = currentValue.DisplayString;
                        }
                    }
                }
                else
                {
                    StringValueContainer profileName = GetProfileNameSVC(index);
                    // Profiles named on the cameras become tabs; e.g. names on profiles 1 and 3
                    // give "1=...|3=...", and profile 2 is offered as the new tab.
                    if (profileName.MultipleValue || profileName.Value.Length > 0)
                    {
                        if (valueMap.Length > 0)
                        {
                            valueMap += "|";
                        }
                        valueMap += string.Format("{0}={1}", profileId, GetProfileName(profileId, profileName));
                    }
                    else
                    {
                        if (firstFreeProfileName == string.Empty)
                        {
                            firstFreeProfileName = GetProfileName(profileId);
                            firstFreeProfileKey = (profileId).ToString();
                            UseFirstEmptySlot = true;
                        }
                    }
                }
                profileId++;
            }

            if (m_indexControl != null)
            {
                if (string.IsNullOrEmpty(valueMap))
                {
                    // An empty list still gets one item for the tab control.
                    valueMap = "-1=No profiles";
                }
                m_indexControl.SetAttribute(s_canAddTab, UseFirstEmptySlot.ToString().ToLowerInvariant());
                m_indexControl.SetAttribute(s_newTabName, firstFreeProfileName);
                m_indexControl.SetAttribute(s_newValueMapKey, firstFreeProfileKey);
                // The list is pushed only when building from devices or when the tab control holds
                // just its "+" item, so an existing tab list is kept.
                if (currentMap == null || (currentMap.Count == 1 && currentMap.FirstOrDefault().Value == "+"))
                {
                    m_indexControl.SetAttribute(s_valueMap, valueMap);
                }
            }
        }

        /// <summary>
        /// True when any device has one of accounts 1..4 configured with a nonzero type; this
        /// enables the export account choice.
        /// </summary>
        public static bool AccountsActive(IEnumerable<IDevice> devices)
        {
            if (devices == null || devices.Count() == 0)
                return false;
            for (ushort accountIndex = 1; accountIndex < 5; accountIndex++)
            {
                foreach (var device in devices)
                {
                    if (device != null)
                    {
                        RcpPlusValue rcpVal = device.GetDeviceValue(OpCode.ExportConfig);
                        if (rcpVal != null)
                        {
                            byte[] Data = rcpVal.GetByteArray(accountIndex);
                            if (Data != null && Data.Length > 0)
                            {
                                var accountSettings = new ConfAccountSettings(Data, accountIndex);
                                if (accountSettings.Type != 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds "0=&lt;None&gt;" followed by "|n=name" for accounts 1..4. An account appears when
        /// any device has it configured, and shows the multiple text when devices name it
        /// differently.
        /// </summary>
        public static string GetConfAccountSettingsValueMap(IEnumerable<IDevice> devices)
        {
            if (devices == null || devices.Count() == 0)
                return "";

            StringBuilder valueMap = new StringBuilder();
            valueMap.Append("0=");
            valueMap.Append(s_accountNone);
            for (ushort accountIndex = 1; accountIndex < 5; accountIndex++)
            {
                StringValueContainer valuesInColumn = new StringValueContainer();
                foreach (var device in devices)
                {
                    if (device != null)
                    {
                        RcpPlusValue rcpVal = device.GetDeviceValue(OpCode.ExportConfig);
                        if (rcpVal != null)
                        {
                            byte[] Data = rcpVal.GetByteArray(accountIndex);
                            if (Data != null && Data.Length > 0)
                            {
                                var accountSettings = new ConfAccountSettings(Data, accountIndex);
                                if (accountSettings.Type != 0)
                                {
                                    valuesInColumn.Value = accountSettings.Name;
                                }
                            }
                        }
                    }
                }
                if (valuesInColumn.ValueCount > 0)
                {
                    valueMap.Append('|');
                    valueMap.Append(accountIndex);
                    valueMap.Append('=');
                    valueMap.Append(valuesInColumn.MultipleValue ? Translations.Multiple : valuesInColumn.Value);
                }
            }

            return valueMap.ToString();
        }

        /// <summary>
        /// Inverse of GetCtrIdRecordingInt: 0 gives "PR.", 1 gives "SR.", anything else an empty
        /// prefix.
        /// </summary>
        private string GetCtrIdRecordingString(int recordingID)
        {
            switch (recordingID)
            {
                case (int)Recording.PrimaryRec:
                    return "PR.";
                case (int)Recording.SecondaryRec:
                    return "SR.";
                default:
                    return "";
            }
        }

        private int GetCtrIdRecordingInt(string id)
        {
            if( id.StartsWith("PR.") )
                return (int)Recording.PrimaryRec;
            else if( id.StartsWith("SR.") )
                return (int)Recording.SecondaryRec;
            else
                return -1;
        }

        private ControlID GetControlID(string id)
        {
            ControlID ret = ControlID.Unknown;
            if (!m_controlIDByName.TryGetValue(GetControlIDString(id), out ret))
                return ControlID.Unknown;
            else
                return ret;
        }

        /// <summary>
        /// Returns the part after a single dot, or the whole key when it has no dot. A key with
        /// more dots gives an empty string, so GetControlID returns Unknown for it.
        /// </summary>
        private string GetControlIDString(string id)
        {
            string[] sp = id.Split('.');
            if (sp == null)
                return "";
            switch (sp.Length)
            {
            case 1:     return sp[0];
            case 2:     return sp[1];
            default:    return "";
            }
        }

        private string GetProfileID(byte stream)
        {
            int profileNum = GetProfileIDNum(stream);
            return (profileNum == -1) ? "Unknown" : profileNum.ToString();
        }

        /// <summary>
        /// Maps a stream value to the current profile's encoder profile number. 0 (off) stays 0,
        /// streams 1 and 2 take their StreamProfile entry, I-frames only (3) uses stream 1's entry,
        /// and 0xFF passes through. Any other value gives -1.
        /// </summary>
        private int GetProfileIDNum(byte stream)
        {
            RecordingProfiles3.ProfileSettings ps = m_profileSettings[this.m_currentProfileId];

            switch (stream)
            {
            case 0:
                return 0;
            case 1:                             // SD-Stream 1 or VSG In 1
            case 2:                             // SD-Stream 2 or VSG In 2
                if (m_VSGMode)
                    return 1;                   // VSG only has Profile 1
                else
                    return ps.StreamProfile[stream - 1];
            case 3:                             // I-Frame only
                return ps.StreamProfile[0];
            case 255:
                return 255;
            default:
                return -1;
            }
        }

        /// <summary>
        /// Same as GetProfileIDNum but as a byte; -1 and out-of-range values give 0.
        /// </summary>
        private byte GetProfileNo(byte stream)
        {
            try
            {
                int profileNum = GetProfileIDNum(stream);
                if (profileNum >= byte.MinValue && profileNum <= byte.MaxValue)
                    return System.Convert.ToByte(GetProfileIDNum(stream));
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Converts a stream value to a StreamProfile index: 2 gives 1, anything else gives 0.
        /// </summary>
        private int GetStreamIndex(byte stream)
        {
            switch (stream)
            {
            case 2:         return 1;                  // Stream 2
            default:        return 0;                  // Stream 1 & I-Frames
            }
        }

        /// <summary>
        /// One bit per physical stream, so the streams used by one recording can be tested against
        /// another with a bitwise AND.
        /// </summary>
        private int GetStreamMask(byte stream)
        {
            switch (stream)
            {
            case 0:         return 0;   // Off
            case 1:
            case 3:         return 1;   // Stream 1
            case 2:         return 2;   // Stream 2
            default:        return 0;   // Off
            }
        }

        /// <summary>
        /// The reads for one load. Camera ranges start at the lowest camera ID and reach the
        /// highest; e.g. cameras 2 and 5 give start 2 and count 4.
        /// </summary>
        private List<ForwarderValue> SetForwarderValues()
        {
            List<ForwarderValue> retval = new List<ForwarderValue>();
            if (!m_VSGMode)
            {
                // Read all video encoder settings
                retval.Add(new ForwarderValue(OpCode.MPEG4CompressionSettings, 1, 8, 5000));
            }
            int cidMin = 1, cidMax = 1;
            foreach (Camera cam in m_cameras)
            {
                if (cidMin > cam.ID)
                    cidMin = cam.ID;
                if (cidMax < cam.ID)
                    cidMax = cam.ID;
            }
            uint count = (uint)(cidMax - cidMin + 1);
            if (m_cameras.Count == 0)
                count = 0;

            // read primary & secondary recording profiles
            if (!m_VSGMode && count > 0)
                retval.Add(new ForwarderValue(OpCode.PrimaryRecord, cidMin, count, 5000));
            if (count > 0)
                retval.Add(new ForwarderValue(OpCode.PrimaryRecProfileSettings, cidMin, count, 5000));
            if (m_recordingAvailable[(int)Recording.SecondaryRec] && count > 0)
                retval.Add(new ForwarderValue(OpCode.SecondaryRecProfileSettings, cidMin, count, 5000));

            retval.Add(new ForwarderValue(OpCode.DepAccEMailFTP_Setup, 1, 2, 5000));

            retval.Add(new ForwarderValue(OpCode.PrimaryRecordProfilesSwitcher, 0, 1, 5000));

            // due to a bad parameter-range-handling only check settings for one camera...
            if (m_fwVersionMin >= 1104 && m_fwVersionMin < 1376)
                retval.Add(new ForwarderValue(OpCode.FTPServer, 0, 1, 5000));

            // Account settings and the frame-half option exist from firmware 1376.
            if (m_fwVersionMin >= 1376)
            {
                retval.Add(new ForwarderValue(OpCode.ExportConfig, 1, 4, 5000));
                if (count > 0)
                    retval.Add(new ForwarderValue(OpCode.FrameHalfOnlyOption, cidMin, count, 5000));
            }
            if (m_audioAvailable)
            {
                if (m_fwVersionMin >= 1408)
                {
                    retval.Add(new ForwarderValue(OpCode.AudioCompressionProfiles, 1, 1, 5000));
                }
                if (m_fwVersionMin >= 1392)
                {
                    retval.Add(new ForwarderValue(OpCode.AudioRecordingFormat, 1, 1, 5000));
                    retval.Add(new ForwarderValue(OpCode.AudioConfig, 1, 1, 5000));
                }
            }
            return retval;
        }

        private void SetFtpServerConfigured()
        {
            if( m_fwVersionMin < 1104 || m_fwVersionMin >= 1376 )
                return; // ftp server available via account settings

            m_ftpServerConfigured = false;

            if (m_devices == null || m_devices.Count == 0)
                return;
            StringValueContainer ftpIpAddress = new StringValueContainer();
            bool ftpConfOk = true;
            foreach (var device in m_devices)
            {
                if (device != null)
                {
                    RcpPlusValue rcpVal = device.GetDeviceValue(OpCode.FTPServer);
                    if (rcpVal != null)
                    {
                        string ipAddress = rcpVal.GetString(0);
                        ftpIpAddress.Value = ipAddress;
                        if (ipAddress.Length == 0 || ipAddress == "0.0.0.0")
                        {
                            ftpConfOk = false;
                            break;
                        }
                    }
                }
            }

            m_ftpServerConfigured = ftpConfOk;
            // Shows the multiple text when the devices use different addresses.
            m_ftpServerIpAddress = ftpIpAddress.MultipleValue ? Translations.Multiple : ftpIpAddress.Value;
        }

        /// <summary>
        /// Merges the audio format and the audio-on flag over all devices into a label: "Off", the
        /// multiple text, or the codec in brackets.
        /// </summary>
        private string GetAudioRecordingFormat()
        {
            if (m_fwVersionMin < 1392)
                return "";

            BoolValueContainer recOn = new BoolValueContainer();
            Int32ValueContainer recFormat = new Int32ValueContainer();
            foreach (var device in m_devices)
            {
                if (device != null)
                {
                    RcpPlusValue rcpVal = device.GetDeviceValue(OpCode.AudioRecordingFormat);
                    if (rcpVal != null)
                    {
                        byte ioRecFormat = rcpVal.GetByte(0);
                        if (m_fwVersionMin >= 1408)
                        {
                            // From firmware 1408, format 3 is resolved by the audio compression
                            // profile's rate entry: below 64000 gives 3, otherwise 4, and both
                            // show as AAC.
                            if (ioRecFormat != 3)
                            {
                                recFormat.Value = ioRecFormat;
                            }
                            else
                            {
                                rcpVal = device.GetDeviceValue(OpCode.AudioCompressionProfiles);
                                if (rcpVal == null)
                                    continue;

                                // if more than one range is supported ("0-63999;64000-64999") use the lowest one
                                int sampleRate = rcpVal.GetUInt32(1) < 64000 ? 3 : 4;
                                recFormat.Value = sampleRate;
                            }
                        }
                        else
                        {
                            recFormat.Value = ioRecFormat;
                        }
                    }
                    rcpVal = device.GetDeviceValue(OpCode.AudioConfig);
                    if (rcpVal != null)
                    {
                        recOn.Value = rcpVal.GetBool(0);
                    }
                }
            }
            string audioFormat = tr("Off");

            if (recOn.MultipleValue || recFormat.MultipleValue)
                audioFormat = Translations.Multiple;
            else if (recOn.Value)
            {
                switch (recFormat.Value)
                {
                    case 1:         audioFormat = tr("(G.711)"); break;
                    case 2:         audioFormat = tr("(L16)"); break;
                    case 3:
                    case 4:         audioFormat = tr("(AAC)"); break;
                    default:        break;  // "Off"
                }
            }
            return audioFormat;
        }

        /// <summary>
        /// Builds the encoder profile list for a stream. Stream 0 lists generic entries 1..8.
        /// Streams 1 and 2 use the names read by the master, with per-coder video IDs where the
        /// device uses them. When profile 1 is configured by ONVIF, an entry 0 comes first.
        /// </summary>
        private string GetProfileValueMap(int stream, int[] selection = null)
        {
            StringBuilder valueMap = new StringBuilder();

            if (EncoderProfileConfiguredByONVIF)
                valueMap.Append(tr("0=Configured by ONVIF"));

            if (stream == 0)
            {
                for (int i = 1; i <= 8; i++)
                {
                    if (valueMap.Length > 0)
                        valueMap.Append("|");
                    valueMap.AppendFormat("{0}={0}: {1}", i, string.Format(EncoderStreamsControlManager.profileN, i));
                }
                return valueMap.ToString();
            }

            foreach (ushort profile in Enumerable.Range(1, 8).Select(x => (ushort)x))
            {
                var name = new StringValueContainer();
                foreach (var camera in m_cameras)
                {
                    // Names are held by the master, so an instance without m_master lists only
                    // generic names.
                    if (null != camera && null != m_master)
                    {
                        var videoID = profile;
                        if (m_master.m_profilePerCoder.TryGetValue(camera.Device, out var boolVal) && boolVal)
                            videoID = (ushort)(profile | (camera.Device.GetVideoCoderId((ushort)camera.ID, stream) << 8));

                        if (m_master.m_mpeg4Names.TryGetValue(camera, out var value) && value.TryGetValue(videoID, out string str))
                            name.Value = str;
                    }
                }
                if (valueMap.Length > 0)
                    valueMap.Append("|");

                string profileName = name.Value;
                if (name.MultipleValue)
                    profileName = Translations.Multiple;
                else if (string.IsNullOrEmpty(name.Value))
                    profileName = string.Format(EncoderStreamsControlManager.profileN, profile);

                valueMap.Append(string.Format("{0}={1}: {2}", profile, profile, profileName));
            }

            return valueMap.ToString();
        }

        /// <summary>
        /// Derives m_recordingEnabled and m_singleStream from each device's storage classes and
        /// FrameHalfOnlyOption, starting from the capability-based availability. Any device without
        /// a storage class disables that recording.
        /// </summary>
        private void CheckRecordingConfiguration()
        {
            m_mangedByVRM = false;

            if (m_devices.Count == 0)
                return;

            bool RecAvailable = m_recordingAvailable[(int)Recording.PrimaryRec];
            bool DualRecAvailable = m_recordingAvailable[(int)Recording.SecondaryRec];
            m_singleStream = false;
            foreach (var device in m_devices)
            {
                RcpPlusValue rcpVal = device.GetDeviceValue(OpCode.FrameHalfOnlyOption);
                if (rcpVal != null)
                {
                    byte[] rcpBytes = rcpVal.GetByteArray(1);	// frame half only mode flag by index 1, value is 0 for single, 1 for group stream
                    if (rcpBytes != null && rcpBytes.Length == 8 && rcpBytes[7] == 0)	// index is set to 0 if single stream is failover only
                        m_singleStream = true;
                }
                // Recording[0] decides primary availability and VRM management, and Recording[1]
                // decides secondary availability; a null entry counts as storage class 0.
                Britetec.VidosLite.ConfigManager.RcppTools.StorageClass SRStorageClass = (StorageClass)(device.RecordingManager.Recording[0] == null ? 0 : (int)device.RecordingManager.Recording[0].StorageClass);
                Britetec.VidosLite.ConfigManager.RcppTools.StorageClass PRStorageClass = (StorageClass)(device.RecordingManager.Recording[1] == null ? 0 : (int)device.RecordingManager.Recording[1].StorageClass);

                // PR
                if (SRStorageClass == StorageClass.VRM)
                    m_mangedByVRM = true;

                if ((int)SRStorageClass == 0)
                    RecAvailable = false;

                // SR
                if ((int)PRStorageClass == 0 || PRStorageClass == StorageClass.Buffered)
                    DualRecAvailable = false;
            }
            m_recordingEnabled[(int)Recording.PrimaryRec] = RecAvailable;
            m_recordingEnabled[(int)Recording.SecondaryRec] = DualRecAvailable;
        }

        /// <summary>
        /// Copies the current profile's encoder profile numbers into the two stream controls. With
        /// dual recording, it then locks the secondary profile choice to the stream's profile when
        /// the secondary pre-alarm stream is off or already used by the primary recording.
        /// </summary>
        private void UpdateStreamInfo()
        {
            // Stream info
            for (int stream = 0; stream < 2; stream++)
            {
                // 0xFF means the cameras disagree, so the control shows multiple values instead.
                if (m_profileSettings[this.m_currentProfileId].StreamProfile[stream] == 0xFF)
                {
                    m_streamControls[stream].MultipleValue = true;
                }
                else if (m_streamControls[stream].ValueString != m_profileSettings[this.m_currentProfileId].StreamProfile[stream].ToString())
                {
                    // Written only when it differs from what the control already shows.
                    m_streamControls[stream].ValueString = m_profileSettings[this.m_currentProfileId].StreamProfile[stream].ToString();
                }
            }

            if (!m_recordingAvailable[(int)Recording.SecondaryRec])
                return;

            // Dual recording
            HDRecordProfile prHDRecordProfile = m_profileSettings[this.m_currentProfileId].RecordingSettings[(int)Recording.PrimaryRec].HDRecordProfile;
            HDRecordProfile srHDRecordProfile = m_profileSettings[this.m_currentProfileId].RecordingSettings[(int)Recording.SecondaryRec].HDRecordProfile;
            int prUsedStreams = 0;
            prUsedStreams |= GetStreamMask(prHDRecordProfile.PreAlarmStream);
            prUsedStreams |= GetStreamMask(prHDRecordProfile.PostAlarmStream);

            // With a secondary pre-alarm time, the recording profile control is the one affected;
            // otherwise it is the different-profile control.
            bool disablePreAlarmProfile = (srHDRecordProfile.PreAlarmTime != 0);
            IDynControl sRecProfileCtrl = disablePreAlarmProfile ? m_guiControls[(int)Recording.SecondaryRec].RecordingProfile : m_guiControls[(int)Recording.SecondaryRec].DifferentProfileForPreAlarm;

            // E.g. primary on stream 1 and a secondary pre-alarm stream of 1 share a stream, so
            // the secondary cannot pick its own profile.
            if ((prUsedStreams & GetStreamMask(srHDRecordProfile.PreAlarmStream)) != 0 || srHDRecordProfile.PreAlarmStream == 0)
            {
                byte val = m_profileSettings[this.m_currentProfileId].StreamProfile[GetStreamIndex(srHDRecordProfile.PreAlarmStream)];
                if (val == 0xFF)
                {
                    sRecProfileCtrl.MultipleValue = true;
                }
                else
                {
                    sRecProfileCtrl.ValueString = val.ToString();
                }
                sRecProfileCtrl.AlwaysDisabled = true;
            }
            else
            {
                sRecProfileCtrl.AlwaysDisabled = false;
            }
        }

        /// <summary>
        /// A key "SR.x" goes to the secondary set and any other "prefix.x" to the primary set, with
        /// the field chosen by name x. Unprefixed StreamProfile1 and StreamProfile2 become the
        /// stream controls, and unknown names are ignored.
        /// </summary>
        private GuiControls[] AttachGuiControls(out IDynControl[] streamcontrols)
        {
            GuiControls[] guiControls = new GuiControls[RecordingCount];
            guiControls[(int)Recording.PrimaryRec] = new GuiControls();
            guiControls[(int)Recording.SecondaryRec] = new GuiControls();
            streamcontrols = new IDynControl[RecordingCount];

            foreach( KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey )
            {
                string[] s = pair.Key.Split('.');
                string id = pair.Key;
                int recordingId = (int)Recording.PrimaryRec;
                if( s.Length == 2 )
                {
                    if( s[0] == "SR" )
                    {
                        recordingId = (int)Recording.SecondaryRec;
                    }

                    id = s[1];

                    System.Reflection.FieldInfo fi = guiControls[recordingId].GetType().GetField(id);
                    if( fi != null )
                        fi.SetValue(guiControls[recordingId], pair.Value);
                }
                else
                {
                    switch( id )
                    {
                    case CtrlName.StreamProfile1:
                        streamcontrols[0] = pair.Value;
                        break;
                    case CtrlName.StreamProfile2:
                        streamcontrols[(int)Recording.SecondaryRec] = pair.Value;
                        break;
                    }
                }
            }

            // Dummy controls fill every unmatched field, so later code can set values on them
            // without checks.
            for( int i = 0; i < RecordingCount; ++i )
            {
                System.Reflection.FieldInfo[] fieldInfo = guiControls[i].GetType().GetFields();
                foreach( System.Reflection.FieldInfo field in fieldInfo )
                {
                    if (field.GetValue(guiControls[i]) == null)
                    {
                        field.SetValue(guiControls[i], new DummyDynControl(this.Info));
                    }
                }
            }

            if( streamcontrols[0] == null )
                streamcontrols[0] = new DummyDynControl(this.Info);
            if( streamcontrols[(int)Recording.SecondaryRec] == null )
                streamcontrols[(int)Recording.SecondaryRec] = new DummyDynControl(this.Info);

            return guiControls;
        }

        /// <summary>
        /// Merges all cameras into m_profileSettings. The first camera sets each value; a later
        /// camera that differs marks it, with 0xFF for stream numbers, the Multiple marker for
        /// names, or the field's ...Multiple flag.
        /// </summary>
        private void CombineRecordingProfileSettings()
        {
            bool firstCamera = true;

            // Clearing IsFirstValSet makes the next camera loop take the first camera's values
            // again.
            for (int profile = 0; profile < m_profileSettings.Length; profile++)
            {
                for (int recordingID = 0; recordingID < RecordingCount; recordingID++)
                    m_profileSettings[profile].RecordingSettings[recordingID].IsFirstValSet = false;
            }

            foreach (Camera camera in m_cameras)
            {
                RcpPlusValue rcpVal = camera.Device.GetDeviceValue(OpCode.CompressionProf);
                HDRecordProfiles recordingProfiles = null;

                for (int profileIndex = 0; profileIndex < m_profileSettings.Length; profileIndex++)
                {
                    // MPEG-4-Streams
                    if (!m_VSGMode && rcpVal != null)
                    {
                        for (int streamIndex = 0; streamIndex < 2; streamIndex++)
                        {
                            // get config for all videoEncoders
                            int inputNr = 0;
                            int encoderSettIdx = 0;
                            // Device profile numbers are 1-based; the indices here are 0-based.
                            if( VideoH264EncConfigBulk.GetItem(rcpVal.GetByteArray((ushort)camera.ID), (profileIndex + 1), streamIndex, ref inputNr, ref encoderSettIdx) )
                            {
                                if( firstCamera )
                                {
                                    // The first camera decides. A later differing camera sets
                                    // 0xFF, which then no camera can match, so the marker stays.
                                    m_profileSettings[profileIndex].StreamProfile[streamIndex] = (byte)encoderSettIdx;
                                }
                                else
                                {
                                    if (m_profileSettings[profileIndex].StreamProfile[streamIndex] != (byte)encoderSettIdx)
                                        m_profileSettings[profileIndex].StreamProfile[streamIndex] = 0xFF;
                                }
                            }
                        }
                    }

                    // Recording options
                    for (int recordingIDInt = 0; recordingIDInt < RecordingCount; recordingIDInt++)
                    {
                        RecordingSettings recSettings = m_profileSettings[profileIndex].RecordingSettings[recordingIDInt];

                        if (recordingIDInt == 0)
                        {
                            if (!camera.Device.HDRecordProfiles.ContainsKey((ushort)camera.ID))
                                continue;

                            recordingProfiles = (HDRecordProfiles)camera.Device.HDRecordProfiles[(ushort)camera.ID];
                        }
                        else
                        {
                            if (!camera.Device.HDRecordProfilesSecondary.ContainsKey((ushort)camera.ID))
                                continue;

                            recordingProfiles = (HDRecordProfiles)camera.Device.HDRecordProfilesSecondary[(ushort)camera.ID];
                        }

                        // Profiles beyond what the camera returned are skipped.
                        if (recordingProfiles != null && profileIndex < recordingProfiles.Profile.Length)
                        {
                            HDRecordProfile profile = recordingProfiles.Profile[profileIndex];

                            // only update profile if recording stream is available
                            if (m_recordingEnabled[recordingIDInt])
                            {
                                if (!recSettings.IsFirstValSet)
                                {
                                    recSettings.IsFirstValSet = true;
                                    recSettings.HDRecordProfile.ContinuousPreAlarmFlag = profile.ContinuousPreAlarmFlag;
                                    recSettings.HDRecordProfile.AudioRecordingDisableFlag = profile.AudioRecordingDisableFlag;
                                    recSettings.HDRecordProfile.MetaRecordingDisableFlag = profile.MetaRecordingDisableFlag;
                                    recSettings.HDRecordProfile.AlarmFileBackupFlag = profile.AlarmFileBackupFlag;
                                    recSettings.HDRecordProfile.AlarmRecordingPreAlarmBufferFlag = profile.AlarmRecordingPreAlarmBufferFlag;
                                    recSettings.HDRecordProfile.PreAlarmStream = profile.PreAlarmStream;
                                    recSettings.HDRecordProfile.PostAlarmStream = profile.PostAlarmStream;
                                    recSettings.HDRecordProfile.PostAlarmProfile = profile.PostAlarmProfile;
                                    recSettings.HDRecordProfile.BackUpAccount = profile.BackUpAccount;
                                    recSettings.HDRecordProfile.PreAlarmTime = profile.PreAlarmTime;
                                    recSettings.HDRecordProfile.PostAlarmTime = profile.PostAlarmTime;
                                    recSettings.HDRecordProfile.MotionAlarm = profile.MotionAlarm;
                                    recSettings.HDRecordProfile.AlarmInputAndRemoteAlarm = profile.AlarmInputAndRemoteAlarm;
                                    recSettings.HDRecordProfile.VideoLossAlarm = profile.VideoLossAlarm;
                                    recSettings.HDRecordProfile.ProfileName = profile.ProfileName;
                                }
                                else
                                {
                                    if (recSettings.HDRecordProfile.ContinuousPreAlarmFlag != profile.ContinuousPreAlarmFlag)
                                        recSettings.AlarmRecordingPreAlarmRingFlagMultiple = true;

                                    if (recSettings.HDRecordProfile.AudioRecordingDisableFlag != profile.AudioRecordingDisableFlag)
                                        recSettings.AudioRecordingDisableFlagMultiple = true;

                                    if (recSettings.HDRecordProfile.MetaRecordingDisableFlag != profile.MetaRecordingDisableFlag)
                                        recSettings.MetaRecordingDisableFlagMultiple = true;

                                    if (recSettings.HDRecordProfile.AlarmFileBackupFlag != profile.AlarmFileBackupFlag)
                                        recSettings.AlarmFileBackupFlagMultiple = true;

                                    if (recSettings.HDRecordProfile.AlarmRecordingPreAlarmBufferFlag != profile.AlarmRecordingPreAlarmBufferFlag)
                                        recSettings.AlarmRecordingPreAlarmBufferFlagMultiple = true;

                                    if (recSettings.HDRecordProfile.PreAlarmStream != profile.PreAlarmStream)
                                        recSettings.HDRecordProfile.PreAlarmStream = 0xFF;

                                    if (recSettings.HDRecordProfile.PostAlarmStream != profile.PostAlarmStream)
                                        recSettings.HDRecordProfile.PostAlarmStream = 0xFF;

                                    if (recSettings.HDRecordProfile.PostAlarmProfile != profile.PostAlarmProfile)
                                        recSettings.PostAlarmProfileMultiple = true;

                                    if (recSettings.HDRecordProfile.BackUpAccount != profile.BackUpAccount)
                                        recSettings.BackUpAccountMultiple = true;

                                    if (recSettings.HDRecordProfile.PreAlarmTime != profile.PreAlarmTime)
                                        recSettings.PreAlarmTimeMultiple = true;

                                    if (recSettings.HDRecordProfile.PostAlarmTime != profile.PostAlarmTime)
                                        recSettings.PostAlarmTimeMultiple = true;

                                    if (recSettings.HDRecordProfile.MotionAlarm != profile.MotionAlarm)
                                        recSettings.MotionAlarmMultiple = true;

                                    // The combined field is compared in two parts: bits inside
                                    // m_alarmMask are alarm inputs and bits outside it are remote
                                    // alarms, each with its own flag.
                                    if ((recSettings.HDRecordProfile.AlarmInputAndRemoteAlarm & ~m_alarmMask) != (profile.AlarmInputAndRemoteAlarm & ~m_alarmMask))
                                        recSettings.RemoteAlarmMultiple = true;

                                    if ((recSettings.HDRecordProfile.AlarmInputAndRemoteAlarm & m_alarmMask) != (profile.AlarmInputAndRemoteAlarm & m_alarmMask))
                                        recSettings.AlarmInputMultiple = true;

                                    if (recSettings.HDRecordProfile.VideoLossAlarm != profile.VideoLossAlarm)
                                        recSettings.VideoLossAlarmMultiple = true;

                                    if (recSettings.HDRecordProfile.ProfileName != profile.ProfileName)
                                        recSettings.HDRecordProfile.ProfileName = Multiple;
                                }
                            }
                        }
                    }
                }

                firstCamera = false;
            }

        }

        /// <summary>
        /// 1-based number of the current tab, used as its tab valuemap item value.
        /// </summary>
        private int ProfileNumber
        {
            get
            {
                return this.m_currentProfileId + 1;
            }
        }

        /// <summary>
        /// Fills the page for the current profile: stream info, then each enabled recording's
        /// values and enable states (or a locked "not configured" state), then the profile name.
        /// Stream info runs again last so its secondary profile values and locks win over those
        /// just set.
        /// </summary>
        private void InitControlValues()
        {
            UpdateStreamInfo();

            for (int rec = 0; rec < RecordingCount; rec++)
            {
                if (m_recordingEnabled[rec])
                {
                    InitControlValuesRecording(rec);
                    CheckEnableControls(false, rec);
                }
                else
                {
                    LockControls(IconEnum.Info, string.Empty, NotConfigured, rec);
                }
            }

            if (this.m_currentProfileId >= 0)
            {
                bool multiple = false;
                GetSlave(CtrlName.ProfileName).ValueString = GetProfileNameFromSVC(this.m_currentProfileId, out multiple);
                if (multiple)
                    GetSlave(CtrlName.ProfileName).MultipleValue = true;
            }

            UpdateStreamInfo();
        }

        /// <summary>
        /// Turns one recording's merged HDRecordProfile into control values; Multiple flags and
        /// 0xFF markers become MultipleValue.
        /// </summary>
        private void InitControlValuesRecording(int recordingID)
        {
            ProfileSettings ps = m_profileSettings[this.m_currentProfileId];
            RecordingSettings recSettings = ps.RecordingSettings[recordingID];
            HDRecordProfile hdProfile = recSettings.HDRecordProfile;
            GuiControls controls = m_guiControls[recordingID];

            // export account / ftp
            if (recSettings.AlarmFileBackupFlagMultiple)
            {
                controls.AccountName.MultipleValue = true;
            }
            else if (m_fwVersionMin >= 1376)
            {
                if (recSettings.BackUpAccountMultiple)
                    controls.AccountName.MultipleValue = true;
                else if (hdProfile.AlarmFileBackupFlag)
                    controls.AccountName.ValueString = (hdProfile.BackUpAccount + 1).ToString();
                else
                    controls.AccountName.ValueString = "0";
            }
            else
            {
                controls.AccountName.ValueString = hdProfile.AlarmFileBackupFlag.ToString();
            }

            byte postAlarmStream = hdProfile.PostAlarmStream;
            byte preAlarmProfileNo = GetProfileNo(hdProfile.PreAlarmStream);
            string preAlarmProfileID = GetProfileID(hdProfile.PreAlarmStream);
            // A post-alarm profile of 0 means the alarm stream's own encoder profile applies.
            byte postAlarmProfileNo = (hdProfile.PostAlarmProfile == 0) ? GetProfileNo(postAlarmStream) : hdProfile.PostAlarmProfile;

            // recording stream and profile
            if (hdProfile.PreAlarmStream == 0xFF)
            {
                controls.RecordingStream.MultipleValue = true;
                controls.RecordingProfile.MultipleValue = true;
                controls.AlarmStream.MultipleValue = true;
                controls.AlarmProfile.MultipleValue = true;
                controls.DifferentProfileForPreAlarm.MultipleValue = true;
            }
            else if (!hdProfile.ContinuousPreAlarmFlag || m_VIP_X16_XF)
            {
                controls.RecordingStream.ValueString = hdProfile.PreAlarmStream.ToString();
                if (preAlarmProfileNo == 0xFF)
                    controls.RecordingProfile.MultipleValue = true;
                else
                    controls.RecordingProfile.ValueString = preAlarmProfileID;
                controls.DifferentProfileForPreAlarm.ValueString = "0";
            }
            else
            {
                controls.RecordingStream.ValueString = "0";
                if (preAlarmProfileNo == 0xFF)
                    controls.RecordingProfile.MultipleValue = true;
                else
                    controls.RecordingProfile.ValueString = preAlarmProfileID;
                controls.DifferentProfileForPreAlarm.ValueString = (preAlarmProfileNo != postAlarmProfileNo) ? preAlarmProfileID : "0";
            }
            // No profile choice while the pre-alarm stream is off.
            controls.RecordingProfile.AlwaysDisabled = (hdProfile.PreAlarmStream == 0);

            // alarm stream and profile
            if (postAlarmStream == 0xFF)
            {
                controls.AlarmStream.MultipleValue = true;
                controls.AlarmProfile.MultipleValue = true;
            }
            else if (hdProfile.PreAlarmStream != 0)
            {
                controls.AlarmStream.ValueString = postAlarmStream.ToString();
                if (ps.RecordingSettings[recordingID].PostAlarmProfileMultiple)
                {
                    controls.AlarmProfile.MultipleValue = true;
                }
                else
                {
                    if (postAlarmProfileNo == 0xFF)
                        controls.RecordingProfile.MultipleValue = true;
                    controls.AlarmProfile.ValueString = (postAlarmProfileNo > 0) ? postAlarmProfileNo.ToString() : "";
                }
            }
            else
            {
                controls.AlarmStream.ValueString = "0";
                controls.AlarmProfile.ValueString = "0";
            }

            if (controls.AudioRecording != null)
            {
                if (recSettings.AudioRecordingDisableFlagMultiple)
                    controls.AudioRecording.MultipleValue = true;
                else
                    controls.AudioRecording.ValueString = (!hdProfile.AudioRecordingDisableFlag).ToString();
            }

            if (recSettings.MetaRecordingDisableFlagMultiple)
                controls.MetaRecording.MultipleValue = true;
            else
                controls.MetaRecording.ValueString = (!hdProfile.MetaRecordingDisableFlag).ToString();

            if (recSettings.PreAlarmTimeMultiple)
                controls.PreAlarmTime.MultipleValue = true;
            else
                controls.PreAlarmTime.ValueString = hdProfile.PreAlarmTime.ToString();

            if (recSettings.PostAlarmTimeMultiple)
                controls.PostAlarmTime.MultipleValue = true;
            else
                controls.PostAlarmTime.ValueString = hdProfile.PostAlarmTime.ToString();

            if (recSettings.AlarmInputMultiple)
                controls.AlarmInput.MultipleValue = true;
            else
                controls.AlarmInput.ValueString = hdProfile.AlarmInputAndRemoteAlarm.ToString();

            if (recSettings.MotionAlarmMultiple)
                controls.MotionAlarm.MultipleValue = true;
            else
                controls.MotionAlarm.ValueString = hdProfile.MotionAlarm.ToString();

            if (m_videoLossAlarmEnabled)
            {
                if (recSettings.VideoLossAlarmMultiple)
                    controls.VideoLossAlarm.MultipleValue = true;
                else
                    controls.VideoLossAlarm.ValueString = hdProfile.VideoLossAlarm.ToString();
            }

            if (recSettings.RemoteAlarmMultiple)
                controls.RemoteAlarm.MultipleValue = true;
            else
                controls.RemoteAlarm.ValueString = IntTools.Mirror(hdProfile.AlarmInputAndRemoteAlarm).ToString();
        }

        /// <summary>
        /// Overload that derives the ControlID and the recording from the control's key.
        /// </summary>
        private void BackupControlValuesRecording(IDynControl iDynControl, int profileID)
        {
            string currentControlKey = GetKey(iDynControl);
            ControlID controlID = GetControlID(currentControlKey);
            int recordingID = GetCtrIdRecordingInt(currentControlKey);
            BackupControlValuesRecording(controlID, iDynControl, recordingID);
        }

        /// <summary>
        /// Writes one control's value into the current profile. Controls showing multiple values
        /// are skipped, so the merged value and its flag stay; setting a field clears its Multiple
        /// flag.
        /// </summary>
        private void BackupControlValuesRecording(ControlID control, IDynControl iDynControl, int recordingID)
        {
            if (iDynControl == null || iDynControl.MultipleValue)
                return;

            RecordingSettings recSettings = m_profileSettings[this.m_currentProfileId].RecordingSettings[recordingID];
            HDRecordProfile hdProfile = recSettings.HDRecordProfile;

            switch (control)
            {
            case ControlID.RecordingStream:
                {
                    // Stream 0 means continuous recording is off: the pre-alarm stream then
                    // follows the alarm stream control, and the continuous pre-alarm flag is set.
                    byte stream = GuardedConvert.ToByte(iDynControl.ValueString);
                    if (stream != 0)
                    {
                        hdProfile.PreAlarmStream = stream;
                        hdProfile.ContinuousPreAlarmFlag = false;
                    }
                    else
                    {
                        hdProfile.PreAlarmStream = GuardedConvert.ToByte(m_guiControls[recordingID].AlarmStream.ValueString);
                        hdProfile.ContinuousPreAlarmFlag = true;
                    }
                    CheckSetAlarmRecordingFlags(recSettings, recordingID);
                    AssingProfileToControl(m_guiControls[recordingID].RecordingProfile, GetProfileNo(stream));
                }
                break;
            case ControlID.RecordingProfile:
                // Sets the encoder profile of the stream that the pre-alarm stream uses; e.g.
                // pre-alarm stream 2 sets StreamProfile[1].
                m_profileSettings[this.m_currentProfileId].StreamProfile[GetStreamIndex(hdProfile.PreAlarmStream)] = GuardedConvert.ToByte(iDynControl.ValueString);
                break;
            case ControlID.PreAlarmTime:
                hdProfile.PreAlarmTime = GuardedConvert.ToUInt16(iDynControl.ValueString, 10);
                recSettings.PreAlarmTimeMultiple = false;
                CheckSetAlarmRecordingFlags(recSettings, recordingID);
                break;
            case ControlID.PostAlarmTime:
                try
                {
                    hdProfile.PostAlarmTime = Convert.ToUInt16(iDynControl.ValueString);
                }
                catch { }
                recSettings.PostAlarmTimeMultiple = false;
                break;
            case ControlID.AlarmStream:
                {
                    byte stream = GuardedConvert.ToByte(iDynControl.ValueString);
                    hdProfile.PostAlarmStream = stream;
                    // With recording off, the pre-alarm stream follows the new alarm stream.
                    if (m_guiControls[recordingID].RecordingStream.ValueString == "0")
                        hdProfile.PreAlarmStream = stream;

                    AssingProfileToControl(m_guiControls[recordingID].AlarmProfile, GetProfileNo(hdProfile.PostAlarmStream));
                    hdProfile.PostAlarmProfile = 0;

                    // The pre-alarm stream also follows when no different pre-alarm profile is
                    // chosen and a pre-alarm time is set.
                    if (m_guiControls[recordingID].DifferentProfileForPreAlarm.ValueString == "0" && m_guiControls[recordingID].PreAlarmTime.ValueString != "0")
                        hdProfile.PreAlarmStream = hdProfile.PostAlarmStream;

                    if (stream == 0 && hdProfile.PreAlarmTime > 0)
                    {
                        // no alarm stream -> no pre-alarm time
                        m_guiControls[recordingID].PreAlarmTime.ValueString = "0";
                        hdProfile.PreAlarmTime = 0;
                        CheckSetAlarmRecordingFlags(recSettings, recordingID);
                    }
                }
                break;
            case ControlID.AlarmProfile:
                // For primary recording on a non-VIP_X16_XF device with separate pre- and
                // post-alarm streams, the choice sets the alarm stream's encoder profile.
                // Otherwise it is stored as the recording's post-alarm profile.
                if (recordingID == (int)Recording.PrimaryRec && !m_VIP_X16_XF && hdProfile.PreAlarmStream != hdProfile.PostAlarmStream)
                {
                    m_profileSettings[this.m_currentProfileId].StreamProfile[GetStreamIndex(hdProfile.PostAlarmStream)] = GuardedConvert.ToByte(iDynControl.ValueString);
                }
                else
                {
                    hdProfile.PostAlarmProfile = GuardedConvert.ToByte(iDynControl.ValueString);
                    recSettings.PostAlarmProfileMultiple = false;
                }
                break;
            case ControlID.DifferentProfileForPreAlarm:
                {
                    string value = iDynControl.ValueString;
                    if (value == "0")
                    {
                        hdProfile.PreAlarmStream = hdProfile.PostAlarmStream;
                    }
                    else
                    {
                        // use the other stream for pre-alarm recording
                        byte otherStreamIndex = (byte)(1 - GetStreamIndex(hdProfile.PostAlarmStream));
                        // E.g. alarm stream 1 (index 0) gives other index 1 and pre-alarm stream
                        // 2, and the chosen profile goes into StreamProfile[1].
                        hdProfile.PreAlarmStream = (byte)(1 + otherStreamIndex);
                        m_profileSettings[this.m_currentProfileId].StreamProfile[otherStreamIndex] = GuardedConvert.ToByte(value);
                    }
                }
                break;
            case ControlID.AlarmInput:
                try
                {
                    // Only bits inside m_alarmMask change; e.g. with mask 0x0F, bits 4 and up
                    // (remote alarms) are kept.
                    hdProfile.AlarmInput = (hdProfile.AlarmInput & ~m_alarmMask) | (Convert.ToUInt32(iDynControl.ValueString) & m_alarmMask);
                }
                catch { }
                recSettings.AlarmInputMultiple = false;
                break;
            case ControlID.RemoteAlarm:
                try
                {
                    // The reverse: alarm input bits are kept, and the mirrored remote value fills
                    // the bits outside the mask.
                    hdProfile.AlarmInput = (hdProfile.AlarmInput & m_alarmMask) | (IntTools.Mirror(Convert.ToUInt32(iDynControl.ValueString)) & ~m_alarmMask);
                }
                catch { }
                recSettings.RemoteAlarmMultiple = false;
                break;
            case ControlID.MotionAlarm:
                try
                {
                    hdProfile.MotionAlarm = Convert.ToUInt32(iDynControl.ValueString);
                }
                catch { }
                recSettings.MotionAlarmMultiple = false;
                break;
            case ControlID.VideoLossAlarm:
                try
                {
                    hdProfile.VideoLossAlarm = Convert.ToUInt32(iDynControl.ValueString);
                }
                catch { }
                recSettings.VideoLossAlarmMultiple = false;
                break;
            case ControlID.AudioRecording:
                try
                {
                    hdProfile.AudioRecordingDisableFlag = !Convert.ToBoolean(iDynControl.ValueString);
                }
                catch { }
                recSettings.AudioRecordingDisableFlagMultiple = false;
                break;
            case ControlID.MetaRecording:
                try
                {
                    hdProfile.MetaRecordingDisableFlag = !Convert.ToBoolean(iDynControl.ValueString);
                }
                catch { }
                recSettings.MetaRecordingDisableFlagMultiple = false;
                break;
            case ControlID.AccountName:
                if (m_fwVersionMin >= 1376)
                {
                    // A value n > 0 selects account n - 1 with backup on, and 0 turns backup off;
                    // unparsable text counts as 0.
                    int account = 0;
                    try
                    {
                        account = Convert.ToInt32(iDynControl.ValueString);
                    }
                    catch { }
                    hdProfile.AlarmFileBackupFlag = account > 0;
                    if (hdProfile.AlarmFileBackupFlag)
                        account--;
                    hdProfile.BackUpAccount = (byte)account;
                    recSettings.BackUpAccountMultiple = false;
                }
                else
                {
                    try
                    {
                        hdProfile.AlarmFileBackupFlag = Convert.ToBoolean(iDynControl.ValueString);
                    }
                    catch { }
                    recSettings.AlarmFileBackupFlagMultiple = false;
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Derives the continuous and buffer pre-alarm flags. An off stream clears both. From
        /// firmware 1360, time 0 clears both, 1..10 sets both, and above 10 sets only continuous;
        /// e.g. 30 s gives continuous without buffer. A 0xFF stream returns without touching the
        /// flags.
        /// </summary>
        private void CheckSetAlarmRecordingFlags(RecordingSettings recordingSettings, int recordingID)
        {
            HDRecordProfile hdProfile = recordingSettings.HDRecordProfile;
            if (hdProfile.PreAlarmStream == 0xFF)
                return;

            if (hdProfile.PreAlarmStream == 0)
            {
                hdProfile.ContinuousPreAlarmFlag = false;
                hdProfile.AlarmRecordingPreAlarmBufferFlag = false;
            }
            else if (m_fwVersionMin >= 1360 && !recordingSettings.PreAlarmTimeMultiple)
            {
                ushort preAlarmTime = hdProfile.PreAlarmTime;
                // With recording off and an alarm stream on, a zero time is treated as 1, so
                // pre-alarm stays active.
                if (preAlarmTime == 0 && m_guiControls[recordingID].RecordingStream.ValueString == "0" && m_guiControls[recordingID].AlarmStream.ValueString != "0")
                    preAlarmTime = 1;

                if (preAlarmTime == 0)
                {
                    hdProfile.ContinuousPreAlarmFlag = false;
                    hdProfile.AlarmRecordingPreAlarmBufferFlag = false;
                }
                else if (preAlarmTime <= 10)
                {
                    hdProfile.ContinuousPreAlarmFlag = true;
                    hdProfile.AlarmRecordingPreAlarmBufferFlag = true;
                }
                else
                {
                    hdProfile.ContinuousPreAlarmFlag = true;
                    hdProfile.AlarmRecordingPreAlarmBufferFlag = false;
                }
            }

            recordingSettings.AlarmRecordingPreAlarmRingFlagMultiple = false;
            recordingSettings.AlarmRecordingPreAlarmBufferFlagMultiple = false;
        }

        /// <summary>
        /// Configures the page for the current device set (visibility, valuemaps, labels, link
        /// texts) and then fills the values. It runs for a standalone instance after its reads and
        /// for slaves once the master has merged.
        /// </summary>
        private void InitGUI()
        {
            CheckRecordingConfiguration();
            SetFtpServerConfigured();

            if (m_VSGMode)
            {
                // hide encoder related stuff, because not available in VSG
                string[] hideList = new string[] {
                    "StreamProfile1", "StreamProfile2",
                    "PR.AudioRecording", "PR.MetaRecording",
                    "PR.RecordingProfile", "PR.AlarmProfile", "PR.DifferentProfileForPreAlarm", "PR.DifferentProfileForAlarm", "PR.AlarmInput", "PR.VideoLossAlarm",
                    "PR.AccountName",
                    "SR.AudioRecording", "SR.MetaRecording",
                    "SR.RecordingProfile", "SR.AlarmProfile", "SR.DifferentSRofileForSReAlarm", "SR.DifferentSRofileForAlarm", "SR.AlarmInput", "SR.VideoLossAlarm",
                    "SR.AccountName",
                };
                SetControlVisibleByKey(hideList, false);

                string[] hideList2 = new string[] {
                    "PR.MotionAlarm", "SR.MotionAlarm",
                };
                // In VSG mode, motion alarm stays visible from firmware 1604.
                SetControlVisibleByKey(hideList2, m_fwVersionMin >= 1604);

                string[] hideList3 = new string[] {
                    "AudioRecordingLink",
                    "AccountLink", 
                };
                SetControlVisibleByKey(hideList3, false);
            }

            // set valuemaps
            string VMPreAlarmTime = "", VMPostAlarmTime  = "";
            // restrict Pre-Alarm times by memory limit if device sw is outdated (affects X1 serie) 
            if (m_fwVersionMin >= 1360)
            {
                // no memory limit by sw -> use full range from config table
                VMPreAlarmTime  = tr("0=Off|5###s=5 sec|15###s=15 sec|30###s=30 sec|60##s=1 min|300#s=5 min|900#s=15 min|1800s=30 min|3600s=60 min");
                VMPostAlarmTime = tr("0###s=0 sec|5###s=5 sec|15###s=15 sec|30###s=30 sec|60##s=1 min|300#s=5 min|900#s=15 min|1800s=30 min|3600s=60 min");
            }
            else
            {
                // memory limit takes place...
                VMPreAlarmTime  = tr("0=Off|1###s=1 sec|5###s=5 sec|15###s=15 sec|30###s=30 sec");
                VMPostAlarmTime = VMPreAlarmTime;
            }

            foreach ( IDynControl dc in GetSlaves( new string[] { "PR.PreAlarmTime", "SR.PreAlarmTime" } ) )
                dc.SetAttribute("valuemap", VMPreAlarmTime);
            foreach ( IDynControl dc in GetSlaves( new string[] { "PR.PostAlarmTime", "SR.PostAlarmTime" } ) )
                dc.SetAttribute("valuemap", VMPostAlarmTime);

            // I-frames only is offered from firmware 1104, except on VIP_X16_XF and VSG devices.
            m_includeIframes = false;
            if (m_fwVersionMin >= 1104)
            {
                if (!m_VIP_X16_XF && !m_VSGMode)
                    m_includeIframes = true;
            }
            else
            {
                GetSlave("PR.AccountName").Visible = GetSlave("SR.AccountName").Visible = false;    // hide export to FTP for FW versions older than Classic X
            }

            foreach (IDynControl dc in GetSlaves(new string[] { "PR.RecordingStream", "SR.RecordingStream" }))
                dc.SetAttribute("valuemap", CreateStreamValMap(true, 0));
            foreach (IDynControl dc in GetSlaves(new string[] { "PR.AlarmStream", "SR.AlarmStream" }))
                dc.SetAttribute("valuemap", CreateStreamValMap(true, m_VIP_X16_XF ? (int)Stream.Stream1Only : (int)Stream.AllStreams));

            if (m_alarmInputCount == 0)
            {
                foreach (IDynControl dc in GetSlaves(new string[] { "PR.AlarmInput", "SR.AlarmInput" }))
                    dc.AlwaysDisabled = true;
            }

            // set audio recording format
            string audioFormat = GetAudioRecordingFormat();
            IDynControl audioFormatCtrl = GetSlave("AudioRecordingLink");
            audioFormatCtrl.ValueString = audioFormat;
            audioFormatCtrl.Visible = m_audioAvailable;

            // set account link, names and enable/disable
            IEnumerable<IDynControl> accountNameCtrls = GetSlaves(new string[] { "PR.AccountName", "SR.AccountName" });
            IDynControl accountLinkCtrl = GetSlave("AccountLink");
            string linkText = string.Empty;

            // From firmware 1376, export goes to the accounts listed by
            // GetConfAccountSettingsValueMap. Older firmware shows an on/off FTP choice, disabled
            // when the recording is managed by VRM.
            if (m_fwVersionMin >= 1376)
            {
                foreach (IDynControl dc in accountNameCtrls)
                {
                    dc.Info.Label = tr("Export to account");
                    dc.SetAttribute("valuemap", GetConfAccountSettingsValueMap(m_devices));
                }
                linkText = tr("Configure accounts");
            }
            else
            {
                foreach (IDynControl dc in accountNameCtrls)
                {
                    dc.AlwaysDisabled = m_mangedByVRM;
                    dc.Info.Label = tr("Export to FTP");
                    dc.SetAttribute("valuemap", tr("False=Off|True=On"));
                }

                if (m_ftpServerConfigured)
                    linkText = String.Format(tr("(IP address: {0})"), m_ftpServerIpAddress);
                else
                    linkText = tr("Configure FTP server");
            }
            accountLinkCtrl.ValueString = linkText;

            InitControlValues();
            SetProfileValueMaps();

            // HideControls clears the table heading of each recording that is not available on all
            // devices.
            for (int i = 0; i < RecordingCount; i++)
            {
                if (!m_recordingAvailable[i])
                {
                    HideControls(i);
                }
            }
        }
        /// <summary>
        /// values is indexed by stream value: 0 is the generic list, 1 and 2 are the named lists of
        /// streams 1 and 2, and 3 (I-frames only) is the generic list. In VSG mode every entry is
        /// "1=On".
        /// </summary>
        private void SetProfileValueMaps()
        {
            string[] values = new string[] { profileOn, profileOn, profileOn };

            if (!m_VSGMode)
            {
                values = new string[] {
                    GetProfileValueMap( 0 ),
                    GetProfileValueMap( 1 ),
                    GetProfileValueMap( 2 ),
                    GetProfileValueMap( 0 )
                };
            }

            m_streamControls[(int)Recording.PrimaryRec].SetAttribute("valuemap", values[1]);
            m_streamControls[(int)Recording.SecondaryRec].SetAttribute("valuemap", values[2]);

            var stream = new int[RecordingCount];
            var recording = new int[RecordingCount];
            foreach (var rec in new[] { 0, 1 })
            {
                // Unparsable stream text leaves 0, which selects the generic list.
                int.TryParse(m_guiControls[rec].RecordingStream.ValueString, out recording[rec]);
                int.TryParse(m_guiControls[rec].AlarmStream.ValueString, out stream[rec]);
                // The display maps put an "Off" entry before the choices.
                m_guiControls[rec].DifferentProfileForPreAlarm.SetAttribute("valuemap", profileOff + "|" + values[stream[rec]]);
                m_guiControls[rec].RecordingProfile.SetAttribute("valuemap", values[recording[rec]]);
                m_guiControls[rec].AlarmProfile.SetAttribute("valuemap", values[stream[rec]]);

                m_guiControls[rec].RecordingProfile.SetAttribute("displaymap", profileOff + "|" + values[recording[rec]]);
                m_guiControls[rec].AlarmProfile.SetAttribute("displaymap", profileOff + "|" + values[stream[rec]]);
            }
        }
        /// <summary>
        /// E.g. 3 gives "1=1|2=2|3=3", and 0 gives an empty string.
        /// </summary>
        private string CreateValueMap(int itemsCount)
        {
            string valueMap = "";
            for (int i = 1; i <= itemsCount; i++)
            {
                if (i > 1)
                    valueMap += "|";
                valueMap += string.Format("{0}={1}", i, i);
            }
            return valueMap;
        }
        /// <summary>
        /// Off always comes first, and single-stream mode offers only stream 1 whatever the stream
        /// argument; e.g. Stream2Only with I-frames gives "0=Off|2=Stream 2|3=I-frames only".
        /// </summary>
        private string CreateStreamValMap(bool offSupported, int stream = (int)Stream.AllStreams)
        {
            var result = tr("0=Off") + "|";

            if (m_VSGMode )
                return result + tr("1=On");

            if (m_singleStream)
            {
                result += tr("1=Stream 1");
            }
            else
            {
                switch (stream)
                {
                    case (int)Stream.Stream1Only:
                        result += tr("1=Stream 1");
                        break;
                    case (int)Stream.Stream2Only:
                        result += tr("2=Stream 2");
                        break;
                    default:
                    case (int)Stream.AllStreams:
                        result += tr("1=Stream 1") + "|" + tr("2=Stream 2");
                        break;
                }
            }

            if (m_includeIframes)
                result += "|" + tr("3=I-frames only");

            return result;
        }

        /// <summary>
        /// Sets AlwaysDisabled on one recording's controls from four inputs: enable for the
        /// recording as a whole, enableRecording for alarm times and profiles, enableTriggers for
        /// alarm sources, and recordingStreamEnabled for the recording stream choice. A disabled
        /// recording first gets the not-configured status.
        /// </summary>
        private void EnableRecordingControls(bool enable, bool enableRecording, bool enableTriggers, bool recordingStreamEnabled, int recordingID)
        {
            if (!enable)
            {
                LockControls(IconEnum.Info, string.Empty, NotConfigured, recordingID);
            }
            else
            {
                m_guiControls[recordingID].All.ForEach(c => { if (!c.MultipleValue) c.ClearStatus(); });
            }

            var recordingStreamOn = m_guiControls[recordingID].RecordingStream.ValueString != "0";
            var alarmStreamOn = m_guiControls[recordingID].AlarmStream.ValueString != "0";

            m_guiControls[recordingID].AudioRecording.AlwaysDisabled = !enable;
            m_guiControls[recordingID].MetaRecording.AlwaysDisabled = !enable;
            m_guiControls[recordingID].PreAlarmTime.AlwaysDisabled = !(enableRecording && !recordingStreamOn);
            // Continuous recording excludes a pre-alarm time, so the time is forced to 0.
            if (recordingStreamOn)
                m_guiControls[recordingID].PreAlarmTime.ValueString = "0";
            m_guiControls[recordingID].PostAlarmTime.AlwaysDisabled = !enableRecording;
            m_guiControls[recordingID].AlarmStream.AlwaysDisabled = !enable;
            m_guiControls[recordingID].AlarmProfile.AlwaysDisabled = !enableRecording || EncoderProfileConfiguredByONVIF;
            m_guiControls[recordingID].DefaultSettings.AlwaysDisabled = !enable;

            // A pre-alarm time together with an alarm stream lets the pre-alarm part have its own
            // profile, and that in turn locks the recording stream choice.
            bool recordingStreamOwnProfile = (m_profileSettings[this.m_currentProfileId].RecordingSettings[recordingID].HDRecordProfile.PreAlarmTime > 0)
                                             && (m_guiControls[recordingID].AlarmStream.ValueString != "0");

            EnableProfileComboBox(m_guiControls[recordingID].DifferentProfileForPreAlarm, enableRecording && recordingStreamOwnProfile);
            EnableProfileComboBox(m_guiControls[recordingID].RecordingStream, m_VIP_X16_XF || (recordingStreamEnabled && !recordingStreamOwnProfile));
            m_guiControls[recordingID].RecordingProfile.AlwaysDisabled = (!recordingStreamEnabled && !recordingStreamOwnProfile) || EncoderProfileConfiguredByONVIF;
            if (!EncoderProfileConfiguredByONVIF)
                EnableProfileComboBox(m_guiControls[recordingID].RecordingProfile, recordingStreamOn);

            if (!EncoderProfileConfiguredByONVIF)
                EnableProfileComboBox(m_guiControls[recordingID].AlarmProfile, alarmStreamOn);

            m_guiControls[recordingID].AlarmInput.AlwaysDisabled = !enableTriggers || m_alarmInputCount == 0;
            m_guiControls[recordingID].MotionAlarm.AlwaysDisabled = !enableTriggers || m_videoInputCount == 0;
            if (m_videoLossAlarmEnabled)
                m_guiControls[recordingID].VideoLossAlarm.AlwaysDisabled = !enableTriggers || m_videoInputCount == 0;
            m_guiControls[recordingID].RemoteAlarm.AlwaysDisabled = !enableTriggers || m_virtualInputCount == 0;
            // The export choice needs at least one active account on the devices.
            m_guiControls[recordingID].AccountName.AlwaysDisabled = !enable || !AccountsActive(m_devices);
        }

        /// <summary>
        /// A disabled profile or stream choice is reset to 0 (off).
        /// </summary>
        private void EnableProfileComboBox(IDynControl dc, bool enable)
        {
            dc.AlwaysDisabled = !enable;
            if (!enable)
                dc.ValueString = "0";
        }

        /// <summary>
        /// Clears the heading of column recordingID + 2 in the page's TABLE_REC control; e.g. the
        /// secondary recording sets "3=".
        /// </summary>
        private void HideControls(int recordingID)
        {
            IDynControl table = Info.IDynParentControl.GetControlByCID(ParentControl.Info.AbsoluteCID + "/TABLE_REC");
            if( table != null )
                table.SetAttribute("headtextbycol", string.Format("{0}=", (recordingID + 2)));
        }

        /// <summary>
        /// After confirmation, it assigns encoder profiles 3 and 6 to streams 1 and 2 where the
        /// other recording does not use them. It then resets the recording's fields and flags to
        /// defaults (stream 1, no alarm stream, no times or triggers), refreshes the page and saves
        /// at once.
        /// </summary>
        private void DefaultSettings(int profileID, int recordingID)
        {
            DialogResult res = TopMostMessageBox.Show(tr("Reset settings for selected recording?"), tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (res != System.Windows.Forms.DialogResult.OK)
                return;

            ProfileSettings ps = m_profileSettings[profileID];
            RecordingSettings activeRecording = ps.RecordingSettings[recordingID];
            if (activeRecording == null)
                return;

            int nonActiveRecordingID = (recordingID == (int)Recording.PrimaryRec) ? (int)Recording.SecondaryRec : (int)Recording.PrimaryRec;
            int ownStream = 0;
            int otherStream = 0;
            int.TryParse(m_guiControls[recordingID].RecordingStream != null ? m_guiControls[recordingID].RecordingStream.ValueString : "", out ownStream);
            int.TryParse(m_guiControls[nonActiveRecordingID].RecordingStream != null ? m_guiControls[nonActiveRecordingID].RecordingStream.ValueString : "", out otherStream);

            // make sure a stream is free for pre alarm recording
            // PR: recording stream and alarm stream are always the same in PR - so set Stream1 for the second stream
            // SR: make sure stream 1 and 2 are used
            if (recordingID == (int)Recording.PrimaryRec || ((ownStream == (int)Stream.Stream1Only && otherStream != ownStream) || (ownStream != (int)Stream.Stream1Only && otherStream != (int)Stream.Stream1Only)))
                ps.StreamProfile[(int)Stream.Stream1Only - 1] = 3;
            if ((ownStream == (int)Stream.Stream2Only && otherStream != ownStream) || (ownStream != (int)Stream.Stream2Only && otherStream != (int)Stream.Stream2Only))
                ps.StreamProfile[(int)Stream.Stream2Only - 1] = 6;

            activeRecording.HDRecordProfile.ContinuousPreAlarmFlag = false;
            activeRecording.AlarmRecordingPreAlarmRingFlagMultiple = false;
            activeRecording.HDRecordProfile.AudioRecordingDisableFlag = false;
            activeRecording.AudioRecordingDisableFlagMultiple = false;
            activeRecording.HDRecordProfile.MetaRecordingDisableFlag = false;
            activeRecording.MetaRecordingDisableFlagMultiple = false;
            activeRecording.HDRecordProfile.AlarmFileBackupFlag = false;
            activeRecording.AlarmFileBackupFlagMultiple = false;
            activeRecording.HDRecordProfile.AlarmRecordingPreAlarmBufferFlag = false;
            activeRecording.AlarmRecordingPreAlarmBufferFlagMultiple = false;
            activeRecording.HDRecordProfile.PreAlarmStream = 1;
            activeRecording.HDRecordProfile.PostAlarmStream = 0;
            activeRecording.HDRecordProfile.PostAlarmProfile = 0;
            activeRecording.PostAlarmProfileMultiple = false;
            activeRecording.HDRecordProfile.BackUpAccount = 0;
            activeRecording.BackUpAccountMultiple = false;
            activeRecording.HDRecordProfile.PreAlarmTime = 0;
            activeRecording.PreAlarmTimeMultiple = false;
            activeRecording.HDRecordProfile.PostAlarmTime = 0;
            activeRecording.PostAlarmTimeMultiple = false;
            activeRecording.HDRecordProfile.MotionAlarm = 0;
            activeRecording.MotionAlarmMultiple = false;
            activeRecording.HDRecordProfile.AlarmInput = 0;
            activeRecording.AlarmInputMultiple = false;
            activeRecording.HDRecordProfile.VideoLossAlarm = 0;
            activeRecording.VideoLossAlarmMultiple = false;

            InitControlValues();
            this.SetValueChanged();
            Info.IDynParentControl.SaveValues(null);    // saves only changed tabs
        }

        /// <summary>
        /// Empties the text of every control of one recording except buttons and disables them all,
        /// then shows the message as a locked status on the recording stream control.
        /// </summary>
        private void LockControls( IconEnum icon, string msg, string toolTipText, int rec)
        {
            m_guiControls[rec].All.ForEach(c => { if (!(c.Control is System.Windows.Forms.Button)) { c.GuiValue = string.Empty; } c.AlwaysDisabled = true; });
            m_guiControls[rec].RecordingStream.GuiValue = msg;
            m_guiControls[rec].RecordingStream.SetStatus(ControlStatus.Locked, msg, toolTipText);
        }

        /// <summary>
        /// Locks every registered control; used when the tab has no profile index or a read error
        /// is shown.
        /// </summary>
        private void LockControls(string msg, string toolTipText)
        {
            foreach (var ctrl in m_registeredControlsByKey.Values)
            {
                ctrl.GuiValue = string.Empty;
                ctrl.SetStatus(ControlStatus.Locked, msg, toolTipText);
            }
        }

        /// <summary>
        /// Recomputes enable states for one recording. With changeValues, the current stream, time
        /// and (before firmware 1376) export values are also written back, so derived fields such
        /// as the pre-alarm stream and flags match the controls.
        /// </summary>
        private void CheckEnableControls(bool changeValues, int recordingID)
        {
            if (!m_recordingEnabled[recordingID])
            {
                EnableRecordingControls(false, false, false, false, recordingID);
            }
            else
            {
                bool multi1 = m_guiControls[recordingID].RecordingStream.MultipleValue;
                bool rec1 = m_guiControls[recordingID].RecordingStream.ValueString != "0";
                bool alarm1 = m_guiControls[recordingID].AlarmStream.ValueString != "0";

                EnableRecordingControls(true, !multi1 && alarm1, alarm1 || rec1, true, recordingID);

                if (changeValues)
                {
                    this.BackupControlValuesRecording(ControlID.RecordingStream, m_guiControls[recordingID].RecordingStream, recordingID);
                    this.BackupControlValuesRecording(ControlID.AlarmStream, m_guiControls[recordingID].AlarmStream, recordingID);
                    // change value without automatic backup - backup needed when mixed settings take place for Primary and Secondary recording!
                    this.BackupControlValuesRecording(ControlID.PreAlarmTime, m_guiControls[recordingID].PreAlarmTime, recordingID);

                    if (m_fwVersionMin < 1376)
                        this.BackupControlValuesRecording(ControlID.AccountName, m_guiControls[recordingID].AccountName, recordingID);
                }
            }
        }

        /// <summary>
        /// Warns when a pre-alarm buffer may exceed memory; OK continues with the save, Cancel
        /// stops it.
        /// </summary>
        private bool CheckSettings()
        {
            if (!CheckPreAlarmTime())
            {
                DialogResult res = TopMostMessageBox.Show(tr("There is probably not enough memory for the selected pre-alarm time.") +
                                                          "\n" + tr("Click 'OK' if you want to continue.") +
                                                          "\n" + tr("Click 'Cancel' to return without making changes."), 
                                                          tr("Save Settings"), 
                                                          MessageBoxButtons.OKCancel, 
                                                          MessageBoxIcon.Warning);
                if (res != System.Windows.Forms.DialogResult.OK)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// For each camera 1..m_videoInputCount, each profile and each enabled recording, it
        /// estimates pre-alarm bytes as PreAlarmTime times the profile's rate in bytes per second,
        /// and fails above 128 MiB. E.g. a rate value of 8000 gives 8000 * 1000 / 8 = 1,000,000
        /// bytes/s, so 150 s gives 150,000,000 bytes, more than 134,217,728.
        /// </summary>
        private bool CheckPreAlarmTime()
        {
            if (m_VSGMode)
                return true;

            foreach (var device in m_devices)
            {
                // get device configuration
                RcpPlusValue compressionDevValue = device.GetDeviceValue(OpCode.CompressionProf);
                if (compressionDevValue != null)
                {
                    // get max bits per second

                    RcpPlusValue maxBitsPerSecondSessionsValue = device.GetDeviceValue(OpCode.MaxBitsPerSecondSessions);
                    if (maxBitsPerSecondSessionsValue != null)
                    {
                        for( ushort cameraId = 1; cameraId <= m_videoInputCount; cameraId++ )
                        {
                            for (int profileIndex = 0; profileIndex < ProfileCount; profileIndex++)
                            {
                                for (int recordingIndex = 0; recordingIndex < RecordingCount; recordingIndex++)
                                {
                                    if( m_recordingEnabled[recordingIndex] )
                                    {
                                        // Profile has to be suitable for recording
                                        ProfileSettings ps = m_profileSettings[profileIndex];
                                        RecordingSettings recSettings = ps.RecordingSettings[recordingIndex];
                                        if( recSettings != null && ps.StreamProfile[recordingIndex] != 0xFF )
                                        {
                                            // Get Profile in use
                                            int profileInUse = ps.StreamProfile[recordingIndex];
                                            if (profileInUse < 0)
                                            {
                                                int inputNr = 0;
                                                if (!VideoH264EncConfigBulk.GetItem(compressionDevValue.GetByteArray(cameraId), (profileIndex + 1), recordingIndex, ref inputNr, ref profileInUse))
                                                    continue;
                                            }
                                            if (profileInUse > 0)
                                            {
                                                // Get max bits per second for the current profile...
                                                int bitsPerSecond = maxBitsPerSecondSessionsValue.GetInt(((ushort)profileInUse));
                                                bitsPerSecond = bitsPerSecond * 1000 / 8;

                                                uint preBytes = (uint)(recSettings.HDRecordProfile.PreAlarmTime * bitsPerSecond);
                                                if (preBytes > (128 * 1024 * 1024))
                                                    return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Maps an encoder profile number to the stream using it in the current profile: 0 is off,
        /// 0xfe is I-frames only (3), and stream 1's or stream 2's profile gives 1 or 2. Any other
        /// number gives 0.
        /// </summary>
        private byte MapEncoderProfileToStream(string profileID)
        {
            byte result = 0;
            if (!byte.TryParse(profileID, out result))
                return 0;
            if (result == 0)
                return 0;       // Off
            if (result == 0xfe)
                return 3;       // I-Frames only
            if (m_profileSettings[this.m_currentProfileId].StreamProfile[0] == result)
                return 1;       // Stream 1
            if (m_profileSettings[this.m_currentProfileId].StreamProfile[1] == result)
                return 2;       // Stream 2
            return 0;           // Off=0    Multiple
        }
        /// <summary>
        /// 0xff or multiple shows multiple values and stays enabled; 0 clears and disables the
        /// control; any other value is shown and enabled.
        /// </summary>
        private void AssingProfileToControl(IDynControl control, byte value, bool multiple = false)
        {
            if (multiple || value == 0xff)
            {
                control.MultipleValue = true;
                control.AlwaysDisabled = false;
                return;
            }
            if (value == 0)
            {
                control.ValueString = "";
                control.AlwaysDisabled = true;
                return;
            }
            control.AlwaysDisabled = false;
            control.ValueString = value.ToString();
        }

        /// <summary>
        /// Looks up the text in the "RecordingProfiles3" translation section.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("RecordingProfiles3", text);
        }
        static List<String> m_schedulerImageListNames = new List<string>(new string[] { "color_16x16_f9cb6d", "color_16x16_24477f", "color_16x16_3daf3d", "color_16x16_de71da", "color_16x16_68e0de",
                                                                                         "color_16x16_d36c5b", "color_16x16_7f67bb", "color_16x16_c2f10f", "color_16x16_2e89e6", "color_16x16_bccfbc"});

        /// <summary>
        /// These static texts are translated once, when the class is initialized.
        /// </summary>
        static string s_accountNone = tr("None");
        static string profileOn = tr("1=On");
        static string profileOff = tr("0=Off");
        static string s_multiple = Translations.Multiple;
        static string s_profile = tr("Profile");
        static string s_profileInvalid = tr("Invalid");
        static string NotConfigured = tr("Recording not configured");

        /// <summary>
        /// Merged settings of one profile: the encoder profile number per stream (0xFF when cameras
        /// differ) and one RecordingSettings per recording.
        /// </summary>
        public class ProfileSettings
        {
            private int m_profileID;
            public int ProfileID
            {
                get { return m_profileID; }
            }

            public byte[] StreamProfile = new byte[2];
            public RecordingProfiles3.RecordingSettings[] RecordingSettings = new RecordingProfiles3.RecordingSettings[2];

            public ProfileSettings(int profileID)
            {
                m_profileID = profileID;
                this.RecordingSettings[0] = new RecordingProfiles3.RecordingSettings(profileID, 0);
                this.RecordingSettings[1] = new RecordingProfiles3.RecordingSettings(profileID, 1);
            }
        }

        /// <summary>
        /// Merged HDRecordProfile of one recording of one profile, plus one flag per field that is
        /// true when cameras disagree. SaveValues skips flagged fields. IsFirstValSet marks that
        /// the first camera's values were taken.
        /// </summary>
        public class RecordingSettings
        {
            public int ProfileID;
            public int Stream;
            public bool IsFirstValSet;
            private HDRecordProfile m_hdRecordProfile;
            public bool AlarmRecordingPreAlarmRingFlagMultiple;
            public bool AudioRecordingDisableFlagMultiple;
            public bool MetaRecordingDisableFlagMultiple;
            public bool AlarmFileBackupFlagMultiple;
            public bool AlarmRecordingPreAlarmBufferFlagMultiple;
            public bool PostAlarmProfileMultiple;
            public bool BackUpAccountMultiple;
            public bool PreAlarmTimeMultiple;
            public bool PostAlarmTimeMultiple;
            public bool MotionAlarmMultiple;
            public bool AlarmInputMultiple;
            public bool RemoteAlarmMultiple;
            public bool VideoLossAlarmMultiple;

            public HDRecordProfile HDRecordProfile
            {
                get { return m_hdRecordProfile; }
                set { m_hdRecordProfile = value; }
            }

            /// <summary>
            /// True if either pre-alarm flag differs between cameras.
            /// </summary>
            public bool AlarmRecordingPreAlarmAutoFlagMultiple
            {
                get { return AlarmRecordingPreAlarmRingFlagMultiple || AlarmRecordingPreAlarmBufferFlagMultiple; }
            }

            public RecordingSettings(int profileID, int stream)
            {
                ProfileID = profileID;
                Stream = stream;
                m_hdRecordProfile = new HDRecordProfile();
            }

            public RecordingSettings(ushort profileID, int stream, HDRecordProfile profile)
            {
                ProfileID = profileID;
                m_hdRecordProfile = new HDRecordProfile(profile);
            }

            public void SetHDRecordProfile(HDRecordProfile profile)
            {
                m_hdRecordProfile = new HDRecordProfile(profile);
            }
        }

        /// <summary>
        /// Member names must equal the key part after the dot, because GetControlID looks them up
        /// by name; unmatched names give Unknown.
        /// </summary>
        public enum ControlID
        {
            Unknown,
            StreamProfile,
            RecordingStream,
            RecordingProfile,
            AlarmStream,
            AlarmProfile,
            PreAlarmTime,
            PostAlarmTime,
            DifferentProfileForPreAlarm,
            AudioRecording,
            MetaRecording,
            AlarmInput,
            MotionAlarm,
            VideoLossAlarm,
            RemoteAlarm,
            AccountName,
            DefaultSettings,
            Status,
        }

        /// <summary>The two recordings of a profile, as array indices.</summary>
        public enum Recording
        {
            PrimaryRec = 0,
            SecondaryRec = 1,
        }

        /// <summary>Stream choices; a stream's value is its number in the stream value map.</summary>
        public enum Stream
        {
            AllStreams = 0,
            Stream1Only = 1,
            Stream2Only = 2,
        }

        /// <summary>
        /// Role assigned in RegisterControl; only Master and Standalone instances read and write
        /// device values.
        /// </summary>
        public enum MasterMode
        {
            Standalone,
            Master,
            Slave,
        }
    }
}
