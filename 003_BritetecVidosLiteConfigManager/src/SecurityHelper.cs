namespace Britetec.VidosLite.ConfigManager
{
    public static class SecurityHelper
    {
        /// <summary>
        /// Info IDs of the RCP+ client about the TLS session it negotiated with the device.
        /// </summary>
        public enum RCPTLS
        {
            INFO_PROTOCOL_VERSION = 0x8001,
            INFO_CHIPHER_SUITE = 0x8002
        }
    }
}
