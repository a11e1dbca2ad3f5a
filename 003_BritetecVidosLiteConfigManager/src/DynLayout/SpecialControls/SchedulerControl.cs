/*
 * Declares a void callback that takes one bool named reload.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public delegate void SaveDone(bool reload);
}
