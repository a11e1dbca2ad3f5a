/*
 * Size and drive-count limits for SANtricity setups; MaxVolumeSizeMB, which is 67,108,864 MB, caps
 * volume sizes in the simulation.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class SANtricityConst
    {
        public const uint MaxVolumeSizeMB = 0x4000000;
        public const uint MinVolumeGroupDiskCount = 4;
        /// <summary>
        /// 4 * 2 + 3 = 11, the RAID 7 minimum that ComputeVolumeGroups also uses.
        /// </summary>
        public const uint MinDiskPoolDiskCount = 4 * 2 + 3;
        public const uint MaxVolumeGroupDiskCount = 12;
        public const uint MaxDiskPoolDiskCount = 0xffffffff;
    }
}
