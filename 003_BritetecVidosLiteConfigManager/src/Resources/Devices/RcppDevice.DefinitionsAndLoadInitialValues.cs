/*
 * Holds the shared definitions for RCP+ devices, and the entry point that starts loading a
 * device's initial configuration values. Static tables turn values into RCP+ output streams by
 * data type, and map BiCom errors and device types to text and features. LoadInitialValues starts
 * the asynchronous load without waiting for it. The load can leave early because of shutdown, a
 * firmware update in progress, a load already running or a load that just finished, an
 * unconfigured address, or a failed encryption check. Otherwise it resets the load counters,
 * queues the read requests, and then either processes the replies or goes straight to level 1.
 */
using System;
using System.Text;
using System.Threading;
using Ixdalin.VideoSDK.Device;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System.Linq;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Converters;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System.Threading.Tasks;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public partial class RcppDevice : Device
    {
        /// <summary>
        /// Address treated as "not configured".
        /// </summary>
        public static string NotConfiguredIP = "192.168.0.1"; //DefaultIP

        private static System.Timers.Timer m_rcpCallbackReadTimer = null;

        private static System.Timers.Timer m_rcpCallbackWriteTimer = null;

        /// <summary>
        /// Combined flag set that matches both read and write errors.
        /// </summary>
        internal static LoggingType IoErrorLogTypes = LoggingType.ReadError | LoggingType.WriteError;

        public delegate void RcpPlusValueWrittenEvent(IDevice source, string id, ValueOptions vo);

        public delegate void RcpPlusMessageReceivedEvent(IDevice device, OpCode opCode, UInt16 num, object val);

        public delegate void RecordingManagerStatusChangedEvent(IDevice device, RMAction action, int recording, bool succeeded);

        public delegate void LoadAutodetectXmlResponseEvent(IDevice device, CMEventArgs e);

        public delegate void SendValueChangedEvent(string urlID, string id, object value);
        public delegate void SendCmUnitIPAddressChangedEvent(string urlID, string newIpAddress);
        public delegate void SendCmCameraNameChangedEvent(string urlID, UInt16 numDescr, string rcpPlusValue);
        public delegate void SendCmMonitorNameChangedEvent(string urlID, UInt16 numDescr, string rcpPlusValue);
        public delegate void SendcmUnitNameChangedEvent(string urlID, string rcpPlusValue);
        public delegate void SendcmUnitPasswordChangedEvent(string urlID, UInt16 numDescr, string rcpPlusValue);
        /// <summary>
        /// Pairs a pending request with the completion source for its reply.
        /// </summary>
        private class RcpRequestState : IDisposable
        {
            public TaskCompletionSource<byte[]> TaskCompletionSource { get; set; }

            public byte[] RequestData { get; set; }

            /// <summary>
            /// Zeroes the request bytes rather than just dropping them, so the buffer content does
            /// not stay in memory after disposal.
            /// </summary>
            public void Dispose()
            {
                if (RequestData != null)
                    Array.Clear(RequestData, 0, RequestData.Length);
            }
        }

        private static readonly byte[] EmptyReponse = Enumerable.Empty<byte>().ToArray();

        /// <summary>
        /// Serializer for each RCP+ data type. Each function takes a loosely typed value, such as a
        /// string or a number, and returns the stream to send. None yields null.
        /// </summary>
        private static Dictionary<RcppDataType, Func<object, RcpOutputStream>> Converters = new Dictionary<RcppDataType, Func<object, RcpOutputStream>>()
        {
            { RcppDataType.None, (val) => { return null; } },
            { RcppDataType.Flag, (val) => new RcpOctet(Convert.ToByte(Convert.ToBoolean(CheckBoolString(val)))) },
            { RcppDataType.TOctet, (val) => new RcpOctet(Convert.ToByte(CheckBoolString(val))) },
            { RcppDataType.TWord, (val) => new RcpUShort(Convert.ToUInt16(CheckBoolString(val))) },
            { RcppDataType.TInt, (val) => new RcpInt(Convert.ToInt32(CheckBoolString(val))) },
            { RcppDataType.TDWord, (val) => new RcpULong(Convert.ToUInt32(CheckBoolString(val))) },
            { RcppDataType.POctet, (val) =>
            {
                byte[] ba = null;
                if (val is string s)
                {
                    // Only strings that IsAsciiHex accepts and whose length is even take the hex
                    // path. For example, a 4-character hex string is parsed, while a 3-character
                    // one is sent as its three ASCII bytes.
                    if (s.IsAsciiHex() && s.Length % 2 == 0)
                        ba = Ut.ParseAsciiHexToByteArr(s, 0, 0);
                    else
                        ba = Encoding.ASCII.GetBytes(s);
                }
                else ba = (byte[])val;

                RcpOutputStream os = new RcpOutputStream();
                // A null byte array leaves the stream empty instead of failing.
                if (ba != null)
                    os.write(ba, 0, ba.Length);
                return os;
            }},
            { RcppDataType.PString, (val) => new RcpString(val.ToString()) },
            { RcppDataType.PUnicode, (val) =>
                {
                    // Raw bytes are first decoded to a string by UnicodeConverter. Any other value
                    // is sent as its ToString text.
                    if (val is byte[] valByte)
                    {
                        var unicodeString = UnicodeConverter.ArrayToUnicode(valByte);
                        return new RcpWString(unicodeString);
                    }
                    return new RcpWString(val.ToString());
                }
            }
        };

        /// <summary>
        /// Readable text for each BiCom error code.
        /// </summary>
        private static Dictionary<Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom.BiComError, string> BiComErros = new Dictionary<Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom.BiComError, string>()
        {
            { BiComError.IllegalObjectID, "Illegal object id" },
            { BiComError.IllegalMemberID, "Illegal member id" },
            { BiComError.IllegalOperation, "Illegal operation" },
            { BiComError.OutOfRange, "Out of range" },
            { BiComError.IllegalDataSize, "Illegal data size" },
            { BiComError.NotAllowed, "Not allowed" },
            { BiComError.OsdActive, "OSD active" },
            { BiComError.HardwareErrorGeneral, "Hardware error general" },
            { BiComError.HardwareTimeoutError, "Hardware timeout error" },
            { BiComError.RcpPlusWriteError, "RcpPlus write error" },
            { BiComError.RepositoryReadFailed, "Repository read failed" },
            { BiComError.RepositoryWriteFailed, "Repository write failed" }
        };

        /// <summary>
        /// Feature flags for each device type. A camera gets both the Camera and VCA features.
        /// </summary>
        private static Dictionary<ConfDeviceCapabilities.DeviceTypeEn, DeviceFeature> FeaturesByDeviceType = new Dictionary<ConfDeviceCapabilities.DeviceTypeEn, DeviceFeature>()
        {
            { ConfDeviceCapabilities.DeviceTypeEn.Encoder, DeviceFeature.Encoder},
            { ConfDeviceCapabilities.DeviceTypeEn.Decoder, DeviceFeature.Decoder},
            { ConfDeviceCapabilities.DeviceTypeEn.Camera, DeviceFeature.Camera |  DeviceFeature.VCA},
            { ConfDeviceCapabilities.DeviceTypeEn.Transcoder, DeviceFeature.Transcoder},
        };

        /// <summary>
        /// A queued BiCom write: the descriptor number, the value, and its options.
        /// </summary>
        internal class BicomCommand
        {
            public UInt16 numDescr;
            public object Value;
            public ValueOptions vo;

            public BicomCommand(UInt16 numDescr, object val, ValueOptions vo)
            {
                this.numDescr = numDescr;
                this.Value = val;
                this.vo = vo;
                // Stores the command in the options' ProtocolManagerTag, so code that holds only
                // the options can reach the command.
                vo.ProtocolManagerTag = this;
            }
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, System.ComponentModel.ISynchronizeInvoke sync = null)
        {
            // Starts the load and returns at once. Completion is reported later through the
            // initial-values-received event.
            LoadInitialValuesAsync(mode);
        }

        async void LoadInitialValuesAsync(LoadInitialValuesMode mode)
        {
            if (m_shutdown)
                return;
            // While a firmware update is between backup and the reboot, the device is not queried and
            // the event is raised at once.
            if (FirmwareUpdate.State >= FirmwareUpdateState.BackupFirmware &&
                FirmwareUpdate.State < FirmwareUpdateState.WaitingForReboot)
            {
                SendInitialValuesReceivedEvent();
                return;
            }

            // While a load is running, a new request is ignored for 5 seconds after it started.
            // After that, the running load is restarted.
            if (m_initialValuesState == InitialValuesState.Loading)
            {
                if ((DateTime.UtcNow - m_lastInitialValuesStarted).TotalSeconds <= 5)
                    return;
            }
            else
            {
                // A load that finished less than 1000 ms ago is reused: the event is raised again
                // without querying the device.
                if ((DateTime.UtcNow - m_lastInitialValuesLoaded).TotalMilliseconds < 1000)
                {
                    SendInitialValuesReceivedEvent();
                    return;
                }
            }

            // Lets subscribers run their own preparation before any request goes out, and waits
            // for it when a task is returned.
            var task = PreConnect?.Invoke(this);

            if (task != null)
                await task;

            //do not shutdown connection, just reconnect in uses when send values is called
            if (m_lastInitialValuesLoaded.Ticks > 0 && Status != DeviceStatus.Authenticated && m_rcpClient != null)
            {
                m_reconnect = true;
                CheckCreateRcppClient();
            }

            if (URL.IpAddress == DefaultIP)
            {
                SendInitialValuesReceivedEvent(InitialValuesState.LoadFailed);
                return;
            }

            if (!EncryptionPassed())
            {
                SendInitialValuesReceivedEvent(InitialValuesState.LoadFailed);
                return;
            }

            var loadInitialValuesMode = LoadInitialValuesMode.All;
            // MissingValuesOnly is kept only when the stored hardware and software versions both
            // match the current ones. Otherwise the load falls back to reading everything.
            if (mode == LoadInitialValuesMode.MissingValuesOnly)
            {
                // Softwareversion changed namely upgrade --> read all initial Values cause it's maybe a new devicetype
                if (XmlDeviceDetails != null && XmlDeviceDetails.HWVersion != null && XmlDeviceDetails.HWVersion == HWVersion && XmlDeviceDetails.SWVersion != null && XmlDeviceDetails.SWVersion == SWVersion)
                {
                    loadInitialValuesMode = LoadInitialValuesMode.MissingValuesOnly;
                }

                // Always update decoders
                switch (TypeInfo.DeviceType)
                {
                    case DeviceType.VECO_VIP_X1600_DEC:
                    case DeviceType.VECO_VIP_XFM4_DEC:
                    case DeviceType.VECO_VIP_XFM8_DEC:
                    case DeviceType.VIP_X32:
                        loadInitialValuesMode = LoadInitialValuesMode.All;
                        break;
                }
            }
            
            // identify load sid
            m_sid = new object();
            // Set while the requests are being queued, and cleared only just before
            // ProcessReceivedInitialValues runs.
            m_waitForAllInitialValuesSend = true;
            m_initialValuesState = InitialValuesState.Loading;
            m_initialValuesReceiveSucceeded = 0;
            m_initialValuesReceiveFailed = 0;
            m_loadInitialValuesLevel = 0;
            m_initialValuesRequested = 0;
            m_loadInitialValuesOld = false;
            m_checkAccessOption = false;
            m_lastInitialValuesStarted = DateTime.UtcNow;
            m_loadInitialValuesMode = loadInitialValuesMode;
            if (m_onvifDevice != null)
                m_onvifDevice.LoadInitialValues(mode);

            bool check = true;
            bool load = false;
            if (loadInitialValuesMode == LoadInitialValuesMode.MissingValuesOnly)
            {
                var capbilitySet = GetDeviceValue(OpCode.GetConfigItem);
                if (capbilitySet != null)
                {
                    var bytes = capbilitySet.GetByteArray(0);
                    // The config item is read again if it is missing or shorter than 12 bytes (3 *
                    // 4). With 12 or more cached bytes, check stays false.
                    check = bytes == null || bytes.Length < 3 * 4;
                }
            }
            else
            {
                // A full load first empties the value cache under its lock, so no stale values
                // survive.
                if (m_rcpPlusValues != null)
                {
                    lock (m_rcpPlusValues)
                    {
                        m_rcpPlusValues.Clear();
                    }
                }

                ReadDeviceValue(OpCode.AsciiAll, 0, GetValueOption());
                ReadDeviceValue(OpCode.BinaryAll, 0, GetValueOption());
                ReadDeviceValue(OpCode.HWVersion, 0, GetValueOption());
                ReadDeviceValue(OpCode.SWVersion, 0, GetValueOption());
                ReadDeviceValue(OpCode.DId, 0, GetValueOption());

                load = true;
            }

            if (check)
                ReadDeviceValue(OpCode.GetConfigItem, 0, GetValueOption());

            // Nothing to load -> continue with level 1
            if (!check && !load)
            {
                LoadInitialValuesL1();
            }
            else
            {
                m_waitForAllInitialValuesSend = false;
                ProcessReceivedInitialValues();
            }
        }
    }

    /// <summary>
    /// Bundles the device, the user object, the header, and the input stream of one RCP+ callback
    /// so they can be handled together.
    /// </summary>
    internal class RcpCallbackItem
    {
        public RcppDevice Device;

        public object Obj;

        public RcpHeader Hdr;

        public RTRcpInputStream Ris;

        public RcpCallbackItem(RcppDevice device, object obj, RcpHeader hdr, RTRcpInputStream ris)
        {
            Device = device;
            Obj = obj;
            Hdr = hdr;
            Ris = ris;
        }
    }

    internal class CLock { }
}
