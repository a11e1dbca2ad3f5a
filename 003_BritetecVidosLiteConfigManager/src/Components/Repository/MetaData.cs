using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Britetec.SystemData;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Repository files: the columns shown for restore points and their devices, and reading and
    /// writing of the XML files, written in the AES file format of the system data files
    /// ("XDAT" header, IV, AES-CBC with the application key). Plain XML files are read as well.
    /// </summary>
    public static class MetaData
    {
        private static string tr(string text)
        {
            return Translator.Translate("BaseLineView", text);
        }

        /// <summary> Restore point columns: BackupData value key, then header text and width. </summary>
        public static readonly Dictionary<string, Tuple<string, int>> RevisionColumns = new Dictionary<string, Tuple<string, int>>
        {
            { "Date", Tuple.Create(tr("Date"), 20) },
            { "Author", Tuple.Create(tr("Author"), 15) },
            { "DeviceCount", Tuple.Create(tr("Devices"), 10) },
            { "Message", Tuple.Create(tr("Description"), 40) },
        };

        /// <summary> Device columns: DeviceBackupData value key, then header text and width. </summary>
        public static readonly Dictionary<string, Tuple<string, int>> ContentColumns = new Dictionary<string, Tuple<string, int>>
        {
            { "Name", Tuple.Create(tr("Name"), 20) },
            { "URL", Tuple.Create(tr("URL"), 15) },
            { "Type", Tuple.Create(tr("Type"), 15) },
            { "FW", Tuple.Create(tr("Firmware"), 10) },
            { "HW", Tuple.Create(tr("Hardware"), 10) },
            { "RtcImage", Tuple.Create(tr("Image"), 10) },
            { "Settings", Tuple.Create(tr("Settings"), 10) },
            { "Seal", Tuple.Create(tr("Seal"), 10) },
        };

        private const string AesHeader = "XDAT";

        public static bool WriteXmlAes<T>(string path, T data)
        {
            try
            {
                var xml = new StringBuilder();
                using (var writer = new StringWriter(xml))
                    new XmlSerializer(typeof(T)).Serialize(writer, data);
                SystemDataFileClient.writeAes(path, xml.ToString(), new SecureString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryReadFromXml<T>(string path, out T result)
        {
            result = default(T);
            try
            {
                using (var file = File.OpenRead(path))
                {
                    var header = new byte[8];
                    if (file.Read(header, 0, header.Length) == header.Length && Encoding.ASCII.GetString(header, 0, 4) == AesHeader)
                    {
                        using (var aes = Aes.Create())
                        {
                            var iv = new byte[aes.BlockSize / 8];
                            file.Read(iv, 0, iv.Length);
                            aes.Key = SystemDataFileClient.GetKey(new SecureString());
                            aes.IV = iv;
                            using (var decryptor = aes.CreateDecryptor())
                            // The text was serialized to a string (declared utf-16) and written as UTF-8, so it is read as text.
                            using (var plain = new StreamReader(new CryptoStream(file, decryptor, CryptoStreamMode.Read)))
                                result = (T)new XmlSerializer(typeof(T)).Deserialize(plain);
                        }
                    }
                    else
                    {
                        file.Position = 0;
                        result = (T)new XmlSerializer(typeof(T)).Deserialize(file);
                    }
                }
                return result != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
