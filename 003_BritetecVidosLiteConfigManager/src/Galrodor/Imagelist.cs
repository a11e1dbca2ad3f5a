using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Galrodor;

/// <summary>
/// Adds pictures to an image list with their alpha channel kept.
/// </summary>
public static class Imagelist
{
    public static void AddFromImage(Image image, ImageList list)
    {
        if (list.ColorDepth != ColorDepth.Depth32Bit && list.Images.Count == 0)
            list.ColorDepth = ColorDepth.Depth32Bit;
        list.Images.Add(image);
    }

    /// <summary>
    /// Reads the file into memory first, so the file is not kept open by the image.
    /// </summary>
    public static void AddFromFile(string fileName, ImageList list)
    {
        using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(fileName)))
        using (Image image = Image.FromStream(stream))
        {
            AddFromImage(new Bitmap(image), list);
        }
    }
}
