using System;
using System.Diagnostics;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    /// <summary>
    /// The program's log. Each line gets a time stamp and goes to the trace listeners (the output
    /// dialog) and to ConfigManager.log in the program's log folder. A category message passes only
    /// when its category is active; the active categories start from the AppConfig switches named
    /// after them under /config/ConfigManager/Logging, for example .../Logging/HTTPWriteToFile.
    /// </summary>
    public static class CmLog
    {
        /// <summary>
        /// The categories of the device I/O log (requests, replies, writes and messages).
        /// </summary>
        public const LoggingCategory DeviceIO = LoggingCategory.NetRead | LoggingCategory.NetReceived
            | LoggingCategory.NetWrite | LoggingCategory.NetWritten | LoggingCategory.NetMessage;

        private const string LoggingPath = "/config/ConfigManager/Logging/";
        private const string LogFileName = "ConfigManager";

        private static LoggingCategory? s_active;
        private static MultiLogWriter s_writer;
        private static readonly object s_lock = new object();
        [ThreadStatic] private static bool s_writing;

        /// <summary>
        /// Errors only until AppConfig is open; then the stored switches are read once.
        /// </summary>
        public static LoggingCategory Active
        {
            get
            {
                if (s_active == null)
                {
                    if (!Config.IsAppConfigLoaded)
                        return LoggingCategory.Error;
                    s_active = ReadActive();
                }
                return s_active.Value;
            }
            set { s_active = value; }
        }

        public static void Log(string msg)
        {
            Write("Info", msg, true);
        }

        public static void Log(LoggingType type, string msg)
        {
            Write(Kind(type), msg, true);
        }

        /// <summary>
        /// PrintTimeStamp only marks the message; every line carries its time stamp.
        /// </summary>
        public static void Log(LoggingCategory category, string msg)
        {
            category &= ~LoggingCategory.PrintTimeStamp;
            if ((Active & category) == 0)
                return;
            // Enum.GetName: Mono writes a flag with a zero-valued alias as "NONE, System".
            Write(Enum.GetName(typeof(LoggingCategory), category) ?? category.ToString(), msg, true);
        }

        public static void Log(LogDestinationType destination, string msg)
        {
            Write("Info", msg, (destination & (LogDestinationType.NetLog | LogDestinationType.AppLogFile)) != 0,
                (destination & LogDestinationType.OutputDialog) != 0);
        }

        /// <summary>
        /// Messages of the embedded web server; errors and warnings always pass, the rest only with
        /// the WebServer category.
        /// </summary>
        public static void LogWebServer(string source, LoggingType type, string msg)
        {
            string kind = Kind(type);
            if (kind == "Info" && (Active & LoggingCategory.WebServer) == 0)
                return;
            Write(kind, "WebServer " + source + ": " + msg, true);
        }

        private static string Kind(LoggingType type)
        {
            if ((type & (LoggingType.Error | LoggingType.InternalError | LoggingType.ReadError | LoggingType.WriteError)) != 0)
                return "Error";
            if ((type & LoggingType.Warning) != 0)
                return "Warning";
            if ((type & (LoggingType.Debug | LoggingType.Diagnostics)) != 0)
                return "Debug";
            return "Info";
        }

        private static LoggingCategory ReadActive()
        {
            LoggingCategory active = LoggingCategory.Error;
            // The RCP+ log has its switch from before the categories.
            if (Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/logging/rcppLogging", false))
                active |= LoggingCategory.Rcpp;
            foreach (LoggingCategory category in Enum.GetValues(typeof(LoggingCategory)))
            {
                if (category != LoggingCategory.None
                    && Config.GetBoolValue(Config.ConfigFile.AppConfig, LoggingPath + Enum.GetName(typeof(LoggingCategory), category), false))
                {
                    active |= category;
                }
            }
            return active;
        }

        private static void Write(string kind, string msg, bool toFile, bool toOutput = true)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + kind + ": " + msg;
            if (toOutput)
                Trace.WriteLine(line);
            // A failure inside the file writer logs again; that message goes to the output only.
            if (!toFile || s_writing)
                return;
            s_writing = true;
            try
            {
                lock (s_lock)
                {
                    if (s_writer == null)
                        s_writer = new MultiLogWriter(Config.GetLogPath(Config.App.ConfigManager));
                }
                s_writer.Log(LogFileName, line);
            }
            finally
            {
                s_writing = false;
            }
        }
    }
}
