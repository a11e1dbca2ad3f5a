/*
 * A palette of colours held in static fields and grouped in hue ramps. Each base colour has tints
 * W75, W50 and W25, mixed with white by that share, and shades B25, B50 and B75, darkened by that
 * share. Status aliases cover OK, warning and error. The fields are public and not readonly, so
 * assigning one at run time changes the colour for every later reader.
 */
using System.Drawing;
namespace Britetec.VidosLite.ConfigManager.Design
{
    /// <summary>
    /// Every member is static; an instance carries no data of its own.
    /// </summary>
    public class IxdalinColors2
    {
        public IxdalinColors2() { }

        /// <summary>
        /// The only field here whose alpha is not 0xff.
        /// </summary>
        public static Color Transparent = Color.Transparent;

        #region ROT Color / RED
        /// <summary>
        /// Pure white and pure black are the ends that the W and B steps mix towards.
        /// </summary>
        public static Color IxdalinWhite = Color.FromArgb(0xff, 0xff, 0xff, 0xff); // #FFFFFF

        public static Color IxdalinBlack = Color.FromArgb(0xff, 0x00, 0x00, 0x00); // #000000

        /// <summary>
        /// Same RGB as IxdalinLightGreen, kept under a status name so status colours can be read off
        /// apart from the green shade ramp.
        /// </summary>
        public static Color IxdalinLightGreen_OK = Color.FromArgb(0xff, 0x78, 0xbe, 0x20); // #78BE20 lt green

        /// <summary>
        /// Same RGB as IxdalinYellow, kept under a status name for warnings.
        /// </summary>
        public static Color IxdalinYellow_Warning = Color.FromArgb(0xff, 0xfc, 0xaF, 0x17); // #FCAF17 yell

        /// <summary>
        /// Error red differs from IxdalinRed (#EA0016), so the two are not interchangeable.
        /// </summary>
        public static Color IxdalinRed_Error = Color.FromArgb(0xff, 0xe2, 0x00, 0x15); // #E20015 red

        // pink colors
        public static Color IxdalinFuchsiaW75 = Color.FromArgb(0xff, 0xed, 0xc0, 0xdd); // #EDC0DD
        /// <summary>
        /// Worked tint: W50 lies halfway to white, so red 0xB9 (185) becomes (185 + 255) / 2 = 220
        /// = 0xDC, and green 0x02 becomes 128.5, stored as 0x80.
        /// </summary>
        public static Color IxdalinFuchsiaW50 = Color.FromArgb(0xff, 0xdc, 0x80, 0xba); // #DC80BA
        public static Color IxdalinFuchsiaW25 = Color.FromArgb(0xff, 0xcb, 0x41, 0x98); // #CB4198
        public static Color IxdalinFuchsia = Color.FromArgb(0xff, 0xb9, 0x02, 0x76); // #B90276
        /// <summary>
        /// Worked shade: B25 keeps 75% of each channel, so 185 × 0.75 ≈ 139 = 0x8B; B75 keeps 25%,
        /// so 185 × 0.25 ≈ 46 = 0x2E.
        /// </summary>
        public static Color IxdalinFuchsiaB25 = Color.FromArgb(0xff, 0x8b, 0x01, 0x58); // #8B0158
        public static Color IxdalinFuchsiaB50 = Color.FromArgb(0xff, 0x5d, 0x01, 0x3b); // #5D013B
        public static Color IxdalinFuchsiaB75 = Color.FromArgb(0xff, 0x2e, 0x01, 0x1e); // #2E011E


