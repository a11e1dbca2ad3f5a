/*
 * Adds response headers from SecurityHeadersOptions to every request before passing it on.
 * Content-Security-Policy and Access-Control-Allow-Origin are added only when those options are
 * non-empty, and every custom header pair is added as well. The options value is captured once in
 * the constructor and reused for all requests.
 */
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Ixdalin.Trs.WebApp.Host.Middleware;

internal sealed class ContentSecurityPolicyMiddleware
{
    private readonly SecurityHeadersOptions securityOptions;

    private readonly RequestDelegate next;

    /// <summary>Parameterized constructor is used to inject ContentSecurityPolicy.</summary>
    /// <param name="next">Next request delegate pointer.</param>
    /// <param name="options">The security headers options</param>
    public ContentSecurityPolicyMiddleware(RequestDelegate next, IOptions<SecurityHeadersOptions> options)
    {
        this.next = next;
        this.securityOptions = options.Value;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        if (!string.IsNullOrEmpty(this.securityOptions.ContentSecurityPolicy))
        {
            // Headers are added before calling next, while the response has not started yet.
            // Append adds to any value already present rather than replacing it.
            context.Response.Headers.Append("Content-Security-Policy", this.securityOptions.ContentSecurityPolicy);
        }

        if (!string.IsNullOrEmpty(this.securityOptions.AccessControlAllowOrigin))
        {
            context.Response.Headers.Append("Access-Control-Allow-Origin", this.securityOptions.AccessControlAllowOrigin);
        }

        foreach (var customHeader in this.securityOptions.CustomHeaders)
        {
            context.Response.Headers.Append(customHeader.Key, customHeader.Value);
        }

        await this.next(context).ConfigureAwait(false);
    }
}
