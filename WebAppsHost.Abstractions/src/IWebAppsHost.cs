using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions
{
    public enum WebServerStatus
    {
        Stopped,
        Starting,
        Running,
        Error
    }

    /// <summary>
    /// A started web-app host: its state, the addresses it listens on and the start URL of each
    /// web app, relative to those addresses.
    /// </summary>
    public interface IWebAppsHost
    {
        WebServerStatus Status { get; }

        IReadOnlyCollection<Uri> Uris { get; }

        IReadOnlyDictionary<string, SecureString> WebApps { get; }
    }

    public interface IWebAppsHostRunnable : IWebAppsHost
    {
        Task Start(CancellationToken cancellationToken);
    }
}
