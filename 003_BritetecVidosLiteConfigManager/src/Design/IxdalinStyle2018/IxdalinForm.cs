/*
 * Base form with the Standard-size style font, the scheme's dialog background and the shared icon;
 * font-based auto-scaling from a 6×13 base rescales child controls when that font differs.
 */
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using System.Windows.Forms;


namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class IxdalinForm : Form
    {
        public IxdalinForm()
        {
            Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            BackColor = ColorScheme.DialogBackgroundColor;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;

            Icon = IconManager.CmIcon;
        }
    }
}
