/*
 * Supplies a palette of opaque GDI+ colors as static fields, every one built with alpha 255. The
 * colors are grouped into families (blue, cyan, slate, green, yellow, red, orange, purple and
 * surface), with shades numbered 50 to 900 that run from near white to dark. The blue family also
 * offers role names, such as hover, active, dark and light, that copy particular numbered shades.
 * Nothing in this class computes or changes a value, and each field gets its value from its
 * initializer when the class is first initialized.
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design
{
    /// <summary>
    /// The class has no access modifier, so it is internal and visible only inside its own
    /// assembly, and its fields are static but not readonly, so code there can assign them.
    /// </summary>
    class ReactPrimeColors
    {
        // https://primeng.org/colors
        public static Color PrimaryBlue50 = Color.FromArgb(255, 239, 246, 255);
        public static Color PrimaryBlue100 = Color.FromArgb(255, 219, 234, 254);
        public static Color PrimaryBlue200 = Color.FromArgb(255, 191, 219, 254);
        public static Color PrimaryBlue300 = Color.FromArgb(255, 147, 197, 253);
        public static Color PrimaryBlue400 = Color.FromArgb(255, 96, 165, 250);
        /// <summary>
        /// PrimaryBlue holds the 500 shade itself, and the numbered and role aliases below copy it,
        /// so it must stay above them: static initializers run in text order, and an alias placed
        /// earlier would copy Color.Empty.
        /// </summary>
        public static Color PrimaryBlue = Color.FromArgb(255, 59, 130, 246);
        /// <summary>
        /// Color is a struct, so this copies the value once at initialization, and assigning
        /// PrimaryBlue later does not change PrimaryBlue500.
        /// </summary>
        public static Color PrimaryBlue500 = PrimaryBlue;
        /// <summary>
        /// Hover is the 600 shade, one step darker than PrimaryBlue, and PrimaryBlue600 below
        /// repeats it.
        /// </summary>
        public static Color PrimaryBlueHover = Color.FromArgb(255, 37, 99, 235);
        public static Color PrimaryBlue600 = PrimaryBlueHover;
        /// <summary>
        /// Active is the 700 shade, and both PrimaryBlue700 and PrimaryBlueDark copy it, so those
        /// three names give the same color.
        /// </summary>
        public static Color PrimaryBlueActive = Color.FromArgb(255, 29, 78, 216);
        public static Color PrimaryBlue700 = PrimaryBlueActive;
        public static Color PrimaryBlueDark = PrimaryBlueActive;
        /// <summary>
        /// The 800 and 900 blues have no role names, and their red channel of 30 sits above the 700
        /// shade's 29 while green and blue keep falling, so not every channel drops at each step.
        /// </summary>
        public static Color PrimaryBlue800 = Color.FromArgb(255, 30, 64, 175);
        public static Color PrimaryBlue900 = Color.FromArgb(255, 30, 58, 138);
        /// <summary>
        /// Light points at the 100 shade, not the 50 shade, so it is the second lightest blue, and
        /// it must stay below PrimaryBlue100 for the same text order reason.
        /// </summary>
        public static Color PrimaryBlueLight = PrimaryBlue100;

        /// <summary>
        /// Cyan and each later family up to purple has ten shades, 50 through 900, with no role
        /// aliases, and each field is built directly from its own red, green and blue values.
        /// </summary>
        public static Color Cyan50 = Color.FromArgb(255, 236, 254, 255);
        public static Color Cyan100 = Color.FromArgb(255, 207, 250, 254);
        public static Color Cyan200 = Color.FromArgb(255, 165, 243, 252);
        public static Color Cyan300 = Color.FromArgb(255, 103, 232, 249);
        public static Color Cyan400 = Color.FromArgb(255, 34, 211, 238);
        public static Color Cyan500 = Color.FromArgb(255, 6, 182, 212);
        public static Color Cyan600 = Color.FromArgb(255, 8, 145, 178);
        public static Color Cyan700 = Color.FromArgb(255, 14, 116, 144);
        public static Color Cyan800 = Color.FromArgb(255, 21, 94, 117);
        public static Color Cyan900 = Color.FromArgb(255, 22, 78, 99);

        /// <summary>
        /// The slate shades carry more blue than red at every step, for example 500 is (100, 116,
        /// 139), giving a cool gray.
        /// </summary>
        public static Color Slate50 = Color.FromArgb(255, 248, 250, 252);
        public static Color Slate100 = Color.FromArgb(255, 241, 245, 249);
        public static Color Slate200 = Color.FromArgb(255, 226, 232, 240);
        public static Color Slate300 = Color.FromArgb(255, 203, 213, 225);
        public static Color Slate400 = Color.FromArgb(255, 148, 163, 184);
        public static Color Slate500 = Color.FromArgb(255, 100, 116, 139);
        public static Color Slate600 = Color.FromArgb(255, 71, 85, 105);
        public static Color Slate700 = Color.FromArgb(255, 51, 65, 85);
        public static Color Slate800 = Color.FromArgb(255, 30, 41, 59);
        public static Color Slate900 = Color.FromArgb(255, 15, 23, 42);

        public static Color Green50 = Color.FromArgb(255, 240, 253, 244);
        public static Color Green100 = Color.FromArgb(255, 220, 252, 231);
        public static Color Green200 = Color.FromArgb(255, 187, 247, 208);
        public static Color Green300 = Color.FromArgb(255, 134, 239, 172);
        public static Color Green400 = Color.FromArgb(255, 74, 222, 128);
        public static Color Green500 = Color.FromArgb(255, 34, 197, 94);
        public static Color Green600 = Color.FromArgb(255, 22, 163, 74);
        public static Color Green700 = Color.FromArgb(255, 21, 128, 61);
        public static Color Green800 = Color.FromArgb(255, 22, 101, 52);
        public static Color Green900 = Color.FromArgb(255, 20, 83, 45);

        public static Color Yellow50 = Color.FromArgb(255, 254, 252, 232);
        public static Color Yellow100 = Color.FromArgb(255, 254, 249, 195);
        public static Color Yellow200 = Color.FromArgb(255, 254, 240, 138);
        public static Color Yellow300 = Color.FromArgb(255, 253, 224, 71);
        public static Color Yellow400 = Color.FromArgb(255, 250, 204, 21);
        public static Color Yellow500 = Color.FromArgb(255, 234, 179, 8);
        public static Color Yellow600 = Color.FromArgb(255, 202, 138, 4);
        public static Color Yellow700 = Color.FromArgb(255, 161, 98, 7);
        public static Color Yellow800 = Color.FromArgb(255, 133, 77, 14);
        public static Color Yellow900 = Color.FromArgb(255, 113, 63, 18);

        public static Color Red50 = Color.FromArgb(255, 254, 242, 242);
        public static Color Red100 = Color.FromArgb(255, 254, 226, 226);
        public static Color Red200 = Color.FromArgb(255, 254, 202, 202);
        public static Color Red300 = Color.FromArgb(255, 252, 165, 165);
        public static Color Red400 = Color.FromArgb(255, 248, 113, 113);
        public static Color Red500 = Color.FromArgb(255, 239, 68, 68);
        public static Color Red600 = Color.FromArgb(255, 220, 38, 38);
        public static Color Red700 = Color.FromArgb(255, 185, 28, 28);
        public static Color Red800 = Color.FromArgb(255, 153, 27, 27);
        public static Color Red900 = Color.FromArgb(255, 127, 29, 29);

        public static Color Orange50 = Color.FromArgb(255, 255, 247, 237);
        public static Color Orange100 = Color.FromArgb(255, 255, 237, 213);
        public static Color Orange200 = Color.FromArgb(255, 254, 215, 170);
        public static Color Orange300 = Color.FromArgb(255, 253, 186, 116);
        public static Color Orange400 = Color.FromArgb(255, 251, 146, 60);
        public static Color Orange500 = Color.FromArgb(255, 249, 115, 22);
        public static Color Orange600 = Color.FromArgb(255, 234, 88, 12);
        public static Color Orange700 = Color.FromArgb(255, 194, 65, 12);
        public static Color Orange800 = Color.FromArgb(255, 154, 52, 18);
        public static Color Orange900 = Color.FromArgb(255, 124, 45, 18);

        public static Color Purple50 = Color.FromArgb(255, 250, 245, 255);
        public static Color Purple100 = Color.FromArgb(255, 243, 232, 255);
        public static Color Purple200 = Color.FromArgb(255, 233, 213, 255);
        public static Color Purple300 = Color.FromArgb(255, 216, 180, 254);
        public static Color Purple400 = Color.FromArgb(255, 192, 132, 252);
        public static Color Purple500 = Color.FromArgb(255, 168, 85, 247);
        public static Color Purple600 = Color.FromArgb(255, 147, 51, 234);
        public static Color Purple700 = Color.FromArgb(255, 126, 34, 206);
        public static Color Purple800 = Color.FromArgb(255, 107, 33, 168);
        public static Color Purple900 = Color.FromArgb(255, 88, 28, 135);

        /// <summary>
        /// Surface adds a 0 step that is pure white (255, 255, 255), so this family has eleven
        /// fields rather than ten, and like slate its values lean slightly toward blue.
        /// </summary>
        public static Color Surface0 = Color.FromArgb(255, 255, 255, 255);
        public static Color Surface50 = Color.FromArgb(255, 249, 250, 251);
        public static Color Surface100 = Color.FromArgb(255, 243, 244, 246);
        public static Color Surface200 = Color.FromArgb(255, 229, 231, 235);
        public static Color Surface300 = Color.FromArgb(255, 209, 213, 219);
        public static Color Surface400 = Color.FromArgb(255, 156, 163, 175);
        public static Color Surface500 = Color.FromArgb(255, 107, 114, 128);
        public static Color Surface600 = Color.FromArgb(255, 75, 85, 99);
        public static Color Surface700 = Color.FromArgb(255, 55, 65, 81);
        public static Color Surface800 = Color.FromArgb(255, 31, 41, 55);
        public static Color Surface900 = Color.FromArgb(255, 17, 24, 39);
    }
}
