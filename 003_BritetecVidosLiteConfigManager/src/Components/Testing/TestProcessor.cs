using System;
using System.Collections.Generic;
using System.Diagnostics;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.Testing
{
    /// <summary>
    /// Measures how long the test actions take (start of the program, loading the database, ...).
    /// Begin starts a clock for an action, End stops it and logs the time under the TestProcessor
    /// category; Close logs all times measured. An End without a Begin measures from the start of
    /// the process.
    /// </summary>
    public static class TestProcessor
    {
        private static readonly Dictionary<TPTestEn, Stopwatch> s_running = new Dictionary<TPTestEn, Stopwatch>();
        private static readonly List<RuntimeItem> s_done = new List<RuntimeItem>();

        public static void Begin(TPTestEn test)
        {
            lock (s_running)
            {
                s_running[test] = Stopwatch.StartNew();
            }
        }

        public static void End(TPTestEn test)
        {
            TimeSpan time;
            lock (s_running)
            {
                Stopwatch watch;
                if (s_running.TryGetValue(test, out watch))
                {
                    s_running.Remove(test);
                    time = watch.Elapsed;
                }
                else
                {
                    time = DateTime.Now - Process.GetCurrentProcess().StartTime;
                }
                s_done.Add(new RuntimeItem(test, time));
            }
            CmLog.Log(LoggingCategory.TestProcessor, "TestProcessor: " + test + " " + time.TotalMilliseconds + " ms");
        }

        public static void Close()
        {
            lock (s_running)
            {
                foreach (RuntimeItem item in s_done)
                    CmLog.Log(LoggingCategory.TestProcessor, "TestProcessor result: " + item.Test + " " + item.TimeSpan.TotalMilliseconds + " ms");
                s_done.Clear();
                s_running.Clear();
            }
        }
    }
}
