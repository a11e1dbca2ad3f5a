/*
 * Key property flags; None is zero and the machine-key flag is bit 0x20.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateKeyPropertyType
    {
        None = 0x00000000,
        NCryptMachineKeyFlag = 0x00000020
    }
}
