using System.Net.WebSockets;
using Ixdalin.Trs.WebApp.Host.Models;
using Iqsight.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Services;

public class ReverseProxy
{
    private ILogger<ReverseProxy> _logger;
    private string _serviceKey;
    private readonly IHttpClientFactory httpClientFactory;

    public ReverseProxy(
        IHttpClientFactory httpClientFactory,
        ILogger<ReverseProxy> logger,
        [ServiceKey] string serviceKey
    )
    {
        _logger = logger;
        _serviceKey = serviceKey;

        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IActionResult> ForwardAsync(
        HttpContext context,
        Uri forwardedUrl
    )
    {
        if (context is null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        if (forwardedUrl is null)
        {
            throw new ArgumentNullException(nameof(forwardedUrl));
        }

        var serviceDefinition = context.RequestServices.GetRequiredKeyedService<ServiceDefinition>(_serviceKey);
        // A forwardedUrl that is absolute, or whose path starts with a slash, replaces the path of
        // serviceDefinition.Uri rather than appending to it, following standard Uri combination
        // rules.
        var targetUri = new Uri(serviceDefinition.Uri, forwardedUrl);

        try
        {
            if (context.WebSockets.IsWebSocketRequest)
            {
                // Forward the WebSocket request to the target URL
                return await HandleWebSocketRequest(context, targetUri).ConfigureAwait(false);
            }
            else
            {
                return await HandleHttpRequest(context, targetUri).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not forward request to {TargetUri}", targetUri);
            var result = new ObjectResult(new Problem { Title = "Request could not be forwarded", Status = 500})
            {
                StatusCode = StatusCodes.Status500InternalServerError,
            };
            result.ContentTypes.Add("application/problem+json");
            return result;
        }
    }

    /// <summary>
    /// Compared case-insensitively by the response header collection; these are removed from
    /// backend replies only, never from forwarded requests.
    /// </summary>
    internal static readonly string[] SecurityHeaders = new[]
    {
        "transfer-encoding",
        "server",
        "x-powered-by",
        "x-aspnet-version",
        "x-aspnetmvc-version",
        "authorization",
        "cookie",
        "set-cookie",
        "proxy-authorization",
        "www-authenticate",
        "proxy-authenticate",
        "x-frame-options",
        "content-security-policy",
        "strict-transport-security",
        "access-control-allow-origin",
        "access-control-allow-credentials",
        "access-control-allow-headers",
        "access-control-allow-methods"
    };

    #region "HTTP Requestshandling"
    /// <summary>
    /// Forwards an HTTP HttpRequest to the specified target host using a copy of the original request message.
    /// </summary>
    /// <param name="context">The context of the current HTTP HttpRequest.</param>
    /// <returns>The result built from the HTTP response message returned from the target host.</returns>
    private async Task<IActionResult> HandleHttpRequest(HttpContext context, Uri targetUri)
    {
        _logger.LogInformation("HandleHttpRequest");
        using var targetRequestMessage = await BuildTargetRequestMessageAsync(context, targetUri).ConfigureAwait(false);

        var httpClient = httpClientFactory.CreateClient(_serviceKey);
        if (httpClient == null)
        {
            throw new InvalidOperationException($"HttpClient with key '{_serviceKey}' not found.");
        }
        using var responseMessage = await httpClient.SendAsync(targetRequestMessage, context.RequestAborted).ConfigureAwait(false);
        return await BuildResultAsync(responseMessage, context).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates a copy of an existing HTTP HttpRequest message with a specified target host.
    /// </summary>
    /// <param name="context">The HttpRequest to copy.</param>
    /// <returns>An <see cref="HttpRequestMessage" /> representing a copy of the original HTTP HttpRequest.</returns>
    private async Task<HttpRequestMessage> BuildTargetRequestMessageAsync(HttpContext context, Uri targetUri)
    {
        _logger.LogInformation("BuildTargetRequestMessage");
        var requestMessage = new HttpRequestMessage();
        CopyHttpMethod(context.Request, requestMessage);
        CopyHeaders(context.Request, requestMessage);
        await CopyContentAsync(context.Request, requestMessage, context.RequestAborted).ConfigureAwait(false);
        // Query parameters are merged after the content is copied but before the URI is set,
        // because RewriteRequestUri needs the final URI including the query.
        CopyQueryParameters(context.Request, ref targetUri);
        RewriteRequestUri(requestMessage, targetUri);
        return requestMessage;
    }

    private async Task<IActionResult> BuildResultAsync(HttpResponseMessage responseMessage, HttpContext context)
    {
        _logger.LogInformation("BuildResultAsync");

        // Forward headers on HTTP response headers and the content headers on HTTP response's content headers.
        CopyHeaders(responseMessage, context.Response);
        CopyContentHeaders(responseMessage, context.Response);

        // Remove all security headers related to proxies and authentication.
        RemoveSecurityHeaders(context.Response);

        // Copy status code and content to the IActionResult.
        return await CopyStatusCodeAndContentToResultAsync(responseMessage, context.Response,
            context.RequestAborted).ConfigureAwait(false);
    }
    #endregion HTTP Requests handling


    #region "Websocket Requests handling"
    private async Task<IActionResult> HandleWebSocketRequest(HttpContext context, Uri targetUri)
    {
        _logger.LogInformation("HandleWebSocketRequest");

        // Switch to websocket
        var websocketScheme = targetUri.Scheme == "https" ? "wss" : "ws";
        // Host, port, path and query are kept, and any scheme other than https maps to ws.
        targetUri = new Uri($"{websocketScheme}://{targetUri.Authority}{targetUri.PathAndQuery}");

        // Open the websocket connection to the client
        WebSocket clientWebSocket = await context.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false);

        // Create wrapper around the websocket connection
        using var clientWebSocketClientWrapper = new WebSocketWrapper(clientWebSocket);

        // The server-side wrapper comes from DI per key, so its Options carry the configured
        // settings before the browser headers are added.
        var serverWebSocketClientWrapper = context.RequestServices.GetRequiredKeyedService<IWebSocketWrapper>(_serviceKey);
        CopyRequestHeaders(context.Request, serverWebSocketClientWrapper.Options);
        
        // Open the websocket connection to the server
        try
        {
            await serverWebSocketClientWrapper.ConnectAsync(targetUri, context.RequestAborted).ConfigureAwait(false);
        }
        catch (WebSocketException)
        {
            // The browser socket is already accepted at this point, so it must be closed
            // explicitly before rethrowing; the outer catch then tries to write a 500 onto a
            // request already upgraded.
            await clientWebSocketClientWrapper.CloseOutputAsync(WebSocketCloseStatus.InternalServerError,
                "Internal server error", context.RequestAborted).ConfigureAwait(false);
            throw;
        }

        using var linkedCts =
            CancellationTokenSource.CreateLinkedTokenSource(
                context.RequestAborted); // Link the request cancellation
        // Both directions share one token source: whichever side ends first cancels the other, and
        // WhenAll returns once both loops have left.
        var tasks = new List<Task>
        {
            // Start a task to transfer data from the client to the server
            TransferWebSocketData(
                "client to server",
                clientWebSocketClientWrapper,
                serverWebSocketClientWrapper,
                linkedCts),

            // Start a task to transfer data from the server to the client
            TransferWebSocketData(
                "server to client",
                serverWebSocketClientWrapper,
                clientWebSocketClientWrapper,
                linkedCts)
        };
        await Task.WhenAll(tasks).ConfigureAwait(false);

        // Return a response result
        return new EmptyResult();
    }

    private async Task TransferWebSocketData(string name, IWebSocketWrapper source, IWebSocketWrapper destination,
        CancellationTokenSource cts)
    {
        // Messages larger than 8192 bytes arrive in several frames; EndOfMessage is passed through
        // so the destination reassembles them in order.
        var buffer = new byte[8192]; // Buffer for websocket data
        bool closed = false;

        while (!cts.IsCancellationRequested)
        {
            try
            {
                var result = await source.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token).ConfigureAwait(false);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await destination.CloseOutputAsync(result.CloseStatus.GetValueOrDefault(),
                        result.CloseStatusDescription ?? string.Empty, cts.Token).ConfigureAwait(false);
                    // Marks the close as already forwarded so the fallback NormalClosure below is
                    // not sent a second time.
                    closed = true;

                    // Cancel the other task
                    cts.Cancel();
                    break;
                }

                await destination.SendAsync(new ArraySegment<byte>(buffer, 0, result.Count), result.MessageType,
                    result.EndOfMessage, cts.Token).ConfigureAwait(false);
            }
            catch (WebSocketException ex)
            {
                _logger.LogError(ex, "{Name} WebSocketException: {Message}", name, ex.Message);
                break;
            }
            catch (OperationCanceledException ex)
            {
                _logger.LogError(ex, "{Name} OperationCanceledException: {Message}", name, ex.Message);
                break;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{Name} Exception: {Message}", name, ex.Message);
                break;
            }
        }

        // Only try to close output if not closed properly
        if (!closed)
        {
            try
            {
                // A fixed 2000 ms timeout is used because cts may already be cancelled and cannot
                // bound this final close.
                using var cancellationTokenSource = new CancellationTokenSource(2000);
                await destination.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closing", cancellationTokenSource.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{Name} Exception during closing: {Message}", name, ex.Message);
            }
        }
    }
    #endregion Websocket Requests handling


