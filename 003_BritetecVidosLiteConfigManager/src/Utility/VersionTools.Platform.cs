using System.Collections;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static partial class VersionTools
    {
        /// <summary>
        /// The platform all the devices share; Unknown when they differ or the list is empty.
        /// </summary>
        public static DTPlatform GetFirmwareType(ArrayList devices)
        {
            var platforms = devices.OfType<IDevice>().Select(d => d.TypeInfo.Platform).Distinct().ToList();
            return platforms.Count == 1 ? platforms[0] : DTPlatform.Unknown;
        }

        /// <summary>
        /// The VIP X family are the VideoJet encoders and decoders.
        /// </summary>
        public static bool IsVipXFamily(this DeviceTypeInfo typeInfo)
        {
            return typeInfo.Platform == DTPlatform.VideoJet || typeInfo.Platform == DTPlatform.VideoJetDecoder;
        }
    }
}
