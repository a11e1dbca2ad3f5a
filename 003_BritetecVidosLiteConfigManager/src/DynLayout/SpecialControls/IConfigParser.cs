namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>A parser of an editor's device configuration.</summary>
    public interface IConfigParser
    {
    }
}
