/*
 * API-key authentication for the web host. ApiKeyProvider makes one random key when it is
 * constructed, and the handler checks each request's key against it. With RequireApiKey off, every
 * request is authenticated without any check. A request with no key gets NoResult, leaving the
 * decision to other schemes or to authorization, while a wrong key fails outright.
 */
using System;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Trs.WebApp.Host.Authentication
{
    public interface IApiKeyProvider
    {
        string ApiKey { get; }
    }

    /// <summary>
    /// A fresh random key per host instance; web apps get it in their start URL.
    /// </summary>
    public class ApiKeyProvider : IApiKeyProvider
    {
        public string ApiKey { get; }

        public ApiKeyProvider()
        {
            // 32 random bytes give a 256-bit key from a cryptographic generator.
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // BitConverter writes "AB-01-..." form; removing dashes and lowercasing gives 64
            // lowercase hex characters.
            ApiKey = BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }
    }

    public class ApiKeyAuthOptions
    {
        /// <summary>
        /// Keys are checked unless this is set to false.
        /// </summary>
        public bool RequireApiKey { get; set; } = true;
    }

    /// <summary>
    /// Scheme "ApiKey": a request passes with the host's key in the X-Api-Key header or the apiKey
    /// query parameter, or with none when no key is required.
    /// </summary>
    public class ApiKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string HeaderName = "X-Api-Key";

        private readonly ApiKeyAuthOptions apiKeyAuthOptions;
        private readonly IApiKeyProvider apiKeyProvider;

        public ApiKeyAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock,
                                           IOptions<ApiKeyAuthOptions> apiKeyAuthOptions, IApiKeyProvider apiKeyProvider)
            : base(options, logger, encoder, clock)
        {
            this.apiKeyAuthOptions = apiKeyAuthOptions.Value;
            this.apiKeyProvider = apiKeyProvider;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (apiKeyAuthOptions.RequireApiKey)
            {
                string key = Request.Headers[HeaderName];
                if (string.IsNullOrEmpty(key))
                {
                    // The query is read only when the header is absent or empty, so a header value
                    // takes precedence.
                    key = Request.Query["apiKey"];
                }

                if (string.IsNullOrEmpty(key))
                {
                    // An absent key is not a failure here; other handlers or authorization decide.
                    return Task.FromResult(AuthenticateResult.NoResult());
                }

                // Ordinal comparison is case-sensitive, so the key in uppercase hex fails.
                if (!string.Equals(key, apiKeyProvider.ApiKey, StringComparison.Ordinal))
                {
                    return Task.FromResult(AuthenticateResult.Fail("Invalid API key"));
                }
            }

            // The identity has no claims, but a non-empty authentication type makes it count as
            // authenticated.
            var identity = new ClaimsIdentity(Scheme.Name);
            var ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name);
            return Task.FromResult(AuthenticateResult.Success(ticket));
        }
    }
}
