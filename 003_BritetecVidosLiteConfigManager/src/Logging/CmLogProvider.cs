/*
 * Hands out a new CmLogger for each category, always with LoggingCategory.NONE; Dispose has
 * nothing to release.
 */
namespace Britetec.VidosLite.ConfigManager.Logging {
    using Microsoft.Extensions.Logging;

    public class CmLogProvider : ILoggerProvider {
        public virtual ILogger CreateLogger(string categoryName) {
            return new CmLogger(categoryName, LoggingCategory.NONE);
        }

        public void Dispose() {
        }
    }
}
