using System.Security;
using System.Security.Authentication;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Duende.IdentityModel.OidcClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Services;

/// <summary>
/// Holds one OAuth2 token set per service key and serialises every read and renewal through a
/// single semaphore, so concurrent requests never log in or refresh twice at the same time.
/// </summary>
internal class OAuth2Service : IOAuth2Service, IDisposable
{
    /// <summary>
    /// A private <see cref="ILogger" /> instance for logging the activity and output of the current class/object.
    /// </summary>
    private ILogger<OAuth2Service> _logger;

    /// <summary>
    /// Use this semaphore to ensure that only one thread at a time accesses the shared
    /// `tokenState` by either initializing, refreshing, or retrieving it.
    /// </summary>
    private readonly SemaphoreSlim tokenSemaphore;

    /// <summary>
    /// A client used for handling OpenID Connect authentication/authorization with an OAuth2 server.
    ///
    /// This instance is configured for a keyed service.
    /// </summary>
    private readonly OidcClient oidcClient;

    /// <summary>
    /// A private variable holding the current state of authentication tokens.
    /// It is initialized to <c>null</c> because the token has to be obtained later
    /// by executing the login call.
    /// </summary>
    private TokenState? tokenState;

    public OAuth2Service(
        ILogger<OAuth2Service> logger,
        IServiceProvider serviceProvider,
        [ServiceKey] string serviceKey
    )
    {
        _logger = logger;
        // Initialize the lock to ensure that only one thread at a time can access the shared tokenState.
        tokenSemaphore = new SemaphoreSlim(1, 1);
        oidcClient = serviceProvider.GetRequiredKeyedService<OidcClient>(serviceKey);
    }

    public void Dispose()
    {
        // Dispose of the semaphore when the service is disposed.
        tokenSemaphore.Dispose();
    }

    /// <summary>
    /// Returns a valid access token, logging in on first use and refreshing once it has expired
    /// or when refresh is asked for (the server rejected the current token).
    /// Throws AuthenticationException if no token can be obtained; cancellation while waiting for
    /// the lock throws before the lock is taken, so Release is never called without a matching
    /// wait.
    /// </summary>
    public async Task<SecureString> GetAccessTokenAsync(CancellationToken cancellationToken = default, bool refresh = false)
    {
        // Wait for the lock to be released before accessing the shared token state or writing to it.
        await tokenSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Check if the access token is expired and refresh it if necessary
            if (tokenState is null)
            {
                await LoginAsync(cancellationToken).ConfigureAwait(false);
            }

            // Without refresh, the null-conditional makes this false when tokenState is null, so
            // a failed login falls through to the null check below instead of refreshing. A token
            // expiring exactly now is still treated as valid.
            if (refresh || tokenState?.AccessTokenExpiration < DateTimeOffset.UtcNow)
            {
                await RefreshAsync(cancellationToken).ConfigureAwait(false);
            }

            // LoginAsync throws on error, so this only catches a successful response that carried
            // no access token and ToSecureString produced null.
            if (tokenState?.AccessToken == null)
            {
                _logger.LogError("Access token is null after login/refresh.");
                throw new AuthenticationException("Token retrieval failed");
            }

            // The caller receives its own copy of the SecureString held in tokenState, so a later
            // login or refresh that disposes the stored instance does not affect it.
            return tokenState.AccessToken.Copy();
        }
        finally
        {
            // Release the lock to allow other threads to access the shared tokenState.
            tokenSemaphore.Release();
        }
    }

    /// <summary>
    /// Must be called with tokenSemaphore held. On failure tokenState stays null, so the next call
    /// starts a fresh login.
    /// </summary>
    private async Task LoginAsync(CancellationToken cancellationToken = default)
    {
        // Dispose previous AccessToken instance.
        tokenState?.AccessToken.Dispose();
        // Reset the token state before starting the login process.
        tokenState = null;

        _logger.LogInformation("Starting OIDC login process.");

        var loginResult = await oidcClient.LoginAsync(new LoginRequest(), cancellationToken).ConfigureAwait(false);
        
        if (loginResult.IsError)
        {
            _logger.LogError("OIDC login failed: {Error}", loginResult.Error ?? "Unknown error");
            throw new AuthenticationException("OIDC login failed: " + (loginResult.Error ?? "Unknown error"));
        }

        // Update the token with the obtained access token, refresh token, and expiration time.
        tokenState = new TokenState(
            AccessToken: loginResult.AccessToken.ToSecureString(),
            AccessTokenExpiration: loginResult.AccessTokenExpiration,
            RefreshToken: loginResult.RefreshToken
        );

        _logger.LogInformation("OIDC login successful. Access token acquired.");
    }


    private async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        if (tokenState is null)
        {
            _logger.LogWarning("Cannot refresh token: Refresh token is not initialized.");
            // If the token is not initialized, start the login process.
            await LoginAsync(cancellationToken).ConfigureAwait(false);
            return;
        }

        _logger.LogInformation("Refreshing access token.");

        // The refresh token stored from the last response is used; if refresh returns an error the
        // service falls back to a full interactive login.
        var refreshResult = await oidcClient
            .RefreshTokenAsync(tokenState.RefreshToken, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        if (refreshResult.IsError)
        {
            _logger.LogError("Token refresh failed: {Error}", refreshResult.Error ?? "Unknown error");
            // Fall back to a new login if the refresh failed.
            await LoginAsync(cancellationToken).ConfigureAwait(false);
            return;
        }

        // Update the token with the refreshed access token, refresh token, and expiration time.
        tokenState.AccessToken?.Dispose();
        tokenState = new TokenState(
            AccessToken: refreshResult.AccessToken.ToSecureString(),
            AccessTokenExpiration: refreshResult.AccessTokenExpiration,
            RefreshToken: refreshResult.RefreshToken
        );

        _logger.LogInformation("Token refresh successful.");
    }

    private record TokenState(SecureString AccessToken, DateTimeOffset AccessTokenExpiration, string RefreshToken);
}
