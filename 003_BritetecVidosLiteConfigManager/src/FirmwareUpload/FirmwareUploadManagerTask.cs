/*
 * Drives one interactive firmware upload run. It lets the user pick files, checks per-module
 * versions for certain BiCom devices, and opens the upload dialog. Run first checks whether any
 * device passes IsAutoDomeGen4; if so it shows a config wizard and builds m_subComponents from the
 * devices' BiCom subcomponents. It then pauses network scanning and system monitoring and asks for
 * files if none were given. On that branch, the directory of the chosen file and its .G4i files
 * are compared with device versions in a component dialog. The component picks decide whether the
 * main upload dialog opens, after which the monitoring state is restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class FirmwareUploadManagerTask
    {
        /// <summary>
        /// One module family row for the component dialog. DevVersion and FileVersion start empty,
        /// meaning no value seen yet. They become Translations.Multiple once two different values
        /// have been seen.
        /// </summary>
        public class SubComponent
        {
            public CheckState CheckState;
            public int FamilyID;
            public string DevVersion = "";
            public string FileVersion = "";
            public string ModuleName = "";

            public SubComponent(string moduleName, int familyID)
            {
                ModuleName = moduleName;
                FamilyID = familyID;
            }
        }

        /// <summary>
        /// Selects which of a SubComponent's two version fields SetSubComponentVersion updates.
        /// </summary>
        public enum VersionTypeEn
        {
            File,
            Device
        }

        public static string tr(string text) { return Translator.Translate("FirmwareUploadManagerTask", text); }
        IEnumerable<IDevice> m_devices = null;
        /// <summary>
        /// Starts as OK and is overwritten by each component dialog. Run reads it right after
        /// ShowComponentDialog.
        /// </summary>
        DialogResult m_componentDialogResult = DialogResult.OK;

        string m_path = "";
        /// <summary>
        /// Starts from the application config, with "C:\\" as the default. Run writes the final
        /// value back, so the next run opens in the last used folder.
        /// </summary>
        string m_firmwareDirectory = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/FirmwareUploadInitialDirectory", "C:\\");
        List<string> m_firmwareFiles = new List<string>();

        /// <summary>
        /// FirmwareFile entries: the selected .bin/.32x/.fw file registered by SetPath, plus each
        /// .G4i file found in its directory by GetFirmwareFiles.
        /// </summary>
        ArrayList m_componentFirmwareFiles = new ArrayList();
        /// <summary>
        /// Filled only by CreateSubComponents. SetComponent and SetSubComponentDevVersion cast
        /// lookups from it without a null check, so a family must already be present before they
        /// are called.
        /// </summary>
        Hashtable m_subComponents = new Hashtable(); // familyID, SubComponent

        bool m_topMost = false;

        /// <summary>
        /// True only when an IP panel family exists and its row is Checked; Indeterminate or
        /// Unchecked counts as not selected.
        /// </summary>
        public bool IpPanelSelected
        {
            get {
                if (!m_subComponents.ContainsKey((int)BiComSubcomponentType.IpPanel))
                {
                    return false;
                }

                if(((SubComponent)m_subComponents[(int)BiComSubcomponentType.IpPanel]).CheckState == CheckState.Checked)
                {
                    return true;
                }

                return false; 
            }
        }

        /// <summary>
        /// Passed-in files skip the file dialog in Run. The directory of the first file replaces
        /// the configured start directory, and the list itself is kept as given.
        /// </summary>
        public FirmwareUploadManagerTask(IEnumerable<IDevice> devices, List<string> files, bool topMost)
        {
            m_devices = devices;

            if (files != null && files.Count > 0)
            {
                m_firmwareDirectory = PathFileTools.GetPath(files.FirstOrDefault(), true, true);
                m_firmwareFiles = files;
            }
            m_topMost = topMost;

        }

        /// <summary>
        /// Returns true only when the device type is AutoDomeDevice or Unknown, it has BiCom
        /// properties, and its BiCom type lies outside the AutoDomeGen4..AutoDome7000Gen4 range.
        /// Devices of other types, devices without BiCom properties, and devices inside that range
        /// give false.
        /// </summary>
        private bool IsAutoDomeGen4(IDevice device)
        {
            DeviceType deviceType = device.Type;
            if (deviceType == DeviceType.AutoDomeDevice || deviceType == DeviceType.Unknown)
            {
                BiComDeviceProperties bicomProps;
                if(!device.Capabilities.TryGetBiCom(out bicomProps))
                {
                    return false;
                }

                BiComDeviceType biComType = bicomProps.Type;
                if (biComType >= BiComDeviceType.AutoDomeGen4 && biComType <= BiComDeviceType.AutoDome7000Gen4)
                {
                    return false;
                }
            }

            return deviceType == DeviceType.AutoDomeDevice || deviceType == DeviceType.Unknown;
        }

        /// <summary>
        /// DEC and VRM platform devices add *.exe to the file dialog filter.
        /// </summary>
        private bool IsPCSoftware(IDevice device)
        {
            DTPlatform platform = device.TypeInfo.Platform;
            return platform == DTPlatform.DEC || platform == DTPlatform.VRM;
        }
        /// <summary>
        /// Runs the whole flow on the caller's thread. The wizard, the file dialog and the
        /// component dialogs are modal, and the main upload dialog is modal only when m_topMost is
        /// set.
        /// </summary>
        public void Run()
        {
            bool gen4AD = m_devices.Any((d) => IsAutoDomeGen4(d));
            if (gen4AD)
            {
                // Show firmware download config.js wizard
                DownloadConfigJSDialog configWizard = new DownloadConfigJSDialog(m_devices);
                configWizard.ShowDialog();
                // Leaving the wizard without OK ends the run before anything is suspended, so
                // there is nothing to resume.
                if (configWizard.DialogResult != DialogResult.OK)
                {
                    configWizard.Dispose();
                    return;
                }

                configWizard.Dispose();

                // Subcomponent rows are built only on this branch, which is the same condition
                // that later leads to ShowComponentDialog, so the lookups there find their
                // families.
                CreateSubComponents();
            }

            // Paired with Resume near the end of Run; every path past this point reaches that call
            // unless an exception escapes.
            NetworkScanRcpPlusDevices.Suspend();

            if (DevSysMonitorDialog.Instance != null)
            {
                DevSysMonitorDialog.Instance.Stop();
            }

            // Suspend any sys monitoring for currently selected device
            // so that we have the RCP+ session for ourselves.
            bool susp = false;
            Controls.IResourceView resource = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
            if (resource != null && resource.IConfigView.DevSysMonitorControl != null)
            {
                // The previous suspend flag is remembered so the end of Run restores it instead of
                // unconditionally resuming.
                susp = resource.IConfigView.DevSysMonitorControl.Suspend;
                if (!resource.IConfigView.DevSysMonitorControl.Suspend)
                {
                    resource.IConfigView.DevSysMonitorControl.Suspend = true;
                }
            }

            // Open file selector
            bool showFwCompDialog = true;
            // Passed-in files bypass the file dialog and the whole component version check,
            // although the wizard above may still have been shown.
            if (m_firmwareFiles.Count == 0)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.InitialDirectory = m_firmwareDirectory;
                // The .g4i pattern is added only when a device passed IsAutoDomeGen4, and .exe
                // only for DEC or VRM devices; the last entry allows all files.
                string f = $"Firmware file (*.bin;*.32x;*.fw;*.img{(gen4AD ? ";*.g4i" : String.Empty)}{((m_devices.Any((d) => IsPCSoftware(d))) ? ";*.exe" : String.Empty)})|*.bin;*.32x;*.fw;*img{(gen4AD ? ";*.g4i" : String.Empty)}{((m_devices.Any((d) => IsPCSoftware(d))) ? ";*.exe" : String.Empty)}|(All files) + (*.*) | *.*";
                ofd.Filter = f;
                ofd.Multiselect = true;
                ofd.RestoreDirectory = true;

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The folder is remembered even when the component checks later stop the
                    // upload.
                    m_firmwareDirectory = PathFileTools.GetPath(ofd.FileName, true, true);
                    if (gen4AD)
                    {
                        // Only the first selected file is registered as IP panel firmware, and its
                        // folder is scanned for .G4i files.
                        SetPath(ofd.FileName);
                        ShowComponentDialog();

                        // Cancelling the component dialog, or not checking the IP panel row,
                        // leaves m_firmwareFiles empty, so the main upload dialog is not shown.
                        if (m_componentDialogResult == DialogResult.Cancel || !IpPanelSelected)
                        {
                            showFwCompDialog = false;
                        }

                        // If any checked row is not the IP panel, those modules are uploaded
                        // through the separate component dialog, independently of the IP panel
                        // decision.
                        if (m_componentDialogResult == DialogResult.OK)
                        {
                            bool showSubCompDialog = false;

                            foreach (DictionaryEntry de in m_subComponents)
                            {
                                SubComponent sc = (SubComponent)de.Value;
                                if (sc != null)
                                {
                                    if (sc.FamilyID != (int)BiComSubcomponentType.IpPanel && sc.CheckState == CheckState.Checked)
                                    {
                                        showSubCompDialog = true;
                                        break;
                                    }
                                }
                            }
                            if (showSubCompDialog)
                            {
                                ShowFirmwareComponentUploadDialog();
                            }
                        }
                    }

                    // All selected file names become the upload list, not only the first one
                    // checked above.
                    if (showFwCompDialog)
                    {
                        m_firmwareFiles = ofd.FileNames.ToList();
                    }
                }
            }

            if (m_firmwareFiles.Count > 0)
            {
                // When not top-most, the dialog is non-modal, so the rest of Run (resuming scans
                // and monitoring) executes while it is still open.
                DisplayDialog(m_firmwareFiles.ToArray());
            }

            Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/FirmwareUploadInitialDirectory", m_firmwareDirectory);

            NetworkScanRcpPlusDevices.Resume();

            if (DevSysMonitorDialog.Instance != null)
            {
                DevSysMonitorDialog.Instance.Start();
            }

            // The view is fetched again, so the saved suspend flag is applied to whichever view is
            // selected now.
            resource = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
            if (resource != null && resource.IConfigView.DevSysMonitorControl != null)
            {
                if (resource.IConfigView.DevSysMonitorControl.Suspend != susp)
                {
                    resource.IConfigView.DevSysMonitorControl.Suspend = susp;
                }
            }
        }

        /// <summary>
        /// Exceptions from creating or showing the upload dialog are reported in a message box
        /// rather than propagated to Run.
        /// </summary>
        private void DisplayDialog(params string[] fileNames)
        {
            try
            {
                FirmwareUploadDialog dlg = new FirmwareUploadDialog(m_devices, fileNames);
                if (m_topMost)
                {
                    dlg.ShowDialog();
                    dlg.Dispose();
                }
                else
                {
                    // Show returns immediately; the dialog is not disposed here.
                    dlg.Show();
                }
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the version comparison for every BiCom subcomponent of the devices and shows the
        /// check-list dialog. It then copies each row's final check state back into
        /// m_subComponents, whatever button closed the dialog.
        /// </summary>
        private void ShowComponentDialog()
        {
            if (m_devices == null)
            {
                return;
            }

            // GetFirmwareFiles relies on m_path, which SetPath sets; if SetPath failed, no .G4i
            // files are added.
            GetFirmwareFiles();
            // Compare firmware and device version numbers
            IEnumerator idenum = m_devices.GetEnumerator();
            while (idenum.MoveNext())
            {
                IDevice iDevice = (IDevice)idenum.Current;
                BiComDeviceProperties biComProps;
                if (iDevice != null && iDevice.Capabilities.TryGetBiCom(out biComProps))
                {
                    foreach (BiComSubcomponent bsc in biComProps.SubcomponentCollection.Subcomponents)
                    {
                        // ID 0 entries are skipped here as in CreateSubComponents, so every family
                        // looked up below was created there.
                        if (bsc.ID == 0)
                        {
                            continue;
                        }

                        // VideoLibrary rows get no versions, so they stay disabled in the dialog.
                        if (bsc.FamilyID == (int)BiComSubcomponentType.VideoLibrary)
                        {
                            continue;
                        }

                        // Each device adds its version to the row; devices that disagree turn
                        // DevVersion into Multiple.
                        SetSubComponentDevVersion(bsc);

                        IEnumerator fwenum = m_componentFirmwareFiles.GetEnumerator();
                        while (fwenum.MoveNext())
                        {
                            FirmwareFile ff = (FirmwareFile)fwenum.Current;
                            if (ff != null)
                            {
                                // A .bin/.32x/.fw file only supplies the file version for the IP
                                // panel family.
                                if (ff.Type == FirmwareFile.FFType.fw)
                                {
                                    if (bsc.FamilyID == (int)BiComSubcomponentType.IpPanel)
                                    {
                                        SetComponent(ff, bsc);
                                    }
                                }
                                else
                                {
                                    // A .G4i file applies to every family listed in its positive
                                    // Devicetypes entries; zero or negative entries never match.
                                    for (int m = 0; m < ff.G4iSettings.Devicetypes.Length;m++)
                                    {
                                        if (ff.G4iSettings.Devicetypes[m] > 0 && ff.G4iSettings.Devicetypes[m] == bsc.FamilyID)
                                        {
                                            SetComponent(ff, bsc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            FirmwareUploadComponentDialog dlg = new FirmwareUploadComponentDialog();
            SetDialogComponents(ref dlg);
            // Check states are read back after the modal dialog closes; the dialog result is
            // stored separately below.
            dlg.ShowDialog();

            foreach (DictionaryEntry de in m_subComponents)
            {
                SubComponent sc = (SubComponent)de.Value;
                if (sc != null)
                {
                    sc.CheckState = dlg.GetCheckState((int)de.Key);
                }
            }

            m_componentDialogResult = dlg.DialogResult;
            dlg.Dispose();
        }

        /// <summary>
        /// For each checked row other than the IP panel, collects the .G4i files that list its
        /// family and passes them through FirmwareFile.GetUploadOrderG4i. It then opens the
        /// component upload dialog with the family IDs. Row order follows Hashtable enumeration,
        /// which is not defined.
        /// </summary>
        private void ShowFirmwareComponentUploadDialog()
        {
            ArrayList firmwareFiles = new ArrayList();
            ArrayList componentIds = new ArrayList();
            foreach (DictionaryEntry de in m_subComponents)
            {
                SubComponent sc = (SubComponent)de.Value;
                if (sc != null)
                {
                    if (sc.FamilyID != (int)BiComSubcomponentType.IpPanel && sc.CheckState == CheckState.Checked)
                    {
                        IEnumerator fwenum = m_componentFirmwareFiles.GetEnumerator();
                        while (fwenum.MoveNext())
                        {
                            FirmwareFile ff = (FirmwareFile)fwenum.Current;
                            if (ff != null)
                            {
                                if (ff.Type == FirmwareFile.FFType.G4i)
                                {
                                    for (int m = 0; m < ff.G4iSettings.Devicetypes.Length; m++)
                                    {
                                        if (ff.G4iSettings.Devicetypes[m] > 0 && ff.G4iSettings.Devicetypes[m] == sc.FamilyID)
                                        {
                                            firmwareFiles.Add(ff);
                                            // Each file is added at most once per family, but a
                                            // file listing two checked families is added once for
                                            // each.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // The family ID is added even if no matching .G4i file was found.
                        componentIds.Add(sc.FamilyID);
                    }
                }
            }

            FirmwareComponentUploadDialog dlg = new FirmwareComponentUploadDialog(
                m_devices,
                FirmwareFile.GetUploadOrderG4i(firmwareFiles),
                componentIds);

            dlg.ShowDialog();

            m_componentDialogResult = dlg.DialogResult;
            dlg.Dispose();
        }

        /// <summary>
        /// A missing or empty m_path adds nothing. Files found are appended, so calling this twice
        /// would list them twice.
        /// </summary>
        private void GetFirmwareFiles()
        {
            if (!Directory.Exists(m_path))
            {
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(m_path);
            FileInfo[] g4iFiles = dir.GetFiles("*.G4i");
            foreach (FileInfo fi in g4iFiles)
            {
                m_componentFirmwareFiles.Add(new FirmwareFile(FirmwareFile.FFType.G4i, fi));
            }
        }

        /// <summary>
        /// Records the IP panel firmware file and the directory to scan. A file that does not exist
        /// still sets m_path to its directory. An invalid path shows an error and leaves m_path
        /// unchanged.
        /// </summary>
        private void SetPath(string fwFile)
        {
            try
            {
                // Get file directory
                FileInfo dir = new FileInfo(fwFile);
                if (dir.Exists)
                {
                    // Extension comparison ignores case, so ".BIN" is also registered as IP
                    // panel firmware.
                    string ext = dir.Extension.ToLowerInvariant();
                    if (ext == ".bin" || ext == ".32x" || ext == ".fw")
                    {
                        m_componentFirmwareFiles.Add(new FirmwareFile(FirmwareFile.FFType.fw, dir));
                    }
                }

                m_path = dir.DirectoryName;
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(string.Format(tr("Could not access the file {0} due to the following error: {1}"), fwFile, ex.Message), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only the file version is stored here; the device version was already recorded by
        /// SetSubComponentDevVersion.
        /// </summary>
        private void SetComponent(FirmwareFile firmwareFile, BiComSubcomponent biComSubcomponent)
        {
            string devVersion = "";
            string fileVersion = "";
            SubComponent subComponent = null;

            switch (biComSubcomponent.FamilyID)
            {
                case (int)BiComSubcomponentType.IpPanel:
                    devVersion = BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 16);
                    fileVersion = string.Format("{0:d2}.", firmwareFile.FWSettings.VersionMajor);
                    fileVersion += string.Format("{0:d2}.", firmwareFile.FWSettings.VersionMinor);
                    fileVersion += "50.";
                    fileVersion += string.Format("{0:d2}", firmwareFile.FWSettings.Build);
                    subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                    SetSubComponentVersion(ref subComponent, fileVersion, VersionTypeEn.File);
                    break;
                default:
                    devVersion = BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 10);
                    // G4i files use the same formatting call as the device side, so both versions
                    // can be compared segment by segment.
                    fileVersion = BiComDeviceProperties.GetVersionString(firmwareFile.G4iSettings.Softwareversion, 10);
                    subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                    SetSubComponentVersion(ref subComponent, fileVersion, VersionTypeEn.File);
                    break;
            }
        }

        /// <summary>
        /// The first value is stored. A later equal value changes nothing, and a different value
        /// sets Multiple, which then stays. Example: "1.2", "1.2", "1.3" ends as Multiple.
        /// </summary>
        private void SetSubComponentVersion(ref SubComponent subComponent, string version, VersionTypeEn verType)
        {
            if (verType == VersionTypeEn.Device)
            {
                if (subComponent.DevVersion.Length == 0)
                {
                    subComponent.DevVersion = version;
                }
                else if(subComponent.DevVersion != Translations.Multiple && subComponent.DevVersion != version)
                {
                    subComponent.DevVersion = Translations.Multiple;
                }
            }
            else if(verType == VersionTypeEn.File)
            {
                if (subComponent.FileVersion.Length == 0)
                {
                    subComponent.FileVersion = version;
                }
                else if (subComponent.FileVersion != Translations.Multiple && subComponent.FileVersion != version)
                {
                    subComponent.FileVersion = Translations.Multiple;
                }
            }
        }

        /// <summary>
        /// IP panel versions are formatted with argument 16 and all other families with 10,
        /// matching the formats SetComponent uses for file versions.
        /// </summary>
        private void SetSubComponentDevVersion(BiComSubcomponent biComSubcomponent)
        {
            SubComponent subComponent = null;

            switch (biComSubcomponent.FamilyID)
            {
                case (int)BiComSubcomponentType.IpPanel:
                    subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                    SetSubComponentVersion(ref subComponent, BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 16), VersionTypeEn.Device);
                    break;
                default:
                    subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                    SetSubComponentVersion(ref subComponent, BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 10), VersionTypeEn.Device);
                    break;
            }
        }

        /// <summary>
        /// Fills the dialog and sets each row's initial check state. Rows whose devices disagree
        /// get Indeterminate when a file exists. Otherwise a device version lower than the file
        /// version pre-checks the row. Equal, higher or incomparable versions keep the current
        /// state (Unchecked unless set before). Rows without a file version are disabled.
        /// </summary>
        private void SetDialogComponents(ref FirmwareUploadComponentDialog dlg)
        {
            foreach (DictionaryEntry de in m_subComponents)
            {
                SubComponent sc = (SubComponent)de.Value;
                if (sc != null)
                {
                    if (sc.DevVersion == Translations.Multiple && sc.FileVersion.Length > 0)
                    {
                        sc.CheckState = CheckState.Indeterminate;
                    }

                    if (sc.CheckState != CheckState.Indeterminate)
                    {
                        // The ' ' result (unparseable versions or differing segment counts)
                        // matches no case, so the state is unchanged.
                        char vc = CompareVersion(sc.DevVersion, sc.FileVersion);
                        switch (vc)
                        {
                            case '>':
                            case '=':
                                break;
                            case '<':
                                sc.CheckState = CheckState.Checked;
                                break;
                        }
                    }

                    dlg.Add(
                            (int)de.Key,
                            sc.ModuleName,
                            string.Format("0x{0:X4}", (int)de.Key),
                            sc.DevVersion,
                            sc.FileVersion);

                    dlg.SetCheckState((int)de.Key, sc.CheckState);

                    if (sc.FileVersion.Length > 0)
                    {
                        dlg.SetEnabled((int)de.Key, true);
                    }
                    else
                    {
                        dlg.SetEnabled((int)de.Key, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one row per distinct family ID across all devices. The first subcomponent seen for
        /// a family supplies the module name, and ID 0 entries are skipped.
        /// </summary>
        private void CreateSubComponents()
        {
            IEnumerator idenum = m_devices.GetEnumerator();
            while (idenum.MoveNext())
            {
                IDevice iDevice = (IDevice)idenum.Current;
                if (iDevice != null)
                {
                    BiComDeviceProperties biComProps;
                    if(iDevice.Capabilities.TryGetBiCom(out biComProps))
                    {
                        foreach (BiComSubcomponent bsc in biComProps.SubcomponentCollection.Subcomponents)
                        {
                            if (bsc.ID == 0)
                            {
                                continue;
                            }

                            if (!m_subComponents.ContainsKey(bsc.FamilyID))
                            {
                                m_subComponents.Add(bsc.FamilyID, new SubComponent(bsc.IdString, bsc.FamilyID));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares dotted versions segment by segment. It returns '&lt;', '&gt;' or '=', or ' '
        /// when the segment counts differ or a segment is not a number from 0 to 255. Example:
        /// "1.2.3" against "1.10.0" returns '&lt;' at the second segment. An empty string fails to
        /// parse, so an empty file version gives ' '.
        /// </summary>
        static char CompareVersion(string v1, string v2)
        {
            string[] s_v1 = v1.Split('.');
            string[] s_v2 = v2.Split('.');

            int x1 = 0;
            int x2 = 0;

            if (s_v1.Length != s_v2.Length)
            {
                return ' ';
            }

            for (int i = 0; i < s_v1.Length; i++)
            {
                try
                {
                    // Convert.ToByte throws for empty text, non-digits or values above 255; the
                    // catch turns any of these into ' '.
                    x1 = Convert.ToByte(s_v1[i]);
                    x2 = Convert.ToByte(s_v2[i]);
                }
                catch
                {
                    return ' ';
                }

                if (x1 > x2)
                {
                    return '>';
                }

                if (x1 < x2)
                {
                    return '<';
                }
            }

            return '=';
        }
    }
}
