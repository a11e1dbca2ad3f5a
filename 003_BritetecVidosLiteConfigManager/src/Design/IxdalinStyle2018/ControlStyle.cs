/*
 * Supplies the font, outer spacing, height, content padding and jagged color table that a styled
 * control reads for layout and painting.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public interface ControlStyle
    {
        FontInfo FontContent { get; }
        int SpaceAround { get; }
        int Height { get; }
        Color[][] Colors { get; }
        Padding PaddingContent { get; }
    }
}
