namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// A payload that RcppValueView lists by reflection: each row of VVItems is
    /// { display name, member name }.
    /// </summary>
    public interface IValueView
    {
        string[,] VVItems { get; }
    }
}
