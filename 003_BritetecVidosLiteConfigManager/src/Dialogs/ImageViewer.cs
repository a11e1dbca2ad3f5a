/*
 * Opens a window that shows one image zoomed to fit, sized to the image but at most 1200 pixels
 * per side.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>A window that shows one picture scaled to its size.</summary>
    public class ImageViewer : Design.IxdalinStyle2018.IxdalinForm
    {
        public ImageViewer(Image image)
        {
            var box = new PictureBox { Dock = DockStyle.Fill, Image = image, SizeMode = PictureBoxSizeMode.Zoom };
            Controls.Add(box);
            // Each side is capped on its own, so a 1600x900 image opens at 1200x900, and Zoom
            // keeps the aspect ratio inside that area.
            ClientSize = new Size(System.Math.Min(image.Width, 1200), System.Math.Min(image.Height, 1200));
            StartPosition = FormStartPosition.CenterParent;
            // The viewer owns the image and disposes it on close, so callers must not use it
            // afterwards.
            FormClosed += (s, e) => image.Dispose();
        }
    }
}
