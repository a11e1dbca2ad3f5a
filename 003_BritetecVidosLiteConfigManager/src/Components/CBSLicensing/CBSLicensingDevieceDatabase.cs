/*
 * Keeps a local record of licensing devices and the state of each license on them, keyed by device
 * fingerprint and stored as one XML file in the licensing folder. The file is written either as
 * plain XML or as AES-encrypted bytes, depending on m_encrypt. Open loads the file once into
 * Devices and must run before the lookups, and Update merges device and installed-license data in,
 * saving when anything changed. SetDeviceLicense and RemoveLicense only change memory, so a later
 * Save writes them, either at once or after a one-second one-shot timer. Close empties the cache,
 * so the next Open reloads from disk.
 */
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    /// <summary>
    /// CBS Licensing device database
    /// </summary>
    public class CBSLicensingDeviceDatabase
    {
        /// <summary>
        /// Cache of devices keyed by fingerprint. Open skips devices read without a fingerprint,
        /// and for a repeated fingerprint it keeps the first one.
        /// </summary>
        public Dictionary<string, CBSDBDevice> Devices { get; } = new Dictionary<string, CBSDBDevice>();
        /// <summary>
        /// Set after a real or empty load. It stays false when the file could not be read, so the
        /// next Open tries again.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Selects the AES file format in both Read and Write; when false, the file is plain XML
        /// text.
        /// </summary>
        bool m_encrypt;

        /// <summary>
        /// The timer is one-shot (AutoReset false) with a 1000 ms interval. Save(true) calls made
        /// while it is armed therefore merge into one write about a second later.
        /// </summary>
        public CBSLicensingDeviceDatabase()
        {
            m_saveTimer.Interval = 1000;            
            m_saveTimer.AutoReset = false;
            m_saveTimer.Elapsed += SaveTimer_Elapsed;
        }

        private string DbFileName { get { return "CBSLicensingDeviceDatabase.xml"; } }
        /// <summary>
        /// The full path is the licensing folder, a backslash and the file name.
        /// </summary>
        private string DBFileNameAndpath { get { return CBSLicensing.CBSLicensingPath + "\\" + DbFileName; } }
        /// <summary>
        /// Written as the dbVersion attribute of the root element; Open discards file content whose
        /// attribute has any other value.
        /// </summary>
        private const string DbVersion = "1";

        public void Open()
        {
            // Repeated calls keep the in-memory state, including unsaved changes; Close must run
            // first to force a reload from disk.
            if (IsOpen)
            {
                return;
            }

            IsOpen = false;
            Devices.Clear();

            XmlDocument doc = Read(DBFileNameAndpath);
            // An unreadable or undecryptable file is deleted so the next Save starts fresh; IsOpen
            // stays false.
            if (doc == null)
            {
                FileTools.RemoveFile(DBFileNameAndpath);
                return;
            }

            // A document without a Devices node opens as an empty database.
            XmlNode node = OnvifTools.GetNode(doc.ChildNodes, "Devices");
            if (node == null)
            {
                IsOpen = true;
                return;
            }

            string v = OnvifTools.GetAttribute(node, "dbVersion");
            // On a version mismatch the user is warned and the database opens empty; the old file
            // is overwritten on the next Save.
            if (v != DbVersion)
            {
                TopMostMessageBox.Show(CBSLicensing.tr("Version of cached licensing device database not supported.\nA new database will be created."), CBSLicensing.tr("Exclamation"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                IsOpen = true;
                return;
            }

            foreach (XmlNode sub in node.ChildNodes)
            {
                if (sub.LocalName == "Device")
                {
                    CBSDBDevice dev = new CBSDBDevice();
                    dev.Name = OnvifTools.GetAttribute(sub, "Name");
                    dev.MAC = OnvifTools.GetAttribute(sub, "MAC");
                    dev.Fingerprint = OnvifTools.GetAttribute(sub, "Fingerprint");

                    // Licenses are read from every Licenses child. Entries without a name are
                    // skipped, and for a repeated name the first entry wins.
                    foreach (XmlNode lic in sub.ChildNodes)
                    {
                        if (lic.LocalName == "Licenses")
                        {
                            foreach (XmlNode l in lic.ChildNodes)
                            {
                                string name = OnvifTools.GetAttribute(l, "name");
                                string state = OnvifTools.GetAttribute(l, "state");

                                if (!string.IsNullOrEmpty(name) && !dev.Licenses.ContainsKey(name))
                                {
                                    dev.Licenses.Add(name, new CBSDBLicense(name, state));
                                }
                            }
                        }
                    }
                    // Only devices with a fingerprint are kept; for duplicate fingerprints the
                    // first device in file order stays.
                    if (!string.IsNullOrEmpty(dev.Fingerprint))
                    {
                        // do not add devices without Fingerprint
                        if (!Devices.ContainsKey(dev.Fingerprint))
                        {
                            Devices.Add(dev.Fingerprint, dev);
                        }
                    }
                }
            }
            IsOpen = true;
        }

        /// <summary>
        /// Returns null on any read failure, which Open treats like an unusable file.
        /// </summary>
        private XmlDocument Read(string path)
        {
            if (m_encrypt)
            {
                // The key comes from the configuration-files password in the vault, the same
                // source Write uses, so a file written by Save can be read back here.
                NetworkCredential pw = PasswordVault.Get(PasswordVault.Keys.ConfigurationFiles);
                return ReadAES(path, pw.SecurePassword);
            }
            else
            {
                XmlDocumentResult result = XmlTools.GetXmlDocumentFromFile(path);
                if (!string.IsNullOrEmpty(result.Error))
                {
                    CmLog.Log(LoggingCategory.CBSLicensing, string.Format("CBSLicensingDeviceDatabase:Open: {0}", result.Error));
                    return null;
                }
                return result.XmlDocument;
            }
        }

        /// <summary>
        /// Fallback secret that GetKey uses when the supplied password is empty.
        /// </summary>
        private static SecureString staticPass = SecureStringTools.SecureString("p", true);
        private static UTF8Encoding m_utf8 = new UTF8Encoding();


        /// <summary>
        /// Reverses WriteAES: the file holds a 16-byte IV followed by the AES ciphertext of the XML
        /// text.
        /// </summary>
        XmlDocument ReadAES(string path, SecureString password)
        {
            byte[] key = GetKey(password);
            XmlDocument doc = null;

            BinaryReader reader;
            try
            {
                reader = new BinaryReader(File.Open(path, FileMode.Open));
            }
            catch (Exception ex) // can happen if file not found
            {
                CmLog.Log(LoggingCategory.CBSLicensing, string.Format("CBSLicensingDeviceDatabase:Open: {0}", ex.Message));
                return null;
            }

            try
            {
                // The first 16 bytes are the IV that WriteAES wrote ahead of the ciphertext. The
                // CryptoStream then decrypts the rest from the same stream position.
                byte[] vector = reader.ReadBytes(16);

                using (AesManaged aes = new AesManaged())
                {
                    using (ICryptoTransform transform = aes.CreateDecryptor(key, vector))
                    {
                        using (CryptoStream encryptStream = new CryptoStream(reader.BaseStream, transform, CryptoStreamMode.Read))
                        {
                            // Byte-order-mark detection lets a BOM override the UTF-8 default.
                            TextReader txReader = new StreamReader(encryptStream, Encoding.UTF8, true);
                            XmlReader xReader = XmlReader.Create(txReader);

                            doc = new XmlDocument();
                            doc.Load(xReader);
                        }
                    }
                }
            }
            catch (CryptographicException ex)
            {
                // A wrong key or damaged data surfaces here as a CryptographicException, typically
                // from the padding check. It is logged, and null is returned.
                if (reader != null)
                {
                    reader.Close();
                }
                CmLog.Log(LoggingCategory.CBSLicensing, string.Format("CBSLicensingDeviceDatabase:Open: {0}", ex.Message));
                return null;
            }
            finally
            {
                // The key bytes are wiped whether or not decryption worked, then a forced
                // collection runs.
                Array.Clear(key, 0, key.Length);
                GcCollect();
            }

            reader.Close();
            return doc;
        }

        /// <summary>
        /// Create encryption key/password<br/>
        /// Important to use the same key/password de-/encryption is not encrypted
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        internal static byte[] GetKey(SecureString password)
        {
            // The key is the first 16 bytes of the 20-byte SHA-1 hash of "+" followed by the
            // password, which is an AES-128 key. The same password always gives the same key,
            // which is what lets ReadAES open files that WriteAES produced.
            byte[] key = new byte[16];
            // An empty password falls back to staticPass, so a fixed key still results.
            SecureStringTools.Use(password.Length == 0 ? staticPass : password,
                (p) =>
                {
                    string tmp = "+" + p;
                    byte[] input = m_utf8.GetBytes(tmp);

                    byte[] hash = null;
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        hash = sha1.ComputeHash(input);
                    }

                    // Once the hash is taken, the temporary string and the buffers holding the
                    // password bytes are overwritten.
                    SecureStringTools.Overwrite(tmp);

                    Array.Copy(hash, key, key.Length);

                    Array.Clear(hash, 0, hash.Length);
                    Array.Clear(input, 0, input.Length);
                });

            return key;
        }


        public void Close()
        {
            // Clears the cache without saving, so any unsaved changes are lost.
            IsOpen = false;

            Devices.Clear();
        }

        /// <summary>
        /// Shared by Save(true), which arms it, and SaveTimer_Elapsed, which does the write.
        /// </summary>
        System.Timers.Timer m_saveTimer = new System.Timers.Timer();

        public void Save(bool deleyed = false)
        {
            // Delayed mode only arms the timer, and the write happens later when the timer calls
            // Save() without a delay. A second delayed call while the timer is armed adds nothing.
            if (deleyed)
            {
                if (!m_saveTimer.Enabled)
                {
                    m_saveTimer.Start();
                }
                return;
            }

            StringBuilder xml = new StringBuilder();
            // The root element carries dbVersion so Open can check it, and each device contributes
            // its own ToXML fragment.
            xml.AppendLine(string.Format("{0}", $"<Devices dbVersion='{DbVersion}' >"));

            foreach (KeyValuePair<string, CBSDBDevice> d in Devices)
            {
                xml.AppendLine(d.Value.ToXML());
            }

            xml.AppendLine("</Devices>");

            string strtxt, error;
            // TryFormatXml also parses the assembled text. If it reports an error, nothing is
            // written and the existing file stays as it is.
            strtxt = XmlTools.TryFormatXml(xml.ToString(), out error, true);
            if (!string.IsNullOrEmpty(error))
            {
                // log error only for debugging. There is nothing that the user can do about it.
                CmLog.Log(LoggingType.Debug, string.Format("CBSLicensingDeviceDatabase:Save: TryFormatXml eror: {0}", error));
                return;
            }

            string path = DBFileNameAndpath;
            Write(path, strtxt);
        }

        private void Write(string path, string data)
        {
            if (m_encrypt)
            {
                NetworkCredential pw = PasswordVault.Get(PasswordVault.Keys.ConfigurationFiles);
                WriteAES(path, data, pw.SecurePassword);
            }
            else
            {
                string error;
                FileTools.WriteFile(path, data, out error);
                if (!string.IsNullOrEmpty(error))
                {
                    // log error only for debugging. There is nothing that the user can do about it.
                    CmLog.Log(LoggingType.Debug, string.Format("CBSLicensingDeviceDatabase:Save: {0}", error));
                    return;
                }
            }

            // Reached after the encrypted write, or after a plain write that reported no error.
            CmLog.Log(LoggingCategory.CBSLicensing, string.Format("CBSLicensingDeviceDatabase:Save: Save successfull."));
        }

        /// <summary>
        /// Writes a freshly generated IV as the first 16 bytes, then the AES ciphertext of data.
        /// Because the IV is new on each save, the same content gives different files, and ReadAES
        /// recovers the IV from the file.
        /// </summary>
        private void WriteAES(string path, string data, SecureString password)
        {
            byte[] key = null;
            using (BinaryWriter br = new BinaryWriter(File.Open(path, FileMode.Create)))
            {
                using (AesManaged aes = new AesManaged())
                {
                    aes.GenerateIV();

                    key = GetKey(password);
                    aes.Key = key;

                    br.Write(aes.IV);

                    using (ICryptoTransform transform = aes.CreateEncryptor())
                    {
                        using (CryptoStream encryptStream = new CryptoStream(br.BaseStream, transform, CryptoStreamMode.Write))
                        {
                            // Disposing the StreamWriter flushes it and the CryptoStream; the
                            // CryptoStream then writes the final padded block before the file
                            // closes.
                            using (StreamWriter streamWriter = new StreamWriter(encryptStream))
                            {
                                streamWriter.Write(data);
                            }
                        }
                    }
                }

                br.Close();
            }

            if (key != null)
            {
                Array.Clear(key, 0, key.Length);
            }
            GcCollect();
        }

        /// <summary>
        /// Update LicensingDeviceDatabase from current json data and licenses installed info
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool Update(List<CBSUpdateItem> items)
        {
            // Loads the file if it is not already open, so Update also works on a fresh instance.
            Open();

            bool changed = false;
            foreach (CBSUpdateItem item in items)
            {
                // An item is used only when it has a device and system info, and the device is of
                // the Rcpp class type with a non-empty GUID.
                if (item.Device != null && item.SystemInfoFile != null)
                {
                    if (item.Device.DeviceClassType == DeviceClassType.Rcpp)
                    {
                        if (!string.IsNullOrEmpty(item.Device.GUID))
                        {
                            RcppDevice rcppDev = (RcppDevice)item.Device;

                            // update/create BSLD database entry from device_*.json
                            if (!Devices.TryGetValue(item.SystemInfoFile.Fingerprint, out CBSDBDevice dbDev))
                            {
                                // A new fingerprint creates an entry from the device name and MAC;
                                // for a known fingerprint, only the name is refreshed.
                                dbDev = new CBSDBDevice(item.Device.Name, item.Device.MacAddress, item.SystemInfoFile.Fingerprint);
                                Devices.Add(item.SystemInfoFile.Fingerprint, dbDev);
                                changed = true;
                            }
                            else
                            {
                                if (dbDev.Name != item.Device.Name)
                                {
                                    dbDev.Name = item.Device.Name;
                                    changed = true;
                                }
                            }

                            // update BSLD database entry from licenses_installed_info.json
                            if (item.LicensesInstalledInfo != null)
                            {
                                // Each installed product name becomes a license name. A new
                                // license, or one in a state other than Activated or Deactivate
                                // (such as Activate or empty), is set to Activated; Deactivate is
                                // left as it is.
                                foreach (var kv in item.LicensesInstalledInfo.ProductsAndFeatures)
                                {
                                    if (dbDev.Licenses.TryGetValue(kv.Key, out CBSDBLicense dbLic))
                                    {
                                        if (dbLic.State != CBSDBDevice.LicenseState.Activated && dbLic.State != CBSDBDevice.LicenseState.Deactivate)
                                        {
                                            dbLic.State = CBSDBDevice.LicenseState.Activated;
                                            changed = true;
                                        }
                                    }
                                    else
                                    {
                                        dbDev.Licenses.Add(kv.Key, new CBSDBLicense(kv.Key, CBSDBDevice.LicenseState.Activated));
                                        changed = true;
                                    }
                                }

                                // Names are collected first and removed afterwards, because
                                // removing from a dictionary while enumerating it throws
                                // InvalidOperationException.
                                List<string> licensesToRemove = new List<string>();
                                foreach (KeyValuePair<string, CBSDBLicense> dev_lic in dbDev.Licenses)
                                {
                                    // Worked example: stored {A: Activated, B: Activate, C:
                                    // Deactivate} and installed {A, D}. D is added as Activated, A
                                    // is unchanged, B is kept as a pending request, and C is
                                    // removed.
                                    if (!item.LicensesInstalledInfo.ProductsAndFeatures.ContainsKey(dev_lic.Key))
                                    {
                                        // Remove only if not Pending user actions or in-progress
                                        if(string.IsNullOrEmpty(dev_lic.Value.State) || 
                                            dev_lic.Value.State == CBSDBDevice.LicenseState.Activated || 
                                            dev_lic.Value.State == CBSDBDevice.LicenseState.Deactivate)
                                        {
                                            licensesToRemove.Add(dev_lic.Key);
                                        }
                                    }
                                }

                                if(licensesToRemove.Count > 0)
                                {
                                    changed = true;
                                    foreach (string dev_lic in licensesToRemove)
                                    {
                                        dbDev.Licenses.Remove(dev_lic);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            bool result = false;
            // Writes immediately and returns true only when something changed; otherwise the file
            // is untouched.
            if (changed)
            {
                Save();
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Get CBS database device informarms by MAC address
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public CBSDBDevice GetDeviceByMAC(string mac)
        {
            // A linear scan with exact, case-sensitive comparison; it returns the first match in
            // enumeration order, or null.
            foreach (KeyValuePair<string, CBSDBDevice> devFp in Devices)
            {
                if (devFp.Value.MAC == mac)
                {
                    return devFp.Value;
                }
            }

            return null;
        }

        public CBSDBLicense GetLicense(string fingerprint, string licName)
        {
            // Returns null when either the fingerprint or the license name is unknown.
            if (Devices.TryGetValue(fingerprint, out CBSDBDevice dev))
            {
                if (dev.Licenses.TryGetValue(licName, out CBSDBLicense lic))
                {
                    return lic;
                }
            }

            return null;
        }

        public string GetLicenseState(HashSet<string> fingerprints, string licName)
        {
            // Feeds the license state of each known fingerprint into the container. Fingerprints
            // without that device or license add nothing.
            StringValueContainer sv = new StringValueContainer();
            foreach (string fingerprint in fingerprints)
            {
                if (Devices.TryGetValue(fingerprint, out CBSDBDevice dev))
                {
                    if (dev.Licenses.TryGetValue(licName, out CBSDBLicense lic))
                    {
                        sv.Value = lic.State;
                    }
                }
            }

            // The container's MultipleValue flag becomes the text "multiple" and an empty
            // container becomes an empty string; otherwise its value is returned.
            if (sv.MultipleValue)
            {
                return "multiple";
            }
            else if (sv.ValueCount == 0)
            {
                return "";
            }
            return sv.Value;
        }

        public void SetDeviceLicense(string fingerprint, string licName, string licStatus)
        {
            // Unknown fingerprints are ignored, and a missing license is created with the given
            // state. The change stays in memory until Save.
            if (!Devices.TryGetValue(fingerprint, out CBSDBDevice dev))
            {
                return;
            }

            if (!dev.Licenses.TryGetValue(licName, out CBSDBLicense lic))
            {
                lic = new CBSDBLicense(licName);
                dev.Licenses.Add(licName, lic);
            }

            lic.State = licStatus;
        }

        /// <summary>
        /// Remove licens from device database.
        /// Call Save() to update Licensing Device database file.
        /// </summary>
        /// <param name="fingerprint"></param>
        /// <param name="licName"></param>
        public void RemoveLicense(string fingerprint, string licName)
        {
            if (!Devices.TryGetValue(fingerprint, out CBSDBDevice dev))
            {
                return;
            }

            if (dev.Licenses.ContainsKey(licName))
            {
                dev.Licenses.Remove(licName);
            }
        }

        /// <summary>
        /// GC clean up, collect unmanaged objects.<br/>
        /// Only perform as a last resort. During normal operation this shouldn't be called.
        /// </summary>
        private static void GcCollect()
        {
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Collect all generations of memory.
            GC.Collect();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing object
        /// is set, so the immediate save runs there.
        /// </summary>
        private void SaveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Save();
        }
    }

    /// <summary>
    /// In-memory record of one device: its name, MAC, fingerprint and its licenses keyed by license
    /// name.
    /// </summary>
    public class CBSDBDevice
    {
        public string Name { get; set; } = "";
        public string MAC { get; set; } = "";
        public string Fingerprint { get; set; } = "";
        public Dictionary<string, CBSDBLicense> Licenses = new Dictionary<string, CBSDBLicense>();

        public CBSDBDevice()
        {
        }

        public CBSDBDevice(string name, string mac, string fingerprint)
        {
            Name = name;
            MAC = mac;
            Fingerprint = fingerprint;
        }

        /// <summary>
        /// Deep copy: each license is copied through the CBSDBLicense copy constructor, so edits to
        /// the copy do not reach the original.
        /// </summary>
        public CBSDBDevice(CBSDBDevice d)
        {
            Name = d.Name;
            MAC = d.MAC;
            Fingerprint = d.Fingerprint;

            foreach (KeyValuePair<string, CBSDBLicense> l in d.Licenses)
            {
                Licenses.Add(l.Key, new CBSDBLicense(l.Value));
            }
        }

        /// <summary>
        /// Produces the Device fragment that Open parses back: Name, MAC and Fingerprint attributes
        /// and a Licenses element with one License per entry. Only Name goes through
        /// SecurityElement.Escape, which turns characters such as &amp;, &lt; and ' into entities
        /// inside the single-quoted attribute.
        /// </summary>
        public string ToXML()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"<Device Name='{SecurityElement.Escape(Name)}' MAC='{MAC}' Fingerprint='{Fingerprint}'>\n<Licenses>");
            if (Licenses.Count > 0)
            {
                foreach (KeyValuePair<string, CBSDBLicense> l in Licenses)
                {
                    sb.Append($"<License name='{l.Value.Name}' state='{l.Value.State}'/>");
                }
            }
            sb.Append("</Licenses>\n</Device>");

            return sb.ToString();
        }

        /// <summary>
        /// State strings stored per license. Update keeps Activate as a pending request and treats
        /// Activated and Deactivate as settled states.
        /// </summary>
        public class LicenseState
        {
            public const string Activate = "Activate";
            public const string Activated = "Activated";
            public const string Deactivate = "Deactivate";
        }
    }

    public class CBSDBLicense
    {
        public string Name { get; set; } = "";
        public string State { get; set; } = "";

        public CBSDBLicense(string name)
        {
            Name = name;
        }

        public CBSDBLicense(string name, string state)
        {
            Name = name;
            State = state;
        }

        /// <summary>
        /// Also copies FeaturesCount and FeaturesProcessed. ToXML does not write these two, so they
        /// exist only in memory.
        /// </summary>
        public CBSDBLicense(CBSDBLicense l)
        {
            Name = l.Name;
            State = l.State;
            FeaturesCount = l.FeaturesCount;
            FeaturesProcessed = l.FeaturesProcessed;
        }

        public int FeaturesCount { get; set; }
        public int FeaturesProcessed { get; set; }
    }
}
