/*
 * Adds an OAuth2 bearer token to each outgoing HTTP request, taking the token service from
 * dependency injection under serviceKey. When no service is registered under that key, requests
 * pass through unchanged. On a 401 response it fetches a token again and resends once. An
 * AuthenticationException raised while handling the token becomes a synthetic 401 response instead
 * of an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Services
{
  internal sealed class OAuth2DelegatingHandler : DelegatingHandler
  {
    private readonly ILogger<OAuth2DelegatingHandler> logger;
    private IServiceProvider serviceProvider;
    private string? serviceKey;

    public OAuth2DelegatingHandler(IServiceProvider serviceProvider, string serviceKey)
    {
      this.serviceProvider = serviceProvider;
      this.serviceKey      = serviceKey;
      // GetRequiredService throws at construction if no logger of this type can be resolved.
      this.logger = serviceProvider.GetRequiredService<ILogger<OAuth2DelegatingHandler>>();
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      if (request == null)
      {
        throw new ArgumentNullException(nameof(request));
      }

      // The service is looked up on every send, and a null result only disables token handling for
      // that request.
      var oAuth2Service = serviceProvider.GetKeyedService<IOAuth2Service>(serviceKey);
      if (oAuth2Service is null)
      {
        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
      }

      HttpResponseMessage? response = null;
      try
      {
        var accessToken = await oAuth2Service.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
        // The response is captured in the outer variable because it is set inside the UseAsync
        // callback, not returned from it.
        await accessToken.UseAsync(async tokenValue =>
        {
          request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenValue);

          response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
          // Only one retry, with a refreshed token: a second 401 is returned to the caller as is.
          if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
          {
            var newAccessToken = await oAuth2Service.GetAccessTokenAsync(cancellationToken, true).ConfigureAwait(false);

            await newAccessToken.UseAsync(async newTokenValue =>
            {
              request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", newTokenValue);
              
              response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }).ConfigureAwait(false);
          }
        }).ConfigureAwait(false);

        // Response is still null only if the callbacks never assigned it; that case is reported as
        // a synthetic 500 tied to the request.
        return response ?? new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError)
        {
          RequestMessage = request,
          ReasonPhrase   = "OAuth2 Token Handling Failed"
        };
      }
      catch (System.Security.Authentication.AuthenticationException ex)
      {
        logger.LogError(ex, "Authentication failed");

        // Only AuthenticationException is converted here, and it becomes a 401 carrying its own
        // reason phrase. Other exceptions reach the caller.
        return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized)
        {
          RequestMessage = request,
          ReasonPhrase   = "OAuth2 Authentication Failed"
        };
      }
    }
  }
}
