/*
 * Contract for the web server that hosts the web apps. It exposes the apps by name, the server's
 * URIs, and a lookup of each app's manifest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;

namespace Ixdalin.Trs.WebApp.Host
{
    /// <summary>
    /// The web server: started once by InitializeAsync, stopped by Dispose.
    /// </summary>
    public interface IWebServer : IDisposable
    {
        IReadOnlyDictionary<string, SecureString> WebApps { get; }

        IReadOnlyCollection<Uri> Uris { get; }

        /// <summary>
        /// When this returns false, manifest may be null and must not be used.
        /// </summary>
        bool TryGetManifest(string webAppName, [NotNullWhen(true)] out IWebAppManifest manifest);

        Task InitializeAsync(CancellationToken cancellationToken);
    }
}
