/*
 * Compares each selected device's last saved settings backup with settings loaded live from the
 * device, and highlights the differing configuration entries in the open view. Turning Active on
 * subscribes to target-selection changes and starts a comparison run. A run starts one
 * settings-loading task per device that has a backup. Each task's continuation stores the live
 * snapshot, and once none are pending, MarkChanges diffs the pairs and calls Highlight. Runs share
 * the static CTS and lastTarget, and status reaches the UI through the setProgress callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class LiveCompare
    {
        static string tr(string text)
        {
            return Translator.Translate("LiveCompare", text);
        }

        static bool m_active = false;
        public static bool Active
        {
            get
            {
                return m_active;
            }
            // StopComparasion returns early when Active is false, so it must run before m_active
            // changes for a switch-off to cancel the running comparison.
            set
            {
                if (!value)
                    StopComparasion();
                m_active = value;
                // Unsubscribing first keeps repeated true assignments from attaching the handler
                // more than once.
                Britetec.VidosLite.ConfigManager.Controls.ResourceView.targetsChanges -= View_selectedTargetChanged;
                if (value)
                {
                    Britetec.VidosLite.ConfigManager.Controls.ResourceView.targetsChanges += View_selectedTargetChanged;
                    StartComparasion();
                }
                else
                {
                    ResetLastTarget();
                    setProgress?.Invoke(false, string.Empty, false, 0);
                }
            }
        }

        private static CancellationTokenSource CTS = new CancellationTokenSource();
        private static Object SyncObject = new Object();

        /// <summary>
        /// Pairs the stored backup (Backup1) with the live snapshot (Backup2), which stays null
        /// until the device's loading task succeeds.
        /// </summary>
        private class DeviceBackupDataPair
        {
            public SettingsSnap Backup1;
            public SettingsSnap Backup2;

            public DeviceBackupDataPair(SettingsSnap b1, SettingsSnap b2=null)
            {
                Backup1 = b1;
                Backup2 = b2;
            }
        }
        /// <summary>
        /// Judging by the calls in this class, it takes a flag that is false only to clear the
        /// status, a text, a flag that is true only for percentage loading reports, and the
        /// percentage.
        /// </summary>
        public static Action<bool, string, bool, int> setProgress;

        public static readonly string LoadingText = tr("Loading...");
        /// <summary>
        /// Searches the backup files in enumeration order and returns the first entry that holds
        /// this device, or null when none does.
        /// </summary>
        private static DeviceBackupData GetLastBackup(IDevice device)
        {
            // An empty BackupsByFile makes FirstOrDefault yield a default pair whose Value is
            // null, so the search is skipped.
            if (BackupData.BackupsByFile.FirstOrDefault().Value == null || device == null) return null;
            foreach (var backupData in BackupData.BackupsByFile)
            {
                DeviceBackupData result = null;
                if (backupData.Value.TryGetByDevice(device, out result))
                {
                    return result;
                }
            }
            return null;
        }



        #region Comparison
        /// <summary>
        /// Remembers the targets of the last started run so that repeated selection events for the
        /// same targets do not restart it; ResetLastTarget forces the next start to run.
        /// </summary>
        static IIoTarget lastTarget = null;
        public static void ResetLastTarget()
        {
            lastTarget = null;
        }

        public static void StartComparasion()
        {
            var rView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
            if (rView.Targets == lastTarget) return;
            lastTarget = rView.Targets;
            StopComparasion();
            // Highlighting with empty sets drops the marks left by a previous run before new
            // results arrive.
            Highlight(Enumerable.Empty<string>().ToArray(), Enumerable.Empty<string>().ToArray(), new Dictionary<IDevice, string[]>());
            bool BackupFound = false;
            Dictionary<IDevice, DeviceBackupDataPair> comapreList = new Dictionary<IDevice, DeviceBackupDataPair>();
            if (rView.Targets.Devices.Count() == 0)
            {
                setProgress?.Invoke(false, string.Empty, false, 0);
                return;
            }
            Dictionary<IDevice, SettingsBackup> backups = new Dictionary<IDevice, SettingsBackup>();
            // Sums loaded and expected pages over the entries still held in backups; for example 3
            // of 12 pages reports 25 percent. After a failure backups is null and nothing is
            // reported.
            Action<int, int> Progress = (a, b) =>
            {

                int actual, max;
                lock (comapreList)
                {
                    if (backups == null) return;
                    actual = backups.Select(x => x.Value.Loaded).Sum();
                    max = backups.Select(x => x.Value.PagesToBeLoaded).Sum();
                }
                sendProgress(actual, max);
            };
            // Captured locally because StopComparasion replaces the CTS field, so the
            // continuations of this run keep checking this run's token.
            var cts = CTS;
            foreach (var device in rView.Targets.Devices)
            {
                if (device == null) continue;
                var saveData = GetLastBackup(device);
                if (saveData == null) continue;
                SettingsSnap backupData = null;
                if (saveData.TryGetSettings(out backupData) == false) continue;

                // A device is paired here even if creating its SettingsBackup throws below, but
                // MarkChanges skips it because its Backup2 stays null.
                comapreList.Add(device, new DeviceBackupDataPair(backupData));
                BackupFound = true;
                SettingsBackup settings = null;
                try
                {
                    settings = new SettingsBackup(null, device, cts.Token);
                    settings.progress += Progress;

                    backups.Add(device, settings);
                }
                catch { }
            }

            // On success it stores the live settings and removes the device from the pending set,
            // diffing all pairs when that set becomes empty. Any cancelled or faulted task cancels
            // the whole run and nulls backups, which also silences the Progress callback.
            Action<Task<SettingsBackup>> cmpListResult = (result) =>
             {
                 lock (comapreList)
                 {
                     if (!cts.IsCancellationRequested && !result.IsCanceled && result.IsCompleted && !result.IsFaulted)
                     {
                         var dev = result.Result.Device;
                         comapreList[dev].Backup2 = result.Result.Settings;
                         if (backups != null)
                         {
                             if (backups.ContainsKey(dev))
                             {
                                 backups.Remove(dev);
                             }
                             if (backups.Count == 0)
                             {
                                 MarkChanges(comapreList);
                             }
                         }
                     }
                     else
                     {
                         cts.Cancel();
                         if (backups != null)
                         {
                             backups.Clear();
                             backups = null;
                         }
                     }
                 }
             };

            // Enumerates a snapshot because the continuations remove entries from backups while
            // tasks complete.
            foreach (var bbb in backups.Values.ToArray())
            {
                bbb.CreateTask(cts.Token).ContinueWith(cmpListResult);
            }

            if (!BackupFound)
            {
                setProgress?.Invoke(true, tr("No backups found."), false, 0);
            }

        }

        private static void View_selectedTargetChanged(IIoTarget targets)
        {
            StartComparasion();
        }
        private static void sendProgress(int actual, int max)
        {
            // A zero total yields no report, which also avoids dividing by zero.
            if (max == 0)
                return;
            setProgress?.Invoke(true, LoadingText, true, actual * 100 / max);
        }
        public static void StopComparasion()
        {
            if (Active == false) return;
            CTS.Cancel();
            CTS = new CancellationTokenSource();
            Highlight(Enumerable.Empty<string>().ToArray(), Enumerable.Empty<string>().ToArray(), new Dictionary<IDevice, string[]>());
        }
        /// <summary>
        /// Holding SyncObject serialises difference calculations. Differences without an absolute
        /// CID or page CID are skipped. The reported count is the number of distinct CIDs across
        /// all devices: if device A differs in X and Y and device B in X, the message reads 2
        /// differences found.
        /// </summary>
        private static void MarkChanges(Dictionary<IDevice, DeviceBackupDataPair> comapreList)
        {
            lock (SyncObject)
            {
                setProgress?.Invoke(true, tr("Calculating differences"), false, 0);
                var differencesByCIDs = new Dictionary<IDevice, string[]>();

                List<string> pageAbsoluteCIDs = new List<string>();
                List<string> pageGroupName = new List<string>();
                List<string> cids = new List<string>();

                foreach (var bdp in comapreList)
                {
                    if (bdp.Value.Backup1 != null && bdp.Value.Backup2 != null)
                    {
                        var hasChanges = false;
                        var differences = ConfigDiffrence.Compare(bdp.Key, bdp.Value.Backup1, bdp.Value.Backup2, "Last backup", "Current values", out hasChanges);
                        if (differences.Count == 0) continue;
                        List<string> cid = new List<string>();
                        foreach (var dif in differences)
                        {
                            if (string.IsNullOrEmpty(dif.AbosluteCID) || string.IsNullOrEmpty(dif.PageAbsoluteCID)) continue;
                            cid.Add(dif.AbosluteCID);
                            if (!cids.Contains(dif.AbosluteCID)) cids.Add(dif.AbosluteCID);
                            pageAbsoluteCIDs.Add(dif.PageAbsoluteCID);
                            pageGroupName.Add(dif.PageGroupName);
                        }
                        // Keeps each device's CIDs separately and without duplicates, so the grid
                        // view can mark them per device.
                        differencesByCIDs.Add(bdp.Key, cid.ToArray().Distinct().ToArray());
                    }
                }
                if (cids.Count == 0)
                    setProgress?.Invoke(true, tr("No differences found"), false, 0);
                else if (cids.Count == 1)
                    setProgress?.Invoke(true, tr("1 difference found"), false, 0);
                else
                    setProgress?.Invoke(true, string.Format(tr("{0} differences found"), cids.Count), false, 0);

                if (cids.Count > 0)
                    Highlight(pageGroupName.Distinct().ToArray(), pageAbsoluteCIDs.Distinct().ToArray(), differencesByCIDs);
            }
        }

        /// <summary>
        /// Re-posts itself to the UI thread when needed. It prefers the grid view and otherwise
        /// merges all devices' CIDs into one distinct list for the forms configuration view.
        /// </summary>
        private static void Highlight(string[] pageGroups, string[] pages, Dictionary<IDevice, string[]> cids)
        {
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => Highlight(pageGroups, pages, cids)), null);
                return;
            }
            Britetec.VidosLite.ConfigManager.DynLayout.GridView.GridView gv;
            if (GlobalState.Instance.MainWindow.TryGetGridView(out gv))
            {
                gv.Highlight(Britetec.VidosLite.ConfigManager.Controls.HighlightMode.ConfigDifferences, pageGroups, pages, cids);
            }
            else
            {
                var currentView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView().IConfigView as FormsDeviceConfigView;
                if (currentView == null) return;

                List<string> cidsList = new List<string>();
                foreach (var diff in cids)
                {
                    cidsList.AddRange(diff.Value);
                }
                currentView?.Highlight(Britetec.VidosLite.ConfigManager.Controls.HighlightMode.ConfigDifferences, cidsList.Distinct());
            }
            
        }
        #endregion
    }
}
