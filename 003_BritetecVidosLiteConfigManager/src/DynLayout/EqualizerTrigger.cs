/*
 * Trigger form of the equalizer with one check box per band under the chart, live level bars with
 * falling peak markers, an orange threshold curve and band labels. Levels supplies bar heights;
 * when it holds twice BandsCount bytes, the second half gives one threshold per band. Ticking a
 * box shows that band's trigger level and sets it to 50, clearing it sets 0, while the CheckState
 * setter changes boxes without this. Bits of Flags switch a band's bar to the alarm fill. Levels,
 * PaintCustom and ToString all lock on m_bands.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public class EqualizerTrigger : EqualizerBase
  {
    #region Variables
		private string[] m_label;
		private CheckBox[] m_box = null;
		/// <summary>
		/// -1 until InitCheckBoxes creates a box; after that BaseLine sits one box height plus
		/// margin above the bottom.
		/// </summary>
		private int m_checkBoxH = -1;

    protected byte[] m_bands = new byte[0];
    /// <summary>
    /// Two entries per band: the peak level and a counter of paints since it was last raised.
    /// </summary>
    private short[] m_peaks = new short[0];
    #endregion

		#region Properties
		protected override int BaseLine { get { return (m_checkBoxH == -1)  ? (Height - (int)(30 * Design.IxdalinStyle2018.Scale.WinScale)) : Height - m_checkBoxH; } }

		public CheckState[] CheckState
		{
			get
      {
	      CheckState[] states = new CheckState[BandsCount];
				for (int i = 0; i < BandsCount; i++)
					states[i] = m_box[i].CheckState;

				return states;
      }
			set
      {
				m_enableEvents = false;

				// Extra states are ignored and a shorter array leaves the remaining boxes
				// unchanged.
				int count = Math.Min(value.Length, BandsCount);
				for (int i = 0; i < count; i++)
          m_box[i].CheckState = value[i];

				m_enableEvents = true;
			}
		}

		public byte[] Levels
		{
			set
      {
				lock (m_bands)
				{
					m_bands = value;

					// A new level above the stored peak raises the peak and restarts its fall.
					// Example: peak 40 and new level 60 give peak 60 with counter 0.
					for (int i = 0, j = 0; i < BandsCount; i++, j += 2)
					{
						if (m_peaks.Length > j + 1 && m_bands.Length > i && m_peaks[j] < m_bands[i])
            {
							m_peaks[j] = m_bands[i];
							m_peaks[j + 1] = 0;
            }
					}
				}
      }
		}
		#endregion
		#region Events and Delegates
		public event EventHandler OnCheckChanged;
		#endregion

		public EqualizerTrigger()
			: base()
		{
			this.BorderStyle = BorderStyle.None;
			// With an empty array the count is 0, so m_box, still null here, is not touched.
			this.CheckState = new System.Windows.Forms.CheckState[0];
			this.Name = "EqualizerTrigger";
			this.Size = new Size((int)(DefaultW * Design.IxdalinStyle2018.Scale.WinScale), (int)(DefaultH * Design.IxdalinStyle2018.Scale.WinScale));

			// Runs after Size is set because the box positions depend on Height through BaseLine.
			InitCheckBoxes(BandsCount);

			// Fourteen labels; bands past them get no label when painted and "Item n" in ToString.
			m_label = new string[] 
			{
				"100 Hz", "200 Hz", "350 Hz", "500 Hz", "680 Hz", "880 Hz",
				tr("Voice"), tr("Milk"), tr("Tissue"), tr("Plastic"), tr("Bottle"), tr("Paper"), tr("X-Ray"),tr("Entire signal")
			};
		}

		public void InitCheckBoxes(int count)
		{
			BandsCount = count;

			this.Controls.Clear();

			m_box = new CheckBox[BandsCount];

			EventHandler eventHandler = new EventHandler(OnChecked);

			int x = StartX + (int) (BarWidth * 0.5f);


			for (int i = 0; i < BandsCount; i++)
			{
				m_box[i] = new CheckBox();
				// Set before the box is placed, so even the first box already uses the check-box
				// BaseLine.
				m_checkBoxH = m_box[i].Height + Design.IxdalinStyle2018.WinUtil.REM_0_5;
				m_box[i].Width = m_box[i].Height;

				this.Controls.Add(m_box[i]);
				m_box[i].CheckedChanged += eventHandler;
				m_box[i].Location = new Point(x - 5, BaseLine + 2);
				x += BarSep + BarWidth;
			}

			// Peaks restart at zero for the new band count.
			m_peaks = new short[2 * count];
		}

    protected override bool DrawBandValue(int band)
    {
      return m_box[band].Checked;
    }

		#region Events and Delegates Handlers
		private void OnChecked(object sender, EventArgs e)
		{
			// OnCheckChanged is raised before the level of the ticked band is changed.
			if (OnCheckChanged != null && m_enableEvents)
				OnCheckChanged(this, e);

			for (int i=0;	i < BandsCount; i++)
			{
				// Only a box the user ticks takes the default level; the CheckState setter (the load) keeps the levels read.
				if(sender == m_box[i] && m_enableEvents)
				{
					SetTriggerLevel(((CheckBox) sender).Checked ? ((byte) 50) : ((byte) 0), i);
          return;
				}
			}
		}
		#endregion

		#region Methods
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			lock (m_bands)
			{
				for (int i = 0; i < BandsCount; i++)
				{
					// Stops at the 14 items even when BandsCount is larger.
					if (Items.Length <= i)
						return sb.ToString();
				 
					if (i != 0)
						sb.Append(", ");

					sb.AppendFormat("{0}={1}", m_label.Length > i ? m_label[i] : string.Format(tr("Item {0}"), i + 1), Items[i].Value);
            }
			}

			return sb.ToString();
		}
		#endregion

    protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
    }

    protected override void PaintCustom(Graphics g, int band, ref Rectangle bar, int x, ref int y, ref int j, ref int threshY)
    {
      lock (m_bands)
      {
        /* Kanal aus Levels Event */
        if (m_bands.Length > band && (m_bands[band] != 0))
        {
          bar.X = x;
          bar.Height = (int) (m_bands[band] * YScale);
          bar.Y = BaseLine - bar.Height;

          // A set bit for this band picks the alarm fill; the fill is drawn only for ticked bands,
          // the outline for every band with a level.
          if ((m_flags & (1 << band)) == 0)
          {
            if (m_box[band].Checked)
              g.FillRectangle(m_fill, bar);

            g.DrawRectangle(m_outlinePen, bar);
          }
          else
          {
            if (m_box[band].Checked)
              g.FillRectangle(m_fillAlarm, bar);

            g.DrawRectangle(m_outlinePen, bar);
          }

          j = band * 2;
          // The peak drops by counter × 0.2, truncated, and the counter rises each paint: the
          // marker holds for five paints, then falls faster until it meets the bar again.
          m_peaks[j] -= (short) (m_peaks[j + 1]++ * 0.2f);
          if (m_peaks[j] < m_bands[band])
          {
            m_peaks[j] = m_bands[band];
            m_peaks[j + 1] = 0;
          }

          y = BaseLine - (int) (m_peaks[j] * YScale);
          g.DrawLine(m_peakPen, x, y, x + bar.Width, y);
        }

        /* Analyzer Threshold Level */
        if (m_bands.Length == (BandsCount * 2))
        {
          if (band == 0)
          {
            threshY = BaseLine - (int) (m_bands[BandsCount] * YScale);
          }

          y = threshY;
          g.DrawLine(Pens.Orange, x, threshY, x + BarWidth, threshY);

          if (band < BandsCount - 1)
          {
            threshY = BaseLine - (int) (m_bands[BandsCount + band + 1] * YScale);
            // A sloped line through the gap joins this band's threshold to the next one.
            g.DrawLine(Pens.Orange, x + BarWidth, y, x + BarSep + BarWidth, threshY);
          }
        }
      }

      // X-Achse Frequenz-Beschriftung
      if (m_label.Length > band)
			{
        g.DrawString(m_label[band], Control.DefaultFont, m_font, x + bar.Width -7, BaseLine - 2, m_textLayout);
			}
    }
  }
}
