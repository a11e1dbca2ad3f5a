using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Uploads the settings images of one restore point, each to the device it was taken from.
    /// </summary>
    public class RestoreDialog : UploadDialog
    {
        private readonly Dictionary<IDevice, RtcImage> m_rtcImages;

        private static string tr(string text) => Translator.Translate("HttpTransferDialog", text);

        public override string ModeName => tr("Restore");

        public RestoreDialog(Dictionary<IDevice, RtcImage> rtcImages, string password)
            : base(rtcImages.Keys)
        {
            m_rtcImages = rtcImages;
            BackupPassword = password;
            Text = tr("Restore Settings");
            // The images are given, so only the folder choice goes; the panel keeps Start and Close.
            m_pathTextBox.Visible = false;
        }

        protected override bool TryGetRCTFile(IDevice device, out RtcImage rtcImage, out string error)
        {
            error = null;
            if (m_rtcImages.TryGetValue(device, out rtcImage) && rtcImage != null && rtcImage.Valid)
                return true;
            error = tr("Invalid file name");
            return false;
        }
    }
}
