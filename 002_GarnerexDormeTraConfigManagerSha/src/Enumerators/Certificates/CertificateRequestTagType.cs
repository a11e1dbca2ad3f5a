/*
 * Request tag codes on a ushort base, numbered 0x00 to 0x0C with no gaps; None is 0xFF. A value
 * cast in from outside these has no name but does not fail.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateRequestTagType : ushort
    {
        CertificateKeyLabel = 0x00,
        KeyType = 0x01,
        Type = 0x02,
        CAServerIP = 0x03,
        CAServerPort = 0x04,
        CommonName = 0x05,
        OrganizationName = 0x06,
        OrganizationalUnitName = 0x07,
        LocalityName = 0x08,
        CountryName = 0x09,
        StateOrProvinceName = 0x0A,
        Password = 0x0B,
        ASN1Extension = 0x0C,

        None = 0xFF
    }
}
