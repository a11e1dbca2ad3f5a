/*
 * Treats a folder of certificate files as a key store. AddToCache writes a certificate's public
 * part into the certificates path, and GetKeysList lists the current user's software keys and then
 * one entry for each loadable file there. The folder listing is read once and cached in s_files.
 * The FileSystemWatcher created with the singleton updates the per-provider key dictionary on each
 * event and clears that cache, so the next listing rereads the folder. Each file entry holds a
 * public key and a certificate without its private key.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates {
    public class CacheKeyStore : FileKeyStore {
        private static CacheKeyStore m_instance;

        private static List<string> s_files;

        /// <summary>
        /// Reads the folder only when s_files is null; the watcher handler nulls it so the next
        /// GetKeysList sees added or removed files.
        /// </summary>
        private static List<string> Files 
		{
            get
			{
                if (s_files == null)
				{
                    s_files = Directory.EnumerateFiles(Config.GetCertificatesPath()).ToList();
				}

                return s_files;
			}
		}
        
        private FileSystemWatcher m_watcher;
        
        /// <summary>
        /// Built on first access over the certificates path, with signing turned off.
        /// </summary>
        public static CacheKeyStore Instance {
            get {
                if (m_instance == null) {
                    m_instance = new CacheKeyStore(Config.GetCertificatesPath(), false);
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Any exception while exporting, naming or writing is caught and dropped, so callers get
        /// no sign of failure.
        /// </summary>
        public static void AddToCache(X509Certificate2 cert)
		{
            try
            {
                // Only the public certificate is exported, so the written file never carries a
                // private key.
                byte[] data = cert.Export(X509ContentType.Cert);
                string name = cert.GetNameInfo(X509NameType.DnsName, false);
                string altName = cert.GetNameInfo(X509NameType.DnsName, true);
                // The short date follows the current culture; slashes and backslashes become
                // underscores so the date cannot add path segments to the file name.
                string validFrom = cert.NotBefore.ToShortDateString().Replace("/", "_").Replace("\\", "_");
                string validTo = cert.NotAfter.ToShortDateString().Replace("/", "_").Replace("\\", "_");
                string serial = cert.SerialNumber;

                string target = Config.GetCertificatesPath() + string.Format("\\{0}_{1}_{2}_{3}_{4}.crt", name, altName, validFrom, validTo, serial);
                
                // The same names, validity and serial give the same file name, so adding a
                // certificate again leaves the existing file untouched.
                if (!File.Exists(target))
                {
                    File.WriteAllBytes(target, data);
                }
            }
			catch
			{
			}
        }

        private CacheKeyStore(string target, bool signing)
            : base(target, signing) {
            m_keyLocation = Store.KeyLocation.Cache;

            // Only LastWrite notifications are requested and only the Changed event is wired, so
            // the handler runs when any file in the folder is written.
            m_watcher = new FileSystemWatcher(target);
            m_watcher.Changed += OnFileWatcherChanged;
            m_watcher.NotifyFilter = NotifyFilters.LastWrite;
            m_watcher.Filter = "*.*";
            m_watcher.EnableRaisingEvents = true;
        }

        private void OnFileWatcherChanged(object sender, FileSystemEventArgs e) {
            Dictionary<string, CngKeyData> keys = null;
            // The dictionary is updated only if one exists for the current provider; the cache
            // reset and notification below run either way.
            if (m_keysByKeyStoreProvider.TryGetValue(CurrentKSP, out keys)) {
                if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created) {
                    // GetKeyData returns null for files that are not loadable certificates, and
                    // the dictionary is then left unchanged.
                    CngKeyData key = GetKeyData(e.FullPath);
                    if (key != null) {
                        // Entries are keyed by CngKeyData.Name, so a rewritten file replaces its
                        // old entry instead of adding a duplicate.
                        if (keys.ContainsKey(key.Name))
						{
                            keys[key.Name] = key;
                        } else {
                            keys.Add(key.Name, key);
                        }
                    }                    
                }

                if (e.ChangeType == WatcherChangeTypes.Deleted && keys.ContainsKey(e.FullPath)) {
                    keys.Remove(e.FullPath);
                }
            }

            // Cleared for any change so that Files rereads the folder on the next listing.
            s_files = null;

            SendKeyListChanged();
        }

        public override bool Online {
            get {
                return true;
            }
        }

        /// <summary>
        /// Left empty, so removing an entry here deletes no file, unlike FileKeyStore, whose
        /// override deletes its target.
        /// </summary>
        protected override void RemoveKey(CngKeyData data) {
        }

        /// <summary>
        /// Lazily yields the CurrentUser My software keys first, then the folder's files in listing
        /// order; files that fail to load are skipped.
        /// </summary>
        internal override IEnumerable<CngKeyData> GetKeysList(string customPasswordMessage = null) {
            foreach (var entry in SoftwareKeyStore.Instance(StoreLocation.CurrentUser, StoreName.My).GetKeys()) {
                yield return entry.Value;
            }

            foreach (var file in Files) {
                CngKeyData key = GetKeyData(file);
                if (key != null) {
                    yield return key;
                }
            }
        }

        /// <summary>
        /// Loads the certificate and builds its public key in the current provider. If the
        /// certificate has a private CNG key, that key is opened and disposed at once. The
        /// certificate is then rebuilt from a public-only export. Any exception from an invalid
        /// file leaves key null, and the method returns null.
        /// </summary>
        private CngKeyData GetKeyData(string file) {            
            CngKey key = null;
            X509Certificate2 cert = null;
            try {
                cert = CngHelper.LoadCertificate(file, out bool cancelled);
                if (cert != null)
				{
                    key = CngHelper.GetPublicKeyCNG(cert, new CngProvider(CurrentKSP), Crypto.GetAlgorithmGroup(cert, false));

                    if (CngHelper.HasCngKey(cert)) {
                        CngKey cpk = CngHelper.GetCngPrivateKey(cert);
                        cpk.Dispose();
                    }
                    cert = new X509Certificate2(cert.Export(X509ContentType.Cert));
                }
            } catch (System.Exception) {
                // throws exception when opening invalid certs
            }

            if (key != null) {
                return new CngKeyData(key, cert, file);
            }

            return null;
        }
    }
}
