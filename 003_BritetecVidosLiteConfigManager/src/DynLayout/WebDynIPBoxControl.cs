/*
 * Web-side IP box control: Address maps to the text box text, and no pop-up list button is
 * created.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynIPBoxControl : WebDynTextBoxControl, IIPBoxControl
    {
        public string Address
        {
            get { return Text; }
            set { Text = value; }
        }

        public void CreatePopUpListIcon()
        {
        }
    }
}
