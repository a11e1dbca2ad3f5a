namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// Managed recording instance of a VRM server (1 primary, 2 secondary, as ManagedRecordingInstance holds it).
    /// </summary>
    public enum ManagedVideo : uint
    {
        /// <summary>A service instance, which the tree handles in forced VRM mode; its number did not come with the program, so it takes the next free one.</summary>
        Service = 3
    }
}
