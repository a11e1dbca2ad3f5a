/*
 * Holds one HTTP response for the clients in this namespace. Its fields are filled in as the
 * transfer runs. The body goes into a caller-supplied stream or a MemoryStream created here.
 * StringContent decodes that body on demand and caches it. Completed and Error are derived from
 * PercentDone and ErrorMessage. Log calls go back through the owning IAdvHttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class AdvHttpClientResponse:IDisposable
    {
        public System.Net.Http.HttpResponseMessage HttpResponseMessage=null;
        public Stream Stream = null;
        private MemoryStream MemoryStream { get { return Stream as MemoryStream; } }
        private string m_stringContent;
        /// <summary>
        /// The first read decodes the whole stream from the start and rewinds it. Later reads
        /// return the cached string even if the stream has changed since.
        /// </summary>
        public string StringContent
        {
            get {
                if (m_stringContent != null)
                    return m_stringContent;
                // UTF-8 is used unless the Content-Type charset names a known encoding. An unknown
                // charset falls back to UTF-8 instead of throwing.
                Encoding encoding = Encoding.UTF8;
                if (HttpResponseMessage?.Content?.Headers?.ContentType != null && !string.IsNullOrEmpty(HttpResponseMessage.Content.Headers.ContentType.CharSet))
                {
                    try
                    {
                        encoding = Encoding.GetEncoding(HttpResponseMessage.Content.Headers.ContentType.CharSet);
                    }
                    catch { }
                }
                try
                {
                    Stream.Seek(0, SeekOrigin.Begin);
                    // leaveOpen is true, so disposing the reader leaves Stream usable. On any
                    // failure the property returns null.
                    using (var sr = new StreamReader(Stream, encoding, false, 8192, true))
                    {
                        m_stringContent = sr.ReadToEnd();
                    }
                    Stream.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception e) { }
                return m_stringContent;

            }
        }
        public object UserToken = null;
        public IAdvHttpClient AdvHttpClient;
        public long BytesTransmitted = 0;
        public int PercentDone = 0;
        /// <summary>
        /// An empty error string counts as Completed but not as Error, because Error uses
        /// IsNullOrEmpty while Completed only checks for null.
        /// </summary>
        public bool Completed { get { return PercentDone==100 || ErrorMessage!=null; } }
        public string ErrorMessage { get; set; }
        public bool Error { get { return !string.IsNullOrEmpty(ErrorMessage); } }
        public string RequestURI = "";
        public bool IsGet = true;
        public AdvHttpClientResponse(string requestURI, string errorMessage, object userToken,bool isGet, IAdvHttpClient advHttpClient,Stream responseStream=null)
        {
            RequestURI = requestURI;
            ErrorMessage = errorMessage;
            UserToken = userToken;
            IsGet = isGet;
            this.AdvHttpClient = advHttpClient;
            Stream = responseStream;
            // Without a caller stream, the body is buffered in memory with a starting capacity of
            // 102400 bytes.
            if (Stream == null)
                Stream = new MemoryStream(102400);
        }

        /// <summary>
        /// Trims a memory stream to the current position. File streams are left untouched.
        /// </summary>
        internal void AdjustMemoryStream()
        {
            MemoryStream?.SetLength(Stream.Position);
        }

        /// <summary>
        /// Copies from the current position, then rewinds both streams. Call it with Stream at 0 to
        /// copy the whole body.
        /// </summary>
        public MemoryStream GetStreamCopy()
        {
            MemoryStream ms = new MemoryStream((int)Stream.Length);
            Stream.CopyTo(ms);
            Stream.Seek(0, SeekOrigin.Begin);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
    
        /// <summary>
        /// True only for a non-empty FileStream, whose path is returned. Otherwise the path is an
        /// empty string.
        /// </summary>
        public bool ValidFileStream(out string path)
        {
            path = string.Empty;
            if (Stream.Length == 0 || !(Stream is FileStream))
            {
                return false;
            }
            path = (Stream as FileStream).Name;
            return true;
        }

        /// <summary>
        /// Only in-memory bodies are capped, at 268435456 bytes in total. Transfers into any other
        /// stream are always allowed.
        /// </summary>
        internal bool TransferAllowed(int count)
        {
            if(MemoryStream!=null && MemoryStream.Position + count > 268435456L)
                return false;
            return true;
        }

        /// <summary>
        /// Releases the message and the stream, and clears the cached text so the instance is no
        /// longer usable.
        /// </summary>
        public void Dispose()
        {
            HttpResponseMessage?.Dispose();
            Stream?.Dispose();
            m_stringContent = null;
            ErrorMessage = null;
            RequestURI = null;
            RequestURI=null;
            Stream = null;
            
        }

        public void Log()
        {
            AdvHttpClient.LogResponse(this);
        }
        public void Log(string log)
        {
            AdvHttpClient.Log(this,log);
        }
    }
}
