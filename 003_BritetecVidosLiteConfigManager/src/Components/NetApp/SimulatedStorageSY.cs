/*
 * Copies the capacity and LUN count of a setup simulation result into settable properties once, at
 * construction. A null result throws there.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    using Ixdalin.StorageSDKs.ESeries;

    public class SimulatedStorageSY : ISimulatedStorage
    {
        public SimulatedStorageSY(SimulatedStorage simulatedStorage)
        {
            ResultingCapacityMB = simulatedStorage.m_resultingCapacityMB;
            ResultingNrLuns = simulatedStorage.m_resultingNrLuns;
        }

        public uint ResultingCapacityMB { get; set; }

        public uint ResultingNrLuns { get; set; }
    }
}
