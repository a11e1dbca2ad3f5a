using System;

namespace Ixdalin.VideoSDK.Timeline
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Shows the name of the cameras.
	/// </summary>
	internal class TLCameraArea : Panel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private TLArea tlArea;
		private TLLine selectedLine;

		private bool collapsed = false;

		#region Appearance

		private TLAppearance m_tlAppearance;
		private TLAppearanceProvider m_tlAppearanceProvider;
		public TLAppearanceProvider TLAppearanceProvider
		{
			get { return m_tlAppearanceProvider; }
		}

		object m_updateAppearanceLock = new object();

		#endregion

		public TLCameraArea(TLArea tlArea, TLAppearance appearance)
		{
			m_tlAppearance = appearance;
			m_tlAppearance.AppearanceChanged += new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);

			m_tlAppearanceProvider = new TLAppearanceProvider();
			// The appearance is applied before InitializeComponent, so the provider's fonts and
			// brushes are ready before the first paint.
			this.UpdateAppearance(appearance);

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.tlArea = tlArea;

			this.Width = 150;

			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// This handler is removed in Dispose. Otherwise the scrollbar would keep this panel
			// alive and invalidate it after disposal.
			this.tlArea.TimelineScrollbar.ValueChanged += new EventHandler(this.TimelineScrollbar_ValueChanged);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_tlAppearance.AppearanceChanged -= new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);
				this.tlArea.TimelineScrollbar.ValueChanged -= new EventHandler(this.TimelineScrollbar_ValueChanged);

				if (this.components != null)
				{
					this.components.Dispose();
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private void UpdateAppearance(TLAppearance appearance)
		{
			// The same lock is held in OnPaint, so an appearance change cannot swap fonts or
			// brushes while a paint is in progress.
			lock (m_updateAppearanceLock)
			{
				// The stored m_tlAppearance is used, not the argument. Both come from the same
				// object here, because the event is only subscribed on that instance.
				this.TLAppearanceProvider.UpdateApperance(m_tlAppearance);
			}
		}

		private void m_tlAppearance_AppearanceChanged(TLAppearance appearance)
		{
			this.UpdateAppearance(appearance);
		}

		/// <summary>
		/// Paints the area with the names of the cameras.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			lock (m_updateAppearanceLock)
			{
				if(!collapsed)
				{
					Graphics g = e.Graphics;
					// Names start below the time scale, plus one pixel, so that they line up with
					// the timeline rows beside them.
					int offset = tlArea.TimelineScale.Height+1; //add the timescale height via + offset
					int i = 0;
					// Drawing starts at the scrollbar value, so row i on screen is timeline j =
					// Value + i. Rows below the visible height are still drawn and are clipped by
					// the control.
					for (int j = tlArea.TimelineScrollbar.Value; j < tlArea.Timelines.Count; j++)
					{
						string camName = tlArea.Timelines[j].FirstLine.Name;
						// The line is matched by reference, so only the exact selected line object
						// is drawn in bold.
						if (tlArea.Timelines[j].FirstLine == selectedLine)
						{
							g.DrawString(camName,
															   m_tlAppearanceProvider.CameraAreaTextFontBold,
															   m_tlAppearanceProvider.CameraAreaTextBrush,
															   new RectangleF(0,
																			  offset + i * tlArea.Timelines[j].m_height + (tlArea.Timelines[j].m_height - m_tlAppearanceProvider.CameraAreaTextFont.Height) / 2,
																			  this.Width, m_tlAppearanceProvider.CameraAreaTextFont.Height + 1));
						}
						else
						{
							g.DrawString(camName,
															   m_tlAppearanceProvider.CameraAreaTextFont,
																   m_tlAppearanceProvider.CameraAreaTextBrush,
															   new RectangleF(0, offset + i * tlArea.Timelines[j].m_height + (tlArea.Timelines[j].m_height - m_tlAppearanceProvider.CameraAreaTextFont.Height) / 2, 
																			  this.Width, m_tlAppearanceProvider.CameraAreaTextFont.Height + 1));
						}
						i++;
					
					}
				}
					
			}
			base.OnPaint(e);
		}
		
		/// <summary>
		/// Reacts to a scrolling of the main timeline scrollbar.
		/// </summary>
		private void TimelineScrollbar_ValueChanged(object sender, EventArgs e)
		{
			this.Invalidate();
		}
		
		/// <summary>
		/// Gets or sets a selected line.
		/// </summary>
		public TLLine SelectedLine
		{
			get
			{
				return this.selectedLine;
			}
			set
			{
				this.selectedLine = value;
				// Repainting is needed so the bold highlight moves to the new selection.
				this.Invalidate();
			}
		}

		public bool Collapsed
		{
			get { return collapsed; }
			set 
			{ 
				collapsed = value;
				// When collapsed, OnPaint draws no names, but the base paint still runs.
				this.Invalidate();
			}
		}
	}
}
