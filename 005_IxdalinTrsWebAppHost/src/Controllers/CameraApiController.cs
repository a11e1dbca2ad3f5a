/*
 * Exposes camera operations over HTTP by handing each request to the injected camera host service
 * and turning its results into responses. Missing cameras become problem responses. Image bytes
 * are wrapped in JPEG file results. Two actions take over the connection as a WebSocket. GetStream
 * pushes packets that the service delivers through a callback and polls the client for closure.
 * EstablishRtspWebSocket pairs the client socket with a socket from the service and copies
 * messages both ways until one side ends. The request's abort token is passed to every service
 * call so that a dropped client ends the work.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.WebSockets;
using System.Text;
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Iqsight.Config.Openface.Generated.AsyncApiModels;
using Iqsight.Config.Openface.Generated.Controllers;
using Iqsight.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

public class CameraApiController : Iqsight.Config.Openface.Generated.Controllers.CameraApiController
{
    private readonly ILogger<CameraApiController> _logger;
    private readonly Interfaces.ICameraHostService _cameraApi;
    /// <summary>
    /// Size of the buffer each RelayMessages direction uses. A larger message arrives over several
    /// receives, and its EndOfMessage flags are forwarded unchanged.
    /// </summary>
    private const uint MaxWebSocketMessageSize = 2048;

    public CameraApiController(ILogger<CameraApiController> logger, Interfaces.ICameraHostService cameraApi)
    {
        _logger = logger;
        _cameraApi = cameraApi;
    }

    public override async Task<IActionResult> GetCamera([FromRoute(Name = "cameraId"), Required] Guid cameraId)
    {
        var camera = await _cameraApi.GetCameraAsync(cameraId, HttpContext.RequestAborted).ConfigureAwait(false);
        // A null result from the service is the only not-found signal here.
        if (camera is null) { return this.CameraNotFoundProblem(cameraId); }
        return Ok(camera);
    }

    // Chance of shape change.
    public override async Task<IActionResult> GetCameras()
    {
        // The service's grouped result is returned as is, so the response shape follows the
        // service.
        var groups = await _cameraApi.GetGroupedCamerasAsync(HttpContext.RequestAborted).ConfigureAwait(false);
        return Ok(groups);
    }

    // Obsolete. Was used for face metadata configuration
    public override Task<IActionResult> GetConfig([FromRoute(Name = "cameraId"), Required] Guid cameraId)
        => Task.FromResult(this.NotImplementedProblem(nameof(GetConfig)));

    // Return JPEG image bytes
    public override async Task<IActionResult> GetSnapshot([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromQuery(Name = "width")] int? width)
    {
        // With no width in the query, the snapshot is requested at a maximum width of 320;
        // "?width=640" passes 640.
        int maxWidth = width ?? 320;
        var bytes = await _cameraApi.GetSnapshotAsync(cameraId, maxWidth, HttpContext.RequestAborted).ConfigureAwait(false);
        if (bytes is null)
        {
            return this.CameraNotFoundProblem(cameraId);
        }

        // The stream wraps the returned array, and FileStreamResult disposes it after writing the
        // body.
        var ms = new MemoryStream(bytes);
        return new FileStreamResult(ms, "image/jpeg");
    }

    // Carry SRTP data over a WebSocket. This should be binary only.
    // The controller will need to handle all the plumbing, e.g., HttpContext.WebSockets.AcceptWebSocketAsync();
    public override async Task<IActionResult> GetStream([FromRoute(Name = "cameraId"), Required] Guid cameraId)
    {
        // Runs before the upgrade check, so a plain HTTP request for an unknown camera gets
        // not-found rather than bad request.
        var camera = await _cameraApi.GetCameraAsync(cameraId, HttpContext.RequestAborted).ConfigureAwait(false);
        if (camera == null) { return this.CameraNotFoundProblem(cameraId); }

        // Ensure this is a WebSocket request
        if (!HttpContext.WebSockets.IsWebSocketRequest)
        {
            return this.BadRequestProblem("Must be a WebSocket request");
        }

        _logger.LogInformation("Establishing WebSocket connection");
        // Linked to RequestAborted so that a client abort, a failed packet send or a received
        // Close all stop the same loop and pending sends.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(HttpContext.RequestAborted);
        // Holds the service's subscription so that the finally block can end packet delivery
        // however the method exits.
        IDisposable? stream = null;
        try
        {
            using WebSocket webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync().ConfigureAwait(true);

            // Send the initial in-band text message with capabilities.
            // This guard rail helps to ensure we don't spend compute resources on unsupported stream types
            byte[] capability = Encoding.UTF8.GetBytes(StreamCapability.srtp999.GetValue() ?? string.Empty);
            // Sent before subscribing, so the client learns the stream type before any binary
            // packet arrives.
            await webSocket.SendAsync(new ArraySegment<byte>(capability), WebSocketMessageType.Text, endOfMessage: true, cts.Token).ConfigureAwait(false);

            _logger.LogInformation("Established WebSocket connection");
            stream = await _cameraApi.GetStreamAsync(cameraId, async rtpPacket =>
            {
                // The callback may still run after the client has gone. Cancelling here ends the
                // receive loop below on its next check or pending await.
                if (webSocket.State != WebSocketState.Open)
                {
                    _logger.LogWarning("WebSocket not open");
                    cts.Cancel();
                    return;
                }

                try
                {
                    await webSocket.SendAsync(new ArraySegment<byte>(rtpPacket), WebSocketMessageType.Binary, endOfMessage: true, cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // nop
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Could not send data via WebSocket");
                    // Any send failure other than cancellation stops the whole session rather than
                    // dropping one packet.
                    cts.Cancel();
                }
            }, cts.Token).ConfigureAwait(false);

            // A null subscription is treated as an unknown camera.
            if (stream == null) { return this.CameraNotFoundProblem(cameraId); }

            // This loop does not forward client data. Its job is to notice a Close message or a
            // closed or aborted socket. It waits one second between checks, and while it waits,
            // packets keep flowing through the callback.
            while (!cts.IsCancellationRequested)
            {
                _logger.LogInformation("Checking WebSocket state: {State}", webSocket.State);

                // Receive WebSocket messages
                var result = await webSocket.ReceiveAsync(new ArraySegment<byte>([]), cts.Token).ConfigureAwait(false);
                _logger.LogInformation("Received message with type {Type} and {Count} bytes", result.MessageType, result.Count);
                if (result.MessageType == WebSocketMessageType.Close || webSocket.State == WebSocketState.Closed || webSocket.State == WebSocketState.Aborted)
                {
                    _logger.LogInformation("Closing WebSocket connection");
                    cts.Cancel();
                }
                // Once cts is cancelled, this delay or the next receive throws
                // OperationCanceledException, which the handlers below absorb.
                await Task.Delay(1000, cts.Token).ConfigureAwait(false);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Runs on every exit path, including cancellation, so the service stops calling the
            // packet callback after the socket is disposed.
            stream?.Dispose();
        }

        // The connection has already been upgraded and used, so no further result body is written.
        return new EmptyResult();
    }

    // Carry RTSP data over a WebSocket, e.g., as defined by "tcp_relay" in the MCP spec. This will carry text and binary data.
    public override async Task<IActionResult> EstablishRtspWebSocket([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromHeader(Name = "Upgrade")] string? upgrade, [FromHeader(Name = "Connection")] string? connection)
    {
        var camera = await _cameraApi.GetCameraAsync(cameraId, HttpContext.RequestAborted).ConfigureAwait(false);
        if (camera == null) { return this.CameraNotFoundProblem(cameraId); }

        // Ensure this is a WebSocket request
        if (!HttpContext.WebSockets.IsWebSocketRequest)
        {
            return this.BadRequestProblem("Must be a WebSocket request");
        }

        _logger.LogInformation("Establishing WebSocket connection");
        using var cts = new CancellationTokenSource();
        using WebSocket webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync().ConfigureAwait(true);
        using WebSocket? cameraSocket = await _cameraApi.GetRtspWebSocket(cameraId, HttpContext.RequestAborted).ConfigureAwait(false);

        if (cameraSocket == null)
        {
            // The client socket has already been accepted at this point, so this problem result is
            // produced after the upgrade.
            return this.WebSocketProblem(cameraId, "Camera WebSocket not created");
        }
        if (cameraSocket.State != WebSocketState.Open)
        {
            return this.WebSocketProblem(cameraId, "Camera WebSocket not open");
        }

        // Both directions run at once and share the request's abort token. WhenAll returns only
        // after each relay has stopped, and then both sockets are disposed by their using
        // declarations.
        Task forwardClientToCamera = RelayMessages(webSocket, cameraSocket, HttpContext.RequestAborted);
        Task forwardCameraToClient = RelayMessages(cameraSocket, webSocket, HttpContext.RequestAborted);
        await Task.WhenAll(forwardClientToCamera, forwardCameraToClient).ConfigureAwait(true);

        return new EmptyResult();
    }

    // Obsolete. Was used for face metadata configuration
    public override Task<IActionResult> ResetConfig([FromRoute(Name = "cameraId"), Required] Guid cameraId)
        => Task.FromResult(this.NotImplementedProblem(nameof(ResetConfig)));

    // Chance of shape and content change.
    public override async Task<IActionResult> SendRcp([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromQuery(Name = "rcpOpcode"), Required, RegularExpression(@"^0x[0-9A-Fa-f]+$")] string rcpOpcode, [FromQuery(Name = "rcpNum")] int? rcpNum, Stream body)
    {
        // The regular expression on the parameter ensures the form 0x followed by hex digits. For
        // example, "0x1A" converts to 26.
        uint rcpOpCodeUInt = Convert.ToUInt32(rcpOpcode, 16);
        Task<byte[]?> commandResponseTask = _cameraApi.SendRcpCommandAsync(cameraId, rcpOpCodeUInt, rcpNum, body, HttpContext.RequestAborted);
        try
        {
            # pragma warning disable CA1031 // Do not catch general exception types
            byte[]? commandResponse = await commandResponseTask.ConfigureAwait(false);
            // An empty response and a missing response both give 204 rather than an empty file.
            if (commandResponse == null || commandResponse.Length == 0) { return NoContent(); }
            var stream = new MemoryStream(commandResponse);
            return new FileStreamResult(stream, "application/octet-stream");
        }
        catch (CameraNotFoundException)
        {
            // Each service exception type maps to its own status: CameraNotFoundException gives
            // not-found, InvalidOperationException gives bad request with its message, and
            // anything else gives a 500 problem.
            return this.CameraNotFoundProblem(cameraId);
        }
        catch (InvalidOperationException ex)
        {
            return this.BadRequestProblem(ex.Message);
        }
        catch (Exception ex)
        {
            return this.InternalServerErrorProblem(ex);
        }
    }

    // Chance of shape and content change.
    public override Task<IActionResult> UpdateConfig([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromBody] CameraConfig? cameraConfig)
        => Task.FromResult(this.NotImplementedProblem(nameof(UpdateConfig)));

    /// <summary>
    /// Copies messages from source to destination, one receive at a time. Each chunk keeps its
    /// message type and end-of-message flag. The loop ends when either socket leaves the Open
    /// state, the token is cancelled, a Close arrives (which is passed on as a normal closure), or
    /// an error occurs. On error, it tries to close the destination with InternalServerError and
    /// logs any failure of that close.
    /// </summary>
    private async Task RelayMessages(WebSocket source, WebSocket destination, CancellationToken ct)
    {
        // The buffer is reused for every receive, so each chunk is sent before the next receive
        // overwrites it.
        byte[] buffer = new byte[MaxWebSocketMessageSize];
        while (source.State == WebSocketState.Open && destination.State == WebSocketState.Open && !ct.IsCancellationRequested)
        {
            try
            {
                var result = await source.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(true);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await destination.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed", ct).ConfigureAwait(true);
                    break;
                }
                else
                {
                    // Only the received Count bytes are sent. For example, a 5000-byte message
                    // crosses as chunks of 2048, 2048 and 904 bytes, and only the last one is
                    // marked EndOfMessage.
                    await destination.SendAsync(new ArraySegment<byte>(buffer, 0, result.Count), result.MessageType, result.EndOfMessage, ct).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "WebSocket relay error: closing upstream connection.");
                try
                {
                    if (destination.State == WebSocketState.Open)
                    {
                        await destination.CloseAsync(WebSocketCloseStatus.InternalServerError, "Upstream error", ct).ConfigureAwait(true);
                    }
                }
                catch (Exception closeEx)
                {
                    _logger.LogError(closeEx, "Error closing upstream WebSocket after relay failure.");
                }
                break;
            }
        }
    }

    public override async Task<IActionResult> GetDeviceImage([FromRoute(Name = "cameraId"), Required] Guid cameraId)
    {
        // Follows the same pattern as GetSnapshot: a null result means not-found, otherwise the
        // bytes are served as JPEG.
        var bytes = await _cameraApi.GetDeviceImageAsync(cameraId, HttpContext.RequestAborted).ConfigureAwait(false);
        if (bytes is null)
        {
            return this.CameraNotFoundProblem(cameraId);
        }

        var ms = new MemoryStream(bytes);
        return new FileStreamResult(ms, "image/jpeg");
    }
}
