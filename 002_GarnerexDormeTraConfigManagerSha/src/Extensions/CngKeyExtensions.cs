/*
 * Builds a signed certificate request from a CNG key, and also exports the key's public part and
 * signs data with it. GetCSR writes the request info (version zero, subject name, public key info,
 * empty attributes) and takes those bytes as the data to sign. It then appends the signature
 * algorithm identifier and the signature returned by Sign. Both public key paths call
 * CryptExportPublicKeyInfoEx twice, first for the size and then into an unmanaged buffer, and copy
 * the raw key bits out. Sign picks RSACng or ECDsaCng by the key's algorithm group and returns
 * null for any other group.
 */
using Ixdalin.Obvaria.ConfigManager.MicroCA.Certificates.Csr;
using Garnerex.DormeTra.ConfigManager.Shared.Certificates.Asn1;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;
using Garnerex.DormeTra.ConfigManager.Shared.NativeInterop;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    public static class CngKeyExtensions
    {
        public static byte[] GetCSR(this CngKey key, X500DistinguishedName certName, CngAlgorithm hashAlg)
        {
            var csr = new Asn1Stream(8192);

            csr.Write(GetRequestInfo(key, certName));

            // The snapshot is taken before the algorithm identifier is written, so the signature
            // covers only the request info bytes.
            var requestInfo = csr.ToArray();// data of RequestInfo
            csr.WriteRaw(key.GetSignatureAlgorithm(hashAlg).ToInnerArray());

            var signature = Sign(key, requestInfo, hashAlg);

            // A null signature, from an unsupported group or an ECDH key that could not sign,
            // leaves the request without a signature element.
            if (signature != null)
            {
                // RSA signatures go in as a bit string unchanged, while EC signatures pass through
                // WriteECSignature, which receives the raw output of ECDsaCng.SignData.
                if (CngAlgorithmExtensions.IsRSA(key.Algorithm))
                {
                    csr.WriteBitStream(signature);
                }
                else
                {
                    csr.WriteECSignature(signature);
                }
            }
            return csr.ToArray();
        }

        /// <summary>
        /// Returns only the public key bits from the exported CERT_PUBLIC_KEY_INFO, without the
        /// algorithm identifier, or null when either export call fails.
        /// </summary>
        public static byte[] GetPublicKeyInfoBytes(this CngKey key)
        {
            byte[] publicKeyBlob = null;

            // Get size of Certificate PublicKeyInfo structure
            var oid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);
            var size = (uint)0;
            // The first call passes a null buffer, so the API only reports the required byte count
            // in size; the second call fills a buffer of that size.
            if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), CryptoConstants.AtKeyExchange, CryptoConstants.X509AsnEncoding, oid.Value, 0, IntPtr.Zero, IntPtr.Zero, ref size))
            {
                // Get Certificate PublicKeyInfo structure
                var pPublicKeyInfo = Marshal.AllocHGlobal((int)size);
                if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), CryptoConstants.AtKeyExchange, CryptoConstants.X509AsnEncoding, oid.Value, 0, IntPtr.Zero, pPublicKeyInfo, ref size))
                {
                    // Convert unmanaged PublicKeyInfo into managed
                    var certPublicKeyInfo = (CertPublicKeyInfo)Marshal.PtrToStructure(pPublicKeyInfo, typeof(CertPublicKeyInfo));
                    publicKeyBlob = new byte[(int)certPublicKeyInfo.PublicKey.cbData];
                    Marshal.Copy(certPublicKeyInfo.PublicKey.pbData, publicKeyBlob, 0, publicKeyBlob.Length);
                }
                // The buffer is freed whether or not the second export succeeded.
                if (pPublicKeyInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pPublicKeyInfo);
                }
            }
            return publicKeyBlob;
        }

        /// <summary>
        /// Signs the 'data' with the User Key Store Private Key.
        /// Signature is null if the key algorithm is not supported
        /// </summary>
        /// <param name="privateKey">Private Key used for signing</param>
        /// <param name="data">Data to be signed</param>
        /// <param name="HashAlgorithm">Cng algorithm used for signing data</param>
        public static byte[] Sign(this CngKey privateKey, byte[] data, CngAlgorithm HashAlgorithm)
        {
            return Sign(privateKey, data, HashAlgorithm, IntPtr.Zero);
        }

        /// <summary>
        /// Signs the 'data' with the User private key.
        /// Parent Window handle is needed to display a key usage alert
        /// Signature is null if the key algorithm is not supported
        /// </summary>
        /// <param name="privateKey">Private Key used for signing</param>
        /// <param name="data">Data to be signed</param>
        /// <param name="HashAlgorithm">Cng algorithm used for signing the message</param>
        /// <param name="parentWindowHandle">Parent window handle</param>
        public static byte[] Sign(this CngKey privateKey, byte[] data, CngAlgorithm HashAlgorithm, IntPtr parentWindowHandle)
        {
            byte[] signature = null;

            // This sets the owner window for any key-usage prompt, and the value stays set on the
            // key after the call; the three-argument overload passes IntPtr.Zero.
            privateKey.ParentWindowHandle = parentWindowHandle;

            if (privateKey.AlgorithmGroup == CngAlgorithmGroup.Rsa)
            {
                using (var rsa = new RSACng(privateKey))
                {
                    // The hash is named by the CngAlgorithm string, e.g. CngAlgorithm.Sha256 gives
                    // "SHA256", and RSA signs with PKCS#1 v1.5 padding.
                    signature = rsa.SignData(data, new HashAlgorithmName(HashAlgorithm.Algorithm), RSASignaturePadding.Pkcs1);
                }
            }
            else if (privateKey.AlgorithmGroup == CngAlgorithmGroup.ECDsa)
            {
                using (var ecd = new ECDsaCng(privateKey))
                {
                    // ECDsaCng hashes the data itself with the algorithm set here before it signs.
                    ecd.HashAlgorithm = HashAlgorithm;
                    signature = ecd.SignData(data);
                }

            }
            else if (privateKey.AlgorithmGroup == CngAlgorithmGroup.ECDiffieHellman)
            {
                // A key in the ECDH group is tried as an ECDSA key; if construction or signing
                // throws, the exception is swallowed and null is returned.
                try
                {
                    using (var ecd = new ECDsaCng(privateKey))
                    {
                        ecd.HashAlgorithm = HashAlgorithm;
                        signature = ecd.SignData(data);
                    }
                }
                catch
                {
                    // ignored
                }
            }
            return signature;
        }

        /// <summary>
		/// Calculates PublicKeyInfo as ASN.1 structure of the certificate CngKey
		/// </summary>
		/// <param name="key">Certificate CngKey</param>
		/// <returns>PublicKeyInfo as ASN.1 structure</returns>
		private static Asn1Stream GetPublicKeyInfo(this CngKey key)
        {
            // The size argument is the key size in bytes plus 128, e.g. 384 for a 2048-bit key.
            var pki = new Asn1Stream(key.KeySize / 8 + 128);

            var oid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);

            // EC keys get an identifier made of the EC public key OID followed by the OID found
            // above, and other keys get that single OID.
            if (key.AlgorithmGroup == CngAlgorithmGroup.ECDsa || key.AlgorithmGroup == CngAlgorithmGroup.ECDiffieHellman)
            {
                pki.WriteOid(new[] { CryptoConstants.EccPublicKeyOid, oid.Value });
            }
            else
            {
                pki.WriteOid(oid.Value, true, false);
            }

            var size = (uint)0;
            // This uses the same size-then-fill export as GetPublicKeyInfoBytes; if it fails, the
            // stream holds only the algorithm identifier.
            if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), CryptoConstants.AtKeyExchange, CryptoConstants.X509AsnEncoding, oid.Value, 0, IntPtr.Zero, IntPtr.Zero, ref size))
            {
                var pPublicKeyInfo = Marshal.AllocHGlobal((int)size);
                if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), CryptoConstants.AtKeyExchange, CryptoConstants.X509AsnEncoding, oid.Value, 0, IntPtr.Zero, pPublicKeyInfo, ref size))
                {
                    var certPublicKeyInfo = (CertPublicKeyInfo)Marshal.PtrToStructure(pPublicKeyInfo, typeof(CertPublicKeyInfo));
                    var publicKeyBlob = new byte[(int)certPublicKeyInfo.PublicKey.cbData];
                    Marshal.Copy(certPublicKeyInfo.PublicKey.pbData, publicKeyBlob, 0, publicKeyBlob.Length);
                    // The key bits follow the algorithm identifier as a bit string.
                    pki.WriteBitStream(publicKeyBlob);
                }
                if (pPublicKeyInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pPublicKeyInfo);
                }
            }
            return pki;
        }

        /// <summary>
        /// Calculates RequestInfo as ASN.1 structure. CMC processing requires RequestInfo as input
        /// https://techprotocols.microsoft.com/Documents/MS-WSTEP/%5BMC-CERTPR%5D.pdf
        /// </summary>
        private static Asn1Stream GetRequestInfo(this CngKey key,
            X500DistinguishedName certName)
        {
            var requestInfo = new Asn1Stream(8192);
            // The request version is zero, passed as four zero bytes.
            requestInfo.WriteInt(BitConverter.GetBytes(0u));
            // The subject name is already DER-encoded, so it is copied unchanged.
            requestInfo.WriteRaw(certName.RawData);
            requestInfo.Write(GetPublicKeyInfo(key));
            // An empty context-specific [0] element stands for the attribute set, which carries no
            // attributes here.
            requestInfo.WriteRaw(new byte[] { 0xa0, 0x00 });

            return requestInfo;
        }

        /// <summary>
        /// Chooses the signature algorithm OID from the hash and from whether the key is RSA; the
        /// two branches differ only in the first flag passed to WriteOid.
        /// </summary>
        private static Asn1Stream GetSignatureAlgorithm(this CngKey key,
            CngAlgorithm hashAlg)
        {
            var stream = new Asn1Stream();
            var rsaCert = CngAlgorithmExtensions.IsRSA(key.Algorithm);
            var sigAlgId = CngAlgorithmExtensions.GetSigAlgOID(hashAlg, rsaCert);
            if (rsaCert)
            {
                stream.WriteOid(sigAlgId, true, true);
            }
            else
            {
                stream.WriteOid(sigAlgId, false, true);
            }
            return stream;
        }
    }
}
