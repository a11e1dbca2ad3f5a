/*
 * Blocks static files under /apps/ whose content fails the security catalog check. For each such
 * request it splits the path into the web app name and the file path inside the app, and builds
 * the physical file name under the web root. It then asks ISecurityCatalogService.IsHashValid. A
 * failed check ends the request with 403, and anything else continues down the pipeline. Without a
 * catalog service every request passes through.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Middleware;

internal sealed class ContentProtectionMiddleware
{
    private static readonly char[] PathSeparator = {'/'};

    private static readonly string[] DefaultFileSegment = {"index.html"};

    private readonly ISecurityCatalogService securityCatalogService;

    private readonly RequestDelegate next;

    private readonly IHostingEnvironment environment;
    private readonly ILogger<ContentProtectionMiddleware> logger;

    public ContentProtectionMiddleware(
        RequestDelegate next,
        IHostingEnvironment environment,
        ILoggerFactory loggerFactory,
        ISecurityCatalogService? securityCatalogService = null)
    {
        // The service may be absent; InvokeAsync then lets every request through unchecked.
        this.securityCatalogService = securityCatalogService!;
        this.next = next ?? throw new ArgumentNullException(nameof(next));
        this.environment = environment ?? throw new ArgumentNullException(nameof(environment));
        this.logger = loggerFactory.CreateLogger<ContentProtectionMiddleware>();
    }

    public async Task InvokeAsync(HttpContext context)
    {
        if (this.securityCatalogService == null)
        {
            await this.next(context).ConfigureAwait(false);
            return;
        }

        var path = context.Request.Path.Value;
        if (!path.StartsWith("/apps/", StringComparison.OrdinalIgnoreCase))
        {
            await this.next(context).ConfigureAwait(false);
            return;
        }

        var segments = path.Split(PathSeparator, StringSplitOptions.RemoveEmptyEntries);
        // A request for an app root such as /apps/viewer has two segments and is treated as
        // /apps/viewer/index.html. With one segment, as for /apps/, there is nothing to validate.
        if (segments.Length == 2)
        {
            // if file name is not in path but is default, add it to the path so the middleware can validate it
            segments = [.. segments, .. DefaultFileSegment];
            // The path also gains the default file name, so the physical file name built below
            // points at index.html.
            path = Path.Combine(path, DefaultFileSegment.FirstOrDefault() ?? string.Empty);
        }
        else if (segments.Length < 3)
        {
            // Not enough segments to validate
            await this.next(context).ConfigureAwait(false);
            return;
        }

        // Example: /apps/viewer/js/app.js gives web app viewer, file path js\app.js and file name
        // WebRootPath joined with apps\viewer\js\app.js. Segment 0 is the apps prefix guaranteed
        // by the check above.
        var webAppName = segments[1];
        var filePath = string.Join("\\", segments.Skip(2));

        var fileName = Path.Combine(this.environment.WebRootPath,
            path.TrimStart(PathSeparator).Replace('/', '\\'));

        if (!this.securityCatalogService.IsHashValid(webAppName, filePath, fileName))
        {
            // The status is set before the body is written, because headers cannot change once the
            // response has started.
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            this.logger.LogWarning("Forbidden request for webapp '{WebApp}' and path '{Path}'", webAppName, filePath);
            await context.Response.WriteAsync("Forbidden: File is not allowed.").ConfigureAwait(false);
            return;
        }

        await this.next(context).ConfigureAwait(false);
    }
}
