/*
 * Builds an audit logger that sends log records over OTLP HTTP/protobuf to a fixed endpoint,
 * tagged with the product name, version and environment attributes. GetAuditLogger gives the
 * exporter an HttpClient factory whose handler uses the shared proxy, TLS 1.2 and
 * CertificateCustomValidationCallback, which hands off to the generic validator. That validator
 * accepts a server only when the chain's sole problem is an untrusted root whose top certificate
 * thumbprint is in CMSecurity.TrustedCACerts, and it records the outcome in EndpointConnected.
 * GetAuditLogger also starts a one-off request to the same endpoint and stores the pending
 * response in WaitingForResponse, so the validator runs for that probe too.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Logs;
using OpenTelemetry.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Net.Security;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    public class OpenTelemetry
    {
        private const string EndpointTelemetry = "https://telemetry.example/telemetry/http/v1/logs";

        /// <summary>
        /// Resource attributes attached to every exported record; the OS version and UI culture are
        /// read once, when the type is initialised.
        /// </summary>
        internal static Dictionary<string, object> Args = new Dictionary<string, object>{
                 { "environment.name", "production"},
                 { "environment.os", Environment.OSVersion.ToString()},
                 { "environment.lang", CultureInfo.InstalledUICulture.Name}
            };
        /// <summary>
        /// Written only by the certificate validator: true after a matching trusted root, false
        /// after any rejection, and false until a validation has run.
        /// </summary>
        internal static bool EndpointConnected { get; private set; } = false;
        /// <summary>
        /// Pending response of the endpoint probe started in GetAuditLogger; null before the first
        /// call and replaced on each later call.
        /// </summary>
        internal static Task<WebResponse> WaitingForResponse = null;
        public static bool CertificateCustomValidationCallbackGeneric(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Chain elements run from the server certificate up to the top of the built chain, so
            // the last element is the root candidate whose thumbprint is matched below.
            X509ChainElement last = chain.ChainElements.Cast<X509ChainElement>().Last();
            CmLog.Log(LoggingType.Debug, "[OpenTelemetry] CertificateCustomValidationCallback SslPolicyErrors " + sslPolicyErrors.ToString() + " last certificate status " + chain.ChainStatus.Last().Status.ToString() + " thumprint " + last.Certificate.Thumbprint);
            // Only chain errors where every chain status entry is an untrusted root can still lead
            // to acceptance. Any other outcome is rejected, including a valid chain reported without
            // errors. ChainStatus must be non-empty here, or Last() throws.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors
                && chain.ChainStatus.All(s => s.Status == X509ChainStatusFlags.UntrustedRoot))
            {
                // Thumbprints are compared with ordinal, case-sensitive string equality, so both
                // sides must use the same hex casing; an empty TrustedCACerts list trusts nothing.
                bool trusted = CMSecurity.TrustedCACerts.Any(delegate (X509Certificate2 c) {
                    return c.Thumbprint.Equals(last.Certificate.Thumbprint);
                });
                CmLog.Log(LoggingType.Debug, string.Format("[OpenTelemetry] CertificateCustomValidationCallback Trusted: {0}", trusted));
                EndpointConnected = trusted;
                return trusted;
            }

                CmLog.Log(LoggingType.Debug, "[OpenTelemetry] CertificateCustomValidationCallback rejected");
            EndpointConnected = false;
            return false;
        }

        // OpenTelemetry.Exporter.OpenTelemetryProtocol Nuget package
        public static bool CertificateCustomValidationCallback(HttpRequestMessage r, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Adapts the HttpClientHandler callback signature to the generic validator, passing
            // the request message as the sender.
            return CertificateCustomValidationCallbackGeneric(r, certificate, chain, sslPolicyErrors);
        }
        private static string GetAttribute<T>(Func<T, string> value) where T : Attribute
        {
            // Reads the attribute from the assembly running this code; if the attribute is absent,
            // the cast yields null and the selector then dereferences null.
            T attribute = (T)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(T));
            return value.Invoke(attribute);
        }
        internal static string SoftName()
        {
            return GetAttribute<AssemblyProductAttribute>(a => a.Product);
        }
        public static ILogger GetAuditLogger()
        {
            // The service name comes from the assembly product attribute and the version from
            // VersionInfo; the environment attributes in Args are added after the service
            // attributes.
            var resourceBuilder = ResourceBuilder
                .CreateDefault()
                .AddService(
                    SoftName(),
                    serviceVersion: VersionInfo.ShortVersion,
                    serviceInstanceId: null
                    )
                .AddAttributes(Args);


            ILoggerFactory factory = LoggerFactory.Create(builder =>
            builder.AddOpenTelemetry(opt =>
            {
                // Use the given resource builder to capture information about the open telemetry clients
                opt.SetResourceBuilder(resourceBuilder);

                // Do not use the formatted message
                opt.IncludeFormattedMessage = false;

                // Do not serialize the state values to attributes
                opt.ParseStateValues = false;

                // Include scoped information
                opt.IncludeScopes = true;

                // Batch export queues records and flushes them on a schedule, so with
                // ScheduledDelayMilliseconds at 5000 a record logged now normally leaves within
                // about five seconds, or sooner if a batch fills up.
                ExportProcessorType processorType = ExportProcessorType.Batch;

                opt.AddOtlpExporter((exporterOptions, processorOptions) =>
                {
                    // The exporter calls this factory to get its HttpClient; the handler sends no
                    // credentials, routes through the shared proxy, allows only TLS 1.2 and checks
                    // the server with the thumbprint validator above.
                    exporterOptions.HttpClientFactory = () =>
                    {
                        HttpClientHandler httpClientHandler = new HttpClientHandler
                        {
                            Credentials =null,
                            ClientCertificateOptions = ClientCertificateOption.Automatic,                            
                            PreAuthenticate = false,
                            // Use proxy through internal services
                            Proxy = ProxyConfig.Instance.Proxy,
                            SslProtocols = SslProtocols.Tls12,
                        };
                        httpClientHandler.ServerCertificateCustomValidationCallback +=
                        CertificateCustomValidationCallback;

                        return new HttpClient(httpClientHandler);

                    };                    

                    // With HTTP/protobuf, an explicitly set endpoint is used exactly as given, so
                    // the full /v1/logs path has to be part of the URI.
                    exporterOptions.Protocol = global::OpenTelemetry.Exporter.OtlpExportProtocol.HttpProtobuf;

                    exporterOptions.Endpoint = new Uri(EndpointTelemetry);

                    processorOptions.ExportProcessorType = processorType;
                    if (processorType == ExportProcessorType.Batch)
                    {
                        processorOptions.BatchExportProcessorOptions = new BatchExportLogRecordProcessorOptions
                        {
                            ScheduledDelayMilliseconds = 5000
                        };

                    }
                });
            }));
            // Probe request to the same endpoint with the same proxy and validator, so its TLS
            // handshake updates EndpointConnected separately from the exporter; it is started but
            // not awaited here.
            var requestPingEndpoint = (HttpWebRequest)WebRequest.Create(EndpointTelemetry);
            requestPingEndpoint.ServerCertificateValidationCallback += CertificateCustomValidationCallbackGeneric;
            requestPingEndpoint.Proxy = ProxyConfig.Instance.Proxy;
            WaitingForResponse = requestPingEndpoint.GetResponseAsync();
            // Records are filed under the ConfigManagerMainWindow category; the factory is not
            // stored anywhere, so the returned logger is the only reference kept.
            return factory.CreateLogger<ConfigManagerMainWindow>();
        }
    }
}
