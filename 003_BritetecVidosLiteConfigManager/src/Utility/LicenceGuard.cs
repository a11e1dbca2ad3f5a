/*
 * Shows a topmost message box with an exclamation icon and an OK button, carrying the fixed text
 * from MessageInputsExceeded under the title "License information".
 */
using System.Windows.Forms;
using System.Web;

using Britetec.VidosLite.ConfigManager.Components;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class LicenceGuard
    {
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("LicenceGuard", text);
        }

        /// <summary>
        /// Returns the text as it stands; it is not passed through tr.
        /// </summary>
        public static string MessageInputsExceeded()
        {
            return "License type is:";
        }

        public static void ShowMessageInputsExceeded()
        {
            TopMostMessageBox.Show(LicenceGuard.MessageInputsExceeded(), "License information", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
