/*
 * Talks to an ONVIF device by building SOAP 1.2 envelopes for "Service/Operation" requests,
 * posting them to the service's address and caching each reply on a per-operation object. Reads,
 * writes and the initial load all go through the private RequestAsync. It records the request as
 * the operation's parameters, sends it with HTTP digest or a WS-Security header, stores the parsed
 * reply and answers through the ValueOptions. LoadInitialValues comes first: its GetServices reply
 * fills the service address map used by later requests, and its GetProfiles reply fills the media
 * profiles that the stream, snapshot and PTZ helpers fall back on. The operation, service, stream
 * and PTZ maps are each guarded by a lock on the map itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// A device configured over ONVIF: SOAP requests to the device's services. Every value is an
    /// operation ("Service/Operation", e.g. "Device/GetUsers") whose last response is kept, so a
    /// page reads values out of the cached responses ("onvif:/Device/GetDNS/DNSInformation/FromDHCP")
    /// and writes by sending the matching Set operation. Loading the initial values reads the
    /// services, capabilities, device information and media profiles.
    /// </summary>
    public class OnvifDevice : Device
    {
        #region Nested types

        /// <summary>Named parameters of a request, each sent as an element of the operation.</summary>
        public class OnvifOperationAttachment : List<StringPairObject>, DeviceValueRequest.IAttachment
        {
            public OnvifOperationAttachment()
            {
            }

            /// <summary>
            /// Shortcut for an operation that takes a single parameter, such as ("ProfileToken",
            /// token).
            /// </summary>
            public OnvifOperationAttachment(string name, string value)
            {
                Add(name, value);
            }

            public void Add(string name, string value)
            {
                Add(new StringPairObject(name, value));
            }
        }

        /// <summary>One operation of a service with the parameters it was last sent with and the response.</summary>
        public class OnvifOperation
        {
            /// <summary>
            /// The trimmed "Service/Operation" string, also the key of this operation in
            /// m_operations.
            /// </summary>
            public string ServiceOperationString;
            public ServiceEn Service;
            public string Name;
            /// <summary>
            /// Replaced, not appended, by every request, so it always holds the request that was
            /// sent last.
            /// </summary>
            public List<DeviceValueRequest> Params = new List<DeviceValueRequest>();
            /// <summary>
            /// Replaced by each reply that parses as XML, fault replies included. A reply that
            /// fails to parse leaves the previous document in place.
            /// </summary>
            public XmlDocument XmlDocResponse;

            public OnvifOperation(string serviceOperation)
            {
                ServiceOperationString = serviceOperation;
                // Splits at the first slash only: "Device/GetUsers" gives service "Device" and
                // name "GetUsers", and a string without a slash gives an empty name.
                string[] p = serviceOperation.Split(new[] { '/' }, 2);
                Service = OnvifServiceCollection.GetServiceByXpathServiceName(p[0]);
                Name = p.Length > 1 ? p[1] : "";
            }

            /// <summary>The response element (the first child of the SOAP body), null before a reply or after a fault.</summary>
            public XmlNode Response
            {
                get
                {
                    XmlNode body = XmlDocResponse == null ? null : OnvifTools.GetNode(XmlDocResponse.ChildNodes, "Envelope/Body");
                    XmlNode response = body?.FirstChild;
                    // A SOAP fault counts as no response, so callers see null rather than the
                    // fault element.
                    return response == null || response.LocalName == "Fault" ? null : response;
                }
            }

            public XmlNode GetResponse()
            {
                return Response;
            }
        }

        public class OnvifVideoSource
        {
            public string Token = "";
            public string SourceToken = "";
            public string Name = "";
        }

        public class OnvifMediaProfile
        {
            public string Token = "";
            public string Name = "";
            public string PTZToken = "";
            /// <summary>
            /// Starts as an empty video source, so callers can read SourceToken without a null
            /// check.
            /// </summary>
            public OnvifVideoSource VideoSource = new OnvifVideoSource();
        }

        public class OnvifMediaProfileCollection : List<OnvifMediaProfile>
        {
            public OnvifMediaProfile Get(string token)
            {
                // The first profile with that token, or null.
                return this.FirstOrDefault(p => p.Token == token);
            }

            /// <summary>Name and token of each profile.</summary>
            public List<OCNameToken> GetProfiles()
            {
                return this.Select(p => new OCNameToken(p.Name, p.Token)).ToList();
            }

            /// <summary>The distinct video inputs the profiles use.</summary>
            public List<string> GetVideoSourceSourceToken()
            {
                // Profiles that share one video input give one entry. Empty tokens are left out.
                return this.Select(p => p.VideoSource.SourceToken).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();
            }
        }

        #endregion

        /// <summary>
        /// The SOAP 1.2 envelope namespace, bound to the "s" prefix in Envelope.
        /// </summary>
        private const string SoapNamespace = "http://www.w3.org/2003/05/soap-envelope";
        private readonly Dictionary<string, OnvifOperation> m_operations = new Dictionary<string, OnvifOperation>();
        /// <summary>
        /// Filled by ReadServices from the GetServices reply. Until then it is empty, and
        /// GetServiceUrl falls back to the device service on the device's own URL.
        /// </summary>
        private readonly Dictionary<ServiceEn, string> m_serviceUrls = new Dictionary<ServiceEn, string>();
        /// <summary>
        /// Keyed by "profileToken|protocol/transport", for example "P1|RTSP/TCP".
        /// </summary>
        private readonly Dictionary<string, Url> m_streamUrls = new Dictionary<string, Url>();
        /// <summary>
        /// One controller per media profile token, reused on later calls.
        /// </summary>
        private readonly Dictionary<string, OnvifPtzController> m_ptzControllers = new Dictionary<string, OnvifPtzController>();
        private string m_manufacturer = "";
        /// <summary>
        /// Null until it is set, and then TypeStringOEM falls back to the base type string.
        /// </summary>
        private string m_typeName;
        private string m_swVersion = "";

        public OnvifDevice(DeviceType type, string name, Url url)
            : base(type, name, url)
        {
            ServiceCapabilities = new OnvifServiceCapabilities(this);
            EventManager = new OnvifEventManager(this);
        }

        public override DeviceClassType DeviceClassType
        {
            get { return DeviceClassType.Onvif; }
        }

        public override OnvifDevice OnvifDeviceClass
        {
            get { return this; }
        }

        public OnvifServiceCapabilities ServiceCapabilities { get; }

        public OnvifEventManager EventManager { get; }

        public OnvifDeviceInfo OnvifDeviceInfo { get; } = new OnvifDeviceInfo();

        public OnvifMediaProfileCollection MediaProfiles { get; private set; } = new OnvifMediaProfileCollection();

        /// <summary>True when the device takes HTTP digest; false sends a WS-Security UsernameToken.</summary>
        public bool AuthHttpDigest { get; set; } = true;

        public string SystemBackupUri { get; set; }

        public string SystemRestoreUploadUri { get; set; }

        public string Manufacturer
        {
            get { return m_manufacturer; }
        }

        public override string SWVersion
        {
            get { return m_swVersion; }
            // Null is stored as an empty string, so SWVersion is never null.
            set { m_swVersion = value ?? ""; }
        }

        public override string TypeStringOEM
        {
            get { return m_typeName ?? base.TypeStringOEM; }
        }

        public UsernameInfo UsernameInfo
        {
            // A new object on each read, made from the URL's current credentials.
            get { return new UsernameInfo(URL.Username, URL.SecurePassword); }
        }

        /// <summary>Manufacturer and model, as discovery or the RCP+ device that opens this one knows them.</summary>
        public void SetTypeDetails(string manufacturer, string typeName)
        {
            m_manufacturer = manufacturer ?? "";
            m_typeName = typeName;
        }

        #region Operations and values

        /// <summary>The operation of "Service/Operation" (with or without "onvif:/"), created on first use.</summary>
        public OnvifOperation GetOnvifOperation(string serviceOperation)
        {
            // "onvif:/Device/GetUsers", "/Device/GetUsers" and "Device/GetUsers" all map to the
            // key "Device/GetUsers".
            string key = TrimPath(serviceOperation);
            lock (m_operations)
            {
                // Looked up and created under the lock, so two threads asking at once get the same
                // operation object.
                if (!m_operations.TryGetValue(key, out OnvifOperation operation))
                {
                    operation = new OnvifOperation(key);
                    m_operations[key] = operation;
                }
                return operation;
            }
        }

        /// <summary>The operations by "Service/Operation", as a copy.</summary>
        public Dictionary<string, OnvifOperation> GetCopyOfOnvifOperationList()
        {
            lock (m_operations)
            {
                // Only the dictionary is new. The operation objects are the same instances, so
                // their responses still change when later replies arrive.
                return new Dictionary<string, OnvifOperation>(m_operations);
            }
        }

        /// <summary>
        /// The response element of the last reply to an operation; null if there was none.
        /// </summary>
        /// <param name="serviceOperation">"Service/Operation"; with fullPath "onvif:/Service/Operation".</param>
        /// <param name="fullPath">The path carries the "onvif:/" protocol.</param>
        /// <param name="copy">Hand out a copy, so the caller may change it without changing the cache.</param>
        public XmlNode GetServiceOperationNode(string serviceOperation, bool fullPath = false, bool copy = false)
        {
            string key = TrimPath(serviceOperation);
            OnvifOperation operation;
            lock (m_operations)
            {
                // Unlike GetOnvifOperation, an unknown operation is not created here; the method
                // just returns null.
                if (!m_operations.TryGetValue(key, out operation))
                    return null;
            }
            XmlNode response = operation.Response;
            // With copy set, the response is cloned deeply, so changes to the result don't reach
            // the cached reply.
            return copy ? response?.CloneNode(true) : response;
        }

        /// <summary>A value of a cached response: "onvif:/Service/Operation/Path/Of/Node".</summary>
        public string GetOnvifValue(string path)
        {
            // The split keeps the rest of the path together.
            // "onvif:/Device/GetDNS/DNSInformation/FromDHCP" gives "Device", "GetDNS" and
            // "DNSInformation/FromDHCP"; a path with fewer than three parts returns null.
            string[] p = TrimPath(path).Split(new[] { '/' }, 3);
            if (p.Length < 3)
                return null;
            XmlNode response = GetServiceOperationNode(p[0] + "/" + p[1]);
            return response == null ? null : OnvifTools.GetValue(response.ChildNodes, p[2]);
        }

        /// <summary>A value of a cached response of an operation by the path below its response element.</summary>
        public string GetOnvifValue(string serviceOperation, string path)
        {
            XmlNode response = GetServiceOperationNode(serviceOperation);
            return response == null ? null : OnvifTools.GetValue(response.ChildNodes, path);
        }

        /// <summary>The value of a named parameter the operation was last sent with.</summary>
        public string GetOnvifOperationParamValue(string serviceOperation, string name)
        {
            // An operation that was never sent is created here with empty Params, so the result is
            // null. The first request holding the name wins, whichever of the two attachment
            // shapes it uses.
            OnvifOperation operation = GetOnvifOperation(serviceOperation);
            foreach (DeviceValueRequest param in operation.Params)
            {
                if (param.Attachment is OnvifOperationAttachment attachment)
                {
                    StringPairObject item = attachment.FirstOrDefault(a => a.Name == name);
                    if (item != null)
                        return item.Value;
                }
                else if (param.Attachment is Dictionary<string, string> parameters && parameters.TryGetValue(name, out string value))
                {
                    return value;
                }
            }
            return null;
        }

        public bool ServiceAvailable(ServiceEn service)
        {
            lock (m_serviceUrls)
            {
                return m_serviceUrls.ContainsKey(service);
            }
        }

        public string GetAvailableServicesString()
        {
            lock (m_serviceUrls)
            {
                // Sorted by enum name, so the text doesn't depend on the order of the GetServices
                // reply.
                return string.Join(", ", m_serviceUrls.Keys.OrderBy(s => s.ToString()));
            }
        }

        private static string TrimPath(string path)
        {
            // The "onvif:/" prefix is removed; otherwise only leading slashes are.
            // "//Device/GetDNS" becomes "Device/GetDNS".
            return path.StartsWith("onvif:/") ? path.Substring("onvif:/".Length) : path.TrimStart('/');
        }

        #endregion

        #region Requests

        public override void ReadDeviceValue(string cmd, ValueOptions vo)
        {
            RequestAsync(new[] { new DeviceValueRequest(cmd, vo) });
        }

        public override void WriteDeviceValue(string cmd, object val, ValueOptions vo)
        {
            // The command goes through OnvifTools.SetSetOperationAction before it is sent. A null
            // value is sent as an empty string.
            RequestAsync(new[] { new DeviceValueRequest(OnvifTools.SetSetOperationAction(cmd), val?.ToString() ?? "", vo) });
        }

        /// <summary>Sends the requests one after the other; each answers through its ValueOptions.</summary>
        public override void RequestAsync(IEnumerable<DeviceValueRequest> requestList)
        {
            // The list is copied on the caller's thread before the task starts. The requests then
            // run in order, each awaited before the next, and this method returns before any of
            // them is sent.
            var requests = requestList.ToList();
            Task.Run(async () =>
            {
                foreach (DeviceValueRequest request in requests)
                    await RequestAsync(request, request.ValueOptions);
            });
        }

        private async Task<bool> RequestAsync(DeviceValueRequest request, ValueOptions vo)
        {
            // The answer names this device, as SendValueResponse does: the controls read the reply from vo.Device.
            if (vo != null && vo.Device == null)
                vo.Device = this;
            // Only the service and operation parts of the path are used to pick the operation. A
            // path that can't be parsed is answered with error -1 and nothing is sent.
            if (!OnvifTools.ParseOnvifPath(request.Path, out string service, out string name, out string _))
            {
                vo?.SendError(-1, "Invalid ONVIF path: " + request.Path);
                return false;
            }
            OnvifOperation operation = GetOnvifOperation(service + "/" + name);
            VOOnvif voOnvif = vo as VOOnvif;
            string error;
            lock (operation)
            {
                // Replaced under the operation's lock, so GetOnvifOperationParamValue later
                // reports the parameters of this request only.
                operation.Params = new List<DeviceValueRequest> { request };
            }
            string body = OnvifRulesCollection.CreatePostXmlData(this, operation);
            string prefix = OnvifServiceCollection.GetPrefix(operation.Service);
            // A Serializer attachment (e.g. a recording job) writes the operation element itself.
            var serialized = new StringBuilder();
            (request.Attachment as Serializer)?.Encode(serialized, prefix + ":" + operation.Name);
            // Without a Serializer attachment, the operation element is the service prefix plus
            // the operation name, wrapped around the body built from the operation.
            string soap = Envelope(operation.Service, voOnvif,
                serialized.Length > 0 ? serialized.ToString() : OnvifRules.CreateXmlNode(prefix + ":" + operation.Name, body));

            // A VOOnvif with its own UrlPath posts to that path on the device's host. All other
            // requests go to the service's address.
            string url = voOnvif?.UrlPath != null ? HostUrl() + voOnvif.UrlPath : GetServiceUrl(operation.Service);
            IAdvHttpClient client = voOnvif?.HttpClient ?? HttpClient;
            AdvHttpClientResponse response;
            try
            {
                // application/soap+xml is the SOAP 1.2 media type. A VOOnvif may bring its own
                // HTTP client.
                response = await client.SendAsyncTask(url, new StringContent(soap, Encoding.UTF8, "application/soap+xml"), null);
            }
            catch (Exception ex)
            {
                // On a transport exception nothing is cached, and the previous reply of the
                // operation stays.
                vo?.SendError(-1, ex.Message);
                return false;
            }

            var doc = new XmlDocument();
            try
            {
                // Null content becomes an empty string, which fails to parse and takes the
                // XmlException path. A parsed reply is cached even when it is a fault, and
                // TryGetErrorMessage then reads the fault text.
                doc.LoadXml(response.StringContent ?? "");
                operation.XmlDocResponse = doc;
                error = OnvifTools.TryGetErrorMessage(operation);
            }
            catch (XmlException)
            {
                // Without parseable XML, the HTTP error text is used if the response reports one;
                // otherwise the generic message.
                error = response.Error ? response.ErrorMessage : "Invalid SOAP response";
            }
            if (CmLog.Active.HasFlag(LoggingCategory.ONVIF))
                CmLog.Log(LoggingCategory.ONVIF, $"OnvifDevice {URL.ID} {operation.ServiceOperationString}: {(string.IsNullOrEmpty(error) ? "ok" : error)}");

            // The operation is attached even on error, so the caller can inspect the cached fault.
            if (voOnvif != null)
                voOnvif.Operation = operation;
            if (!string.IsNullOrEmpty(error))
            {
                vo?.SendError(-1, error);
                return false;
            }
            // Success hands the response element and the request path to the ValueOptions.
            vo?.SendResponse(operation.Response, request.Path);
            return true;
        }

        private string Envelope(ServiceEn service, VOOnvif vo, string body)
        {
            var sb = new StringBuilder();
            // Declares the envelope, ONVIF schema and WS-Addressing namespaces, plus the prefix of
            // the target service when it is known. A VOOnvif may add further namespace
            // declarations.
            sb.Append("<s:Envelope xmlns:s=\"").Append(SoapNamespace).Append("\"");
            sb.Append(" xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:wsa=\"http://www.w3.org/2005/08/addressing\"");
            if (OnvifServiceCollection.Services.TryGetValue(service, out OnvifService s))
                sb.Append(" xmlns:").Append(s.Prefix).Append("=\"").Append(s.Namespace).Append("\"");
            if (!string.IsNullOrEmpty(vo?.EnvelopeAuxNamespace))
                sb.Append(" ").Append(vo.EnvelopeAuxNamespace);
            sb.Append("><s:Header>");
            // With digest off, the credentials go into the header as a UsernameToken. Any extra
            // header content of the VOOnvif follows it, and a null string appends nothing.
            if (!AuthHttpDigest)
                sb.Append(UsernameToken());
            sb.Append(vo?.EnvelopeHeaderAuxContent);
            sb.Append("</s:Header><s:Body>").Append(body).Append("</s:Body></s:Envelope>");
            return sb.ToString();
        }

        /// <summary>WS-Security UsernameToken with the password digest of a fresh nonce and time.</summary>
        private string UsernameToken()
        {
            // A fresh 16-byte nonce and the UTC creation time with milliseconds make each token
            // differ. The digest is Base64(SHA-1(nonce + created + password)), as the WS-Security
            // UsernameToken profile defines PasswordDigest, so the password itself is never sent.
            byte[] nonce = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(nonce);
            string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            // A null password is hashed as an empty string.
            string password = SecureStringTools.GetString(URL.SecurePassword) ?? "";
            byte[] created8 = Encoding.UTF8.GetBytes(created + password);
            string digest;
            using (var sha1 = SHA1.Create())
                digest = Convert.ToBase64String(sha1.ComputeHash(nonce.Concat(created8).ToArray()));
            return "<wsse:Security xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\""
                + " xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\"><wsse:UsernameToken>"
                + "<wsse:Username>" + System.Security.SecurityElement.Escape(URL.Username) + "</wsse:Username>"
                + "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest\">" + digest + "</wsse:Password>"
                + "<wsse:Nonce>" + Convert.ToBase64String(nonce) + "</wsse:Nonce><wsu:Created>" + created + "</wsu:Created>"
                + "</wsse:UsernameToken></wsse:Security>";
        }

        private string HostUrl()
        {
            string protocol = URL.Protocol == "https" ? "https" : "http";
            return protocol + "://" + URL.Host + (URL.Port != 0 && URL.Port != Url.Ports[protocol] ? ":" + URL.Port : "");
        }

        /// <summary>The address of a service from GetServices, or the device service of the URL.</summary>
        private string GetServiceUrl(ServiceEn service)
        {
            lock (m_serviceUrls)
            {
                // A service that GetServices didn't list, or any service before GetServices has
                // run, falls back to the device service path on the device's own URL.
                if (m_serviceUrls.TryGetValue(service, out string url))
                    return url;
            }
            return HostUrl() + "/onvif/device_service";
        }

        #endregion

        #region Initial values

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            // The overload without a callback.
            LoadInitialValues(mode, sync, null);
        }

        /// <summary>
        /// Reads services, device information, capabilities and media profiles; done runs after the
        /// initial-values event. A refused login makes the device AuthenticationFailure.
        /// </summary>
        public async void LoadInitialValues(LoadInitialValuesMode mode, ISynchronizeInvoke sync, Action done)
        {
            // After shutdown nothing runs, neither the event nor done.
            if (m_shutdown)
                return;
            // A failed encryption check reports LoadFailed without sending any request and leaves
            // Status unchanged.
            if (!EncryptionPassed())
            {
                m_initialValuesState = InitialValuesState.LoadFailed;
                SendInitialValuesReceivedEvent();
                done?.Invoke();
                return;
            }
            if (PreConnect != null)
                await PreConnect(this);
            m_initialValuesState = InitialValuesState.Loading;

            var services = new ValueOptions();
            // This ValueOptions is kept so that a failure can be classified by its error message
            // below.
            bool ok = await RequestAsync(new DeviceValueRequest("onvif:/Device/GetServices", new OnvifOperationAttachment("IncludeCapability", "true")), services);
            if (ok)
            {
                // Read before any other request, so the later requests already go to the service
                // addresses the device listed.
                ReadServices();
                // The results of these two requests aren't checked. ReadDeviceInformation only
                // copies the values that the cache holds.
                await RequestAsync(new DeviceValueRequest("onvif:/Device/GetDeviceInformation"), new ValueOptions());
                await RequestAsync(new DeviceValueRequest("onvif:/Device/GetCapabilities", new OnvifOperationAttachment("Category", "All")), new ValueOptions());
                ReadDeviceInformation();
                // Media2 is preferred when GetServices listed it; otherwise the Media service is
                // used.
                string media = ServiceAvailable(ServiceEn.Media2) ? "Media2" : "Media";
                // Profiles are replaced only when GetProfiles succeeds; otherwise MediaProfiles
                // keeps what it held.
                if (await RequestAsync(new DeviceValueRequest("onvif:/" + media + "/GetProfiles"), new ValueOptions()))
                    ReadMediaProfiles(media);
                // Only the GetServices reply decides the status. Later failures still leave the
                // device Authenticated and the load Complete.
                Status = DeviceStatus.Authenticated;
                m_initialValuesState = InitialValuesState.Complete;
            }
            else
            {
                // An error text containing "401" or "NotAuthorized", such as "HTTP 401
                // Unauthorized", marks a refused login. Any other failure, such as a timeout,
                // makes the device Unreachable.
                bool refused = services.ErrorMessage != null && (services.ErrorMessage.Contains("401") || services.ErrorMessage.Contains("NotAuthorized"));
                Status = refused ? DeviceStatus.AuthenticationFailure : DeviceStatus.Unreachable;
                m_initialValuesState = InitialValuesState.LoadFailed;
            }
            SendInitialValuesReceivedEvent();
            done?.Invoke();
        }

        private void ReadServices()
        {
            // Without a GetServices response the map is left as it was.
            XmlNode response = GetServiceOperationNode("Device/GetServices");
            if (response == null)
                return;
            lock (m_serviceUrls)
            {
                // Cleared and refilled, so services that the device no longer lists disappear.
                // Entries with an unknown namespace or without an XAddr are skipped.
                m_serviceUrls.Clear();
                foreach (XmlNode node in response.ChildNodes)
                {
                    ServiceEn service = OnvifServiceCollection.GetServiceByNamespace(OnvifTools.GetValue(node.ChildNodes, "Namespace") ?? "");
                    string xaddr = OnvifTools.GetValue(node.ChildNodes, "XAddr");
                    if (service != ServiceEn.None && !string.IsNullOrEmpty(xaddr))
                        m_serviceUrls[service] = xaddr;
                }
            }
        }

        private void ReadDeviceInformation()
        {
            string manufacturer = GetOnvifValue("onvif:/Device/GetDeviceInformation/Manufacturer");
            string model = GetOnvifValue("onvif:/Device/GetDeviceInformation/Model");
            // Only non-empty values overwrite, so details given earlier through SetTypeDetails
            // stay when the device leaves them out.
            if (!string.IsNullOrEmpty(manufacturer))
                m_manufacturer = manufacturer;
            if (!string.IsNullOrEmpty(model))
                m_typeName = model;
            string firmware = GetOnvifValue("onvif:/Device/GetDeviceInformation/FirmwareVersion");
            if (!string.IsNullOrEmpty(firmware))
                SWVersion = firmware;
            string serial = GetOnvifValue("onvif:/Device/GetDeviceInformation/SerialNumber");
            if (!string.IsNullOrEmpty(serial))
                SerialNumber = serial;

            XmlNode device = ServiceCapabilities.Root(ServiceEn.Device);
            if (device != null)
            {
                // DynDNS, HttpFirmwareUpgrade and HttpSystemBackup count only when the attribute
                // reads "true". NTP counts for any value other than "0".
                OnvifDeviceInfo.DynDNS = OnvifTools.GetAttribute(OnvifTools.GetNode(device.ChildNodes, "Network", false), "DynDNS") == "true";
                OnvifDeviceInfo.NTP = OnvifTools.GetAttribute(OnvifTools.GetNode(device.ChildNodes, "Network", false), "NTP") != "0";
                OnvifDeviceInfo.HttpFirmwareUpgrade = OnvifTools.GetAttribute(OnvifTools.GetNode(device.ChildNodes, "System", false), "HttpFirmwareUpgrade") == "true";
                OnvifDeviceInfo.HttpSystemBackup = OnvifTools.GetAttribute(OnvifTools.GetNode(device.ChildNodes, "System", false), "HttpSystemBackup") == "true";
                string tls = OnvifTools.GetAttribute(OnvifTools.GetNode(device.ChildNodes, "Security", false), "TLS1.2");
                // Only the TLS1.2 attribute is checked; any other value gives None.
                OnvifDeviceInfo.TLS = tls == "true" ? OnvifDeviceInfo.TLSEn.TLS12 : OnvifDeviceInfo.TLSEn.None;
            }
        }

        private void ReadMediaProfiles(string media)
        {
            XmlNode response = GetServiceOperationNode(media + "/GetProfiles");
            var profiles = new OnvifMediaProfileCollection();
            // A missing response gives an empty list. Only elements named Profiles are read.
            foreach (XmlNode node in response?.ChildNodes.Cast<XmlNode>().Where(n => n.LocalName == "Profiles") ?? Enumerable.Empty<XmlNode>())
            {
                // Each lookup tries the first element name and then the second, so a reply that
                // uses either naming fills the profile.
                XmlNode source = OnvifTools.GetNode(node.ChildNodes, "VideoSourceConfiguration", true) ?? OnvifTools.GetNode(node.ChildNodes, "VideoSource", true);
                XmlNode ptz = OnvifTools.GetNode(node.ChildNodes, "PTZConfiguration", true) ?? OnvifTools.GetNode(node.ChildNodes, "PTZ", true);
                profiles.Add(new OnvifMediaProfile
                {
                    Token = OnvifTools.GetAttribute(node, "token"),
                    Name = OnvifTools.GetValue(node.ChildNodes, "Name"),
                    PTZToken = ptz == null ? "" : OnvifTools.GetAttribute(ptz, "token"),
                    VideoSource = source == null ? new OnvifVideoSource() : new OnvifVideoSource
                    {
                        Token = OnvifTools.GetAttribute(source, "token"),
                        SourceToken = OnvifTools.GetValue(source.ChildNodes, "SourceToken"),
                        Name = OnvifTools.GetValue(source.ChildNodes, "Name"),
                    }
                });
            }
            // The finished list replaces the old one in a single assignment, so readers never see
            // a half-filled list.
            MediaProfiles = profiles;
        }

        #endregion

        #region Streams, snapshots, PTZ

        /// <summary>The stream protocols a profile may be asked for (value: protocol/transport).</summary>
        public List<StringPairObject> GetStreamProtocols()
        {
            // The first entry, "RTSP/UDP", is the default wherever the protocol is null.
            return new List<StringPairObject>
            {
                new StringPairObject("RTSP over UDP", "RTSP/UDP"),
                new StringPairObject("RTSP over TCP", "RTSP/TCP"),
                new StringPairObject("RTSP over HTTP", "RTSP/HTTP"),
            };
        }

        /// <summary>The stream URL of a profile loaded before with LoadStreamUri; null if none was.</summary>
        public Url GetStreamUrl(string profileToken, string protocol)
        {
            lock (m_streamUrls)
            {
                // A null protocol looks up the default entry, for example "P1|RTSP/UDP".
                return m_streamUrls.TryGetValue(profileToken + "|" + (protocol ?? GetStreamProtocols()[0].Value), out Url url) ? url : null;
            }
        }

        /// <summary>The stream URL of the first profile.</summary>
        public Url GetStreamUrl()
        {
            OnvifMediaProfile profile = MediaProfiles.FirstOrDefault();
            return profile == null ? null : GetStreamUrl(profile.Token, null);
        }

        public void LoadStreamUri(Action<bool> done)
        {
            // Uses the first profile; with no profiles the token is null and an empty ProfileToken
            // is sent.
            LoadStreamUri(MediaProfiles.FirstOrDefault()?.Token, null, done);
        }

        public void LoadStreamUri(string profileToken, Action<bool> done)
        {
            LoadStreamUri(profileToken, null, done);
        }

        /// <summary>Asks the media service for the stream URI of a profile and protocol.</summary>
        public async void LoadStreamUri(string profileToken, string protocol, Action<bool> done)
        {
            string streamProtocol = protocol ?? GetStreamProtocols()[0].Value;
            // "RTSP/TCP" splits into "RTSP" and "TCP"; the second part is the transport.
            string[] p = streamProtocol.Split('/');
            string media = ServiceAvailable(ServiceEn.Media2) ? "Media2" : "Media";
            var attachment = new OnvifOperationAttachment("ProfileToken", profileToken ?? "");
            // Media2 asks for "RTSP" for TCP or HTTP, and for "RtspUnicast" for UDP or when no
            // transport is given. Media sends a StreamSetup with RTP unicast and the transport, or
            // UDP when none is given. Inserting at index 0 puts this parameter before
            // ProfileToken.
            if (media == "Media2")
                attachment.Insert(0, new StringPairObject("Protocol", p.Length > 1 && p[1] != "UDP" ? "RTSP" : "RtspUnicast"));
            else
                attachment.Insert(0, new StringPairObject("StreamSetup", "<tt:Stream>RTP-Unicast</tt:Stream><tt:Transport><tt:Protocol>" + (p.Length > 1 ? p[1] : "UDP") + "</tt:Protocol></tt:Transport>"));
            bool ok = await RequestAsync(new DeviceValueRequest("onvif:/" + media + "/GetStreamUri", attachment), new ValueOptions());
            // The URI is read from MediaUri/Uri first, then from Uri directly under the response.
            string uri = ok ? (GetOnvifValue(media + "/GetStreamUri", "MediaUri/Uri") ?? GetOnvifValue(media + "/GetStreamUri", "Uri")) : null;
            if (!string.IsNullOrEmpty(uri))
            {
                var url = new Url(uri);
                // The stream URL takes the device URL's credentials.
                url.Username = URL.Username;
                url.SecurePassword = URL.SecurePassword;
                lock (m_streamUrls)
                    m_streamUrls[profileToken + "|" + streamProtocol] = url;
            }
            // done gets true only when a URI was found.
            done?.Invoke(!string.IsNullOrEmpty(uri));
        }

        /// <summary>Asks the media service for the snapshot URI of a profile (the first one if none is given).</summary>
        public async void LoadSnapshotUri(string profileToken, Action<bool> done)
        {
            string media = ServiceAvailable(ServiceEn.Media2) ? "Media2" : "Media";
            string token = profileToken ?? MediaProfiles.FirstOrDefault()?.Token ?? "";
            bool ok = await RequestAsync(new DeviceValueRequest("onvif:/" + media + "/GetSnapshotUri", new OnvifOperationAttachment("ProfileToken", token)), new ValueOptions());
            // done reports only whether the request succeeded; GetSnapshotURL reads the cached
            // reply.
            done?.Invoke(ok);
        }

        public override string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true)
        {
            string media = ServiceAvailable(ServiceEn.Media2) ? "Media2" : "Media";
            // Reads the cached GetSnapshotUri reply and returns an empty string until
            // LoadSnapshotUri has succeeded. The arguments don't change the result.
            return GetOnvifValue(media + "/GetSnapshotUri", "MediaUri/Uri") ?? GetOnvifValue(media + "/GetSnapshotUri", "Uri") ?? string.Empty;
        }

        /// <summary>The HTTP or HTTPS address of the device, from its service addresses or its URL.</summary>
        public string GetDeviceHttpURI(bool secure)
        {
            lock (m_serviceUrls)
            {
                string url = m_serviceUrls.Values.FirstOrDefault(u => u.StartsWith(secure ? "https://" : "http://"));
                if (url != null)
                    return new Uri(url).GetLeftPart(UriPartial.Authority);
            }
            // Falls back to the device URL only when its protocol matches the requested one;
            // otherwise the result is null.
            return (URL.Protocol == "https") == secure ? HostUrl() : null;
        }

        /// <summary>The PTZ controller of a media profile; null when the device has no PTZ service.</summary>
        public OnvifPtzController GetCreatePtzController(string profileToken)
        {
            if (!ServiceAvailable(ServiceEn.PTZ))
                return null;
            lock (m_ptzControllers)
            {
                if (!m_ptzControllers.TryGetValue(profileToken, out OnvifPtzController controller))
                {
                    OnvifMediaProfile profile = MediaProfiles.Get(profileToken);
                    // A profile that is missing or has no PTZ configuration gives the node an
                    // empty token.
                    controller = new OnvifPtzController(this, new OnvifPtzNode(profile?.PTZToken ?? ""));
                    m_ptzControllers[profileToken] = controller;
                }
                // Set on every call, including when the controller already existed.
                controller.MediaProfileToken = profileToken;
                return controller;
            }
        }

        /// <summary>The presets of a profile from the last GetPresets response.</summary>
        public List<OnvifPtzPreset> GetPtzPresets(string profileToken)
        {
            // The cache holds presets for one profile only, so the result is null unless the last
            // GetPresets was sent for this profile.
            if (GetOnvifOperationParamValue("PTZ/GetPresets", "ProfileToken") != profileToken)
                return null;
            XmlNode response = GetServiceOperationNode("PTZ/GetPresets");
            return response?.ChildNodes.Cast<XmlNode>().Where(n => n.LocalName == "Preset")
                .Select(n => new OnvifPtzPreset(OnvifTools.GetAttribute(n, "token")) { Name = OnvifTools.GetValue(n.ChildNodes, "Name") }).ToList();
        }

        /// <summary>Answer to a GetPresets request of the PTZ controller: the response is cached by then.</summary>
        public void SetPTZGetPresets(string id, object val, ValueOptions vo)
        {
            // Only errors are logged. The presets themselves are read later from the cache by
            // GetPtzPresets.
            if (vo != null && vo.Error)
                CmLog.Log(LoggingCategory.ONVIF, "OnvifDevice.SetPTZGetPresets: " + vo.ErrorMessage);
        }

        /// <summary>The PTZ timeouts of a PTZ configuration from the last GetConfigurationOptions response.</summary>
        public OnvifPtzConfigurationOptions GetPtzConfigurationOptions(string ptzConfigurationToken)
        {
            // As with presets, the result is null unless the last GetConfigurationOptions request
            // was sent with this configuration token.
            if (GetOnvifOperationParamValue("PTZ/GetConfigurationOptions", "ConfigurationToken") != ptzConfigurationToken)
                return null;
            XmlNode response = GetServiceOperationNode("PTZ/GetConfigurationOptions");
            if (response == null)
                return null;
            return new OnvifPtzConfigurationOptions
            {
                PTZTimeoutMin = OnvifTools.GetValue(response.ChildNodes, "PTZConfigurationOptions/PTZTimeout/Min"),
                PTZTimeoutMax = OnvifTools.GetValue(response.ChildNodes, "PTZConfigurationOptions/PTZTimeout/Max"),
            };
        }

        #endregion

        public override void Disconnect()
        {
            // The event manager is disposed before the base device disconnects.
            EventManager.Dispose();
            base.Disconnect();
        }

        public override void Dispose()
        {
            EventManager.Dispose();
            base.Dispose();
        }
    }
}
