namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices
{
    /// <summary>
    /// Kind of the video output of the selected decoders, as the page placeholder reports it.
    /// </summary>
    public static class VideoConnectionName
    {
        public const string ANALOG = "ANALOG";
        public const string DIGITAL = "DIGITAL";
        public const string MULTIPLE = "MULTIPLE";
    }
}
