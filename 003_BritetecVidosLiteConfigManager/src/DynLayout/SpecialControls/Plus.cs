using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// A clickable plus glyph: two bars of the given thickness crossing in the middle of the control,
	/// inside the given padding.
	/// </summary>
	public class Plus : Control
	{
		private readonly int m_thickness;

		public Plus(int thickness, int width, int height, Padding padding)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			m_thickness = thickness;
			Size = new Size(width, height);
			Padding = padding;
			Cursor = Cursors.Hand;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle r = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
			using (Brush b = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
			{
				e.Graphics.FillRectangle(b, r.Left, r.Top + (r.Height - m_thickness) / 2, r.Width, m_thickness);
				e.Graphics.FillRectangle(b, r.Left + (r.Width - m_thickness) / 2, r.Top, m_thickness, r.Height);
			}
		}
	}
}
