/*
 * Bundles a GDI+ Font with two integer measurements, a letter height and a top offset, which the
 * constructor stores unchanged.
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class FontInfo
    {
        public Font Font;
        public int LetterHeight;
        public int LetterOffsetTop;

        public FontInfo(Font font, int letterHeight, int letterOffsetTop)
        {
            this.Font = font;
            this.LetterHeight = letterHeight;
            this.LetterOffsetTop = letterOffsetTop;
        }
    }

}
