/*
 * Enums for browse targets, image variants and tree-view columns; TreeViewCol reserves -1 for
 * Undefined, leaving 0 to 3 for columns.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public enum BrowseType
    {
        File,
        Dir,
        None
    }

    public enum RtcImageType
    {
        Plain,
        Encrypted,
        Onvif
    }

    public enum TreeViewCol
    {
        Undefined = -1,
        IpAddress = 0,
        Status = 1,
        Progress = 2,
        IpAddressTarget = 3
    }
}
