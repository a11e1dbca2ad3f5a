/*
 * Rating grades ordered from APlus (0) to F (5), with Unknown last at 6.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    public enum DeviceRating
    {
        APlus,
        A,
        B,
        C,
        D,
        F,
        Unknown
    }
}
