/*
 * Collects the constants for certificate and key work: numeric flags in the form the Windows
 * crypto APIs take, OIDs as dotted strings, certificate store and key storage provider names, and
 * PEM armor lines. The PEM lines are built from smaller pieces by constant concatenation, so
 * BeginCert reads -----BEGIN CERTIFICATE----- and EndRsaPrivKey reads -----END RSA PRIVATE
 * KEY-----.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Constants
{
    public static class CryptoConstants
    {
        public const uint CertRequestV1 = 0;
        public const uint AtKeyExchange = 1;
        public const uint AtSignature = 2;

        /// <summary>
        /// These encoding types are separate bits, so both together are 0x00010001.
        /// </summary>
        public const uint X509AsnEncoding = 0x00000001;
        public const uint Pkcs7AsnEncoding = 0x00010000;

        public const int CryptSignatureOperation = 0x00000010;

        /// <summary>
        /// Key container flag bits. CryptSilent and CryptSilentFlag hold the same 0x40, typed as
        /// uint and int for APIs declared either way.
        /// </summary>
        public const uint CryptMachineKeyset = 0x00000020;
        public const uint CryptSilent = 0x00000040;

        public const int CryptSilentFlag = 0x00000040;

        #region Windows strings

        public const string Prime840Id = "3B-7F-96-00-00-80-31-80-65-B0-85-03-00-EF-12-0F-FE-82-90-00";

        #region OIDs

        public const string SubjectKeyIdentifierOid = "2.5.29.14";
        public const string KeyUsageOid = "2.5.29.15";
        public const string SanOid = "2.5.29.17";
        public const string BasicConstraintsOid = "2.5.29.19";
        public const string ExtendedKeyUsageOid = "2.5.29.37";
        /// <summary>
        /// The PKCS #9 extensionRequest attribute, which carries requested extensions inside a
        /// certificate request.
        /// </summary>
        public const string ExtensionRequestOid = "1.2.840.113549.1.9.14";
        public const string Asn1ExtensionOid = "1.3.6.1.4.1.3967.20.1";
        /// <summary>
        /// id-ecPublicKey, the algorithm of an EC public key; the curve OIDs below name its
        /// parameters.
        /// </summary>
        public const string EccPublicKeyOid = "1.2.840.10045.2.1";
        public const string EccCurveP256Oid = "1.2.840.10045.3.1.7";
        public const string EccCurveP384Oid = "1.3.132.0.34";
        public const string EccCurveP521Oid = "1.3.132.0.35";
        public const string EcdsaSha1Oid = "1.2.840.10045.4.1";
        public const string EcdsaSha256Oid = "1.2.840.10045.4.3.2";
        public const string EcdsaSha384Oid = "1.2.840.10045.4.3.3";
        public const string EcdsaSha512Oid = "1.2.840.10045.4.3.4";
        public const string RsaSha1Oid = "1.2.840.113549.1.1.5";
        public const string RsaSha256Oid = "1.2.840.113549.1.1.11";
        public const string RsaSha384Oid = "1.2.840.113549.1.1.12";
        public const string RsaSha512Oid = "1.2.840.113549.1.1.13";
        #endregion OIDS

        public const string TargetAll = "All";
        /// <summary>
        /// Ends in a backslash so a file name can be appended directly.
        /// </summary>
        public const string DefaultCertificatesPath = @"C:\ProgramData\Ixdalin\Certificates\";

        /// <summary>
        /// Store location and store name joined by an underscore.
        /// </summary>
        public const string StoreTargetCurrentUser = "CurrentUser_My";
        public const string StoreTargetLocalMachine = "LocalMachine_My";

        /// <summary>
        /// Provider names are looked up by string, so they must match the names Windows registers
        /// exactly.
        /// </summary>
        public const string MicrosoftSoftwareKeyStorageProvider = "Microsoft Software Key Storage Provider";
        public const string MicrosoftSmartCardKeyStorageProvider = "Microsoft Smart Card Key Storage Provider";
        public const string MicrosoftPlatformCryptoProvider = "Microsoft Platform Crypto Provider";
        #endregion Windows strings

        public const string Splitter = "-----";
        public const string Begin = Splitter + "BEGIN ";
        public const string End = Splitter + "END ";
        public const string Rsa = "RSA ";
        public const string Certificate = "CERTIFICATE";
        public const string Request = "REQUEST";
        public const string PrivKey = "PRIVATE KEY";
        public const string Encrypted = "ENCRYPTED";

        public const string BeginPrivKey = Begin + PrivKey + Splitter;
        public const string EndPrivKey = End + PrivKey + Splitter;
        public const string BeginRsaPrivKey = Begin + Rsa + PrivKey + Splitter;
        public const string EndRsaPrivKey = End + Rsa + PrivKey + Splitter;
        public const string BeginCert = Begin + Certificate + Splitter;
        public const string EndCert = End + Certificate + Splitter;
    }
}
