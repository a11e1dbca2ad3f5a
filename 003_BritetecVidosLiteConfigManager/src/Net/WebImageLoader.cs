using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// Loads snapshots (JPEG pictures) from a device's web server and hands them to the owner on
    /// the owner's thread. A load either runs once or, started without "once", repeats after each
    /// picture until Stop.
    /// </summary>
    public class WebImageLoader : IDisposable
    {
        private readonly ISynchronizeInvoke m_sync;
        private string m_url;
        private IAdvHttpClient m_client;
        private CancellationTokenSource m_cancel = new CancellationTokenSource();
        private bool m_disposed;

        /// <summary>Called with the loader and each picture.</summary>
        public Action<object, Image> imageReceived;
        /// <summary>Called with the loader and the error text (MessageMap text for its HTTP status).</summary>
        public Action<object, string> error;
        /// <summary>Texts reported instead of the HTTP error, by status code.</summary>
        public Dictionary<int, string> MessageMap = new Dictionary<int, string>();
        /// <summary>Request timeout in milliseconds.</summary>
        public int Timeout = 10000;
        /// <summary>Pictures are turned by this angle (a multiple of 90 degrees) before delivery.</summary>
        public float m_rotateImageAngle;

        /// <summary>Pictures delivered so far.</summary>
        public int ImageCount { get; private set; }

        public WebImageLoader(ISynchronizeInvoke sync)
        {
            m_sync = sync;
        }

        public void SetUrl(string url, IAdvHttpClient client)
        {
            m_url = url;
            m_client = client;
        }

        /// <summary>Loads the picture at url once through the device's web client.</summary>
        public void LoadPicture(string url, IDevice device)
        {
            SetUrl(url, device?.HttpClient);
            LoadPicture(null, true);
        }

        /// <summary>
        /// Loads the picture of the set URL. With a callback the result goes to it (picture or
        /// null and the error text), else to imageReceived or error. Unless once is set, the next
        /// load starts when a picture has arrived.
        /// </summary>
        public void LoadPicture(Action<Image, string> callback, bool once)
        {
            if (m_disposed || m_client == null || string.IsNullOrEmpty(m_url))
            {
                Deliver(callback, null, "No snapshot URL");
                return;
            }
            if (m_cancel.IsCancellationRequested)
                m_cancel = new CancellationTokenSource();
            var cancel = m_cancel;
            var timeout = new CancellationTokenSource(Timeout);
            var ct = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token, timeout.Token).Token;
            m_client.GetAsync(m_url, response =>
            {
                if (!response.Completed || cancel.IsCancellationRequested)
                    return;
                Image image = null;
                string message = null;
                if (response.Error)
                {
                    int status = response.HttpResponseMessage != null ? (int)response.HttpResponseMessage.StatusCode : 0;
                    if (!MessageMap.TryGetValue(status, out message))
                        message = response.ErrorMessage;
                }
                else
                {
                    try
                    {
                        image = Rotate(GetFromHttpReponse(response));
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                    }
                }
                Deliver(callback, image, message, cancel);
                if (image != null && !once && !cancel.IsCancellationRequested)
                    LoadPicture(callback, false);
            }, null, new MemoryStream(), ct);
        }

        private void Deliver(Action<Image, string> callback, Image image, string message, CancellationTokenSource cancel = null)
        {
            System.Action deliver = () =>
            {
                if (cancel != null && cancel.IsCancellationRequested)
                    return;
                if (callback != null)
                {
                    callback(image, message);
                }
                else if (image != null)
                {
                    ImageCount++;
                    imageReceived?.Invoke(this, image);
                }
                else
                {
                    error?.Invoke(this, message);
                }
            };
            if (m_sync != null && m_sync.InvokeRequired)
                m_sync.BeginInvoke(deliver, null);
            else
                deliver();
        }

        private Image Rotate(Image image)
        {
            switch ((((int)m_rotateImageAngle % 360) + 360) % 360)
            {
                case 90: image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                case 180: image.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                case 270: image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
            }
            return image;
        }

        /// <summary>The picture in the body of a completed response.</summary>
        public static Image GetFromHttpReponse(AdvHttpClientResponse response)
        {
            var body = new MemoryStream();
            response.Stream.Seek(0, SeekOrigin.Begin);
            response.Stream.CopyTo(body);
            body.Seek(0, SeekOrigin.Begin);
            return Image.FromStream(body);
        }

        /// <summary>Ends repeated loading; a running request is dropped.</summary>
        public void Stop()
        {
            m_cancel.Cancel();
        }

        public void Dispose()
        {
            Stop();
            m_disposed = true;
        }
    }
}
