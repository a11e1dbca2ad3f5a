/*
 * Entry point that starts a firmware upload run for a set of devices. If the selected resource
 * view's configuration tabs have unsaved changes, the run is handed to the save call. Otherwise it
 * runs at once. The static firmwareUploadDone event is raised after the task's Run returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class FirmwareUploadManager
    {
        public delegate void FirmwareUploadDoneDelegate();
        public static event FirmwareUploadDoneDelegate firmwareUploadDone;

        public static string tr(string text) { return Translator.Translate("FirmwareUploadManager", text); }
        /// <summary>
        /// The constructor is private, so the class is used only through its static members.
        /// </summary>
        private FirmwareUploadManager()
        {
        }

        public static void ShowFirmwareUploadDialog(IEnumerable<IDevice> devices, List<string> files = null, bool topMost = false)
        {
            IResourceView resource = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
            string pageCID = (resource != null) ? resource.IConfigView.DynTabControl.SelectedPageAbsoluteCID : string.Empty;

            // The page argument is ignored. The event fires when Run returns, which can be while a
            // non-modal upload dialog is still open.
            Action<LogicDynTabPage> taskRunner = (x) =>
            {
                FirmwareUploadManagerTask _instance = new FirmwareUploadManagerTask(devices, files, topMost);
                _instance.Run();

                firmwareUploadDone?.Invoke();
            };

            // Pending edits are saved first, and the runner is passed to SaveDeviceSettings
            // instead of being invoked here.
            if (resource != null && resource.IConfigView.DynTabControl.CheckChangedValues())
            {
                resource.IConfigView.DynTabControl.SaveDeviceSettings(true, taskRunner);
            }
            else
            {
                // With no selected view or no changed values, the task runs directly with a null
                // page.
                taskRunner.Invoke(null);
            }
        }
    }
}
