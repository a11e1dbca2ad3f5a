/*
 * Firmware families numbered 0 to 4; FW5 and FW7 alias Rcpp and BiCom.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    public enum DeviceFirmwareType
    {
        VIPX = 0,
        Ambarella = 1,
        Rcpp = 2,
        BiCom = 3,
        BE560 = 4,
        FW5 = Rcpp,
        FW7 = BiCom,
    }

}
