/*
 * Polls a device's system health once a second and turns the replies into events for CPU load,
 * per-CPU coder load, Ethernet link status and throughput, and WLAN quality. SetDevice uses the
 * device's type, family and platform to decide which values may be read, and stores the device
 * only when it is supported. Start then starts the timer and requests the CPU count. Every reply
 * comes back through ValueResponse, which dispatches on the id prefix. The first count reply marks
 * the monitor initialized, and until then timer ticks poll nothing. SetDevice, ReleaseDevice and
 * the timer handler serialize on a lock of the instance.
 */
using System;
using System.Timers;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class DevSysMonitor
    {
        public delegate void AvailabilityChangedEvent(int status, string errMsg);
        public delegate void InitializedEvent(int cpuCount, bool[] cpuLoadCoderInst, bool ethLink);
        public delegate void CpuLoadChangedEvent(int index, int idle, int coder, int vca);
        public delegate void CpuLoadCoderInstChangedEvent(int index, byte[] val);
        public delegate void EthLinkStatusChangedEvent(int index, int status);
        public delegate void EthLinkTroughputChangedEvent(int index, int downlink, int uplink);
        /// <summary>
        /// Besides the device's own reading, the reply handlers send 100 or -1 through this event;
        /// TooltipText is set only in the USB plug-status case.
        /// </summary>
        public delegate void WlanLinkQualityChangedEvent(int signalLevel, string TooltipText = null);
        public event AvailabilityChangedEvent availabilityChanged;
        public event InitializedEvent initialized;
        public event CpuLoadChangedEvent cpuLoadChanged;
        public event CpuLoadCoderInstChangedEvent cpuLoadCoderInstChanged;
        public event EthLinkStatusChangedEvent ethLinkStatusChanged;
        public event EthLinkTroughputChangedEvent ethLinkTroughputChanged;
        public event WlanLinkQualityChangedEvent wlanLinkQualityChanged;
        /// <summary>
        /// Ethernet values are polled only when both this switch and m_readEthLink are true; unlike
        /// m_readEthLink, SetDevice and ReleaseDevice leave this switch unchanged.
        /// </summary>
        private bool m_ethLinkEnabled = true;
        public bool EthLinkEnabled
        {
            get => m_ethLinkEnabled;
            set => m_ethLinkEnabled = value;
        }
        private IDevice m_device;
        /// <summary>
        /// Set by the first CPU-count reply; the timer handler polls nothing until it is true.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// Last reported availability status. It starts at 0 and ReleaseDevice does not reset it,
        /// so a repeated status after a device switch raises no event.
        /// </summary>
        private int m_status;
        /// <summary>
        /// Number of CPUs taken from the count reply; each tick reads the load of CPUs 1 through
        /// this count.
        /// </summary>
        private int m_cpuCount;
        /// <summary>
        /// Elapsed is raised on a thread-pool thread unless a synchronizing object is set, so the
        /// handler takes the instance lock before touching device state.
        /// </summary>
        private System.Timers.Timer m_valuesTimer = new System.Timers.Timer(1000.0);
        /// <summary>
        /// One flag per CPU; polling reads index cpuNumber-1, so at most two CPUs are supported.
        /// </summary>
        private bool[] m_readCpuLoadCoderInst = new bool[2];
        /// <summary>
        /// Per-CPU switch set by callers. Coder load is read only where both this entry and the
        /// matching m_readCpuLoadCoderInst entry are true.
        /// </summary>
        private bool[] m_cpuLoadCoderInstEnabled = new bool[2];
        private bool m_readEthLink;
        /// <summary>
        /// Set from the device's WLAN feature flag; it also gates the WLAN quality event.
        /// </summary>
        private bool m_readWlanLinkQuality;
        /// <summary>
        /// True only when the device's RCPP capabilities exist and report at least one external USB
        /// port.
        /// </summary>
        private bool m_readUsbPortPlugStatus;
        /// <summary>
        /// Set to true by SetDevice only for MIC_IP_UHD_GEN2_VSA_7100.
        /// </summary>
        private bool m_isVRMProxy;
        public IDevice Device => m_device;
        public bool IsVRMProxy => m_isVRMProxy;
        private bool m_checkWlanOperatingMode;
        private string tr(string text)
        {
            return Translator.Translate("DevSysMonitor", text);
        }
        public DevSysMonitor()
        {
            m_valuesTimer.Elapsed += ValuesTimerEvent;
        }
        /// <summary>
        /// Releases any current device first, so every flag starts cleared, then chooses which
        /// values to poll. When the device matches no supported branch, the method returns before
        /// storing it. Device then stays null and Start does nothing.
        /// </summary>
        public void SetDevice(IDevice device)
        {
            lock (this)
            {
                ReleaseDevice();
                m_isVRMProxy = false;
                if (device == null)
                {
                    return;
                }
                m_readWlanLinkQuality = device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.WLAN);
                // This flag is cleared by ReleaseDevice, so it stays set only for a qualifying
                // device.
                if (device.Type == Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VRM && device.SWVersionInt >= 1632)
                {
                    m_checkWlanOperatingMode = true;
                }
                m_readUsbPortPlugStatus = device.Capabilities.TryGetRcpp(out var conf) && conf.NumberOfExternalUsbPorts > 0;
                // CPPx cameras poll Ethernet values but no coder load.
                if (device.TypeInfo.IsCPPxCamera)
                {
                    m_readCpuLoadCoderInst[0] = false;
                    m_readCpuLoadCoderInst[1] = false;
                    m_readEthLink = true;
                }
                else if (RcppUtil.IsDeviceFamily(device, VersionTools.DeviceFamilyType.VIPX))
                {
                    // When the family comparison against 1024 holds, the device type decides. When
                    // only the comparison against 592 holds, neither coder load nor Ethernet is
                    // polled.
                    if (RcppUtil.IsDeviceFamily(device, VersionTools.DeviceFamilyType.VIPX, ">", 1024u))
                    {
                        switch (device.Type)
                        {
                            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.DINION_IP_STARLIGHT_8000:
                                m_readCpuLoadCoderInst[0] = false;
                                m_readCpuLoadCoderInst[1] = false;
                                m_readEthLink = true;
                                break;
                            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC_IP_STARLIGHT_7000:
                            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC_IP_ULTRA_7000:
                                m_readCpuLoadCoderInst[0] = true;
                                m_readCpuLoadCoderInst[1] = false;
                                m_readEthLink = true;
                                break;
                            default:
                                // On the CPP13 platform neither coder load nor Ethernet is polled;
                                // the break inside the if leaves the switch early.
                                if (device.TypeInfo.Platform == DTPlatform.CPP13)
                                {
                                    m_readCpuLoadCoderInst[0] = false;
                                    m_readCpuLoadCoderInst[1] = false;
                                    m_readEthLink = false;
                                    break;
                                }
                                m_readCpuLoadCoderInst[0] = true;
                                m_readCpuLoadCoderInst[1] = true;
                                m_readEthLink = true;
                                break;
                        }
                    }
                    else if (RcppUtil.IsDeviceFamily(device, VersionTools.DeviceFamilyType.VIPX, ">", 592u))
                    {
                        m_readCpuLoadCoderInst[0] = false;
                        m_readCpuLoadCoderInst[1] = false;
                        m_readEthLink = false;
                    }
                    else if (device.Type != Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.DINION_IP_STARLIGHT_7000)
                    {
                        return;
                    }
                }
                else if (device.Type == Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC_IP_UHD_GEN2_VSA_7100)
                {
                    m_readCpuLoadCoderInst[0] = true;
                    m_readCpuLoadCoderInst[1] = false;
                    m_readEthLink = true;
                    m_isVRMProxy = true;
                }
                else if (device.Type == Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.IMG_RTPR_SOC_FAMILY)
                {
                    m_readCpuLoadCoderInst[0] = true;
                    m_readCpuLoadCoderInst[1] = false;
                    m_readEthLink = true;
                    m_isVRMProxy = false;
                }
                else
                {
                    return;
                }
                // Reached only for supported devices; storing the device is what lets Start and
                // the timer act.
                m_device = device;
            }
        }
        /// <summary>
        /// Stops polling and clears the per-device flags and the initialized state, so a later
        /// Start requests the CPU count again. Event subscribers, the Ethernet switch and the
        /// per-CPU enable switches are kept.
        /// </summary>
        public void ReleaseDevice()
        {
            lock (this)
            {
                Stop();
                m_cpuCount = 0;
                m_initialized = false;
                m_readCpuLoadCoderInst[0] = false;
                m_readCpuLoadCoderInst[1] = false;
                m_readEthLink = false;
                m_checkWlanOperatingMode = false;
                if (m_device != null)
                {
                    m_device = null;
                }
            }
        }
        /// <summary>
        /// Does nothing without a stored device. The count request is sent only while
        /// uninitialized, so starting again after Stop resumes polling without a new count request.
        /// The count reply arrives through ValueResponse.
        /// </summary>
        public void Start()
        {
            if (m_device == null)
            {
                return;
            }
            m_valuesTimer.Start();
            if (!m_initialized)
            {
                m_device.ReadDeviceValue(RcppOpCodes.CONF_CPU_COUNT, 0, ValueOptions());
            }
        }
        public void Stop()
        {
            m_valuesTimer.Stop();
        }
        /// <summary>
        /// Indexes outside the two-entry array read as false, and SetCpuLoadCoderInstEnabled
        /// ignores them.
        /// </summary>
        public bool GetCpuLoadCoderInstEnabled(int index)
        {
            if (index >= 0 && index < m_cpuLoadCoderInstEnabled.Length)
            {
                return m_cpuLoadCoderInstEnabled[index];
            }
            return false;
        }
        public void SetCpuLoadCoderInstEnabled(int index, bool on)
        {
            if (index >= 0 && index < m_cpuLoadCoderInstEnabled.Length)
            {
                m_cpuLoadCoderInstEnabled[index] = on;
            }
        }

        /// <summary>
        /// Advances only on ticks that pass the device and initialization checks. Seal status is
        /// read when the value is divisible by 5: on the first such tick and every fifth after it.
        /// </summary>
        private uint tick;

        /// <summary>
        /// Raises availabilityChanged only when the status differs from the last one. Example:
        /// statuses 0, 0, 3, 3 produce a single event, for 3, because m_status starts at 0.
        /// </summary>
        private void SetAvailability(int status, string errMsg)
        {
            if (m_status == status)
            {
                return;
            }
            m_status = status;
            if (availabilityChanged != null)
            {
                availabilityChanged(status, errMsg);
            }
        }
        /// <summary>
        /// Every request carries a fresh ValueOptions whose callback is ValueResponse. CPU numbers
        /// start at 1, so the flag arrays are indexed with cpuNumber - 1.
        /// </summary>
        private void ValuesTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                if (m_device == null)
                {
                    return;
                }
                if (!m_initialized)
                {
                    return;
                }
                // With a count of 2, this reads the load of CPUs 1 and 2, plus coder load for each
                // CPU whose two flags are both set.
                for (ushort cpuNumber = 1; cpuNumber <= m_cpuCount; cpuNumber = (ushort)(cpuNumber + 1))
                {
                    m_device.ReadDeviceValue(RcppOpCodes.CONF_CPU_LOAD, cpuNumber, ValueOptions());
                    if (m_readCpuLoadCoderInst[cpuNumber - 1] && m_cpuLoadCoderInstEnabled[cpuNumber - 1])
                    {
                        m_device.ReadDeviceValue(RcppOpCodes.CONF_CPU_LOAD_CODER_INST, cpuNumber, ValueOptions());
                    }
                }
                if (m_readEthLink && m_ethLinkEnabled)
                {
                    if (m_device.Type != Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC_IP_UHD_GEN2_VSA_7100)
                    {
                        m_device.ReadDeviceValue(RcppOpCodes.CONF_ETH_LINK_TROUGHPUT, 0, ValueOptions());
                    }
                    else
                    {
                        // Only this device type reads throughput through a raw opcode number
                        // instead of the named constant.
                        uint opCode = 3506703408u;
                        m_device.ReadDeviceValue((OpCode)opCode, 0, ValueOptions());
                    }
                    m_device.ReadDeviceValue(RcppOpCodes.CONF_ETH_LINK_STATUS, 0, ValueOptions());
                }
                if (m_readWlanLinkQuality)
                {
                    m_device.ReadDeviceValue(RcppOpCodes.CONF_WLAN_LINK_QUALITY, 0, ValueOptions());
                }
                if (m_readUsbPortPlugStatus)
                {
                    m_device.ReadDeviceValue(RcppOpCodes.CONF_USB_PORT_PLUG_STATUS, 0, ValueOptions());
                }
                // The seal status is read only when the stored device is an RcppDevice.
                if (tick++ % 5 == 0 && m_device is RcppDevice)
                {
                    (m_device as RcppDevice).ReadSealStatus();
                }
                if (m_checkWlanOperatingMode)
                {
                    m_device.ReadDeviceValue(RcppOpCodes.CONF_WLAN_OPERATING_MODE, 0, ValueOptions());
                }
            }
        }
        /// <summary>
        /// Builds a new options object for each request, with ValueResponse as the callback and a
        /// null second argument.
        /// </summary>
        private ValueOptions ValueOptions()
        {
            return new ValueOptions(ValueResponse, null);
        }
        /// <summary>
        /// Handles every reply to requests made by this class. Write replies are ignored, and error
        /// replies go to RcpPlusRWError. Otherwise availability is updated from the reply status,
        /// and the value is dispatched by id prefix.
        /// </summary>
        private void ValueResponse(string id, object val, ValueOptions vo)
        {
            if (vo == null || !vo.IsReadOperation)
            {
                return;
            }
            int result = 0;
            // The id is a 14-character prefix followed by the descriptor number. A suffix of "2"
            // gives result 2; a shorter id or a non-numeric suffix leaves 0.
            if (id.Length > 14)
            {
                int.TryParse(id.Substring(14), out result);
            }
            if (vo.Error)
            {
                RcpPlusRWError(id, val, vo);
                return;
            }
            SetAvailability(vo.Status, vo.ErrorMessage);
            if (vo.Error)
            {
                return;
            }
            // The first count reply sets m_initialized before converting the value. A value
            // Convert cannot handle therefore leaves the monitor initialized with a count of 0 and
            // raises no initialized event. Later count replies fall into the else branch and match
            // nothing.
            if (id.StartsWith("rcpp:0A090830n") && !m_initialized)
            {
                m_initialized = true;
                try
                {
                    m_cpuCount = Convert.ToInt32(val);
                }
                catch
                {
                    return;
                }
                if (initialized != null)
                {
                    // Listeners receive the monitor's own flag array, so later changes by
                    // SetDevice or ReleaseDevice are visible through it.
                    initialized(m_cpuCount, m_readCpuLoadCoderInst, m_readEthLink);
                }
            }
            else
            {
                if (!m_initialized)
                {
                    return;
                }
                if (id.StartsWith("rcpp:0A0A0C30n"))
                {
                    if (val == null || cpuLoadChanged == null)
                    {
                        return;
                    }
                    // The first three bytes are passed as the idle, coder and vca loads; arrays
                    // shorter than three bytes are dropped.
                    var array = (byte[])val;
                    if (array != null && array.Length >= 3)
                    {
                        cpuLoadChanged(result, array[0], array[1], array[2]);
                    }
                }
                else if (id.StartsWith("rcpp:0A7D0C30n"))
                {
                    if (val != null && cpuLoadCoderInstChanged != null)
                    {
                        cpuLoadCoderInstChanged(result, (byte[])val);
                    }
                }
                else if (id.StartsWith("rcpp:0A240130n"))
                {
                    if (val != null && ethLinkStatusChanged != null)
                    {
                        ethLinkStatusChanged(result, (byte)val);
                    }
                }
                else if (id.StartsWith("rcpp:0A800830n"))
                {
                    if (val == null || ethLinkTroughputChanged == null)
                    {
                        return;
                    }
                    // The low 16 bits are downlink and the next 16 bits uplink: packed 0x00030005
                    // gives downlink 5 and uplink 3. The reply value must be a boxed ulong, or the
                    // cast throws.
                    ulong packed = (ulong)val;
                    int downlink = (int)(packed & 65535);
                    int uplink = (int)((packed & 4294901760u) >> 16);
                    ethLinkTroughputChanged(result, downlink, uplink);
                }
                else if (id.StartsWith("rcpp:D1040C30n"))
                {
                    if (val == null || ethLinkTroughputChanged == null)
                    {
                        return;
                    }
                    // This reply carries two 32-bit values, downlink at byte offset 0 and uplink
                    // at offset 4. They go out through the same event as the packed form.
                    var array = (byte[])val;
                    int downlink = (int)ConvertArray.ToUInt32(array, 0);
                    int uplink = (int)ConvertArray.ToUInt32(array, 4);
                    ethLinkTroughputChanged(result, downlink, uplink);
                }
                else
                {
                    if (id.StartsWith("rcpp:0B1C0430n0"))
                    {
                        // Forwarded only when WLAN polling was enabled for the current device.
                        if (val != null && m_readWlanLinkQuality && wlanLinkQualityChanged != null)
                        {
                            wlanLinkQualityChanged((int)val);
                        }
                        return;
                    }
                    if (id.StartsWith("rcpp:0AC70130n0"))
                    {
                        // A value of 2 reports level 100; any other value, including null, reports
                        // -1.
                        if (val != null && GuardedConvert.ToInt32(val) == 2)
                        {
                            wlanLinkQualityChanged?.Invoke(100);
                            return;
                        }
                        DevSysMonitor.WlanLinkQualityChangedEvent wlanLinkQualityChangedEvent = wlanLinkQualityChanged;
                        if (wlanLinkQualityChangedEvent == null)
                        {
                            return;
                        }
                        wlanLinkQualityChangedEvent(-1);
                        return;
                    }
                    // A plug status of 2 reports level 100 with a translated tooltip, and any
                    // other status reports -1. A null value sends nothing.
                    if (id.StartsWith("rcpp:0D250830n0") && val != null)
                    {
                        int plugStatus = GuardedConvert.ToInt32(val);
                        if (plugStatus == 2)
                        {
                            wlanLinkQualityChanged?.Invoke(100, tr("WLAN-Stick detected"));
                            return;
                        }
                        DevSysMonitor.WlanLinkQualityChangedEvent wlanLinkQualityChangedEvent = wlanLinkQualityChanged;
                        if (wlanLinkQualityChangedEvent == null)
                        {
                            return;
                        }
                        wlanLinkQualityChangedEvent(-1);
                    }
                }
            }
        }

        /// <summary>
        /// Only failed reads under the prefixes that ValueResponse treats as the CPU count and CPU
        /// load replies update availability. Errors on other values leave it unchanged.
        /// </summary>
        private void RcpPlusRWError(string id, object val, ValueOptions vo)
        {
            if (vo == null)
            {
                return;
            }
            if (!vo.IsReadOperation)
            {
                return;
            }
            if (!id.StartsWith("rcpp:0A090830n") && !id.StartsWith("rcpp:0A0A0C30n"))
            {
                return;
            }
            SetAvailability(vo.Status, vo.ErrorMessage);
        }
    }
}
