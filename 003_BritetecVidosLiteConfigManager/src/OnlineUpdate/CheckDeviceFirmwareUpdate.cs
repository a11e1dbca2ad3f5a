/*
 * Checks a firmware download server for newer camera firmware, lets the user confirm an update,
 * downloads the needed files with SHA-256 verification and hands them to the firmware upload
 * dialog. Check keeps one static instance: Start requests the server index, OnResponse parses the
 * XML into FirmwareFile entries, and ProcessFirmwareFiles groups them by platform and version and
 * collects the devices whose own version is older. SetStatus reports the result on the UI thread
 * through DeviceManager.SynchronizingObject. For available updates ShowListDialog asks the user,
 * CreateFirmwareFileList picks final and intermediate files, and DownloadFirmwareFiles runs
 * DownloadFirmwareFilesAsync on a worker behind a modal progress dialog before
 * ShowFirmwareUploadDialog passes the files on. The platform map, device list and download
 * dictionary are instance fields filled and read in that order.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using IO = System.IO;
using System.Linq;
using System.Net;
using System;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using static DeviceFirmwareXmlParser;
using Britetec.VidosLite.ConfigManager.DBControls;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Security.Cryptography;
using EventArgs = System.EventArgs;
using System.Text.RegularExpressions;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;

namespace Britetec.VidosLite.ConfigManager.OnlineUpdate
{
    /// <summary>
    /// Holds one update check run; instances are only created through Check, which keeps the
    /// current one in a static field.
    /// </summary>
    public class CheckDeviceFirmwareUpdate
    {
        /// <summary>
        /// Lifecycle of a run: None until Start, CheckRunning while the index request is open, then
        /// one of the three results set by SetStatus.
        /// </summary>
        public enum CheckUpdateStatus
        {
            None,
            CheckRunning,
            UpToDate,
            UpdateAvailable,
            Error
        }
        /// <summary>
        /// Pairs a device with a set of firmware files offered for it.
        /// </summary>
        public class DeviceFirmwareInfo
        {
            public IDevice Device { get; set; } // GCA ID Key

            public HashSet<FirmwareFile> AvailableFirmware { get; set; } = new HashSet<FirmwareFile>();

            public DeviceFirmwareInfo(IDevice device)
            {
                Device = device;

            }
        }
        /// <summary>
        /// The run last started by Check; it stays here after finishing so a later Check can read
        /// its status and dispose it.
        /// </summary>
        private static CheckDeviceFirmwareUpdate m_checkUpdateInstance = null;
        public CheckUpdateStatus Status { get; private set; }

        private IEnumerable<IDevice> m_devices;

        /// <summary>
        /// Devices found to have a newer version on the server, filled by ProcessFirmwareFiles
        /// without duplicates and read by the list dialog, the file selection and the upload step.
        /// </summary>
        private List<IDevice> m_devicesWithAvailableFirmware { get; set; } = new List<IDevice>();

        /// <summary>
        /// Read from the application's configuration folder when the instance is built;
        /// CreateFirmwareFileList uses it to find intermediate versions a platform must pass
        /// through, and skips that step when it is null.
        /// </summary>
        FirmwareDependencies m_dependencies = FirmwareDependencyParser.ParseFromFile(IO.Path.Combine(Config.GetConfPathAppRoot(), "firmware-depedencies.json"));

        /// <summary>
        /// Created lazily in Start and reused for every file download; released by Dispose.
        /// </summary>
        AdvHttpClient m_httpClient = null;
        const string ServerURL = "https://downloadstore.example";
        /// <summary>
        /// Config key that may override ServerURL; ServerIndexPath is appended to whichever base is
        /// used, to request the XML index of firmware files.
        /// </summary>
        const string ServerURLPath = "/config/ConfigManager/OnlineUpdate/FirmwareServerUrl";
        const string ServerIndexPath = "/index.php?type=FW&format=XML";

        /// <summary>
        /// Platform name to (version string as written in the file name to file). A later file with
        /// the same platform and version replaces the earlier one.
        /// </summary>
        Dictionary<string, Dictionary<string, FirmwareFile>> m_platformToFwVersion = new Dictionary<string, Dictionary<string, FirmwareFile>>();
        /// <summary>
        /// Parsed server index; null until OnResponse parses a response.
        /// </summary>
        List<FirmwareFile> m_firmwareFiles = null;


        /// <summary>
        /// Both this and the token source live only while DownloadFirmwareFiles runs; the worker
        /// and the FormClosing handler check them for null because the finally block clears them.
        /// </summary>
        private ProgressDialog m_progressDialog;
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Files chosen by CreateFirmwareFileList, keyed by file name so a file needed by several
        /// devices is downloaded once.
        /// </summary>
        Dictionary<string, FirmwareFile> m_filesToDownload = new Dictionary<string, FirmwareFile>();
        private CheckDeviceFirmwareUpdate(IEnumerable<IDevice> devices)
        {
            m_devices = devices;
        }
        /// <summary>
        /// Translates UI text with this class name as context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate(nameof(CheckDeviceFirmwareUpdate), text);
        }

        /// <summary>
        /// Releases the HTTP client; Check calls this before replacing a finished run.
        /// </summary>
        public void Dispose()
        {
            if (m_httpClient != null)
            {
                m_httpClient.Dispose();
                m_httpClient = null;
            }
        }

        /// <summary>
        /// Starts a run unless one is still running, in which case the call is dropped. Every other
        /// status, including None, leads to disposing the old instance and starting a fresh one
        /// with the new device list, so results of an earlier run are never reused.
        /// </summary>
        public static void Check(IEnumerable<IDevice> devices)
        {
            if (m_checkUpdateInstance != null)
            {
                switch (m_checkUpdateInstance.Status)
                {
                    case CheckUpdateStatus.CheckRunning:
                        return;
                    case CheckUpdateStatus.None:
                    case CheckUpdateStatus.UpToDate:
                    case CheckUpdateStatus.UpdateAvailable:
                    case CheckUpdateStatus.Error:
                        m_checkUpdateInstance.Dispose();
                        m_checkUpdateInstance = null;
                        break;
                }
            }
            m_checkUpdateInstance = new CheckDeviceFirmwareUpdate(devices);
            m_checkUpdateInstance.Start();
        }

        private void Start()
        {
            // Set before the request so a Check arriving meanwhile sees CheckRunning and returns.
            Status = CheckUpdateStatus.CheckRunning;
            if (m_httpClient == null)
                m_httpClient = new AdvHttpClient(new NetworkCredential(), new CertificateValidation(ValidateStrictMode), false);

            // Asynchronous; OnResponse receives the progress and completion notifications.
            m_httpClient.GetAsync(Config.GetValue(Config.ConfigFile.AppConfig, ServerURLPath, ServerURL) + ServerIndexPath, OnResponse);
        }

        /// <summary>
        /// Records the result and reports it. Messages and the list dialog are posted to the UI
        /// thread, so this returns before anything is shown; None and CheckRunning show nothing.
        /// </summary>
        private void SetStatus(CheckUpdateStatus status, string errMsg = null)
        {
            Status = status;
            switch (status)
            {
                case CheckUpdateStatus.Error:
                    ShowMessage(tr("Error"),
                                errMsg ?? tr("An error occurred while checking for updates."),
                                MessageBoxIcon.Error);
                    break;
                case CheckUpdateStatus.UpToDate:
                    ShowMessage(tr("Up to Date"),
                                tr("All devices are up to date."),
                                MessageBoxIcon.Information);
                    break;
                case CheckUpdateStatus.UpdateAvailable:
                    {
                        Action a = new Action(() => { ShowListDialog(); });
                        DeviceManager.SynchronizingObject.BeginInvoke(a, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only CPPx cameras get a platform, taken from the GUI platform string with any ".SMARC"
        /// removed so it can match the platform part of firmware file names. Other devices get "",
        /// which matches no key because ParseFirmwareName requires at least one platform character.
        /// </summary>
        private string GetDevicePlatform(IDevice device)
        {
            if (device.TypeInfo.IsCPPxCamera)
            {
                return device.TypeInfo.PlatformGuiString.Replace(".SMARC", "");
            }
            return "";
        }

        /// <summary>
        /// Returns "" when the platform has no files.
        /// </summary>
        private string GetLatestFirmwareVersionForDevice(IDevice device)
        {
            string platform = GetDevicePlatform(device);
            if (m_platformToFwVersion.TryGetValue(platform, out Dictionary<string, FirmwareFile> versions))
            {
                // Keys are compared as Version, not as text: with "8.9.0001" and "8.10.0008", text
                // order would pick 8.9 while Version order picks 8.10.0008.
                string latestVersion = versions.Keys.OrderByDescending(v => new Version(v)).FirstOrDefault();
                return latestVersion;
            }
            return "";
        }

        /// <summary>
        /// Posted with BeginInvoke so it can be called from worker or callback threads; the caller
        /// does not wait for the box to close.
        /// </summary>
        private void ShowMessage(string title, string message, MessageBoxIcon icon)
        {
            {
                Action a = new Action(() =>
                {
                    TopMostMessageBox.Show(message, title, MessageBoxButtons.OK, icon);
                });
                DeviceManager.SynchronizingObject.BeginInvoke(a, null);
            }
        }

        /// <summary>
        /// Runs on the UI thread, posted by SetStatus. Lists each device with its current and
        /// newest available version; the dialog's copy button is relabelled Update and returns OK,
        /// which starts file selection and download.
        /// </summary>
        private void ShowListDialog()
        {
            TreeViewDialog d = new TreeViewDialog(false)
            {
                Width = 800,
                Text = tr("Updates Available")
            };
            d.ButtonClose.Text = tr("Cancel");
            d.ButtonClose.DialogResult = DialogResult.Cancel;
            d.ButtonCopy.Text = tr("Update");
            d.ButtonCopy.DialogResult = DialogResult.OK;

            d.TreeListView.AddColumnHead(tr("Device"), 40, false, true);
            d.TreeListView.AddColumnHead(tr("IP address"), 15, false, true);
            d.TreeListView.AddColumnHead(tr("Current version"), 20, false, false);
            d.TreeListView.AddColumnHead(tr("Available version"), 20, false, false);

            foreach (var dev in m_devicesWithAvailableFirmware)
            {
                DBTreeListViewNode node = new DBTreeListViewNode(dev.Name);
                node.AddCell(dev.URL.IpAddress);
                node.AddCell(dev.RcppDeviceClass?.SWVersionHR);
                node.AddCell(GetLatestFirmwareVersionForDevice(dev));
                d.TreeListView.AddNode(null, node, true);
            }
            // Modal; the rest of the update flow runs only after the user closes it.
            DialogResult r = d.ShowDialog();
            d.Dispose();
            if (r == DialogResult.OK)
            {
                // Devices whose version string cannot be parsed are listed but add no files, so
                // the count can still be zero here.
                CreateFirmwareFileList();
                if (m_filesToDownload.Count == 0)
                {
                    ShowMessage(tr("No Firmware"), tr("No firmware files available for download."), MessageBoxIcon.Information);
                    return;
                }
                DownloadFirmwareFiles();
            }
        }

        /// <summary>
        /// Builds the local path of every chosen file; if any is missing, for example because its
        /// download failed and was deleted, the whole upload is abandoned with one error message.
        /// Otherwise all listed devices and all files are passed to the upload manager together.
        /// </summary>
        private void ShowFirmwareUploadDialog()
        {
            List<string> firmwareFilesToUpload = new List<string>();
            foreach (var kvp in m_filesToDownload)
            {
                var fwFile = kvp.Value;
                string fileName = fwFile.Name;
                string destinationPath = Config.GetFirmwareFilesPath();
                string destinationFilePath = IO.Path.Combine(destinationPath, fileName);

                if (IO.File.Exists(destinationFilePath))
                {
                    firmwareFilesToUpload.Add(destinationFilePath);
                }
                else
                {
                    Log($"Firmware file not found for upload: {destinationFilePath}");
                    ShowMessage(tr("Error"), string.Format(tr("Firmware file not found: {0}"), fileName), MessageBoxIcon.Error);
                    return;
                }
            }

            FirmwareUploadManager.ShowFirmwareUploadDialog(m_devicesWithAvailableFirmware, firmwareFilesToUpload, false);
        }

        /// <summary>
        /// Second stage after OnResponse: index the server files by platform and version, then mark
        /// each CPPx device for which any indexed version is newer than its own, and finish with
        /// SetStatus.
        /// </summary>
        private void ProcessFirmwareFiles()
        {
            if (m_firmwareFiles == null || !m_firmwareFiles.Any())
            {
                SetStatus(CheckUpdateStatus.UpToDate);
                return;
            }

            // Build dictionary of files:  platform -> version -> device firmware file
            // Parse file names to extract platform and firmware version:
            // e.g.: "CPP13.-M.-.PC-4000i_FW_8.18.0066.fw" -> "CPP13" platform, ".-M.-PC-4000i" as plattform-branch and "8.18.0066" as firmware version
            foreach (var file in m_firmwareFiles)
            {
                // Entries without a .fw name, or whose name does not fit ParseFirmwareName, are
                // skipped.
                if (!string.IsNullOrEmpty(file.Name) &&
                    file.Name.EndsWith(".fw", StringComparison.OrdinalIgnoreCase))
                {
                    if (ParseFirmwareName(file.Name, out string platform, out string version))
                    {
                        if (!m_platformToFwVersion.ContainsKey(platform))
                        {
                            m_platformToFwVersion[platform] = new Dictionary<string, FirmwareFile>();
                        }
                        // e.g.: platform: AUTODOME_IP_STARLIGHT_5100i, version: 8.10.0008, file.Name: Autodome_IP_Starlight_5000i_5100i_FW_8.10.0008.fw
                        m_platformToFwVersion[platform][version] = file;
                    }
                }
            }

            // "devices" has all devices found in network; these can be of other product types!
            // We only need the ones with a platform that we found before
            // We need to find which devices needs a new firmware version and which not.

            foreach (IDevice dev in m_devices)
            {
                // Non-CPPx devices are skipped because they have no platform.
                if (dev.TypeInfo.IsCPPxCamera)
                {
                    string platform = GetDevicePlatform(dev);
                    string swVersionHr = dev.RcppDeviceClass?.SWVersionHR;
                    if (m_platformToFwVersion.ContainsKey(platform))
                    {
                        Dictionary<string, FirmwareFile> versionToFile = m_platformToFwVersion[platform];

                        // e.g.: device "NBE-8004-AL" version HR:8.11.0039, and a file in "versionToFile" dict "8.12.0061"
                        foreach (var availableVersionStr in versionToFile.Keys)
                        {
                            // One newer version is enough to mark the device, so the loop breaks.
                            // Example: current "8.11.0039" against "8.12.0061" parses to 8.11.39
                            // and 8.12.61 and gives a positive result.
                            if (CompareVersions(availableVersionStr, swVersionHr) > 0)
                            {
                                // Guards against the same device appearing twice in the input
                                // sequence.
                                if (!m_devicesWithAvailableFirmware.Contains(dev))
                                {
                                    m_devicesWithAvailableFirmware.Add(dev);
                                }
                                break;
                            }
                        }
                    }
                }
            }

            if (m_devicesWithAvailableFirmware.Count > 0)
            {
                // new firmware available
                SetStatus(CheckUpdateStatus.UpdateAvailable);
            }
            else
            {
                // Firmare is up to date
                SetStatus(CheckUpdateStatus.UpToDate);
            }

        }

        /// <summary>
        /// Drops null or empty messages, so callers can pass optional text such as an empty
        /// inner-exception note.
        /// </summary>
        private void Log(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            CmLog.Log(LoggingCategory.FirmwareUpload, message);
        }

        /// <summary>
        /// Numeric comparison when both strings parse as Version; otherwise ordinal text
        /// comparison, in which a null string sorts before any other, so a device with no version
        /// string compares as older.
        /// </summary>
        private int CompareVersions(string version1, string version2)
        {
            if (Version.TryParse(version1, out Version v1) && Version.TryParse(version2, out Version v2))
            {
                return v1.CompareTo(v2);
            }
            // Fallback to string comparison if parsing fails
            return string.Compare(version1, version2, StringComparison.Ordinal);
        }

        /// <summary>
        /// Splits a name of the form platform_FW_version.fw. The platform may hold only letters,
        /// digits and dots, the version only digits and dots, and case is ignored. Example:
        /// "CPP13_FW_8.18.0066.fw" gives platform "CPP13" and version "8.18.0066"; a name with any
        /// other character in the platform part returns false.
        /// </summary>
        bool ParseFirmwareName(string name, out string platform, out string version)
        {
            platform = null;
            version = null;

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Pattern: {platform}_FW_{version}.fw
            // Example: CPP13.-M.-.PC-4000i_FW_8.18.0066.fw
            // Platfrom: CPP13.-M.-.PC-4000i (Platform is always upper case!)
            // version: 8.18.0066
            var regex = new Regex(@"^(?<platform>[A-Za-z0-9\.]+)_FW_(?<version>[\d\.]+)\.fw$", RegexOptions.IgnoreCase);
            var match = regex.Match(name);

            if (!match.Success)
            {
                return false;
            }

            platform = match.Groups["platform"].Value;
            version = match.Groups["version"].Value;
            return true;
        }

        private void PrintmPlatformToFwVersion()
        {
            foreach (var dev in m_platformToFwVersion)
            {
                foreach (var versToFile in dev.Value)
                {
                }
            }
        }

        private void PrintFilesToDownload()
        {
            foreach (var file in m_filesToDownload)
            {
            }
        }


        /// <summary>
        /// Chooses the files each marked device needs: its newest server version plus any
        /// intermediate versions the dependency file lists between its current and newest version.
        /// Devices with an unparsable current version, no files for the platform, or no newer
        /// version are skipped.
        /// </summary>
        void CreateFirmwareFileList()
        {
            foreach (IDevice dev in m_devicesWithAvailableFirmware)
            {
                if (!Version.TryParse(dev.RcppDeviceClass?.SWVersionHR, out Version currentVersion))
                {
                    continue;
                }

                if (!m_platformToFwVersion.TryGetValue(GetDevicePlatform(dev), out Dictionary<string, FirmwareFile> firmwareVersionsToFiles) || firmwareVersionsToFiles.Count == 0)
                {
                    continue;
                }

                // As in GetLatestFirmwareVersionForDevice, keys are ordered as Version.
                string latestVersionString = firmwareVersionsToFiles.Keys.OrderByDescending(v => new Version(v)).FirstOrDefault();
                if (string.IsNullOrEmpty(latestVersionString) || !Version.TryParse(latestVersionString, out Version latestVersion))
                {
                    continue;
                }

                // Needed since a device may have been marked through the text fallback of
                // CompareVersions.
                if (latestVersion <= currentVersion)
                {
                    continue;
                }

                // 2. Get intermediate files based on device platform.
                FirmwarePlatform fwPlatform = dev.GetFirmwarePlatform();
                // Holds intermediates strictly between current and newest, ascending. Example:
                // current 8.10.5, newest 8.18.66 and listed intermediates 8.12.0 and 8.20.0 keep
                // only 8.12.0.
                List<Version> intermediateVersions = new List<Version>();

                // Look up the platform in FirmwareDependencies to find required intermediates
                if (m_dependencies != null && m_dependencies.TryGetValue(fwPlatform, out PlatformFirmwares platformFirmwares))
                {
                    // Filter for intermediates that are strictly between currentVersion and latestVersion
                    foreach (Version intermediate in platformFirmwares.Intermediate)
                    {
                        if (intermediate > currentVersion && intermediate < latestVersion)
                        {
                            intermediateVersions.Add(intermediate);
                        }
                    }
                    // Sort intermediates just to be safe
                    intermediateVersions = intermediateVersions.OrderBy(v => v).ToList();
                }

                // Add intermediates to download list
                foreach (var requiredVersion in intermediateVersions)
                {
                    // Version.ToString() writes the parsed form, e.g. 8.12.61 for "8.12.0061", so
                    // the direct lookup only hits keys written that way; others go to the
                    // major.minor search below.
                    string requiredVersionString = requiredVersion.ToString();

                    // Try to find exact match first (e.g., from XML "BaseVersion")
                    if (firmwareVersionsToFiles.TryGetValue(requiredVersionString, out FirmwareFile intermediateFile))
                    {
                        if (!m_filesToDownload.ContainsKey(intermediateFile.Name))
                        {
                            m_filesToDownload[intermediateFile.Name] = intermediateFile;
                        }
                    }
                    else
                    {
                        // If exact version not found, look for a file that shares the major.minor version
                        // and take the one closest to the required intermediate version.
                        var candidate = firmwareVersionsToFiles
                            .Where(kvp =>
                            {
                                // Keys that do not parse as Version are excluded.
                                if (Version.TryParse(kvp.Key, out Version candidateVersion))
                                {
                                    bool matches = candidateVersion.Major == requiredVersion.Major &&
                                                   candidateVersion.Minor == requiredVersion.Minor;
                                    return matches;
                                }
                                return false;
                            })
                            .OrderBy(kvp =>
                            {
                                // Because the filter already fixed major and minor, only build and
                                // revision affect the distance, and a missing component (-1)
                                // counts as 0. Example: required 8.12.50 with candidates 8.12.55
                                // and 8.12.39 gives 500 and 1100, so 8.12.55 is chosen.
                                Version.TryParse(kvp.Key, out Version candidateVersion);
                                // Calculates absolute distance on each component
                                return (Math.Abs(candidateVersion.Major - requiredVersion.Major) * 1000000) +
                                       (Math.Abs(candidateVersion.Minor - requiredVersion.Minor) * 10000) +
                                       (Math.Abs((candidateVersion.Build >= 0 ? candidateVersion.Build : 0) - (requiredVersion.Build >= 0 ? requiredVersion.Build : 0)) * 100) +
                                       Math.Abs((candidateVersion.Revision >= 0 ? candidateVersion.Revision : 0) - (requiredVersion.Revision >= 0 ? requiredVersion.Revision : 0));
                            })
                            .FirstOrDefault();

                        // With no candidate, FirstOrDefault yields a default pair whose Value is
                        // null.
                        if (candidate.Value != null && !m_filesToDownload.ContainsKey(candidate.Value.Name))
                        {
                            m_filesToDownload[candidate.Value.Name] = candidate.Value;
                        }
                    }
                }

                // Add final version
                FirmwareFile finalFile = firmwareVersionsToFiles[latestVersionString];
                // The newest file is added after its intermediates; a file already picked for
                // another device is not added again.
                if (!m_filesToDownload.ContainsKey(finalFile.Name))
                {
                    m_filesToDownload[finalFile.Name] = finalFile;
                }
            }

            PrintFilesToDownload();
        }

        /// <summary>
        /// Returns true only if the file exists, an expected SHA-256 is given and the hex digest
        /// matches it. The expected value may contain colons and any case, so "ab:cd:…" is compared
        /// as "ABCD…". Any read or hash exception counts as a mismatch, and a missing checksum
        /// always fails, so such a file is never accepted.
        /// </summary>
        private bool CheckChecksum(string filePath, string sha256Checksum)
        {
            if (string.IsNullOrEmpty(filePath) || !IO.File.Exists(filePath))
            {
                Log($"File does not exist: {filePath}");
                return false;
            }

            if (string.IsNullOrEmpty(sha256Checksum))
            {
                Log("No checksum provided for verification");
                return false;
            }

            try
            {
                // Convert the expected checksum to uppercase without colons
                string expectedChecksum = sha256Checksum.Replace(":", "").ToUpperInvariant();

                // Calculate SHA-256 checksum
                using (var sha256 = SHA256.Create())
                {
                    using (var stream = IO.File.OpenRead(filePath))
                    {
                        byte[] hashBytes = sha256.ComputeHash(stream);
                        // BitConverter gives dash-separated hex pairs; removing the dashes yields
                        // the same form as the normalized expected value.
                        string calculatedChecksum = BitConverter.ToString(hashBytes).Replace("-", "")
                                                .ToUpperInvariant();

                        bool isValid = calculatedChecksum.Equals(expectedChecksum, StringComparison.OrdinalIgnoreCase);
                        if (isValid)
                        {
                            Log($"Checksum verification passed for: {IO.Path.GetFileName(filePath)}");
                        }
                        else
                        {
                            Log($"Checksum verification FAILED for: {IO.Path.GetFileName(filePath)}");
                            Log($"  Expected: {expectedChecksum}");
                            Log($"  Calculated: {calculatedChecksum}");
                        }
                        return isValid;
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Error calculating checksum for {filePath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs on the UI thread after the list dialog. Starts the worker, blocks in the modal
        /// progress dialog, then waits for the worker before cleaning up. Only an OK result, which
        /// the dialog can return after the worker relabels its button at the end, leads to the
        /// upload dialog, and that step rejects missing files.
        /// </summary>
        private void DownloadFirmwareFiles()
        {
            // Create progress dialog
            m_progressDialog = new ProgressDialog(tr("Downloading firmware files..."), String.Empty);
            m_progressDialog.Tag = true;    // Always cancellable
            m_progressDialog.Value = 0;
            m_progressDialog.Maximum = 100;
            m_progressDialog.StartPosition = FormStartPosition.CenterParent;

            // Register to close event to cancel download if dialog is closed early
            m_progressDialog.FormClosing += ProgressDialog_FormClosing;

            // Create cancellation token source
            m_cancellationTokenSource = new CancellationTokenSource();
            // The same token is given to Task.Run, the worker loop and each HTTP request.
            var cancellationToken = m_cancellationTokenSource.Token;

            // Start download in background
            var downloadTask = Task.Run(() => DownloadFirmwareFilesAsync(cancellationToken), cancellationToken);

            // Show dialog modally (blocking)
            DialogResult modalResult = m_progressDialog.ShowDialog();

            // Handle cancellation or error
            if (modalResult == DialogResult.Cancel || modalResult == DialogResult.Abort)
            {
                // Cancel or Abort means the dialog closed early; the worker stops before the next
                // file and the pending request receives the cancelled token.
                m_cancellationTokenSource?.Cancel();
            }

            // Wait for download to complete
            try
            {
                // Per-file errors are caught inside the worker, so exceptions reaching here come
                // from outside that loop, such as creating the target folder, or from
                // cancellation.
                downloadTask.Wait();
            }

            catch (AggregateException ex)
            {
                foreach (var innerEx in ex.InnerExceptions)
                {
                    if (innerEx is TaskCanceledException || innerEx is OperationCanceledException)
                    {
                        Log("Download canceled by user");
                        // Don't show error message for user-initiated cancellation
                    }
                    else
                    {
                        ShowMessage(tr("Error"), tr("Error downloading firmware files") + "\n" + innerEx.Message, MessageBoxIcon.Error);
                    }
                }
            }
            finally
            {
                // Close and cleanup progress dialog
                if (m_progressDialog != null)
                {
                    if (m_progressDialog.Visible)
                    {
                        m_progressDialog.Close();
                    }
                    // Unhooked before disposing so the handler is not left attached to the
                    // disposed form.
                    m_progressDialog.FormClosing -= ProgressDialog_FormClosing;
                    m_progressDialog.Dispose();
                    m_progressDialog = null;
                }

                // Cleanup cancellation token
                if (m_cancellationTokenSource != null)
                {
                    m_cancellationTokenSource.Dispose();
                    m_cancellationTokenSource = null;
                }

                // Continue with upload if not canceled and download was successful
                if (modalResult == DialogResult.OK)
                {
                    // Show firmware upload dialog
                    ShowFirmwareUploadDialog();
                }

            }
        }

        /// <summary>
        /// Any close of the progress dialog cancels the token, including the OK close after
        /// completion, when the worker loop has already ended.
        /// </summary>
        private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_cancellationTokenSource != null)
            {
                m_cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Worker: for each chosen file, keep an existing copy if its checksum matches, otherwise
        /// download into the firmware folder, wait for the HTTP callback, verify the checksum and
        /// delete the file on any failure. Errors are reported per file and the loop continues;
        /// cancellation is checked only between files.
        /// </summary>
        private async Task DownloadFirmwareFilesAsync(CancellationToken cancellationToken)
        {
            string destinationPath = Config.GetFirmwareFilesPath();

            // Ensure destination directory exists
            if (!IO.Directory.Exists(destinationPath))
            {
                IO.Directory.CreateDirectory(destinationPath);
            }

            int currentFileIndex = 0;
            // Counts every chosen file, including those later skipped because a valid copy exists.
            int totalFiles = m_filesToDownload.Count;

            foreach (var kvp in m_filesToDownload)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;

                currentFileIndex++;
                var firmwareFile = kvp.Value;
                string fileName = firmwareFile.Name;
                string downloadUrl = firmwareFile.URL;
                string destinationFilePath = IO.Path.Combine(destinationPath, fileName);

                // Check if file already exists with valid checksum
                if (IO.File.Exists(destinationFilePath) && CheckChecksum(destinationFilePath, firmwareFile.SHA256Checksum))
                {
                    // File already exists and is valid, skip download
                    Log($"File already exists with valid checksum, skipping download: {fileName}");
                    continue;
                }
                else if (IO.File.Exists(destinationFilePath))
                {
                    // File exists but checksum is invalid, delete it and download again
                    Log($"File exists but checksum is invalid, re-downloading: {fileName}");
                    try
                    {
                        // If deletion fails the file stays, so the stream below opens it in Append
                        // mode.
                        IO.File.Delete(destinationFilePath);
                    }
                    catch (Exception deleteEx)
                    {
                        Log($"Could not delete invalid file {fileName}: {deleteEx.Message}");
                        // Continue with download attempt anyway
                    }
                }

                // Update progress dialog on UI thread
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    // The dialog may already be gone when this posted action runs, hence the null
                    // check.
                    if (m_progressDialog != null)
                    {
                        m_progressDialog.DisplayText = string.Format(tr("Downloading file {0} of {1}: {2}"),
                            currentFileIndex, totalFiles, fileName);
                        m_progressDialog.Value = 0;
                    }
                }), null);

                try
                {
                    // Use FileStream for direct writing during download
                    // Use FileMode.Append if a file is still present, otherwise create a new one

                    // Create a completion source to wait for download to finish
                    var downloadComplete = new System.Threading.Tasks.TaskCompletionSource<bool>();

                    // Track progress
                    int lastPercentDone = 0;

                    // Append is used only when a file is still present at this point, which
                    // happens after a failed delete; otherwise a new file is created.
                    using (var fileStream = new IO.FileStream(destinationFilePath,
                        IO.File.Exists(destinationFilePath) ? IO.FileMode.Append : IO.FileMode.Create,
                        IO.FileAccess.ReadWrite))
                    {
                        // Reset progress for each download attempt
                        lastPercentDone = 0;

                        // Set up the response callback to report progress
                        m_httpClient.GetAsync(downloadUrl, (response) =>
                        {
                            // Completion settles the TaskCompletionSource the loop awaits; an
                            // error becomes an exception handled by the catch below.
                            if (response.Completed)
                            {
                                if (response.Error)
                                {
                                    Log($"Error downloading file {fileName}: {response.ErrorMessage}");
                                    downloadComplete.SetException(new Exception(response.ErrorMessage ?? tr("Unknown error during download")));
                                }
                                else
                                {
                                    downloadComplete.SetResult(true);
                                }
                            }
                            else
                            {
                                // Progress reporting for incremental download - only update when progress increases
                                if (response.PercentDone > lastPercentDone)
                                {
                                    // Only increases are forwarded, so the progress bar never
                                    // jumps back and repeated values cause no posts.
                                    lastPercentDone = response.PercentDone;
                                    // Update progress on UI thread
                                    DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                                        {
                                            if (m_progressDialog != null)
                                            {
                                                m_progressDialog.Value = lastPercentDone;
                                            }
                                        }), null);
                                }
                            }
                        }, null, fileStream, cancellationToken);

                        // Wait for the download to complete
                        await downloadComplete.Task;
                    }

                    // After the stream is closed, verify checksum
                    if (!CheckChecksum(destinationFilePath, firmwareFile.SHA256Checksum))
                    {
                        // Thrown so the catch below reports the file and deletes it.
                        Log($"Checksum verification failed for downloaded file: {fileName}");
                        throw new Exception(tr("Checksum verification failed"));
                    }

                    Log($"Successfully downloaded and verified: {fileName}");
                }
                catch (Exception ex)
                {
                    // HTTP errors, cancellation and checksum failures all land here; the file is
                    // reported and removed, then the loop moves on.
                    string errorMessage = string.Format(tr("Failed to download {0}: {1}"), fileName, ex.Message);
                    string innerExceptionDetails = ex.InnerException != null ?
                        $" Inner exception: {ex.InnerException.Message}" : string.Empty;
                    Log(errorMessage);
                    Log(innerExceptionDetails);

                    DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                    {
                        ShowMessage(tr("Error"), errorMessage, MessageBoxIcon.Error);
                    }), null);

                    // Clean up partial download
                    if (IO.File.Exists(destinationFilePath))
                    {
                        // Deletion errors are ignored so one locked file does not stop the
                        // remaining downloads.
                        try
                        {
                            IO.File.Delete(destinationFilePath);
                        }
                        catch
                        {
                            // Ignore cleanup errors
                        }
                    }
                }
            }

            // Report completion to UI
            DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
            {
                // Relabelling the cancel button to Continue with DialogResult OK makes pressing it
                // close the modal dialog with OK, the only result for which DownloadFirmwareFiles
                // proceeds to upload.
                if (m_progressDialog != null)
                {
                    m_progressDialog.Value = m_progressDialog.Maximum;
                    m_progressDialog.DisplayText = tr("Download completed");
                    m_progressDialog.ButtonCancel.Text = tr("Continue");
                    m_progressDialog.ButtonCancel.DialogResult = DialogResult.OK;
                }
            }), null);
        }

        /// <summary>
        /// Callback for the index request. Progress notifications are ignored; an error, an empty
        /// body or an XML parse failure ends the run with Error status; otherwise the parsed list
        /// goes to ProcessFirmwareFiles.
        /// </summary>
        void OnResponse(AdvHttpClientResponse r)
        {
            if (!r.Completed)
                return; // ignore / drop

            if (r.Error)
            {
                SetStatus(CheckUpdateStatus.Error, r.ErrorMessage);
                return;
            }

            string xmlString = r.StringContent;
            if (string.IsNullOrEmpty(xmlString))
            {
                SetStatus(CheckUpdateStatus.Error, (tr("Invalid data received from server")));
                return;
            }

            try
            {
                var parser = new DeviceFirmwareXmlParser();
                m_firmwareFiles = parser.ParseXmlFile(xmlString);
            }
            catch (System.Exception ex)
            {
                SetStatus(CheckUpdateStatus.Error, (tr("Error parsing server response") + "\n" + ex.Message));
                return;
            }

            ProcessFirmwareFiles();
        }
    }
}
