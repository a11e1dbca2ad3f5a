/*
 * Client for the Security and Safety Things store, reached through Instance: it logs in through
 * SstOauth2, sends API requests to the integrator server and turns the answers into events.
 * RequestAsync queues each ApiRequest on the thread pool, RequestAsyncPriv picks the HTTP form,
 * and OnHttpClientResponse uses the request's ApiCall path to choose a parser. The parser converts
 * the JSON answer to XML and builds the result object, and apiRequestResponse or
 * apiTransferProgress is then raised. The bearer token set in OnAccessTokenResponse goes with
 * every later request, and the m_openStoreDialog flag carries a pending dialog open across the
 * asynchronous login. Shutdown sets m_shutdown before disposing anything, so late callbacks return
 * early.
 */
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Xml;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings
{
    public class SstStore
    {
        public delegate void ApiRequestResponseDelegate(ApiRequest apiRequest, bool successfull, object data);
        public event ApiRequestResponseDelegate apiRequestResponse;

        public delegate void ApiTransferProgressDelegate(ApiRequest apiRequest, int percentDone);
        public event ApiTransferProgressDelegate apiTransferProgress;

        public Action<bool> StoreReachableChanged;

        public SstDeviceDatabase DeviceDatabase { get; } = new SstDeviceDatabase();

        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// Created on first access to Instance and reset to null by Shutdown, so any access after
        /// Shutdown builds a fresh store.
        /// </summary>
        private static SstStore m_instance;
        public static SstStore  Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new SstStore();
                }
                return m_instance;
            }
        }

        public      const string      AppFolder      = "\\Apps";
        public      const string      LicensesFolder = "\\Licenses";
        /// <summary>
        /// Root for local store data: the Apps and Licenses subfolders, the license files read by
        /// GetLicense and the device database file.
        /// </summary>
        public      static string     SstPath        => Config.GetPersonalPath() + "\\SecurityAndSafetyThings";

        string       m_sstIntegratorServerURL = "";
        AdvHttpClient  m_httpClient;
        AdvHttpClient  m_httpClientCheckAvailability;
        SstOauth2      m_oauth2 = new SstOauth2();
        bool           m_shutdown = false;
        SstStoreDialog m_sstStoreDialog;
        /// <summary>
        /// Set when a caller wants the store dialog while login is still running; Connect or
        /// OnAccessTokenResponse clears it and opens the dialog once the token is in, and a login
        /// error clears it without opening.
        /// </summary>
        bool           m_openStoreDialog;
        /// <summary>
        /// Last progress value reported, shared by all requests, so that a repeated percentage is
        /// not reported twice.
        /// </summary>
        int            m_percentDone = -1;
        public bool    StoreReachable { get; private set; }


        /// <summary>
        /// The Apps and Licenses subfolders are created only if creating SstPath reports success.
        /// The token handler is hooked up here, before any Connect can start a login.
        /// </summary>
        public SstStore()
        {
            if (PathFileTools.CreateDirectory(SstPath, true))
            {
                PathFileTools.CreateDirectory(SstPath + AppFolder, true);
                PathFileTools.CreateDirectory(SstPath + LicensesFolder, true);
            }

            m_sstIntegratorServerURL = Settings.Settings.SSTIntegratorServerURL;

            m_oauth2.accessTokenResponse += OnAccessTokenResponse;

            m_httpClient               = new AdvHttpClient(new System.Net.NetworkCredential(), CMSecurity.ValidateStrictMode, false);
            m_httpClient.Timeout       = 15;
        }

        /// <summary>
        /// Returns at once; the check runs on a thread-pool thread, and its result arrives through
        /// OnResponseCheckAvailability.
        /// </summary>
        public void CheckServerAvailability()
        {
            ThreadPool.QueueUserWorkItem(CheckServerAvailabilityThread);
        }

        /// <summary>
        /// Uses a separate client with a shorter timeout than m_httpClient and without the bearer
        /// header, created on the first check and reused after that; it only GETs the authorization
        /// server URL.
        /// </summary>
        void CheckServerAvailabilityThread(object o)
        {
            if (m_httpClientCheckAvailability == null)
            {
                m_httpClientCheckAvailability               = new AdvHttpClient(new System.Net.NetworkCredential(), CMSecurity.ValidateStrictMode, false);
                m_httpClientCheckAvailability.Timeout       = 5;
            }

            m_httpClientCheckAvailability.GetAsync(Settings.Settings.SSTAuthorizationServerURL, OnResponseCheckAvailability);
        }

        void OnResponseCheckAvailability(AdvHttpClientResponse r)
        {
            StoreReachableChanged?.Invoke(true);
            if (m_shutdown)
            {
                return;
            }

            // Any response without an error counts as reachable; its content is not examined.
            StoreReachable = !r.Error;
            if (r.Error)
            {
                CmLog.Log(LoggingCategory.SSTStore, string.Format("SstStore:CheckServerAvailability: Error: {0}", r.ErrorMessage));
            }
            else
            {
                CmLog.Log(LoggingCategory.SSTStore, string.Format("SstStore:CheckServerAvailability: Online"));
            }
            StoreReachableChanged?.Invoke(!r.Error);
        }

        /// <summary>
        /// When already logged in, this only opens a dialog that was waiting for the login.
        /// Otherwise it starts the OAuth2 login, whose result comes back in OnAccessTokenResponse.
        /// </summary>
        public void Connect()
        {
            if (m_shutdown)
            {
                return;
            }

            if (m_oauth2.Connected)
            {
                if (m_openStoreDialog)
                {
                    m_openStoreDialog = false;
                    OpenStoreDialog();
                }
                return;
            }

            m_oauth2.Connect();
        }

        public void Disconnect()
        {
            m_oauth2.Disconnect();
        }

        public void RequestAsync(ApiRequest apiRequest)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                RequestAsyncPriv(apiRequest);
            });
        }

        /// <summary>
        /// The request is passed along as the response's user token so that OnHttpClientResponse
        /// can route the answer. A StreamContent body takes precedence over HttpMethod, and when
        /// neither is set the call is a GET. The URL is the integrator server address followed by
        /// ApiCall.
        /// </summary>
        private void RequestAsyncPriv(ApiRequest apiRequest)
        {
            if (apiRequest.StreamContent != null)
            {
                m_httpClient.SendAsync(m_sstIntegratorServerURL + apiRequest.ApiCall, apiRequest.StreamContent, OnHttpClientResponse, apiRequest);
            }
            else if (apiRequest.HttpMethod != null)
            {
                m_httpClient.SendEmptyAsync(m_sstIntegratorServerURL + apiRequest.ApiCall, apiRequest.HttpMethod, OnHttpClientResponse, apiRequest);
            }
            else
            {
                m_httpClient.GetAsync(m_sstIntegratorServerURL + apiRequest.ApiCall, OnHttpClientResponse, apiRequest);
            }
        }

        /// <summary>
        /// Parses the first node of the converted answer as one app; returns null when the answer
        /// is empty, "[]" or cannot be converted.
        /// </summary>
        SSAppInfo ParseGetOneApp(string jsonData)
        {
            XmlDocument xmlDoc = GetXmlDocument(jsonData);
            if (xmlDoc == null)
            {
                return null;
            }
            
            if (xmlDoc.FirstChild == null)
            {
                return null;
            }

            return SSAppInfo.Parse(xmlDoc.FirstChild);
        }

        /// <summary>
        /// Reads each item child of the first node into a dictionary keyed by AppId; when two items
        /// share an AppId, the first is kept. Returns null, not an empty dictionary, for an empty
        /// or "[]" answer.
        /// </summary>
        Dictionary<string, SSLicenseQuantities> ParseLicenseQuantities(string jsonData)
        {
            XmlDocument xmlDoc = GetXmlDocument(jsonData);
            if (xmlDoc == null)
            {
                return null;
            }

            if (xmlDoc.FirstChild == null)
            {
                return null;
            }

            Dictionary<string, SSLicenseQuantities> licenseQuantitiesOfApps = new Dictionary<string, SSLicenseQuantities>();
            foreach (XmlNode xmlChild in xmlDoc.FirstChild.ChildNodes)
            {
                if (xmlChild.LocalName != "item")
                {
                    continue;
                }
                SSLicenseQuantities licenseQuantities = SSLicenseQuantities.Parse(xmlChild);
                if (!licenseQuantitiesOfApps.ContainsKey(licenseQuantities.AppId))
                {
                    licenseQuantitiesOfApps.Add(licenseQuantities.AppId, licenseQuantities);
                }
            }

            return licenseQuantitiesOfApps;
        }

        /// <summary>
        /// Returns the first item node that SSLicenseQuantities.Parse turns into an object and
        /// skips nodes of any other name; returns null if there is none.
        /// </summary>
        SSLicenseQuantities ParseLicenseQuantitiesOfAnApp(string jsonData)
        {
            XmlDocument xmlDoc = GetXmlDocument(jsonData);
            if (xmlDoc == null)
            {
                return null;
            }

            if (xmlDoc.FirstChild == null)
            {
                return null;
            }

            SSLicenseQuantities licenseQuantities = null;

            foreach (XmlNode xmlChild in xmlDoc.FirstChild.ChildNodes)
            {
                if (xmlChild.LocalName == "item")
                {
                    licenseQuantities = SSLicenseQuantities.Parse(xmlChild);
                }

                if (licenseQuantities != null)
                {
                    break;
                }
            }

            return licenseQuantities;
        }

        /// <summary>
        /// Same shape as ParseLicenseQuantities but keyed by DeviceId; the plain
        /// /license/v1/licenses answer is parsed here too.
        /// </summary>
        Dictionary<string, SSLicensesOfAnApp> ParseLicensesOfAnApp(string jsonData)
        {
            XmlDocument xmlDoc = GetXmlDocument(jsonData);
            if (xmlDoc == null)
            {
                return null;
            }

            if (xmlDoc.FirstChild == null)
            {
                return null;
            }

            Dictionary<string, SSLicensesOfAnApp> licensesOfApps = new Dictionary<string, SSLicensesOfAnApp>();
            foreach (XmlNode xmlChild in xmlDoc.FirstChild.ChildNodes)
            {
                if (xmlChild.LocalName != "item")
                {
                    continue;
                }

                SSLicensesOfAnApp licensesOfAnApp = SSLicensesOfAnApp.Parse(xmlChild);
                if (!licensesOfApps.ContainsKey(licensesOfAnApp.DeviceId))
                {
                    licensesOfApps.Add(licensesOfAnApp.DeviceId, licensesOfAnApp);
                }
            }

            return licensesOfApps;
        }

        /// <summary>
        /// Shared by all parsers. An empty string or the literal empty JSON array "[]" returns null
        /// without any conversion, and a conversion error is logged and also returns null.
        /// </summary>
        XmlDocument GetXmlDocument(string jsonData)
        {
            if (string.IsNullOrEmpty(jsonData) || jsonData == "[]")
            {
                return null;
            }

            JsonTools.GetXmlDocumentResult xmlDocumentResult = JsonTools.GetXmlDocumentFromString(jsonData);
            if (!string.IsNullOrEmpty(xmlDocumentResult.Error))
            {
                CmLog.Log(LoggingCategory.SSTStore, string.Format("SstStore:GetXmlDocument: Error: {0}", xmlDocumentResult.Error));
                return null;
            }

            return xmlDocumentResult.XmlDocument;
        }

        public static void Shutdown()
        {
            if (m_instance == null)
            {
                return;
            }

            m_instance.ShutdownPriv();
            m_instance = null;
        }

        /// <summary>
        /// m_shutdown is set first so that response and token callbacks still in flight see it and
        /// return before touching the clients disposed here.
        /// </summary>
        void ShutdownPriv()
        {
            m_shutdown = true;
            m_oauth2.accessTokenResponse -= OnAccessTokenResponse;

            m_httpClient.Dispose();

            if (m_httpClientCheckAvailability != null)
            {
                m_httpClientCheckAvailability.Dispose();
                m_httpClientCheckAvailability = null;
            }

            m_oauth2.Shutdown();

            DeviceDatabase.Close();
        }

        void SendResponseEvent(ApiRequest apiRequest, bool successfull, object data = null)
        {
            apiRequestResponse?.Invoke(apiRequest, successfull, data);
        }

        void SendTransferProgressEvent(ApiRequest apiRequest, int percentDone)
        {
            apiTransferProgress?.Invoke(apiRequest, percentDone);
        }

        /// <summary>
        /// When a login is needed, the wish is stored in m_openStoreDialog and the dialog opens
        /// once the token arrives.
        /// </summary>
        public void ConnectOpenStoreDialog()
        {
            if (m_oauth2.Connected)
            {
                OpenStoreDialog();
                return;
            }

            m_openStoreDialog = true;
            Connect();
        }

        /// <summary>
        /// Only one dialog exists at a time; a repeated call brings the existing one to the front
        /// through the Win32 SetForegroundWindow call.
        /// </summary>
        private void OpenStoreDialog()
        {
            if (m_sstStoreDialog == null)
            {
                m_sstStoreDialog  = new SstStoreDialog(this);
                m_sstStoreDialog.FormClosed += OnStoreDialog_FormClosed;
                m_sstStoreDialog.Show();
            }
            SetForegroundWindow(m_sstStoreDialog.Handle);
        }


        /// <summary>
        /// Reads the stored license file for this device and app and returns the text of
        /// licenseToken inside a top-level SxSTLicense element. A missing or unreadable file, or a
        /// file without that element, gives an empty string.
        /// </summary>
        public static string GetLicense(string deviceId, string appId)
        {
            XmlDocumentResult xmlDocumentResult = XmlTools.GetXmlDocumentFromFile(SstPath + "\\Licenses\\" + CreateLicenseFileName(deviceId, appId), false);
            if (!string.IsNullOrEmpty(xmlDocumentResult.Error))
            {
                return "";
            }

            foreach (XmlNode xmlChild in xmlDocumentResult.XmlDocument.ChildNodes)
            {
                if (xmlChild.LocalName == "SxSTLicense")
                {
                    foreach (XmlNode xmlChild1 in xmlChild.ChildNodes)
                    {
                        if (xmlChild1.LocalName == "licenseToken")
                        {
                            return xmlChild1.InnerText;
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// A device without RCPP capabilities is never an SST device; otherwise the RCPP
        /// IsSastSystem flag decides.
        /// </summary>
        public static bool IsSstDevice(IDevice device)
        {
            if (device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcppCaps) == false)
            {
                return false;
            }

            return rcppCaps.IsSastSystem;
        }

        /// <summary>
        /// Example: deviceId "cam1" and appId "app2" give "DevID_cam1_AppID_app2_.xml". Characters
        /// not allowed in file names are first encoded by PathFileTools.EncodeIllegalChars, which
        /// is why GetLicense builds the name through this method.
        /// </summary>
        public static string CreateLicenseFileName(string deviceId, string appId)
        {
            return string.Format("DevID_{0}_AppID_{1}_.xml",
                                                           PathFileTools.EncodeIllegalChars(deviceId),
                                                           PathFileTools.EncodeIllegalChars(appId));
        }


        /// <summary>
        /// Closing the dialog drops the reference and logs out, so the next request to open it
        /// starts a new login.
        /// </summary>
        void OnStoreDialog_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            m_sstStoreDialog.FormClosed -= OnStoreDialog_FormClosed;
            m_sstStoreDialog = null;
            Disconnect();
        }

        /// <summary>
        /// On error the message is shown and any pending dialog open is dropped. On success the
        /// token, handled through SecureStringTools.UseUnsafe, becomes the Bearer Authorization
        /// header of m_httpClient and so goes with every later API request.
        /// </summary>
        private void OnAccessTokenResponse(string error, SecureString accessToken)
        {
            if (m_shutdown)
            {
                return;
            }

            CmLog.Log(LoggingCategory.SSTStore, string.Format("Access token response: {0}, token: {1}", error == null, accessToken));
            if (error != null)
            {
                TopMostMessageBox.Show(error, tr("Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                m_openStoreDialog = false;
                return;
            }
            SecureStringTools.UseUnsafe(accessToken, t => 
            {
                m_httpClient.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", t);
            });

            if (m_openStoreDialog)
            {
                m_openStoreDialog = false;
                OpenStoreDialog();
            }
        }

        private static string tr(string text) { return Translator.Translate("SstStore", text); }

        private void OnHttpClientResponse(AdvHttpClientResponse r)
        {
            // Responses that arrive after shutdown, or that carry no ApiRequest token, are
            // ignored.
            if (m_shutdown ||
                r.UserToken == null)
            {
                return;
            }

            ApiRequest apiRequest = (ApiRequest)r.UserToken;
            // Progress callbacks, where Completed is not yet set, report only percentages above
            // zero that differ from the last one sent.
            if (!r.Completed)
            {
                if (r.PercentDone > 0 &&
                    m_percentDone != r.PercentDone)
                {
                    m_percentDone = r.PercentDone;
                    SendTransferProgressEvent(apiRequest, r.PercentDone); 
                }
                return;
            }


            // Completed responses are routed by ApiCall, and the order of tests matters:
            // "/software/v1/apps/42/devices/7" matches this first test and carries no data,
            // "/software/v1/apps/42" is parsed as one app, and "/software/v1/apps/42/download"
            // falls through to raw bytes.
            if (apiRequest.ApiCall.StartsWith("/software/v1/apps/") &&
               apiRequest.ApiCall.Contains("/devices/"))
            {
                SendResponseEvent(apiRequest, !r.Error);
            }
            else if (apiRequest.ApiCall.StartsWith("/software/v1/apps/") &&
                     !apiRequest.ApiCall.EndsWith("/download"))
            {
                SendResponseEvent(apiRequest, !r.Error, ParseGetOneApp(r.StringContent));
            }
            else if (apiRequest.ApiCall == "/license/v1/licensequantities")
            {
                SendResponseEvent(apiRequest, !r.Error, ParseLicenseQuantities(r.StringContent));
            }
            else if (apiRequest.ApiCall.StartsWith("/license/v1/licensequantities/apps/"))
            {
                SendResponseEvent(apiRequest, !r.Error, ParseLicenseQuantitiesOfAnApp(r.StringContent));
            }
            else if (apiRequest.ApiCall.StartsWith("/license/v1/licenses/apps/"))
            {
                SendResponseEvent(apiRequest, !r.Error, ParseLicensesOfAnApp(r.StringContent));
            }
            else if (apiRequest.ApiCall == "/license/v1/licenses")
            {
                SendResponseEvent(apiRequest, !r.Error, ParseLicensesOfAnApp(r.StringContent));
            }
            else
            {
                // Anything else, including downloads, is returned as raw bytes and reported as
                // successful only when r.Error is not set.
                SendResponseEvent(apiRequest, !r.Error, r.GetStreamCopy().ToArray());
            }
        }

    }
}
