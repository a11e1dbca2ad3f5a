using System;
using Ixdalin.Trs.WebApp.Host.Services;

namespace Ixdalin.Trs.WebApp.Host.Models
{
    public enum OAuth2ProviderName
    {
        GarnerexId
    }

    /// <summary>
    /// Sign-in settings of one OAuth2 provider. Without a redirect URI the host's own
    /// "oauth2/{providerId}" route is used.
    /// </summary>
    public class OAuth2Provider(string providerId, string authority, string clientId, string scope, ICallbackBrowser browser, Uri redirectUri)
    {
        public string ProviderId { get; } = providerId;

        public string Authority { get; } = authority;

        public string ClientId { get; } = clientId;

        public string Scope { get; } = scope;

        public ICallbackBrowser Browser { get; } = browser;

        public Uri RedirectUri { get; } = redirectUri;
    }

    /// <summary>
    /// A cloud service that the host forwards to under its id.
    /// </summary>
    public class ServiceDefinition(string id, string name, string description, Iqsight.Config.Openface.Generated.Models.Stage stage, string basePath, Uri uri, OAuth2Provider oAuth2Provider)
    {
        public string Id { get; } = id;

        public string Name { get; } = name;

        public string Description { get; } = description;

        public Iqsight.Config.Openface.Generated.Models.Stage Stage { get; } = stage;

        public string BasePath { get; } = basePath;

        public Uri Uri { get; } = uri;

        public OAuth2Provider OAuth2Provider { get; } = oAuth2Provider;
    }
}
