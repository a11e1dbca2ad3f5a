/*
 * Tracks, per device, whether the recording managers of up to two recordings are running on each
 * camera line, and forwards start, stop and query calls to one RecordingManagerRecording object
 * per recording. Init works out how many recordings the device has, rebuilds the per-recording
 * objects when that number changes, then asks each camera for its manager state through
 * UpdateHdMgr. Replies, whether from those reads or passed in to MessageReceived, update the
 * matching ManagerRunning flag and raise statusChanged only when it changes. Slot 0 takes the USER
 * and HD op codes and slot 1 the ACR ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;

using OpCode = Britetec.RcpPlus.OpCode;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RecordingManager : IDisposable, IMessageConsumer
    {
        /// <summary>
        /// Public op code constants for callers; the read/write pair is cast from raw numbers, and
        /// RTP_FS_SPAN aliases an RcppOpCodes value.
        /// </summary>
        public const OpCode RTP_RMNG_MODE_READ = (OpCode)0x0A890130;
        public const OpCode RTP_RMNG_MODE_WRITE = (OpCode)0x0A890131;
        public const OpCode RTP_FS_SPAN = RcppOpCodes.CONF_FORMAT_FS_SPAN_r;

        /// <summary>
        /// Two slots, allocated once; only the first m_recordingCount of them are live, and the
        /// guards below check against that count, not the array length.
        /// </summary>
        private RecordingManagerRecording[] m_recording;
        private int m_recordingCount;
        private IDevice m_device;
        public event System.Action<RMAction, int, bool, IDeviceBase> actionStatusChanged;
        public event RecordingStatusChangedEvent statusChanged;

        public delegate void RecordingStatusChangedEvent(IDevice device, int line, int recording, bool running);

        public int RecordingCount { get { return m_recordingCount; } }
        public RecordingManagerRecording[] Recording { get { return m_recording;} }

        //---------------------------------------------------------------------
        public RecordingManager()
        {
            m_recording = new RecordingManagerRecording[2];
        }

        //---------------------------------------------------------------------
        public void Dispose()
        {
            // Zeroing the count first makes the range-checked methods treat the manager as empty
            // while the slots are torn down; a later Init then sees a changed count and rebuilds
            // them.
            m_recordingCount = 0;
            for (int n = 0; n < m_recording.Length; n++)
            {
                if (m_recording[n] != null) m_recording[n].Dispose();
                m_recording[n] = null;
            }
        }
        /// <summary>
        /// Callback for the two profile-manager reads that Init issues. Each reply lands in the
        /// device cache, and Init is re-run with reinit only once both cached values are present.
        /// </summary>
        private void ValueReceived(string id, object val, ValueOptions vo)
        {
            if (val != null && RcppUtil.IsEqualTag(id, OpCode.HDRecord_profilesMgrRunning) || RcppUtil.IsEqualTag(id, OpCode.ACR_profilesMgrRunning))
            {
                RcpPlusValue profileMode = m_device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.HD_PROFILE_MODE_CURR));
                RcpPlusValue acrmgr = m_device.GetDeviceValue(OpCode.ACR_profilesMgrRunning);
                if (profileMode != null && acrmgr != null)
                    Init(m_device, reinit:true) ;
            }
        }

        //---------------------------------------------------------------------
        public void Init(IDevice device, bool reinit = false)
        {
            // The device is stored before the encoder check, so a non-encoder device returns here
            // with its recording count unchanged.
            m_device = device;
            DeviceTypeInfo tinfo = device.TypeInfo;
            if (!tinfo.FeatureSet.HasFlag(DeviceFeature.Encoder)) { return; }

            int recordingCount = 1;
            if (RcppUtil.IsDeviceFamily(device, VersionTools.DeviceFamilyType.VIPX, ">", 1024) || ((tinfo.FeatureSet.HasFlag(DeviceFeature.Camera))))
            {
                recordingCount++;
            }
            else if (device.Type == Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MPPE_N5 &&
                RcppUtil.IsDeviceFirmwareVersion(device, ">=", 848))
            {
                // The first pass cannot decide yet: it requests both profile-manager values and
                // returns without touching the slots, leaving ValueReceived to call back with
                // reinit set.
                if (!reinit)
                {
                    m_device.ReadDeviceValue(OpCode.HDRecord_profilesMgrRunning, 0, new ValueOptions(ValueReceived, null));
                    m_device.ReadDeviceValue(OpCode.ACR_profilesMgrRunning, 2, new ValueOptions(ValueReceived, null));
                    return;
                }
                else
                {
                    RcpPlusValue profileMode = m_device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.HD_PROFILE_MODE_CURR));
                    RcpPlusValue acrmgr = m_device.GetDeviceValue(OpCode.ACR_profilesMgrRunning);

                    if (acrmgr != null && profileMode != null)
                    {
                        // Example: a profile mode byte of 4 and an ACR array of 8 bytes starting
                        // with 1 set trackmode and raise the count to 2. A mode of 4 with a first
                        // byte of 0, or an array shorter than 8, keeps it at 1.
                        byte profmode = profileMode.GetByte(0);
                        bool trackmode = false;
                        if (acrmgr != null)
                        {
                            byte[] bytes = acrmgr.GetByteArray(2);
                            if (bytes != null && bytes.Length >=8 && bytes[0] != 0)
                            {
                                trackmode = true;
                            }
                        }

                        if (profmode == 4 && trackmode)
                            recordingCount++;
                    }
                }
            }

            // Slots are rebuilt only when the count changes, so re-running Init with the same
            // count keeps the existing recording objects and their subscriptions.
            if (m_recordingCount != recordingCount)
            {
                int oldrecordings = m_recordingCount;

                m_recordingCount = 0; // Disable calls to functions relying on recording state variables before updating them.
                // Unsubscribing the old objects keeps a replaced recording from still raising
                // actionStatusChanged through this manager.
                for (int n = 0; n < oldrecordings; n++)
                {
                    if (m_recording[n] != null)
                        m_recording[n].statusChanged -= StatusChanged;
                }

                for (int n = 0; n < recordingCount; n++)
                {
                    m_recording[n] = new RecordingManagerRecording(device, n);
                    m_recording[n].statusChanged += StatusChanged;

                }
                m_recordingCount = recordingCount;
            }

            // Runs on every Init that reaches this point, so manager state is re-read even when
            // the count is unchanged.
            UpdateHdMgr();
        }

        //---------------------------------------------------------------------
        public void UpdateHdMgr()
        {
            if ((m_device == null) || (m_device.Camera == null)) { return; }

            foreach (KeyValuePair<int, ISubDevice> kvp in m_device.Camera)
            {
                Camera camera = kvp.Value as Camera;
                if (camera != null)
                {
                    // Replies arrive through OnHdMgrResponse on the device manager's synchronizing
                    // object, with the camera attached to the options.
                    ValueOptions vo = new ValueOptions(DeviceManager.SynchronizingObject, OnHdMgrResponse, camera);
                    m_device.ReadDeviceValue(OpCode.USER_recordings, (ushort)camera.ID, vo);
                    // The ACR state is requested only when a second recording exists, since only
                    // then is slot 1 in use.
                    if (m_recordingCount == 2)
                        m_device.ReadDeviceValue(OpCode.ACR_recordings, (ushort)camera.ID, new ValueOptions(vo));
                }
            }
        }

        /// <summary>
        /// Recovers the op code and camera number from the reply's control id and hands them to
        /// MessageReceived with the options' device. Null replies and ids that fail to parse are
        /// dropped.
        /// </summary>
        private void OnHdMgrResponse(string id, object val, ValueOptions vo)
        {
            if (val != null)
            {
                ushort num = 0;
                uint opCode = 0;
                if (RcpPlusValue.ParseControlId(id, ref opCode, ref num))
                {
                    MessageReceived(vo.Device, (OpCode)opCode, num, val);
                }
            }
        }

        //---------------------------------------------------------------------
        public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
        {
            // The two recordings op codes expect a boxed bool, and the two profile-mode op codes a
            // byte array whose first byte above 1 means running. A value of another shape makes
            // the cast or index throw; any other op code is ignored.
            bool running = false;
            int recording = 0;
            if (val == null) { return; }

            switch (opCode)
            {
                case OpCode.USER_recordings:
                    running = (bool)val;
                    break;
                case OpCode.ACR_recordings:
                    running = (bool) val;
                    recording = 1;
                    break;
                case OpCode.HD_PROFILE_MODE_ACTIVE:
                    running = ((byte[]) val)[0] > 1;
                    break;
                case OpCode.ACR_PROFILE_MODE_ACTIVE:
                    running = ((byte[]) val)[0] > 1;
                    recording = 1;
                    break;
                default:
                    return;
            }

            // num is the camera line. It must lie in 1..32 and below that recording's
            // ManagerRunning length. Example: ACR_recordings with num 3 and true, while slot 1's
            // ManagerRunning[3] is false, sets it, calls SyncDeviceState and raises
            // statusChanged(device, 3, 1, true); a repeat of the same value raises nothing.
            if (num >= 1 && num <= 32 && m_recording != null && m_recording[recording] != null && m_recording[recording].ManagerRunning != null)
            {
                if (m_recording[recording].ManagerRunning.Length > num && m_recording[recording].ManagerRunning[num] != running)
                {
                    m_recording[recording].ManagerRunning[num] = running;
                    m_recording[recording].SyncDeviceState();
                    if (statusChanged != null) { statusChanged(device, num, recording, running); }
                }
            }
        }

        //---------------------------------------------------------------------
        public void StartRecordings()
        {
            // Loops over live slots only; while Init is rebuilding, the count is zero and the call
            // does nothing.
            for (int n = 0; n < m_recordingCount; n++) { m_recording[n].StartRecordings(); }
        }

        public void StartRecordings(int recording)
        {
            if (recording < 0 || recording >= m_recordingCount) { return; }
            m_recording[recording].StartRecordings();
        }

        public void StartRecording(int recording, int id, SCDevice scDev = null)
        {
            if (recording < 0 || recording >= m_recordingCount) { return; }
            m_recording[recording].StartRecording(id, scDev);
        }


        //---------------------------------------------------------------------
        public void StopRecordings()
        {
            if (m_recording == null) { return; }
            for (int n = 0; n < m_recordingCount; n++) { m_recording[n].StopRecordings(); }
        }

        public void StopRecordings(int recording)
        {
            if (m_recording == null) { return; }
            if (recording < 0 || recording >= m_recordingCount) { return; }
            m_recording[recording].StopRecordings();
        }

        public void StopRecording(int recording, int id)
        {
            if (m_recording == null) { return; }
            if (recording < 0 || recording >= m_recordingCount) { return; }
            m_recording[recording].StopRecording(id);
        }

        //---------------------------------------------------------------------
        public bool RecordingRunning()
        {
            for (int n = 0; n < m_recordingCount; n++)
            {
                if (m_recording[n] != null && m_recording[n].RecordingRunning()) { return true; }
            }
            return false;
        }

        public bool RecordingRunning(int recording)
        {
            if (recording < 0 || recording >= m_recordingCount || m_recording[recording] == null) { return false; }
            return m_recording[recording].RecordingRunning();
        }

        public bool RecordingRunning(int recording, int id)
        {
            if (recording < 0 || recording >= m_recordingCount || m_recording[recording] == null) { return false; }
            return m_recording[recording].RecordingRunning(id);
        }

        //---------------------------------------------------------------------
        public bool[] GetManagerRunning(int recording)
        {
            // An out-of-range index yields an empty array rather than null, so callers can iterate
            // the result without a check.
            if (recording < 0 || recording >= m_recordingCount) { return new bool[0]; }
            return m_recording[recording].ManagerRunning;
        }

        void StatusChanged(RMAction action, int recording, bool succeeded, IDeviceBase device)
        {
            actionStatusChanged?.Invoke(action, recording, succeeded, device);
        }
    }
}
