using System;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using Ixdalin.StoreManagerUI;
using Newtonsoft.Json;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    /// <summary>
    /// The program's telemetry client: while the Telemetry log category is active, each audit
    /// event of the settings pages is written as one JSON line to the telemetry file. One runtime
    /// id ties together the events of a program run.
    /// </summary>
    public class TelemetryLogger : ITelemetryClient
    {
        public static TelemetryLogger Instance { get; } = new TelemetryLogger();

        public static string LogfilePathName
        {
            get { return Config.GetTelemetryPath() + "\\telemetry.log"; }
        }

        private readonly string m_runtimeID = Guid.NewGuid().ToString();
        private LogWriter m_writer;

        public void Log(AuditTrailEventArgs args)
        {
            if ((CmLog.Active & LoggingCategory.Telemetry) == 0)
                return;
            string line = JsonConvert.SerializeObject(new Event(m_runtimeID, args));
            lock (this)
            {
                if (m_writer == null)
                    m_writer = new LogWriter(LogfilePathName);
                m_writer.Log(line);
            }
            CmLog.Log(LoggingCategory.TelemetryVerbose, line);
        }

        /// <summary>
        /// Closes the file, e.g. before the telemetry folder is cleared; the next event opens it again.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                m_writer?.Close();
                m_writer = null;
            }
        }
    }
}
