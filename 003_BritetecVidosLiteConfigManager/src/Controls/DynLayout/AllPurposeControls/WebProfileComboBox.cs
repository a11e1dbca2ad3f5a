/*
 * Web counterpart of the profile drop-down, which ProfileComboBox registers as its web control
 * factory in GetClassInfo.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.AllPurposeControls
{
    public class WebProfileComboBox : WebDynComboBox
    {
        protected WebProfileComboBox()
            : base()
        {
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new WebProfileComboBox();
        }
    }
}
