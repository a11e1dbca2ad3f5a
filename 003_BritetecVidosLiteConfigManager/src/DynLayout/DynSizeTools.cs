/*
 * Sizes WinForms controls from layout attributes named "width" and "height". Width is counted in
 * characters and multiplied by a font size, while height is taken as pixels. Zero, negative or
 * unparsable values leave the control's own size. GetSize computes a size and sets AutoSize, while
 * SetWidth and SetHeight write straight to the control.
 */
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynSizeTools
    {
        public const string AttrWidth = "width";
        public const string AttrHeight = "height";

        public static Size GetSize(Attributes attrs, Control control, int defaultHeight = -1, bool defaultAutoSize = true)
        {
            // A null control gets 0x0 and its AutoSize is left untouched.
            Size resultSize = new Size(0, 0);

            if (control == null)
                return resultSize;

            int resultWidth = IxdalinStyle.GetControlWidth(control);
            // The value -1 means no default was passed, so the control's current height is used.
            int resultHeight = (defaultHeight == -1) ? control.Height : defaultHeight;
            bool resultAutoSize = defaultAutoSize;

            if (attrs != null)
            {
                string attrVal = null;

                if (attrs.TryGetValue(AttrWidth, out attrVal))
                {
                    var w = DynLayoutTools.ToInt(attrVal);

                    if (w > 0)
                    {
                        // Any positive width turns auto sizing off, even when the computed width
                        // below does not replace the current one.
                        resultAutoSize = false;

                        // This uses the control's own font: at 9pt, width "10" gives 90. That
                        // value is used only if it is wider than the current width, so the
                        // attribute never shrinks a control.
                        int attrWidth = (int)(control.Font.Size * w);
                        //we need to adjust the width
                        if (attrWidth > resultWidth)
                            resultWidth = attrWidth;
                    }
                }

                if (attrs.TryGetValue(AttrHeight, out attrVal))
                {
                    var h = DynLayoutTools.ToInt(attrVal, -1);

                    if (h > 0)
                        resultHeight = h;
                }
            }

            control.AutoSize = resultAutoSize;

            resultSize = new Size(resultWidth, resultHeight);

            return resultSize;
        }

        /// <summary>
        /// Read once when the type is initialized, so SetWidth scales by the standard content font,
        /// not by each control's font.
        /// </summary>
        static float defaultFontSize = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font.Size;

        public static void SetWidth(Attributes attrs, Control control)
        {
            if (control == null)
                return;

            if (attrs == null)
                return;

            string attrVal = string.Empty;
            attrs.TryGetValue(AttrWidth, out attrVal);

            SetWidth(attrVal, control);
        }

        /// <summary>
        /// It keeps self sizing if attr is bad
        /// </summary>
        /// <param name="attr">width in characters</param>
        /// <param name="control">control ref</param>
        public static void SetWidth(string attr, Control control)
        {
            if (control == null)
                return;

            var attrWidth = DynLayoutTools.ToInt(attr);
            var width = IxdalinStyle.GetControlWidth(control);

            if (attrWidth > 0)
            {
                // With a standard font size of 9 and attr "10", the base width is 90 pixels.
                width = (int)(defaultFontSize * attrWidth);

                if (control is SpinBox sb)
                {
                    width += sb.Style.PaddingContent.Left + sb.Style.PaddingContent.Right;
                    // A spin box also needs room for its content padding and, for each button
                    // state, one icon plus an offset on both sides.
                    width += (int)(IxdalinStyle.IconSize + IxdalinStyle.IconOffset * 2) * sb.m_buttonStates.Length;
                }
            }

            // The width is written and AutoSize turned off only when the width changed. A
            // non-positive attr keeps the current width, so auto sizing stays as it was.
            if (control != null && control.Width != width)
            {
                control.Width = width;
                control.AutoSize = false;
            }
        }

        public static void SetHeight(string value, Control control)
        {
            if (control == null)
                return;

            var height = DynLayoutTools.ToInt(value, -1);

            // Only positive values apply, in pixels, and AutoSize is not changed here.
            if (height > 0)
            {
                control.Height = height;
            }
        }
    }
}
