namespace Britetec.VidosLite.ConfigManager.Design.Icons
{
    /// <summary>
    /// State icon of an event broker; the value is the index of its image in the broker page's
    /// image list (None_17x16, StateError_24, Check_green, Button_Reload).
    /// </summary>
    public enum EventIcon
    {
        None = 0,
        Offline = 1,
        Connected = 2,
        Connecting = 3,
    }
}
