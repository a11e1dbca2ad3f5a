using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Icons
{
    /// <summary>
    /// Images and icons of the program: pictures embedded beside this class (Icons/*.png, .gif, .ico), glyphs of the icon
    /// font drawn into bitmaps, and plain colour squares. Loaded images are cached by name.
    /// </summary>
    public static class IconManager
    {
        private const string Prefix = "Britetec.VidosLite.ConfigManager.Icons.";
        private const string AppIconResource = "Britetec.VidosLite.ConfigManager.ConfigManager.ico";

        private static readonly Dictionary<string, Image> s_images = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Icon> s_icons = new Dictionary<string, Icon>(StringComparer.OrdinalIgnoreCase);
        private static Icon s_cmIcon;

        /// <summary>
        /// The program's own icon, for the title bar of its windows.
        /// </summary>
        public static Icon CmIcon
        {
            get
            {
                if (s_cmIcon == null)
                {
                    using (Stream stream = typeof(IconManager).Assembly.GetManifestResourceStream(AppIconResource))
                    {
                        if (stream != null)
                            s_cmIcon = new Icon(stream);
                    }
                }
                return s_cmIcon;
            }
        }

        /// <summary>
        /// The embedded image of that name, or null when there is none.
        /// </summary>
        public static Image GetImage(string name)
        {
            return GetImage(name, ".png");
        }

        public static Image GetImage(string name, string ext)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (string.IsNullOrEmpty(ext))
                ext = ".png";
            else if (!ext.StartsWith("."))
                ext = "." + ext;

            string key = name + ext;
            lock (s_images)
            {
                if (s_images.TryGetValue(key, out Image cached))
                    return cached;

                Stream stream = typeof(IconManager).Assembly.GetManifestResourceStream(Prefix + key);
                if (stream == null)
                    return null;
                // GDI+ reads the image from its stream for the image's whole life, so the stream stays open.
                Image image = Image.FromStream(stream);
                s_images[key] = image;
                return image;
            }
        }

        /// <summary>
        /// The embedded icon of that name (.ico), or null when there is none.
        /// </summary>
        public static Icon GetIcon(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (s_icons)
            {
                if (s_icons.TryGetValue(name, out Icon cached))
                    return cached;
                using (Stream stream = typeof(IconManager).Assembly.GetManifestResourceStream(Prefix + name + ".ico"))
                {
                    if (stream == null)
                        return null;
                    Icon icon = new Icon(stream);
                    s_icons[name] = icon;
                    return icon;
                }
            }
        }

        /// <summary>
        /// A square of one colour.
        /// </summary>
        public static Image GetSolidImage(Color color, int size)
        {
            Bitmap bitmap = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return bitmap;
        }

        public static Image GetImageFromIxdalinFont(string icon)
        {
            return GetImageFromIxdalinFont(icon, ColorScheme.IconColorDefault, WinUtil.REM_1_5);
        }

        public static Image GetImageFromIxdalinFont(string icon, int size)
        {
            return GetImageFromIxdalinFont(icon, ColorScheme.IconColorDefault, size);
        }

        /// <summary>
        /// A glyph of the icon font, centred in a transparent square of the given side in pixels.
        /// </summary>
        public static Image GetImageFromIxdalinFont(string icon, Color color, int size)
        {
            size = Math.Max(1, size);
            Bitmap bitmap = new Bitmap(size, size);
            if (string.IsNullOrEmpty(icon))
                return bitmap;
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(IxdalinFonts.Icons, size * 0.8f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                g.DrawString(icon, font, brush, new RectangleF(0, 0, size, size), format);
            }
            return bitmap;
        }
    }
}
