/*
 * Loads firmware image files in two formats and exposes their version data or container header,
 * plus static helpers that order and classify G4i files. The constructor picks a parser by FFType.
 * For fw files it walks a chain of XOR-masked 64-byte entry headers starting at offset 1024 until
 * it finds a version text entry. For G4i files it decodes a fixed 96-byte header once. Parsing
 * only fills the settings objects; the raw bytes reach Data only after a separate call to
 * ReadDataFromFile, and the helpers match files by the Devicetypes array that ParseFileG4i fills.
 */
namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    using System;
    using System.Collections;
    using System.IO;

    using Britetec.VidosLite.ConfigManager.Logging;
    using Britetec.VidosLite.ConfigManager.Utility;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

    public class FirmwareFile
    {
        // Types
        public enum FFType { None, fw, G4i };
        /// <summary>
        /// Filled from the key/value lines of the version text entry; a field whose line is missing
        /// or fails to convert keeps 0 or the empty string.
        /// </summary>
        public class SettingsFW
        {
            public int VersionMajor = 0;
            public int VersionMinor = 0;
            public int Build = 0;
            public string Date = "";
        };
        /// <summary>
        /// Mirrors the 96-byte G4i header. Devicetypes holds nine 16-bit codes: slot 0 is read from
        /// offset 74 and slots 8 down to 1 from offsets 80 to 94, and any slot not filled stays 0.
        /// </summary>
        public class SettingsG4i
        {
            public String Header;
            public String Filename;
            public short Containerversion;
            public short Checksum;
            public int Startingaddress;
            public int Filesize;
            public int Headersize;
            public short Filesequence;
            public short Priority;
            public short Firstsector;
            public short Lastsector;
            public int Softwareversion;
            public short[] Devicetypes = new short[9];
        };
        /// <summary>
        /// One 64-byte fw entry header after unmasking: marker at byte 0, distance to the next
        /// header at 4, a 32-byte name at 8 and the payload length at 40.
        /// </summary>
        public class HeaderFW
        {
            public int iMarker;
            public int iOffsetToNextInBytes;
            public string szFilename;
            public int iLengthInBytes;
        };

        FFType m_type;
        FileInfo m_fileInfo;
        /// <summary>
        /// Stays null until ReadDataFromFile allocates it.
        /// </summary>
        byte[] m_data;

        // Properties
        public FFType Type => m_type;

        SettingsFW m_settingsFW = new SettingsFW();
        public SettingsFW FWSettings => m_settingsFW;

        SettingsG4i m_settingsG4i = new SettingsG4i();
        public SettingsG4i G4iSettings => m_settingsG4i;

        public byte[] Data => m_data;
        
        public FileInfo FileInfo => m_fileInfo;

        // Entry of the firmware server's list (FFType.None): file name, download URL and checksum
        public string Name { get; set; }
        public string URL { get; set; }
        public string SHA256Checksum { get; set; }

        // Functions
        public FirmwareFile(FFType ffType, FileInfo fileInfo)
        {
            m_type = ffType;
            m_fileInfo = fileInfo;

            // The bool results of the parsers are discarded, so a too-short file only leaves
            // default settings, while exceptions from File.Open, such as a missing or locked file,
            // propagate out of the constructor.
            switch (m_type)
            {
                case FFType.fw:
                    ParseFileFW();
                    break;
                case FFType.G4i:
                    ParseFileG4i();
                    break;
                default:
                    break;
            }
        }

        // Parse FW type of file
        bool ParseFileFW()
        {
            // FileShare.None makes this open fail while any other handle on the file is open;
            // every return path closes the stream explicitly.
            FileStream fs = File.Open(m_fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.None);

            // Entry headers start at offset 1024, so a shorter file has none to walk.
            if (fs.Length < 1024)
            {
                CmLog.Log(LoggingType.Error, "FirmwareFile.ParseFileFW: File length mismatch. " + m_fileInfo.FullName);
                fs.Close();
                return false;
            }

            byte[] data = new byte[64];
            long position = 1024;
            int readedBytes = 1;

            // Each header's offset is added to that header's own start position, e.g. a header at
            // 1024 with offset 512 leads to the next at 1536; the walk stops at end of file, at a
            // non-positive offset or after the version entry.
            while (readedBytes > 0 && position < fs.Length)
            {
                fs.Position = position;
                readedBytes = fs.Read(data, 0, 64);

                if (readedBytes == 0)
                    break;

                // ReadHeaderFW unmasks the buffer in place, which does not matter here because the
                // buffer is refilled on each pass.
                HeaderFW hfw = ReadHeaderFW(data);

                if (hfw.szFilename.StartsWith("app1_version.txt") || hfw.szFilename.StartsWith("app0_version.txt"))
                {
                    // The payload follows directly after the 64-byte header, which is where the
                    // stream stands after the header read.
                    byte[] versionData = new byte[hfw.iLengthInBytes];
                    readedBytes = fs.Read(versionData, 0, hfw.iLengthInBytes);

                    if (readedBytes <= 0)
                        break;

                    ReadVersionFW(versionData, ref m_settingsFW);
                    break;
                }
                else
                {
                    if (hfw.iOffsetToNextInBytes <= 0)
                        break;

                    position = position + hfw.iOffsetToNextInBytes;
                }
            }

            fs.Close();
            return true;
        }

        static HeaderFW ReadHeaderFW(byte[] data)
        {
            HeaderFW headerFW = new HeaderFW();

            // XOR with a fixed byte is its own inverse, so this restores the header bytes and also
            // changes the caller's array.
            Xor(ref data);

            headerFW.iMarker = ConvertArray.ToInt32(data, 0);

            headerFW.iOffsetToNextInBytes = ConvertArray.ToInt32(data, 4);

            headerFW.szFilename = ConvertArray.ToString(data, 8, 32);

            headerFW.iLengthInBytes = ConvertArray.ToInt32(data, 40);

            return headerFW;
        }

        static void ReadVersionFW(byte[] data, ref SettingsFW settingsFW)
        {
            Xor(ref data);

            string versionString = ConvertArray.ToString(data, 0, data.Length);

            if (versionString == null || versionString.Length == 0)
                return;

            // Lines are trimmed and matched by prefix, and each substring index equals its prefix
            // length, e.g. "version_major: 7" skips 14 characters and yields 7. A value that fails
            // to convert is logged and leaves the field unchanged; unknown lines are ignored.
            string[] lines = versionString.Split('\n');

            foreach (string l in lines)
            {
                string line = l.Trim().Trim('\r');

                if (line.StartsWith("version_major:"))
                {
                    try
                    {
                        settingsFW.VersionMajor = Convert.ToInt32(line.Substring(14).Trim());
                    }
                    catch (Exception ex)
                    {
                        CmLog.Log(LoggingType.Error, "FirmwareFile.ReadVersionFW: Error parsing version_major. " + ex.Message);
                    }
                }
                else if (line.StartsWith("version_minor:"))
                {
                    try
                    {
                        settingsFW.VersionMinor = Convert.ToInt32(line.Substring(14).Trim());
                    }
                    catch (Exception ex)
                    {
                        CmLog.Log(LoggingType.Error, "FirmwareFile.ReadVersionFW: Error parsing version_minor. " + ex.Message);
                    }
                }
                else if (line.StartsWith("build:"))
                {
                    try
                    {
                        settingsFW.Build = Convert.ToInt32(line.Substring(6).Trim());
                    }
                    catch (Exception ex)
                    {
                        CmLog.Log(LoggingType.Error, "FirmwareFile.ReadVersionFW: Error parsing build. " + ex.Message);
                    }
                }
                else if (line.StartsWith("date:"))
                {
                    settingsFW.Date = line.Substring(5).Trim();
                }
            }
        }

        /// <summary>
        /// Flips each byte with 0x42 in place; applying it twice gives back the input.
        /// </summary>
        static void Xor(ref byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] ^= 0x42;
        }

       // Parse G4i type of file
        bool ParseFileG4i()
        {
            // Only the first 96 bytes are read, and the file is closed before decoding.
            FileStream fs = File.Open(m_fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.None);

            byte[] data = new byte[96];
            int readedBytes = fs.Read(data, 0, data.Length);
            fs.Close();

            if (readedBytes < 96)
            {
                CmLog.Log(LoggingType.Error, "FirmwareFile.ParseFileG4i: Header length mismatch. " + m_fileInfo.FullName);
                return false;
            }

            // Data is in Big-Endian order!!

            m_settingsG4i.Header = ConvertArray.ToString(data, 0, 16);
            m_settingsG4i.Filename = ConvertArray.ToString(data, 16, 32);
            m_settingsG4i.Containerversion = ConvertArray.ToInt16(data, 48);
            m_settingsG4i.Checksum = ConvertArray.ToInt16(data, 50);
            m_settingsG4i.Startingaddress = ConvertArray.ToInt32(data, 52);
            m_settingsG4i.Filesize = ConvertArray.ToInt32(data, 56);
            m_settingsG4i.Headersize = ConvertArray.ToInt32(data, 60);
            // Sequence, priority and sector numbers are single bytes widened to short; bytes 64–67
            // and 72–73 are not read.
            m_settingsG4i.Filesequence = data[68];
            m_settingsG4i.Priority = data[69];
            m_settingsG4i.Firstsector = data[70];
            m_settingsG4i.Lastsector = data[71];
            m_settingsG4i.Devicetypes[0] = ConvertArray.ToInt16(data, 74);
            m_settingsG4i.Softwareversion = ConvertArray.ToInt32(data, 76);

            // Slot 8 comes from offset 80 and slot 1 from offset 94, so the last read ends exactly
            // at byte 96.
            int pos = 80;
            for (int i = 8; i >= 1; i--)
            {
                m_settingsG4i.Devicetypes[i] = ConvertArray.ToInt16(data, pos);
                pos += 2;
            }

            return true;
        }

        /// <summary>
        /// Loads the whole file into Data. It returns false for an empty file, or when the single
        /// Read call returns fewer bytes than the length; in that case Data still holds the partly
        /// filled array.
        /// </summary>
        public bool ReadDataFromFile()
        {
            FileStream fs = File.Open(m_fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.None);
           
            if (fs.Length <= 0)
            {
                fs.Close();
                return false;
            }

            m_data = new byte[fs.Length];
            int readedBytes = fs.Read(m_data, 0, m_data.Length);
            fs.Close();

            if (readedBytes != m_data.Length)
                return false;

            return true;
        }

        /// <summary>
        /// First, for each of the seven codes in turn, adds the first file whose Devicetypes
        /// contains that code; Contains compares references, so a file listing several codes
        /// appears once, at its earliest code. Then, in input order, it appends every non-null file
        /// that matches none of the seven. Example: A{0x321}, B{0x360, 0x310}, C{0x500} gives B, A,
        /// C. A null or empty input gives an empty list.
        /// </summary>
        public static ArrayList GetUploadOrderG4i(ArrayList firmwareFiles)
        {
            ArrayList newFirmwareFileCollection = new ArrayList();

            if (firmwareFiles == null || firmwareFiles.Count == 0)
                return newFirmwareFileCollection;

            // Define upload order
            short[] order = new short[7];
            order[0] = 0x360; // OSB2
            order[1] = 0x361; // SBEBL
            order[2] = 0x335; // IDD4K
            order[3] = 0x320; // UBOOT
            order[4] = 0x321; // FGPGA
            order[5] = 0x310; // UENC
            order[6] = 0x311; // UDEC

            FirmwareFile ff = null;

            for (int i = 0; i < order.Length; i++)
            {
                ff = FirmwareFile.GetFirmwareFile(order[i], firmwareFiles);

                if (ff != null && !newFirmwareFileCollection.Contains(ff))
                    newFirmwareFileCollection.Add(ff);
            }

            // Add the rest
            foreach (FirmwareFile firmwareFile1 in firmwareFiles)
            {
                if (firmwareFile1 == null)
                    continue;

                bool bAlreadyInList = false;
                for (int i = 0; i < order.Length; i++)
                {
                    for (int j = 0; j < firmwareFile1.G4iSettings.Devicetypes.Length; j++)
                    {
                        if (order[i] == firmwareFile1.G4iSettings.Devicetypes[j])
                        {
                            bAlreadyInList = true;
                            break;
                        }
                    }

                    if (bAlreadyInList)
                        break;
                }

                ff = firmwareFile1;
                if (!bAlreadyInList)
                {
                    newFirmwareFileCollection.Add(ff);
                }
            }

            return newFirmwareFileCollection;
        }

        /// <summary>
        /// Returns the first non-null file, in list order, that has module in any Devicetypes slot,
        /// or null if none does; a null list throws at the foreach. Since unfilled slots hold 0, a
        /// module of 0 matches any file with such a slot.
        /// </summary>
        public static FirmwareFile GetFirmwareFile(short module, ArrayList firmwareFiles)
        {
            FirmwareFile returnFirmwareFile = null;
            foreach (FirmwareFile firmwareFile in firmwareFiles)
            {
                returnFirmwareFile = firmwareFile;
                if (returnFirmwareFile != null)
                {
                    for (int i = 0; i < returnFirmwareFile.G4iSettings.Devicetypes.Length; i++)
                    {
                        if (returnFirmwareFile.G4iSettings.Devicetypes[i] == module)
                            return returnFirmwareFile;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True when any slot holds 0x320 or 0x310, the codes labelled UBOOT and UENC in the upload
        /// order; a null file gives false.
        /// </summary>
        public static bool IsBootFile(FirmwareFile firmwareFile)
        {
            if (firmwareFile == null)
                return false;

            for (int i = 0; i < firmwareFile.G4iSettings.Devicetypes.Length; i++)
            {
                if (firmwareFile.G4iSettings.Devicetypes[i] == 0x320 || firmwareFile.G4iSettings.Devicetypes[i] == 0x310)
                    return true;
            }

            return false;
        }
    }
}
