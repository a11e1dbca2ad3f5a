namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Index of a side in a style's four-element BorderInfo array.
    /// </summary>
    public enum RectangleSide
    {
        Left = 0,
        Top,
        Right,
        Bottom,
    }
}
