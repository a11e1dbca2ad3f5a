/*
 * Starts and stops recording for one recording stream of one device (stream index 0 or 1) by
 * writing per-input control values and counting the asynchronous write replies. On firmware at or
 * above 1024, StartRecordings first reads three device values through ValueReceived.
 * CheckReadInitValuesForStartRec then uses the management mode and span flags to decide whether to
 * continue into StartRecordingsPriv; older firmware goes there directly. StartRecordingsPriv
 * collects the inputs to start, and StartRecordingPriv drops those already running and writes a
 * start value for each remaining one. StopRecordings resets the stop tallies, and
 * StopRecordingPriv writes a stop value for each running input. OnHdMgrWritten routes each reply
 * to a start or stop tally, which raises statusChanged once every expected reply has arrived.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools;

public class RecordingManagerRecording : IDisposable
{
    /// <summary>
    /// Reports a start or stop outcome for stream index recording; device is the whole device for
    /// batch results, or the camera entry for a single-input reply.
    /// </summary>
    public delegate void StatusChangedEvent(RMAction action, int recording, bool succeeded, IDeviceBase device);

    /// <summary>
    /// Stream index: 0 selects the primary opcodes and 1 the secondary ones; any other value makes
    /// the start and stop methods return without writing.
    /// </summary>
    private int m_recording;

    private IDevice m_device;

    private bool m_recordingRunning = false;

    private string m_recordingName = "";

    /// <summary>
    /// Stop state: 0 idle, 1 set by StopRecordings, 2 while waiting for stop replies;
    /// HdMgrStopWriteChanged counts replies only in state 2.
    /// </summary>
    private int m_stopRecording = 0;

    private uint m_stopRecordingSucceeded = 0u;

    private uint m_stopRecordingFailed = 0u;

    /// <summary>
    /// Number of stop writes issued in the current batch; the batch ends when successes equal it,
    /// or when successes plus failures equal it.
    /// </summary>
    private uint m_stopRecordingExpected = 0u;

    /// <summary>
    /// Start state: 0 idle or finished, 2 while waiting for start replies; HdMgrStartWriteChanged
    /// counts replies only in state 2.
    /// </summary>
    private int m_startRecording = 0;

    private uint m_startRecordingSucceeded = 0u;

    private uint m_startRecordingFailed = 0u;

    private uint m_startRecordingExpected = 0u;

    /// <summary>
    /// Tallies for the initial reads: ReadInitValuesForStartRec sets the target to 3, and
    /// CheckReadInitValuesForStartRec compares the read and error counts with it.
    /// </summary>
    private int m_valuesToRead = 0;

    private int m_valuesRead = 0;

    private int m_valuesReadError = 0;

    /// <summary>
    /// Set while the initial reads are being issued, so CheckReadInitValuesForStartRec returns
    /// early if a reply arrives during that span.
    /// </summary>
    private bool m_valuesRequestRunning = false;

    /// <summary>
    /// Management mode byte from the first initial read; it selects the branch in
    /// CheckReadInitValuesForStartRec.
    /// </summary>
    private byte m_recMgnt = 0;

    /// <summary>
    /// True when SWVersionInt is at least 1024; inputs are then taken from HighestVideoInputNo
    /// instead of the partition properties.
    /// </summary>
    private bool m_useVideoInputCount = true;

    /// <summary>
    /// When m_stopRecordingId is at least 0, StopRecordingPriv stops only that input.
    /// StopRecordings resets it to -1 unless this flag is false, then sets the flag back to true,
    /// so a preset id lasts for one StopRecordings call.
    /// </summary>
    private bool m_stopRecordingClearId = true;

    private int m_stopRecordingId = -1;

    /// <summary>
    /// Per-input running flags with 33 entries, so inputs 1 to 32 index it directly; this class
    /// reads the entries but never writes them.
    /// </summary>
    public bool[] ManagerRunning = new bool[33];

    private ArrayList m_stoppedRecordings = new ArrayList();

    private ArrayList m_startedRecordings = new ArrayList();

    /// <summary>
    /// Per-stream flags set by ValueReceived when that stream's span value has bytes; index 0 is
    /// stream 0 and index 1 is stream 1.
    /// </summary>
    private bool[] m_recSpanMgr = new bool[2];

    /// <summary>
    /// Classifies the storage from byte 0 of value 2697 and the per-stream entry of value 2614.
    /// Example: byte 1 with stream 0 gives VRM; byte 2 with stream 0 and a non-empty span gives
    /// Local; byte 4 gives VRM for either stream; byte 3 or above 4 gives Off.
    /// </summary>
    public StorageClass StorageClass
    {
        get
        {
            RcpPlusValue spanValue = m_device.GetDeviceValue(2614);
            RcpPlusValue managementValue = m_device.GetDeviceValue(2697);
            if (managementValue == null)
            {
                return StorageClass.Unknown;
            }
            switch (managementValue.GetByte(0))
            {
                case 0:
                case 1:
                case 2:
                    if (m_recording == 0 && managementValue.GetByte(0) == 1)
                    {
                        return StorageClass.VRM;
                    }
                    // For stream 1, a managing VRM address takes precedence, and a nonzero int in
                    // value 3021 means Buffered, before the span check is reached.
                    if (m_recording == 1)
                    {
                        if (ManagingVRM != null)
                        {
                            return StorageClass.VRM;
                        }
                        RcpPlusValue bufferValue = m_device.GetDeviceValue(3021);
                        if (bufferValue != null && bufferValue.GetInt(0) != 0)
                        {
                            return StorageClass.Buffered;
                        }
                    }
                    if (spanValue == null)
                    {
                        return StorageClass.Unknown;
                    }
                    // The span array is indexed by stream plus one (1 or 2): null means Unknown,
                    // empty means Off, and any bytes mean Local.
                    byte[] spanBytes = spanValue.GetByteArray((ushort)(m_recording + 1));
                    if (spanBytes == null)
                    {
                        return StorageClass.Unknown;
                    }
                    if (spanBytes.Length == 0)
                    {
                        return StorageClass.Off;
                    }
                    return StorageClass.Local;
                case 4:
                    return StorageClass.VRM;
                default:
                    return StorageClass.Off;
            }
        }
    }

    /// <summary>
    /// Builds the managing VRM address from the per-stream record of at least 8 bytes. The address
    /// bytes start at offset 0, and bytes 4 and 5 form the port high byte first. Example: 0x0B and
    /// 0xB8 give 11*256+184 = 3000, so ":3000" is appended. Ports 80 and 1756 are left off.
    /// </summary>
    public string ManagingVRM
    {
        get
        {
            RcpPlusValue vrmValue = m_device.GetDeviceValue((RcpPlus.OpCode)183176240u);
            if (vrmValue == null)
            {
                return null;
            }
            byte[] address = vrmValue.GetByteArray((ushort)(m_recording + 1));
            if (address == null || address.Length < 8)
            {
                return null;
            }
            // Four leading zero bytes mean no managing VRM, so null is returned.
            if (address[0] == 0 && address[1] == 0 && address[2] == 0 && address[3] == 0)
            {
                return null;
            }
            int port = (int)address[4] * 256 + (int)address[5];
            string ipAddressString = NetUtil.GetIpAddressString(address, 0);
            if (port == 80 || port == 1756)
            {
                return ipAddressString;
            }
            return ipAddressString + ":" + port;
        }
    }

    public event StatusChangedEvent statusChanged;

    public RecordingManagerRecording(IDevice device, int recording)
    {
        m_device = device;
        m_recording = recording;
        // Prefix such as "Stream1," that begins each log message from this instance.
        m_recordingName = "Stream" + m_recording + ",";
        m_useVideoInputCount = m_device.SWVersionInt >= 1024;
        SCDevice scDevice = SystemConfigCollection.GetSCDevice(m_device.URL.ID);
    }

    /// <summary>
    /// Starts a single input. It skips a camera marked Configured "0" and writes 1 to the stream's
    /// start opcode at line id. The reply goes to RecordingControlResponse, so the batch counters
    /// are not touched.
    /// </summary>
    public void StartRecording(int id, SCDevice scDev = null)
    {
        if (scDev != null)
        {
            SCCamera camera = scDev.GetCamera(id);
            if (camera != null && camera.Configured == "0")
            {
                return;
            }
        }
        uint opc = 0u;
        switch (m_recording)
        {
            case 0:
                opc = 152240177u;
                break;
            case 1:
                opc = 172359729u;
                break;
            default:
                return;
        }
        m_device.WriteDeviceValue((RcpPlus.OpCode)opc, (ushort)id, 1, new ValueOptions(RecordingControlResponse));
    }

    /// <summary>
    /// Newer firmware must first learn the management mode and span flags asynchronously; the start
    /// then continues from CheckReadInitValuesForStartRec.
    /// </summary>
    public void StartRecordings()
    {
        if (RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1024u))
        {
            ReadInitValuesForStartRec();
        }
        else
        {
            StartRecordingsPriv();
        }
    }

    /// <summary>
    /// Without the video input count, a stream with no partitions returns early; if
    /// RecordingSettingsDump is null, that guard is skipped and the start counters are reset
    /// anyway.
    /// </summary>
    private void StartRecordingsPriv()
    {
        if (m_device.RecordingSettingsDump != null)
        {
            switch (m_recording)
            {
                case 0:
                    if (!m_useVideoInputCount && m_device.RecordingSettingsDump.HDPartitionProp.Count == 0)
                    {
                        return;
                    }

                    break;
                case 1:
                    if (!m_useVideoInputCount && m_device.RecordingSettingsDump.HDPartitionPropSecondary.Count == 0)
                    {
                        return;
                    }

                    break;
                default:
                    return;
            }
        }
        m_startedRecordings.Clear();
        m_startRecordingSucceeded = 0u;
        m_startRecordingFailed = 0u;
        m_startRecordingExpected = 0u;
        if (m_useVideoInputCount)
        {
            SCDevice scDevice = SystemConfigCollection.GetSCDevice(m_device.URL.ID);
            if (m_device.Capabilities.TryGetCommon(out var capabilities))
            {
                // Queues inputs 1 to HighestVideoInputNo, skipping cameras marked Configured "0".
                // If capabilities are unavailable the list stays empty, and StartRecordingPriv
                // reports success at once.
                for (ushort input = 1; input <= capabilities.HighestVideoInputNo; input = (ushort)(input + 1))
                {
                    if (scDevice != null)
                    {
                        SCCamera camera = scDevice.GetCamera(input);
                        if (camera != null && camera.Configured == "0")
                        {
                            continue;
                        }
                    }
                    m_startedRecordings.Add(input);
                }
            }
        }
        else
        {
            IDictionaryEnumerator enumerator = PartitionPropIterator;
            while (enumerator.MoveNext())
            {
                // Skips key 0 and partitions with no size or no name; the partition Number is used
                // as the input line.
                if ((ushort)enumerator.Key != 0 && enumerator.Value is HDPartitionProp partitionProp && partitionProp.Size > 0 && partitionProp.Name.Length > 0)
                {
                    m_startedRecordings.Add((ushort)partitionProp.Number);
                }
            }
        }
        StartRecordingPriv();
    }

    /// <summary>
    /// Enumerates the secondary partition table for stream 1 and the primary table for any other
    /// stream.
    /// </summary>
    private IDictionaryEnumerator PartitionPropIterator
    {
        get
        {
            if (m_recording == 1)
            {
                return m_device.RecordingSettingsDump.HDPartitionPropSecondary.GetEnumerator();
            }
            return m_device.RecordingSettingsDump.HDPartitionProp.GetEnumerator();
        }
    }

    /// <summary>
    /// Stops a single input with the stream's stop opcode; its reply is reported through
    /// RecordingControlResponse.
    /// </summary>
    public void StopRecording(int id)
    {
        uint opc = 0u;
        switch (m_recording)
        {
            case 0:
                opc = 152305713u;
                break;
            case 1:
                opc = 172425265u;
                break;
            default:
                return;
        }
        m_device.WriteDeviceValue((RcpPlus.OpCode)opc, (ushort)id, 1, new ValueOptions(RecordingControlResponse));
    }

    /// <summary>
    /// Parses the control id back into opcode and line, looks up the camera for that line, and
    /// raises statusChanged with this single call's outcome.
    /// </summary>
    public void RecordingControlResponse(string id, object val, ValueOptions vo)
    {
        uint opCode = 0u;
        ushort line = 0;
        bool error = vo.Error;
        if (!RcpPlusValue.ParseControlId(id, ref opCode, ref line))
        {
            return;
        }
        m_device.Camera.TryGetValue(line, out var subDevice);
        switch ((RcpPlus.OpCode)opCode)
        {
            case (RcpPlus.OpCode)152240177u:
            case (RcpPlus.OpCode)172359729u:
                if (this.statusChanged != null)
                {
                    this.statusChanged(RMAction.StartRecording, m_recording, !error, subDevice);
                }
                break;
            case (RcpPlus.OpCode)152305713u:
            case (RcpPlus.OpCode)172425265u:
                if (this.statusChanged != null)
                {
                    this.statusChanged(RMAction.StopRecording, m_recording, !error, subDevice);
                }
                break;
        }
    }

    /// <summary>
    /// If no recording is running, no stop write is made, m_stopRecording stays at 1, and no event
    /// is raised.
    /// </summary>
    public void StopRecordings()
    {
        if (m_stopRecordingClearId)
        {
            m_stopRecordingId = -1;
        }
        m_stopRecordingClearId = true;
        m_stoppedRecordings.Clear();
        m_stopRecording = 1;
        m_stopRecordingSucceeded = 0u;
        m_stopRecordingFailed = 0u;
        m_stopRecordingExpected = 0u;
        if (m_recordingRunning)
        {
            StopRecordingPriv();
        }
    }

    /// <summary>
    /// Uses value 2323 or 2630 as the per-input running flags for the stream; if that value is null
    /// it returns, leaving the queued list and start state unchanged.
    /// </summary>
    private void StartRecordingPriv()
    {
        RcpPlusValue runningValue = null;
        uint opc = 0u;
        switch (m_recording)
        {
            case 0:
                runningValue = m_device.GetDeviceValue(2323);
                opc = 152240177u;
                break;
            case 1:
                runningValue = m_device.GetDeviceValue(2630);
                opc = 172359729u;
                break;
            default:
                return;
        }
        if (runningValue == null)
        {
            return;
        }
        if (m_useVideoInputCount)
        {
            if (m_device.Capabilities.TryGetCommon(out var capabilities))
            {
                for (ushort input = 1; input <= capabilities.HighestVideoInputNo; input = (ushort)(input + 1))
                {
                    // In video-input mode, inputs already flagged in ManagerRunning, and inputs
                    // beyond its 33 entries, are dropped from the start list.
                    if (input >= ManagerRunning.Length || ManagerRunning[input] && m_startedRecordings.Contains(input))
                    {
                        m_startedRecordings.Remove(input);
                    }
                }
            }
        }
        else
        {
            IDictionaryEnumerator enumerator = PartitionPropIterator;
            while (enumerator.MoveNext())
            {
                if ((ushort)enumerator.Key != 0 && enumerator.Value is HDPartitionProp partitionProp && partitionProp.Size > 0 && partitionProp.Name.Length > 0 && runningValue.GetBool((ushort)partitionProp.Number) && m_startedRecordings.Contains((ushort)partitionProp.Number))
                {
                    m_startedRecordings.Remove((ushort)partitionProp.Number);
                }
            }
        }
        // With nothing left to start, success is reported at once with the whole device, and no
        // write is issued.
        if (m_startedRecordings.Count == 0)
        {
            PrintDebug("StartRecording," + m_recordingName + "Succeeded");
            m_startRecording = 0;
            if (this.statusChanged != null)
            {
                this.statusChanged(RMAction.StartRecording, m_recording, true, m_device);
            }
            return;
        }
        // Each write adds one to the expected count, which HdMgrStartWriteChanged compares with
        // its tallies.
        m_startRecording = 2;
        foreach (ushort startedRecording in m_startedRecordings)
        {
            m_startRecordingExpected++;

            m_device.WriteDeviceValue((RcpPlus.OpCode)opc, startedRecording, 1, new ValueOptions(OnHdMgrWritten));
        }
    }

    /// <summary>
    /// Issues stop writes for each running input through the overload below; if none is running, it
    /// reports success at once.
    /// </summary>
    private void StopRecordingPriv()
    {
        bool anyRecStopped = false;
        uint opc = 0u;
        switch (m_recording)
        {
            case 0:
                opc = 152305713u;
                break;
            case 1:
                opc = 172425265u;
                break;
            default:
                return;
        }
        if (m_useVideoInputCount)
        {
            if (m_device.Capabilities.TryGetCommon(out var capabilities))
            {
                for (ushort input = 1; input <= capabilities.HighestVideoInputNo; input = (ushort)(input + 1))
                {
                    StopRecordingPriv(ref anyRecStopped, opc, input);
                }
            }
        }
        else
        {
            IDictionaryEnumerator enumerator = PartitionPropIterator;
            while (enumerator.MoveNext())
            {
                if ((ushort)enumerator.Key != 0 && enumerator.Value is HDPartitionProp partitionProp && partitionProp.Size > 0 && partitionProp.Name.Length > 0)
                {
                    StopRecordingPriv(ref anyRecStopped, opc, (ushort)partitionProp.Number);
                }
            }
        }
        if (!anyRecStopped)
        {
            m_stopRecording = 0;
            PrintDebug("StopRecording," + m_recordingName + "Succeeded");
            if (this.statusChanged != null)
            {
                this.statusChanged(RMAction.StopRecording, m_recording, true, m_device);
            }
        }
    }

    /// <summary>
    /// Inputs outside 1 to 32 are ignored. The first running input moves the state to 2 and clears
    /// the stopped list. With m_stopRecordingId set, only the matching line is written.
    /// </summary>
    private void StopRecordingPriv(ref bool anyRecStopped, uint opCode, ushort vidin)
    {
        if (vidin <= 0 || vidin > 32)
        {
            return;
        }
        if (ManagerRunning[vidin])
        {
            if (!anyRecStopped)
            {
                anyRecStopped = true;
                m_stopRecording = 2;
                m_stoppedRecordings.Clear();
            }
            ushort line = vidin;
            bool stop = false;
            if (m_stopRecordingId >= 0)
            {
                if (m_stopRecordingId == line)
                {
                    stop = true;
                }
            }
            else
            {
                stop = true;
            }
            if (stop)
            {
                m_stopRecordingExpected++;
                m_stoppedRecordings.Add(line);
                m_device.WriteDeviceValue((RcpPlus.OpCode)opCode, line, 1, new ValueOptions(OnHdMgrWritten));
            }
        }
    }

    public bool RecordingRunning()
    {
        return m_recordingRunning;
    }

    /// <summary>
    /// Returns false for ids outside 0 to 32 rather than indexing past the array.
    /// </summary>
    public bool RecordingRunning(int id)
    {
        if (id < 0 || id >= ManagerRunning.Length)
        {
            return false;
        }
        return ManagerRunning[id];
    }

    /// <summary>
    /// Marks the stream as running if any flag, including entry 0, is set.
    /// </summary>
    internal void SyncDeviceState()
    {
        bool running = false;
        for (int i = 0; i < ManagerRunning.Length; i++)
        {
            if (ManagerRunning[i])
            {
                running = true;
            }
        }
        m_recordingRunning = running;
    }

    /// <summary>
    /// Acts only once all three reads have succeeded. Modes 0 and 3 need this stream's span flag.
    /// Mode 1 needs stream 0 or a managing VRM. Mode 2 needs stream 0 or the span flag. Mode 4
    /// starts unconditionally. Other modes do nothing.
    /// </summary>
    private void CheckReadInitValuesForStartRec()
    {
        if (m_valuesRequestRunning)
        {
            return;
        }
        if (m_valuesRead == m_valuesToRead)
        {
            switch (m_recMgnt)
            {
                case 0:
                case 3:                    if (m_recSpanMgr[m_recording])
                    {
                        StartRecordingsPriv();
                    }
                    else
                    {
                        PrintDebug("CheckReadInitValuesForStartRec," + m_recordingName + "Unconfigured recording. Nothing to do.");
                    }

                    break;
                case 1:
                    if (m_recording == 0 || ManagingVRM != null)
                    {
                        StartRecordingsPriv();
                    }
                    else
                    {
                        PrintDebug("CheckReadInitValuesForStartRec," + m_recordingName + "Unconfigured recording. Nothing to do.");
                    }
                    break;
                case 2:
                    if (m_recording == 0)
                    {
                        StartRecordingsPriv();
                    }
                    else if (m_recSpanMgr[m_recording])
                    {
                        StartRecordingsPriv();
                    }
                    else
                    {
                        PrintDebug("CheckReadInitValuesForStartRec," + m_recordingName + "Unconfigured recording. Nothing to do.");
                    }
                    break;
                case 4:
                    StartRecordingsPriv();
                    break;
            }
        }
        else if (m_valuesRead + m_valuesReadError == m_valuesToRead)
        {
            PrintDebug("CheckReadInitValuesForStartRec," + m_recordingName + "Failed");
        }
    }

    /// <summary>
    /// Routes a batch write reply by its parsed opcode to the start or stop tally; unparsable ids
    /// are dropped.
    /// </summary>
    public void OnHdMgrWritten(string id, object val, ValueOptions vo)
    {
        uint opCode = 0u;
        ushort line = 0;
        bool error = vo.Error;
        if (!RcpPlusValue.ParseControlId(id, ref opCode, ref line))
        {
            return;
        }
        switch ((RcpPlus.OpCode)opCode)
        {
            case (RcpPlus.OpCode)152240177u:
            case (RcpPlus.OpCode)172359729u:
                HdMgrStartWriteChanged(error, line);
                break;
            case (RcpPlus.OpCode)152305713u:
            case (RcpPlus.OpCode)172425265u:
                HdMgrStopWriteChanged(error, line);
                break;
        }
    }

    /// <summary>
    /// Counts a start reply only while state is 2. Example: with 3 expected, 2 successes and 1
    /// failure give 2 ≠ 3 and then 2+1 = 3, so the failure event is raised; success needs every
    /// expected reply to succeed.
    /// </summary>
    public void HdMgrStartWriteChanged(bool error, int line)
    {
        if (line < 0 || line >= ManagerRunning.Length)
        {
            return;
        }
        m_device.Camera.TryGetValue(line, out var item);
        Camera camera = item as Camera;
        if (m_startRecording == 2)
        {
            if (error)
            {
                m_startRecordingFailed++;
            }
            else
            {
                m_startRecordingSucceeded++;
            }
            if (m_startRecordingSucceeded == m_startRecordingExpected)
            {
                m_startRecording = 0;
                PrintDebug("StartRecording," + m_recordingName + "Succeeded");
                if (this.statusChanged != null)
                {
                    this.statusChanged(RMAction.StartRecording, m_recording, succeeded: true, m_device);
                }
            }
            else if (m_startRecordingSucceeded + m_startRecordingFailed == m_startRecordingExpected)
            {
                m_startRecording = 0;
                PrintDebug("StartRecording," + m_recordingName + "Failed");
                if (this.statusChanged != null)
                {
                    this.statusChanged(RMAction.StartRecording, m_recording, succeeded: false, m_device);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the start tally for stop replies: all successes raise success, while a complete set
    /// containing any failure raises failure.
    /// </summary>
    public void HdMgrStopWriteChanged(bool error, int line)
    {
        if (line < 0 || line >= ManagerRunning.Length)
        {
            return;
        }
        m_device.Camera.TryGetValue(line, out var item);
        Camera camera = item as Camera;
        if (m_stopRecording == 2)
        {
            if (error)
            {
                m_stopRecordingFailed++;
            }
            else
            {
                m_stopRecordingSucceeded++;
            }
            if (m_stopRecordingSucceeded == m_stopRecordingExpected)
            {
                m_stopRecording = 0;
                PrintDebug("StopRecording," + m_recordingName + "Succeeded");
                if (this.statusChanged != null)
                {
                    this.statusChanged(RMAction.StopRecording, m_recording, succeeded: true, m_device);
                }
            }
            else if (m_stopRecordingSucceeded + m_stopRecordingFailed == m_stopRecordingExpected)
            {
                m_stopRecording = 0;
                PrintDebug("StopRecording," + m_recordingName + "Failed");
                if (this.statusChanged != null)
                {
                    this.statusChanged(RMAction.StopRecording, m_recording, succeeded: false, m_device);
                }
            }
        }
    }

    private void PrintDebug(string message)
    {
        // Logs under the Recording category, prefixed with the device URL id.
        CmLog.Log(LoggingCategory.Recording, "RecordingManagerTask " + m_device.URL.ID + ": " + message);
    }

    private void ReadInitValuesForStartRec()
    {
        m_valuesToRead = 0;
        m_valuesRead = 0;
        m_valuesReadError = 0;
        m_recMgnt = 0;
        m_recSpanMgr[0] = false;
        m_recSpanMgr[1] = false;
        m_valuesRequestRunning = true;
        m_valuesToRead = 3;
        m_device.ReadDeviceValue((RcpPlus.OpCode)176750896u, 0, new ValueOptions(ValueReceived));
        m_device.ReadDeviceValue((RcpPlus.OpCode)171314224u, 1, new ValueOptions(ValueReceived));
        m_device.ReadDeviceValue((RcpPlus.OpCode)171314224u, 2, new ValueOptions(ValueReceived));
        m_valuesRequestRunning = false;
    }

    /// <summary>
    /// Replies may arrive on another thread, so the call is re-posted through
    /// DeviceManager.SynchronizingObject before any shared counter is touched.
    /// </summary>
    private void ValueReceived(string id, object val, ValueOptions vo)
    {
        if (DeviceManager.SynchronizingObject.InvokeRequired)
        {
            DeviceManager.SynchronizingObject.BeginInvoke(
                new Action(delegate { ValueReceived(id, val, vo); }), null
                );
            return;
        }
        // A null value counts as a read error, and CheckReadInitValuesForStartRec may then log the
        // failure.
        if (val == null)
        {
            m_valuesReadError++;
        }
        else
        {
            ushort line = 0;
            uint opc = 0u;
            if (!RcpPlusValue.ParseControlId(id, ref opc, ref line))
            {
                return;
            }
            if (opc == 171314224u)
            {
                m_valuesRead++;
                byte[] array = (byte[])val;
                if (array != null && array.Length != 0)
                {
                    m_recSpanMgr[line - 1] = true;
                }
            }
            else if (opc == 176750896u)
            {
                m_valuesRead++;
                m_recMgnt = (byte)val;
            }
        }
        CheckReadInitValuesForStartRec();
    }

    /// <summary>
    /// Drops the device and list references and clears the lists; ManagerRunning and m_recSpanMgr
    /// become null.
    /// </summary>
    public void Dispose()
    {
        m_device = null;
        m_recordingName = null;
        ManagerRunning = null;
        if (m_stoppedRecordings != null)
        {
            m_stoppedRecordings.Clear();
        }
        m_stoppedRecordings = null;
        if (m_startedRecordings != null)
        {
            m_startedRecordings.Clear();
        }
        m_startedRecordings = null;
        m_recSpanMgr = null;
    }
}
