namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    using AlgorithmNames = Garnerex.DormeTra.ConfigManager.Shared.Constants.CngAlgorithmName;
    using System.Security.Cryptography;

    public static class CngAlgorithmExtensions
    {

        /// <summary>
        /// Only SHA1 to SHA512 are mapped. Any other hash, including MD5, returns
        /// sha256WithRSAEncryption even for EC keys.
        /// </summary>
        public static string GetSigAlgOID(this CngAlgorithm algorithm, bool isRSA)
        {
            if (isRSA)
            {
                if (algorithm == CngAlgorithm.Sha1) return "1.2.840.113549.1.1.5"; 
                if (algorithm == CngAlgorithm.Sha256) return "1.2.840.113549.1.1.11";
                if (algorithm == CngAlgorithm.Sha384) return "1.2.840.113549.1.1.12";
                if (algorithm == CngAlgorithm.Sha512) return "1.2.840.113549.1.1.13";
            }
            else
            {
                // Gives ECDSA signature OIDs for every non-RSA key.
                if (algorithm == CngAlgorithm.Sha1) return "1.2.840.10045.4.1";
                if (algorithm == CngAlgorithm.Sha256) return "1.2.840.10045.4.3.2";
                if (algorithm == CngAlgorithm.Sha384) return "1.2.840.10045.4.3.3";
                if (algorithm == CngAlgorithm.Sha512) return "1.2.840.10045.4.3.4";
            }

            return "1.2.840.113549.1.1.11"; // Default sha256WithRSAEncryption
        }

        /// <summary>
        /// Each check tests the algorithm name through the shared CngAlgorithmName helpers.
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
