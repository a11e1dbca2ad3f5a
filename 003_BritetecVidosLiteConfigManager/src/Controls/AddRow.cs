/*
 * A fixed-size, self-painted panel with a Plus control at its right edge. Clicking the plus raises
 * addClicked only while AddPossible is true. If the handler returns false, AddPossible is set to
 * false, and later clicks do nothing until a caller sets it back to true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class AddRow : Panel
	{

		/// <summary>
		/// Returning false from the handler blocks further adds. With several handlers attached,
		/// only the last handler's return value is used.
		/// </summary>
		public event Func<bool> addClicked;

		private Rectangle m_rect = Rectangle.Empty;

		public bool AddPossible = true;

		private Plus m_plus;

		public AddRow(int w, int h)
		{
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			Size = new Size(w, h);
			m_plus = new Plus(h / 6, h, h, new Padding(0));
			// At this point Left is still 0, so Right equals w and the plus sits as an h by h
			// square flush with the right edge. For example, w = 300 and h = 30 puts it at x =
			// 270.
			m_plus.Location = new Point(Right - h, 0);
			Controls.Add(m_plus);

			m_plus.Click += AddRow_Click;

		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			m_plus.Dispose();
			m_plus.Click -= AddRow_Click;
		}


		private void AddRow_Click(object sender, EventArgs e)
		{
			if (AddPossible)
			{
				if (addClicked != null)
				{
					if (!addClicked())
					{
						AddPossible = false;
					}
				}
			}
		}


	}
}
