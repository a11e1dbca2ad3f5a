/*
 * Describes one file for upload or download by folder and name, with an optional offset and size
 * and, for firmware, a version and platform. The path constructors pass the full path through
 * PathFileTools to fill FileName and FolderPath and then chain to the first constructor; every
 * property is set only during construction.
 */
using System.IO;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public class TargetFile
    {
        public string FileName { get; private set; } = "";
        public string FolderPath { get; private set; } = "";
        public string FullPath
        {
            get
            {
                // Path.Combine returns just FileName when FolderPath is empty.
                return Path.Combine(FolderPath, FileName);
            }
        }
        public int Offset { get; private set; } = -1;
        public long Size { get; private set; } = 0;
        public System.Version FileVersion { get; private set; } = new System.Version(0, 0, 0, 0);
        public FirmwarePlatform Platform { get; private set; }

        public TargetFile(string fileName, string folderPath, int offset = -1, long size = 0)
        {
            FileName = fileName;
            FolderPath = folderPath;
            Offset = offset;
            Size = size;
        }

        public TargetFile(string filePath, int offset = -1, long size = 0) : this 
            (PathFileTools.GetFileName(filePath, true), PathFileTools.GetPath(filePath, true, true), offset, size)
        {
        }

        public TargetFile(string filePath, System.Version fileVersion, FirmwarePlatform platform, int offset = -1, long size = 0) : this
            (PathFileTools.GetFileName(filePath, true), PathFileTools.GetPath(filePath, true, true), offset, size)
        {
            FileVersion = fileVersion;
            Platform = platform;
        }
    }
}
