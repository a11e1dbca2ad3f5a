namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Video coding; the values up to JPEG are the indexes of CodingTypes' name list.
    /// </summary>
    public enum CodingType
    {
        Unknown = 0,
        MPEG_2 = 1,
        MPEG_4 = 2,
        H264 = 3,
        JPEG = 4,
        H265 = 5
    }
}
