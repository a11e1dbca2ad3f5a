/*
 * Draws a 24-hour time ruler across the control. It places 96 quarter-hour ticks and adds longer
 * ticks on unlabelled hours, plus an hour label every PrintTimeSpanHours hours. Every position
 * comes from mapping a unit index onto PaintWidth. HeadAppearance moves the labels and hour ticks
 * through Offset. The setters do not redraw, so their changes show on the next paint.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class DayTimeHead : System.Windows.Forms.UserControl
	{
		public enum HeadAppearanceEnum
		{
			Small,
			Big
		}

		public System.Windows.Forms.CheckBox EnableCheckBox;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Big draws labels at the top edge, while Small moves them 10 pixels down (see Offset).
		/// </summary>
		private HeadAppearanceEnum m_headAppearance = HeadAppearanceEnum.Big;
		public HeadAppearanceEnum HeadAppearance
		{
			get
			{
				return m_headAppearance;
			}
			set
			{
				m_headAppearance = value;
			}
		}

		// every hour a marker
		int m_marker = 4;
		// time sections: 15 minutes --> 96 sections per 24h day
		int m_units = 96;

		/// <summary>
		/// Sets the label spacing in hours; with 2, labels read 2:00, 4:00 up to 22:00.
		/// </summary>
		private int m_printTimeSpanHours = 2;
		public int PrintTimeSpanHours
		{
			get
			{
				return m_printTimeSpanHours;
			}
			set
			{
				m_printTimeSpanHours = value;
			}
		}

		public DayTimeHead(int height)
		{
			InitializeComponent();

			this.Height = height;

			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			this.Font = new System.Drawing.Font("Arial", 12.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));

			// Captured once, after InitializeComponent sets the 577-pixel default width; resizing
			// does not change it, so callers set PaintWidth.
			m_paintWidth = this.Width;

			this.MouseDown += new MouseEventHandler(OnMouseDown);
			this.MouseUp += new MouseEventHandler(OnMouseUp);
		}

		/// <summary>
		/// Only records the pressed state read through MousePressed.
		/// </summary>
		internal void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_mousePressed = true;
		}

		internal void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!m_mousePressed)
				return;

			m_mousePressed = false;
		}

		/// <summary>
		/// Big gives 0 and Small gives 10, so labels start 10 pixels lower and unlabelled hour
		/// ticks shrink from 20 to 10 pixels.
		/// </summary>
		internal int Offset
		{
			get
			{
				if (m_headAppearance == HeadAppearanceEnum.Big)
					return 0;
				else
					return 10;
			}
		}

		internal int HeaderFontHeight
		{
			get
			{
				return TextRenderer.MeasureText("X", this.Font).Height;
			}
		}

		int m_paintWidth;

		public int PaintWidth
		{
			get
			{
				return m_paintWidth;
			}
			set
			{
				m_paintWidth = value;
			}
		}

		bool m_mousePressed = false;

		public bool MousePressed
		{
			get
			{
				return m_mousePressed;
			}
		}

		/// <summary>
		/// Maps a quarter-hour index to an x pixel by integer division. With PaintWidth 577, unit 0
		/// gives 0, 48 gives 27695/96 = 288, and 96 gives 576, the rightmost pixel.
		/// </summary>
		private int unitPoint(int unit)
		{
			return (unit * m_paintWidth -1) / m_units;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			using (System.Drawing.Pen pen = new System.Drawing.Pen(Color.Black, 1.0F))
			{
				int numberedSectionCnt = 0;
				int numberedSection = 0;

				// Runs for 0 through 96 inclusive, so both ends of the day get a position.
				for (int i = 0; i <= m_units; i++)
				{
					if ((i % m_marker) == 0)
					{
						// print marker and number every m_printTimeSpanHours hours

						if (i > 0)
						{
							// Not at the beginning - do not to print number "00" at the beginning

							numberedSectionCnt++;
						}

						// Trace with a span of 2: i=4 leaves the count at 1 and draws a long tick,
						// and i=8 reaches 2, resets the count and labels 2:00. At i=96 the total
						// becomes 24, so neither a label nor a tick is drawn there.
						if (numberedSectionCnt == m_printTimeSpanHours)
						{
							numberedSectionCnt = 0;
							numberedSection += m_printTimeSpanHours;
							if (numberedSection <= 22)
							// 24 is not printed
							{
								#region Print the time
									// print the hour every m_printTimeSpanHours
									using (System.Drawing.SolidBrush brushHour = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
									{
										System.Drawing.StringFormat stringHourFormat = new System.Drawing.StringFormat();

										// horizontal text position
										System.Drawing.SizeF hourStringSize = g.MeasureString(numberedSection.ToString() + ":00", this.Font);
										// Centres the label on the tick by subtracting half its
										// measured width.
										int hourHorzPos = unitPoint(i) - (int)(hourStringSize.Width / 2);
										g.DrawString(numberedSection.ToString() + ":00", this.Font, brushHour, hourHorzPos, this.Offset, stringHourFormat);
									}
								#endregion

								// Labelled hours get the same 5-pixel tick as quarter hours.
								g.DrawLine(pen, unitPoint(i), this.Height, unitPoint(i), this.Height - 5);
							}
						}
						else
						{
							g.DrawLine(pen, unitPoint(i), this.Height, unitPoint(i), this.Height - 20 + Offset);
						}
					}
					else
					{
						g.DrawLine(pen, unitPoint(i), this.Height, unitPoint(i), this.Height - 5);
					}
				}
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);

			// Removing with new delegate instances still works, because delegates to the same
			// method on the same target compare equal.
			this.MouseDown -= new MouseEventHandler(OnMouseDown);
			this.MouseUp -= new MouseEventHandler(OnMouseUp);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "DayTimeHead";
			this.Size = new System.Drawing.Size(577, 35);
		}
		#endregion
	}
}
