namespace Ixdalin.Trs.WebApp.Host.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.IO;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Ixdalin.Trs.WebApp.Host.Services;
    using Microsoft.Extensions.Logging;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.Utilities.Collections;
    using Org.BouncyCastle.X509;

    /// <summary>
    /// Provides functionality for verifying and parsing Authenticode catalog files (.cat).
    /// </summary>
    /// <remarks>
    ///     This class is responsible for extracting and validating cryptographic signatures from Authenticode catalogs,
    ///     as well as managing hashes for application files.
    /// </remarks>
    public class SecurityCatalogService : ISecurityCatalogService
    {
        // OID for the catalog list member v2
        private const string OidCatalogListMemberV2 = "1.3.6.1.4.1.311.12.1.3";

        // OID for the encapsulated content
        private const string OidCertTrustList = "1.3.6.1.4.1.311.10.1";

        // OID for Catalog list
        private const string OidCatalogList = "1.3.6.1.4.1.311.12.1.1";

        // OIDs for file hashes
        private const string OidSpcIndirectDataContext = "1.3.6.1.4.1.311.2.1.4";

        private const string OidCatalogNameValue = "1.3.6.1.4.1.311.12.2.1";
        private const string OidNistSha256 = "2.16.840.1.101.3.4.2.1";
        private const string OidNistSha384 = "2.16.840.1.101.3.4.2.2";
        private const string OidNistSha512 = "2.16.840.1.101.3.4.2.3";

        private const int FileReaderBufferSize = 8 * 1024;

        private readonly IFileSystem fileSystem;
        private readonly ISignatureVerifier verifier;
        private readonly ILogger logger;

        /// <summary>
        /// Maps hash OIDs to their corresponding byte encoding.
        /// </summary>
        private readonly Dictionary<string, short> hashMap = new Dictionary<string, short>()
        {
            { OidNistSha256, 4 },
            { OidNistSha384, 5 },
            { OidNistSha512, 6 },
        };

        /// <summary>
        /// Maps a web application identifier to its associated file hashes.
        /// </summary>
        /// <remarks>
        /// This dictionary stores the hashes for each web application, where the key is the identifier of the web application,
        /// represented as a string, and the value is another dictionary that stores file paths and their corresponding byte arrays
        /// representing hash values. This allows for efficient retrieval and comparison of file hashes for individual applications.
        /// </remarks>
        internal readonly Dictionary<string, Dictionary<string, byte[]>> HashesPerApp = new Dictionary<string, Dictionary<string, byte[]>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Verifier and file system are optional. The defaults check against the embedded root
        /// certificate and use the real disk.
        /// </summary>
        public SecurityCatalogService(ILoggerFactory loggerFactory, ISignatureVerifier verifier = null, IFileSystem fileSystem = null)
        {
            this.logger = loggerFactory.CreateLogger<SecurityCatalogService>();
            this.verifier = verifier ?? new DefaultVerifier(loggerFactory);
            this.fileSystem = fileSystem ?? new System.IO.Abstractions.FileSystem();
        }

        /// <summary>
        /// Verifies the integrity of a catalog file by checking its signature and file hashes.
        /// </summary>
        /// <param name="webApp">The name associated with the web application.</param>
        /// <param name="catalogFileContent">The file content of the catalog file in bytes.</param>
        /// <param name="targetFolder">The folder path used for verification of files against the catalog.</param>
        /// <returns>Returns true if the catalog then files verifications are successfully passed, otherwise false.</returns>
        public bool VerifyCatalog(string webApp, byte[] catalogFileContent, string targetFolder)
        {
            if (string.IsNullOrEmpty(webApp))
            {
                throw new ArgumentNullException(nameof(webApp), "The parameter webApp is required");
            }

            if (catalogFileContent == null || catalogFileContent.Length == 0)
            {
                throw new ArgumentNullException(nameof(catalogFileContent), "The parameter catalogFileContent is required");
            }

            if (string.IsNullOrEmpty(targetFolder))
            {
                throw new ArgumentNullException(nameof(targetFolder), "The parameter targetFolder is required");
            }

            if (!this.fileSystem.Directory.Exists(targetFolder))
            {
                throw new DirectoryNotFoundException($"{targetFolder} does not exist");
            }

            // The signature is checked before anything is parsed, so a catalog that fails it
            // returns false without changing HashesPerApp.
            if (!this.VerifyCatalogSignature(catalogFileContent))
            {
                return false;
            }

            // Normalize target folder to avoid double slashes or other variances in the path
            if (targetFolder.EndsWith("/", StringComparison.OrdinalIgnoreCase) || targetFolder.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                // Only one trailing separator is removed. This keeps the
                // Substring(targetFolder.Length + 1) above skipping exactly one separator.
                targetFolder = targetFolder.Substring(0, targetFolder.Length - 1);
            }

            Dictionary<string, byte[]> catalogHashes = this.ExtractFilesHashes(catalogFileContent);

            // don't count the .cat file
            ImmutableHashSet<string> targetFiles = this.fileSystem.Directory.GetFiles(targetFolder, "*", SearchOption.AllDirectories).Where(p => !p.EndsWith(".cat", StringComparison.OrdinalIgnoreCase)).Select(p => p.StartsWith(targetFolder, StringComparison.OrdinalIgnoreCase) ? p.Substring(targetFolder.Length + 1).Replace('/', '\\') : p).ToImmutableHashSet(StringComparer.OrdinalIgnoreCase);
            // Both sets compare paths ignoring case. Target paths are made relative by dropping
            // the folder and one separator, so "C:\app\bin\a.dll" under "C:\app" becomes
            // "bin\a.dll" (a "/" separator becomes "\"), which is the form of the catalog's FilePath values.
            ImmutableHashSet<string> catalogFiles = catalogHashes.Keys.ToImmutableHashSet(StringComparer.OrdinalIgnoreCase);

            lock (this.HashesPerApp)
            {
                // The catalog's hashes are stored for webApp before the folder contents are
                // compared, so they replace any earlier entry even when the checks below return
                // false.
                this.HashesPerApp[webApp] = catalogHashes;
            }

            // An extra or missing file fails the check before any file is hashed.
            if (!targetFiles.SetEquals(catalogFiles))
            {
                this.logger.LogWarning("VerifyCatalog failed, the set of files in the target folder does not match the set of files in the catalog");
                return false;
            }

            // Returns false at the first mismatch, so the files after it are not read.
            foreach (KeyValuePair<string, byte[]> hash in catalogHashes)
            {
                string filePath = Path.Combine(targetFolder, hash.Key);

                // The stored hash length selects the algorithm. Only SHA-256 entries are kept, so
                // this is always 32 here.
                byte[] computedHash = this.ComputeHashFromFile(filePath, hash.Value.Length);
                if (!computedHash.SequenceEqual(hash.Value))
                {
                    this.logger.LogWarning("VerifyCatalog failed, hash mismatch for file {FilePath} {ComputedHash} {CatalogHash}", filePath, Convert.ToBase64String(computedHash), Convert.ToBase64String(hash.Value));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the hash of a file against the computed hash stored in the hashes dictionary.
        /// </summary>
        /// <param name="webApp">The name associated with the web application.</param>
        /// <param name="path">The path of the file for which the hash is being validated.</param>
        /// <param name="filePath">The full file path used to compute the file hash.</param>
        /// <returns>Returns true if the computed hash matches the hash in the dictionary, otherwise false.</returns>
        public bool IsHashValid(string webApp, string path, string filePath)
        {
            if (string.IsNullOrEmpty(webApp))
            {
                throw new ArgumentNullException(nameof(webApp), "The parameter webApp is required");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path), "The parameter path is required");
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath), "The parameter filePath is required");
            }

            if (!this.fileSystem.File.Exists(filePath))
            {
                throw new FileNotFoundException($"{filePath} does not exist");
            }

            // Expecting sha256
            byte[] computedHash = this.ComputeHashFromFile(filePath, 32);

            // The file is hashed before the lookup, so it is read even when no entry exists. The
            // inner dictionary uses the default comparer, so path must match the catalog key
            // exactly, including case, while webApp is matched ignoring case.
            Dictionary<string, byte[]> hashes;
            bool found;
            lock (this.HashesPerApp)
            {
                found = this.HashesPerApp.TryGetValue(webApp, out hashes);
            }

            if (found)
            {
                if (hashes.TryGetValue(path, out byte[] hashValue))
                {
                    bool sequenceEqual = computedHash.SequenceEqual(hashValue);
                    if (!sequenceEqual)
                    {
                        this.logger.LogWarning("IsHashValid failed, hash mismatch for file {FilePath} {ComputedHash} {CatalogHash}", filePath, Convert.ToBase64String(computedHash), Convert.ToBase64String(hashValue));
                    }

                    return sequenceEqual;
                }
                else
                {
                    this.logger.LogWarning("IsHashValid failed, no hash found in catalog for path {Path}", path);
                    return false;
                }
            }
            else
            {
                this.logger.LogWarning("IsHashValid failed, no hashes found for web app {WebApp}", webApp);
                return false;
            }
        }

        /// <summary>
        /// Computes the hash of the contents of a file using the specified hash length.
        /// </summary>
        /// <param name="filePath">The path of the file for which the hash is to be computed.</param>
        /// <param name="hashLength">The length of the hash to be computed, which determines the hash algorithm.</param>
        /// <returns>The hash value as a byte array.</returns>
        protected virtual byte[] ComputeHashFromFile(string filePath, int hashLength)
        {
            using (FileSystemStream fileStream = this.fileSystem.File.OpenRead(filePath))
            {
                return this.ComputeHash(fileStream, hashLength);
            }
        }

        /// <summary>
        /// Computes the hash of the contents of a file using the specified hash length.
        /// </summary>
        /// <param name="fileStream">The stream of the file to compute the hash for.</param>
        /// <param name="hashLength">The length of the hash to be computed, which determines the hash algorithm.</param>
        /// <returns>The hash value as a byte array.</returns>
        /// <exception cref="IOException">If there is an error reading the file.</exception>
        /// <exception cref="InvalidDataException">If the hash length is not supported.</exception>
        protected byte[] ComputeHash(Stream fileStream, int hashLength)
        {
            if (fileStream == null)
            {
                throw new ArgumentNullException(nameof(fileStream), "The parameter fileStream is required");
            }

            IDigest digest;

            string algorithm;
            // The lengths are the output sizes of SHA-256, SHA-384 and SHA-512. Any other length
            // throws before the stream is read.
            switch (hashLength)
            {
                case 32:
                    algorithm = "SHA-256";
                    break;
                case 48:
                    algorithm = "SHA-384";
                    break;
                case 64:
                    algorithm = "SHA-512";
                    break;
                default:
                    throw new InvalidDataException($"Unsupported hash length: {hashLength}");
            }

            digest = DigestUtilities.GetDigest(algorithm);

            byte[] buffer = new byte[FileReaderBufferSize];
            int bytesRead;

            // The stream is read in 8 KiB chunks, so memory use does not grow with file size. An
            // empty stream gives the hash of no input.
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                digest.BlockUpdate(buffer, 0, bytesRead);
            }

            byte[] hashBytes = new byte[digest.GetDigestSize()];
            digest.DoFinal(hashBytes, 0);

            return hashBytes;
        }

        /// <summary>
        /// Verifies the given catalog file and checks the files located in the target folder.
        /// </summary>
        /// <param name="webApp">The name associated with the web application.</param>
        /// <param name="catalogFilePath">The file path of the catalog file. Must point to an existing file.</param>
        /// <param name="targetFolder">The folder path used to verify files against the catalog.</param>
        /// <returns>True if the catalog verification is successful, false otherwise.</returns>
        public bool VerifyCatalog(string webApp, string catalogFilePath, string targetFolder)
        {
            if (string.IsNullOrEmpty(catalogFilePath))
            {
                throw new ArgumentNullException(nameof(catalogFilePath), "The parameter catalogFilePath is required");
            }

            if (!this.fileSystem.File.Exists(catalogFilePath))
            {
                throw new FileNotFoundException("The parameter catalogFilePath must point to existing catalog file");
            }

            byte[] catalogFileContent = this.fileSystem.File.ReadAllBytes(catalogFilePath);
            return this.VerifyCatalog(webApp, catalogFileContent, targetFolder);
        }

        /// <summary>
        /// Verifies the signature of the file content in the CMS signed data.
        /// </summary>
        /// <param name="catalogFileContent">The contents of the catalog file to check.</param>
        /// <returns>True if the signature is valid, false otherwise.</returns>
        internal bool VerifyCatalogSignature(byte[] catalogFileContent)
        {
            if (catalogFileContent == null || catalogFileContent.Length == 0)
            {
                throw new ArgumentNullException(nameof(catalogFileContent), "The parameter catalogFileContent is required");
            }

            CmsSignedData signedData = new CmsSignedData(catalogFileContent);

            SignerInformationStore signers = signedData.GetSignerInfos();
            // Only the first signer is checked. With no signers, Current stays null and the method
            // returns false below.
            IEnumerator<SignerInformation> enumerator = signers.GetSigners().GetEnumerator();
            enumerator.MoveNext();
            SignerInformation signer = enumerator.Current;

            if (signer == null)
            {
                this.logger.LogWarning("The catalog file must contain a valid signature - {SignerCount}", signers.Count);
                return false;
            }

            IStore<X509Certificate> certificates = signedData.GetCertificates();

            // The certificate is looked up by signer ID among the certificates embedded in the
            // catalog itself. Trust in it is decided by the verifier.
            IEnumerable<X509Certificate> altCerts = certificates.EnumerateMatches(signer.SignerID);
            X509Certificate cert = altCerts.FirstOrDefault();

            if (cert == null)
            {
                this.logger.LogWarning("The catalog file must contain a valid certificate for the signature");
                return false;
            }

            // Exceptions other than the certificate and CMS ones caught in the verifier propagate
            // to the caller instead of yielding false.
            var valid = this.verifier.Verify(signer, cert);

            if (!valid)
            {
                this.logger.LogWarning("The catalog file signature is not valid");
            }

            return valid;
        }

        /// <summary>
        /// Verifies the signature of a catalog file.
        /// </summary>
        /// <param name="catalogFilePath">The file path of the catalog file for which to verify the signature. Must point to an existing file.</param>
        /// <returns>True if the catalog file's signature is valid, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the catalogFilePath is null or empty.</exception>
        /// <exception cref="FileNotFoundException">Thrown when the catalogFilePath file does not exist.</exception>
        internal bool VerifyCatalogSignature(string catalogFilePath)
        {
            if (string.IsNullOrEmpty(catalogFilePath))
            {
                throw new ArgumentNullException(nameof(catalogFilePath), "The parameter catalogFilePath is required");
            }

            // This overload reads through System.IO.File rather than the injected file system, so
            // a substituted IFileSystem does not apply here.
            if (!File.Exists(catalogFilePath))
            {
                throw new FileNotFoundException("The parameter catalogFilePath must point to existing catalog file");
            }

            byte[] catalogFileContent = File.ReadAllBytes(catalogFilePath);
            return this.VerifyCatalogSignature(catalogFileContent);
        }

        /// <summary>
        /// Extracts the hashes of the files from the provided catalog file content.
        /// </summary>
        /// <param name="catalogFileContent">The file content of the catalog file.</param>
        /// <returns>A dictionary where the keys are the file names and the values are the corresponding file hashes.</returns>
        internal Dictionary<string, byte[]> ExtractFilesHashes(byte[] catalogFileContent)
        {
            if (catalogFileContent == null || catalogFileContent.Length == 0)
            {
                throw new ArgumentNullException(nameof(catalogFileContent), "The parameter catalogFileContent is required");
            }

            var hashes = new Dictionary<string, byte[]>();

            CmsSignedData signedData = new CmsSignedData(catalogFileContent);

            // The encapsulated content must be a certificate trust list. Other content types throw
            // rather than returning an empty result.
            if (signedData.SignedData.EncapContentInfo.ContentType.GetID() != OidCertTrustList)
            {
                throw new InvalidDataException("Encapsulated content type should be identified as 1.3.6.1.4.1.311.10.1");
            }

            using (Asn1InputStream asn1In = new Asn1InputStream(signedData.SignedData.EncapContentInfo.Content.GetDerEncoded()))
            {
                if (asn1In.ReadObject() is Asn1Sequence sequence)
                {
                    List<CatalogEntry> catalogEntries = this.ParseRootSequence(sequence);
                    foreach (var entry in catalogEntries)
                    {
                        // Only entries with code 4 (SHA-256 in hashMap) are kept, and entries
                        // using other algorithms are dropped. Add throws if the catalog lists the
                        // same file path twice.
                        if (entry.HashAlgorithm == 4)
                        {
                            // sha256
                            hashes.Add(entry.FilePath, entry.HashValue);
                        }
                    }
                }
                else
                {
                    throw new InvalidDataException("Expected octet string");
                }
            }

            return hashes;
        }

        /// <summary>
        /// Root layout by index: 0 identifier sequence, 1 list identifier octet string, 2 UTC list
        /// time, 3 member sequence, 4 hashes sequence. Items 1 and 2 are only type-checked, and
        /// their values are not used.
        /// </summary>
        private List<CatalogEntry> ParseRootSequence(Asn1Sequence sequence)
        {
            this.ValidateRootSequence(sequence);

            Asn1Sequence identifierSequence = this.ExtractIdentifierSequence(sequence);
            this.ValidateIdentifierSequence(identifierSequence);

            this.ExtractListIdentifier(sequence);
            this.ExtractListTime(sequence);

            Asn1Sequence catalogListMember = this.ExtractCatalogListMember(sequence);
            this.ValidateCatalogListMember(catalogListMember);

            Asn1Sequence hashesSequence = this.ExtractHashesSequence(sequence);

            return this.ParseCatalogSequence(hashesSequence);
        }

        private void ValidateRootSequence(Asn1Sequence sequence)
        {
            if (sequence == null || sequence.Count == 0)
            {
                throw new ArgumentNullException(nameof(sequence), "The sequence parameter must be not null or empty");
            }

            // Any count other than five throws, so catalogs with optional extra root fields are
            // rejected.
            if (sequence.Count != 5)
            {
                throw new InvalidDataException("Expected exactly 5 items in root sequence");
            }
        }

        private Asn1Sequence ExtractIdentifierSequence(Asn1Sequence sequence)
        {
            return sequence[0] as Asn1Sequence ?? throw new InvalidDataException("Expected identifier sequence not found");
        }

        private void ValidateIdentifierSequence(Asn1Sequence identifierSequence)
        {
            DerObjectIdentifier id = identifierSequence[0] as DerObjectIdentifier;
            if (id == null || id.Id != OidCatalogList)
            {
                throw new InvalidDataException($"Expected catalog list member v2 identifier but found {id?.Id ?? "null"}");
            }
        }

        private void ExtractListIdentifier(Asn1Sequence sequence)
        {
            if (!(sequence[1] is DerOctetString))
            {
                throw new InvalidDataException("Expected list identifier not found");
            }
        }

        private void ExtractListTime(Asn1Sequence sequence)
        {
            if (!(sequence[2] is Asn1UtcTime))
            {
                throw new InvalidDataException("Expected list time not found");
            }
        }

        private Asn1Sequence ExtractCatalogListMember(Asn1Sequence sequence)
        {
            return sequence[3] as Asn1Sequence ?? throw new InvalidDataException("Expected catalog list member sequence not found");
        }

        private void ValidateCatalogListMember(Asn1Sequence catalogListMember)
        {
            if (!(catalogListMember[0] is DerObjectIdentifier derOid) || derOid.GetID() != OidCatalogListMemberV2)
            {
                throw new InvalidDataException("Expected catalog list member OID not found or invalid");
            }
        }

        private Asn1Sequence ExtractHashesSequence(Asn1Sequence sequence)
        {
            return sequence[4] as Asn1Sequence ?? throw new InvalidDataException("Expected hashes sequence not found");
        }

        private List<CatalogEntry> ParseCatalogSequence(Asn1Sequence sequence)
        {
            var result = new List<CatalogEntry>();
            foreach (var item in sequence)
            {
                // Every member of the hashes sequence must be a two-item sequence, or the whole
                // catalog is rejected. Members of that shape that lack an octet string and
                // attribute set are skipped instead.
                if (item is Asn1Sequence innerSequence && innerSequence.Count == 2)
                {
                    CatalogEntry catalogItem = this.ParseCatalogEntry(innerSequence);
                    if (catalogItem != null)
                    {
                        result.Add(catalogItem);
                    }
                }
                else
                {
                    throw new InvalidDataException("Invalid catalog structure in sequence");
                }
            }

            return result;
        }

        private CatalogEntry ParseCatalogEntry(Asn1Sequence innerSequence)
        {
            if (innerSequence[0] is Asn1OctetString && innerSequence[1] is Asn1Set set)
            {
                return this.GetCatalogItem(set);
            }

            return null;
        }

        private CatalogEntry GetCatalogItem(Asn1Set set)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set), "The set parameter must not be null.");
            }

            string filePath = null;
            byte[] hash = null;
            short hashAlgorithm = 0;
            foreach (var item in set)
            {
                if (item is Asn1Sequence sequence && sequence.Count >= 2 && sequence[0] is DerObjectIdentifier derOid)
                {
                    if (sequence[1] is Asn1Set innerSet)
                    {
                        switch (derOid.GetID())
                        {
                            case OidSpcIndirectDataContext:
                                hash = this.ExtractHash(innerSet, out hashAlgorithm);
                                break;

                            case OidCatalogNameValue:
                                filePath = this.ExtractFileName(innerSet);
                                break;
                        }
                    }
                }
            }

            // An entry is returned only when both a path and a hash were found and the hash OID is
            // in hashMap. Otherwise it is silently dropped.
            if (filePath != null && hash != null && hashAlgorithm != 0)
            {
                return new CatalogEntry(filePath, hashAlgorithm, hash);
            }

            return null;
        }

        private byte[] ExtractHash(Asn1Set innerSet, out short hashAlgorithm)
        {
            hashAlgorithm = 0;
            foreach (var innerItem in innerSet)
            {
                if (innerItem is Asn1Sequence innerItemSequence)
                {
                    foreach (var next in innerItemSequence)
                    {
                        if (next is Asn1Sequence nextItemSequence && nextItemSequence.Count >= 2)
                        {
                            // The first nested sequence that holds an algorithm identifier and an
                            // octet string wins. Later ones in the same attribute are ignored.
                            if (nextItemSequence[0] is Asn1Sequence algorithmOidSequence)
                            {
                                if (nextItemSequence[1] is Asn1OctetString octetString && algorithmOidSequence.Count > 1 && algorithmOidSequence[0] is DerObjectIdentifier derOid)
                                {
                                    // On an unknown OID, TryGetValue leaves hashAlgorithm at 0, so
                                    // the hash is still returned but the entry is discarded by the
                                    // caller.
                                    this.hashMap.TryGetValue(derOid.GetID(), out hashAlgorithm);

                                    return octetString.GetOctets();
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        private string ExtractFileName(Asn1Set innerSet)
        {
            foreach (var item in innerSet)
            {
                if (item is Asn1Sequence sequence && sequence.Count >= 3 && sequence[0] is DerBmpString derString)
                {
                    if (sequence[2] is DerOctetString derOctetString)
                    {
                        var name = derString.GetString();
                        // The attribute name is matched ignoring case.
                        if (name != null && string.Equals(name, "FilePath", StringComparison.OrdinalIgnoreCase))
                        {
                            // The value is decoded as UTF-16LE, and trailing NUL characters are
                            // trimmed so the path compares equal to file system paths.
                            return Encoding.Unicode.GetString(derOctetString.GetOctets()).TrimEnd('\0');
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Represents an entry in the catalog.
        /// </summary>
        private class CatalogEntry
        {
            public string FilePath { get; set; }

            public short HashAlgorithm { get; set; }

            public byte[] HashValue { get; set; }

            public CatalogEntry(string filePath, short hashAlgorithm, byte[] hashValue)
            {
                this.FilePath = filePath;
                this.HashAlgorithm = hashAlgorithm;
                this.HashValue = hashValue;
            }
        }

        /// <summary>
        /// Verifies the authenticity of a digital signature based on the provided signer information and certificate.
        /// </summary>
        /// <remarks>
        /// The verification is done by checking if the signature was created using a trusted certificate and if the signature
        /// belongs to the specified certificate.
        /// </remarks>
        private class DefaultVerifier : ISignatureVerifier
        {
            private readonly ILogger<DefaultVerifier> logger;

            public DefaultVerifier(ILoggerFactory loggerFactory)
            {
                this.logger = loggerFactory.CreateLogger<DefaultVerifier>();
                logger.LogInformation("Using DefaultVerifier for signature verification.");
            }

            /// <summary>
            /// Verifies the signature of the given signer information using the provided certificate.
            /// </summary>
            /// <param name="signer">The signer information containing the signature to be verified.</param>
            /// <param name="cert">The certificate associated with the signer.</param>
            /// <returns>True if the signature is valid and issued by the given certificate, false otherwise.</returns>
            public bool Verify(SignerInformation signer, X509Certificate cert)
            {
                // The trusted root is loaded from an embedded resource on every call. If it cannot
                // be loaded, this throws instead of returning false.
                X509Certificate expectedCertificate = this.GetCertificate() ?? throw new InvalidParameterException("The parameter trustedCert must be valid trusted certificate");
                try
                {
                    // The certificate of the catalog file should be signed with the trusted private key
                    cert.Verify(expectedCertificate.GetPublicKey());
                }
                catch (Exception)
                {
                    this.logger.LogWarning("The catalog file certificate is not signed by the trusted certificate");
                    return false;
                }

                try
                {
                    // The signature is checked against the catalog's own certificate. The line
                    // above only ensures that this certificate was directly signed by the root
                    // key.
                    bool result = signer.Verify(cert);
                    return result;
                }
                catch (Org.BouncyCastle.Security.Certificates.CertificateException ex)
                {
                    this.logger.LogError(ex, "Verify failed using certificate: {Certificate}", cert.ToString());
                    return false;
                }
                catch (Org.BouncyCastle.Cms.CmsException ex)
                {
                    this.logger.LogError(ex, "Verify failed using certificate: {Certificate}", cert.ToString());
                    return false;
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Verify failed using certificate: {Certificate}", cert.ToString());
                    throw;
                }
            }

            public X509Certificate GetCertificate()
            {
                return Ixdalin.Trs.WebApp.Host.Helpers.CertificateHelper.GetCertificateFromResource("BSE_Code_Signing_Root_CA.pem");
            }
        }
    }
}
