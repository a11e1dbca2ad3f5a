/*
 * Maps a device's reported platform to the firmware platform used for uploads, and returns Unknown
 * for anything without a match. Most platforms map one to one; CPP13 is split by device class and
 * CPP14 by its platform subtype string.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public static class FirmwarePlatformExtensions
    {
        public static FirmwarePlatform GetFirmwarePlatform(this IDevice device)
        {
            switch (device.TypeInfo.Platform)
            {
                case DTPlatform.CPP_ENC:
                    return FirmwarePlatform.CPP_ENC;
                case DTPlatform.CPP3:
                    return FirmwarePlatform.CPP3;
                case DTPlatform.CPP4:
                    return FirmwarePlatform.CPP4;
                case DTPlatform.CPP5:
                    return FirmwarePlatform.CPP5;
                case DTPlatform.CPP6:
                    return FirmwarePlatform.CPP6;
                case DTPlatform.CPP7:
                    return FirmwarePlatform.CPP7;
                case DTPlatform.CPP7_3:
                    return FirmwarePlatform.CPP7_3;
                case DTPlatform.CPP13:
                    // A CPP13 device that is neither a moving nor a fixed camera breaks out of the
                    // switch and yields Unknown.
                    if (device.TypeInfo.DeviceClass == DeviceClassEn.MovingCamera)
                        return FirmwarePlatform.CPP13_moving; 
                    else if(device.TypeInfo.DeviceClass == DeviceClassEn.FixedCamera)
                        return FirmwarePlatform.CPP13_fixed;
                    break;
                case DTPlatform.CPP14:
                    // Subtypes are tested by prefix in this order, except CPP14M, which must match
                    // exactly; a null PlatformSubType throws here, and an unmatched subtype yields
                    // Unknown.
                    if (device.TypeInfo.PlatformSubType.StartsWith("CPP14.1")) 
                        return FirmwarePlatform.CPP14_1;
                    else if (device.TypeInfo.PlatformSubType.StartsWith("CPP14.2")) 
                        return FirmwarePlatform.CPP14_2;
                    else if (device.TypeInfo.PlatformSubType.StartsWith("CPP14.3")) 
                        return FirmwarePlatform.CPP14_3;
                    else if (device.TypeInfo.PlatformSubType.Equals("CPP14M")) 
                        return FirmwarePlatform.CPP14_M;
                    break;
                case DTPlatform.CPP15:
                    return FirmwarePlatform.CPP15;
                case DTPlatform.CPP16:
                    return FirmwarePlatform.CPP16;
            }

            return FirmwarePlatform.Unknown;
        }
    }
}
