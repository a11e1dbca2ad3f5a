// Client of the web-app update source: the release list of a web app and the download of one
// release artifact, below the source's base address (HostOptions.WebAppAutoUpdateSource).
//   GET {source}/{webAppName}?openfaceVersion=&webAppVersion=&hostType=  -> JSON array of Release
//   GET {source}/{webAppName}/download/{artifactFilename}                 -> zip, ETag = SHA-256 hex
namespace Iqsight.CloudUpdate.Generated.Model
{
    using System.Collections.Generic;

    public class Release
    {
        /// <summary>
        /// Properties bind from JSON names regardless of case; for example, "artifactFilename"
        /// fills ArtifactFilename.
        /// </summary>
        public string OpenfaceVersion { get; set; }

        public string WebAppVersion { get; set; }

        public string ArtifactFilename { get; set; }

        /// <summary>
        /// This stays null when the JSON leaves it out.
        /// </summary>
        public List<string> SupportedHosts { get; set; }
    }
}

namespace Iqsight.CloudUpdate.Generated.Client
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http.Headers;

    public class ApiResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Any 2xx status counts, 204 included; redirects and errors do not.
        /// </summary>
        public bool IsOk => (int)StatusCode >= 200 && (int)StatusCode < 300;

        public Uri RequestUri { get; set; }

        public HttpResponseHeaders Headers { get; set; }

        /// <summary>
        /// Only the release list call fills this; a download leaves it null.
        /// </summary>
        public string RawContent { get; set; }

        /// <summary>
        /// The whole body of a file answer, seekable.
        /// </summary>
        public Stream RawStreamContent { get; set; }
    }
}

namespace Iqsight.CloudUpdate.Generated.Api
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Iqsight.CloudUpdate.Generated.Client;
    using Iqsight.CloudUpdate.Generated.Model;
    using Microsoft.AspNetCore.WebUtilities;

    public class ListReleasesWebappnameGetApiResponse : ApiResponse
    {
        public bool TryOk(out List<Release> result)
        {
            // Only a 2xx answer is parsed, with fresh options on each call. A non-success status
            // or a JSON body of null gives false, and malformed JSON throws from the serializer.
            result = IsOk ? System.Text.Json.JsonSerializer.Deserialize<List<Release>>(RawContent, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }) : null;
            return result != null;
        }
    }

    public interface IDefaultApi
    {
        Task<ListReleasesWebappnameGetApiResponse> ListReleasesWebappnameGetAsync(string webappname, string openfaceVersion, string webAppVersion, string hostType, CancellationToken cancellationToken = default);

        Task<ApiResponse> DownloadReleaseWebappnameDownloadArtifactFilenameGetAsync(string webappname, string artifactFilename, CancellationToken cancellationToken = default);
    }

    public class DefaultApi(HttpClient httpClient) : IDefaultApi
    {
        public async Task<ListReleasesWebappnameGetApiResponse> ListReleasesWebappnameGetAsync(string webappname, string openfaceVersion, string webAppVersion, string hostType, CancellationToken cancellationToken = default)
        {
            // The name is escaped as one path segment, so a slash in it becomes %2F rather than a
            // new path level.
            var uri = QueryHelpers.AddQueryString(Path(Uri.EscapeDataString(webappname)), new Dictionary<string, string>
            {
                ["openfaceVersion"] = openfaceVersion,
                ["webAppVersion"] = webAppVersion,
                ["hostType"] = hostType
            });
            // The body is read fully into RawContent before the response is disposed at the end of
            // the method.
            using var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return new ListReleasesWebappnameGetApiResponse
            {
                StatusCode = response.StatusCode,
                RequestUri = response.RequestMessage?.RequestUri,
                Headers = response.Headers,
                RawContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false)
            };
        }

        public async Task<ApiResponse> DownloadReleaseWebappnameDownloadArtifactFilenameGetAsync(string webappname, string artifactFilename, CancellationToken cancellationToken = default)
        {
            // Both parts are escaped. For example, a base path ending in "apps/" or "apps" with
            // the name "cam view" gives ".../apps/cam%20view/download/" plus the file name.
            var uri = Path(Uri.EscapeDataString(webappname) + "/download/" + Uri.EscapeDataString(artifactFilename));
            using var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            // The whole body, an error body included, is buffered in memory. The caller owns the
            // stream, and its position is left at the end, so a reader must seek to 0 first.
            var content = new MemoryStream();
            await response.Content.CopyToAsync(content).ConfigureAwait(false);
            return new ApiResponse
            {
                StatusCode = response.StatusCode,
                RequestUri = response.RequestMessage?.RequestUri,
                Headers = response.Headers,
                RawStreamContent = content
            };
        }

        /// <summary>
        /// Appends to the base address's path, which may or may not end in a slash.
        /// </summary>
        private string Path(string relative) => httpClient.BaseAddress.ToString().TrimEnd('/') + "/" + relative;
    }
}

namespace Iqsight.CloudUpdate.Generated.Extensions
{
    using System;
    using System.Net.Http;
    using Iqsight.CloudUpdate.Generated.Api;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// This wraps the service collection so that calls to AddApiHttpClients can be chained.
    /// </summary>
    public class HostConfiguration(IServiceCollection services)
    {
        public HostConfiguration AddApiHttpClients(Action<HttpClient> client = null, Action<IHttpClientBuilder> builder = null)
        {
            // This registers DefaultApi as a typed client built by the HTTP client factory. A null
            // action becomes a no-op, but BaseAddress must be set by the action, because every
            // request path starts from it.
            var httpClientBuilder = services.AddHttpClient<IDefaultApi, DefaultApi>(client ?? (_ => { }));
            // Lets the caller add handlers or policies to the client's builder.
            builder?.Invoke(httpClientBuilder);
            return this;
        }
    }

    public static class IServiceCollectionExtensions
    {
        public static void AddApi(this IServiceCollection services, Action<HostConfiguration> options)
        {
            // The options callback runs once, at once, on a new configuration object.
            options(new HostConfiguration(services));
        }
    }
}
