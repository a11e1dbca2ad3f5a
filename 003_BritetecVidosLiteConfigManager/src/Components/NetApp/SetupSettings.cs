/*
 * Carries the requested RAID level, volume size in MB and hot spare count into SimulateSetup,
 * which may lower VolumeSizeMB in place.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class SetupSettings
    {
        public SetupSettings(int raidLevel, uint volSizeMB, uint spareCount)
        {
            RaidLevel = raidLevel;
            VolumeSizeMB = volSizeMB;
            HotSpareCount = spareCount;
        }

        public int RaidLevel { get; set; } = 0;
        public uint VolumeSizeMB { get; set; } = 0;
        public uint HotSpareCount { get; set; } = 0;
    }
}
