/*
 * Provider type codes on a uint base. The numbering skips 7 to 11 and 0x13, so those values cast
 * in have no name. No member is zero, so a default value has no name either.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CryptProviderType : uint
    {
        RsaFull = 0x00000001,
        RsaSig = 0x00000002,
        Dss = 0x00000003,
        Fortezza = 0x00000004,
        MsExchange = 0x00000005,
        Ssl = 0x00000006,
        RsaSchannel = 0x0000000c,
        DssDh = 0x0000000d,
        EcEcdsaSig = 0x0000000e,
        EcEcnraSig = 0x0000000f,
        EcEcdsaFull = 0x00000010,
        EcEcnraFull = 0x00000011,
        DhSchannel = 0x00000012,
        SpyrusLynks = 0x00000014,
        Rng = 0x00000015,
        IntelSec = 0x00000016
    }
}
