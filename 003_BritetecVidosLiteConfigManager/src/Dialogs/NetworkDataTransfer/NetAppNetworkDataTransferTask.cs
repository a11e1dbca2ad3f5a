/*
 * Downloads a support data bundle from a storage system's REST interface as a chain of HTTP
 * requests on the inherited client. Start logs in. Each completed response then arrives in the
 * overridden OnResponse, which branches on m_processingStatus, the step that issued the request,
 * to start a bundle job, poll its status, and finally download the produced file into
 * DownloadTarget. Polling is paced by a one-shot one-second timer that each incomplete status
 * response re-arms. Any completed response carrying an error message ends the task through
 * SendError. The constructor swaps the inherited URL for an https URL that all request paths are
 * appended to.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Timers;
using System.Xml.Linq;
using System.Runtime.Serialization.Json;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    /// <summary>
    /// Download support data from storage system
    /// </summary>
    public class NetAppNetworkDataTransferTask : HttpNetworkDataTransferTask
    {
        private string tr(string text) { return Translator.Translate("NetAppNetworkDataTransferTask", text); }

        /// <summary>
        /// identify, which request is in progress used for the http response
        /// </summary>
        public enum ProcessingStatusEn
        {
            /// <summary>
            /// None is the value before Start; OnResponse handles only the four request steps, in
            /// the order login, start, status (repeated), download.
            /// </summary>
            None,
            RequestLogin,
            RequestStart,
            RequestStatus,
            DownloadFile,
            Done,
            Failed
        }

        /// <summary>
        /// json result of start, status and result az json
        /// </summary>
        public class JsonResponse
        {
            /// <summary>
            /// Id from start result
            /// </summary>
            public string RequestId = "";

            /// <summary>
            /// Download file name fram status result
            /// </summary>
            public string Filename = "";

            /// <summary>
            /// parse json
            /// </summary>
            /// <param name="jsonString"></param>
            /// <returns></returns>
            public bool Parse(string jsonString)
            {
                // Returns false for empty input or for JSON the reader rejects; otherwise it
                // returns true, even when none of the known keys occur, leaving those fields at
                // their defaults.
                if (string.IsNullOrEmpty(jsonString) == true)
                {
                    return false;
                }
                byte[] jsonBytes = Encoding.UTF8.GetBytes(jsonString);
                XmlDocument doc = new XmlDocument();
                string xml = string.Empty;
                try
                {
                    // The JSON reader maps the object to XML whose root element has one child per
                    // top-level key, named after the key, so the keys are matched below by
                    // LocalName.
                    using (var reader = JsonReaderWriterFactory.CreateJsonReader(jsonBytes, XmlDictionaryReaderQuotas.Max))
                    {
                        var root = XElement.Load(reader);
                        xml = root.ToString();
                        doc.LoadXml(root.ToString());
                    }
                }
                catch { return false; }
                if (doc == null || doc.FirstChild == null)
                {
                    return false;
                }
                // Only the known keys are read; "progress" is a nested object whose complete and
                // percentage members are read, so {"progress":{"complete":false,"percentage":40}}
                // sets Complete false and Percentage 40.
                foreach (XmlNode node in doc.FirstChild.ChildNodes)
                {
                    switch (node.LocalName)
                    {
                        case "requestId":
                            RequestId  = node.InnerText;
                            break;
                        case "progress":
                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                switch (childNode.LocalName)
                                {
                                    case "complete":
                                        Complete = GuardedConvert.ToBoolean(childNode.InnerText);
                                        break;
                                    case "percentage":
                                        Percentage = GuardedConvert.ToInt32(childNode.InnerText);
                                        break;
                                }
                            }
                            break;
                        case "sizeInBytes":
                            SizeInBytes = GuardedConvert.ToInt32(node.InnerText);
                            break;
                        case "filename":
                            Filename = node.InnerText;
                            break;
                    }
                }
                return true;
            }

            public bool Complete;
            public int Percentage;
            public long SizeInBytes;
        }

        /// <summary>
        /// switch to update UI data
        /// </summary>
        private ProcessingStatusEn m_processingStatus;

        /// <summary>
        /// url examples
        /// /storage-systems/1/support-data
        /// </summary>
        /// <param name="transferOptions"></param>
        /// <param name="device"></param>
        /// <param name="name"></param>
        public NetAppNetworkDataTransferTask(NetworkDataTransferOptions transferOptions, IDevice device, string name)
            : base(transferOptions, device, name)
        {
            // With AutoReset off the timer fires once per Start, and each incomplete status
            // response starts it again, so each poll comes at least a second after the previous
            // reply.
            m_timer.Interval = 1000;    // milisec
            m_timer.AutoReset = false;
            m_timer.Elapsed += TimerElapsed;
            
            
            Url url = null;
            // An iSCSI device with data uses its stored management address and that entry's
            // password when an address is set; otherwise the device IP and password are used,
            // always over https.
            if (device is IscsiDevice && ((IscsiDevice)device).Data != null)
            {
                IscsiDbInfo iscsiDbInfo = ((IscsiDevice)device).Data.IscsiDbInfo;
                if (!string.IsNullOrEmpty(iscsiDbInfo.MgmtAddress))
                {
                    url = new Url(string.Format("https://{0}", iscsiDbInfo.MgmtAddress));
                    url.SecurePassword = iscsiDbInfo.securePassword;
                }
                else
                {
                    url = new Url(string.Format("https://{0}", device.URL.IpAddress));     // Need to use management ip not iSCSI ip
                    url.SecurePassword = device.URL.SecurePassword;
                }
            }
            else
            {
                url = new Url(string.Format("https://{0}", device.URL.IpAddress));     // Need to use management ip not iSCSI ip
                url.SecurePassword = device.URL.SecurePassword;
            }
            // Replaces the URL set by the base constructor; m_urlString is the prefix for every
            // REST path, and the display name gets the URL ID.
            m_url = url;
            m_urlString = m_url.URL;
            m_name = device.Name + " (" + m_url.ID + ")";
        }

        /// <summary>
        /// Start downloading data
        /// </summary>
        public override void Start()
        {
            // Skips the base Start and its pre-authentication, beginning the request chain with
            // the login.
            State = NetworkDataTransferDialog.StateEn.Started;
            SendRequestLogin();
        }

        /// <summary>
        /// REST call to log in
        /// </summary>
        private void SendRequestLogin()
        {
            SendStatusChanged(tr("Login..."));
            m_processingStatus = ProcessingStatusEn.RequestLogin;

            // netapp-suppress-basicauth goes in the content headers here; the status polls add it
            // to the client's default headers instead.
            List<StringPairObject> contentHeaders = new List<StringPairObject>();
            contentHeaders.Add(new StringPairObject("Content-Type", "application/json;charset=utf-8"));
            contentHeaders.Add(new StringPairObject("netapp-suppress-basicauth", "true"));

            byte[] buffer = null;
            SecureStringTools.Use(m_url.SecurePassword, pwd =>
                {
                    // Backslashes are escaped before quotes, so the backslashes added for quotes
                    // are not doubled again: a password a"b\ is written as a\"b\\. The plain
                    // password exists only inside this callback.
                    string escapedPwd = pwd == null ? "" : pwd.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    buffer = Encoding.UTF8.GetBytes("{\"userId\":\"rw\",\"password\":\"" + escapedPwd + "\"}");
                });

            // Completion arrives in OnResponse with m_processingStatus at RequestLogin, which
            // starts the job.
            m_httpClient.SendAsync(m_urlString + "/devmgr/utils/login", new AdvStreamContent(buffer, contentHeaders), OnResponse);
        }

        /// <summary>
        /// REST call to start processing Request
        /// </summary>
        private void SendRequestStart()
        {
            m_processingStatus = ProcessingStatusEn.RequestStart;

            List<StringPairObject> contentHeaders = new List<StringPairObject>();
            contentHeaders.Add(new StringPairObject("Content-Type", "application/json;charset=utf-8"));
            contentHeaders.Add(new StringPairObject("netapp-suppress-basicauth", "true"));
            // The requested file name is fixed; the name to download is taken from the status
            // response later.
            byte[] buffer = Encoding.UTF8.GetBytes("{\"type\":\"supportBundle\",\"filename\":\"support-data.7z\"}");
            m_httpClient.SendAsync(m_urlString + "/devmgr/v2/storage-systems/1/support-data", new AdvStreamContent(buffer, contentHeaders), OnResponse);
        }

        /// <summary>
        /// send a request to the backgound thread to check the file processigs
        /// </summary>
        private void SendRequestStatus()
        {
            SendStatusChanged(tr("Preparing file..."));
            m_processingStatus = ProcessingStatusEn.RequestStatus;
            // Polls repeat, so the header is added to the client's default headers only on the
            // first one; the download step removes it again.
            if (!m_isSetNetappSuppressBasicauth)
            {
                m_isSetNetappSuppressBasicauth = true;
                m_httpClient.Headers.Add("netapp-suppress-basicauth", "true");
            }
            // The job is addressed by the ID cut from the start response.
            m_httpClient.GetAsync(m_urlString + "/devmgr/v2/storage-systems/1/support-data/" + m_requestId, OnResponse, this);
        }

        private void SendError(string errorMsg)
        {
            // Sets Error and reports the message both as the status and as the finish result.
            State = NetworkDataTransferDialog.StateEn.Error;
            SendStatusChanged(errorMsg);
            SendOperationFinished(State, errorMsg);
        }

        /// <summary>
        /// id of th request
        /// </summary>
        private string m_requestId = "";

        /// <summary>
        /// prevent doubled head element
        /// </summary>
        private bool m_isSetNetappSuppressBasicauth;

        /// <summary>
        /// Timer to poll the request status
        /// </summary>
        private System.Timers.Timer m_timer = new System.Timers.Timer();

        /// <summary>
        /// Base URL text that every REST path is appended to.
        /// </summary>
        private string m_urlString = string.Empty;

        public override void Cancel()
        {
            base.Cancel();
            // Stopping the timer prevents a pending poll; TimerElapsed also polls only while State
            // is Started.
            if (m_timer.Enabled)
                m_timer.Stop();
        }

        protected override void OnResponse(AdvHttpClientResponse r)
        {
            // Intermediate callbacks are ignored here, so this task reports progress only from the
            // job status percentages.
            if (!r.Completed)
            {
                return;
            }
            // Any error message, from any step, ends the chain.
            if (!string.IsNullOrEmpty(r.ErrorMessage))
            {
                SendError(r.ErrorMessage);
                return;
            }

            switch (m_processingStatus)
            {
                case ProcessingStatusEn.RequestLogin:
                    // On Login, start the Job
                    SendRequestStart();
                    break;
                case ProcessingStatusEn.RequestStart:
                    // On Start, update requestId and execute status check
                    if (!string.IsNullOrEmpty(r.StringContent))
                    {
                        // The ID is cut out by text search rather than JSON parsing: after
                        // requestId" (10 characters), the next quote opens the value and the one
                        // after it closes it. For {"requestId":"42"} the key is at 2, the opening
                        // quote at 13 and the closing quote at 16, giving "42".
                        int startIndex = r.StringContent.IndexOf("requestId\"");
                        if (startIndex > 0)
                        {
                            int idStart = r.StringContent.IndexOf("\"", startIndex + 10);
                            if (idStart > 0)
                            {
                                int idEnd = r.StringContent.IndexOf("\"", idStart + 1);
                                if (idEnd > 0)
                                {
                                    m_requestId = r.StringContent.Substring(idStart + 1, idEnd - (idStart + 1));
                                }
                            }
                        }
                    }
                    // Without an ID the status cannot be polled, so the task ends in error.
                    if (string.IsNullOrEmpty(m_requestId))
                    {
                        SendError(tr("Error getting request ID."));
                        return;
                    }

                    SendRequestStatus();
                    break;
                case ProcessingStatusEn.RequestStatus:
                    // On status, check if download is ready
                    JsonResponse jResponse = new JsonResponse();
                    if (!jResponse.Parse(r.StringContent))
                    {
                        SendError(tr("Error parsing status information."));
                        return;
                    }

                    // For an unfinished job the percentage is shown and the timer schedules the
                    // next poll.
                    if (!jResponse.Complete)
                    {
                        SenTransferProgressChanged(jResponse.Percentage, 0);
                        m_timer.Start();
                    }
                    else
                    {
                        // we got a file name, need to update transfer option for target path execute download request
                        m_transferOptions.DownloadFile = new TargetFile(jResponse.Filename, m_transferOptions.DownloadFile?.FolderPath ?? "");
                        SendStatusChanged(tr("Downloading file..."));

                        m_processingStatus = ProcessingStatusEn.DownloadFile;
                        // For the file request the suppress header is swapped for
                        // Upgrade-Insecure-Requests, and auto-delete=true is passed in the query.
                        m_httpClient.Headers.Remove("netapp-suppress-basicauth");
                        m_httpClient.Headers.Add("Upgrade-Insecure-Requests", "1");

                        m_httpClient.GetAsync(m_urlString + "/devmgr/v2/files/" + jResponse.Filename + "?auto-delete=true", OnResponse, this, DownloadTarget);
                    }
                    break;
                case ProcessingStatusEn.DownloadFile:
                    // On Download, send finish
                    State = r.Error ? NetworkDataTransferDialog.StateEn.Error : NetworkDataTransferDialog.StateEn.Done;
                    SendStatusChanged(State == NetworkDataTransferDialog.StateEn.Done ? tr("Done") : r.ErrorMessage);
                    SendOperationFinished(State, r.ErrorMessage);
                    break;
            }
        }

        private void TimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread when no
            // SynchronizingObject is set, as here; polling continues only while State is Started,
            // so any other state stops the loop.
            if (this.State != NetworkDataTransferDialog.StateEn.Started)
                return;

            SendRequestStatus();
        }
    }
}
