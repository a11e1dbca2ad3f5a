/*
 * Web variant of the dynamic button, using WebDynButtonControl and registered as the web factory
 * in GetClassInfo.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynButton : DynButtonBase<WebDynButtonControl>
    {
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new WebDynButton();
        }
    }
}
