/*
 * Wraps a file, a byte array or a multipart composite stream as HttpContent that is uploaded in
 * fixed-size chunks with progress callbacks. Each public constructor opens or wraps a stream and
 * hands it to one of the two AdvStreamContentPriv overloads. Those overloads add the Content-Type
 * or caller headers, set Content-Length from the stream length unless the caller supplied one, and
 * keep the stream. SerializeToStreamAsync rewinds the stream and copies it to the transport
 * stream, reporting bytes sent against the larger of the header length and the stream length.
 * Disposing the content disposes the wrapped stream, so this instance owns it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class AdvStreamContent : HttpContent, IStreamProgress
    {
        /// <summary>
        /// Chunk size: each read, write and progress call covers at most this many bytes.
        /// </summary>
        private readonly int m_bufferSize = 4096;

        private System.IO.Stream m_stream;

        public HttpMethod HttpMethod { get; set; }

        /// <summary>
        /// Called as (bytes uploaded so far, total) once per chunk, on the Task.Run thread, before
        /// that chunk is written; a 10000-byte stream gives calls with 4096, 8192 and 10000.
        /// </summary>
        public Action<long, long> Progress { get; set; }

        /// <summary>
        /// Returns the IO.Stream representing the content 
        /// </summary>
        public System.IO.Stream Stream 
        { 
            get 
            {
                // Every access rewinds the shared stream, so any earlier reader's position is
                // lost; the stream must support seeking.
                if (m_stream == null) return null;
                //Set the seek pointer to the beginning of the stream.
                m_stream.Seek(0, System.IO.SeekOrigin.Begin);
                return m_stream; 
            } 
        }

        /// <summary>
        /// Constructor with file
        /// </summary>
        /// <param name="file"></param>
        public AdvStreamContent(String file, String contentType)
        {
            // FileMode.Open makes a missing file throw here, from the constructor; the opened
            // FileStream is closed when this content is disposed.
            AdvStreamContentPriv(new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read), contentType);
        }

        public AdvStreamContent(String file, System.Collections.Generic.List<Collections.StringPairObject> headerOptions)
        {
            AdvStreamContentPriv(new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read), headerOptions);
        }

        public AdvStreamContent(byte[] data, String contentType)
        {
            AdvStreamContentPriv(new System.IO.MemoryStream(data), contentType);
        }
        
        public AdvStreamContent(byte[] data, System.Collections.Generic.List<Collections.StringPairObject> headerOptions)
        {
            AdvStreamContentPriv(new System.IO.MemoryStream(data), headerOptions);
        }

        public AdvStreamContent(System.Collections.Generic.List<AdvMultiPartContent> multipartContent, System.Collections.Generic.List<Collections.StringPairObject> headerOptions = null)
        {
            // Format "N" gives 32 hex digits without hyphens; the same string goes to the header
            // and to MultipartCompositeStream so that the body separators match the declared
            // boundary.
            var boundarystring = Guid.NewGuid().ToString("N");
            string contentType = "multipart/form-data; boundary=" + boundarystring;
            // Content-Length is read from the composite stream's Length, so that stream has to
            // know its full size before any reading.
            AdvStreamContentPriv(new MultipartCompositeStream(multipartContent, boundarystring, headerOptions), contentType);
        }

        /// <summary>
        /// Privat constructor for the streamcontent with stream and content-type as parameter
        /// </summary>
        /// <param name="data">System.IO.Stream</param>
        /// <param name="contentType">string - default = null</param>
        private void AdvStreamContentPriv(System.IO.Stream data, string contentType = null)
        {
            // A null or empty contentType adds no Content-Type header at all.
            if (!String.IsNullOrEmpty(contentType))
            {
                this.Headers.Add("Content-Type", contentType);
            }

            // Reading Length needs a stream that supports it; otherwise this throws
            // NotSupportedException during construction.
            this.Headers.Add("Content-Length", data.Length.ToString());

            this.m_stream = data;
        }

        /// <summary>
        /// Privat constructor for the streamcontent with stream and header options as parameter
        /// </summary>
        /// <param name="data">System.IO.Stream</param>
        /// <param name="headerOptions">List of header name/value pairs</param>
        private void AdvStreamContentPriv(System.IO.Stream data, List<Collections.StringPairObject> headerOptions)
        {
            bool hasContentLength = false;
            if (headerOptions != null)
            {
                foreach (var opt in headerOptions)
                {
                    // The match is exact and case-sensitive, so only this spelling counts as a
                    // caller-supplied length.
                    if (opt.Name == "Content-Length")
                    {
                        hasContentLength = true;
                    }
                    this.Headers.Add(opt.Name, opt.Value);
                }
            }

            if (!hasContentLength)
            {
                // The automatic length is added only when no option supplied one, so a single
                // Content-Length header is set.
                this.Headers.Add("Content-Length", data.Length.ToString());
            }

            this.m_stream = data;
        }

        /// <summary>
        /// Task for asynchron chunkwise loading of the stream file (content - upload)
        /// </summary>
        /// <param name="stream">System.IO.Stream</param>
        /// <param name="context">TransportContext</param>
        /// <returns>Task</returns>
        protected override Task SerializeToStreamAsync(System.IO.Stream stream, TransportContext context)
        {
            return Task.Run(async () =>
            {
                byte[] buffer = new byte[m_bufferSize];
                long size = 0;
                // Yields the Content-Length header value, or 0 when none is set.
                TryComputeLength(out size);
                long uploaded = 0;

                // Using the larger value keeps the total at least the real size; a header of 0
                // with a 5000-byte stream gives a total of 5000.
                if (m_stream.Length > size)
                {
                    size = m_stream.Length;
                }

                // Rewinding lets serialization start at byte 0 even if the Stream property or an
                // earlier send already moved the position.
                m_stream.Seek(0, System.IO.SeekOrigin.Begin);

                while (true)
                {
                    var length = await m_stream.ReadAsync(buffer, 0, buffer.Length);
                    // ReadAsync returns 0 at the end of the stream, which ends the copy.
                    if (length <= 0) break;

                    uploaded += length;
                    this.Progress?.Invoke(uploaded, size);

                    await stream.WriteAsync(buffer, 0, length);
                    // Flushing after every chunk pushes each chunk on to the transport instead of
                    // letting it collect in buffers.
                    await stream.FlushAsync();
                }
                await stream.FlushAsync();
            });
        }
        protected override bool TryComputeLength(out long length)
        {
            length = Headers.ContentLength.GetValueOrDefault();
            // Always reports success, so the transport uses the header value (or 0) as the body
            // length.
            return true;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the stream that the constructors opened or wrapped.
                m_stream.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
