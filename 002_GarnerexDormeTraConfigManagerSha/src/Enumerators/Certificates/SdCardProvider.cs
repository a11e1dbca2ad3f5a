/*
 * Provider codes on a uint base; CardModule is Primary's value 1 with the top bit 0x80000000
 * added.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum SdCardProvider : uint
    {
        CardModule = 0x80000001,
        Primary = 0x00000001,
        Csp = 0x00000002,
        Ksp = 0x00000003
    }
}
