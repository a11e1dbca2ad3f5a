// Stand-in for the RCP+ client library (Britetec.RcpPlus): compression of device scripts and zip files.
using System;
using System.IO;
using System.IO.Compression;

namespace Britetec.RcpPlus
{
    public class CompressionException : Exception
    {
        public CompressionException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Deflate for payloads the device keeps compressed (scripts); zip archives of folders.</summary>
    public static class MSCompression
    {
        public static byte[] Compress(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var z = new DeflateStream(ms, CompressionLevel.Optimal, true))
                    z.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            try
            {
                using (var z = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
                using (var ms = new MemoryStream())
                {
                    z.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (InvalidDataException ex)
            {
                throw new CompressionException("The data is not compressed: " + ex.Message, ex);
            }
        }

        /// <summary>Packs the files of <paramref name="directory"/> (and its sub-folders if <paramref name="recursive"/>).</summary>
        public static void Zip(string directory, string zipFile, bool recursive)
        {
            using (var zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(directory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    zip.CreateEntryFromFile(file, file.Substring(directory.Length).TrimStart('/', '\\').Replace('\\', '/'));
            }
        }

        public static void UnZip(string directory, string zipFile)
        {
            try
            {
                ZipFile.ExtractToDirectory(zipFile, directory);
            }
            catch (InvalidDataException ex)
            {
                throw new CompressionException("The file is no zip archive: " + ex.Message, ex);
            }
        }
    }
}
