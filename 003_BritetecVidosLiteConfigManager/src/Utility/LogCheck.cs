/*
 * Warns the user when file logging that may hold sensitive data is switched on or has left files
 * behind. On confirmation it turns all such logging off and empties the log and telemetry folders.
 * Check runs at most once per day and program version, tracked by a date-and-version stamp in the
 * app config. A static flag stops further checks in the process once the shutdown check has run.
 * Telemetry data is also cleared whenever the stored stamp names a different version.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Components;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class LogCheck
    {
        public enum CheckType
        {
            Startup,
            Shutdown
        }

        /// <summary>
        /// Set by the first shutdown check; after that every Check call in this process returns
        /// early, whether at startup or shutdown.
        /// </summary>
        private static bool m_shutdown = false;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("LogCheck", text);
        }

        public static void Check(CheckType check = CheckType.Startup)
        {
            if (Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Advanced/DisableLogCheck", false)) return;

            string lastDate = Config.GetValue(Config.ConfigFile.AppConfig, "/config/logging/LastCheckDate", string.Empty);

            // Stamp of the form yyyy.MM.dd-<short version>; comparing it with the stored stamp
            // detects both a new day and a new version.
            string thisDate = DateTime.Now.ToString("yyyy.MM.dd") + "-" + VersionInfo.ShortVersion;

            // Runs before the early return, so telemetry is cleared whenever the stored stamp
            // names another version. Since only a shutdown check writes the stamp, this repeats on
            // every call until one does.
            if(!lastDate.EndsWith(VersionInfo.ShortVersion))
            {
                RemoveTelemetryData();
            }
            
            if (lastDate == thisDate || m_shutdown)
            {
                return;
            }

            // Only the shutdown check records the stamp, so the warning can appear at every start
            // until a shutdown check has run that day. The stamp is written before the dialog, so
            // answering No still counts as checked.
            if (check == CheckType.Shutdown)
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/logging/LastCheckDate", thisDate);
                m_shutdown = true;
            }

            // Each kind of logging counts as active if either its config switch or its runtime
            // flag in CmLog.Active is set.
            bool loggingActive = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/logging/rcppLogging", false)
                    || CmLog.Active.HasFlag(LoggingCategory.Rcpp)
                    || Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/HTTPWriteToFile", false)
                    || CmLog.Active.HasFlag(LoggingCategory.HTTPWriteToFile)
                    || Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/ONVIFWriteToFile", false)
                    || CmLog.Active.HasFlag(LoggingCategory.ONVIFWriteToFile)
                    || Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/DiscoveryWriteToFile", false)
                    || CmLog.Active.HasFlag(LoggingCategory.DiscoveryWriteToFile);

            bool filesExist = ContainsFiles(Config.GetLogRcppPath(Config.App.ConfigManager))
                        || ContainsFiles(Config.GetLogHttpPath())
                        || ContainsFiles(Config.GetLogOnvifPath())
                        || ContainsFiles(Config.GetLogDiscoveryPath());
                        

            if (loggingActive || filesExist)
            {
                DialogResult result = TopMostMessageBox.Show(tr("Logging with potentially security sensitive information is active.\nDo you want to disable logging, delete existing log files?"),
                    tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                // Yes disables each category the same way: config switch off, runtime flag
                // cleared, its writer stopped where one exists, then its folder emptied. For RCP
                // logging, the logging directory is set to an empty path instead of stopping a
                // writer.
                if (result == DialogResult.Yes)
                {
                    Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/logging/rcppLogging", false);
                    Logging.CmLog.Active &= ~LoggingCategory.Rcpp;
                    RcpSystem.setLoggingDirectory(String.Empty);
                    PathFileTools.ClearDirectory(Config.GetLogRcppPath(Config.App.ConfigManager));

                    Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/HTTPWriteToFile", false);
                    Logging.CmLog.Active &= ~LoggingCategory.HTTPWriteToFile;
                    if (ConfigManagerMainWindow.LogWriterHttp != null)
                    {
                        ConfigManagerMainWindow.LogWriterHttp.Stop();
                    }
                    PathFileTools.ClearDirectory(Config.GetLogHttpPath());

                    Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/ONVIFWriteToFile", false);
                    CmLog.Active &= ~LoggingCategory.ONVIFWriteToFile;
                    if (ConfigManagerMainWindow.LogWriterOnvif != null)
                    {
                        ConfigManagerMainWindow.LogWriterOnvif.Stop();
                    }
                    PathFileTools.ClearDirectory(Config.GetLogOnvifPath());

                    Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/DiscoveryWriteToFile", false);
                    CmLog.Active &= ~LoggingCategory.DiscoveryWriteToFile;
                    if (ConfigManagerMainWindow.LogWriterDiscovery != null)
                    {
                        ConfigManagerMainWindow.LogWriterDiscovery.Stop();
                    }
                    PathFileTools.ClearDirectory(Config.GetLogDiscoveryPath());

                    RemoveTelemetryData();
                }
            }
        }

        private static void RemoveTelemetryData()
        {
            // The telemetry logger is closed before its folder is cleared.
            TelemetryLogger.Instance.Close();
            PathFileTools.ClearDirectory(Config.GetTelemetryPath());
        }

        private static bool ContainsFiles(string path)
        {
            // A null or empty path counts as holding no files.
            if (string.IsNullOrEmpty(path)) return false;

            DirectoryInfo di = new DirectoryInfo(path);
            // Only files directly in the folder are counted; subfolders are not searched.
            return (di.GetFiles("*.*").Length > 0);
        }
    }
}
