/*
 * Runs the VCA configuration section of a dynamic layout for the devices selected in the parent
 * resource view. LoadValues checks that the selection falls into exactly one device and firmware
 * bucket, fills the shared settings, creates one TabPageVideo child and subscribes to device
 * messages. Reads and writes go out per camera or per device through parsed control ids. Their
 * responses come back through OnValueResponse, which marshals them onto Info.Sync and routes them
 * to AddValue, ValueWritten or RWError, and these pass them on to the tab page. Every path into
 * the tab page is skipped while frozen, and Freeze(true) removes the message subscriptions that
 * LoadValues added.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
#endregion

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Acts as both the group container for child controls and the message consumer for pushed
    /// device values, and hands both kinds of work to its single tab page.
    /// </summary>
    public class VCA : DynControlManager<object>, IMessageConsumer, IDynControlGroup
    {
        /// <summary>
        /// Chosen in LoadValues from the one device bucket it finds. It is reset to None at the
        /// start of each load and stays None if the load stops early.
        /// </summary>
        public enum MultiselectControlModeEnum
        {
            None,
            Off_sm_P1_10,
            Off_sm_P1_2_s_et,
            Sm_P1_10
        };

        /// <summary>Device messages the VCA pages react to.</summary>
        public static class RM
        {
            public static class Opcodes
            {
                public const OpCode VCADINState = (OpCode)0x01C00030;
                public const OpCode VCAVirtualAlarmState = (OpCode)0x0A8B0030;
                public const OpCode VCADayNightSwitch = (OpCode)0x0AA20030;
                public const OpCode VCAOperationProfile = (OpCode)0x0A3F0830;
                public const OpCode VcaId = (OpCode)0x08030C30;
                /// <summary>The state message of the boolean engine script.</summary>
                public const OpCode VidDecDinState = (OpCode)0x09F30C30;
            }
        }

        /// <summary>
        /// One instance per VCA, exposed through SharedSettings. LoadValues fills it and the read
        /// and write helpers below take their targets from it.
        /// </summary>
        public class SharedSettingsVCA
        {
            /// <summary>
            /// Returns a new array on each call. Freeze hands this same list to UnSubscribeMessage,
            /// so it matches what LoadValues subscribed.
            /// </summary>
            public OpCode[] SubscribedOpcodes => m_subscribedOpcodes.ToArray();
            public MultiselectControlModeEnum MultiselectControlMode;
            public IIoTarget Targets;
            public int VideoInputCount;
            public uint HDMaxNumberOfPartitions;
            public bool IsFwVersionBE450;
            public bool IsFwVersionBE550;
            public bool HideTamper;
            public TargetMode TargetMode;

            private List<OpCode> m_subscribedOpcodes = new List<OpCode>();

            /// <summary>
            /// Depends on IsFwVersionBE450 and IsFwVersionBE550 being set first, which LoadValues
            /// does. Example: below both thresholds gives tamper plus five opcodes (six); at 1200
            /// gives five; at 1360 or later gives five plus stress level (six).
            /// </summary>
            public void InitSubscribedOpcodes()
            {
                // Clearing first stops the list gaining duplicates when LoadValues runs again.
                m_subscribedOpcodes.Clear();
                if (!IsFwVersionBE450)
                {
                    m_subscribedOpcodes.Add(OpCode.F_STANDARD_TAMPER_EN__READ);
                }
                m_subscribedOpcodes.Add(OpCode.F_VA_ENABLE__READ);
                m_subscribedOpcodes.Add(OpCode.F_PTZ__F_PAN_READ);
                m_subscribedOpcodes.Add(OpCode.PAN_POS_ABS_2__READ);
                m_subscribedOpcodes.Add(OpCode.VIDEO_BOARD_fsV3_ZOOM_POS_ABS__READ);
                m_subscribedOpcodes.Add(OpCode.F_TILT_FV3_TILT_POS_ABS__READ);

                if (IsFwVersionBE550)
                {
                    m_subscribedOpcodes.Add(OpCode.F_COM_STRESS_LEVEL);
                }
            }
        }

        /// <summary>
        /// Created on the first load that passes every check and reused after that. It stays null
        /// until then, which is why each forwarder checks it.
        /// </summary>
        private TabPageVideo m_tabPageVideo;

        public SharedSettingsVCA SharedSettings => m_sharedSettings;

        private SharedSettingsVCA m_sharedSettings = new SharedSettingsVCA();
        /// <summary>
        /// Used as the read timeout for PTZ devices and the write timeout for the two UHD device
        /// types.
        /// </summary>
        const int extendedTimeout = 30000;

        /// <summary>
        /// Kept free of duplicates by AddControl.
        /// </summary>
        protected List<IDynControl> m_childControls = new List<IDynControl>();

        public VCA()
        {
        }

        public override void Dispose()
        {
            // Releases what LockManager holds for this instance before the base cleanup runs.
            LockManager.UnLock(this);

            base.Dispose();
        }

        /// <summary>Suspend Layout:  This is here because the parent needs access and the 
        /// the base class makes that protected</summary> 
        internal void Suspend()
        {
            SuspendLayout();
        }

        /// <summary>Resume Layout: This is here because the parent needs access and the 
        /// the base class makes that protected</summary>
        internal void Resume()
        {
            ResumeLayout();
        }

        /// <summary>
        /// Looks up the text in the "VCA" translation context.
        /// </summary>
        private string tr(string text) => Translator.Translate("VCA", text);

        public IEnumerable<IDynControl> ChildControls => m_childControls;

        public IEnumerable<IDynControl> RegisteredControls => m_registeredControlsByKey.Values;

        /// <summary>
        /// Uses a linear Contains check, so adding the same control twice leaves a single entry.
        /// </summary>
        public void AddControl(IDynControl control)
        {
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }

        /// <summary>
        /// The checks run in a fixed order. Each failing check reports its message, then calls
        /// SendEventValueReceived so the parent stops waiting, then returns.
        /// </summary>
        public override void LoadValues()
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            // An empty device list is not treated as an error at once. The view is asked to
            // update, and the load fails only if it still has no cameras.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                Info.IDynParentControl.IResourceView.Targets.Update();
                if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 0)
                {
                    SetErrorMessageInGroup(ParentControl, new HashSet<string> { tr("No device selected.") });
                    SendEventValueReceived();
                    return;
                }
            }
            if (Info.IsDeviceProtected)
            {
                ParentControl.SetStatus(StatusInfo.Protected, true);
                SendEventValueReceived();
                return;
            }

            // Working targets are rebuilt from the view on every load.
            m_sharedSettings.TargetMode = Info.IDynParentControl.IResourceView.Targets.SelectionMode;
            m_sharedSettings.Targets = new IoTarget(Info.IDynParentControl.IResourceView.Targets);
            // Drops cameras that their device reports as virtual lines. A camera whose device has
            // no ConfVirtualLines is kept.
            m_sharedSettings.Targets.Cameras = m_sharedSettings.Targets.Cameras.Where(camera => (camera.Device.ConfVirtualLines == null || !camera.Device.ConfVirtualLines.IsVirtualLine(camera.ID))).ToList();
            // Reset here so that any early return below leaves the mode at None.
            m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.None;

            // Compared with ">=" against each device's firmware version.
            uint firmwareVersionBE450 = 1104;
            bool haveBE450s = false;
            bool haveNonBE450s = false;
            bool haveSM_P1_2sEtl = false;
            // Sorts each device into one of three buckets. Listed MIC types at 1104 or later go to
            // haveBE450s, listed types below 1104 go to haveSM_P1_2sEtl, and every other type goes
            // to haveNonBE450s whatever its firmware.
            foreach (var item in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                // A single device without a common capability list locks the whole control and
                // ends the load.
                if (!item.Capabilities.TryGetCommon(out ConfCapabilityList confCapabilityList))
                {
                    LockControl(tr("Device capability unknown."));
                    SendEventValueReceived();
                    return;
                }

                bool isBE450OrLaterFw = RcppUtil.IsDeviceFirmwareVersion(item, ">=", firmwareVersionBE450);

                switch (item.Type)
                {
                    case DeviceType.MIC_12_30_CCA:
                    case DeviceType.MIC_12_30_CCA_LC:
                    case DeviceType.MIC_12_30_CCA_EXT:
                    case DeviceType.MIC_14_30_VCA:
                    case DeviceType.MIC_UHD_8_30_VCA:
                    case DeviceType.MIC_UHD_30_VCA:
                        if (isBE450OrLaterFw)
                        {
                            haveBE450s = true;
                        }
                        else
                        {
                            haveSM_P1_2sEtl = true;
                        }
                        break;
                    default:
                        haveNonBE450s = true;
                        break;
                }
            }

            // Counts the buckets in use; exactly one must be set. Example: two MIC_UHD_30_VCA
            // devices, one at 1104 and one at 1000, set two buckets, so the count is 2 and the
            // mismatch error is shown.
            int numDeviceTypes = 0;
            if (haveBE450s)
            {
                numDeviceTypes++;
            }
            if (haveNonBE450s)
            {
                numDeviceTypes++;
            }
            if (haveSM_P1_2sEtl)
            {
                numDeviceTypes++;
            }

            // A count of zero means the loop saw no devices, even though the earlier check may
            // have found cameras.
            if (numDeviceTypes == 0)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string> { tr("No device selected.") });
                SendEventValueReceived();
                return;
            }
            if (numDeviceTypes > 1)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string> { tr("Not all of the selected devices have equal type or firmware version.") });
                SendEventValueReceived();
                return;
            }
            // Checked after the type check, so a mixed selection reports the mismatch rather than
            // the authorization error.
            if (Status.Category == ControlStatus.Locked)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string> { tr("Authorization required.") });
                SendEventValueReceived();
                return;
            }

            // Buckets map to modes as follows: haveBE450s gives Off_sm_P1_10, haveNonBE450s gives
            // Off_sm_P1_2_s_et, and haveSM_P1_2sEtl gives Sm_P1_10.
            if (haveBE450s)
            {
                m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.Off_sm_P1_10;
            }
            else if (haveNonBE450s)
            {
                m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.Off_sm_P1_2_s_et;
            }
            else if (haveSM_P1_2sEtl)
            {
                m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.Sm_P1_10;
            }

            // This return does not call SendEventValueReceived, unlike the other early exits.
            if (m_sharedSettings.Targets.Devices.Count() == 0)
            {
                return;
            }

            // Both firmware flags come from the first device only. Example: firmware 1200 gives
            // IsFwVersionBE450 true and IsFwVersionBE550 false, because the BE550 threshold here
            // is 1360.
            m_sharedSettings.IsFwVersionBE450 = RcppUtil.IsDeviceFirmwareVersion(m_sharedSettings.Targets.Devices.First(), ">=", firmwareVersionBE450);
            m_sharedSettings.IsFwVersionBE550 = RcppUtil.IsDeviceFirmwareVersion(m_sharedSettings.Targets.Devices.First(), ">=", 1360);
            // In VideoInputs mode each target counts as one input. Otherwise the smallest input
            // count across the devices is used, so that input numbers are within range on every
            // device.
            m_sharedSettings.VideoInputCount = m_sharedSettings.Targets.SelectionMode == TargetMode.VideoInputs ? 1 : DeviceTools.GetMinVideoInputCount(m_sharedSettings.Targets.Devices);
            if (m_sharedSettings.VideoInputCount <= 0)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string> { tr("Video input count is 0.") });
                SendEventValueReceived();
                return;
            }

            // InitControls runs once, when the page is first created; later loads only call
            // LoadValues on it.
            if (m_tabPageVideo == null)
            {
                m_tabPageVideo = new TabPageVideo(this);
                m_tabPageVideo.InitControls();
            }

            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.LoadValues();
            }

            // Subscribes after the tab page has loaded and the firmware flags are set. Messages
            // are delivered through DeviceManager.SynchronizingObject.
            m_sharedSettings.InitSubscribedOpcodes();
            foreach (var item in m_sharedSettings.Targets.Devices)
            {
                item.SubscribeMessage(this, m_sharedSettings.SubscribedOpcodes, DeviceManager.SynchronizingObject);
            }
        }

        /// <summary>
        /// Device responses go through BeginInvoke on Info.Sync, so the handling runs
        /// asynchronously. The forwarders check for Freeze again because the state can change
        /// before the action runs.
        /// </summary>
        void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            Action act = delegate ()
            {
                if (vo.Error)
                {
                    RWError(id, vo);
                }
                else if (vo.IsReadOperation)
                {
                    AddValue(id, val, vo);
                }
                else
                {
                    ValueWritten(id, vo);
                }
            };
            Info.Sync.BeginInvoke(act, null);
        }

        /// <summary>
        /// Sends one read per selected device, using the number parsed from the id. Ids that cannot
        /// be parsed are ignored without notice.
        /// </summary>
        public void LoadDeviceValue(string id, int voTag = 0)
        {
            uint idCode = 0;
            ushort idType = 0;
            var func = RcpPlusValue.ParseControlId(id, ref idCode, ref idType);
            if (!func)
            {
                return;
            }
            foreach (IDevice device in m_sharedSettings.Targets.Devices)
            {
                ValueOptions vo2 = GetValueOptions(OnValueResponse, voTag);

                if (device.IsPTZCamera)
                {
                    vo2.ReadTimeout = extendedTimeout;
                }

                device.ReadDeviceValue((OpCode)idCode, idType, vo2);
            }
        }

        /// <summary>
        /// Sends one read per selected camera, addressed by camera.ID; the number parsed from the
        /// id is not used. A device with two selected cameras gets two reads.
        /// </summary>
        public void LoadValue(string id, int voTag = 0)
        {
            uint idCode = 0;
            ushort idType = 0;
            bool func = RcpPlusValue.ParseControlId(id, ref idCode, ref idType);
            if (!func)
            {
                return;
            }
            foreach (Camera camera in m_sharedSettings.Targets.Cameras)
            {
                ValueOptions vo2 = GetValueOptions(OnValueResponse, voTag);

                if (camera.Device.IsPTZCamera)
                {
                    vo2.ReadTimeout = extendedTimeout;
                }

                camera.Device.ReadDeviceValue((OpCode)idCode, (ushort)camera.ID, vo2);
            }
        }

        /// <summary>
        /// Same as the overload above, but also sends val along with the RCP+ data type derived
        /// from the opcode.
        /// </summary>
        public void LoadValue(string id, object val, int voTag = 0)
        {
            uint idCode = 0;
            ushort idType = 0;
            bool func = RcpPlusValue.ParseControlId(id, ref idCode, ref idType);
            if (!func)
            {
                return;
            }
            foreach (Camera camera in m_sharedSettings.Targets.Cameras)
            {
                ValueOptions vo2 = GetValueOptions(OnValueResponse, voTag);

                if (camera.Device.IsPTZCamera)
                {
                    vo2.ReadTimeout = extendedTimeout;
                }

                camera.Device.ReadDeviceValue((OpCode)idCode, (ushort)camera.ID, val, RcpPlusValue.GetRcppDataType((OpCode)idCode), vo2);
            }
        }

        /// <summary>
        /// Writing is left entirely to the tab page; with no page nothing is saved.
        /// </summary>
        public override void SaveValues()
        {
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.SaveValues();
            }
        }

        /// <summary>
        /// With camera null the value is written to every target camera; otherwise only the
        /// matching camera is written. The read opcode from the id is turned into its write form
        /// before sending.
        /// </summary>
        public void SaveValue(string id, object val, object tag, Device.ValueResponseEvent response = null, Camera camera = null)
        {
            uint idCode = 0;
            ushort idType = 0;
            bool func = RcpPlusValue.ParseControlId(id, ref idCode, ref idType);
            if (!func)
            {
                return;
            }
            foreach (Camera temp in m_sharedSettings.Targets.Cameras)
            {
                // A null response is replaced by OnValueResponse on the first match, and that
                // handler stays in place for the remaining cameras.
                if (camera == null || (temp == camera))
                {
                    if (response == null)
                    {
                        response = OnValueResponse;
                    }
                    ValueOptions vo = GetValueOptions(response, tag);

                    switch (temp.Device.Type)
                    {
                        case DeviceType.MIC_UHD_8_30_VCA:
                        case DeviceType.MIC_UHD_30_VCA:
                            vo.WriteTimeout = extendedTimeout;
                            break;
                        default:
                            break;
                    }

                    temp.Device.WriteDeviceValue((OpCode)RcppDevice.ConvertOpCodeToWriteRUint(idCode), (ushort)temp.ID, val, vo);
                }
            }
        }

        /// <summary>
        /// Freezing deactivates the tab page and unsubscribes every target device. Unfreezing does
        /// nothing here; subscriptions return with the next LoadValues.
        /// </summary>
        public override void Freeze(bool on)
        {
            if (m_tabPageVideo != null & on)
            {
                m_tabPageVideo.Activate(!on);
            }
            if (on && (m_sharedSettings.Targets != null && m_sharedSettings.Targets.Devices != null))
            {
                foreach (var item in m_sharedSettings.Targets.Devices)
                {
                    item.UnSubscribeMessage(this, m_sharedSettings.SubscribedOpcodes);
                }
            }
        }

        /// <summary>
        /// Incoming values are dropped while frozen and otherwise handed to the tab page if it
        /// exists.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            m_tabPageVideo?.AddValue(id, val, vo);
        }

        /// <summary>
        /// Write confirmations follow the same rule: dropped while frozen, otherwise passed to the
        /// tab page.
        /// </summary>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            m_tabPageVideo?.ValueWritten(id, vo);
        }

        /// <summary>
        /// Read and write errors are passed to the tab page unless the control is frozen.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.RWError(id, vo);
            }
        }

        /// <summary>
        /// With no tab page yet, reset does nothing.
        /// </summary>
        public override void Reset()
        {
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.Reset();
            }
        }

        /// <summary>
        /// Created on first access and stored in a static field, so every instance shares it. It
        /// registers the name "vca", its properties and the factory.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                if (m_classInfo == null)
                {
                    m_classInfo = new ClassInfo();
                    m_classInfo.SetName("vca");
                    m_classInfo.SetProperties(DCProperties.UserPrivileges | DCProperties.SelfManagedAudit);

                    m_classInfo.createControl = CreateDynControl;
                }

                return m_classInfo;
            }
        }

        /// <summary>
        /// The attributes are not used; each call returns a new, unloaded VCA.
        /// </summary>
        public static new IDynControl CreateDynControl(Attributes a)
        {
            return new VCA();
        }
        private static ClassInfo m_classInfo;

        #region IMessageConsumer Member
        /// <summary>
        /// Both branches pass the message to the tab page in the same way. Messages arrive only
        /// while subscribed, between LoadValues and Freeze(true).
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opcode, ushort num, object val)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            switch (opcode)
            {
                case OpCode.F_PTZ__F_PAN_READ:
                case OpCode.PAN_POS_ABS_2__READ:
                    if (m_tabPageVideo != null)
                    {
                        m_tabPageVideo.MessageReceived(device, opcode, num, val);
                    }
                    break;

                default:
                    if (m_tabPageVideo != null)
                    {
                        m_tabPageVideo.MessageReceived(device, opcode, num, val);
                    }
                    break;
            }
        }
        #endregion IMessageConsumer Member

        /// <summary>
        /// The base class handles the key first; only "hidetamper" gets extra handling here.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            switch (key)
            {
                case "hidetamper":
                    HideTamper(val);
                    break;
            }
        }

        /// <summary>
        /// Only the exact lowercase string "true" sets HideTamper. Any other string clears it, and
        /// null leaves it unchanged.
        /// </summary>
        public void HideTamper(string mode)
        {
            if (mode == null)
            {
                return;
            }
            if (mode == "true")
            {
                m_sharedSettings.HideTamper = true;
            }
            else
            {
                m_sharedSettings.HideTamper = false;
            }
        }

        /// <summary>
        /// A change made while loading first signals that loading is done, then marks the control
        /// as changed.
        /// </summary>
        public void SetValueChanged()
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (State == ControlState.Loading)
            {
                SendEventValueReceived();
            }
            IsValueChanged = true;
        }

        /// <summary>
        /// Sets a value indicating whether the Control value has been changed through
        /// the UI and also resets the View/Apply button state if it was activated and
        /// not already cancelled.
        /// Visibility = public to guarantee access from DC file.
        /// </summary>
        public void SetValueNotChanged()
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            // Frozen controls keep their changed flag.
            IsValueChanged = false;
            if (Info != null && Info.IDynParentControl != null)
            {
                Info.IDynParentControl.ButtonSetEnabled = false;
            }
        }

        /// <summary>
        /// Joins the messages with newlines. The HashSet removes duplicate texts, but their order
        /// is not fixed.
        /// </summary>
        public void SetErrorMessageInGroup(IDynControl group, HashSet<string> msg)
        {
            AddErrorMessage(string.Join("\n", msg));
            SetErrorMessageInGroup(group);
        }

        /// <summary>
        /// With no tab page there is nothing to validate, so the data counts as valid.
        /// </summary>
        public override bool IsValidData()
        {
            if (m_tabPageVideo == null)
            {
                return true;
            }
            string errorMessage = "";
            bool hasNoErrors = m_tabPageVideo.IsValidData(ref errorMessage);
            if (!hasNoErrors)
            {
                AddErrorMessage(errorMessage);
            }
            return hasNoErrors;
        }

        /// <summary>
        /// Each camera's cached VCA configuration is reset before the saved event is raised, so
        /// listeners that read again get device values. Dependent controls are notified after this
        /// control.
        /// </summary>
        public void OnValueSaved(IEnumerable<IDynControl> controls = null)      // This is to force an update
        {
            foreach (Camera camera in SharedSettings.Targets.Cameras)
            {
                camera.VcaConfigReset();            // Device Cached Data must be updated!
            }

            SendEventValueSaved();

            // Notify the dependent controls that the value has been changed.
            if (controls != null)
            {
                foreach (var dynControl in controls)
                {
                    dynControl.SendEventValueSaved();
                }
            }
        }
    }
}
