using Ixdalin.Trs.WebApp.Host;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Garnerex.DormeTra.ConfigManager.WebAppsHost
{
    /// <summary>
    /// One web server with T as its camera service. The services are set up when it is created,
    /// the server starts on Start and stops on Dispose.
    /// </summary>
    public class WebAppsHost<T> : IWebAppsHostRunnable, IDisposable where T : class, ICameraHostService
    {
        private readonly ServiceProvider m_services;
        private IWebServer m_webServer;

        public WebAppsHost(Action<ILoggingBuilder> configureLogging, Action<HostOptions> configureOptions, Action<IServiceCollection> injectServices)
        {
            var services = new ServiceCollection();
            services.AddLogging(configureLogging);
            injectServices?.Invoke(services);
            // configureOptions sets the host type, so none is given here.
            services.AddWebAppHost<T>(null, options =>
            {
                options.ConfigureLogging = configureLogging;
                configureOptions?.Invoke(options);
            });
            m_services = services.BuildServiceProvider();
        }

        /// <summary>
        /// Thumbprint of the TLS certificate chosen by the caller, if any.
        /// </summary>
        public string CertificateThumbprint { get; set; }

        public WebServerStatus Status { get; private set; } = WebServerStatus.Stopped;

        public IReadOnlyCollection<Uri> Uris => m_webServer?.Uris ?? new Uri[0];

        public IReadOnlyDictionary<string, SecureString> WebApps => m_webServer?.WebApps ?? new Dictionary<string, SecureString>();

        public async Task Start(CancellationToken cancellationToken)
        {
            Status = WebServerStatus.Starting;
            try
            {
                m_webServer = m_services.GetRequiredService<IWebServer>();
                await m_webServer.InitializeAsync(cancellationToken).ConfigureAwait(false);
                Status = WebServerStatus.Running;
            }
            catch
            {
                Status = WebServerStatus.Error;
                throw;
            }
        }

        public void Dispose()
        {
            // Disposing the container disposes the web server, which stops it.
            m_services.Dispose();
            Status = WebServerStatus.Stopped;
        }
    }
}
