/*
 * Runs an OpenID Connect login for a desktop app: it opens the system browser and catches the
 * redirect on either a loopback HTTP listener or a named pipe. The access token is kept as a
 * SecureString. The refresh token is either stored in the password vault or removed from it, and a
 * refresh is scheduled before the access token expires. Control flows from Connect, through either
 * a stored refresh token or GetAccessToken and OpenIDConnectFlow, into SetConnected, which raises
 * accessTokenResponse and schedules RefreshAccessToken, which in turn feeds SetConnected again.
 * Subclasses must fill the protected configuration fields before the first Connect, because the
 * lazily created client captures them once.
 */
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Services;
using Duende.IdentityModel;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public abstract class Oauth2 : IOAuth2
    {
        /// <summary>
        /// Host name constant kept alongside the redirect settings; the shown methods do not read
        /// it.
        /// </summary>
        internal const string responseHost = "openidc";

        /// <summary>
        /// Set by subclasses; SetConnected reads it to decide whether a received refresh token is
        /// written to the vault or the vault entry is deleted.
        /// </summary>
        protected bool m_storeRefreshToken;
        protected NamedPipe m_pipe;

        /// <summary>
        /// Non-null exactly while connected; SetConnected assigns it only when there is no error,
        /// and Disconnect clears it.
        /// </summary>
        private SecureString m_accessToken;
        private OidcClient m_client;
        /// <summary>
        /// Scheduled refreshes capture the current instance and skip their work once it is
        /// cancelled; Shutdown cancels it for good, while Disconnect cancels it and then replaces
        /// it.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Upper bound for the interactive browser login, used both as the flow's default timeout
        /// and as the HttpListener wait.
        /// </summary>
        private const int LOGIN_TIMEOUT_MIN = 5;
        /// <summary>
        /// Timeout for single network round trips: preparing the login request and redeeming a
        /// refresh token.
        /// </summary>
        private const int RESPONSE_TIMEOUT_SEC = 30;

        /// <summary>
        /// Raised with (error, token); a null error means success, including the already-connected
        /// shortcut in Connect.
        /// </summary>
        public event AccessTokenResponseDelegate accessTokenResponse;

        public bool Connected
        {
            get { return m_accessToken != null; }
        }

        public SecureString AccessToken
        {
            get { return m_accessToken; }
        }

        private string VaultKey
        {
            get { return m_authorizationServer + "_" + m_realm + "_" + m_clientID; }
        }

        /// <summary>
        /// Creates the client on first use and reuses it afterwards, so configuration fields and
        /// LoadProfile changed after that first access are ignored.
        /// </summary>
        private OidcClient Client
        {
            get
            {
                if (m_client == null)
                {
                    m_client = InitializeOidcClient();
                }

                return m_client;
            }
        }

        /// <summary>
        /// The authority is the plain concatenation of server and realm, so the server string must
        /// already end with whatever separator the realm needs.
        /// </summary>
        private OidcClient InitializeOidcClient()
        {
            OidcClient client = new OidcClient(new OidcClientOptions
            {
                Authority = m_authorizationServer + m_realm,
                ClientId = m_clientID,
                Scope = m_scope,
                LoadProfile = LoadProfile,
                Browser = new SystemBrowser()
            });

            // Every HttpClient the library asks for uses the proxy from ProxyConfig at creation
            // time, or no proxy when the mode is Off, with no default credentials.
            client.Options.HttpClientFactory = options =>
            {
                CmLog.Log(LoggingCategory.Oauth2, $"Creating HttpClient - ProxyMode: {ProxyConfig.Instance.ProxyMode}");
                HttpClientHandler handler = new HttpClientHandler
                {
                    Credentials = null,
                    PreAuthenticate = false,
                    Proxy = ProxyConfig.Instance.ProxyMode == ProxyConfig.ProxyModes.Off ? null : ProxyConfig.Instance.Proxy
                };
                return new HttpClient(handler);
            };

            // An empty configured URI yields a loopback redirect on a port the OS reports free; a
            // "btcm" URI is used as given and later routed to the named pipe. Any other value
            // leaves the redirect unset here, and OpenIDConnectFlow then rejects the empty
            // redirect URI.
            if (string.IsNullOrEmpty(m_redirectUri))
            {
                client.Options.RedirectUri = $"http://localhost:{FreePort()}/";
                CmLog.Log(LoggingCategory.Oauth2, "Generated redirect URI: " + client.Options.RedirectUri);
            }
            else if (m_redirectUri.StartsWith("btcm"))
            {
                client.Options.RedirectUri = m_redirectUri;
                CmLog.Log(LoggingCategory.Oauth2, "Using custom URI scheme redirect: " + client.Options.RedirectUri);
            }

            return client;
        }

        /// <summary>
        /// Translates user-facing error text under the "OAuth2" context; the messages it returns
        /// become the error strings passed to accessTokenResponse.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("OAuth2", text);
        }

        protected string m_authorizationServer = "";
        protected string m_realm = "";
        protected string m_clientID = "";
        protected string m_redirectUri = "";
        protected string m_scope = "";

        /// <summary>
        /// Case-insensitive so the identity token's "email" claim binds to IdToken.email whatever
        /// the casing.
        /// </summary>
        private JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = false
        };

        public string EmailAddress { get; set; } = "";

        protected Oauth2()
        {
            CmLog.Log(LoggingCategory.Oauth2, "OAuth2 instance created");
            m_cancellationTokenSource = new CancellationTokenSource();
        }

        public void Shutdown()
        {
            CmLog.Log(LoggingCategory.Oauth2, "OAuth2 shutdown initiated");
            m_cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// A stored refresh token is tried only when not yet connected, and the method then returns
        /// at once; if that initial refresh fails, RefreshAccessToken deletes the vault entry and
        /// calls Connect again, which then falls through to the interactive login.
        /// </summary>
        public void Connect(CancellationToken cancellationToken = default)
        {
            if (!Connected && Settings.PasswordVault.IsSet(VaultKey))
            {
                NetworkCredential credential = Settings.PasswordVault.Get(VaultKey);
                if (credential != null && credential.SecurePassword.Length > 0)
                {
                    EmailAddress = credential.UserName;
                    SecureString refreshToken = credential.SecurePassword;
                    RefreshAccessToken(refreshToken, true);
                    return;
                }
            }

            CmLog.Log(LoggingCategory.Oauth2, $"Connect called - Connected: {Connected}");

            // Already holding a token: the listeners are notified again with the existing token
            // and no new login starts.
            if (Connected)
            {
                CmLog.Log(LoggingCategory.Oauth2, "Already connected, invoking accessTokenResponse");
                accessTokenResponse?.Invoke(null, m_accessToken);
                return;
            }

            CmLog.Log(LoggingCategory.Oauth2, "Initiating GetAccessToken");
            GetAccessToken(cancellationToken);
        }

        /// <summary>
        /// Order matters: the token is cleared and the vault entry removed first; the source is
        /// then cancelled so pending scheduled refreshes stop, and finally replaced so refreshes of
        /// a later login still run.
        /// </summary>
        public void Disconnect()
        {
            CmLog.Log(LoggingCategory.Oauth2, "Disconnect called - EmailAddress: " + EmailAddress);
            m_accessToken = null;
            Client.LogoutAsync();
            Settings.PasswordVault.Delete(VaultKey);
            m_cancellationTokenSource.Cancel();
            m_cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused loopback port, which is read back and
        /// released so the HttpListener can claim it via the redirect URI.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            CmLog.Log(LoggingCategory.Oauth2, $"Free port allocated: {port}");
            return port;
        }

        private void OpenInSystemBrowser(string url)
        {
            CmLog.Log(LoggingCategory.Oauth2, "Opening browser with URL: " + url);
            try
            {
                // Starting the URL directly hands it to the shell; if that throws, the cmd
                // fallback below is used.
                Process.Start(url);
                CmLog.Log(LoggingCategory.Oauth2, "Browser opened successfully");
            }
            catch
            {
                CmLog.Log(LoggingCategory.Oauth2, "Using fallback cmd method to open browser");
                // Escapes cmd metacharacters with a caret so query separators are not treated as
                // command syntax; "^" is escaped first so the carets added afterwards are not
                // doubled. For example "a=1&b=2" becomes "a=1^&b=2".
                url = url.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
                Process.Start(new ProcessStartInfo("cmd", "/c start " + url) { CreateNoWindow = true });
            }
        }

        private async Task<NamedPipe.PipeResponse> StartCallbackHandlerNamedPipe(string redirectURL, CancellationToken token)
        {
            CmLog.Log(LoggingCategory.Oauth2, "Starting NamedPipe callback handler with redirectURL: " + redirectURL);
            Uri uri = new Uri(redirectURL);
            string pipeName = uri.AbsolutePath;
            pipeName = pipeName.TrimEnd('/');
            pipeName = pipeName.TrimStart('/');
            CmLog.Log(LoggingCategory.Oauth2, "NamedPipe name: " + pipeName);

            NamedPipe pipe = new NamedPipe(pipeName, token);
            try
            {
                NamedPipe.PipeResponse response = await pipe.Start();
                CmLog.Log(LoggingCategory.Oauth2, $"NamedPipe callback received - HasError: {response.Error != null}");
                return response;
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingCategory.Oauth2, "NamedPipe error: " + ex.Message);
                return new NamedPipe.PipeResponse { Error = ex.Message };
            }
        }

        private Task<NamedPipe.PipeResponse> StartCallbackHandlerHttpListener(string listener, CancellationToken token)
        {
            CmLog.Log(LoggingCategory.Oauth2, "Starting HttpListener callback handler with listener: " + listener);

            // Runs on a pool thread because the wait below blocks; the listener is always closed
            // in the finally block, and closing it ends any pending EndGetContext, which the
            // callback catches.
            return Task.Run(async () =>
            {
                HttpListener localHttpListener = new HttpListener();
                try
                {
                    localHttpListener.Prefixes.Add(listener);
                    localHttpListener.Start();
                    CmLog.Log(LoggingCategory.Oauth2, $"HttpListener started, waiting for callback (timeout: {LOGIN_TIMEOUT_MIN} minutes)");

                    AutoResetEvent stopWaitHandle = new AutoResetEvent(false);
                    HttpListenerContext context = null;

                    // The callback stores the request context and then sets stopWaitHandle, so the
                    // code below can tell a real request apart from a closed listener.
                    IAsyncResult asyncResult = localHttpListener.BeginGetContext(ar =>
                    {
                        try
                        {
                            context = localHttpListener.EndGetContext(ar);
                            CmLog.Log(LoggingCategory.Oauth2, "HttpListener context received");
                        }
                        catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                        {
                            CmLog.Log(LoggingCategory.Oauth2, "HttpListener closed before a callback was received");
                        }
                        stopWaitHandle.Set();
                    }, null);

                    // Waits at most 5 × 60 × 1000 = 300000 ms for a browser request; this wait
                    // does not observe the token.
                    bool received = asyncResult.AsyncWaitHandle.WaitOne(LOGIN_TIMEOUT_MIN * 60 * 1000, true);
                    if (!received)
                    {
                        CmLog.Log(LoggingCategory.Oauth2, $"HttpListener timeout after {LOGIN_TIMEOUT_MIN} minutes");
                        return new NamedPipe.PipeResponse { Error = tr("No response within expected timeout") };
                    }

                    // The async wait handle can be signalled before the callback has assigned
                    // context, so this second wait makes sure context is read only after the
                    // callback finishes.
                    stopWaitHandle.WaitOne();

                    if (context == null)
                    {
                        CmLog.Log(LoggingCategory.Oauth2, "HttpListener context is null");
                        return new NamedPipe.PipeResponse { Error = tr("Internal context error") };
                    }

                    CmLog.Log(LoggingCategory.Oauth2, "HttpListener callback successful - Path: " + context.Request.Url?.AbsolutePath);

                    // Replies with a page that tries to close its own window and offers a link to
                    // the provider's end-session endpoint, which is read from the already-created
                    // client.
                    string responseHtml = string.Format("<html><head><title></title><script type=\"text/javascript\">window.close();</script><head><body><a href={0}>Logout</a></body></html>",
                        m_client.Options.ProviderInformation.EndSessionEndpoint);
                    byte[] buffer = Encoding.UTF8.GetBytes(responseHtml);
                    context.Response.ContentLength64 = buffer.Length;
                    await context.Response.OutputStream.WriteAsync(buffer, 0, buffer.Length, token);
                    context.Response.OutputStream.Close();

                    // RawUrl carries the path and query, including the authorization response
                    // parameters that ProcessResponseAsync consumes.
                    return new NamedPipe.PipeResponse { Message = context.Request.RawUrl };
                }
                finally
                {
                    localHttpListener.Close();
                }
            }, token);
        }

        private async Task<LoginResult> OpenIDConnectFlow(CancellationToken cancellationToken = default)
        {
            CmLog.Log(LoggingCategory.Oauth2, "OpenIDConnect flow started - redirectUri: " + m_redirectUri);

            // Reading Client here also creates the client, which fixes the redirect URI chosen in
            // InitializeOidcClient.
            if (string.IsNullOrEmpty(Client.Options.RedirectUri))
            {
                CmLog.Log(LoggingCategory.Oauth2, "Invalid redirect URI: " + m_redirectUri);
                return new LoginResult(tr("Invalid redirect URI"));
            }

            // Without a caller token the whole login is limited to LOGIN_TIMEOUT_MIN minutes; with
            // one, the linked source adds no time limit of its own.
            CancellationTokenSource loginTimeout = cancellationToken == CancellationToken.None
                ? new CancellationTokenSource(new TimeSpan(0, LOGIN_TIMEOUT_MIN, 0))
                : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Loopback "http" redirects use the HttpListener; anything else, such as the "btcm"
            // scheme, goes to the named pipe.
            bool useHttpListener = Client.Options.RedirectUri.StartsWith("http");
            CmLog.Log(LoggingCategory.Oauth2, "Using callback handler type: " + (useHttpListener ? "HttpListener" : "NamedPipe"));

            // The callback receiver is started before the browser opens, so it is already
            // listening when the provider redirects back.
            Task<NamedPipe.PipeResponse> callback = useHttpListener
                ? StartCallbackHandlerHttpListener(Client.Options.RedirectUri, loginTimeout.Token)
                : StartCallbackHandlerNamedPipe(Client.Options.RedirectUri, loginTimeout.Token);

            CancellationTokenSource responseTimeout = new CancellationTokenSource(new TimeSpan(0, 0, RESPONSE_TIMEOUT_SEC));

            CmLog.Log(LoggingCategory.Oauth2, "Preparing login request");
            // PrepareLoginAsync builds the start URL and the state that ProcessResponseAsync needs
            // later to validate the response and redeem the code.
            AuthorizeState state = await Client.PrepareLoginAsync(cancellationToken: responseTimeout.Token);
            CmLog.Log(LoggingCategory.Oauth2, "Login prepared - StartUrl: " + state.StartUrl);

            OpenInSystemBrowser(state.StartUrl);

            CmLog.Log(LoggingCategory.Oauth2, "Waiting for callback response");
            NamedPipe.PipeResponse response = await callback;

            // Timeouts and pipe or listener failures all arrive here as response.Error and become
            // a failed LoginResult without contacting the provider.
            if (response.Error != null)
            {
                CmLog.Log(LoggingCategory.Oauth2, "Callback error: " + response.Error);
                return new LoginResult(response.Error);
            }

            CmLog.Log(LoggingCategory.Oauth2, "Callback success");
            CmLog.Log(LoggingCategory.Oauth2, "Processing response");

            LoginResult result = await Client.ProcessResponseAsync(response.Message, state);
            CmLog.Log(LoggingCategory.Oauth2, $"Login result - IsError: {result.IsError}, Error: {result.Error}");
            return result;
        }

        /// <summary>
        /// Passed to OidcClientOptions only when the client is first created.
        /// </summary>
        protected virtual bool LoadProfile { get; set; }

        /// <summary>
        /// Walks the inner-exception chain, one line per level; an InvalidOperationException "a"
        /// wrapping an IOException "b" yields "[Level 0] System.InvalidOperationException: a" and
        /// "[Level 1] System.IO.IOException: b". TrimEnd removes the final newline, and a null
        /// exception gives an empty string.
        /// </summary>
        public static string ExceptionToStringWithoutStackTrace(Exception ex)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            int level = 0;
            while (ex != null)
            {
                sb.AppendLine($"[Level {level}] {ex.GetType().FullName}: {ex.Message}");
                ex = ex.InnerException;
                level++;
            }

            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// The finally block always runs SetConnected, so every interactive attempt, whether it
        /// succeeds, fails or throws, ends in exactly one accessTokenResponse call.
        /// </summary>
        private async void GetAccessToken(CancellationToken cancellationToken = default)
        {
            CmLog.Log(LoggingCategory.Oauth2, $"GetAccessToken started - Authority: {m_authorizationServer}{m_realm}, ClientId: {m_clientID}, Scope: {m_scope}, LoadProfile: {LoadProfile}");

            LoginResult result = null;
            try
            {
                result = await OpenIDConnectFlow(cancellationToken);
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingCategory.Oauth2, "GetAccessToken exception: " + ExceptionToStringWithoutStackTrace(ex));
                CmLog.Log(LoggingCategory.Error, ExceptionToStringWithoutStackTrace(ex));
                result = new LoginResult(ex.Message);
            }
            finally
            {
                SecureString accessToken = null;
                if (result != null && result.AccessToken != null)
                {
                    accessToken = Utility.SecureStringTools.SecureString(result.AccessToken, true);
                    CmLog.Log(LoggingCategory.Oauth2, "Access token obtained successfully");
                }
                else
                {
                    CmLog.Log(LoggingCategory.Oauth2, "No access token obtained");
                }

                if (result != null && result.IdentityToken != null)
                {
                    // An identity token has three dot-separated parts; only the second, the
                    // base64url-encoded JSON payload, is decoded, and only its email claim is
                    // read. If decoding fails, EmailAddress keeps its previous value.
                    string[] parts = result.IdentityToken.Split(".".ToCharArray());
                    if (parts.Length == 3)
                    {
                        try
                        {
                            string payload = Encoding.UTF8.GetString(Base64Url.Decode(parts[1]));
                            IdToken idToken = JsonSerializer.Deserialize<IdToken>(payload, jsonOptions);
                            EmailAddress = idToken.email;
                            CmLog.Log(LoggingCategory.Oauth2, "Email extracted from identity token: " + EmailAddress);
                        }
                        catch (Exception ex)
                        {
                            CmLog.Log(LoggingCategory.Oauth2, "Failed to parse identity token: " + ex.Message);
                        }
                    }
                }

                string error = null;
                // A missing result, or an error flagged without text, gets a generic message;
                // otherwise the provider's error text is passed on.
                if (result == null || (result.IsError && string.IsNullOrEmpty(result.Error)))
                {
                    error = tr("Failed to get access token");
                    CmLog.Log(LoggingCategory.Oauth2, "Access token error: " + error);
                }
                else if (result.Error != null)
                {
                    error = result.Error;
                    CmLog.Log(LoggingCategory.Oauth2, "Access token error: " + error);
                }

                CmLog.Log(LoggingCategory.Oauth2, $"Setting connected state - HasError: {error != null}, HasRefreshToken: {!string.IsNullOrEmpty(result?.RefreshToken)}, RefreshOffset: {result?.AccessTokenExpiration}");

                // Defaults to an empty SecureString so SetConnected's length check skips vault
                // storage and refresh scheduling when no refresh token arrived.
                SecureString refreshToken = new SecureString();
                if (result != null && result.RefreshToken != null)
                {
                    refreshToken = Utility.SecureStringTools.SecureString(result.RefreshToken, true);
                }

                SetConnected(error, accessToken, refreshToken, result?.AccessTokenExpiration);
            }
        }

        /// <summary>
        /// Shared by the interactive login and refreshes: it publishes the token, persists or
        /// forgets the refresh token, and schedules the next refresh. The event receives
        /// accessToken even when an error is given, while m_accessToken stays null in that case.
        /// </summary>
        private void SetConnected(string error, SecureString accessToken, SecureString refreshToken, DateTimeOffset? refreshOffset)
        {
            m_accessToken = error == null ? accessToken : null;
            CmLog.Log(LoggingCategory.Oauth2, $"SetConnected - HasError: {error != null}, Connected: {m_accessToken != null}");

            accessTokenResponse?.Invoke(error, accessToken);

            // Without a refresh token the vault is left untouched and no refresh is scheduled, so
            // the session ends when the access token expires.
            if (refreshToken != null && refreshToken.Length > 0)
            {
                if (m_storeRefreshToken)
                {
                    Settings.PasswordVault.Set(VaultKey, new NetworkCredential(EmailAddress, refreshToken));
                }
                else
                {
                    Settings.PasswordVault.Delete(VaultKey);
                }

                if (refreshOffset.HasValue)
                {
                    // Refreshes 5 seconds before expiry; a token expiring in 300 s is refreshed
                    // after 295 s, and an already expired one immediately, since negative delays
                    // are clamped to zero.
                    TimeSpan delay = refreshOffset.Value.Subtract(DateTimeOffset.Now).Subtract(new TimeSpan(0, 0, 5));
                    if (delay < TimeSpan.Zero)
                    {
                        delay = TimeSpan.Zero;
                    }
                    // Captures the current source rather than reading the field later, so a source
                    // replaced by Disconnect does not revive this older refresh.
                    CancellationTokenSource refreshCancellation = m_cancellationTokenSource;
                    CmLog.Log(LoggingCategory.Oauth2, $"Scheduling token refresh in {delay.TotalMinutes:F2} minutes (expires at: {refreshOffset.Value.DateTime})");

                    Task.Delay(delay).ContinueWith(t =>
                    {
                        // Shutdown and Disconnect both cancel the source captured when this refresh
                        // was scheduled. Disconnect then creates a new source, so refreshes of a
                        // later login still run.
                        if (t.IsCanceled || t.IsFaulted || Client == null || refreshCancellation.IsCancellationRequested)
                        {
                            CmLog.Log(LoggingCategory.Oauth2, $"Token refresh cancelled - IsCanceled: {t.IsCanceled}, IsFaulted: {t.IsFaulted}, ClientNull: {Client == null}");
                            return;
                        }

                        CmLog.Log(LoggingCategory.Oauth2, "Initiating scheduled token refresh");
                        RefreshAccessToken(refreshToken, false);
                    });
                }
            }
            else
            {
                CmLog.Log(LoggingCategory.Oauth2, $"No token refresh scheduled - HasRefreshToken: {refreshToken != null && refreshToken.Length > 0}, HasOffset: {refreshOffset.HasValue}");
            }
        }

        /// <summary>
        /// initialRefresh marks the refresh of a vault-stored token at Connect; on failure it does
        /// not report the error but falls back to the browser login instead.
        /// </summary>
        private async void RefreshAccessToken(SecureString refreshToken, bool initialRefresh = false)
        {
            CmLog.Log(LoggingCategory.Oauth2, "RefreshAccessToken called");

            // After Shutdown the source stays cancelled, so no refresh runs any more.
            if (m_cancellationTokenSource.IsCancellationRequested)
            {
                CmLog.Log(LoggingCategory.Oauth2, "RefreshAccessToken aborted - cancellation requested");
                return;
            }

            CancellationTokenSource cts = new CancellationTokenSource(new TimeSpan(0, 0, RESPONSE_TIMEOUT_SEC));
            SecureString accessToken = null;
            DateTimeOffset accessTokenExpiration = DateTimeOffset.Now;
            string error = null;

            try
            {
                CmLog.Log(LoggingCategory.Oauth2, $"Executing token refresh (timeout: {RESPONSE_TIMEOUT_SEC} seconds)");

                // The delegate receives the stored token as the string passed to
                // RefreshTokenAsync, limited by the RESPONSE_TIMEOUT_SEC timeout.
                await refreshToken.UseAsync(async token =>
                {
                    RefreshTokenResult refreshResult = await Client.RefreshTokenAsync(token, cancellationToken: cts.Token);
                    if (refreshResult != null)
                    {
                        accessToken = refreshResult.AccessToken != null ? Utility.SecureStringTools.SecureString(refreshResult.AccessToken, true) : null;
                        accessTokenExpiration = refreshResult.AccessTokenExpiration;
                        // The provider may return a new refresh token, which replaces the old one
                        // for storage and the next scheduled refresh; a response without one sets
                        // it to null, and then no further refresh is scheduled.
                        refreshToken = refreshResult.RefreshToken != null ? Utility.SecureStringTools.SecureString(refreshResult.RefreshToken, true) : null;

                        // Prefers the readable description, then the error code, and uses a
                        // generic message only when the result is flagged as an error with no
                        // text.
                        error = refreshResult.ErrorDescription;
                        if (string.IsNullOrEmpty(error))
                        {
                            error = refreshResult.Error;
                        }

                        if (string.IsNullOrEmpty(error) && refreshResult.IsError)
                        {
                            error = tr("Failed to refresh access token");
                        }
                    }
                });

                CmLog.Log(LoggingCategory.Oauth2, $"Token refresh completed - IsError: {!string.IsNullOrEmpty(error)}, Error: {error}");
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // Successes, and failures of scheduled refreshes, go through SetConnected; a
                // failed scheduled refresh therefore clears m_accessToken and reports the error. A
                // failed initial refresh skips this step and is handled just below.
                if (string.IsNullOrEmpty(error) || !initialRefresh)
                {
                    CmLog.Log(LoggingCategory.Oauth2, $"Setting refreshed state - HasError: {error != null}, HasNewRefreshToken: {refreshToken != null && refreshToken.Length > 0}");
                    SetConnected(error, accessToken, refreshToken, accessTokenExpiration);
                }
            }

            // Removing the entry before calling Connect keeps Connect from retrying the same
            // rejected token and sends it to the interactive login.
            if (initialRefresh && !string.IsNullOrEmpty(error))
            {
                Settings.PasswordVault.Delete(VaultKey);
                Connect();
            }
        }

        protected class HttpRequest
        {
            public const string GetAccessToken = "GetAccessToken";
            public const string RefreshAccessToken = "RefreshAccessToken";
        }

        /// <summary>
        /// Target for the decoded identity token payload; only the email claim is mapped.
        /// </summary>
        public class IdToken
        {
            public string email { get; set; }
        }
    }
}
