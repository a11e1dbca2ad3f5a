/*
 * Reads and writes a device's recording span lists and the addresses of its remote devices through
 * asynchronous device value requests, raising an event as each kind of answer completes. Span
 * entries are fixed 16-byte records that RecSpanMgrData parses, builds and matches against storage
 * descriptors; after a read they are cached in one of two slots. Requests go out through m_device,
 * and the answers return to OnValueResponseRead or OnValueResponseWrite, which pick the case by
 * the answer's tag. For remote devices, once every address has answered, each RemoteDevice can
 * open its own RCP connection to fetch initiator name, password and management mode, and counters
 * shared between requests and callbacks decide when to report.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;
using DevComponents.DotNetBar.SuperGrid;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public partial class RecSpanManager
    {
        /// <summary>
        /// One span entry; recording is filled from the answer's descriptor or the caller and is
        /// not part of the 16-byte wire form.
        /// </summary>
        public class RecSpanMgrData
        {
            /// <summary>
            /// Values are stored as the 16-bit field at bytes 14-15 of an entry.
            /// </summary>
            public enum Flags : ushort
            {
                NONE                             = 0x00,
                OVERWRITE_OLDEST_RECORDINGS      = 0x01
            }

            public UInt32 spanMgrIp;
            public UInt32 storageIp;
            public byte targetIdx;
            public byte lun;
            public UInt16 priority;
            public Flags flags;

            public UInt16 recording;

            /// <summary>
            /// Returns a match flag, not an ordering. For a descriptor not of type _MICRO_VRM, it
            /// matches when lun and target index agree and spanMgrIp is deviceIp; the storage
            /// address must match, and a descriptor address of 0 stands for deviceIp itself.
            /// Example: descriptor ipAddress 0, entry storageIp equal to deviceIp, equal lun and
            /// target, spanMgrIp equal to deviceIp gives true. For _MICRO_VRM all three addresses
            /// must match exactly and spanMgrIp must equal the descriptor's _microVrmIp.
            /// </summary>
            public bool CompareTo(StorageList.StorageDescriptor desc, UInt32 deviceIp)
            {
                if (desc.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    if (lun == desc.lun)
                    {
                        if (desc.ipAddress == storageIp || (desc.ipAddress == 0 && storageIp == deviceIp))
                        {
                            if (desc.targetIdx == targetIdx)
                            {
                                return spanMgrIp == deviceIp;
                            }
                        }
                    }
                    return false;
                }
                return lun == desc.lun && desc.ipAddress == storageIp && desc.targetIdx == targetIdx && spanMgrIp == desc._microVrmIp;
            }

            /// <summary>
            /// Reads one 16-byte entry starting at offset, so the caller must ensure offset + 16
            /// fits in data; bytes 10-11 are skipped and recording stays 0.
            /// </summary>
            static public RecSpanMgrData FromByteArray(byte[] data, int offset)
            {
                RecSpanMgrData ret = new RecSpanMgrData();
  
                ret.spanMgrIp = ConvertArray.ToUInt32(data, offset);
                ret.storageIp = ConvertArray.ToUInt32(data, offset + 4);
                ret.targetIdx = data[offset + 8];
                ret.lun = data[offset + 9];
                ret.priority = ConvertArray.ToUInt16(data, offset + 12);
                ret.flags = (Flags)ConvertArray.ToUInt16(data, offset + 14);
 
                return ret;
            }

            /// <summary>
            /// Writes the same layout FromByteArray reads: bytes 10-11 stay zero and recording is
            /// not written, so a round trip keeps every field but recording.
            /// </summary>
            public byte[] ToByteArray()
            {
                byte[] ret = new byte[len];

                ConvertArray.ToUInt32Arr(spanMgrIp).CopyTo(ret, 0);
                ConvertArray.ToUInt32Arr(storageIp).CopyTo(ret, 4);
                ret[8] = targetIdx;
                ret[9] = lun;
                ConvertArray.ToUInt16Arr(priority).CopyTo(ret, 12);
                ConvertArray.ToUInt16Arr((ushort)flags).CopyTo(ret, 14);

                return ret;
            }
            /// <summary>
            /// For a descriptor not of type _MICRO_VRM, mgrIp becomes the span manager, and it also
            /// becomes the storage address when the descriptor's address is 0. For _MICRO_VRM both
            /// addresses come from the descriptor.
            /// </summary>
            static public RecSpanMgrData CreateFromStorageDescriptor(StorageList.StorageDescriptor descriptor, ushort recording, UInt32 mgrIp, bool isFailover = false)
            {
                RecSpanMgrData ret = new RecSpanMgrData();
                ret.lun = descriptor.lun;
                if (descriptor.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    if (descriptor.ipAddress == 0)
                    {
                        ret.storageIp = mgrIp;
                    }
                    else
                    {
                        ret.storageIp = descriptor.ipAddress;
                    }
                    ret.spanMgrIp = mgrIp;
                }
                else
                {
                    ret.storageIp = descriptor.ipAddress;
                    ret.spanMgrIp = descriptor._microVrmIp;
                }

                ret.recording = recording;
                // Priority is 1 when isFailover is true and 0 otherwise; flags stay NONE.
                ret.priority = Convert.ToUInt16(isFailover);
                ret.targetIdx = descriptor.targetIdx;
                
                return ret;
            }
            /// <summary>
            /// Size of one entry, used both to split read answers and to size write buffers.
            /// </summary>
            public static int len = 16;
        }

        private IDevice m_device;
        /// <summary>
        /// Slot n-1 holds the last successful read for descriptor n; a slot stays null until its
        /// read succeeds.
        /// </summary>
        private RecSpanMgrData[][] m_spans = new RecSpanMgrData[2][];

        public delegate void RecSpanReadDoneHandler(RecSpanManager sender, bool success, RecSpanMgrData[] info, UInt16 rec, IDevice device);
        public delegate void RecSpanWriteDoneHandler(RecSpanManager sender, bool success, RecSpanMgrData[] info, IDevice device);

        public event RecSpanReadDoneHandler RecSpanReadDone;
        public event RecSpanWriteDoneHandler RecSpanWriteDone;

        public RecSpanManager(IDevice device)
        {
            m_device = device;
        }

        /// <summary>
        /// Uses recording directly as the slot index, so only 0 and 1 reach a slot; any higher
        /// value returns null, as does a slot not yet filled.
        /// </summary>
        public RecSpanMgrData[] GetRecSpanData(UInt16 recording)
        {
            if (recording >= m_spans.Length)
            {
                return null;
            }
            return m_spans[recording];
        }

        /// <summary>
        /// Matches only on storage address, target index and lun, taking the first hit, unlike
        /// CompareTo which also checks the span manager; returns null when the slot is empty or
        /// nothing matches.
        /// </summary>
        public RecSpanMgrData GetRecSpanData(UInt16 recording, StorageList.StorageDescriptor sd) 
        {
            RecSpanMgrData ret = null;
            RecSpanMgrData[] recData = GetRecSpanData(recording);

            if (recData == null)
                return ret;

            foreach (RecSpanMgrData data in recData)
            {
                if (data.storageIp == sd.ipAddress && data.targetIdx == sd.targetIdx && data.lun == sd.lun)
                    return data;
            }

            return ret;
        }

        //@param recording - 1 or 2 !!
        public void ReadRecSpanData(UInt16 recording)
        {
            // Out-of-range values are clamped, so 0 reads descriptor 1 and 7 reads descriptor 2.
            if (recording < 1)
                recording = 1;
            if (recording > 2)
                recording = 2;

            // The answer arrives in OnValueResponseRead, which caches it and raises
            // RecSpanReadDone.
            m_device.ReadDeviceValue((OpCode)0x0a360c30, recording, new ValueOptions(OnValueResponseRead, this));
        }

        //@param recording - 1 or 2!!
        public void WriteRecSpanData(IDynControl ctrl, UInt16 recording, RecSpanMgrData[] info)
        {
            if (recording < 1)
                recording = 1;
            if (recording >2)
                recording = 2;
          
            // Each entry fills its own 16-byte block, so two entries give a 32-byte buffer with
            // entry 1 at offset 16; an empty array sends an empty buffer.
            byte[] buf = new byte[info.Length * RecSpanMgrData.len];

            for(int i = 0; i < info.Length; i++)
            {
                info[i].ToByteArray().CopyTo(buf, i * RecSpanMgrData.len);
            }

            // info rides along as the request tag; completion is reported through
            // OnValueResponseWrite and RecSpanWriteDone.
            m_device.WriteDeviceValue((OpCode)0x0a360c31, recording, buf, new ValueOptions(ctrl, OnValueResponseWrite, info));
        }

        /// <summary>
        /// Holds one remote device address and the iSCSI values read from that device over a
        /// separate RCP connection.
        /// </summary>
        public class RemoteDevice
        {
            public delegate void SecondaryDataReadDoneHandler(RemoteDevice sender, bool success, RemoteDevice device);
            public delegate void SecondaryDataWriteDoneHandler(RemoteDevice sender, bool success, RemoteDevice device);

            const OpCode CONF_ISCSI_INITIATOR_NAME = (OpCode)0x09d81030;
            const OpCode CONF_ISCSI_TARGET_PWD_WRITE = (OpCode)0x09ce1031;
            const OpCode CONF_ISCSI_TARGET_PWD_READ = (OpCode)0x09ce1030;
            /// <summary>
            /// Internal so that other code in the assembly can reuse the same opcode.
            /// </summary>
            internal const OpCode CONF_REC_MGNT_READ = (OpCode)0x0a890130;

            private string ip;
            private int idx;
            private string initiatorName;
            private string password;
            private StorageList.ManagementMode state;

            public string IpAddress { get { return ip; } set { ip = value; } }
            public int Index { get { return idx; } }
            public string Password { get { return password; } set { password = value; } }
            public string InitiatorName { get { return initiatorName; } }
            public StorageList.ManagementMode Mode { get { return state; } }

            public RemoteDevice(string ip, int idx) 
            { 
                this.ip = ip;
                this.idx = idx;

                NetUtil.CleanIpAddress(ref this.ip);
            }

            public event SecondaryDataReadDoneHandler SecondaryDataReadDone;
            /// <summary>
            /// Shared by the read and write paths: both compare received plus failed answers with
            /// valuesToTransmit to decide when to report.
            /// </summary>
            int valuesReceived;
            int valuesRWError;
            int valuesToTransmit;

            /// <summary>
            /// Sends three requests whose answers each arrive in CallbackRead;
            /// SecondaryDataReadDone fires once all three have answered.
            /// </summary>
            public void ReadSecondaryData()
            {
                valuesToTransmit = 3;
                // With no usable address nothing is sent, the values are cleared and success is
                // reported at once.
                if (ip.Equals("0.0.0.0") || ip.Length == 0)
                {
                    initiatorName = "";
                    password = "";
                    if (SecondaryDataReadDone != null)
                    {
                        SecondaryDataReadDone(this, true, this);
                    }
                }
                else
                {
                    // valuesReceived survives from the previous read, so after a read where all
                    // three values came back, a new call reports done without new requests.
                    if (valuesReceived < valuesToTransmit)
                    {
                        RcpClient client = new RcpClient(ip, RcppUtil.GetSessionID());
                        // Counters are reset only here, before the requests go out, so callbacks
                        // from this round count from zero.
                        valuesReceived = valuesRWError = 0;
                        RcpCallback cb = new RcpCallback(this.CallbackRead);
                        // All three requests use the same callback and a timeout of 5000; their
                        // answers may arrive in any order.
                        client.sendRequest(5000, CONF_ISCSI_INITIATOR_NAME, cb, this);
                        client.sendRequest(5000, CONF_ISCSI_TARGET_PWD_READ, cb, this);
                        client.sendRequest(5000, CONF_REC_MGNT_READ, cb, this);
                    }
                    else
                    {
                        if (SecondaryDataReadDone != null)
                        {
                            SecondaryDataReadDone(this, true, this);
                        }
                    }
                }          
            }

            /// <summary>
            /// Stores the value named by the answer's opcode when action is 1, otherwise counts an
            /// error.
            /// </summary>
            private void CallbackRead(object sender, RcpHeader header, RcpInputStream input)
            {
                bool isOk = (header.action == 1);
                if (isOk)
                {   
                    switch (header.opCode)
                    {
                        case CONF_ISCSI_INITIATOR_NAME:
                            initiatorName = input.readString();
                            valuesReceived++;
                            break;
                        case CONF_ISCSI_TARGET_PWD_READ:
                            password = input.readString();
                            valuesReceived++;
                            break;
                        case CONF_REC_MGNT_READ:
                            state = (StorageList.ManagementMode)input.readOctet();
                            valuesReceived++;
                            break;
                    }
                }
                else
                {
                    valuesRWError++;
                }          

                // Raised only by the answer that completes the count; the success it passes is
                // that answer's own, not the result of all three.
                if (SecondaryDataReadDone != null && ((valuesReceived + valuesRWError) == valuesToTransmit) )
                {
                    SecondaryDataReadDone(this, isOk, this);
                }
            }

            public event SecondaryDataWriteDoneHandler SecondaryDataWriteDone;

          
            /// <summary>
            /// Sends only the password; with no usable address, success is reported without a
            /// request.
            /// </summary>
            public void WriteSecondaryData()
            {
                valuesToTransmit = 1;
                valuesReceived = valuesRWError = 0;
                if (ip.Equals("0.0.0.0") || ip.Length == 0)
                {
                    if (SecondaryDataWriteDone != null)
                    {
                        SecondaryDataWriteDone(this, true, this);
                    }
                }
                else
                {                   
                    RcpClient client = new RcpClient(ip, RcppUtil.GetSessionID());
                    RcpCallback cb = new RcpCallback(this.CallbackWrite);
                    RcpOutputStream output = new RcpOutputStream();
                    output.writeString(password);
                    client.sendRequest(5000, CONF_ISCSI_TARGET_PWD_WRITE, output, cb, this);
                }
            }

            /// <summary>
            /// Counts the single write answer and raises SecondaryDataWriteDone once it is in.
            /// </summary>
            private void CallbackWrite(object sender, RcpHeader header, RcpInputStream input)
            {
                bool isOk = (header.action == 1);
                if (isOk)
                {
                    valuesReceived++;
                    OpCode opCode = header.opCode;
                    if (opCode == CONF_ISCSI_TARGET_PWD_READ)
                    {
                        password = input.readString();                        
                    }
                }
                else
                {
                    valuesRWError++;
                }

                if (SecondaryDataWriteDone != null && ((valuesReceived + valuesRWError) == valuesToTransmit))
                {
                    SecondaryDataWriteDone(this, isOk, this);
                }
            }
        }

        #region FailoverDevice
        public delegate void RemoteDeviceReadDoneHandler(RecSpanManager sender, bool success, RemoteDevice[] rDevices);
        public delegate void RemoteDeviceWriteDoneHandler(RecSpanManager sender, bool success, RemoteDevice rDevice);

        public event RemoteDeviceReadDoneHandler RemoteDeviceReadDone;
        public event RemoteDeviceWriteDoneHandler RemoteDeviceWriteDone;

        /// <summary>
        /// Filled by address answers at index descriptor-1; m_receivedIps and m_receivedInitiators
        /// count answers against its length.
        /// </summary>
        RemoteDevice[] m_remoteDevices;
        int m_receivedIps;
        int m_receivedInitiators;
        bool m_readSecondary;
        /// <summary>
        /// Requests one address per descriptor from 1 to num. num is capped at 8; with num 0 no
        /// request goes out and no event is raised.
        /// </summary>
        public void ReadRemoteDeviceInfo(ushort num, bool readSecondary)
        {
            if (num > 8)
                num = 8;

            m_readSecondary = readSecondary;
            m_remoteDevices = new RemoteDevice[num];
            m_receivedIps = m_receivedInitiators =0;
            //read num RemoteDevice IP addresses...
            for (ushort recording = 1; recording <= num; recording++)
            {
                m_device.ReadDeviceValue((OpCode)0x0a851030, recording, new ValueOptions(OnValueResponseRead, this));
            }

        }

        /// <summary>
        /// num outside 1 to 8 is ignored with no event; rd is the request tag, returned to the
        /// handler through vo.Tag.
        /// </summary>
        public void WriteRemoteDeviceInfo(ushort num, RemoteDevice rd)
        {
            if (num < 1 || num > 8)
                return;

            m_device.WriteDeviceValue((OpCode)0x0a851031, num, rd.IpAddress, new ValueOptions(OnValueResponseWrite, rd));          
        }

        /// <summary>
        /// Counts each device's finished secondary read and reports all devices once every one has
        /// answered, passing true whatever each device's own result was.
        /// </summary>
        private void OnInitiatorNameReceived(RemoteDevice sender, bool success, RemoteDevice device )
        {
            m_receivedInitiators++;
            if (RemoteDeviceReadDone != null && m_receivedInitiators == m_remoteDevices.Length)
                RemoteDeviceReadDone(this, true, m_remoteDevices);
        }

        /// <summary>
        /// Answers of the span list (recording 1 or 2 as descriptor, kept in slot 0 or 1) and of
        /// the remote device addresses (slots 1 to 8). When the last address is in, the secondary
        /// data of each remote device is read if asked for, else the read is reported done.
        /// </summary>
        private void OnValueResponseRead(string id, object val, ValueOptions vo)
        {
            // The descriptor number of the answer: the recording for span answers and the remote
            // device number for address answers.
            int numDescr = RcppUtil.GetValueNumDescr(id);
            if (RcppUtil.IsEqualTag(id, (OpCode)0x0a360c30))
            {
                // An error answer yields an empty span array, but RecSpanReadDone is still raised
                // with success false.
                byte[] data = vo.Error ? null : val as byte[];
                // Any trailing bytes short of a full entry are dropped, so a 50-byte answer gives
                // three entries.
                RecSpanMgrData[] spans = new RecSpanMgrData[data == null ? 0 : data.Length / RecSpanMgrData.len];
                for (int i = 0; i < spans.Length; i++)
                {
                    spans[i] = RecSpanMgrData.FromByteArray(data, i * RecSpanMgrData.len);
                    spans[i].recording = (ushort)numDescr;
                }
                // Only a successful answer for descriptor 1 or 2 replaces the cached slot.
                if (!vo.Error && numDescr >= 1 && numDescr <= m_spans.Length)
                    m_spans[numDescr - 1] = spans;
                if (RecSpanReadDone != null)
                    RecSpanReadDone(this, !vo.Error, spans, (ushort)numDescr, m_device);
            }
            else if (RcppUtil.IsEqualTag(id, (OpCode)0x0a851030) && numDescr >= 1 && numDescr <= m_remoteDevices.Length)
            {
                // A failed or empty answer still fills the slot, with an empty address, so the
                // count can complete; that device then reports its secondary read at once.
                m_remoteDevices[numDescr - 1] = new RemoteDevice(vo.Error || val == null ? "" : val.ToString(), numDescr);
                // Only the last address answer goes on past this point.
                if (++m_receivedIps < m_remoteDevices.Length)
                    return;
                if (!m_readSecondary)
                {
                    if (RemoteDeviceReadDone != null)
                        RemoteDeviceReadDone(this, true, m_remoteDevices);
                    return;
                }
                // Each device's completion goes to OnInitiatorNameReceived, which raises
                // RemoteDeviceReadDone after the last one.
                foreach (RemoteDevice rd in m_remoteDevices)
                {
                    rd.SecondaryDataReadDone += OnInitiatorNameReceived;
                    rd.ReadSecondaryData();
                }
            }
        }

        /// <summary>
        /// Tells span list writes from address writes by the tag of the answer.
        /// </summary>
        private void OnValueResponseWrite(string id, object val, ValueOptions vo)
        {
            if (RcppUtil.IsEqualTag(id, (OpCode)0x0a360c31))
            {
                // Reports success from the answer's error flag and passes an empty array, not the
                // written entries.
                if (RecSpanWriteDone != null)
                    RecSpanWriteDone(this, !vo.Error, new RecSpanMgrData[0], m_device);
            }
            else if (RcppUtil.IsEqualTag(id, (OpCode)0x0a851031))
            {
                if (RemoteDeviceWriteDone != null)
                    RemoteDeviceWriteDone(this, !vo.Error, vo.Tag as RemoteDevice);
            }
        }
        #endregion


    }
}
