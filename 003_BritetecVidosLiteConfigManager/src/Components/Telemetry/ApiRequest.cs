using System.Net.Http;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry;

/// <summary>
/// A single call to the audit-trail service: endpoint path plus optional caller tag, upload stream
/// and HTTP method. Members left unset stay null.
/// </summary>
public class ApiRequest
{
    /// <summary>
    /// Gets or sets who called this method, so that it can be distinguished if this class is shared.
    /// </summary>
    public object Tag { get; set; } = null;

    /// <summary>
    /// Gets or sets the stream to use for streaming data upload.
    /// </summary>
    public AdvStreamContent StreamContent { get; set; } = null;

    /// <summary>
    /// Gets or sets which HTTP-method to use for the API call.
    /// </summary>
    public HttpMethod HttpMethod { get; set; } = null;

    /// <summary>
    /// Gets or sets which API to call.
    /// </summary>
    public string ApiCall { get; set; } = "";

    /// <summary>
    /// Tag, stream and method stay null.
    /// </summary>
    public ApiRequest(string apiCall){
        ApiCall = apiCall;
    }

    public ApiRequest(string apiCall, object tag){
        ApiCall = apiCall;
        Tag = tag;
    }

    public ApiRequest(string apiCall, object tag, AdvStreamContent streamContent)
    {
        ApiCall = apiCall;
        Tag = tag;
        StreamContent = streamContent;
    }

    /// <summary>
    /// A request built here carries no upload stream, and one built with a stream carries no
    /// method.
    /// </summary>
    public ApiRequest(string apiCall, object tag, HttpMethod httpMethod)
    {
        ApiCall = apiCall;
        Tag = tag;
        HttpMethod = httpMethod;
    }
}
