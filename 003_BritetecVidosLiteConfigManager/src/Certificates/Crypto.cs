/*
 * Wraps the Windows CNG, crypt32 and smart-card calls that the certificate code uses, and builds
 * certificate creation and CSR signing on top of them. Each native wrapper tests NativeCng first,
 * so on other platforms the P/Invoke entry points are not called and the caller gets a
 * not-supported code, false, zero or an empty handle instead. CreateSelfSignedCertificate and
 * CreateCACertificate run CreateCertificate on the thread pool: a KeyStore makes the key pair,
 * SelfSign builds the certificate with CertificateRequest, and the store receives the result.
 * SignCSR issues a certificate for a PKCS#10 request under a CA. Both paths share
 * SignatureGenerator and NewSerialNumber.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Garnerex.DormeTra.ConfigManager.Shared.Extensions;
using Garnerex.DormeTra.ConfigManager.Shared.NativeInterop;
using Microsoft.Win32.SafeHandles;
using Org.BouncyCastle.Pkcs;
using CertificatePropertyId = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Cng.CertificateProperty;
using CertContextHandle = Garnerex.DormeTra.ConfigManager.Shared.Models.SafeCertContextHandle;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// CNG, crypt32 and WinSCard calls of the certificate code, and the certificate creation and
    /// signing built on them. Where ncrypt/crypt32/winscard are missing (not Windows) each native
    /// call answers NTE_NOT_SUPPORTED, false or an empty result, which the callers handle as a
    /// provider that cannot be opened.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Evaluated once when the class is first used; every wrapper below tests it before a
        /// native entry point is reached, so no DLL lookup happens on other platforms.
        /// </summary>
        private static readonly bool NativeCng = Environment.OSVersion.Platform == PlatformID.Win32NT;
        /// <summary>
        /// Status values returned in place of a native call: NTE_NOT_SUPPORTED for the ncrypt
        /// wrappers (as uint, int or ErrorCode to fit each signature), SCARD_E_UNSUPPORTED_FEATURE
        /// for the winscard ones. CRYPT_MACHINE_KEYSET marks a machine-wide key in
        /// CRYPT_KEY_PROV_INFO.dwFlags.
        /// </summary>
        private const uint NTE_NOT_SUPPORTED = 0x80090029;
        private const int SCARD_E_UNSUPPORTED_FEATURE = unchecked((int)0x80100022);
        private const uint CRYPT_MACHINE_KEYSET = 0x20;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("MicroCA", text);
        }

        /// <summary>
        /// Status type of NCryptSetProperty; only success and the not-supported value are named,
        /// and any other native code arrives as an unnamed value.
        /// </summary>
        public enum ErrorCode : uint
        {
            Success = 0,
            NotSupported = NTE_NOT_SUPPORTED
        }

        public static class NCRYPT_ALGORITHM_OPERATION
        {
            /// <summary>
            /// Flag for NCryptEnumAlgorithms that limits the enumeration to signature algorithms.
            /// </summary>
            public const int NCRYPT_SIGNATURE_OPERATION = 0x10;
        }

        /// <summary>
        /// dwMagic values at the start of a CNG elliptic-curve public key blob; each tells the
        /// curve and whether the key is for ECDH or ECDSA.
        /// </summary>
        public enum KeyBlobMagicNumber : uint
        {
            BCRYPT_ECDH_PUBLIC_P256_MAGIC = 0x314B4345,
            BCRYPT_ECDH_PUBLIC_P384_MAGIC = 0x334B4345,
            BCRYPT_ECDH_PUBLIC_P521_MAGIC = 0x354B4345,
            BCRYPT_ECDH_PUBLIC_GENERIC_MAGIC = 0x504B4345,
            BCRYPT_ECDSA_PUBLIC_P256_MAGIC = 0x31534345,
            BCRYPT_ECDSA_PUBLIC_P384_MAGIC = 0x33534345,
            BCRYPT_ECDSA_PUBLIC_P521_MAGIC = 0x35534345,
            BCRYPT_ECDSA_PUBLIC_GENERIC_MAGIC = 0x50444345
        }

        public enum CertificateProperty
        {
            /// <summary>
            /// Property ID that SetPrivateKey passes to CertSetCertificateContextProperty to attach
            /// key provider information.
            /// </summary>
            CERT_KEY_PROV_INFO_PROP_ID = 2
        }

        /// <summary>
        /// Native layout of the key provider information attached in SetPrivateKey. Field order and
        /// types must stay as they are, since StructureToPtr copies them in sequence and crypt32
        /// reads them by offset. The two LPWStr strings are marshaled into separately allocated
        /// native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_KEY_PROV_INFO
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszProvName;
            public int dwProvType;
            public uint dwFlags;
            public int cProvParam;
            public IntPtr rgProvParam;
            public int dwKeySpec;
        }

        /// <summary> Smart card minidriver PIN cache policy (cardmod.h). </summary>
        public enum PIN_CACHE_POLICY_TYPE
        {
            PinCacheNormal = 0,
            PinCacheTimed = 1,
            PinCacheNone = 2,
            PinCacheAlwaysPrompt = 3
        }

        /// <summary>
        /// Embedded by value in PIN_INFO, so its size moves every later PIN_INFO field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PIN_CACHE_POLICY
        {
            public uint dwVersion;
            public PIN_CACHE_POLICY_TYPE PinCachePolicyType;
            public uint dwPinCachePolicyInfo;
        }

        /// <summary> Layout of the "SmartCardPinInfo" key property. </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PIN_INFO
        {
            public uint dwVersion;
            public int PinType;
            public int PinPurpose;
            public uint dwChangePermission;
            public uint dwUnblockPermission;
            public PIN_CACHE_POLICY PinCachePolicy;
            public uint dwFlags;
        }

        /// <summary> A duplicated certificate context; holds nothing where crypt32 is missing. </summary>
        public sealed class SafeCertContextHandle : IDisposable
        {
            /// <summary>
            /// Null on other platforms; HasCertificateProperty then answers false and
            /// AcquireCngPrivateKey throws.
            /// </summary>
            internal readonly CertContextHandle Handle;

            internal SafeCertContextHandle(CertContextHandle handle)
            {
                Handle = handle;
            }

            public void Dispose()
            {
                // The null check lets wrappers made without a context be disposed like any other.
                Handle?.Dispose();
            }
        }

        #region native

        /// <summary>
        /// Raw entry points, reached only through the public wrappers below, which skip them when
        /// NativeCng is false.
        /// </summary>
        [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
        private static extern uint OpenStorageProvider(out SafeNCryptProviderHandle provider, string providerName, int flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = CharSet.Unicode)]
        private static extern ErrorCode SetProperty(SafeNCryptHandle handle, string property, byte[] input, int inputLength, CngPropertyOptions flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = CharSet.Unicode)]
        private static extern uint CreatePersistedKey(SafeNCryptProviderHandle provider, out SafeNCryptKeyHandle key, string algorithm, string keyName, int legacyKeySpec, int flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptDeleteKey")]
        private static extern uint DeleteKey(SafeNCryptKeyHandle key, int flags);

        [DllImport("crypt32.dll", EntryPoint = "CertSetCertificateContextProperty", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetCertificateContextProperty(IntPtr certContext, CertificateProperty propId, uint flags, IntPtr data);

        [DllImport("winscard.dll", EntryPoint = "SCardListCardsW", CharSet = CharSet.Unicode)]
        private static extern int ListCards(IntPtr context, byte[] atr, IntPtr interfaces, int interfaceCount, ref string cards, ref int cardsLength);

        [DllImport("winscard.dll", EntryPoint = "SCardGetCardTypeProviderNameW", CharSet = CharSet.Unicode)]
        private static extern int GetCardTypeProviderName(IntPtr context, string cardName, uint providerId, ref string provider, ref int providerLength);

        #endregion

        public static uint NCryptOpenStorageProvider(out SafeNCryptProviderHandle provider, string providerName, int flags)
        {
            // The out parameter has to be assigned before the not-supported code can be returned;
            // on Windows the native call overwrites it.
            provider = null;
            return NativeCng ? OpenStorageProvider(out provider, providerName, flags) : NTE_NOT_SUPPORTED;
        }

        public static int NCryptEnumStorageProviders(out int providerCount, out IntPtr providerList, int flags)
        {
            providerCount = 0;
            providerList = IntPtr.Zero;
            // On success the list is native memory to be released with NCryptFreeBuffer.
            return NativeCng ? NCrypt.NCryptEnumStorageProviders(out providerCount, out providerList, flags) : unchecked((int)NTE_NOT_SUPPORTED);
        }

        public static int NCryptEnumAlgorithms(SafeNCryptProviderHandle provider, int operations, out int algCount, out IntPtr algList, int flags)
        {
            algCount = 0;
            algList = IntPtr.Zero;
            // A null provider, such as one that could not be opened, gets the same not-supported
            // code instead of reaching native code.
            if (!NativeCng || provider == null)
                return unchecked((int)NTE_NOT_SUPPORTED);
            return NCrypt.NCryptEnumAlgorithms(provider, operations, out algCount, out algList, flags);
        }

        public static int NCryptEnumKeys(SafeNCryptProviderHandle provider, string scope, out IntPtr keyName, ref IntPtr enumState, int flags)
        {
            keyName = IntPtr.Zero;
            // enumState carries the position between calls; keyName is cleared first so it holds
            // no pointer when the call is skipped.
            return NativeCng ? NCrypt.NCryptEnumKeys(provider, scope, out keyName, ref enumState, flags) : unchecked((int)NTE_NOT_SUPPORTED);
        }

        public static int NCryptFreeBuffer(IntPtr buffer)
        {
            // Reports success without a call for a zero pointer or off Windows, so callers can
            // free the outputs of the enum wrappers even when those returned early with
            // IntPtr.Zero.
            return NativeCng && buffer != IntPtr.Zero ? NCrypt.NCryptFreeBuffer(buffer) : 0;
        }

        public static ErrorCode NCryptSetProperty(SafeNCryptHandle handle, string property, byte[] input, int inputLength, CngPropertyOptions flags)
        {
            return NativeCng ? SetProperty(handle, property, input, inputLength, flags) : ErrorCode.NotSupported;
        }

        public static uint NCryptCreatePersistedKey(SafeNCryptProviderHandle provider, out SafeNCryptKeyHandle key, string algorithm, string keyName, int legacyKeySpec, int flags)
        {
            key = null;
            return NativeCng ? CreatePersistedKey(provider, out key, algorithm, keyName, legacyKeySpec, flags) : NTE_NOT_SUPPORTED;
        }

        public static uint NCryptDeleteKey(SafeNCryptKeyHandle key, int flags)
        {
            return NativeCng ? DeleteKey(key, flags) : NTE_NOT_SUPPORTED;
        }

        public static bool CryptDecodeObject(uint encodingType, IntPtr structType, IntPtr encoded, int encodedLength, uint flags, IntPtr decoded, ref uint decodedLength)
        {
            // Off Windows this returns false as a failed decode and leaves decodedLength as passed
            // in; the uint arguments are cast to the interop enum types.
            return NativeCng && Crypt32.CryptDecodeObject((CryptEncodingFlags)encodingType, structType, encoded, encodedLength,
                                                          (CryptDecodeFlags)flags, decoded, ref decodedLength);
        }

        public static int SCardListCards(IntPtr context, byte[] atr, IntPtr interfaces, int interfaceCount, ref string cards, ref int cardsLength)
        {
            // Off Windows the smart card wrappers return the winscard not-supported code and leave
            // the ref strings as passed in.
            return NativeCng ? ListCards(context, atr, interfaces, interfaceCount, ref cards, ref cardsLength) : SCARD_E_UNSUPPORTED_FEATURE;
        }

        public static int SCardGetCardTypeProviderName(IntPtr context, string cardName, uint providerId, ref string provider, ref int providerLength)
        {
            return NativeCng ? GetCardTypeProviderName(context, cardName, providerId, ref provider, ref providerLength) : SCARD_E_UNSUPPORTED_FEATURE;
        }

        public static SafeCertContextHandle CertDuplicateCertificateContext(IntPtr certContext)
        {
            // Always returns a wrapper, holding a null handle off Windows, so callers can dispose
            // it without checking the platform.
            return new SafeCertContextHandle(NativeCng ? Crypt32.CertDuplicateCertificateContext(certContext) : null);
        }

        public static bool HasCertificateProperty(SafeCertContextHandle certContext, CertificateProperty property)
        {
            // Answers false instead of throwing when no context is held.
            return certContext.Handle != null && certContext.Handle.HasCertificateProperty((CertificatePropertyId)property);
        }

        public static T GetCertificateProperty<T>(SafeCertContextHandle certContext, CertificateProperty property) where T : struct
        {
            // Expects a held context (see HasCertificateProperty); the property ID is mapped to
            // the shared enumeration by its numeric value.
            return certContext.Handle.GetCertificateProperty<T>((CertificatePropertyId)property);
        }

        public static SafeNCryptKeyHandle AcquireCngPrivateKey(SafeCertContextHandle certContext)
        {
            // Without a context there is no key to acquire, so this throws
            // PlatformNotSupportedException instead of returning a handle.
            if (certContext.Handle == null)
                throw new PlatformNotSupportedException();
            return certContext.Handle.AcquireCngPrivateKey();
        }

        /// <summary>
        /// Algorithm group of the certificate key; by default read from its CNG private key first.
        /// </summary>
        public static CngAlgorithmGroup GetAlgorithmGroup(X509Certificate2 cert, bool fromPrivateKey = true)
        {
            // Off Windows fromPrivateKey is passed as false, so the private key is not asked for.
            return X509Certificate2Extensions.GetAlgorithmGroup(cert, fromPrivateKey && NativeCng);
        }

        public static string GetSigAlgOID(bool isRsa, CngAlgorithm hashAlgorithm)
        {
            return hashAlgorithm.GetSigAlgOID(isRsa);
        }

        public static byte[] Sign(CngKey key, byte[] data, CngAlgorithm hashAlgorithm)
        {
            return key.Sign(data, hashAlgorithm);
        }

        /// <summary>
        /// Writes an r|s signature of equal halves as a BIT STRING holding SEQUENCE { r, s }.
        /// </summary>
        public static void WriteECSignature(Asn1Stream stream, byte[] signature)
        {
            // Example: a 64-byte P-256 signature gives length 32, r from bytes 0-31 and s from
            // bytes 32-63. Both integers go into a separate stream first, whose bytes then become
            // the BIT STRING content.
            var length = signature.Length / 2;
            var rs = new Asn1Stream();
            rs.WritePositiveInt(signature, 0, length);
            rs.WritePositiveInt(signature, length, length);
            stream.WriteBitstream(rs.ToArray());
        }

        public static CngKey Create(CngAlgorithm algorithm, string keyName, CngKeyCreationParameters parameters, List<CngProperty> properties)
        {
            // The properties are added to the caller's parameters object, so it keeps them after
            // the call, and passing it again adds them a second time.
            foreach (var property in properties)
                parameters.Parameters.Add(property);
            return CngKey.Create(algorithm, keyName, parameters);
        }

        /// <summary>
        /// Links the certificate to the persisted CNG key, so that it reports a private key.
        /// </summary>
        public static void SetPrivateKey(X509Certificate2 certificate, CngKey key, string provider)
        {
            // Needs crypt32, so it throws before anything is allocated.
            if (!NativeCng)
                throw new PlatformNotSupportedException();
            // dwProvType and dwKeySpec stay 0, which together with a provider name marks a CNG key
            // storage provider rather than a legacy CSP. Machine keys need CRYPT_MACHINE_KEYSET so
            // that the container is looked up among machine keys.
            var info = new CRYPT_KEY_PROV_INFO
            {
                pwszContainerName = key.KeyName,
                pwszProvName = provider,
                dwFlags = key.IsMachineKey ? CRYPT_MACHINE_KEYSET : 0
            };
            // The struct is copied into unmanaged memory because the property takes a pointer;
            // StructureToPtr also allocates native copies of both strings.
            IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(info));
            Marshal.StructureToPtr(info, data, false);
            try
            {
                // certificate.Handle is the native certificate context behind the
                // X509Certificate2; the last Win32 error can be read here because the import sets
                // SetLastError.
                if (!SetCertificateContextProperty(certificate.Handle, CertificateProperty.CERT_KEY_PROV_INFO_PROP_ID, 0, data))
                    throw new CryptographicException(Marshal.GetLastWin32Error());
            }
            finally
            {
                // DestroyStructure frees the native string copies made by StructureToPtr, which
                // FreeHGlobal alone would not release. Both run whether or not the call succeeded.
                Marshal.DestroyStructure(data, typeof(CRYPT_KEY_PROV_INFO));
                Marshal.FreeHGlobal(data);
            }
        }

        public static Task<X509Certificate2> CreateSelfSignedCertificate(X500DistinguishedName name, KeyStore keyStore, CngAlgorithm algorithm,
            int keySize, string keyProperty, DateTime from, DateTime to, string password, CngKeyUsages keyUsage, IntPtr parentWindowHandle,
            X509Extension extension = null)
        {
            // The whole creation runs on the thread pool; a failure surfaces as a faulted task
            // instead of a synchronous exception.
            return Task.Run(() => CreateCertificate(name, keyStore, algorithm, keySize, keyProperty, from, to, password, keyUsage,
                                                    parentWindowHandle, false, extension));
        }

        public static Task<X509Certificate2> CreateCACertificate(X500DistinguishedName name, KeyStore keyStore, CngAlgorithm algorithm,
            int keySize, string keyProperty, DateTime from, DateTime to, string password, CngKeyUsages keyUsage, IntPtr parentWindowHandle)
        {
            // Same path as CreateSelfSignedCertificate but with isCA set and no extra extension,
            // which changes the basic constraints and key usage that SelfSign writes.
            return Task.Run(() => CreateCertificate(name, keyStore, algorithm, keySize, keyProperty, from, to, password, keyUsage,
                                                    parentWindowHandle, true, null));
        }

        /// <summary>
        /// Creates a key pair in the key store, a certificate for it signed by itself, and stores
        /// the certificate with the key. Throws with the store's message when a step fails.
        /// </summary>
        private static X509Certificate2 CreateCertificate(X500DistinguishedName name, KeyStore keyStore, CngAlgorithm algorithm,
            int keySize, string keyProperty, DateTime from, DateTime to, string password, CngKeyUsages keyUsage, IntPtr parentWindowHandle,
            bool isCA, X509Extension extension)
        {
            string error;
            // error is reused for both steps; an empty message from the store is replaced by a
            // translated default.
            if (!keyStore.CreateKeyPair(algorithm, keySize, keyProperty, parentWindowHandle, out CngKeyData keyData, out error, keyUsage))
                throw new CryptographicException(string.IsNullOrEmpty(error) ? tr("Error creating key") : error);

            var certificate = SelfSign(name, keyData.Key, from, to, isCA, extension);
            if (!keyStore.SetCertificate(keyData, certificate, out error, password))
                throw new CryptographicException(string.IsNullOrEmpty(error) ? tr("Error saving certificate") : error);
            return keyData.Certificate;
        }

        private static X509Certificate2 SelfSign(X500DistinguishedName name, CngKey key, DateTime from, DateTime to, bool isCA, X509Extension extension)
        {
            var generator = SignatureGenerator(key);
            // The hash named here is what CertificateRequest signs with: SHA-256 through the key's
            // own generator.
            var request = new CertificateRequest(name, generator.PublicKey, HashAlgorithmName.SHA256);
            // The CA flag and the criticality both follow isCA, and no path length limit is set.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(isCA, false, 0, isCA));
            // CA certificates may sign certificates and CRLs; other certificates get signature and
            // key encipherment. The extension is non-critical.
            request.CertificateExtensions.Add(new X509KeyUsageExtension(isCA
                ? X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.DigitalSignature
                : X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
            // The subject key identifier is derived from the public key of the request.
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            if (extension != null)
                request.CertificateExtensions.Add(extension);
            // Issuer and subject are the same name. The returned certificate has no private key
            // attached; CreateCertificate passes it to the key store with the key data.
            return request.Create(name, generator, from, to, NewSerialNumber());
        }

        /// <summary>
        /// Signs a PKCS#10 request with the CA certificate: by the given CA key, or by the
        /// certificate's own private key when the key is null (CA from a file).
        /// </summary>
        /// <param name="alternateName">DNS name or IP address for the subject alternative name</param>
        /// <param name="configKey">common name, used as alternative name when alternateName is empty</param>
        /// <returns>DER encoded certificate</returns>
        public static byte[] SignCSR(byte[] csr, X509Certificate2 caCertificate, CngAlgorithm hashAlgorithm, DateTime from, DateTime to,
            string alternateName, CngKey caKey, string configKey, X509ExtensionCollection extensions)
        {
            // Parsed with BouncyCastle. Verify checks the request's signature against the public
            // key inside it, so a request altered after signing is rejected.
            var pkcs10 = new Pkcs10CertificationRequest(csr);
            if (!pkcs10.Verify())
                throw new CryptographicException(tr("Invalid certificate sign request"));
            var info = pkcs10.GetCertificationRequestInfo();
            var keyInfo = info.SubjectPublicKeyInfo;
            // The algorithm parameters (for EC keys, the curve) are re-encoded in DER; a fixed
            // two-byte encoding is used when the request carries none.
            var parameters = keyInfo.Algorithm.Parameters?.ToAsn1Object().GetDerEncoded() ?? new byte[] { 0x05, 0x00 };
            // The key is rebuilt as a .NET PublicKey from its OID, parameters and raw key bits, so
            // CertificateRequest embeds it unchanged.
            var publicKey = new PublicKey(new Oid(keyInfo.Algorithm.Algorithm.Id), new AsnEncodedData(parameters),
                                          new AsnEncodedData(keyInfo.PublicKey.GetBytes()));

            // The subject is copied from the request as is, but extensions requested inside the
            // CSR are not; only the SAN and the given extensions are added. The hash name comes
            // from the CngAlgorithm, e.g. CngAlgorithm.Sha256 gives "SHA256".
            var request = new CertificateRequest(new X500DistinguishedName(info.Subject.GetEncoded()), publicKey,
                                                 new HashAlgorithmName(hashAlgorithm.Algorithm));
            string altName = string.IsNullOrEmpty(alternateName) ? configKey : alternateName;
            if (!string.IsNullOrEmpty(altName))
            {
                var san = new SubjectAlternativeNameBuilder();
                if (IPAddress.TryParse(altName, out IPAddress address))
                    san.AddIpAddress(address);
                else
                    san.AddDnsName(altName);
                request.CertificateExtensions.Add(san.Build());
            }
            if (extensions != null)
            {
                foreach (var extension in extensions)
                    request.CertificateExtensions.Add(extension);
            }

            X509SignatureGenerator generator;
            // Order of choice: the given CNG key, then the certificate's RSA private key, then its
            // ECDSA private key. With none of them the call throws before anything is signed.
            if (caKey != null)
                generator = SignatureGenerator(caKey);
            else if (caCertificate.GetRSAPrivateKey() is RSA rsa)
                generator = X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1);
            else
                generator = X509SignatureGenerator.CreateForECDsa(caCertificate.GetECDsaPrivateKey()
                                                                  ?? throw new CryptographicException(tr("No private key of the CA")));

            // The issuer is the CA's subject name, and only the DER bytes of the new certificate
            // are returned.
            return request.Create(caCertificate.SubjectName, generator, from, to, NewSerialNumber()).RawData;
        }

        private static X509SignatureGenerator SignatureGenerator(CngKey key)
        {
            // Any group other than RSA is handled as ECDSA; RSA signs with PKCS#1 v1.5 padding.
            return key.AlgorithmGroup == CngAlgorithmGroup.Rsa
                ? X509SignatureGenerator.CreateForRSA(new RSACng(key), RSASignaturePadding.Pkcs1)
                : X509SignatureGenerator.CreateForECDsa(new ECDsaCng(key));
        }

        private static byte[] NewSerialNumber()
        {
            // 128 bits from the cryptographic random number generator.
            var serial = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(serial);
            // Clearing the top bit keeps the serial a positive DER integer, as X.509 requires,
            // e.g. a first byte of 0x9C becomes 0x1C. The other 127 bits stay random.
            serial[0] &= 0x7F;
            return serial;
        }
    }
}
