/*
 * Server type codes, all even; Analytics is an alias of VCA and shares 0x12.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    public enum BiComServerType
    {
        Device = 0x02,  //  < video media server
        Camera = 0x04,
        PTZ = 0x06,
        CA = 0x08,
        IO = 0x10,
        VCA = 0x12,

        Intern = 0x16,
        Factory = 0x18,
        Analytics = VCA,
    }
}
