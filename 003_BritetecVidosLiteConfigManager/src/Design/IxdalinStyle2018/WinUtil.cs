/*
 * Turns design sizes into pixels using Scale.ScaleFactor: REM sizes are multiples of 16 scaled
 * pixels rounded up, and LU sizes use the scale factor after rounding it up. It also parses size
 * strings with unit suffixes, declares GDI and user32 imports, and caches the screen DPI. Static
 * fields are initialised in textual order, so every REM(...) field depends on REM_1 being declared
 * above it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public static class WinUtil
    {

        /// <summary>
        /// Index constants for GetDeviceCaps.
        /// </summary>
        public const  int LOGPIXELSX = 88;
        public const  int LOGPIXELSY = 90;

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hDc, int nIndex);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);

        /// <summary>
        /// A value of zero or less means the DPI has not been read yet.
        /// </summary>
        private static double s_ppi = -1;

        /// <summary>
        /// The scale factor is rounded up before multiplying, so a factor of 1.25 gives LU_1 = 2
        /// and LU_2 = 4.
        /// </summary>
        public static int LU_1 = (int)Math.Ceiling(Math.Ceiling((double)Scale.ScaleFactor)*1);
        public static int LU_2 = (int)Math.Ceiling(Math.Ceiling((double)Scale.ScaleFactor) * 2);
        /// <summary>
        /// At a scale factor of 1.25 this is 20, and REM(1.5) is then Ceiling(30) = 30.
        /// </summary>
        public static int REM_1 = (int)Math.Ceiling((double)(Scale.ScaleFactor * 16));
        public static int REM_1_25 = REM(1.25);  //20
        public static int REM_1_125 = REM(1.125);  //18
        public static int REM_1_5 = REM(1.5);//24
        public static int REM_3_75 = REM(3.75);//60
        /// <summary>
        /// Picks 1.75 rem on OS version 6.2 or later outside a terminal-server session, and 1.8 rem
        /// otherwise.
        /// </summary>
        public static int ICON_SIZE
        {
            get
            {
                if ((Environment.OSVersion.Version >= new Version(6,2)) && (SystemInformation.TerminalServerSession == false))
                    return ownREM_1_75;
                return ownREM_1_8;
            }
        }
        private static int ownREM_1_75 = REM(1.75);
        private static int ownREM_1_8 = REM(1.8);
        public static int REM_0_5 = REM(0.5);//8
        public static int REM_0_25 = REM(0.25);//4
        public static int REM_0_375 = REM(0.375);//6
        public static int REM_0_125 = REM(0.125);//2
        public static int REM_0_625 = REM(0.625);//10

        public static int REM_0_75 = REM(0.75);//12

        public static int REM_1_75 = REM(1.75);//28

        public static int REM_2 = REM(2);//32
        public static int REM_2_5 = REM(2.5);//40
        public static int REM_2_75 = REM(2.75);//44
        public static int REM_3_5 = REM(3.5);//56
        public static int REM_4 = REM(4.0);//64

        public static int REM_3_0 = REM(3);//48
        public static int REM_3_125 = REM(3.125);//50
        public static int REM(double val)
        {
            return (int)Math.Ceiling(REM_1 * val);
        }

        public static int LU(double val)
        {
            return (int)Math.Ceiling(LU_1 * val);
        }

        /// <summary>
        /// Returns 0 when the string cannot be parsed.
        /// </summary>
        public static int GetSize(string size)
        {
            int rem = 0;
            TryGetSize(size, out rem);
            return rem;
        }

        public static bool TryGetSize(string value, out int target)
        {
            target = 0;
            float floatvalue = 0;
            if (TryGetSizeFloat(value, out floatvalue))
            {
                target = Convert.ToInt32(floatvalue);
                return true;
            }
            return false;
        }

        public static bool TryGetSizeFloat(string value, out float result)
        {
            result = 0;
            double resultDouble = 0;
            if (TryGetSizeDouble(value, out resultDouble))
            {
                result = Convert.ToSingle(resultDouble);
                return true;
            }
            else
            {
                // On failure the out value is 100, not 0, even though false is returned.
                result = 100;
                return false;
            }
        }

        /// <summary>
        /// Lower-cases the text, strips a unit suffix and chooses its multiplier (rem uses REM_1,
        /// char and chars use the truncated standard font size, px uses 1), then parses the number
        /// with the invariant culture and rounds the product up. At scale 1, "1.5rem" gives 24;
        /// with font size 9, "10chars" gives 90. The length checks keep a bare suffix such as "px"
        /// from being stripped down to an empty number.
        /// </summary>
        public static bool TryGetSizeDouble(string value, out double result)
        {
            result = 0;
            int mult = 1;
            value = value.ToLower();
            if (value.EndsWith("rem") && (value.Length > 3))
            {
                value = value.Substring(0, value.Length - 3);
                mult = WinUtil.REM_1;
            }

            if (value.EndsWith("char") && (value.Length > 4))
            {
                value = value.Substring(0, value.Length - 4);
                mult = (int)(IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font.Size);
            }

            if (value.EndsWith("chars") && (value.Length > 5))
            {
                value = value.Substring(0, value.Length - 5);
                mult = (int)(IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font.Size);
            }

            if (value.EndsWith("px") && (value.Length > 2))
            {
                value = value.Substring(0, value.Length - 2);
                mult = 1;
            }

            if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                result = Math.Ceiling(result * (double)mult);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the text's length as the count, so "abcd" with unit "char" is parsed as "4char";
        /// null or empty text returns false with 0.
        /// </summary>
        public static bool TryGetSizeDouble(string text, string unit, out double result)
        {
            if (string.IsNullOrEmpty(text))
            {
                result = 0;
                return false;
            }
            return TryGetSizeDouble(text.Length.ToString() + unit, out result);
        }

        /// <summary>
        /// Scales a height given at scale 1 and rounds it up; 14 at scale 1.25 gives 18.
        /// </summary>
        public static int LetterHeight(int leterHeightAtScale1)
        {
            int letterheight = (int)Math.Ceiling((double)(Scale.ScaleFactor * leterHeightAtScale1));
            return letterheight;
        }

        public static double ScreenPPI
        {
            get
            {
                // Read once and then cached; it is read again only if the stored value is not
                // positive.
                if(s_ppi <= 0)
                {
                    // The screen's horizontal DPI, read through GDI+ so that it also works where
                    // user32 is not available (Mono); the vertical one is taken to be the same.
                    using (Graphics g = Graphics.FromHwnd(System.IntPtr.Zero))
                    {
                        s_ppi = g.DpiX;
                    }
                }
                return s_ppi;
            }
        }
    }
}
