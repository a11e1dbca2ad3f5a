/*
 * Draws a thin decorative strip by scaling a bar image to the panel's width and stretching its top
 * three pixel rows over the panel's height. The scaled copy is cached in a field and rebuilt
 * during painting only when its width no longer matches the panel, while size and location changes
 * invalidate the panel to force that repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.VdnAppearance;
using Appearance = Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Design line on the top of the settings panel
    /// </summary>
    public class ColorBar : Panel
    {
        private Image colorbar;

        protected override void OnPaint(PaintEventArgs e)
        {
            // A zero-width panel makes the resize return null, so the rebuild repeats on each
            // paint and nothing is drawn.
            if (colorbar == null || colorbar.Width != Width)
            {
                colorbar = ResizeImage(Appearance.GetImage("color_bar.png"), Width);
            }
            if (colorbar != null)
            {
                // Only the top three pixel rows of the cached image are sampled, then stretched to
                // fill the full height.
                e.Graphics.DrawImage(colorbar, new Rectangle(0, 0, Width, Height), new Rectangle(0, 0, Width, 3), GraphicsUnit.Pixel);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Invalidate();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            Invalidate();
        }

        public static System.Drawing.Bitmap ResizeImage(Image image, int width)
        {
            var ratio = (double)image.Width / image.Height;
            // A 400×10 image scaled to width 100 gives ratio 40, so the height is ceiling(2.5),
            // which is 3.
            var newHeight = (int)Math.Ceiling(width / ratio);
            // Callers get null here instead of a bitmap, so they must check for it.
            if (newHeight == 0 || width == 0)
            {
                return null;
            }
            var newImage = new System.Drawing.Bitmap(width, newHeight);

            newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var g = System.Drawing.Graphics.FromImage(newImage))
            {

                // SourceCopy writes the source pixels, alpha included, over the blank bitmap
                // instead of blending with it.
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;

                g.DrawImage(image, new Rectangle(0, 0, width, newHeight), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            }

            return newImage;
        }
    }
}
