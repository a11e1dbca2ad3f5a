/*
 * Draws a horizontal progress bar from three-part bitmaps: fixed left and right caps with a tiled
 * middle, for a background track and a progress fill. Setting Minimum, Maximum or Value recomputes
 * a whole-number percentage and repaints only when that percentage changes and is a multiple of
 * Resolution. Skins exist for heights 16 and 30, and a size change to either height loads that
 * skin. OnPaint draws the track across the full width and the fill up to the percentage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Britetec.VidosLite.ConfigManager.VdnAppearance;
using Appearance = Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance;

namespace Britetec.Forms
{
	public class Progressbar : System.Windows.Forms.UserControl
	{
		private int				max;
		private int				min;
		private int				val;
		/// <summary>
		/// Whole-number percentage from 0 to 100, derived in calcProgress and read by OnPaint.
		/// </summary>
		private int				progress;
		/// <summary>
		/// Percentage step between repaints; the constructor sets it to 1, so every change
		/// repaints.
		/// </summary>
		private int             resolution;
        /// <summary>
        /// Last percentage that triggered Invalidate, which stops repeated repaints for the same
        /// value.
        /// </summary>
        private int             lastPaintedValue;
		private Bitmaps			front;
		private Bitmaps			back;

		private System.ComponentModel.Container components = null;

		public Progressbar()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();

			SizeChanged += new System.EventHandler(Progressbar_SizeChanged);

			front.left   = new Bitmap(Appearance.GetImage("pb_16_progress_left.png"));
			front.middle = new Bitmap(Appearance.GetImage("pb_16_progress_stretch.png"));
			front.right  = new Bitmap(Appearance.GetImage("pb_16_progress_right.png"));

			back.left   = new Bitmap(Appearance.GetImage("pb_16_background_left.png"));
			back.middle = new Bitmap(Appearance.GetImage("pb_16_background_stretch.png"));
			back.right  = new Bitmap(Appearance.GetImage("pb_16_background_right.png"));

			resolution = 1;
		}

        private void Progressbar_SizeChanged(object sender, System.EventArgs e)
        {
            // Only heights 16 and 30 have matching images; at any other height the previously
            // loaded skin is kept.
            if (this.Height == 16)
            {
                front.left = new Bitmap(Appearance.GetImage("pb_16_progress_left.png"));
                front.middle = new Bitmap(Appearance.GetImage("pb_16_progress_stretch.png"));
                front.right = new Bitmap(Appearance.GetImage("pb_16_progress_right.png"));
                back.left = new Bitmap(Appearance.GetImage("pb_16_background_left.png"));
                back.middle = new Bitmap(Appearance.GetImage("pb_16_background_stretch.png"));
                back.right = new Bitmap(Appearance.GetImage("pb_16_background_right.png"));
            }
            else if (this.Height == 30)
            {
                front.left = new Bitmap(Appearance.GetImage("pb_30_progress_left.png"));
                front.middle = new Bitmap(Appearance.GetImage("pb_30_progress_stretch.png"));
                front.right = new Bitmap(Appearance.GetImage("pb_30_progress_right.png"));
                back.left = new Bitmap(Appearance.GetImage("pb_30_background_left.png"));
                back.middle = new Bitmap(Appearance.GetImage("pb_30_background_stretch.png"));
                back.right = new Bitmap(Appearance.GetImage("pb_30_background_right.png"));
            }
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();

        }
		#endregion

		// Properties

		public int Resolution
		{
			set { resolution = value;	}
		}

		public int Minimum
		{
			get { return min;	}
			set	
			{ 
				min = value; 
				calcProgress();
			}
		}

		public int Maximum
		{
			get { return max;	}
			set	
			{ 
				max = value; 
				calcProgress();
			}
		}

		public int Value
		{
			get { return val;	}
			set	
			{ 
				val = value; 
				calcProgress();
			}
		}

		private void calcProgress()
		{
			// An empty or inverted range gives 0 so that the division never sees a zero or
			// negative divisor.
			if ((max-min) > 0)
			{
				if (val == min)
                {
                    progress = 0;
                }                    
                else
                {
                    // Integer percentage, truncated: min 0, max 200, val 50 gives 25; val 51 also
                    // gives 25.
                    progress = (val - min) * 100 / (max - min);
                }
            }
			else           
				{ progress = 0; }

            // With Resolution 5, 25 repaints but 27 does not; that skipped value does not update
            // lastPaintedValue.
            if ((progress % resolution == 0) && (lastPaintedValue != progress))   // Neuzeichnen erst bei der gewünschstenn Auflösung.
            {
                lastPaintedValue = progress;
                Invalidate();
            }
			
		}

		// Zeichnen
		protected override void OnPaint(PaintEventArgs e)
		{
			//
			// Achtung: Wir gehen nicht davon aus, dass die einzelnen Styles mit den einheitlichen Höhen beginnen oder enden,
			//			da die Breiten variieren können.
			//
			e.Graphics.DrawImageUnscaled(back.left, 0, 0);

			ImageAttributes imageAtt = new ImageAttributes();
			// Tile mode repeats the middle slice across the rectangle rather than stretching it.
			imageAtt.SetWrapMode(System.Drawing.Drawing2D.WrapMode.Tile);

			// The middle spans the gap between the two caps, using the left cap's height.
			Rectangle r = new Rectangle(back.left.Width, 0, Width-back.left.Width-back.right.Width,back.left.Height);
			e.Graphics.DrawImage(back.middle, r, 0, 0, back.middle.Width, back.middle.Height, GraphicsUnit.Pixel, imageAtt);
			e.Graphics.DrawImageUnscaled(back.right, Width-back.right.Width, 0);

			// ggf. spezielle Segmente zeichnen
			if (progress > 0)
			{
				// Fill end in pixels: width 200 at 25% gives p=50. The fill is inset one pixel
				// from each end, and two pixels from the top at height 16 or one pixel at height
				// 30; at other heights no fill is drawn.
				int p=Width*progress/100;
				if (Height == 16)
				{
					e.Graphics.DrawImageUnscaled(front.left,1,2);
					r = new Rectangle(front.left.Width+1, 2, p-front.left.Width-1-front.right.Width-1, front.left.Height);
					e.Graphics.DrawImage(front.middle, r, 0, 0, front.middle.Width, front.middle.Height, GraphicsUnit.Pixel, imageAtt);
					e.Graphics.DrawImageUnscaled(front.right, p-front.right.Width-1, 2);
				}
				else if (Height == 30)
				{
					e.Graphics.DrawImageUnscaled(front.left,1,1);
					r = new Rectangle(front.left.Width+1, 1, p-front.left.Width-1-front.right.Width-1, front.left.Height);
					e.Graphics.DrawImage(front.middle, r, 0, 0, front.middle.Width, front.middle.Height, GraphicsUnit.Pixel, imageAtt);
					e.Graphics.DrawImageUnscaled(front.right, p-front.right.Width-1, 1);
				}
			}

			base.OnPaint(e);
		}


		// Datenstruktur für einzelne Bilder

		private struct Bitmaps
		{
			/// <summary>
			/// Left cap, tiled middle and right cap of one skin layer.
			/// </summary>
			public Bitmap left;
			public Bitmap middle;
			public Bitmap right;
		}
	}
}
