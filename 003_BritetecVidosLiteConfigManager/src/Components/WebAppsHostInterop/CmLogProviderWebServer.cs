using Microsoft.Extensions.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop
{
    /// <summary>
    /// Logger provider of the embedded web server: its loggers write through CmLog.LogWebServer.
    /// </summary>
    public class CmLogProviderWebServer : CmLogProvider
    {
        public override ILogger CreateLogger(string categoryName)
        {
            return new CmLogger(categoryName, LoggingCategory.WebServer);
        }
    }
}
