namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Connection settings shared by the program's parts.
    /// </summary>
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        /// <summary>
        /// Seconds between the live checks of an RCP+ connection; the interval a device connection
        /// starts with (RcppDevice.CreateRcpClient).
        /// </summary>
        public int LiveCheckingIntervalTime { get; set; } = 10;
    }
}
