/*
 * Wraps a WebSocket behind IWebSocketWrapper, forwarding send, receive and close to it and
 * disposing it along with itself. Connecting works only for a ClientWebSocket. A supplied
 * certificate callback is installed in the process-wide ServicePointManager setting only for the
 * duration of the connect, and the previous callback is then put back.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal class WebSocketWrapper : IWebSocketWrapper, IDisposable
{
    private WebSocket webSocket;
    private RemoteCertificateValidationCallback remoteCertificateValidationCallback;

    public WebSocketWrapper(WebSocket webSocket, RemoteCertificateValidationCallback remoteCertificateValidationCallback = null)
    {
        this.webSocket = webSocket;
        this.remoteCertificateValidationCallback = remoteCertificateValidationCallback;
        // Options is null when the wrapped socket is not a ClientWebSocket.
        Options = (webSocket as ClientWebSocket)?.Options;
    }

    public WebSocketWrapper(RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        : this(new ClientWebSocket(), remoteCertificateValidationCallback)
    {
    }

    public ClientWebSocketOptions Options { get; }

    public async Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
    {
        await webSocket.CloseOutputAsync(closeStatus, statusDescription, cancellationToken).ConfigureAwait(false);
    }

    public async Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
    {
        if (webSocket is not ClientWebSocket clientWebSocket)
        {
            throw new InvalidOperationException("ConnectAsync is only available for ClientWebSockets");
        }

        // The previous global callback is saved so the finally block can restore it whether the
        // connect succeeds, fails or is cancelled.
        var backup = ServicePointManager.ServerCertificateValidationCallback;
        if (remoteCertificateValidationCallback != null)
        {
            // Without a callback, the global setting is left unchanged.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(remoteCertificateValidationCallback.Invoke);
        }

        try
        {
            await clientWebSocket.ConnectAsync(uri, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            ServicePointManager.ServerCertificateValidationCallback = backup;
        }
    }

    public async Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
    {
        return await webSocket.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
    }

    public async Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
    {
        await webSocket.SendAsync(buffer, messageType, endOfMessage, cancellationToken).ConfigureAwait(false);
    }

    public void Dispose()
    {
        // Disposing the wrapper disposes the wrapped socket, so a socket passed in is not usable
        // afterwards.
        webSocket.Dispose();
    }
}
