/*
 * A double-buffered chart control for 14 bands that draws a Y axis, one level line per band from
 * Items and a horizontal line for Average, and lets the mouse change those levels. A 50 ms timer
 * invalidates the control so OnPaint keeps redrawing. Mouse moves turn the pointer into a band
 * index (-1 for the strip between YAxisLeft and StartX, 255 for none) and a level; while a button
 * is held, and on release, ValuedChanged sets one band or shifts all of them, recalculates Average
 * and raises OnValueChanged. Derived classes add drawing through PaintCustom and pick which bands
 * show a level through DrawBandValue.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class EqualizerBase : UserControl
	{
    public delegate void OnValueChangedHandler(int value, int band);
    public event OnValueChangedHandler OnValueChanged;

		protected byte m_average = 0;
		/// <summary>
		/// Bit mask written through Flags and read by derived painting; volatile so each read sees
		/// the latest write.
		/// </summary>
		protected volatile int m_flags;

		/// <summary>
		/// Pixels per level unit; zero until the first OnPaint computes it, and it is not
		/// recomputed after that.
		/// </summary>
		protected float YScale;

		protected Brush m_font;
		protected Pen m_outlinePen;
		protected Pen m_alarmSignalPen;

		protected Pen m_mouseTriggerLevelPen;
		protected Brush m_brushSelectedBand;

		protected Pen m_peakPen;

		/// <summary>
		/// Always 14 items, while BandsCount can be changed by a derived class, so loops over Items
		/// and over BandsCount may differ in length.
		/// </summary>
		private EqualizerItem[] m_items { get; } = new EqualizerItem[14];
    public EqualizerItem[] Items => m_items;

		protected Brush m_fill;
		protected Brush m_fillAlarm;

		protected StringFormat m_textLayout;

		/// <summary>
		/// 255 means no band is under the pointer, -1 means the axis strip that moves all bands
		/// together.
		/// </summary>
		protected int m_mouseBand = 255;
		protected int m_mouseThreshold;
		protected bool m_mouseDown;
		protected bool m_enableEvents = true;

    public int YAxisScaleMin { get; set; }
    public int YAxisScaleMax { get; set; } = 0xff;
    protected int YAxisScaleStep { get; set; } = 20;
    protected int BandsCount = 14;

    protected float DefaultW { get; set; } = 570;
    protected float DefaultH { get; set; } = 305;

		/// <summary>
		/// Y position of level zero, 30 scaled pixels above the bottom edge.
		/// </summary>
		protected virtual int BaseLine { get { return Height - (int)(30 * Design.IxdalinStyle2018.Scale.WinScale); } }
    protected virtual int TopLine { get { return (int) (15 * Design.IxdalinStyle2018.Scale.WinScale); } }

		/// <summary>
		/// Example at WinScale 1: 55 - 25 - 12 - 13 gives x = 5, the left end of the axis strip.
		/// </summary>
		public int YAxisLeft { get { return (int) (StartX - BarWidth - BarSep - 13*Design.IxdalinStyle2018.Scale.WinScale); } }
		protected int BarWidth { get { return (int) (25*Design.IxdalinStyle2018.Scale.WinScale); } }
		protected int BarSep { get { return (int) (12*Design.IxdalinStyle2018.Scale.WinScale); } }
    protected int StartX { get { return (int) (55*Design.IxdalinStyle2018.Scale.WinScale); } }

    public int Flags { set { m_flags = value; } }

    private Timer m_update;

    public byte Average
    {
      get { return m_average; }
      set { m_average = value; }
    }

    public bool DrawXAxis { get; set; }

    protected EqualizerBase() : base()
		{
			// User painting with double buffering lets the 50 ms redraws run without flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			m_font = new SolidBrush(Color.DarkGray);
			m_outlinePen = new Pen(new SolidBrush(Color.DarkGray));

      m_fill = new SolidBrush(IxdalinColors2.IxdalinLightGray);
      m_fillAlarm = new SolidBrush(Color.DarkRed);

			m_peakPen = new Pen(new SolidBrush(IxdalinColors2.IxdalinLightGray));
			m_mouseTriggerLevelPen = new Pen(new SolidBrush(IxdalinColors2.IxdalinLightGray));

			m_brushSelectedBand = new SolidBrush(Color.FromArgb(50, 191, 192, 194));

			m_alarmSignalPen = new Pen(new SolidBrush(Color.DarkRed));

			m_textLayout = new StringFormat(StringFormat.GenericDefault);
			m_textLayout.Alignment = StringAlignment.Far;
			// Vertical right-to-left text, used for the band labels and the "Multiple" text drawn
			// inside a bar.
			m_textLayout.FormatFlags |= StringFormatFlags.DirectionRightToLeft | StringFormatFlags.DirectionVertical;

			for (int i = 0; i < m_items.Length; i++)
			{
				m_items[i] = new EqualizerItem();
			}

      m_update = new Timer();
      m_update.Interval = 50;
      m_update.Tick += OnUpdate;
      m_update.Start();
    }

    /// <summary>
    /// Returns the left x at which text ends at x2, which right-aligns the axis labels.
    /// </summary>
    protected int CalcStringXPos(string text, int x2)
    {
      return x2 - TextRenderer.MeasureText(text, Control.DefaultFont).Width;
    }

    protected virtual bool DrawBandValue(int band)
    {
      return true;
    }

		static public string tr(string text) { return Translator.Translate("AudioAlarm", text); }

		/// <summary>
		/// Shifts every item by the distance between the new level and the old average and clamps
		/// to the axis range. Example: average 40, new level 60 moves each item up by 20, and an
		/// item at 240 stops at 255 with the default maximum. It also clears Multiple on every
		/// item.
		/// </summary>
		private void AdjustTriggerLevels(int thresholdNew, byte thresholdOld)
		{
			int diff = thresholdNew - thresholdOld;

			for (int i = 0; i < Items.Length; i++)
			{
				int value = Items[i].Value + diff;
        if (value > YAxisScaleMax)
					value = YAxisScaleMax;

				if (value < YAxisScaleMin)
					value = YAxisScaleMin;

				Items[i].Value = (byte) value;
				Items[i].Multiple = false;
      }
		}

    /// <summary>
    /// Averages only items above zero that are not Multiple, so unset bands don't pull the line
    /// down; with none it is 0. Example: values 10 and 15 give 12.5, which Math.Round on decimal
    /// rounds to even, so 12.
    /// </summary>
    public void CalcAverageTriggerLevel()
		{
			int sum = 0;
			int cnt = 0;
			for (int i = 0; i < Items.Length; i++)
			{
        if (Items[i].Value > 0 && !Items[i].Multiple)
				{
					sum += Items[i].Value;
					cnt++;
				}
			}

			m_average = (byte) (255 & (cnt > 0 ? (int) Math.Round((decimal) sum / cnt) : 0));
		}

    /// <summary>
    /// The exact runtime type picks the target array; any other type, including a class derived
    /// from these two, writes nothing. Multiple items keep their configured values.
    /// </summary>
    public void UpdateConfig(ConfAuprocConfig config)
    {
      for (int i = 0; i < Items.Length; i++)
      {
        if (!Items[i].Multiple)
        {
          if (this.GetType() == typeof(EqualizerTrigger))
          {
            config.TriggerLevels[i] = Items[i].Value;
          }
          else if (this.GetType() == typeof(EqualizerSensitivity))
          {
            config.Sensitivities[i] = Items[i].Value;
          }
        }
      }
    }

    public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < Items.Length; i++)
			{
        if (i != 0)
          sb.Append(", ");

				sb.AppendFormat(tr("Item {0}: {1}"), i + 1, Items[i].Value);
			}

			return sb.ToString();
		}

		public void SetTriggerLevel(byte level, int band)
		{
			// -1 and 100 are ignored, as is any band at or past the item count, such as the 255
			// that means no band.
			if (band == -1 || band == 100)
				return;

			if (band + 1 > Items.Length)
				return;

      Items[band].Value = level;
			Items[band].Multiple = false;
    }

    private void OnUpdate(object sender, EventArgs e)
    {
      this.Invalidate();
    }

		protected override void OnMouseMove(MouseEventArgs e)
		{
      base.OnMouseMove(e);

			m_mouseBand = 255;

      if (e.Location.X > StartX)
      {
				// The integer division happens before the decimal cast, so this is plain floor
				// division. Example at WinScale 1: X = 130 gives 75 / 37 = band 2.
				m_mouseBand = (int) Math.Truncate((decimal) ((e.Location.X - StartX) / (BarWidth + BarSep)));
				if (m_mouseBand >= BandsCount)
					m_mouseBand = 255;
			}
      else if (e.Location.X > YAxisLeft)
        m_mouseBand = -1;

			// Level is the pixel distance from BaseLine divided by YScale, made negative below the
			// base line. Example: BaseLine 275, Y 175 and YScale 1 give 100.
			m_mouseThreshold = (int) Math.Abs((e.Location.Y - BaseLine) / YScale);

			if (e.Location.Y > BaseLine)
				m_mouseThreshold *= -1;

      // While a button is held each move applies the level at once.
      if (m_mouseDown)
        ValuedChanged(m_mouseThreshold, m_mouseBand);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			m_mouseDown = true;
    }

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			m_mouseDown = false;
      // Release applies the position last recorded by OnMouseMove.
      ValuedChanged(m_mouseThreshold, m_mouseBand);
		}

    private void ValuedChanged(int value, int band)
    {
      // The cast is kept only when value is in range; otherwise the matching bound replaces it, so
      // a negative value never wraps.
      byte thresholdNew = (byte) value;

      if (value > YAxisScaleMax)
        thresholdNew = (byte)YAxisScaleMax;
      else if (value < YAxisScaleMin)
        thresholdNew = (byte)YAxisScaleMin;

      // Any band at 0 or above goes to SetTriggerLevel, which ignores 255; -1 shifts all bands
      // using the unclamped value against the current Average.
      if (band >= 0)
        SetTriggerLevel(thresholdNew, band);
      else
        AdjustTriggerLevels(value, this.Average);

      CalcAverageTriggerLevel();
      // The event carries the raw pointer level and band, not the clamped level that was stored.
      OnValueChanged?.Invoke(m_mouseThreshold, m_mouseBand);
    }

    protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;

			int threshY = 0;
			int x = StartX;
			int counter = 0;
			int alpha = 0;

			// Example at WinScale 1 with height 305: (275 - 15) / 255 ≈ 1.02 pixels per unit.
			if (YScale == 0)
				YScale = ((float) BaseLine - TopLine) / (YAxisScaleMax - YAxisScaleMin);

			int y;

			// Example: range 255 in steps of 20 rounds 12.75 to 13 ticks; the last tick is forced
			// to TopLine and labeled with the maximum. Labels count up from 0 whatever
			// YAxisScaleMin is.
			int scaleCount = (int) Math.Round((double) (YAxisScaleMax - YAxisScaleMin) / YAxisScaleStep, MidpointRounding.AwayFromZero);
			float yAxisPound = (BaseLine - TopLine) / ((float) (YAxisScaleMax - YAxisScaleMin) / YAxisScaleStep);

			// Y-Achse Rahmen zeichnen.
			graphics.DrawLine(Pens.Black, x, BaseLine, x, TopLine);

			// Y-Achse Raster und Beschriftung
			int labelValue = 0;
			int xx = x - 10;
			for (int i = 0; i <= scaleCount; i++)
			{
				int yy = i < scaleCount ? (int) Math.Round(i * yAxisPound) : (BaseLine - TopLine);

				graphics.DrawLine(Pens.Black, xx, BaseLine - yy, x, BaseLine - yy);

				string text = i < scaleCount ? labelValue.ToString() : YAxisScaleMax.ToString();
				graphics.DrawString(text, Control.DefaultFont, m_font, CalcStringXPos(text, xx), BaseLine - yy - Control.DefaultFont.Height / 2);
				labelValue += YAxisScaleStep;
			}

			int barMiddle = BarWidth / 2;

			if (DrawXAxis)
			{
				// X-Achse
				graphics.DrawLine(Pens.Black, x, BaseLine, x + (BarWidth * BandsCount) + (BarSep * BandsCount), BaseLine);

				// X-Achse Raster
				for (int i = 0; i < BandsCount; i++)
				{
					xx = x + ((BarWidth + BarSep) * i) + barMiddle;
					graphics.DrawLine(Pens.Black, xx, BaseLine, xx, BaseLine + 10);
				}
			}

			// -1 marks that no hover line is drawn; the band and average lines below test it.
			int mouseThreshold = -1;

			// Maus-Position
			if (m_mouseBand != 255)
			{
				int thresh = m_mouseThreshold;

				if (thresh > YAxisScaleMax)
					thresh = YAxisScaleMax;
				else if (thresh < YAxisScaleMin)
					thresh = YAxisScaleMin;

				// The hover line spans 14 bars and 13 gaps whatever BandsCount is, and the
				// highlight covers the band from BaseLine up to the maximum.
				mouseThreshold = BaseLine - (int) (thresh * YScale);
				graphics.DrawLine(m_mouseTriggerLevelPen, YAxisLeft, mouseThreshold, StartX + (BarWidth * 14 + BarSep * 13), mouseThreshold);
				graphics.FillRectangle(m_brushSelectedBand,
						                   StartX + (m_mouseBand * BarWidth) + (m_mouseBand * BarSep), BaseLine - (YAxisScaleMax * YScale), BarWidth, YAxisScaleMax * YScale);
			}

      Rectangle bar = new Rectangle();
      bar.Width = BarWidth;

      for (int i = 0; i < BandsCount; i++)
      {
        // Zusatzdarstellungen in einer abgeleiteten Klasse
        this.PaintCustom(graphics, i, ref bar, x, ref alpha, ref counter, ref threshY);

        /* Trigger-Level Rechtecke
         * */
        if (DrawBandValue(i))
        {
				if ((Items[i]).Multiple)
				{
					graphics.DrawString(Translations.Multiple,
															Control.DefaultFont, m_font,
															x + bar.Width - 7, BaseLine - (int) ((YAxisScaleMax / 2) * YScale), m_textLayout);
				}
				else
				{
					// While dragging over this band the line follows the pointer instead of the
					// stored value.
					if (m_mouseDown && m_mouseBand == i && mouseThreshold >= 0)
					{
						y = mouseThreshold;
					}
					else
					{
            y = BaseLine - (int) ((Items[i]).Value * YScale);
          }
					graphics.DrawLine(m_alarmSignalPen,x, y, x + BarWidth, y);
				}
        }

        x += BarSep + bar.Width;
      }

			// Zeichne Threshold der Audio-Alarmierung (Im Graph: rote waagrechte Linie)

			if (m_mouseDown && m_mouseBand == -1 && mouseThreshold >= YAxisScaleMin)
			{
				alpha = mouseThreshold;
			}
			else
			{
				alpha = BaseLine - (int) (m_average * YScale);
			}

			graphics.DrawLine(m_alarmSignalPen, YAxisLeft, alpha, StartX - 31 * Design.IxdalinStyle2018.Scale.WinScale, alpha);
		}

    /// <summary>
    /// Called once per band in order from 0; the ref arguments let a derived class carry values
    /// from one band's call to the next.
    /// </summary>
    protected virtual void PaintCustom(Graphics g, int band, ref Rectangle bar, int x, ref int y, ref int j, ref int threshY)
    {
    }
	}
}
