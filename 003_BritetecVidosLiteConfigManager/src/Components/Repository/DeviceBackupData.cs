using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Timers;



using System.Xml.Serialization;

using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// This class contains all the backup information for a single device. Including a list of settings and location of RCT image
    /// </summary>
    public class DeviceBackupData : IReflectionAware
    {
        /// <summary>
        /// Public fields are what XmlSerializer writes to the backup file; renaming one changes the
        /// stored format.
        /// </summary>
        public string UrlID;
        public string Name;
        public string URL;
        public string Guid;
        public string SerialNumber;
        public string MAC;
        public string Type;
        public int Icon;
        public Device.IconIndexSet IconSet = Device.IconIndexSet.Device;
        public string FW;
        public string HW;
        public string RTCImageFile; //contains file name in the same directory as this *.dblite file, or empty string when not found.
        public string SettingsFile; //contains file name in the same directory as this *.dblite file, or empty string when not found.
        public RtcImageType RTCImageType;
        /// <summary>
        /// Set after loading, not stored; relative file names below are resolved against it.
        /// </summary>
        [XmlIgnore]
        internal string Directory = string.Empty;
        [XmlIgnore]
        private SettingsBackup m_settingsBackup;
        [XmlIgnore]
        private SettingsSnap m_settingsSnap;

        /// <summary>
        /// Sealing state as reported by the device; timestamps are converted with GetSealTime.
        /// </summary>
        public uint SealStatus;
        public DateTime SealSetTimestamp;
        public uint SealRandom;
        public DateTime SealSystemTimestamp;

        /// <summary>
        /// True only when the image file exists in Directory and is not empty.
        /// </summary>
        public bool HasRCT
        {
            get { return FileExists(RTCImageFile); }
        }

        /// <summary>
        /// Settings count as present if the file exists or if they are already held in memory from
        /// either source.
        /// </summary>
        public bool HasSettings
        {
            get
            {
                return FileExists(SettingsFile) || m_settingsSnap != null ||
                        m_settingsBackup != null && m_settingsBackup.Settings != null;
            }
        }

        public bool HasSeal
        {
            get { return SealStatus == (uint)ConfConfigSealingStatus.StatusEn.SealingOnAndSealValid;}
        }

        private bool FileExists(string file)
        {
            if (string.IsNullOrEmpty(file))
                return false;

            // Zero-length files count as missing.
            var fullName = Directory + "/" + file;
            return File.Exists(fullName) && new FileInfo(fullName).Length > 0;
        }

        /// <summary>
        /// Construct a new instance from the current state of a device
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="dev"></param>
        /// <param name="rtcFile"></param>
        /// <param name="rtcImageType"></param>
        /// <param name="settings"></param>
        public DeviceBackupData(string directory, IDevice dev, string rtcFile, RtcImageType rtcImageType, SettingsBackup settings)
        {
            Name = dev.Name;
            UrlID = dev.URL.ID;
            Icon = dev.IconID;
            IconSet = dev.IconSet;
            URL = dev.URL.URL;
            Guid = dev.GUID;
            SerialNumber = dev.SerialNumber;
            Type = dev.TypeStringOEM;
            FW = dev.SWVersion;
            HW = dev.HWVersion;
            MAC = dev.MacAddress;

            RTCImageFile = rtcFile;
            // Keeps the backup object so its settings can be returned without reading the file.
            SettingsFile = settings.FileName;

            RTCImageType = rtcImageType;

            m_settingsBackup = settings;
        }

        /// <summary>
        /// Required for serialization
        /// </summary>
        public DeviceBackupData()
        {
            UrlID = string.Empty;
            Guid = string.Empty;
            SerialNumber = string.Empty;
            Name = string.Empty;
            URL = string.Empty;
            Type = string.Empty;
            FW = string.Empty;
            HW = string.Empty;
            MAC = string.Empty;
            // Default icon is the online device icon for the default icon set.
            Icon = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None,
                                         IconSet, FirmwareUpdateStatus.None);
            RTCImageFile = string.Empty;
            SettingsFile = string.Empty;
        }

        /// <summary>
        /// HACK providing access to properties from ListView
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string key, out string value)
        {
            // Maps ListView column keys to display text; unknown keys return false with an empty
            // value.
            value = string.Empty;
            switch (key)
            {
                case "Name":
                    value = Name;
                    break;
                case "URL":
                    // The URL column shows UrlID, not the URL field.
                    value = UrlID;
                    break;
                case "FW":
                    value = FW;
                    break;
                case "HW":
                    value = HW;
                    break;
                case "Type":
                    value = Type;
                    break;
                case "RtcImage":
                    value = DynLayout.DynCheckBoxMap.map[HasRCT][0];
                    break;
                case "Settings":
                    value = DynLayout.DynCheckBoxMap.map[HasSettings][0];
                    break;
                case "Seal":
                    // A sealed device shows the seal time instead of a checkbox symbol.
                    value = (HasSeal) ? SealSetTimestamp.ToString() : DynLayout.DynCheckBoxMap.map[HasSeal][0];
                    break;

                default:
                    return false;
            }

            return true;
        }

        public void UpdateSealData(ConfConfigSealingStatus data)
        {
            // Null input leaves the existing seal data unchanged.
            if (data == null)
                return;

            this.SealStatus = (uint)data.Status;
            this.SealSetTimestamp = GetSealTime(data.SealSetTimestamp);
            this.SealSystemTimestamp = GetSealTime(data.SystemTimestamp);
            this.SealRandom = data.SealRandom;
        }

        /// <summary>
        /// Returns the time from the camera that is back on the static time base of 1 Jan 2000
        /// </summary>
        /// <returns></returns>
        public static DateTime GetSealTime(uint secondsSince2000)
        {
           // Device seconds are counted from 1 Jan 2000, e.g. 86400 gives 2 Jan 2000 00:00. The
           // resulting DateTime has unspecified kind.
           return new DateTime(2000, 1, 1).AddSeconds(secondsSince2000);
        }

        /// <summary>
        /// Tries to get the settings for the device. Trys to load it from a file if it has never done soe before
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryGetSettings(out SettingsSnap result)
        {
            // Order of sources: cached snapshot, then the in-memory backup (cached for later),
            // then the file in Directory.
            result = null;
            if (!HasSettings)
                return false;

            if (m_settingsSnap != null)
            {
                result = m_settingsSnap;
                return true;
            }

            if (m_settingsBackup != null && m_settingsBackup.Settings != null)
            {
                result = m_settingsSnap = m_settingsBackup.Settings;
                return true;
            }

            if (result != null)
                return true;


            // Caches the read result even when reading failed.
            var found = MetaData.TryReadFromXml(Directory + @"/" + SettingsFile, out result);
            m_settingsSnap = result;

            return found;
        }

    }
}
