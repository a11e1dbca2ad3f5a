/*
 * Plain data holders for a disk-pool expansion candidate reply: a return code plus a list of
 * candidates. Each candidate names its drives, its protection and speed-match flags, and its
 * usable and wasted capacity as strings.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
    public class DiskPoolExpansionCandidates
    {
        public string returnCode { get; set; }
        public List<DPECandidate> candidates { get; set; }
    }

    public class DPECandidate
    {
        public List<string> drives { get; set; }
        public bool trayLossProtection { get; set; }
        public string wastedCapacity { get; set; }
        public bool spindleSpeedMatch { get; set; }
        public bool drawerLossProtection { get; set; }
        public string usableCapacity { get; set; }
        public string driveBlockFormat { get; set; }
    }
}
