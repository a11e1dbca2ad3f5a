/*
 * Models a device reached over RCP+. Most properties are read back from device values looked up by
 * tag code, which are held in the m_rcpPlusValues table. These include the name, HTTP and HTTPS
 * ports, hardware and software versions, serial number and linked-device state. When a value is
 * missing, they fall back to XmlDeviceDetails or the device URL. Setters for hardware and software
 * versions create the cached value if needed and update derived flags. Each change is reported
 * through SendPropertyChangedEvent. The constructor lazily creates one pair of static callback
 * timers and queues shared by every instance. Ping sends a plain or BiCom ping through the RCP
 * client.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Security;
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public partial class RcppDevice : Device
    {
        /// <summary>
        /// Default values for m_readTimeout and m_writeTimeout; Ping passes the read timeout to
        /// sendRequest unless the ValueOptions carries a non-zero ReadTimeout.
        /// </summary>
        public const int DefaultReadTimeout = 5000;
        public const int DefaultWriteTimeout = 5000;
        public const string DefaultIP = "192.168.0.1";

        /// <summary>
        /// Static events are shared by every RcppDevice, so a handler attached here hears about
        /// changes from all devices, not one instance.
        /// </summary>
        public static event SendValueChangedEvent SendValueChanged;

        public static event SendcmUnitNameChangedEvent SendcmUnitNameChanged;
        public static event SendCmUnitIPAddressChangedEvent SendCmUnitIPAddressChanged;
        public static event SendcmUnitPasswordChangedEvent SendcmUnitPasswordChanged;
        public static event SendCmMonitorNameChangedEvent SendCmMonitorNameChanged;
        public static event SendCmCameraNameChangedEvent SendCmCameraNameChanged;

        public event RcpPlusMessageReceivedEvent rcpPlusMessageReceived;

        public event RecordingManagerStatusChangedEvent recordingManagerStatusChanged;

        public event LoadAutodetectXmlResponseEvent loadAutodetectXmlResponse;

        public event Action<IDevice> subDeviceListChanged;
        /// <summary>
        /// Stored by Ping before any request is sent, so it holds the protocol of the most recent
        /// ping.
        /// </summary>
        private PingProtocolEn m_pingProtocol;
        private bool m_waitForAllInitialValuesSend = false;
        private object m_sid = null;
        private System.Timers.Timer m_loadInitialValuesTimer = null;
        private int m_loadInitialValuesLevel = -1;
        /// <summary>
        /// Derived in the HWVersion setter from bit 0x2 of the parsed hardware version; stays false
        /// until that setter runs.
        /// </summary>
        private bool m_hasMassStorage = false;
        private BiComDeviceProperties m_biComDeviceProperties = null;
        private bool m_loadInitialValuesOld = false;
        private uint m_clusterID = 0;
        private RecordingManager m_recordingManager = new RecordingManager();
        private ConfVirtualLines m_confVirtualLines = new ConfVirtualLines();
        private StorageReport m_storageReport = null;
        private int m_biComCmdUnlockTickCount = 0;
        private RecordingSettingsDump m_recordingSettingsDump = null;
        private bool m_isBackupServer = false;
        private int m_setConfiguredFlag = 0;
        /// <summary>
        /// Name read back from the DId value by TrySetName, with trailing NUL characters removed;
        /// null when that value is missing or empty, which lets the Name getter fall back.
        /// </summary>
        private string m_deviceName = null;
        /// <summary>
        /// Low 16 bits of SWVersion parsed as hex, or 0 when the string is empty or unparsable;
        /// version checks such as SupportSubDevices compare against this.
        /// </summary>
        private uint m_swVersionInt = 0x0;
        private int m_initialValuesRequested = 0;
        private int m_initialValuesReceiveSucceeded = 0;
        private int m_initialValuesReceiveFailed = 0;
        private bool m_checkAccessOption = false;
        private NetworkCredential m_credential = null;
        private LoadInitialValuesMode m_loadInitialValuesMode;
        private System.Timers.Timer m_pingTimer = null;
        private bool m_reloadWhenOnline = false;
        private ClusterGroupSettings m_clusterGroupSettings = null;
        private ushort m_cameraFrontendIDOld = 1;
        private ConfAddRemoteDeviceCollection m_confAddRemoteDeviceCollection = null;
        private bool m_loadLocalHttpPort = true;
        /// <summary>
        /// Read timeout handed to sendRequest by Ping; settable through ReadTimeout.
        /// </summary>
        private int m_readTimeout = DefaultReadTimeout;
        private int m_writeTimeout = DefaultWriteTimeout;

        private ConcurrentDictionary<OpCode, IMessageConsumer[]> m_messageSubscriptions = new ConcurrentDictionary<OpCode, IMessageConsumer[]>();
        private ConcurrentDictionary<IMessageConsumer, ISynchronizeInvoke> m_messageSync = new ConcurrentDictionary<IMessageConsumer, ISynchronizeInvoke>();
        /// <summary>
        /// Translated "Device not configured" text, fetched on first use by the Name getter and
        /// then reused by every instance because the field is static.
        /// </summary>
        private static string NotConfigured = null;
        // Number of outstanding Write processes from the RCP library. This will support preventing message loss when 
        // RCP requests are being sent when previous operations to device are ongoing
        private uint m_pendingWriteProcesses = 0;

        // runtime vars
        internal RcpClient m_rcpClient;
        private long m_rcpClientSubscribedMessageId = 0;


        // Device configuration
        private AutodetectXmlCollection m_autodetectXmlCollection = null;

        private Hashtable m_HDRecordProfiles = new Hashtable();
        private Hashtable m_HDRecordProfilesSecondary = new Hashtable();
        private Hashtable m_HDRecordSchedule = new Hashtable();
        private Hashtable m_HDRecordScheduleSecondary = new Hashtable();
        private Hashtable m_HDRecordHolidays = new Hashtable();
        /// <summary>
        /// Static queues created once, together with the callback timers, by the first constructed
        /// instance.
        /// </summary>
        private static Queue m_rcpCallbackReadQueue;
        private static Queue m_rcpCallbackWriteQueue;
        /// <summary>
        /// Cache of device values keyed by tag code; the HWVersion and SWVersion setters lock it
        /// while checking for and adding an entry.
        /// </summary>
        private Hashtable m_rcpPlusValues = new Hashtable();
        private Hashtable m_biComValues = new Hashtable();
        private Dictionary<ushort, string> m_valueChanged = new Dictionary<ushort, string>();
        private BiComSubComponentVersion m_biComSubComponentVersion = null;
        public ISystemConfig SystemConfig;
        private System.Object m_rcpClientLock = new Object();

        private Queue<BicomCommand> m_bicomCommandQueue = new Queue<BicomCommand>();
        private List<BicomCommand> m_bicomProgressList = new List<BicomCommand>(20);

        private OnvifDevice m_onvifDevice = null;
        /// <summary>
        /// Latches to true once SupportLinkedDevice sees the matching device type ID; it is never
        /// reset to false here.
        /// </summary>
        private bool m_supportLinkedDevice = false;
        public const string InvalidAuthorizationLevel = @"RcpPlus:""Invalid auth level""";
        private CameraItemCollection m_vsgCameraCollection;

        internal const int AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS = 255;
        internal const int AUTH_LEVEL_COMMAND_AUTHENTICATED = 2;
        internal int LastAuthLevel;

        public RcppDevice(DeviceType type, string name, RcppTools.Url url)
            : base(type, name, url)
        {
            m_progID = "GCA.VIP.DeviceProxy";
            // Seeds the DId value with the constructor's name before anything has been read from
            // the device; the final argument is false here, whereas the Name setter passes true.
            AddRcppValue(OpCode.DId, 0, name, null, false);
            // The timers and queues are static, so only the first instance finds the timer null
            // and creates them. Every later instance reuses the same 1-millisecond timers and
            // queues.
            if (m_rcpCallbackReadTimer == null)
            {
                m_rcpCallbackReadTimer = new System.Timers.Timer(1);
                m_rcpCallbackWriteTimer = new System.Timers.Timer(1);
                m_rcpCallbackReadTimer.Elapsed += RcpCallbackReadTimerEvent;
                m_rcpCallbackWriteTimer.Elapsed += RcpCallbackWriteTimerEvent;
                m_rcpCallbackReadQueue = new Queue();
                m_rcpCallbackWriteQueue = new Queue();
            }
            // Lets recording manager status changes reach this device's
            // OnRecordingManagerStatusChanged handler.
            m_recordingManager.actionStatusChanged += OnRecordingManagerStatusChanged;
            // Camera types get the PTZ icon if they also have the PTZ feature, otherwise the plain
            // camera icon. Storage-manager types get the VRM icon. Any other type keeps the icon
            // set it already has.
            if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
                IconSet = TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ) ? IconIndexSet.PTZCamera : IconIndexSet.Camera;
            else if (IsStorageManagerFamily)
                IconSet = IconIndexSet.VRM;
            CreateCameras();
        }

        override public DeviceClassType DeviceClassType { get { return DeviceClassType.Rcpp; } }
        override public OnvifDevice OnvifDeviceClass { get { return m_onvifDevice; } }

        override public bool HasMassStorage
        {
            get
            {
                return m_hasMassStorage;
            }
        }

        override public RcppDevice RcppDeviceClass { get { return this; } }

        override public ITLS TLS
        {
            get
            {
                if (m_tls == null)
                    m_tls = new RcpTLS(this);
                return (m_tls);
            }
        }

        /// <summary>
        /// Refreshes m_deviceName from the DId value and raises a Name change when the effective
        /// name changed or forceEvent is set. For example, "Cam1\0\0" becomes "Cam1", and a value
        /// of only NUL characters becomes null.
        /// </summary>
        private void TrySetName(bool forceEvent = false)
        {
            // Captured before m_deviceName changes, so the comparison uses the full getter result,
            // fallbacks included. If the cleared name falls back to an equal base.Name, no event
            // is raised.
            string prev = Name;
            RcpPlusValue v = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.DId));
            string name = null;
            if (v != null)
            {
                name = v.GetString(0);

                if (!string.IsNullOrEmpty(name))
                    name = name.TrimEnd('\x0');

                if (string.IsNullOrEmpty(name))
                    name = null;
            }

            if (m_deviceName != name)
                m_deviceName = name;

            // Send event for device name for adapting tree node correctly
            if (prev != Name || forceEvent)
                SendPropertyChangedEvent(DBProperty.Name);
        }

        /// <summary>
        /// Resolves the display name in order: the name read from the device, then base.Name, then
        /// the URL ID. A URL whose IPv4 address is NotConfiguredIP yields the translated "not
        /// configured" text. With no ID at all the result is an empty string.
        /// </summary>
        override public string Name
        {
            get
            {
                if (m_deviceName != null)
                    return m_deviceName;
                if (base.Name != null)
                    return base.Name;
                if (!string.IsNullOrEmpty(m_url?.ID))
                {
                    if (m_url.IpAddressV4 == NotConfiguredIP)
                    {
                        if (NotConfigured == null)
                            NotConfigured = tr("Device not configured");
                        return NotConfigured;
                    }
                    return m_url.ID;
                }
                return string.Empty;
            }
            set
            {
                // Only writes the DId value; m_deviceName, which the getter prefers, changes only
                // when TrySetName reads the value back.
                AddRcppValue(OpCode.DId, 0, value, null, true);
            }
        }

        /// <summary>
        /// A URL whose protocol already starts with "http" (which also matches "https") is returned
        /// unchanged. Otherwise the URL is rebuilt as http on the URL's own port, then replaced by
        /// the known HTTP port, then by the known HTTPS port. HTTPS wins when both are known:
        /// HTTPPort 8080 and HTTPSPort 443 give https on 443.
        /// </summary>
        override public string HttpUrl
        {
            get
            {
                string url = URL.URL;
                if (URL.Protocol == null || !URL.Protocol.StartsWith("http"))
                {
                    url = m_url.ToProtocol("http", m_url.Port);
                    ushort port = TryGetHttpPort();
                    if (port != 0)
                        url = m_url.ToProtocol("http", port);
                    ushort httpsPort = TryGetHttpsPort();
                    if (httpsPort != 0)
                        url = m_url.ToProtocol("https", httpsPort);
                    // special case for some cameras which have HTTPPort disabled by default and are in a second LAN
                    if (port == 0 && httpsPort == 0 && m_url.Port == 1756)
                        url = m_url.ToProtocol("http", 80);
                }
                return url;
            }
        }

        /// <summary>
        /// Applies the same http/https preference as HttpUrl but on the secure URL form, and has no
        /// port-1756 fallback. With no known ports the rebuilt URL keeps its original port with
        /// protocol http.
        /// </summary>
        override public SecureString SecureHttpUrl
        {
            get
            {
                if (URL.Protocol == null || !URL.Protocol.StartsWith("http"))
                {
                    RcppTools.Url url = new RcppTools.Url(URL.SecureURL);
                    url.Protocol = "http";
                    ushort port = TryGetHttpPort();
                    if (port != 0)
                        url.Port = port;
                    port = TryGetHttpsPort();
                    if (port != 0)
                    {
                        url.Protocol = "https";
                        url.Port = port;
                    }
                    return url.SecureURL;
                }
                return URL.SecureURL;
            }
        }

        /// <summary>
        /// Returns the HTTP port from the device value when it is non-zero. Otherwise it returns
        /// the XML details port if that port is flagged enabled. A result of 0 means no port is
        /// known.
        /// </summary>
        internal ushort TryGetHttpPort()
        {
            RcpPlusValue v = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.HTTPPort));
            if (v != null)
            {
                ushort port = v.GetUInt16(0);
                if (port != 0)
                {
                    return port;
                }
            }

            if (XmlDeviceDetails != null && XmlDeviceDetails.HTTPPortEnabled)
                return XmlDeviceDetails.HTTPPort;
            return 0;
        }

        /// <summary>
        /// Same lookup order as TryGetHttpPort, for the HTTPS port and its enabled flag.
        /// </summary>
        internal ushort TryGetHttpsPort()
        {
            RcpPlusValue v = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.HTTPSPort));
            if (v != null)
            {
                ushort port = v.GetUInt16(0);
                if (port != 0)
                {
                    return port;
                }
            }

            if (XmlDeviceDetails != null && XmlDeviceDetails.HTTPSPortEnabled)
                return XmlDeviceDetails.HTTPSPort;
            return 0;
        }

        public bool LoadLocalHttpPort
        {
            get { return m_loadLocalHttpPort; }
            set { m_loadLocalHttpPort = value; }
        }

        /// <summary>
        /// When m_url already uses http or https, only port is set from the URL and protocol is
        /// left as the caller passed it. Otherwise https is preferred if URL.Protocol or
        /// CMSecurity.DefaultProtocol is https, else http. The preferred protocol's port is tried
        /// first, then the other, switching protocol to match. For example, with default http, no
        /// HTTP port and HTTPS port 443, the result is "https", 443 and true.
        /// </summary>
        override public bool GetProtocolAndPort(ref string protocol, ref ushort port)
        {
            if (m_url.Protocol == "https" || m_url.Protocol == "http")
            {
                port = m_url.Port;
                return true;
            }
            port = 0;
            protocol = "http";
            if (URL.Protocol == "https" || CMSecurity.DefaultProtocol == "https")
                protocol = "https";
            switch (protocol)
            {
                case "http":
                    if ((port = TryGetHttpPort()) > 0)
                        return true;
                    if ((port = TryGetHttpsPort()) > 0)
                    {
                        protocol = "https";
                        return true;
                    }
                    break;
                case "https":
                    if ((port = TryGetHttpsPort()) > 0)
                        return true;
                    if ((port = TryGetHttpPort()) > 0)
                    {
                        protocol = "http";
                        return true;
                    }
                    break;
            }
            // Reached when neither port is known; port is 0 and protocol holds the preferred
            // protocol.
            return false;
        }

        override public string HWVersion
        {
            get
            {
                RcpPlusValue v = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.HWVersion));
                if (v != null)
                    return v.GetString(0);
                return string.Empty;
            }
            set
            {
                RcpPlusValue v = null;
                // The lookup and insertion happen under the same lock, so two setters cannot both
                // add an entry for the same tag code.
                lock (m_rcpPlusValues)
                {
                    v = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(OpCode.HWVersion)];
                    if (v == null)
                    {
                        v = new RcpPlusValue(OpCode.HWVersion, this);
                        m_rcpPlusValues.Add(v.TagCode, v);
                    }
                }
                if (v != null)
                    v.SetValue(0, value);
                // Bit 0x2 of the parsed version marks a mass-storage device. A parsed value of 0x3
                // sets HasMassStorage to true, while 0x5 leaves it false.
                uint hwVersion = Ut.ParseAsciiHex(value, 0, 0);
                const uint VRMFlag = 0x2;
                m_hasMassStorage = (hwVersion & VRMFlag) != 0;
                SendPropertyChangedEvent(DBProperty.HWVersion);
            }


        }

        override public string SWVersion
        {
            get
            {
                RcpPlusValue v = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.SWVersion));
                if (v != null && !string.IsNullOrEmpty(v.GetString(0)))
                    return v.GetString(0);
                return string.Empty;
            }
            set
            {
                RcpPlusValue v = null;
                lock (m_rcpPlusValues)
                {
                    v = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(OpCode.SWVersion)];
                    if (v == null)
                    {
                        v = new RcpPlusValue(OpCode.SWVersion, this);
                        m_rcpPlusValues.Add(v.TagCode, v);
                    }
                }
                if (v != null)
                    v.SetValue(0, value);
                if (string.IsNullOrEmpty(value))
                    m_swVersionInt = 0;
                else
                {
                    try
                    {
                        // Only the low 16 bits are kept: "12345678" gives 0x5678. Text that is not
                        // hex, or too large for a uint, throws and is stored as 0.
                        m_swVersionInt = Convert.ToUInt32(value, 16) & 0xFFFF;
                    }
                    catch
                    {
                        m_swVersionInt = 0;
                    }
                }
                SendPropertyChangedEvent(DBProperty.SWVersion);
            }
        }
        override public string SWVersionHR
        {
            get
            {
                return VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, SWVersion, true, true);
            }
        }

        override public uint SWVersionInt
        {
            get
            {
                return m_swVersionInt;
            }
        }

        /// <summary>
        /// Octet-array values are formatted by ConvertArray.GetDeviceSerialNumber; any other data
        /// type is read as a string. A device with no value yields an empty string.
        /// </summary>
        override public string SerialNumber
        {
            get
            {
                RcpPlusValue v = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.SerialNumber));
                if (v != null)
                {
                    if (v.DataType == RcppDataType.POctet)
                        return ConvertArray.GetDeviceSerialNumber(v.GetByteArray(0));
                    return v.GetString(0); // some devices return a string for the serial number
                }
                return string.Empty;
            }
            set
            {
            }
        }

        override public string GUID
        {
            // Passes a null XML GUID when no XML details are loaded.
            get { return GuidTools.FormatGUID(this, base.GUID, m_xmlDeviceDetails?.DeviceGUID); }
        }

        internal ConfDeviceCapabilities ConfDeviceCapabilities
        {
            get;
            set;
        }

        override public int ReadTimeout
        {
            get { return m_readTimeout; }
            set { m_readTimeout = value; }
        }

        override public int WriteTimeout
        {
            get { return m_writeTimeout; }
            set { m_writeTimeout = value; }
        }

        internal BiComDeviceProperties BiComDeviceProperties
        {
            get { return m_biComDeviceProperties; }
        }
        /// <summary>
        /// Recording index 0 sets RecordingAutoActive and index 1 sets RecordingMDActive. When both
        /// are running, both flags are set; when neither is, the result is 0.
        /// </summary>
        override public DisableConditionEnum HdRecordingActive
        {
            get
            {
                return (m_recordingManager.RecordingRunning(0) ? DisableConditionEnum.RecordingAutoActive : 0) |
                       (m_recordingManager.RecordingRunning(1) ? DisableConditionEnum.RecordingMDActive : 0);
            }
        }

        override public RecordingSettingsDump RecordingSettingsDump
        {
            get
            {
                return (m_recordingSettingsDump);
            }
        }

        override public Hashtable HDRecordProfiles
        {
            get { return m_HDRecordProfiles; }
            set { m_HDRecordProfiles = value; }
        }

        override public Hashtable HDRecordProfilesSecondary
        {
            get { return m_HDRecordProfilesSecondary; }
            set { m_HDRecordProfilesSecondary = value; }
        }

        override public Hashtable HDRecordSchedule
        {
            get { return m_HDRecordSchedule; }
            set { m_HDRecordSchedule = value; }
        }

        override public Hashtable HDRecordScheduleSecondary
        {
            get { return m_HDRecordScheduleSecondary; }
            set { m_HDRecordScheduleSecondary = value; }
        }

        override public Hashtable HDRecordHolidays
        {
            get { return m_HDRecordHolidays; }
            set { m_HDRecordHolidays = value; }
        }
        override public ConfAddRemoteDeviceCollection ConfAddRemoteDeviceCollection
        {
            get
            {
                return m_confAddRemoteDeviceCollection;
            }
        }

        public Hashtable RcpPlusValues
        {
            get { return m_rcpPlusValues; }
        }
        public Hashtable BiComValues
        {
            get { return m_biComValues; }
        }

        override public ClusterGroupSettings ClusterGroupSettings
        {
            get
            {
                // if not retrieved yet, try to load cluster group settings
                if (m_clusterGroupSettings == null)
                    GetDeviceValue(OpCode.ClusterGroupSettingCapabilities);
                return (m_clusterGroupSettings);
            }
        }
        public uint ClusterID
        {
            get
            {
                return (m_clusterID);
            }
            set
            {
                // Assigning the same ID raises no event; a real change is reported as a Type
                // property change.
                if (m_clusterID == value)
                    return;
                m_clusterID = value;
                SendPropertyChangedEvent(DBProperty.Type);
            }
        }

        override public StorageReport StorageReport
        {
            get
            {
                return m_storageReport;
            }
        }

        override public RecordingManager RecordingManager
        {
            get
            {
                return (m_recordingManager);
            }
        }
        /// <summary>
        /// Creates the client on demand unless the device is shut down. After shutdown it returns
        /// null if no client exists yet.
        /// </summary>
        override public RcpClient Client
        {
            get
            {
                RcpClient client = m_rcpClient;
                if (client == null && !m_shutdown)
                    client = CheckCreateRcppClient();
                return client;
            }
        }
        override public bool IsStorageManagerFamily
        {
            get
            {
                return IsStorageManagerFamilyT(m_type);
            }
        }
        /// <summary>
        /// Capabilities read from the device take precedence over the static feature set of the
        /// device type.
        /// </summary>
        override public bool IsTranscoder
        {
            get
            {
                if (ConfDeviceCapabilities != null)
                {
                    return ConfDeviceCapabilities.DeviceType == ConfDeviceCapabilities.DeviceTypeEn.Transcoder;
                }
                return (m_typeInfo.FeatureSet & DeviceFeature.Transcoder) != 0;
            }
        }

        override public int ManagedRecordingInstance
        {
            // Without XML details the instance is reported as 1. The setter then discards the
            // value but still refreshes the icon set.
            get
            {
                if (m_xmlDeviceDetails == null)
                    return 1; // Instance 1
                return (m_xmlDeviceDetails.ManagedRecordingInstance);
            }
            set
            {
                if (m_xmlDeviceDetails != null)
                    m_xmlDeviceDetails.ManagedRecordingInstance = value;
                AssignIconSet();
            }
        }

        override public bool IsBackupServer
        {
            get
            {
                return m_isBackupServer;
            }
            set
            {
                // Unchanged values return early; a real change refreshes the icon set and is
                // reported as a Type property change.
                if (m_isBackupServer == value)
                    return;
                m_isBackupServer = value;
                AssignIconSet();
                SendPropertyChangedEvent(DBProperty.Type);
            }
        }

        override public bool Unconfigured
        {
            get
            {
                // True when the URL ID is the not-configured address, or when XML details exist
                // and are not flagged configured.
                return URL.ID == NotConfiguredIP || (XmlDeviceDetails != null && !XmlDeviceDetails.FlagConfigured);
            }
        }
        public BiComSubComponentVersion BiComSubComponentVersion
        {
            get
            {
                return m_biComSubComponentVersion;
            }
            set
            {
                m_biComSubComponentVersion = value;
            }
        }
        public AutodetectXmlCollection AutodetectXmlCollection
        {
            get
            {
                return m_autodetectXmlCollection;
            }
        }


        override public ConfVirtualLines ConfVirtualLines
        {
            get
            {
                return m_confVirtualLines;
            }
        }

        public bool LoadBicomCameraFeatures
        {
            get
            {
                // Camera Features are only available with 5.5 systems with imager pipe
                return SWVersionInt > 0x610 && DeviceTools.HasImagePipeFeatures(this);
            }
        }

        /// <summary>
        /// True when the DTypeId value holds at least 12 bytes, or when the XML details carry a
        /// non-empty DeviceTypeIDs string.
        /// </summary>
        public bool DeviceTypeIDsAvailable
        {
            get
            {
                RcpPlusValue v = GetDeviceValue(OpCode.DTypeId);
                byte[] imageIDs = v?.GetByteArray(0);
                if (imageIDs != null && imageIDs.Length >= 12)
                    return (true);
                if (XmlDeviceDetails != null && !string.IsNullOrEmpty(XmlDeviceDetails.DeviceTypeIDs))
                    return (true);
                return (false);
            }
        }

        private string MSG_CameraFrontendNotAvailable = tr("Camera frontend not available");

        override public bool SupportSubDevices
        {
            get
            {
                switch (Type)
                {
                    // Database & Authorization Managers do not have any feature to check - so we allow them always
                    case DeviceType.DatabaseManager:
                    case DeviceType.AppserverManager:
                    case DeviceType.AuthorizationManager:
                        return true;
                    // These types do not have any feature to check yet - so we allow them if they have recent SW version
                    case DeviceType.IconManager:
                    case DeviceType.KeyboardControlSD:
                    case DeviceType.WebApplicationEngine:
                    case DeviceType.EventManager:
                        // These types pass only from the low 16 bits of the software version of
                        // 0x950 upward.
                        return SWVersionInt >= 0x950;
                    default:
                        // If SupportLinkedDevice returned false, m_supportLinkedDevice is still
                        // false, so this branch in effect returns SupportLinkedDevice.
                        if (SupportLinkedDevice)
                            return true;
                        return m_supportLinkedDevice;
                }
            }
        }

        override public bool SupportLinkedDevice
        {
            get
            {
                // Once latched, no further lookup is made. While false, every call queries the
                // device type IDs again.
                if (m_supportLinkedDevice)
                    return true;

                GetDeviceTypeIDs(out var devId1, out var devId2);
                // A first device type ID of 0x6f marks linked-device support.
                if (devId1 == 0x6f)
                    m_supportLinkedDevice = true;

                return m_supportLinkedDevice;
            }
        }

        override public bool LinkedDeviceConnected
        {
            get
            {
                if (SupportLinkedDevice)
                {
                    var value = GetDeviceValue(OpCode.StrConnStatus);
                    if (value != null)
                    {
                        string ip = value.GetString(0);
                        // Sometimes 0.0.0.0 is a valid configured address when connection is not yet up.
                        if (!string.IsNullOrEmpty(ip) && ip != "0.0.0.0")
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Translates the text within the "RcppDevice" translation context.
        /// </summary>
        protected static string tr(string text)
        {
            return Britetec.Translator.Translate("RcppDevice", text);
        }

        /// <summary>
        /// Sends one ping whose reply goes to rcpCallbackPing, logging it first through LogNet. The
        /// enum's zero value sends a plain ping and BiCom sends a BiCom command. Any other protocol
        /// value only creates the client and records the protocol, with no request sent.
        /// </summary>
        override public void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null)
        {
            if (vo == null)
                vo = new ValueOptions();
            m_pingProtocol = protocol;
            // A non-zero ReadTimeout in the options overrides this device's read timeout for this
            // ping only.
            int timeout = m_readTimeout;
            if (vo.ReadTimeout != 0)
                timeout = vo.ReadTimeout;
            RcpClient client = CheckCreateRcppClient();
            if (m_pingProtocol == 0)
            {
                // Storage-manager devices are pinged with VrmPing, all others with Ping.
                OpCode opCode = IsStorageManagerFamily ? OpCode.VrmPing : OpCode.Ping;
                LogNet(LoggingType.Ping, opCode, 0, null, vo, 0);
                client.sendRequest(timeout, opCode, 0, 0, new RcpCallback(rcpCallbackPing), vo);
                return;
            }
            if (m_pingProtocol == PingProtocolEn.BiCom)
            {
                LogNet(LoggingType.Ping, OpCode.BicomCommand, 0, null, vo, 0);
                RcpOutputStream stream = new RcpOutputStream();
                // The BiCom ping is the fixed command string converted by BiComValue.GetCmdArr and
                // written into the request stream.
                byte[] cmd = BiComValue.GetCmdArr("bicom:0002011001ul");
                stream.write(cmd, 0, cmd.Length);
                client.sendRequest(timeout, OpCode.BicomCommand, 0, 0, stream, new RcpCallback(rcpCallbackPing), vo);
            }
        }
    }
}
