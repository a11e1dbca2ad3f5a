/*
 * Uploads one chosen settings file to every selected device, instead of finding a per-device file
 * in a folder. The constructor warns the user, TryGetRCTFile reads the file straight from Path,
 * and OnStart checks that the hardware id and software version in the file name suit the devices
 * before the inherited UploadDialog steps begin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Properties;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class TransferDialog : UploadDialog
    {
        private System.ComponentModel.IContainer components;

        private string tr(string text)
        {
            return Translator.Translate("HttpTransferDialog", text);
        }

        public override string ModeName
        {
            get
            {
                return tr("Transfer");
            }
        }

        public TransferDialog(IEnumerable<IDevice> devices)
            : base(devices)
        {
            InitializeComponent();
            m_useOnetimePassword.Visible = true;
            Text = tr("Transfer Settings");
            // Start begins disabled. With BrowseType.File, TryGetRCTFile and OnStart treat Path as
            // the file itself rather than a folder.
            m_buttonStart.Enabled = false;
            BrowseType = BrowseType.File;
            TopMostMessageBox.Show(tr("Transferring settings from a different device may cause inconsistent configuration. Check carefully before transferring settings."), tr("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public TransferDialog(IEnumerable<IDevice> devices, string rtcImage, string password = null)
            : this(devices)
        {
            // With a preset image the path cannot be edited, and a supplied password hides the
            // one-time password option because BackupPassword is already set.
            m_pathTextBox.ReadOnly = true;
            BackupPassword = password;
            if (!string.IsNullOrEmpty(password))
                m_useOnetimePassword.Visible = false;
            UpdateDirectories(rtcImage);
        }

        /// <summary>
        /// Override from base
        /// </summary>
        /// <param name="device"></param>
        /// <param name="rtcImage"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        protected override bool TryGetRCTFile(IDevice device, out RtcImage rtcImage, out string error)
        {
            error = null;
            rtcImage = null;

            try
            {
                // Every device receives the same file. Valid requires the file to exist and be
                // non-empty, and any exception becomes the error text.
                rtcImage = new RtcImage(Path);
                return rtcImage.Valid;
            }
            catch (Exception e)
            { error = e.Message; }
            return false;
        }


        // Override from base
        protected override void OnStart(object sender, EventArgs e)
        {
            string model = "";
            // Parses the name format built by RtcImage.GetTargetFileName. For
            // cam1_hid1A_sv12345678_.ct, the two characters after _hid give model 1A and the eight
            // after _sv give version 12345678. A marker that is missing or at index 0 leaves its
            // field empty, and so does a name too short for Substring.
            int i = Path.IndexOf("_hid");
            if (i > 0)
            {
                try
                {
                    model = Path.Substring(i + 4, 2);
                }
                catch { };
            }
            string version = "";
            i = Path.IndexOf("_sv");
            if (i > 0)
            {
                try
                {
                    version = Path.Substring(i + 3, 8);
                }
                catch { };
            }

            // When the check fails, OnStart returns here and the base upload never begins.
            bool possible = DeviceTools.IsPossibleSettingsDistribute(Devices, model, version, true);
            if (!possible)
                return;

            base.OnStart(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "TransferBackupDialog";
        }
    }
}
