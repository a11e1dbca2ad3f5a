/*
 * Its only member has value 3; the zero default has no name.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public enum TabMode
    {
        METADATA_INSPECTION = 3
    }
}
