/*
 * Names the extended key usage OIDs for certificates as constants and offers them in a dictionary
 * keyed by constant name.
 */
namespace Ixdalin.Obvaria.ConfigManager.KeyStore
{
    using System.Collections.Generic;

    public static class EnhancedKeyUsage
    {
        #region EKU Constants

        public const string ServerAuth = "1.3.6.1.5.5.7.3.1";
        public const string ClientAuth = "1.3.6.1.5.5.7.3.2";
        public const string CodeSign = "1.3.6.1.5.5.7.3.3";
        public const string EmailProtection = "1.3.6.1.5.5.7.3.4";
        public const string TimeStamping = "1.3.6.1.5.5.7.3.8";
        public const string OCSPSign = "1.3.6.1.5.5.7.3.9";
        public const string Any = "2.5.29.37.0";
        #endregion

        /// <summary>
        /// Keys come from nameof, so OIDs["ServerAuth"] yields the ServerAuth OID. The default
        /// comparer is case-sensitive, so the indexer throws KeyNotFoundException for "serverauth".
        /// Renaming a constant changes its key.
        /// </summary>
        public static readonly IDictionary<string, string> OIDs
                 = new Dictionary<string, string>
                 {
                     { nameof(ServerAuth), ServerAuth },
                     { nameof(ClientAuth), ClientAuth },
                     { nameof(CodeSign), CodeSign },
                     { nameof(EmailProtection), EmailProtection },
                     { nameof(TimeStamping), TimeStamping },
                     { nameof(OCSPSign), OCSPSign },
                     { nameof(Any), Any }
                 };
    }
}
