/*
 * Interprets remote-control command strings for the configuration UI. ParseCommands splits a
 * semicolon-separated list into keyword:parameter pairs. Each pair is either run through Exec or
 * stored in a static table that Command reads back later. Exec dispatches case-insensitively to
 * handlers that switch the main view, open dialogs, connect to a database server or set the main
 * window state; unknown keywords are ignored. One shared instance is kept in the static Instance
 * property.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class RemoteControl : UserControl
    {
        private static RemoteControl m_instance = null;
        /// <summary>
        /// Static, so stored commands are shared by every instance; a later command with the same
        /// keyword replaces the stored parameters.
        /// </summary>
        private static Dictionary<string, string> m_commands = new Dictionary<string, string>();

        public static RemoteControl Instance
        {
            get { return m_instance; }
            set { m_instance = value; }
        }

        /// <summary>
        /// The lookup is exact and case-sensitive, unlike Exec; an unknown keyword gives an empty
        /// string, not null.
        /// </summary>
        public static string Command(string key)
        {
            if (m_commands.ContainsKey(key))
                return m_commands[key];
            return "";
        }

        public void ParseCommands(string cmds, bool exec)
        {
            CmLog.Log(LoggingCategory.RemoteControl,
                    "RemoteControl.ParseCommands: " + cmds);

            // Example: "showdialog:message:Hi; mainwindowstate:maximized" gives keyword showdialog
            // with parameters message:Hi, then mainwindowstate with maximized. Only the first
            // colon splits, so parameters may contain colons.
            string[] cmdArray = cmds.Split(";".ToCharArray());

            foreach(string aCmd in cmdArray)
            {
                if(aCmd.Length == 0) continue;

                // Only spaces are trimmed, so a segment of blanks becomes empty here and is then
                // logged as lacking a keyword.
                string command = aCmd.Trim(new char[]{' '});
                int pos = command.IndexOf(":");
                if(pos < 0)
                {
                    CmLog.Log(LoggingCategory.Error
                                | LoggingCategory.RemoteControl,
                            "RemoteControl.ParseCommands: Command keyword not found.");
                    continue;
                }

                string cmdKeyword = command.Substring(0, pos);
                string cmdParams = command.Substring(pos+1, command.Length-pos-1);

                if(exec)
                {
                    Exec(cmdKeyword, cmdParams);
                }
                else
                {
                    if(m_commands.ContainsKey(cmdKeyword))
                        m_commands[cmdKeyword] = cmdParams;
                    else
                        m_commands.Add(cmdKeyword, cmdParams);
                }
            }
        }

        public void Exec(string cmdKeyword, string cmdParams)
        {
            string keyword = cmdKeyword.ToLower();

            if(keyword == "selectresource")
            {
                ExecSelectResource(cmdParams);
            }
            else if(keyword == "showdialog")
            {
                ExecShowDialog(cmdParams);
            }
            else if(keyword == "connecttodbserver")
            {
                ExecConnectToDbServer(cmdParams);
            }
            else if(keyword == "mainwindowstate")
            {
                ExecMainWindowState(cmdParams);
            }
        }

        private void ExecSelectResource(string param)
        {
            // Matching is case-insensitive. "system" selects the preferences view, and unknown
            // values do nothing.
            string p = param.ToLower();

            if(p == "devices")
            {
                GlobalState.Instance.MainViewResource
                    .SetActiveView(CM_Resource.Devices, false);
            }
            else if(p == "systemdevices")
            {
                GlobalState.Instance.MainViewResource
                    .SetActiveView(CM_Resource.SystemDevices, false);
            }
            else if(p == "system")
            {
                GlobalState.Instance.MainViewResource
                    .SetActiveView(CM_Resource.Preferences, false);
            }
        }

        private void ExecShowDialog(string param)
        {
            // Split into at most two parts, so message text keeps its own colons: "message:Note:
            // done" shows "Note: done".
            string[] strArr = param.Split(":".ToCharArray(), 2);
            if(strArr == null || strArr.Length == 0) return;

            string p = strArr[0].ToLower();

            if(p == "deviceallocationeditor")
            {
                // This is a direct cast: a view of another type throws InvalidCastException, while
                // a null view is skipped.
                FormsSystemDeviceResourceView resView
                    = (FormsSystemDeviceResourceView)GlobalState
                        .Instance.MainViewResource
                        .GetIResourceView(CM_Resource.SystemDevices);
                if(resView != null)
                    resView.ShowDeviceAllocationEditor();
            }
            else if(p == "logviewer")
            {
                LogViewer.Instance.Show();
            }
            else if(p == "snapshotlistdialog")
            {
                SnapshotListDialog.ShowSnapshotListDialog();
            }
            else if(p == "message")
            {
                if(strArr.Length < 2) return;
                // The key is the text's hash code as eight hex digits, so the same text gives the
                // same key within one process. String.GetHashCode is not guaranteed to be stable
                // across runs.
                FlyingInfoDialogManager.Add(
                    string.Format("RemoteControl_ExecShowDialog_{0:X8}", strArr[1].GetHashCode()),
                    "", strArr[1]);
            }
        }

        private void ExecConnectToDbServer(string _url)
        {
            // The keyword defaultdatabase, in any case, connects to the default root server
            // instead of parsing a URL.
            if(_url.ToLower() == "defaultdatabase")
            {
                Britetec.VidosLite.ConfigManager.SystemConfig
                    .SystemConfigCollection.ReplaceRootServerAndConnect(true);
                return;
            }

            Url url = new Url(_url);

            // The device is found by the URL's host, so the host has to be the device's IP
            // address.
            IDevice d = DeviceManager.GetDeviceByIpAddress(url.Host);
            if(d != null)
            {
                if(d.StatusAvailable)
                {
                    // The URL's credentials are written into the device's own URL before
                    // connecting, so they remain on the device object after this call.
                    d.URL.Username = url.Username;
                    d.URL.SecurePassword = url.SecurePassword;
                    Britetec.VidosLite.ConfigManager.SystemConfig
                        .SystemConfigCollection.ReplaceRootServerAndConnect(
                        new Britetec.VidosLite.ConfigManager.SystemConfig
                        .SystemConfigServer(d, true), true);
                    return;
                }
                else
                {
                    CmLog.Log(LoggingCategory.RemoteControl,
                            "RemoteControl.ParseCommands: Server unreachable.");
                    CmLog.Log(LoggingType.NeedsAttention, "RemoteControl.ExecConnectToDbServer: Server unreachable.");
                }
            }
            else
            {
                CmLog.Log(LoggingCategory.RemoteControl,
                        "RemoteControl.ParseCommands: Server unreachable.");
                CmLog.Log(LoggingType.NeedsAttention, "RemoteControl.ExecConnectToDbServer: Server unreachable.");
            }
        }

        private void ExecMainWindowState(string param)
        {
            // Ignored while the global state or the main window is null.
            if (GlobalState.Instance == null || GlobalState.Instance.MainWindow == null) return;

            string p = param.ToLower();

            if (p == "normal")
            {
                GlobalState.Instance.MainWindow.WindowState = FormWindowState.Normal;
            }
            else if (p == "maximized")
            {
                GlobalState.Instance.MainWindow.WindowState = FormWindowState.Maximized;
            }
            else if (p == "minimized")
            {
                GlobalState.Instance.MainWindow.WindowState = FormWindowState.Minimized;
            }
        }
    }
}
