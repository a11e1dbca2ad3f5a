namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Kinds of ProgressManager events: the steps of the program's start, and a status text with
    /// its own progress value.
    /// </summary>
    public enum ProgressManagerEventType
    {
        StartApp,
        StatusChanged
    }
}
