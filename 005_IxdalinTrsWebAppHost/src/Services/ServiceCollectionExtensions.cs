/*
 * Registers, for each service definition, the pieces a reverse proxy needs: the definition itself
 * (unkeyed and keyed by its Id), a keyed proxy, a keyed web socket wrapper and a named HttpClient
 * whose pipeline adds an OAuth2 delegating handler. Definitions that carry an OAuth2 provider also
 * get a provider, an OidcClient and an IOAuth2Service keyed by the provider id. The caller's
 * HttpClient and builder callbacks are applied both to the service clients and to the provider
 * clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using Ixdalin.Trs.WebApp.Host.Models;
using Duende.IdentityModel.OidcClient;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NetworkProxy = Ixdalin.Trs.WebApp.Host.Services.ReverseProxy;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal static class ServiceCollectionExtensions
{
    /// <summary>
    /// Each definition's Id is the key for its keyed registrations and the name of its HttpClient.
    /// </summary>
    public static IServiceCollection AddReverseProxy(this IServiceCollection services,  IEnumerable<ServiceDefinition> serviceDefinitions, IWebSocketWrapper webSocketWrapper, Action<IHttpClientBuilder> configureHttpClientBuilder, Action<HttpClient> configureHttpClient, RemoteCertificateValidationCallback remoteCertificateValidationCallback = null)
    {
        // A null client callback becomes a no-op, so AddHttpClient always receives a delegate.
        configureHttpClient ??= _ => { };
        foreach (var serviceDefinition in serviceDefinitions)
        {
            // The unkeyed registration lets all definitions be resolved together as
            // IEnumerable<ServiceDefinition>.
            services.AddSingleton(serviceDefinition);
            services.AddKeyedSingleton(serviceDefinition.Id, serviceDefinition);
            services.AddKeyedSingleton<NetworkProxy>(serviceDefinition.Id);
            if (webSocketWrapper == null)
            {
                // Without a shared wrapper, each scope gets its own new wrapper built with the
                // certificate callback.
                services.AddKeyedScoped<IWebSocketWrapper, WebSocketWrapper>(serviceDefinition.Id, (s, k) => new WebSocketWrapper(remoteCertificateValidationCallback));
            }
            else
            {
                // A supplied wrapper is returned to every scope and for every key.
                services.AddKeyedScoped(serviceDefinition.Id, (s, k) => webSocketWrapper);
            }
            if (serviceDefinition.OAuth2Provider != null)
            {
                // This runs once per definition, so a provider shared by several definitions is
                // registered once for each of them.
                services.AddOAuth2Services(serviceDefinition.OAuth2Provider, configureHttpClient, configureHttpClientBuilder);
            }
            var httpClientBuilder = services.AddHttpClient(serviceDefinition.Id, configureHttpClient);
            // The handler gets the provider id, or null when the definition has no provider.
            httpClientBuilder.AddHttpMessageHandler(serviceProvider => new OAuth2DelegatingHandler(serviceProvider, serviceDefinition.OAuth2Provider?.ProviderId));
            if (remoteCertificateValidationCallback != null)
            {
                // The primary handler is replaced only when a certificate callback is given;
                // otherwise the default handler stays.
                httpClientBuilder.ConfigurePrimaryHttpMessageHandler(_ => new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (request, certificate, chain, sslPolicyErrors) => remoteCertificateValidationCallback.Invoke(request, certificate, chain, sslPolicyErrors)
                });
            }
            // Invoked last, so the caller's builder callback runs after the handler setup above.
            configureHttpClientBuilder?.Invoke(httpClientBuilder);
        }

        return services;
    }

    private static IServiceCollection AddOAuth2Services(this IServiceCollection services, OAuth2Provider provider, Action<HttpClient> configureHttpClient, Action<IHttpClientBuilder> configureHttpClientBuilder)
    {
        services.AddKeyedSingleton(provider.ProviderId, provider);
        // The provider's named HttpClient is registered here, before the container is built, so
        // its settings reach the token calls below.
        var httpClientBuilder = services.AddHttpClient(provider.ProviderId, configureHttpClient);
        configureHttpClientBuilder?.Invoke(httpClientBuilder);
        services.AddKeyedSingleton(provider.ProviderId, (s, serviceKey) =>
        {
            var oAuth2Provider = s.GetRequiredKeyedService<OAuth2Provider>(serviceKey);
            var server = s.GetRequiredService<IServer>();
            var loggerFactory = s.GetRequiredService<ILoggerFactory>();
            var originalUri = new Uri(new Uri(server.Features.Get<IServerAddressesFeature>().Addresses.First()), $"oauth2/{serviceKey}");
            var redirectUri = oAuth2Provider.RedirectUri ?? originalUri;
            var options = new OidcClientOptions
            {
                Authority = oAuth2Provider.Authority,
                ClientId = oAuth2Provider.ClientId,
                RedirectUri = redirectUri.ToString(),
                Scope = oAuth2Provider.Scope,
                LoadProfile = false,
                Browser = oAuth2Provider.Browser,
                LoggerFactory = loggerFactory
            };
            options.HttpClientFactory = _ => s.GetRequiredService<IHttpClientFactory>()
                .CreateClient(provider.ProviderId);

            return new OidcClient(options);
        });
        // The service is keyed by the same provider id as the OidcClient registered above.
        services.AddKeyedSingleton<IOAuth2Service, OAuth2Service>(provider.ProviderId);
        return services;
    }
}
