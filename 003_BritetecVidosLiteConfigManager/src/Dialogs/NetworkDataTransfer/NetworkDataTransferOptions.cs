/*
 * Carries the settings for one network transfer: direction, request details, the content to upload
 * or the file to download to, a start message, a timeout and a per-device MimeInfo hook. The
 * dialog keeps one instance as a template, and Init copies it per task through the copy
 * constructor. That constructor makes a new header list but carries the other fields by
 * assignment, and it leaves out UseNetClient.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public class NetworkDataTransferOptions
    {
        public ModeEn Mode;

        public bool UseNetClient;

        public MimeInfo MimeInfo;
        public List<StringPairObject> HeaderOptions;

        public string UrlPath = ""; //path to be appended to device URL, e.g. "//cam.cgi"

        /// <summary>
        /// UploadFile and UploadContent exclude each other: setting either property clears the
        /// other one's field.
        /// </summary>
        public TargetFile m_uploadFile;

        public TargetFile UploadFile
        {
            get
            {
                return m_uploadFile;
            }
            set
            {
                m_uploadFile = value;
                m_uploadContent = null;
            }
        }
        
        public byte[] m_uploadContent;
        
        public byte[] UploadContent
        {
            get
            {
                return m_uploadContent;
            }
            set
            {
                m_uploadContent = value;
                m_uploadFile = null;
            }
        }

        public TargetFile DownloadFile;
        public string MsgOnStart;
        public Action<MimeInfo, IDevice> UpdateMimeInfo;

        /// <summary>
        /// Ten seconds unless the TimeSpan constructor replaces it, as the dialog's 180 second
        /// template does.
        /// </summary>
        public TimeSpan Timeout = new TimeSpan(0, 0, 10);

        public enum FileNameStyleEn
        {
            Original,
            UrlId_FileName
        }

        public enum ModeEn
        {
            Download,
            Upload
        }

        public object Tag { get; set; }

        /// <summary>
        /// Leaves Mode at its first value, Download.
        /// </summary>
        public NetworkDataTransferOptions(TimeSpan timout)
        {
            Timeout = timout;
        }

        public NetworkDataTransferOptions(ModeEn mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Writes the upload fields directly, so both keep their values from the source instead of
        /// one clearing the other; UseNetClient is not copied and starts as false.
        /// </summary>
        public NetworkDataTransferOptions(NetworkDataTransferOptions options)
        {
            Mode = options.Mode;
            MimeInfo = options.MimeInfo;
            if (options.HeaderOptions != null)
            {
                // A new list, so adding or removing headers on the copy leaves the source's list
                // unchanged.
                HeaderOptions = new List<StringPairObject>(options.HeaderOptions.ToArray());
            }

            UrlPath = options.UrlPath;
            m_uploadFile = options.UploadFile;
            m_uploadContent = options.UploadContent;
            DownloadFile = options.DownloadFile;
            MsgOnStart = options.MsgOnStart;
            Timeout = options.Timeout;
            UpdateMimeInfo = options.UpdateMimeInfo;
            Tag = options.Tag;
        }
    }
}
