/*
 * Reads a certificate list entry's flag bits to answer two questions: whether it holds a
 * certificate without its private key, and whether any of three background jobs is still running
 * (certificate generation, signing request generation or key decryption).
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates;

    public static class CertificateListEntryTypeExtensions
    {
        public static bool IsCertificateTrusted(this CertificateListEntryType entryType)
        {
            return entryType.HasFlag(CertificateListEntryType.Certificate)
                   && !entryType.HasFlag(CertificateListEntryType.PrivateKey);
        }

        public static bool IsInProgress(this CertificateListEntryType entryType)
        {
            return entryType.HasFlag(CertificateListEntryType.CertificateGenerationInProgress)
                   || entryType.HasFlag(CertificateListEntryType.SigningRequestGenerationInProgress)
                   || entryType.HasFlag(CertificateListEntryType.KeyDecryptionInProgress);
        }
    }
}
