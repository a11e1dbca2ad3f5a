namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    /// <summary>
    /// Firmware family; zero is VIPX, so a default-initialised field reads as VIPX.
    /// </summary>
    public enum DeviceFirmwareType
    {
        VIPX = 0,
        Ambarella = 1,
    }

}
