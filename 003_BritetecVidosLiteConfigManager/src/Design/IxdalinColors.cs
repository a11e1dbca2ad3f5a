/*
 * Holds the application's fixed palette as public static Color fields, all built with alpha 255 so
 * every entry is fully opaque. The first groups define base swatches from explicit RGB values. The
 * later fields give role names such as background, font, icon, alarm or switch colours, mostly by
 * reusing those swatches and a few with values of their own. Because the fields are static and not
 * readonly, any code can reassign them at run time, and every later reader of that field sees the
 * change.
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public class IxdalinColors
    {
        /// <summary>
        /// Base red swatch; IxdalinBrandColor and IxdalinAlarmColor are both initialised from it,
        /// so they start out equal.
        /// </summary>
        public static Color IxdalinRed = Color.FromArgb(255, 255, 0, 21);
        public static Color IxdalinRedBG = Color.FromArgb(255, 255, 240, 240);
        public static Color IxdalinWarn = Color.FromArgb(255, 255, 149, 159);

        /// <summary>
        /// Blue and gray swatches form graded series; the role fields below take IxdalinBlue100,
        /// IxdalinBlue25 and IxdalinGray75 from them.
        /// </summary>
        public static Color IxdalinBlue100 = Color.FromArgb(255, 0, 59, 106);
        public static Color IxdalinBlue75 = Color.FromArgb(255, 33, 95, 139);
        public static Color IxdalinBlue50 = Color.FromArgb(255, 98, 140, 178);
        public static Color IxdalinBlue25 = Color.FromArgb(255, 162, 186, 210);
        
        public static Color IxdalinGray100 = Color.FromArgb(255, 128, 130, 133);
        public static Color IxdalinGray75 = Color.FromArgb(255, 165, 166, 167);
        public static Color IxdalinGray50 = Color.FromArgb(255, 195, 195, 196);
        public static Color IxdalinGray35 = Color.FromArgb(255, 205, 205, 206);
        public static Color IxdalinGray25 = Color.FromArgb(255, 225, 225, 226);
        public static Color IxdalinGray10 = Color.FromArgb(255, 230, 230, 231);
        public static Color IxdalinGray5 = Color.FromArgb(255, 242, 242, 243);
        public static Color IxdalinGray2 = Color.FromArgb(255, 250, 250, 251);

        public static Color IxdalinWhite = Color.FromArgb(255, 255, 255, 255);
        public static Color IxdalinAnthracite = Color.FromArgb(255, 34, 34, 34);
        public static Color IxdalinStructureElements4DarkBG = Color.FromArgb(255, 79, 81, 84);
        public static Color IxdalinBlack = Color.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// These aliases copy the base color when the type initialises; reassigning IxdalinWhite
        /// later does not update them.
        /// </summary>
        public static Color IxdalinBackgroundColor = IxdalinWhite;
        public static Color IxdalinFontColorWhite = IxdalinWhite;
        public static Color IxdalinIconsColorWhite = IxdalinWhite;

        /// <summary>
        /// The mobile background, black font and black icon roles all start from IxdalinBlack.
        /// </summary>
        public static Color IxdalinBackgroundColorMobile = IxdalinBlack;
        public static Color IxdalinFontColorBlack = IxdalinBlack;
        public static Color IxdalinIconsColorBlack = IxdalinBlack;

        public static Color IxdalinBackgroundColorAnthracite = IxdalinAnthracite;

        public static Color IxdalinBlueBarColor = IxdalinBlue100;
        public static Color IxdalinButtonsColorBlue = IxdalinBlue100;
        public static Color IxdalinIconsColorBlue = IxdalinBlue100;

        public static Color IxdalinBrandColor = IxdalinRed;
        public static Color IxdalinWarningColor = IxdalinWarn;
        public static Color IxdalinAlarmColor = IxdalinRed;

        /// <summary>
        /// From here on most roles get their own ARGB values; only the default, other and switch
        /// roles point back to the swatches above.
        /// </summary>
        public static Color IxdalinBlueHover = Color.FromArgb(255, 0, 20, 42);
        public static Color IxdalinDarkGray = Color.FromArgb(255, 64, 66, 69);
        public static Color IxdalinDefaultColor = IxdalinGray75;
        public static Color IxdalinFaultColor = Color.FromArgb(255, 255, 255, 0);
        public static Color IxdalinBypassColor = Color.FromArgb(255, 110, 176, 213);
        public static Color IxdalinOtherColor = IxdalinWhite;
        public static Color IxdalinRevisionColor = Color.FromArgb(255, 192, 172, 0);
        public static Color IxdalinNormalColor = Color.FromArgb(255, 0, 255, 0);
        public static Color IxdalinDisarmedColor = Color.FromArgb(255, 0, 255, 128);
        public static Color IxdalinArmedColor = Color.FromArgb(255, 0, 255, 64);
        /// <summary>
        /// Switch on and off take opposite ends of the blue series, IxdalinBlue25 and
        /// IxdalinBlue100.
        /// </summary>
        public static Color IxdalinSwitchOnColor = IxdalinBlue25;
        public static Color IxdalinSwitchOffColor = IxdalinBlue100;
        public static Color IxdalinTest = Color.FromArgb(255, 240, 240, 240);
    }
}
