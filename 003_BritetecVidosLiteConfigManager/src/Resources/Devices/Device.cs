/*
 * Provides the abstract base for the configuration manager's device objects. It holds a device's
 * type, name, URL, status, trust level, cameras and keyed messages, and raises property, status
 * and URL events when these change. Two static Create factories pick a concrete subclass, either
 * from a device type or from a stored system-configuration entry. Most protocol operations are
 * virtual stubs that report "Not implemented" or return placeholders. The base supplies shared
 * plumbing: a lazily created HTTP client with a request queue, certificate and trust bookkeeping,
 * snapshot fetching and a delayed initial-values load. Message, trust, lock, TTL and status
 * changes all go through UpdateIconID, which recomputes the icon index and raises a Status
 * property change only when that index moves.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Extensions;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;                           // ImageFormat
using System.IO;
using System.Linq;                                      // OrderBy
using System.Net.Http;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;           // BiCom Tools
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;         // VDB Server
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Implements both IDevice interfaces, the local one and the WebAppsHost one, plus IDisposable.
    /// Dispose must run to detach from the URL's changed event, stop the initial-values timer and
    /// release the HTTP client and capabilities. Subclasses override the virtual members that
    /// return empty values or report errors here.
    /// </summary>
    public abstract class Device : IDevice, IDeviceBase, Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IDevice, IDisposable, IDeviceAutocompleteFilter
    {

        #region Subclasses

        /// <summary>
        /// Values form three contiguous groups: informational 0x01 to 0x3F, warnings 0x40 to 0x7F
        /// and errors 0x80 to 0xFF. SetMessage, GetMessage, HasError, Warning and Error select
        /// messages by these numeric ranges. A new warning or error kind must therefore lie between
        /// its group's first value and its End marker, or it will not be reported and will not
        /// trigger a Warning or Error property event.
        /// </summary>
        public enum MessageType
        {
            Info = 0x01,
            InfoEnd = 0x3F,

            Warning = 0x40,
            WarningTrust = 0x41,
            WarningTime = 0x42,
            WarningSeal = 0x43,
            WarningValidation = 0x44,
            WarningBooting = 0x45,
            WarningEnd = 0x7F,

            Error = 0x80,
            ErrorDuplicateAddress = 0x81,
            ErrorLocked = 0x82,
            ErrorLun = 0x83,
            ErrorSecurity = 0x84,
            ErrorFirmwareUpdate = 0x85,
            ErrorEnd = 0xFF
        }

        /// <summary>
        /// MainCamera, MainCameraPTZ and PTZCamera reuse the values of Camera and DomeCamera.
        /// Comparisons and switches on this enum cannot tell those aliases apart from the
        /// originals.
        /// </summary>
        public enum IconIndexSet
        {
            None = 0,
            Device = 1,
            Camera = 2,
            DomeCamera = 3,
            VRM = 4,
            VRM_Secondary = 5,
            VRM_Failover = 6,
            VRM_Secondary_Failover = 7,
            iSCSI = 8,
            Target = 9,
            Lun = 10,
            Divar = 11,
            Unknown = 12,
            Folder = 13,
            Pool = 14,
            Site = 15,
            Locked = 16,
            Error = 17,
            MainCamera = Camera,
            MainCameraPTZ = DomeCamera,
            PTZCamera = DomeCamera
        }

        public delegate void StatusChangedEvent(IDevice device, DeviceStatus status);
        public delegate void URLChangedEvent(IDevice device);
        public delegate void FirmwareUploadStatusChangedEvent(FirmwareUploadEventArgs args);
        public delegate void ValueResponseEvent(string id, object val, ValueOptions vo);

        #endregion

        /// <summary>
        /// Starts as an empty string rather than null, so the change comparison in MacAddress and
        /// the concatenation in UuidHashBase work before any value is set.
        /// </summary>
        private string m_macAddress = "";
        protected string m_progID = "";

        public Func<string, X509Certificate2, IEnumerable<X509Certificate2>, SslPolicyErrors, HttpCertificateVaidationResult> CustomHttpCertificateValidator;

        /// <summary>
        /// m_shutdown short-circuits the HTTP queue, responses, timer callbacks and property
        /// events. It is only set through the Shutdown property, which also raises m_disposed.
        /// </summary>
        protected bool m_disposed = false;
        protected bool m_shutdown = false;

        protected DeviceType m_type = DeviceType.Unspecified;
        protected DeviceTypeInfo m_typeInfo = null;
        protected string m_ctn;
        protected string m_name;
        /// <summary>
        /// Written only through the Status setter, which stores the value immediately but delivers
        /// statusChanged later on the DeviceManager's synchronizing object.
        /// </summary>
        DeviceStatus m_status;
        protected bool m_locked = false;
        /// <summary>
        /// Holds the last index computed by UpdateIconID. Comparing against it is what keeps
        /// repeated updates from raising redundant Status property events.
        /// </summary>
        int m_iconID;
        protected bool m_reconnect = false;

        public delegate void InitialValuesReceivedEvent(IDevice device, bool succeeded);

        public event InitialValuesReceivedEvent initialValuesReceived;
        public event URLChangedEvent urlChanged;
        public event StatusChangedEvent statusChanged;
        public event FirmwareUploadStatusChangedEvent firmwareUploadStatusChanged;
        public event Action<IDeviceBase, DBProperty> propertyChanged;
        /// <summary>The event triggers if any of the device properties change. That is device type, url, name, hardware, software. Subscribe only on big performance improvements.</summary>
        public event Action<IDeviceBase, DBProperty[]> propertiesChanged;

        public event Action<IDevice, string> valueMissingInCache;

        protected Britetec.VidosLite.ConfigManager.RcppTools.Url m_url;
        private ICommonDeviceCapabilities m_commonDeviceCapabilities;

        protected ConfCapabilityList m_deviceCapability;
        protected XmlDeviceDetails m_xmlDeviceDetails;

        protected TrustLevel m_trustLevel;
        /// <summary>
        /// Holds the last result of EncryptionPassed. A new result is acted on only when it differs
        /// from this stored value.
        /// </summary>
        ConnectionReqStatus m_conReqStatus;

        /// <summary>
        /// DateTime.MinValue means no initial values have been loaded. OnUrlChanged resets it to
        /// MinValue, and SendInitialValuesReceivedEvent stamps it with the current UTC time.
        /// </summary>
        protected DateTime m_lastInitialValuesLoaded = DateTime.MinValue;
        protected DateTime m_lastInitialValuesStarted = DateTime.MinValue;

        protected UsernameInfo m_usernameInfo;

        /// <summary>
        /// Created lazily by the public HttpDownloadStringAsync. The private overload assumes it
        /// already exists.
        /// </summary>
        protected ConcurrentQueue<DeviceValueRequest> m_httpClientRequestList;

        protected IAdvHttpClient m_httpClient = null;
        protected int m_transmittedCount = 0;
        protected int m_receivedCount = 0;

        #region message

        /// <summary>
        /// Created on the first non-null SetMessage call, and null until then. The message-region
        /// readers lock on this dictionary itself before reading it.
        /// </summary>
        Dictionary<MessageType, string> m_errorReasons = null;

        #endregion

        protected InitialValuesState m_initialValuesState;

        #region LoadInitialValues mit Timer

        /// <summary>
        /// Created on the first call to LoadInitialValues(int) with a one-second default interval.
        /// Dispose stops and unhooks it.
        /// </summary>
        private System.Timers.Timer m_startLoadInitialValuesTimer = null;

        #endregion

        /// <summary>
        /// These are the marker values and the upper bound for ZombieTTL. ReadOnly keeps an
        /// unreachable device writable only for a TTL of 0 or 1, so both negative markers, and the
        /// default of 999, make an unreachable device read-only.
        /// </summary>
        public const int ZombieTTL_Slave = -2;
        public const int ZombieTTL_Discovered = -1;
        public const int ZombieTTL_Max = 3;

        protected bool m_reloadInitialValues = false;

        protected bool m_keepDeviceInDeviceManagerWhileUnreachable = false;
        protected bool m_updateDeviceTreeOnInitialValuesLoaded = false;

        protected ITLS m_tls;
        public Action<TrustLevel> trustLevelChanged;

        /// <summary>
        /// Prefixes that GetIconSet treats as non-camera hardware. They are matched
        /// case-insensitively against the type name after all spaces have been removed.
        /// </summary>
        private static string[] RcppNonCameraNames = new string[] { "VIP", "VIDEOJET", "VJT" };
        /// <summary>
        /// Shared placeholder values returned by the base GetDeviceValue and GetBiComValue
        /// overloads. Callers receive a non-null object even when no subclass supplies data. The
        /// same instance is handed out to every device.
        /// </summary>
        private static Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue rcpp = new Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue(0, null);
        private static BiComValue bicom = new BiComValue(string.Empty, null);
        /// <summary>
        /// Loaded once per process. GetDeviceImage returns it, and GetNoVideoJpeg encodes it as
        /// JPEG on first use and caches the bytes in s_noVideoJpeg.
        /// </summary>
        private static System.Drawing.Image s_noVideo = Appearance.GetImage("Ixdalin_logo_704x576.png");
        private static byte[] s_noVideoJpeg = null;

        /// <summary>
        /// OnUrlChanged announces both properties together whenever either of them changes, so
        /// listeners always see URL and UrlID refreshed as a pair.
        /// </summary>
        static DBProperty[] s_urlProperties = new[] { DBProperty.URL, DBProperty.UrlID };

        /// <summary>
        /// Type info is looked up before anything else. The device subscribes to the changed event
        /// of its own URL object, but not to its credentialChanged event. The icon is computed
        /// last, once type, URL and capabilities are in place.
        /// </summary>
        public Device(DeviceType type,
                      string name,
                      Britetec.VidosLite.ConfigManager.RcppTools.Url url)
        {
            m_name = name;
            m_type = type;
            m_typeInfo = DeviceTypes.GetDeviceTypeInfo(m_type);

            m_url = url.Clone();
            m_url.changed += UrlChanged;

            m_commonDeviceCapabilities = new CommonDeviceCapabilities(this);

            UpdateIconID();
        }

        /// <summary>
        /// Write-only. Setting it to true also sets m_disposed. Setting it to false clears only
        /// m_shutdown and leaves m_disposed as it was.
        /// </summary>
        public bool Shutdown
        {
            set
            {
                m_shutdown = value;
                if (m_shutdown)
                {
                    m_disposed = true;
                }
            }
        }

        public virtual DeviceClassType DeviceClassType
        {
            get { return DeviceClassType.Unknown; }
        }

        public virtual RcppDevice RcppDeviceClass
        {
            get { return null; }
        }

        public virtual OnvifDevice OnvifDeviceClass
        {
            get { return null; }
        }

        /// <summary>
        /// The setter always refreshes m_typeInfo. For any type other than Unspecified it rebuilds
        /// cameras and announces Platform and ProjectCodeName, even when the value is unchanged.
        /// The icon set and the Type event follow only on an actual change: camera types get
        /// DomeCamera or Camera depending on IsPTZCamera, iSCSI devices get iSCSI, storage managers
        /// get VRM, and everything else gets Device. Example: going from Unspecified to a non-PTZ
        /// camera type runs CreateCameras, sets IconSet to Camera and raises Type.
        /// </summary>
        public DeviceType Type
        {
            get { return m_type; }
            set
            {
                DeviceType oldType = m_type;
                m_type = value;
                m_typeInfo = DeviceTypes.GetDeviceTypeInfo(m_type);
                if (m_type != DeviceType.Unspecified)
                {
                    CreateCameras();
                    SendPropertyChangedEvent(DBProperty.Platform);
                    SendPropertyChangedEvent(DBProperty.ProjectCodeName);
                }
                if (oldType != m_type)
                {
                    if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
                    {
                        IconSet = IsPTZCamera ? IconIndexSet.DomeCamera : IconIndexSet.Camera;
                    }
                    else if (this is IscsiDevice)
                    {
                        IconSet = IconIndexSet.iSCSI;
                    }
                    else
                    {
                        IconSet = IsStorageManagerFamily ? IconIndexSet.VRM : IconIndexSet.Device;
                    }
                    SendPropertyChangedEvent(DBProperty.Type);
                }
            }
        }

        /// <summary>
        /// The protocol test is a prefix check, so URLs whose protocol is http or https are
        /// returned unchanged. A missing or different protocol is rewritten to http on the same
        /// port. For example, a URL with protocol rcpp on port 80 becomes an http URL on port 80.
        /// </summary>
        public virtual string HttpUrl
        {
            get
            {
                if (URL.Protocol == null || !URL.Protocol.StartsWith("http"))
                {
                    return URL.ToProtocol("http", URL.Port);
                }
                return URL.URL;
            }
        }

        /// <summary>
        /// Applies the same prefix rule as HttpUrl. The rewrite happens on a new Url built from the
        /// SecureURL, so the device's own URL object is left unmodified.
        /// </summary>
        public virtual SecureString SecureHttpUrl
        {
            get
            {
                if (URL.Protocol == null || !URL.Protocol.StartsWith("http"))
                {
                    Britetec.VidosLite.ConfigManager.RcppTools.Url httpUrl = new Britetec.VidosLite.ConfigManager.RcppTools.Url(URL.SecureURL);
                    httpUrl.Protocol = "http";
                    return httpUrl.SecureURL;
                }
                return URL.SecureURL;
            }
        }

        #region HttpClient

        /// <summary>
        /// HttpClient and NativeNetHttpClient both lazily create and return the same m_httpClient
        /// instance.
        /// </summary>
        public IAdvHttpClient HttpClient
        {
            get
            {
                if (m_httpClient == null) { InitHttpClient(); }
                return m_httpClient;
            }
        }

        public IAdvHttpClient NativeNetHttpClient
        {
            get
            {
                if (m_httpClient == null) { InitHttpClient(); }
                return m_httpClient;
            }
        }

        /// <summary>
        /// Opening with OpenExistingOnly fails if the store does not exist rather than creating it.
        /// Passing validOnly=true restricts matches to certificates that pass validation. The
        /// method returns null when nothing matches.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 Find(string thumbprint, StoreLocation location)
        {
            X509Store store = new X509Store(location);
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection cl = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
            store.Close();
            return cl.OfType<X509Certificate2>().FirstOrDefault();
        }

        /// <summary>
        /// Only the thumbprint of the first configured client certificate is used. The current
        /// user's store is searched before the machine store. The result is null when no client
        /// certificate is configured or neither store holds a match.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 GetClientCert()
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            if (TLS != null && TLS.ClientCertificate != null && TLS.ClientCertificate.Count() > 0)
            {
                string keyStr = TLS.ClientCertificate.FirstOrDefault().Thumbprint;
                cert = Find(keyStr, StoreLocation.CurrentUser) ?? Find(keyStr, StoreLocation.LocalMachine);
            }
            return cert;
        }

        /// <summary>
        /// The existing client is disposed first, so its certificate callback is detached before
        /// the replacement is created and subscribed. Overrides should keep this order.
        /// </summary>
        protected virtual void InitHttpClient()
        {
            DisposeHttpClient();
            m_httpClient = new AdvHttpClient(this, false);
            m_httpClient.OnConnectionCertificate += OnConnectionCertificate;
        }

        /// <summary>
        /// Callback for connection certificate (peer certificate) just after connection has been established.
        /// </summary>
        protected void OnConnectionCertificate(TrustLevel trusted, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslErrors, string error)
        {
            // Only a connection that arrives while TLS holds no server certificate fills it. The
            // leaf is stored first, creating an HttpTLS if none exists, then every other chain
            // element is added, and validation is reported once. Later connections, once
            // certificates are held, change nothing here. A null peer certificate is ignored
            // entirely.
            if ((certificate == null))
                return;

            if (m_tls == null || m_tls.ServerCertificate.Count() == 0)
            {
                if ((m_tls == null))
                    m_tls = new HttpTLS(this, certificate);
                else
                    m_tls.AddServerCertificate(certificate);

                // The chain is walked with a non-generic enumerator, so each element is cast
                // explicitly. Null certificates and the leaf itself are skipped to avoid storing
                // the leaf twice.
                IEnumerator chainElements = chain.ChainElements.GetEnumerator();
                while (chainElements.MoveNext())
                {
                    X509ChainElement chainElement = (X509ChainElement)chainElements.Current;
                    // The chain starts with the leaf, which is already held.
                    if (chainElement.Certificate != null && !chainElement.Certificate.Equals(certificate))
                    {
                        m_tls.AddServerCertificate(chainElement.Certificate);
                    }
                }
                // Hands every held server certificate, together with the trust level and error
                // text from the callback, to the common validation path.
                CertificateValidationFinished(new X509Certificate2Collection(m_tls.ServerCertificate.ToArray()), trusted, error);
            }
        }

        /// <summary>
        /// The handler is unsubscribed before disposing, and the field is nulled, so the next
        /// HttpClient access or queued request builds a fresh client.
        /// </summary>
        protected void DisposeHttpClient()
        {
            if (m_httpClient != null)
            {
                m_httpClient.OnConnectionCertificate -= OnConnectionCertificate;
                m_httpClient.Dispose();
                m_httpClient = null;
            }
        }

        /// <summary>
        /// Capabilities obtained through the RCP path take precedence. Otherwise the device counts
        /// as PTZ only if its category is Camera, its type is known and its type's feature set
        /// includes PTZ.
        /// </summary>
        public bool IsPTZCamera
        {
            get
            {
                ConfDeviceCapabilities rcppCapabilities;
                if (Capabilities.TryGetRcpp(out rcppCapabilities))
                {
                    return rcppCapabilities.PtzCamera;
                }
                if (Capabilities.DeviceCategory == CommonDeviceCapabilities.DeviceCategoryEn.Camera
                    && m_type != DeviceType.Unspecified
                    && TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// When called before any connection, this creates an HttpTLS with no certificate.
        /// OnConnectionCertificate later adds the server certificates to this same object rather
        /// than replacing it.
        /// </summary>
        public virtual ITLS TLS
        {
            get
            {
                if (m_tls == null)
                {
                    m_tls = new HttpTLS(this, null);
                }
                return m_tls;
            }
        }

        #endregion HttpClient

        public DeviceTypeInfo TypeInfo
        {
            get { return m_typeInfo; }
        }

        /// <summary>
        /// Raises the CTN property change only when the value actually differs.
        /// </summary>
        public virtual string CTN
        {
            get
            {
                return m_ctn;
            }
            set
            {
                if (value != m_ctn)
                {
                    m_ctn = value;
                    SendPropertyChangedEvent(DBProperty.CTN);
                }
            }
        }

        public virtual string TypeStringOEM
        {
            get
            {


                // For the first group of types, the RCP class name combines the GUI type name from
                // XmlDeviceDetails, or the type info name if that is missing, with the cluster ID.
                // Example: a GUI name "ABC" and cluster ID 2 give "ABC/2". When RcppDeviceClass is
                // null, the switch breaks out to the generic naming below.
                switch (Type)
                {
                    case DeviceType.VideoIP_G4_B:
                    case DeviceType.VideoJet_10_G4_B:
                    case DeviceType.VideoJet_10_G4_D:
                    case DeviceType.VideoJet_X20_G4_B:
                    case DeviceType.VideoClient:
                        if (RcppDeviceClass != null)
                        {
                            if (XmlDeviceDetails != null && !string.IsNullOrEmpty(XmlDeviceDetails.DeviceTypeGUI))
                            {
                                return XmlDeviceDetails.DeviceTypeGUI + "/" + RcppDeviceClass.ClusterID.ToString();
                            }
                            else
                            {
                                return TypeInfo.Name + "/" + RcppDeviceClass.ClusterID.ToString();
                            }
                        }
                        break;
                    case DeviceType.Tyco_NDP7508_Pro:
                    case DeviceType.Tyco_NDP7508_Pro_Analytics:
                    case DeviceType.Tyco_NDP7516_SZR:
                    case DeviceType.Tyco_NDP7516_SZR_Analytics:


                        {
                            BiComDeviceProperties pv = null;
                            // The BiCom string is used only when BiCom properties exist and their
                            // type is not ND. Otherwise control falls through to the
                            // storage-manager or type-name rules.
                            if (this.Capabilities.TryGetBiCom(out pv) && pv.Type != BiComDeviceType.ND)
                            {
                                return pv.GetDeviceTypeString();
                            }
                            break;
                        }
                }

                // Storage managers get the failover suffix when IsBackupServer is true. Naming is
                // tried in order: the GUI type name, when XmlDeviceDetails has one and a variant
                // ID of at least 0; then the first string of the cached value for the fixed tag
                // code; then the type info name.
                if (IsStorageManagerFamily)
                {
                    // is VRM or VSG
                    //VRM is master
                    string device_type = (IsBackupServer ? tr("(failover)") : "");
                    if (XmlDeviceDetails != null && !string.IsNullOrEmpty(XmlDeviceDetails.DeviceTypeGUI) && XmlDeviceDetails.VariantID >= 0)
                    {
                        return XmlDeviceDetails.DeviceTypeGUI + device_type;
                    }
                    else
                    {
                        // In the base class this returns the shared empty placeholder, so the
                        // check on the first string's length decides whether the type info name is
                        // used instead.
                        RcppTools.RcpPlusValue op = this.GetDeviceValue((ushort)0xD040);
                        if (op != null && op.GetString(0).Length > 0)
                        {
                            return op.GetString(0);
                        }
                        else
                        {
                            return TypeInfo.Name + device_type;
                        }
                    }
                }
                else
                {
                    return TypeInfo.Name;
                }

            }
        }

        public string ProgID
        {
            get { return m_progID; }
            set { m_progID = value; }
        }

        public virtual bool HasMassStorage
        {
            get { return false; }
        }

        public virtual string Name
        {
            get { return m_name; }
            set
            {
                // Raises the Name property change only when the name actually changes.
                if (m_name != value)
                {
                    m_name = value;
                    SendPropertyChangedEvent(DBProperty.Name);
                }
            }
        }
        /// <summary>
        /// Private, and set through SetUrl. The setter moves both URL event subscriptions from the
        /// old object to the new one. It raises a URL change if the objects differ or the IP
        /// address differs, and a separate UrlID change if the ID differs. Because OnUrlChanged
        /// announces both properties each time, a change to both the URL and the ID raises the pair
        /// twice.
        /// </summary>
        public Britetec.VidosLite.ConfigManager.RcppTools.Url URL
        {
            get { return m_url; }
            private set
            {
                Britetec.VidosLite.ConfigManager.RcppTools.Url oldUrl = m_url;
                System.Security.SecureString oldSecurePassword = m_url.SecurePassword;
                string oldId = m_url.ID;
                string oldIp = m_url.IpAddress;

                bool bNewID = false;

                if (oldIp != value.IpAddress)
                    bNewID = true;

                if (m_url != null)
                {
                    m_url.changed -= UrlChanged;
                    m_url.credentialChanged -= OnUrlCredentialChanged;
                }
                m_url = value;
                if (m_url != null)
                {
                    m_url.changed += UrlChanged;
                    m_url.credentialChanged += OnUrlCredentialChanged;
                }

                if (!(oldUrl.Equals(m_url)) || bNewID )
                {
                    OnUrlChanged(DBProperty.URL, oldUrl.URL, m_url.URL);
                }
                if (oldId != m_url.ID)
                {
                    OnUrlChanged(DBProperty.UrlID, oldId, m_url.ID);
                }
            }
        }

        public virtual string MacAddress
        {
            get
            {
                return m_macAddress;
            }
            set
            {
                // The new value is stored before comparing, and the MacAddress property change is
                // raised only when the value differs from the previous one.
                string old_MacAddress = m_macAddress;
                m_macAddress = value;
                if (old_MacAddress != value)
                {
                    SendPropertyChangedEvent(DBProperty.MacAddress);
                }
            }
        }

        /// <summary>
        /// The base versions of HWVersion, SWVersion and SerialNumber return empty strings and
        /// discard writes. The version and serial values set by Create(SCDevice) are kept only
        /// where a subclass overrides them.
        /// </summary>
        public virtual string HWVersion
        {
            get { return ""; }
            set { }
        }
        public virtual string SWVersion
        {
            get { return ""; }
            set { }
        }

        public virtual string SWVersionHR
        {
            get { return this.SWVersion; }
        }

        public virtual uint SWVersionInt
        {
            get { return 0; }
        }

        public virtual string SerialNumber
        {
            get { return ""; }
            set { }
        }

        public virtual string GUID
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Concatenates MAC address, type ID, RCP hardware ID, hardware sub-ID, serial number, URL
        /// text and name in a fixed order with no separators. A null URL contributes an empty
        /// string.
        /// </summary>
        public string UuidHashBase
        {
            get
            {
                string key = this.MacAddress + this.TypeInfo.ID.ToString() + this.TypeInfo.RcppHwId.ToString() + this.TypeInfo.HwSubID.ToString() + this.SerialNumber + this.URL?.ToString() + this.Name;
                return key;
            }
        }

        public virtual XmlDeviceDetails XmlDeviceDetails
        {
            get { return m_xmlDeviceDetails; }
            set { m_xmlDeviceDetails = value; }
        }

        #region dynamic properties

        public virtual bool ReadOnly
        {
            get
            {
                // Authenticated devices are writable and Online devices are read-only. Unreachable
                // devices stay writable only while ZombieTTL is 0 or 1, so the default of 999 or a
                // negative marker makes them read-only. Any other status is writable.
                switch (this.Status)
                {
                    case DeviceStatus.Authenticated:
                        return false;
                    case DeviceStatus.Unreachable:
                        if (this.ZombieTTL >= 0 && this.ZombieTTL <= 1)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }

                    case DeviceStatus.Online:
                        return true;
                    default:
                        return false;
                }
            }

        }
        public DeviceStatus Status
        {
            get { return m_status; }
            set
            {
                // The new status is stored immediately. The icon refresh and statusChanged run
                // later on the synchronizing object, and they read m_status at that time, so quick
                // successive changes may all report the latest value.
                if (m_status != value)
                {
                    m_status = value;
                    Action action = delegate
                    {
                        UpdateIconID();
                        if (statusChanged != null)
                        {
                            statusChanged(this, m_status);
                        }
                    };
                    DeviceManager.SynchronizingObject.BeginInvoke(action, null);
                }
            }
        }
        public bool StatusAvailable
        {
            get
            {
                // True only for Online and Authenticated.
                return m_status == DeviceStatus.Online || m_status == DeviceStatus.Authenticated;
            }
        }

        public bool Locked
        {
            get { return m_locked; }
            // Always recomputes the icon without a change check. UpdateIconID itself suppresses
            // events when the index does not move.
            set
            {
                m_locked = value;
                UpdateIconID();
            }
        }

        public TrustLevel TrustLevel
        {
            get { return m_trustLevel; }
            protected set
            {
                // Only a real change triggers the follow-up work: the listener callback, the icon
                // refresh, the security message update and a fresh encryption check.
                bool bIconUpdate = (!(m_trustLevel == value));
                m_trustLevel = value;

                if (bIconUpdate)
                {
                    trustLevelChanged?.Invoke(m_trustLevel);
                    UpdateIconID();
                    UpdateSecurityMessage();
                    EncryptionPassed();
                }
            }
        }

        private IconIndexSet m_iconSet = IconIndexSet.Device;
        public IconIndexSet IconSet
        {
            get { return m_iconSet; }
            // The setter is internal, so only this assembly can pick the icon family. The icon is
            // recomputed only when the set changes.
            internal set
            {
                if (m_iconSet != value)
                {
                    m_iconSet = value;
                    UpdateIconID();
                }
            }
        }
        public virtual int IconID
        {
            get
            {
                return m_iconID;
            }
        }

        public virtual int ReadTimeout
        {
            get { return 0; }
            set { }
        }

        public virtual int WriteTimeout
        {
            get { return 0; }
            set { }
        }

        public ICommonDeviceCapabilities Capabilities
        {
            get { return m_commonDeviceCapabilities; }
        }

        public virtual ConfCapabilityList DeviceCapability
        {
            get { return m_deviceCapability; }
        }

        public virtual DisableConditionEnum HdRecordingActive
        {
            get { return DisableConditionEnum.None; }
        }

        #endregion dynamic properties

        /// <summary>
        /// Optional asynchronous hook run before initial values load and before a snapshot is
        /// fetched. A faulted task aborts either operation.
        /// </summary>
        public Func<IDevice, System.Threading.Tasks.Task> PreConnect { protected get; set; }

        public virtual RecordingSettingsDump RecordingSettingsDump { get { return null; } }
        /// <summary>
        /// Each HD recording getter returns a new empty Hashtable on every call, and the base
        /// setters discard what they are given.
        /// </summary>
        public virtual Hashtable HDRecordProfiles
        {
            get { return new Hashtable(); }
            set { }
        }
        public virtual Hashtable HDRecordProfilesSecondary
        {
            get { return new Hashtable(); }
            set { }
        }
        public virtual Hashtable HDRecordSchedule
        {
            get { return new Hashtable(); }
            set { }
        }
        public virtual Hashtable HDRecordScheduleSecondary
        {
            get { return new Hashtable(); }
            set { }
        }
        public virtual Hashtable HDRecordHolidays
        {
            get { return new Hashtable(); }
            set { }
        }
        public virtual ConfAddRemoteDeviceCollection ConfAddRemoteDeviceCollection { get { return null; } }

        public static string BootingWarning
        {
            get { return tr("The device is booting."); }
        }

        #region Methods

        #region static methods

        /// <summary>
        /// Known types map to their class explicitly. For any other type, bits 24 to 27 decide: a
        /// masked value of 0x05000000 means iSCSI, and anything else means RCP. Example: a type
        /// value of 0x05000010 masks to 0x05000000 and yields Iscsi, while 0x01000010 yields Rcpp.
        /// </summary>
        public static DeviceClassType GetDeviceClassType(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.Unspecified: return DeviceClassType.Unknown;

                case DeviceType.Divar_IP_1_0:
                case DeviceType.Divar_IP_2_0:
                case DeviceType.Divar_IP_3000_20:
                case DeviceType.Divar_IP_7000_20:
                    return DeviceClassType.Divar;

                case DeviceType.Divar_IP_3000_20_FO:
                case DeviceType.Divar_IP_N3000:
                case DeviceType.Divar_IP_N5000:
                case DeviceType.Divar_IP_N3000_Analytic:
                case DeviceType.Divar_IP_N3000_REC:
                case DeviceType.Divar_IP_N5000_Analytic:
                case DeviceType.Divar_IP_N5000_REC:
                    return DeviceClassType.DivarAN3k5k;

                case DeviceType.Dibostar_DVSA_15_0:
                case DeviceType.Dibostar_SmartCDR_2_0:
                    return DeviceClassType.DiBos;
                case DeviceType.GARTEVO:
                    return DeviceClassType.Gartevo;
                case DeviceType.ONVIF:
                    return DeviceClassType.Onvif;
                case DeviceType.IscsiServer:
                    return DeviceClassType.Iscsi;
                default:
                    if (((uint)type & 0x0F000000) == 0x05000000)
                    {
                        return DeviceClassType.Iscsi;
                    }
                    else
                    {
                        return DeviceClassType.Rcpp;
                    }
            }
        }

        /// <summary>
        /// RCP membership is defined by exclusion: any type not in the listed set returns true. The
        /// other classes list their members, and GARTEVO and Iscsi have no case here, so they
        /// always return false.
        /// </summary>
        public static bool IsDeviceClassType(DeviceType deviceType, DeviceClassType deviceClassType)
        {
            switch (deviceClassType)
            {
                case DeviceClassType.Rcpp:
                    switch (deviceType)
                    {
                        case DeviceType.Unspecified:
                        case DeviceType.Divar_IP_1_0:
                        case DeviceType.Divar_IP_2_0:
                        case DeviceType.Divar_IP_3000_20:
                        case DeviceType.Divar_IP_7000_20:
                        case DeviceType.Dibostar_DVSA_15_0:
                        case DeviceType.Dibostar_SmartCDR_2_0:
                        case DeviceType.ONVIF:
                        case DeviceType.Divar_IP_3000_20_FO:
                        case DeviceType.Divar_IP_N3000:
                        case DeviceType.Divar_IP_N5000:
                        case DeviceType.Divar_IP_N3000_Analytic:
                        case DeviceType.Divar_IP_N3000_REC:
                        case DeviceType.Divar_IP_N5000_Analytic:
                        case DeviceType.Divar_IP_N5000_REC:
                            return false;
                        default:
                            return true;
                    }
                case DeviceClassType.Divar:
                    switch (deviceType)
                    {
                        case DeviceType.Divar_IP_1_0:
                        case DeviceType.Divar_IP_2_0:
                        case DeviceType.Divar_IP_3000_20:
                        case DeviceType.Divar_IP_7000_20:
                        case DeviceType.Divar_IP_3000_20_FO:
                        case DeviceType.Divar_IP_N3000:
                        case DeviceType.Divar_IP_N5000:
                        case DeviceType.Divar_IP_N3000_Analytic:
                        case DeviceType.Divar_IP_N3000_REC:
                        case DeviceType.Divar_IP_N5000_Analytic:
                        case DeviceType.Divar_IP_N5000_REC:
                            return true;
                    }
                    break;
                case DeviceClassType.DivarAN3k5k:
                    switch (deviceType)
                    {
                        case DeviceType.Divar_IP_3000_20_FO:
                        case DeviceType.Divar_IP_N3000:
                        case DeviceType.Divar_IP_N5000:
                        case DeviceType.Divar_IP_N3000_Analytic:
                        case DeviceType.Divar_IP_N3000_REC:
                        case DeviceType.Divar_IP_N5000_Analytic:
                        case DeviceType.Divar_IP_N5000_REC:
                            return true;
                    }
                    break;
                case DeviceClassType.DiBos:
                    switch (deviceType)
                    {
                        case DeviceType.Dibostar_DVSA_15_0:
                        case DeviceType.Dibostar_SmartCDR_2_0:
                            return true;
                    }
                    break;
                case DeviceClassType.Onvif:
                    switch (deviceType)
                    {
                        case DeviceType.ONVIF:
                            return true;
                    }
                    break;
                case DeviceClassType.Unknown:
                    switch (deviceType)
                    {
                        case DeviceType.Unspecified:
                            return true;
                    }
                    break;
            }

            return false;
        }

        #region static Create

        /// <summary>
        /// Chooses the subclass from GetDeviceClassType. Any class without its own branch gets an
        /// UnknownDevice.
        /// </summary>
        public static IDevice Create(DeviceType type,
                                     string name,
                                     Britetec.VidosLite.ConfigManager.RcppTools.Url url)
        {
            // device creation quick fix for DIVAR AN:
            switch (Device.GetDeviceClassType(type))
            {
                case DeviceClassType.Divar:
                    return new DivarDevice(type, name, url);
                case DeviceClassType.DivarAN3k5k:
                    return new DivarAN3k5kDevice(type, name, url);
                case DeviceClassType.DiBos:
                    return new DiBosDevice(type, name, url);
                case DeviceClassType.Gartevo:
                    return new GartevoDevice(type, name, url);
                case DeviceClassType.Onvif:
                    return new OnvifDevice(type, name, url);
                case DeviceClassType.Rcpp:
                    return new RcppDevice(type, name, url);
                case DeviceClassType.Iscsi:
                    return new IscsiDevice(type, name, url);
                default:
                    return new UnknownDevice(type, name, url);
            }
        }

        /// <summary>
        /// An empty or null name yields Device. Otherwise spaces are removed and the non-camera
        /// prefixes are checked; any other name is a camera, and it is upgraded to DomeCamera when
        /// it contains the dome marker or starts with the second prefix. Example: "VIP 10" becomes
        /// "VIP10", matches "VIP" and stays Device, while "Cam X" becomes Camera.
        /// </summary>
        public static Device.IconIndexSet GetIconSet(string typeName)
        {
            Device.IconIndexSet iconSet = Device.IconIndexSet.Device;
            if (string.IsNullOrEmpty(typeName))
                return iconSet;

            string tn = typeName.Replace(" ", "");

            bool camera = true;

            // Exclude NonCamera from the camera recognition
            foreach (var exclName in RcppNonCameraNames)
            {
                if (tn.StartsWith(exclName, StringComparison.InvariantCultureIgnoreCase))
                {
                    camera = false;
                    break;
                }
            }

            if (camera)
            {
                iconSet = Device.IconIndexSet.Camera;

                // check for dome cameras
                tn = tn.ToLowerInvariant();
                if (tn.Contains("autodome") || tn.StartsWith("mic"))
                {
                    iconSet = Device.IconIndexSet.DomeCamera;
                }
            }

            return iconSet;
        }

        public static IDevice Create(SCDevice scDevice, string name = null)
        {
            Device new_dev = null;

            // Resolves the stored type string into a DeviceType. A string that is not recognised
            // gives Unspecified.
            DeviceType type = DeviceTypes.GetType(scDevice.Type);

            if (type == DeviceType.Unspecified)
            {
                // check if PMID is available
                if (scDevice.TypeIDsDefined)
                {
                    // A stored entry with product and variant IDs is given the placeholder type,
                    // so it is no longer Unspecified and is not built as an UnknownDevice. The
                    // real type is composed further down.
                    type = DeviceType.RCP_MGMT_PCODE_TYPE;
                }
            }

            DeviceTypeInfo info = DeviceTypes.GetDeviceTypeInfo(type);

            // The factory works on a clone of the stored URL object instead of passing the stored
            // object itself to the constructor.
            Britetec.VidosLite.ConfigManager.RcppTools.Url url = scDevice.URL.Clone();
            if (type == DeviceType.Unspecified)
            {
                new_dev = new UnknownDevice(type, name != null ? name : scDevice.Name, url);
            }
            else
            {
                // dynamic creation of the device: DIVAR, DIVAR AN 3k, Dibos, rcpp, onvif etc.
                if (info.Platform == DTPlatform.DivarAnalog)
                {
                    new_dev = new DivarDevice(type, name != null ? name : scDevice.Name, url);
                }
                else if (info.Platform == DTPlatform.DivarAN3k5k)
                {
                    new_dev = new DivarAN3k5kDevice(type, name != null ? name : scDevice.Name, url);
                }
                else if (info.Platform == DTPlatform.DiBos)
                {
                    new_dev = new DiBosDevice(type, name != null ? name : scDevice.Name, url);
                }
                else if (info.Platform == DTPlatform.Gartevo)
                {
                    new_dev = new GartevoDevice(type, name != null ? name : scDevice.Name, url);
                }
                else if (info.Platform == DTPlatform.Onvif)
                {
                    new_dev = new OnvifDevice(type, name != null ? name : scDevice.Name, url);
                }
                else if (info.Platform == DTPlatform.ISCSI)
                {
                    new_dev = new IscsiDevice(type, name != null ? name : scDevice.Name, url);
                }
                else
                {
                    //dynamic creation of the device: rcpp
                    new_dev = new RcppDevice(type, name != null ? name : scDevice.Name, url);
                    // PMID
                    if (scDevice.TypeIDsDefined)
                    {
                        // JSON schema
                        uint vid = scDevice.VariantID;
                        if (scDevice.VariantID >= 0)
                        {
                            string device_type_GUI = null;
                            // When type IDs are present, the raw IDs are cached under the
                            // device-type-IDs opcode. The other branch caches the variant as a
                            // submodel type and seeds XmlDeviceDetails.VariantID when no details
                            // exist yet.
                            new_dev.RcppDeviceClass.AddRcppValue(RcppOpCodes.CONF_DEVICE_TYPE_IDS, 0, scDevice.TypesIDs, null, false);
                        }
                        else
                        {
                            new_dev.RcppDeviceClass.AddRcppValue(RcppOpCodes.VRM_SUBMODEL_TYPE, 0, vid, null, false);
                            if (new_dev.XmlDeviceDetails == null)
                            {
                                new_dev.XmlDeviceDetails = new XmlDeviceDetails();
                                new_dev.XmlDeviceDetails.VariantID = vid;
                            }
                        }
                    }

                    // Stored camera elements are passed to the RCP device, except when it is a
                    // VideoClient.
                    if (scDevice.Count > 0 && new_dev.Type != DeviceType.VideoClient)
                    {
                        new_dev.UpdateCameras(scDevice.Elements, scDevice.Count);
                    }
                }

                //Modbus devices Firmware tag is stored in "firmware” node. Its not stored in [MODBUS_DEV][SW_VERSION]. This is added to have the firmware displayed in recovery devices on recovery mode
                if (scDevice.m_systemConfig != null && scDevice.m_systemConfig.Type != SCDBType.Server)
                {
                    // The firmware node is moved for any attached configuration that is not of the
                    // server type, so that Firmware can be read afterwards.
                    scDevice.MoveFirmwareNode();
                }
                if (!string.IsNullOrEmpty(scDevice.Firmware))
                {
                    new_dev.SWVersion = scDevice.Firmware;
                }
                if (!string.IsNullOrEmpty(scDevice.CTN))
                {
                    //DCIS userdef SCSADUD_PRODUCT_CODE
                    new_dev.CTN = scDevice.CTN;
                }

                // PMID PID1528
                if (!string.IsNullOrEmpty(scDevice.Type))
                {
                    // When the type was not resolved, or was only the placeholder, the type is
                    // composed from the product and variant IDs. If that lookup yields a real
                    // type, its info is used. Otherwise a new DeviceTypeInfo is built from the
                    // current info with the stored type string and an Unknown platform. The fields
                    // are written directly, which bypasses the Type setter, so no CreateCameras
                    // call or property events happen at this point.
                    if (type == DeviceType.Unspecified || type == DeviceType.RCP_MGMT_PCODE_TYPE)
                    {
                        DeviceType dt = DeviceTypes.ComposeDeviceType(scDevice.ProductID, scDevice.VariantID);
                        DeviceTypeInfo dti = DeviceTypes.GetDeviceTypeInfo(dt);
                        if (dti.DeviceType != DeviceType.Unspecified && dti.DeviceType != DeviceType.RCP_MGMT_PCODE_TYPE)
                        {
                            new_dev.m_typeInfo = dti;
                            new_dev.m_type = dti.DeviceType;
                        }
                        else
                        {
                            dti = new DeviceTypeInfo(new_dev.TypeInfo, 0, scDevice.Type, DTPlatform.Unknown);
                            new_dev.m_typeInfo = dti;
                            new_dev.m_type = dti.DeviceType;
                        }
                        // The icon family is derived from the resolved type name using the same
                        // prefix rules as for discovered devices.
                        new_dev.IconSet = Device.GetIconSet(new_dev.TypeInfo.Name);
                    }
                }

                //Fill Camera Data
                switch (new_dev.DeviceClassType)
                {
                    // For DIVAR, DIVAR AN, DiBos and ONVIF classes, cameras are built from the
                    // stored elements, keyed by IDNum. SortedList.Add throws ArgumentException if
                    // two elements share an IDNum.
                    case DeviceClassType.Divar:
                    case DeviceClassType.DivarAN3k5k:
                    case DeviceClassType.DiBos:
                    case DeviceClassType.Onvif:
                        {
                            SortedList<int, ISubDevice> cameras = new SortedList<int, ISubDevice>();
                            foreach (Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCCamera c in scDevice.Elements)
                            {
                                cameras.Add(c.IDNum, new Camera(c.IDNum, c.Name, new_dev));
                            }
                            new_dev.UpdateCameras(cameras);
                            // Makes sure these classes always have a capability list, even when
                            // none has been loaded from the device.
                            if (new_dev.m_deviceCapability == null)
                            {
                                new_dev.m_deviceCapability = new ConfCapabilityList(new_dev);
                            }
                        }
                        break;
                }
            }

            return new_dev;
        }

        #endregion static Create

        public virtual void SubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes, ISynchronizeInvoke sync)
        {
        }

        public virtual void UnSubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes)
        {
        }

        #region msg

        /// <summary>
        /// A null text removes the entry and a non-null text replaces it. Calling with null before
        /// any message exists returns without creating the dictionary. Property events are raised,
        /// and the icon refreshed, only for warning or error types and only when the text differs
        /// from the previous one. Example: setting WarningTime (0x42) from null to a text raises
        /// Warning, while setting an Info type never raises any event.
        /// </summary>
        public void SetMessage(MessageType type, string text)
        {
            if (m_errorReasons == null)
            {
                if (text == null)
                    return;

                m_errorReasons = new Dictionary<MessageType, string>();
            }
            string previous = null;
            lock (m_errorReasons)
            {
                m_errorReasons.TryGetValue(type, out previous);
                if (text != null)
                {
                    m_errorReasons[type] = text;
                }
                else
                {
                    m_errorReasons.Remove(type);
                }
            }

            List<DBProperty> changes = new List<DBProperty>();
            if (type >= MessageType.Error && type <= MessageType.ErrorEnd)
            {
                changes.Add(DBProperty.Error);
            }
            if (type >= MessageType.Warning && type <= MessageType.WarningEnd)
            {
                changes.Add(DBProperty.Warning);
            }

            // A string comparison of new and previous text, so repeating the same message or
            // clearing an absent one raises nothing.
            if ((text != previous)
                && (changes.Count > 0)
               )
            {
                SendPropertyChangedEvent(changes.ToArray());
                UpdateIconID();
            }
        }

        public void SetUrl(IUrl url)
        {
            // Goes through the private URL setter, so event re-subscription and the URL or ID
            // change notifications all apply.
            this.URL = url.Clone();
        }

        public void SetDeviceCapability(ConfCapabilityList list)
        {
            m_deviceCapability = list;
        }

        /// <summary>
        /// An entry that exists but holds an empty string counts as no message here.
        /// </summary>
        public bool HasErrorMessage(MessageType message)
        {
            if (m_errorReasons != null)
            {
                lock (m_errorReasons)
                {
                    string reason = null;
                    if (m_errorReasons.TryGetValue(message, out reason))
                        return !string.IsNullOrEmpty(reason);
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the texts of every entry whose key lies in the inclusive range, separated by "\n".
        /// Returns null when there is no dictionary or no entry in the range.
        /// </summary>
        private string GetMessage(MessageType from, MessageType to)
        {
            if (m_errorReasons != null)
            {
                lock (m_errorReasons)
                {
                    var data = m_errorReasons.Where(e => e.Key >= from && e.Key <= to);
                    if (data.Count() > 0)
                    {
                        return string.Join("\n", data.Select(x => x.Value));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it without racing
        /// concurrent SetMessage calls.
        /// </summary>
        public Dictionary<MessageType, string> GetMessages()
        {
            Dictionary<MessageType, string> data = new Dictionary<MessageType, string>();

            if (m_errorReasons == null)
            {
                return data;
            }

            lock (m_errorReasons)
            {
                foreach (var kvp in m_errorReasons)
                {
                    data.Add(kvp.Key, kvp.Value);
                }
            }

            return data;
        }

        public string Warning
        {
            get { return GetMessage(Device.MessageType.Warning, Device.MessageType.WarningEnd); }
        }

        public bool HasError
        {
            get
            {
                if (m_errorReasons == null)
                {
                    return false;
                }
                lock (m_errorReasons)
                {
                    // Counts any key in the error range, so an entry holding empty text still
                    // counts here, unlike in HasErrorMessage.
                    return m_errorReasons.Count(kvp => kvp.Key >= MessageType.Error && kvp.Key <= MessageType.ErrorEnd) > 0;
                }
            }
        }

        public string Error
        {
            get
            {
                return GetMessage(Device.MessageType.Error, Device.MessageType.ErrorEnd);
            }
        }

        /// <summary>
        /// Returns false for an IDevice that is not derived from this class, and otherwise reports
        /// whether any non-empty message exists in the range.
        /// </summary>
        public static bool HasErrorMessage(IDevice device, MessageType from, MessageType to)
        {
            Britetec.VidosLite.ConfigManager.Resources.Devices.Device hwd = device as Britetec.VidosLite.ConfigManager.Resources.Devices.Device;
            if (hwd != null)
                return !string.IsNullOrEmpty(hwd.GetMessage(from, to));

            return false;
        }

        #endregion msg

        /// <summary>
        /// overwrite me
        /// </summary>
        public virtual ClusterGroupSettings ClusterGroupSettings
        {
            get { return null; }
        }

        /// <summary>
        /// overwrite me
        /// </summary>
        public virtual StorageReport StorageReport
        {
            get { return null; }
        }

        /// <summary>
        /// Keyed by camera number. UpdateCameras replaces the whole list rather than editing it.
        /// </summary>
        protected SortedList<int, ISubDevice> m_cameras = new SortedList<int, ISubDevice>();
        protected SortedList<int, IDevice> m_devices = new SortedList<int, IDevice>();

        /// <summary>
        /// Returns the cameras as copy.
        /// </summary>
        public SortedList<int, ISubDevice> Camera
        {
            get { return new SortedList<int, ISubDevice>(m_cameras); }
        }

        public IEnumerable<KeyValuePair<int, IDevice>> SubDevices
        {
            // Unlike Camera, this exposes the live list without copying it.
            get { return m_devices; }
        }

        /// <summary>overwrite me in rcpp.Device and bicom.Device</summary>
        public virtual bool UpdateStatus { set { } }


        public int TransmittedCount
        {
            get { return m_transmittedCount; }
        }

        public int ReceivedCount
        {
            get { return m_receivedCount; }
        }

        public InitialValuesState InitialValuesState
        {
            get { return m_initialValuesState; }
        }

        public virtual RecordingManager RecordingManager
        {
            get { return null; }
        }

        public virtual RcpClient Client
        {
            get { return null; }
        }

        public virtual bool IsStorageManagerFamily
        {
            get { return false; }
        }

        public virtual bool IsTranscoder
        {
            get { return false; }
        }

        public virtual bool IsCBSDevice
        {
            // True when the URL ID contains the fixed host fragment.
            get { return this.URL.ID.Contains("remote-service.example"); }

        }


        #region internal assistant functions for VRM_FO

        public virtual int ManagedRecordingInstance
        {
            get
            {
                return 1;
            }
            set
            {
            }
        }

        public virtual bool IsBackupServer
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        #endregion

        public virtual bool Unconfigured
        {
            get
            {
                return false;
            }
        }

        protected bool m_onUrlChangedEventHandlerEnabled = true;
        public virtual bool OnUrlChangedEventHandlerEnabled
        {
            get
            {
                return m_onUrlChangedEventHandlerEnabled;
            }
            set
            {
                m_onUrlChangedEventHandlerEnabled = value;
            }
        }

        /// <summary>
        /// Don't remove this property, needed for nature protocol as initial value
        /// </summary>
        public virtual string HttpLoginPath
        {
            get { return ""; }
        }

        public virtual bool RebootNeeded
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Enable the device to stay in DeviceManager even if the communication closes.
        /// </summary>
        public bool KeepDeviceInDeviceManagerWhileUnreachable
        {
            get
            {
                return m_keepDeviceInDeviceManagerWhileUnreachable;
            }
            set
            {
                m_keepDeviceInDeviceManagerWhileUnreachable = value;
            }
        }

        public virtual ConfVirtualLines ConfVirtualLines
        {
            get
            {
                return null;
            }
        }

        public virtual bool SupportSubDevices { get { return false; } }

        public virtual bool SupportLinkedDevice { get { return false; } }

        public virtual bool LinkedDeviceConnected { get { return false; } }

        /// <summary>
        /// Translation context is always "Device", so every text translated here shares that
        /// context.
        /// </summary>
        internal static string tr(string text) { return Translator.Translate("Device", text); }

        #endregion Properties

        #region Functions

        /// <summary>
        /// Default for MaxTTL, which subclasses can override.
        /// </summary>
        const int CST_MAX_TTL = 3;
        public virtual int MaxTTL
        {
            get { return Device.CST_MAX_TTL; }
        }
        public virtual int ZombieTTL
        {
            get
            {
                return m_zombieTTL;
            }
            set
            {
                // Every assignment recomputes the icon, because the TTL feeds both ReadOnly and
                // the status icon.
                m_zombieTTL = value;
                UpdateIconID();
            }
        }
        /// <summary>
        /// The default of 999 lies outside 0 to 1, so a fresh device that becomes unreachable is
        /// read-only until a TTL is assigned.
        /// </summary>
        protected int m_zombieTTL = 999;

        #region Connection

        public virtual void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null) { }

        /// <summary>Closes the connection.</summary>
        public virtual void Disconnect() { }

        /// <summary>Triggered if the communication is interrupted. The device object disposes all other ressources (communication, events, etc.) </summary>
        public virtual void Dispose()
        {
            // Releases the HTTP client and the timer before the capabilities. The timer's handler
            // is removed so a pending tick cannot reload values.
            DisposeHttpClient();
            if (m_startLoadInitialValuesTimer != null)
            {
                m_startLoadInitialValuesTimer.Stop();
                m_startLoadInitialValuesTimer.Elapsed -= StartLoadInitialValuesTimerEvent;
            }
            m_startLoadInitialValuesTimer = null;
            (m_commonDeviceCapabilities as IDisposable )?.Dispose();
            // Swaps in the dummy capabilities, so Capabilities stays non-null for code that still
            // holds this device after disposal.
            m_commonDeviceCapabilities = DummyCommonDeviceCapabilities.Instance;
            if (m_url != null)
            {
                m_url.changed -= UrlChanged;
            }
            m_disposed = true;
        }

        /// <summary>
        /// Overwrite me. RCP only.
        /// </summary>
        public virtual void AddClusterGroupSettings(ClusterGroupSettings cgs)
        {

        }

        /// <summary>
        /// The base returns an already-failed task carrying the translated "Not implemented" text.
        /// Only subclasses issue real RCP requests.
        /// </summary>
        public virtual Task<byte[]> DoRcppRequest(UInt32 opcode, int numericDescriptor, Stream body, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<byte[]>();
            tcs.RaiseException(tr("Not implemented"));
            return tcs.Task;
        }

        /// <summary>
        /// Overwrite me. Null: the device gives no stream of this line.
        /// </summary>
        public virtual Task<IDisposable> Stream(int line, Action<byte[]> receiveFrame, CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult<IDisposable>(null);
        }

        /// <summary>
        /// Overwrite me. Null: the device has no RTSP tunnel.
        /// </summary>
        public virtual Task<System.Net.WebSockets.WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult<System.Net.WebSockets.WebSocket>(null);
        }

        #endregion Connection

        #region low-level communication

        /// <summary>
        /// The base read and write overloads answer at once through the ValueOptions error callback
        /// with the fixed error code and "Not implemented", so callers waiting on a response are
        /// not left hanging.
        /// </summary>
        public virtual void WriteDeviceValue(string cmd, object val, ValueOptions vo) { vo.SendError(unchecked((int)0xdeadbeef), tr("Not implemented")); }

        public virtual void WriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo) { vo.SendError(unchecked((int)0xdeadbeef), tr("Not implemented")); }

        public virtual void ReadDeviceValue(string cmd, ValueOptions vo) { vo.SendError(unchecked((int)0xdeadbeef), tr("Not implemented")); }

        public virtual void ReadDeviceValue(string cmd, object val, RcppTools.RcppDataType dataType, ValueOptions vo) { vo.SendError(unchecked((int)0xdeadbeef), tr("Not implemented")); }

        public virtual void ReadDeviceValue(OpCode opCode, ushort numDescr, ValueOptions vo) { vo.SendError(unchecked((int)0xdeadbeef), tr("Not implemented")); }

        public virtual void ReadDeviceValue(OpCode opCode, ushort numDescr, object val, RcppTools.RcppDataType dataType, ValueOptions vo) { vo.SendError(unchecked((int)0xdeadbeef), tr("Not implemented")); }


        // PROJECTCODE
        public virtual void WriteBiComValue(string cmd, object val, ValueOptions vo) { }

        public virtual void ReadBiComValue(string cmd, ValueOptions vo) { }

        public virtual void ReadBiComValue(string cmd, object val, Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte.ByteOrder byteOrder, ValueOptions vo) { }

        /// <summary>
        /// Each request is answered with error -1. Null requests and requests without options are
        /// skipped silently.
        /// </summary>
        public virtual void RequestAsync(IEnumerable<DeviceValueRequest> requestList)
        {
            foreach (DeviceValueRequest drv in requestList)
            {
                drv?.ValueOptions?.SendError(-1, "Not implemented");
            }
        }

        public void RequestAsync(DeviceValueRequest request)
        {
            RequestAsync(new DeviceValueRequest[] { request });
        }

        #endregion low-level communication

        #region HTTP CLient Request/Response

        /// <summary>Adds the parameter to a queue and calls HttpDownLoadStringAsync</summary>
        public void HttpDownloadStringAsync(DeviceValueRequest valueRequest)
        {
            // Each call enqueues one request and triggers one dequeue and send. Each completed
            // response dequeues one more, so several requests can be in flight at once.
            if (m_httpClientRequestList == null)
                m_httpClientRequestList = new ConcurrentQueue<DeviceValueRequest>();
            m_httpClientRequestList.Enqueue(valueRequest);
            HttpDownloadStringAsync();
        }

        private void HttpDownloadStringAsync()
        {
            if (m_shutdown)
                return;

            DeviceValueRequest request = null;
            // Returns quietly when another call has already taken the queued request.
            if (!m_httpClientRequestList.TryDequeue(out request))
                return;

            if (m_httpClient == null)
            {
                InitHttpClient();
            }

            if (request.ValueOptions != null)
            {
                // Converts a read timeout in milliseconds into whole seconds using integer
                // division. Example: 0 falls back to 5000 and gives 5, and 2500 gives 2.
                m_httpClient.Timeout = (request.ValueOptions.ReadTimeout != 0 ? request.ValueOptions.ReadTimeout : 5000) / 1000;
            }

            try
            {
                // The request path is appended to HttpUrl, so relative paths are resolved over
                // http or https. Only ArgumentNullException and WebException are caught and
                // logged.
                m_httpClient.GetAsync(this.HttpUrl + request.Path, OnResponse, request, null);
            }
            catch (ArgumentNullException ane)
            {
                LogHttpClient(LoggingCategory.Error, request, "Device.HttpDownloadStringAsync: " + ane.Message);
            }
            catch (System.Net.WebException we)
            {
                LogHttpClient(LoggingCategory.Error, request, "Device.HttpDownloadStringAsync: " + we.Message);
            }
        }

        /// <summary>
        /// Ignores responses after shutdown, incomplete responses and responses without a request
        /// token. Completed ones are forwarded to the requester, and then the next queued request
        /// is started.
        /// </summary>
        protected virtual void OnResponse(AdvHttpClientResponse r)
        {
            if (m_shutdown)
                return;

            if (!(r.Completed))
            {
                return;
            }

            if (r == null || r.UserToken == null)
                return;


            DeviceValueRequest request = (DeviceValueRequest)r.UserToken;

            // Show HTTP response body in CONTENT(HTTP) window:
            if (!r.Error && r.StringContent != null && CmLog.Active.HasFlag(LoggingCategory.ContentHTTP))
                CmLog.Log(LoggingCategory.HTTPClient, r.StringContent);

            SendValueResponseEvent(request, r);

            HttpDownloadStringAsync();
        }

        /// <summary>
        /// Virtual so subclasses can supply the device's own clock. The base returns local UTC, so
        /// CheckDateTime sees no offset by default.
        /// </summary>
        protected virtual DateTime GetDateTime()
        {
            return DateTime.UtcNow;
        }

        protected void CheckDateTime(DateTime dateTime)
        {
            // Sets the time warning when the offset check fails and clears it otherwise. Because
            // SetMessage only raises events on change, repeated checks stay quiet.
            if (DynDateTime.CheckTimeOffset(dateTime, true))
                SetMessage(MessageType.WarningTime, DynDateTime.s_inconstentTime.Message);
            else
                SetMessage(MessageType.WarningTime, null);
        }

        /// <summary>
        /// Called via system wide events to aggregate messages, triggers following event(s):
        /// fTrustWarning event
        /// </summary>
        private void SetTrustWarning(string errorMessage, MessageType messageType)
        {
            // The errorMessage argument is replaced by the stored security error whenever the
            // message dictionary exists. That error is appended to the trust warning on a new line
            // only when no trust exception applies and the warning itself is not null.
            if (m_errorReasons != null)
                m_errorReasons.TryGetValue(MessageType.ErrorSecurity, out errorMessage);

            bool validation = true;
            bool exception = TLS.TrustException(out validation);
            string trustWarning = CMSecurity.GetTrustWarning(this, exception, validation);

            if (trustWarning != null && !string.IsNullOrEmpty(errorMessage) && exception == false)
                trustWarning = trustWarning + "\r\n" + errorMessage;

            SetMessage(messageType, trustWarning);
        }

        /// <summary>event will be triggered by AdvHttpClientHandler</summary>
        protected void CertificateValidationFinished(X509Certificate2Collection certificates, TrustLevel trustLevel, string errorMessage)
        {
            // A trusted result discards the error text. A configured trust exception forces the
            // level to Trusted, which goes through the TrustLevel setter and so may refresh the
            // icon and security state at once.
            if (trustLevel == TrustLevel.Trusted)
                errorMessage = null;

            bool validation = true;
            bool exception = TLS.TrustException(out validation);
            if (exception)
            {
                trustLevel = TrustLevel.Trusted;
            }
            this.TrustLevel = trustLevel;

            // The message and status updates are marshalled to the synchronizing object, keeping
            // SetMessage events on that thread.
            DeviceManager.SynchronizingObject.BeginInvoke((Action)(() =>
            {
                SetStatusFromCertificateValidation(errorMessage);
            }), null);
        }

        private void SetStatusFromCertificateValidation(string errorMessage)
        {
            // The validation warning always gets the original text. A trust exception blanks only
            // the security error. That error is written only when encrypted connections are
            // required, so in other modes an existing ErrorSecurity entry is left to
            // UpdateSecurityMessage.
            SetMessage(MessageType.WarningValidation, errorMessage);

            bool validation = true;
            bool exception = TLS.TrustException(out validation);

            if (exception)
                errorMessage = null;

            EncryptionPassed();

            if (Britetec.VidosLite.ConfigManager.Utility.CMSecurity.EncryptConnection == EncryptionEn.Required)
            {
                SetMessage(MessageType.ErrorSecurity, errorMessage);
            }

            UpdateIconID();
            UpdateSecurityMessage();
        }

        private void SendValueResponseEvent(DeviceValueRequest valueRequest, AdvHttpClientResponse r, bool read = true)
        {
            if (m_shutdown)
                return;

            // The error message is copied onto the request options before responding. On error the
            // value passed on is null, which SendValueResponse treats as the error signal.
            if (r.Error)
            {
                valueRequest.ValueOptions.ErrorMessage = r.ErrorMessage;
            }

            // A read operation can only be turned into a non-read one here. A write is never
            // marked as a read.
            if (valueRequest.ValueOptions.IsReadOperation)
            {
                valueRequest.ValueOptions.IsReadOperation = read;
            }

            // Uses the request path as the command ID, so responders can match the answer to the
            // HTTP resource.
            valueRequest.ValueOptions.CommandID = valueRequest.Path;
            SendValueResponse(valueRequest.ValueOptions, r.Error ? null : r.StringContent); 
        }

        #endregion val rsp


        /// <summary>Returns: { get { return rcpp; } } </summary>
        public virtual RcppTools.RcpPlusValue GetDeviceValue(ushort tagCode) { return rcpp; }

        /// <summary>
        /// Like the tag-code overload, the base ignores the opcode and returns the shared empty
        /// placeholder.
        /// </summary>
        public virtual Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue GetDeviceValue(Britetec.RcpPlus.OpCode opCode) { return rcpp; }

        public virtual BiComValue GetBiComValue(string opCode) { return bicom; }

        /// <summary>
        /// The base returns default(T), such as null or 0, for every tag.
        /// </summary>
        public virtual T GetDeviceValue<T>(ushort tagCode, ushort numDescr) { return default(T); }

        public virtual string GetHwSwKey()
        {
            return "";
        }

        /// <param name="id">Encoder 1 are all even IDs, encoder 2 uneven. e.g. 232 for all devices except combined units works the same as 233. VRM e.g. unit 1 id 15, unit 2 16.</param>
        /// <param name="streamID">Profile instance: 0 = Video Encoder / IdentityCapabilities.ControlToken, 1..2 = Channel.0/1/2 / PriorityControlToken.</param>
        public virtual ushort GetVideoCoderId(ushort id, int streamID) { return 0; }

        /// <summary>
        /// Reports false both when no entry exists and when the stored entry is null.
        /// </summary>
        public bool TryGetCamera(int id, out ISubDevice camera)
        {
            camera = null;
            if (!m_cameras.TryGetValue(id, out camera))
            {
                return false;
            }
            return camera != null;
        }

        /// <summary>
        /// True only when the entry exists and is a Camera. Another ISubDevice type under that key
        /// yields false and a null camera.
        /// </summary>
        public bool TryGetCamera(int id, out Camera camera)
        {
            camera = null;
            ISubDevice subDevice;
            if (m_cameras.TryGetValue(id, out subDevice))
            {
                if (subDevice != null)
                {
                    camera = subDevice as Camera;
                }
            }
            return camera != null;
        }

        /// <summary>
        /// The JPEG is encoded once under a lock on the source image. Later calls return the cached
        /// bytes.
        /// </summary>
        private static byte[] GetNoVideoJpeg()
        {
            lock (s_noVideo)
            {
                if (s_noVideoJpeg == null && s_noVideo != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        s_noVideo.Save(ms, ImageFormat.Jpeg);
                        s_noVideoJpeg = ms.ToArray();
                    }
                }
            }
            return s_noVideoJpeg;
        }

        /// <summary>
        /// The base always yields the shared "no video" image, without contacting the device.
        /// </summary>
        public virtual Task<System.Drawing.Image> GetDeviceImage(CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult(s_noVideo);
        }

        private void GetSnapshotInternal(TaskCompletionSource<byte[]> tcs, int videoInput, string quality, CancellationToken cancellationToken)
        {
            // With no snapshot URL, which is always the case in the base class, the task completes
            // with the placeholder JPEG instead of failing.
            string httpUrl = GetSnapshotURL(videoInput, quality, false);
            if (string.IsNullOrEmpty(httpUrl))
            {
                tcs.SetResult(GetNoVideoJpeg());
                return;
            }
            // Only the path and query are sent, because the device's HttpClient supplies the
            // scheme, host and port.
            string pathAndQuery = new Uri(httpUrl).PathAndQuery;
            HttpClient.SendAsync(pathAndQuery, null, (response) =>
            {
                if (response.Error)
                {
                    tcs.RaiseException(response.ErrorMessage);
                    return;
                }
                if (response.Completed)
                {
                    if (response.Stream != null)
                    {
                        // A successful status code proves that the credentials work, so the device
                        // is promoted to Authenticated as a side effect of fetching a snapshot.
                        if (response.HttpResponseMessage != null && response.HttpResponseMessage.IsSuccessStatusCode)
                        {
                            this.Status = DeviceStatus.Authenticated;
                        }

                        // The whole body is buffered into memory and the response stream is closed
                        // before the task completes.
                        using (var ms = new MemoryStream())
                        {
                            response.Stream.CopyTo(ms);
                            response.Stream.Close();
                            try
                            {
                                tcs.SetResult(ms.ToArray());
                            }
                            catch (OperationCanceledException)
                            {
                                tcs.TrySetCanceled();
                            }
                            catch (Exception ex)
                            {
                                tcs.RaiseException(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        tcs.RaiseException("Failed to get snapshot! Image stream is empty.");
                    }
                }
            },
            null, /*stream*/ null, cancellationToken);
        }

        /// <summary>
        /// When PreConnect exists, the fetch waits for it. A faulted hook fails the snapshot task,
        /// while a cancelled hook is not faulted and still proceeds to the fetch.
        /// </summary>
        public Task<byte[]> GetSnapshot(int videoInput, string quality, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<byte[]>();

            var task = PreConnect?.Invoke(this);
            if (task != null)
            {
                task.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        tcs.SetException(t.Exception);
                    }
                    else
                    {
                        GetSnapshotInternal(tcs, videoInput, quality, cancellationToken);
                    }
                });
            }
            else
            {
                GetSnapshotInternal(tcs, videoInput, quality, cancellationToken);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Overwrite me.
        /// </summary>
        public virtual string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true)
        {
            return string.Empty;
        }

        public virtual UInt32 GetVariantIdOrSubmodelType()
        {
            return 0;
        }

        /// <summary>
        /// Subscribes a one-shot handler that removes itself. It treats Complete and
        /// PartialComplete as success by reading InitialValuesState, even though the event's flag
        /// is true only for Complete. Because LoadInitialValues is async void, the catch here only
        /// sees exceptions thrown before its first await.
        /// </summary>
        public Task Connect()
        {
            var tcs = new TaskCompletionSource<bool>();
            InitialValuesReceivedEvent h = null;
            h = (IDevice device, bool succeeded) =>
            {
                initialValuesReceived -= h;

                if (this.InitialValuesState == InitialValuesState.Complete ||
                    this.InitialValuesState == InitialValuesState.PartialComplete)
                    tcs.TrySetResult(true);
                else
                    tcs.TrySetException(new Exception(tr("Failed to load initial values")));
            };
            initialValuesReceived += h;
            try
            {
                LoadInitialValues(/*force*/ LoadInitialValuesMode.All, null);
            }
            catch (Exception ex)
            {
                initialValuesReceived -= h;
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }

        /// <summary>LOADINITIALVALUES</summary>
        public async virtual void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            // The base only runs PreConnect. On failure it logs, sets the state to Off and raises
            // initialValuesReceived with false, which lets a pending Connect fail.
            if (this.PreConnect != null)
            {
                try
                {
                    await this.PreConnect(this);
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingCategory.Error, "Device.LoadInitialValues: " + ex.Message);
                    m_initialValuesState = InitialValuesState.Off;
                    initialValuesReceived?.Invoke(this, false);
                }
            }
        }

        /// <summary>
        /// Starts reading the initial device values.
        /// </summary>
        /// <param name="sec">Wait the defined time and starts the reading of the initial values. 0 for instant reading.</param>
        protected void LoadInitialValues(int sec)
        {
            // The timer is created once and reused, so repeated calls only change the interval and
            // restart it.
            if (m_startLoadInitialValuesTimer == null)
            {
                m_startLoadInitialValuesTimer = new System.Timers.Timer(1000);
                m_startLoadInitialValuesTimer.Elapsed += StartLoadInitialValuesTimerEvent;
            }

            // An argument of 0 uses the shortest interval, because System.Timers.Timer rejects an
            // interval of 0.
            m_startLoadInitialValuesTimer.Interval = Math.Max(sec * 1000, 1);
            // Example: sec=2 gives a 2000 ms interval. The timer fires repeatedly until the
            // handler disables it.
            m_startLoadInitialValuesTimer.Enabled = true;
        }

        /// <summary>
        /// Timer method to call LoadInitialValues within a delay
        /// </summary>
        private void StartLoadInitialValuesTimerEvent(object source, ElapsedEventArgs e)
        {
            // The timer is disabled before loading, so each call to LoadInitialValues(int)
            // produces one load, unless shutdown suppresses it.
            if (m_shutdown)
                return;

            m_startLoadInitialValuesTimer.Enabled = false;
            LoadInitialValues(LoadInitialValuesMode.All);
        }

        #endregion

        #region Firmware upload

        private IFirmwareUpdate m_firmwareUpdate = null;
        /// <summary>
        /// Created lazily with UpdateFirmwareUpdateLock as the progress callback. That callback
        /// drives the firmware error message and reconnects the device when the update ends.
        /// </summary>
        public IFirmwareUpdate FirmwareUpdate
        {
            get
            {
                if (m_firmwareUpdate == null)
                {
                    m_firmwareUpdate = new DeviceFirmwareUpdate(this, UpdateFirmwareUpdateLock);
                }
                return m_firmwareUpdate;
            }
        }

        private void UpdateFirmwareUpdateLock(FirmwareUpdateState status, int progress, string errorMessage)
        {
            // Relies on the order of the FirmwareUpdateState values. States from Prepare to
            // Waiting produce a lock message, and Running adds the progress, for example
            // "Progress: 40%". Any other state leaves the message null, which clears the entry.
            string message = null;
            if (status >= FirmwareUpdateState.Prepare && status <= FirmwareUpdateState.Waiting)
            {
                message = "[" + this.URL.ID + "] " + tr("Device configuration temporarily not supported. Firmware update is in progress.");
                if (status == FirmwareUpdateState.Running)
                {
                    message += " ";
                    message += string.Format(tr("Progress: {0}%"), progress);
                }
                else if (!string.IsNullOrEmpty(errorMessage))
                {
                    message += " ";
                    message += errorMessage;
                }
            }
            SetMessage(MessageType.ErrorFirmwareUpdate, message);

            // Any state at or after Complete marks the device Online and calls Reconnect, which
            // clears TLS and resets trust, so the device is checked afresh after the update.
            if (status >= FirmwareUpdateState.Complete)
            {
                this.Status = DeviceStatus.Online;
                Reconnect();
            }

            UpdateIconID();
        }

        public virtual CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args)
        {
            return new CMMethodReturnValue();
        }
        public virtual CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args)
        {
            return new CMMethodReturnValue();
        }
        public virtual void TerminateFirmwareUpload()
        {
        }
        public virtual void CleanupFirmwareUpload()
        {
        }
        #endregion Firmware upload

        #region event HACK

        /// <summary>
        /// Stamps the load time and checks the device clock before notifying listeners.
        /// </summary>
        protected void SendInitialValuesReceivedEvent(IDevice device = null)
        {
            this.m_lastInitialValuesLoaded = System.DateTime.UtcNow;
            this.CheckDateTime(this.GetDateTime());
            if (device == null)
            {
                device = this;
            }
            if (this.initialValuesReceived != null)
            {
                // The flag passed is true only for Complete, so a partial load reports false here.
                this.initialValuesReceived(device, this.m_initialValuesState == InitialValuesState.Complete);
            }
        }

        protected void SendURLChangedEvent(IDevice device)
        {
            if (urlChanged != null)
            {
                urlChanged(device);
            }
        }

        /// <summary>
        /// Suppressed entirely after shutdown. Per-property listeners get one call per property,
        /// and batch listeners then get the whole array in one call.
        /// </summary>
        public void SendPropertyChangedEvent(params DBProperty[] properties)
        {
            if (m_shutdown)
                return;

            if (this.propertyChanged != null)
            {
                foreach (DBProperty p in properties)
                {
                    this.propertyChanged(this, p);
                }
            }

            if (this.propertiesChanged != null)
            {
                this.propertiesChanged(this, properties);
            }
        }

        protected void SendFirmwareUploadStatusChangedEvent(FirmwareUploadEventArgs args)
        {
            if (firmwareUploadStatusChanged != null)
            {
                firmwareUploadStatusChanged(args);
            }
        }

        #endregion

        #region EncryptionPassed

        public event Action<ConnectionReqStatus> encryptionPassedChanged;

        /// <summary>
        /// An unreachable device is not checked and returns true, because Unknown does not count as
        /// Failed. The icon, security message and listeners are updated only when the status
        /// changes.
        /// </summary>
        public bool EncryptionPassed()
        {
            ConnectionReqStatus conReqStatus = ConnectionReqStatus.Unknown;
            if ((this.Status != DeviceStatus.Unreachable))
            {
                conReqStatus = CMSecurity.EncryptionPassed(this);
                if (m_conReqStatus != conReqStatus)
                {
                    m_conReqStatus = conReqStatus;
                    UpdateIconID();
                    UpdateSecurityMessage();
                    encryptionPassedChanged?.Invoke(conReqStatus);
                }
            }
            return (conReqStatus != ConnectionReqStatus.Failed);
        }
        #endregion EncryptionPassed

        public virtual void NotifyDeviceIsOnline(bool start,
                                                 bool reloadInitialValues)
        {
        }


        /// <summary>resets the parameters but not the structure.</summary>
        public virtual void ResetHardware(bool sendCommand = true)
        {

        }
        public virtual void SetHardwareToDefaults()
        {
        }
        public virtual void SetHardwareToFactoryDefaults()
        {
        }
        /// <summary>Updates the cameras, e.g. deletes invalid entries and reset the name.</summary>
        public virtual void UpdateCameras(IEnumerable<Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCCamera> cameras, int count)
        {
        }

        /// <summary>
        /// Replaces the list as a whole. The camera objects themselves are shared with the caller's
        /// list.
        /// </summary>
        public void UpdateCameras(SortedList<int, ISubDevice> cameras)
        {
            // Copy the list instead of using the instance
            m_cameras = new SortedList<int, ISubDevice>(cameras);
        }

        public virtual void ResetCapabilities()
        {
        }

        /// <summary>To call a reconnect event..</summary>
        /// <remarks>Example: Used to check after privilege change if device is still accessible (if not, it will be unchecked). Insert also in disk.cs CheckUserPrivilegesFromWoldUser().. see also ConnectionOverView SetCurrentPrivs reconnect</remarks>
        public virtual void Reconnect()
        {
            // Clears the certificates so the next connection repopulates TLS through
            // OnConnectionCertificate. Resetting trust to Unknown refreshes the icon and security
            // state when the level was different.
            m_reconnect = true;

            TLS.Clear();
            this.TrustLevel = TrustLevel.Unknown;
        }

        /// <summary>Send a response with 'vo' and 'val'.</summary>
        /// <param name="val">null: error</param>
        public virtual void SendValueResponse(ValueOptions vo, object val = null)
        {
            // Fills in this device as the responder when the options do not name one, so handlers
            // always know the source.
            if (vo.Device == null)
                vo.Device = this;


            vo.SendResponse(val, null);
        }


        /// <summary>overwrite me</summary>
        public virtual bool GetProtocolAndPort(ref string protocol, ref ushort port)
        {
            // The base always succeeds and copies the protocol and port from the URL.
            protocol = this.URL.Protocol;
            port = this.URL.Port;
            return true;
        }

        /// <summary>
        /// Updates only the type info and leaves m_type unchanged. The icon family is re-derived
        /// from the new name, and Platform and ProjectCodeName are announced.
        /// </summary>
        public void SetDeviceTypeInfo(DeviceTypeInfo typeInfo)
        {
            m_typeInfo = typeInfo;
            this.IconSet = GetIconSet(m_typeInfo.Name);
            SendPropertyChangedEvent(DBProperty.Platform);
            SendPropertyChangedEvent(DBProperty.ProjectCodeName);
        }

        /// <summary>
        /// DCISv1 -> DiBos.Device.
        /// DCISv2 -> add to you owns.
        /// </summary>
        public virtual void CreateCameras()
        {
        }

        protected void UpdateIconID()
        {
            CM_DeviceStatusIcon icon = CM_DeviceStatusIcon.Online;
            DeviceStatusFlag flags = DeviceStatusFlag.None;
            FirmwareUpdateStatus fwUpdate = FirmwareUpdateStatus.None;

            // The device state is resolved into an icon, flags and firmware-update status, then
            // mapped together with the icon family to a single index. Only a changed index raises
            // the Status property.
            IconList.GetDeviceInfo(this, out icon, out flags, out fwUpdate);
            var iconID = IconList.MapIndex(icon, flags, IconSet, fwUpdate);

            if (m_iconID != iconID)
            {
                m_iconID = iconID;
                this.SendPropertyChangedEvent(DBProperty.Status);
            }
        }

        protected void UpdateSecurityMessage()
        {
            // A failed encryption check adds a generic security error only when none is stored, so
            // a more specific text is kept. Any other result clears the security error. A Warning
            // result additionally builds the trust warning.
            CMSecurity.ConnectionReqStatus conReqStatus = CMSecurity.EncryptionPassed(this);
            var errorSecurity = !string.IsNullOrEmpty(GetMessage(MessageType.ErrorSecurity, MessageType.ErrorSecurity));

            if (conReqStatus == CMSecurity.ConnectionReqStatus.Failed)
            {
                if ((!(errorSecurity)))
                    SetMessage(MessageType.ErrorSecurity, tr("Secure connection failed."));
            }
            else
            {
                SetMessage(MessageType.ErrorSecurity, null);
            }

            if (conReqStatus == ConnectionReqStatus.Warning)
            {
                SetTrustWarning(null, MessageType.WarningTrust);
            }
        }

        protected void CheckSyncCameras(Dictionary<int, string> cameraName)
        {
            // When names are reported and their count differs from the current cameras, the list
            // is rebuilt from the names and each name is synchronised. Otherwise existing cameras
            // are renamed one by one. Example: names {0:"A",1:"B"} against a single camera give
            // two new Camera objects. An empty dictionary changes nothing.
            if ((cameraName.Count > 0)
             && (cameraName.Count != this.Camera.Count())
               )
            {
                // this should only happen if the user is not permitted to read the camera names for each value in cameraNum.
                SortedList<int, ISubDevice> cameras = new SortedList<int, ISubDevice>();
                foreach (var cam in cameraName)
                {
                    Camera c = new Camera(cam.Key, cam.Value, this);
                    cameras.Add(cam.Key, c);                      // VCAM index is 0 based, some systems also use 10010 as base nr.

                    // ensure to synchronize VRM
                    SCUtil.SynchronizeVDBDeviceCameraName(this, (ushort)cam.Key, cam.Value, true);
                }

                UpdateCameras(cameras);
            }
            else
            {
                // just check and update the names
                foreach (var cam in cameraName)
                {
                    // Only changed names are synchronised and announced. Keys with no matching
                    // camera are ignored in this branch.
                    Camera c = null;
                    if (this.TryGetCamera(cam.Key, out c))
                    {
                        if (c.Name != cam.Value)
                        {
                            c.Name = cam.Value;
                            SCUtil.SynchronizeVDBDeviceCameraName(this, (ushort)cam.Key, cam.Value, true);
                            c.SendPropertyChangedEvent(DBProperty.Name);
                        } // else no change
                    }

                    //else camera not available - skip it
                }
            }

        }

        #region helper

        private void LogHttpClient(LoggingCategory cat, DeviceValueRequest valueRequest, string msg)
        {
            // Adds the HTTPClient category to the given one, and prefixes the message with the
            // device ID and request path.
            CmLog.Log(LoggingCategory.HTTPClient | cat, this.URL.ID + valueRequest.Path + "\t" + msg);
        }

        /// <summary>
        /// Forwards a cache miss for the command to listeners, with this device as the source.
        /// </summary>
        public void OnValueMissingInCache(string command)
        {
            this.valueMissingInCache?.Invoke(this, command);
        }

        #endregion helper

        #region OnUrlChangedEventHandler

        protected void OnUrlCredentialChanged()
        {
            // A credential change passes Undefined, so it resets the load state and trust but
            // raises no URL property events.
            OnUrlChanged(DBProperty.Undefined /*not relevant*/, null, null);
        }

        protected void UrlChanged(string oldVal, string newVal)
        {
            OnUrlChanged(DBProperty.URL, oldVal, newVal);
        }

        /// <summary>Triggered by the DISK rules</summary>
        protected virtual void OnUrlChanged(DBProperty name, object oldVal, object newVal)
        {
            // Any URL change invalidates loaded values, marking them Off and unloaded, and
            // notifies urlChanged. Trust is reset to Unknown through the setter.
            m_initialValuesState = InitialValuesState.Off;
            m_lastInitialValuesLoaded = DateTime.MinValue;
            SendURLChangedEvent(this);

            // We check always..
            TrustLevel = TrustLevel.Unknown;
            // The icon and security message are refreshed only when the URL switches between https
            // and another scheme. Example: "http:..." to "https:..." gives false XOR true, which
            // is true.
            bool oldIsHttps = oldVal != null && oldVal.ToString().StartsWith("https");
            bool newIsHttps = newVal != null && newVal.ToString().StartsWith("https");
            if (oldIsHttps ^ newIsHttps)
            {
                UpdateIconID();
                UpdateSecurityMessage();
            }

            //Primary Parameters changed
            if (s_urlProperties.Contains(name))
            {
                // URL and UrlID changes announce both properties together, while other names, such
                // as Undefined, announce nothing.
                SendPropertyChangedEvent(s_urlProperties);
            }
        }

        #endregion OnUrlChangedEventHandler

        #endregion Functions
    }
}
