/*
 * Wraps one of several IHttpClient implementations behind a single interface that builds, logs and
 * sends HTTP requests, and checks server certificates. A constructor fills in an HttpClientHandler
 * and then calls Create. Create picks the concrete client, hooks the certificate callback and sets
 * the User-Agent. Each send goes through the same three steps: GetHttpMethod picks the verb,
 * GetRequest resolves the URI, attaches content and logs the request, and GetResp builds the
 * AdvHttpClientResponse that the concrete client fills in and hands to the callback. The logging
 * helpers format timestamped text for the log and, optionally, for a per-device file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// Holds one concrete client at a time, and all sends go through it. Any certificate verdict is
    /// reported through OnConnectionCertificate before the request goes on.
    /// </summary>
    public class AdvHttpClient : IDisposable, IAdvHttpClient
    {
        /// <summary>
        /// Set only inside Create, under lock(this). Headers, Timeout and every send forward to
        /// this client.
        /// </summary>
        private IHttpClient Client;
        /// <summary>
        /// Stays null when built from credentials. The certificate callback reads its TLS settings,
        /// and the file logger uses its URL ID as the file name.
        /// </summary>
        IDevice m_device = null;
        /// <summary>
        /// These are the default headers of the current Client, so they are shared by every request
        /// it sends. They can only be read after Create has assigned Client.
        /// </summary>
        public HttpRequestHeaders Headers { get { return Client.DefaultRequestHeaders; } }
        /// <summary>
        /// Base URL for requests that start with '/'. Only the device constructor sets it, so with
        /// the credential constructor relative URIs are passed through unchanged.
        /// </summary>
        private string m_url;
        bool m_expectContinue;
        /// <summary>
        /// Read in GetResp. It only sets Expect: 100-continue for requests that are not GET.
        /// </summary>
        public bool ExpectContinue { set { m_expectContinue = value; } }

        /// <summary>
        /// Raised from the certificate callback with the trust level, certificate, chain, policy
        /// errors and error text, whether or not the connection is accepted.
        /// </summary>
        public event Action<TrustLevel, X509Certificate2, X509Chain, SslPolicyErrors, string> OnConnectionCertificate;

        /// <summary>
        /// The value is in seconds, so 30 becomes a TimeSpan of 00:00:30. It has no effect while
        /// Client is null, and any exception from SetTimeout is ignored.
        /// </summary>
        public int Timeout { 
            set {
                try {
                    Client?.SetTimeout(new TimeSpan(0,0, value));
                }
                catch(Exception e) { }
            } 
        }
        
        /// <summary>
        /// Used as the prefix of every request and response log line. Any client that is not
        /// RcpHttpClient is reported as "HttpClient".
        /// </summary>
        public string HttpClientClassName { get { return (Client == null ) ? "AdvHttpClient" : (Client is RcpHttpClient)?"RcpHttpClient":"HttpClient"; } }

        public bool IsRcppClient { get { return Client!=null && (Client is RcpHttpClient); } }

        /// <summary>
        /// An RcpHttpClient keeps its own handler, so its cookies come from there. Every other
        /// client uses the handler that was passed to Create.
        /// </summary>
        public CookieContainer CookieContainer { get { return ((Client is RcpHttpClient))?(Client as RcpHttpClient)?.HttpClientHandler?.CookieContainer :  m_handler?.CookieContainer; } }


        public delegate void Response(AdvHttpClientResponse r);
        /// <summary>
        /// Optional delegate from the credential constructor. When it is set, it alone decides
        /// whether a certificate is trusted.
        /// </summary>
        CertificateValidation certificateValidation;
        /// <summary>
        /// The handler last given to Create. It is kept so CookieContainer can reach it for non-Rcp
        /// clients.
        /// </summary>
        HttpClientHandler m_handler;
        /// <summary>
        /// Pre-authentication is switched on only when a credential is supplied. The proxy comes
        /// from the shared ProxyConfig instance.
        /// </summary>
        public AdvHttpClient(ICredentials credential, CertificateValidation certValidator = null, bool experimental=false)
        {
            var handler = new HttpClientHandler()
            {
                Credentials = credential,
                ClientCertificateOptions = ClientCertificateOption.Automatic,
                PreAuthenticate = credential != null,
                Proxy = ProxyConfig.Instance.Proxy
            };
            // Must be assigned before Create hooks the callback, because the callback branches on
            // this field.
            certificateValidation = certValidator;
            Create(handler,null,experimental);
        }

        /// <summary>
        /// Server certificate callback for every TLS connection made through m_handler. Returning
        /// true lets the request continue; returning false makes the handler fail it.
        /// </summary>
        private bool CertificateCustomValidationCallback(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {   
            // Only the scheme, host and port are passed to the validators, so every path on one
            // server is judged the same way.
            string url = request.RequestUri.GetLeftPart(UriPartial.Authority);
            // Flattens the chain into a plain list, skipping null elements, in the order of the
            // chain's elements.
            List<X509Certificate2> certs = new List<X509Certificate2>();
            if(chain!=null)
            {
                foreach(var elem in chain.ChainElements)
                {
                    if(elem!=null && elem.Certificate!=null)
                        certs.Add(elem.Certificate);
                }
            }
            // With a caller-supplied validator, only TrustLevel.Trusted is accepted, and the
            // device's custom validator is never consulted.
            if(certificateValidation != null)
            {
                ValidationResult result = certificateValidation(url, certificate,certs,policyErrors,m_device?.TLS);
                OnConnectionCertificate?.Invoke(result.Trust, certificate, chain, policyErrors, result.ErrorMessage);
                return result.Trust == TrustLevel.Trusted;
            }
            else
            {
                // Default path: CMSecurity produces the status, trust level and error text, using
                // the device's TLS settings when there is a device.
                ConnectionReqStatus status = CMSecurity.EncryptionPassed(url, certificate,certs, policyErrors, m_device?.TLS, out var trustLevel, out string error);
                // A Device may carry its own validator. It replaces all four results only when it
                // reports Applied; otherwise the CMSecurity verdict stands.
                if (m_device != null && m_device is Device && (m_device as Device).CustomHttpCertificateValidator != null)
                {
                    var customResult = (m_device as Device).CustomHttpCertificateValidator(url, certificate, certs, policyErrors);
                    if (customResult.Applied)
                    {
                        status = customResult.Encryption;
                        trustLevel = customResult.TrustLevel;
                        error = customResult.Error;
                        policyErrors = customResult.SslPolicyErrors;
                    }
                }

                OnConnectionCertificate?.Invoke(trustLevel,certificate, chain, policyErrors, error);
                // Depends on the order of ConnectionReqStatus: PassedUnsafe and every value above
                // it are accepted, and anything lower is refused.
                return status >= ConnectionReqStatus.PassedUnsafe;
            }
        }

        /// <summary>
        /// Credentials, base URL and the choice of client all come from the device. The
        /// Debug.Assert only fires in debug builds; in release builds a null device fails on the
        /// next line.
        /// </summary>
        public AdvHttpClient(IDevice device, bool forceNetClient = false)
        {
            // Set before Create so that the certificate callback and logging can already see the
            // device.
            m_device = device;
            Debug.Assert(device != null);
            var handler = new HttpClientHandler()
            {
                Credentials = new NetworkCredential(device.URL.Username, device.URL.SecurePassword),
                ClientCertificateOptions = ClientCertificateOption.Automatic,
                PreAuthenticate = true,
                Proxy = ProxyConfig.Instance.Proxy
            };
            
            // Passes the device so Create can pick RcpHttpClient. The experimental flag is always
            // false on this path.
            Create(handler,device,false,forceNetClient);
            // Assigned after Create, so requests logged during construction would not yet be
            // resolved against it.
            m_url = device.HttpUrl;
        }

        /// <summary>
        /// Only the concrete client is released. The handler is passed into it at creation.
        /// </summary>
        public void Dispose()
        {
            Client?.Dispose();
        }

        /// <summary>
        /// The order matters: the handler is configured before it is given to a client, and the
        /// User-Agent is added last, because Headers reads the newly assigned Client.
        /// </summary>
        private void Create(HttpClientHandler handler, IDevice device = null,bool experimental=false, bool forceNetClient = false)
        {
            m_handler = handler;
            // Limits the handshake to TLS 1.0, 1.1 and 1.2.
            handler.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            // Each call to Create adds one more subscription to the handler's callback.
            handler.ServerCertificateCustomValidationCallback += CertificateCustomValidationCallback;
            // Cancels and disposes any previous client before replacing it, so pending requests on
            // the old client end instead of outliving it.
            lock (this)
            {
                Client?.CancelPendingRequests();
                Client?.Dispose();
                // Precedence order: experimental wins, then forceNetClient, then the
                // UseHttpClientType setting.
                if (experimental)
                {
                    Client = new SocketHttpClient(handler);
                }
                else if (forceNetClient)
                {
                    Client = new HttpCli(handler);
                }
                else
                {
                    // With setting 0, only a device that has an RcppDeviceClass gets an
                    // RcpHttpClient. Any other setting value always yields HttpCli.
                    if (Settings.Settings.UseHttpClientType == 0)
                    {
                        if (device == null || device.RcppDeviceClass == null)
                            Client = new HttpCli(handler);
                        else
                            Client = new RcpHttpClient(handler, device);
                    }
                    else
                        Client = new HttpCli(handler);

                }
                
                // Added to the default headers, so every request carries it. The version comes
                // from VersionInfo.ShortVersion.
                Headers.Add("User-Agent", string.Format("ConfigurationManager/{0}",VersionInfo.ShortVersion));
            }
        }


        /// <summary>
        /// Always a GET, because null content makes GetHttpMethod return Get. The extra headers go
        /// on this request only, not on the shared defaults.
        /// </summary>
        public void GetAsyncWithHeaders(string requestUri, Response callback, Dictionary<string, string> headers, object userToken = null, Stream responseStream=null, CancellationToken ct = default)
        {
            var method = GetHttpMethod(null);
            
            HttpRequestMessage request = GetRequest(requestUri, null,method);
            // Headers.Add throws on a duplicate name or an invalid value, and nothing catches it
            // here, unlike the list overload below.
            foreach(var kvp in headers)
            {
                request.Headers.Add(kvp.Key,kvp.Value);
            }

            // The response is built after the headers are added. The request logging inside
            // GetRequest has already run without them.
            AdvHttpClientResponse resp = GetResp(requestUri, request, method, userToken,null, responseStream);

            Client.SendAsync(request, callback, resp, ct);
        }

        /// <summary>
        /// A plain GET: null content means GetHttpMethod picks GET.
        /// </summary>
        public void GetAsync(string requestUri,Response callback,object userToken=null, Stream responseStream=null, CancellationToken ct = default)
        {
            SendAsync(requestUri, null,callback, userToken, responseStream, ct);
        }
        /// <summary>
        /// Same as the GET above, but headers that fail to add are skipped one by one instead of
        /// aborting the request.
        /// </summary>
        public void GetAsync(string requestUri, List<Collections.StringPairObject> headers, Response callback, object userToken,Stream responseStream=null, CancellationToken ct = default)
        {
            var method = GetHttpMethod(null);
            HttpRequestMessage request = GetRequest(requestUri, null, method);
            if (headers != null && request != null)
            {
                foreach (var elem in headers)
                {
                    // Per-header try so that one rejected name or value does not drop the rest.
                    try { request.Headers.Add(elem.Name, elem.Value); } catch { }
                }
            }
            AdvHttpClientResponse resp = GetResp(requestUri, request, method, userToken, null, responseStream);

            Client.SendAsync(request, callback, resp, ct);
        }


        /// <summary>
        /// Sends the given verb with no body. Passing null as the request to GetResp has no effect,
        /// because GetResp does not use that argument.
        /// </summary>
        public void SendEmptyAsync(string requestUri, HttpMethod httpMethod, Response callback, object userToken = null, Stream responseStream=null, CancellationToken ct = default)
        {
            HttpRequestMessage request = GetRequest(requestUri, null, httpMethod);
            // The response flags IsGet only when httpMethod is HttpMethod.Get.
            AdvHttpClientResponse resp = GetResp(requestUri, null, httpMethod, userToken, null, responseStream);

            Client.SendAsync(request, callback, resp, ct);
        }
        /// <summary>
        /// The verb comes from the content: AdvStreamContent can carry its own method, any other
        /// content is POST, and null content is GET.
        /// </summary>
        public void SendAsync(string requestUri,HttpContent httpContent, Response callback, object userToken , Stream responseStream=null, CancellationToken ct = default)
        {
            var method = GetHttpMethod(httpContent);
            HttpRequestMessage request = GetRequest(requestUri, httpContent, method);
            AdvHttpClientResponse resp = GetResp(requestUri, request, method, userToken, httpContent, responseStream);

            Client.SendAsync(request, callback, resp, ct);
        }
        /// <summary>
        /// Same send with no user token.
        /// </summary>
        public void SendAsync(string requestUri, HttpContent httpContent, Response callback, Stream responseStream = null)
        {
            SendAsync(requestUri, httpContent, callback, null,responseStream);
        }

        /// <summary>
        /// Explicit verb overload. It passes no cancellation token to the client.
        /// </summary>
        public void SendAsync(string requestUri, HttpMethod httpMethod, HttpContent httpContent, Response callback, Stream responseStream = null)
        {
            HttpRequestMessage request = GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = GetResp(requestUri, request, httpMethod, null, httpContent, responseStream);

            Client.SendAsync(request, callback, resp);
        }

        /// <summary>
        /// Explicit verb overload with a user token. The response goes to an in-memory stream,
        /// because GetResp creates one when no stream is given.
        /// </summary>
        public void SendAsync(string requestUri, HttpMethod httpMethod, HttpContent httpContent, Response callback, object userToken)
        {
            HttpRequestMessage request = GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = GetResp(requestUri, request, httpMethod, userToken, httpContent);

            Client.SendAsync(request, callback, resp);
        }

        /// <summary>
        /// Task-returning variant. The verb is derived from the content exactly as in SendAsync.
        /// </summary>
        public Task<AdvHttpClientResponse> SendAsyncTask(string requestUri, HttpContent httpContent, Response callback, object userToken=null,Stream responseStream=null, CancellationToken ct = default)
        {
            var method = GetHttpMethod(httpContent);
            return SendAsyncTask(requestUri, method, httpContent, callback, userToken, responseStream, ct);
        }
        /// <summary>
        /// Builds the request and response like the callback variants, but returns the client's
        /// task so callers can await it as well as receive the callback.
        /// </summary>
        public Task<AdvHttpClientResponse> SendAsyncTask(string requestUri, HttpMethod httpMethod, HttpContent httpContent, Response callback, object userToken=null,Stream responseStream=null, CancellationToken ct = default)
        {
            HttpRequestMessage request = GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = GetResp(requestUri, request, httpMethod, userToken, httpContent, responseStream);

            return Client.SendAsyncTask(request, callback, resp,ct);
        }

        /// <summary>
        /// Does nothing before Create has assigned a client.
        /// </summary>
        public void CancelPendingRequests()
        {
            Client?.CancelPendingRequests();
        }

        /// <summary>
        /// Examples: null content gives GET; a StringContent gives POST; an AdvStreamContent whose
        /// HttpMethod is Put gives PUT.
        /// </summary>
        private HttpMethod GetHttpMethod(HttpContent httpContent)
        {
            AdvStreamContent req = httpContent as AdvStreamContent;
            HttpMethod hm = null;
            // Only AdvStreamContent can override the verb, and only when it carries a non-null
            // method.
            if (req != null && req.HttpMethod!=null)
            {
                hm = req.HttpMethod;
            }
            else
            {
                // The default verb follows whether a body is present.
                hm = (httpContent == null) ? HttpMethod.Get : HttpMethod.Post;
            }
            return hm;
        }

        /// <summary>
        /// Creates the response holder that the client fills in. It also sets the shared Expect
        /// header as a side effect.
        /// </summary>
        private AdvHttpClientResponse GetResp(string requestUri, HttpRequestMessage request, HttpMethod httpMethod, object userToken, HttpContent httpContent = null, Stream responseStream = null)
        {

            // The error message starts as null. When the caller gives no stream, the response
            // buffers into a new MemoryStream.
            AdvHttpClientResponse resp = new AdvHttpClientResponse(requestUri,null,userToken,httpMethod == HttpMethod.Get,this,responseStream);

            // Because this flag is on the shared default headers, the value set by the latest
            // GetResp call is the one the next sent request carries.
            Headers.ExpectContinue = (m_expectContinue && httpMethod != HttpMethod.Get);
            return resp;
        }

        /// <summary>
        /// Returns null for a null or empty URI. Otherwise it builds the message, attaches the
        /// content and logs it.
        /// </summary>
        private HttpRequestMessage GetRequest(string requestUri, HttpContent httpContent, HttpMethod httpMethod)
        {
            // The callers pass this null straight on to Client.SendAsync.
            if (string.IsNullOrEmpty(requestUri))
                return null;

            AdvStreamContent req = httpContent as AdvStreamContent;
            // Only URIs starting with '/' are resolved against m_url. Absolute URIs are used as
            // given.
            if (requestUri[0] == '/' && m_url != null)
            {
                //we need to concatenate CgiUrl with requestUri

                bool found = false;
                int min = Math.Min(m_url.Length, requestUri.Length);
                // Starts at 2 because a single '/' would always match a base ending in '/'.
                // Example: base "…/cgi/" and request "/cgi/status". The prefixes "/c", "/cg" and
                // "/cgi" do not end the base, but "/cgi/" (i = 5) does, so those 5 characters are
                // cut from the base before the request is appended, which avoids a doubled
                // "/cgi/".
                for (int i = 2;i <= min; i++)
                {
                    if (m_url.EndsWith(requestUri.Substring(0, i)))
                    {
                        found = true;
                        // Cuts the overlapping tail from the base so the shared segment appears
                        // only once.
                        requestUri = m_url.Substring(0, m_url.Length - i) + requestUri;
                        break;
                    }
                }
                if (!found)
                {
                    // No overlap: trailing slashes are trimmed so that base "…/" plus "/status"
                    // gives "…/status".
                    requestUri = m_url.TrimEnd(new char[] { '/' }) + requestUri;
                }
            }


            HttpRequestMessage request = new HttpRequestMessage(httpMethod, requestUri);
            if (httpContent != null)
            {
                request.Content = httpContent;
            }
            // Logging happens here, before the caller's extra headers and the Expect flag are
            // applied.
            LogRequest(requestUri, request, httpMethod, httpContent);
            return request;
        }

        /// <summary>
        /// The log entry lists the timestamp, client type, verb and URI, then the default and
        /// request headers. The content's headers and body are added only under the ContentHTTP
        /// category.
        /// </summary>
        public void LogRequest(string requestUri,HttpRequestMessage request, HttpMethod httpMethod, HttpContent httpContent)
        {
            
            StringBuilder sbLog = new StringBuilder();

            DateTime now = DateTime.Now;
            // Produces a prefix like "09:05:03.042  " from the local clock.
            sbLog.AppendFormat("{0:d2}:{1:d2}:{2:d2}.{3:d3}  ", now.Hour, now.Minute, now.Second, now.Millisecond);
            sbLog.AppendLine(string.Format("{0} Request: {1} \"{2}\"", HttpClientClassName, httpMethod.Method, requestUri));

            if (request != null)
            {
                // Both the shared default headers and the per-request headers are written, with
                // credentials masked by GetHeaders.
                GetHeaders(sbLog, Headers, request.Headers);
            }
            if (httpContent != null)
            {
                // Body logging is opt-in, because reading it as a string buffers the whole
                // content.
                if (Logging.CmLog.Active.HasFlag(Logging.LoggingCategory.ContentHTTP))
                {
                    GetHeaders(sbLog, Client.DefaultRequestHeaders, httpContent.Headers);
                    // Blocks the calling thread until the content has been read into a string.
                    var str = httpContent.ReadAsStringAsync().Result;
                    sbLog.AppendLine(str);
                }
            }
            // Goes to the HTTPClient log category, and to a file when HTTPWriteToFile is active.
            Logging.CmLog.Log(Logging.LoggingCategory.HTTPClient,sbLog.ToString());
            LogWriteToFile(requestUri, sbLog.ToString());
        }

        /// <summary>
        /// Free-form log line tied to a response. The URI of the response picks the log file.
        /// </summary>
        public void Log(AdvHttpClientResponse resp, string log)
        {
            // Returns before any formatting when HTTPClient logging is off.
            if (!Logging.CmLog.Active.HasFlag(Logging.LoggingCategory.HTTPClient))
                return;
            StringBuilder sbLog = new StringBuilder();

            DateTime now = DateTime.Now;
            sbLog.AppendFormat("{0:d2}:{1:d2}:{2:d2}.{3:d3}  ", now.Hour, now.Minute, now.Second, now.Millisecond);
            sbLog.AppendLine(log);

            Logging.CmLog.Log(Logging.LoggingCategory.HTTPClient, sbLog.ToString());
            LogWriteToFile(resp.RequestURI, sbLog.ToString());
        }
        /// <summary>
        /// Logs the URI, any error and the body length. Under ContentHTTP it also logs the headers
        /// and body. The stream is always rewound afterwards so consumers still read from the
        /// start.
        /// </summary>
        public void LogResponse(AdvHttpClientResponse resp)
        {
            if (!Logging.CmLog.Active.HasFlag(Logging.LoggingCategory.HTTPClient))
                return;

            StringBuilder sbLog = new StringBuilder();

            DateTime now = DateTime.Now;
            sbLog.AppendFormat("{0:d2}:{1:d2}:{2:d2}.{3:d3}  ", now.Hour, now.Minute, now.Second, now.Millisecond);
            sbLog.Append(string.Format("{0} Response: \"{1}\"", HttpClientClassName, resp.RequestURI));
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                sbLog.AppendLine(string.Format(", ErrorMessage: \"{0}\"", resp.ErrorMessage));
            }
            // Reads Stream.Length, so the stream must support seeking; MemoryStream and FileStream
            // both do.
            sbLog.AppendLine(string.Format(", Content: Length: {0}", resp.Stream.Length));
            if (Logging.CmLog.Active.HasFlag(Logging.LoggingCategory.ContentHTTP))
            {
                bool binaryContent = false;
                // With no response message, binaryContent stays false and the body is logged as
                // text.
                if (resp.HttpResponseMessage != null)
                {
                    GetHeaders(sbLog, null, resp.HttpResponseMessage.Headers);
                    if (resp.HttpResponseMessage.Content != null)
                    {
                        if (resp.HttpResponseMessage.Content.Headers != null && resp.HttpResponseMessage.Content.Headers.ContentType != null)
                        {
                            string mt = resp.HttpResponseMessage.Content.Headers.ContentType.MediaType;
                            // The media type decides the format: octet-stream and unrecognised
                            // types are dumped as bytes, and types containing text, xml, html,
                            // json, script or style are logged as text.
                            if (mt == "application/octet-stream")
                            {
                                binaryContent = true;
                            }
                            else if (mt.Contains("text") || mt.Contains("xml") || mt.Contains("html") || mt.Contains("json") || mt.Contains("script") || mt.Contains("style"))
                            {
                                binaryContent = false;
                            }
                            else
                                binaryContent = true;
                        }
                        else
                        {
                            // A content without a Content-Type header is treated as binary.
                            binaryContent = true;
                        }

                    }
                }
                // Reads from the current position in 16-byte rows, one ConvertArray.ToBinAscii
                // line per read.
                if (binaryContent)
                {
                    byte[] bytes = new byte[16];
                    while (resp.Stream.Read(bytes, 0, bytes.Length) > 0)
                        sbLog.AppendLine(ConvertArray.ToBinAscii(bytes));
                }
                else
                {
                    // StringContent rewinds and decodes the whole stream itself and caches the
                    // result.
                    sbLog.AppendLine(resp.StringContent);
                }

            }

            // Undoes the reads above so the caller sees the body from its first byte.
            resp.Stream.Seek(0, SeekOrigin.Begin);
            Logging.CmLog.Log(Logging.LoggingCategory.HTTPClient, sbLog.ToString());
            LogWriteToFile(resp.RequestURI, sbLog.ToString());
        }

        /// <summary>
        /// Appends log text to a file named after the device, or after the host of the request,
        /// only when the HTTPWriteToFile category is active.
        /// </summary>
        private void LogWriteToFile(string requestUri, string httpContent)
        {
            if (!Logging.CmLog.Active.HasFlag(Logging.LoggingCategory.HTTPWriteToFile))
                return;

            string fileName = "";
            // A device's URL ID takes precedence over the host in the URI.
            if (m_device != null)
            {
                fileName = m_device.URL.ID;
            }
            else
            {
                // Without a device, the request URI is parsed. IPv4 and IPv6 use the IP address, a
                // domain name uses the host, and any other kind leaves the name empty.
                RcppTools.Url url = new RcppTools.Url(requestUri);
                switch (url.IPVersion)
                {
                    case RcppTools.Url.IPVersionEn.IPv4:
                    case RcppTools.Url.IPVersionEn.IPv6:
                        fileName = url.IpAddress;
                        break;
                    case RcppTools.Url.IPVersionEn.DomainName:
                        fileName = url.Host;
                        break;
                }
            }

            

            // An empty name skips the write completely.
            if (!string.IsNullOrEmpty(fileName))
            {
                // Replaces characters that are not allowed in file names, such as the ':' in IPv6
                // addresses.
                fileName = FileTools.ReplaceInvalidFileNameChars(fileName);
                ConfigManagerMainWindow.LogWriterHttp.Log(fileName, httpContent);
            }
        }

        /// <summary>
        /// Writes the default headers (if any) and then the given headers, sharing one flag so a
        /// newline goes between entries. It ends with a blank line only if at least one header was
        /// written.
        /// </summary>
        private void GetHeaders(StringBuilder sbLog, HttpHeaders defHeaders, HttpHeaders contentHeaders)
        {
            bool containsHeaders = false;
            if (defHeaders != null)
            {
                GetHeaders(sbLog, defHeaders, ref containsHeaders);
            }
            GetHeaders(sbLog, contentHeaders, ref containsHeaders);
            if (containsHeaders)
            {
                sbLog.Append("\n\n");
            }
        }

        /// <summary>
        /// The ref flag means the second call continues the same block started by the first.
        /// </summary>
        private void GetHeaders(StringBuilder sbLog, HttpHeaders ch, ref bool containsHeaders)
        {
            foreach (var header in ch)
            {
                // The first header gets no leading newline; every later one starts on a new line.
                if (containsHeaders)
                {
                    sbLog.Append("\n");
                }
                containsHeaders = true;
                sbLog.Append(header.Key + ": ");
                // Authorization and Proxy-Authorization are matched case-insensitively, and their
                // values are replaced by "***" in the log.
                bool secret = string.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase) || string.Equals(header.Key, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase);
                foreach (var hValue in header.Value)
                {
                    sbLog.Append(secret ? "***" : hValue);
                }
            }
        }

        /// <summary>
        /// Default messages of freshly created TaskCanceledException and TimeoutException, captured
        /// once when the type is initialised.
        /// </summary>
        public static string ErrorCanceled = new TaskCanceledException().Message;
        public static string ErrorTimeout = new TimeoutException().Message;
    }
}
