using System;
using System.Threading;
using System.Net;
using System.IO;
using System.Drawing;

namespace Britetec.Network
{
   public class HttpImageLoader
    {
        private Image m_image;
        private MemoryStream m_receiveStream;
        private string m_url;
        private const int BUFFER_SIZE = 1024;
        private const int m_defaultTimeout = 5000; // 5 seconds timeout

        public delegate void ImageReceivedEvent();
        public event ImageReceivedEvent imageReceived;
        public delegate void ErrorEvent();
        public event ErrorEvent error;
        /// <summary>
        /// Static, so one event is shared by every loader; the callbacks signal it when a started
        /// request finishes or fails.
        /// </summary>
        public static ManualResetEvent m_allDone = new ManualResetEvent(false);

        public HttpImageLoader()
        { }

        public HttpImageLoader(string url)
        {
            this.m_url = url;
        }

        /// <summary>
        /// Dispose all resources
        /// </summary>
        public void Dispose()
        {
            Stop();

            if (m_image!=null)
            {
                m_image.Dispose();
                m_image = null;
            }

        }

        /// <summary>
        /// Gets the image
        /// </summary>
        public Image GetImage()
        {
            // Reads under the same lock ReadCallBack takes when it swaps in a new image, so a
            // caller gets either the old or the new image object.
            Monitor.Enter(this);
            Image image = m_image;
            Monitor.Exit(this);

            return image;
        }

        /// <summary>
        /// Gets the image url
        /// </summary>
        public string URL
        {
            get { return m_url; }
            set { m_url = value; }
        }

        /// <summary>
        /// Gets plain URL - strips login details if any
        /// </summary>
        private string GetPlainUrl(string s)
        {
            // extract credentials
            int j = s.IndexOf("@");
            if (j > -1)
            {
                int n = s.IndexOf("//");
                return s.Substring(0, n + 2) + s.Substring(j + 1);
            }
            else
                return s;

        }

        /// <summary>
        /// Gets the user login details, if any, from url
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private NetworkCredential GetCredentials(string s)
        {
            string login = "";
            string pass = "";

            // extract login
            int j = s.IndexOf("@");
            if (j > -1)
            {
                int n = s.IndexOf("//");
                // The search starts at "//" so the colon that ends the scheme is skipped.
                int c = s.IndexOf(":", n);
                if (c < 0 || j < c)
                    c = j;
                login = s.Substring(n + 2, c - n - 2);
                if (c != j)
                    pass = s.Substring(c + 1, j - c - 1);
            }

            return new NetworkCredential(login, pass);
        }

        private bool m_freeze = true;
        /// <summary>
        /// Gets the picture
        /// </summary>
        public void LoadPicture()
        {
            LoadPicture(m_url);
        }

        /// <summary>
        /// Gets the picture
        /// </summary>
        public void LoadPicture(string url)
        {
            if (url == null || url.Length == 0) return;
            Monitor.Enter(this);
            // Clears the flag Stop sets, so this request may raise imageReceived again.
            m_freeze = false;

            m_url = url;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetPlainUrl(url));

                // set credentials, if any required
                request.Credentials = (System.Net.ICredentials)GetCredentials(url);

                RequestState rs = new RequestState();
                rs.request = request;

                IAsyncResult r = request.BeginGetResponse(new AsyncCallback(RespCallback), rs);
                // The timer waits only on the response handle and fires at most once; it only
                // covers waiting for the response, not reading the body.
                ThreadPool.RegisterWaitForSingleObject(r.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), request, m_defaultTimeout, true);
            }
            catch (Exception e)
            {
                if (error != null)
                {
                    error.Invoke();
                }
            }
            Monitor.Exit(this);
        }

        /// <summary>
        /// Stops sampling
        /// </summary>
        public void Stop()
        {
            Monitor.Enter(this);
            m_freeze = true;
            Monitor.Exit(this);
        }

        private void TimeoutCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    try
                    {
                        // Aborting makes the pending EndGetResponse throw, so the failure is
                        // reported through error in RespCallback.
                        request.Abort();
                    }
                    catch (Exception e)
                    {
                        if (error != null)
                        {
                            error.Invoke();
                        }
                    }
                }
            }
        }

        #region Async Reader

        private void RespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                RequestState rs = (RequestState)asynchronousResult.AsyncState;
                HttpWebRequest request = rs.request;

                rs.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                Stream responseStream = rs.response.GetResponseStream();
                rs.streamResponse = responseStream;

                // Success here does not end the request; ReadCallBack carries on the chain and
                // does the cleanup and signalling.
                IAsyncResult ar = responseStream.BeginRead(rs.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), rs);
                
            }
            catch (Exception e)
            {
                if (error != null)
                {
                    error.Invoke();
                }
                m_allDone.Set();
            }
        }

        private void ReadCallBack(IAsyncResult asyncResult)
        {
            bool success = false;
            try
            {
                RequestState myRequestState = (RequestState)asyncResult.AsyncState;
                Stream responseStream = myRequestState.streamResponse;
                int read = responseStream.EndRead(asyncResult);
                if (read > 0)
                {
                    myRequestState.ResponseData.Write(myRequestState.BufferRead, 0, read);
                    // Keeps reading until ContentLength bytes have arrived; a response without a
                    // length (-1) is read until the stream ends.
                    if (myRequestState.response.ContentLength < 0 || myRequestState.ResponseData.Length < myRequestState.response.ContentLength)
                    {
                        IAsyncResult ar = responseStream.BeginRead(myRequestState.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), myRequestState);
                        return;
                    }
                }

                // Reached when the stream ends or the declared length is met. A stream that ends
                // short of ContentLength gives no image, no error event and no imageReceived.
                if (myRequestState.ResponseData.Length > 0 && myRequestState.ResponseData.Length >= myRequestState.response.ContentLength)
                {
                    // The MemoryStream is kept in a field because an Image decoded from a stream
                    // needs that stream open for its whole lifetime.
                    m_receiveStream = myRequestState.ResponseData;
                    m_receiveStream.Position = 0;
                    Image image=  System.Drawing.Image.FromStream(m_receiveStream);

                    // A zero-width result leaves the previous image in place, though success is
                    // still set.
                    if (image.Width > 0)
                    {
                        Monitor.Enter(this);

                        m_image = null;
                        m_image = image;

                        Monitor.Exit(this);
                    }

                    responseStream.Close();
                    myRequestState.response.Close();
                    success = true;
                }

            }
            catch (Exception e)
            {
                if (error != null)
                {
                    error.Invoke();
                }
            }


            // Runs on every path, including after exceptions, so the response and its stream are
            // closed even when decoding fails.
            RequestState doneState = asyncResult.AsyncState as RequestState;
            if (doneState != null)
            {
                if (doneState.streamResponse != null)
                    doneState.streamResponse.Close();
                if (doneState.response != null)
                    doneState.response.Close();
            }

            // Stop only suppresses this event; the download itself goes on.
            if (!m_freeze && success && imageReceived != null)
            {
                imageReceived.Invoke();
            }
            m_allDone.Set();
        }

        #endregion
    }

    /// <summary>
    /// One per request: the read buffer, the request and response, the response stream and the
    /// growing body.
    /// </summary>
    public class RequestState
    {
        // This class stores the State of the request.
        private const int BUFFER_SIZE = 1024;
        public byte[] BufferRead;
        public System.Net.HttpWebRequest request;
        public System.Net.HttpWebResponse response;
        public System.IO.Stream streamResponse;
        public System.IO.MemoryStream ResponseData;

        public RequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            request = null;
            streamResponse = null;
            ResponseData = new System.IO.MemoryStream();

        }
    }
}
