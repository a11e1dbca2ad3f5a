/*
 * Watches recording servers on a one-second timer and warns about those whose reply reports status
 * 0, and decodes several binary device formats. CheckStatus queues a server under its device key,
 * and TimerEvent starts an asynchronous read for each queued entry. OnReceived records servers
 * that reply with status 0 and drops the finished entry, and every fourth tick the collected names
 * are shown as one notice. The two static dictionaries are shared by these three methods across
 * threads, and each is locked on itself. RTRcpInputStream, SpanPartitionPropAlarm, StorageReport
 * and TaggedConfig read or build fixed or tag-length-value byte layouts, and TaggedConfig uses the
 * big-endian readers in ArrayMethods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Linq;
using System.Timers;
using Britetec.VidosLite.ConfigManager;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Data = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// All state is static, so every instance shares one timer and one set of dictionaries, and
    /// Dispose on any instance tears down that shared state.
    /// </summary>
    public class RecordingStatusMonitor : IDisposable
    {
        /// <summary>
        /// Looks up UI text with this class as context, so the two message halves in TimerEvent are
        /// translated separately while the server names between them stay untranslated.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("RecordingStatusMonitor", text);
        }

        /// <summary>
        /// Creates the shared timer only once, so later calls do nothing while m_timer is set.
        /// </summary>
        public static void Init()
        {
            //Some time ago, VRM servers had in issue that if a block allocation was ongoin and a recording was triggered, the recording is stored on local memory.
            //This check verifies whether such a constellation takes place (active block allocation + open recording session +stored recordings) and writes an log entry to inform the user.
            if (m_timer == null)
            {
                m_timer = new System.Timers.Timer();
                m_timer.Elapsed += new ElapsedEventHandler(TimerEvent);
                // One second between ticks; with the count of 4 in TimerEvent, notices are flushed
                // about every four ticks plus the time spent in each handler, because the handler
                // stops the timer while it runs.
                m_timer.Interval = 1000; 
                m_timer.Enabled = true; // Start the timer
            }
        }
        /// <summary>
        /// Queues a check for each server config returned for deviceID, keyed first by deviceID and
        /// then by sc.ID. TimerEvent parses the outer key as an IP address and OnReceived looks
        /// entries up by the IP text of the reply, so deviceID has to be that IP string for the
        /// entry to be found.
        /// </summary>
        public static void CheckStatus(string deviceID)
        {
            // The timer thread iterates this dictionary and OnReceived removes from it, so adding
            // entries must happen under the same lock.
            lock (m_recordings)
            {
                List<GenericContainer2<ISystemConfig, SCDevice>> confs = SystemConfigCollection.GetSystemConfigAndSCDevice(deviceID);

                foreach (GenericContainer2<ISystemConfig, SCDevice> conf in confs)
                {
                    ISystemConfig sc = conf.Value1;
                    if (sc != null)
                    {
                        if (sc.Type == SCDBType.Server)
                        {
                            if (sc.Device != null)
                            {
                                // Only servers with SWVersionInt above 544 are queued: a value of
                                // 544 is skipped and 545 is checked.
                                if (sc.Device.SWVersionInt > 544)
                                {
                                    Dictionary<string, RecordingStatus> recordings = null;

                                    // The first server for a device creates both the inner
                                    // dictionary and its first status entry.
                                    if (!m_recordings.TryGetValue(deviceID, out recordings))
                                    {
                                        recordings = new Dictionary<string, RecordingStatus>();
                                        
                                        RecordingStatus recordingStatus = new RecordingStatus();
                                        recordingStatus.StatusProgress = StatusProgressEn.WaitForCheck;
                                        recordings.Add(sc.ID, recordingStatus);
                                        m_recordings.Add(deviceID, recordings);
                                    }
                                    else
                                    {
                                        RecordingStatus recordingStatus = null;
                                        // An existing entry is left as it is, so a repeated call
                                        // never resets a CheckingInProgress entry and never
                                        // triggers a second read for it.
                                        if (!recordings.TryGetValue(sc.ID, out recordingStatus))
                                        {
                                            recordingStatus = new RecordingStatus();
                                            recordingStatus.StatusProgress = StatusProgressEn.WaitForCheck;
                                            recordings.Add(sc.ID, recordingStatus);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer first so that ticks cannot overlap while reads are issued and the notice
        /// is built, and restarts it at the end.
        /// </summary>
        private static void TimerEvent(System.Object source, ElapsedEventArgs e)
        {
            m_timer.Stop();
            lock (m_recordings)
            {
                foreach (KeyValuePair<string, Dictionary<string, RecordingStatus>> kv in m_recordings)
                {
                    foreach (KeyValuePair<string, RecordingStatus> kv2 in kv.Value)
                    {
                        switch (kv2.Value.StatusProgress)
                        {
                            // Only WaitForCheck entries start a read. Setting CheckingInProgress
                            // before the call keeps the next tick from sending a second request
                            // while the reply is still pending.
                            case StatusProgressEn.WaitForCheck:
                                {
                                    // Looks the config up by the inner key stored in CheckStatus.
                                    // If it is gone or has no device, the entry stays WaitForCheck
                                    // and is tried again on the next tick.
                                    ISystemConfig sc = SystemConfigCollection.Get(kv2.Key);
                                    if (sc != null)
                                    {
                                        if (sc.Device != null)
                                        {
                                            kv2.Value.StatusProgress = StatusProgressEn.CheckingInProgress;

                                            // The outer key travels in the Tag so that OnReceived
                                            // can still find the entry when the read fails and no
                                            // reply bytes arrive.
                                            ValueOptions vo = new ValueOptions(OnReceived, kv.Key);

                                            // The reply is handed to OnReceived through vo, and
                                            // the entry is removed only there.
                                            sc.Device.ReadDeviceValue("rcpp:D0200C30n0", Net.NetUtil.GetIpAddressByteArr(kv.Key), RcppDataType.POctet, vo);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // Counts ticks. Ticks 1 to 3 only poll, and tick 4 resets the count to 0 and flushes
            // the collected servers.
            m_tickCount++;
            if (m_tickCount >= 4)
            {
                m_tickCount = 0;
                lock (m_defectiveServers)
                {
                    if (m_defectiveServers.Count > 0)
                    {
                        // Builds a comma-separated list of quoted names, for example 'A','B'.
                        string serverNames = "";
                        foreach (KeyValuePair<string, string> kv in m_defectiveServers)
                        {
                            if (serverNames.Length > 0)
                            {
                                serverNames += ",";
                            }
                            serverNames += "'" + kv.Value + "'";
                        }
                        // Clearing here means each detected server is reported once; a later
                        // CheckStatus and a new status-0 reply can add it again.
                        m_defectiveServers.Clear();
                        // The notice is shown only when MainStartup.m_library is false, but the
                        // list is cleared in either case.
                        if (MainStartup.m_library == false)
                        {
                            string msg = tr("Recordings can only be stored when block allocation has finished.\nBlock allocation is pending for the following VRM servers:") + " " + serverNames + "\n"
                                + tr("To force block allocation click 'Check Now' at General>VRM Settings>Global settings for the respective VRM server.");
                            // Adding the current tick count gives each notice its own key, so
                            // successive notices never share one.
                            FlyingInfoDialogManager.Add("RecordingStatusMonitor_MSG_" + DateTime.Now.Ticks.ToString(), "", msg);
                        }
                    }
                }
            }
            m_timer.Start();
        }

        /// <summary>
        /// Handles a read reply. It gets the IP text either from the reply bytes or from the Tag,
        /// finds the entry by that IP and the device's URL ID, and marks it done. A successful
        /// reply with status 0 records the server for the next notice. The entry is then removed,
        /// and so is its device when no entries are left.
        /// </summary>
        private static void OnReceived(string id, object val, ValueOptions vo)
        {
            string ipAddress = "";
            int status = -1;

            bool ok = !vo.Error;

            if (ok)
            {
                byte[] rcppData = (byte[])val;
                // The status sits at index 11, so the reply needs at least 12 bytes. A shorter
                // successful reply returns before the lock, so its entry is neither marked nor
                // removed.
                if (rcppData != null && rcppData.Length >= 12)
                {
                    // The IP text decoded from offset 0 becomes the outer lookup key, so it must
                    // equal the key that CheckStatus used.
                    ipAddress = Net.NetUtil.GetIpAddressString(rcppData, 0);
                    status = rcppData[11];
                }
                else
                {
                    return;
                }
            }
            else
            {
                // On a failed read the outer key comes from the Tag that TimerEvent set. A null
                // Tag leaves ipAddress empty, and the check below then returns.
                if (vo != null)
                {
                    if (vo.Tag != null)
                    {
                        ipAddress = vo.Tag.ToString();
                        if (ipAddress == null)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            // An empty or all-zero address cannot match a queued device, so no lookup is made.
            if (ipAddress.Length == 0 || ipAddress == "0.0.0.0")
            {
                return;
            }
            lock (m_recordings)
            {
                Dictionary<string, RecordingStatus> recordings = null;
                if (!m_recordings.TryGetValue(ipAddress, out recordings))
                {
                    return;
                }
                if (recordings == null)
                {
                    return;
                }
                RecordingStatus recordingStatus = null;
                // The inner lookup uses vo.Device.URL.ID, so the entry is found only when that ID
                // equals the config ID that CheckStatus used as the key.
                if (!recordings.TryGetValue(vo.Device.URL.ID, out recordingStatus))
                {
                    return;
                }
                if (recordingStatus == null)
                {
                    return;
                }

                recordingStatus.StatusProgress = StatusProgressEn.CheckDone;


                // A failed read only removes the entry. Only a successful reply can mark a server
                // as pending.
                if (ok)
                {
                    switch (status)//0 = Data AT NVRAM; 1 = status 
                    {
                        case 1:
                             break;
                        case 0:
                            lock (m_defectiveServers)
                            {
                                // ContainsKey prevents an exception from a duplicate Add when two
                                // replies report the same server before the next flush.
                                if (!m_defectiveServers.ContainsKey(vo.Device.URL.ID))
                                {
                                    m_defectiveServers.Add(vo.Device.URL.ID, vo.Device.Name);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Removing the entry ends monitoring of this server until CheckStatus queues it
                // again. Removing the empty outer entry lets the next CheckStatus build a fresh
                // one.
                recordings.Remove(vo.Device.URL.ID);
                if (recordings.Count == 0)
                {
                    m_recordings.Remove(ipAddress);
                }
            }
        }
        /// <summary>
        /// The outer key is the device's IP text and the inner key is a server config ID; locked on
        /// itself by all three methods.
        /// </summary>
        private static Dictionary<string, Dictionary<string, RecordingStatus>> m_recordings = new Dictionary<string, Dictionary<string, RecordingStatus>>();
        /// <summary>
        /// Filled by OnReceived and emptied on every fourth tick; guarded by its own lock, which is
        /// taken separately from or inside the m_recordings lock.
        /// </summary>
        private static Dictionary<string, string> m_defectiveServers = new Dictionary<string, string>();//ID => Name

        private static System.Timers.Timer m_timer = null;
        /// <summary>
        /// Touched only inside TimerEvent, and the timer is stopped while that runs, so increments
        /// never overlap.
        /// </summary>
        private static int m_tickCount = 0;

        public class RecordingStatus
        {
            public StatusProgressEn StatusProgress = StatusProgressEn.Unknown;
        }

        /// <summary>
        /// An entry moves from WaitForCheck to CheckingInProgress to CheckDone. Unknown is only the
        /// field default, because CheckStatus always sets WaitForCheck.
        /// </summary>
        public enum StatusProgressEn
        {
            Unknown,
            WaitForCheck,
            CheckingInProgress,
            CheckDone
        }
        /// <summary>
        /// Stops the shared timer, detaches its handler, then clears both dictionaries and sets
        /// them to null.
        /// </summary>
        public void Dispose()
        {
            if(m_timer!=null)
            {
                m_timer.Stop();
                // A new delegate can remove the old one because delegates compare equal by target
                // and method, and TimerEvent is static.
                m_timer.Elapsed -= new ElapsedEventHandler(TimerEvent);
            }
            if(m_recordings!=null)
            {
                foreach(Dictionary<string,RecordingStatus> d in m_recordings.Values)
                {
                    if(d!=null)
                    {
                        d.Clear();
                    }
                }
                m_recordings.Clear();
            }
            m_recordings = null;
            if(m_defectiveServers!=null)
            {
                m_defectiveServers.Clear();
            }
            m_defectiveServers = null;
        }
    }

    /// <summary>
    /// Puts either a live RcpInputStream or a fixed payload behind one reader interface. In stream
    /// mode each typed read first checks that enough bytes are available, and returns 0, false or
    /// "" when they are not. In payload mode nothing is consumed, so each call reads from the
    /// start, and a typed number is returned only when the payload length exactly matches its size.
    /// </summary>
    public class RTRcpInputStream : IRTRcpInputStream
    {
        public RTRcpInputStream() { }
        public RTRcpInputStream(RcpPlus.RcpInputStream rcpInputStream)
        {
            m_rcpInputStream = rcpInputStream;
        }
        public RTRcpInputStream(byte[] payload)
        {
            m_payload = payload;
        }
        
        public int read(byte[] buffer, int index, int count)
        {
            if (m_rcpInputStream != null)
            {
                return m_rcpInputStream.read(buffer, index, count);
            }
            else if (m_payload != null)
            {
                // Copies the whole payload to the start of buffer and ignores index and count, so
                // buffer must be at least as long as the payload or Array.Copy throws.
                Array.Copy(m_payload, buffer, m_payload.Length);
                return m_payload.Length;
            }
            return 0;
        }

        public byte readOctet()
        {
            if (m_rcpInputStream != null)
            {
                if (m_rcpInputStream.available() > 0)
                {
                    return m_rcpInputStream.readOctet();
                }
            }
            else if (m_payload != null)
            {
                if (m_payload.Length == 1)
                {
                    return m_payload[0];
                }
            }
            return 0;
        }

        public bool readFlag()
        {
            if (m_rcpInputStream != null)
            {
                if (m_rcpInputStream.available() > 0)
                {
                    return m_rcpInputStream.readFlag();
                }
            }
            else if (m_payload != null)
            {
                if (m_payload.Length == 1)
                {
                    return Convert.ToBoolean(m_payload[0]);
                }
            }
            return false;
        }

        public UInt16 readUShort()
        {
            if (m_rcpInputStream != null)
            {
                // A ushort needs two bytes, so more than 1 must be available.
                if (m_rcpInputStream.available() > 1)
                {
                    return m_rcpInputStream.readUShort();
                }
            }
            else if (m_payload != null)
            {
                if (m_payload.Length == 2)
                {
                    return ConvertArray.ToUInt16(m_payload, 0);
                }
            }
            return 0;
        }

        public UInt64 readULong()
        {
            if (m_rcpInputStream != null)
            {
                // The stream read takes four bytes, so more than 3 must be available.
                if (m_rcpInputStream.available() > 3)
                {
                    return m_rcpInputStream.readULong();
                }
            }
            else if (m_payload != null)
            {
                if (m_payload.Length == 4)
                {
                    // The payload path decodes exactly four bytes as a UInt32 and widens the value
                    // to UInt64.
                    return ConvertArray.ToUInt32(m_payload, 0);
                }
            }
            return 0;
        }

        public int readInt()
        {
            if (m_rcpInputStream != null)
            {
                if (m_rcpInputStream.available() > 3)
                {
                    return m_rcpInputStream.readInt();
                }
            }
            else if (m_payload != null)
            {
                if (m_payload.Length == 4)
                {
                    return ConvertArray.ToInt32(m_payload, 0);
                }
            }
            return 0;
        }

        public string readWString()
        {
            if (m_rcpInputStream != null)
            {
                if (m_rcpInputStream.available() > 0)
                {
                    return m_rcpInputStream.readWString();
                }
            }
            else if (m_payload != null)
            {
                // A wide string needs at least one two-byte character.
                if (m_payload.Length >= 2)
                {
                    return ConvertArray.ToStringFromUnicode(m_payload);
                }
            }
            return "";
        }

        public string readString()
        {
            if (m_rcpInputStream != null)
            {
                if (m_rcpInputStream.available() > 0)
                {
                    return m_rcpInputStream.readString();
                }
            }
            else if (m_payload != null)
            {
                if (m_payload.Length >= 1)
                {
                    return ConvertArray.ToString(m_payload);
                }
            }
            return "";
        }

        public int available()
        {
            if (m_rcpInputStream != null)
            {
                return m_rcpInputStream.available();
            }
            else if (m_payload != null)
            {
                // The full payload length is reported every time because payload reads never
                // consume bytes.
                return m_payload.Length;
            }
            return 0;
        }

        private RcpPlus.RcpInputStream m_rcpInputStream = null;
        private byte[] m_payload = null;
    }

    /// <summary>
    /// Holds an 8-byte layout: the alarm track count as a UInt32 at offset 0 and the track size in
    /// MB at offset 4. Set ignores null or shorter arrays and keeps the old values; bytes after the
    /// first 8 are ignored. Get writes the same layout back, so the first 8 bytes round-trip
    /// through Set and Get.
    /// </summary>
    public class SpanPartitionPropAlarm
    {
        public UInt32 NumberOfAlarmTracks
        {
            get
            {
                return m_numberOfAlarmTracks;
            }
            set
            {
                m_numberOfAlarmTracks = value;
            }
        }
        public UInt32 AlarmTrackSizeMb
        {
            get
            {
                return m_alarmTrackSizeMb;
            }
            set
            {
                m_alarmTrackSizeMb = value;
            }
        }
        public SpanPartitionPropAlarm() { }
        public SpanPartitionPropAlarm(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            if (arr == null) { return; }
            if (arr.Length < 8) { return; }

            m_numberOfAlarmTracks = ConvertArray.ToUInt32(arr, 0);
            m_alarmTrackSizeMb = ConvertArray.ToUInt32(arr, 4);
        }

        public byte[] Get()
        {
            byte[] arr = new byte[8];
            ConvertArray.FromUInt32(ref arr, 0, m_numberOfAlarmTracks);
            ConvertArray.FromUInt32(ref arr, 4, m_alarmTrackSizeMb);
            return arr;
        }

        private UInt32 m_numberOfAlarmTracks = 0;
        private UInt32 m_alarmTrackSizeMb = 0;
    }

    /// <summary>
    /// Decodes a storage report of at least 16 bytes. Bytes 0 to 3 are type, availability, access
    /// type and IO error. The IO error count and the read and write throughput are UInt32 values at
    /// offsets 4, 8 and 12, followed by 4-byte pairs of iSCSI login data.
    /// </summary>
    public class StorageReport
    {
        public enum TypeEn
        {
            None = 0,
            RAM_Recording = 3,
            iSCSI = 4,
            USB = 5,
            IDE = 8,
            CompactFlash = 9
        }

        public enum AvailabilityEn
        {
            Unknown = 0,
            No = 1,
            Yes = 2
        }

        public enum AccessTypeEn
        {
            Unknown = 0,
            ReadOnly = 1,
            ReadWrite = 2
        }

        public enum IOErrorEn
        {
            None = 0,
            Read = 1,
            Write = 2
        }

        public TypeEn Type
        {
            get
            {
                return m_type;
            }
        }

        public AvailabilityEn Availability
        {
            get
            {
                return m_availability;
            }
        }

        public AccessTypeEn AccessType
        {
            get
            {
                return m_accessType;
            }
        }

        public IOErrorEn IOError
        {
            get
            {
                return m_ioError;
            }
        }

        public UInt32 IOErrorCount
        {
            get
            {
                return m_ioErrorCount;
            }
        }

        public UInt32 ThroughputRead
        {
            get
            {
                return m_throughputRead;
            }
        }

        public UInt32 ThroughputWrite
        {
            get
            {
                return m_throughputWrite;
            }
        }

        public UInt16PairObject[] iSCSILoginConnection
        {
            get
            {
                return m_iSCSILoginConnection;
            }
        }
        /// <summary>
        /// Set reads this flag to choose how the type byte is mapped, so it must be set before Set.
        /// The byte-array constructor always runs with the default false.
        /// </summary>
        public bool LowerV250
        {
            get { return m_lowerV250; }
            set { m_lowerV250 = value; }
        }

        /// <summary>
        /// Held while the login array is rebuilt, so readers of iSCSILoginConnection can take it to
        /// avoid seeing the array mid-rebuild.
        /// </summary>
        public System.Threading.Mutex m_mutexIscsiLogin = new System.Threading.Mutex();

        public StorageReport() { }

        public StorageReport(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            // A null or short array resets most fields, but m_ioErrorCount and the login array
            // keep their previous values.
            if (arr == null || arr.Length < 16)
            {
                m_type = TypeEn.None;
                m_availability = AvailabilityEn.Unknown;
                m_accessType = AccessTypeEn.Unknown;
                m_ioError = IOErrorEn.None;
                m_throughputRead = 0;
                m_throughputWrite = 0;
            }
            else
            {
                try
                {
                    // The older mapping folds codes 3 and 4 into RAM_Recording and codes 0 and 7
                    // into None. A code it does not list, such as 6, leaves m_type unchanged.
                    if(m_lowerV250)
                    {
                        switch(arr[0])
                        {
                            case 0: m_type = TypeEn.None; break;
                            case 1: m_type = TypeEn.IDE; break;
                            case 2: m_type = TypeEn.USB; break;
                            case 3: m_type = TypeEn.RAM_Recording; break;
                            case 4: m_type = TypeEn.RAM_Recording; break;
                            case 5: m_type = TypeEn.iSCSI; break;
                            case 7: m_type = TypeEn.None; break;
                            case 8: m_type = TypeEn.CompactFlash; break;
                        }
                    }
                    else
                    {
                        // The byte is cast directly. A cast from a byte never throws, so an
                        // undefined byte such as 6 gives an unnamed TypeEn value.
                        m_type = (TypeEn)arr[0];
                    }
                }
                catch { }

                try { m_availability = (AvailabilityEn)arr[1]; } catch { }
                try { m_accessType = (AccessTypeEn)arr[2]; } catch { }
                try { m_ioError = (IOErrorEn)arr[3]; } catch { }

                m_ioErrorCount = ConvertArray.ToUInt32(arr, 4);
                m_throughputRead = ConvertArray.ToUInt32(arr, 8);
                m_throughputWrite = ConvertArray.ToUInt32(arr, 12);

                m_mutexIscsiLogin.WaitOne();

                // Each login pair takes 4 bytes after the 16-byte header. A 24-byte array gives
                // (24-16)/4 = 2 pairs at offsets 16 and 20, 1 to 3 trailing bytes are ignored, and
                // a 16 to 19 byte array gives 0 pairs, so the array is set to null.
                int loginCount = (arr.Length - 16) / 4;
                if (loginCount > 0)
                {
                    m_iSCSILoginConnection = new UInt16PairObject[loginCount];
                    int pos = 16;
                    for (int i = 0; i < loginCount; i++)
                    {
                        m_iSCSILoginConnection[i] = new UInt16PairObject(0, 0);
                        m_iSCSILoginConnection[i].V1 = ConvertArray.ToUInt16(arr, pos);
                        m_iSCSILoginConnection[i].V2 = ConvertArray.ToUInt16(arr, pos + 2);
                        pos = pos + 4;
                    }
                }
                else
                {
                    m_iSCSILoginConnection = null;
                }

                m_mutexIscsiLogin.ReleaseMutex();
            }
        }

        private TypeEn m_type = TypeEn.None;
        private AvailabilityEn m_availability = AvailabilityEn.Unknown;
        private AccessTypeEn m_accessType = AccessTypeEn.Unknown;
        private IOErrorEn m_ioError = IOErrorEn.None;
        private UInt32 m_ioErrorCount = 0;
        private UInt32 m_throughputRead = 0;
        private UInt32 m_throughputWrite = 0;
        private UInt16PairObject[] m_iSCSILoginConnection = null;

        private bool m_lowerV250 = false;
    }

    /// <summary>
    /// Keeps a private copy of a tag-length-value config. Each record is a big-endian UInt16 ID, a
    /// big-endian UInt16 size and then size bytes of value. Subclasses supply the parser and
    /// converter maps for each ID. Only IDs with a parser become Tags, and other records stay in
    /// the bytes without being listed. Tags are segments over Config, so Config is replaced rather
    /// than changed, and Parse then rebuilds them.
    /// </summary>
    public abstract class TaggedConfig
    {
        /// <summary>
        /// Returns the internal array itself, so writing into it would change the bytes behind the
        /// Tag segments.
        /// </summary>
        public byte[] ConfigData => Config;
        protected byte[] Config = new byte[0];
        protected List<Tag> Tags = new List<Tag>();

        protected abstract Dictionary<UInt16, BinUtil.ParseDelegate> ParserByTag { get; }

        protected abstract Dictionary<UInt16, BinUtil.ToArrayDelegate> ConverterByTag { get; }

        /// <summary>
        /// Parse runs in the base constructor and calls the abstract maps, so the subclass
        /// overrides run before the subclass constructor body. Those maps must already work at that
        /// point.
        /// </summary>
        public TaggedConfig(byte[] data)
        {
            Parse(data);
        }

        public void Parse(byte[] array)
        {
            Tags.Clear();
            if (array == null)
            {
                Config = new byte[0];
                return;
            }
            // Copying keeps later changes to the caller's array from shifting bytes under the Tag
            // segments.
            Config = new byte[array.Length];
            Array.Copy(array, 0, Config, 0, array.Length);


            int i = 0;
            // Tracing the bytes 00 01 00 02 AA BB (length 6): at i=0, 0 < 2, so id=1 and size=2
            // and i becomes 4. Since 2 <= 6-4, the segment starts at offset 0 with count 6. Then i
            // becomes 6 and the loop ends.
            while (i < Config.Length - 4) //Tag-Size-Field must have at least 4 bytes (Single-o-Simple-property)
            {
                int tagPos = i;
                ushort id = Config.ReadUint16(ref i);
                ushort size = Config.ReadUint16(ref i);

                // A size larger than the remaining bytes stops parsing, and the tags read before
                // it stay in Tags.
                if (size > Config.Length - i)
                {
                    break;
                }

                var parser = GetParser(id);

                if (parser != null)
                {
                    Tag tag = new Tag(id, new ArraySegment<byte>(Config, tagPos, size + 4), GetParser(id), GetArrayConvertert(id));

                    Tags.Add(tag);
                }
                // Records with an unknown ID are stepped over by their size, so parsing continues
                // after them.
                i += size;
            }
        }

        protected abstract string GetTagName(Tag tag);
        /// <summary>
        /// Builds one view item per parsed tag, in stored order, using the subclass's name and the
        /// ToString of the tag value.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(TaggedConfig tc)
        {
            List<ValueViewItem> result = new List<ValueViewItem>();

            tc.Tags.ForEach(t =>
            {
                ValueViewItem vvItem = new ValueViewItem(tc.GetTagName(t), t.GetValue().ToString());

                result.Add(vvItem);
            });

            return result;
        }
        public BinUtil.ToArrayDelegate GetArrayConvertert(UInt16 tagID)
        {
            BinUtil.ToArrayDelegate result = null;

            ConverterByTag.TryGetValue(tagID, out result);

            return result;
        }
        public BinUtil.ParseDelegate GetParser(UInt16 tagID)
        {
            BinUtil.ParseDelegate result = null;

            ParserByTag.TryGetValue(tagID, out result);

            return result;
        }

        /// <summary>
        /// Encodes the value as a complete tag. If no tag with this ID is parsed, the bytes are
        /// appended to the end; otherwise they are spliced in place of the old tag. Parse then runs
        /// on the new bytes. Example: Config has 10 bytes with the old tag at offset 4 and count 6,
        /// and the new tag has 8 bytes, so the new config has 12 bytes: bytes 0 to 3 are kept, the
        /// new tag is at 4 to 11, and the tail is empty.
        /// </summary>
        public void SetValue(ushort tagID, object value)
        {
            // Only the first parsed tag with this ID is replaced. Tags holds only IDs that have a
            // parser, so an ID with a converter but no parser is appended even when its bytes
            // already exist.
            Tag tag = Tags.FirstOrDefault(t => t.TagID == tagID);
            MemoryStream ms = new MemoryStream();

            // If conversion throws, WriteTag returns 0; the value cannot be written, so this throws
            // as WriteTag does for a tag without a converter, and Config keeps the old tag.
            int tagSize = WriteTag(ms, tagID, value);
            if (tagSize == 0)
                throw new InvalidDataException();
            byte[] newConfig = null;

            if (tag == null)
            {
                newConfig = new byte[Config.Length + tagSize];
                Array.Copy(Config, newConfig, Config.Length);
                Array.Copy(ms.ToArray(), 0, newConfig, Config.Length, tagSize);
            }
            else
            {
                newConfig = new byte[Config.Length - tag.CompleateTag.Count + tagSize];
                Array.Copy(Config, newConfig, tag.CompleateTag.Offset);
                Array.Copy(ms.ToArray(), 0, newConfig, tag.CompleateTag.Offset, tagSize);

                int tailOldEnd = tag.CompleateTag.Offset + tag.CompleateTag.Count;
                int tailNewStart = tag.CompleateTag.Offset + tagSize;

                // Copies whatever followed the old tag so that it sits right after the new tag.
                Array.Copy(Config, tailOldEnd, newConfig, tailNewStart, Config.Length - tailOldEnd);
            }

            // Parsing again rebuilds every Tag segment over the new array.
            Parse(newConfig);
        }

        /// <summary>
        /// Writes the ID, the length and the value to ms and returns 4 plus the value length, so a
        /// 3-byte value gives 7. The header is written only after the conversion succeeds, so a
        /// failed conversion writes nothing to ms.
        /// </summary>
        public int WriteTag(MemoryStream ms, ushort tagID, object value)
        {
            var convert = GetArrayConvertert(tagID);

            if (convert == null)
                throw new InvalidDataException();

            MemoryStream tagValueStream = new MemoryStream();
            try
            {
                convert(value, tagValueStream);

                byte[] arr = tagValueStream.ToArray();

                BinUtil.Converters[Data.DataType.UInt16](tagID, ms); //Tag ID
                BinUtil.Converters[Data.DataType.UInt16](arr.Length, ms); //Tag Length

                ms.Write(arr);

                return 4 + arr.Length;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Extension readers take big-endian values and advance pos by the bytes consumed. On
    /// little-endian hosts the bytes are taken with Skip and Take and reversed, so the bytes 01 02
    /// read as 258 on any host.
    /// </summary>
    public static class ArrayMethods
    {
        public static UInt16 ReadUint16(this byte[] array, ref int pos)
        {
            // If fewer than 2 bytes remain, BitConverter throws, and pos is not advanced.
            UInt16 res = (BitConverter.IsLittleEndian)
                ? BitConverter.ToUInt16(array.Skip(pos).Take(2).Reverse().ToArray(), 0)
                : BitConverter.ToUInt16(array, pos);
            
            pos += 2;
            
            return res;
        }

        public  static Int16 ReadInt16(this byte[] array, ref int pos)
        {
            Int16 res = (BitConverter.IsLittleEndian)
                ? BitConverter.ToInt16(array.Skip(pos).Take(2).Reverse().ToArray(), 0)
                : BitConverter.ToInt16(array, pos);

            pos += 2;

            return res;
        }
        public static Int32 ReadInt32(this byte[] array, ref int pos)
        {
            Int32 res = (BitConverter.IsLittleEndian)
                ? BitConverter.ToInt32(array.Skip(pos).Take(4).Reverse().ToArray(), 0)
                : BitConverter.ToInt32(array, pos);

            pos += 4;

            return res;
        }
        public static UInt32 ReadUInt32(this byte[] array, ref int pos)
        {
            UInt32 res = (BitConverter.IsLittleEndian)
                ? BitConverter.ToUInt32(array.Skip(pos).Take(4).Reverse().ToArray(), 0)
                : BitConverter.ToUInt32(array, pos);

            pos += 4;

            return res;
        }
        /// <summary>
        /// Decodes size bytes starting at pos as UTF-8 and advances pos by that byte count, not by
        /// the character count.
        /// </summary>
        public static string ReadUTF8(this byte[] array, ref int pos, int size)
        {
            UTF8Encoding utfEncoder = new UTF8Encoding();

            string res = utfEncoder.GetString(array, pos, size);

            pos += size;

            return res;
        }

        public static void Write(this MemoryStream ms, byte[] array)
        {
            ms.Write(array, 0, array.Length);
        }

        /// <summary>
        /// Converts between host order and big-endian order. On little-endian hosts it returns a
        /// reversed copy and otherwise the same array, so callers must not count on getting a new
        /// array. For example, the host bytes 02 01 of 258 become 01 02.
        /// </summary>
        public static byte[] EnsureNBO(this byte[] array)
        {
            if (BitConverter.IsLittleEndian)
                return array.Reverse().ToArray();

            return array;
        }
    }
}
