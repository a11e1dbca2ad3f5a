/*
 * Models one part of a multipart body as a Content-Disposition string, a Content-Type string and a
 * stream of bytes. Subclasses decide where the bytes live. The memory variant wraps a byte array,
 * and its Length adds the two header strings' character counts to the byte count.
 */
using System;
using System.IO;
using System.Net.Http;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public abstract class AdvMultiPartContent : IDisposable
    {
        public abstract Stream Stream { get; }
        public string ContentDisposition = "";
        public string ContentType = "";
        public abstract long Length { get; }
        protected AdvMultiPartContent(string contentDisposition, string contentType)
        {
            ContentDisposition = contentDisposition;
            ContentType = contentType;
        }
        public virtual void Dispose()
        {
        }
    }
    public class AdvMultiPartContentMemory : AdvMultiPartContent
    {
        private byte[] m_bytes;
        public override long Length
        {
            get
            {
                // Example: a 20-character disposition, a 10-character type and 100 bytes give a
                // Length of 130. The strings are counted in characters, not encoded bytes.
                long l = ContentDisposition.Length + ContentType.Length;
                if (m_bytes != null)
                {
                    l += m_bytes.Length;
                }
                return l;
            }
        }
        public override Stream Stream
        {
            // Each call returns a new MemoryStream over the same array, so every reader starts at
            // position 0. With no bytes, it returns null.
            get
            {
                if (m_bytes != null)
                {
                    return new MemoryStream(m_bytes);
                }
                return null;
            }
        }
        public AdvMultiPartContentMemory(byte[] byteContent, string contentDisposition, string contentType) : base(contentDisposition, contentType)
        {

            m_bytes = byteContent;
        }

    }
}
