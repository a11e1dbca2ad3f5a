/*
 * Four drawing states; Normal is 0, the default.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public enum ToolStripState
    {
        Normal,
        Hover,
        MouseDown,
        Active
    }

}
