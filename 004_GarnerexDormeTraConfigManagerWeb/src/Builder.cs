/*
 * Collects host settings through chained With* calls and turns them into a runnable web apps host
 * in Build. Build first settles defaults (the certificate validation callback and the host
 * address). It then writes the listen URI and optional certificate into an in-memory Kestrel
 * configuration. Finally it hands the host constructor three callbacks for logging, host options
 * and service registration, which read the builder's fields when the host invokes them. The same
 * validation callback is set on the host options and wrapped into each HttpClientHandler the
 * configured client builder creates. GuidTools derives lowercase hyphenated GUID strings for
 * devices, either from a device id byte array or from a SHA-256 hash of a string.
 */
using Ixdalin.Trs.WebApp.Host;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Models;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Garnerex.DormeTra.ConfigManager.WebAppsHost
{
    /// <summary>
    /// Each With* method stores its argument in a field and returns the same instance, so calls
    /// chain and the last call for a setting wins. Nothing is validated until Build, and settings
    /// that are never set stay null.
    /// </summary>
    public class Builder
    {
        /// <summary>
        /// Holds the certificate selection until Build. Subject, store name and store location go
        /// into the Kestrel configuration, while the thumbprint is set on the host instance.
        /// </summary>
        private class CertificateInfo
        {
            public string Subject;
            public StoreName StoreName;
            public StoreLocation StoreLocation;
            public string Thumbprint;
        }

        string m_downloadPath;
        string m_contentRoot;
        /// <summary>
        /// These defaults apply when no With* call changes them: API key required, auto update on,
        /// CSP header kept, pre-releases off, and port 0.
        /// </summary>
        bool m_requireApiKey = true;
        int m_port = 0;
        bool m_updateEnabled = true;
        /// <summary>
        /// Only WithAppsUpdateSource replaces this, and only with a non-null value, so it is never
        /// null.
        /// </summary>
        Uri m_updateSource = new Uri("https://updates.example/releases/v1");
        ILoggerProvider m_logProvider;
        CertificateInfo m_certificateInfo;
        /// <summary>
        /// If none was given, Build writes the default method into this field, so a later Build on
        /// the same builder reuses it.
        /// </summary>
        System.Net.Security.RemoteCertificateValidationCallback m_remoteCertificateValidationCallback;
        IWebProxy m_proxy;
        IResourceView m_resourceView;
        ITelemetryClient m_telemetryClient;
        IOAuth2 m_auth2;
        bool m_csp = true;
        bool m_updatePreReleases = false;
        string m_accessControlAllowOrigin;
        /// <summary>
        /// Set together with m_resourceView by WithResourceView. A null here is replaced with
        /// DefaultHostBehaviour when the service registration callback runs, and the replacement
        /// stays in the field.
        /// </summary>
        IHostBehaviour m_hostBehaviour;

        public Builder WithLoggerProvider(ILoggerProvider provider)
        {
            m_logProvider = provider;
            return this;
        }

        public Builder WithContentRootPath(string path)
        {
            m_contentRoot = path;
            return this;
        }

        public Builder WithPortNumber(int port)
        {
            m_port = port;
            return this;
        }

        public Builder WithDownloadPath(string path)
        {
            m_downloadPath = path;
            return this;
        }

        /// <summary>
        /// The thumbprint may be null; it is only logged and copied to the host instance's
        /// CertificateThumbprint.
        /// </summary>
        public Builder WithCertificate(string subject, StoreName storeName, StoreLocation storeLocation, string thumbprint)
        {
            m_certificateInfo = new CertificateInfo
            {
                Subject = subject,
                StoreName = storeName,
                StoreLocation = storeLocation,
                Thumbprint = thumbprint
            };
            return this;
        }

        public Builder WithRemoteCertificateValidationCallback(System.Net.Security.RemoteCertificateValidationCallback callback)
        {
            m_remoteCertificateValidationCallback = callback;
            return this;
        }

        public Builder WithProxy(IWebProxy proxy)
        {
            m_proxy = proxy;
            return this;
        }

        /// <summary>
        /// Calling this again without the second argument resets the host behaviour to null.
        /// </summary>
        public Builder WithResourceView(IResourceView resourceView, IHostBehaviour hostBehaviour = null)
        {
            m_resourceView = resourceView;
            m_hostBehaviour = hostBehaviour;
            return this;
        }

        public Builder WithTelemetryClient(ITelemetryClient telemetryClient)
        {
            m_telemetryClient = telemetryClient;
            return this;
        }

        public Builder WithOAuth2(IOAuth2 oauth2)
        {
            m_auth2 = oauth2;
            return this;
        }

        public Builder WithRequireApiKey(bool requireApiKey)
        {
            m_requireApiKey = requireApiKey;
            return this;
        }

        public Builder WithAutoUpdateEnabled(bool enabled)
        {
            m_updateEnabled = enabled;
            return this;
        }

        public Builder WithPreReleases(bool preReleases)
        {
            m_updatePreReleases = preReleases;
            return this;
        }

        /// <summary>
        /// A null source is ignored, which keeps the previous value rather than clearing it.
        /// </summary>
        public Builder WithAppsUpdateSource(Uri source)
        {
            if (source != null)
            {
                m_updateSource = source;
            }
            return this;
        }

        /// <summary>
        /// Passing false makes Build set the host's ContentSecurityPolicy option to null; true
        /// leaves the host's own value in place.
        /// </summary>
        public Builder WithCSP(bool enabled)
        {
            m_csp = enabled;
            return this;
        }

        /// <summary>
        /// Null or empty leaves the host's AccessControlAllowOrigin option untouched.
        /// </summary>
        public Builder WithAccessControlAllowOrigin(string origin)
        {
            m_accessControlAllowOrigin = origin;
            return this;
        }

        /// <summary>
        /// This is the default rule when no callback was supplied: a server certificate is accepted
        /// only when the platform reported no SSL policy errors, so self-signed or name-mismatched
        /// certificates fail.
        /// </summary>
        private bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Can be called more than once; each call creates a new host. The callbacks capture this
        /// builder, so its fields are read when the host invokes them rather than copied here.
        /// </summary>
        public IWebAppsHostRunnable Build()
        {
            // Logging is optional throughout: with no provider, logger is null and every ?. call
            // is skipped.
            var logger = m_logProvider?.CreateLogger("Iqsight.WebAppsHost.Builder");
            logger?.LogInformation("Starting WebAppsHost build process");
            logger?.LogDebug("Build parameters: Port={Port}, ContentRoot={ContentRoot}, DownloadPath={DownloadPath}",
                m_port, m_contentRoot, m_downloadPath);
            logger?.LogDebug("Configuration: RequireApiKey={RequireApiKey}, UpdateEnabled={UpdateEnabled}, UpdatePreReleases={UpdatePreReleases}, CSP={CSP}",
                m_requireApiKey, m_updateEnabled, m_updatePreReleases, m_csp);
            logger?.LogDebug("Update Source: {UpdateSource}", m_updateSource?.ToString() ?? "null");
            logger?.LogDebug("Access Control Allow Origin: {Origin}", m_accessControlAllowOrigin ?? "null");

            if (m_remoteCertificateValidationCallback == null)
            {
                logger?.LogDebug("No remote certificate validation callback provided, using default implementation");
                m_remoteCertificateValidationCallback = RemoteCertificateValidationCallback;
            }
            else
            {
                logger?.LogDebug("Using custom remote certificate validation callback");
            }

            // The dictionary is empty, so the configuration starts blank and only receives the URI
            // and certificate values set below.
            Dictionary<string, string> settings = new Dictionary<string, string>();
            var configBuilder = new ConfigurationBuilder();
            var configuration = configBuilder.AddInMemoryCollection(settings).Build();
            logger?.LogDebug("Configuration builder initialized with in-memory settings");

            string host = (m_port == 0) ? "127.0.0.1" : "localhost";
            logger?.LogDebug("Determined host: {Host} (Port={Port})", host, m_port);

            // Kestrel configuration with certificate
            if (m_certificateInfo != null)
            {
                logger?.LogInformation("Configuring HTTPS with certificate - Subject={Subject}, StoreName={StoreName}, StoreLocation={StoreLocation}, Thumbprint={Thumbprint}",
                    m_certificateInfo.Subject, m_certificateInfo.StoreName, m_certificateInfo.StoreLocation, m_certificateInfo.Thumbprint ?? "null");

                var httpsUri = new Uri($"https://{host}:{m_port}");
                configuration.SetHttpsUri(httpsUri);
                logger?.LogDebug("HTTPS URI set to: {Uri}", httpsUri);

                // Store name and location are passed as enum names, e.g. StoreName.My becomes
                // "My". allowInvalid is fixed to false, and the thumbprint is not part of this
                // call.
                configuration.ConfigureCertificate(
                    m_certificateInfo.Subject,
                    m_certificateInfo.StoreName.ToString(),
                    m_certificateInfo.StoreLocation.ToString(),
                    allowInvalid: false
                );
                logger?.LogDebug("Certificate configuration completed");
            }
            else
            {
                logger?.LogInformation("Configuring HTTP (no certificate provided)");
                var httpUri = new Uri($"http://{host}:{m_port}");
                configuration.SetHttpUri(httpUri);
                logger?.LogDebug("HTTP URI set to: {Uri}", httpUri);
            }

            // Only logs; the client itself is not changed.
            Action<HttpClient> httpClientConfigurator = client =>
            {
                logger?.LogDebug("HttpClient configurator invoked for client: {ClientType}", client?.GetType().Name ?? "null");
            };

            Action<IHttpClientBuilder> httpClientBuilderConfigurator = httpClientBuilder =>
            {
                logger?.LogDebug("Configuring HttpClientBuilder with proxy and certificate validation");
                logger?.LogDebug("Proxy configured: {ProxyConfigured}, UseProxy: {UseProxy}",
                    m_proxy != null, m_proxy != null);

                // The factory reads m_proxy and the validation callback each time it creates a
                // handler. UseProxy is true only when a proxy was set; otherwise the handler is
                // told to use no proxy at all.
                httpClientBuilder.ConfigurePrimaryHttpMessageHandler(() =>
                    new HttpClientHandler()
                    {
                        Proxy = m_proxy,
                        UseProxy = m_proxy != null,
                        ServerCertificateCustomValidationCallback = (message, cert, chain, err) =>
                        {
                            logger?.LogDebug("Server certificate validation - URL={Url}, Subject={Subject}, Issuer={Issuer}, Errors={Errors}",
                                message?.RequestUri?.ToString() ?? "null",
                                cert?.Subject ?? "null",
                                cert?.Issuer ?? "null",
                                err);
                            // Delegates to the callback settled earlier in Build, so the same
                            // custom or default rule also decides outgoing requests. The request
                            // message is passed as the sender.
                            return m_remoteCertificateValidationCallback(message, cert, chain, err);
                        }
                    });

                logger?.LogDebug("HttpClientBuilder configuration completed");
            };

            // Runs when the host registers its services. The resources handler is always
            // registered, and the telemetry client and OAuth2 provider only when they were set.
            Action<IServiceCollection> injectServices = services =>
            {
                logger?.LogDebug("Injecting services for RcppCameraHostService");

                if (m_hostBehaviour == null)
                {
                    logger?.LogDebug("No host behaviour provided, creating DefaultHostBehaviour");
                    m_hostBehaviour = new DefaultHostBehaviour();
                }
                else
                {
                    logger?.LogDebug("Using provided host behaviour: {BehaviourType}", m_hostBehaviour.GetType().Name);
                }

                logger?.LogDebug("Adding ResourcesHandler with ResourceView={ResourceViewType}, HostBehaviour={HostBehaviourType}",
                    m_resourceView?.GetType().Name ?? "null",
                    m_hostBehaviour?.GetType().Name ?? "null");

                // The handler is constructed once here and registered as a singleton instance.
                // m_resourceView is null if WithResourceView was never called.
                services.AddSingleton<IResourcesHandler>(
                    new ResourcesHandler(m_resourceView, m_hostBehaviour));

                if (m_telemetryClient != null)
                {
                    logger?.LogDebug("Adding telemetry client: {TelemetryClientType}", m_telemetryClient.GetType().Name);
                    services.AddSingleton<ITelemetryClient>(m_telemetryClient);
                }
                else
                {
                    logger?.LogDebug("No telemetry client provided");
                }

                if (m_auth2 != null)
                {
                    logger?.LogDebug("Adding OAuth2Provider with OAuth2 implementation: {OAuth2Type}", m_auth2.GetType().Name);
                    // The OAuth2Provider constructor calls CreateLogger on the provider, so a
                    // null logger provider is replaced with the no-op one.
                    services.AddSingleton<Ixdalin.Trs.WebApp.Host.Interfaces.IOAuth2Provider>(
                        new OAuth2Provider(m_auth2, m_logProvider ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerProvider.Instance));
                }
                else
                {
                    logger?.LogDebug("No OAuth2 provider configured");
                }

                logger?.LogDebug("Service injection completed");
            };

            logger?.LogInformation("Creating WebAppsHost instance with RcppCameraHostService");
            logger?.LogDebug("Host configuration summary - HostType=configurationManager, AutoUpdate={Enabled}, PreReleases={PreReleases}, Source={Source}",
                m_updateEnabled, m_updatePreReleases, m_updateSource?.ToString() ?? "null");

            // CertificateThumbprint is assigned by the object initializer after construction, and
            // is null when no certificate was configured.
            var host_instance = new WebAppsHost<RcppCameraHostService>(
                logging =>
                {
                    logger?.LogDebug("Configuring logging with minimum level: Debug");
                    // Debug is set unconditionally, so the level does not depend on whether a
                    // provider was supplied.
                    logging.SetMinimumLevel(LogLevel.Debug);
                    // The logger provider is added only when one was set.
                    if (m_logProvider != null)
                    {
                        logging.AddProvider(m_logProvider);
                    }
                },
                ho =>
                {
                    logger?.LogDebug("Configuring HostOptions");
                    ho.HostType = Ixdalin.Trs.WebApp.Host.Models.HostType.FromString("configurationManager");
                    ho.UseDefaultOAuth2Configuration = false;
                    ho.WebAppAutoUpdateDownloadPath = m_downloadPath;
                    ho.ContentRootPath = m_contentRoot;
                    // Carries the URI and certificate values written earlier in Build.
                    ho.KestrelConfig = configuration;
                    ho.RemoteCertificateValidationCallback = m_remoteCertificateValidationCallback;
                    ho.RequireApiKey = m_requireApiKey;
                    ho.ConfigureHttpClient = httpClientConfigurator;
                    ho.ConfigureHttpClientBuilder = httpClientBuilderConfigurator;
                    ho.WebAppAutoUpdateSource = m_updateSource;
                    ho.WebAppAutoUpdateAllowPrereleases = m_updatePreReleases;
                    ho.WebAppAutoUpdateEnabled = m_updateEnabled;

                    if (!string.IsNullOrEmpty(m_accessControlAllowOrigin))
                    {
                        logger?.LogDebug("Setting AccessControlAllowOrigin header: {Origin}", m_accessControlAllowOrigin);
                        ho.SecurityHeaders.AccessControlAllowOrigin = m_accessControlAllowOrigin;
                    }

                    if (!m_csp)
                    {
                        logger?.LogDebug("Content Security Policy disabled, setting to null");
                        ho.SecurityHeaders.ContentSecurityPolicy = null;
                    }

                    logger?.LogDebug("HostOptions configuration completed");
                },
                injectServices)
            { CertificateThumbprint = m_certificateInfo?.Thumbprint };

            logger?.LogInformation("WebAppsHost build completed successfully - CertificateThumbprint={Thumbprint}", m_certificateInfo?.Thumbprint ?? "null");

            return host_instance;
        }
    }

    /// <summary>
    /// Used when no host behaviour was supplied; it reports single selection.
    /// </summary>
    internal class DefaultHostBehaviour : IHostBehaviour
    {
        public SelectionMode SelectionMode => SelectionMode.Single;
    }

    /// <summary>
    /// Produces lowercase, hyphenated 36-character GUID strings for devices.
    /// </summary>
    public static class GuidTools
    {
        /// <summary>
        /// Group lengths of the 8-4-4-4-12 layout, summing to 32 hex digits.
        /// </summary>
        private static readonly int[] GUIDpositions = { 8, 4, 4, 4, 12 };

        /// <summary>
        /// A string failing IsDeviceGuidValid comes back unchanged. Otherwise the first 32
        /// characters are lowercased and cut into five groups, so
        /// "0123456789ABCDEF0123456789ABCDEF" becomes "01234567-89ab-cdef-0123-456789abcdef";
        /// characters beyond 32 are dropped.
        /// </summary>
        public static string FormatGUID(string guid)
        {
            if (!IsDeviceGuidValid(guid))
                return guid;

            string raw = guid.Substring(0, 32).ToLower();
            string[] groups = new string[GUIDpositions.Length];
            int pos = 0;
            for (int i = 0; i < GUIDpositions.Length; i++)
            {
                groups[i] = raw.Substring(pos, GUIDpositions[i]);
                pos += GUIDpositions[i];
            }

            return string.Join("-", groups);
        }
        /// <summary>
        /// Writes two lowercase hex digits per byte in array order, so { 0x0A, 0xFF } gives "0aff"
        /// and an empty array gives an empty string.
        /// </summary>
        public static string ToHexString(byte[] byteArray)
        {
            System.Text.StringBuilder hexBuilder = new System.Text.StringBuilder(byteArray.Length * 2);

            foreach (byte b in byteArray)
            {
                hexBuilder.AppendFormat("{0:x2}", b);
            }

            return hexBuilder.ToString();
        }

        /// <summary>
        /// Prefers the device id bytes: 16 or more bytes give at least 32 hex digits, and only the
        /// first 32 are formatted, so only the first 16 bytes count. A null or shorter array falls
        /// back to a GUID hashed from UuidHashBase, which is the same for the same string.
        /// </summary>
        public static string FormatGUID(IDevice device)
        {
            byte[] data = device.GetDeviceValue<byte[]>((ushort)DevicePath.DeviceIdAsByteArray, 0);

            if (data != null && data.Length >= 16)
            {
                return FormatGUID(ToHexString(data));
            }

            return GuidStringFromStringHash(device.UuidHashBase);
        }

        /// <summary>
        /// Returns the hashed Guid in its default lowercase hyphenated form; a null input throws at
        /// the ToString call.
        /// </summary>
        public static string GuidStringFromStringHash(string input)
        {
            return GuidFromStringHash(input.ToString()).ToString();
        }

        /// <summary>
        /// Deterministic: the first 16 of the 32 SHA-256 bytes of the UTF-8 input become the Guid.
        /// The Guid byte constructor reads its first three fields little-endian, so the string form
        /// does not show these bytes in their original order.
        /// </summary>
        public static Guid GuidFromStringHash(string input)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                var hash = sha.ComputeHash(inputBytes);
                var guidBytes = new byte[16];
                Array.Copy(hash, guidBytes, 16);
                return new Guid(guidBytes);
            }
        }

        public static string FormatGUID(IDevice device, int videoLine)
        {
            var deviceBaseGuid = FormatGUID(device);

            return GuidStringFromStringHash(string.Format(
                string.Format("{0}-{1}", deviceBaseGuid, videoLine)));
        }

        /// <summary>
        /// The length is checked on the input as given, dashes included, while the hex-digit test
        /// ignores dashes; any other character fails it.
        /// </summary>
        private static bool IsDeviceGuidValid(string guid)
        {
            return (!string.IsNullOrEmpty(guid) &&
                guid.Length >= 32 &&
                guid.Replace("-", string.Empty).All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')));
        }
    }
}
