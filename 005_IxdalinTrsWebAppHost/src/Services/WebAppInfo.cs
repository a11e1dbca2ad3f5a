using System.Security;
using Ixdalin.Trs.WebApp.Host.Interfaces;

namespace Ixdalin.Trs.WebApp.Host.Services;

/// <summary>
/// Provides access to certain metadata of a registered web app. The metadata is read from the web app's manifest.
/// </summary>
/// <param name="manifest">The web app manifest containing metadata about the app.</param>
/// <param name="uri">The startup params of the app. This includes parameters for the app to connect to the host itself.</param>
internal class WebAppInfo(IWebAppManifest manifest, SecureString uri) : IWebAppInfo
{
    /// <inheritdoc />
    public SecureString Path { get; set; } = uri;

    /// <inheritdoc />
    public IWebAppManifest Manifest { get; } = manifest;
}
