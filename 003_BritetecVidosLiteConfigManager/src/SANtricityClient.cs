/*
 * Sends REST calls to a storage management service and reports the results through events. Login
 * posts admin credentials to the login endpoint. Later GET or POST requests are built under the v2
 * path of the same base URL. Every request goes through one shared AdvHttpClient and carries a
 * SANClientResponse as its user token, which the completion callback fills with data or an error
 * before raising the response event. Login must run first because it stores the base URL, and no
 * request may follow Dispose, which drops the client.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;

public class SANtricityClient
{
    public enum StatusEn
    {
        None = 0, Connecting = 1, Connected = 2, Error = 3
    }
    public event LoginResponse loginResponse;
    public event Response response;
    /// <summary>
    /// Moves from None to Connecting when Login starts, then to Connected or Error when the login
    /// callback runs; Dispose sets it back to None.
    /// </summary>
    public StatusEn Status { get; private set; }
    private string m_url = String.Empty;
    private AdvHttpClient m_httpClient;
    private SANLoginErrorResponse m_loginErrorResponse;
    private SANUserSession m_userSession;
    public delegate void LoginResponse(StatusEn status, SANUserSession userSession, SANLoginErrorResponse errorResponse);
    public delegate void Response(SANClientResponse r);
    public SANtricityClient()
    {
        m_httpClient = new AdvHttpClient(null, null, true);
        m_httpClient.Timeout = 20;
    }
    public void Dispose()
    {
        Status = StatusEn.None;
        m_httpClient.Dispose();
        m_httpClient = null;
    }
    private ByteArrayContent ContentFromJson(string jsonData)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(jsonData);
        var content = new ByteArrayContent(bytes);
        content.Headers.Add("Content-Type", "application/json");
        content.Headers.Add("Content-Length", bytes.Length.ToString());
        return content;
    }
    public void Login(string url, string password)
    {
        m_url = url;
        Status = StatusEn.Connecting;

        // Serializing the password escapes quotes and backslashes into a valid JSON string
        // literal, and a null password is sent as an empty string rather than JSON null.
        string jsonString = "{ \"userId\": \"admin\", \"password\": " + JsonSerializer.Serialize(password ?? String.Empty) + ", \"xsrfProtected\": false }";

        m_httpClient.SendAsync(m_url + "/devmgr/utils/login", HttpMethod.Post, ContentFromJson(jsonString), OnRequestAsyncLogin, new SANClientResponse("login", null, null));
    }
    public void SendGetRequest(string apiPathSuffix, string[] _params = null, object token = null)
    {
        m_httpClient.SendAsync(m_url + "/devmgr/v2" + ReplacePlaceholder(apiPathSuffix, _params), HttpMethod.Get, null, OnRequestAsync, new SANClientResponse(apiPathSuffix, _params, token));
    }
    public void SendPostRequest(string apiPathSuffix, string[] _params, string jsonData, object token = null)
    {
        m_httpClient.SendAsync(m_url + "/devmgr/v2" + ReplacePlaceholder(apiPathSuffix, _params), HttpMethod.Post, ContentFromJson(jsonData), OnRequestAsync, new SANClientResponse(apiPathSuffix, _params, token));
    }
    /// <summary>
    /// Each index replaces every occurrence of its placeholder; for example,
    /// "/storage-systems/{0}/volumes/{1}" with ["1","abc"] gives "/storage-systems/1/volumes/abc",
    /// while placeholders without a matching param are left as they are.
    /// </summary>
    public string ReplacePlaceholder(string apiPathSuffix, string[] _params)
    {
        if (_params == null || _params.Length == 0)
            return apiPathSuffix;

        StringBuilder sb = new StringBuilder(apiPathSuffix);
        for (int i = 0; i < _params.Length; i++)
            sb.Replace("{" + i + "}", _params[i]);
        return sb.ToString();
    }
    private void OnRequestAsyncLogin(AdvHttpClientResponse r)
    {
        if (r.Error)
        {
            if (String.IsNullOrEmpty(r.StringContent))
            {
                // Clearing the field here keeps an error body stored by an earlier failed login
                // from being reported with this one.
                m_loginErrorResponse = null;
            }
            else
            {
                try
                {
                    m_loginErrorResponse = JsonSerializer.Deserialize<SANLoginErrorResponse>(r.StringContent);
                }
                catch (JsonException)
                {
                }
            }

            Status = StatusEn.Error;
            loginResponse?.Invoke(Status, null, m_loginErrorResponse);
            return;
        }
        m_userSession = JsonSerializer.Deserialize<SANUserSession>(r.StringContent);
        Status = StatusEn.Connected;
        loginResponse?.Invoke(Status, m_userSession, null);

    }
    private void OnRequestAsync(AdvHttpClientResponse r)
    {
        // Every request sent by this class passes a SANClientResponse token, so this only skips
        // responses that carry none.
        if (r.UserToken == null)
            return;

        SANClientResponse rr = (SANClientResponse)r.UserToken;

        // This is a plain substring test on the compact form, so a body with whitespace between
        // the brace, key and colon is not treated as an error here; a match marks the request
        // failed even when the HTTP call succeeded.
        if (!String.IsNullOrEmpty(r.StringContent) && r.StringContent.Contains("{\"errorMessage\":"))
        {
            try
            {
                SANErrorResponse errorResponse = JsonSerializer.Deserialize<SANErrorResponse>(r.StringContent);
                rr.Error = true;
                rr.Message = errorResponse.errorMessage;
                CmLog.Log(LoggingType.Error, $"{nameof(SANtricityClient)}.{nameof(OnRequestAsync)} error:\n{NetAppTools.CreateLogMessage(errorResponse)}");
            }
            catch { }
        }

        // A transport error's message overwrites any errorMessage parsed above.
        if (r.Error)
        {
            rr.Error = true;
            rr.Message = r.ErrorMessage;
            response?.Invoke(rr);
            return;
        }

        if (rr.Error)
        {
            response?.Invoke(rr);
            return;
        }

        // Data is set only on success, so error responses reach handlers with Data still null.
        rr.Data = r.StringContent;
        response?.Invoke(rr);
    }
}
/// <summary>
/// Returns the request's path suffix, params and caller token to the response handler, so one
/// handler can tell which request completed.
/// </summary>
public class SANClientResponse
{
    public string ApiPathSuffix { get; set; } = "";
    public string[] Params { get; set; }
    public bool Error { get; set; }
    public string Message { get; set; } = "";
    public string Data { get; set; }
    public object Token { get; set; }
    public SANClientResponse(string apiPathSuffix, string[] _params, object token)
    {
        ApiPathSuffix = apiPathSuffix;
        Params = _params;
        Token = token;
    }
}
public class SANErrorResponse
{
    public string errorMessage { get; set; }
    public string developerMessage { get; set; }
    public string localizedMessage { get; set; }
    public string retcode { get; set; }
    public string codeType { get; set; }
    public List<string> invalidFieldsIfKnown { get; set; }
}
public class SANUserSession
{
    public string userId { get; set; }
    public List<string> roles { get; set; }
    public string lastKnownEvent { get; set; }
    public string globalInventoryChangeCount { get; set; }
    public int sessionInactivePeriod { get; set; }
}
public class SANLoginErrorResponse
{
    public string servlet { get; set; }
    public string message { get; set; }
    public string url { get; set; }
    public string status { get; set; }
}
