/*
 * Discovers the web apps shipped under the content root's apps folder. For each one it picks
 * either a newer auto-updated copy from the download folder or the embedded copy, then copies the
 * chosen folder into the web root's apps folder. Each app needs a parseable manifest.json, and
 * each copy that is used must pass the signature check, which every folder passes when no security
 * catalog service is injected. The result maps an app id to a WebAppInfo holding the manifest and
 * a startup value whose query string comes from the manifest's entry for the configured host type.
 * A manifest.json placed directly in the content root adds one more app, served from the web root
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Authentication;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Org.BouncyCastle.Security;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal class WebAppManager : IWebAppManager
{
    private ILogger<WebAppManager> logger;
    private IOptions<HostOptions> options;
    private IWebAppUpdater webAppUpdater;
    private ISecurityCatalogService securityCatalogService;
    private IApiKeyProvider apiKeyProvider;

    /// <summary>
    /// This folder name is used both for the embedded source apps and for their copies in the web
    /// root.
    /// </summary>
    public const string AppsFolder = "apps";

    public WebAppManager(ILogger<WebAppManager> logger, IOptions<HostOptions> options, IWebAppUpdater webAppUpdater, ISecurityCatalogService securityCatalogService = null, IApiKeyProvider apiKeyProvider = null)
    {
        this.logger = logger;
        this.options = options;
        this.webAppUpdater = webAppUpdater;
        this.securityCatalogService = securityCatalogService;
        this.apiKeyProvider = apiKeyProvider;
    }

    internal string EmbeddedAppsFolder => Path.Combine(options.Value.ContentRootPath, AppsFolder);

    internal string DownloadedAppsFolder => options.Value.WebAppAutoUpdateDownloadPath;

    public async Task<Dictionary<string, IWebAppInfo>> InitializeWebAppsAsync(string webRoot, CancellationToken cancellationToken)
    {
        var appsFolder = Path.Combine(webRoot, AppsFolder);
        var apps = new Dictionary<string, IWebAppInfo>();

        // The root app is handled first. Its id is the manifest's WebAppId or "default", and its
        // startup value is the query string alone, with no apps/ path.
        if (File.Exists(Path.Combine(options.Value.ContentRootPath, "manifest.json")))
        {
            var manifest = GetAppManifest(options.Value.ContentRootPath, string.Empty);
            if (manifest == null)
            {
                // A present but unparsable root manifest discards every app, not just
                // the root one.
                return new Dictionary<string, IWebAppInfo>();
            }

            // The whole content root is copied into the web root before the root app is added.
            DirectoryHelper.CopyDirectory(options.Value.ContentRootPath, webRoot);
            var parameters = QueryParameters(manifest);

            var appId = "default";
            if (!string.IsNullOrEmpty(manifest.WebAppId))
            {
                appId = manifest.WebAppId;
            }

            apps.Add(appId, new WebAppInfo(manifest, parameters.ToSecureString()));
        }

        // An app with neither a trusted download nor a trusted embedded copy is skipped. A folder
        // whose name matches the root app's id makes Add throw, because that key already exists.
        foreach (var app in AppNames())
        {
            logger.LogDebug("Found web app: {App}", app);
            var (sourcePath, manifest) = await InitWebAppAsync(app, cancellationToken).ConfigureAwait(false);
            if (sourcePath != null && manifest != null)
            {
                DirectoryHelper.CopyDirectory(sourcePath, Path.Combine(appsFolder, app));
                apps.Add(app, new WebAppInfo(manifest, ResolveStartupParams(app, manifest)));
            }
        }

        return apps;
    }

    /// <summary>
    /// Installs the requested app in the folder apps in the web root.
    /// </summary>
    /// <param name="webAppName">The name of the web app. This must correspond with the folder name in the Host/apps folder.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A path and a web app manifest. If the manifest is <see langword="null"/> the installation was not successful.</returns>
    internal async Task<(string, WebAppManifest)> InitWebAppAsync(string webAppName, CancellationToken cancellationToken)
    {
        // The embedded manifest is required even when a download exists, because its version is
        // where the update check starts.
        var manifest = GetAppManifest(EmbeddedAppsFolder, webAppName);
        if (manifest == null)
        {
            logger.LogError("Web app manifest not found for {WebAppName}", webAppName);
            return (null, null);
        }

        var updatedManifest = await UpdateWebAppAsync(webAppName, manifest, cancellationToken).ConfigureAwait(false);
        if (updatedManifest != null)
        {
            return (Path.Combine(DownloadedAppsFolder, webAppName), updatedManifest);
        }

        // Without an update the embedded copy is used, but only if its signature verifies.
        if (IsWebAppTrusted(EmbeddedAppsFolder, webAppName))
        {
            return (Path.Combine(EmbeddedAppsFolder, webAppName), manifest);
        }

        return (null, null);
    }

    private async Task<WebAppManifest> UpdateWebAppAsync(string appName, WebAppManifest embeddedManifest, CancellationToken cancellationToken)
    {
        var openfaceVersion = VersionHelper.GetHostOpenfaceVersion();
        var hostType = options.Value.HostType;
        var downloadBasePath = options.Value.WebAppAutoUpdateDownloadPath;
        var currentVersion = embeddedManifest.WebAppVersion;
        WebAppManifest manifest = null;
        // When updates are disabled this returns null, so the caller falls back to the embedded
        // copy.
        if (!options.Value.WebAppAutoUpdateEnabled)
        {
            logger.LogInformation("Web app auto updates are disabled");
            return null;
        }

        logger.LogInformation("Web app auto updates are enabled");
        // A trusted earlier download raises the version handed to the updater: with embedded 1.0
        // and a downloaded 1.2, the updater receives 1.2. If the updater then returns nothing,
        // that earlier download is still returned.
        if (Directory.Exists(Path.Combine(downloadBasePath, appName)))
        {
            if (IsWebAppTrusted(downloadBasePath, appName))
            {
                manifest = GetAppManifest(downloadBasePath, appName);
            }

            if (manifest != null)
            {
                logger.LogInformation("Currently downloaded web app is version {WebAppVersion} and using Openface {OpenfaceVersion} supporting the hosts: {HostTypes}", manifest.WebAppVersion, manifest.OpenfaceVersion, manifest.HostInitialization.Keys);
                currentVersion = manifest.WebAppVersion;
            }
        }

        var updatedManifest = await webAppUpdater.UpdateAsync(appName, currentVersion, openfaceVersion, hostType, downloadBasePath, options.Value.WebAppAutoUpdateAllowPrereleases, cancellationToken).ConfigureAwait(false);
        if (updatedManifest != null)
        {
            logger.LogInformation("Web app {WebApp} was updated", appName);
            // A fresh download is checked again, as the updater may have replaced files; if it
            // fails, the download folder is not used.
            if (IsWebAppTrusted(downloadBasePath, appName))
            {
                manifest = updatedManifest;
            }
            else
            {
                // An update that fails verification also drops any earlier download, which leaves
                // only the embedded copy.
                manifest = null;
            }
        }
        else
        {
            logger.LogWarning("Web app {WebApp} was not updated", appName);
        }

        if (manifest != null)
        {
            logger.LogInformation("Updated web app is version {WebAppVersion} and using Openface {OpenfaceVersion} supporting the hosts: {HostTypes}", manifest.WebAppVersion, manifest.OpenfaceVersion,
                                  manifest.HostInitialization.Keys);
        }

        return manifest;
    }

    private bool IsWebAppTrusted(string folder, string appName)
    {
        // With no catalog service, every folder counts as trusted.
        if (securityCatalogService == null)
        {
            return true;
        }

        var appFolderPath = Path.Combine(folder, appName);
        var signatureFilePath = Path.Combine(appFolderPath, "signature.cat");
        try
        {
            // The app folder's signature.cat is passed to the catalog service together with the
            // folder. Only the three listed exception types turn into false; other exceptions
            // propagate.
            return securityCatalogService.VerifyCatalog(appName, signatureFilePath, appFolderPath);
        } 
        catch (Exception e) when (e is FileNotFoundException or InvalidDataException or InvalidParameterException)
        {
            logger.LogError(e, "Web app signature verification has failed: {Message}", e.Message);
            return false;
        }
    }

    private WebAppManifest GetAppManifest(string folder, string appName)
    {
        try
        {
            var appFolderPath = Path.Combine(folder, appName);
            if (File.Exists(Path.Combine(appFolderPath, "manifest.json")))
            {
                // A parse failure of type InvalidOperationException is logged and returns null,
                // just like a missing file; other exception types propagate.
                return WebAppManifestHelper.ParseWebAppManifest(appFolderPath, "manifest.json");
            }

            // A missing manifest is logged below and ends in null for the caller.
            throw new DirectoryNotFoundException($"Web app manifest file not found in {appFolderPath}. Please ensure the manifest file is present and correctly named.");
        }
        catch (Exception ex) when (ex is InvalidOperationException or DirectoryNotFoundException)
        {
            logger.LogError(ex, "Manifest resolving has failed: {Message}", ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Example: an app named viewer whose parameters render as ?lang=en gives apps/viewer?lang=en.
    /// With no parameters, only the path remains.
    /// </summary>
    private SecureString ResolveStartupParams(string appID, WebAppManifest manifest)
    {
        var parameters = QueryParameters(manifest);
        // No encoding is applied to the web app id to keep backwards compatibility
        return $"apps/{appID}{parameters}".ToSecureString();
    }

    private string QueryParameters(WebAppManifest manifest)
    {
        // Looks up the manifest's initialization entry for the configured host type.
        var queryParams = manifest.HostInitialization[options.Value.HostType].ConvertToQueryParamsDictionary();
        // The apiKey value is replaced only when the manifest already names that key and a key
        // provider was injected; otherwise the manifest's value stays.
        if (queryParams.ContainsKey("apiKey") && apiKeyProvider != null)
        {
            queryParams["apiKey"] = new[] { apiKeyProvider.ApiKey };
        }

        var builder = new QueryBuilder();
        foreach (var q in queryParams)
        {
            // QueryBuilder encodes each key and value and joins them after a leading question
            // mark.
            builder.Add(q.Key, q.Value);
        }

        return builder.ToString();
    }

    private IEnumerable<string> AppNames()
    {
        var apps = new List<string>();
        // A missing embedded folder yields no apps rather than an error.
        if (!Directory.Exists(EmbeddedAppsFolder))
        {
            return apps;
        }

        foreach (var d in Directory.EnumerateDirectories(EmbeddedAppsFolder))
        {
            var folderName = Path.GetFileName(d);
            // Subfolders without a parseable manifest are left out after their failure is logged.
            if (GetAppManifest(EmbeddedAppsFolder, folderName) != null)
            {
                apps.Add(folderName);
            }
        }

        return apps;
    }
}
