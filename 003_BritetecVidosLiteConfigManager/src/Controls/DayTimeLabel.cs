using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class DayTimeLabel : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		public DayTimeLabel(int width, float fontSize = 10.0f)
		{
			InitializeComponent();

			this.Width = width;

			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);

			this.Font = new Font("Arial", fontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "DayTimeLabel";
			this.Size = new System.Drawing.Size(104, 25);
		}
		#endregion

		private bool m_border = false;

		public bool Border
		{
			set
			{
				m_border = value;
			}
		}

		private Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValueContainer m_svcText =
			new Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValueContainer();

		public Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValueContainer SvcText
		{
			get
			{
				return m_svcText;
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			SolidBrush brush = new SolidBrush(System.Drawing.Color.Black);
			System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
			SizeF stringSize = g.MeasureString(this.Text, this.Font, this.ClientRectangle.Width, stringFormat);

			// Right-aligns the text inside the client rectangle with a quarter-rem gap and centres
			// it vertically, so a partial repaint places it relative to the control.
			g.DrawString(Text, this.Font, brush, new PointF(this.ClientRectangle.X + (this.ClientRectangle.Width - stringSize.Width)
                - Design.IxdalinStyle2018.WinUtil.REM_0_25, /* horizontal position*/
				this.ClientRectangle.Y
				+ (this.ClientRectangle.Height - stringSize.Height) / 2)        /*vertical position*/
				, stringFormat);

			if (m_border) // Rectangle to show border when used with WinForms Designer
			{
				// Create a local copy of the pen.
				using (Pen pen = new Pen(Color.Gray, 1.0f))
				{
					// Height rather than Height - 1, so the bottom edge falls outside the client
					// area.
					g.DrawRectangle(pen, 0, 0, Width - 1, Height);
				}
			}
		}

		public void Clear()
		{
			// Text and the value container are reset together so neither keeps a stale label.
			this.Text = "";
			this.m_svcText.Reset();
		}
	}
}
