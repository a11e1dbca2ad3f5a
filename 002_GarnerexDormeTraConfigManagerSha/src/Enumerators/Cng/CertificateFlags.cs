/*
 * Flag values: None is 0 and NoCryptRelease is the single bit 1.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Cng
{
    public enum CertificateFlags
    {
        None = 0x00,
        NoCryptRelease = 0x00000001
    }
}
