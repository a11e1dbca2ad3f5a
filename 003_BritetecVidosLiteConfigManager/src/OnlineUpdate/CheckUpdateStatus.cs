/*
 * Outcomes of an update check: available, up to date, or error.
 */
namespace Britetec.VidosLite.ConfigManager.OnlineUpdate
{
    public enum CheckUpdateStatus
    {
        UpdateAvailable,
        UpToDate,
        Error
    }
}
