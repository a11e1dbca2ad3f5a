/*
 * String extensions build suffixed names: X and Y append their suffix unless it is already
 * present, and Pos turns a trailing Val into Pos.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public static class StringHelper
    {
        static string x = "X";
        static string y = "Y";
        static string val = "Val";
        static string pos = "Pos";

        public static string X(this string source)
        {

            // Repeated calls add the suffix only once: "A" gives "AX", and "AX" stays "AX".
            if(source.EndsWith(x))
            {
                return source;
            }

            return source + x;
        }

        public static string Y(this string source)
        {
            if (source.EndsWith(y))
            {
                return source;
            }

            return source + y;
        }

        public static string Parent(this string source)
        {
            // "Width" throws ArgumentException here, while "WidthVal" returns "Width", so
            // Pos("WidthVal") gives "WidthPos".
            if (!source.EndsWith(val))
            {
                throw new System.ArgumentException();
            }

            return source.Substring(0, source.Length - val.Length);
        }

        public static string Pos(this string source)
        {
            return Parent(source) + pos;
        }
    }
}
