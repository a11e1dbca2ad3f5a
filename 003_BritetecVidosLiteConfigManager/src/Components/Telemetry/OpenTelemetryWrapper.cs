/*
 * Sets up OpenTelemetry export over OTLP HTTP/protobuf. GetAuditLogger builds a logger and an
 * ActivitySource that share one resource carrying the service name, the version and Args. Every
 * exporter HttpClient goes through the configured proxy, and server certificates are checked by
 * CertificateCustomValidationCallbackGeneric, which writes its verdict to EndpointConnected.
 * GetAuditLogger also starts a probe request to the logs endpoint through the same check and keeps
 * the pending task in WaitingForResponse.
 */
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Logs;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Forms.Application;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    public class OpenTelemetryWrapper
    {
        internal const string EndpointTelemetryLogs = @"https://otlp-collector.example/telemetry/http/v1/logs";
        internal const string EnporintTelemetryTraces = @"https://otlp-collector.example/telemetry/http/v1/traces";
        internal const string EnporintTelemetryMetrics = @"https://otlp-collector.example/telemetry/http/v1/metrics";

        /// <summary>
        /// OS version and installed UI culture are captured once, when the type initialises.
        /// </summary>
        internal static Dictionary<string, object> Args = new Dictionary<string, object>() {
            { "environment.name","production"},
            { "environment.os",System.Environment.OSVersion.ToString()},
            { "environment.lang",System.Globalization.CultureInfo.InstalledUICulture.Name }
        };

        /// <summary>
        /// Written only by the certificate callback, so it stays false until a handshake has been
        /// checked and then reflects the most recent check.
        /// </summary>
        internal static bool EndpointConnected { get; private set; } = false;

        /// <summary>
        /// Accepts only when no SSL error other than chain errors is present, every chain status is
        /// UntrustedRoot, and the last chain element's thumbprint equals one in
        /// CMSecurity.TrustedCACerts. For example, chain errors plus RemoteCertificateNameMismatch
        /// still leave the name mismatch after masking, so the certificate is rejected.
        /// </summary>
        public static bool CertificateCustomValidationCallbackGeneric(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var lastElement = chain.ChainElements.Cast<X509ChainElement>()
                            .Last();

            CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Debug, $@"[{nameof(OpenTelemetryWrapper)}] {nameof(CertificateCustomValidationCallback)} "+
                $"SslPolicyErrors {sslPolicyErrors} last certificate status {chain.ChainStatus.Last().Status} " +
                $"thumprint {lastElement.Certificate.Thumbprint}");

            //https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.x509certificatetrustlist.contains?view=netframework-4.7.2
            //abort if is an Authority certificate that not installed as trusted root CAs
            if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None
                && chain.ChainStatus.All(s => s.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
            {
                // Validate by the trusted root CA certifcates in application
                bool isValid = CMSecurity.TrustedCACerts.Any(c => c.Thumbprint.Equals(lastElement.Certificate.Thumbprint));
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Debug, $"[{nameof(OpenTelemetryWrapper)}] {nameof(CertificateCustomValidationCallback)} Trusted: {isValid}");
                EndpointConnected = isValid;
                return isValid;
            }

            // Any other combination clears EndpointConnected, even if an earlier handshake had set
            // it.
            CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Debug, $"[{nameof(OpenTelemetryWrapper)}] {nameof(CertificateCustomValidationCallback)} rejected");
            EndpointConnected = false;
            return false;
        }

        /// <summary>
        /// Adapts the HttpClientHandler signature, passing the request message on as sender.
        /// </summary>
        public static bool CertificateCustomValidationCallback(HttpRequestMessage r, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return CertificateCustomValidationCallbackGeneric(r, certificate, chain, sslPolicyErrors);
        }

        /// <summary>
        /// Reads an assembly-level attribute from the executing assembly; when that attribute is
        /// absent, the selector receives null.
        /// </summary>
        private static string GetAttribute<T>(Func<T, string> value) where T : Attribute
        {
            T attribute = (T)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(T));
            return value(attribute);
        }

        /// <summary>
        /// Returns the software name
        /// </summary>
        internal static string SoftName()
        {
            return GetAttribute((AssemblyProductAttribute a) => a.Product);
        }

        /// <summary>
        /// Stays null until GetAuditLogger runs; that method does not await it.
        /// </summary>
        internal static Task<WebResponse> WaitingForResponse = null;

        public static (ILogger logger, ActivitySource activitySource) GetAuditLogger()
        {
            ResourceBuilder resourceBuilder = ResourceBuilder.CreateDefault()
                .AddService(SoftName(), serviceVersion: VersionInfo.ShortVersion) //note: when you use this you cannot set version in ActivitySource instance creation below
                .AddAttributes(Args);
            // The tracer provider subscribes by this source's name, so it exports spans started
            // from this ActivitySource.
            ActivitySource activitySource = new ActivitySource(SoftName(), VersionInfo.ShortVersion);
            var loggerFactory = LoggerFactory.Create(builder =>
                builder.AddOpenTelemetry(options =>
                {
                    options.SetResourceBuilder(resourceBuilder)
                           .IncludeFormattedMessage = false;
                    options.ParseStateValues = false;
                    options.IncludeScopes = true;

                    var processorType = ExportProcessorType.Batch;

                    options.AddOtlpExporter((exporterOptions, processorOptions) =>
                    {
                        // Endpoint by specifying it directly.
                        // The endpoint MUST be a valid absolute URI and start with a hard scheme (http or https)
                        exporterOptions.HttpClientFactory = () =>
                        {
                            // Each client gets a fresh handler with no credentials or
                            // pre-authentication. The proxy is read when the client is created,
                            // TLS 1.0 to 1.2 are allowed, and certificates go through the custom
                            // callback.
                            HttpClientHandler httpHandler = new HttpClientHandler();
                            httpHandler.Credentials = null;
                            httpHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
                            httpHandler.PreAuthenticate = false;
                            httpHandler.Proxy = ProxyConfig.Instance.Proxy;
                            httpHandler.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
                            httpHandler.ServerCertificateCustomValidationCallback += CertificateCustomValidationCallback ;
                            return new HttpClient(httpHandler);
                        };
                        exporterOptions.Protocol = OtlpExportProtocol.HttpProtobuf; //"Grpc", "HttpProtobuf", "HttpJson"
                        exporterOptions.Endpoint = new Uri(OpenTelemetryWrapper.EndpointTelemetryLogs);
                        processorOptions.ExportProcessorType = processorType;
                        if (processorType == ExportProcessorType.Batch)
                        {
                            // Log records are queued and exported in batches on a 5000 ms
                            // schedule, not one request per record.
                            processorOptions.BatchExportProcessorOptions = new global::OpenTelemetry.Logs.BatchExportLogRecordProcessorOptions { ScheduledDelayMilliseconds = 5000 };
                        }
                    });


                }));
            global::OpenTelemetry.Trace.TracerProvider telemetry_trace_provider = global::OpenTelemetry.Sdk.CreateTracerProviderBuilder()
                   .SetResourceBuilder(resourceBuilder)
                   .AddSource(activitySource.Name)
                   .AddOtlpExporter(exporterOptions =>
                   {
                       exporterOptions.HttpClientFactory = () =>
                       {
                           HttpClientHandler httpHandler = new HttpClientHandler()
                           {
                               Credentials = null,
                               ClientCertificateOptions = ClientCertificateOption.Automatic,
                               PreAuthenticate = false,
                               Proxy = ProxyConfig.Instance.Proxy,
                               SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12,
                           };
                           httpHandler.ServerCertificateCustomValidationCallback += CertificateCustomValidationCallback;
                           return new HttpClient(httpHandler);
                       };
                       exporterOptions.Protocol = OtlpExportProtocol.HttpProtobuf; //"Grpc", "HttpProtobuf", "HttpJson"
                       // Replacing /logs turns the logs URL into the same value as
                       // EnporintTelemetryTraces.
                       exporterOptions.Endpoint = new Uri(OpenTelemetryWrapper.EndpointTelemetryLogs.Replace("/logs", "/traces"));
                   })
                   .Build();

            {
                //first call
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndpointTelemetryLogs);
                // This handshake runs the generic callback and so sets EndpointConnected, using
                // the same proxy as the exporters.
                request.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(CertificateCustomValidationCallbackGeneric);
                request.Proxy = ProxyConfig.Instance.Proxy;
                // Started but not awaited, so GetAuditLogger returns without waiting on the
                // network.
                WaitingForResponse = request.GetResponseAsync();
            }
            
            // Records from this logger use the main window type's full name as their category.
            var loggerTemp = loggerFactory.CreateLogger<ConfigManagerMainWindow>();
            return (loggerTemp, activitySource);
        }
    }
}
