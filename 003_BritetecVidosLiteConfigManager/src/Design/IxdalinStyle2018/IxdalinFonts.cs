using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Font families of the style: the fonts installed on the system plus any font files found in
    /// the "fonts" folder beside the program. The icon font falls back to a system font when no
    /// font file provides it.
    /// </summary>
    public static class IxdalinFonts
    {
        public const string IconFontName = "Ixdalin Icons";

        private static PrivateFontCollection s_privateFonts;
        private static FontFamily s_icons;

        /// <summary>
        /// Family of the icon glyphs (private-use code points).
        /// </summary>
        public static FontFamily Icons
        {
            get { return s_icons ??= GetFontFamily(IconFontName) ?? FontFamily.GenericSansSerif; }
        }

        /// <summary>
        /// The family of that name, from the program's font files first, then from the system;
        /// null when neither has it.
        /// </summary>
        public static FontFamily GetFontFamily(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            FontFamily family = PrivateFonts.Families.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (family != null)
                return family;
            using (InstalledFontCollection installed = new InstalledFontCollection())
            {
                return installed.Families.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        private static PrivateFontCollection PrivateFonts
        {
            get
            {
                if (s_privateFonts == null)
                {
                    s_privateFonts = new PrivateFontCollection();
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts");
                    if (Directory.Exists(dir))
                    {
                        foreach (string file in Directory.GetFiles(dir, "*.ttf").Concat(Directory.GetFiles(dir, "*.otf")))
                        {
                            try
                            {
                                s_privateFonts.AddFontFile(file);
                            }
                            catch (Exception)
                            {
                                // A damaged font file is skipped; the system fonts stay.
                            }
                        }
                    }
                }
                return s_privateFonts;
            }
        }
    }
}
