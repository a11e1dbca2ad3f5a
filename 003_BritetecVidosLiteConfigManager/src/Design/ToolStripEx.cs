/*
 * Lets the first click on an inactive window reach the tool strip: after base handling, an
 * activate-and-discard answer to WM_MOUSEACTIVATE becomes plain activate, so the click is not
 * eaten.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public class ToolStripEx : System.Windows.Forms.ToolStrip
    {
        const uint WM_MOUSEACTIVATE = 0x21;
        const uint MA_ACTIVATE = 1;
        const uint MA_ACTIVATEANDEAT = 2;
        const uint MA_NOACTIVATE = 3;
        const uint MA_NOACTIVATEANDEAT = 4;

        #region Message Processing
        protected override void WndProc(ref Message m)
        {
            // Process incomming message
            base.WndProc(ref m);

            // Do not activate .NET ToolStrip by focus
            if ((m.Msg == WM_MOUSEACTIVATE) &&
                (m.Result == (IntPtr)MA_ACTIVATEANDEAT))
            {
                m.Result = (IntPtr)MA_ACTIVATE;
            }
        } 
        #endregion


    }
}
