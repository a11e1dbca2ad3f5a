/*
 * Sends HTTP requests to a device over an RCP connection and returns the answers through
 * AdvHttpClientResponse callbacks. SendAsync turns the request into an HTTP/1.1 header block plus
 * body and hands it to the RcpClient, with a RequestData object as the state of that exchange.
 * CallbackWrite receives each reply part. It parses headers and appends body bytes through
 * RequestData. It also decides whether to finish, fail, retry once, or answer a Basic challenge.
 * RequestData pairs each request with a TimeoutProtection whose lock both the reply path and the
 * timeout watcher take, so a request reports its final result at most once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Security;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// The RcpClient is replaced by InitNewClient whenever the connection must start fresh. This
    /// happens on an HTTP method change, when ExpectContinue is set, and on an authentication
    /// challenge.
    /// </summary>
    class RcpHttpClient : IHttpClient, IDisposable
    {
        private RcpClient m_rcpClient;
        private RcppDevice m_device = null;
        /// <summary>
        /// Opcode for the request carrying the header block and, unless ExpectContinue is set, the
        /// body. OpHttpData carries a body sent later, after a status 100 reply.
        /// </summary>
        private const OpCode OpHTTP = (OpCode)0xFFFF0020;
        private const OpCode OpHttpData = (OpCode)0xFFFF0022;
        HttpClientHandler m_handler;
        /// <summary>
        /// Added to a request message when it is resent. Its presence stops a second retry and a
        /// second authentication attempt.
        /// </summary>
        const string retryHeader = "btcm-retry";
        private const int undefinedContentLength = -1;

        public HttpRequestHeaders DefaultRequestHeaders { get; set; }

        public HttpClientHandler HttpClientHandler => m_handler;

        /// <summary>
        /// Also used as the RCP request timeout in milliseconds. The default is 10 seconds.
        /// </summary>
        private TimeSpan Timeout { get; set; } = new TimeSpan(0, 0, 10);

        public void SetTimeout(TimeSpan timeout)
        {
            Timeout = timeout;
            // The live check interval is set in whole seconds, so a 2.7 s timeout gives 2. The
            // constructor starts it at 0.
            m_rcpClient?.setLiveCheckInterval((int)timeout.TotalSeconds);
        }

        /// <summary>
        /// Requests in flight, guarded by locking the list itself. Entries are removed when their
        /// response callback runs.
        /// </summary>
        List<RequestData> m_active = new List<RequestData>();

        /// <summary>
        /// Holds the state of one request, from sending until it completes, fails or is cancelled.
        /// Once resetResponse clears m_response, Finished is true and every further reply part is
        /// ignored.
        /// </summary>
        class RequestData
        {
            TimeoutProtection m_tp;
            HttpRequestMessage m_message;
            AdvHttpClientResponse m_response;
            AdvHttpClient.Response m_callback;
            CancellationToken m_token;
            Task m_task;
            RcpHttpClient m_client;
            public Stream stream = null;
            public bool Finished => m_response == null;
            public HttpRequestMessage Message => m_message;
            public TimeoutProtection TimeoutProtection => m_tp;
            public AdvHttpClientResponse Response => m_response;
            public RcpClient Client => m_client.m_rcpClient;
            private CancellationTokenSource m_cts = new CancellationTokenSource();
            /// <summary>
            /// The Content-Length of the response as parsed from its headers. It stays -1 when the
            /// header is absent.
            /// </summary>
            public int responseLength = -1;

            public RequestData(RcpHttpClient client, AdvHttpClientResponse response, HttpRequestMessage message, AdvHttpClient.Response callback, TimeoutProtection tp)
            {
                m_client = client;
                m_response = response;
                m_callback = callback;
                m_tp = tp;
                m_message = message;
                m_token = tp.GetCancellationToken();
                m_response.HttpResponseMessage = new HttpResponseMessage() { RequestMessage = message };
                // The watcher waits on two handles: the timeout token of the TimeoutProtection and
                // this object's own source, which is cancelled by Cancel or resetResponse.
                var waitHandles = new[] { tp.GetCancellationToken().WaitHandle, m_cts.Token.WaitHandle };
                m_task = Task.Run(() =>
                {
                    WaitHandle.WaitAny(waitHandles);
                    // If the own source fired, the request ended or was cancelled and nothing is
                    // reported. Otherwise the timeout elapsed first, and a RequestTimeout result
                    // is sent under the same lock CallbackWrite uses.
                    if (waitHandles[1].WaitOne(0))
                    {
                        // Cancelled
                        return;
                    }
                    // Timeout happened
                    sendLocked(HttpStatusCode.RequestTimeout, "Connection time outed.");
                }, m_cts.Token);
            }

            /// <summary>
            /// Only stops the watcher and makes Cancelled true. No callback is made, and later
            /// reply parts are dropped.
            /// </summary>
            public void Cancel()
            {
                m_cts?.Cancel();
            }

            internal bool Cancelled()
            {
                if (m_token.IsCancellationRequested)
                    return true;
                var cancelSource = m_cts;
                if (cancelSource != null)
                    return cancelSource.IsCancellationRequested;
                return false;
            }

            /// <summary>
            /// Takes the TimeoutProtection lock so an error result cannot interleave with
            /// CallbackWrite. It does nothing once the request has been reset, because m_tp is then
            /// null.
            /// </summary>
            public void sendLocked(HttpStatusCode status, string error)
            {
                if (m_tp == null)
                    return;
                lock (m_tp)
                {
                    send(status, error);
                }
            }

            /// <summary>
            /// Reports the error only if no result was reported yet. It then resets, so a second
            /// call has no effect.
            /// </summary>
            public void send(HttpStatusCode status, string error)
            {
                if (m_response != null)
                {
                    m_response.ErrorMessage = error;
                    doCallback();
                }
                resetResponse();
            }

            /// <summary>
            /// The response stream is disposed right after the callback returns, so the callback
            /// must read it before returning.
            /// </summary>
            private void doCallback()
            {
                if (m_callback != null)
                {
                    m_callback(m_response);
                    m_response.Stream.Dispose();
                };
            }

            /// <summary>
            /// Sets progress to 100 and rewinds the stream before logging. It rewinds again after
            /// logging, so the callback reads the body from its start.
            /// </summary>
            public void done()
            {
                if (Cancelled()) return;
                if (m_response != null)
                {
                    m_response.PercentDone = 100;
                    m_response.AdjustMemoryStream();
                    m_response.Stream.Flush();
                    m_response.Stream.Seek(0, SeekOrigin.Begin);
                    m_response.Log();
                    m_response.Stream.Seek(0, SeekOrigin.Begin);
                    doCallback();
                }
                resetResponse();
            }

            /// <summary>
            /// Clears the response, which marks the request Finished. It disposes the message and
            /// TimeoutProtection and cancels the watcher task.
            /// </summary>
            private void resetResponse()
            {
                m_response = null;
                try
                {
                    m_message?.Dispose();
                }
                catch
                {
                }
                m_message = null;

                m_cts?.Cancel();
                m_cts = null;
                m_tp?.Dispose();
                m_tp = null;
            }

            /// <summary>
            /// Copies the request's state into a closure and rewinds the response for a fresh
            /// transfer. It clears m_response so this RequestData reports nothing more. After one
            /// second, SendAsync runs again with the same message, which now carries the retry
            /// header and gets a new RequestData.
            /// </summary>
            public void retrySendAsync()
            {
                Action retrySendAsync = null;
                if(Cancelled())return;
                if (m_response!=null)
                {
                    // Prepare to retry
                    var clinet = m_client;
                    var callback = m_callback;
                    var response = m_response;
                    var token = m_token;
                    var message = m_message;
                    m_response.BytesTransmitted = 0;
                    m_response.PercentDone = 0;
                    m_response.Stream?.Seek(0, SeekOrigin.Begin);
                    retrySendAsync = () =>
                    {
                        clinet.SendAsync(message, callback, response, token);
                    };
                }
                m_response = null; // No response callback
                if (m_message != null) m_message.Headers.Add(retryHeader, "true");
                if (retrySendAsync!=null)
                {
                    // Delay 1 sec and retry again
                    Task.Delay(1000).ContinueWith((t) =>
                    {
                        retrySendAsync();
                    });
                }
            }

            /// <summary>
            /// Appends body bytes to the response stream and updates the progress. A false return
            /// carries an error text for the caller to report.
            /// </summary>
            public bool tryWrite(byte[] buffer, int offset, int count, out string error)
            {
                int contentLength = responseLength;
                error = null;
                if (Cancelled())
                {
                    error = new OperationCanceledException().Message;
                    return false;
                }
                if (m_response != null)
                {
                    if (!m_response.TransferAllowed(count))
                    {
                        error = PayloadTooLarge;
                        return false;
                    }
                    try
                    {
                        m_response.Stream?.Write(buffer, offset, count);
                    }
                    catch(Exception ex)
                    {
                        error = ex.Message;
                        return false;
                    }

                    m_response.BytesTransmitted += count;

                    // Without a known length, progress is estimated against twice the bytes so
                    // far, so it stays at 50. With a length of 10000 and 2500 bytes received,
                    // progress is 25.
                    if (contentLength<0) contentLength = (int)m_response.BytesTransmitted * 2;

                    m_response.PercentDone = (int)(m_response.BytesTransmitted * 100 / contentLength);
                    // At 100 no progress callback is made here. The final callback comes from
                    // done.
                    if (m_response.PercentDone < 100)
                    {
                        // Keep calling back while transfering
                        m_callback?.Invoke(m_response);
                    }
                }
                return true;
            }

        }

        /// <summary>
        /// Shared by all instances and incremented for each replacement client. The first
        /// replacement gets 1, because the constructor uses 0.
        /// </summary>
        static uint sessionId = 0;

        internal void InitNewClient()
        {
            m_rcpClient = new RcpClient(m_rcpClient, ++sessionId);
        }

        static readonly string PayloadTooLarge = "Payload too large";

        /// <summary>
        /// Only the RcppDevice form of the device is kept. It is used for certificate checks and
        /// Basic authentication. Credentials and the "/http1" endpoint come from the device URL.
        /// </summary>
        public RcpHttpClient(HttpClientHandler handler, IDevice dev)
        {
            m_handler = handler;
            m_device = dev as RcppDevice;
            DefaultRequestHeaders = new HttpRequestMessage().Headers;
            m_rcpClient = new RcpClient(dev.HttpUrl + "/http1", new NetworkCredential(dev.URL.Username, dev.URL.SecurePassword), 0);
            m_rcpClient.setLiveCheckInterval(0);
            try
            {
                // A host that the header rejects is logged, and the client is still created
                // without it.
                DefaultRequestHeaders.Host = dev.URL.Host;
            }
            catch(Exception ex)
            {
                CmLog.Log(LoggingType.Error, "Error setting RcpHttpClient DefaultRequestHeaders Host: " + dev.URL.Host + " " + ex.Message);
            }
            DefaultRequestHeaders.Add("Connection", "Keep-Alive");
            // Sets ExpectContinue to false explicitly, because SendAsync reads
            // ExpectContinue.Value.
            DefaultRequestHeaders.ExpectContinue = false;
        }


        /// <summary>
        /// After this call Client is null, so later SendAsync calls report BadRequest instead of
        /// sending.
        /// </summary>
        public void Dispose()
        {
            m_rcpClient?.disconnect();
            m_rcpClient = null;
        }

        // Before HttpClient is distroyed make sure we are done with the rcp object

        public void CancelPendingRequests()
        {
            m_rcpClient?.disconnect();
            lock (m_active)
            {
                foreach (var data in m_active)
                    data.Cancel();
            }
        }

        /// <summary>
        /// Runs a full collection, waits for finalizers, and collects again to reclaim objects
        /// those finalizers freed.
        /// </summary>
        void GCCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }


        AuthHeader BasicAuthHeader()
        {
            var ah = AuthHeader.BasicAuthHeader(m_device);
            GCCollect();
            return ah;
        }

        /// <summary>
        /// AdvStreamContent is sent from its own stream. Any other content is copied synchronously
        /// into a rewound MemoryStream, so its Length can fill Content-Length.
        /// </summary>
        private Stream GetRequestContent(HttpRequestMessage req)
        {
            if (req.Content == null)
                return null;
            if (req.Content is AdvStreamContent)
                return (req.Content as AdvStreamContent).Stream;
            var stream = new MemoryStream();
            req.Content.CopyToAsync(stream).GetAwaiter().GetResult();
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// The method of the previous request. A different method on the next request forces a new
        /// RcpClient.
        /// </summary>
        HttpMethod lastMethod;

        /// <summary>As SendAsync; the task ends with the completed response.</summary>
        public Task<AdvHttpClientResponse> SendAsyncTask(HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse response, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<AdvHttpClientResponse>();
            if (token.IsCancellationRequested)
                tcs.TrySetCanceled();
            else
                SendAsync(request, r =>
                {
                    callback?.Invoke(r);
                    if (r.Completed)
                        tcs.TrySetResult(r);
                }, response, token);
            return tcs.Task;
        }

        public void SendAsync(HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse response, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            // The TimeoutProtection starts the timeout for this request and records whether a
            // completed response was already delivered.
            var tp = new TimeoutProtection(Timeout, token, callback, response);
            RequestData rd = null;
            // Wraps the caller's callback. Each call removes the request from m_active. Once a
            // Completed response has passed, further responses are not forwarded.
            rd = new RequestData(this, response, request, (r) =>
            {
                lock (m_active)
                    m_active.Remove(rd);
                if (!tp.ResponseSend)
                    callback?.Invoke(r);
                if (r.Completed)
                    tp.ResponseSend = true;
            }, tp);
            lock (m_active)
                m_active.Add(rd);
            if (rd.Client == null)
            {
                rd.sendLocked(HttpStatusCode.BadRequest, "Secure connection required");
                return;
            }

            // Only POST and PUT send a body. For other methods rd.stream stays null and no
            // Content-Length is written.
            if (request.Method == HttpMethod.Post || request.Method == HttpMethod.Put)
                rd.stream = GetRequestContent(request);

            // Builds a request line such as "GET /path?x=1 HTTP/1.1", followed by the content
            // headers and the default headers, each ending in CR LF.
            var headerString = new StringBuilder();
            headerString.Append(request.Method);
            headerString.Append(' ');
            try
            {
                headerString.Append(request.RequestUri.PathAndQuery);
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, "RcpHttpClient.SendAsync: " + ex.Message);
                rd.sendLocked(HttpStatusCode.BadRequest, ex.Message);
                return;
            }
            headerString.Append(" HTTP/1.1\r\n");

            if (rd.stream != null)
            {
                AppendHeader(headerString, "Content-Length", rd.stream.Length.ToString());
                if (request.Content.Headers.ContentType != null)
                    AppendHeader(headerString, "Content-Type", request.Content.Headers.ContentType.ToString());
                // With ExpectContinue the body is held back. CallbackWrite sends it when status
                // 100 arrives.
                if (DefaultRequestHeaders.ExpectContinue.Value)
                {
                    InitNewClient();
                }
            }
            if (lastMethod != null && lastMethod != request.Method)
            {
                // New request method only
                // Reset connnection after a method change
                InitNewClient();
            }
            lastMethod = request.Method;
            foreach (var header in DefaultRequestHeaders)
            {
                string value = string.Join(" ", header.Value);
                // A Basic Authorization header is refused unless the scheme is https, and the
                // request fails with BadRequest.
                if (header.Key == "Authorization" && value.StartsWith("Basic") && request.RequestUri.Scheme != "https")
                {
                    rd.sendLocked(HttpStatusCode.BadRequest, "Secure connection required");
                    return;
                }
                AppendHeader(headerString, header.Key, string.Join(" ", value));
            }
            headerString.Append("\r\n");

            string hs = headerString.ToString();
            // The header text is copied into the RCP stream. Then the byte copy is cleared and the
            // string is passed to Overwrite.
            var b = Encoding.ASCII.GetBytes(hs);
            var h = new RcpOutputStream();
            h.write(b, 0, b.Length);
            Array.Clear(b, 0, b.Length);
            hs.Overwrite();
            if (!DefaultRequestHeaders.ExpectContinue.Value)
            {
                if (rd.stream != null)
                {
                    int count = 0;
                    var bBuffer = new byte[1024];
                    // Appends the whole body after the headers in 1024-byte chunks until Read
                    // returns 0.
                    do
                    {
                        count = rd.stream.Read(bBuffer, 0, bBuffer.Length);
                        if (count > 0)
                            h.write(bBuffer, 0, count);
                    } while (count > 0);
                }
            }

            // The reply parts come back through CallbackWrite with rd as the state object.
            rd.Client.sendRequest(
                (int)Timeout.TotalMilliseconds,
                OpHTTP,
                h,
                CallbackWrite,
                rd);
        }

        /// <summary>
        /// Runs for each reply part. A non-zero status marks a part that begins with HTTP headers,
        /// or an error. A zero status marks a part that carries only further body bytes. Action
        /// 0x81 means more parts follow, and any other value ends the response.
        /// </summary>
        void CallbackWrite(object o, RcpHeader h, RcpInputStream p)
        {
            if (!(o is RequestData rd)) return;
            if (rd.Cancelled()) return;
            var req = rd.Message;
            var tp = rd.TimeoutProtection;
            var resp = rd.Response;

            if (rd.Finished)
                return;
            // The certificate check runs on every reply part, before any data is read.
            if (!CheckCert(req))
            {
                rd.sendLocked(HttpStatusCode.HttpVersionNotSupported, "Connection to this device is not secure.");
                return;
            }

            int rem = p.available();
            byte[] data = new byte[rem];
            if (rem > 0)
            {
                p.read(data, 0, rem);
            }

            // Timeout protection reset
            tp.ResetTimeout();

            lock (tp)
            {
                // Checked again inside the lock, because the timeout watcher may have finished the
                // request while this part was being read.
                if (rd.Finished)
                    return;
                if (h.status != 0)
                {
                    // A status 100 answer to a request with a body sends that body now under
                    // OpHttpData. The final answer arrives in a later callback.
                    if (h.status == 100 && rd.stream != null)
                    {
                        // We could send back data in this case
                        var h2 = new RcpOutputStream();
                        int count = 0;
                        var bBuffer = new byte[1024];
                        do
                        {
                            count = rd.stream.Read(bBuffer, 0, bBuffer.Length);
                            if (count > 0)
                                h2.write(bBuffer, 0, count);
                        } while (count > 0);
                        rd.Client.sendRequest((int)Timeout.TotalMilliseconds, OpHttpData, h2);
                        return;
                    }

                    // Error Connecting
                    resp.HttpResponseMessage.StatusCode = (HttpStatusCode)(h.status == 0x101 ? 0x198 : h.status);
                    // 0x0101 connection is closed.

                    // Depending on the http verb send again
                    if (h.status >= 0x0101 && h.status <= 0x0144)
                    {
                        // With no Content-Length, or with all announced bytes received, a closed
                        // connection on a GET counts as a normal end. It is treated as 200, and
                        // the headers are parsed below.
                        bool done = rd.responseLength == -1 || rd.responseLength == resp.BytesTransmitted;
                        // connection is closed. start new connection
                        if (rd.Message.Method == HttpMethod.Get && done)
                        {
                            resp.ErrorMessage = null;
                            resp.HttpResponseMessage.StatusCode = HttpStatusCode.OK;
                        }
                        else
                        {
                            //Only retry once
                            if (!req.Headers.Contains(retryHeader))
                            {
                                rd.retrySendAsync();
                                return;
                            }
                            else
                            {
                                rd.send(HttpStatusCode.ServiceUnavailable, RcppDevice.GetErrorString(h.status, 0));
                                return;
                            }
                        }

                    }


                    // Header lines are split on LF, so each line keeps its trailing CR. Indx adds
                    // the line length plus one per line, the blank line included, so it ends at
                    // the first body byte. For "HTTP/1.1 200 OK\r" and then "\r", Indx is 16+1+1+1
                    // = 19.
                    string[] headerLines = Encoding.ASCII.GetString(data).Split('\n');
                    int Indx = 0;
                    foreach (var headerLine in headerLines)
                    {
                        Indx += headerLine.Length + 1;
                        // The blank line, left as just "\r", ends the headers. The status line has
                        // no colon and is skipped.
                        if (headerLine.Length < 2)
                            break;  // We are done
                        // Cut at the first :
                        int pos = headerLine.IndexOf(':');

                        var IgnoreHeaders = new List<string>()
                        {
                            "Server",
                            "WWW-Authenticate",
                            "Connection",
                            "Accept-Ranges",
                            "Expires",
                            "Cache-Control"
                        };

                        if (pos > 0)
                        {
                            int d = pos + 1;
                            string name = headerLine.Substring(0, pos);
                            // The length passed to Substring drops the trailing CR. For
                            // "Content-Length: 42\r" the colon is at 14 and 3 characters from 15
                            // give " 42", which trims to "42".
                            string val = headerLine.Substring(d, headerLine.Length - (1 + d)).Trim();
                            if (resp.HttpResponseMessage.Headers != null)
                                resp.HttpResponseMessage.Headers.TryAddWithoutValidation(name, val);
                            if (resp.HttpResponseMessage.Content == null)
                                resp.HttpResponseMessage.Content = new ByteArrayContent(new byte[0]);
                            // Every header goes to the response headers. Only headers outside
                            // IgnoreHeaders are also copied to the content headers, and failures
                            // there are ignored.
                            if (!IgnoreHeaders.Contains(name) && resp.HttpResponseMessage.Content.Headers != null)
                            {
                                try
                                {
                                    resp.HttpResponseMessage.Content.Headers.TryAddWithoutValidation(name, val);
                                }
                                catch
                                {

                                }
                            }
                        }
                        if (pos > 0 && string.Compare("content-length", headerLine.Substring(0, pos), true) == 0)
                        {
                            // A value that does not parse sets responseLength to 0.
                            int.TryParse(headerLine.Substring(pos + 1).Trim(), out rd.responseLength);
                        }

                        // On a Basic challenge, if the request had no Authorization header and has
                        // not been retried, a Basic header is built from the device. It is set as
                        // a default header on a fresh client, and the request is sent again. Over
                        // non-https the request fails instead.
                        if (h.status == 401 && headerLine.StartsWith("WWW-Authenticate: Basic"))
                        {
                            if (!req.Headers.Contains("Authorization"))
                            {
                                if (!req.Headers.Contains(retryHeader))
                                {
                                    var ah = BasicAuthHeader();
                                    if (ah.Scheme == AuthenticationSchemes.Basic.ToString() && req.RequestUri.Scheme != "https")
                                    {
                                        rd.sendLocked(HttpStatusCode.BadRequest, "Secure connection required");
                                        return;
                                    }

                                    // On Server Challenge
                                    InitNewClient();
                                    DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(ah.Scheme, ah.Content.GetString());
                                    rd.retrySendAsync();
                                    return;
                                }
                                else
                                {
                                    rd.send(HttpStatusCode.ServiceUnavailable, RcppDevice.GetErrorString(h.status, 0));
                                    return;
                                }

                            }
                        }
                    }

                    // Body bytes that follow the headers in the same part are written from Indx.
                    if (rem > Indx)
                    {
                        string ErrorMessage;
                        if (!rd.tryWrite(data, Indx, rem - Indx, out ErrorMessage))
                        {
                            rd.send(HttpStatusCode.InternalServerError, ErrorMessage);
                            return;
                        }
                    }

                    // The part has been used up here, so the following block does not write it a
                    // second time.
                    rem = 0;
                }
                // Reached only for status 0, where the whole part is body.
                if (rem > 0)
                {
                    string ErrorMessage;
                    if (!rd.tryWrite(data, 0, rem, out ErrorMessage))
                    {
                        rd.send(HttpStatusCode.InternalServerError, ErrorMessage);
                        return;
                    }
                }
                if (h.action != 0x81)
                {
                    // SplitMessage 0x81
                    if ((int)resp.HttpResponseMessage.StatusCode >= 400)
                    {
                        resp.ErrorMessage = resp.HttpResponseMessage.ReasonPhrase;
                    }
                    rd.done();
                }
            }
        }



        private void AppendHeader(StringBuilder sb, String name, string value)
        {
            sb.AppendFormat("{0}: ", name);
            // HTTP ends header lines with CR LF, also where the platform's new line is LF alone (Mono).
            sb.Append(value).Append("\r\n");
        }

        /// <summary>
        /// Plain HTTP passes unless the encryption setting requires encrypted connections. For
        /// https, the policy error defaults to a name mismatch when there is no RcppDevice. A
        /// custom validation callback on the handler gets a chain built with every verification
        /// flag set and no revocation check, and its answer decides. Without such a callback, only
        /// a policy result of None passes.
        /// </summary>
        private bool CheckCert(HttpRequestMessage req)
        {
            if (req.RequestUri.Scheme != "https")
                return CMSecurity.EncryptConnection != CMSecurity.EncryptionEn.Required;
            var certs = m_rcpClient.GetRemoteCertificates();
            var sslPolicyError = SslPolicyErrors.RemoteCertificateNameMismatch;
            if (m_device != null)
            {
                sslPolicyError = m_device.SslPolicyError(certs.FirstOrDefault());
            }

            if (m_handler != null && m_handler.ServerCertificateCustomValidationCallback != null)
            {

                var chain = new X509Chain();
                if (certs.Count > 0)
                {
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.ExtraStore.AddRange(certs.ToArray());
                    chain.Build(certs.FirstOrDefault());
                }
                return m_handler.ServerCertificateCustomValidationCallback(req, certs.FirstOrDefault(), chain, sslPolicyError);
            }
            return sslPolicyError == SslPolicyErrors.None;
        }

    }
}
