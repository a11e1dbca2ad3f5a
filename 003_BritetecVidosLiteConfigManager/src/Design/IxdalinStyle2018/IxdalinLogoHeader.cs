/*
 * Paints a logo bitmap scaled to three quarters of the panel height and placed near the right
 * edge, then draws a light gray line along the bottom edge. OnPaint keeps the scaled bitmap in a
 * field and rebuilds it only when the target height no longer matches, so repaints at a steady
 * size reuse one bitmap. Size and location changes invalidate the panel so the next paint
 * recomputes placement. ResizeImage and ResizeImageWidth are static helpers that scale any image
 * to a fixed height or width while keeping its aspect ratio.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using IconManager = Britetec.VidosLite.ConfigManager.Icons.IconManager;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Ixdalin Sytle logo header with accent line, to be added to dialogs and pages.
    /// </summary>
    public class IxdalinLogoHeader : Panel
    {
        /// <summary>
        /// Cached scaled logo owned by this panel; it is disposed before being replaced, and stays
        /// null while ResizeImage returns null.
        /// </summary>
        private Image logo;
        /// <summary>
        /// Left x of the logo as last drawn, recomputed from the real bitmap width on every paint
        /// that has a logo.
        /// </summary>
        private int m_imageOffsetH;

        /// <summary>
        /// Target logo height, truncated: a 40 px tall panel gives 30.
        /// </summary>
        private int ImgHeight => (int)(this.Height * 0.75f);

        /// <summary>
        /// Estimates the logo's left edge from the panel size alone, without the bitmap.
        /// </summary>
        public int ImageOffset
        {
            get
            {
                // measured from the display
                double ratio = 4.62;
                // Worked example: Height 40 gives ImgHeight 30, and 30 * 4.62 * 1.21 = 167.7,
                // truncated to 167, so a 600 px wide panel returns 433.
                double offset = ImgHeight * ratio * 1.21;
                return this.Width - (int)offset;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Rebuilds on the first paint and whenever a height change makes the cached bitmap the
            // wrong height.
            if( logo == null || logo.Height != ImgHeight )
            {
                if( logo != null )
                {
                    // Frees the old bitmap's GDI resources before the field is overwritten.
                    logo.Dispose();
                }

                logo = ResizeImage(
                    IconManager.GetImage("Ixdalin_LV_2C_RGB"),
                    (int)(this.Height * 0.75));
                }
            // ResizeImage yields null when the computed width or height is 0, for example on a
            // panel only 1 px tall, so the draw is skipped and the next paint tries again.
            if( logo != null )
                {
                // update real logo offset
                m_imageOffsetH = this.Width - (int)(logo.Width * 1.21);
                e.Graphics.DrawImage(logo, m_imageOffsetH, (this.Height - logo.Height) / 2);
                }
            using( Pen borderPen = new Pen(IxdalinColors2.IxdalinLightGray, WinUtil.LU(1)) ) //this is for line horizontal pixel
                {
                    // Moves the line up by half the pen width so a thick line stays inside the
                    // panel: width 2 gives 1, width 3 gives 1. At width 1 or less it is moved up
                    // 1, because y = Height is outside the client area.
                    var lineOffset = (int)(borderPen.Width > 1 ? borderPen.Width / 2 : 1);
                e.Graphics.DrawLine(borderPen, 0, this.Height - lineOffset, this.Width, this.Height - lineOffset);
                }
            }

        /// <summary>
        /// Width is ceil(height * width / height of the source): a 200x50 image at height 30 has
        /// aspect 4 and becomes 120x30. Returns null when either size is 0, otherwise a new bitmap
        /// that the caller must dispose. SourceCopy writes source pixels, alpha included, instead
        /// of blending them onto the blank bitmap.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int height)
        {
            double aspect = (((double)image.Width) / ((double)image.Height));
            int width = (int)Math.Ceiling((height * aspect));
            Bitmap resizedImage = null;
            if( width != 0 && height != 0 )
                {
                resizedImage = new Bitmap(width, height);
                resizedImage.SetResolution((float)WinUtil.ScreenPPI, (float)WinUtil.ScreenPPI);
                using( Graphics g = Graphics.FromImage(resizedImage) )
                    {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(image, new Rectangle(0, 0, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                    }
                }
                return resizedImage;
            }

        /// <summary>
        /// Mirror of ResizeImage that fixes the width: a 200x50 image at width 100 has aspect 0.25
        /// and becomes 100x25.
        /// </summary>
        public static Bitmap ResizeImageWidth(Image image, int width)
        {
            double aspect = (((double)image.Height) / ((double)image.Width));
            int height = (int)Math.Ceiling((width * aspect));
            Bitmap resizedImage = null;
            if( width != 0 && height != 0 )
                {
                resizedImage = new Bitmap(width, height);
                resizedImage.SetResolution((float)WinUtil.ScreenPPI, (float)WinUtil.ScreenPPI);
                using( Graphics g = Graphics.FromImage(resizedImage) )
                    {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(image, new Rectangle(0, 0, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                    }
                }
                return resizedImage;
            }

        /// <summary>
        /// Forces a full repaint, so a height change makes OnPaint rescale the logo and redraw the
        /// bottom line.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.Invalidate();
            }
        protected override void OnLocationChanged(EventArgs e)
            {
            base.OnLocationChanged(e);
            this.Invalidate();
            }
        }

}
