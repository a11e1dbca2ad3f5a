namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Node types of the network scan tree, as flags of DBTreeListViewNode.Type: the status bar
    /// of a resource view counts the nodes of type 4 as its devices.
    /// </summary>
    public enum NodeTypes : uint
    {
        DeviceType = 0x4,
        VideoInput = 0x8
    }
}
