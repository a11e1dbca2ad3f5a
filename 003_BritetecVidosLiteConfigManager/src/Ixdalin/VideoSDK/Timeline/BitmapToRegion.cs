using System;

namespace Ixdalin.VideoSDK.Timeline
{
	using System.Drawing;
	using System.Drawing.Drawing2D;

	/// <summary>
	/// Builds a region from the non-transparent pixels of a bitmap.
	/// </summary>
	internal class BitmapToRegion
	{
		private BitmapToRegion()
		{
		}

		/// <summary>
		/// Converts the given part of a bitmap into a region that covers all pixels
		/// not having the transparency color.
		/// </summary>
		public static Region Convert(Bitmap bitmap, Rectangle bounds, Color transparencyColor)
		{
			if (bitmap == null)
			{
				// The parameter name passed is "Bitmap", so it does not match the actual argument
				// name.
				throw new ArgumentNullException("Bitmap", "Bitmap cannot be null!");
			}

			int left = bounds.Left;
			int right = bounds.Right;
			int top = bounds.Top;
			int bottom = bounds.Bottom;
			int transparent = transparencyColor.ToArgb();

			GraphicsPath path = new GraphicsPath();
			// Each row is scanned for horizontal runs of opaque pixels, and each run becomes a
			// one-pixel-high rectangle. For example, opaque pixels at x=3..5 on row 2 give the
			// rectangle (3-left, 2-top, 3, 1).
			for (int y = top; y < bottom; y++)
			{
				for (int x = left; x < right; x++)
				{
					if (bitmap.GetPixel(x, y).ToArgb() != transparent)
					{
						int start = x;
						// The inner scan moves the outer loop variable forward. After a run ends,
						// x is on a transparent pixel (or at right), and the outer x++ skips that
						// pixel, which is known to be transparent.
						while (x < right && bitmap.GetPixel(x, y).ToArgb() != transparent)
						{
							x++;
						}
						// Rectangles are offset by the bounds origin, so the region is relative to
						// bounds and not to the whole bitmap.
						path.AddRectangle(new Rectangle(start - left, y - top, x - start, 1));
					}
				}
			}

			// The Region takes its own copy of the path data, so the path can be disposed
			// immediately.
			Region region = new Region(path);
			path.Dispose();
			return region;
		}
	}
}
