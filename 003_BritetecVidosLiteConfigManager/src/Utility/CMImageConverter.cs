namespace Britetec.VidosLite.ConfigManager.Utility
{
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    /// Scaling and pixel format conversion for camera snapshots.
    /// </summary>
    public class CMImageConverter
    {
        /// <summary>
        /// Resize camera snapshot to given size with aspect ratio and center it.
        /// </summary>
        /// <param name="image">Original image.</param>
        /// <param name="width">Width after conversion.</param>
        /// <param name="height">Height after conversion.</param>
        /// <returns>ResizedImage</returns>
        public static Bitmap Resize(
            Bitmap image,
            int width,
            int height)
        {
            // Get original Size
            int origWidth = image.Width;
            int origHeight = image.Height;

            // Set offset
            int xCoord = 0;
            int yCoord = 0;

            // Step 1 - Turn The Original Image Into A Thumbnail Size
            float ratio = 0;
            float ratioX = 0;
            float ratioY = 0;

            ratioX = (float)width / (float)origWidth;
            ratioY = (float)height / (float)origHeight;

            // The smaller ratio is used, so the result fits inside the requested box; a 640x480
            // image into 200x200 gives ratio 0.3125 and 200x150.
            if (ratioY < ratioX)
            {
                ratio = ratioY;
            }
            else
            {
                ratio = ratioX;
            }

            // Setup thumbnail size and create empty one
            int thumbnailWidth = (int)(origWidth * ratio);
            int thumbnailHeight = (int)(origHeight * ratio);
            // The result takes the scaled size and not the requested one, so nothing is padded or
            // centred, and the 24-bit format drops transparency, so Clear fills with black.
            Bitmap resultImage = new Bitmap(thumbnailWidth, thumbnailHeight, PixelFormat.Format24bppRgb);

            // Keep original resolution (not under Mono: its copy of an image has 0 dpi, which SetResolution refuses)
            if (System.Type.GetType("Mono.Runtime") == null)
                resultImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            // Fill thumbnail
            Graphics g = Graphics.FromImage(resultImage);
            g.Clear(Color.Transparent);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(image, new Rectangle(0, 0, thumbnailWidth, thumbnailHeight), new Rectangle(xCoord, yCoord, origWidth, origHeight), GraphicsUnit.Pixel);
            g.Dispose();

            return resultImage;
        }

        /// <summary>
        /// Returns a new bitmap; the caller still owns the source and must dispose both.
        /// </summary>
        public static Bitmap ConvertFormat(
            Bitmap image,
            PixelFormat format)
        {
            return image.Clone(new Rectangle(0, 0, image.Width, image.Height), format);
        }

    

    }


}
