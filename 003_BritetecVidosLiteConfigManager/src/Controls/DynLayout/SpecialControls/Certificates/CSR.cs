/*
 * Builds a PKCS#10 certificate signing request for a CNG key. RequestInfo assembles the request
 * body from three parts: a version, the subject name encoded by CertStrToNameW, and a public-key
 * block exported through CryptExportPublicKeyInfoEx. GetCSR snapshots those bytes and signs them
 * with Crypto.Sign, then appends the signature algorithm and the signature. Each native call is
 * made twice: first with a null buffer to learn the size, then again into a buffer of that size.
 * Asn1Stream does the DER framing, and the Crypto helpers pick OIDs and produce signatures.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using Britetec.VidosLite.ConfigManager.Certificates;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates
{
    /// <summary>
    /// All of the work is done by static methods, and the private constructor keeps the class from
    /// being instantiated elsewhere.
    /// </summary>
    public class CSR
    {
        public string Base64CSR = string.Empty;

        private CSR() { }

        /* Wrap crypto api functions */
        [DllImport("crypt32.dll",
            EntryPoint = "CryptExportPublicKeyInfoEx",
            SetLastError = true)]
        public static extern Boolean CryptExportPublicKeyInfoEx(IntPtr hCryptProvOrNCryptKey,
                                                               UInt32 dwKeySpec,
                                                               UInt32 dwCertEncodingType,
                                                               String pxzPublicKeyObjId,
                                                               UInt32 dwFlags,
                                                               IntPtr pvAuxInfo,
                                                               IntPtr pInfo,
                                                               ref UInt32 pcbInfo);

        /// <summary>
        /// The P/Invoke signature marshals the signature algorithm by value and returns the encoded
        /// output through an out byte array.
        /// </summary>
        [DllImport("crypt32.dll",
            EntryPoint = "CryptSignAndEncodeCertificate",
            CharSet = CharSet.Auto,
            SetLastError = true)]
        public static extern Boolean CryptSignAndEncodeCertificate(IntPtr hCryptProvOrNCryptKey,
                                             UInt32 dwKeySpec,
                                             UInt32 dwCertEncodingType,
                                             [MarshalAs(UnmanagedType.LPStr)]string lpszStructType,
                                             IntPtr pvStructInfo,
                                             CRYPT_ALGORITHM_IDENTIFIER pSignatureAlgorithm,
                                             IntPtr pvHashAuxInfo,
                                             out byte[] pbEncoded,
                                             ref UInt32 pcbEncoded);

        /// <summary>
        /// Three name-parsing entry points are declared; GetASN1FromCerName calls only the W
        /// variant, which passes the name as UTF-16.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertStrToName", SetLastError = true)]
        public static extern bool CertStrToName(uint dwCertEncodingType,
                                                                 string pszX500,
                                                                 uint dwStrType,
                                                                 IntPtr pvReserved,
                                                                 byte[] pbEncoded,
                                                                 ref uint pcbEncoded,
                                                                 StringBuilder ppszError);
        [DllImport("crypt32.dll", EntryPoint = "CertStrToNameA", SetLastError = true)]
        public static extern bool CertStrToNameA(uint dwCertEncodingType,
                                                 string pszX500,
                                                 uint dwStrType,
                                                 IntPtr pvReserved,
                                                 byte[] pbEncoded,
                                                 ref uint pcbEncoded,
                                                 StringBuilder ppszError);

        [DllImport("crypt32.dll", EntryPoint = "CertStrToNameW", SetLastError = true)]
        public static extern bool CertStrToNameW(uint dwCertEncodingType,
                                                 [MarshalAs(UnmanagedType.LPWStr)]string pszX500,
                                                 uint dwStrType,
                                                 IntPtr pvReserved,
                                                 byte[] pbEncoded,
                                                 ref uint pcbEncoded,
                                                 StringBuilder ppszError);

        /* Wrap crypto api struct */

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            /// <summary>
            /// The OID is marshalled as a pointer to an ANSI string, matching the native char
            /// pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            /// <summary>
            /// cbData and pbData describe the algorithm parameters blob.
            /// </summary>
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// Sequential layout mirrors the native structure, so Marshal.PtrToStructure can read the
        /// buffer that CryptExportPublicKeyInfoEx fills; the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_PUBLIC_KEY_INFO
        {
            public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            public CRYPT_BIT_BLOB PublicKey;
        }

        /// <summary>
        /// cUnusedBits gives the padding bits in the last byte of the bit string that pbData points
        /// to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_BIT_BLOB
        {
            public UInt32 cbData;
            public IntPtr pbData;
            public UInt32 cUnusedBits;
        }

        const UInt32 AT_KEYEXCHANGE = 0x00000001;
        const UInt32 AT_SIGNATURE = 0x00000002;

        /// <summary>
        /// Only X509_ASN_ENCODING is passed to the native calls in this class.
        /// </summary>
        const UInt32 X509_ASN_ENCODING = 0x00000001;
        const UInt32 PKCS_7_ASN_ENCODING = 0x00010000;

        //Match to your flag as needed

        const UInt32 CERT_SIMPLE_NAME_STR = 1;
        /// <summary>
        /// GetASN1FromCerName ORs these together: 2 | 3 is 3, and with the T61 and UTF-8 flags
        /// (0x00020000 | 0x00040000) the dwStrType becomes 0x00060003.
        /// </summary>
        const UInt32 CERT_OID_NAME_STR = 2;
        const UInt32 CERT_X500_NAME_STR = 3;
        const UInt32 CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG = 0x00020000;
        const UInt32 CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG = 0x00040000;
        const UInt32 CERT_NAME_STR_FORCE_UTF8_DIR_STR_FLAG = 0x00080000;

        /* Request V1, PKCS#10 */
        const UInt32 CERT_REQUEST_V1 = 0;

        /// <summary>
        /// Returns only the raw public-key bits from the exported CERT_PUBLIC_KEY_INFO, without the
        /// algorithm identifier. It returns null if either export call fails.
        /// </summary>
        public static byte[] PublicKeyInfoBytes(CngKey key)
        {
            byte[] info = null;
            // The OID is looked up from the CNG algorithm name in the public-key-algorithm group
            // and is passed to the export call as its dotted string.
            Oid pKeyAlgOid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);


            // Passing a null buffer together with pcb = 0 makes the first call report the required
            // byte count in pcb.
            UInt32 pcb = 0;

            //First - get structure size via special call of CryptExportPublicKeyInfoEx
            if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(),
                                  AT_KEYEXCHANGE,
                                  X509_ASN_ENCODING,
                                  pKeyAlgOid.Value,
                                  0,
                                  IntPtr.Zero,
                                  IntPtr.Zero,
                                  ref pcb))
            {
                //Allocate memory to store actual structure
                IntPtr pInfo = Marshal.AllocHGlobal((Int32)pcb);

                //Repeat call to obtain key info
                if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(),
                                  AT_KEYEXCHANGE,
                                  X509_ASN_ENCODING,
                                  pKeyAlgOid.Value,
                                  0,
                                  IntPtr.Zero,
                                  pInfo,
                                  ref pcb))
                {
                    // PublicKey.pbData points into the pInfo allocation, so the bytes must be
                    // copied out before the buffer is freed below.
                    CERT_PUBLIC_KEY_INFO PublicKey = (CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(pInfo, typeof(CERT_PUBLIC_KEY_INFO));

                    info = new byte[PublicKey.PublicKey.cbData];

                    Marshal.Copy(PublicKey.PublicKey.pbData, info, 0, info.Length);
                }

                // The buffer is freed whether or not the second call succeeded.
                if (pInfo != IntPtr.Zero) Marshal.FreeHGlobal(pInfo);
            }

            return info;
        }

        private static Asn1Stream PublicKeyInfo(CngKey key, string name)
        {
            // The capacity is an initial size derived from the key: a 2048-bit key gives 2048 / 8
            // + 128 = 384.
            Asn1Stream keyinfo = new Asn1Stream(key.KeySize / 8 + 128);

            Oid pKeyAlgOid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);
            // For elliptic-curve keys two OIDs are written: CryptoConstants.EccPublicKeyOid,
            // followed by the OID derived from the key's algorithm name. Every other algorithm
            // writes a single OID.
            if (key.AlgorithmGroup == CngAlgorithmGroup.ECDsa || key.AlgorithmGroup == CngAlgorithmGroup.ECDiffieHellman)
                keyinfo.WriteOid(new string[] { CryptoConstants.EccPublicKeyOid, pKeyAlgOid.Value });
            else
                keyinfo.WriteOid(pKeyAlgOid.Value, true, false);


            // The export here follows the same two-call sequence as PublicKeyInfoBytes. If export
            // fails, the returned stream holds only the algorithm identifier and no key bit
            // string.
            UInt32 pcb = 0;

            //First - get structure size via special call of CryptExportPublicKeyInfoEx
            if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(),
                                  AT_KEYEXCHANGE,
                                  X509_ASN_ENCODING,
                                  pKeyAlgOid.Value,
                                  0,
                                  IntPtr.Zero,
                                  IntPtr.Zero,
                                  ref pcb))
            {
                //Allocate memory to store actual structure
                IntPtr pInfo = Marshal.AllocHGlobal((Int32)pcb);

                //Repeat call to obtain key info
                if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(),
                                  AT_KEYEXCHANGE,
                                  X509_ASN_ENCODING,
                                  pKeyAlgOid.Value,
                                  0,
                                  IntPtr.Zero,
                                  pInfo,
                                  ref pcb))
                {
                    CERT_PUBLIC_KEY_INFO PublicKey = (CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(pInfo, typeof(CERT_PUBLIC_KEY_INFO));

                    byte[] bytesInfo = new byte[PublicKey.PublicKey.cbData];

                    Marshal.Copy(PublicKey.PublicKey.pbData, bytesInfo, 0, bytesInfo.Length);

                    keyinfo.WriteBitstream(bytesInfo);
                }

                if (pInfo != IntPtr.Zero) Marshal.FreeHGlobal(pInfo);
            }

            return keyinfo;
        }

        /// <summary>
        /// The fields are written in the order PKCS#10 requires for CertificationRequestInfo:
        /// version, subject, subject public key info, attributes.
        /// </summary>
        private static Asn1Stream RequestInfo(CngKey key, string certName)
        {
            Asn1Stream s = new Asn1Stream(8192);

            // CERT_REQUEST_V1 is 0, so the version integer is built from four zero bytes.
            s.WriteInt(BitConverter.GetBytes(CERT_REQUEST_V1));
            // The subject name bytes are already DER-encoded by CertStrToNameW, so they are
            // written raw without further framing.
            s.WriteRaw(CSR.GetASN1FromCerName(certName));
            s.Write(PublicKeyInfo(key, certName));
            // The bytes A0 00 form an empty context-specific [0] element, which is the attributes
            // set with no attributes in it.
            s.WriteRaw(new byte[] { 0xA0, 0 });

            return s;
        }

        private static Asn1Stream SignatureAlg(CngKey key, CngAlgorithm hashAlg)
        {
            Asn1Stream s = new Asn1Stream();

            // The key is treated as RSA when its CNG algorithm name contains "RSA"; GetCSR uses
            // the same test to choose the signature encoding.
            bool isRsa = key.Algorithm.Algorithm.Contains("RSA");

            string oid = Crypto.GetSigAlgOID(isRsa, hashAlg);

            // The second WriteOid flag differs between RSA and non-RSA keys; the third flag is set
            // in both cases.
            if (isRsa)
                s.WriteOid(oid, true, true);
            else
                s.WriteOid(oid, false, true);

            return s;
        }

        /// <returns>ASN.1 DER-encoded CSR sctructure(PKCS#10)</returns>
        public static byte[] GetCSR(CngKey key, string certName, CngAlgorithm hashAlg)
        {
            // The result is the request info, then the signature algorithm, then the signature,
            // all written into one stream.
            byte[] csr = null;

            Asn1Stream s = new Asn1Stream(8192);

            s.Write(RequestInfo(key, certName));

            // The snapshot taken here holds only the request-info bytes, and these are exactly
            // what gets signed; taking it after the next write would sign the algorithm identifier
            // too.
            byte[] ri = s.ToArray();

            s.WriteRaw(SignatureAlg(key, hashAlg).ToInnerArray());

            byte[] signature = Crypto.Sign(key, ri, hashAlg);

            // If Crypto.Sign returns null, the returned bytes end after the signature algorithm
            // and carry no signature.
            if (signature != null)
            {
                // RSA signatures are stored directly as a bit string, while other key types go
                // through Crypto.WriteECSignature.
                if (key.Algorithm.Algorithm.Contains("RSA"))
                    s.WriteBitstream(signature);
                else
                    Crypto.WriteECSignature(s, signature);
            }

            csr = s.ToArray();
            return csr;
        }


        /// <summary>
        /// Turns an X.500 name string into DER-encoded Name bytes. It returns null when the size
        /// query fails; the result of the second call is not checked.
        /// </summary>
        static byte[] GetASN1FromCerName(string certName)
        {
            byte[] outputBuffer = null;
            uint size = 0;

            //First - we determine the size of byte array that will be needed to store ASN1 from string
            if (CertStrToNameW(X509_ASN_ENCODING, 
                                             certName, 
                                             (CERT_OID_NAME_STR | CERT_X500_NAME_STR | CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG | CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG),
                                             IntPtr.Zero,
                                             outputBuffer,
                                             ref size,
                                             null))
            {
                //Allocate memory for the output array and get byte array from string
                outputBuffer = new byte[(int)size];
                // The second call repeats the same flags, now with a buffer of the size reported
                // by the first call.
                CertStrToNameW(X509_ASN_ENCODING,
                                 certName,
                                 (CERT_OID_NAME_STR | CERT_X500_NAME_STR | CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG | CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG),
                                 IntPtr.Zero,
                                 outputBuffer,
                                 ref size,
                                 null);
            }

            return outputBuffer;
        }
    }
}
