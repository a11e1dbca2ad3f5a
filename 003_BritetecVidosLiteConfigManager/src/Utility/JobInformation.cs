/*
 * Requests the storage job list from the connected system device over RCP and turns the reply into
 * IJob objects for listeners. RequestJobInfo picks the request format by firmware version. Newer
 * devices get an entity-list request, answered with JobV3 records built property by property;
 * older ones get a fixed request, answered with 52-byte Job records. Both replies arrive in
 * RcpCallback, which tells them apart by opcode and parses them. It then raises JobInfoReceived
 * with only the format jobs, or JobInfoError when the device reports failure. The static helpers
 * turn error codes, IP bytes and LUN type strings into display values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Windows.Forms;
using Britetec.Util;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class JobInformation
    {
        /// <summary>
        /// Timeout passed to both sendRequest calls in RequestJobInfo.
        /// </summary>
        const int TIMEOUT = 5000;

        /// <summary>
        /// Status bytes from the reply are cast to this type unchecked, so a value not listed here
        /// still comes through as an unnamed JobStatus.
        /// </summary>
        public enum JobStatus
        {
            Irrelevant = 0,
            Pending = 11,
            Error = 75,
            Finished = 101,
            Canceled = 102,
            Active = 105
        }
        /// <summary>
        /// Legacy job type codes; RcpCallback compares each job's JobType byte with Format (1) to
        /// decide what listeners receive.
        /// </summary>
        public enum JobType : byte
        {
            All = 0,
            Format = 1,
            Backup = 2,
            ANR = 3,
            PeriodicBackup = 4
        }

        /// <summary>
        /// Type codes of the V3 format. Format is 1 here too, so the single Format filter in
        /// RcpCallback serves both formats.
        /// </summary>
        public enum JobTypeV3 : byte
        {
            All = 0,
            Format = 1,
            Reorganize = 4,
            Relocation = 5,
            Export = 6
        }

        public enum LunType
        {
            Standard = 0,
            Transient = 1,
            ReadOnly = 2,
            Backup = 3,
            Unknown = 0xff
        }

        /// <summary>
        /// Legacy records carry this as one octet and V3 records as two bytes, both cast unchecked.
        /// RcpResponseTimeout (0x100) does not fit in one byte, so a legacy record cannot produce
        /// it.
        /// </summary>
        public enum ErrorCode
        {
            ErrorNone = 0,
            ErrorUnknown = 113,
            ErrorAddFormatJob = 114,
            ErrorAddBackupJob = 115,
            ErrorBackup = 116,
            ErrorSourceLunNotFound = 117,
            ErrorBackupLunNotFound = 118,
            ErrorCameraNotFound = 119,
            ErrorTrackNotFound = 120,
            ErrorBlockAllocation = 121,
            ErrorBackupJobNotFound = 129,
            ErrorDeviceNotInANRMode = 130,
            ErrorSourceLunNotOnline = 131,
            ErrorAddANRJob = 132,
            ErrorAddANRJobWithIdenticalInterval = 133,
            ErrorFormatRunning = 134,
            RcpResponseTimeout = 0x100,
        }

        /// <summary>
        /// Common view of a job in either reply format, so JobInfoReceived listeners need not know
        /// which firmware answered.
        /// </summary>
        public interface IJob
        {
            uint JobID { get; }
            string LunKey { get; }
            byte JobType { get; }
            JobStatus Status { get; }
            ErrorCode ErrorCode { get; }
            ushort DetailedErrorCode { get; }
            byte Progress { get; }
            uint LastExecutionTime { get; }
        }

        /// <summary>
        /// One legacy job record, filled field by field by ParseJob.
        /// </summary>
        public class Job : IJob
        {
            public uint JobID { get { return job_id; } }
            public string LunKey { get { return lun_key; } }
            public byte JobType { get { return (byte)job_type; } }
            public JobStatus Status { get { return status; } }
            public ErrorCode ErrorCode { get { return error_code; } }
            /// <summary>
            /// Legacy records carry no detailed error code or last execution time, so both read as
            /// 0.
            /// </summary>
            public ushort DetailedErrorCode { get { return 0; } }

            public byte Progress { get { return progress; } }
            public uint LastExecutionTime { get { return 0; } }

            /// <summary>
            /// Byte size of one legacy record. It is 4 (IP) + 4 (ID) + 2 (type) + 4 (iSCSI IP) + 1
            /// (target) + 1 (LUN) + 2 (span) + 1 (reserved) + 2 (track) + 16 (four times and
            /// counters) + 3 (progress, status, error) + 12 (trailing) = 52.
            /// </summary>
            public const int len = 52;

            public string vrm_ip;
            public uint job_id;
            public JobType job_type;
            public string iscsi_ip;         
            public byte target;
            public byte lun;
            public ushort span_idx;
            public ushort track_id;
            public uint start_time;
            public uint stop_time;
            public uint data_rate;
            public uint kb_copied;
            public byte progress;
            public JobStatus status;
            public ErrorCode error_code;

            /// <summary>
            /// Opcode of the legacy job list request, parsed from hex once; RcpCallback compares
            /// the reply header's opcode with it.
            /// </summary>
            public static OpCode OpCode = (OpCode)Convert.ToUInt32("d0120c30", 16);

            /// <summary>
            /// Joins iSCSI IP, target and LUN with underscores, so target 1 and LUN 2 give
            /// "&lt;ip&gt;_1_2". JobV3 builds the same shape from its Destination property.
            /// </summary>
            public string lun_key
            {
                get
                {
                    return iscsi_ip + "_" + target.ToString() + "_" + lun.ToString();
                }
            }
        }

        /// <summary>
        /// A job from the entity-list format, where each record is a run of id/length/value
        /// properties rather than a fixed layout.
        /// </summary>
        public class JobV3 : IJob
        {
            /// <summary>
            /// Wire property ids. After JobType = 3 the values count up: Progress is 4, Status 5,
            /// ErrorCode 6, DetailedErrorCode 7 and LastExecutionTime 8, while Destination is 32.
            /// </summary>
            public enum Properties : ushort
            {
                JobID = 1,
                JobType = 3,
                Progress,
                Status,
                ErrorCode,
                DetailedErrorCode,
                LastExecutionTime,
                Destination = 32
            }

            public static ushort[] AllProperties
            {
                // Builds a new array on each read with all eight property ids; RequestJobInfo asks
                // for all of them.
                get
                {
                    ushort[] properties =
                    {
                        (ushort)Properties.JobID,
                        (ushort)Properties.JobType,
                        (ushort)Properties.Progress,
                        (ushort)Properties.Status,
                        (ushort)Properties.ErrorCode,
                        (ushort)Properties.DetailedErrorCode,
                        (ushort)Properties.LastExecutionTime,
                        (ushort)Properties.Destination,
                    };
                    return properties;
                }
            }

            public uint m_jobId;
            public byte m_jobType;
            public byte m_progress;
            public JobStatus m_status;
            public ErrorCode m_errorCode;
            public ushort m_detailedErrorCode;
            public uint m_lastExecutionTime;
            public string m_lunKey;

            public uint JobID { get { return m_jobId; } }
            public string LunKey { get { return m_lunKey; } }
            public byte JobType { get { return m_jobType; } }
            public JobStatus Status { get { return m_status; } }
            public ErrorCode ErrorCode { get { return m_errorCode; } }
            public ushort DetailedErrorCode { get { return m_detailedErrorCode; } }
            public byte Progress { get { return m_progress; } }
            public uint LastExecutionTime { get { return m_lastExecutionTime; } }

            /// <summary>
            /// Expected byte length of each property; Parse rejects any property whose announced
            /// length differs. Destination's 6 bytes are a 4-byte IP, a target octet and a LUN
            /// octet.
            /// </summary>
            public Dictionary<Properties, int> PropertiesLength = new Dictionary<Properties, int>
            {
                { Properties.JobID, 4 },
                { Properties.JobType, 2 },
                { Properties.Progress, 1 },
                { Properties.Status, 1 },
                { Properties.ErrorCode, 2 },
                { Properties.DetailedErrorCode, 1 },
                { Properties.LastExecutionTime, 4 },
                { Properties.Destination, 6 },
            };

            /// <summary>
            /// Opcode of the entity-list job request, parsed from hex once and matched against
            /// reply headers in RcpCallback.
            /// </summary>
            public static OpCode OpCode = (OpCode)Convert.ToUInt32("d0340c30", 16);

            /// <summary>
            /// Reads exactly the bytes of one property value into the matching field, so the stream
            /// stays aligned for the next id/length pair.
            /// </summary>
            private void SetProperty(ushort id, ushort len, RcpInputStream response)
            {
                switch((Properties)id)
                {
                    case Properties.JobID:
                        m_jobId = response.readULong();
                        break;
                    case Properties.JobType:
                        // JobType arrives as two bytes and is narrowed to a byte.
                        m_jobType = (byte)response.readUShort();
                        break;
                    case Properties.Progress:
                        m_progress = response.readOctet();
                        break;
                    case Properties.ErrorCode:
                        m_errorCode = (ErrorCode)response.readUShort();
                        break;
                    case Properties.DetailedErrorCode:
                        m_detailedErrorCode = (byte)response.readOctet();
                        break;
                    case Properties.Status:
                        m_status = (JobStatus)response.readOctet();
                        break;
                    case Properties.LastExecutionTime:
                        m_lastExecutionTime = response.readULong();
                        break;
                    case Properties.Destination:
                        {
                            byte[] IPBytes = new byte[4];
                            response.read(IPBytes, 0, 4);
                            // Arguments are evaluated left to right, so the target octet is read
                            // before the LUN octet.
                            m_lunKey = String.Format("{0}_{1}_{2}", ParseIP(IPBytes, 0), (response.readOctet()).ToString(), (response.readOctet()).ToString());
                        }
                        break;
                    default:
                        // Consumes len bytes of a property with no field, so the next pair is read
                        // from the right place.
                        byte[] DummyMemory = new byte[len];
                        response.read(DummyMemory, 0, len);
                        break;
                }
            }


            /// <summary>
            /// Fills this instance from one entity record and returns it. A leading ushort is read
            /// and not used. Then one id/length pair is read per entry in elr.Properties. An id
            /// that is not a known Properties value, was not requested or has no length entry
            /// throws, as does a length that does not match the table, and the exception leaves
            /// RcpCallback.
            /// </summary>
            public JobV3 Parse(RcpInputStream response, EntityListRequest elr)
            {
                response.readUShort();
                for (int i = 0; i < elr.Properties.Count; i++)
                {
                    ushort PropertyID = response.readUShort();
                    ushort PropertyLen = response.readUShort();
                    if (!Enum.IsDefined(typeof(Properties), PropertyID) || !elr.Properties.Contains(PropertyID) || !PropertiesLength.ContainsKey((Properties)PropertyID) || PropertiesLength[(Properties)PropertyID] != PropertyLen)
                    {
                        throw new Exception();
                    }
                    SetProperty(PropertyID, PropertyLen, response);
                }
                return this;
            }
        }

        public event JobInfoReceivedHandler JobInfoReceived;
        public delegate void JobInfoReceivedHandler(IEnumerable<IJob> jobs, OpCode opCode);

        public event JobInfoErrorHandler JobInfoError;
        public delegate void JobInfoErrorHandler();

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("TargetEditorCtrl", text);
        }

        public JobInformation()
        {            
        }
        public void RequestJobInfo(byte type)
        {
            // Without a system-devices resource view there is no device to ask, so the call does
            // nothing.
            IFormsResourceView ConnectedRessource = GlobalState.Instance.MainViewResource.GetFormsIResourceView(Resources.CM_Resource.SystemDevices);
            if (ConnectedRessource == null) return;
            RcpClient client = ConnectedRessource.CurrentISystemConfig.Device.RcppDeviceClass.Client;
            RcpOutputStream request = null;

            if (client == null)
            {
                Logger.Log("JobInformation", "Failed to request job information.");
                return;
            }

            // Devices whose firmware version compares >= 768 get the entity-list request; all
            // others get the legacy request.
            if (RcppUtil.IsDeviceFirmwareVersion(ConnectedRessource.CurrentISystemConfig.Device, ">=", 768u))
            {
                EntityListRequest elr = new EntityListRequest(type, JobV3.AllProperties);
                byte[] elrByteArray = elr.Payload;
                request = new RcpOutputStream();
                request.write(elrByteArray, 0, elrByteArray.Length);
                // The EntityListRequest is passed as the callback context so RcpCallback can parse
                // the reply against the properties that were requested.
                client.sendRequest(TIMEOUT, JobV3.OpCode, request, new RcpCallback(RcpCallback), elr);
            }
            else
            {
                request = new RcpOutputStream();
                // Legacy request body: the job type as a ushort, followed by a zero ushort.
                request.writeUShort((ushort)type);
                request.writeUShort(0);
                client.sendRequest(TIMEOUT, Job.OpCode, request, new RcpCallback(RcpCallback), this);
            }
        }

        /// <summary>
        /// Handles both reply formats, told apart by the header opcode; any action other than
        /// Success raises JobInfoError if it has subscribers.
        /// </summary>
        void RcpCallback(object o, RcpHeader h, RcpInputStream response)
        {
            if (h.action == (int)Britetec.RcpPlus.Action.Success)
            {
                int numBytes = response.available();
                List<IJob> jobs = new List<IJob>();

                if (h.opCode == JobInformation.Job.OpCode)
                {
                    // Integer division drops a partial trailing record: 110 bytes gives 2 records
                    // and leaves 6 bytes unread. The available() check in the loop also stops
                    // early if the stream runs short.
                    int numberOfEntries = numBytes/Job.len;
                    
                    for (int i = 0; i < numberOfEntries && response.available() >= JobInformation.Job.len; i++)
                    {
                        Job job = ParseJob(response);

                        // Only add the job to the list, if it has been started
                        if (job.job_id > 0)
                        {
                            jobs.Add(job);
                        }
                    }
                }

                if (h.opCode == JobV3.OpCode)
                {
                    // The V3 request passed its EntityListRequest as context; without it the reply
                    // cannot be checked, so JobInfoError is raised instead.
                    EntityListRequest elr = o as EntityListRequest;
                    if(elr == null)
                    {
                        JobInfoError();
                        return;
                    }
                    // Order matters: the request object reads its part of the reply before the
                    // list count and per-entity length are read.
                    elr.Parse(response, true);
                    ushort ListCount = response.readUShort();
                    ushort EntitiyLength = response.readUShort();
                    // Each of the ListCount entities is parsed by a fresh JobV3; a malformed
                    // entity throws out of this method and no event is raised.
                    for (int i = 0; i < ListCount; i++)
                    {
                        jobs.Add(new JobV3().Parse(response, elr));
                    }
                }

                if (JobInfoReceived != null)
                {
                    // Only format jobs reach listeners. The filter is lazy and runs when the
                    // handler enumerates it, and the opcode tells the handler which format was
                    // parsed.
                    JobInfoReceived(jobs.Where(j => { return j.JobType == (byte)JobType.Format; }), h.opCode);
                }
            }
            else
            {
                if (JobInfoError != null)
                {
                    JobInfoError();
                }
            }
        }

        /// <summary>
        /// Known codes map to translated texts; any other value falls back to its enum name, or to
        /// its number if the value has no name.
        /// </summary>
        public static string ErrorCodeToString(ErrorCode errorcode)
        {
            switch(errorcode)
            {
                case ErrorCode.ErrorNone: return tr("Ready");
                case ErrorCode.ErrorUnknown: return tr("Unknown");
                case ErrorCode.ErrorAddFormatJob: return tr("Adding of job not possible");
                case ErrorCode.ErrorSourceLunNotFound: return tr("Source LUN not found");
                case ErrorCode.ErrorBackupLunNotFound: return tr("Backup LUN not found");
                case ErrorCode.ErrorTrackNotFound: return tr("Track not found");
                case ErrorCode.ErrorCameraNotFound: return tr("Camera not found");
                case ErrorCode.ErrorFormatRunning: return tr("Error while formatting");
            }
            return errorcode.ToString();
        }

        /// <summary>
        /// Reads one 52-byte legacy record field by field; every read advances the stream, so the
        /// order of these lines is the record layout.
        /// </summary>
        Job ParseJob(RcpInputStream response)
        {
            // One 4-byte buffer is reused for both IP fields.
            byte[] bytes = new byte[4];
            Job job = new Job();
            response.read(bytes, 0, 4);
            job.vrm_ip = ParseIP(bytes, 0);
            job.job_id = (uint)response.readInt();
            job.job_type = (JobType)(byte)response.readUShort();
            response.read(bytes, 0, 4);
            job.iscsi_ip = ParseIP(bytes, 0);
            job.target = response.readOctet();
            job.lun = response.readOctet();
            job.span_idx = (ushort)response.readUShort();
            response.readOctet(); //reserved
            job.track_id = (ushort)response.readUShort();
            job.start_time = (uint)response.readInt();
            job.stop_time = (uint)response.readInt();
            job.data_rate = (uint)response.readInt();
            job.kb_copied = (uint)response.readInt();
            job.progress = response.readOctet();
            job.status = (JobStatus)response.readOctet();
            job.error_code = (ErrorCode)response.readOctet();
            // The last 12 bytes of the record are read and discarded so the stream reaches the
            // next record.
            response.readInt();
            response.readInt();
            response.readInt();
            
            return job;
        }

        /// <summary>
        /// Formats four bytes starting at offset as dotted decimal; data must hold at least offset
        /// + 4 bytes.
        /// </summary>
        public static string ParseIP(byte[] data, int offset)
        {
            return String.Format("{0}.{1}.{2}.{3}", data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
        }

        /// <summary>
        /// A numeric string is cast to LunType without checking that the number names a member.
        /// Null or non-numeric text, or a number above 65535, gives Unknown.
        /// </summary>
        public static LunType LunTypeFromString(string type)
        {
            ushort lunType;
            if (ushort.TryParse(type, out lunType)) return (LunType)lunType;
            return LunType.Unknown;
        }
    }
}
