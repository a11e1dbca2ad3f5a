/*
 * Tag codes on a short base, numbered 0 to 2, with None at 0xFF.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateProgressTagType : short
    {
        CommandAndStatus = 0x00,
        Label = 0x01,
        NewLabel = 0x02,

        None = 0xFF
    }
}
