/*
 * A class instance holding a device reference, firmware-version flags, a firmware type and zone
 * limits, so every piece of code holding the same instance reads and writes the same fields.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.PrivacyMasks
{
    public class PMSharedValues
    {
        public IDevice Device;
        /// <summary>
        /// Starts at 4 and FwType starts at BE560; all other fields start at false, zero or null
        /// until something sets them.
        /// </summary>
        public int ZoneCount = 4;
        public bool IsFwVersionBE450;
        public bool IsFwVersionBE550;
        public bool IsFwVersionBE552;
        public bool IsFwVersionBE560;
        public bool IsFwVersionBE570;
        public bool IsFwVersionBE572;
        public bool IsFwVersionBE580;
        public bool IsFwVersionBE590;
        public DeviceFirmwareType FwType = DeviceFirmwareType.BE560;
        public bool IsDome;
        public ushort PrivacyZoneMax;
        public bool BiComCmd_MaskedVideo;
    }
}
