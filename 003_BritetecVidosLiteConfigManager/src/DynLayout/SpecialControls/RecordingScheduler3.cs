/*
 * Drives a recording-schedule editor for the devices behind the selected video lines. Loading runs
 * in two counted phases. First, LoadValues issues device, video-line and BiCom reads, and AddValue
 * counts the answers until CheckReceive sees issued and received counts match. Then CheckReceive
 * starts one value-forwarder load task per device, and ValueForwarderDoneRead counts those tasks
 * against RequestCount before SharedSettings is handed to the scheduler control. Saving lets the
 * control add forwarder save tasks, and ValueForwarderDoneWrite counts their completions. A
 * recording toggle with unsaved edits saves first and defers the switch through
 * SwitchRecordingAfterSave.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The scheduler UI comes from the factory passed to the constructor. All device state for one
    /// load or save cycle lives in SharedSettings, which LoadValues replaces on each call.
    /// </summary>
    public class RecordingScheduler3<T> : DynControl<T> where T : class, ISchedulerControl
    {
        #region Variables
        /// <summary>
        /// Filled lazily by ClassInfo. Because the field is static in a generic class, there is one
        /// cache per closed type T, not one per instance.
        /// </summary>
        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// These ids use the "rcpp:" form parsed by RcpPlusValue.ParseControlId. They are also
        /// added to m_valuesToLoad so AddValue can recognise which incoming answers belong to the
        /// current load.
        /// </summary>
        protected static string ViprocTaggedConfig = "rcpp:0A420C30n0";
        protected static string NumberOfViprocConfigs = "rcpp:0A3C0830n0";
        protected static string ViprocMode = "rcpp:0A650130n0";
        static string s_eventScript = "rcpp:09F30C30n0";

        static RcpPlus.OpCode[] VCAOpCodes = new RcpPlus.OpCode[]
        {
            (RcpPlus.OpCode)0x0A660C30u,
            (RcpPlus.OpCode)0x0A670C30u,
        };
        #endregion

        public override ClassInfo ClassInfo
        {
            get
            {
                // The first access builds the info from Scheduler; every later access of the same
                // closed type reuses it.
                if (m_classInfo == null)
                {
                    m_classInfo = Scheduler.GetClassInfo();
                }
                return m_classInfo;
            }
        }

        public override bool IsValidData()
        {
            // The control only checks data while scene mode is supported; otherwise the data
            // always counts as valid.
            return !SharedSettings.IsSceneModeSupported || DControl.IsValidData(SharedSettings);
        }

        private const int extendedTimeout = 30000;
        /// <summary>
        /// Devices of these types get the extended read timeout of 30000 in LoadDeviceValue and
        /// LoadVideoLineValue instead of the ValueOptions default.
        /// </summary>
        private DeviceType[] m_slowDevices = new DeviceType[]
        {
            DeviceType.CPP4,
            DeviceType.CPP4_IR,
            DeviceType.CPP4_V2,
            DeviceType.CPP5,
            DeviceType.CPP7,
        };

        /// <summary>
        /// m_valuesToReceive rises by one for each read issued, and m_receivedCount by one for each
        /// answer or tolerated error. CheckReceive only proceeds when the two match and
        /// m_sendRequestDone is true, so an answer arriving while reads are still being issued
        /// cannot end the phase early.
        /// </summary>
        protected int m_valuesToReceive = 0;
        protected int m_receivedCount = 0;
        protected bool m_sendRequestDone = true;
        internal SharedSettingsRS SharedSettings = new SharedSettingsRS();
        /// <summary>
        /// Ids whose answers AddValue counts as part of the current load; CheckReceive clears the
        /// list once the first phase is complete.
        /// </summary>
        private readonly List<string> m_valuesToLoad = new List<string>();
        /// <summary>
        /// Set by any failed write task during a save and evaluated only when the last task
        /// completes.
        /// </summary>
        private bool m_writeFailed = false;

        protected static string HDMaxNumberOfPartitions = "rcpp:09000830n0";
        protected static string RecordModeSpans = "rcpp:09F60130n0";

        protected static string HDPartitionGeo = "rcpp:090D0C30n0";

        /// <summary>
        /// Holds a pending recording switch. OnDControlToggleRecording sets it to 2 before saving,
        /// each Reset decrements it, and ValueForwarderDoneRead switches recording only when it
        /// reads exactly 1, so one Reset must come between the request and the switch.
        /// </summary>
        internal int SwitchRecordingAfterSave;

        public RecordingScheduler3(Func<IDynControl, ISchedulerControl> creator)
        {
            // The factory receives this control and returns the scheduler UI, so DControl is
            // available for the event subscriptions below.
            m_control = creator(this);

            // Auto-save is turned off; writes go through explicit SaveValues calls, including the
            // one from SetValues.
            SupportAutoSave = false;

            DControl.valueChanged += OnDControlValueChanged;
            DControl.toggleRecording += OnDControlToggleRecording;
        }

        private RecordingScheduler3()
        {
        }

        private void OnDControlToggleRecording()
        {
            // With unsaved edits, the values are saved first and the switch is deferred, so it
            // happens only after a save followed by a read completion.
            if (IsValueChanged)
            {
                SwitchRecordingAfterSave = 2;
                SaveValues();
            }
            else
            {
                var canToggleRec = true;
                // When recordings are running in dual-recording mode, the control is asked first
                // whether they may be toggled.
                if (SharedSettings.IsRecordingsRunning && RecMgmtIsDualRec())
                {
                    canToggleRec = DControl.CanToggleRecordingDualVRM();
                }
                if (canToggleRec)
                {
                    SwitchRecording();
                }
            }
        }

        private void OnDControlValueChanged()
        {
            // The control raises this event while values are being set during loading; ignoring it
            // there keeps a fresh load from marking itself as changed.
            if (State == ControlState.Loading)
                return;

            IsValueChanged = true;
            // Starting recording stays disabled until the edit has been saved.
            DControl.EnableStartRecording(false);
        }

        private bool RecMgmtIsDualRec()
        {
            // Reads byte 0 of each device's cached 0x0A89 value; a single device in mode 4 makes
            // the whole selection count as dual recording, and devices without the value are
            // skipped.
            foreach (IDevice dev in SharedSettings.Target.Devices)
            {
                var rec_mgmt = dev.GetDeviceValue((ushort)0x0A89);
                if (rec_mgmt != null)
                {
                    // dual rec is indicated by mode 4
                    var mode = rec_mgmt.GetByte(0);
                    if (mode == 4)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Issues one read of the given rcpp id per target device and counts each in
        /// m_valuesToReceive. An id that does not parse issues nothing, so it adds nothing to wait
        /// for. Answers come back through AddValue or RWError.
        /// </summary>
        public void LoadDeviceValue(string id)
        {
            uint opCode = 0;
            ushort length = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opCode, ref length))
            {
                return;
            }
            foreach (IDevice dev in SharedSettings.Target.Devices)
            {
                m_valuesToReceive++;
                ValueOptions vo = new ValueOptions(this);
                if(Array.Exists(m_slowDevices, t => t == dev.Type))
                {
                    vo.ReadTimeout = extendedTimeout;
                }
                dev.ReadDeviceValue((OpCode)opCode, 0, vo);
            }
        }

        /// <summary>
        /// Reads a BiCom value from every device. With an index, the id is rewritten through
        /// BiComValue.SetIndex and the index is kept in iTag, so AddValue can file the answer under
        /// SceneModesById[iTag]. For example, index 3 on two devices adds 2 expected answers, both
        /// tagged 3.
        /// </summary>
        public void LoadDeviceBiComValue(string id, int index = -1)
        {
            foreach (IDevice dev in SharedSettings.Target.Devices)
            {
                m_valuesToReceive++;
                ValueOptions vo = new ValueOptions(this);
                if (index != -1)
                {
                    vo.iTag = index;
                    id = BiComValue.SetIndex(id, index);
                }
                dev.ReadBiComValue(id, vo);
            }
        }

        /// <summary>
        /// Reads an rcpp value once per video line, passing the line's ID as the line number and
        /// val as the request payload. The camera is attached to ValueOptions so AddValue can map
        /// each answer back to its line.
        /// </summary>
        public void LoadVideoLineValue(string id, Object val = null)
        {
            uint opCode = 0;
            ushort length = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opCode, ref length))
            {
                return;
            }
            foreach (Camera cam in SharedSettings.Target.Cameras)
            {
                if (id == ViprocTaggedConfig)
                {
                    if(cam.VirtualLine)
                    {
                        // Individual virtual lines don't have this feature
                        continue;
                    }
                }

                m_valuesToReceive++;
                ValueOptions vo = new ValueOptions(this, cam) { iTag = length }; // Store the OpCode length
                if (Array.Exists(m_slowDevices, t => t == cam.Device.Type))
                {
                    vo.ReadTimeout = extendedTimeout;
                }
                cam.Device.ReadDeviceValue((OpCode)opCode, (ushort)(cam.ID), val, RcpPlusValue.GetRcppDataType((OpCode)opCode), vo);
            }
        }

        #region Static Helper
        private static string tr(string text)
        {
            return Translator.Translate("Scheduler", text);
        }
        #endregion

        public override void LoadValues()
        {
            if (State == ControlState.Freeze)
                return;

            // Targets are taken from the parent view on every load, so a changed selection is
            // picked up. Reset then clears the counters and the leftovers of the previous cycle.
            SharedSettings = new SharedSettingsRS(new IoTarget(Info.IDynParentControl.IResourceView.Targets));
            Reset();
            DControl.Enable(SharedSettings, false, false);

            // With no video lines nothing is requested, but the value-received event is still
            // raised to end the load.
            if (SharedSettings.Target.Cameras.Count() == 0)
            {
                LockControl(tr("No configured video line selected."));
                SendEventValueReceived();
                return;
            }

            // At least one of allCppx and allVidosV4 must hold, or the control is locked below;
            // the two groups request different sets of values.
            bool allCppx = RcppUtil.IsDeviceFamily(SharedSettings.Devices, VersionTools.DeviceFamilyType.VIPX, "<", 1024);

            bool allVidosV4 = RcppUtil.AllDeviceFamilyMatch(SharedSettings.Devices, "vipx_v4", "nbc", "vrm_proxy");
            SharedSettings.IsVipXFamilyV400 = allVidosV4;

            SharedSettings.IsVCASupported = DynLayoutTools.IsVCAAvailable(SharedSettings.Devices);
            SharedSettings.IsSceneModeSupported = RcppUtil.IsDeviceFamily(SharedSettings.Devices, VersionTools.DeviceFamilyType.CPPxCamera, ">=", 1408);

            uint firmwareVersion = RcppUtil.GetMinimalFirmwareVersion(SharedSettings.Devices);
            // Only V4 selections use this: firmware at or above 1536 skips the RecordModeSpans
            // read.
            bool validFirmware = firmwareVersion >= 1536;

            if (!allVidosV4 && !allCppx)
            {
                LockControl(tr("Not all of the selected devices have equal firmware version."));
                SendEventValueReceived();
                return;
            }

            DControl.Initialize(SharedSettings);

            m_sendRequestDone = false;
            // All counters restart at zero before the first read of this cycle is issued.
            m_valuesToReceive = m_receivedCount = ReceivedCount = 0;

            // Example: a V4 selection of three devices with firmware below 1536 and VCA support
            // loads RecordModeSpans and NumberOfViprocConfigs, adding 6 expected answers before
            // the per-line and scene-mode reads.
            if (!allVidosV4)
            {
                m_valuesToLoad.Add(HDMaxNumberOfPartitions);
            }
            else if (!validFirmware)
            {
                m_valuesToLoad.Add(RecordModeSpans);
            }

            if (allCppx)
            {
                m_valuesToLoad.Add(HDPartitionGeo);
            }

            if ( SharedSettings.IsVCASupported )
            {
                m_valuesToLoad.Add( NumberOfViprocConfigs );
            }

            m_valuesToLoad.ForEach(cmd => { LoadDeviceValue(cmd); });

            // ViprocMode joins m_valuesToLoad only after the device-level loop. It is therefore
            // read per video line rather than per device, yet AddValue still counts its answers.
            if ( SharedSettings.IsVCASupported )
            {
                m_valuesToLoad.Add( ViprocMode );
                LoadVideoLineValue( ViprocMode );
            }

            // The two scene-mode BiCom reads and the event script are requested per device.
            // Failures of the BiCom reads only turn scene mode off, in RWError.
            if (SharedSettings.IsSceneModeSupported)
            {
                LoadDeviceBiComValue("bicom:000402030Bus");
                LoadDeviceBiComValue("bicom:0004020001us");
				LoadDeviceValue(s_eventScript);
            }
            // Set only now, so the CheckReceive below can finish the phase. When every answer has
            // already arrived, or nothing was requested, the second phase starts right here.
            m_sendRequestDone = true;
            CheckReceive();
        }

        public override void SaveValues()
        {
            // The control stays disabled for the duration of the save.
            DControl.Enable(SharedSettings, false, true);

            // One ValueForwarderDoneWrite completion is expected per device.
            RequestCount = SharedSettings.Target.Devices.Count();
            SharedSettings.Tasks = new ValueForwarderSaveTasks(this, SharedSettings.Devices, ValueForwarderDoneWrite);
            SharedSettings.ValueForwarderSet = false;

            // get values and set, so a value forwarder save task can be added, depending on 'ValueForwarderSet'
            DControl.GetForwarderValues(SharedSettings);

            // some change needs to be forwarded -> start the tasks
            if (SharedSettings.ValueForwarderSet)
            {
                // Counters and the failure flag are reset only when tasks actually start;
                // otherwise the saved event is raised at once.
                m_receivedCount = ReceivedCount = 0;
                m_writeFailed = false;
                SharedSettings.Tasks.Start();
            }
            else
            {
                // no change: finish the process
                SendEventValueSaved();
            }
        }

        public override void RWError(string id, ValueOptions vo)
        {
            // Read failures of the scene-mode BiCom ids, including the indexed per-mode reads, are
            // tolerated: they count as received and turn scene mode off for the whole selection.
            bool isSceneModeAvailable = vo.IsReadOperation && (id == "bicom:0004020001us" || id == "bicom:000402030Bus" || id.StartsWith("bicom:0004020301s"));
            if(isSceneModeAvailable)
            {
                m_receivedCount++;
                SharedSettings.IsSceneModeSupported = false;
                CheckReceive();
                return;
            }

            // Any other error blocks completion in CheckReceive and ValueForwarderDoneRead. Only
            // reads re-check here; for writes nothing further happens in this method.
            ReadWriteError = true;

            if (vo.IsReadOperation)
            {
                CheckReceive();
            }
        }

        public override string GuiValue
        {
            get
            {
                // Builds a new SchedulerXml from the current SharedSettings on every read of the
                // property; nothing is cached.
                SchedulerXml ctrl = new SchedulerXml();
                ctrl.SetSchedulerValues(SharedSettings);
                return ctrl.ToString();
            }
            set
            {
                base.GuiValue = value;
            }
        }

        public void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
                return;

            // Counts one finished load task per device against the RequestCount set in
            // CheckReceive.
            ReceivedCount++;

            foreach (var kvp in args.Values)
            {
                if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    ReadWriteError = true;
                }
            }

            // Only the last task fills the control. A receive error in any task's values leaves
            // the control in its current state, without loading.
            if (ReceivedCount == RequestCount)
            {
                bool failed = ReadWriteError;
                foreach(var dev in SharedSettings.Devices)
                {
                    if(failed)
                    {
                        break;
                    }

                    foreach (var kvp in args.Values)
                    {
                        if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
                        {
                            ReadWriteError = true;
                            failed = true;
                            break;
                        }
                    }
                }

                if (failed)
                    return;

                // Order matters here. The scene-mode schedule is built before SetValues hands
                // SharedSettings to the control, and the state becomes Loaded before a pending
                // recording switch runs.
                SharedSettings.CreateSceneModeSchedule();
                SetValues();
                SetState(ControlState.Loaded);
                SetControlEnabled(true);

                if (SwitchRecordingAfterSave==1)
                {
                    SwitchRecordingAfterSave = 0;
                    SwitchRecording();
                }
            }
        }

        protected override void SetControlEnabled(bool enabled)
        {
            DControl.Enable(SharedSettings, enabled, false);
        }

        public void ValueForwarderDoneWrite(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze) return;
            // Every completion is counted, failed or not, so the last one is always recognised.
            ReceivedCount++;
            if (args.Success == false)
            {
                m_writeFailed = true;
            }
            // Success is judged on all completed tasks, and only when at least one
            // non-null device exists.
            if (ReceivedCount == RequestCount)
            {
                if(SharedSettings.Target.Devices.OfType<IDevice>().Any(d => d != null) )
                    foreach (IDevice dev in SharedSettings.Target.Devices)
                    {
                        if (m_writeFailed)
                        {
                            ReadWriteError = true;
                            return;
                        }
                    }

                SendEventValueSaved();
                return;
            }
            // An intermediate write completion raises no event.
        }

        public override void Reset()
        {
            DControl.Reset();
            SharedSettings.Clear();
            m_valuesToLoad.Clear();
            m_receivedCount = ReceivedCount = 0;
            // Decremented on every reset, even when no switch is pending; see the field for how
            // the value 2 reaches 1.
            SwitchRecordingAfterSave--;

            base.Reset();
        }

        public override void Freeze(bool on)
        {
            // On unfreeze, the recording flags are refreshed and the control is re-enabled (except
            // for VipX family V4 selections) before DControl itself is unfrozen.
            base.Freeze(on);
            if (!on)
            {
                SetRecordingRunning();
                if (!SharedSettings.IsVipXFamilyV400)
                {
                    DControl.Enable(SharedSettings, true, false);
                }
            }
            DControl.Freeze(on);
        }

        /// <summary>
        /// Dispatches the answers of all reads issued during loading by id. BiCom ids are checked
        /// first; the other ids are normalised with RcppUtil.ConvertValueIDTo0 before being
        /// compared with the stored ids. Each recognised answer increments m_receivedCount and
        /// calls CheckReceive.
        /// </summary>
        public override void AddValue(string id, Object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze) return;

            if (id == "bicom:0004020001us")
            {
                // Counted before the null-device check, so an answer without a device still counts
                // toward completion but stores nothing.
                m_receivedCount++;
                if (vo.Device == null)
                {
                    return;
                }
                SharedSettings.SceneModeByDevice[vo.Device] = (ushort)val;
                CheckReceive();
            }

            if (id == "bicom:000402030Bus")
            {
                m_receivedCount++;
                // SceneModesCount gathers one value per device. Once ValueCount equals the device
                // count, a ValueMin below 2 disables scene mode, and differing counts use the
                // smallest. For example, counts 4 and 3 read modes 1 to 3 from both devices,
                // adding 6 expected answers before CheckReceive runs.
                SharedSettings.SceneModesCount.Value = GuardedConvert.ToInt32(val.ToString());
                if (SharedSettings.SceneModesCount.ValueCount == SharedSettings.Target.Devices.Count())
                {
                    if(SharedSettings.SceneModesCount.ValueMin < 2)
                    {
                        SharedSettings.IsSceneModeSupported = false;
                    }
                    var modeCount = SharedSettings.SceneModesCount.MultipleValue ? SharedSettings.SceneModesCount.ValueMin : SharedSettings.SceneModesCount.Value;
                    for (int i = 1; i < 1 + modeCount; i++)
                    {
                        SharedSettings.SceneModesById[i] = new ObjectValueContainer();
                        LoadDeviceBiComValue("bicom:0004020301s", i);
                    }
                }
                CheckReceive();
                return;
            }

            if (id.StartsWith("bicom:0004020301s"))
            {
                m_receivedCount++;
                // iTag holds the mode index set in LoadDeviceBiComValue.
                SharedSettings.SceneModesById[vo.iTag].Value = val;
                CheckReceive();
                return;
            }

            id = RcppUtil.ConvertValueIDTo0(id);

            if (id == s_eventScript)
            {
                // Counted first; a non-byte-array value or a missing device stores nothing. A
                // script that fails to decompress is stored as an empty string.
                m_receivedCount++;
                if (val.GetType() != typeof(byte[])) return;
                if (vo.Device == null)
                {
                    return;
                }
                string script = string.Empty;
                try
                {
                    script = ConvertArray.ToString(MSCompression.Decompress((byte[])val));
                }
                catch (CompressionException)
                {
                }
                SharedSettings.EventScriptByDevice[vo.Device] = script;
                CheckReceive();
            }

            if (m_valuesToLoad.Contains(id))
            {
                m_receivedCount++;

                if ( id == ViprocMode && (vo.Tag != null) && vo.Tag is Camera )
                {
                    // ViprocMode answers are filed under the camera attached in
                    // LoadVideoLineValue.
                    SharedSettings.ViprocModeByVideoLine[vo.Tag as Camera] = (byte) val;
                }

                if (id == NumberOfViprocConfigs)
                {
                    // Each device's profile count is stored on its first camera and collected.
                    // Once one count per device is in, configs 1 up to the smallest count are
                    // requested per video line, each payload tagged with 0x0A40. For example,
                    // counts 4 and 2 request configs 1 and 2. Devices without cameras add no
                    // count.
                    uint numVca = Convert.ToUInt32(val);

                    bool needsVcaConfigAdjust = vo.Device.Camera.Count > 0;
                    if ( needsVcaConfigAdjust )
                    {
                        (vo.Device.Camera.First().Value as Camera).NumberOfVcaProfiles = numVca;
                        SharedSettings.NumberOfViprocConfigs.Add( numVca );

                        if (SharedSettings.NumberOfViprocConfigs.Count == SharedSettings.Target.Devices.Count())
                        {
                            uint minVca = SharedSettings.NumberOfViprocConfigs.Min();

                            for( int i = 1; i <= minVca; i++ )
                            {
                                ViprocTaggedConfig viprocConfig = new ViprocTaggedConfig((uint)i);
                                viprocConfig.AddItem( (ushort)0x0A40 );
                                // The id is added once per config; Contains only needs one entry.
                                m_valuesToLoad.Add( ViprocTaggedConfig );
                                LoadVideoLineValue( ViprocTaggedConfig, viprocConfig.GetByteArray() );
                            }
                        }
                    }
                }

                if (id == ViprocTaggedConfig)
                {
                    ViprocTaggedConfig config = new ViprocTaggedConfig((byte[])val);
                    if (config != null)
                    {
                        // Stored by ConfigID, so when several lines return the same config, the
                        // last answer wins.
                        SharedSettings.ViprocTaggedConfig[config.ConfigID] = config;
                    }
                }

                CheckReceive();
            }
        }

        private void CheckReceive()
        {
            // Runs after every counted answer; once the first phase is complete, it checks storage
            // and launches the second phase.
            if (m_receivedCount == m_valuesToReceive && m_sendRequestDone && !ReadWriteError)
            {
                m_receivedCount = 0;
                // Clearing the list makes AddValue ignore late rcpp answers of this load.
                m_valuesToLoad.Clear();

                foreach (var value in SharedSettings.Target.Devices)
                {
                    byte massStorage = 0;

                    // Byte 0 of the cached 0x09F6 value, with 0 when the value is absent. A device
                    // without the mass-storage flag and a 0 locks the control, as does a 0 with a
                    // recording-settings dump that has no partitions. Either lock ends the load.
                    var mstorage = value.GetDeviceValue((ushort)0x09F6);
                    if(mstorage != null)
                    {
                        massStorage = mstorage.GetByte(0);
                    }

                    if (!value.HasMassStorage && massStorage == 0)
                    {
                        LockControl(tr("Not all of the selected devices have a hard drive."));
                        return;
                    }

                    if (massStorage == 0 && value.RecordingSettingsDump != null)
                    {
                        if (value.RecordingSettingsDump.HDPartitionGeo.GetCountOfPartitions() == 0)
                        {
                            LockControl(tr("Not all storage media of the selected devices are partitioned."));
                            return;
                        }
                    }
                }

                m_receivedCount = ReceivedCount = 0;
                RequestCount = SharedSettings.Target.Devices.Count();

                foreach (IDevice dev in SharedSettings.Target.Devices)
                {
                    // Each task reads 0x0A0B to 0x0A0D with the device's partition count. It adds
                    // the VCA opcodes for non-virtual lines when VCA applies and the selection is
                    // not a dome, and three more opcodes for V4 family selections. Results arrive
                    // in ValueForwarderDoneRead.
                    uint partitions = GetNumberOfPartitions(dev);
                    var forwarderValues = new List<ForwarderValue>();
                    forwarderValues.Add(new ForwarderValue((OpCode)0x0A0B0C30u, 1, partitions, 5000, 0));
                    forwarderValues.Add(new ForwarderValue((OpCode)0x0A0C0C30u, 1, partitions, 5000, 0));
                    forwarderValues.Add(new ForwarderValue((OpCode)0x0A0D0C30u, 1, partitions, 5000, 0));

                    if (SharedSettings.IsVCASupported && !SharedSettings.IsDome)
                    {
                        // When the device has no virtual-line configuration, all target lines are
                        // used.
                        var lines = new List<int>(dev.ConfVirtualLines == null
                            ? SharedSettings.Target.Cameras.Select(c => c.ID)
                            : SharedSettings.Target.Cameras.Where(c => !dev.ConfVirtualLines.IsVirtualLine(c.ID)).Select(c => c.ID));
                        forwarderValues.Add(new ForwarderValue((OpCode)0x0A660C30u, lines));
                        forwarderValues.Add(new ForwarderValue((OpCode)0x0A670C30u, lines));
                    }

                    if (SharedSettings.IsVipXFamilyV400)
                    {
                        forwarderValues.Add(new ForwarderValue((OpCode)0x0A890130u, 0, 1u, 5000, 0));
                        forwarderValues.Add(new ForwarderValue((OpCode)0x0A490C30u, 1, partitions, 5000, 0));
                        forwarderValues.Add(new ForwarderValue((OpCode)0x0A910C30u, 1, partitions, 5000, 0));
                    }

                    new ValueForwarderLoadTask(this, dev, forwarderValues, ValueForwarderDoneRead);
                }
            }
        }

        private void HDRecordingChanged(IDevice device, int line, int recording, bool running)
        {
            // Ignored while frozen; otherwise performs the same refresh as Freeze(false).
            if (State == ControlState.Freeze)
                return;
            SetRecordingRunning();
            if (!SharedSettings.IsVipXFamilyV400)
            {
                DControl.Enable(SharedSettings, true, false);
            }
        }

        private void SubscribeRecordingStatus(IDevice device)
        {
            // Devices without a recording manager are skipped.
            if (device.RecordingManager != null)
            {
                device.RecordingManager.statusChanged += HDRecordingChanged;
            }
        }

        private void UnsubscribeRecordingStatus(IDevice device)
        {
            if (device.RecordingManager != null)
            {
                device.RecordingManager.statusChanged -= HDRecordingChanged;
            }
        }

        #region Start/Stop Rec Helpers
        protected uint GetNumberOfPartitions(IDevice device)
        {
            // Partition count for the forwarder values: 1 for a VRM proxy, the video input count
            // for vipx_v4 or nbc, otherwise the first uint of the cached 0x0900 value, which
            // LoadValues requests for non-V4 selections, and 0 when that value is absent.
            if (device.TypeInfo.Platform == DTPlatform.VRM_Proxy)
            {
                return 1;
            }
            if (RcppUtil.AllDeviceFamilyMatch(device, "vipx_v4", "nbc"))
            {
                return Convert.ToUInt32(device.Capabilities.VideoInputCount);
            }

            var partitionsValue = device.GetDeviceValue((ushort)0x0900);
            if(partitionsValue != null)
            {
                return partitionsValue.GetUInt32(0);
            }

            return 0;       
        }

        protected void SetValues()
        {
            SetRecordingRunning();

            if (SharedSettings.SceneModesCount.MultipleValue)
            {
                // Only a message; scheduling continues with the smallest mode count.
                SharedSettings.SendMessage(tr("Scene modes vary considerably for selected devices."));
            }


            if(SharedSettings.IsDome)
            {
                SharedSettings.SendMessage(tr("VCA scheduling is not supported for PTZ cameras."));
            }

            // If applying the loaded values changes them in the control, they are saved right away
            // unless the control is frozen.
            var hasChanges = DControl.SetSchedulerValues(SharedSettings);
            if (hasChanges && State != ControlState.Freeze)
            {
                SaveValues();
            }
        }
        #endregion

        #region Members

        internal void SwitchRecording()
        {
            // The shared flag is flipped first. Recordings are then started or stopped on every
            // device that has a recording manager; the others are skipped.
            SharedSettings.IsRecordingsRunning = !SharedSettings.IsRecordingsRunning;
            DControl.Enable(SharedSettings, true, false);
            foreach (IDevice dev in SharedSettings.Target.Devices)
            {
                if (dev.RecordingManager == null)
                {
                    continue;
                }
                if (SharedSettings.IsRecordingsRunning)
                {
                    dev.RecordingManager.StartRecordings();
                }
                else
                {
                    dev.RecordingManager.StopRecordings();
                }
            }
        }

        private void SetRecordingRunning()
        {
            // Slots 0 and 1 are each true when any target device reports that recording running;
            // devices without a recording manager count as not running.
            SharedSettings.RecordingRunning[0] = SharedSettings.Target.Devices.Any(d => d.RecordingManager != null && d.RecordingManager.RecordingRunning(0));
            SharedSettings.RecordingRunning[1] = SharedSettings.Target.Devices.Any(d => d.RecordingManager != null && d.RecordingManager.RecordingRunning(1));
        }
        #endregion
    }
}
