using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// IHttpClient over the framework's HttpClient: the body is copied into the response's stream
    /// and the callback gets the finished response, or the error.
    /// </summary>
    class HttpCli : IHttpClient
    {
        private readonly HttpClient m_client;

        public HttpCli(HttpClientHandler handler)
        {
            m_client = new HttpClient(handler, false);
        }

        public HttpRequestHeaders DefaultRequestHeaders => m_client.DefaultRequestHeaders;

        /// <summary>
        /// The framework takes a new timeout only before the first request; later ones keep the old.
        /// </summary>
        public void SetTimeout(TimeSpan timeout)
        {
            try
            {
                m_client.Timeout = timeout;
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void CancelPendingRequests()
        {
            m_client.CancelPendingRequests();
        }

        public void SendAsync(HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token)
        {
            _ = SendAsyncTask(request, callback, resp, token);
        }

        public async Task<AdvHttpClientResponse> SendAsyncTask(HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token)
        {
            try
            {
                HttpResponseMessage message = await m_client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
                resp.HttpResponseMessage = message;
                if (message.Content != null)
                {
                    await message.Content.CopyToAsync(resp.Stream).ConfigureAwait(false);
                    resp.BytesTransmitted = resp.Stream.Position;
                    resp.AdjustMemoryStream();
                    resp.Stream.Seek(0, System.IO.SeekOrigin.Begin);
                }
                if ((int)message.StatusCode >= 400)
                    resp.ErrorMessage = message.ReasonPhrase;
                resp.PercentDone = 100;
                if (resp.AdvHttpClient != null)
                {
                    resp.Log();
                    resp.Stream.Seek(0, System.IO.SeekOrigin.Begin);
                }
            }
            catch (Exception ex)
            {
                resp.ErrorMessage = ex.InnerException?.Message ?? ex.Message;
            }
            callback?.Invoke(resp);
            return resp;
        }

        public void Dispose()
        {
            m_client.Dispose();
        }
    }
}
