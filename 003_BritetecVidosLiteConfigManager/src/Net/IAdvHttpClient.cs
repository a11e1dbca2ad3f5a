/*
 * A contract for an asynchronous HTTP client. Each request call takes an AdvHttpClient.Response
 * callback, and the SendAsyncTask overloads also return a Task of AdvHttpClientResponse. Most
 * calls also accept a userToken object, a response Stream and a CancellationToken, all optional
 * except where an overload lists them without defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// provides access to the common http client functionalities
    /// </summary>
    public interface IAdvHttpClient
    {
        CookieContainer CookieContainer { get; }
        /// <summary>
        /// ExpectContinue and Timeout are write-only, so callers cannot read back the current
        /// setting.
        /// </summary>
        bool ExpectContinue { set; }
        HttpRequestHeaders Headers { get; }
        string HttpClientClassName { get; }
        bool IsRcppClient { get; }
        int Timeout { set; }

        /// <summary>
        /// Subscribers receive a trust level, the certificate, its chain, the SslPolicyErrors and a
        /// string.
        /// </summary>
        event Action<CMSecurity.TrustLevel, X509Certificate2, X509Chain, SslPolicyErrors, string> OnConnectionCertificate;

        void CancelPendingRequests();
        void Dispose();

        /// <summary>
        /// Headers come either as a StringPairObject list here or as a string dictionary in
        /// GetAsyncWithHeaders, and this list overload needs an explicit userToken.
        /// </summary>
        void GetAsync( string requestUri, List<StringPairObject> headers, AdvHttpClient.Response callback, object userToken, Stream responseStream = null, CancellationToken ct = default( CancellationToken ) );
        void GetAsync( string requestUri, AdvHttpClient.Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default( CancellationToken ) );
        void GetAsyncWithHeaders( string requestUri, AdvHttpClient.Response callback, Dictionary<string, string> headers, object userToken = null, Stream responseStream = null, CancellationToken ct = default( CancellationToken ) );

        void Log( AdvHttpClientResponse resp, string log );
        void LogRequest( string requestUri, HttpRequestMessage request, HttpMethod httpMethod, HttpContent httpContent );
        void LogResponse( AdvHttpClientResponse resp );

        /// <summary>
        /// Of the four SendAsync overloads, only the second takes a CancellationToken; the last
        /// also has no response Stream, and the two without HttpMethod leave the method to the
        /// implementer.
        /// </summary>
        void SendAsync( string requestUri, HttpContent httpContent, AdvHttpClient.Response callback, Stream responseStream = null );
        void SendAsync( string requestUri, HttpContent httpContent, AdvHttpClient.Response callback, object userToken, Stream responseStream = null, CancellationToken ct = default( CancellationToken ) );
        void SendAsync( string requestUri, HttpMethod httpMethod, HttpContent httpContent, AdvHttpClient.Response callback, Stream responseStream = null );
        void SendAsync( string requestUri, HttpMethod httpMethod, HttpContent httpContent, AdvHttpClient.Response callback, object userToken );

        /// <summary>
        /// Returns a Task of AdvHttpClientResponse while still taking a callback parameter.
        /// </summary>
        Task<AdvHttpClientResponse> SendAsyncTask( string requestUri, HttpContent httpContent, AdvHttpClient.Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default( CancellationToken ) );
        Task<AdvHttpClientResponse> SendAsyncTask( string requestUri, HttpMethod httpMethod, HttpContent httpContent, AdvHttpClient.Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default( CancellationToken ) );

        /// <summary>
        /// Takes an HttpMethod but no HttpContent, unlike the SendAsync overloads.
        /// </summary>
        void SendEmptyAsync( string requestUri, HttpMethod httpMethod, AdvHttpClient.Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default( CancellationToken ) );
    }
}
