/*
 * Desktop control for the dynamic text box: a styled TextBox at standard size, with a bottom
 * border and a warning rectangle unless another style is given.
 */
using Britetec.VidosLite.ConfigManager.Collections;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Encoding;
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using static Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynTextBoxControl : TextBox, IDynTextBoxControl
    {
        /// <summary>
        /// The parameterless form passes null attributes to the base TextBox.
        /// </summary>
        public DynTextBoxControl() : base(null, IxdalinStyle.Size.Standard, TextStyle.BottomBorder | TextStyle.WarningRect)
        {
            
        }

        public DynTextBoxControl(Attributes a, TextStyle style = TextStyle.BottomBorder | TextStyle.WarningRect) : base(a, IxdalinStyle.Size.Standard, style)
        {
            
        }
    }
}
