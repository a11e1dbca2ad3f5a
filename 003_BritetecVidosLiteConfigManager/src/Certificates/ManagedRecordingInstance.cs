namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Values of a VRM's managed recording instance (1-based, as the system configuration holds it).
    /// </summary>
    public static class ManagedRecordingInstance
    {
        public const int SecondaryEncrypted = 2;
    }
}
