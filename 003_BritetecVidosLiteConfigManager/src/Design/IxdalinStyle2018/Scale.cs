/*
 * Converts the screen's PPI (pixels per inch) into scale factors, using 96 PPI as the 1.0
 * baseline. ScaleFactor also applies the fixed ApplicationScale on top of that.
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class Scale
    {
        public const float ApplicationScale = 3f / 4f; /// So called LDPI scale

        public const float ldpi = .75f;
        public const float mdpi = 1f;
        public const float hdpi = 1.5f;
        public const float xhdpi = 2f;
        public const float xxhdpi = 3f;
        public const float xxxhdpi = 4f;


        public static float WinScale
        {
            get
            {
                double ppi = WinUtil.ScreenPPI;
                // Divides by 96, so a 144 PPI screen gives 1.5 and a 96 PPI screen gives 1.0.
                float winScale = (float)(ppi / 96d);
                return winScale;
            }
        }

        public static Size GetSize(Size size)
        {
            return new Size((int)(size.Width * WinScale), (int)(size.Height * WinScale));
        }


        public static float ScaleFactor
        {
            get
            {
                double ppi = WinUtil.ScreenPPI;
                float winScale = (float)(ppi / 96d);
                // At 144 PPI this gives 0.75 × 1.5 = 1.125. At 96 PPI it stays 0.75.
                return Scale.ApplicationScale * winScale;
            }
        }
        
    }
}
