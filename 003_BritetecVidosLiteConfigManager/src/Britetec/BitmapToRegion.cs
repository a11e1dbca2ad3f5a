using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Britetec
{

	/// <summary>
	/// Pass in a bitmap to create a region based on its pixels that match
	/// the specified transparency color.
	/// </summary>
	public class BitmapToRegion
	{

		// Private constructor, only the static method is used
		private BitmapToRegion() {}

		// Pass in the transparency color as a ARGB value
		public static Region Convert(Bitmap bitmap, Rectangle bounds, Color transparencyColor)
		{
			if (bitmap == null)
				throw new ArgumentNullException("Bitmap", "Bitmap cannot be null!");
			
			int left		= bounds.Left;
			int right	= bounds.Right;
			int top		= bounds.Top;
			int bottom	= bounds.Bottom;
			
			//
			// Create a GraphicsPath to define the region.
			//
			GraphicsPath gp		= new GraphicsPath();
			// Each row is scanned for runs of non-transparent pixels, and every run becomes one
			// rectangle one pixel high instead of one per pixel.
			for (int i = top; i < bottom; i++)
			{
				for(int j = left; j < right; j++)
				{
                    // Comparing full ARGB values means alpha must match as well as colour.
                    if (bitmap.GetPixel(j, i).ToArgb() != transparencyColor.ToArgb())
					{
						//
						// If we have any pixel != transparent then it's a coloured pixel so we add it to our path.
						//
						int iStart = j;
                        while (j < right && bitmap.GetPixel(j, i).ToArgb() != transparencyColor.ToArgb())
						{
							// After the run the outer j++ skips the pixel that ended it, which is
							// already known to be transparent.
							j++;
						}
						
						// Coordinates are relative to bounds, e.g. bounds at (10,5) and a run from
						// x 12 to 15 in row 7 give (2,2,4,1).
						Rectangle rect = new Rectangle(iStart - left, i - top, j - iStart, 1);
						gp.AddRectangle(rect);
					}
				}
			}

			//
			// Create a region from the path.
			//
			Region rgn	= new Region(gp);
			gp.Dispose();

			return rgn;
		}

	}
}
