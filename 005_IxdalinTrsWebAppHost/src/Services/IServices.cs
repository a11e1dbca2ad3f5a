using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Services
{
    /// <summary>
    /// A browser that waits for the OAuth2 redirect, which the host's callback route hands over.
    /// </summary>
    public interface ICallbackBrowser : Duende.IdentityModel.OidcClient.Browser.IBrowser
    {
        void SetCallbackResult(string result);
    }

    public interface IWebAppManager
    {
        /// <summary>
        /// Copies every trusted web app into the web root and returns them by name.
        /// </summary>
        Task<Dictionary<string, IWebAppInfo>> InitializeWebAppsAsync(string webRoot, CancellationToken cancellationToken);
    }

    public interface IWebAppUpdater
    {
        /// <summary>
        /// Downloads a newer compatible release into downloadBasePath/webAppName and returns its
        /// manifest, or null when there is none.
        /// </summary>
        Task<WebAppManifest> UpdateAsync(string webAppName, SemVersion currentWebAppVersion, SemVersion hostOpenfaceVersion, HostType hostType, string downloadBasePath, bool allowPrereleases, CancellationToken cancellationToken);
    }

    public interface ISecurityCatalogService
    {
        bool VerifyCatalog(string webApp, string catalogFilePath, string targetFolder);

        bool VerifyCatalog(string webApp, byte[] catalogFileContent, string targetFolder);

        bool IsHashValid(string webApp, string path, string filePath);
    }

    /// <summary>
    /// Decides whether a catalog's signer and certificate are trusted.
    /// </summary>
    public interface ISignatureVerifier
    {
        bool Verify(Org.BouncyCastle.Cms.SignerInformation signer, Org.BouncyCastle.X509.X509Certificate cert);
    }

    public interface IOAuth2Service
    {
        Task<SecureString> GetAccessTokenAsync(CancellationToken cancellationToken = default, bool refresh = false);
    }

    public interface IWebSocketWrapper : IDisposable
    {
        ClientWebSocketOptions Options { get; }

        Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);

        Task ConnectAsync(Uri uri, CancellationToken cancellationToken);

        Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

        Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);
    }
}
