/*
 * Uploads a firmware file to one device over its JSON-RPC HTTP interface and reports progress.
 * UploadFirmware(file) stores the path and starts a two-step global.login on /RPC2_Login. The
 * first reply gives the session and the password scheme, and the second sends the digest. A
 * successful login leads to a multipart POST of the file to /RPC2_Upgrade, while a one-second
 * timer polls upgrader.getState on /RPC2. Generic results and errors go out through onResponse and
 * upgrade progress through onFirmwareUploadStatus, with the upload covering 0 to 50 and the device
 * state 50 to 100. One client container holds the session and request id for every call, and the
 * disposed and cancelled flags make late callbacks return without doing anything.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DahuaRpc2
    {
        /// <summary>
        /// Sent as clientType in both login requests. RequestAsync also compares m_webCleintID with
        /// IxdalinWebClient to choose how the session and content type are sent.
        /// </summary>
        public const string IxdalinWebClient = "IXDALIN-Web3.0";
        public const string DahuaWebClient = "Dahua3.0-Web3.0";

        /// <summary>
        /// Result handed to onResponse. On success Data holds the whole reply JSON, and Method
        /// holds the RPC method name when the request carried it as a string user token.
        /// </summary>
        public class DahuaRpcResponse
        {
            public bool Error { get; set; }

            public OperationEn Operation { get; set; }

            public String Data { get; set; }

            public string Message { get; set; } = "";
            public string Method { get; set; } = "";

            // Constructor for the response
            public DahuaRpcResponse(OperationEn operation, bool error, string message = null)
            {
                // The constructor assigns Message, so calling it without a message leaves Message
                // null rather than the empty initial value.
                Operation = operation;
                Error = error;
                Message = message;
            }
        }

        public enum OperationEn { None, Login, Logout, Reboot, SetConfig, CurrentTime }
        public enum FirmwareUploadStatus { None, Login, Upgrading, Upgraded, Failed }
        public enum ClientType { None, Upload, Status }

        /// <summary>
        /// Progress runs from 0 to 100: upload reports give 0 to 50, polled Upgrading reports give
        /// 50 to 100, and terminal states send 100 (or 0 for early failures).
        /// </summary>
        public delegate void FirmwareUploadStatusDel(FirmwareUploadStatus status, string msg, int progress);
        public delegate void Response(DahuaRpcResponse r);

        public event Response onResponse;

        public event FirmwareUploadStatusDel onFirmwareUploadStatus;


        /// <summary>
        /// Bundles the single HTTP client with the RPC session and the request id it uses. Every
        /// request in this class goes through the one instance created in the constructor.
        /// </summary>
        public class HttpClientContainer
        {
            public AdvHttpClient HttpClient { get; set; }
            public string SessionId { get; set; }
            public int ID { get; set; }
            public ClientType ClientType { get; set; }
            /// <summary>
            /// Becomes true once the upload reports completion or at least 99 percent. Until then,
            /// polled Upgrading states are not reported, so the 50 to 100 range starts only after
            /// the file is sent.
            /// </summary>
            public bool FileUploaded = false;

            public HttpClientContainer(AdvHttpClient client, ClientType clientType)
            {
                HttpClient = client;
                ClientType = clientType;
            }
        }

        /// <summary>
        /// Polls the upgrade state once a second. It is started by UploadFirmware() and stopped by
        /// SendFirmwareUploadStatus on a terminal status or by Dispose.
        /// </summary>
        System.Timers.Timer m_getStateTimer = new System.Timers.Timer();

        HttpClientContainer m_httpClient = null;
        IDevice m_device = null;
        string m_username, m_password;
        string m_firmwareUploadFile = null;
        private CancellationTokenSource m_cts = new CancellationTokenSource();
        /// <summary>
        /// Set by Dispose. Every callback checks it, together with m_disposed, and returns early
        /// when it is set.
        /// </summary>
        private bool m_fuCancelled = false;
        private bool m_disposed = false;
        private string m_webCleintID;

        public class PassEncryption
        {
            public const string OldDigest = "OldDigest";
            public const string Default = "Default";
        }

        /// <summary>
        /// baseClientID becomes the JSON "id" of every request and the loginid in the upload
        /// cookie. m_password is filled inside the SecureStringTools callback and later feeds the
        /// login digests.
        /// </summary>
        public DahuaRpc2(IDevice device, string webClient, int baseClientID)
        {
            m_device = device;
            m_webCleintID = webClient;

            SecureStringTools.UseUnsafe(m_device.URL.SecurePassword, pwd =>
            {
                m_password = pwd;
            });

            m_username = m_device.URL.Username;
            AdvHttpClient rpcClient = new AdvHttpClient(new NetworkCredential(m_username, m_device.URL.SecurePassword), CMSecurity.ValidateRemoteCertificate, false);
            m_httpClient = new HttpClientContainer(rpcClient, ClientType.Upload) { ID = baseClientID };

            // The handler is attached here, but the timer does not run until the upload request
            // has been queued.
            m_getStateTimer.Interval = 1000;
            m_getStateTimer.Elapsed += new ElapsedEventHandler(GetStateTimer_Elapsed);
        }

        /// <summary>
        /// Sets both flags before stopping the timer and disposing the client, so any reply or tick
        /// that arrives afterwards returns early instead of using the disposed client.
        /// </summary>
        public void Dispose()
        {
            m_disposed = true;

            m_fuCancelled = true;
            m_getStateTimer.Stop();

            m_httpClient.FileUploaded = false;
            m_httpClient.HttpClient.Dispose();
        }

        /// <summary>
        /// Builds the body {"method", "id", optional "params", "object", extra keys, "session"} and
        /// posts it to HttpUrl plus urlSuffix, which defaults to /RPC2. userToken comes back to the
        /// callback as r.UserToken.
        /// </summary>
        public void RequestAsync(AdvHttpClient.Response callback, string method, JObject parameters = null, string objectId = null, JObject extra = null, string urlSuffix = null, object userToken = null)
        {
            JObject jsonObj = new JObject { { "method", method }, { "id", m_httpClient.ID } };

            if (parameters != null)
                jsonObj["params"] = parameters;

            if (objectId != null)
                jsonObj["object"] = objectId;

            // Extra keys are copied to the top level and replace any same-named key already set,
            // such as params. session is written afterwards, so it wins over an extra "session"
            // key.
            if (extra != null)
                foreach (var pair in extra)
                    jsonObj[pair.Key] = pair.Value;

            if (m_httpClient.SessionId != null)
            {
                // Ixdalin clients send the session as a JSON number when it parses as an int, and as
                // a string otherwise. Dahua clients always send it as a string.
                if (m_webCleintID == IxdalinWebClient && int.TryParse(m_httpClient.SessionId, out int value))
                    jsonObj["session"] = value;
                else
                    jsonObj["session"] = m_httpClient.SessionId;
            }
                

            string urlSuff = urlSuffix == null ? "/RPC2" : urlSuffix;
            // Ixdalin clients post the JSON body with a form content type. The body is the same JSON
            // text either way.
            string contentType = m_webCleintID == IxdalinWebClient ? "application/x-www-form-urlencoded" : "application/json";

            m_httpClient.HttpClient.SendAsync(m_device.HttpUrl + urlSuff, HttpMethod.Post,
                new StringContent(jsonObj.ToString(), Encoding.UTF8, contentType),
                callback, userToken);
        }

        /// <summary>
        /// Passes the method name as the user token so GetMethod can recover it in OnRequestAsync.
        /// parameters2 is merged into the body as top-level keys.
        /// </summary>
        public void RequestAsync(string method, JObject parameters = null, JObject parameters2 = null)
        {
            RequestAsync(OnRequestAsync, method, parameters, null, parameters2, null, method);
        }

        /// <summary>
        /// Transport errors, unparsable text and a false "result" all become error responses with
        /// OperationEn.None. For a false result, the whole reply JSON is the message.
        /// </summary>
        private void OnRequestAsync(AdvHttpClientResponse r)
        {
            if (r.Error)
            {
                OnError(OperationEn.None, r);
                return;
            }

            // Process response
            JObject jsonObj = null;
            try
            {
                jsonObj = JObject.Parse(r.StringContent);
            }
            catch (Exception ex)
            {
                OnError(OperationEn.None, "Error parsing response: " + ex.Message, GetMethod(r));
                return;
            }

            if (jsonObj["result"].ToObject<bool>() == false)
            {
                OnError(OperationEn.None, jsonObj.ToString(), GetMethod(r));
                return;
            }

            DahuaRpcResponse response = new DahuaRpcResponse(OperationEn.None, false);
            response.Method = GetMethod(r);
            response.Data = jsonObj.ToString();

            if (onResponse != null)
                onResponse(response);

            // Listeners see a getState reply first, and then it drives the firmware status through
            // CheckUploadStatus.
            if (response.Method == "upgrader.getState")
                CheckUploadStatus(response.Data);
        }

        /// <summary>
        /// First login step: sends an empty password so the reply returns the session and the
        /// challenge. The X-Request header set here stays on the client until OnResponseLoginS2
        /// removes it.
        /// </summary>
        public void LoginAsync()
        {
            Uri uri = new Uri(m_device.HttpUrl);
            m_httpClient.HttpClient.CookieContainer.Add(uri, new Cookie("DHLangCookie30", Uri.EscapeDataString("/web_lang/English.txt")));
            m_httpClient.HttpClient.CookieContainer.Add(uri, new Cookie("DhWebSnapPath", Uri.EscapeDataString("C:\\PictureDownload\\")));
            m_httpClient.HttpClient.CookieContainer.Add(uri, new Cookie("DhWebRecordPath", Uri.EscapeDataString("C:\\RecordDownload\\")));
            m_httpClient.HttpClient.CookieContainer.Add(uri, new Cookie("username", m_username));
            m_httpClient.HttpClient.CookieContainer.Add(uri, new Cookie("DhWebCookie", Uri.EscapeDataString("{\"username\":\"" + m_username + "\",\"pswd\":\"\",\"talktype\":\"1\",\"logintype\":\"0\",\"openall\":\"1\"}")));

            m_httpClient.HttpClient.Headers.Add("X-Request", "JSON");

            JObject paramsObj = new JObject { { "userName", m_username }, { "password", ""  }, { "clientType", m_webCleintID } };

            RequestAsync(OnResponseLoginS1, "global.login", paramsObj, null, null, "/RPC2_Login");
        }

        /// <summary>
        /// Builds an 8-character code from the MD5 of the ASCII password. Each character comes from
        /// a pair of hash bytes summed modulo 62, then mapped onto digits, uppercase letters or
        /// lowercase letters.
        /// </summary>
        private string DhOldDigest(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] passwordMd5Bytes = md5.ComputeHash(Encoding.ASCII.GetBytes(password));
                char[] chars = new char[8];

                for (int i = 0, j = 0; i < 8; i++, j += 2)
                {
                    // j steps 0, 2, ..., 14, so all 16 hash bytes are used in pairs. For example,
                    // bytes 200 and 100 give 300 % 62 = 52, which is 36 or more, so 52 + 61 = 113,
                    // which is 'q'.
                    chars[i] = (char)((passwordMd5Bytes[j] + passwordMd5Bytes[j + 1]) % 62);

                    // 0 to 9 plus 48 gives '0' to '9', 10 to 35 plus 55 gives 'A' to 'Z', and 36
                    // to 61 plus 61 gives 'a' to 'z'.
                    if (chars[i] < 10)
                        chars[i] += (char)48;
                    else if (chars[i] < 36)
                        chars[i] += (char)55;
                    else
                        chars[i] += (char)61;
                }

                return new String(chars);
            }
        }

        /// <summary>
        /// Handles the challenge reply and sends the second global.login with the password encoded
        /// as the reply's "encryption" field asks.
        /// </summary>
        private void OnResponseLoginS1(AdvHttpClientResponse r)
        {
            if (m_disposed)
                return;

            if (m_fuCancelled)
            {
                return;
            }

            if (r.Error)
            {
                OnError(OperationEn.Login, r);
                return;
            }

            JObject jsonObj = null;
            try
            {
                jsonObj = JObject.Parse(r.StringContent);
            }
            catch (Exception ex)
            {
                OnError(OperationEn.Login, "Error parsing response: " + ex.Message);
                return;
            }

            // The session is stored before the second request, so RequestAsync includes it in that
            // request's body.
            m_httpClient.SessionId = jsonObj["session"].ToString();

            var enc = jsonObj["params"]?["encryption"];
            // Without an encryption field no second request is sent, and the flow ends here
            // without a status event.
            if (enc != null)
            {
                string encType = enc.ToString();
                JObject paramsObj = new JObject { { "userName", m_username }, { "clientType", m_webCleintID } };

                // Any encryption value other than these two still sends the second request, but
                // with no password field.
                switch (encType)
                {
                    case PassEncryption.OldDigest:
                        paramsObj["password"] = DhOldDigest(m_password);
                        paramsObj["authorityType"] = encType;
                        break;

                    // Two-level digest: hash1 = uppercase hex MD5 of "user:realm:password", then
                    // the password sent is the uppercase hex MD5 of "user:random:hash1".
                    case PassEncryption.Default:
                        string realm = jsonObj["params"]["realm"].ToString();
                        string random = jsonObj["params"]["random"].ToString();

                        string carg1str = m_username + ":" + realm + ":" + m_password;
                        byte[] carg1byte = Encoding.UTF8.GetBytes(carg1str);

                        string carg1md5 = BitConverter.ToString(MD5.Create().ComputeHash(carg1byte)).Replace("-", "").ToUpper();

                        string carg2str = m_username + ":" + random + ":" + carg1md5;
                        byte[] carg2byte = Encoding.UTF8.GetBytes(carg2str);

                        paramsObj["password"] = BitConverter.ToString(MD5.Create().ComputeHash(carg2byte)).Replace("-", "").ToUpper();
                        paramsObj["authorityType"] = encType;
                        paramsObj["passwordType"] = encType;
                        break;
                }

                // The session is also set as a cookie for the second login request.
                if (m_httpClient.SessionId != null)
                {
                    Uri uri = new Uri(m_device.HttpUrl);
                    m_httpClient.HttpClient.CookieContainer.Add(uri, new Cookie("DhWebClientSessionID", m_httpClient.SessionId));
                }

                RequestAsync(OnResponseLoginS2, "global.login", paramsObj, null, null, "/RPC2_Login");
            }
        }

        /// <summary>
        /// Handles the final login reply. Removing X-Request first means the upload and the polling
        /// requests are sent without it.
        /// </summary>
        private void OnResponseLoginS2(AdvHttpClientResponse r)
        {
            if (m_disposed)
                return;

            if (m_fuCancelled)
                return;

            m_httpClient.HttpClient.Headers.Remove("X-Request");

            string failMsg = "";
            bool error = true;
            // Process response
            if (!r.Error)
            {
                JObject jsonObj = null;
                try
                {
                    jsonObj = JObject.Parse(r.StringContent);
                    error = !jsonObj["result"].ToObject<bool>();
                }
                catch (Exception ex)
                {
                    error = true;
                    failMsg = "Error parsing response: " + ex.Message;
                }
            }

            // Listeners get a Login response whether or not login succeeded. A failure also raises
            // a Failed upload status and stops there.
            if (onResponse != null)
                onResponse(new DahuaRpcResponse(OperationEn.Login, error, failMsg));

            if (error)
            {
                SendFirmwareUploadStatus(FirmwareUploadStatus.Failed, Device.tr("Login error"), 0);
                return;
            }

            UploadFirmware();
        }

        /// <summary>
        /// Public entry point. The file path must be set before login, because the private
        /// UploadFirmware() reads it after OnResponseLoginS2 succeeds.
        /// </summary>
        public void UploadFirmware(string file)
        {
            m_firmwareUploadFile = file;
            LoginAsync();
        }

        /// <summary>
        /// Sends the file as one multipart part named "dahuaupgrade" with its file name and an
        /// octet-stream type, after the same language and path cookies as login.
        /// </summary>
        private void UploadFirmware()
        {
            if (m_disposed)
                return;

            if (m_fuCancelled)
            {
                return;
            }

            var mimeInfo = new MimeInfo();
            mimeInfo.AddContentDisposition("name", "dahuaupgrade");
            mimeInfo.AddContentDisposition("filename", PathFileTools.GetFileName(m_firmwareUploadFile, true));
            mimeInfo.AddContentType("application/octet-stream");

            // create multi-parts
            List<AdvMultiPartContent> parts = new List<AdvMultiPartContent>();
            parts.Add(new AdvMultiPartContentFile(m_firmwareUploadFile, mimeInfo.GetContentDispositions(), mimeInfo.GetContentTypes()));

            var httpClient = m_httpClient.HttpClient;

            httpClient.Headers.Add("Connection", "Keep-Alive");
            httpClient.Headers.Add("Cache-Control", "no-cache");

            Uri uri = new Uri(m_device.HttpUrl);
            httpClient.CookieContainer.Add(uri, new Cookie("DHLangCookie30", Uri.EscapeDataString("/web_lang/English.txt")));
            httpClient.CookieContainer.Add(uri, new Cookie("DhWebSnapPath", Uri.EscapeDataString("C:\\PictureDownload\\")));
            httpClient.CookieContainer.Add(uri, new Cookie("DhWebRecordPath", Uri.EscapeDataString("C:\\RecordDownload\\")));
            if (m_httpClient.SessionId != null)
                httpClient.CookieContainer.Add(uri, new Cookie("DhWebClientSessionID", m_httpClient.SessionId));
            httpClient.CookieContainer.Add(uri, new Cookie("username", m_username));
            // Unlike the login cookie, this one also carries loginid, set to the client's request
            // id.
            httpClient.CookieContainer.Add(uri, new Cookie("DhWebCookie", Uri.EscapeDataString("{\"username\":\"" + m_username + "\",\"pswd\":\"\",\"talktype\":\"1\",\"logintype\":\"0\",\"openall\":\"1\",\"loginid\":" + m_httpClient.ID.ToString() + "}")));

            // Only this upload request receives m_cts.Token, so TerminateFirmwareUpload cancels it
            // but not the login requests or the polling.
            httpClient.SendAsync(m_device.HttpUrl + "/RPC2_Upgrade",
                new AdvStreamContent(
                    parts,
                    (List<StringPairObject>)null
                    ),
                OnUploadFirmware, this, null, ct: m_cts.Token);

            // The timer starts right after the send is queued, so state polling runs while the
            // upload is still in progress.
            m_getStateTimer.Start();

        }

        /// <summary>
        /// Maps upload progress onto the first half of the scale. For example, PercentDone 60 is
        /// reported as 30. Values of 2 or less are not reported, and any error reports Failed with
        /// progress 0.
        /// </summary>
        private void OnUploadFirmware(AdvHttpClientResponse r)
        {
            if (m_disposed)
                return;

            if (m_fuCancelled)
                return;

            if (r.Error)
            {
                SendFirmwareUploadStatus(FirmwareUploadStatus.Failed, "", 0);
                return;
            }

            if (r.PercentDone > 2)
            {
                // Obtaining the progress
                var status = FirmwareUploadStatus.Upgrading;
                string msg = Device.tr("Upgrading firmware...");

                SendFirmwareUploadStatus(status, msg, r.PercentDone / 2);

                if (r.Completed || (r.PercentDone >= 99))
                    m_httpClient.FileUploaded = true;
            }
        }

        public void TerminateFirmwareUpload()
        {
            m_cts.Cancel();
        }

        /// <summary>
        /// Reads params.Progress and params.State from a getState reply. Progress defaults to 0 and
        /// State defaults to Upgrading when they are absent. A false result or unparsable text
        /// reports Failed.
        /// </summary>
        public void CheckUploadStatus(string jsonSrc)
        {
            if (m_disposed)
                return;

            if (m_fuCancelled)
                return;

            JObject jsonObj = null;
            try
            {
                jsonObj = JObject.Parse(jsonSrc);
            }
            catch (Exception)
            {
                SendFirmwareUploadStatus(FirmwareUploadStatus.Failed, Device.tr("Error parsing status response"), 0);
                return;
            }

            if (jsonObj["result"].ToObject<bool>() == false)
            {
                SendFirmwareUploadStatus(FirmwareUploadStatus.Failed, Device.tr("Error upload file"), 0);
                return;
            }

            var statusField = jsonObj["params"][ "Progress"];
            int progress = 0;
            if (statusField != null)
                int.TryParse(statusField.ToString(), out progress);

            // Dahua - response to upgrader.getState
            //{"id":2,"params":{"ElapseTiomeSecond":0,"Progress":0,"RemainTimeSecond":0,"State":"Upgrading"},"result":true,"session":"914428820613685"}

            string state = "Upgrading";
            statusField = jsonObj ["params"][ "State"];
            if (statusField != null)
            {
                try
                {
                    state = statusField.ToString();
                }
                catch (Exception)
                {
                    SendFirmwareUploadStatus(FirmwareUploadStatus.Failed, Device.tr("Error parsing upload state"),0);
                    return;
                }
            }

            FirmwareUploadStatus status = FirmwareUploadStatus.None;
            string msg = "";
            // Any other state value sends nothing, and polling continues.
            switch (state)
            {
                case "Upgrading":
                    {
                        status = FirmwareUploadStatus.Upgrading;
                        msg = Device.tr("Upgrading firmware...");

                        // Device progress fills the second half of the scale. For example,
                        // Progress 40 gives 50 + 20 = 70.
                        int p = 50 + (progress / 2);
                        if (m_httpClient.FileUploaded)
                            SendFirmwareUploadStatus(status, msg, p);
                    }
                    break;

                case "Succeeded":
                    status = FirmwareUploadStatus.Upgraded;
                    msg = Device.tr("Firmware upgrade succeeded");
                    SendFirmwareUploadStatus(status, msg, 100);
                    break;

                case "Failed":
                    status = FirmwareUploadStatus.Failed;
                    msg = Device.tr("Firmware upgrade failed");
                    SendFirmwareUploadStatus(status, msg, 100);
                    break;
            }
        }

        /// <summary>
        /// Failed and Upgraded are terminal states, so they stop the polling timer before listeners
        /// are notified. This covers login failure and parse errors as well as the device's final
        /// state.
        /// </summary>
        private void SendFirmwareUploadStatus (FirmwareUploadStatus status, string msg, int progress)
        {
            if (status == FirmwareUploadStatus.Failed || status == FirmwareUploadStatus.Upgraded)
                m_getStateTimer.Stop();

            if (onFirmwareUploadStatus != null)
                onFirmwareUploadStatus(status, msg, progress);
        }

        /// <summary>
        /// Recovers the method name that the RequestAsync overload passed as the user token. It
        /// returns null for any non-string token.
        /// </summary>
        private string GetMethod (AdvHttpClientResponse r)
        {
            if (r.UserToken != null && r.UserToken.GetType() == typeof (string))
                return r.UserToken.ToString();

            return null;
        }

        private void OnError(OperationEn operation, string msg, string method = null)
        {
            var response = new DahuaRpcResponse(operation, true, msg);
            response.Method = method;

            if (onResponse != null)
                onResponse(response);
        }

        /// <summary>
        /// Uses the client's error text when there is any, and a generic message otherwise.
        /// </summary>
        private void OnError(OperationEn operation, AdvHttpClientResponse r)
        {
            string msg = "";

            if (!String.IsNullOrEmpty(r.ErrorMessage))
                msg = r.ErrorMessage;
            else
                msg = "Device response error";

            var response = new DahuaRpcResponse(operation, true, msg);
            response.Method = GetMethod (r);

            if (onResponse != null)
                onResponse(response);
        }

        /// <summary>
        /// Timer ticks arrive on the timer's own thread. Each tick sends a new getState request
        /// without waiting for the previous reply.
        /// </summary>
        private void GetStateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_disposed)
                return;

            if (m_fuCancelled)
                return;

            // A params object is always passed, so every getState request carries a params member.
            JObject jsonObj = new JObject { { "", "" } };

            RequestAsync("upgrader.getState", jsonObj, null);
        }
    }
}
