using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Midlevel certificate cache the ensures the loading of certificates does not take too long.
    /// Monitors the certificate directory for cached certificates.
    /// Makes note of CA certificates (CAs are allowed to sign certificates.  
    /// </summary>
    public class CertificateCache
    {
        /// <summary>
        /// A store name and location pair, used to list the stores searched for each kind of
        /// certificate.
        /// </summary>
        private class StoreLocationItem
        {
            public StoreName StoreName;
            public StoreLocation StoreLocation;

            public StoreLocationItem(StoreName sn, StoreLocation sl)
            {
                StoreName = sn;
                StoreLocation = sl;
            }
        }
        private static CertificateCache s_instance = null;
        private static List<string> s_files = null;
        /// <summary>
        /// Separator used in cache file names. Common names containing "_" will split wrongly when
        /// the file name is parsed back.
        /// </summary>
        private static string s_splitString = "_";
        private static List< StoreLocationItem > UserCert = new List< StoreLocationItem >() 
        {
            new StoreLocationItem( StoreName.My, StoreLocation.CurrentUser),
        };
        /// <summary>
        /// CA lookups also search the personal store, so a locally created CA found there is used
        /// too.
        /// </summary>
        private static List<StoreLocationItem> CACert = new List<StoreLocationItem>()
        {
            new StoreLocationItem( StoreName.My, StoreLocation.CurrentUser),
            new StoreLocationItem( StoreName.CertificateAuthority, StoreLocation.CurrentUser),
            new StoreLocationItem( StoreName.CertificateAuthority, StoreLocation.LocalMachine),
        };

        private FileSystemWatcher m_watcher;

        /// <summary>
        /// Certificate cache instance
        /// </summary>
        public static CertificateCache Instance
        {
            get
            {
                // Lazy creation without a lock. Two threads on first use could each build an
                // instance, each with its own watcher.
                if (s_instance == null)
                    s_instance = new CertificateCache();

                return s_instance;
            }
        }

        /// <summary>
        /// Called when the certificate list has changed e.g. when certificates have been added to the repository
        /// </summary>  
        public event Action certificateListChanged;

        /// <summary>
        /// Test if the provided certificate is a certificate authority (only CA certificates are allowed to sign other certs)
        /// </summary>
        /// <param name="cert">certificate to test</param>
        /// <returns>true, if the certificate can sign other certificates</returns>
        public static bool IsCA(X509Certificate2 cert)
        {
            // A certificate with no extensions passes the key-usage test, but it still needs basic
            // constraints to be marked CA.
            bool isCAValue = cert.Extensions.Count == 0;
            bool isCA = false;
            foreach (var ext in cert.Extensions)
            {
                if (CryptoConstants.KeyUsageOid == ext.Oid.Value)
                {
                    var keyUsage = ext as X509KeyUsageExtension;
                    // Key usage must allow signing certificates, and basic constraints must say
                    // CA; both have to hold.
                    if (keyUsage.KeyUsages.HasFlag(X509KeyUsageFlags.KeyCertSign))
                    {
                        isCAValue = true;
                    }
                }
                if (CryptoConstants.BasicConstraintsOid == ext.Oid.Value)
                {
                    var basicConstraints = ext as X509BasicConstraintsExtension;
                    isCA = basicConstraints.CertificateAuthority;
                }
            }
            return isCA && isCAValue;
        }

        private Dictionary<string, List<X509Certificate2>> m_certs = new Dictionary<string, List<X509Certificate2>>();
        private Dictionary<string, List<X509Certificate2>> m_caCerts = new Dictionary<string, List<X509Certificate2>>();

        private static List<string> Files
        {
            get 
            {
                if ( s_files == null ) 
                    s_files = Directory.EnumerateFiles(Config.GetCertificatesPath()).ToList();

                return s_files;
            }
        }

        /// <summary>
        /// Static method pushing certificates into certstore
        /// </summary>
        /// <param name="cert"></param>
        public static void AddToCache(X509Certificate2 cert)
        {
            try
            {
                byte[] rawData = cert.Export(X509ContentType.Cert);
                string commonName = cert.GetNameInfo(X509NameType.DnsName, false);
                string issuerCommonName = cert.GetNameInfo(X509NameType.DnsName, true);
                // Slashes in the culture's short date format would make path separators, so they
                // are replaced with the name separator.
                string nb = cert.NotBefore.ToShortDateString().Replace("/", s_splitString).Replace("\\", s_splitString);
                string na = cert.NotAfter.ToShortDateString().Replace("/", s_splitString).Replace("\\", s_splitString);
                string serial = cert.SerialNumber;
                // The name starts with the common name and then the issuer, in the same order
                // FileNameToCommonName reads them back. Slashes and colons in the fields are
                // replaced too.
                string fileName = Config.GetCertificatesPath() + "\\" + string.Format("{0}_{1}_{2}_{3}_{4}.crt", commonName, issuerCommonName, nb, na, serial).Replace(":", "_").Replace("/", "_").Replace("\\", "_");
                // An existing file is never overwritten. Export or write failures are ignored.
                if (!File.Exists(fileName)) File.WriteAllBytes(fileName, rawData);
            }
            catch { }
        }
        /// <summary>
        /// Instance private constructor
        /// </summary>
        private CertificateCache()
        {
            m_watcher = new FileSystemWatcher(Config.GetCertificatesPath());
            m_watcher.Changed  += OnFileWatcherChanged;
            m_watcher.Deleted  += OnFileWatcherChanged;
            // LastWrite and file name changes are watched and only the Changed and Deleted events
            // are handled, so Created events never reach the handler.
            m_watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            m_watcher.Filter = "*.*";
            m_watcher.EnableRaisingEvents = true;       // turn on
        }

        /// <summary>
        /// Called when a file changes in the user certificates folder
        /// </summary>
        private void OnFileWatcherChanged(object sender, FileSystemEventArgs e )
        {
            string caName = string.Empty;
            var info = FileNameToCommonName( e.FullPath, out caName);

            lock (m_certs)
            {
                // The cached entry for that name is dropped, so the next GetCertByName loads it
                // again from disk. CA entries are not cleared.
                if ( m_certs.ContainsKey(info))
                    m_certs.Remove(info);
            }

            if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
            {
                if ( !Files.Contains(e.FullPath) )
                    Files.Add(e.FullPath);
            }
            if ( (e.ChangeType == WatcherChangeTypes.Deleted) && (Files.Contains(e.FullPath)))
                Files.Remove(e.FullPath);
        }

        /// <summary>
        /// Return all possible certificates with a given name (Certificate file name)
        /// 
        /// The Certificate file name is a mangling of the certificate parameters, so the files don't need to be iterated to find a match
        /// </summary>
        /// <param name="name">certificate name</param>
        /// <returns>list of certificates found</returns>
        public List<X509Certificate2> GetCertByName(string name)
        {
            List<X509Certificate2> res = new List<X509Certificate2>();

            lock (m_certs)
            {
                // On a hit this returns the cached list itself, not a copy.
                if (m_certs.TryGetValue(name, out res))
                    return res;
            }

            res = new List<X509Certificate2>();

            // On a miss this returns an empty list straight away and loads in the background.
            // Callers learn of the result through certificateListChanged.
            Task.Run(() => LoadCertificates(new List<string>() { name }));

            return res;
        }

        /// <summary>
        /// Get all CA certificates associated with a name
        /// </summary>
        /// <param name="name">Name field of certificate to find</param>
        /// <returns>list of certificates found for that name</returns>
        public List<X509Certificate2> GetCaCerts( string name )
        {
            return GetCaCerts( new List<string>() { name } );
        }

        /// <summary>
        /// Get all CA certificates associated with a set of names
        /// </summary>
        /// <param name="names">List of certificate names to find</param>
        /// <returns>A list of certificates found for the certificate names</returns>
        public List<X509Certificate2> GetCaCerts(IEnumerable<string> names)
        {
            // Names not yet cached are loaded in the background. The returned list holds only what
            // was already cached.
            lock( m_caCerts )
            {
                List<string> toLoad = new List<string>();

                var res = new List<X509Certificate2>();
                foreach( var name in names)
                {
                    List<X509Certificate2> list;

                    if (m_caCerts.TryGetValue(name, out list))
                    { 
                        res.AddRange(list);
                    }
                    else
                    {
                        toLoad.Add(name);
                    }
                }

                if ( toLoad.Count > 0 )
                    Task.Run( () => LoadCertificates( toLoad, true ) );

                return res;
            }
        }

        /// <summary>
        /// Get a certificate from disk (must be cached before this is called)
        /// </summary>
        /// <param name="fileName">file (fullpath) to load</param>
        /// <returns>certificate</returns>
        X509Certificate2 GetCert(string fileName)
        {
            X509Certificate2 cert = null;
            try
            {
                // Returns null when loading fails.
                cert = CngHelper.LoadCertificate(fileName, out _, null);
            }
            catch (Exception) { }

            return cert;
        }


        /// <summary>
        /// Convert the filename into a certificate name (CA certificates must be signed by _another_ certificate)
        /// </summary>
        /// <param name="fullFileName">fullpath of the certificate file</param>
        /// <param name="issuerCommonName">name of the issuer CA</param>
        /// <returns>common name of the certificate</returns>
        private string FileNameToCommonName(string fullFileName, out string issuerCommonName)
        {
            string name = string.Empty;
            issuerCommonName = string.Empty;
            var fileName = Path.GetFileNameWithoutExtension(fullFileName);
            var parts = fileName.Split(s_splitString.ToCharArray());

            if (parts.Length == 0)
                return name;

            // The first part is the subject common name and the second is the issuer, matching the
            // file name format used by AddToCache.
            name = parts[0];
            if (parts.Length > 1)
                issuerCommonName = parts[1];
            
            return name;
        }

        /// <summary>
        /// Look to see if the provided certificate is in the list.
        /// 
        /// This is to ensure the same certificate does not get loaded twice.
        /// </summary>
        /// <param name="list"> current list of certificates</param>
        /// <param name="cert">certificate to test</param>
        /// <returns>True, if the certificate is already in the list</returns>
        private bool Contains(List<X509Certificate2> list, X509Certificate2 cert)
        {
            var certHash = cert.GetCertHash();

            foreach (var item in list)
            {
                var itemHash = item.GetCertHash();
                // Certificates are compared by hash, so the same certificate from a file and from
                // a store is kept only once.
                if (certHash.Length == itemHash.Length && itemHash.SequenceEqual(certHash))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Load all certificates with a matching name.
        /// 
        /// This will load certificates from the certificate store as well - so any installed certs will be loaded as well.
        /// </summary>
        /// <param name="names">list of certificate names to find</param>
        /// <param name="isCA">load the CA certificates (or user certificates)</param>
        private void LoadCertificates(List<string> names, bool isCA = false)
        {
            names = names.Distinct().ToList();

            var dict = isCA ? m_caCerts : m_certs;

            lock (dict)
            {
                // The MicroCA certificate, when there is one, is always added, whether or not its
                // name was asked for.
                if( MicroCA.CertificateInfo != null && MicroCA.CertificateInfo.Certificate != null )
                {
                    var caName = MicroCA.CertificateInfo.Certificate.GetNameInfo(X509NameType.SimpleName, false);
                    if ( !dict.ContainsKey(caName) )
                    {
                        dict.Add(caName, new List<X509Certificate2>() );
                    }
                    if ( !Contains(dict[caName], MicroCA.CertificateInfo.Certificate) )
                    {
                        dict[caName].Add(MicroCA.CertificateInfo.Certificate);
                    }
                }

                foreach (var fileName in Files)
                {
                    var ca = string.Empty;

                    var cert = FileNameToCommonName(fileName, out ca);

                    if (names.Contains(cert))
                    {
                        if (!dict.ContainsKey(cert))
                        {
                            dict.Add(cert, new List<X509Certificate2>());
                        }
                        var newItem = GetCert(fileName);
                        // A file that fails to load gives null and is skipped.
                        if( newItem != null && !Contains(dict[cert], newItem) ) 
                            dict[cert].Add(newItem);
                    }
                }

                foreach( var loc in isCA ? CACert : UserCert )
                { 
                    X509Store store = new X509Store(loc.StoreName, loc.StoreLocation);
                    store.Open(OpenFlags.ReadOnly);

                    foreach (var name in names)
                    {
                        if (!dict.ContainsKey(name))
                        {
                            // Every requested name gets an entry, even an empty one, so the name
                            // is not looked up again in the background.
                            dict.Add(name, new List<X509Certificate2>());
                        }
                        // Subject-name search matches substrings, so certificates with longer
                        // names that contain this one are included too.
                        var storeCerts = store.Certificates.Find(X509FindType.FindBySubjectName, name, false);
                        foreach (var cert in storeCerts)
                        {
                            if (!Contains(dict[name], cert))
                            {
                                dict[name].Add(cert);
                            }
                        }
                    }
                    store.Close();
                }


            }

            // Raised after the lock is released, so handlers can call back into the cache. It runs
            // on the background task's thread.
            certificateListChanged?.Invoke();
        }
    }

}
