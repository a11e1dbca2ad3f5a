/*
 * Tag codes on a ushort base, 0 to 3, for certificate data, with None at 0xFF.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateTagType : ushort
    {
        CertificateSigningRequestKeyLabel = 0x00,
        Format = 0x01,
        CertificateData = 0x02,
        EntryType = 0x03,
        None = 0xFF
    }
}
