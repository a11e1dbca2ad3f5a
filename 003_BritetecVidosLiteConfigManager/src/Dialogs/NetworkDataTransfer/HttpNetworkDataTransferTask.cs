/*
 * Runs an HTTP download or upload for one device and turns the HTTP client's progress callbacks
 * into task state and status messages. The constructor picks or builds the client, Start issues
 * the request, and every progress or completion callback lands in OnResponse, which moves State
 * from Started to Transfering and finally to Done or Error. An upload first sends a GET to the
 * target URL and only uploads from PreAuthDone once that GET completes, unless the client already
 * carries a Basic Authorization header. DownloadTarget opens the file a response body is written
 * to, and TargetURL joins the device URL with the options' path.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Net;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using StateEn = Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    /// <summary>
    /// HTTP Data Transfer
    /// </summary>
    public class HttpNetworkDataTransferTask : NetworkDataTransferTask
    {
        /// <summary>
        /// Looks up translations under this class's context name.
        /// </summary>
        private string tr(string text) { return Translator.Translate("HttpNetworkDataTransferTask", text); }

        /// <summary>
        /// Replaced on every Start, so a token cancelled in an earlier run does not stop the new
        /// request.
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();
        private const int Timeout1Day = 24 * 60 * 60;

        /// <summary>
        /// http client
        /// </summary>
        protected IAdvHttpClient m_httpClient;

        /// <summary>
        /// construction
        /// </summary>
        /// <param name="to"></param>
        /// <param name="device"></param>
        /// <param name="name"></param>
        public HttpNetworkDataTransferTask(NetworkDataTransferOptions to, IDevice device, string name, bool useNetClient=false)
            : base(to, new Url(device.HttpUrl), name)
        {
            // A device whose RcppDeviceClass is set supplies its own client; useNetClient forces a
            // new client with its own credential cache instead.
            if (device.RcppDeviceClass != null && !useNetClient)
            {
                m_httpClient = device.HttpClient;

            }
            else
            {
                var credentials = new NetworkCredential(device.URL.Username, device.URL.SecurePassword);
                CredentialCache cc = new CredentialCache();
                // The credentials are registered for the https form of the URL under Basic and
                // Digest, and for the http form under Digest only, so the cache holds no Basic
                // entry for plain http.
                Url targetUrl = m_url.Clone();
                targetUrl.Protocol = "https";
                cc.Add(new Uri(targetUrl.URL), AuthenticationSchemes.Basic.ToString(), credentials);
                cc.Add(new Uri(targetUrl.URL), AuthenticationSchemes.Digest.ToString(), credentials);

                targetUrl.Protocol = "http";
                cc.Add(new Uri(targetUrl.URL), AuthenticationSchemes.Digest.ToString(), credentials);

                m_httpClient = new AdvHttpClient(cc);
            }

            // Audio-Conference only use Basic-Auth
            if (device.Type == DeviceType.LTC8852_AUDIO_CONFERENCE || device.Type == DeviceType.LTC8901_AUDIO_CONFERENCE || device.Type == DeviceType.LTC8902_AUDIO_CONFERENCE || device.Type == DeviceType.LTC8903_AUDIO_CONFERENCE)
            {
                // For these audio conference types the Basic header is set up front; Start's
                // Upload branch checks for this header to skip the pre-authentication GET.
                AuthHeader ah = AuthHeader.BasicAuthHeader(device);
                m_httpClient.Headers.Authorization = new AuthenticationHeaderValue(ah.Scheme, SecureStringTools.GetString(ah.Content));
            }

            // The options give a TimeSpan but the client takes whole seconds, so 90.5 s becomes
            // 90.
            m_httpClient.Timeout = (int)to.Timeout.TotalSeconds;
        }

        public override void Dispose()
        {
            if (m_httpClient != null)
            {
                // a busy IAsyncResult may cause the dispose of remaining tasks to get stuck, to avoid this, cancel all pending requests
                // this will make the WebRequest GetResponse call to finish with an exception, which will eventually finish the call to the server (for potentioal file downloads) and dispose of any resources/filestreams that are being used.
                // Processor will start a new task and it will work properly.
                // Previous issue was the tasks were stuck into a busy IAsyncResult state, but the processor actions c/ serial port were still working 
                m_httpClient.CancelPendingRequests();
                m_httpClient.Dispose();
                // Clearing the field lets a second Dispose skip the client.
                m_httpClient = null;
            }
            base.Dispose();
        }

        public override void Start()
        {
            base.Start();

            m_cts = new CancellationTokenSource();
            switch (m_transferOptions.Mode)
            {
                case NetworkDataTransferOptions.ModeEn.Download:
                    // Downloads go straight out; DownloadTarget opens the file the body is written
                    // to, and m_cts lets Cancel stop the request.
                    m_httpClient.GetAsync(TargetURL(), m_transferOptions.HeaderOptions, OnResponse, this, DownloadTarget, m_cts.Token);
                    break;
                case NetworkDataTransferOptions.ModeEn.Upload:
                    // Hack because AMG01 support broken on Flash App during startup
                    if (m_httpClient.Headers.Authorization != null && m_httpClient.Headers.Authorization.Scheme == AuthenticationSchemes.Basic.ToString())
                    {
                        // With a Basic header already set there is nothing to negotiate, so a
                        // locally built response with PercentDone 100 is passed to PreAuthDone,
                        // which continues only if that response reports Completed.
                        PreAuthDone(new AdvHttpClientResponse(TargetURL(), null, null, true, m_httpClient, null) { PercentDone = 100 });
                    }
                    else
                    {
                        AdvStreamContent content;
                        if (m_transferOptions.MimeInfo == null)
                        {
                            content = new AdvStreamContent(m_transferOptions.UrlPath, m_transferOptions.HeaderOptions);
                        }
                        else
                        {
                            content = new AdvStreamContent(Enumerable.Empty<AdvMultiPartContent>().ToList(), m_transferOptions.HeaderOptions);
                        }
                        // This GET lets the client authenticate against the target before the body
                        // is sent; the upload itself starts in PreAuthDone.
                        m_httpClient.GetAsync(TargetURL(), PreAuthDone);
                    }
                    break;
            }
        }

        void PreAuthDone(AdvHttpClientResponse response)
        {
            // Progress callbacks of the pre-authentication GET are ignored; only its completion
            // matters.
            if (!response.Completed)
            {
                return;
            }
            if (response.Error)
            {
                // A failed pre-authentication is passed to OnResponse marked 100 percent, so the
                // task ends in Error with the client's message.
                response.PercentDone = 100;
                OnResponse(response);
                return;
            }

            m_httpClient.Timeout = (int)m_transferOptions.Timeout.TotalSeconds;

            // Without MIME info, UrlPath and the header options build the content; with MIME info
            // the body is multipart, with a memory part for UploadContent and a file part for
            // UploadFile, each using the same dispositions and types, and an empty list when both
            // are null.
            if (m_transferOptions.MimeInfo == null)
            {
                AdvStreamContent content;
                content = new AdvStreamContent(m_transferOptions.UrlPath, m_transferOptions.HeaderOptions);
                m_httpClient.SendAsync(TargetURL(), content, OnResponse, this, DownloadTarget, m_cts.Token);
            }
            else
            {
                List<AdvMultiPartContent> contentList = new List<AdvMultiPartContent>();
                if (m_transferOptions.UploadContent != null)
                {
                    contentList.Add(new AdvMultiPartContentMemory(m_transferOptions.UploadContent, m_transferOptions.MimeInfo.GetContentDispositions(), m_transferOptions.MimeInfo.GetContentTypes()));
                }
                if (m_transferOptions.UploadFile != null)
                {
                    contentList.Add(new AdvMultiPartContentFile(m_transferOptions.UploadFile, m_transferOptions.MimeInfo.GetContentDispositions(), m_transferOptions.MimeInfo.GetContentTypes()));
                }
                AdvStreamContent content = new AdvStreamContent(contentList, m_transferOptions.HeaderOptions);
                m_httpClient.SendAsync(TargetURL(), content, OnResponse, this, DownloadTarget, m_cts.Token);
            }
        }

        /// <summary>
        /// Get File to save the incoming data
        /// </summary>
        protected Stream DownloadTarget
        {
            get
            {
                // Returns null, meaning no file target, when the options name no download file or
                // give an empty file name.
                TargetFile tf = m_transferOptions.DownloadFile;
                if (tf == null)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(tf.FileName))
                {
                    return null;
                }
                // The file is named after the URL ID and the options' file name, with illegal
                // characters replaced by 'p', and an existing file is truncated. Each read opens a
                // new FileStream, so the property is read once per request and the stream is
                // handed to the client.
                string url = PathFileTools.ReplaceIllegalChars(string.Format("{0}_{1}", m_url.ID, tf.FileName), 'p');
                url = Path.Combine(tf.FolderPath, url);
                FileMode fm = File.Exists(url) ? FileMode.Truncate : FileMode.Create;
                Stream downloadStream = new FileStream(url, fm, FileAccess.ReadWrite);
                return downloadStream;
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            // Cancelling both the client's pending requests and the token covers requests started
            // with and without m_cts.Token, such as the pre-authentication GET.
            m_httpClient.CancelPendingRequests();
            m_cts.Cancel();
        }

        /// <summary>
        /// return the targer url as string
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected string TargetURL(string path = null)
        {
            // Joins with exactly one slash when neither side has one: base URL "base" with path
            // "cfg" or "/cfg" gives "base/cfg", and an empty path gives "base/".
            if (path == null)
            {
                path = m_transferOptions.UrlPath;
            }
            string res = m_url.URL; // the Url does not support multiple "/"
            if (!res.EndsWith("/"))
            {
                if (string.IsNullOrEmpty(path) || !path.StartsWith("/"))
                {
                    res += "/";
                }
            }
            if (!string.IsNullOrEmpty(path))
            {
                res += path;
            }
            return res;
        }

        /// <summary>
        /// default response action
        /// </summary>
        /// <param name="r"></param>
        protected virtual void OnResponse(AdvHttpClientResponse r)
        {
            // The first callback with progress while Started moves the task to Transfering and
            // shows the file message.
            if (r.PercentDone > 0 && State == StateEn.Started)
            {
                // switch to Transfering on Progress
                State = StateEn.Transfering;
                if (r.IsGet)
                {
                    SendStatusChanged(tr("Downloading file"));
                }
                else
                {
                    SendStatusChanged(tr("Uploading file"));
                }
            }

            // Every callback, complete or not, forwards the percent and byte count; later progress
            // replaces the status with the data message.
            SenTransferProgressChanged(r.PercentDone, r.BytesTransmitted);
            // Update title and detail on Progress
            if (r.PercentDone > 0)
            {
                if (r.IsGet)
                {
                    SendStatusChanged(tr("Downloading data"));
                }
                else
                {
                    SendStatusChanged(tr("Uploading data"));
                }
            }

            // Only the final callback continues: an empty error message means Done, and anything
            // else means Error, with that message as the status.
            if (!r.Completed)
            {
                return;
            }

            string errorMsg = r.ErrorMessage;
            State = string.IsNullOrEmpty(errorMsg) ? StateEn.Done : StateEn.Error;
            SendStatusChanged(State == StateEn.Done ? tr("Done") : errorMsg);    // change to Done or error

            MemoryStream ms = null;
            // Only a successful GET passes a copy of the body to listeners; uploads and failures
            // pass null.
            if (r.IsGet && string.IsNullOrEmpty(errorMsg))
            {
                ms = r.GetStreamCopy();
            }
            SendOperationFinished(State, errorMsg, ms);
        }
    }
}
