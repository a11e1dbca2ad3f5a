/*
 * Usage tag codes on a ushort base, 0 and 1; None is 0xFF.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateUsageTagType : ushort
    {
        CertUsageID = 0x00,
        CertificateKeyLabel = 0x01,
        None = 0xFF
    }
}
