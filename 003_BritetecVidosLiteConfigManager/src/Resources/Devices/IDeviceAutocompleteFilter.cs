namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Device properties the filter box of the device tree offers by name (PropertySolver).
    /// </summary>
    public interface IDeviceAutocompleteFilter
    {
        string Name { get; }
        string MacAddress { get; }
        string HWVersion { get; }
        string SWVersion { get; }
    }
}
