/*
 * Checks for a newer program version on a worker thread. Check reads the caller's
 * SynchronizationContext and the server URL, downloads the version text with HttpClient and
 * compares it with VersionInfo.ShortVersion. It then hands the outcome to Report on the captured
 * context, which raises result and, for ShowDialogEn.Always, shows a message box.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.OnlineUpdate
{
    /// <summary>
    /// Checks whether a newer version of this program is offered. The server at ServerUrl (an
    /// AppConfig setting) answers with the latest version number as plain text, e.g. "8.10.0.23";
    /// it is compared with the running file version.
    /// </summary>
    public static class CheckUpdate
    {
        public enum CheckTimeEn
        {
            Now
        }

        public enum ShowDialogEn
        {
            None,
            Always
        }

        private const string ServerUrlPath = "/config/ConfigManager/OnlineUpdate/ServerUrl";

        /// <summary>
        /// Gets the outcome of each check, on the thread that started it.
        /// </summary>
        public static Action<CheckUpdateStatus> result;

        public static string ServerUrl
        {
            get { return Config.GetValue(Config.ConfigFile.AppConfig, ServerUrlPath, ""); }
        }

        private static string tr(string text)
        {
            return Translator.Translate("CheckUpdate", text);
        }

        public static void Check(CheckTimeEn time, ShowDialogEn showDialog)
        {
            // Taken here on the caller's thread, since inside Task.Run Current is not the caller's
            // context.
            SynchronizationContext context = SynchronizationContext.Current;
            string url = ServerUrl;
            Task.Run(async () =>
            {
                string latest = null;
                // Stays Error when the download or the Version parse throws; latest may then be
                // null or the unparsable text.
                CheckUpdateStatus status = CheckUpdateStatus.Error;
                try
                {
                    using (var client = new HttpClient())
                    {
                        latest = (await client.GetStringAsync(url).ConfigureAwait(false)).Trim();
                    }
                    status = new Version(latest) > new Version(VersionInfo.ShortVersion) ? CheckUpdateStatus.UpdateAvailable : CheckUpdateStatus.UpToDate;
                }
                catch (Exception)
                {
                }
                // Without a context, Report, the result handler and any message box run on the
                // pool thread.
                if (context != null)
                    context.Post(_ => Report(status, latest, showDialog), null);
                else
                    Report(status, latest, showDialog);
            });
        }

        private static void Report(CheckUpdateStatus status, string latest, ShowDialogEn showDialog)
        {
            result?.Invoke(status);
            // With ShowDialogEn.None the outcome goes only to result.
            if (showDialog != ShowDialogEn.Always)
                return;
            string text = status == CheckUpdateStatus.UpdateAvailable ? string.Format(tr("Version {0} is available."), latest)
                : status == CheckUpdateStatus.UpToDate ? tr("Configuration Manager is up to date.")
                : tr("The update server could not be reached.");
            System.Windows.Forms.MessageBox.Show(text, tr("Check for update"));
        }
    }
}
