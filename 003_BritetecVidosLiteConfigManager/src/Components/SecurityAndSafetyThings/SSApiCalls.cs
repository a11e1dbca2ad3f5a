/*
 * Holds relative REST path templates for app and license endpoints, and a small request object
 * that carries one such path with an optional tag, body stream or HTTP method. The templates
 * contain brace placeholders such as {appId}, {deviceId} and {licenseId}, and nothing here fills
 * them in.
 */
using System.Net.Http;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings
{
    public class SSApiCalls
    {
        /// <summary>
        /// Placeholders stay literal in these constants, so a caller must replace every braced name
        /// before the path is sent, e.g. "{appId}" in DownloadApp.
        /// </summary>
        public const string GetOneApp = "/software/v1/apps/{appId}";

        public const string DownloadApp = "/software/v1/apps/{appId}/download";
        public const string UninstallAppOnDevice = "/software/v1/apps/{appId}/devices/{deviceId}";

        public const string GetLicense = "/license/v1/licenses/{licenseId}";
        public const string GetAllLicenseQuantitiesOfAnApp = "/license/v1/licensequantities/apps/{appId}";

        public const string GetAllLicenses = "/license/v1/licenses";
        public const string GetAllLicenseQuantities = "/license/v1/licensequantities";
        public const string GetLicensesOfAnApp = "/license/v1/licenses/apps/{appId}";
        public const string GetLicensesForDevice = "/license/v1/licenses/devices/{deviceId}";
        public const string DownloadTheLicense = "/license/v1/licenses/{licenseId}/token";

        public const string GetLicensesForAppAndDevice = "/license/v1/licenses/apps/{appId}/devices/{deviceId}";
    }

    public class ApiRequest
    {
        public string ApiCall { get; set; } = "";

        /// <summary>
        /// Tag is only stored here and no code in this class reads it.
        /// </summary>
        public object Tag { get; set; }

        public AdvStreamContent StreamContent { get; set; } = null;

        /// <summary>
        /// Stays null unless the constructor taking an HttpMethod is used.
        /// </summary>
        public HttpMethod HttpMethod { get; set; } = null;

        /// <summary>
        /// Each constructor sets only its own arguments, and no constructor sets both StreamContent
        /// and HttpMethod.
        /// </summary>
        public ApiRequest(string apiCall)
        {
            ApiCall = apiCall;
        }

        public ApiRequest(string apiCall, object tag)
        {
            ApiCall = apiCall;
            Tag = tag;
        }

        public ApiRequest(string apiCall, object tag, AdvStreamContent streamContent)
        {
            ApiCall = apiCall;
            Tag = tag;
            StreamContent = streamContent;
        }

        public ApiRequest(string apiCall, object tag, HttpMethod httpMethod)
        {
            ApiCall = apiCall;
            Tag = tag;
            HttpMethod = httpMethod;
        }
    }
}
