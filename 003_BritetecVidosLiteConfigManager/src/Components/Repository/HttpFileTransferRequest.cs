using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// One HTTP file transfer with a device: a GET into the response stream, or a POST of the
    /// content the subclasses give. The callback gets the progress responses and the completed
    /// one (Completed set).
    /// </summary>
    public class HttpFileTransferRequest
    {
        protected readonly string m_url;
        protected readonly IDevice m_device;

        public HttpFileTransferRequest(string url, string remoteFile, IDevice device)
            : this(string.IsNullOrEmpty(remoteFile) ? url : NetUtil.Combine(url, remoteFile), device)
        {
        }

        public HttpFileTransferRequest(string url, IDevice device)
        {
            m_url = url;
            m_device = device;
        }

        /// <summary> Content to post; null for a download. </summary>
        protected virtual HttpContent CreateContent()
        {
            return null;
        }

        /// <param name="timeout">time-out in seconds</param>
        public void Send(CancellationToken ct, int timeout, AdvHttpClient.Response callback, Stream responseStream)
        {
            var client = new AdvHttpClient(m_device);
            client.Timeout = timeout;
            AdvHttpClient.Response response = (r) =>
            {
                callback(r);
                if (r.Completed)
                    client.Dispose();
            };
            var content = CreateContent();
            if (content == null)
                client.GetAsync(m_url, response, null, responseStream, ct);
            else
                client.SendAsync(m_url, content, response, null, responseStream, ct);
        }
    }

    /// <summary> Posts a byte array with the given content type. </summary>
    public class HttpFileTransferRequestWithByteArray : HttpFileTransferRequest
    {
        private readonly byte[] m_data;
        private readonly string m_contentType;

        public HttpFileTransferRequestWithByteArray(string url, string remoteFile, IDevice device, byte[] data, string contentType)
            : base(url, remoteFile, device)
        {
            m_data = data;
            m_contentType = contentType;
        }

        protected override HttpContent CreateContent()
        {
            return new AdvStreamContent(m_data, m_contentType);
        }
    }

    /// <summary> Posts a prepared stream content, e.g. a file. </summary>
    public class HttpFileTransferRequestWithStreamContent : HttpFileTransferRequest
    {
        private readonly AdvStreamContent m_content;

        public HttpFileTransferRequestWithStreamContent(string url, string remoteFile, IDevice device, AdvStreamContent content)
            : base(url, remoteFile, device)
        {
            m_content = content;
        }

        protected override HttpContent CreateContent()
        {
            return m_content;
        }
    }

    /// <summary> Posts a multipart form of the given parts. </summary>
    public class HttpFileTransferRequestWithMultiPart : HttpFileTransferRequest
    {
        private readonly List<AdvMultiPartContent> m_parts;

        public HttpFileTransferRequestWithMultiPart(string url, List<AdvMultiPartContent> parts, IDevice device)
            : base(url, device)
        {
            m_parts = parts;
        }

        protected override HttpContent CreateContent()
        {
            return new AdvStreamContent(m_parts);
        }
    }
}
