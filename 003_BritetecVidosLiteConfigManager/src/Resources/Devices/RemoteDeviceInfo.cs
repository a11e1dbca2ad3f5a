namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// What a remote (CBS) database knows of a device.
    /// </summary>
    public class RemoteDeviceInfo
    {
        public string MacAddress { get; set; }
        public bool Connected { get; set; }
        public string FriendlyName { get; set; }
        public string DeviceType { get; set; }
        public string SubType { get; set; }
        public string RemoteConnectStatus { get; set; }
        public string GroupId { get; set; }
        public int? NumLines { get; set; }
    }
}