    #region "HTTP Requests helper methods"
    private static void CopyHttpMethod(HttpRequest original, HttpRequestMessage copy)
    {
        copy.Method = new HttpMethod(original.Method);
    }

    private static void CopyHeaders(HttpRequest original, HttpRequestMessage copy)
    {
        foreach (var header in original.Headers)
        {
            // TryAddWithoutValidation silently drops content headers such as Content-Type, which
            // belong on the content object; Content-Type is set in CopyContentAsync instead.
            copy.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray());
        }
    }

    private static async Task CopyContentAsync(HttpRequest original, HttpRequestMessage copy,
        CancellationToken cancellationToken)
    {
        // Ensure the original body stream is seekable
        original.EnableBuffering();

        // A body sent without a Content-Length is forwarded only when a Transfer-Encoding, for
        // example chunked, is present; otherwise it is treated as empty.
        if (original.Body is null || original.ContentLength == 0
            || (original.ContentLength is null && !original.Headers.ContainsKey("Transfer-Encoding")))
        {
            return;
        }

        original.Body.Position = 0;
        var contentStream = new MemoryStream();
        // The whole body is buffered with the default copy buffer size.
        await original.Body.CopyToAsync(contentStream, 81920, cancellationToken)
            .ConfigureAwait(false);
        contentStream.Position = 0;

        // If ContentType is not set, the content is not sent, leading to requests to endpoints rejecting because there is no body
        copy.Content = new StreamContent(contentStream);
        original.Body.Position = 0;

        if (original.ContentType != null)
        {
            copy.Content.Headers.ContentType =
                System.Net.Http.Headers.MediaTypeHeaderValue.Parse(original.ContentType);
        }
    }

    private static void CopyQueryParameters(HttpRequest original, ref Uri targetUri)
    {
        // Repeated keys keep their separate values, so a=1&a=2 is sent as a=1&a=2.
        var uri = targetUri.OriginalString;
        foreach (var q in QueryHelpers.ParseQuery(original.QueryString.Value))
        {
            foreach (var value in q.Value)
            {
                uri = QueryHelpers.AddQueryString(uri, q.Key, value);
            }
        }

        targetUri = new Uri(uri);
    }

    private static void RewriteRequestUri(HttpRequestMessage copy, Uri targetUri)
    {
        copy.RequestUri = targetUri;
        // The Host header copied from the browser would name this proxy; it is replaced with the
        // backend host.
        copy.Headers.Host = targetUri.Host;
    }
    #endregion HTTP Requests helper methods


    #region "HTTP Responses helper methods"
    private static void CopyHeaders(HttpResponseMessage original, HttpResponse copy)
    {
        foreach (var header in original.Headers)
        {
            copy.Headers[header.Key] = header.Value.ToArray();
        }
    }

    private static void CopyContentHeaders(HttpResponseMessage original, HttpResponse copy)
    {
        if (original.Content is null)
        {
            return;
        }

        foreach (var originalHeader in original.Content.Headers)
        {
            copy.Headers[originalHeader.Key] = originalHeader.Value.ToArray();
        }
    }

    private static void RemoveSecurityHeaders(HttpResponse copy)
    {
        // Remove all security headers and return the modified headers
        foreach (var key in SecurityHeaders)
        {
            copy.Headers.Remove(key);
        }
    }

    private static async Task<IActionResult> CopyStatusCodeAndContentToResultAsync(HttpResponseMessage original,
        HttpResponse copy, CancellationToken cancellationToken)
    {
        var statusCode = (int)original.StatusCode;

        // Error responses from the backend are passed on as status code only, with body and
        // content headers dropped.
        if (!original.IsSuccessStatusCode)
        {
            // Remove headers
            copy.Headers.Remove("Content-Type");
            copy.Headers.Remove("Content-Length");

            return new StatusCodeResult(statusCode);
        }

        // It does not make sense to have a body and contentheaders for a statuscode, this is purely technical from HTTP, so we avoid it
        if (original.Content is null || original.Content.Headers.ContentLength == 0)
        {
            return new StatusCodeResult(statusCode);
        }

        var contentType = original.Content.Headers.ContentType?.ToString();

        // The continuation only observes cancellation before it runs; the read itself takes no
        // token.
        var content = await original.Content.ReadAsByteArrayAsync().ContinueWith(
            (completedTask) => completedTask.GetAwaiter().GetResult(),
            cancellationToken,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default).ConfigureAwait(false);

        // Any response with a content type is returned as bytes; a response without one is
        // decoded as UTF-8 text.
        if (contentType != null)
        {
            // Return binary content with the original content type
            copy.StatusCode = statusCode;
            return new FileStreamResult(new MemoryStream(content), contentType);
        }

        return new ContentResult
        {
            StatusCode = statusCode,
            Content = System.Text.Encoding.UTF8.GetString(content),
            ContentType = original.Content.Headers.ContentType?.ToString(),
        };
    }
    #endregion HTTP Responses helper methods

    #region "Websockets helper methods"
    private static void CopyRequestHeaders(HttpRequest original, ClientWebSocketOptions copy)
    {
        if (copy == null)
        {
            return;
        }

        foreach (var header in original.Headers)
        {
            // These headers belong to the WebSocket handshake and are produced by the outgoing
            // ClientWebSocket itself, so copying them would conflict.
            if (header.Key.Equals("Connection", StringComparison.OrdinalIgnoreCase)
                || header.Key.Equals("Upgrade", StringComparison.OrdinalIgnoreCase)
                || header.Key.Equals("Host", StringComparison.OrdinalIgnoreCase)
                || header.Key.StartsWith("Sec-WebSocket", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            copy.SetRequestHeader(header.Key, header.Value);
        }
    }
    #endregion Websockets helper methods
}
