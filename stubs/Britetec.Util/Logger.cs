// Stand-in for Britetec.Util.Logger and Britetec.Util.Audit: log lines go to a log file in the temp folder and to the trace listeners.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Britetec.Util
{
    public static class Logger
    {
        private static readonly object s_lock = new object();

        /// <summary>The log file: Britetec.Util.log in the temp folder.</summary>
        public static string Path { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Britetec.Util.log");

        public static void Log(string source, string message)
        {
            Write("INFO", source + ": " + message);
        }

        /// <summary>A line of the program's log type (e.g. Error, Info) as its level.</summary>
        public static void Log(Enum type, string message)
        {
            Write(type.ToString().ToUpperInvariant(), message);
        }

        public static void LogInfo(string message)
        {
            Write("INFO", message);
        }

        public static void LogError(string message)
        {
            Write("ERROR", message);
        }

        public static void LogDebug(string message)
        {
            Write("DEBUG", message);
        }

        /// <summary>Writes to the console as well as to the log.</summary>
        public static void Console(string message)
        {
            System.Console.WriteLine(message);
            Write("INFO", message);
        }

        private static void Write(string level, string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}";
            Trace.WriteLine(line, "Britetec.Util");
            try
            {
                lock (s_lock)
                    File.AppendAllText(Path, line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public static class Audit
    {
        private static readonly AuditLogger s_default = new AuditLogger();

        public static AuditLogger DefaultAuditLogger()
        {
            return s_default;
        }
    }

    /// <summary>Writes each audit event to the log, with the event's public properties.</summary>
    public class AuditLogger
    {
        public void Log(EventArgs args)
        {
            if (args == null)
                return;
            var values = args.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => p.Name + "=" + Format(p.GetValue(args)));
            Logger.Log("Audit", args.GetType().Name + " " + string.Join(", ", values));
        }

        private static string Format(object value)
        {
            if (value is System.Collections.IEnumerable list && !(value is string))
                return "[" + string.Join("; ", list.Cast<object>()) + "]";
            return Convert.ToString(value);
        }
    }
}
