namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// A device waiting to be connected, with the caller's tag that goes back with the result.
    /// </summary>
    public class DeviceItem
    {
        public IDevice Device { get; }
        public object Tag { get; }

        public DeviceItem(IDevice device, object tag)
        {
            Device = device;
            Tag = tag;
        }
    }
}
