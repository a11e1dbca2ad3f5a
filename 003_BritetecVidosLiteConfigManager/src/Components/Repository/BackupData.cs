/*
 * Stores device-settings backups in the repository folder and reads them back. A backup is either
 * a folder named by DateTimeFormat holding a meta_data.info file written through
 * MetaData.WriteXmlAes, or a lone RTC image file that TryReadFile wraps as a one-device backup.
 * BackupsByFile lists entries newest first by the Date extension. It answers from the static
 * BackupsCache where it can and otherwise parses through TryReadDir or TryReadFile, which both add
 * to that cache. A new backup comes from the path constructor, is filled with Add, and is
 * persisted by Save, which creates the timestamped folder through Directory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class BackupData : IReflectionAware
    {
        [XmlIgnore]
        private string m_directoryName;
        [XmlIgnore]
        private string m_directoryPath;
        [XmlIgnore]
        private bool m_saved;
        /// <summary>
        /// Cache keyed by the full path of a backup folder or image file. Entries are only ever
        /// added, so once a path holds a backup, later enumerations return that same instance
        /// without rereading the disk.
        /// </summary>
        [XmlIgnore]
        private static ConcurrentDictionary<string, BackupData> BackupsCache = new ConcurrentDictionary<string, BackupData>();

        /// <summary>
        /// Nineteen characters long. New folders are named with it and the Date extension parses it
        /// back, so changing it changes how existing folders sort.
        /// </summary>
        public const string DateTimeFormat = "yyyy_MM_dd_HH_mm_ss";
        private const string targetFile = "meta_data.info";

        public DateTime DateTime;
        public string Author;
        /// <summary>
        /// Set by the constructors and by TryReadFile; TryGetValue reports the live count of Data
        /// instead.
        /// </summary>
        public int DeviceCount;
        public ConfigDict<string, DeviceBackupData> Data = new ConfigDict<string, DeviceBackupData>();
        public string Message;
        public string RtcPassword;

        /// <summary>
        /// Tries the cheap key lookups first, by MAC and then by URL ID, before scanning every
        /// entry. A null value found by key counts as a miss. In the scan each entry is tested
        /// against MAC, URL ID and GUID before moving on, so the first entry matching any of the
        /// three wins.
        /// </summary>
        public bool TryGetByDevice(IDevice device, out DeviceBackupData data)
        {
            data = null;
            if (Data.TryGetValue(device.MacAddress, out data) && data != null)
                return true;
            if (Data.TryGetValue(device.URL.ID, out data) && data != null)
                return true;
            foreach (var kvp in Data)
            {
                if (kvp.Value.MAC == device.MacAddress)
                {
                    data = kvp.Value;
                    return true;
                }

                if (kvp.Value.UrlID == device.URL.ID)
                {
                    data = kvp.Value;
                    return true;
                }

                // A null or empty device GUID never matches, not even an entry whose Guid is
                // empty.
                if (!string.IsNullOrEmpty(device.GUID) && kvp.Value.Guid == device.GUID)
                {
                    data = kvp.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Translated once at type initialisation and used as the Message of backups built from
        /// bare image files.
        /// </summary>
        public static string OldFormatComment = tr("RTC image only");

        /// <summary>
        /// Because this is an iterator, the folder is listed only when enumeration starts, and
        /// again on each enumeration. Unreadable folders and files whose names do not parse are
        /// skipped silently.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, BackupData>> BackupsByFile
        {
            get
            {
                var root = new DirectoryInfo(Config.ConfigurationRepositoryPath);

                BackupData backup = null;

                foreach (var fsInfo in root.GetFileSystemInfos().OrderByDescending(x => x.Date()))
                {
                    // An entry cached as null is not treated as a hit and falls through to a fresh
                    // read.
                    if ( BackupsCache.TryGetValue(fsInfo.FullName, out backup) && backup != null)
                    {
                        yield return new KeyValuePair<string, BackupData>(fsInfo.FullName, backup);
                        continue;
                    }

                    if (fsInfo.Attributes.HasFlag(FileAttributes.Directory))
                    {
                        if (!TryReadDir(fsInfo.FullName, out backup) || backup == null)
                            continue;
                        yield return new KeyValuePair<string, BackupData>(fsInfo.FullName, backup);
                        continue;
                    }
                    else if (!TryReadFile(fsInfo.FullName, out backup))
                        continue;
                    if (backup == null) continue;
                    yield return new KeyValuePair<string, BackupData>(fsInfo.FullName, backup);
                }
            }
        }

        public bool Saved
        {
            get
            {
                return m_saved;
            }
        }


        /// <summary>
        /// Returns m_directoryPath joined with m_directoryName, or null when no base path is set.
        /// Reading it creates the folder if it is missing, so Save and TryGetValue("Directory")
        /// both create it.
        /// </summary>
        public string Directory
        {
            get
            {
                if (m_directoryPath == null) return null;
                string path = m_directoryPath;
                if (m_directoryName != null)
                    path += '/' + m_directoryName;
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Entries are keyed by MAC, and a later device with the same MAC replaces the earlier one.
        /// </summary>
        public void Add(DeviceBackupData deviceInfo)
        {
            if (Data.ContainsKey(deviceInfo.MAC))
                Data[deviceInfo.MAC] = deviceInfo;
            else
                Data.Add(deviceInfo.MAC, deviceInfo);
        }

        /// <summary>
        /// XmlSerializer also runs this constructor, so a deserialized backup starts from these
        /// defaults before the stored values overwrite them.
        /// </summary>
        public BackupData()
        {
            DateTime = System.DateTime.Now;
            Author = GetCurrentUser();
            DeviceCount = 0;
            Message = string.Empty;
            RtcPassword = string.Empty;
            m_saved = false;
        }

        /// <summary>
        /// Strips the authority prefix, so DOMAIN\name becomes name. Under Mono it returns
        /// WindowsIdentity.Name unchanged, prefix included.
        /// </summary>
        private string GetCurrentUser()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (Type.GetType("Mono.Runtime") != null) return identity.Name; // Mono knows no SIDs: WindowsIdentity.User throws there
            IdentityReference idRef = identity.User;
            NTAccount account = idRef.Translate(typeof (NTAccount)) as NTAccount;
            string result = account.Value;
            int lenAuthorityName = result.IndexOf("\\");
            if (lenAuthorityName > -1) result = result.Substring(lenAuthorityName + 1);
            return result;
        }

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("BackupData", text);
        }

        public BackupData(IEnumerable<DeviceBackupData> backup) : this()
        {
            foreach (var item in backup)
                Add(item);
        }

        /// <summary>
        /// Saved mirrors the result of the write, so a failed write resets it to false.
        /// </summary>
        public bool Save()
        {
            string targetDirectory = Directory;
            string targetFile = targetDirectory + "\\" + BackupData.targetFile;
            bool result = MetaData.WriteXmlAes<BackupData>(targetFile, this);
            m_saved = result;
            return result;
        }

        /// <summary>
        /// The subfolder name is the construction time formatted with DateTimeFormat; the folder
        /// appears on disk only when Directory is first read.
        /// </summary>
        public BackupData(string path) : this()
        {
            m_directoryPath = path;
            m_directoryName = DateTime.ToString(DateTimeFormat);
        }

        public bool HasSettingsForDevice(IDevice device)
        {
            DeviceBackupData data = null;
            // data is dereferenced only after a true result, and every true path of TryGetByDevice
            // yields a non-null value.
            return TryGetByDevice(device, out data) && data.HasSettings;
        }

        public bool TryGetValue(string key, out string value)
        {
            value = String.Empty;
            switch (key)
            {
                case "Date":
                    value = DateTime.ToString();
                    break;
                case "Author":
                    value = Author;
                    break;
                case "DeviceCount":
                    value = Data.Count().ToString();
                    break;
                case "Message":
                    value = Message;
                    break;
                case "Directory":
                    value = Directory;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The backup's folder is the one containing the file, its date is the file's creation
        /// time, and it is cached under the file path.
        /// </summary>
        public static bool TryReadFile(string filePath, out BackupData result)
        {
            result = null;
            if (!File.Exists(filePath)) return false;

            string name;
            string hw;
            string fw;
            string deviceType;
            RtcImageType type;

            string fileName = Path.GetFileName(filePath);
            string directory = Path.GetDirectoryName(filePath);

            if (!UploadDialog.RtcImage.TryParseFileName(filePath, fileName, out name, out hw, out fw, out deviceType, out type)) return false;

            result = new BackupData();

            var dirInfo = new DirectoryInfo(directory);
            result.m_directoryName = dirInfo.Name;
            result.m_directoryPath = dirInfo.Parent.FullName;
            result.DateTime = File.GetCreationTime(filePath);
            result.Author = string.Empty;
            result.Message = BackupData.OldFormatComment;
            result.DeviceCount = 1;

            DeviceBackupData device = new DeviceBackupData();
            device.FW = fw;
            // The translated placeholder fills Guid, MAC and serial, so Add keys this device under
            // that placeholder.
            device.Guid = device.MAC = device.SerialNumber = tr("Unknown");
            device.HW = hw;
            device.Icon = IconList.MapIndex(Resources.CM_DeviceStatusIcon.Online, Resources.DeviceStatusFlag.None, Device.IconIndexSet.Camera, Resources.FirmwareUpdateStatus.None);
            device.IconSet = Device.IconIndexSet.Camera;
            device.Name = name;
            device.RTCImageFile = fileName;
            device.RTCImageType = type;
            device.Directory = Path.GetDirectoryName(filePath);
            device.Type = deviceType;
            device.URL = name;
            device.UrlID = name;
            result.Add(device);

            BackupsCache.TryAdd(filePath, result);
            return true;
        }

        /// <summary>
        /// A folder without the metadata file is rejected before the cache is touched. After a
        /// successful read, the folder location and every device's Directory come from dir, not
        /// from the stored data.
        /// </summary>
        public static bool TryReadDir(string dir, out BackupData result)
        {
            result = null;

            string metaDataFile = dir + $@"\{targetFile}";
            if (!File.Exists(metaDataFile))
                return false;

            var success = MetaData.TryReadFromXml<BackupData>(metaDataFile, out result);
            if (success)
            {
                var dirInfo = new DirectoryInfo(dir);
                result.m_directoryName = dirInfo.Name;
                result.m_directoryPath = dirInfo.Parent.FullName;

                foreach (DeviceBackupData device in result.Data.Values)
                {
                    device.Directory = dir;
                }
            }
            BackupsCache.TryAdd(dir, result);
            return success; 
        }

        static bool TryGetBackupDataFromDir (string dirPath,out BackupData backup)
        {
            backup = null;
            if (!System.IO.Directory.Exists(dirPath))
                return false;
            if (!BackupData.TryReadDir(dirPath, out backup))
                return false;
            return true;
        }

        static bool TryGetBackupDataFromFile (string file,out BackupData backup)
        {
            backup = null;
            if (!File.Exists(file))
                return false;
            if (!BackupData.TryReadFile(file, out backup))
                return false;
            return true;
        }

    }
    public static class ExtensionMethods
    {
        /// <summary>
        /// Gives the sort key for repository entries. A folder whose whole name is digits and
        /// underscores, and whose first 19 characters parse with DateTimeFormat, yields that parsed
        /// time; files and all other folders yield LastWriteTimeUtc.
        /// </summary>
        public static DateTime Date(this FileSystemInfo value)
        {
            if (value.Attributes.HasFlag(FileAttributes.Directory))
            {
                string name = value.Name;
                if (name.Length >= BackupData.DateTimeFormat.Length)
                {
                    string timePart = name.Substring(0, BackupData.DateTimeFormat.Length);
                    DateTime timeStamp;
                    // The digit check covers the whole name, so a trailing _2 is still accepted,
                    // but any letter sends the folder to the fallback.
                    if (value.Name.All(x => char.IsDigit(x) || x == '_')
                          && DateTime.TryParseExact(timePart, BackupData.DateTimeFormat, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowWhiteSpaces, out timeStamp))
                        return timeStamp;
                }
            }
            return value.LastWriteTimeUtc;
        }
    }
}
