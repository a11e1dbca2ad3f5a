/*
 * Single-bit entry kinds from 0x01 to 0x40 that can be combined with bitwise or. AllList, 0xFF,
 * sets every bit, including 0x80, which has no member.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateListEntryType
    {
        Certificate = 0x01,
        SigningRequest = 0x02,
        PrivateKey = 0x04,
        EncryptedPrivateKey = 0x08,
        CertificateGenerationInProgress = 0x10,
        SigningRequestGenerationInProgress = 0x20,
        KeyDecryptionInProgress = 0x40,
        AllList = 0xFF,
    }
}