        // violet colors
        public static Color IxdalinVioletW75 = Color.FromArgb(0xff, 0xd3, 0xc8, 0xdf); // #D3C8DF
        public static Color IxdalinVioletW50 = Color.FromArgb(0xff, 0xa7, 0x91, 0xbf); // #A791BF
        public static Color IxdalinVioletW25 = Color.FromArgb(0xff, 0x7c, 0x5a, 0x9f); // #7C5A9F
        /// <summary>
        /// The violet ramp follows the same rule from #50237F: W50 red is (80 + 255) / 2 = 167.5,
        /// giving 0xA7.
        /// </summary>
        public static Color IxdalinViolet = Color.FromArgb(0xff, 0x50, 0x23, 0x7f); // #50237F
        public static Color IxdalinVioletB25 = Color.FromArgb(0xff, 0x3c, 0x1a, 0x5f); // #3C1A5F
        public static Color IxdalinVioletB50 = Color.FromArgb(0xff, 0x28, 0x12, 0x40); // #281240
        public static Color IxdalinVioletB75 = Color.FromArgb(0xff, 0x14, 0x09, 0x20); // #140920

        // red colors
        public static Color IxdalinRedW75 = Color.FromArgb(0xff, 0xfa, 0xbf, 0xc5); // #FABFC5
        public static Color IxdalinRedW50 = Color.FromArgb(0xff, 0xf4, 0x80, 0x8b); // #F4808B
        public static Color IxdalinRedW25 = Color.FromArgb(0xff, 0xef, 0x40, 0x50); // #EF4050
        /// <summary>
        /// Base of the red ramp. W25 adds a quarter of the gap to 255, so 0xEA becomes 239 (0xEF)
        /// and 0x16 becomes 80 (0x50).
        /// </summary>
        public static Color IxdalinRed = Color.FromArgb(0xff, 0xea, 0x00, 0x16); // #EA0016
        public static Color IxdalinRedB25 = Color.FromArgb(0xff, 0xb0, 0x00, 0x10); // #B00010
        public static Color IxdalinRedB50 = Color.FromArgb(0xff, 0x75, 0x00, 0x0b); // #75000B
        public static Color IxdalinRedB75 = Color.FromArgb(0xff, 0x3a, 0x00, 0x06); // #3A0006

        // dark blue colors
        public static Color IxdalinBlue = Color.FromArgb(0xff, 0x00, 0x7b, 0xc0); // #007BC0
        /// <summary>
        /// This ramp is built from IxdalinDarkBlue #005691, not from IxdalinBlue: W25 green is 86 +
        /// 0.25 × 169 ≈ 128 = 0x80.
        /// </summary>
        public static Color IxdalinDarkBlueW75 = Color.FromArgb(0xff, 0xbf, 0xd5, 0xe3); // #BFD5E3
        public static Color IxdalinDarkBlueW50 = Color.FromArgb(0xff, 0x7f, 0xaa, 0xc8); // #7FAAC8
        public static Color IxdalinDarkBlueW25 = Color.FromArgb(0xff, 0x40, 0x80, 0xad); // #4080AD
        public static Color IxdalinDarkBlue = Color.FromArgb(0xff, 0x00, 0x56, 0x91); // #005691
        public static Color IxdalinDarkBlueB25 = Color.FromArgb(0xff, 0x00, 0x40, 0x6d); // #00406D
        public static Color IxdalinDarkBlueB50 = Color.FromArgb(0xff, 0x00, 0x2b, 0x49); // #002B49
        public static Color IxdalinDarkBlueB75 = Color.FromArgb(0xff, 0x00, 0x16, 0x24); // #001624

        // light blue colors
        public static Color IxdalinLightBlueW75 = Color.FromArgb(0xff, 0xbf, 0xe3, 0xf3); // #BFE3F3
        public static Color IxdalinLightBlueW50 = Color.FromArgb(0xff, 0x7f, 0xc6, 0xe7); // #7FC6E7
        public static Color IxdalinLightBlueW25 = Color.FromArgb(0xff, 0x40, 0xaa, 0xdb); // #40AADB
        /// <summary>
        /// Base of the light blue ramp, a separate hue from the dark blue one; B50 halves it to
        /// #004768.
        /// </summary>
        public static Color IxdalinLightBlue = Color.FromArgb(0xff, 0x00, 0x8e, 0xcf); // #008ECF
        public static Color IxdalinLightBlueB25 = Color.FromArgb(0xff, 0x00, 0x6a, 0x9b); // #006A9B
        public static Color IxdalinLightBlueB50 = Color.FromArgb(0xff, 0x00, 0x47, 0x68); // #004768
        public static Color IxdalinLightBlueB75 = Color.FromArgb(0xff, 0x00, 0x24, 0x34); // #002434
        #endregion

