/*
 * Draws a panel with a bevelled border and a drop shadow on its right and bottom edges, built from
 * five embedded bitmap pieces. The constructor loads the pieces once. OnPaint draws the border
 * around DisplayRectangle, then tiles the shadow strips and stamps the corner pieces.
 * DisplayRectangle is shrunk by the border, TopExtraBorder and the shadow size, so child controls
 * stay inside the frame.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;

namespace Britetec.Forms {
	public class ShadowPanel : ContainerControl {
		/// <summary>
		/// Indexed clockwise from the top-right corner: 0 top-right, 1 right strip, 2 bottom-right,
		/// 3 bottom strip, 4 bottom-left. OnPaint relies on this order.
		/// </summary>
		Image[] shadow;
		int shadowWidth = 6;
		int shadowHeight = 8;
		int border = 1;
		int topExtraBorder;
		Color lightColor = Color.FromArgb(145, 145, 145);
		Color darkColor = Color.Black;

		public ShadowPanel() {
			InitializeComponent();

			// The shadow positions depend on the client size, so the whole panel must repaint on
			// every resize.
			SetStyle(ControlStyles.ResizeRedraw, true);

			shadow = new Image[5];
			shadow[0] = LoadImage("shadow_top_right.png");
			shadow[1] = LoadImage("shadow_right.png");
			shadow[2] = LoadImage("shadow_bottom_right.png");
			shadow[3] = LoadImage("shadow_bottom.png");
			shadow[4] = LoadImage("shadow_bottom_left.png");
		}
		/// <summary>
		/// Reads a bitmap from the manifest resources of the assembly holding Appearance, under the
		/// Britetec.VidosLite.Bitmaps prefix, and returns null if no such resource exists.
		/// </summary>
		Image LoadImage(string name) {
			Assembly callingAssembly = typeof(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance).Assembly;
			Stream stream = callingAssembly.GetManifestResourceStream("Britetec.VidosLite.Bitmaps." + name);
			if(stream == null) return null;

			return Image.FromStream(stream);
		}
		public override Rectangle DisplayRectangle {
			get {
				Rectangle rect = base.DisplayRectangle;
				rect.X    += border;
				rect.Y    += border + topExtraBorder;
				// Example: a 100x80 base rectangle with border 1 and no extra top gives X=1, Y=1,
				// Width 100-(2+6)=92 and Height 80-(2+8)=70.
				rect.Width  -= 2 * border + shadowWidth;
				rect.Height -= 2 * border + topExtraBorder + shadowHeight;

				return rect;
			}
		}
		public int Border {
			get { return border; }
			set { border = value; Invalidate(); }
		}
		public int TopExtraBorder {
			get { return topExtraBorder; }
			set { topExtraBorder = value; Invalidate(); }
		}
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Graphics g = e.Graphics;

			if(border > 0) {
				Rectangle r = DisplayRectangle;
				Rectangle r2 = r;
				// r2 lies one pixel outside the content area and is drawn with swapped colours,
				// giving a two-step bevel inside the outer frame.
				r2.Offset(-1, -1);
				r2.Width++;
				r2.Height++;

				r.Inflate(border, border);
				r.Y -= topExtraBorder;
				r.Height += topExtraBorder;
				// Lines drawn at Right and Bottom would fall one pixel past the rectangle, so the
				// size is cut by one to keep the far edges inside.
				r.Width--;
				r.Height--;

				DrawBorder(g, r, lightColor, darkColor);
				DrawBorder(g, r2, darkColor, lightColor);
			}
			else if(border == 0) {
				Rectangle r = DisplayRectangle;
				r.Width--;
				r.Height--;

				DrawBorder(g, r, lightColor, darkColor);
			}

			int right  = ClientRectangle.Right - shadowWidth;
			int bottom = ClientRectangle.Bottom - shadowHeight;

			// The strips are tiled first and the corners drawn afterwards, so the corner pieces
			// cover the ends of the strips.
			StrechImageVertically(g, shadow[1], right, 0, ClientRectangle.Height);
			StrechImageHorizontally(g, shadow[3], 0, bottom, ClientRectangle.Width);

			DrawImage(g, shadow[0], right, 0);
			DrawImage(g, shadow[2], right, bottom);
			DrawImage(g, shadow[4], 0, bottom);
		}
		void DrawBorder(Graphics g, Rectangle r, Color topLeft, Color bottomRight) {
			using(Pen topLeftPen = new Pen(topLeft))
			using(Pen bottomRightPen = new Pen(bottomRight)) {
				g.DrawLine(topLeftPen, r.Left, r.Bottom, r.Left, r.Top);
				g.DrawLine(topLeftPen, r.Left, r.Top, r.Right, r.Top);

				g.DrawLine(bottomRightPen, r.Left, r.Bottom, r.Right, r.Bottom);
				g.DrawLine(bottomRightPen, r.Right, r.Bottom, r.Right, r.Top);
			}
		}
		void StrechImageHorizontally(Graphics g, Image i, int x, int y, int width) {
			ImageAttributes a = new ImageAttributes();
			a.SetWrapMode(WrapMode.Tile);
			g.DrawImage(
				i, 
				new Rectangle(x, y, width, i.Height),
				0, 0, i.Width, i.Height,
				GraphicsUnit.Pixel,
				a
				);
			a.Dispose();
		}
		void StrechImageVertically(Graphics g, Image i, int x, int y, int height) {
			ImageAttributes a = new ImageAttributes();
			a.SetWrapMode(WrapMode.Tile);
			g.DrawImage(
				i, 
				new Rectangle(x, y, i.Width, height),
				0, 0, i.Width, i.Height,
				GraphicsUnit.Pixel,
				a
				);
			a.Dispose();
		}
		void DrawImage(Graphics g, Image i, int x, int y) {
			g.DrawImage(
				i,
				x, y, i.Width, i.Height
				);
		}
		#region Auto Generated code
		void InitializeComponent() {
		}
		#endregion
	}
}
