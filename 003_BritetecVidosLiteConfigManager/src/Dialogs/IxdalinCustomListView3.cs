/*
 * A plain ListView subclass that adds no behavior or state.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class IxdalinCustomListView3 : ListView
    {
        public IxdalinCustomListView3()
        {
        }
    }
}
