/*
 * Drives dynamically laid out controls whose values are read from and written to devices over
 * bicom commands, each control keyed by its command string. Loading runs as a chain of stages: a
 * fixed per-camera read, then support probes, then min/max and value reads, then GUI-text queries.
 * Each stage starts only when every response of the one before has arrived, as counted in
 * CheckReceiveStatus. Responses come back through OnValueResponse, are marshalled to Info.Sync and
 * routed by the two operation characters embedded in the command. Results collect in shared
 * dictionaries that are pushed to the controls at the end and cleared by Reset. Edits are written
 * at once or after a per-control delay on a 100 ms save timer, and a finished save can queue a
 * re-read of the control or the whole page on a reload timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using ValueContainer = Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmGenericBiCom : DynControlManager<object>
    {
        #region class GenOps
        /// <summary>
        /// Two-character operation codes. SetBiComOperation writes one into characters 8 and 9 of a
        /// command key, and GetBiComOperation reads it back from the matching place in a response
        /// id.
        /// </summary>
        public class GenOps
        {
            public const string None = "00";
            public const string Get = "01";
            public const string Set = "02";
            public const string Nop = "0A";
            public const string GetMin = "0C";
            public const string GetMax = "0B";
            public const string GetAllowedValues = "0D";
            public const string SpecOp81 = "81";   // special operation for getting GUI text from known VALUE
        }
        #endregion

        #region ControlAttributesCollection

        /// <summary>
        /// Keeps per-control settings parsed from the control's XML attributes. They are converted
        /// once, at registration, into typed values, so the request and response code can look them
        /// up by control and attribute name.
        /// </summary>
        public class ControlAttributesCollection
        {
            /// <summary>
            /// Only the listed attribute names are kept and any others are ignored. Adding the same
            /// name again for a control overwrites the earlier value. Example: bicomVMOptions
            /// "cvm|HideUnknownItems" becomes a set of two strings, bicomReload "me,500" becomes a
            /// ReloadParams, and scale "1024" becomes the decimal 1024.
            /// </summary>
            public void Add(IDynControl ctrl, IAttributesGetter attributes)
            {
                var dicAttr = GetAddAttributesList(ctrl);
                foreach (var item in attributes)
                {
                    switch (item.Key)
                    {
                        case "bicomops":
                        case "bicomIPFDisableControl":
                        case "bicomIPFControlSupported":
                            dicAttr[item.Key] = item.Value;
                            break;
                        case "bicomReload":
                            // An empty bicomReload is skipped, so OnValuesSaved uses a default
                            // ReloadParams for this control instead.
                            if (string.IsNullOrEmpty(item.Value)) continue;
                            dicAttr[item.Key] = new ReloadParams(item.Value);
                            break;
                        case "bicomDelay":
                            dicAttr[item.Key] = GuardedConvert.ToInt32(item.Value);
                            break;
                        case "bicomVMOptions":
                            var vmOpts = item.Value.Split('|');
                            if (vmOpts == null || vmOpts.Length == 0) continue;
                            var hsOps = new HashSet<string>();
                            foreach (var vmOption in vmOpts)
                            {
                                hsOps.Add(vmOption);
                            }
                            dicAttr[item.Key] = hsOps;
                            break;
                        case "bicomReloadIPF":
                            dicAttr[item.Key] = GuardedConvert.ToBoolean(item.Value);
                            break;
                        case "bicomScaleMinMax":
                            dicAttr[item.Key] = GuardedConvert.ToBoolean(item.Value);
                            break;
                        case "scale":
                            decimal dDivider;
                            // A scale that doesn't parse under the invariant culture is dropped,
                            // so the control behaves as if it had no scale. The invariant culture
                            // keeps a value like "0.5" from depending on the machine's decimal
                            // separator.
                            if (!decimal.TryParse(item.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dDivider)) continue;
                            dicAttr[item.Key] = dDivider;
                            break;
                        case "bicomDataType":
                            dicAttr[item.Key] = item.Value;
                            break;

                    }
                }
            }

            /// <summary>
            /// Returns null both when the control was never registered and when it lacks the
            /// attribute. The typed getters below turn that null into a false result with a default
            /// out value.
            /// </summary>
            public object GetAttribute(IDynControl ctrl, string attr)
            {
                Dictionary<string, object> dicAttr;
                if (!m_controlAttributes.TryGetValue(ctrl, out dicAttr)) return null;
                object oRes;
                if (!dicAttr.TryGetValue(attr, out oRes)) return null;
                return oRes;
            }

            public bool GetAttributeString(IDynControl ctrl, string attr, out string res)
            {
                var oRes = GetAttribute(ctrl, attr);
                if (oRes == null)
                {
                    res = string.Empty;
                    return false;
                }

                res = oRes.ToString();
                return true;
            }

            /// <summary>
            /// The cast expects a boxed int, which is what Add stores for bicomDelay.
            /// </summary>
            public bool GetAttributeInt(IDynControl ctrl, string attr, out int res)
            {
                var oRes = GetAttribute(ctrl, attr);
                if (oRes == null)
                {
                    res = 0;
                    return false;
                }

                res = (int)oRes;
                return true;
            }

            /// <summary>
            /// Returns true whenever the attribute exists, whatever its value, so callers that care
            /// about the flag must also test the out value.
            /// </summary>
            public bool GetAttributeBool(IDynControl ctrl, string attr, out bool res)
            {
                var oRes = GetAttribute(ctrl, attr);
                if (oRes == null)
                {
                    res = false;
                    return false;
                }

                res = GuardedConvert.ToBoolean(oRes);
                return true;
            }

            public bool GetAttributeDecimal(IDynControl ctrl, string attr, out decimal res)
            {
                var oRes = GetAttribute(ctrl, attr);
                if (oRes == null)
                {
                    res = 0;
                    return false;
                }
                res = GuardedConvert.ToDecimal(oRes);
                return true;
            }

            public bool GetAttributeHashSet(IDynControl ctrl, string attr, out HashSet<string> res)
            {
                var oRes = GetAttribute(ctrl, attr);
                if (oRes == null)
                {
                    res = null;
                    return false;
                }
                res = (HashSet<string>)oRes;
                return true;
            }


            /// <summary>
            /// Creates the control's attribute dictionary on first use, so Add works for a control
            /// that has never been looked up.
            /// </summary>
            Dictionary<string, object> GetAddAttributesList(IDynControl ctrl)
            {
                Dictionary<string, object> dicAttr;
                if (!m_controlAttributes.TryGetValue(ctrl, out dicAttr))
                {
                    dicAttr = new Dictionary<string, object>();
                    m_controlAttributes.Add(ctrl, dicAttr);
                }
                return dicAttr;
            }

            /// <summary>
            /// Per-control attribute maps, keyed by the control instance.
            /// </summary>
            Dictionary<IDynControl, Dictionary<string, object>> m_controlAttributes = new Dictionary<IDynControl, Dictionary<string, object>>();
        }


        #endregion ControlAttributesCollection

        /// <summary>
        /// Every registered control has its XML attributes parsed here, after the base class has
        /// recorded it under its key.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            m_controlAttributesCollection.Add(iDynControl, iDynControl.Info.ConfigXmlNode.Attributes);
        }

        /// <summary>
        /// The changed flag is cleared first. With a bicomDelay the save is postponed: the delay is
        /// stored or replaced under the control ID, so a repeated edit restarts the countdown, and
        /// the save timer is started if idle. OnSaveTimer counts the delay down in
        /// SaveTimerInterval steps. Without a bicomDelay the value is written at once.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            iDynControl.IsValueChanged = false;
            int iDelay;
            if (m_controlAttributesCollection.GetAttributeInt(iDynControl, "bicomDelay", out iDelay))
            {
                lock (m_delayedValuesToSave)
                {
                    if (!m_delayedValuesToSave.ContainsKey(iDynControl.Info.ID))
                    {
                        m_delayedValuesToSave.Add(iDynControl.Info.ID, iDelay);
                    }
                    else
                    {
                        m_delayedValuesToSave[iDynControl.Info.ID] = iDelay;
                    }

                    if (!m_saveTimer.Enabled)
                    {
                        m_saveTimer.Start();
                    }
                }
            }
            else
            {
                SaveValue(iDynControl.Info.ID.GetTarget());
            }
        }

        private ControlAttributesCollection m_controlAttributesCollection = new ControlAttributesCollection();

        #region ClassInfo

        /// <summary>
        /// Each instance reports the shared static ClassInfo.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmGenericBiCom();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmGenericBiCom();
        }

        /// <summary>
        /// Builds the ClassInfo on first call and reuses it afterwards. It registers this manager
        /// under the name "bicom", with the same factory for normal and web controls.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("bicom");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        private static ClassInfo m_classInfo = null;
        #endregion ClassInfo

        /// <summary>
        /// Looks up a translated UI string in the "CmGenericBiCom" context.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("CmGenericBiCom", text);
        }

        /// <summary>
        /// Both timers are wired once here. They are started only by OnValueChanged, OnSaveTimer
        /// and OnValuesSaved.
        /// </summary>
        public CmGenericBiCom()
        {
            m_control = new object(); // dummy
            m_reloadTimer.Elapsed += OnReloadTimer;
            m_saveTimer.Elapsed += OnSaveTimer;
        }


        /// <summary>
        /// Stage S0 of the load chain. All cached results are cleared first. Then, for each device
        /// with image pipe features and each non-virtual camera, one read of the fixed command is
        /// issued, using the camera number as descriptor. The trailing CheckReceiveStatus moves
        /// straight on to S1 if no request was sent, because both counters are still zero.
        /// </summary>
        public override void LoadValues()
        {
            Reset();
            RequestCount = 0;
            ReceivedCount = 0;
            SetState(ControlState.Loading);
            m_loadStage = LoadStageEn.S0;

            foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                if (DeviceTools.HasImagePipeFeatures(device))
                {
                    foreach (var cam in device.Camera)
                    {
                        if (cam.Value.VirtualLine) continue;
                        m_requestCount++;
                        device.ReadBiComValue("bicom:0004052001a", GetValueOptions((Device.ValueResponseEvent)OnValueResponse, "0004052001a").BicomNumDescr((ushort)cam.Key));
                    }
                }
            }
            CheckReceiveStatus();
        }

        /// <summary>
        /// Stage S1. The first loop records, for each control not yet in m_supportedCmds, whether
        /// it starts enabled. A control with a bicomIPFDisableControl feature is disabled when the
        /// container reports a true Value or MultipleValue, and stays enabled when the feature
        /// can't be read. The second loop sends a support probe for every control to every device:
        /// once per non-virtual camera of that device for VideoInputs controls, otherwise once with
        /// descriptor 0.
        /// </summary>
        private void LoadValuesS1()
        {
            RequestCount = 0;
            ReceivedCount = 0;
            m_loadStage = LoadStageEn.S1;

            foreach (var ctrl in m_registeredControlsByKey)
            {
                if (!m_supportedCmds.ContainsKey(ctrl.Key))
                {
                    bool bEnabled = true;
                    string sDisableFeature;
                    if (m_controlAttributesCollection.GetAttributeString(ctrl.Value, "bicomIPFDisableControl", out sDisableFeature) && !string.IsNullOrEmpty(sDisableFeature))
                    {
                        var boolVal = CheckAttribute(sDisableFeature, ctrl.Value);
                        if (boolVal != null)
                        {
                            bEnabled = !boolVal.MultipleValue && !boolVal.Value;
                        }
                    }
                    m_supportedCmds.Add(ctrl.Key, bEnabled);
                }
            }


            foreach (var ctrl in m_registeredControlsByKey)
            {
                foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    if (ctrl.Value.TargetMode == TargetMode.VideoInputs)
                    {
                        foreach (var cam in Info.IDynParentControl.IResourceView.Targets.Cameras)
                        {
                            if (device != cam.Device) continue;
                            if (cam.VirtualLine) continue;
                            LoadValuesS1(ctrl.Key, ctrl.Value, device, cam.ID);
                        }
                    }
                    else
                    {
                        LoadValuesS1(ctrl.Key, ctrl.Value, device, 0);
                    }
                }
            }
            CheckReceiveStatus();
        }

        /// <summary>
        /// Picks the probe from the control's bicomops. No bicomops gives a Nop request.
        /// GetAllowedValues or GetAllowedValuesAndGUIText gives an allowed-values request with its
        /// type suffix forced to "a". GetMinMax gives a GetMin request, and any other bicomops
        /// value sends nothing here. Errors on these probes are not raised as failures;
        /// ResponseRead marks the command unsupported instead.
        /// </summary>
        private void LoadValuesS1(string cmd, IDynControl idControl, IDevice device, int numDescr)
        {
            string sOperation;
            m_controlAttributesCollection.GetAttributeString(idControl, "bicomops", out sOperation);
            if (string.IsNullOrEmpty(sOperation))
            {
                m_requestCount++;
                device.ReadBiComValue("bicom:" + SetBiComOperation(cmd, GenOps.Nop), GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr((ushort)numDescr));
                return;
            }

            if (sOperation == "GetAllowedValues" || sOperation == "GetAllowedValuesAndGUIText")
            {
                m_requestCount++;
                device.ReadBiComValue("bicom:" + SetBicomType(SetBiComOperation(cmd, GenOps.GetAllowedValues), "a"), GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr((ushort)numDescr));
            }
            else if (sOperation == "GetMinMax")
            {
                m_requestCount++;
                device.ReadBiComValue("bicom:" + SetBiComOperation(cmd, GenOps.GetMin), GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr((ushort)numDescr));
            }
        }

        /// <summary>
        /// Stage S2. Controls marked unsupported are hidden and get no further requests. Each
        /// supported control is read with the same device and camera layout as in S1.
        /// </summary>
        private void LoadValuesS2()
        {
            RequestCount = 0;
            ReceivedCount = 0;
            m_loadStage = LoadStageEn.S2;

            foreach (var ctrl in m_registeredControlsByKey)
            {
                bool bValue;
                if (m_supportedCmds.TryGetValue(ctrl.Key, out bValue))
                {
                    if (!bValue)
                    {
                        ctrl.Value.Visible = false;
                        continue;
                    }
                    foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
                    {
                        if (ctrl.Value.TargetMode == TargetMode.VideoInputs)
                        {
                            foreach (var cam in Info.IDynParentControl.IResourceView.Targets.Cameras)
                            {
                                if (device != cam.Device) continue;
                                if (cam.VirtualLine) continue;
                                LoadValuesS2(ctrl.Key, ctrl.Value, device, cam.ID);
                            }
                        }
                        else
                        {
                            LoadValuesS2(ctrl.Key, ctrl.Value, device, 0);
                        }
                    }
                }
            }
            CheckReceiveStatus();
        }

        /// <summary>
        /// GetMinMax controls also get a GetMax request. Every supported control then gets a plain
        /// read of its own key, and the key's operation characters decide in ResponseRead whether
        /// the value is applied.
        /// </summary>
        private void LoadValuesS2(string cmd, IDynControl idControl, IDevice device, int numDescr)
        {
            string sOperation;
            m_controlAttributesCollection.GetAttributeString(idControl, "bicomops", out sOperation);
            if (!string.IsNullOrEmpty(sOperation))
            {
                if (sOperation == "GetMinMax")
                {
                    m_requestCount++;
                    device.ReadBiComValue("bicom:" + SetBiComOperation(cmd, GenOps.GetMax), GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr((ushort)numDescr));
                }
            }
            m_requestCount++;
            device.ReadBiComValue("bicom:" + cmd, GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr((ushort)numDescr));
        }

        /// <summary>
        /// Stage S3, only for supported GetAllowedValuesAndGUIText controls that returned allowed
        /// values. For each allowed key, one SpecOp81 request with descriptor 0 goes to the device
        /// that reported the most allowed values. The value travels twice: in the payload,
        /// converted by ConvertArray.FromUInt16 and sent big-endian, and in vo.iTag, which
        /// HandleSpecOp81 uses to file the returned text.
        /// </summary>
        private void LoadValuesS3()
        {
            RequestCount = 0;
            ReceivedCount = 0;
            m_loadStage = LoadStageEn.S3;

            foreach (var ctrl in m_registeredControlsByKey)
            {
                bool bValue;
                if (m_supportedCmds.TryGetValue(ctrl.Key, out bValue))
                {
                    string sOperation;
                    ValueMapCreator vmc;
                    if (bValue && m_controlAttributesCollection.GetAttributeString(ctrl.Value, "bicomops", out sOperation) && !string.IsNullOrEmpty(sOperation) 
                        && sOperation == "GetAllowedValuesAndGUIText" && m_allowedValues.TryGetValue(ctrl.Key, out vmc))
                    {
                        List<string> lAV = vmc.GetKeys(vmc.GetMaxCount());
                        if (lAV.Count != 0)
                        {
                            GenericContainer2<int, IDevice> deviceValue;
                            if (m_allowedValuesGUITextDevices.TryGetValue(ctrl.Key, out deviceValue))
                            {
                                if (deviceValue.Value2 != null)
                                {
                                    foreach (var key in lAV)
                                    {
                                        m_requestCount++;
                                        byte[] baTag = ConvertArray.FromUInt16(GuardedConvert.ToUInt16(key, 10));
                                        var vo = GetValueOptions((Device.ValueResponseEvent) OnValueResponse, ctrl.Key).BicomNumDescr(0);
                                        vo.iTag = GuardedConvert.ToInt32(key); // number of current value i.e. VALUE
                                        deviceValue.Value2.ReadBiComValue(
                                            "bicom:" + SetBicomType(SetBiComOperation(ctrl.Key, GenOps.SpecOp81), "a"),
                                            baTag, ByteOrder.BigEndian, vo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            CheckReceiveStatus();
        }

        /// <summary>
        /// Re-reads the controls queued by OnValuesSaved. Under the list lock, each queued control
        /// is reset and read on every device. The fixed command is re-read at most once per device,
        /// the first time a queued control has bicomReloadIPF set to true. The queue is emptied
        /// afterwards, and completion in CheckReceiveStatus only refreshes the enabled and visible
        /// states.
        /// </summary>
        private  void LoadValuesPriv()
        {
            BeginLoad(0);

            m_loadStage = LoadStageEn.LoadValuesFromList;
            lock (m_requestCountList)
            {
                foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    bool bReloadOnlyIPF = false;
                    foreach (var ctrl in m_requestCountList)
                    {
                        // The queued key is re-read as stored, with its own operation characters.
                        LoadValue(ctrl.Key, ctrl.Value, device);

                        bool bValue;
                        if (!bReloadOnlyIPF && m_controlAttributesCollection.GetAttributeBool(ctrl.Value, "bicomReloadIPF", out bValue))
                        {
                            // Is necessary reload image pipe features for this device?
                            if (bValue)
                            {
                                bReloadOnlyIPF = true;
                                LoadValue("0004052001a", ctrl.Value, device);
                            }
                        }
                    }
                }
                m_requestCountList.Clear();
            }
            EndLoad();
        }

        /// <summary>
        /// Resets the control, then issues one read per non-virtual camera of the device for
        /// VideoInputs controls, or one with descriptor 0 otherwise. Each request is counted.
        /// </summary>
        private void LoadValue(string cmd, IDynControl idc, IDevice device)
        {
            idc.Reset();
            if (idc.TargetMode == TargetMode.VideoInputs)
            {
                foreach (var cam in Info.IDynParentControl.IResourceView.Targets.Cameras)
                {
                    if (device != cam.Device) continue;
                    if (cam.VirtualLine) continue;
                    m_requestCount++;
                    device.ReadBiComValue("bicom:" + cmd, GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr((ushort)cam.ID));
                }
            }
            else
            {
                m_requestCount++;
                device.ReadBiComValue("bicom:" + cmd, GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr(0));
            }

        }

        /// <summary>
        /// Writes the control's current value to every device, once per non-virtual camera for
        /// VideoInputs controls. m_lastSavedCMD is set only when a write is actually issued;
        /// OnValuesSaved reads it to choose what to reload. Keys with no registered control send
        /// nothing.
        /// </summary>
        private void SaveValue(string cmd)
        {
            BeginSave();
            IDynControl idc;
            if (!m_registeredControlsByKey.TryGetValue(cmd, out idc)) return;

            foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                if (idc.TargetMode == TargetMode.VideoInputs)
                {
                    foreach (var cam in Info.IDynParentControl.IResourceView.Targets.Cameras)
                    {
                        if (device != cam.Device) continue;
                        if (cam.VirtualLine) continue;
                        m_lastSavedCMD = cmd; // Used in OnValuesSaved method
                        m_requestCount++;
                        device.WriteBiComValue("bicom:" + cmd, GetBiComValue(idc, cmd), GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr((ushort)cam.ID));
                    }
                }
                else
                {
                    m_lastSavedCMD = cmd; // Used in OnValuesSaved method
                    m_requestCount++;
                    device.WriteBiComValue("bicom:" + cmd, GetBiComValue(idc, cmd), GetValueOptions((Device.ValueResponseEvent)OnValueResponse, cmd).BicomNumDescr(0));
                }
            }
            EndSave();
        }

        /// <summary>
        /// The error is attached to the control whose key is in vo.Tag, and errors with no matching
        /// control go to the base handler. Clearing m_lastSavedCMD stops OnValuesSaved from
        /// scheduling a reload after the failed operation.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            if (vo.Tag == null) return;
            string cmd = vo.Tag.ToString();
            IDynControl idControl;
            if (m_registeredControlsByKey.TryGetValue(cmd, out idControl))
            {
                idControl.AddErrorMessage(vo.ErrorMessage);
            }
            else
            {
                base.RWError(id, vo);
            }
            m_lastSavedCMD = "";
        }


        /// <summary>
        /// Clears every cache built by the load stages and the pending reload queue, and sets the
        /// stage back to S0. LoadValues calls this before starting a new chain.
        /// </summary>
        public override void Reset()
        {
            m_loadStage = LoadStageEn.S0;
            m_supportedCmds.Clear();
            m_lastSavedCMD = "";

            m_minValRanges.Clear();
            m_maxValRanges.Clear();
            m_allowedValues.Clear();
            m_allowedValuesGUIText.Clear();
            m_allowedValuesGUITextDevices.Clear();

            lock (m_requestCountList)
            {
                m_requestCountList.Clear();
            }
            base.Reset();
        }

        /// <summary>
        /// Freezing stops both timers, so no delayed save or reload starts. Their handlers also
        /// check the Freeze state, in case a tick is already queued.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (on)
            {
                m_reloadTimer.Stop();
                m_saveTimer.Stop();
            }
        }

        /// <summary>
        /// Advances the load chain when every counted request of the current stage has been
        /// answered and no read/write error is flagged. It runs after each stage is issued and
        /// after each response, so the last response of a stage starts the next. Finishing S3
        /// applies ranges, value maps, enabled and visible states, then raises the value-received
        /// event. Finishing a list reload only recomputes enabled and visible states. While the
        /// error flag is set, the stage doesn't advance.
        /// </summary>
        protected void CheckReceiveStatus()
        {
            if (ReceivedCount == RequestCount && !ReadWriteError)
            {
                switch (m_loadStage)
                {
                    case LoadStageEn.S0:
                        LoadValuesS1();
                        break;
                    case LoadStageEn.S1:
                        LoadValuesS2();
                        break;
                    case LoadStageEn.S2:
                        LoadValuesS3();
                        break;
                    case LoadStageEn.S3:
                        m_loadStage = LoadStageEn.Off;
                        SetValueRangesToControls();
                        SetControlValueMaps();
                        CheckEnableControls();
                        CheckVisibleControls();
                        SendEventValueReceived();
                        break;
                    case LoadStageEn.LoadValuesFromList:
                        m_loadStage = LoadStageEn.Off;
                        CheckEnableControls();
                        CheckVisibleControls();
                        break;
                }
            }
        }

        /// <summary>
        /// For supported controls with a bicomIPFDisableControl feature, sets AlwaysDisabled when
        /// the feature reads true or MultipleValue is set. A null result leaves AlwaysDisabled
        /// untouched.
        /// </summary>
        private void CheckEnableControls()
        {
            foreach (var ctrl in m_registeredControlsByKey)
            {
                bool bValue;
                if (m_supportedCmds.TryGetValue(ctrl.Key, out bValue))
                {
                    string sDisableFeature;
                    if (bValue && m_controlAttributesCollection.GetAttributeString(ctrl.Value, "bicomIPFDisableControl", out sDisableFeature) && !string.IsNullOrEmpty(sDisableFeature))
                    {
                        var boolVal = CheckAttribute(sDisableFeature, ctrl.Value);
                        if (boolVal != null)
                        {
                            ctrl.Value.AlwaysDisabled = boolVal.MultipleValue || boolVal.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For supported controls with a bicomIPFControlSupported feature, shows the control only
        /// when the feature reads true and MultipleValue isn't set. A null result leaves visibility
        /// untouched.
        /// </summary>
        private void CheckVisibleControls()
        {
            foreach (var ctrl in m_registeredControlsByKey)
            {
                bool bValue;
                if (m_supportedCmds.TryGetValue(ctrl.Key, out bValue))
                {
                    string sSupportedFeature;
                    if (bValue && m_controlAttributesCollection.GetAttributeString(ctrl.Value, "bicomIPFControlSupported", out sSupportedFeature) && !string.IsNullOrEmpty(sSupportedFeature))
                    {
                        var boolVal = CheckAttribute(sSupportedFeature, ctrl.Value);
                        if (boolVal != null)
                        {
                            ctrl.Value.Visible = !boolVal.MultipleValue && boolVal.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the named image pipe feature from every device that has image pipe features, per
        /// non-virtual camera for VideoInputs controls. Each result is fed into one
        /// BoolValueContainer. Any failed lookup makes the method return null. A failure inside the
        /// camera loop ends only that device's camera loop, while a device-level failure ends the
        /// device loop.
        /// </summary>
        private ValueContainer.BoolValueContainer CheckAttribute(string feature, IDynControl control)
        {
            ValueContainer.BoolValueContainer resVC = new ValueContainer.BoolValueContainer();
            bool bDeviceOK = true;
            foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                if (DeviceTools.HasImagePipeFeatures(device))
                {
                    if (control.TargetMode == TargetMode.VideoInputs)
                    {
                        foreach (var cam in Info.IDynParentControl.IResourceView.Targets.Cameras)
                        {
                            if (device != cam.Device) continue;
                            if (cam.VirtualLine) continue;

                            bool bValue;
                            if (!GetIPF(feature, cam.Device, cam.ID, out bValue))
                            {
                                bDeviceOK = false;
                                break;
                            }
                            resVC.Value = bValue;
                        }
                    }
                    else
                    {
                        bool bValue;
                        if (!GetIPF(feature, device, 0, out bValue))
                        {
                            bDeviceOK = false;
                            break;
                        }
                        resVC.Value = bValue;
                    }
                }
            }
            if (bDeviceOK)
            {
                return resVC;
            }
            return null;
        }

        /// <summary>
        /// Replaces characters 8 and 9 of the key with the operation code. Example: "1122334401us"
        /// with GetMin "0C" becomes "112233440Cus". Keys shorter than 10 characters are returned
        /// unchanged, and null or empty gives "".
        /// </summary>
        string SetBiComOperation(string cmd, string op)
        {
            if (string.IsNullOrEmpty(cmd)) return "";
            if (cmd.Length < 10) return cmd;
            return cmd.Substring(0, 8) + op + cmd.Substring(10);
        }

        /// <summary>
        /// Byte-array values for keys containing "aI" are decoded with the control's bicomDataType
        /// before being handed to the control. Other values are passed on as received, and null
        /// values or unregistered keys are dropped.
        /// </summary>
        void SetValueToControl(string cmd, object val)
        {
            if (val == null) return;
            IDynControl idc;
            if (!m_registeredControlsByKey.TryGetValue(cmd, out idc)) return;
            string dataType;
            if (cmd.Contains("aI") && val.GetType() == typeof(byte[]) && m_controlAttributesCollection.GetAttributeString(idc, "bicomDataType", out dataType) && !string.IsNullOrEmpty(dataType))
            {
                val = GetBiComValueFromByteArray((byte[])val, dataType);
            }
            idc.AddValue(cmd, val);
        }

        /// <summary>
        /// Sets a control attribute, such as minval or maxval, from the value's string form.
        /// </summary>
        void SetAttributeToControl(string cmd, object val, string attr)
        {
            if (val == null) return;
            IDynControl idc;
            if (!m_registeredControlsByKey.TryGetValue(cmd, out idc)) return;
            idc.SetAttribute(attr, val.ToString());
        }

        /// <summary>
        /// Keeps the first 10 characters, which hold the address and operation, and appends the
        /// type suffix. Example: "112233440Dus" with "a" gives "112233440Da". The key must have at
        /// least 10 characters.
        /// </summary>
        private string SetBicomType(string cmd, string type)
        {
            return cmd.Substring(0, 10) + type;
        }


        /// <summary>
        /// Produces the value to write. A control with a scale attribute sends its text value as a
        /// decimal rounded down, so "12.7" gives 12. Otherwise, keys containing "aI" with a
        /// bicomDataType are converted to bytes by BiComValue, and all other keys send the
        /// control's text unchanged.
        /// </summary>
        private object GetBiComValue(IDynControl idc, string cmd)
        {
            // scale handling
            decimal dScale;
            if (m_controlAttributesCollection.GetAttributeDecimal(idc, "scale", out dScale))
            {
                var valueToPad = GuardedConvert.ToDecimal(idc.ValueString);
                return Math.Floor(valueToPad);
            }

            string dataType;
            if (cmd.Contains("aI") && m_controlAttributesCollection.GetAttributeString(idc, "bicomDataType", out dataType) && !string.IsNullOrEmpty(dataType))
            {
                return BiComValue.ConvertToByteArray(idc.ValueString, dataType);
            }

            return idc.ValueString;
        }

        /// <summary>
        /// The read-side counterpart of the byte conversion. Scalar type suffixes are decoded from
        /// offset 0 and "s" as a string; vector or unknown types return the bytes as they are.
        /// </summary>
        private object GetBiComValueFromByteArray(byte[] valArr, string dataType)
        {
            switch (dataType)
            {
                case "us":
                    return ConvertArray.ToUInt16(valArr, 0);
                case "ss":
                    return ConvertArray.ToInt16(valArr, 0);
                case "uc":
                    return valArr[0];
                case "s":
                    return ConvertArray.ToString(valArr);
                case "ul":
                    return ConvertArray.ToUInt32(valArr, 0);
                case "sl":
                    return ConvertArray.ToInt32(valArr, 0);
                case "as":
                case "al":
                case "a":
                    return valArr;
            }
            return valArr;
        }


        /// <summary>
        /// Looks up the image pipe features for a descriptor on a device with RCPP capabilities,
        /// then reads the named property by reflection. It logs an error and returns false when
        /// there is no features entry or the property yields null, so callers can tell a missing
        /// feature from a false one.
        /// </summary>
        private bool GetIPF(string feature, IDevice device, int numDescr, out bool featureValue)
        {
            ImagePipeFeatures ipf;
            ConfDeviceCapabilities cdc;
            

            ipf = device.Capabilities.TryGetRcpp(out cdc) ? cdc.ImagePipeFeaturesCollection.GetItem((ushort)numDescr)   // Ex C-Series
                                                          : null;
            if (ipf == null)
            {
                CmLog.Log(LoggingType.Error, string.Format("CmGenericBiCom:GetIPF: Image pipe feature with num. descr. '{0}' not found", numDescr));
                featureValue = false;
                return false;
            }

            var oValue = ReflectionUtils.GetPropertyValue(ipf, new[] { feature }, 0);
            if (oValue == null)
            {
                CmLog.Log(LoggingType.Error, string.Format("CmGenericBiCom:GetIPF: Unknown image pipe feature '{0}'", feature));
                featureValue = false;
                return false;
            }
            featureValue = (bool)oValue;
            return true;
        }

        /// <summary>
        /// Response ids carry the "bicom:" prefix, so the operation characters sit at 14 and 15
        /// instead of 8 and 9. Example: "bicom:112233440Cus" gives "0C". Ids shorter than 16
        /// characters give GenOps.None.
        /// </summary>
        private string GetBiComOperation(string cmd)
        {
            if (string.IsNullOrEmpty(cmd) || cmd.Length < 16) return GenOps.None;
            return cmd.Substring(14, 2);
        }

        /// <summary>
        /// Maps the type suffix from character 10 onward to a data type. Two-letter suffixes are
        /// tested before "s" and "a", so that "ss", "as" and "al" aren't taken for the
        /// single-letter ones.
        /// </summary>
        private BiComDataType GetBicomDataType(string cmd)
        {
            if (string.IsNullOrEmpty(cmd)) return BiComDataType.Unknown;
            if (cmd.Length < 11) return BiComDataType.Unknown;
            var sBicomType = cmd.Substring(10);
            if (sBicomType.StartsWith("us")) return BiComDataType.ushort16;
            if (sBicomType.StartsWith("ss")) return BiComDataType.sshort16;
            if (sBicomType.StartsWith("uc")) return BiComDataType.uchar;
            if (sBicomType.StartsWith("ul")) return BiComDataType.ulong32;
            if (sBicomType.StartsWith("sl")) return BiComDataType.slong32;
            if (sBicomType.StartsWith("as")) return BiComDataType.vectorshort;
            if (sBicomType.StartsWith("al")) return BiComDataType.vectorlong;
            if (sBicomType.StartsWith("s")) return BiComDataType.cstring;
            if (sBicomType.StartsWith("a")) return BiComDataType.vectoroct;
            return BiComDataType.Unknown;
        }

        /// <summary>
        /// Splits an allowed-values reply into integers, using the field size of the registered
        /// key's type suffix rather than the "a" sent in the request. Only uchar and the 16- and
        /// 32-bit types are handled. Other types, an empty array or a length not divisible by the
        /// field size give null. The first field is skipped. Example: type "us" with 6 bytes gives
        /// 3 fields and returns the values at offsets 2 and 4; a 2-byte reply gives an empty list.
        /// </summary>
        private List<int> GetGetAllowedValues(string cmd, object val)
        {
            if (val == null) return null;
            var baResult = (byte[])val;
            var biComDataType = GetBicomDataType(cmd);
            int fieldSize = 0;
            switch (biComDataType)
            {
                case BiComDataType.uchar:
                    fieldSize = 1;
                    break;
                case BiComDataType.ushort16:
                case BiComDataType.sshort16:
                    fieldSize = 2;
                    break;
                case BiComDataType.ulong32:
                case BiComDataType.slong32:
                    fieldSize = 4;
                    break;
            }
            if (fieldSize == 0) return null;

            int nrOfValues;
            int pos = 0;
            int rem;
            nrOfValues = Math.DivRem(baResult.Length, fieldSize, out rem);
            if (nrOfValues == 0 || rem != 0) return null;

            var lAllowedValues = new List<int>();
            for (int i = 0; i < nrOfValues; i++)
            {
                if (i == 0)
                {
                    pos += fieldSize;
                    continue; // do not read first item - it is default value
                }
                switch (fieldSize)
                {
                    case 1:
                        lAllowedValues.Add(baResult[pos]);
                        pos += 1;
                        break;
                    case 2:
                        lAllowedValues.Add(ConvertArray.ToInt16(baResult, pos));
                        pos += 2;
                        break;
                    case 4:
                        lAllowedValues.Add(ConvertArray.ToInt32(baResult, pos));
                        pos += 4;
                        break;
                }
            }
            return lAllowedValues;
        }

        /// <summary>
        /// Returns the third part of a colon-separated id, so "a:b:c" gives "c". Anything other
        /// than exactly three parts gives null.
        /// </summary>
        private string GetBiComOpcode(string cmd)
        {
            var arrCmd = cmd.Split(':');
            if (arrCmd == null || arrCmd.Length != 3) return null;
            return arrCmd[2];
        }

        //Services

        private void CollectRangeValues(string cmd, string op, object val)
        {
            // Each GetMin or GetMax reply, one per device or camera, is appended to the command's
            // list. SetRangeToControl later reduces the list to a single bound.
            IDynControl idControl;
            if (!m_registeredControlsByKey.TryGetValue(cmd, out idControl)) return;

            List<int> liValues;
            switch (op)
            {
                case GenOps.GetMin:
                    if (!m_minValRanges.TryGetValue(cmd, out liValues))
                    {
                        liValues = new List<int>();
                        m_minValRanges.Add(cmd, liValues);
                    }
                    liValues.Add(GuardedConvert.ToInt32(val));
                    break;
                case GenOps.GetMax:
                    if (!m_maxValRanges.TryGetValue(cmd, out liValues))
                    {
                        liValues = new List<int>();
                        m_maxValRanges.Add(cmd, liValues);
                    }
                    liValues.Add(GuardedConvert.ToInt32(val));
                    break;
            }
        }

        /// <summary>
        /// Pushes the collected bounds into the controls' minval and maxval attributes once stage
        /// S3 ends.
        /// </summary>
        private void SetValueRangesToControls()
        {
            foreach (var item in m_minValRanges)
            {
                SetRangeToControl(item.Key, GenOps.GetMin, item.Value);
            }
            foreach (var item in m_maxValRanges)
            {
                SetRangeToControl(item.Key, GenOps.GetMax, item.Value);
            }
        }

        /// <summary>
        /// Example: min replies [-5, 0, 10] give a minimum of 10, and max replies [100, 80] give a
        /// maximum of 80. If the control has both a bicomScaleMinMax attribute, whatever its value,
        /// and a non-zero scale, the bound is divided by the scale, so 80 with scale 10 gives 8. An
        /// empty list leaves the control unchanged.
        /// </summary>
        private void SetRangeToControl(string cmd, string op, List<int> values)
        {
            if (values.Count == 0) return;
            IDynControl idControl;
            if (!m_registeredControlsByKey.TryGetValue(cmd, out idControl)) return;
            values.Sort();
            decimal dVal;

            // Whatever the signs, the min is the largest and the max is the smallest, i.e. the
            // range all devices accept.
            if (op == GenOps.GetMin)
            {
                if (values[0] >= 0)
                {
                    dVal = values[values.Count-1]; // the greatest of positive
                }
                else
                {
                    dVal = values[values.Count - 1]; // the greatest, negative or mixed - use value as is - not divide by 1024
                }
            }
            else
            {
                if (values[0] >= 0)
                {
                    dVal = values[0]; // the smallest of positive - use value as is - not divide by 1024
                }
                else
                {
                    dVal = values[0]; // the smallest of negative
                }
            }

            bool bValue;
            decimal dScale;
            if (m_controlAttributesCollection.GetAttributeBool(idControl, "bicomScaleMinMax", out bValue) && m_controlAttributesCollection.GetAttributeDecimal(idControl, "scale", out dScale))
            {
                if (dScale != 0)
                {
                    dVal = dVal / dScale;
                }
            }

            switch (op)
            {
                case GenOps.GetMin:
                    SetAttributeToControl(cmd, dVal, "minval");
                    break;
                case GenOps.GetMax:
                    SetAttributeToControl(cmd, dVal, "maxval");
                    break;
            }
        }

        /// <summary>
        /// Adds one reply's allowed values to the command's ValueMapCreator, so values from several
        /// devices accumulate under one key. It also remembers which device returned the longest
        /// list, for the S3 GUI-text queries, keeping the first device on a tie. Example: device A
        /// with 3 values, then B with 5, selects B.
        /// </summary>
        private void CollectAllowedValues(string cmd, List<int> allowedValues, ValueOptions vo)
        {
            if (!m_registeredControlsByKey.ContainsKey(cmd)) return;
            if (allowedValues == null || allowedValues.Count == 0) return;

            ValueMapCreator vmc;
            if (!m_allowedValues.TryGetValue(cmd, out vmc))
            {
                vmc = new ValueMapCreator();
                m_allowedValues.Add(cmd, vmc);
            }
            foreach (var allowedValue in allowedValues)
            {
                vmc.Add(allowedValue.ToString());
            }

            GenericContainer2<int, IDevice> gc;
            if (!m_allowedValuesGUITextDevices.TryGetValue(cmd, out gc))
            {
                gc = new GenericContainer2<int, IDevice>();
                m_allowedValuesGUITextDevices.Add(cmd, gc);
            }
            if (gc.Value1 < allowedValues.Count)
            {
                gc.Value1 = allowedValues.Count;
                gc.Value2 = vo.Device;
            }
        }

        /// <summary>
        /// GUI texts gathered by SpecOp81 take priority. Without them, the map is built from the
        /// control's existing items and the allowed values.
        /// </summary>
        private void SetControlValueMaps()
        {
            foreach (var item in m_allowedValues)
            {
                IDynControl idControl;
                if (m_registeredControlsByKey.TryGetValue(item.Key, out idControl))
                {
                    Dictionary<int, string> allowedValuesGUIText;
                    if (m_allowedValuesGUIText.TryGetValue(item.Key, out allowedValuesGUIText)) // Priority 1
                    {
                        CreateControlValueMap(idControl, allowedValuesGUIText);
                    }
                    else
                    {
                        UpdateControlValueMap(item.Key, item.Value, idControl); // Priority 2
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh "valuemap" from the value-to-text pairs, replacing whatever map the
        /// control had.
        /// </summary>
        private void CreateControlValueMap(IDynControl idc, Dictionary<int, string> allowedValuesGUIText)
        {
            var vmc = new ValueMapCreator();
            foreach (var item in allowedValuesGUIText)
            {
                vmc.Add(item.Value, item.Key.ToString());
            }
            idc.SetAttribute("valuemap", vmc.Create(ValueMapCreator.UIValueType.Signed));
        }

        /// <summary>
        /// Rebuilds the control's "valuemap" as value=text pairs joined by "|". Existing items come
        /// from a DynComboBox. With no items, the map is left alone unless bicomVMOptions contains
        /// "cvm". The allowed keys are those the ValueMapCreator returns for its maximum count.
        /// </summary>
        private void UpdateControlValueMap(string cmd, ValueMapCreator vmcAllowedValues, IDynControl idc)
        {
            HashSet<string> hsVMOptions;
            m_controlAttributesCollection.GetAttributeHashSet(idc, "bicomVMOptions", out hsVMOptions);
            IList lValueMapItems = new ArrayList();
            if (idc is DynComboBox)
            {
                lValueMapItems = ((DynComboBox)idc).Items;
            }
            if (lValueMapItems == null || lValueMapItems.Count == 0)
            {
                if(hsVMOptions == null || !hsVMOptions.Contains("cvm")) return;
                if (lValueMapItems == null) lValueMapItems = new ArrayList();
            }

            List<string> lAllowedValues = vmcAllowedValues.GetKeys(vmcAllowedValues.GetMaxCount());
            StringBuilder sbVM = new StringBuilder();

            // With gtValDiv1024f, each allowed value is shown as 1 over value/1024, so 2048 gives
            // "2048=1/2".
            if (hsVMOptions != null && hsVMOptions.Contains("gtValDiv1024f"))
            {
                string sValueText;
                foreach (var allowedValue in lAllowedValues)
                {
                    sValueText = string.Format("1/{0}", GuardedConvert.ToInt32(allowedValue) / (float)0x400); // Special hardcoded convertion
                    if (sbVM.Length > 0) sbVM.Append("|");
                    sbVM.Append(allowedValue.ToString() + "=" + sValueText);
                }
            }
            else
            {
                // Otherwise, existing items whose value is allowed are kept in the items' order.
                // Allowed values with no item are then appended with a translated "Unknown item"
                // text and logged, unless HideUnknownItems is set. Example: items 0=Off and 1=On,
                // with allowed values 1 and 2, give "1=On|2=Unknown item '2'" before translation.
                foreach (ValueMapItem valueMap in lValueMapItems)
                {
                    if (lAllowedValues.Contains(valueMap.Value))
                    {
                        if (sbVM.Length > 0) sbVM.Append("|");
                        sbVM.Append(valueMap.Value + "=" + valueMap.DisplayString);
                    }
                }

                bool bHideUnknownItems = false;
                if (hsVMOptions != null && hsVMOptions.Contains("HideUnknownItems")) bHideUnknownItems = true;
                foreach (var allowedValue in lAllowedValues)
                {
                    bool bValueFound = false;
                    foreach (ValueMapItem valueMap in lValueMapItems)
                    {
                        if (valueMap.Value == allowedValue)
                        {
                            bValueFound = true;
                            break;
                        }
                    }
                    if (!bValueFound && !bHideUnknownItems)
                    {
                        if (sbVM.Length > 0) sbVM.Append("|");
                        sbVM.Append(allowedValue + "=" + string.Format(tr("Unknown item '{0}'"), allowedValue));
                        CmLog.Log(LoggingType.Error, string.Format("CmGenericBiCom: Unknown item '{0}' in bicom:{1}", allowedValue, cmd));
                    }
                }
            }
            idc.SetAttribute("valuemap", sbVM.ToString());
        }

        /// <summary>
        /// Stores a SpecOp81 reply as text decoded from Unicode bytes, keyed by the allowed value
        /// carried in vo.iTag. Only GetAllowedValuesAndGUIText controls keep it, and replies that
        /// aren't byte arrays are ignored.
        /// </summary>
        private void HandleSpecOp81(string cmd, object val, ValueOptions vo)
        {
            if (val == null) return;
            IDynControl idControl;
            if (!m_registeredControlsByKey.TryGetValue(cmd, out idControl)) return;
            string sOperation;
            if (!m_controlAttributesCollection.GetAttributeString(idControl, "bicomops", out sOperation) || string.IsNullOrEmpty(sOperation)) return;

            if (sOperation == "GetAllowedValuesAndGUIText")
            {
                Dictionary<int, string> dic;
                if (!m_allowedValuesGUIText.TryGetValue(cmd, out dic))
                {
                    dic = new Dictionary<int, string>();
                    m_allowedValuesGUIText.Add(cmd, dic);
                }
                if (val.GetType() == typeof(byte[]))
                {
                    dic.Add(vo.iTag, ConvertArray.ToStringFromUnicode((byte[])val));
                }
            }
        }

        //Events bicom response
        private void OnValueResponse(string id, object val, ValueOptions vo) // 'id' is 'bicom:' type
        {
            // Replies are marshalled onto Info.Sync before any state is touched. Errors on the
            // fixed command and on Nop, GetMin, GetAllowedValues and SpecOp81 still pass through
            // ResponseRead, which marks the key unsupported. Other errors go to RWError.
            // Successful writes bump SavedCount and let CheckSaveStatus finish the save.
            Info.Sync.BeginInvoke(((Action)(() =>
            {
                if (State == ControlState.Freeze) return;
                var genOp = GetBiComOperation(id);

                if (vo.Error)
                {
                    if (id == "bicom:0004052001a")
                    {
                        ResponseRead(id, val, vo, genOp);
                        return;
                    }
                    if (genOp != GenOps.Nop && genOp != GenOps.GetMin && genOp != GenOps.GetAllowedValues && genOp != GenOps.SpecOp81)
                    {
                        RWError(id, vo);
                        return;
                    }
                }

                if (vo.IsReadOperation)
                {
                    ResponseRead(id, val, vo, genOp);
                }
                else
                {
                    SavedCount++;
                    CheckSaveStatus();
                }
            })), null);
        }

        /// <summary>
        /// vo.Tag carries the registered key, without the "bicom:" prefix and with its original
        /// operation characters, so results are filed under the control's own key. A failed reply
        /// marks the key unsupported, and so does an allowed-values reply with no usable values.
        /// Nop replies and GenOps.None are only counted. Every reply that passes the first check
        /// increments ReceivedCount, which moves the load chain on.
        /// </summary>
        private void ResponseRead(string id, object val, ValueOptions vo, string genOp)
        {
            if (State == ControlState.Freeze || vo.Tag == null) return;
            var cmd = vo.Tag.ToString(); //without 'bicom:'

            if (vo.Error)
            {
                if (m_supportedCmds.ContainsKey(cmd))
                    m_supportedCmds[cmd] = false;
            }
            else
            {
                switch (genOp)
                {
                    case GenOps.None:
                        break;
                    case GenOps.GetMin:
                    case GenOps.GetMax:
                        CollectRangeValues(cmd, genOp, val);
                        break;
                    case GenOps.GetAllowedValues:
                        List<int> allowedValues = GetGetAllowedValues(cmd, val);
                        if (allowedValues == null || allowedValues.Count == 0)
                        {
                            if (m_supportedCmds.ContainsKey(cmd))
                                m_supportedCmds[cmd] = false;
                        }
                        else
                        {
                            CollectAllowedValues(cmd, allowedValues, vo);
                        }
                        break;
                    case GenOps.Get:
                        SetValueToControl(cmd, val);
                        break;
                    case GenOps.SpecOp81:
                        HandleSpecOp81(cmd, val, vo);
                        break;
                }
            }
            ReceivedCount++;
            CheckReceiveStatus();
        }


        /// <summary>
        /// Runs after a save completes. The last written key's bicomReload decides what is
        /// reloaded: the control itself, which is the default when no parameters are set, or the
        /// whole page, marked by a "page" entry. Entries already queued aren't added twice. The
        /// reload timer is then started with the chosen timeout, 1000 ms by default.
        /// </summary>
        protected override void OnValuesSaved()
        {
            if (string.IsNullOrEmpty(m_lastSavedCMD)) return;
            var rParams = new ReloadParams();
            IDynControl idc;
            if (m_registeredControlsByKey.TryGetValue(m_lastSavedCMD, out idc))
            {
                if (idc == null)
                {
                    m_lastSavedCMD = "";
                    return;
                }
                var oReload = m_controlAttributesCollection.GetAttribute(idc, "bicomReload");
                if (oReload != null)
                {
                    var rParamsIdc = oReload as ReloadParams;
                    if (rParamsIdc != null)
                    {
                        rParams = rParamsIdc;
                    }
                }
            }
            lock (m_requestCountList)
            {
                switch (rParams.RObject)
                {
                    case ReloadParams.ReloadObjectEn.Me:
                        if (!m_requestCountList.ContainsKey(m_lastSavedCMD)) m_requestCountList.Add(m_lastSavedCMD, idc);
                        break;
                    case ReloadParams.ReloadObjectEn.Page:
                        if (!m_requestCountList.ContainsKey("page")) m_requestCountList.Add("page", null);
                        break;
                }
            }
            m_lastSavedCMD = "";
            m_reloadTimer.Interval = rParams.Timeout;
            m_reloadTimer.Start();
        }

        /// <summary>
        /// Parsed from bicomReload as "target[,timeout]". "me,500" reloads the control after 500
        /// ms, and "page" reloads the page after the default 1000 ms. An unrecognized target leaves
        /// RObject at its default, Me.
        /// </summary>
        public class ReloadParams
        {
            public enum ReloadObjectEn
            {
                Me,
                Page
            }

            public ReloadObjectEn RObject { get; set; }
            public int Timeout { get; set; } = 1000;

            public ReloadParams() { }
            public ReloadParams(string sParams)
            {
                var lp = sParams.Split(',');
                if (lp == null || lp.Length == 0) return;
                switch (lp[0])
                {
                    case "me":
                        RObject = ReloadObjectEn.Me;
                        break;
                    case "page":
                        RObject = ReloadObjectEn.Page;
                        break;
                }
                if (lp.Length > 1)
                {
                    Timeout = GuardedConvert.ToInt32(lp[1]);
                }
            }
        }

        /// <summary>
        /// One-shot: the timer stops itself first. The work is marshalled to the device manager's
        /// synchronizing object. A pending "page" entry clears the queue and reloads the selected
        /// resource view; otherwise the queued controls are re-read through LoadValuesPriv.
        /// </summary>
        protected virtual void OnReloadTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_reloadTimer.Stop();
            if (State == ControlState.Freeze) return;
            DeviceManager.SynchronizingObject.BeginInvoke(((Action)(() =>
           {
               if (State == ControlState.Freeze) return;
               if (m_requestCountList.ContainsKey("page"))
               {
                   lock (m_requestCountList)
                   {
                       m_requestCountList.Clear();
                       var iView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
                       if (iView != null) iView.Reload();
                   }
               }
               else
               {
                   LoadValuesPriv();
               }
           })), null);
        }

        /// <summary>
        /// Each tick handles only the first pending entry. Its remaining delay drops by
        /// SaveTimerInterval, and once that reaches zero or below, the value is saved and the entry
        /// removed. The timer restarts while entries remain. Example: a delay of 250 goes to 150,
        /// then 50, then -50, so the save happens on the third tick, about 300 ms after the edit.
        /// </summary>
        private void OnSaveTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_saveTimer.Stop();
            if (State == ControlState.Freeze) return;
            lock (m_delayedValuesToSave)
            {
                string sKeyToRemove = "";
                foreach (var item in m_delayedValuesToSave)
                {
                    sKeyToRemove = item.Key;
                    int iRemaining = item.Value - SaveTimerInterval;
                    if (iRemaining <= 0)
                    {
                        SaveValue(item.Key.GetTarget());
                        break;
                    }
                    m_delayedValuesToSave[sKeyToRemove] = iRemaining;
                    sKeyToRemove = "";
                    break;
                }
                if (!string.IsNullOrEmpty(sKeyToRemove))
                {
                    m_delayedValuesToSave.Remove(sKeyToRemove);
                }
            }
            if (m_delayedValuesToSave.Count > 0)
            {
                m_saveTimer.Start();
            }
        }


        private string m_lastSavedCMD = "";

        // src: device WRITE data
        private Dictionary<string, int> m_delayedValuesToSave = new Dictionary<string, int>();
        /// <summary>
        /// Allowed values per command key, merged over the replies of all devices.
        /// </summary>
        private Dictionary<string, ValueMapCreator> m_allowedValues = new Dictionary<string, ValueMapCreator>();
        /// <summary>
        /// GUI text per allowed value, per command key, filled by SpecOp81 replies.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> m_allowedValuesGUIText = new Dictionary<string, Dictionary<int, string>>();

        /// <summary>
        /// Per command key, the largest allowed-values count seen (Value1) and the device that sent
        /// it (Value2).
        /// </summary>
        private Dictionary<string, GenericContainer2<int, IDevice>> m_allowedValuesGUITextDevices = new Dictionary<string, GenericContainer2<int, IDevice>>();

        //For load
        private LoadStageEn m_loadStage = LoadStageEn.Off;
        /// <summary>
        /// Reload delay. OnValuesSaved overwrites the interval before each start.
        /// </summary>
        private Timer m_reloadTimer = new Timer(1000);

        /// <summary>
        /// Raw minimum replies per command key, one per device or camera; m_maxValRanges holds the
        /// maximums the same way.
        /// </summary>
        Dictionary<string, List<int>> m_minValRanges = new Dictionary<string, List<int>>();
        Dictionary<string, List<int>> m_maxValRanges = new Dictionary<string, List<int>>();

        /// <summary>
        /// Controls queued for re-reading after a save, keyed by command. A "page" key with a null
        /// control asks for a full page reload. Access is guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<string, IDynControl> m_requestCountList = new Dictionary<string, IDynControl>();
        /// <summary>
        /// Per command key, whether the control is supported and enabled. It is filled in S1 and
        /// set to false by failed probes.
        /// </summary>
        private Dictionary<string, bool> m_supportedCmds = new Dictionary<string, bool>();
        /// <summary>
        /// Ticks every SaveTimerInterval ms to count down delayed saves.
        /// </summary>
        private Timer m_saveTimer = new Timer(SaveTimerInterval);

        /// <summary>
        /// Load stages run in order from S0 to S3. LoadValuesFromList marks a post-save reload, and
        /// Off means no load is in progress.
        /// </summary>
        private enum LoadStageEn
        {
            Off = -1,
            S0,
            S1,
            S2,
            S3,
            LoadValuesFromList
        }

        /// <summary>
        /// Tick length in milliseconds, which is also the amount each delayed save's remaining time
        /// drops per tick.
        /// </summary>
        private const int SaveTimerInterval = 100;
    }
}
