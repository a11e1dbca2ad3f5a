/*
 * Maps CNG hash algorithms to signature algorithm OID strings. It also tests a CngAlgorithm by
 * handing its algorithm name string to the matching CngAlgorithmName check.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    using AlgorithmNames = Garnerex.DormeTra.ConfigManager.Shared.Constants.CngAlgorithmName;
    using Garnerex.DormeTra.ConfigManager.Shared.Constants;
    using System.Security.Cryptography;

    public static class CngAlgorithmExtensions
    {

        /// <summary>
        /// The OID depends on key family and hash. isRSA true picks the RSA set and false picks the
        /// ECDSA set. Within each set, SHA-1, SHA-256, SHA-384 and SHA-512 are matched by equality
        /// with the CngAlgorithm statics.
        /// </summary>
        public static string GetSigAlgOID(this CngAlgorithm algorithm, bool isRSA)
        {
            if (isRSA)
            {
                if (algorithm == CngAlgorithm.Sha1) return CryptoConstants.RsaSha1Oid; 
                if (algorithm == CngAlgorithm.Sha256) return CryptoConstants.RsaSha256Oid;
                if (algorithm == CngAlgorithm.Sha384) return CryptoConstants.RsaSha384Oid;
                if (algorithm == CngAlgorithm.Sha512) return CryptoConstants.RsaSha512Oid;
            }
            else
            {
                if (algorithm == CngAlgorithm.Sha1) return CryptoConstants.EcdsaSha1Oid;
                if (algorithm == CngAlgorithm.Sha256) return CryptoConstants.EcdsaSha256Oid;
                if (algorithm == CngAlgorithm.Sha384) return CryptoConstants.EcdsaSha384Oid;
                if (algorithm == CngAlgorithm.Sha512) return CryptoConstants.EcdsaSha512Oid;
            }

            // Any other hash, such as CngAlgorithm.MD5, ends here for both families. So a call
            // with isRSA false and MD5 returns the RSA SHA-256 OID.
            return CryptoConstants.RsaSha256Oid; // Default sha256WithRSAEncryption
        }

        /// <summary>
        /// Each predicate compares only the algorithm's name string, so two CngAlgorithm instances
        /// with equal names give the same answer.
        /// </summary>
        public static bool IsDSA(this CngAlgorithm algorithm) => AlgorithmNames.IsDSA(algorithm.Algorithm);

        public static bool IsE(this CngAlgorithm algorithm) => AlgorithmNames.IsEC(algorithm.Algorithm);

        public static bool IsECDH(this CngAlgorithm algorithm) => AlgorithmNames.IsECDH(algorithm.Algorithm);

        public static bool IsECDSA(this CngAlgorithm algorithm) => AlgorithmNames.IsECDSA(algorithm.Algorithm);

        public static bool IsMD5(this CngAlgorithm algorithm) => AlgorithmNames.IsMD5(algorithm.Algorithm);

        public static bool IsRSA(this CngAlgorithm algorithm) => AlgorithmNames.IsRSA(algorithm.Algorithm);

        public static bool IsSHA(this CngAlgorithm algorithm) => AlgorithmNames.IsSHA(algorithm.Algorithm);
    }
}
