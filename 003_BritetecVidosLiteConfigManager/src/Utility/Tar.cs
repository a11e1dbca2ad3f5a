using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    using System;
    using System.IO;
    using Logging;

    /// <summary>
    /// Unpacks a tar byte image into a folder and, once at least one entry has been written, drops
    /// an index.html start page there if none exists.
    /// </summary>
    public class Tar
    {

        /// <summary>
        /// Unpack the given tar data into the given destination
        /// </summary>
        /// <param name="data">tar data</param>
        /// <param name="destPath">location to unpack to</param>
        public static bool Unpack(byte[] data, string destPath)
        {
            // A zero first byte means an empty name in the first header, so the archive is treated
            // as empty and nothing is written.
            if (data == null || data.Length < TarHeader.TAR_HEADER_SIZE || data[0] == 0)
            {
                CmLog.Log(LoggingType.Information, "No valid data available to extract a TAR archive!");
                return false;
            }

            // Offset always moves in whole 512-byte blocks, so each loop pass lands on the next
            // header.
            int offset = 0;
            TarHeader header = new TarHeader();

            // The loop ends at the first header whose name byte is zero or which would run past
            // the end of data, which covers the trailing zero blocks of a tar image.
            while (header.CreateFromData(data, offset))
            {
                int fileSize = 0;
                string fileName = null;

                fileSize = header.getFileSize();
                fileName = header.getFileName();

                // if the file size is 0, add the header size only, to continue processing the next header
                if (fileSize == 0)
                {
                    offset += TarHeader.TAR_HEADER_SIZE;
                }
                // otherwise add the header size and the size of the file data. According to the TAR specification,
                // the file data must be padded with zeros to fill complete 512 byte sections.
                else
                {
                    // Round the data up to the next 512 boundary, e.g. size 700 gives 512 + 700 +
                    // 324 = 1536; the outer modulo makes the padding 0 when size is already a
                    // multiple of 512.
                    offset += TarHeader.TAR_HEADER_SIZE + fileSize + ((TarHeader.TAR_HEADER_SIZE - (fileSize % TarHeader.TAR_HEADER_SIZE)) % TarHeader.TAR_HEADER_SIZE);
                }

                // is the file not empty, then write it into the user's destination path
                if (fileSize != 0 && IsInsideFolder(destPath, fileName))
                {
                    string path = PathFileTools.GetPath(fileName, false, false);

                    // Creates the entry's parent folders first; File.Create would throw if they
                    // were missing.
                    if (path.Length <= 0 || PathFileTools.CreateDirectory(destPath + "\\" + path, true))
                    {
                        using (FileStream fileStream = File.Create(destPath + "\\" + fileName))
                        {
                            byte[] dataBuffer;
                            dataBuffer = header.getFileData();
                            if (dataBuffer != null) fileStream.Write(dataBuffer, 0, dataBuffer.Length);
                        }

                        // The start page is written only when absent, so an index.html from the
                        // archive itself is kept.
                        if (!File.Exists(destPath + "\\index.html"))
                        {
                            using (StreamWriter sw = new StreamWriter(destPath + "\\index.html"))
                                sw.Write("<meta http-equiv=\"refresh\" content=\"0; URL=dbg\">");

                        }

                    }

                }

            }

            return true;
        }

        /// <summary>
        /// Checks whether the given archive entry name resolves to a location inside the destination path
        /// </summary>
        /// <param name="destPath">location to unpack to</param>
        /// <param name="fileName">archive entry name</param>
        /// <returns>true if the entry stays inside the destination path, false otherwise</returns>
        private static bool IsInsideFolder(string destPath, string fileName)
        {
            // The trailing separator makes a sibling folder like "dest2" fail the prefix test
            // against "dest\".
            string basePath = Path.GetFullPath(destPath + "\\");
            string fullPath = Path.GetFullPath(destPath + "\\" + fileName);
            // Case is ignored because Windows paths are case-insensitive.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }


    }

    /// <summary>
    /// Class that represents a TAR file header. It stores the tar data record and offers some
    /// functions to get attributes about the instance.
    /// </summary>
    public class TarHeader
    {
        /// <summary>
        /// The tar data block size
        /// </summary>
        public static int TAR_HEADER_SIZE = 512;

        /// <summary>
        /// Construct a new TarHeader instance and reserve memory for the tar record
        /// </summary>
        public TarHeader()
        {
            // The header buffer is reused for every entry; CreateFromData overwrites it each time.
            m_headerData = new byte[TAR_HEADER_SIZE];
        }

        /// <summary>
        /// Create a new TarHeader instance from the given data and offset.
        /// </summary>
        /// <param name="data">data which contains header and file data</param>
        /// <param name="offset">start of header data</param>
        /// <returns>true if header was successfully created, false otherwise</returns>
        public bool CreateFromData(byte[] data, int offset)
        {
            // invalid data found, return false
            if (data == null || data.Length < (offset + TAR_HEADER_SIZE) || data[offset] == 0)
            {
                // Reaching this is the normal way Unpack's loop stops, so it is logged as
                // information rather than an error.
                CmLog.Log(LoggingType.Information, "No valid data available to create a TAR header - assuming end of file!");
                return false;
            }

            // copy only the header record into the header data buffer
            ConvertArray.Copy(ref m_headerData, 0, TAR_HEADER_SIZE, data, offset);

            // now allocate enough space to after the header record for the file data
            m_fileData = new byte[getFileSize()];

            // copy the file data after the header data
            ConvertArray.Copy(ref m_fileData, 0, getFileSize(), data, offset + TAR_HEADER_SIZE);

            return true;
        }

        /// <summary>
        /// Get the string value of the header data.
        /// </summary>
        /// <param name="offset">start of header record data</param>
        /// <param name="size">size of data to be converted</param>
        /// <returns>string of header record</returns>
        private string getFieldString(int offset, int size)
        {
            // The last byte of each field is left out as its terminator, e.g. name reads 99 of its
            // 100 bytes.
            return ConvertArray.ToString(m_headerData, offset, size - 1);
        }

        /// <summary>
        /// Get the integer value of the header data.  The data is stored in a character array and
        /// must be parsed to an integer value.
        /// </summary>
        /// <param name="offset">start of header record data</param>
        /// <param name="size">size of data to be converted</param>
        /// <returns>the converted data</returns>
        private int getFieldValue(int offset, int size)
        {
            int retVal = 0;
            // Parsed as decimal, not octal; unparsable text gives 0.
            if (int.TryParse(getFieldString(offset, size), out retVal))
                return retVal;

            return 0;
        }

        /// <summary>
        /// Gets the file name from the header record
        /// </summary>
        /// <returns>file of the file</returns>
        public string getFileName()
        {
            return getFieldString(0, 100);
        }

        /// <summary>
        /// Gets the access mode from the header record
        /// </summary>
        /// <returns>file mode in bytes</returns>
        public int getFileMode()
        {
            return getFieldValue(100, 8);

        }

        /// <summary>
        /// Gets the owner ID from the header record
        /// </summary>
        /// <returns>file owner id</returns>
        public int getOwnerID()
        {
            return getFieldValue(108, 8);

        }

        /// <summary>
        /// Gets the group ID of the file from the header record
        /// </summary>
        /// <returns>file group ID</returns>
        public int getGroupID()
        {
            return getFieldValue(116, 8);

        }

        /// <summary>
        /// Gets the size of the file from the header record
        /// </summary>
        /// <returns>size of the files contents in bytes</returns>
        public int getFileSize()
        {
            int retVal = 0;
            try
            {
                // Tar stores size as octal text, e.g. "00000001750" is 1000 bytes; text that fails
                // to parse or exceeds int range yields 0, which makes the entry skipped.
                retVal = Convert.ToInt32(getFieldString(124, 12), 8);

            }
            catch
            {
                return 0;
            }
            return retVal;

        }

        /// <summary>
        /// Gets the "last modified" value from the header record
        /// </summary>
        /// <returns>the last modified value</returns>
        public int getLastModify()
        {

            int retVal = 0;
            try
            {
                // Octal like the size field; unparsable values give 0.
                retVal = Convert.ToInt32(getFieldString(136, 12), 8);

            }
            catch
            {
                return 0;
            }
            return retVal;

        }

        /// <summary>
        /// Gets the cheksum value of the tar header record
        /// </summary>
        /// <returns>header record cheksum</returns>
        public int getCheksum()
        {
            return getFieldValue(148, 8);

        }

        /// <summary>
        /// Gets the link indicator
        /// </summary>
        /// <returns>see unix link documentation</returns>
        public int getLinkIndicator()
        {
            return getFieldValue(156, 1);

        }

        /// <summary>
        /// Gets the file link name
        /// </summary>
        /// <returns>file link name</returns>
        public string getLinkName()
        {
            return getFieldString(157, 100);
        }

        /// <summary>
        /// Returns the file content
        /// </summary>
        /// <returns>file content</returns>
        public byte[] getFileData()
        {
            return m_fileData;
        }

        private byte[] m_headerData;
        private byte[] m_fileData;
    }
}
