/*
 * Base transfer task: it holds the options, device URL, display name and State, and raises
 * progress, status and finished events tagged with the URL ID so the dialog can find the matching
 * row. Start here only marks the task Started, logs and posts an opening status, and Cancel only
 * sets Canceled. Update and Dispose do nothing in this class; they are virtual, as are the
 * protected Send helpers.
 */
using System;
using System.IO;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public class NetworkDataTransferTask : INetworkDataTransferTask
    {
        protected NetworkDataTransferOptions m_transferOptions;

        public event TransferProgressChangedDelegate transferProgressChanged;

        public delegate void TransferProgressChangedDelegate(string urlID, int progress, long bytesReceived, string msg = null);

        public event OperationFinishedDelegate operationFinished;

        public event StatusChangedDelegate statusChanged;

        public event Action<NetworkDataTransferDialog.StateEn> onStateChanged;

        public delegate void OperationFinishedDelegate(string urlID, NetworkDataTransferDialog.StateEn state, object Tag, string error, MemoryStream stream);

        public delegate void StatusChangedDelegate(string urlID, string msg, string tooltipText = null);

        protected Url m_url;

        private NetworkDataTransferDialog.StateEn m_state;

        public NetworkDataTransferDialog.StateEn State
        {
            get
            {
                return m_state;
            }
            set
            {
                // Assigning the current state again raises no onStateChanged, so listeners see
                // each change only once.
                if (value == m_state)
                    return;

                m_state = value;
                onStateChanged?.Invoke(m_state);
            }
        }

        public Url URL
        {
            get { return m_url; }
        }

        protected string m_name = "";

        public string Name
        {
            get { return m_name; }
            set { m_name = value;}
        }

        public NetworkDataTransferOptions TransferOptions
        {
            get
            {
                return m_transferOptions;
            }
        }

        public bool ProvideByteContentOnFinishedEvent;

        public NetworkDataTransferTask(NetworkDataTransferOptions transferOptions, Url url, string name)
        {
            m_transferOptions = transferOptions;
            m_url = url;
            m_name = name;
        }

        public virtual void Dispose()
        {
        }

        public virtual void Start()
        {
            // State is set before the status message goes out, so a status handler already sees
            // Started.
            State = NetworkDataTransferDialog.StateEn.Started;

            CmLog.Log(LoggingCategory.NetworkDataTransferTask, "Start transfer task: " + Name + " (" + URL.URL + ")");
            if (!string.IsNullOrEmpty(m_transferOptions.MsgOnStart))
            {
                SendStatusChanged(m_transferOptions.MsgOnStart);
            }
            else
            {
                // Without MsgOnStart the text follows Mode: Download shows "Downloading..." and
                // Upload shows "Uploading...".
                SendStatusChanged(m_transferOptions.Mode == NetworkDataTransferOptions.ModeEn.Download ? tr("Downloading...") : tr("Uploading..."));
            }
        }

        public virtual void Cancel()
        {
            State = NetworkDataTransferDialog.StateEn.Canceled;
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Leaves the message argument at its null default.
        /// </summary>
        protected virtual void SenTransferProgressChanged(int progress, long bytesReceived)
        {
            transferProgressChanged?.Invoke(m_url.ID, progress, bytesReceived);
        }

        /// <summary>
        /// Passes this task's own Tag, not the options' Tag. The dialog reads State when it handles
        /// this event, so State must already be Done, Error or Canceled, or the task is not counted
        /// as finished.
        /// </summary>
        protected virtual void SendOperationFinished(NetworkDataTransferDialog.StateEn state, string error, MemoryStream stream = null)
        {
            CmLog.Log(LoggingCategory.NetworkDataTransferTask, "Transfer task finished: " + Name + " (" + URL.URL + ")");
            operationFinished?.Invoke(m_url.ID, state, Tag, error, stream);
        }

        protected virtual void SendStatusChanged(string msg, string tooltipMsg = null)
        {
            statusChanged?.Invoke(m_url.ID, msg, tooltipMsg);
        }

        public object Tag { get; set; }

        string tr(string text)
        {
            return Translator.Translate("NetworkDataTransferTask", text);
        }
    }
}
