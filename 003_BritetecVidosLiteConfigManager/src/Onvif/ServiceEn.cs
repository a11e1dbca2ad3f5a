/*
 * The members after None are in alphabetical order, so inserting a service in order renumbers
 * every later one; for example, Device, now 9, would move.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>ONVIF services.</summary>

    public enum ServiceEn
    {
        None,
        AccessControl,
        AccessRules,
        ActionEngine,
        AdvancedSecurity,
        Analytics,
        AnalyticsDevice,
        AppMgmt,
        Credential,
        Device,
        DeviceIO,
        Display,
        DoorControl,
        Events,
        Imaging,
        Media,
        Media2,
        PTZ,
        Receiver,
        Recording,
        Replay,
        Schedule,
        Search,
        Uplink
    }

}
