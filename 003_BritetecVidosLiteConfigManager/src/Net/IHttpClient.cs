/*
 * A disposable contract over an HTTP client: a request goes in as an HttpRequestMessage together
 * with an AdvHttpClientResponse object, and the result comes back through a callback or a Task,
 * while SetTimeout takes a TimeSpan.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public interface IHttpClient : IDisposable
    {
        HttpRequestHeaders DefaultRequestHeaders { get; }

        void SetTimeout( TimeSpan timeout );
        void CancelPendingRequests();
        void SendAsync( HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token = default );
        Task<AdvHttpClientResponse> SendAsyncTask( HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token = default );
    }
}
