/*
 * Numbered property keys 0 to 15 with Undefined as 0, plus an interface whose single member sorts
 * tree nodes.
 */
namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public enum DBProperty
    {
        Undefined = 0,
        Name = 1,
        Status = 2,
        Type = 3,
        MacAddress = 4,
        Error = 5,
        Warning = 6,
        FontBold = 7,
        HWVersion = 8,
        SWVersion = 9,
        ConfigJS = 10,
        URL = 11,
        UrlID = 12,
        CTN = 13,
        Platform = 14,
        ProjectCodeName = 15
    }

    public interface IAdvTreeColumnHeader
    {
        void SortNodes();
    }
}
