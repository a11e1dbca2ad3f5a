/*
 * Wraps Windows CNG (NCrypt) and certificate APIs for the config manager. It loads certificate
 * files behind a password prompt with a per-path password cache, lists key storage providers with
 * their algorithms and persisted keys, and turns a certificate's public key into a blob that can
 * be imported as a CNG key. Provider and key handles sit in small disposable wrappers, and
 * GetPublicKeyCNG picks the RSA or elliptic-curve blob builder, the latter matching the curve in
 * eccCurves to choose a header. KeyInfo keeps a lazily filled, per-provider table of supported
 * signature key sizes, found by creating a temporary key for each algorithm and reading its length
 * range; Lookup searches that table by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;
using System.Security;
using System.Security.Permissions;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using Britetec;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public static class CngHelper
    {
        /// <summary>
        /// Translates dialog text under the "MicroCA" context; LoadCertificate uses it for its
        /// prompt strings.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("MicroCA", text);
        }

        /// <summary>
        /// Encodes the reader name as UTF-16 and grows the array by two zero bytes, giving a wide
        /// null terminator; "AB" becomes 4 bytes plus 2, so 6 bytes. Null or empty input returns
        /// null, and callers then skip setting the SmartCardReader property.
        /// </summary>
        public static byte[] GetReaderAsByteArray(string reader)
        {
            if (string.IsNullOrEmpty(reader)) return null;
            byte[] buffer = System.Text.Encoding.Unicode.GetBytes(reader);
            Array.Resize(ref buffer, buffer.Length + 2);
            return buffer;
        }

        /// <summary>
        /// Loads certifcate from path. Caches password for subsequent same paths.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="cancelled"></param>
        /// <param name="customPasswordMessage"></param>
        /// <returns></returns>
        public static X509Certificate2 LoadCertificate(string path, out bool cancelled, string customPasswordMessage = null)
        {
            cancelled = false;
            // A missing file returns null with cancelled still false, so callers can tell a bad
            // path from a user cancel.
            if (!File.Exists(path)) return null;
            string extension = Path.GetExtension(path);

            SecureString pass = new SecureString();
            // The cache is keyed by the exact path string; with no entry the load starts from an
            // empty SecureString.
            if(!m_passwordCache.TryGetValue(path, out pass))
                pass = new SecureString();

            bool passRequired = false;
            // The extension test is case-sensitive, so a ".PFX" file does not prompt at first; its
            // first load attempt fails and sets passRequired, and the next round prompts.
            if (extension == ".pfx" || extension == ".p12")
            {
                passRequired = true;
            }

            X509Certificate2 cert = null;
            Britetec.VidosLite.ConfigManager.Dialogs.PasswordInputDialog f = null;
            // True only for the first prompt, so the "Invalid password." prefix appears from the
            // second prompt on.
            bool quickShow = true;
            // Repeats until a certificate loads; the only other way out is the user cancelling the
            // dialog, which returns null with cancelled set.
            do
            {
                if (passRequired)
                {
                    try
                    {
                        string message = tr("Please enter PIN/Password to authorize accessing the Certificate Authority:");
                        if (customPasswordMessage != null)
                            message = customPasswordMessage;

                        if (!quickShow)
                            message = tr("Invalid password.") + "\r\n" + message;

                        // Cleared before the dialog opens, so any later round shows the
                        // invalid-password prefix.
                        quickShow = false;
                        f = new Dialogs.PasswordInputDialog(string.Empty, string.Empty, tr("Password"), false, false, null, true, false, message, WinUtil.REM(50d), null);
                        f.TopLevel = true;
                        f.TopMost = true;

                        if (f.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        {
                            cancelled = true;
                            return null;
                        }

                        pass = Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.SecureString(f.Password, true);
                        // A checked box stores this password for the path, replacing an older
                        // entry; an unchecked box removes any cached password, so that path
                        // prompts again next time.
                        if(f.CheckBox.Checked)
                        {
                            if (m_passwordCache.ContainsKey(path))
                                m_passwordCache[path] = pass;
                            else m_passwordCache.Add(path, pass);
                        }
                        else
                        {
                            if (m_passwordCache.ContainsKey(path))
                                m_passwordCache.Remove(path);
                        }

                        f.Dispose();

                    }
                    catch (Exception ex)
                    {
                    }
                }

                try
                {
                    // Exportable lets the private key be exported from the loaded certificate
                    // later. A failure here sets passRequired, so the next round prompts even for
                    // files that were first tried without a password.
                    cert = new X509Certificate2(path, pass, X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    passRequired = true;
                }
                finally
                {
                    // Runs whether or not loading threw, so a failed first attempt made without a
                    // prompt still marks the next prompt as a retry.
                    quickShow = false;
                }
            } while (cert == null);

            return cert;
        }

        public static X509KeyStorageFlags[] KeySets = new X509KeyStorageFlags[]
 {
            X509KeyStorageFlags.MachineKeySet,
            X509KeyStorageFlags.DefaultKeySet,
            X509KeyStorageFlags.PersistKeySet,
            X509KeyStorageFlags.UserKeySet
 };

        /// <summary>
        /// Each read enumerates the providers again. The returned buffer is an array of entries two
        /// pointers wide, with the name pointer first, so entry i is read at 2 × pointer size × i;
        /// on a 64-bit process entry 3 sits at offset 48. Names are copied into managed strings
        /// before the buffer is freed.
        /// </summary>
        public static IEnumerable<string> StorageProviders
        {
            get
            {
                List<string> ret = new List<string>();

                Int32 length;
                IntPtr provList;
                Crypto.NCryptEnumStorageProviders(out length, out provList, 0);

                for (int i = 0; i < length; i++)
                {
                    IntPtr strPtr = Marshal.ReadIntPtr(provList, Marshal.SizeOf(typeof(IntPtr)) * 2 * i);
                    ret.Add(Marshal.PtrToStringUni(strPtr));
                }
                Crypto.NCryptFreeBuffer(provList);

                return ret;
            }
        }

        /// <summary>
        /// Lists the algorithm names a provider offers for one operation class, signature by
        /// default. Each entry is read with a stride of two pointer sizes plus 8 bytes, name
        /// pointer first; on 64-bit that is 24 bytes, so entry 2 starts at 48.
        /// </summary>
        public static IEnumerable<string> GetSupportedAlgorithm(SafeNCryptProviderHandle handle,
                                                                int operation = Crypto.NCRYPT_ALGORITHM_OPERATION.NCRYPT_SIGNATURE_OPERATION)
        {
            List<string> result = new List<string>();

            int pdwAlgCount;
            IntPtr ppAlgList;
            Crypto.NCryptEnumAlgorithms(handle, operation, out pdwAlgCount, out ppAlgList, 0);
            int size = Marshal.SizeOf(typeof(IntPtr)) * 2 + 8;
            for (int i = 0; i < pdwAlgCount; i++)
            {
                IntPtr algPtr = Marshal.ReadIntPtr(ppAlgList + (size * i));
                // An entry whose name cannot be read is dropped, and the rest of the list is still
                // returned.
                try
                {
                    result.Add(Marshal.PtrToStringUni(algPtr));
                }
                catch (Exception)
                {
                }

            }

            Crypto.NCryptFreeBuffer(ppAlgList);

            return result;
        }

        /// <summary>
        /// Lists the names of keys persisted in a provider. Each NCryptEnumKeys call returns one
        /// key structure whose first field points to the key's name; the loop runs while the call
        /// returns 0. ppEnumState carries the position between calls and is freed once at the end.
        /// </summary>
        public static IEnumerable<string> GetKeys(SafeNCryptProviderHandle prov,
                                                  string context = null)
        {
            List<string> result = new List<string>();
            IntPtr ppKeyName;
            IntPtr ppEnumState = IntPtr.Zero;
            while (Crypto.NCryptEnumKeys(prov,
                                      context, // context, can be null
                                      out ppKeyName,
                                      ref ppEnumState,
                                      0) == 0)
            {
                string algName = Marshal.PtrToStringUni(Marshal.ReadIntPtr(ppKeyName));
                result.Add(algName);
                // Each returned key structure is freed straight after its name is copied.
                Crypto.NCryptFreeBuffer(ppKeyName);
            }

            if (ppEnumState != IntPtr.Zero)
                Crypto.NCryptFreeBuffer(ppEnumState);

            return result;
        }

        /// <summary>
        /// Shared by every LoadCertificate call for the life of the process; paths compare as plain
        /// strings, so two spellings of one file are separate entries.
        /// </summary>
        static Dictionary<string, SecureString> m_passwordCache = new Dictionary<string, SecureString>();

        /// <summary>
        /// CNG provider helper object
        /// </summary>
        public class CngProv : IDisposable
        {
            /// <summary>
            /// Left null when opening the provider fails, so users of this wrapper must check it
            /// before use.
            /// </summary>
            public SafeNCryptProviderHandle safeHandle;

            /// <summary>
            /// Opens the named key storage provider. When reader bytes are given, as produced by
            /// GetReaderAsByteArray, they are set as the SmartCardReader property; if setting it
            /// throws, the provider stays open without a reader.
            /// </summary>
            public CngProv(string name, byte[] reader = null)
            {
                uint err = Crypto.NCryptOpenStorageProvider(out safeHandle, name, 0);
                if (err != 0)
                {
                    safeHandle = null;
                }
                else
                {
                    if (reader != null)
                    {
                        if (safeHandle != null)
                        {
                            try
                            {
                                Crypto.NCryptSetProperty(safeHandle, "SmartCardReader", reader, reader.Length, CngPropertyOptions.None);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            public void Dispose()
            {
                // Does nothing when opening failed and left the handle null.
                if (safeHandle != null && !safeHandle.IsInvalid)
                {
                    safeHandle.SetHandleAsInvalid();
                }
            }
        }

        /// <summary>
        /// CNG key helper object
        /// </summary>
        public class CngKey : IDisposable
        {
            /// <summary>
            /// Callers check handle.IsInvalid to learn whether key creation worked, as
            /// GetSupportedKeys does.
            /// </summary>
            public SafeNCryptKeyHandle handle;
            public CngKey(SafeNCryptProviderHandle providerHandle, string name, string algorithm)
            {
                // A null name, as KeyInfo passes, makes a key that is not persisted. The key is
                // left unfinalized, which still allows its properties, such as Lengths, to be
                // read.
                Crypto.NCryptCreatePersistedKey(providerHandle, out handle, algorithm, name, 0, 0);
            }

            /// <summary>
            /// Disposing deletes the key from its provider, so wrapping a key that must persist in
            /// this class would remove it.
            /// </summary>
            public void Dispose()
            {
                if (!handle.IsInvalid)
                {
                    Crypto.NCryptDeleteKey(handle, 0);
                    handle.SetHandleAsInvalid();
                }
            }
        }

        /// <summary>
        /// Builds an RSA public key blob by decoding the certificate's encoded public key with
        /// CryptDecodeObject into a 4000-byte unmanaged buffer. Both unmanaged buffers are freed on
        /// the success and failure paths. The format is set to GenericPublicBlob before any check,
        /// and the method returns null when decoding fails.
        /// </summary>
        private static byte[] GetRSAPublicKeyBlob(this X509Certificate2 certificate, out CngKeyBlobFormat format)
        {
            format = CngKeyBlobFormat.GenericPublicBlob;
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            PublicKey publicKey = certificate.PublicKey;
            AsnEncodedData asnEncodedData = publicKey.EncodedKeyValue;
            uint sizeOfFlags = 0x48;
            IntPtr pStructInfo = new IntPtr(sizeOfFlags);
            IntPtr decodedKeyValue = Marshal.AllocHGlobal(4000);
            IntPtr encodedKeyValue = Marshal.AllocHGlobal(asnEncodedData.RawData.Length);

            // The encoded key bytes are copied into unmanaged memory because the decode call reads
            // from a pointer.
            Marshal.Copy(asnEncodedData.RawData, 0, encodedKeyValue, asnEncodedData.RawData.Length);

            // Goes in as the buffer capacity and comes back as the number of bytes written, which
            // sizes keyBlob.
            uint decodedKeyVauleLength = 4000;


            // call CryptDecodeObject
            bool success = Crypto.CryptDecodeObject(
              1,
              pStructInfo,
              encodedKeyValue,
              asnEncodedData.RawData.Length,
              0,
              decodedKeyValue,
              ref decodedKeyVauleLength);

            if (!success)
            {
                Marshal.FreeHGlobal(decodedKeyValue);
                Marshal.FreeHGlobal(encodedKeyValue);
                return null;
            }

            byte[] keyBlob = new byte[decodedKeyVauleLength];
            Marshal.Copy(decodedKeyValue, keyBlob, 0, keyBlob.Length);

            // cleanup
            Marshal.FreeHGlobal(decodedKeyValue);
            Marshal.FreeHGlobal(encodedKeyValue);


            return keyBlob;
        }

        /// <summary>
        /// Pairs a curve name with its key size in bits and its OID string.
        /// </summary>
        public class EllipticCurve
        {
            public string Name = string.Empty;
            public uint KeySize;
            public string OID = string.Empty;

            public EllipticCurve(
                String name,
                uint size,
                string oid)
            {
                this.Name = name;
                this.KeySize = size;
                this.OID = oid;
            }
        }
        /// <summary>
        /// Searched in list order by OID, and the first match wins. Several names share an OID, so
        /// "1.2.840.10045.3.1.7" resolves to x962P256v1 with 256 bits, and "1.3.132.0.33" resolves
        /// to wtls12 with 224. Only the OID and KeySize of the match are used.
        /// </summary>
        public static List<EllipticCurve> eccCurves = new List<EllipticCurve>
        {
            new EllipticCurve("x962P256v1", 256, "1.2.840.10045.3.1.7"),
            new EllipticCurve("x962P239v3", 239, "1.2.840.10045.3.1.6"),
            new EllipticCurve("x962P239v2", 239, "1.2.840.10045.3.1.5"),
            new EllipticCurve("x962P239v1", 239, "1.2.840.10045.3.1.4"),
            new EllipticCurve("x962P192v3", 192, "1.2.840.10045.3.1.3"),
            new EllipticCurve("x962P192v2", 192, "1.2.840.10045.3.1.2"),
            new EllipticCurve("x962P192v1", 192, "1.2.840.10045.3.1.1"),
            new EllipticCurve("wtls9", 160, "2.23.43.1.4.9"),
            new EllipticCurve("wtls7", 160, "1.3.132.0.30"),
            new EllipticCurve("wtls12", 224, "1.3.132.0.33"),
            new EllipticCurve("secP521r1", 521, "1.3.132.0.35"),
            new EllipticCurve("secP384r1", 384, "1.3.132.0.34"),
            new EllipticCurve("secP256r1", 256, "1.2.840.10045.3.1.7"),
            new EllipticCurve("secP256k1", 256, "1.3.132.0.10"),
            new EllipticCurve("secP224r1", 224, "1.3.132.0.33"),
            new EllipticCurve("secP224k1", 224, "1.3.132.0.32"),
            new EllipticCurve("secP192r1", 192, "1.2.840.10045.3.1.1"),
            new EllipticCurve("secP192k1", 192, "1.3.132.0.31"),
            new EllipticCurve("secP160r1", 160, "1.3.132.0.8"),
            new EllipticCurve("secP160k1", 160, "1.3.132.0.9"),
            new EllipticCurve("nistP521", 521, "1.3.132.0.35"),
            new EllipticCurve("nistP256", 256, "1.2.840.10045.3.1.7"),
            new EllipticCurve("nistP224", 224, "1.3.132.0.33"),
            new EllipticCurve("nistP192", 192, "1.2.840.10045.3.1.1"),
            new EllipticCurve("ec192wapi", 192, "1.2.156.11235.1.1.2.1"),
            new EllipticCurve("brainpoolP512t1", 512, "1.3.36.3.3.2.8.1.1.14"),
            new EllipticCurve("brainpoolP512r1", 512, "1.3.36.3.3.2.8.1.1.13"),
            new EllipticCurve("brainpoolP384t1", 384, "1.3.36.3.3.2.8.1.1.12"),
            new EllipticCurve("brainpoolP384r1", 384, "1.3.36.3.3.2.8.1.1.11"),
            new EllipticCurve("brainpoolP320t1", 320, "1.3.36.3.3.2.8.1.1.10"),
            new EllipticCurve("brainpoolP256t1", 256, "1.3.36.3.3.2.8.1.1.8"),
            new EllipticCurve("brainpoolP256r1", 256, "1.3.36.3.3.2.8.1.1.7"),
            new EllipticCurve("brainpoolP224t1", 224, "1.3.36.3.3.2.8.1.1.6"),
            new EllipticCurve("brainpoolP224r1", 224, "1.3.36.3.3.2.8.1.1.5"),
            new EllipticCurve("brainpoolP192t1", 192, "1.3.36.3.3.2.8.1.1.4"),
            new EllipticCurve("brainpoolP192r1", 192, "1.3.36.3.3.2.8.1.1.3"),
            new EllipticCurve("brainpoolP160t1", 160, "1.3.36.3.3.2.8.1.1.2"),
            new EllipticCurve("brainpoolP160r1", 160, "1.3.36.3.3.2.8.1.1.1"),
        };

        /// <summary>
        /// Covers only the P-256, P-384 and P-521 sizes for ECDSA and ECDH; other curves use the
        /// generic magic.
        /// </summary>
        static Dictionary<string, Crypto.KeyBlobMagicNumber> BCryptMagicPubKey = new Dictionary<string, Crypto.KeyBlobMagicNumber>
        {
            { "ECDSA_P256", Crypto.KeyBlobMagicNumber.BCRYPT_ECDSA_PUBLIC_P256_MAGIC },
            { "ECDSA_P384", Crypto.KeyBlobMagicNumber.BCRYPT_ECDSA_PUBLIC_P384_MAGIC },
            { "ECDSA_P521", Crypto.KeyBlobMagicNumber.BCRYPT_ECDSA_PUBLIC_P521_MAGIC },
            { "ECDH_P256",  Crypto.KeyBlobMagicNumber.BCRYPT_ECDH_PUBLIC_P256_MAGIC },
            { "ECDH_P384",  Crypto.KeyBlobMagicNumber.BCRYPT_ECDH_PUBLIC_P384_MAGIC },
            { "ECDH_P521",  Crypto.KeyBlobMagicNumber.BCRYPT_ECDH_PUBLIC_P521_MAGIC },
        };
        /// <summary>
        /// An EccPublicBlob is the eight-byte header added by SetECTypeLength followed by the point
        /// bytes. The first byte of the encoded key value, the uncompressed-point marker, is
        /// dropped, leaving X then Y. For P-256 the 65 raw bytes become 64. If the curve is
        /// unknown, no header is written and only the point bytes are returned.
        /// </summary>
        private static byte[] GetECPublicKeyBlob(X509Certificate2 cert, out CngKeyBlobFormat format, CngAlgorithmGroup algGroup)
        {
            format = CngKeyBlobFormat.EccPublicBlob;
            List<byte> result = new List<byte>();

            SetECTypeLength(result, cert, algGroup);
            result.AddRange(cert.PublicKey.EncodedKeyValue.RawData.Skip(1));

            return result.ToArray();
        }

        private static void SetECTypeLength(List<byte> result, X509Certificate2 cert, CngAlgorithmGroup algGroup)
        {
            EllipticCurve curve = null;
            string oid = cert.PublicKey.Oid.Value;

            // For the generic elliptic-curve key OID, the curve's own OID is read from the key
            // algorithm parameters.
            if (oid == CryptoConstants.EccPublicKeyOid)
            {
                var reader = new Asn1Stream(cert.GetKeyAlgorithmParameters(), 0, -1);
                oid = reader.ReadOID();
            }

            foreach (EllipticCurve c in eccCurves)
            {
                if (oid == c.OID)
                {
                    curve = c;
                    break;
                }
            }

            // An unknown curve adds no header, so the blob handed to Import is just the point
            // bytes.
            if (curve == null) return;

            // Zero serves as the "no magic found" marker tested below.
            Crypto.KeyBlobMagicNumber magicNumber = (Crypto.KeyBlobMagicNumber)0;

            // Any group other than ECDsa, ECDiffieHellman included, takes the ECDH magic values.
            bool isEcdsa = algGroup == CngAlgorithmGroup.ECDsa;
            
            // A matching friendly name gives a P-256/384/521 magic directly. "ECC" on a NIST
            // P-256/384/521 curve picks ECDSA or ECDH by the requested group and the curve size.
            // Other curves fall back to the generic magic below.
            if (!BCryptMagicPubKey.TryGetValue(cert.PublicKey.Oid.FriendlyName, out magicNumber))
                if (cert.PublicKey.Oid.FriendlyName == "ECC" &&
                    (curve.OID == CryptoConstants.EccCurveP256Oid || curve.OID == CryptoConstants.EccCurveP384Oid || curve.OID == CryptoConstants.EccCurveP521Oid))
                    if (isEcdsa)
                        BCryptMagicPubKey.TryGetValue("ECDSA_P" + curve.KeySize, out magicNumber);
                    else BCryptMagicPubKey.TryGetValue("ECDH_P" + curve.KeySize, out magicNumber);
            
            if(magicNumber == (Crypto.KeyBlobMagicNumber)0)
                magicNumber = isEcdsa ? Crypto.KeyBlobMagicNumber.BCRYPT_ECDSA_PUBLIC_GENERIC_MAGIC : 
                                        Crypto.KeyBlobMagicNumber.BCRYPT_ECDH_PUBLIC_GENERIC_MAGIC;

            // Both header fields are written little-endian; on a big-endian host the bytes are
            // reversed.
            byte[] magicNumberBytes = BitConverter.GetBytes((uint)magicNumber);
            if (!BitConverter.IsLittleEndian)
                magicNumberBytes = magicNumberBytes.Reverse().ToArray();
            // Gives the byte length of one coordinate, taken from the raw point length: 65 bytes
            // gives (65-1)/2 = 32, 97 gives 48, and 133 gives 66.
            byte[] bitLengthBytes = BitConverter.GetBytes((cert.PublicKey.EncodedKeyValue.RawData.Length - 1) / 2);
            if (!BitConverter.IsLittleEndian)
                bitLengthBytes = bitLengthBytes.Reverse().ToArray();
            result.AddRange(magicNumberBytes);
            result.AddRange(bitLengthBytes);
        }
        
        /// <summary>
        /// Reports whether the certificate's private key is held by a CNG provider. A key provider
        /// info property with provider type 0 means CNG; a certificate without that property
        /// returns false.
        /// </summary>
        [SecurityCritical]
        [SecuritySafeCritical]
        public static bool HasCngKey(this X509Certificate2 certificate)
        {
            GC.KeepAlive(certificate);
            using (Crypto.SafeCertContextHandle certContext = Crypto.CertDuplicateCertificateContext(certificate.Handle))
            {
                if (Crypto.HasCertificateProperty(certContext, Crypto.CertificateProperty.CERT_KEY_PROV_INFO_PROP_ID))
                {
                    var info = Crypto.GetCertificateProperty<Crypto.CRYPT_KEY_PROV_INFO>(certContext, Crypto.CertificateProperty.CERT_KEY_PROV_INFO_PROP_ID);
                    return info.dwProvType == 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns null when the certificate has no private key or its key is not CNG-held.
        /// Otherwise it acquires the NCrypt key handle from a duplicated certificate context and
        /// opens it as a framework CngKey.
        /// </summary>
        [SecurityCritical]
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static System.Security.Cryptography.CngKey GetCngPrivateKey(this X509Certificate2 certificate)
        {
            if (!certificate.HasPrivateKey || !(HasCngKey(certificate)))
            {
                return null;
            }

            GC.KeepAlive(certificate);
            using (Crypto.SafeCertContextHandle certContext = Crypto.CertDuplicateCertificateContext(certificate.Handle))
            {
                using (SafeNCryptKeyHandle privateKeyHandle = Crypto.AcquireCngPrivateKey(certContext))
                {
                    new PermissionSet(PermissionState.Unrestricted).Assert();
                    return System.Security.Cryptography.CngKey.Open(privateKeyHandle, CngKeyHandleOpenOptions.None);
                }
            }
        }
        
        /// <summary>
        /// Picks the blob builder by algorithm group and imports the result into the given
        /// provider. For any group other than Rsa, ECDsa or ECDiffieHellman, both the blob and its
        /// format stay null when Import is called.
        /// </summary>
        public static System.Security.Cryptography.CngKey GetPublicKeyCNG(this X509Certificate2 certificate, CngProvider provider, CngAlgorithmGroup algGroup)
        {
            CngKeyBlobFormat blobFormat = null;
            byte[] keyBlob = null;
            if (algGroup == CngAlgorithmGroup.Rsa)
            {
                keyBlob = GetRSAPublicKeyBlob(certificate, out blobFormat);
            }
            if (algGroup == CngAlgorithmGroup.ECDiffieHellman || algGroup == CngAlgorithmGroup.ECDsa)
            {
                keyBlob = GetECPublicKeyBlob(certificate, out blobFormat, algGroup);
            }

            return System.Security.Cryptography.CngKey.Import(keyBlob, blobFormat, provider);
        }
    }

    /// <summary>
    /// One supported key choice of a provider: the algorithm, its size in bits, a display name, and
    /// an ID of the form algorithm_bits, for example "RSA_2048".
    /// </summary>
    internal class KeyInfo
    {
        public string ID;
        public string name;
        public string algorithm;
        public int bits;

        /// <summary>
        /// Maps each provider name to its list of supported keys and is shared by all callers.
        /// </summary>
        static Dictionary<string, List<KeyInfo>> _keysSupported;
        /// <summary>
        /// Fills every provider only while the dictionary is still null. Once any GetSupportedKeys
        /// call has created it, this getter returns only the providers filled so far.
        /// </summary>
        static Dictionary<string, List<KeyInfo>> KeysSupported
        {
            get
            {
                if (_keysSupported == null)
                {
                    foreach (string s in CngHelper.StorageProviders)
                    {
                        GetSupportedKeys(s);
                    }
                }

                return _keysSupported;
            }
        }

        /// <summary>
        /// Rebuilds the supported-key list for one provider. It opens the provider, optionally
        /// binds a smart card reader, and walks the signature algorithms, skipping DSA-prefixed
        /// ones and ECDSA. For each remaining algorithm it creates a temporary key, reads its
        /// length range and adds one entry per allowed size.
        /// </summary>
        public static List<KeyInfo> GetSupportedKeys(string keyStorageProviderName, string reader = null)
        {
            if (_keysSupported == null) _keysSupported = new Dictionary<string, List<KeyInfo>>();

            lock (_keysSupported)
            {
                if (_keysSupported.ContainsKey(keyStorageProviderName))
                {
                    var _new = _keysSupported[keyStorageProviderName];
                    // An existing list is cleared in place, so callers holding it see the new
                    // contents instead of a stale copy.
                    _new.Clear();
                }
                else
                {
                    _keysSupported.Add(keyStorageProviderName, new List<KeyInfo>());
                }

                SafeNCryptProviderHandle providerHandle;
                uint err = Crypto.NCryptOpenStorageProvider(out providerHandle,
                                                         keyStorageProviderName,
                                                         0);

                if (err == 0 && providerHandle != null && !providerHandle.IsInvalid)
                {
                    // The reader is applied only when the provider opened successfully.
                    if (!string.IsNullOrEmpty(reader))
                    {
                        try
                        {
                            byte[] reader_ = CngHelper.GetReaderAsByteArray(reader);
                            if (reader_ != null)
                                Crypto.NCryptSetProperty(providerHandle,
                                    "SmartCardReader",
                                    reader_, reader_.Length,
                                    CngPropertyOptions.None);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                foreach (var alg in CngHelper.GetSupportedAlgorithm(providerHandle, Crypto.NCRYPT_ALGORITHM_OPERATION.NCRYPT_SIGNATURE_OPERATION))
                {
                    // for now we just now support RSA and ECC.
                    if (alg.StartsWith(CngAlgorithmName.DSA) || alg == CngAlgorithmName.ECDSA) continue;
                    // RSA entries carry the size in their name, and their sizes are stepped by
                    // doubling.
                    bool isRsa = alg == CngAlgorithmName.RSA;


                    // The temporary key exists only to read its properties; disposing it deletes
                    // it from the provider.
                    using (var tempKey = new CngHelper.CngKey(providerHandle, null, alg))
                    {
                        if (tempKey.handle.IsInvalid) continue;

                        try
                        {
                            using (var cngKey = System.Security.Cryptography.CngKey.Open(tempKey.handle, CngKeyHandleOpenOptions.None))
                            {
                                var property = cngKey.GetProperty("Lengths", CngPropertyOptions.None);
                                byte[] bytes = property.GetValue();
                                // the Lengths property starts with unsigned ints:
                                // 0 - minimum key length (in bits).
                                // 1 - maximum key length (in bits).
                                // 2 - increment key length (in bits).
                                // We need min,max and inc. 
                                int minLength = (bytes[1] << 8) | bytes[0];
                                // Reads the low two bytes of the little-endian 32-bit values at
                                // offsets 0, 4 and 8. Bytes 00 02 at offset 0 give a minimum of
                                // 512, and 00 40 at offset 4 give a maximum of 16384.
                                int maxLength = (bytes[5] << 8) | bytes[4];
                                int incLength = (bytes[9] << 8) | bytes[8];

                                // Tracing RSA with min 512, max 16384 and increment 64 adds 512,
                                // 1024, 2048, 4096, 8192 and 16384, six entries in all. A curve
                                // with min and max of 256 and increment 0 adds one 256-bit entry
                                // and then stops at the break below.
                                for (int j = minLength; j <= maxLength; incLength = incLength == 0 ? maxLength + 1 : incLength)
                                {
                                    // RSA keys can be <min..max>, others are specific..
                                    string keyAlg = alg;
                                    // For RSA 2048 this gives the name "RSA 2048" and the ID
                                    // "RSA_2048"; other algorithms keep the bare algorithm name.
                                    if (isRsa) keyAlg += " " + j;

                                    _keysSupported[keyStorageProviderName].Add(new KeyInfo
                                    {
                                        ID = string.Format("{0}_{1}", alg, j),// becomes the key algorithm
                                        algorithm = alg,
                                        bits = j,
                                        name = keyAlg

                                    });

                                    if (isRsa) j <<= 1; else j += incLength;// exponentially increases the keys
                                    // Tested after the step, with the increment still as read from
                                    // the property, so a zero increment yields exactly one entry.
                                    if (incLength == 0) break; // no more ranges
                                }
                            };
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }

                // The provider handle is released inside the lock, once every temporary key for it
                // has been created and deleted.
                if (providerHandle != null && !providerHandle.IsInvalid)
                    providerHandle.Dispose();
            }

            return _keysSupported[keyStorageProviderName];
        }

        /// <summary>
        /// Searches the named provider's list for an exact ID such as "RSA_2048". The first access
        /// goes through KeysSupported, which may trigger enumeration. Returns null when the
        /// provider has no list or no entry matches.
        /// </summary>
        public static KeyInfo Lookup(string id, string provider)
        {
            List<KeyInfo> keys = new List<KeyInfo>();
            if (KeysSupported.TryGetValue(provider, out keys))
            {
                foreach (KeyInfo ki in keys)
                {
                    if (ki.ID == id)
                        return ki;
                }
            }

            return null;
        }
    }
}
