/*
 * Defines font sizes as integer constants in pixels, and each rem_ constant aliases the px_
 * constant equal to 16 times its rem figure, as in rem_0_687 = 11 because 0.6875 × 16 = 11.
 */
namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public sealed class FontSize
    {
        public const int px_8 = 8;
        public const int px_9 = 9;
        public const int px_10 = 10;
        public const int px_11 = 11;
        public const int px_12 = 12;
        public const int px_14 = 14;
        public const int px_16 = 16;
        public const int px_20 = 20;
        public const int px_24 = 24;
        public const int px_32 = 32;

        /// <summary>
        /// Being const, these values are compiled into the code that uses them, so a change takes
        /// effect there only after that code is rebuilt.
        /// </summary>
        public const int rem_0_500 = FontSize.px_8;
        public const int rem_0_562 = FontSize.px_9;
        public const int rem_0_625 = FontSize.px_10;
        public const int rem_0_687 = FontSize.px_11;
        public const int rem_0_750 = FontSize.px_12;
        public const int rem_0_875 = FontSize.px_14;
        public const int rem_1_000 = FontSize.px_16;
        public const int rem_1_250 = FontSize.px_20;
        public const int rem_1_500 = FontSize.px_24;
        public const int rem_2_000 = FontSize.px_32;
    }
}
