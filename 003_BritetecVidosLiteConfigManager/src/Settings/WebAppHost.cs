/*
 * Holds the configuration of the embedded web apps host and starts or restarts the host from that
 * configuration. The constructor registers every setting with a change callback that stores the
 * new value in its property and restarts the host on a pool task; it then loads the stored values
 * and finally lets any given command-line options override them. RestartWebServer disposes the
 * current host and calls StartWebserver under a one-slot semaphore. StartWebserver builds a host
 * from the current property values and publishes it in WebServer only after it has started. The
 * XPaths constants name the settings entries used for both registration and loading.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Garnerex.DormeTra.ConfigManager.WebAppsHost;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Security.Cryptography.X509Certificates;
using ResourceView = Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop.ResourceView;


#nullable enable

namespace Britetec.VidosLite.ConfigManager.Settings;

public class WebAppHost
{
    #region Constants

    /// <summary>
    /// Default for AutoUpdatesServerUrl, used both as the property initializer and as the default
    /// registered for its setting.
    /// </summary>
    public const string CustomAIDefaultUpdateUrl = "https://config.custom-ai.updates.example/releases/v1";
    private const bool preReleasesDefaultValue = false;

    #endregion

    #region Command Line Options

    /// <summary>
    /// Every option is nullable or a string, so an option left off the command line can be told
    /// apart from one set to false or 0; ApplyCommandLineOverrides applies only the options that
    /// were given.
    /// </summary>
    public class CommandLineOptions
    {
        [CommandLine.Option("webview2-remote-debugging-port", Required = false, HelpText = "WebView debug port.")]
        public int? WebViewDebugPort { get; set; }

        [CommandLine.Option("webapps-host-server-port", Required = false, HelpText = "Web server port.")]
        public int? WebServerPort { get; set; }

        [CommandLine.Option("webapps-host-server-root", Required = false, HelpText = "Server root directory.")]
        public string? ServerRoot { get; set; }

        [CommandLine.Option("webapps-host-api-key-check", Required = false, HelpText = "Enable API key check.")]
        public bool? ApiKeyCheck { get; set; }

        [CommandLine.Option("webapps-host-auto-updates", Required = false, HelpText = "Enable automatic updates.")]
        public bool? AutoUpdates { get; set; }

        [CommandLine.Option("webapps-host-auto-updates-pre-releases", Required = false, HelpText = "Enable pre-release updates.")]
        public bool? AutoUpdatesPreReleases { get; set; }

        [CommandLine.Option("webapps-host-auto-updates-server-url", Required = false, HelpText = "Auto-update server URL.")]
        public string? AutoUpdatesServerUrl { get; set; }

        [CommandLine.Option("webapps-host-csp", Required = false, HelpText = "Enable Content Security Policy.")]
        public bool? CSP { get; set; }

        [CommandLine.Option("webapps-host-tls", Required = false, HelpText = "Enable TLS.")]
        public bool? TLS { get; set; }

        [CommandLine.Option("webapps-host-allow-for-all-cameras", Required = false, HelpText = "Allow web apps for all cameras.")]
        public bool? AllowForAllCameras { get; set; }

        [CommandLine.Option("webapps-host-access-control-allow-origin", Required = false, HelpText = "Access-Control-Allow-Origin header value.")]
        public string? AccessControlAllowOrigin { get; set; }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Assigned only after a successful start; RestartWebServer disposes it when it implements
    /// IDisposable.
    /// </summary>
    internal IWebAppsHost? WebServer { get; set; }

    /// <summary>
    /// LoadSettings replaces this initializer in the constructor. A port of 0 disables the server,
    /// and a negative value starts it without a fixed port.
    /// </summary>
    public int WebServerPort { get; private set; } = -1;

    public int WebViewDebugPort { get; private set; }

    public string ServerRoot { get; private set; } = "";

    public bool ApiKeyCheck { get; private set; } = true;

    public bool AutoUpdates { get; private set; } = true;

    public bool AutoUpdatesPreReleases { get; private set; }

    public string AutoUpdatesServerUrl { get; private set; } = CustomAIDefaultUpdateUrl;

    public bool CSP { get; private set; } = true;

    public bool TLS { get; private set; } = true;

    public string AccessControlAllowOrigin { get; private set; } = "";

    public bool AllowForAllCameras { get; private set; }

    #endregion

    #region Constructor

    internal WebAppHost(CommandLineOptions? options)
    {
        // The port setting is registered with the default 0, the value StartWebserver treats as
        // disabled, and not with the property's initial -1.
        Settings.Add(XPaths.Server, 0, async (p, v) =>
        {
            WebServerPort = Convert.ToInt32(v);
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        // The remaining settings are registered with their property initializers as defaults,
        // because these calls run before LoadSettings replaces those values.
        Settings.Add(XPaths.WebViewDebugPort, WebViewDebugPort, async (p, v) =>
        {
            WebViewDebugPort = Convert.ToInt32(v);
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.ServerRoot, ServerRoot, async (p, v) =>
        {
            ServerRoot = v.ToString();
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.ApiKeyCheck, ApiKeyCheck, async (p, v) =>
        {
            ApiKeyCheck = Convert.ToBoolean(v);
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.AutoUpdates, AutoUpdates, async (p, v) =>
        {
            AutoUpdates = Convert.ToBoolean(v);
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.AutoUpdatesPreReleases, AutoUpdatesPreReleases, async (p, v) =>
        {
            AutoUpdatesPreReleases = Convert.ToBoolean(v);

            // Switching the pre-release option empties the directory that the builder receives
            // through WithDownloadPath, so it is empty when the restarted host starts. A failure
            // here is only logged, and the restart still runs.
            if (Directory.Exists(Config.GetWebAppsPath()))
            {
                try
                {
                    Directory.Delete(Config.GetWebAppsPath(), true);
                    Directory.CreateDirectory(Config.GetWebAppsPath());
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingCategory.WebServer, "Error deleting directory: " + ex.Message);
                }
            }

            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.AutoUpdatesServerUrl, AutoUpdatesServerUrl, async (p, v) =>
        {
            AutoUpdatesServerUrl = v.ToString();
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.CSP, CSP, async (p, v) =>
        {
            CSP = Convert.ToBoolean(v);
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.TLS, TLS, async (p, v) =>
        {
            TLS = Convert.ToBoolean(v);
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.AccessControlAllowOrigin, AccessControlAllowOrigin, async (p, v) =>
        {
            AccessControlAllowOrigin = v.ToString();
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        Settings.Add(XPaths.AllowForAllCameras, AllowForAllCameras, async (p, v) =>
        {
            AllowForAllCameras = Convert.ToBoolean(v);
            await Task.Run(RestartWebServer).ConfigureAwait(false);
        });

        // Load from settings first
        LoadSettings();

        // Command line options override settings
        if (options != null)
        {
            ApplyCommandLineOverrides(options);
        }
    }

    private void LoadSettings()
    {
        // Overwrites each property initializer with the stored value, so a stored port of 0 leaves
        // the server disabled.
        WebServerPort = Settings.GetInt(XPaths.Server);
        WebViewDebugPort = Settings.GetInt(XPaths.WebViewDebugPort);
        ServerRoot = Settings.GetString(XPaths.ServerRoot, false, true);
        ApiKeyCheck = Settings.GetBool(XPaths.ApiKeyCheck);
        AutoUpdates = Settings.GetBool(XPaths.AutoUpdates);
        AutoUpdatesPreReleases = Settings.GetBool(XPaths.AutoUpdatesPreReleases);
        CSP = Settings.GetBool(XPaths.CSP);
        TLS = Settings.GetBool(XPaths.TLS);
        AllowForAllCameras = Settings.GetBool(XPaths.AllowForAllCameras);

        AccessControlAllowOrigin = Settings.GetString(XPaths.AccessControlAllowOrigin, false, true);
        AutoUpdatesServerUrl = Settings.GetString(XPaths.AutoUpdatesServerUrl, false, true);
    }

    /// <summary>
    /// Nullable options replace a stored value only when they were given, and string options only
    /// when they are non-empty, so an empty argument cannot clear a stored ServerRoot, update URL
    /// or origin. The overrides change only the properties, and a later change of the same setting
    /// replaces the override through its callback.
    /// </summary>
    private void ApplyCommandLineOverrides(CommandLineOptions options)
    {
        if (options.WebServerPort.HasValue)
            WebServerPort = options.WebServerPort.Value;

        if (options.WebViewDebugPort.HasValue)
            WebViewDebugPort = options.WebViewDebugPort.Value;

        if (!string.IsNullOrEmpty(options.ServerRoot))
            ServerRoot = options.ServerRoot;

        if (options.ApiKeyCheck.HasValue)
            ApiKeyCheck = options.ApiKeyCheck.Value;

        if (options.AutoUpdates.HasValue)
            AutoUpdates = options.AutoUpdates.Value;

        if (options.AutoUpdatesPreReleases.HasValue)
            AutoUpdatesPreReleases = options.AutoUpdatesPreReleases.Value;

        if (!string.IsNullOrEmpty(options.AutoUpdatesServerUrl))
            AutoUpdatesServerUrl = options.AutoUpdatesServerUrl;

        if (options.CSP.HasValue)
            CSP = options.CSP.Value;

        if (options.TLS.HasValue)
            TLS = options.TLS.Value;

        if (options.AllowForAllCameras.HasValue)
            AllowForAllCameras = options.AllowForAllCameras.Value;

        if (!string.IsNullOrEmpty(options.AccessControlAllowOrigin))
            AccessControlAllowOrigin = options.AccessControlAllowOrigin;
    }

    #endregion

    #region XPaths

    /// <summary>
    /// Each path serves both Settings.Add in the constructor and the matching read in LoadSettings,
    /// so both calls must name the same entry.
    /// </summary>
    public class XPaths
    {
        public const string Server = "/config/ConfigManager/Advanced/webapphost/webserver";
        public const string WebViewDebugPort = "/config/ConfigManager/Advanced/webapphost/webviewdebugport";
        public const string ServerRoot = "/config/ConfigManager/Advanced/webapphost/webroot";
        public const string ApiKeyCheck = "/config/ConfigManager/Advanced/webapphost/apikey";
        public const string AutoUpdates = "/config/ConfigManager/Advanced/webapphost/update/enabled";
        public const string AutoUpdatesPreReleases = "/config/ConfigManager/Advanced/webapphost/update/prereleases";
        public const string AutoUpdatesServerUrl = "/config/ConfigManager/Advanced/webapphost/update/server";
        public const string CSP = "/config/ConfigManager/Advanced/webapphost/csp";
        public const string TLS = "/config/ConfigManager/Advanced/webapphost/tls";
        public const string AccessControlAllowOrigin = "/config/ConfigManager/Advanced/webapphost/AccessControlAllowOrigin";
        public const string AllowForAllCameras = "/config/ConfigManager/Advanced/webapphost/allowforallcameras";
    }

    #endregion

    #region Methods

    /// <summary>
    /// The current instance is disposed before the new one is started; WebServer is set again only
    /// when the new start succeeds.
    /// </summary>
    private async Task RestartWebServer()
    {
        // One page save changes several values, each restarting the host on its own task; one
        // restart at a time, so no started host is left running without being disposed.
        await m_restart.WaitAsync().ConfigureAwait(false);
        try
        {
            // A host that does not implement IDisposable is not disposed, and WebServer keeps its
            // old reference until StartWebserver assigns a new one.
            if (WebServer is IDisposable disposable)
            {
                disposable.Dispose();
            }

            // GlobalState.Instance and TelemetryLogger.Instance are read again at each restart,
            // and no cancellation token is passed.
            await StartWebserver(GlobalState.Instance.MainViewResource, TelemetryLogger.Instance);
        }
        finally
        {
            // The semaphore is released in finally, so an exception from Dispose or from the start
            // does not block every later restart.
            m_restart.Release();
        }
    }

    /// <summary>
    /// An initial and maximum count of 1 makes this a lock that can be awaited, which a lock
    /// statement could not be, because C# does not allow await inside lock.
    /// </summary>
    private readonly SemaphoreSlim m_restart = new SemaphoreSlim(1, 1);

    public async Task StartWebserver(IMainViewResource mainResourceView, ITelemetryClient telemetryClient, CancellationToken ct = default)
    {
        // Returning here leaves WebServer unchanged.
        if ((WebServerPort == 0) || (mainResourceView == null))
        {
            CmLog.LogWebServer("Iqsight.Settings", Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Warning,
                "Web server is disabled or mainResourceView is null.");
            return;
        }

        IWebAppsHostRunnable? webServer = null;

        try
        {
            System.Net.Security.RemoteCertificateValidationCallback callback = new(Utility.CMSecurity.RemoteCertificateValidationCallback);
            
            // Static files come from wwwroot under the bin directory unless ServerRoot is set and
            // names an existing directory; if that directory is missing, the code falls back
            // without logging.
            string contentRootPath = Path.Combine(Config.GetBinDirectory(), "wwwroot");
            if (!string.IsNullOrEmpty(ServerRoot) &&  Directory.Exists(ServerRoot))
            {
                contentRootPath = ServerRoot;
            }

            // Every builder input is read from the properties at this moment, so a restart picks
            // up all values changed since the last start. new Uri throws when AutoUpdatesServerUrl
            // is not an absolute URI, and that ends in the catch below without a host.
            Builder builder = new Builder()
               .WithContentRootPath(contentRootPath)
               .WithDownloadPath(Config.GetWebAppsPath())
               .WithLoggerProvider(new CmLogProviderWebServer())
               .WithRemoteCertificateValidationCallback(callback)
               .WithProxy(Net.ProxyConfig.Instance.Proxy)
               .WithResourceView(new ResourceView([
                   mainResourceView.GetIResourceView(Resources.CM_Resource.Devices),
                   mainResourceView.GetIResourceView(Resources.CM_Resource.SystemDevices)
               ]), new HostBehaviour(mainResourceView))
               .WithTelemetryClient(telemetryClient)
               .WithOAuth2(new Net.BtUserHubForwarder())
               .WithRequireApiKey(ApiKeyCheck)
               .WithAutoUpdateEnabled(AutoUpdates)
               .WithPreReleases(AutoUpdatesPreReleases)
               .WithAppsUpdateSource(new Uri(AutoUpdatesServerUrl))
               .WithAccessControlAllowOrigin(AccessControlAllowOrigin)
               .WithCSP(CSP);

            // Only a positive port is passed on. For example, 8443 fixes the port, while -1 leaves
            // the port choice to the builder.
            if (WebServerPort > 0)
            {
                builder = builder.WithPortNumber(WebServerPort);
            }

            if (TLS)
            {
                // With TLS enabled, the certificate is taken by thumbprint from the current user's
                // personal store, using the returned password.
                var (thumbprint, password) = await WebServerCertificate.CertificateDetails();
                builder = builder.WithCertificate(
                    thumbprint,
                    StoreName.My,
                    StoreLocation.CurrentUser,
                    password);
            }

            // The host stays in a local variable until Start and both logging loops complete, so
            // any exception before that point leaves WebServer without the new host.
            webServer = builder.Build();
            await webServer.Start(ct);

            foreach (var url in webServer.Uris)
            {
                CmLog.LogWebServer("Iqsight.Settings", Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Information,
                    $"Web server listening on: {url}");
            }

            foreach (var app in webServer.WebApps.Keys)
            {
                CmLog.LogWebServer("Iqsight.Settings", Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Information,
                    "Web app loaded: Name=" + app);
            }
        }
        catch (Exception ex)
        {
            // Failures are logged with the exception message only and are not rethrown, so
            // RestartWebServer and the settings callbacks complete normally.
            CmLog.LogWebServer("Iqsight.Settings", Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error,
                "Error starting web server: " + ex.Message);
            return;
        }

        // Reached only after a successful start and logging.
        WebServer = webServer;
    }

    #endregion
}
