/*
 * Shows a modal MessageIxdalinDialog with the given message, headline, buttons and icon, disposes
 * it once it closes, and returns the DialogResult the user chose. The short overloads pass an
 * empty headline, a single OK button and no icon.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string message)
        {
            return Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string message, string headline)
        {
            return Show(message, headline, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string message, string headline, MessageBoxButtons buttons, 
            MessageBoxIcon icon, DialogExtension dlgExt = null)
        {
            var dlg = new MessageIxdalinDialog(message, headline, buttons, icon, dlgExt, null);
            var tmp = dlg.ShowDialog();
            dlg.Dispose();
            return tmp;
        }

        /// <summary>
        /// Differs from the overload above only in handing buttonsMap to MessageIxdalinDialog,
        /// which pairs each DialogResult with a string; the other overload passes null there.
        /// </summary>
        public static DialogResult Show(string message, string headline, MessageBoxButtons buttons,
            Dictionary<DialogResult, string> buttonsMap, 
            MessageBoxIcon icon, DialogExtension dlgExt = null)
        {
            var dlg = new MessageIxdalinDialog(message, headline, buttons, icon, dlgExt, buttonsMap);
            var tmp = dlg.ShowDialog();
            dlg.Dispose();
            return tmp;
        }
    }
}
