namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// represents the configuration button displaymodes
    /// </summary>
    public enum DisplayModeEn
    {
        /// <summary>
        /// Explicit values; keep them fixed.
        /// </summary>
        Icon    = 0,
        LedBar  = 1,
        AdvancedStatus = 2
    }
}
