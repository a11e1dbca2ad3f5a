/*
 * Firmware platform ids numbered in sequence from 0x00 to 0x10; Unknown is zero, so an unset or
 * default value reads as Unknown.
 */
namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public enum FirmwarePlatform
    {
        Unknown = 0x00000000,
        CPP3    = 0x00000001,
        CPP4    = 0x00000002,
        CPP5    = 0x00000003,
        CPP6    = 0x00000004,
        CPP7    = 0x00000005,
        CPP7_3  = 0x00000006,
        CPP13_fixed = 0x00000007,
        CPP13_moving = 0x00000008,
        CPP14_1 = 0x00000009,
        CPP14_2 = 0x0000000A,
        CPP14_3 = 0x0000000B,
        CPP14_M = 0x0000000C,
        CPP15 = 0x0000000D,
        CPP16 = 0x0000000E,
        CPP_ENC = 0x0000000F,
        /// <summary>
        /// PlatformReserved is the highest value, 0x10, directly after CPP_ENC at 0x0F.
        /// </summary>
        PlatformReserved = 0x00000010,
    }
}
