using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Reads the current settings of the devices into a temporary backup, starting at once, and
    /// closes with OK when the backup is saved; BackupData then holds it.
    /// </summary>
    public class SettingsSnapshotDialog : DownloadToRepoDialog
    {
        private static string tr(string text) => Translator.Translate("HttpTransferDialog", text);

        public SettingsSnapshotDialog(IEnumerable<IDevice> devices)
            : base(devices)
        {
            Text = tr("Current settings");
            m_sealConfig.Checked = false;
            m_sealConfig.Visible = false;
            m_message.Visible = false;
            m_panelBrowse.Visible = false;
            m_pathTextBox.Text = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ConfigManagerSnapshots");
            OnStart(null, EventArgs.Empty);
        }

        public new BackupData BackupData => base.BackupData;

        protected override bool CheckAllDone()
        {
            bool done = base.CheckAllDone();
            if (done && base.BackupData.Saved && IsHandleCreated)
                BeginInvoke(new Action(() => DialogResult = System.Windows.Forms.DialogResult.OK));
            return done;
        }
    }
}
