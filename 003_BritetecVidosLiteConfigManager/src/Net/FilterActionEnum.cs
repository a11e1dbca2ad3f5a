/*
 * Filter decisions; Unknown is zero, so it is the value when none is assigned.
 */
namespace Britetec.VidosLite.ConfigManager.Net
{
    public enum FilterActionEnum
    {
        Unknown,
        Allow,
        Deny
    }
}
