namespace Britetec.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;

    /// <summary>
    /// Container class for image data of sets of images.
    /// Such images will be drawn on windows forms frequently therefore improving drawing performance is an issue.
    /// Consequently some heavyweight objects are created and held internally to make the drawing faster (must of the time).
    /// 
    /// Most windows forms depolying images look like this:
    /// <code>
    /// private ImageSet imgSet = new ImageSet();
    /// imgSet.ResourceName = "colorset.png";
    /// imgSet.ImageCount = 5;
    /// </code>
    /// 
    /// After loading the form, rendring could occur
    /// <code>
    ///  imgSet.Draw(g, 3);
    /// </code>
    /// 
    /// </summary>
    public class ImageSet
    {
        // ------------------------------------------------------------------
        private Image m_imageSet;
        /// <summary>
        /// Copy of the strip with the back color made transparent. Draw only ever uses this copy.
        /// </summary>
        private Bitmap m_transparentImage;
        private string m_resourceName;

        [DefaultValue(0)]
        public int ImageCount;

        /// <summary>
        /// Loads an image  set from the embedded resource file. ImageCount must be preset if not 1.
        /// Do not hunger for performance, since this will require an image to be loaded from file
        /// and to be split, two actions that are quite expensive.
        /// </summary>
        /// <value>The name of the image file.</value>
        public string ResourceName
        {
            get
            {
                return m_resourceName;
            }
            // Loads the image at once, so ImageCount must be set first. When ImageCount is 0 and
            // the strip is wider than tall, square frames are assumed. Example: a 75x15 strip
            // gives 5.
            set
            {
                this.m_resourceName = value;
                SetRawImageSet(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage(m_resourceName), Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.ControlBackgroundColor);
                if ((ImageCount == 0) && (m_imageSet != null) && (m_imageSet.Width > m_imageSet.Height))
                {
                    ImageCount = m_imageSet.Width / m_imageSet.Height;
                }
            }
        }

        public System.Drawing.Image RawImageSet
        {
            get { return m_imageSet; }
        }

        /// <summary>
        /// Use raw image set.
        /// </summary>
        /// <param name="image">Image.</param>
        /// <param name="backColor">Back color.</param>
        public void SetRawImageSet(Image image, Color backColor)
        {
            // Each call builds a fresh transparent copy. Pixels that exactly match backColor
            // become transparent.
            m_imageSet = image;
            if (m_imageSet != null)
            {
                m_transparentImage = new Bitmap(m_imageSet);
                m_transparentImage.MakeTransparent(backColor);
            }

        }

        public bool IsEmpty
        {
            get { return m_imageSet == null; }
        }


        /// <summary>
        /// An ImageCount of 0 counts as 1. Example: a 75x15 strip with 5 images gives 15x15.
        /// Integer division drops leftover columns.
        /// </summary>
        public Size ImageSize
        {
            get
            {
                if (m_imageSet != null)
                {
                    // make sure a good image count is assumed
                    int imageCount = ImageCount == 0 ? 1 : ImageCount;
                    Size sz = m_imageSet.Size;
                    sz.Width /= imageCount;
                    return sz;
                }
                return new Size(0, 0);
            }
        }


        /// <summary>
        /// Gives for an certain index in the image row the actual rectangle
        /// </summary>
        /// <param name="index">Index of image</param>
        /// <returns></returns>
        public Rectangle ImageRectangle(int index)
        {
            // Frame i starts at x = width * i. Example: 15-pixel frames at index 3 start at x 45.
            int width = ImageSize.Width;
            return new Rectangle(new Point(width * index, 0), ImageSize);
        }

        public void Draw(Graphics g, int index)
        {
            Draw(g, new Point(0), index);
        }

        /// <summary>
        /// Draws one frame unscaled at its own size. Nothing is drawn when no image is loaded.
        /// </summary>
        public void Draw(Graphics g, Point location, int index)
        {
            System.Drawing.Rectangle src = ImageRectangle(index);
            System.Drawing.Rectangle dst = new Rectangle(location, src.Size);
            if (m_transparentImage != null)
            {
                g.DrawImage(m_transparentImage, dst, src, System.Drawing.GraphicsUnit.Pixel);
            }
        }

    }
}
