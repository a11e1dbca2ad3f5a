using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net.Http.Headers;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using System.Security.Permissions;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// File part of a multipart body; the file bytes are served from a memory-mapped view that is
    /// shared by every instance pointing at the same path.
    /// </summary>
    public class AdvMultiPartContentFile : AdvMultiPartContent
    {
        /// <summary>
        /// Keyed by full path; refCount counts the views handed out across all instances, and the
        /// entry is disposed and removed when it falls to zero or below.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (MemoryMappedFile mmf, int refCount)> s_mmfDict = new ConcurrentDictionary<string, (MemoryMappedFile mmf, int refCount)>();
        /// <summary>
        /// Without this counter: When Stream is called multiple times on the same instance, the Dispose method would decrement the refCountery random amount of times.
        /// </summary>
        private int m_refCount = 0;

        private TargetFile m_file;

        public override long Length
        {
            get
            {
                // Header text length plus the file byte count, so the multipart total can be
                // computed up front.
                long result = ContentDisposition.Length + ContentType.Length;
                if (m_file != null && System.IO.File.Exists(m_file.FullPath))
                {
                    // A non-positive Size means the file is used from the offset to its end, so the
                    // length is read from disk.
                    if (m_file.Size <= 0)
                    {
                        result += new FileInfo(m_file.FullPath).Length - (m_file.Offset > 0 ? m_file.Offset : 0);
                    }
                    else
                    {
                        result += m_file.Size;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Important note: Thread safety must be ensured when using this property: Multiple calls to this property can cause multiple instances of the file to be open and the consumer will not be able to close them all.
        /// </summary>
        public override Stream Stream
        {
            get
            {
                if (m_file != null && System.IO.File.Exists(m_file.FullPath))
                {
                    // Counted per instance so Dispose can subtract exactly the number of views
                    // this instance added to the shared counter.
                    m_refCount++;
                    var mmf = s_mmfDict.AddOrUpdate(m_file.FullPath,
                        // Factory method to create a new MemoryMappedFile if the key doesn't exist
                        key => (MemoryMappedFile.CreateFromFile(key, FileMode.Open,null,0,MemoryMappedFileAccess.Read), 1),
                        // Update method to increment the counter if the key already exists
                        (key, old) =>
                        {
                            old.refCount++;
                            return old; // Return the updated dictionary value
                        });

                    // Negative offsets are clamped to 0; without a Size the view runs to the end
                    // of the file, e.g. a 1000 byte file at offset 200 gives a 800 byte view.
                    long offset = m_file.Offset > 0 ? m_file.Offset : 0;
                    long size = m_file.Size > 0 ? m_file.Size : new FileInfo(m_file.FullPath).Length - offset;

                    return mmf.mmf.CreateViewStream(offset, size, MemoryMappedFileAccess.Read);
                }
                return null;
            }
        }

        public AdvMultiPartContentFile(TargetFile file, string contentDisposition, string contentType) :
            base(contentDisposition, contentType)
        {
            m_file = file;
        }

        public AdvMultiPartContentFile(string filePath, string contentDisposition, string contentType)
            : base(contentDisposition, contentType)
        {
            // Size -1 and offset 0 select the whole file.
            m_file = new TargetFile(filePath, -1, 0);
        }

        public override void Dispose()
        {
            base.Dispose();

            if (m_file != null && !String.IsNullOrEmpty(m_file.FullPath))
            {
                if (m_refCount > 0)
                {
                    // Reduce the counter. If the counter reaches 0, kill the handle.
                    s_mmfDict.AddOrUpdate(m_file.FullPath, (null, 0), (key, existing) =>
                    {
                        return (existing.mmf, existing.refCount - m_refCount);
                    });

                    var isOk = s_mmfDict.TryGetValue(m_file.FullPath, out var current);
                    if (isOk && current.refCount <= 0)
                    {
                        current.mmf?.Dispose();
                        s_mmfDict.TryRemove(m_file.FullPath, out var mmf);
                    }
                    // Reset so a second Dispose does not subtract the same views again.
                    m_refCount = 0;
                }
            }
        }
    }
}
