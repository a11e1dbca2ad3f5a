/*
 * Holds the outcome of a check on adding a device: a user message, a separate debug message, and
 * whether the user may override. GetUserConfirmation shows the message in a top-most box and
 * reports the user's choice.
 */
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class AddDevicePermittedResult
    {
        public string ErrMsg = "";
        public string DbgErrMsg = ""; 
        public bool AskUser = false;
        

        public AddDevicePermittedResult()
        {


        }
        public bool GetUserConfirmation()
        {

            // True only when AskUser is set and the user clicks Yes; the OK-only warning path
            // always returns false.
            if (AskUser)
            {
                DialogResult dr = TopMostMessageBox.Show(ErrMsg + SCUtil.s_ask, SCUtil.s_warning, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (dr == DialogResult.Yes)
                    return true;
            }
            else
            {   TopMostMessageBox.Show( ErrMsg, SCUtil.s_attention, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return false;

        }
    }   
}
