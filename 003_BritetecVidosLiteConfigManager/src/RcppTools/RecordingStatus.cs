/*
 * Polls recording state from the cameras of every RCPP device and can follow a read with
 * span-switch writes. Read sends, for each camera, a multipath-state read, one recording-status
 * read per RecordingIndex and a backup-recording read, all carrying one RequestTag per device.
 * OnDeviceValueReceived parses replies into that tag; CheckDoneRead raises StatusRead when a
 * device's tag is complete and ReadDone once the number of completed tags matches the number of
 * devices. Span switches requested through ForceSpanSwitchAfterRead are taken into the next Read,
 * written by DoSpanSwitch after StatusRead, and counted down in CheckDoneWrite, which raises
 * SpanSwitch per write and SpanSwitchDone when none are outstanding. The nested structs decode and
 * build the fixed-layout byte payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RecordingStatus
    {
        #region Subclasses

        public struct RecStatus
        {

            /// <summary>
            /// Expects at least 20 bytes: camera, recording index, status and error at 0–3, span IP
            /// at 4–7, target at 8, LUN at 9, span index at 10–11, encrypted flag at 12 and data
            /// rate at 16–19; bytes 13–15 are not read.
            /// </summary>
            public static RecordingStatus.RecStatus FromByteArray(byte[] data)
            {
                RecordingStatus.RecStatus recStatus = new RecordingStatus.RecStatus();
                recStatus.camera = data[0];
                recStatus.recIdx = (RecordingStatus.RecStatus.RecordingIndex)data[1];
                recStatus.status = (RecordingStatus.RecStatus.Status)data[2];
                recStatus.error = (StorageStatus.Error)data[3];
                recStatus.currentRecSpan = new RecordingStatus.RecStatus.CurrentRecSpan();
                recStatus.currentRecSpan.ip = ConvertArray.ToUInt32(data, 4);
                recStatus.currentRecSpan.targetIdx = data[8];
                recStatus.currentRecSpan.lun = data[9];
                recStatus.currentRecSpan.spanIdx = ConvertArray.ToUInt16(data, 10);
                // Only a byte value of exactly 1 counts as encrypted.
                recStatus.encrypted = data[12] == 1;
                recStatus.datarate = ConvertArray.ToUInt32(data, 16);
                return recStatus;
            }

            /// <summary>
            /// Builds a zeroed 20-byte request holding only the camera at byte 0 and the recording
            /// index at byte 1; camera IDs above 255 are truncated by the byte cast.
            /// </summary>
            public static byte[] CreateRequest(RecordingStatus.RecStatus.RecordingIndex recIdx, int camera)
            {
                byte[] numArray = new byte[20];
                numArray[0] = (byte)camera;
                numArray[1] = (byte)recIdx;
                return numArray;
            }

            /// <summary>
            /// Layout of the 20-byte request: span IP at 0–3, target at 4, LUN at 5, span index at
            /// 6–7, flags at 16–17 and recording index at 18; all other bytes stay zero.
            /// </summary>
            public byte[] CreateSpanSwitchRequest(ushort flags)
            {
                byte[] numArray = new byte[20];
                ConvertArray.ToUInt32Arr(this.currentRecSpan.ip).CopyTo(numArray, 0);
                numArray[4] = this.currentRecSpan.targetIdx;
                numArray[5] = this.currentRecSpan.lun;
                ConvertArray.ToUInt16Arr(this.currentRecSpan.spanIdx).CopyTo(numArray, 6);
                ConvertArray.ToUInt16Arr(flags).CopyTo(numArray, 16);
                numArray[18] = (byte)this.recIdx;
                return numArray;
            }

            public static string StatusToString(RecordingStatus.RecStatus.Status s)
            {
                switch (s)
                {
                    case RecordingStatus.RecStatus.Status.OFFLINE:
                        return RecordingStatus.tr("Offline");
                    case RecordingStatus.RecStatus.Status.IDLE:
                        return RecordingStatus.tr("Idle");
                    case RecordingStatus.RecStatus.Status.PENDING:
                        return RecordingStatus.tr("Pending");
                    case RecordingStatus.RecStatus.Status.RUNNING:
                        return RecordingStatus.tr("Recording");
                    case RecordingStatus.RecStatus.Status.ERROR:
                        return "Error";
                    default:
                        return s.ToString();
                }
            }

            public static string RecordingIdxToString(RecordingStatus.RecStatus s)
            {
                string str = "";
                // The lock prefix is only added while an encrypted recording is running.
                if (s.encrypted && s.status == RecordingStatus.RecStatus.Status.RUNNING)
                    str = "🔒 ";
                switch (s.recIdx)
                {
                    case RecordingStatus.RecStatus.RecordingIndex.PRIMARY:
                        return str + RecordingStatus.tr("Recording 1");
                    case RecordingStatus.RecStatus.RecordingIndex.SECONDARY:
                        return str + RecordingStatus.tr("Recording 2");
                    // Unknown indexes fall back to the enum's name or number, without the lock
                    // prefix.
                    default:
                        return s.recIdx.ToString();
                }
            }

            public struct CurrentRecSpan
            {
                public uint ip;
                public byte targetIdx;
                public byte lun;
                public ushort spanIdx;

                public bool IsZero()
                {
                    // True only when the span address, target, LUN and span index are all zero.
                    return this.ip == 0 && this.targetIdx == 0 && this.lun == 0 && this.spanIdx == 0;
                }
            }

            public const ushort len = 20;
            public byte camera;
            public RecordingStatus.RecStatus.RecordingIndex recIdx;
            public RecordingStatus.RecStatus.Status status;
            public StorageStatus.Error error;
            public RecordingStatus.RecStatus.CurrentRecSpan currentRecSpan;
            public uint datarate;
            public bool encrypted;

            public enum RecordingIndex : byte
            {
                PRIMARY = 1,
                SECONDARY = 2,
            }

            public enum Status : byte
            {
                OFFLINE = 1,
                IDLE = 2,
                PENDING = 3,
                RUNNING = 4,
                ERROR = 5,
            }
        }

        public struct BackupRecStatus
        {
            private ushort recIdxLife;
            private ushort recIdxBackup;
            private uint freeMB;
            private uint backupedMB;
            private uint unbackupedMB;
            private uint lostCounter;
            private byte msgTrigger;
            private ushort line;

            public static RecordingStatus.BackupRecStatus FromByteArray(
              byte[] array,
              ushort line)
            {
                RecordingStatus.BackupRecStatus backupRecStatus = new RecordingStatus.BackupRecStatus();
                if (array.Length == 24)
                {
                    backupRecStatus.recIdxLife = ConvertArray.ToUInt16(array, 0);
                    backupRecStatus.recIdxBackup = ConvertArray.ToUInt16(array, 2);
                    backupRecStatus.freeMB = ConvertArray.ToUInt32(array, 4);
                    backupRecStatus.backupedMB = ConvertArray.ToUInt32(array, 8);
                    backupRecStatus.unbackupedMB = ConvertArray.ToUInt32(array, 12);
                    backupRecStatus.lostCounter = ConvertArray.ToUInt32(array, 16);
                    // Byte 20 is the last one read; bytes 21–23 are ignored.
                    backupRecStatus.msgTrigger = array[20];
                    backupRecStatus.line = line;
                }
                return backupRecStatus;
            }

            public static string ANRstatus(
              IEnumerable<RecordingStatus.BackupRecStatus> states,
              ushort line)
            {
                // Picks the first entry for the line (the camera ID used as descriptor in Read);
                // when none matches, the default struct is inactive and the text reports ANR as
                // not configured.
                RecordingStatus.BackupRecStatus state = states.FirstOrDefault(s => s.line == line);
                if (RecordingStatus.BackupRecStatus.IsBackupRecActive(state))
                {
                    uint fillPercent = 0;
                    if (state.unbackupedMB > 0U)
                        fillPercent = 100U / (1U + (state.freeMB + state.backupedMB) / state.unbackupedMB);
                    return string.Format(RecordingStatus.tr("ANR buffer fill level: {0}%"), fillPercent);
                }
                return RecordingStatus.tr("ANR not configured");
            }

            public static bool IsBackupRecActive(RecordingStatus.BackupRecStatus state)
            {
                // Active only when both recording indexes are set and differ from each other.
                if (state.recIdxLife != 0 && state.recIdxBackup != 0)
                    return state.recIdxLife != state.recIdxBackup;
                return false;
            }
        }

        /// <summary>
        /// Accumulates all replies for one device during one Read, and is also passed through the
        /// span-switch writes for that device.
        /// </summary>
        public class RequestTag
        {
            public IDevice device;
            public List<RecordingStatus.RecStatus> recStatus;
            public List<RecordingStatus.BackupRecStatus> backupRecStatus;
            public ConfIscsiMultipathState iscsiMultipathState;
            /// <summary>
            /// Number of recording-status replies expected: the count of RecordingIndex values for
            /// each camera of the device.
            /// </summary>
            public int total;
            /// <summary>
            /// Bit n set means span switch recording n+1 after the read.
            /// </summary>
            public byte requestSpanSwitch;
            public bool switched;
            public bool readDone;
        }

        #endregion

        #region Members
        public const OpCode CONF_SPAN_SWITCH = (OpCode)173214769;
        private const OpCode CONF_REC_STATUS = (OpCode)177933360;
        private const OpCode CONF_BACKUP_REC_STATUS = (OpCode)196348976;
        private const OpCode CONF_ISCSI_MULTIPATH_STATE = (OpCode)202640432;
        /// <summary>
        /// Devices whose reads have completed in the current Read; reset at the start of each Read.
        /// </summary>
        private uint m_numRead;
        /// <summary>
        /// Span-switch writes sent but not yet answered.
        /// </summary>
        private uint m_numWrite = 0;
        /// <summary>
        /// Pending span-switch bitmask for the next Read: bit n is recording n+1, and 255 means
        /// every recording that is currently running.
        /// </summary>
        private volatile byte m_requestSpanSwitch = 0;
        private IIoTarget m_devices;
        #endregion

        #region Special Methods
        public static string tr(string text)
        {
            return Translator.Translate("RecordingStatus", text);
        }
        #endregion

        #region Events
        public event RecordingStatus.StatusReadHandler StatusRead;

        public event EventHandler ReadDone;

        public event RecordingStatus.SpanSwitchHandler SpanSwitch;

        public event EventHandler SpanSwitchDone;
        #endregion

        #region Construction
        public RecordingStatus(IIoTarget devices)
        {
            this.m_devices = devices;
            this.m_numWrite = 0U;
        }
        #endregion

        #region class methods
        public void Read()
        {
            // RecordingIndex has two values, so each camera adds two status requests.
            RecordingStatus.RecStatus.RecordingIndex[] recordingIndexArray = (RecordingStatus.RecStatus.RecordingIndex[])Enum.GetValues(typeof(RecordingStatus.RecStatus.RecordingIndex));
            this.m_numRead = 0U;
            // Captures the pending request and clears it, so each request is acted on by one Read
            // only.
            byte requestSpanSwitch1 = this.m_requestSpanSwitch;
            this.m_requestSpanSwitch = 0;
            RcppDevice rcppDevice = null;
            RecordingStatus.RequestTag requestTag = null;
            foreach (Camera camera in this.m_devices.Cameras)
            {
                // A new tag starts whenever the device changes from the previous camera, so
                // cameras of one device share a tag only when they appear next to each other.
                if (camera.Device != rcppDevice)
                {
                    rcppDevice = camera.Device as RcppDevice;
                    requestTag = new RecordingStatus.RequestTag();
                    requestTag.device = rcppDevice;
                    requestTag.requestSpanSwitch = 0;
                    requestTag.recStatus = new List<RecordingStatus.RecStatus>();
                    requestTag.backupRecStatus = new List<RecordingStatus.BackupRecStatus>();
                }
                requestTag.total += recordingIndexArray.Length;
                // For 255 the mask is built from recordings that are running: a running PRIMARY
                // (1) sets bit 0 and a running SECONDARY (2) sets bit 1, ORed over the device's
                // cameras.
                if (requestSpanSwitch1 == byte.MaxValue)
                {
                    foreach (RecordingStatus.RecStatus.RecordingIndex recordingIndex in recordingIndexArray)
                    {
                        if (rcppDevice.RecordingManager.RecordingRunning((int)recordingIndex - 1, camera.ID))
                            requestTag.requestSpanSwitch |= (byte)(1 << (int)recordingIndex - 1);
                    }
                }
                else
                    requestTag.requestSpanSwitch = requestSpanSwitch1;
                // Requested once per camera with descriptor 0; each reply overwrites the tag's
                // multipath state.
                rcppDevice.ReadDeviceValue(CONF_ISCSI_MULTIPATH_STATE, (ushort)0, new ValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived), requestTag));
                foreach (RecordingStatus.RecStatus.RecordingIndex recordingIndex in recordingIndexArray)
                    rcppDevice.ReadDeviceValue(CONF_REC_STATUS, (ushort)0, RecordingStatus.RecStatus.CreateRequest(recordingIndex, camera.ID), RcppDataType.POctet, new ValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived), requestTag));
                // The camera ID is the descriptor, and it comes back as the line in
                // BackupRecStatus.
                rcppDevice.ReadDeviceValue(CONF_BACKUP_REC_STATUS, (ushort)camera.ID, new ValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived), requestTag));
            }
        }

        public void ForceSpanSwitchAfterRead(byte recording)
        {
            // 255 asks for all running recordings; otherwise recording r sets bit r−1, so
            // recording 2 ORs in 0x02.
            if (recording == byte.MaxValue)
                this.m_requestSpanSwitch = byte.MaxValue;
            else
                this.m_requestSpanSwitch |= (byte)(1 << recording - 1);
        }

        public bool HasOutstandingSpanSwitch()
        {
            return this.m_requestSpanSwitch != 0;
        }

        private void DoSpanSwitch(RecordingStatus.RequestTag rt)
        {
            // A device with no requested bits is left untouched and keeps switched false.
            if (rt.requestSpanSwitch == 0)
                return;
            rt.switched = true;
            // Scans bits 0–7; a set bit n writes to every status entry of the tag whose recording
            // index is n+1, across all of the device's cameras.
            for (int index = 0; index < 8; ++index)
            {
                if ((rt.requestSpanSwitch & 1 << index) != 0)
                {
                    foreach (RecordingStatus.RecStatus recStatus in rt.recStatus)
                    {
                        if ((byte)recStatus.recIdx == (byte)(index + 1))
                        {
                            this.m_numWrite++;
                            // Flags 13 combine FORCE (1), REPLACE_PREMOUNTED (4) and SWITCH_SPAN
                            // (8); the counter is raised before the write so a fast reply cannot
                            // drop it to zero early.
                            rt.device.WriteDeviceValue(CONF_SPAN_SWITCH, (ushort)recStatus.camera, recStatus.CreateSpanSwitchRequest((ushort)13), new ValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueWritten), rt));
                        }
                    }
                }
            }
        }

        private void OnDeviceValueReceived(string id, object val, ValueOptions vo)
        {
            RecordingStatus.RequestTag tag = vo.Tag as RecordingStatus.RequestTag;
            if (RcppUtil.IsEqualTag(id, CONF_REC_STATUS))
            {
                // A missing reply still adds an entry, marked with camera 255, so the count can
                // reach total and the read can finish.
                if (val != null)
                    tag.recStatus.Add(RecordingStatus.RecStatus.FromByteArray((byte[])val));
                else
                    tag.recStatus.Add(new RecordingStatus.RecStatus()
                    {
                        camera = byte.MaxValue
                    });
                this.CheckDoneRead(tag);
            }
            if (RcppUtil.IsEqualTag(id, CONF_BACKUP_REC_STATUS))
            {
                RecordingStatus.BackupRecStatus backupRecStatus = new RecordingStatus.BackupRecStatus();
                // A null reply adds a default, inactive entry for the same reason.
                if (val != null)
                    backupRecStatus = RecordingStatus.BackupRecStatus.FromByteArray((byte[])val, (ushort)RcppUtil.GetValueNumDescr(id));
                tag.backupRecStatus.Add(backupRecStatus);
                this.CheckDoneRead(tag);
            }
            // The multipath reply fills state but does not gate completion; CheckDoneRead only
            // counts the two lists.
            if (!RcppUtil.IsEqualTag(id, CONF_ISCSI_MULTIPATH_STATE) || val == null)
                return;
            tag.iscsiMultipathState = new ConfIscsiMultipathState((byte[])val);
            this.CheckDoneRead(tag);
        }

        private void OnDeviceRWError(string id, ValueOptions vo)
        {
            if (!RcppUtil.IsEqualTag(id, CONF_SPAN_SWITCH))
                return;
            RecordingStatus.RequestTag tag = vo.Tag as RecordingStatus.RequestTag;
            // Only errors whose low 16 bits differ from 144 mark the device's switch as failed;
            // either way the write is counted as done.
            if ((vo.Status & 65535) != 144)
                tag.switched = false;
            this.CheckDoneWrite(tag);
        }

        private void CheckDoneRead(RecordingStatus.RequestTag rt)
        {
            // Guards against counting a device twice when more replies arrive after it has
            // completed.
            if (rt.readDone)
                return;
            // Complete when there is one backup entry for each of the device's cameras that is in
            // m_devices.Cameras and one status entry per expected request.
            if (rt.backupRecStatus.Count == rt.device.Camera.Count(c => this.m_devices.Cameras.Contains<ISubDevice>(c.Value)) && rt.recStatus.Count == rt.total)
            {
                rt.readDone = true;
                this.m_numRead++;
                if (StatusRead != null)
                {
                    StatusRead(rt);
                    // Span switches are only written when a StatusRead handler is attached.
                    this.DoSpanSwitch(rt);
                }
                // ReadDone fires once the count of completed device tags equals the number of
                // devices in m_devices.
                if ((long)this.m_numRead != m_devices.Devices.Count<IDevice>() || ReadDone == null)
                    return;
                this.ReadDone(this, new EventArgs());
            }
        }

        private void OnDeviceValueWritten(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                this.OnDeviceRWError(id, vo);
            }
            else
            {
                if (!RcppUtil.IsEqualTag(id, CONF_SPAN_SWITCH))
                    return;
                RecordingStatus.RequestTag tag = vo.Tag as RecordingStatus.RequestTag;
                this.CheckDoneWrite(tag);
            }
        }

        private void CheckDoneWrite(RecordingStatus.RequestTag rt)
        {
            // Called once per answered or failed write, so SpanSwitch fires for each write and not
            // once per device.
            this.m_numWrite--;
            if (SpanSwitch != null)
                SpanSwitch(rt.device, rt.switched);
            // SpanSwitchDone only fires when every outstanding write has been answered.
            if (this.m_numWrite != 0 || this.SpanSwitchDone == null)
                return;
            this.SpanSwitchDone(this, new EventArgs());
        }
        #endregion

        #region delegates
        public delegate void StatusReadHandler(RecordingStatus.RequestTag rt);

        /// <summary>
        /// success is the tag's switched flag, which an error on any write of that device clears.
        /// </summary>
        public delegate void SpanSwitchHandler(IDevice d, bool success);

        public enum SpanSwitchFlags : ushort
        {
            FORCE = 1,
            CHECK_PREMOUNTED = 2,
            REPLACE_PREMOUNTED = 4,
            SWITCH_SPAN = 8,
            ERROR_CHECK_PREMOUNTED = 16384,
            ERROR_CHECK_RECORDING = 32768
        }
        #endregion
    }
}
