/*
 * Adds one device to a system configuration database in several asynchronous steps. A constructor
 * finds or builds an IDevice from a URL or from a given device. Start then picks one path:
 * discovery, reading camera names, loading initial values, or creating at once, and each path ends
 * in Create. Create hands CreatePriv to the thread pool, which runs the permission, firmware and
 * licence checks, builds an SCDevice with one camera element per video input, and writes its XML
 * at DeviceXPath. The write reply either finishes the run or loads initial values and runs Create
 * a second time; abort, timeout and dispose state is shared across callbacks and threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using static Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class DeviceCreator
    {
        /// <summary>
        /// Caller-supplied number, set by the constructors and 0 by default.
        /// </summary>
        public int TaskID;

        /// <summary>
        /// Key for SystemConfigCollection; the SystemConfig property looks the configuration up
        /// again on every read instead of holding it.
        /// </summary>
        private string m_systemConfigID;
        /// <summary>
        /// Expected number of cameras. It fills the fallback camera list in CreateVideoInputs, and
        /// a value of zero makes Start run discovery.
        /// </summary>
        private int m_videoInputCount;
        /// <summary>
        /// Count of outstanding ReadDeviceValue replies started by UpdateVolatileInfo. Each reply
        /// lowers it atomically, and the reply that brings it to zero calls QueueCreate.
        /// </summary>
        private int m_createValueOptionsPending = 0;
        private IDevice m_device = null;
        /// <summary>
        /// True when the constructor found no known device, or when initial values failed for a
        /// device of Unknown type. It makes Start run discovery, makes the write reply load initial
        /// values, and makes the second CreatePriv pass finish without writing.
        /// </summary>
        private bool m_deviceIsOffline = false;
        /// <summary>
        /// Built by CreatePriv on its first pass. CreateThreadProc passes isCreated as true once it
        /// exists, which switches CreatePriv into its second-pass behaviour.
        /// </summary>
        private SCDevice m_scDevice = null;
        /// <summary>
        /// When true, GetDeviceID(SCDevice) keeps the SCDevice's own ID even on server databases.
        /// </summary>
        internal bool ForceID = false;
        private ErrorTypeEn m_errorType = ErrorTypeEn.Unknown;
        private bool m_showLicenseErrorMsg = true;
        private bool m_showDialogs = true;
        private bool m_connectToDevice = true;
        /// <summary>
        /// Set by Abort and OnTimeout; callbacks check it on entry and stop the run.
        /// </summary>
        private bool m_abort = false;
        private IDeviceDiscovery m_deviceDiscovery;
        private string m_group = "";
        private string m_name = "";
        /// <summary>
        /// Written to the SCDevice as Recmanagement; CreatePriv overrides it with 4 when the
        /// configuration's device has ManagedRecordingInstance 2.
        /// </summary>
        private byte m_recFlag = byte.MinValue;
        /// <summary>
        /// Applied to the SCDevice only when the configuration supports pools; -1 is the default.
        /// </summary>
        private int m_poolID = -1;
        private List<KeyValuePair<string, string>> m_tags = null;
        private StatusEn m_statusEn = StatusEn.None;
        private string m_lastErrorMessage = null;
        /// <summary>
        /// Camera list for the device. It is filled from discovery, capabilities, a count, or
        /// connector-name replies, and CreatePriv turns each entry into a camera element.
        /// </summary>
        private List<VideoInput> m_videoInput = new List<VideoInput>();
        private DeviceClassType m_deviceClassType = default(DeviceClassType);
        private Url m_deviceURL = new Url();
        /// <summary>
        /// Set when the URL has a valid domain name but no valid host, and also for several device
        /// class types. When set, Start runs AutoDetectDevice.
        /// </summary>
        private bool m_discoverDevice = false;
        private bool m_checkPermitted = true;

        /// <summary>
        /// When true, Start skips discovery and calls Create directly.
        /// </summary>
        private bool m_canCreate = false;
        /// <summary>
        /// When false, QueueCreate rejects devices of type Unknown and Device_Extern.
        /// </summary>
        private bool m_createUnknownDevice = true;
        /// <summary>
        /// Starts in Start and stops in QueueCreate, so it limits only the steps before the work is
        /// queued. Dispose sets it to null, and QueueCreate checks for that to return after a
        /// timeout or failure.
        /// </summary>
        private System.Timers.Timer m_timeoutProtector = null;
        private bool m_started = false;

        /// <summary>
        /// Raised by OnEventTimerEvent with success, or with the error message.
        /// </summary>
        public delegate void CompletedEvent(DeviceCreator dc, DCEventArgs e);
        public event CompletedEvent completed;

        /// <summary>
        /// Set by CreatePriv for licence and invalid-device rejections; other failures leave it at
        /// Unknown.
        /// </summary>
        public enum ErrorTypeEn
        {
            Unknown = 0,
            License = 1,
            InvalidDevice = 2,
        }

        public enum StatusEn
        {
            None = 0,
            Finished = 1,
            Error = 2,
        }

        public IDevice Device
        {
            get { return m_device; }
        }

        public bool Started
        {
            get { return m_started; }
        }

        public ErrorTypeEn ErrorType
        {
            get { return m_errorType; }
        }

        public string LastError
        {
            get { return m_lastErrorMessage; }
        }

        public bool ShowLicenseErrorMsg
        {
            set { m_showLicenseErrorMsg = value; }
            get { return m_showLicenseErrorMsg; }
        }

        public byte RecordingFlag
        {
            set { m_recFlag = value; }
        }

        /// <summary>
        /// Can return null when the configuration is no longer in the collection; CreatePriv checks
        /// for that before using it.
        /// </summary>
        private ISystemConfig SystemConfig
        {
            get { return SystemConfigCollection.Get(m_systemConfigID); }
        }

        public bool CheckPermitted
        {
            get { return m_checkPermitted; }
            set { m_checkPermitted = value; }
        }

        public int PoolID
        {
            get { return m_poolID; }
            set { m_poolID = value; }
        }

        public StatusEn Status
        {
            get { return m_statusEn; }
        }

        private string DeviceXPath
        {
            get
            {
                if (m_scDevice == null)
                    throw new Exception("ScDevice must be initialized");
                return "/system/devices/device[@id='" + GetDeviceID(m_scDevice) + "']";
            }
        }

        public bool CreateUnknownDevice
        {
            get { return m_createUnknownDevice; }
        }

        public string Group
        {
            get { return m_group; }
            set { m_group = value; }
        }

        /// <summary>
        /// Looks up the translation of text, using this class's name as the context.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate(typeof(DeviceCreator).Name, text);
        }

        public class TranslatedMessages
        {
            public static string DeviceNotSupported
            {
                get { return DeviceCreator.tr("Device not supported:"); }
            }
        }

        /// <summary>
        /// Releases the discovery object, detaches and stops the timer, and unhooks
        /// initialValuesReceived. Setting the timer to null also makes any later QueueCreate do
        /// nothing.
        /// </summary>
        private void Dispose()
        {
            if (m_deviceDiscovery != null)
            {
                m_deviceDiscovery.Dispose();
                m_deviceDiscovery = null;
            }

            if (m_timeoutProtector != null)
            {
                m_timeoutProtector.Elapsed -= OnTimeout;
                m_timeoutProtector.Stop();
                m_timeoutProtector = null;
            }

            DisconnectEvents();
        }

        /// <summary>
        /// Shared setup for both public constructors. The timeout is set to 30000 ms (30 s) but
        /// does not run until Start.
        /// </summary>
        private DeviceCreator(string systemConfigID, string group, int taskID=0, bool showDialogs= true, bool connectToDevice= true)
        {
            TaskID = taskID;
            m_systemConfigID = systemConfigID;
            m_group = group;
            m_connectToDevice = connectToDevice;
            m_showDialogs = showDialogs;

            m_timeoutProtector = new System.Timers.Timer();
            m_timeoutProtector.Interval = 30000;
            m_timeoutProtector.Elapsed += new ElapsedEventHandler(OnTimeout);
        }

        /// <summary>
        /// Builds a creator for an IDevice the caller already has. A null device returns early and
        /// leaves m_device null.
        /// </summary>
        public DeviceCreator(string systemConfigID, IDevice device, string group, int taskID = 0, bool showDialogs = true) : this(systemConfigID, group, taskID, showDialogs, true)
        {
            if (device == null)
            {
                return;
            }

            m_device = device;
            m_deviceClassType = m_device.DeviceClassType;
            m_deviceURL = device.URL;
            m_videoInputCount = m_device.Capabilities.VideoInputCount;

            // Discovery is needed when the URL names a domain but has no valid host.
            m_discoverDevice = !m_deviceURL.IsValidHost && m_deviceURL.IsValidDomainName ? true : false;
            // These class types always go through discovery, even when a host is known.
            switch (m_device.DeviceClassType)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                case DeviceClassType.Divar:
                case DeviceClassType.DivarAN3k5k:
                case DeviceClassType.DiBos:
#pragma warning restore CS0618 // Type or member is obsolete
                case DeviceClassType.Onvif:
                    m_discoverDevice = true;
                    break;
            }
        }

        /// <summary>
        /// Resolves the device for a type and URL. It tries the URL ID first, then, for a
        /// non-default port, devices at the same domain or IP whose details list that port. Next it
        /// tries the domain name and port, and drops a match whose type or class differs. Failing
        /// all that it builds a new offline device object.
        /// </summary>
        public DeviceCreator(string systemConfigID, DeviceType type, Url url, string group, bool showDialogs = true, bool connectToDevice = true, bool createUnknownDevice = true, int taskID = 0, List<KeyValuePair<string,string>> tags = null, string name = null) : this(systemConfigID, group, taskID, showDialogs, connectToDevice)
        {
            m_tags = tags;
            m_deviceURL = url;
            m_deviceClassType = RcppDevice.GetDeviceClassType(type);

            m_name = name;
            m_device = DeviceManager.GetDeviceByUrlID(m_deviceURL.ID);
            m_createUnknownDevice = createUnknownDevice;
            bool isHttp = m_deviceURL.Protocol == "http";
            bool isHttps = m_deviceURL.Protocol == "https";

            // benutze dc nicht wenn kein custom port
            if (!Url.Ports.Values.Contains(m_deviceURL.Port))
            {
                // versuche vor der einbindung
                // die device-liste zu kontaktieren
                IEnumerable<IDevice> devices = new List<IDevice>();
                // Candidates come from the domain name when one is valid; otherwise they come from
                // the IP address.
                if (m_deviceURL.IsValidDomainName)
                {
                    devices = DeviceManager.GetDeviceListByDomainName(m_deviceURL.DomainName);
                }
                else
                {
                    devices = DeviceManager.GetDeviceListByIpAddress(m_deviceURL.IpAddress);
                }

                // The first device whose enabled HTTP or HTTPS port equals the URL port wins. For
                // example, an http URL on port 8080 matches a device whose details have
                // HTTPPortEnabled and HTTPPort 8080.
                foreach (IDevice device in devices)
                {
                    XmlDeviceDetails deviceDetails = device.XmlDeviceDetails;
                    if (deviceDetails != null)
                    {
                        if (isHttp && deviceDetails.HTTPPortEnabled)
                        {
                            if (m_deviceURL.Port == deviceDetails.HTTPPort)
                            {
                                m_device = device;
                                // keine gerätespezifischen zugangsdaten über die device-list
                                device.SetUrl(m_deviceURL);
                                break;
                            }
                        }

                        if (isHttps && deviceDetails.HTTPSPortEnabled)
                        {
                            if (m_deviceURL.Port == deviceDetails.HTTPSPort)
                            {
                                m_device = device;
                                // keine gerätespezifischen zugangsdaten über die device-list
                                device.SetUrl(m_deviceURL);
                                break;
                            }
                        }
                    }
                }
            }

            // ein gerät über den domainname laden wenn domainname und ip in der url gesetzt wurde
            // aber kein gerät gefunden werden konnte
            if (m_device == null && m_deviceURL.IsValidDomainName)
            {
                // Falls back to a lookup by domain name and port when nothing has matched yet.
                m_device = DeviceManager.GetDeviceByDomainName(m_deviceURL.DomainName, m_deviceURL.Port);
            }

            m_discoverDevice = !m_deviceURL.IsValidHost && m_deviceURL.IsValidDomainName ? true : false;
            if (m_device != null)
            {
                // && binds tighter than ||. The device is dropped if a generic Device type was
                // requested and the found type differs, or if a known class type was requested and
                // the found class differs. For example, a request for Rcpp that finds an Onvif
                // device drops it.
                if (type == DeviceType.Device &&
                    m_device.Type != type
                    || m_deviceClassType != DeviceClassType.Unknown &&
                    m_device.DeviceClassType != m_deviceClassType
                    )
                {
                    m_device = null;
                }
            }

            // No usable device was found. A placeholder is built unless discovery is needed for an
            // Rcpp class; in that case m_device stays null and OnDeviceDiscoveryDone looks up or
            // creates it.
            if (m_device == null)
            {
                // nichts gefunden
                // alte erstellen

                if (!m_discoverDevice || m_deviceClassType != DeviceClassType.Rcpp)
                {
                    // Every branch starts from an RcppDevice and marks it for discovery. Only the
                    // class checks below undo that.
                    m_device = RcppDevice.Create(type, m_deviceURL.ID, m_deviceURL);
                    m_discoverDevice = true;
                    // A known Rcpp device needs no discovery and can be created directly.
                    if (m_deviceClassType == DeviceClassType.Rcpp)
                    {
                        m_canCreate = true;
                        m_discoverDevice = false;
                    }
#pragma warning disable CS0618 // Type or member is obsolete
                    else if (m_deviceClassType == DeviceClassType.Divar || m_deviceClassType == DeviceClassType.DivarAN3k5k || m_deviceClassType == DeviceClassType.DiBos)
#pragma warning restore CS0618 // Type or member is obsolete
                    {
                        // Fills in the default admin user only when the URL carries none, so a
                        // given name is kept.
                        if (m_deviceURL.Username.Length == 0)
                        {
                            m_deviceURL.Username = DeviceTools.GetDefaultDeviceAdminUser(m_deviceClassType, type);
                        }
                    }
                    else if (m_deviceClassType == DeviceClassType.Gartevo)
                    {
                        if (m_deviceURL.Username.Length == 0)
                        {
                            m_deviceURL.Username = DeviceTools.GetDefaultDeviceAdminUser(m_deviceClassType, type);
                        }
                        // Gartevo replaces the RcppDevice with its own device type and skips
                        // discovery.
                        m_device = new GartevoDevice(type, m_deviceURL.ID, m_deviceURL);
                        m_discoverDevice = false;
                    }
                    else if (m_deviceClassType == DeviceClassType.Unknown)
                    {
                        // For an unknown class, direct creation depends on whether the caller
                        // allowed unknown devices.
                        m_canCreate = m_createUnknownDevice;
                    }
                }

                // Each placeholder counts as offline. It is written to the database first, and its
                // initial values are loaded after the write reply.
                m_deviceIsOffline = true;
            }
            else
            {
                // A found device supplies the class type when the caller did not give one.
                if (m_deviceClassType == DeviceClassType.Unknown)
                {
                    m_deviceClassType = m_device.DeviceClassType;
                }

                // Found devices of these classes are still discovered, to refresh their details
                // before creation.
                if (m_deviceClassType == DeviceClassType.Unknown || m_deviceClassType == DeviceClassType.Rcpp
                        || m_deviceClassType == DeviceClassType.Gartevo
#pragma warning disable CS0618 // Type or member is obsolete
                        || m_deviceClassType == DeviceClassType.Onvif || m_deviceClassType == DeviceClassType.DiBos || m_deviceClassType == DeviceClassType.Divar || m_deviceClassType == DeviceClassType.DivarAN3k5k
#pragma warning restore CS0618 // Type or member is obsolete
                        )
                {
                    m_discoverDevice = true;
                }

                // Stores the requested URL on the device. For the listed classes the URL-changed
                // handler is off during the call and back on after it, so that handling does not
                // run for this assignment.
                if (m_device.URL.Equals(m_deviceURL))
                {
                    IDevice vsdkDevice = null;
                    if (m_device.DeviceClassType == DeviceClassType.Gartevo
#pragma warning disable CS0618 // Type or member is obsolete
                        || m_device.DeviceClassType == DeviceClassType.Onvif || m_device.DeviceClassType == DeviceClassType.DiBos || m_device.DeviceClassType == DeviceClassType.Divar || m_device.DeviceClassType == DeviceClassType.DivarAN3k5k
#pragma warning restore CS0618 // Type or member is obsolete
                        )
                    {
                        vsdkDevice = m_device;
                    }
                    if (vsdkDevice != null)
                    {
                        vsdkDevice.OnUrlChangedEventHandlerEnabled = false;
                    }
                    m_device.SetUrl(m_deviceURL);
                    if (vsdkDevice != null)
                    {
                        vsdkDevice.OnUrlChangedEventHandlerEnabled = true;
                    }
                }
            }

            // Rcpp devices take their camera count from their capabilities.
            if (m_device != null && m_deviceClassType == DeviceClassType.Rcpp)
                m_videoInputCount = m_device.Capabilities.VideoInputCount;

            // Credentials are copied only when the requested URL has them, so blank fields do not
            // erase what the device already stores.
            if (m_device != null && m_deviceURL.Username.Length > 0 && m_device.URL.Username != m_deviceURL.Username)
            {
                m_device.URL.Username = m_deviceURL.Username;
            }
            if (m_device != null && m_deviceURL.SecurePassword.Length > 0)
            {
                m_device.URL.SecurePassword = m_deviceURL.SecurePassword;
            }
            // Without a connection, allowed unknown devices are created directly from the data
            // already held.
            if (!m_connectToDevice && m_createUnknownDevice)
            {
                m_canCreate = true;
            }
        }

        /// <summary>
        /// Starts the timeout and picks the first step. For example, an Rcpp device passed to the
        /// IDevice constructor with a valid host and 4 inputs goes to UpdateVolatileInfo. A device
        /// with 0 inputs, or one that is offline, goes to AutoDetectDevice.
        /// </summary>
        public void Start()
        {
            m_timeoutProtector.Start();
            m_started = true;

            if (m_canCreate)
            {
                Create();
            }
            else
            {
                if (m_discoverDevice || m_videoInputCount == 0 || m_deviceIsOffline)
                {
                    AutoDetectDevice(m_deviceClassType);
                }
                else if (m_deviceClassType == DeviceClassType.Rcpp)
                {
                    UpdateVolatileInfo();
                }
                else
                {
                    Create();
                }
            }
        }

        /// <summary>
        /// Success is reported as a null error message.
        /// </summary>
        private void SendFinishedEvent()
        {
            OnEventTimerEvent();
        }

        private void SendErrorEvent(string msg)
        {
            OnEventTimerEvent(msg);
        }

        /// <summary>
        /// Runs first contact. A typed device whose initial values are still None (and may be
        /// contacted) starts loading them and returns here; m_device_initialValuesReceived calls
        /// Create again. StarDome HD cameras then fetch their cluster ID before queueing, and all
        /// others queue at once.
        /// </summary>
        private void Create()
        {
            switch (m_device.Type)
            {
                case DeviceType.Unknown:
                case DeviceType.SNMP:
                    // kein first contact
                    break;
                default:
                    {
                        if (m_device.InitialValuesState == InitialValuesState.None && m_connectToDevice)
                        {
                            LoadInitialValues();
                            return;
                        }
                    }
                    break;
            }
            switch (m_device.Type)
            {
                case DeviceType.StarDome_Ip_Camera_HD:
                    RequestClusterId();
                    break;
                default:
                    QueueCreate();
                    break;
            }
        }

        /// <summary>
        /// Rejects unknown types when they are not allowed, then stops the timeout, since the
        /// queued work is not timed. If Dispose already ran, the timer is null and nothing is
        /// queued.
        /// </summary>
        private void QueueCreate()
        {
            if (!m_createUnknownDevice)
            {
                switch (m_device.Type)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    case DeviceType.Unknown:
                    case DeviceType.Device_Extern:
#pragma warning restore CS0618 // Type or member is obsolete
                        SendErrorEvent(tr("Failed load device information. Unkown device type."));
                        Dispose();
                        return;
                    default:
                        break;
                }
            }
            if (m_timeoutProtector != null)
            {
                m_timeoutProtector.Stop();
            } else
            {
                return;
            }
#pragma warning disable CS0618 // Type or member is obsolete
            ThreadPool.QueueUserWorkItem(new WaitCallback(CreateThreadProc), this);
#pragma warning restore CS0618 // Type or member is obsolete
        }

        /// <summary>
        /// Runs on a thread-pool thread. isCreated is true on the second pass, after the element
        /// was written and initial values were loaded. Each rejection sends an error and removes
        /// the element already written when isCreated is true; it then disposes, and shows a dialog
        /// for some rejections when dialogs are enabled.
        /// </summary>
        private void CreatePriv(bool isCreated, bool checkPermitted)
        {
            string msg = "";
            ISystemConfig systemConfig = SystemConfig;
            if (m_abort || systemConfig == null)
            {
                if (m_abort)
                    SendErrorEvent("Creating aborted.");
                else if (systemConfig == null)
                    SendErrorEvent("System config is null.");
                Dispose();
                return;
            }

            // A device without a URL ID cannot be stored and is reported like a missing
            // configuration.
            if (systemConfig == null || m_device.URL.ID.Length == 0)
            {
                SendErrorEvent("System config is null.");
                Dispose();
                return;
            }

            // Add device permitted
            AddDevicePermittedResult result = null;
            // When adding is not permitted, the run goes on only if dialogs are enabled and the
            // user confirms through the result object.
            if (checkPermitted && 
                !SCUtil.AddDevicePermitted(m_device, null, systemConfig,
                false, SystemConfigCollection.GetSystemConfigListBySCDeviceUrlID(m_device.URL.ID), out result, isCreated))
            {
                if (!m_showDialogs || !result.GetUserConfirmation())
                {
                    SendErrorEvent(result.ErrMsg);
                    if (isCreated)
                    {
                        systemConfig.RemoveValue(DeviceXPath);
                    }
                    Dispose();
                    return;
                }
            }

            // On a server whose own device is in the storage manager family, backup servers are
            // refused, and so is a device whose URL ID equals the configuration's ID.
            if (systemConfig.Type == SCDBType.Server && systemConfig.Device != null &&
                systemConfig.Device.IsStorageManagerFamily)
            {
                if (m_device.IsStorageManagerFamily && m_device.IsBackupServer)
                {
                    msg = tr("It is not possible to add failover server to master server.");
                    if (m_showDialogs)
                    {
                        TopMostMessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    SendErrorEvent(msg);
                    if (isCreated)
                    {
                        systemConfig.RemoveValue(DeviceXPath);
                    }
                    Dispose();
                    return;
                }
                else if (m_device.IsStorageManagerFamily && systemConfig.ID == m_device.URL.ID)
                {
                    msg = String.Format(tr("It is not possible to add VRM Server {0} to itself."), m_device.URL.ID);
                    if (m_showDialogs)
                    {
                        TopMostMessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    SendErrorEvent(msg);
                    if (isCreated)
                    {
                        systemConfig.RemoveValue(DeviceXPath);
                    }
                    Dispose();
                    return;
                }
            }

            // Applies only on a server whose device has ManagedRecordingInstance 2, and skips
            // unknown devices and empty firmware versions. A version below 1056 in RcppUtil's
            // comparison is refused.
            if ((systemConfig.Type == SCDBType.Server && systemConfig.Device != null) &&
                        systemConfig.Device.ManagedRecordingInstance == 2 &&
                        !(m_device is UnknownDevice) &&
                        !string.IsNullOrEmpty(m_device.SWVersion) &&
                        RcppUtil.IsDeviceFirmwareVersion(m_device, "<", 1056))
            {
                msg = string.Format(tr("Firmware version of device {0} is not supported by secondary VRM. Update device firmware first."), m_device.URL.ID);
                if (m_showDialogs)
                {
                    TopMostMessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                m_errorType = ErrorTypeEn.InvalidDevice;
                SendErrorEvent(msg);
                CmLog.Log(LoggingType.Error, msg);
                if (isCreated)
                {
                    systemConfig.RemoveValue(DeviceXPath);
                }
                Dispose();
                return;
            }

            // Inputs gathered earlier (for example by UpdateVolatileInfo) are kept.
            // m_device_initialValuesReceived clears the list, so the second pass rebuilds it.
            if (m_videoInput.Count == 0)
            {
                CreateVideoInputs();
            }

            List<bool> configured = null;
            // Licence checks run only on storage-manager servers and only when there are cameras.
            // The needed channel count normally equals the input count, but StarDome HD cameras
            // use their assigned-camera bitmask instead.
            if (systemConfig.Type == SCDBType.Server && m_videoInput.Count > 0)
            {
                if (systemConfig.Device != null && systemConfig.Device.IsStorageManagerFamily)
                {
                    // Licence check
                    switch (systemConfig.VrmLicenseInformation.Type)
                    {
                        case VrmLicenseInformation.LicenceTypeEn.LicenseExpired:
                            msg = tr("License expired.");
                            if (m_showDialogs)
                            {
                                TopMostMessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            }
                            m_errorType = ErrorTypeEn.License;
                            SendErrorEvent(msg);
                            CmLog.Log(LoggingType.Error, "DeviceCreator.CreatePriv: " + msg);
                            if (isCreated)
                            {
                                systemConfig.RemoveValue(DeviceXPath);
                            }
                            Dispose();
                            return;
                        default:
                            // Check if enough channels are available
                            if (!systemConfig.VrmLicenseInformation.AddUsedChannels(GetLicensesNeeded(m_device, m_videoInput.Count, out configured)))
                            {
                                msg = tr("Not enough licensed channels.");
                                if (m_showLicenseErrorMsg && m_showDialogs)
                                {
                                    TopMostMessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                m_errorType = ErrorTypeEn.License;
                                SendErrorEvent(msg);
                                CmLog.Log(LoggingType.Error, "DeviceCreator.CreatePriv: " + msg);
                                if (isCreated)
                                {
                                    systemConfig.RemoveValue(DeviceXPath);
                                }
                                Dispose();
                                return;
                            }
                            break;
                    }

                    // AlarmManager devices are refused on storage-manager servers after the
                    // licence check.
                    switch (m_device.Type)
                    {
                        // Device not available for VRM
                        case DeviceType.AlarmManager:
                            msg = TranslatedMessages.DeviceNotSupported + " " + m_device.URL.ID;
                            if (m_showDialogs)
                            {
                                TopMostMessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            }
                            m_errorType = ErrorTypeEn.InvalidDevice;
                            SendErrorEvent(msg);
                            CmLog.Log(LoggingType.Error, "DeviceCreator.CreatePriv: " + msg);
                            if (isCreated)
                            {
                                systemConfig.RemoveValue(DeviceXPath);
                            }
                            Dispose();
                            return;
                        default:
                            break;
                    }
                }
            }
            else if (m_videoInput.Count > 0 && m_device.Type == DeviceType.StarDome_Ip_Camera_HD)
            {
                GetLicensesNeeded(m_device, m_videoInput.Count, out configured);
            }

            // RemoteClient_NG devices are stored with protocol h323.
            if (m_device.Type == DeviceType.RemoteClient_NG)
            {
                m_device.URL.Protocol = "h323";
            }
            // The first pass gets a GUID or URL ID from the configuration. The second pass reuses
            // the written element's ID, or an existing server entry's ID.
            string devId = isCreated ? GetDeviceID(m_scDevice) : GetDeviceID(m_device, systemConfig);

            // Built without inputs; the camera elements are added below with the per-run
            // configured and priv values.
            m_scDevice = CreateSCDevice(m_device, systemConfig, null, devId);
            // The requested URL takes precedence over the device's own URL.
            m_scDevice.SetUrl(m_deviceURL != null ? m_deviceURL : m_device.URL);
            if (systemConfig != null && systemConfig.SupportPools)
            {
                m_scDevice.PoolID = m_poolID;
            }
            m_scDevice.Group = m_group;

            DeviceType sm_type = DeviceType.Unknown;
            if (systemConfig.Type == SCDBType.Server && systemConfig.Device != null)
            {
                sm_type = systemConfig.Device.Type;
            }

            // create camera nodes
            int id = 1;
            // Camera IDs are numbered 1, 2, 3 in list order, whatever each input's own number is.
            // With the name setting on, a device "Lobby" and input "Camera 1" give "Lobby/Camera
            // 1".
            foreach (VideoInput camInput in m_videoInput)
            {
                string camName = Settings.Settings.DbCamNameConjuncted ? m_device.Name + "/" + camInput.Name : camInput.Name;

                XmlElement camElement = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.camera]);
                camElement.SetAttribute("id", id.ToString());
                camElement.SetNodeValue("name", camName);

                // configured is indexed from zero. With [true, false], camera 1 gets "1" and
                // camera 2 gets "0"; cameras beyond the list get no flag.
                if (configured != null && configured.Count >= id)
                {
                    camElement.SetNodeValue("configured", configured[id - 1] ? "1": "0");
                }

                string priv = new SCPrivileges(uint.MaxValue, uint.MaxValue, uint.MaxValue).GetString();
                // On a server whose own device is in the storage manager family, each camera gets
                // a priv attribute with permission R, the first value set to uint.MaxValue and the
                // other two set to 0.
                if (systemConfig.Type == SCDBType.Server)
                {
                    SCPrivileges privCam = null;
                    if (RcppDevice.IsStorageManagerFamilyT(sm_type))
                    {
                        privCam = new SCPrivileges(uint.MaxValue, 0, 0);
                        privCam.PermParsed = SCPrivileges.PermParsedEn.R;
                        camElement.SetAttribute("priv", privCam.GetString());
                    }
                }

                // These device types get a fixed coding node: MPEG-2 for virtual remote clients
                // and MPEG-4 for the two network storage types.
                switch (m_device.Type)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    case DeviceType.VirtualRemoteClient:
#pragma warning restore CS0618 // Type or member is obsolete
                        camElement.SetNodeValue(SCCamera.ChildNodesXPath[SCCamera.ChildNodes.coding], CodingTypes.GetTypeString(CodingType.MPEG_2));
                        break;
#pragma warning disable CS0618 // Type or member is obsolete
                    case DeviceType.NetworkStorage_H264:
                    case DeviceType.NetworkStorage_H264_BRITETEC:
#pragma warning restore CS0618 // Type or member is obsolete
                        camElement.SetNodeValue(SCCamera.ChildNodesXPath[SCCamera.ChildNodes.coding], CodingTypes.GetTypeString(CodingType.MPEG_4));
                        break;
                    default:
                        break;
                }

                SCCamera camera = new SCCamera();
                camera.Create(camElement, systemConfig, true);
                m_scDevice.Add(camera);
                ++id;
            }

            // Overrides the caller's recording flag when the configuration's device has
            // ManagedRecordingInstance 2.
            if (systemConfig.Device != null &&
                systemConfig.Device.ManagedRecordingInstance == 2)
                m_recFlag = 4;

            m_scDevice.Recmanagement = m_recFlag.ToString();
            if (m_tags != null)
                m_scDevice.Tags = m_tags;
            if (m_name != null)
                m_scDevice.Name = m_name;

            // not connected and isCreated
            if (isCreated && m_deviceIsOffline)
            {
                SendFinishedEvent();
                Dispose();
                return;
            }

            // Subscribes before writing, so a server reply that arrives quickly is not missed.
            systemConfig.scDBChanged += new SCDBChangedEvent(systemConfig_DBChanged);
            systemConfig.SetValue(DeviceXPath, m_scDevice.CurrentXML.OuterXml);

            // File databases call the reply handler directly with success after SetValue.
            if (systemConfig.Type == SCDBType.File)
            {
                systemConfig_dbChangeReply(systemConfig.ID, DeviceXPath, true);
            }
            // The second pass ends here; on the first pass the reply handler decides what comes
            // next.
            if (isCreated)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Builds a standalone SCDevice from an IDevice. The ID comes from deviceID when given,
        /// otherwise from GetDeviceID. Cameras are added only when videoInputs has entries. The
        /// device's empty URL user name is changed in place to the default admin user.
        /// </summary>
        public static SCDevice CreateSCDevice(IDevice device, ISystemConfig systemConfig, List<VideoInput> videoInputs = null, string deviceID = null)
        {
            if (String.IsNullOrEmpty(deviceID))
            {
                deviceID = GetDeviceID(device, systemConfig);
            }

            SCDevice scDevice = new SCDevice();
            // The device element is appended under a new devices element in the factory document
            // before SCDevice.Create reads it.
            XmlElement devices = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.devices]);
            XmlElement scDev = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[scDevice.NodeType]);
            devices.AppendChild(scDev);
            scDev.SetAttribute("id", deviceID);
            scDevice.Create(scDev, systemConfig, true);

            // Server databases give the device full privileges in all three fields.
            if (systemConfig.Type == SCDBType.Server)
            {
                scDevice.Privileges = new SCPrivileges(uint.MaxValue, uint.MaxValue, uint.MaxValue);
            }

            if (device.URL.Username.Length == 0)
            {
                device.URL.Username = DeviceTools.GetDefaultDeviceAdminUser(device.Type, "");
            }
            if (device.Type == DeviceType.StarDome_Ip_Camera_HD)
            {
                // Copies the cluster ID that OnClusterIdResponse stored on the RCPP device class.
                scDevice.ClusterId = device.RcppDeviceClass.ClusterID.ToString();
            }

            scDevice.MAC = device.MacAddress;
            scDevice.SetUrl(device.URL);
            scDevice.Name = device.Name;
            scDevice.Type = device.TypeInfo.Name;
            scDevice.Firmware = device.SWVersion;

                // Product and variant IDs come from the RCPP device class when it can supply them.
                // Otherwise the product is 0 and the variant comes from
                // GetVariantIdOrSubmodelType.
                if (device.RcppDeviceClass != null)
                {
                    var typeInfo = device.TypeInfo;
                    scDevice.HardwareID = typeInfo.RcppHwId;

                    uint productCode = 0, variantId = 0, subProductCode = 0;
                if (device.RcppDeviceClass.TryGetDeviceTypeIDs(out productCode, out variantId, out subProductCode))
                    {
                        scDevice.ProductID = productCode;
                        scDevice.VariantID = variantId;
                    }
                    else
                    {
                        scDevice.ProductID = 0;
                    scDevice.VariantID = device.GetVariantIdOrSubmodelType();
                    }
                }

            if (videoInputs == null || videoInputs.Count <= 0)
            {
                return scDevice;
            }

            // add camera nodes
            var id = 1;
            // Same camera numbering, naming and coding rules as CreatePriv, but without configured
            // flags or priv attributes.
            foreach (VideoInput camInput in videoInputs)
            {
                var camName = Settings.Settings.DbCamNameConjuncted ? device.Name + "/" + camInput.Name : camInput.Name;
                var camElement = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.camera]);
                camElement.SetAttribute("id", id.ToString());
                camElement.SetNodeValue("name", camName);

                switch (device.Type)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    case DeviceType.VirtualRemoteClient:
#pragma warning restore CS0618 // Type or member is obsolete
                        camElement.SetNodeValue(
                            SCCamera.ChildNodesXPath[SCCamera.ChildNodes.coding],
                            CodingTypes.GetTypeString(CodingType.MPEG_2)
                        );
                        break;
#pragma warning disable CS0618 // Type or member is obsolete
                    case DeviceType.NetworkStorage_H264:
                    case DeviceType.NetworkStorage_H264_BRITETEC:
#pragma warning restore CS0618 // Type or member is obsolete
                        camElement.SetNodeValue(
                            SCCamera.ChildNodesXPath[SCCamera.ChildNodes.coding],
                            CodingTypes.GetTypeString(CodingType.MPEG_4)
                        );
                        break;
                    default:
                        break;
                }

                var camera = new SCCamera();
                camera.Create(camElement, systemConfig, true);
                scDevice.Add(camera);
                ++id;
            }

            return scDevice;
        }

        /// <summary>
        /// When the configuration uses device GUIDs, the device's GUID is kept unless it is null,
        /// does not parse, or is listed in InvalidGUIDs. GetValue also fills v for any element that
        /// already has that ID, and a true v gets a new GUID from GetCreateDeviceGuid. Without
        /// GUIDs, the URL ID is the device ID.
        /// </summary>
        public static string GetDeviceID(IDevice device, ISystemConfig systemConfig)
        {
            string devId = String.Empty;

            if (SCUtil.CreateDeviceGUID(systemConfig, device))
            {
                bool v = false;
                devId = device.GUID;
                Guid guid = Guid.Empty;

                if (devId == null ||
                    !Guid.TryParse(devId, out guid) ||
                    SystemConfigCollection.InvalidGUIDs.Contains(devId))
                {
                    v = true;
                }
                else
                {
                    systemConfig.GetValue(String.Format("/system/devices/device[@id='{0}']", devId), ref v);
                }

                if (v)
                {
                    devId = SystemConfigCollection.GetCreateDeviceGuid(device, systemConfig);
                }
            }
            else
            {
                devId = device.URL.ID;
            }

            return devId;
        }

        /// <summary>
        /// Builds the input list from one of three sources. Discovery camera names come first; a
        /// blank name at position 3 becomes "Camera 3", and these also update the device's camera
        /// list. Next come the capability encoder stream keys, and last a plain count.
        /// </summary>
        private void CreateVideoInputs()
        {
            if (m_device == null)
            {
                return;
            }

            if (m_deviceDiscovery != null && m_deviceDiscovery.CameraName.Count > 0)
            {
                m_videoInput.Clear();
                SortedList<int, ISubDevice> cameras = new SortedList<int, ISubDevice>();
                foreach (KeyValuePair<int, string> nameAndPosition in m_deviceDiscovery.CameraName)
                {
                    string name = "";
                    if (nameAndPosition.Value.Length > 0)
                    {
                        name = nameAndPosition.Value;
                    }
                    else
                    {
                        name = "Camera " + nameAndPosition.Key;
                    }
                    m_videoInput.Add(new VideoInput(nameAndPosition.Key, name));
                    cameras.Add(nameAndPosition.Key, new Camera(nameAndPosition.Key, nameAndPosition.Value, m_device));
                }
                m_device.UpdateCameras(cameras);
            }
            else
            {
                ConfCapabilityList capList;
                // Without capabilities, the count comes from the field or the device. At least one
                // camera is kept: a count of 0 gives a single "Camera 1".
                if (!m_device.Capabilities.TryGetCommon(out capList))
                {
                    m_videoInput.Clear();
                    if (m_videoInputCount == 0 && m_device != null) m_videoInputCount = m_device.Capabilities != null ? m_device.Capabilities.VideoInputCount : 0;
                    // mindestens eine kamera muss sein
                    if (m_videoInputCount == 0) m_videoInputCount = 1;

                    for (ushort i = 0; i < m_videoInputCount; ++i)
                    {
                        m_videoInput.Add(new VideoInput(i + 1, "Camera " + (i + 1).ToString()));
                    }
                }
                else
                {
                    m_videoInput.Clear();

                    // Uses the encoder stream keys as input numbers; for example, keys 1 and 3
                    // give "Camera 1" and "Camera 3". An empty section still gives camera 1.
                    var ids = capList.SectionVideoEncoderStream1.Keys.ToList();
                    if (ids.Count == 0)
                        ids.Add(1);

                    foreach (var id in ids)
                    {
                        m_videoInput.Add(new VideoInput(id, "Camera " + id.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// On server databases, unless ForceID is set, an existing entry with the same device URL
        /// ID supplies the ID. For example, a new GUID G with an existing entry X gives X, so the
        /// write replaces that entry.
        /// </summary>
        private string GetDeviceID(SCDevice scDev)
        {
            string devID = m_scDevice.ID;
            SCDevice dev = SystemConfig.GetDeviceByUrlID(m_device.URL.ID);

            if (!ForceID && SystemConfig.Type == SCDBType.Server)
            {
                if (dev != null && dev.ID != devID)
                {
                    devID = dev.ID;
                }
            }
            return devID;
        }

        /// <summary>
        /// Only StarDome HD cameras differ from defaultCount. Their assigned-camera value is read
        /// as a 32-bit mask, with one configured entry per bit. For example, mask 0x5 sets bits 0
        /// and 2, giving count 2 and configured [true, false, true, false, ...] with 32 entries. A
        /// null reply or another type returns defaultCount and an empty list.
        /// </summary>
        public static int GetLicensesNeeded(IDevice device, int defaultCount, out List<bool> configured)
        {
            configured = new List<bool>();

            if (device.Type != DeviceType.StarDome_Ip_Camera_HD)
            {
                return defaultCount;
            }

            RcpPlusValue res = device.GetDeviceValue(OpCode.StarDome_Service_GetAssignedCameras);
            if (res == null)
            {
                return defaultCount;
            }

            uint bitmask = res.GetUInt32(0);
            int count = 0;
            uint bit = 0x01;

            for (int i = 0; i < 0x20; i++)
            {
                if ((bitmask & bit) > 0)
                {
                    count++;
                    configured.Add(true);
                }
                else
                {
                    // list must be full also of not configured streams
                    configured.Add(false);
                }

                bit <<= 1;
            }
            return count;
        }

        /// <summary>
        /// Picks the discovery object for the class type. Unknown uses RCPP discovery with the
        /// extra 2000 argument; the three listed class types take the ProgID from a matching
        /// device. DivarAN3k5k, Onvif and Iscsi load initial values instead of discovering.
        /// </summary>
        private void AutoDetectDevice(DeviceClassType devType)
        {
            string progId = "";

            switch (devType)
            {
                case DeviceClassType.Unknown:
                    {
                        m_deviceDiscovery = new DeviceDiscoveryRcpp(m_deviceURL, 2000);

                    }
                    break;
                case DeviceClassType.Rcpp:
                    {
                        m_deviceDiscovery = new DeviceDiscoveryRcpp(m_deviceURL);

                    }
                    break;
#pragma warning disable CS0618 // Type or member is obsolete
                case DeviceClassType.Divar:
#pragma warning restore CS0618 // Type or member is obsolete
                    {
                        if (m_device != null && m_device is DivarDevice)
                        {
                            progId = m_device.ProgID;
                        }
                        m_deviceDiscovery = new DeviceDiscoveryVSDK(m_deviceURL, progId);
                    }
                    break;
#pragma warning disable CS0618 // Type or member is obsolete
                case DeviceClassType.DiBos:
#pragma warning restore CS0618 // Type or member is obsolete
                    {
                        if (m_device != null && m_device is DiBosDevice)
                        {
                            progId = m_device.ProgID;
                        }
                        m_deviceDiscovery = new DeviceDiscoveryVSDK(m_deviceURL, progId);
                    }
                    break;
                case DeviceClassType.Gartevo:
                    {
                        if (m_device != null && m_device is GartevoDevice)
                        {
                            progId = m_device.ProgID;
                        }
                        // Gartevo discovery uses the VsdkDevice's own discovery URL rather than
                        // m_deviceURL.
                        m_deviceDiscovery = new DeviceDiscoveryVSDK((m_device as VsdkDevice).DeviceDiscoveryURL, progId);
                    }
                    break;
#pragma warning disable CS0618 // Type or member is obsolete
                case DeviceClassType.DivarAN3k5k:
#pragma warning restore CS0618 // Type or member is obsolete
                case DeviceClassType.Onvif:
#pragma warning disable CS0618 // Type or member is obsolete
                case DeviceClassType.Iscsi:
#pragma warning restore CS0618 // Type or member is obsolete
                    LoadInitialValues();
                    break;
            }

            // The done handler is attached before Start, so a discovery that finishes at once is
            // still seen.
            if (m_deviceDiscovery != null)
            {
                m_deviceDiscovery.done += new DeviceDiscovery.DoneEvent(OnDeviceDiscoveryDone);
                m_deviceDiscovery.Start();
            }
        }

        /// <summary>
        /// An abort stops the run only when the class type is known; an unknown-class run goes on.
        /// A failed discovery still creates an existing device unless host lookup failed. A
        /// successful one sets the class type, finds or builds the device, copies the discovered
        /// details and camera count, and calls Create.
        /// </summary>
        private void OnDeviceDiscoveryDone(string url, bool success)
        {
            // check if aborted
            if (m_abort)
            {
                if (m_deviceClassType != DeviceClassType.Unknown)
                {
                    SendErrorEvent("Creating aborted.");
                    Dispose();
                    return;
                }
            }

            if (!success)
            {
                if (m_deviceDiscovery.Result != DeviceDiscovery.ResultEn.ErrorGetHostAddresses && m_device != null)
                {
                    Create();
                }
                else
                {
                    String msg = "Failed discover device. " + m_deviceDiscovery.ErrorMsg;
                    SendErrorEvent(msg);
                    CmLog.Log(LoggingType.Error, "DeviceCreator.OnDeviceDiscoveryDone: " + msg);
                    Dispose();
                }
                return;
            }

            m_deviceClassType = RcppDevice.GetDeviceClassType(m_deviceDiscovery.Type);
            // An RCPP discovery that reports no known type is still treated as an Rcpp device.
            if (m_deviceClassType == DeviceClassType.Unknown &&
                m_deviceDiscovery.GetType() == typeof(DeviceDiscoveryRcpp))
            {
                m_deviceClassType = DeviceClassType.Rcpp;
            }

            m_deviceURL.SyncIpAddresses(m_deviceDiscovery.URL, false);

            // Looks up by URL ID, then by discovered MAC address and port, and builds a new device
            // only when both fail.
            if (m_device == null)
            {
                m_device = DeviceManager.GetDeviceByUrlID(m_deviceURL.ID);
                if (m_device == null && m_deviceDiscovery.MacAddress.Length > 0)
                {
                    m_device = DeviceManager.GetDeviceByMacAddressAndPort(m_deviceDiscovery.MacAddress, m_deviceURL.Port);
                }
                // create device
                if (m_device == null)
                {
                    m_device = RcppDevice.Create(m_deviceDiscovery.Type, m_deviceURL.ID, m_deviceURL);
                }
            }

            if (m_device.DeviceCapability == null)
            {
                (m_device as Resources.Devices.Device)?.SetDeviceCapability(m_deviceDiscovery.DeviceCapability);
            }
            m_device.Name = m_deviceDiscovery.UnitName;
            // A device that was requested as the generic Device type keeps that type; every other
            // device takes the discovered type.
            if (m_device.Type != DeviceType.Device)
            {
                m_device.Type = m_deviceDiscovery.Type;
            }

            m_device.MacAddress = m_deviceDiscovery.MacAddress;
            m_device.URL.SyncIpAddresses(m_deviceURL, true);

            m_device.URL.DomainName = m_deviceDiscovery.URL.DomainName;

            // The credentials found by discovery replace the device's, even blank ones.
            m_device.URL.Username = m_deviceDiscovery.URL.Username;
            m_device.URL.SecurePassword = m_deviceDiscovery.URL.SecurePassword;

            int cameraCount = 0;

            // Rcpp devices count encoder streams from their own capabilities, or else from the
            // discovered capabilities. Other classes count the discovered camera names.
            if (m_deviceClassType == DeviceClassType.Rcpp)
            {
                ConfCapabilityList capList;
                if (m_device.Capabilities.TryGetCommon(out capList))
                    cameraCount = capList.SectionVideoEncoderStream1.Count;
                else if (m_deviceDiscovery.DeviceCapability != null)
                    cameraCount = m_deviceDiscovery.DeviceCapability.SectionVideoEncoderStream1.Count;
            }
            else
            {
                cameraCount = m_deviceDiscovery.CameraName.Count;
            }

            m_videoInputCount = cameraCount;
            Create();
        }

        /// <summary>
        /// Handles every reply started by UpdateVolatileInfo. Only connector-name replies without
        /// errors add an input, numbered from the control ID. Failed replies and the slot-info
        /// reply only count down, and the last reply queues creation. For example, 4 streams set
        /// the count to 5, and the fifth reply calls QueueCreate.
        /// </summary>
        private void OnDeviceValuesForCreate(string id, object val, ValueOptions vo)
        {
            uint opc = 0;
            ushort camNr = 0;

            // get cameras
            if (!vo.Error && val != null && RcpPlusValue.ParseControlId(id, ref opc, ref camNr) && opc == (uint)OpCode.VideoInput_Connector_Name)
            {
                m_videoInput.Add(new VideoInput(camNr, val.ToString()));
            }
            if (Interlocked.Decrement(ref m_createValueOptionsPending) == 0)
            {
                QueueCreate();
            }
        }

        /// <summary>
        /// A valid cluster-ID reply stores the value on the RCPP device class, where CreateSCDevice
        /// later reads it, and queues creation. Any other reply does nothing.
        /// </summary>
        public void OnClusterIdResponse(string id, object val, ValueOptions vo)
        {
            if (m_abort)
            {
                SendErrorEvent("Creating aborted.");
                Dispose();
                return;
            }

            uint opc = 0;
            ushort mCamNr = 0;

            if (!vo.Error && val != null && RcpPlusValue.ParseControlId(id, ref opc, ref mCamNr) &&
                opc == (uint)OpCode.StarDome_Service_ClusterID)
            {
                m_device.RcppDeviceClass.ClusterID = Convert.ToUInt32(val);
                QueueCreate();
            }
        }


        /// <summary>
        /// Only ChangeReply actions are passed on; other database changes are ignored.
        /// </summary>
        private void systemConfig_DBChanged(string srvID, SCDBChangedEventArgs e)
        {
            if (e.Action == SCDBChangedEventArgs.ActionEn.ChangeReply)
            {
                systemConfig_dbChangeReply(srvID, e.Xpath, e.Success);
            }
        }

        /// <summary>
        /// Ignores replies for other elements, then unsubscribes. On success, a server gets the
        /// pool and priv attributes pushed separately. A generic Device removes the manager entry
        /// with the same URL ID but a specific type. An offline, connectable device is added to the
        /// DeviceManager and loads initial values for a second Create; all others finish.
        /// </summary>
        public void systemConfig_dbChangeReply(string srvID, string xpath, bool success)
        {
            if (DeviceXPath != xpath)
            {
                return;
            }

            if (SystemConfig != null)
            {
                SystemConfig.scDBChanged -= new SCDBChangedEvent(systemConfig_DBChanged);
            }

            if (!success)
            {
                SendErrorEvent("Error write database.");
                return;
            }

            if (SystemConfig.Type == SCDBType.Server)
            {
                (SystemConfig as SystemConfigServer).SetValueExternal(DeviceXPath + "/@pool", m_scDevice.CurrentXML.GetAttribute("pool"));
                (SystemConfig as SystemConfigServer).SetValueExternal(DeviceXPath + "/@priv", m_scDevice.CurrentXML.GetAttribute("priv"));
            }

            if (m_device.Type == DeviceType.Device)
            {
                IDevice devFromManager = DeviceManager.GetDeviceByUrlID(m_deviceURL.ID);
                if (devFromManager != null && devFromManager.Type != DeviceType.Device)
                {
                    DeviceManager.Remove(devFromManager);
                }
            }

            if (m_deviceIsOffline && m_connectToDevice)
            {
                DeviceManager.Add(m_device);
                m_device.initialValuesReceived += new RcppDevice.InitialValuesReceivedEvent(m_device_initialValuesReceived);
                m_device.LoadInitialValues(LoadInitialValuesMode.All);
            }
            else
            {
                Dispose();
                SendFinishedEvent();
            }
        }

        /// <summary>
        /// Stores the message as LastError, raises completed, and logs the result. The log label is
        /// the configuration ID and the device URL joined by "|"; for example, configuration "S1"
        /// gives "S1|" followed by the URL. Without a configuration it is the URL alone.
        /// </summary>
        private void OnEventTimerEvent(string errorMsg = null)
        {
            bool succeed = errorMsg == null;

            m_lastErrorMessage = errorMsg;
            if (completed != null)
            {
                completed(this, new DCEventArgs(succeed, errorMsg));
            }
            string systemConfigUrl = "";
            ISystemConfig systemConfig = SystemConfig;
            if (systemConfig != null)
            {
                systemConfigUrl = systemConfig.ID;
            }
            if (systemConfigUrl.Length > 0)
            {
                systemConfigUrl += "|";
            }
            systemConfigUrl += m_deviceURL.URL;

            string msgBase = "DeviceCreator: Added device to the database: " + systemConfigUrl;
            if (succeed)
            {
                CmLog.Log(LoggingType.Task, "DeviceCreator: Added device to the database: " + systemConfigUrl);
            }
            else
            {
                CmLog.Log(LoggingType.Error, "DeviceCreator: Error add device to the database: " + systemConfigUrl + ". " + errorMsg);
            }
        }

        /// <summary>
        /// Ends the initial-value load. It unhooks the handler, clears the inputs so CreatePriv
        /// rebuilds them from the new state, and adopts the reported device. The device stays
        /// offline only if it is still Unknown and the load failed, and then Create runs again.
        /// </summary>
        private void m_device_initialValuesReceived(IDevice device, bool succeeded)
        {
            if (m_device != null)
            {
                m_device.initialValuesReceived -= new RcppDevice.InitialValuesReceivedEvent(m_device_initialValuesReceived);
            }
            m_videoInput.Clear();
            m_device = device;
            m_deviceIsOffline = device.Type == DeviceType.Unknown && !succeeded;

            Create();
        }

        /// <summary>
        /// Unhooks the initial-value handler and sets the flag. Work already in progress stops at
        /// its next check of m_abort; the timer keeps running.
        /// </summary>
        public void Abort()
        {
            DisconnectEvents();
            m_abort = true;
        }

        public void DisconnectEvents()
        {
            if (m_device != null)
            {
                m_device.initialValuesReceived -= new RcppDevice.InitialValuesReceivedEvent(m_device_initialValuesReceived);
            }
        }

        /// <summary>
        /// Reads one connector name per encoder stream, or per counted input, plus one slot-info
        /// value. The pending count includes that extra read and is set before any request, so
        /// early replies cannot reach zero too soon.
        /// </summary>
        private void UpdateVolatileInfo()
        {
            // check if aborted
            if (m_abort)
            {
                SendErrorEvent("Creating aborted.");
                Dispose();
                return;
            }

            ConfCapabilityList capList;
            if (m_device.Capabilities.TryGetCommon(out capList))
            {
                m_createValueOptionsPending = capList.SectionVideoEncoderStream1.Count + 1;

                foreach (KeyValuePair<int, SectionVideo> section in capList.SectionVideoEncoderStream1)
                {
                    m_device.ReadDeviceValue(OpCode.VideoInput_Connector_Name, (ushort) section.Key, new ValueOptions(OnDeviceValuesForCreate, section.Key));
                }
            }
            else
            {
                m_createValueOptionsPending = m_videoInputCount + 1;
                for (ushort i = 0; i < m_videoInputCount; ++i)
                {
                    m_device.ReadDeviceValue(OpCode.VideoInput_Connector_Name, (ushort)(i + 1), new ValueOptions(OnDeviceValuesForCreate, i + 1));
                }
            }

            m_device.ReadDeviceValue(OpCode.SlotInfo_Slot0_IdString, 0, new ValueOptions(OnDeviceValuesForCreate, 0));
        }

        /// <summary>
        /// The reply is handled by OnClusterIdResponse, which queues creation.
        /// </summary>
        private void RequestClusterId()
        {
            m_device.ReadDeviceValue(OpCode.StarDome_Service_ClusterID, 0, new ValueOptions(OnClusterIdResponse, null));
        }

        /// <summary>
        /// Subscribes before requesting, so a quick reply still reaches
        /// m_device_initialValuesReceived.
        /// </summary>
        private void LoadInitialValues()
        {
            m_device.initialValuesReceived += new RcppDevice.InitialValuesReceivedEvent(m_device_initialValuesReceived);
            m_device.LoadInitialValues(LoadInitialValuesMode.All);
        }

        /// <summary>
        /// Runs on a thread-pool thread when 30 seconds pass before QueueCreate. It sets the abort
        /// flag so pending callbacks stop, reports the timeout and disposes.
        /// </summary>
        private void OnTimeout(object sender, ElapsedEventArgs args)
        {
            m_abort = true;
            SendErrorEvent("Timeout.");
            Dispose();
        }

        /// <summary>
        /// Thread-pool entry point. The second-pass flag comes from whether an SCDevice already
        /// exists.
        /// </summary>
        private static void CreateThreadProc(Object deviceCreator)
        {
            DeviceCreator dc = deviceCreator as DeviceCreator;
            if (dc != null)
            {
                dc.CreatePriv(dc.m_scDevice != null, dc.CheckPermitted);
            }
        }
    }
}
