/*
 * Operation kinds; None is zero and so is the default value.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public enum OperationEn
    {
        None,
        Check,
        Browse,
        Authenticate
    }
}
