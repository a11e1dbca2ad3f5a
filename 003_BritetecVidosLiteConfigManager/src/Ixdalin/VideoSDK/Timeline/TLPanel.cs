/*
 * Builds a Windows Forms panel from three child controls side by side: a camera list on the left,
 * a draggable splitter, and the timeline area filling the rest. All three share one appearance
 * object. Each appearance property here writes into it and then repaints or re-lays out the child
 * that reads it. Seek, step, play, zoom and search calls are passed straight to the timeline area.
 * Its selection, seek and step events come back out as this panel's events, with DateTime values
 * wrapped as Time64. Child mouse-up events are raised again with X shifted into panel coordinates,
 * and that shift relies on the layout rule that the splitter sits at X = cArea.Width.
 */
using Ixdalin.VideoSDK.MediaDatabase;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Ixdalin.VideoSDK.Timeline
{
	/// <summary>
	/// Combines a vertical timeline list (called "CameraArea") and a timeline with HighSpeed Hopping.
	/// </summary>
	public class TLPanel : Panel, ICustomAppearance, ITimelinePanel
	{
		private System.ComponentModel.Container components;
		private TLCameraArea cArea;
		private TLSplitter splitter;
		private TLArea tlArea;
		private PlaybackController m_playbackController;
		/// <summary>
		/// Single appearance instance handed to tlArea, splitter, cArea and any helper splitter, so
		/// a value stored here is what every child reads when it paints.
		/// </summary>
		private TLAppearance m_tlAppearance;
		/// <summary>
		/// Kept alongside the static TLMark.PreEventOffset, which is shared by all marks rather
		/// than by this panel alone.
		/// </summary>
		private int m_preEventOffset;

		/// <summary>
		/// Drag state captured on splitter press: mouseOffset is the screen cursor position,
		/// cAreaOffset the camera area width and splitterOffset the splitter X at that moment;
		/// helpSplitter is the temporary splitter shown during a right-button drag, and mousePos
		/// the latest screen cursor position.
		/// </summary>
		private Point mouseOffset = new Point();
		private int cAreaOffset = 0;
		private int splitterOffset = 0;
		private TLSplitter helpSplitter;
		private Point mousePos = new Point();

		public Color ScrollbarBackColor
		{
			get { return m_tlAppearance.ScrollbarBackColor; }
			set
			{
				m_tlAppearance.ScrollbarBackColor = value;
				tlArea.TimelineScrollbar.Invalidate();
			}
		}

		/// <summary>
		/// Defines an image for the scrollbar.
		/// </summary>
		/// <param name="element">Scroller button/Knob.</param>
		/// <param name="bitmap">Image.</param>
		public void SetScrollbarElement(ScrollbarElements element, Bitmap bitmap)
		{
			// Removing first means a repeated call for the same element replaces its image instead
			// of adding a second entry under the same key.
			if (m_tlAppearance.ScrollbarElements.Contains(element))
			{
				m_tlAppearance.ScrollbarElements.Remove(element);
			}
			m_tlAppearance.ScrollbarElements.Add(element, bitmap);
			// The change is announced through a static member of TLAppearance, not through this
			// panel instance.
			TLAppearance.ThrowScrollbarImagesChanged();
		}
		#region Splitter
		public bool EnableSplitter
		{
			get { return m_tlAppearance.SplitterEnabled; }
			set
			{
				m_tlAppearance.SplitterEnabled = value;
				splitter.Enabled = value;
			}
		}

		public Color SplitterColor
		{
			get { return m_tlAppearance.SplitterColor; }
			set
			{
				m_tlAppearance.SplitterColor = value;
				splitter.BackColor = value;
			}
		}

		public int SplitterWidth
		{
			get { return m_tlAppearance.SplitterWidth; }
			set
			{
				// Negative widths are ignored without error; the stored value and the splitter
				// keep their previous width.
				if (value >= 0)
				{
					m_tlAppearance.SplitterWidth = value;
					splitter.Width = value;
					// The size handler is called directly with null arguments; it ignores them and
					// just recomputes the positions of all three children from the new width.
					TLPanel_SizeChanged(null, null);
					splitter.Invalidate();
				}
			}
		}

		#endregion
		#region CameraArea Properties

		public int CameraAreaWidth
		{
			get { return this.m_tlAppearance.DeviceAreaWidth; }
			set
			{
				// Only this setter writes DeviceAreaWidth; a splitter drag changes cArea.Width
				// directly, so after a drag the getter returns the width last set here.
				this.m_tlAppearance.DeviceAreaWidth = value;
				this.cArea.Width = value;
				TLPanel_SizeChanged(null, null);
			}
		}

		public Color CameraAreaBackColor
		{
			get { return this.m_tlAppearance.CameraAreaBackColor; }
			set
			{
				this.m_tlAppearance.CameraAreaBackColor = value;
				this.cArea.BackColor = value;
				this.cArea.Invalidate();
			}
		}

		public Font CameraAreaTextFont
		{
			get { return this.m_tlAppearance.CameraAreaTextFont; }
			set
			{
				this.m_tlAppearance.CameraAreaTextFont = value;
				// Font and text colour are only stored in the appearance; the camera area picks
				// them up on its next paint, so invalidating it is enough.
				this.cArea.Invalidate();
			}
		}

		public Color CameraAreaTextColor
		{
			get { return this.m_tlAppearance.CameraAreaTextColor; }
			set
			{
				this.m_tlAppearance.CameraAreaTextColor = value;
				this.cArea.Invalidate();
			}
		}

		#endregion
		#region Scale Properties

		public Color ScaleBackColor
		{
			get { return this.m_tlAppearance.ScaleBackColor; }
			set
			{
				this.m_tlAppearance.ScaleBackColor = value;
				this.tlArea.TimelineScale.Invalidate();
			}
		}

		public Color ScaleForeColor
		{
			get { return this.m_tlAppearance.ScaleForeColor; }
			set
			{
				this.m_tlAppearance.ScaleForeColor = value;
				this.tlArea.TimelineScale.Invalidate();
			}
		}

		public Font ScaleTextFont
		{
			get { return this.m_tlAppearance.ScaleTextFont; }
			set
			{
				this.m_tlAppearance.ScaleTextFont = value;
				this.tlArea.TimelineScale.Invalidate();
			}
		}

		public Color ScaleTextColor
		{
			get { return this.m_tlAppearance.ScaleTextColor; }
			set
			{
				this.m_tlAppearance.ScaleTextColor = value;
				this.tlArea.TimelineScale.Invalidate();
			}
		}

		#endregion
		#region TimelineArea HighspeedHopping Properties


		public bool EnableSelection
		{
			get { return this.m_tlAppearance.SelectionEnabled; }
			// Only stored; nothing is repainted, so the flag affects later mouse selection rather
			// than what is currently drawn.
			set { this.m_tlAppearance.SelectionEnabled = value; }
		}

		public Color TimelineAreaBackColor
		{
			get { return this.m_tlAppearance.TimelineAreaBackColor; }
			set
			{
				this.m_tlAppearance.TimelineAreaBackColor = value;
				this.tlArea.BackColor = value;
			}
		}

		public Dimension TimlineItemHeight
		{
			get { return this.m_tlAppearance.TimlineItemHeightDimension; }
			set
			{
				// Row height and margin are used by both the timeline rows and the camera list, so
				// both are invalidated to keep the rows aligned.
				this.m_tlAppearance.TimlineItemHeightDimension = value;
				this.tlArea.Invalidate();
				this.cArea.Invalidate();
			}
		}

		public Dimension TimlineItemMargin
		{
			get { return this.m_tlAppearance.TimlineItemMarginDimension; }
			set
			{
				this.m_tlAppearance.TimlineItemMarginDimension = value;
				this.tlArea.Invalidate();
				this.cArea.Invalidate();
			}
		}

		public Color HairlineColor
		{
			get { return this.m_tlAppearance.HairlineColor; }
			set
			{
				this.m_tlAppearance.HairlineColor = value;
				this.tlArea.Invalidate();
				tlArea.TimelineScale.Invalidate();
			}
		}

		/// <summary>
		/// Set the Color of a single Mark
		/// </summary>
		public void SetMarkColor(MarkTypes type, Color color)
		{
			// The type is treated as a bit set and every flag is tested on its own, so NoRecording
			// | Bookmark sets both colours to the same value; a value with none of these bits
			// changes nothing but still repaints.
			if ((type & MarkTypes.NoRecording) == MarkTypes.NoRecording)
			{
				m_tlAppearance.MarkColorNoRecording = color;
			}

			if ((type & MarkTypes.NormalRecording) == MarkTypes.NormalRecording)
			{
				m_tlAppearance.MarkColorNormalRecording = color;
			}

			if ((type & MarkTypes.MotionRecording) == MarkTypes.MotionRecording)
			{
				m_tlAppearance.MarkColorMotionRecording = color;
			}

			if ((type & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording)
			{
				m_tlAppearance.MarkColorInputAlarmRecording = color;
			}

			if ((type & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording)
			{
				m_tlAppearance.MarkColorVideoLossRecording = color;
			}

			if ((type & MarkTypes.Audio) == MarkTypes.Audio)
			{
				m_tlAppearance.MarkColorAudio = color;
			}

			if ((type & MarkTypes.AtmPos) == MarkTypes.AtmPos)
			{
				m_tlAppearance.MarkColorAtmPos = color;
			}

			if ((type & MarkTypes.Bookmark) == MarkTypes.Bookmark)
			{
				m_tlAppearance.MarkColorBookmark = color;
			}

			if ((type & MarkTypes.AudioGraph) == MarkTypes.AudioGraph)
			{
				m_tlAppearance.MarkColorAudioGraph = color;
			}

			if ((type & MarkTypes.MotionGraph) == MarkTypes.MotionGraph)
			{
				m_tlAppearance.MarkColorMotionGraph = color;
			}

			if ((type & MarkTypes.VcaGraph) == MarkTypes.VcaGraph)
			{
				m_tlAppearance.MarkColorVcaGraph = color;
			}

			if ((type & MarkTypes.Protected) == MarkTypes.Protected)
			{
				m_tlAppearance.MarkColorProtected = color;
			}

			if ((type & MarkTypes.Clipmark) == MarkTypes.Clipmark)
			{
				m_tlAppearance.MarkColorClipmark = color;
			}

			if ((type & MarkTypes.Selection) == MarkTypes.Selection)
			{
				m_tlAppearance.MarkColorSelection = color;
			}

			if ((type & MarkTypes.Offline) == MarkTypes.Offline)
			{
				m_tlAppearance.MarkColorOffline = color;
			}

			// The ProgressBar flag maps to ProgressColor rather than a mark colour.
			if ((type & MarkTypes.ProgressBar) == MarkTypes.ProgressBar)
			{
				m_tlAppearance.ProgressColor = color;
			}

			this.tlArea.Invalidate();
		}
		#endregion

		/// <summary>
		/// Sets the PlaybackController to be used by this TLPanel.
		/// </summary>
		public PlaybackController PlaybackControler
		{
			get { return this.m_playbackController; }
			set
			{
				this.m_playbackController = value;
				this.tlArea.PlaybackController = value;
				// PlaybackControlChanged is static, so its subscribers hear about a controller
				// change on any TLPanel instance, not only this one.
				if (PlaybackControlChanged != null)
				{
					PlaybackControlChanged(value);
				}
			}
		}

		/// <summary>
		/// This member fires when the selected time range is changed. This happens when the user selects a time range somewhere at TLArea.
		/// </summary>
		public event SelectedTimeRangeHandler SelectedTimeRangeChanged;
		public event TimelineMouseHandler RightMouseDown;
		public event SeekPerformedHandler SeekPerformed;
		public event StepPerformedHandler StepPerformed;
		public event StepPerformedHandler SteppingStarted;

		/// <summary>
		/// Gets or sets the TLPanels current selection of a time range in UTC.
		/// </summary>
		public ITimeInterval SelectedTimeRange
		{
			get
			{
				// The selection can be dragged right to left, so start and end are ordered here:
				// SelectionStart 10:05 and SelectionEnd 10:00 give an interval from 10:00 to
				// 10:05.
				if (this.tlArea.SelectionStart <= this.tlArea.SelectionEnd)
				{
					return new TimeInterval64(getTime64(this.tlArea.SelectionStart), getTime64(this.tlArea.SelectionEnd));
				}
				else
				{
					return new TimeInterval64(getTime64(this.tlArea.SelectionEnd), getTime64(this.tlArea.SelectionStart));
				}
			}
			set
			{
				if (value != null)
				{
					// Equal start and end fall into the else branch, which assigns the same two
					// values either way.
					if (value.Start.UTC < value.End.UTC)
					{
						this.tlArea.SelectionStart = value.Start.UTC;
						this.tlArea.SelectionEnd = value.End.UTC;
					}
					else      // if start and end are reversed, we still want to keep start/end relation
					{
						this.tlArea.SelectionStart = value.End.UTC;
						this.tlArea.SelectionEnd = value.Start.UTC;
					}
				}
				else          // resetting a selection prevents an incorrect selection range in future.
				{
					// Null collapses the selection to zero length at the current clock time.
					this.tlArea.SelectionStart = DateTime.Now;
					this.tlArea.SelectionEnd = this.tlArea.SelectionStart;
				}

			}
		}

		public ILine SelectedLine
		{
			get { return this.cArea.SelectedLine; }
			// The cast throws InvalidCastException if an ILine implementation other than TLLine is
			// passed.
			set { this.cArea.SelectedLine = (TLLine)value; }
		}


		public bool CollapsedView
		{
			get { return this.tlArea.Collapsed; }
			set
			{
				// Both areas are switched together so the camera rows and timeline rows keep the
				// same layout.
				this.tlArea.Collapsed = value;
				this.cArea.Collapsed = value;
			}
		}

		public int PreEventOffset
		{
			get { return this.m_preEventOffset; }
			set
			{
				this.m_preEventOffset = value;
				// The value is cast to ulong, so only non-negative offsets are meaningful, and it
				// applies to all marks through the static field.
				TLMark.PreEventOffset = (ulong)value;
			}
		}

		public MarkTypes Filter
		{
			get { return this.m_tlAppearance.Filter; }
			set
			{
				this.m_tlAppearance.Filter = value;
				this.tlArea.Invalidate();
			}
		}

		public MarkTypes TimelineSearchFilter
		{
			get { return this.m_tlAppearance.TimelineSearchFilter; }
			set
			{
				this.m_tlAppearance.TimelineSearchFilter = value;
				this.tlArea.Invalidate();
			}
		}

		public void StartSearch(MarkTypes type, bool intern)
		{
			this.tlArea.SearchStart(type, intern);
		}

		public void StopSearch()
		{
			this.tlArea.SearchStop();
		}

		public void SetSearchProgress(int progress, bool paintDirectionIsForward)
		{
			// Progress is clamped to 0..100 before being passed on: -5 becomes 0, 150 becomes 100.
			if (progress < 0)
			{
				this.tlArea.SearchProgress(0, paintDirectionIsForward);
			}
			else if (progress > 100)
			{
				this.tlArea.SearchProgress(100, paintDirectionIsForward);
			}
			else
			{
				this.tlArea.SearchProgress(progress, paintDirectionIsForward);
			}
		}

		/// <summary>
		/// An enum value not listed falls to a zero span, which SetZoom treats as "leave the zoom
		/// unchanged".
		/// </summary>
		private TimeSpan getTimeSpan(ZoomSteps range)
		{
			switch (range)
			{
				case ZoomSteps._1_min: return new TimeSpan(0, 0, 1, 0, 0);
				case ZoomSteps._15_min: return new TimeSpan(0, 0, 15, 0, 0);
				case ZoomSteps._1_h: return new TimeSpan(0, 1, 0, 0, 0);
				case ZoomSteps._12_h: return new TimeSpan(0, 12, 0, 0, 0);
				case ZoomSteps._1_d: return new TimeSpan(1, 0, 0, 0, 0);
				case ZoomSteps._7_d: return new TimeSpan(7, 0, 0, 0, 0);
				case ZoomSteps._31_d: return new TimeSpan(31, 0, 0, 0, 0);
				default: return new TimeSpan(0, 0, 0, 0, 0);
			}
		}

		/// <summary>
		/// Sets the zoom to a certain range.
		/// </summary>
		public void SetZoom(ZoomSteps range)
		{
			TimeSpan ts = getTimeSpan(range);
			if (ts.TotalSeconds != 0)
				this.tlArea.TimelineScale.Zoom(ts);
		}

		/// <summary>
		/// Gets or sets the current zoom level of the Timeline. Use with care, since max zoom range is 30 seconds, whereas a ITimeInterval64 suports ms resolution.
		/// </summary>
		public ITimeInterval Zoom
		{
			get
			{
				return new TimeInterval64(getTime64(this.tlArea.TimelineScale.Range.begin), getTime64(this.tlArea.TimelineScale.Range.end));
			}
			set
			{
				// Ranges shorter than 30000 ms are widened equally on both sides to reach 30
				// seconds: 12:00:00–12:00:10 gives a 10000 ms difference, millis = (30000 - 10000)
				// / 2 = 10000, and the zoom becomes 11:59:50–12:00:20.
				if (value.EndUTCMsec2000 - value.StartUTCMsec2000 < 30000)
				{
					// Integer division drops an odd millisecond: a 10001 ms range gets 9999 ms
					// added on each side, 29999 ms in total.
					uint millis = (uint)(30000 - (value.EndUTCMsec2000 - value.StartUTCMsec2000)) / 2;
					this.tlArea.TimelineScale.Zoom(value.Start.UTC.AddMilliseconds(-1 * millis), value.End.UTC.AddMilliseconds(millis));
				}
				else
				{
					this.tlArea.TimelineScale.Zoom(value.Start.UTC, value.End.UTC);
				}
			}
		}

		/// <summary>
		/// Adapts the timeline range to a narrower range.
		/// </summary>
		public void ZoomIn()
		{
			this.tlArea.TimelineScale.ZoomIn();
		}

		/// <summary>
		/// Adapts the timeline range to a wider range.
		/// </summary>
		public void ZoomOut()
		{
			this.tlArea.TimelineScale.ZoomOut();
		}

		/// <summary>
		/// Performs a seek to the previous mark.
		/// </summary>
		/// <param name="mark"></param>
		public void SeekPreviousMark(MarkTypes mark)
		{
			this.tlArea.SeekPreviousMark(mark);
		}

		/// <summary>
		/// Performs a seek to the frame before the last recording position.
		/// </summary>
		/// <param name="offset">offset is the difference, in milliseconds</param>
		public void SeekLastRecordingPosition(int offset)
		{
			this.tlArea.SeekLastRecordingPosition(offset);
		}

		/// <summary>
		/// Seeks to a given timestamp.
		/// </summary>
		public void Seek(DateTime time)
		{
			this.tlArea.Seek(time);
		}

		/// <summary>
		/// Performs a Step.
		/// </summary>
		/// <param name="steps">Number of frames to step.</param>
		public void Step(int steps)
		{
			this.tlArea.Step(steps);
		}

		/// <summary>
		/// Starts playback.
		/// </summary>
		/// <param name="speed">100: normal speed; 200: double speed; etc.</param>
		public void Play(int speed)
		{
			this.tlArea.Play(speed);
		}

		/// <summary>
		/// Performs a seek to the next mark.
		/// </summary>
		/// <param name="mark"></param>
		public void SeekNextMark(MarkTypes mark)
		{
			this.tlArea.SeekNextMark(mark);
		}

		/// <summary>
		/// Gets or sets the mark filter that is used when hopping. The selected marks define the hopping-steps.
		/// </summary>
		public MarkTypes HopFilter
		{
			get { return this.tlArea.HopFilter; }
			set
			{
				this.tlArea.HopFilter = value;
			}
		}

		/// <summary>
		/// Created with the panel and handed to tlArea in the constructor, so lines added through
		/// Lines appear in the timeline; Dispose disposes every remaining line.
		/// </summary>
		private TLLineCollection lines = new TLLineCollection();
		public ILineCollection Lines
		{
			get
			{
				return lines;
			}
		}

		public TLPanel()
		{
			// Subscribing to a static event keeps this panel reachable from TLDatabaseReader until
			// Dispose removes the handler; with several panels subscribed, the multicast call
			// returns the value of the last handler invoked.
			TLDatabaseReader.PlaybackControlRequested += new TLDatabaseReader.PlaybackControlRequestedEvent(TLDatabaseReader_PlaybackControlRequested);

			// The appearance must exist before any child is created, because each child receives
			// it in its constructor.
			this.m_tlAppearance = new TLAppearance();

			InitializeComponent();

			this.BackColor = Color.Yellow;
			this.ForeColor = Color.Yellow;
			// With ControlStyles.Opaque the panel does not paint its own background, so the yellow
			// colours show only where no child covers the panel.
			this.SetStyle(ControlStyles.Opaque | ControlStyles.DoubleBuffer, true);

			// tlArea is built first because the camera area constructor takes it, and afterwards
			// tlArea is given the camera area back through CameraArea.
			this.tlArea = new TLArea(lines, this.m_tlAppearance);
			this.Controls.Add(this.tlArea);

			this.splitter = new TLSplitter(this.m_tlAppearance);
			this.Controls.Add(this.splitter);

			this.cArea = new TLCameraArea(this.tlArea, this.m_tlAppearance);
			this.Controls.Add(this.cArea);
			this.tlArea.CameraArea = this.cArea;


			// The size handler is attached only after cArea, splitter and tlArea exist, since it
			// dereferences all three.
			this.SizeChanged += new EventHandler(TLPanel_SizeChanged);
			this.splitter.MouseDown += new MouseEventHandler(splitter_MouseDown);
			this.splitter.MouseUp += new MouseEventHandler(splitter_MouseUp);
			this.splitter.MouseMove += new MouseEventHandler(splitter_MouseMove);
			this.tlArea.MouseDown += new MouseEventHandler(tlArea_MouseDown);
			this.tlArea.SelectionChanged += new TLArea.SelectionChangedEvent(this.tlArea_SelectionChanged);
			this.tlArea.SeekPerformed += new TLArea.SeekPerformedEvent(this.tlArea_SeekPerformed);
			this.tlArea.StepPerformed += new TLArea.StepPerformedEvent(this.tlArea_StepPerformed);
			this.tlArea.SteppingStarted += new TLArea.StepPerformedEvent(this.tlArea_SteppingStarted);
			this.tlArea.MouseUp += new MouseEventHandler(tlArea_MouseUp);
			this.cArea.MouseUp += new MouseEventHandler(cArea_MouseUp);
			// The panel starts zoomed to a one-day range.
			SetZoom(ZoomSteps._1_d);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removing a newly created delegate works because delegates with the same target
				// and method compare equal.
				TLDatabaseReader.PlaybackControlRequested -= new TLDatabaseReader.PlaybackControlRequestedEvent(TLDatabaseReader_PlaybackControlRequested);

				this.SizeChanged -= new EventHandler(TLPanel_SizeChanged);
				this.splitter.MouseDown -= new MouseEventHandler(splitter_MouseDown);
				this.splitter.MouseUp -= new MouseEventHandler(splitter_MouseUp);
				this.splitter.MouseMove -= new MouseEventHandler(splitter_MouseMove);
				this.tlArea.MouseDown -= new MouseEventHandler(tlArea_MouseDown);
				this.tlArea.SelectionChanged -= new TLArea.SelectionChangedEvent(this.tlArea_SelectionChanged);
				this.tlArea.SeekPerformed -= new TLArea.SeekPerformedEvent(this.tlArea_SeekPerformed);
				this.tlArea.MouseUp -= new MouseEventHandler(tlArea_MouseUp);
				this.cArea.MouseUp -= new MouseEventHandler(cArea_MouseUp);

				if (components != null)
				{
					components.Dispose();
				}

				// Lines are disposed and removed from the front one at a time until the collection
				// is empty, so the panel owns the lifetime of every line left in it.
				while (this.lines.Count > 0)
				{
					((TLLine)this.lines[0]).Dispose();
					this.lines.RemoveAt(0);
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
		}
		#endregion
		#region only eventhandling below
		private void TLPanel_SizeChanged(object sender, EventArgs e)
		{

			// Layout rule: cArea at X 0, splitter at X = cArea.Width, tlArea after both taking the
			// remaining width, all at full height; e.g. Width 800, cArea 200, splitter 4 puts
			// tlArea at 204 with width 596.
			cArea.Size = new Size(cArea.Width, Height);
			cArea.Location = new Point(0, 0);
			splitter.Size = new Size(splitter.Width, Height);
			splitter.Location = new Point(cArea.Width, 0);
			tlArea.Size = new Size(Width - splitter.Width - cArea.Width, Height);
			tlArea.Location = new Point(cArea.Width + splitter.Width, 0);
		}

		private void splitter_MouseDown(object sender, MouseEventArgs e)
		{
			// A right-button drag moves only a helper splitter placed on top; the real layout
			// stays unchanged until release.
			if (e.Button == MouseButtons.Right)
			{
				this.helpSplitter = new TLSplitter(this.m_tlAppearance);
				this.helpSplitter.Size = this.splitter.Size;
				this.helpSplitter.Location = this.splitter.Location;
				this.helpSplitter.BackColor = this.splitter.BackColor;
				this.helpSplitter.ForeColor = this.splitter.ForeColor;
				this.Controls.Add(this.helpSplitter);
				this.helpSplitter.BringToFront();
				// Screen coordinates are used instead of e.X because during a left drag the
				// splitter moves under the cursor, which would shift control-relative coordinates.
				this.mouseOffset = Control.MousePosition;
				this.splitterOffset = this.splitter.Location.X;
			}

			// A left-button drag resizes the children live, so the starting camera width is
			// recorded as well.
			if (e.Button == MouseButtons.Left)
			{
				this.mouseOffset = Control.MousePosition;
				this.cAreaOffset = this.cArea.Width;
				this.splitterOffset = this.splitter.Location.X;
			}
		}

		private void splitter_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// On right release the helper's position is applied: the splitter moves there, the
				// camera width becomes the helper's X and the timeline takes the rest; then the
				// helper is disposed.
				this.Controls.Remove(this.helpSplitter);
				this.splitter.Location = this.helpSplitter.Location;
				this.cArea.Size = new System.Drawing.Size(this.helpSplitter.Location.X, this.cArea.Height);
				this.tlArea.Size = new System.Drawing.Size(Width - this.helpSplitter.Width - this.cArea.Width, Height);
				this.tlArea.Location = new Point(this.cArea.Width + this.helpSplitter.Width, 0);
				this.helpSplitter.Dispose();
			}

			// The switch has only a default case, so every button's release, including the
			// right-drag case above, is passed on as a panel MouseUp.
			switch (e.Button)
			{
				default:
					this.splitter_MouseUpHelp(sender, e);
					break;
			}
		}

		private void splitter_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				this.mousePos = Control.MousePosition;
				// New X = splitterOffset + (current X - pressed X); a splitter at 200 pressed at
				// screen X 500 and moved to 450 goes to 150. Positions at or below 0 clamp to 0,
				// and positions that would push the splitter past the right edge clamp to Width -
				// splitter width.
				if (this.splitterOffset - this.mouseOffset.X + this.mousePos.X <= 0)
				{
					helpSplitter.Location = new Point(0, helpSplitter.Location.Y);
				}
				else if (this.splitterOffset - this.mouseOffset.X + this.mousePos.X + this.splitter.Width > this.Width)
				{
					helpSplitter.Location = new Point(this.Width - this.helpSplitter.Width, this.helpSplitter.Location.Y);
				}
				else
				{
					helpSplitter.Location = new Point(this.splitterOffset - (this.mouseOffset.X - this.mousePos.X), this.helpSplitter.Location.Y);
				}
				// Refresh repaints immediately so the helper tracks the cursor during the drag.
				this.Refresh();
			}

			if (e.Button == MouseButtons.Left)
			{
				this.mousePos = Control.MousePosition;

				// At the left edge the camera area collapses to width 0 and the timeline takes the
				// full width; at the right edge the timeline collapses to width 0.
				if (this.splitterOffset - this.mouseOffset.X + this.mousePos.X <= 0)
				{
					this.splitter.Location = new Point(0, this.splitter.Location.Y);
					this.cArea.Size = new System.Drawing.Size(0, this.cArea.Height);
					this.tlArea.Size = new System.Drawing.Size(this.Width, this.Height);
					this.tlArea.Location = new Point(this.cArea.Width + this.splitter.Width, 0);
				}
				else if (this.splitterOffset - this.mouseOffset.X + this.mousePos.X + this.splitter.Width > this.Width)
				{
					this.splitter.Location = new Point(this.Width - this.splitter.Width, this.splitter.Location.Y);
					this.cArea.Size = new System.Drawing.Size(this.Width - this.splitter.Width, this.cArea.Height);
					this.tlArea.Size = new System.Drawing.Size(0, this.Height);
					this.tlArea.Location = new Point(this.cArea.Width, 0);
				}
				else
				{
					this.splitter.Location = new Point(this.splitterOffset - (this.mouseOffset.X - this.mousePos.X), this.splitter.Location.Y);
					// The camera width moves by the same delta as the splitter, which keeps
					// splitter.X equal to cArea.Width as long as that held when the drag started.
					this.cArea.Size = new System.Drawing.Size(this.cAreaOffset - (this.mouseOffset.X - this.mousePos.X), this.cArea.Height);
					this.tlArea.Size = new System.Drawing.Size(this.Width - this.splitter.Width - this.cArea.Width, this.Height);
					this.tlArea.Location = new Point(this.cArea.Width + this.splitter.Width, 0);
				}
				this.Refresh();
			}
		}

		private void tlArea_MouseDown(object sender, MouseEventArgs e)
		{
			if (this.RightMouseDown != null)
			{
				if (e.Button == MouseButtons.Right)
				{
					// Only a right press with subscribers raises RightMouseDown, with the point
					// shifted from tlArea coordinates to panel coordinates by cArea.Width +
					// splitter.Width.
					this.RightMouseDown(this.tlArea.HoveredLine, this.tlArea.HoveredPosition, this.tlArea.HoveredMarks, this.tlArea.HoveredMarkText, new Point(e.X + this.cArea.Width + this.splitter.Width, e.Y));
				}
			}
			// The panel's MouseDown is raised with the original event, whose coordinates are still
			// relative to tlArea.
			this.OnMouseDown(e);
		}

		private void tlArea_SelectionChanged(DateTime startTimeUTC, DateTime endTimeUTC)
		{
			if (SelectedTimeRangeChanged != null)
				SelectedTimeRangeChanged(new TimeInterval64(getTime64(startTimeUTC), getTime64(endTimeUTC)));
		}

		private void tlArea_SeekPerformed(Time64 Seek)
		{
			if (SeekPerformed != null)
				SeekPerformed(Seek);
		}

		private void tlArea_StepPerformed()
		{
			if (this.StepPerformed != null)
				this.StepPerformed();
		}

		private void tlArea_SteppingStarted()
		{
			if (this.SteppingStarted != null)
				this.SteppingStarted();
		}

		private Time64 getTime64(DateTime timeUTC)
		{
			// Wraps a UTC DateTime in a new Time64Class; every event and interval in this panel is
			// built through this helper.
			Time64 time64 = new Time64Class();
			time64.UTC = timeUTC;
			return time64;
		}

		private PlaybackController TLDatabaseReader_PlaybackControlRequested()
		{
			// May return null if no controller has been assigned yet.
			return this.m_playbackController;
		}

		private void cArea_MouseUp(object sender, MouseEventArgs e)
		{
			// cArea sits at X 0, so its coordinates already match the panel's and are copied
			// unchanged.
			this.FireMouseUp(sender, new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta));
		}

		private void splitter_MouseUpHelp(object sender, MouseEventArgs e)
		{
			// The splitter is assumed to start at cArea.Width, so that width is added to get panel
			// coordinates.
			this.FireMouseUp(sender, new MouseEventArgs(e.Button, e.Clicks, this.cArea.Width + e.X, e.Y, e.Delta));
		}

		private void tlArea_MouseUp(object sender, MouseEventArgs e)
		{
			// The timeline starts after the camera area and the splitter, so both widths are added
			// to X.
			this.FireMouseUp(sender, new MouseEventArgs(e.Button, e.Clicks, this.cArea.Width + this.splitter.Width + e.X, e.Y, e.Delta));
		}

		private void FireMouseUp(object sender, MouseEventArgs e)
		{
			this.OnMouseUp(e);
		}

		#endregion
		#region suspend
		/// <summary>
		/// Signature of the static PlaybackControlChanged event, which receives the newly assigned
		/// controller.
		/// </summary>
		public delegate
			void PlaybackControlChangedEvent(PlaybackController pc);
		public static event PlaybackControlChangedEvent PlaybackControlChanged;

		/// <summary>
		/// Declared with new, so it runs only when called through a TLPanel reference; it suspends
		/// the three children and sets the timeline's suspend flag, but not the panel's own layout.
		/// </summary>
		public new void SuspendLayout()
		{
			tlArea.SupendingLayout = true;
			tlArea.SuspendLayout();
			splitter.SuspendLayout();
			cArea.SuspendLayout();
		}

		public new void ResumeLayout()
		{
			// Unlike Control.ResumeLayout(), which performs layout, this overload resumes the
			// children without forcing layout.
			ResumeLayout(false);
		}

		public new void ResumeLayout(bool performLayout)
		{
			// The timeline flag is cleared before the children resume, so any layout they perform
			// sees it as no longer suspending.
			tlArea.SupendingLayout = false;
			tlArea.ResumeLayout(performLayout);
			splitter.ResumeLayout(performLayout);
			cArea.ResumeLayout(performLayout);
		}
		#endregion
	}
}
