/*
 * Unknown is -1 and Off is 0, so a default value is Off; 2 has no member.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum KeyLocation
    {
        Unknown = -1,
        Off = 0,
        SmartCard = 1,
        File = 3,
        SoftKeyStore = 4,
        Cache = 5,
        TPM = 6,
        LocalMachineSoftKeyStore = 7,
    }
}