        #region GRAY Color / WHITE
        /// <summary>
        /// W90 extends the light grey ramp one step past W75: 191 + 0.9 × 64 ≈ 249 = 0xF9 for the
        /// red channel.
        /// </summary>
        public static Color IxdalinLightGrayW90 = Color.FromArgb(0xff, 0xf9, 0xf9, 0xf9); // #F9F9F9 lt grey0.9
        public static Color IxdalinLightGrayW75 = Color.FromArgb(0xff, 0xef, 0xef, 0xf0); // #EFEFF0 grey 92 lt grey0.75
        public static Color IxdalinLightGrayW50 = Color.FromArgb(0xff, 0xdf, 0xdf, 0xe0); // #DFDFE0 grey 85 lt grey0.50
        public static Color IxdalinLightGrayW25 = Color.FromArgb(0xff, 0xcf, 0xd0, 0xd1); // #CFD0D1 grey 77 lt grey0.25
        public static Color IxdalinLightGray = Color.FromArgb(0xff, 0xbf, 0xc0, 0xc2); // #BFC0C2 grey 70 lt grey
        /// <summary>
        /// B25 of #BFC0C2: 191 × 0.75 ≈ 143 = 0x8F.
        /// </summary>
        public static Color IxdalinLightGrayB25 = Color.FromArgb(0xff, 0x8f, 0x90, 0x91); //8f9091
        public static Color IxdalinLightGrayB50 = Color.FromArgb(0xff, 0x60, 0x60, 0x61); // #606061
        public static Color IxdalinLightGrayB75 = Color.FromArgb(0xff, 0x30, 0x30, 0x31); // #303031

        // dark light gray
        public static Color IxdalinDarkGrayW75 = Color.FromArgb(0xff, 0xd4, 0xd7, 0xda); // #D4D7DA
        public static Color IxdalinDarkGrayW50 = Color.FromArgb(0xff, 0xa8, 0xaf, 0xb5); // #a8afb5
        public static Color IxdalinDarkGrayW25 = Color.FromArgb(0xff, 0x7d, 0x87, 0x90); // #7d8790
        /// <summary>
        /// Base of the dark grey ramp, a bluer grey than the light grey one; B50 halves each
        /// channel to #293036.
        /// </summary>
        public static Color IxdalinDarkGray = Color.FromArgb(0xff, 0x52, 0x5f, 0x6b); // #525F6B
        public static Color IxdalinDarkGrayB25 = Color.FromArgb(0xff, 0x3d, 0x47, 0x50); // #3d4750
        public static Color IxdalinDarkGrayB50 = Color.FromArgb(0xff, 0x29, 0x30, 0x36); // #29 30 36
        public static Color IxdalinDarkGrayB75 = Color.FromArgb(0xff, 0x15, 0x18, 0x1b); // #15 18 1b



        #endregion

        #region YELLOW Color
        public static Color IxdalinYellowW75 = Color.FromArgb(0xff, 0xfe, 0xeb, 0xc5); // #feebc5
        public static Color IxdalinYellowW50 = Color.FromArgb(0xff, 0xfd, 0xd7, 0x8b); // #fdd78b
        /// <summary>
        /// W25 of the yellow base: green 175 + 0.25 × 80 = 195 = 0xC3.
        /// </summary>
        public static Color IxdalinYellowW25 = Color.FromArgb(0xff, 0xfd, 0xc3, 0x51); // #fdc351
        /// <summary>
        /// Same RGB as IxdalinYellow_Warning.
        /// </summary>
        public static Color IxdalinYellow = Color.FromArgb(0xff, 0xfc, 0xaf, 0x17); // #fcaf17
        /// <summary>
        /// B25: 252 × 0.75 = 189 = 0xBD and 175 × 0.75 ≈ 131 = 0x83.
        /// </summary>
        public static Color IxdalinYellowB25 = Color.FromArgb(0xff, 0xbd, 0x83, 0x11); // #bd8311
        public static Color IxdalinYellowB50 = Color.FromArgb(0xff, 0x7e, 0x58, 0x0c); // #7e580c
        public static Color IxdalinYellowB75 = Color.FromArgb(0xff, 0x3f, 0x2c, 0x06); // #3f2c06
        #endregion

