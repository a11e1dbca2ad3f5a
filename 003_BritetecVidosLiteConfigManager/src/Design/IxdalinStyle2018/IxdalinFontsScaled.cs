using System;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Fonts sized in pixels for the current screen scale, with the height of a capital letter and
    /// its distance from the top of the line, so text can be centred on its letters.
    /// </summary>
    public static class IxdalinFontsScaled
    {
        /// <summary>
        /// Share of the em size taken by a capital letter.
        /// </summary>
        private const float CapHeightRatio = 0.72f;

        /// <param name="familyName">Family name; an unknown family gives the system's default font.</param>
        /// <param name="size">Size in pixels at a scale of 1.</param>
        public static Font GetFont(string familyName, FontStyle style, float size, out int letterHeight, out int topOffset)
        {
            float pixels = Math.Max(1f, size * Scale.ScaleFactor);
            FontFamily family = IxdalinFonts.GetFontFamily(familyName);
            Font font = family != null
                ? new Font(family, pixels, style, GraphicsUnit.Pixel)
                : new Font(familyName ?? FontFamily.GenericSansSerif.Name, pixels, style, GraphicsUnit.Pixel);

            FontFamily used = font.FontFamily;
            float em = used.GetEmHeight(font.Style);
            float ascent = em > 0 ? pixels * used.GetCellAscent(font.Style) / em : pixels;
            letterHeight = (int)Math.Ceiling(pixels * CapHeightRatio);
            topOffset = Math.Max(0, (int)Math.Round(ascent - pixels * CapHeightRatio));
            return font;
        }
    }
}
