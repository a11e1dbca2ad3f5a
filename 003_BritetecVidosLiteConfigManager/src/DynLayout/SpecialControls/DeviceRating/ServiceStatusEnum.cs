/*
 * Service status values; Enabled and Disabled are aliases equal to On (2) and Off (1).
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    public enum ServiceStatusEnum
    {
        Unknown,
        Off,
        On,
        Multiple,
        Enabled = On,
        Disabled = Off
    }
}
