/*
 * Selectable colour schemes; CM is zero and so is the default value.
 */
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    public enum ColorSchemeEn
    {
        CM,
        ReactPrime
    }
}
