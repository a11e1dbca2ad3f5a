/*
 * Loads the encryption state of each camera a VRM records and switches it, either as the VRM-wide
 * setting or per camera. LoadValues starts a background Load, which reads the VRM switch and then
 * walks the system configuration's devices and camera lines. It reads each encoder's encryption in
 * turn, gives the camera one MessageType and updates the counters. The finished map replaces
 * m_inputs, which SetEncryption later uses to choose the cameras to write. Read and Write turn the
 * device's callback-based value calls into tasks, and m_loadID lets a newer load or a Reset
 * silence older ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Reads and writes the recording encryption of a VRM and of the cameras it records: the VRM's
    /// global switch (VRM_RECORDING_ENCRYPTION_ENABLE) and, per camera line, the encoder's record
    /// encryption (CONF_HDD_RECORD_ENCRYPTION). The cameras come from the VRM's system
    /// configuration, keyed by track ID; one that does not answer the encryption read does not
    /// support it, and one whose "configured" flag is "0" does not record. Results and save
    /// outcomes arrive through loadCompleated and saveCompleated, off the UI thread.
    /// </summary>
    public class RecordingEncryption
    {
        /// <summary>Ordered by weight, so a descending sort puts the most severe state first.</summary>
        public enum MessageType
        {
            None,
            Valid,
            NotConfigured,
            Warning,
            Error,
            ErrorCritical
        }

        public class EncryptionState
        {
            /// <summary>
            /// Also the key of the camera in the loaded dictionary.
            /// </summary>
            public uint TrackId;
            public MessageType MessageType;
            public string Message;
        }

        public class CameraInfo
        {
            public string Name;
            public string IP;
            public EncryptionState EncryptionState;
            /// <summary>
            /// Device is null when DeviceManager does not know the URL ID. Line is the camera's
            /// IDNum and is sent as the descriptor number of every read and write.
            /// </summary>
            internal IDevice Device;
            internal ushort Line;
        }

        /// <summary>
        /// On failure, total, the counters and inputs are 0 or null and globalEncryption is false;
        /// on success, total is the number of loaded cameras.
        /// </summary>
        public delegate void LoadCompleatedEvent(bool reload, string errorMessage, int total, int supported, int configured, int recording, int secureRecording, IReadOnlyDictionary<uint, CameraInfo> inputs, bool globalEncryption);

        public event LoadCompleatedEvent loadCompleated;
        public event Action<string> saveCompleated;

        public string DBConnectionError => tr("No connection to the VRM");

        SystemConfigServer m_server;
        Dictionary<uint, CameraInfo> m_inputs = new Dictionary<uint, CameraInfo>();
        /// <summary>
        /// Incremented by every LoadValues and Reset; a running load reports only while its
        /// captured value is still current.
        /// </summary>
        int m_loadID;

        static string tr(string text)
        {
            return Translator.Translate("RecordingEncryption", text);
        }

        /// <summary>Forgets the last result; a load still running is not reported.</summary>
        public void Reset()
        {
            m_loadID++;
            m_inputs = new Dictionary<uint, CameraInfo>();
        }

        /// <summary>Loads the cameras of the server, or only those given in cameras.</summary>
        public void LoadValues(bool reload, SystemConfigServer server, IEnumerable<ISubDevice> cameras)
        {
            m_server = server;
            int loadID = ++m_loadID;
            // Copied once, so the camera filter below works through a fixed list on the worker
            // thread.
            var selected = cameras?.ToList();
            Task.Run(() => Load(loadID, reload, server, selected));
        }

        async Task Load(int loadID, bool reload, SystemConfigServer server, List<ISubDevice> cameras)
        {
            // Descriptor 0 addresses the VRM itself. A missing VRM device or a failed read ends
            // the load with an error only, reported as the connection error when no read was made.
            var global = server.Device == null ? null : await Read(server.Device, RcppOpCodes.VRM_RECORDING_ENCRYPTION_ENABLE_r, 0);
            if (global == null || global.Error)
            {
                if (loadID == m_loadID)
                {
                    loadCompleated?.Invoke(reload, global?.ErrorMessage ?? DBConnectionError, 0, 0, 0, 0, 0, null, false);
                }
                return;
            }
            bool globalEncryption = Convert.ToBoolean(global.Value);

            var inputs = new Dictionary<uint, CameraInfo>();
            int supported = 0, configured = 0, recording = 0, secureRecording = 0;
            foreach (var scd in server.SCDeviceCollection.Elements.Where(d => d != null && d.URL != null))
            {
                // Cameras with track ID 0 are left out and are not counted.
                foreach (var cam in scd.Elements.Where(c => c != null && c.TrackID != 0))
                {
                    // With a selection, a camera is kept only when both its device's URL ID and
                    // its line match one selected camera.
                    if (cameras != null && !cameras.Any(c => c.Device?.URL.ID == scd.URL.ID && c.ID == cam.IDNum))
                    {
                        continue;
                    }
                    var info = new CameraInfo { Name = cam.Name, IP = scd.URL.IpAddress, Device = DeviceManager.GetDeviceByUrlID(scd.URL.ID), Line = (ushort)cam.IDNum };
                    var state = info.EncryptionState = new EncryptionState { TrackId = cam.TrackID };
                    // Keyed by track ID, so a later camera with the same ID replaces the
                    // dictionary entry.
                    inputs[cam.TrackID] = info;
                    // Any Configured value other than "0", null included, counts as recording.
                    bool isRecording = cam.Configured != "0";
                    if (isRecording)
                    {
                        recording++;
                    }

                    // Counts toward the total but not as supported; SetEncryption leaves it out
                    // because Device is null.
                    if (info.Device == null)
                    {
                        state.MessageType = MessageType.ErrorCritical;
                        state.Message = tr("Device not available");
                        continue;
                    }
                    // Awaited one camera at a time, so a slow device delays all later ones.
                    var value = await Read(info.Device, RcppOpCodes.CONF_HDD_RECORD_ENCRYPTION_r, info.Line);
                    if (value.Error)
                    {
                        state.MessageType = MessageType.Error;
                        state.Message = tr("Encryption not supported");
                        continue;
                    }
                    supported++;
                    // Example: with global on, a value of 0 gives Warning, and with global off it
                    // gives NotConfigured. Three recording cameras, one without a device, one
                    // encrypted and one not, give total 3, supported 2, configured 1, recording 3,
                    // secureRecording 1.
                    if (Convert.ToUInt32(value.Value) == 0)
                    {
                        state.MessageType = globalEncryption ? MessageType.Warning : MessageType.NotConfigured;
                        state.Message = tr("Not encrypted");
                        continue;
                    }
                    configured++;
                    if (isRecording)
                    {
                        secureRecording++;
                    }
                    state.MessageType = MessageType.Valid;
                    state.Message = tr("Encrypted");
                }
            }

            // A newer LoadValues or Reset has run, and its result is the one kept.
            if (loadID != m_loadID)
            {
                return;
            }
            // Stored before the event, so a handler that calls SetEncryption writes to the cameras
            // it was told about.
            m_inputs = inputs;
            loadCompleated?.Invoke(reload, null, inputs.Count, supported, configured, recording, secureRecording, inputs, globalEncryption);
        }

        /// <summary>
        /// With global set, switches the VRM's global encryption; otherwise the encryption of each
        /// loaded camera that supports it. Reports null on success, else the first error.
        /// </summary>
        public void SetEncryption(IDynControl owner, bool enable, bool global)
        {
            Task.Run(async () =>
            {
                // No load has run yet, so there is no VRM to write to.
                if (m_server == null)
                {
                    saveCompleated?.Invoke(DBConnectionError);
                    return;
                }
                var writes = new List<Task<ValueOptions>>();
                if (global)
                {
                    writes.Add(Write(owner, m_server.Device, RcppOpCodes.VRM_RECORDING_ENCRYPTION_ENABLE_w, 0, enable));
                }
                else
                {
                    // Skips cameras without a device and those whose read failed; Warning,
                    // NotConfigured and Valid cameras are all written.
                    foreach (var info in m_inputs.Values.Where(i => i.Device != null && i.EncryptionState.MessageType != MessageType.Error))
                    {
                        writes.Add(Write(owner, info.Device, RcppOpCodes.CONF_HDD_RECORD_ENCRYPTION_w, info.Line, enable ? 1u : 0u));
                    }
                }
                // All writes run at once. The first failure in list order is reported and the
                // errors of the others are dropped; an empty list reports success.
                var failed = (await Task.WhenAll(writes)).FirstOrDefault(vo => vo.Error);
                // When the failure has no message of its own, its status code is turned into text.
                saveCompleated?.Invoke(failed == null ? null : failed.ErrorMessage ?? RcppDevice.GetErrorString(failed.Status, 0));
            });
        }

        static Task<ValueOptions> Read(IDevice device, OpCode opCode, ushort numDescr)
        {
            var answer = new TaskCompletionSource<ValueOptions>();
            // The value is stored into the options object so the caller finds it in Value;
            // TrySetResult keeps a second callback from throwing.
            device.ReadDeviceValue(opCode, numDescr, new ValueOptions((id, val, vo) => { vo.Value = val; answer.TrySetResult(vo); }));
            return answer.Task;
        }

        static Task<ValueOptions> Write(IDynControl owner, IDevice device, OpCode opCode, ushort numDescr, object val)
        {
            var answer = new TaskCompletionSource<ValueOptions>();
            // Unlike Read, this passes the owner to the options. The task completes with the
            // options object, whose Error, ErrorMessage and Status the caller checks.
            device.WriteDeviceValue(opCode, numDescr, val, new ValueOptions(owner, (id, v, vo) => answer.TrySetResult(vo)));
            return answer.Task;
        }
    }
}
