using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// Border that a control paints around its client area.
    /// </summary>
    public class CustomBorder
    {
        public enum BorderStyleEn
        {
            None,
            Line,
            Line3dSunken,
        }

        public BorderStyleEn Style { get; set; } = BorderStyleEn.None;

        public Color Color { get; set; } = IxdalinColors2.IxdalinLightGray;

        /// <summary>
        /// Width in pixels of the border on each side.
        /// </summary>
        public int LineSize
        {
            get
            {
                switch (Style)
                {
                    case BorderStyleEn.Line:
                        return 1;
                    case BorderStyleEn.Line3dSunken:
                        return 2;
                    default:
                        return 0;
                }
            }
        }

        public void Paint(Graphics g, int width, int height)
        {
            switch (Style)
            {
                case BorderStyleEn.Line:
                    using (Pen pen = new Pen(Color))
                    {
                        g.DrawRectangle(pen, 0, 0, width - 1, height - 1);
                    }
                    break;
                case BorderStyleEn.Line3dSunken:
                    ControlPaint.DrawBorder3D(g, 0, 0, width, height, Border3DStyle.Sunken);
                    break;
            }
        }
    }
}