        #region TURQUOISE Color
        public static Color IxdalinTurquoiseW75 = Color.FromArgb(0xff, 0xbf, 0xe9, 0xeb); // #bfe9eb
        public static Color IxdalinTurquoiseW50 = Color.FromArgb(0xff, 0x7f, 0xd3, 0xd7); // #7fd3d7
        public static Color IxdalinTurquoiseW25 = Color.FromArgb(0xff, 0x40, 0xbe, 0xc4); // #40bec4
        /// <summary>
        /// Base of the turquoise ramp; W50 green is (168 + 255) / 2 ≈ 211 = 0xD3.
        /// </summary>
        public static Color IxdalinTurquoise = Color.FromArgb(0xff, 0x00, 0xa8, 0xb0); // #00a8b0
        public static Color IxdalinTurquoiseB25 = Color.FromArgb(0xff, 0x00, 0x7e, 0x84); // #007e84
        public static Color IxdalinTurquoiseB50 = Color.FromArgb(0xff, 0x00, 0x54, 0x58); // #005458
        public static Color IxdalinTurquoiseB75 = Color.FromArgb(0xff, 0x00, 0x2a, 0x2c); // #002a2c
        #endregion

        #region BrandGreen Color
        public static Color IxdalinLightGreenW75 = Color.FromArgb(0xff, 0xdd, 0xef, 0xc7); // #ddefc7
        public static Color IxdalinLightGreenW50 = Color.FromArgb(0xff, 0xbb, 0xde, 0x8f); // #bbde8f
        public static Color IxdalinLightGreenW25 = Color.FromArgb(0xff, 0x9a, 0xce, 0x58); // #9ace58
        /// <summary>
        /// Same RGB as IxdalinLightGreen_OK.
        /// </summary>
        public static Color IxdalinLightGreen = Color.FromArgb(0xff, 0x78, 0xbe, 0x20); // #78be20
        /// <summary>
        /// B25 of IxdalinLightGreen: 0xBE (190) × 0.75 ≈ 142 = 0x8E.
        /// </summary>
        public static Color IxdalinLightGreenB25 = Color.FromArgb(0xff, 0x5a, 0x8e, 0x18); // #5a8e18
        public static Color IxdalinLightGreenB50 = Color.FromArgb(0xff, 0x3c, 0x5f, 0x10); // #3c5f10
        public static Color IxdalinLightGreenB75 = Color.FromArgb(0xff, 0x1e, 0x30, 0x08); // #1e3008
        #endregion

        #region DarkGreen Color
        public static Color IxdalinDarkGreenW75 = Color.FromArgb(0xff, 0xbf, 0xd8, 0xd1); // #bfd8d1
        public static Color IxdalinDarkGreenW50 = Color.FromArgb(0xff, 0x7f, 0xb0, 0xa4); // #7fb0a4
        public static Color IxdalinDarkGreenW25 = Color.FromArgb(0xff, 0x40, 0x89, 0x77); // #408977
        /// <summary>
        /// Base of the dark green ramp; B50 halves it to #003125.
        /// </summary>
        public static Color IxdalinDarkGreen = Color.FromArgb(0xff, 0x00, 0x62, 0x49); // #006249
        public static Color IxdalinDarkGreenB25 = Color.FromArgb(0xff, 0x00, 0x49, 0x37); // #004937
        public static Color IxdalinDarkGreenB50 = Color.FromArgb(0xff, 0x00, 0x31, 0x25); // #003125
        public static Color IxdalinDarkGreenB75 = Color.FromArgb(0xff, 0x00, 0x19, 0x12); // #001912
        #endregion

    }
}
