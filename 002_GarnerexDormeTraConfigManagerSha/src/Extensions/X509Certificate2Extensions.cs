/*
 * Turns a certificate's public key into a CNG key and describes that key. GetPublicKeyCNG builds
 * an import blob by algorithm group. RSA keys are decoded with CryptDecodeObject. EC keys get a
 * header from CreateECTypeLength (a magic number and the per-coordinate length), followed by the
 * coordinates taken from the encoded point. GetAlgorithmGroup classifies the key from an optional
 * CNG private key or from the public key OID name. KeySizeFromCertificate and
 * GetCertificateAlgorithm build on it and resolve EC curves through EllipticCurve.EccCurves.
 * HasCngKey and GetCngPrivateKey read the provider info on a duplicated certificate context.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Certificates.Asn1;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Cng;
using Garnerex.DormeTra.ConfigManager.Shared.Models;
using Garnerex.DormeTra.ConfigManager.Shared.NativeInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;

namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    public static class X509Certificate2Extensions
    {
        /// <summary>
        /// Maps the public key OID friendly names of named-curve keys to the magic number that
        /// starts an ECC public blob; it is only read.
        /// </summary>
        static readonly Dictionary<string, CertificateMagicNumberType> BCryptMagicPubKey =
            new Dictionary<string, CertificateMagicNumberType> {
                { "ECDSA_P256", CertificateMagicNumberType.EcdsaPublicP256  },
                { "ECDSA_P384", CertificateMagicNumberType.EcdsaPublicP384 },
                { "ECDSA_P521", CertificateMagicNumberType.EcdsaPublicP521 },
                { "ECDH_P256", CertificateMagicNumberType.EcdhPublicP256 },
                { "ECDH_P384", CertificateMagicNumberType.EcdhPublicP384 },
                { "ECDH_P521", CertificateMagicNumberType.EcdhPublicP521 }
            };

        public static CngKey GetPublicKeyCNG(this X509Certificate2 certificate, CngProvider provider, CngAlgorithmGroup algorithmGroup = null)
        {
            CngKeyBlobFormat certificateFormat = null;
            byte[] certificateBlob = null;

            // With no group given, the group comes from the public key alone, since
            // GetAlgorithmGroup is called without fromPrivateKey.
            if (algorithmGroup == null)
            {
                algorithmGroup = certificate.GetAlgorithmGroup();
            }

            if (algorithmGroup == CngAlgorithmGroup.Rsa)
            {
                // Null when the RSA decode fails.
                certificateBlob = certificate.GetRSAPublicKeyBlob(out certificateFormat);
            }

            if (algorithmGroup == CngAlgorithmGroup.ECDiffieHellman ||
                algorithmGroup == CngAlgorithmGroup.ECDsa)
            {
                certificateBlob = GetECPublicKeyBlob(certificate, out certificateFormat, algorithmGroup);
            }
            // The blob format comes from the branch taken: GenericPublicBlob for RSA,
            // EccPublicBlob for EC.
            return CngKey.Import(certificateBlob, certificateFormat, provider);
        }

        public static string GetSigAlgOID(this X509Certificate2 caCert, CngAlgorithm hashAlg)
        {
            return CngAlgorithmExtensions.GetSigAlgOID(hashAlg, caCert.IsRSA());
        }

        public static bool IsRSA(this X509Certificate2 caCert)
        {
            return CngAlgorithmName.IsRSA(caCert.PublicKey.Oid.FriendlyName);
        }

        private static byte[] GetECPublicKeyBlob(this X509Certificate2 cert, out CngKeyBlobFormat format, CngAlgorithmGroup algGroup)
        {
            format = CngKeyBlobFormat.EccPublicBlob;
            var data = CreateECTypeLength(cert, algGroup);
            // An X.509 EC public key is a point that starts with a format byte; skipping it leaves
            // X and Y concatenated after the header, e.g. 64 bytes from a 65-byte P-256 point.
            data.AddRange(cert.PublicKey.EncodedKeyValue.RawData.Skip(1));
            return data.ToArray();
        }

        private static byte[] GetRSAPublicKeyBlob(this X509Certificate2 certificate, out CngKeyBlobFormat format)
        {
            format = CngKeyBlobFormat.GenericPublicBlob;
            if (certificate == null)
            {
                throw new ArgumentNullException("CERTIFICATE");
            }

            // Expected return from this method is an RSAPublicBlob
            var publicKeyInfo = certificate.PublicKey.EncodedKeyValue;
            // Calculate the decoded size of the PublicKeyInfo

            var structType = (uint)72;
            // The struct type is passed as a numeric pointer value, the way CryptDecodeObject
            // accepts its predefined types.
            var pStructType = new IntPtr(structType);
            // The output buffer is fixed at 4000 bytes; decodedSize passes that capacity in and
            // comes back as the number of bytes written.
            var buffer = Marshal.AllocHGlobal(4000);
            var publicKeyInfoEnc = Marshal.AllocHGlobal(publicKeyInfo.RawData.Length);
            // The encoded key is copied to unmanaged memory for the native decoder.
            Marshal.Copy(publicKeyInfo.RawData, 0, publicKeyInfoEnc, publicKeyInfo.RawData.Length);

            var decodedSize = (uint)4000;
            var pPublicKeyInfo = Crypt32.CryptDecodeObject(CryptEncodingFlags.X509_ASN_ENCODING, pStructType,
                publicKeyInfoEnc, publicKeyInfo.RawData.Length, CryptDecodeFlags.None, buffer, ref decodedSize);
            if (pPublicKeyInfo == false)
            {
                return null;
            }

            // pPublicKeyInfo has now the PublicKeyInfo as a byte pointer.
            var publicKeyInfoDecoded = new byte[decodedSize];
            // Only decodedSize bytes are copied, not the whole 4000-byte buffer.
            Marshal.Copy(buffer, publicKeyInfoDecoded, 0, publicKeyInfoDecoded.Length);
            Marshal.FreeHGlobal(buffer);
            Marshal.FreeHGlobal(publicKeyInfoEnc);

            return publicKeyInfoDecoded;
        }

        private static List<byte> CreateECTypeLength(this X509Certificate2 cert, CngAlgorithmGroup algGroup)
        {
            EllipticCurve ec = null;
            var keyAlg = cert.PublicKey.Oid.Value;
            // For the generic EC public key OID, the curve OID is read from the algorithm
            // parameters; otherwise the key OID itself is compared against the curve table.
            if (keyAlg == CryptoConstants.EccPublicKeyOid)
            {
                var asn1Params = new Asn1Stream(cert.GetKeyAlgorithmParameters(), 0, -1);
                keyAlg = asn1Params.ReadOID();
            }
            // The first curve with a matching OID wins.
            foreach (var ellipticCurve in EllipticCurve.EccCurves)
            {
                if (keyAlg == ellipticCurve.OID)
                {
                    ec = ellipticCurve;
                    break;
                }
            }
            // An unknown curve returns null and no header is built.
            if (ec == null)
            {
                return null;
            }

            CertificateMagicNumberType magicNumber = 0;
            var isEcDSA = algGroup == CngAlgorithmGroup.ECDsa;

            // Names such as "ECDSA_P256" map directly, and a miss leaves magicNumber at 0.
            if (!BCryptMagicPubKey.TryGetValue(cert.PublicKey.Oid.FriendlyName, out magicNumber))
            {
                // The friendly name "ECC" does not name a curve, so for a NIST P-256/384/521 curve
                // the magic is picked from the curve size and key group.
                if (cert.PublicKey.Oid.FriendlyName == "ECC" &&
                    (ec.OID == CryptoConstants.EccCurveP256Oid || ec.OID == CryptoConstants.EccCurveP384Oid || ec.OID == CryptoConstants.EccCurveP521Oid))
                {
                    // For example, a curve with KeySize 384 looks up "ECDSA_P384" for an ECDsa
                    // group and "ECDH_P384" otherwise.
                    if (isEcDSA)
                    {
                        BCryptMagicPubKey.TryGetValue("ECDSA_P" + ec.KeySize, out magicNumber);
                    }
                    else
                    {
                        BCryptMagicPubKey.TryGetValue("ECDH_P" + ec.KeySize, out magicNumber);
                    }
                }
            }

            // The value is still 0 when no lookup succeeded, e.g. for a curve outside
            // P-256/384/521, so the generic magic for the group is used.
            if (magicNumber == 0)
            {
                //force to generic ECC Public Key
                magicNumber = isEcDSA ? CertificateMagicNumberType.EcdsaPublicGeneric : CertificateMagicNumberType.EcdhPublicGeneric;
            }

            var magicNo = BitConverter.GetBytes((uint)magicNumber);
            // Blob header fields are little-endian, so on a big-endian host the bytes are
            // reversed.
            if (!BitConverter.IsLittleEndian)
            {
                magicNo = magicNo.Reverse().ToArray();
            }

            // The per-coordinate length for a 65-byte P-256 point is (65 - 1) / 2 = 32, written as
            // a four-byte int.
            var keyLength = BitConverter.GetBytes((cert.PublicKey.EncodedKeyValue.RawData.Length - 1) / 2);
            if (!BitConverter.IsLittleEndian)
            {
                keyLength = keyLength.Reverse().ToArray();
            }

            // The header is eight bytes: the magic number, then the length.
            var data = new List<byte>();
            data.AddRange(magicNo);
            data.AddRange(keyLength);
            return data;
        }

        /// <summary>
        /// Return the algorithm group of the certificate key
        /// </summary>
        /// <param name="cert">certificate</param>
        /// <param name="fromPrivateKey">read the group from the CNG private key first</param>
        /// <returns>CngAlgorithmGroup, default Rsa</returns>
        public static CngAlgorithmGroup GetAlgorithmGroup(this X509Certificate2 cert, bool fromPrivateKey = false)
        {
            // The private key is used only when asked for and when it is a CNG key; any failure
            // while opening it falls back to the public key checks below.
            if (fromPrivateKey && HasCngKey(cert))
            {
                try
                {
                    var key = GetCngPrivateKey(cert);
                    if (key != null)
                    {
                        return key.AlgorithmGroup;
                    }
                }
                catch { }
            }

            //There's more support for mapping RSA OIDs in the general case, so try that first:
            if (IsRSA(cert))
            {
                return CngAlgorithmGroup.Rsa;
            }


            var certAlgoFriendlyName = cert.PublicKey.Oid.FriendlyName;
            // Order matters: "ECC" is checked first and yields ECDsa, so a generic EC key name is
            // treated as ECDSA, never ECDH.
            if (certAlgoFriendlyName.Contains("ECC"))
            {
                // nCipher doesn't follow the MS hints and use ECC in the Key Attribute
                return CngAlgorithmGroup.ECDsa;
            }

            if (certAlgoFriendlyName.Contains("ECDSA"))
            {
                return CngAlgorithmGroup.ECDsa;
            }

            if (certAlgoFriendlyName.Contains("ECDH"))
            {
                return CngAlgorithmGroup.ECDiffieHellman;
            }

            // Names not recognised above default to Rsa.
            return CngAlgorithmGroup.Rsa;
        }

        /// <summary>
        /// Return key size on public key info structure
        /// </summary>
        /// <param name="cert">certificate</param>
        /// <param name="algGroup">Algorithm group</param>
        /// <returns>Key size</returns>
        public static int KeySizeFromCertificate(this X509Certificate2 cert, out CngAlgorithmGroup algGroup)
        {
            // algGroup stays Rsa for null and non-EC certificates, and a null certificate returns
            // -1.
            algGroup = CngAlgorithmGroup.Rsa;
            if (cert == null)
            {
                return -1;
            }

            var oid = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.All);


            var ret = 0;
            if (oid.Value == CryptoConstants.EccPublicKeyOid)
            {
                // The group is taken from the public key only.
                algGroup = cert.GetAlgorithmGroup(false);
                var asn1Params = new Asn1Stream(cert.GetKeyAlgorithmParameters(), 0, -1);
                var eccParameter = asn1Params.ReadOID();
                foreach (var ec in EllipticCurve.EccCurves)
                {
                    if (ec.OID == eccParameter)
                    {
                        // This is the curve's key size, e.g. 256 for P-256; if no curve matches,
                        // ret stays 0.
                        ret = (int)ec.KeySize;
                        break;
                    }
                }
            }
            else
            {
                try
                {
                    // A failure reading the key leaves the size at 0.
                    ret = cert.PublicKey.Key.KeySize;
                }
                catch { }
            }

            return ret;
        }

        public static string GetCertificateAlgorithm(this X509Certificate2 cert)
        {
            // A null certificate gives an empty string.
            if (cert == null)
            {
                return string.Empty;
            }

            CngAlgorithmGroup algGroup;
            var keyLength = cert.KeySizeFromCertificate(out algGroup);
            var oid = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.All);
            var name = oid.FriendlyName;
            if (oid.Value == CryptoConstants.EccPublicKeyOid)
            {
                var asn1Params = new Asn1Stream(cert.GetKeyAlgorithmParameters(), 0, -1);
                var eccParameter = asn1Params.ReadOID();
                foreach (var ec in EllipticCurve.EccCurves)
                {
                    if (ec.OID == eccParameter)
                    {
                        // EC names combine the group and the curve size, e.g. "ECDSA P256" or
                        // "ECDH P384"; if the group is neither, the OID friendly name is returned
                        // as is.
                        if (algGroup == CngAlgorithmGroup.ECDsa)
                        {
                            name = $"ECDSA P{ec.KeySize}";
                        }

                        if (algGroup == CngAlgorithmGroup.ECDiffieHellman)
                        {
                            name = $"ECDH P{ec.KeySize}";
                        }

                        return name;
                    }
                }
            }
            else
            {
                // Other keys get the friendly name plus the size, e.g. "RSA 2048".
                return $"{name} {keyLength}";
            }

            // Reached only for an EC key whose curve is not in the table.
            return string.Empty;
        }

        [SecurityCritical]
        [SecuritySafeCritical]
        public static bool HasCngKey(this X509Certificate2 certificate)
        {
            GC.KeepAlive(certificate);
            // The duplicated context is disposed at the end of the using block.
            using (var certContext = Crypt32.CertDuplicateCertificateContext(certificate.Handle))
            {
                if (certContext.HasCertificateProperty(CertificateProperty.KeyProvInfo))
                {
                    var prov = certContext.GetCertificateProperty<CryptKeyProvInfo>(CertificateProperty.KeyProvInfo);
                    // A zero provider type in the key provider info marks a CNG key rather than a
                    // CryptoAPI CSP key.
                    return prov.dwProvType == 0;
                }

                return false;
            }
        }

        [SecurityCritical]
        public static CngKey GetCngPrivateKey(this X509Certificate2 certificate)
        {
            // Returns null when there is no private key or it is not a CNG key.
            if (!certificate.HasPrivateKey || !certificate.HasCngKey())
            {
                return null;
            }

            GC.KeepAlive(certificate);
            using (var certContext = Crypt32.CertDuplicateCertificateContext(certificate.Handle))
            {
                using (var handle = certContext.AcquireCngPrivateKey())
                {
                    // The unrestricted assert lets the permission demands made while opening the
                    // key succeed under code access security.
                    new PermissionSet(PermissionState.Unrestricted).Assert();
                    return CngKey.Open(handle, CngKeyHandleOpenOptions.None);
                }
            }
        }
    }
}
