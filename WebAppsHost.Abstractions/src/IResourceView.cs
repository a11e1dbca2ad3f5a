using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions
{
    /// <summary>
    /// The program's device tree as the web apps see it.
    /// </summary>
    public interface IResourceView
    {
        event Action<IGroup> OnDeviceListChanged;

        event Action OnViewChanged;

        Task<IGroup> CurrentDeviceView();
    }

    public interface IGroup
    {
        Guid Id { get; }

        string Name { get; }

        List<IGroup> Groups { get; }

        List<ICamera> Cameras { get; }
    }

    public interface ICamera
    {
        Guid Id { get; }

        Guid GroupId { get; }

        string Name { get; }

        int VideoLine { get; }

        bool VirtualLine { get; }

        IDevice Device { get; }

        bool IsSelected { get; set; }
    }

    public enum SelectionMode
    {
        Single,
        Multiple
    }

    public interface IHostBehaviour
    {
        SelectionMode SelectionMode { get; }
    }

    /// <summary>
    /// Handed to the host's services; the host itself calls no member of it.
    /// </summary>
    public interface ITelemetryClient
    {
    }

    /// <summary>
    /// The program's sign-in client: the host builds its OAuth2 provider from these values, and
    /// OnResponse hands the redirect answer back to the waiting sign-in.
    /// </summary>
    public interface IOAuth2
    {
        string ProviderId { get; }

        string Authority { get; }

        string ClientID { get; }

        string Scopes { get; }

        string RedirectUri { get; }

        event EventHandler<string> OnResponse;
    }
}
