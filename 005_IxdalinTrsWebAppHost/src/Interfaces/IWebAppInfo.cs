using System.Security;

namespace Ixdalin.Trs.WebApp.Host.Interfaces
{
    public interface IWebAppInfo
    {
        /// <summary>
        /// The app's start URL relative to the server, with its query parameters.
        /// </summary>
        SecureString Path { get; set; }

        IWebAppManifest Manifest { get; }
    }

    public interface IWebAppManifest
    {
    }

    public interface ICertificateConfig
    {
        string Subject { get; }

        string Store { get; }

        string Location { get; }

        string Path { get; }

        string Password { get; }

        bool AllowInvalid { get; }
    }
}
