/*
 * Holds string identifiers for special controls, each constant's value matching its own name, and
 * visible only inside this assembly because they are internal.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public sealed class CIDs
    {

        internal const string TimeZone = "TimeZone";
        internal const string TimeSettings = "TimeSettings";
        internal const string IpAddress = "IpAddress";
        internal const string OverwriteTimesrvipByDHCP = "OverwriteTimesrvipByDHCP";
        internal const string NtpSyncMode = "NtpSyncMode";
        internal const string DayLightSaveTimeTable = "DayLightSaveTimeTable";
    }
}
