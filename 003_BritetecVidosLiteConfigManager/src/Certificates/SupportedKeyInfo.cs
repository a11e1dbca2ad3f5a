/*
 * Lists the signing key algorithms and sizes that a CNG key storage provider can create, and
 * derives matching identifiers and display names from certificates. GetSupportedKeys opens the
 * provider with an optional reader name and asks it for its signature algorithms. For each one it
 * creates a temporary key to read the Lengths property, then expands the minimum, maximum and
 * increment into one entry per size. The temporary key is deleted again when TmpCngKey is
 * disposed. The certificate helpers find an elliptic-curve key's size through its curve OID in
 * CngHelper.eccCurves, and read other key sizes from the public key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class SupportedKeyInfo
    {
        /// <summary>
        /// ID has the form algorithm_bits, built by FormatKey; name appends the size only for RSA.
        /// </summary>
        public string ID;
        public string algorithm;
        public int bits;
        public string name;

        private const string DSA = "DSA";
        private const string ECDSA = "ECDSA";
        private const string RSA = "RSA";

        public static string FormatKey(string alg, string length)
        {
            // For example, FormatKey("RSA", "2048") gives "RSA_2048".
            return String.Format("{0}_{1}", alg, length);
        }

        public static List<SupportedKeyInfo> GetSupportedKeys(string keyStorageProviderName, string reader = null)
        {
            byte[] bReader = CngHelper.GetReaderAsByteArray(reader);

            using (var s = new CngHelper.CngProv(keyStorageProviderName, bReader))
            {
                List<SupportedKeyInfo> keys = new List<SupportedKeyInfo>();
                // A null provider handle yields an empty list.
                if (s.safeHandle == null) return keys;
                var algNames = CngHelper.GetSupportedAlgorithm(s.safeHandle, Crypto.NCRYPT_ALGORITHM_OPERATION.NCRYPT_SIGNATURE_OPERATION);
                foreach (var algName in algNames)
                {
                    // Names starting with DSA and the bare name ECDSA are left out; names that
                    // only begin with ECDSA, such as curve-specific ones, are kept.
                    if (algName.StartsWith(DSA) || algName == ECDSA)
                    {
                        continue;
                    }

                    bool isRSA = (algName == RSA);

                    // A throwaway persisted key with a random GUID name exists only so its Lengths
                    // property can be read; disposing it deletes the key.
                    using (var safeKeyProvider = new TmpCngKey(s.safeHandle, Guid.NewGuid().ToString(), algName))
                    {
                        // An algorithm whose key cannot be created is skipped.
                        if (safeKeyProvider.handle.IsInvalid)
                        {
                            continue;
                        }

                        try
                        {
                            using (var key = CngKey.Open(safeKeyProvider.handle, CngKeyHandleOpenOptions.None))
                            {
                                // Lengths is the NCRYPT_SUPPORTED_LENGTHS structure of
                                // little-endian 32-bit values: minimum at bytes 0–3, maximum at
                                // 4–7, increment at 8–11. Only the low two bytes of each value are
                                // read.
                                var prop = key.GetProperty("Lengths", CngPropertyOptions.None);
                                var lengths = prop.GetValue();
                                int minSize = 0;
                                int maxSize = 0;
                                int incSize = 0;
                                if (lengths != null)
                                {
                                    // Example: byte 0 = 0x00 and byte 1 = 0x08 give (0x08 << 8) |
                                    // 0x00 = 2048.
                                    if (lengths.Length > 1)
                                        minSize = (lengths[1] << 8) | lengths[0];
                                    // When there is no maximum, it equals the minimum, so exactly
                                    // one size is produced.
                                    if (lengths.Length > 4)
                                        maxSize = (lengths[5] << 8) | lengths[4];
                                    else
                                        maxSize = minSize;

                                    if (lengths.Length > 8)
                                        incSize = (lengths[9] << 8) | lengths[8];
                                }

                                // With no reader given, RSA gets a floor of 2048 bits; with a
                                // reader, the provider's own minimum stands.
                                if (isRSA && String.IsNullOrEmpty(reader) && (minSize < 2048))
                                    minSize = 2048;

                                var keysize = minSize;
                                // Example: RSA with minimum 512 raised to 2048, maximum 16384 and
                                // increment 8 gives 2048, 4096, 8192 and 16384. An increment of 0
                                // stops after the minimum for any algorithm, RSA included.
                                while (keysize <= maxSize)
                                {
                                    var keyName = algName;
                                    if (isRSA)
                                        keyName = keyName + " " + keysize.ToString();

                                    var supportedKey = new SupportedKeyInfo() { ID = SupportedKeyInfo.FormatKey(algName, keysize.ToString()), algorithm = algName, bits = keysize, name = keyName };
                                    keys.Add(supportedKey);

                                    // RSA requires key sizes to be successively increased by power of 2 (512, 1024, 2048)
                                    if (isRSA)
                                        keysize <<= 1;
                                    else
                                        keysize += incSize;
                                    if (incSize == 0)   // enumerated
                                        break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A failure opening the key or reading its Lengths skips this
                            // algorithm and moves on to the next.
                            continue;    //skip this algorithm
                        }

                    }
                }

                return keys;
            }
        }

        /// <summary>
        /// Gets the key size of an X509Certificate2
        /// </summary>
        public static int KeySizeFromCertificate(X509Certificate2 cert, out CngAlgorithmGroup algGroup)
        {
            // algGroup stays Rsa unless the key is elliptic-curve. A null certificate returns -1,
            // while an unlisted curve or an unreadable public key returns 0.
            algGroup = CngAlgorithmGroup.Rsa;
            if (cert == null) return -1;
            var sigAlgorithm = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.All);
            string friendlyName = sigAlgorithm.FriendlyName;
            int keysize = 0;
            if (sigAlgorithm.Value == CryptoConstants.EccPublicKeyOid)
            {
                algGroup = Crypto.GetAlgorithmGroup(cert);
                // For elliptic-curve keys, the size comes from the curve OID in the key
                // parameters, not from the public key object.
                var params1 = new Asn1Stream(cert.GetKeyAlgorithmParameters());
                string oidvalue = params1.ReadOID();

                foreach (var ecc in CngHelper.eccCurves)
                {
                    if (ecc.OID == oidvalue)
                    {
                        if (algGroup == CngAlgorithmGroup.ECDsa)
                            friendlyName = "ECDSA_P" + ecc.KeySize;
                        if (algGroup == CngAlgorithmGroup.ECDiffieHellman)
                            friendlyName = "ECDH_P" + ecc.KeySize;

                        keysize = (int)ecc.KeySize;
                        break;
                    }
                }
            }
            else
            {
                try
                {
                    keysize = cert.PublicKey.Key.KeySize;
                }
                catch { }
            }
            return keysize;
        }

        public static string KeyIDFromCertificate(X509Certificate2 cert)
        {
            if (cert == null) return String.Empty;

            // Builds friendlyName_size. An ECDSA key on a listed 256-bit curve gives
            // "ECDSA_P256_256", and other keys give the OID's friendly name plus the size, such as
            // "_2048". An unlisted curve keeps the OID name with "_0".
            var sigAlgorithm = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.All);
            string friendlyName = sigAlgorithm.FriendlyName;
            uint keysize = 0;
            if (sigAlgorithm.Value == CryptoConstants.EccPublicKeyOid)
            {
                var algGroup = Crypto.GetAlgorithmGroup(cert);
                var params1 = new Asn1Stream(cert.GetKeyAlgorithmParameters());
                string oidvalue = params1.ReadOID();

                foreach (var ecc in CngHelper.eccCurves)
                    if (ecc.OID == oidvalue)
                    {
                        if (algGroup == CngAlgorithmGroup.ECDsa)
                            friendlyName = "ECDSA_P" + ecc.KeySize;
                        if (algGroup == CngAlgorithmGroup.ECDiffieHellman)
                            friendlyName = "ECDH_P" + ecc.KeySize;

                        keysize = ecc.KeySize;
                        break;
                    }
                return String.Format("{0}_{1}", friendlyName, keysize);
            }
            else
            {
                try
                {
                    keysize = (uint)cert.PublicKey.Key.KeySize;
                }
                catch { }
                return String.Format("{0}_{1}", friendlyName, keysize);
            }
        }

        public static string GetCertAlg(X509Certificate2 cert)
        {
            if (cert == null) return String.Empty;

            // Display form with a space instead of an underscore: "ECDSA P256" for a listed curve,
            // or the friendly name followed by the size, such as " 2048", for other keys.
            var sigAlgorithm = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.All);
            string friendlyName = sigAlgorithm.FriendlyName;
            uint keysize = 0;
            if (sigAlgorithm.Value == CryptoConstants.EccPublicKeyOid)
            {
                var algGroup = Crypto.GetAlgorithmGroup(cert);
                var params1 = new Asn1Stream(cert.GetKeyAlgorithmParameters());
                string oidvalue = params1.ReadOID();

                foreach (var ecc in CngHelper.eccCurves)
                    if (ecc.OID == oidvalue)
                    {
                        if (algGroup == CngAlgorithmGroup.ECDsa)
                            friendlyName = "ECDSA P" + ecc.KeySize;
                        if (algGroup == CngAlgorithmGroup.ECDiffieHellman)
                            friendlyName = "ECDH P" + ecc.KeySize;

                        return friendlyName;
                    }
            }
            else
            {
                try
                {
                    keysize = (uint)cert.PublicKey.Key.KeySize;
                }
                catch { }
                return String.Format("{0} {1}", friendlyName, keysize);
            }
            // Reached only for an elliptic-curve key whose curve OID is not in the list.
            return String.Empty;
        }

    }   //  SupportedKeyInfo
}
