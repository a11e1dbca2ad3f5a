using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Timing notes of the page loading; written while the Performance log category is active.
    /// </summary>
    public static class PerformanceDebugLogger
    {
        public enum PerformanceLoggerSource
        {
            Other
        }

        public static void Log(string msg, PerformanceLoggerSource source)
        {
            CmLog.Log(LoggingCategory.Performance, source + ": " + msg);
        }
    }
}
