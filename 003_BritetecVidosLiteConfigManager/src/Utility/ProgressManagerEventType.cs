namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Kind of a ProgressManager event: start-up steps, or a status text change.
    /// </summary>
    public enum ProgressManagerEventType
    {
        StartApp,
        StatusChanged
    }
}
