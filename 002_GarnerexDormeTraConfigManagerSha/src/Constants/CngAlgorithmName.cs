namespace Garnerex.DormeTra.ConfigManager.Shared.Constants
{
    /// <summary> CngAlgorithmName, cryptography algorithm names </summary>
    public static class CngAlgorithmName
    {
        /// <summary> Represents a digital signature algorithm. </summary>
        public const string DSA = "DSA";

        /// <summary> Represents an elliptic curve (EC) algorithm. </summary>
        public const string EC = "EC";

        /// <summary> Represents a EC Diffie-Hellman algorithm. </summary>
        public const string ECDH = "ECDH";

        /// <summary> Represents an EC digital signature algorithm (DSA). </summary>
        public const string ECDSA = "ECDSA";

        /// <summary> Represents a hash algorithm that produces 128-bit hash values. </summary>
        public const string MD5 = "MD5";

        /// <summary> Represents an asymmetric algorithm. </summary>
        public const string RSA = "RSA";

        /// <summary> Represents the SHA (Secure Hash Algorithm) algorithm. </summary>
        public const string SHA = "SHA";

        /// <summary> .Net Framework Implementation: 'private static bool IsDSA' </summary>
        public static bool IsDSA(string algorithm)
        {
            // Contains matches "ECDSA" as well, so an ECDSA name passes both IsDSA and IsECDSA.
            // Callers that need to tell them apart must check IsECDSA first. A null name throws.
            return (algorithm.ToUpperInvariant().Contains(DSA));
        }

        /// <summary> .Net Framework Implementation: 'private static bool IsEC' </summary>
        public static bool IsEC(string algorithm)
        {
            // StartsWith is used, so "ECDH" and "ECDSA" names also count as EC. Only the start of
            // the upper-cased name is checked.
            return (algorithm.ToUpperInvariant().StartsWith(EC));
        }

        /// <summary> .Net Framework Implementation: 'private static bool IsECDH' </summary>
        public static bool IsECDH(string algorithm)
        {
            return (algorithm.ToUpperInvariant().Contains(ECDH));
        }

        /// <summary> .Net Framework Implementation: 'private static bool IsECDSA' </summary>
        public static bool IsECDSA(string algorithm)
        {
            return (algorithm.ToUpperInvariant().Contains(ECDSA));
        }

        /// <summary> .Net Framework Implementation: 'internal static bool IsMD5' </summary>
        public static bool IsMD5(string algorithm)
        {
            return (algorithm.ToUpperInvariant().Contains(MD5));
        }

        /// <summary> .Net Framework Implementation: 'private static bool IsRSA' </summary>
        public static bool IsRSA(string algorithm)
        {
            return (algorithm.ToUpperInvariant().Contains(RSA));
        }

        /// <summary> .Net Framework Implementation: 'private static bool IsSHA' </summary>
        public static bool IsSHA(string algorithm)
        {
            // Any name containing "SHA", such as "SHA256" or "RSA-SHA1", matches.
            return (algorithm.ToUpperInvariant().Contains(SHA));
        }
    }
}
