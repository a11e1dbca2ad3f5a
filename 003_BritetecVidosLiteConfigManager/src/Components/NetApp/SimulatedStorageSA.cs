/*
 * Result of SimulateSetup: estimated total capacity in MB and total LUN count.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class SimulatedStorageSA : ISimulatedStorage
    {
        public SimulatedStorageSA() { }

        public uint ResultingCapacityMB { get; set; }
        public uint ResultingNrLuns { get; set; }
    }
}
