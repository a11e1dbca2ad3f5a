using System;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Button that shows a picture instead of a caption: a glyph of the icon font or an image
    /// shipped with the program ("image" attribute). A click works as with the plain button.
    /// </summary>
    public class DynImageButton : DynButtonBase<DynImageButtonControl>
    {
        /// <summary>
        /// A glyph of the icon font and the colours to draw it in (null: the control's colours).
        /// </summary>
        public struct Icon
        {
            public string IconText { get; set; }
            public Color[] Colors { get; set; }
        }

        private static ClassInfo s_classInfo;

        public override ClassInfo ClassInfo => GetClassInfo();

        public static new ClassInfo GetClassInfo()
        {
            if (s_classInfo == null)
            {
                s_classInfo = new ClassInfo("imagebutton", a => new DynImageButton(), WebDynButton.CreateDynControl);
            }
            return s_classInfo;
        }

        public DynImageButton()
        {
            DControl.KeyDown += This_KeyDown;
            DControl.Click += (s, e) =>
            {
                if (DControl.Enabled && !ReadOnly)
                {
                    OnClick();
                }
            };
        }

        /// <summary>
        /// A glyph of the icon font, given as the character itself (a code point of the private use
        /// area, e.g. image="&amp;#xE118;" in a page). Other names are images, not glyphs.
        /// </summary>
        public static bool TryGetIxdalinIcon(string name, out Icon icon)
        {
            icon = new Icon();
            if (string.IsNullOrEmpty(name) || name.Length != 1 || name[0] < '\uE000' || name[0] > '\uF8FF')
            {
                return false;
            }
            icon.IconText = name;
            return true;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key != "image")
            {
                return;
            }
            if (TryGetIxdalinIcon(val, out Icon icon))
            {
                DControl.Icon = icon.IconText;
                if (icon.Colors != null)
                {
                    DControl.Colors = icon.Colors;
                }
                return;
            }
            // Names with a dot are appearance images, other names images of the IconManager.
            Image img = val.Contains(".") ? Appearance.GetImage(val) : IconManager.GetImage(val);
            if (img != null)
            {
                DControl.SetImage(img);
            }
        }
    }
}
