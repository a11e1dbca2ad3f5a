/*
 * Builds a multicast settings page for one or more selected devices: video stream, metadata and
 * audio destination addresses and ports, per-stream streaming flags, packet TTL and IGMP version.
 * Loading runs as a staged chain. LoadValues resets state and derives the common line count,
 * stream count and feature flags across all devices. LoadValuesStage then requests the coder lists
 * per video line (video, then audio when available) and then the multicast values;
 * ValueForwarderDoneRead moves to the next stage only once every device has answered without a
 * receive error. InitGUI fills the controls from every device and derives enable states from the
 * addresses. SaveValues parses the dot-separated control IDs to find each device's coder numbers
 * and writes the changed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// There is no real control of its own here, since m_control is a plain object. Auto-save is
    /// switched off, so edits reach the devices only through SaveValues.
    /// </summary>
    public class CmMulticast : DynControlManager<object>
    {
        /// <summary>
        /// Control names, used as the last dot-separated segment of a control ID. IDStruct puts
        /// this segment into Name, and OnValueChanged and SaveValues switch on it.
        /// </summary>
        public class CIDs
        {
            public const String Enable = "Enable";
            public const String Address = "Address";
            public const String Port = "Port";
            public const String Streaming = "Streaming";
            public const String PacketTTL = "PacketTTL";
            public const String IgmpVersion = "IgmpVersion";
        }

        /// <summary>
        /// Group names, used as the first segment of composed control IDs. IDStruct puts this
        /// segment into Group.
        /// </summary>
        public class GIDs
        {
            public const String Video = "Video";
            public const String Metadata = "Metadata";
            public const String Audio = "Audio";
        }

        /// <summary>
        /// The numeric order is the load order, because SetNextStage advances by adding one to the
        /// value. GetCoderListAudio is skipped when audio is unavailable.
        /// </summary>
        public enum LoadStageEn
        {
            GetCoderListVideo = 1,
            GetCoderListAudio,
            GetMulticastValues,
            Done
        };

        /// <summary>
        /// Shared by all instances and created lazily in GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        List<IDevice> m_devices = null;
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Smallest video input count among devices that report capabilities. It falls back to 1
        /// when no device reports any video inputs.
        /// </summary>
        private int m_videoLineCount = 1;
        /// <summary>
        /// Smallest per-device video stream count. It is capped at 3 unless at least one device is
        /// counted as a Linux device.
        /// </summary>
        private int m_streamCount = 1;
        bool m_metadataAvailable = false;
        bool m_audioAvailable = false;
        private LoadStageEn m_loadStage = LoadStageEn.GetCoderListVideo;
        /// <summary>
        /// Maps a control ID to the coder number it was loaded from. InitGUI fills it, and the
        /// first device that supplies an ID keeps its entry.
        /// </summary>
        private Dictionary<String, int> m_numDescrByCtrlID = new Dictionary<string, int>();
        /// <summary>
        /// Address and streaming values saved when an Enable control is switched off, so that
        /// switching it back on restores them. The map is cleared on every load.
        /// </summary>
        private Dictionary<IDynControl, String> m_oldValues = new Dictionary<IDynControl, string>();
        /// <summary>
        /// Set when any callback in the current stage reports a receive error. It is reset each
        /// time a stage sends its requests.
        /// </summary>
        private bool m_readError = false;

        public CmMulticast()
        {
            m_control = new object();
            SupportAutoSave = false;
        }

        override protected void OnValueChanged(IDynControl iDynControl)
        {
            String id = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            IDStruct idStruct = new IDStruct(id);
            switch(idStruct.Name)
            {
                case CIDs.Enable:
                    SetValueChanged();
                    bool enabled = GuardedConvert.ToBoolean(iDynControl.ValueString);
                    // The sibling IDs are built by swapping the control name inside the ID. IDs
                    // from IdTools contain "Enable" only as the name segment.
                    IDynControl addrCtrl = GetSlave(id.Replace(CIDs.Enable, CIDs.Address));
                    IDynControl strCtrl = GetSlave(id.Replace(CIDs.Enable, CIDs.Streaming));
                    addrCtrl.Reset();
                    addrCtrl.AlwaysDisabled = !enabled;
                    GetSlave(id.Replace(CIDs.Enable, CIDs.Port)).AlwaysDisabled = !enabled;
                    // Only video IDs have a Streaming control. For metadata and audio, strCtrl is
                    // looked up but its state is left alone.
                    if(idStruct.Group == GIDs.Video)
                        strCtrl.AlwaysDisabled = !enabled;
                    if(enabled)
                    {
                        String value = null;
                        // Restores the address saved when the stream was disabled. If it was not
                        // disabled during this load, a fixed default address is written instead.
                        if(m_oldValues.TryGetValue(addrCtrl, out value))
                            addrCtrl.ValueString = value;
                        else
                            addrCtrl.ValueString = "1.1.1.1";
                        // SaveValues writes only controls whose IsValueChanged flag is set, so the
                        // restored address has to be flagged.
                        addrCtrl.IsValueChanged = true;
                        if (idStruct.Group == GIDs.Video)
                        {
                            if (m_oldValues.TryGetValue(strCtrl, out value))
                                strCtrl.ValueString = value;
                        }
                    }
                    else
                    {
                        m_oldValues[addrCtrl] = addrCtrl.ValueString;
                        addrCtrl.ValueString = "0.0.0.0";
                        addrCtrl.IsValueChanged = true;
                        if (idStruct.Group == GIDs.Video)
                        {
                            m_oldValues[strCtrl] = strCtrl.ValueString;
                            // A Streaming value of false clears this stream's bit when SaveValues
                            // rebuilds the stream mask.
                            strCtrl.ValueString = "False";
                            strCtrl.IsValueChanged = true;
                        }
                    }
                    break;
                case CIDs.IgmpVersion:
                    // m_needReset is cleared again at the start of the next LoadValues.
                    m_needReset = true;
                    SetValueChanged();
                    break;
                default:
                    SetValueChanged();
                    break;
            }
        }

        override public ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Both factories ignore their arguments and return a fresh instance.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmMulticast();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmMulticast();
        }

        /// <summary>
        /// Creates the shared ClassInfo on first use and registers the same factory for both the
        /// desktop control and the web control.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmMulticast");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        override public void LoadValues()
        {
            // With no target devices, nothing is reset and no received event is sent.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;
            // Clears all per-load state before the stage chain starts, so values from an earlier
            // load cannot mix into this one.
            Reset();
            m_deviceValueCollection.Clear();
            m_loadStage = LoadStageEn.GetCoderListVideo;
            m_numDescrByCtrlID.Clear();
            m_oldValues.Clear();
            m_needReset = false;

            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            m_loadStage = LoadStageEn.GetCoderListVideo;

            List<int> videoInCounts = new List<int>();
            List<int> audioInCounts = new List<int>();
            List<uint> streamCounts = new List<uint>();
            ArrayList targets = new ArrayList();
            foreach (IDevice device in m_devices)
            {
                targets.Clear();
                targets.Add(device);
                // The stream count is added before the capabilities check, so devices without
                // capabilities still lower m_streamCount.
                streamCounts.Add(DynLayoutTools.VideoStreamCount(targets));
                if (device.Capabilities == null)
                    continue;
                if (device.Capabilities.VideoInputCount > 0)
                    videoInCounts.Add(device.Capabilities.VideoInputCount);
                if (device.Capabilities.AudioInputCount > 0)
                    audioInCounts.Add(device.Capabilities.AudioInputCount);
            }
            if(videoInCounts.Count == 0)
                videoInCounts.Add(1);
            // For example, devices with 2 and 1 video inputs give one line. Stream counts of 4 and
            // 2 give 2 streams.
            m_videoLineCount = videoInCounts.Min();
            m_audioAvailable = audioInCounts.Count > 0;
            m_streamCount = (int)streamCounts.Min();
            if (m_streamCount > 3 && DeviceTypes.LinuxDeviceCount(m_devices) == 0)
                m_streamCount = 3;
            // Metadata needs the value returned for all devices to be at least 0x700. Audio needs
            // the same value and at least one device with audio inputs.
            uint minimalVersion = RcppUtil.GetMinimalFirmwareVersion(m_devices);
            m_metadataAvailable = minimalVersion >= 0x700;
            if (minimalVersion < 0x700)
                m_audioAvailable = false;
            IDynControl ctr = null;
            if (!m_metadataAvailable)
            {
                // Hides the group box of any feature that is unavailable. The lookup may return
                // null, and that is tolerated.
                ctr = GetControl(GIDs.Metadata, "groupbox");
                if (ctr != null)
                    ctr.Visible = false;
            }
            if (!m_audioAvailable)
            {
                ctr = GetControl(GIDs.Audio, "groupbox");
                if (ctr != null)
                    ctr.Visible = false;
            }

            if (m_videoLineCount == 0)
            {
                SendEventValueReceived();
                return;
            }
            // Starts the stage chain. Each later stage is started from ValueForwarderDoneRead.
            LoadValuesStage();
        }

        /// <summary>
        /// Dispatches on m_loadStage. Both coder-list stages share one request builder, and Done
        /// builds the page.
        /// </summary>
        private void LoadValuesStage()
        {
            switch(m_loadStage)
            {
                case LoadStageEn.GetCoderListVideo:
                case LoadStageEn.GetCoderListAudio:
                    LoadCoderValues();
                    break;
                case LoadStageEn.GetMulticastValues:
                    LoadMulticastValues();
                    break;
                case LoadStageEn.Done:
                    InitGUI();
                    break;
            }
        }

        /// <summary>
        /// Sends one request to every device. The request has one payload entry per video line,
        /// keyed by the 1-based line number, and each entry holds three bytes: the media type of
        /// the current stage, then 0x00 and 0x01. For example, two lines in the video stage give
        /// {1: [VideoEncoder,0,1], 2: [VideoEncoder,0,1]}. ReceivedCount is reset so that
        /// ValueForwarderDoneRead can tell when every device has answered.
        /// </summary>
        private void LoadCoderValues()
        {
            ReceivedCount = 0;
            m_readError = false;
            Dictionary<int, Object> payload = new Dictionary<int, Object>();
            ForwarderValue val = new ForwarderValue((OpCode)0xFF110C30, 1, (uint)m_videoLineCount);
            val.Payload = payload;
            val.PayloadDataType = RcppDataType.POctet;
            for(int line = 1; line <= m_videoLineCount; line++)
            {
                byte[] vals = new byte[3];
                switch(m_loadStage)
                {
                    case LoadStageEn.GetCoderListVideo:
                        vals[0] = (byte)ConfRcpCoderList.MediaTypeEn.VideoEncoder;
                        break;
                    case LoadStageEn.GetCoderListAudio:
                        vals[0] = (byte)ConfRcpCoderList.MediaTypeEn.AudioEncoder;
                        break;
                }
                vals[1] = 0x00;
                vals[2] = 0x01;
                payload.Add(line, vals);
            }
            foreach (IDevice device in m_devices)
                new ValueForwarderLoadTask(this, device, new List<ForwarderValue>() { val }, ValueForwarderDoneRead);
        }

        private void LoadMulticastValues()
        {
            ReceivedCount = 0;
            m_readError = false;
            foreach(IDevice device in m_devices)
            {
                // Creates an empty collection for a device that returned no coder list.
                // GetMulticastCoderIDs then returns null for every line.
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
                List<ForwarderValue> values = new List<ForwarderValue>();
                List<int> vidIDs = new List<int>();
                List<int> audIDs = new List<int>();
                for(int line = 1; line <= m_videoLineCount; line++)
                {
                    MulticastCoderIDs ids = valueCollection.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                    if (ids == null)
                        continue;
                    foreach(var coder in ids.VideoCoderIDs)
                        vidIDs.Add(coder.Value);
                    if (ids.MetaDataID > 0)
                        vidIDs.Add(ids.MetaDataID);
                    if(line == 1 && m_audioAvailable)
                        foreach (var coder in ids.AudioCoderIDs)
                            audIDs.Add(coder.Value);
                }
                // InitGUI reads these results back by their upper 16 bits: 0x01B4 address, 0x0286
                // port, 0x099A stream bits, 0x0CD2 and 0x01B2 audio address and port, 0x0267 TTL,
                // 0x09E5 IGMP.
                values.Add(new ForwarderValue((OpCode)0x01B41030, vidIDs));
                values.Add(new ForwarderValue((OpCode)0x02860230, vidIDs));
                values.Add(new ForwarderValue((OpCode)0x099A0830, 0, 1));
                if (m_audioAvailable)
                {
                    values.Add(new ForwarderValue((OpCode)0x0CD21030, audIDs));
                    values.Add(new ForwarderValue((OpCode)0x01B20230, audIDs));
                }
                values.Add(new ForwarderValue((OpCode)0x02670130, 0, 1));
                values.Add(new ForwarderValue((OpCode)0x09E50130, 0, 1));
                new ValueForwarderLoadTask(this, device, values, ValueForwarderDoneRead);
            }
        }

        /// <summary>
        /// Writes only the controls flagged as changed. Each write increments m_requestCount
        /// between BeginSave and EndSave. If nothing changed, the saved event is sent right away.
        /// Otherwise each device gets its address and port writes at its own coder number, the
        /// device-wide TTL and IGMP values at descriptor 0, and a rebuilt stream mask.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            List<KeyValuePair<String, IDynControl>> changedIDs = (from x in m_registeredControlsByKey where x.Value.IsValueChanged == true select x).ToList();
            if(changedIDs.Count == 0)
            {
                SendEventValueSaved();
                return;
            }
            foreach (var item in m_deviceValueCollection)
            {
                ValueCollection vc = item.Value;
                RcpPlusValue streams = item.Key.GetDeviceValue((ushort)0x099A);
                // The mask starts from the device's stream value from the last load, and only
                // changed Streaming controls alter it. For example, 0b101 with coder 2 switched on
                // becomes 0b111.
                BitArrayUInt32 bits = new BitArrayUInt32(streams.GetUInt32(0));
                foreach (var change in changedIDs)
                {
                    IDStruct idStr = new IDStruct(change.Key);
                    int descr = -1;
                    switch (idStr.Name)
                    {
                        case CIDs.Address:
                        case CIDs.Port:
                            m_requestCount++;
                            // The descriptor number is this device's coder ID for the control.
                            // It is 0 when no coder is found.
                            descr = GetDescr(vc, idStr);
                            item.Key.WriteDeviceValue(GetRcpCmd(idStr), (ushort)descr, change.Value.ValueString, GetValueOptions());
                            break;
                        case CIDs.Streaming:
                            descr = GetDescr(vc, idStr);
                            // The bit index comes from this device's coder number for the stream.
                            // If no coder is found, descr is 0, so the index becomes -1.
                            bits.Set(descr - 1, GuardedConvert.ToBoolean(change.Value.ValueString));
                            break;
                        case CIDs.PacketTTL:
                            m_requestCount++;
                            item.Key.WriteDeviceValue((OpCode)0x02670131, (ushort)0, change.Value.ValueString, GetValueOptions());
                            break;
                        case CIDs.IgmpVersion:
                            m_requestCount++;
                            item.Key.WriteDeviceValue((OpCode)0x09E50131, (ushort)0, change.Value.ValueString, GetValueOptions());
                            break;
                    }
                }
                m_requestCount++;
                // The mask is written for every device even when no Streaming control changed. In
                // that case it is unchanged.
                item.Key.WriteDeviceValue((OpCode)0x099A0831, (ushort)0, bits.Value, GetValueOptions());
            }
            EndSave();
        }

        /// <summary>
        /// Called once per device for each load stage. Callbacks that arrive while the control is
        /// frozen are dropped.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if(State == ControlState.Freeze)
                return;
            AddErrorMessages(args);
            ++ReceivedCount;

            switch(m_loadStage)
            {
                case LoadStageEn.GetCoderListVideo:
                case LoadStageEn.GetCoderListAudio:
                    // In the coder-list stages, each payload entry for a line with a three-byte
                    // value gives the media type. The list data for that line comes from the
                    // device value 0xFF11, indexed by line. Video and audio lists for the same
                    // line build up in one ConfRcpCoderList.
                    RcpPlusValue plusValue = device.GetDeviceValue((ushort)0xFF11);
                    if(plusValue != null)
                    {
                        ValueCollection vc = m_deviceValueCollection.CreateAddValueCollection(device);
                        for(int line = 1; line <= m_videoLineCount; line++)
                        {
                            foreach (var val in args.Values)
                            {
                                object obj = null;
                                if(val.Value.Payload.TryGetValue(line, out obj))
                                {
                                    if(obj == null)
                                        continue;
                                    byte[] coderEntry = (byte[])obj;
                                    if (coderEntry == null || coderEntry.Length != 3)
                                        continue;
                                    ConfRcpCoderList.MediaTypeEn type = (ConfRcpCoderList.MediaTypeEn)coderEntry[0];
                                    vc.AddCoderList(line, type, plusValue.GetByteArray((ushort)line));
                                }
                            }
                        }
                    }
                    break;
            }

            // Receive errors are collected across callbacks, so an error from an earlier device
            // still stops the chain.
            foreach (var val in args.Values)
                if (val.Value.RcpPlusValueStatus.ReceiveError > 0)
                    m_readError = true;

            // The stage stays open until the count of callbacks equals the device count.
            if (ReceivedCount != m_devices.Count)
                return;

            bool stop = m_readError;
            foreach (IDevice d in m_devices)
            {
                if (stop)
                    break;
                // Receive errors from earlier callbacks are already in m_readError; the values
                // passed to this final callback are checked here. The outer loop does not use d.
                foreach (var val in args.Values)
                {
                    if (val.Value.RcpPlusValueStatus.ReceiveError > 0)
                    {
                        ReadWriteError = true;
                        stop = true;
                        break;
                    }
                }
            }

            // On error the chain stops. The error message is set on the parent group, and InitGUI
            // and the received event do not run.
            if (stop)
            {
                ReadWriteError = true;
                SetErrorMessageInGroup(ParentControl);
                return;
            }

            SetNextStage();
            LoadValuesStage();
        }

        /// <summary>
        /// Adds one to the stage value and recurses once when the audio stage is reached without
        /// audio. For example, GetCoderListVideo goes to GetMulticastValues when there is no audio,
        /// and GetMulticastValues goes to Done.
        /// </summary>
        private void SetNextStage()
        {
            int next = (int)m_loadStage;
            ++next;
            m_loadStage = (LoadStageEn)next;
            if(m_loadStage == LoadStageEn.GetCoderListAudio && !m_audioAvailable)
                SetNextStage();
        }

        /// <summary>
        /// Builds the value maps and labels from the first device's coder IDs. It then resets every
        /// registered control and adds each device's values to the same controls. Finally it
        /// derives the Enable states and the disabled states from the addresses. The received event
        /// is sent last.
        /// </summary>
        private void InitGUI()
        {
            SuspendLayout();
            ValueCollection vc = m_deviceValueCollection[m_devices[0]];
            ValueMapCreator vmV = new ValueMapCreator();
            ValueMapCreator vmM = new ValueMapCreator();
            for (int line = 1; line <= m_videoLineCount; line++)
            {
                MulticastCoderIDs ids = vc.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                if (ids == null)
                    continue;
                foreach(var item in ids.VideoCoderIDs)
                    vmV.Add(String.Format("{0}.{1}", line, (int)item.Key));
                vmM.Add(line.ToString());
            }
            List<AttributeInfo> ail = null;
            if (m_registredAttibutesByKey.TryGetValue("ValmapVideo", out ail))
            {
                foreach (AttributeInfo ai in ail)
                {
                    if (ai.AttributeName == "valuemap")
                    {
                        ai.TargetIDynControl.SetAttribute(ai.AttributeName, vmV.Create(1));
                    }
                }
            }
            // The metadata value map is set only when metadata is available.
            if (m_registredAttibutesByKey.TryGetValue("ValmapMetadata", out ail) && m_metadataAvailable)
            {
                foreach (AttributeInfo ai in ail)
                {
                    if (ai.AttributeName == "valuemap")
                    {
                        ai.TargetIDynControl.SetAttribute(ai.AttributeName, vmM.Create(1));
                    }
                }
            }
            
            // Controls are reset before any AddValue, so only values from this load build up, one
            // per device.
            foreach (IDynControl ctrl in m_registeredControlsByKey.Values)
                ctrl.Reset();

            for(int line = 1; line <= m_videoLineCount; line++)
            {
                MulticastCoderIDs ids = vc.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                if (ids == null)
                    continue;
                String label = "";
                foreach (var item in ids.VideoCoderIDs)
                {
                    label = "";
                    // With one line the label is "Stream 2"; otherwise it is "Video 1 Stream 2".
                    // Both go through tr.
                    if (m_videoLineCount == 1)
                        label = String.Format(tr("Stream {0}"), (int)item.Key);
                    else
                        label = String.Format(tr("Video {0} Stream {1}"), line, (int)item.Key);
                    GetSlave(IdTools.ComposeVideoID(line, (int)item.Key, CIDs.Enable)).SetAttribute("labelText", label);
                }
                if (m_metadataAvailable)
                {
                    if (m_videoLineCount == 1)
                        label =  tr("Metadata");
                    else
                        label = String.Format(tr("Video {0} Metadata"), line);
                    GetSlave(IdTools.ComposeMetaID(line, CIDs.Enable)).SetAttribute("labelText", label);
                }
            }

            foreach (var item in m_deviceValueCollection)
            {
                vc = item.Value;
                // These values were requested in LoadMulticastValues and are read here by their
                // short codes.
                RcpPlusValue ipAddr = item.Key.GetDeviceValue((ushort)0x01B4);
                RcpPlusValue port = item.Key.GetDeviceValue((ushort)0x0286);
                RcpPlusValue ipAddrAudio = item.Key.GetDeviceValue((ushort)0x0CD2);
                RcpPlusValue portAudio = item.Key.GetDeviceValue((ushort)0x01B2);
                RcpPlusValue streams = item.Key.GetDeviceValue((ushort)0x099A);
                uint streamsNum = streams.GetUInt32(0);
                for (int line = 1; line <= m_videoLineCount; line++)
                {
                    MulticastCoderIDs ids = vc.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                    if (ids == null)
                        continue;
                    String strid = "";
                    foreach (var coder in ids.VideoCoderIDs)
                    {
                        strid = IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Address);
                        GetSlave(strid).AddValue("", ipAddr.GetString((ushort)coder.Value));
                        // ContainsKey keeps the coder number of the first device that supplies
                        // this ID.
                        if (!m_numDescrByCtrlID.ContainsKey(strid))
                            m_numDescrByCtrlID.Add(strid, coder.Value);
                        strid = IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Port);
                        GetSlave(strid).AddValue("", port.GetString((ushort)coder.Value));
                        if (!m_numDescrByCtrlID.ContainsKey(strid))
                            m_numDescrByCtrlID.Add(strid, coder.Value);
                        // Tests this coder's bit in the stream mask. For example, coder 3 gives
                        // shift 2 and mask 4, and a mask of 6 gives (6 & 4) >> 2 = 1, so the
                        // stream is active.
                        int shift = coder.Value - 1;
                        uint mask = (uint)(1 << shift);
                        bool active = ((streamsNum & mask) >> shift == 1);
                        GetSlave(IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Streaming)).AddValue("", active);
                    }
                    if (ids.MetaDataID > 0 && m_metadataAvailable)
                    {
                        strid = IdTools.ComposeMetaID(line, CIDs.Address);
                        GetSlave(strid).AddValue("", ipAddr.GetString((ushort)ids.MetaDataID));
                        if (!m_numDescrByCtrlID.ContainsKey(strid))
                            m_numDescrByCtrlID.Add(strid, ids.MetaDataID);
                        strid = IdTools.ComposeMetaID(line, CIDs.Port);
                        GetSlave(strid).AddValue("", port.GetString((ushort)ids.MetaDataID));
                        if (!m_numDescrByCtrlID.ContainsKey(strid))
                            m_numDescrByCtrlID.Add(strid, ids.MetaDataID);
                    }
                    if(line == 1 && m_audioAvailable)
                        foreach (var coder in ids.AudioCoderIDs)
                        {
                            strid = IdTools.ComposeAudioID(coder.Key.ToString(), CIDs.Address);
                            GetSlave(strid).AddValue("", ipAddrAudio.GetString((ushort)coder.Value));
                            if (!m_numDescrByCtrlID.ContainsKey(strid))
                                m_numDescrByCtrlID.Add(strid, coder.Value);
                            strid = IdTools.ComposeAudioID(coder.Key.ToString(), CIDs.Port);
                            GetSlave(strid).AddValue("", portAudio.GetString((ushort)coder.Value));
                            if (!m_numDescrByCtrlID.ContainsKey(strid))
                                m_numDescrByCtrlID.Add(strid, coder.Value);
                        }
                }
                // TTL and IGMP version are device-wide values read at descriptor 0.
                RcpPlusValue TTL = item.Key.GetDeviceValue((ushort)0x0267);
                GetSlave(CIDs.PacketTTL).AddValue("", TTL.GetString(0));
                RcpPlusValue igmpVers = item.Key.GetDeviceValue((ushort)0x09E5);
                GetSlave(CIDs.IgmpVersion).AddValue("", igmpVers.GetString(0));
            }
            for (int line = 1; line <= m_videoLineCount; line++)
            {
                // vc still holds the collection of the last device handled by the loop above.
                MulticastCoderIDs ids = vc.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                if (ids == null)
                    continue;
                IDynControl ipAddr = null;
                foreach(var coder in ids.VideoCoderIDs)
                {
                    ipAddr = GetSlave(IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Address));
                    // If the devices disagree on an address, Enable is marked as multiple-valued.
                    // loopback then stays true, so Port and Streaming are disabled.
                    bool loopback = true;
                    if(ipAddr.MultipleValue)
                        GetSlave(IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Enable)).MultipleValue = true;
                    else
                    {
                        GetSlave(IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Enable)).ValueString = (ipAddr.ValueString != "0.0.0.0").ToString();
                        loopback = (ipAddr.ValueString == "0.0.0.0");
                        ipAddr.AlwaysDisabled = loopback;
                    }
                    GetSlave(IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Port)).AlwaysDisabled = loopback;
                    GetSlave(IdTools.ComposeVideoID(line, (int)coder.Key, CIDs.Streaming)).AlwaysDisabled = loopback;
                }
                if (ids.MetaDataID > 0 && m_metadataAvailable)
                {
                    ipAddr = GetSlave(IdTools.ComposeMetaID(line, CIDs.Address));
                    // For metadata and audio, differing addresses across devices count as
                    // disabled. Video handles this case differently.
                    bool enable = (!ipAddr.MultipleValue && ipAddr.ValueString != "0.0.0.0");
                    GetSlave(IdTools.ComposeMetaID(line, CIDs.Enable)).ValueString = enable.ToString();
                    ipAddr.AlwaysDisabled = !enable;
                    GetSlave(IdTools.ComposeMetaID(line, CIDs.Port)).AlwaysDisabled = !enable;
                }
                if(line == 1 && m_audioAvailable)
                    foreach(var coder in ids.AudioCoderIDs)
                    {
                        ipAddr = GetSlave(IdTools.ComposeAudioID(coder.Key.ToString(), CIDs.Address));
                        bool enable = (!ipAddr.MultipleValue && ipAddr.ValueString != "0.0.0.0");
                        GetSlave(IdTools.ComposeAudioID(coder.Key.ToString(), CIDs.Enable)).ValueString = enable.ToString();
                        ipAddr.AlwaysDisabled = !enable;
                        GetSlave(IdTools.ComposeAudioID(coder.Key.ToString(), CIDs.Port)).AlwaysDisabled = !enable;
                    }
            }
            ResumeLayout();
            SendEventValueReceived();
        }

        private int GetDescr(ValueCollection vc, IDStruct idStr)
        {
            int descr = 0;
            int line = (idStr.Group == GIDs.Audio) ? 1 : idStr.GetIndex(0);
            MulticastCoderIDs ids = vc.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
            if (ids == null)
                return 0;
            switch (idStr.Group)
            {
                case GIDs.Video:
                    if (!ids.VideoCoderIDs.TryGetValue((MulticastCoderIDs.VideoStreamEn)idStr.GetIndex(1), out descr))
                        descr = 0;
                    break;
                case GIDs.Metadata:
                    if (ids.MetaDataID > 0)
                        descr = ids.MetaDataID;
                    break;
                case GIDs.Audio:
                    foreach (var item in ids.AudioCoderIDs)
                        if (item.Key.ToString() == idStr.Index)
                            descr = item.Value;
                    break;
            }
            return descr;
        }

        /// <summary>
        /// Picks the write code for address and port writes. Video and metadata share codes and
        /// audio has its own. Any other name or group gives default(OpCode).
        /// </summary>
        private OpCode GetRcpCmd(IDStruct idStruct)
        {
            switch(idStruct.Name)
            {
                case CIDs.Address:
                    switch(idStruct.Group)
                    {
                        case GIDs.Video:
                        case GIDs.Metadata:
                            return (OpCode)0x01B41031;
                        case GIDs.Audio:
                            return (OpCode)0x0CD21031;
                        default:
                            break;
                    }
                    break;
                case CIDs.Port:
                    switch (idStruct.Group)
                    {
                        case GIDs.Video:
                        case GIDs.Metadata:
                            return (OpCode)0x02860231;
                        case GIDs.Audio:
                            return (OpCode)0x01B20231;
                        default:
                            break;
                    }
                    break;
            }
            return default(OpCode);
        }

        /// <summary>
        /// Builds the dot-separated IDs that IDStruct parses. ComposeVideoID(1, 2, "Port") gives
        /// "Video.1.2.Port", ComposeMetaID(1, "Port") gives "Metadata.1.Port", and
        /// ComposeAudioID("G711", "Address") gives "Audio.G711.Address".
        /// </summary>
        public class IdTools
        {
            public static String ComposeVideoID(int line, int stream, String contolName)
            {
                return String.Format("{0}.{1}.{2}.{3}", GIDs.Video, line, stream, contolName);
            }

            public static String ComposeMetaID(int line, String contolName)
            {
                return String.Format("{0}.{1}.{2}", GIDs.Metadata, line, contolName);
            }

            public static String ComposeAudioID(String codec, String contolName)
            {
                return String.Format("{0}.{1}.{2}", GIDs.Audio, codec, contolName);
            }
        }

        /// <summary>
        /// Splits an ID on dots. One part is a plain name such as PacketTTL. Three parts give
        /// group, index and name. Four parts give group, an index of the form "line.stream", and
        /// name. Null, empty or other part counts leave all three fields empty.
        /// </summary>
        public class IDStruct
        {
            public IDStruct(String id)
            {
                if (String.IsNullOrEmpty(id))
                    return;
                String[] split = id.Split('.');
                switch (split.Length)
                {
                    case 1:
                        Name = split[0];
                        break;
                    case 3:
                        Group = split[0];
                        Index = split[1];
                        Name = split[2];
                        break;
                    case 4:
                        Group = split[0];
                        Index = split[1] + "." + split[2];
                        Name = split[3];
                        break;
                }
            }

            public String Group = "";
            public String Index = "";
            public String Name = "";

            /// <summary>
            /// Returns a part of Index as an integer, for example GetIndex(1) on "1.2" gives 2. An
            /// index beyond the part count gives -1.
            /// </summary>
            public int GetIndex(int index)
            {
                String[] split = Index.Split('.');
                if (index >= split.Length)
                    return -1;
                return GuardedConvert.ToInt32(split[index]);
            }
        }

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            /// <summary>
            /// Returns the existing collection for the device or adds a new one. Every load stage
            /// therefore works on the same per-device collection.
            /// </summary>
            public CmMulticast.ValueCollection CreateAddValueCollection(IDevice device)
            {
                CmMulticast.ValueCollection vc = null;
                if (!TryGetValue(device, out vc))
                {
                    vc = new CmMulticast.ValueCollection(device);
                    Add(device, vc);
                }
                return vc;
            }
        }
        public class ValueCollection : ValueCollectionBase
        {
            public Dictionary<int, MulticastCoderIDs> m_coderIDs = new Dictionary<int, MulticastCoderIDs>();
            Dictionary<int, ConfRcpCoderList> m_confRcpCoderList = new Dictionary<int, ConfRcpCoderList>();
            private IDevice m_device = null;

            public ValueCollection()
            { }

            public ValueCollection(IDevice device)
            {
                m_device = device;
            }

            /// <summary>
            /// Keeps one ConfRcpCoderList per line and sets the list for the given media type on
            /// it.
            /// </summary>
            public void AddCoderList(int line, ConfRcpCoderList.MediaTypeEn mediaType, byte[] data)
            {
                ConfRcpCoderList crcl = null;
                if (!m_confRcpCoderList.TryGetValue(line, out crcl))
                {
                    crcl = new ConfRcpCoderList();
                    m_confRcpCoderList.Add(line, crcl);
                }
                crcl.SetList(mediaType, data);
            }

            /// <summary>
            /// Returns a stored entry from m_coderIDs if one exists; otherwise it builds a new one.
            /// With metadata, MetaDataID is the last extended video coder that has the metadata bit
            /// but not the video bit. Video streams 1 to maxStreams are mapped through the device's
            /// coder lookup and kept only if that coder is in the line's list. Returns null when
            /// the line has no coder list.
            /// </summary>
            public MulticastCoderIDs GetMulticastCoderIDs(int line, int maxStreams, bool metadatavailable)
            {
                MulticastCoderIDs ids = null;
                if (m_coderIDs.TryGetValue(line, out ids))
                    return ids;
                ConfRcpCoderList crcl = null;
                if (!m_confRcpCoderList.TryGetValue(line, out crcl))
                    return null;
                ids = new MulticastCoderIDs();
                if(metadatavailable)
                    foreach (var item in crcl.VideoExtended)
                        if ((item.CodingCapabilities & (int)CodingCapabilitiesEx0Enum.CodingVideo) == 0 &&
                            (item.CodingCapabilities & (int)CodingCapabilitiesEn.CodingMetaData) > 0)
                            ids.MetaDataID = item.CodingNbr;
                for(int strm = 1; strm <= maxStreams; ++strm)
                {
                    ushort coder = m_device.GetVideoCoderId((ushort)line, strm);
                    if (crcl.VideoExtended.Any(x => x.CodingNbr == coder))
                        ids.VideoCoderIDs.Add((MulticastCoderIDs.VideoStreamEn)strm, coder);
                }
                foreach(var item in crcl.AudioExtended)
                {
                    // Audio classification ends at the first entry whose capabilities exceed 0xff,
                    // and later entries are ignored.
                    if (item.CodingCapabilities > 0xff)
                        break;
                    // G711 is checked before L16 and L16 before AAC, so a coder with several
                    // capabilities is filed under the first match. If two coders match the same
                    // type, the later coder replaces the earlier one.
                    if ((item.CodingCapabilities & (int)AudioCodingCapabilitiesEn.CodingG711) == (int)AudioCodingCapabilitiesEn.CodingG711 ||
                        (item.CodingCapabilities & (int)AudioCodingCapabilitiesEn.CodingG711A) == (int)AudioCodingCapabilitiesEn.CodingG711A)
                        ids.AudioCoderIDs[MulticastCoderIDs.AudioCoderEn.G711] = item.CodingNbr;
                    else if ((item.CodingCapabilities & (int)AudioCodingCapabilitiesEn.CodingL16BigEndian) == (int)AudioCodingCapabilitiesEn.CodingL16BigEndian ||
                        (item.CodingCapabilities & (int)AudioCodingCapabilitiesEn.CodingL16LittleEndian) == (int)AudioCodingCapabilitiesEn.CodingL16LittleEndian)
                        ids.AudioCoderIDs[MulticastCoderIDs.AudioCoderEn.L16] = item.CodingNbr;
                    else if ((item.CodingCapabilities & (int)AudioCodingCapabilitiesEn.CodingAAC) == (int)AudioCodingCapabilitiesEn.CodingAAC)
                        ids.AudioCoderIDs[MulticastCoderIDs.AudioCoderEn.AAC] = item.CodingNbr;

                }               
                return ids;
            }
        }

        /// <summary>
        /// Coder numbers for one video line. A MetaDataID of -1 means none, and callers test for a
        /// value above 0.
        /// </summary>
        public class MulticastCoderIDs
        {
            public enum VideoStreamEn
            {
                S1 = 1,
                S2
            }

            public enum AudioCoderEn
            {
                G711,
                L16,
                AAC
            }

            public Dictionary<VideoStreamEn, int> VideoCoderIDs = new Dictionary<VideoStreamEn, int>();
            public Dictionary<AudioCoderEn, int> AudioCoderIDs = new Dictionary<AudioCoderEn, int>();
            public int MetaDataID = -1;
        }

        /// <summary>
        /// Translates text under the context "CmMulticast".
        /// </summary>
        private static String tr(String text)
        {
            return Translator.Translate("CmMulticast",text);
        }
    }
}
