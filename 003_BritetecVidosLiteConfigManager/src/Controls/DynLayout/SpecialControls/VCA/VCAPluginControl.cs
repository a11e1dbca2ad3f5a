
/*
 * A WinForms control that shows a camera's live video next to a property panel for editing its
 * video content analysis (VCA) configuration. Configuration bytes pass through the Widget wrapper.
 * Activate(true) builds the UI and connects Widget to the camera, and Activate(false) or Dispose
 * releases it. CreateVCAConfiguration creates the panel first, then the live video, then the video
 * buttons, and UpdateSize lays them out with the panel on the left and the video to its right.
 * Change events from both Widget and the panel are re-raised as this control's own events. Freeze
 * hands the video to LiveVideoCache and takes it back on unfreeze.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using DEF = Britetec.VidosLite.ConfigManager.Configuration.DEF_InitialUI;
using Britetec.RcpPlus;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Ixdalin.VideoSDK.CameoLib;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	public class VCAPluginControl : UserControl
	{
		/// <summary>
		/// Default property panel size, scaled by WinScale. It is used when no panel exists and as
		/// the initial size of a new panel. For example, with WinScale 1.5 the height is (int)855.6
		/// = 855 and the width is (int)472.5 = 472.
		/// </summary>
		public static int PluginDefaultPropertyPanelHeight = (int)(570.4f * Design.IxdalinStyle2018.Scale.WinScale);
		public static int PluginDefaultPropertyPanelWidth = (int)(315f * Design.IxdalinStyle2018.Scale.WinScale);

		static string[] locationParameterArray = { "X", "Y", "Z" };
		/// <summary>
		/// GetOption never looks these keys up in the live video's VCA config; it returns "" for
		/// them.
		/// </summary>
		static HashSet<string> locationParameter = new HashSet<string>(locationParameterArray);

		/// <summary>
		/// Shared by all instances. InitializeComponent uses it as the initial and minimum height,
		/// UpdateSize stores its last computed height here, and Dispose resets it to 320. A new
		/// control therefore starts at the height of the last one laid out.
		/// </summary>
		private static int s_lastHeight = 320;
		private static int inst = 0;

		#region String Definitions
		public IDevice Device
		{
			get { return m_parent.Camera.Device; }
		}

		public Camera Camera
		{
			get { return m_parent.Camera; }
		}

		#endregion

		#region Member Variables

		private bool m_editMode = false;
		private bool m_elementSelected = false;
		internal VcaPlugin m_parent = null;
		private int m_videoWidth = 0;
		private int m_videoHeight = 0;
		private bool m_editPossible = false;
		private int m_tabPage = 0;
		private bool m_active = false;
		private PropertyPanel m_propertyPanel = null;
		/// <summary>
		/// -1 means no stream has been chosen yet; the Stream getter may replace it from the
		/// settings.
		/// </summary>
		private int m_stream = -1;
		internal ILiveVideo m_liveVideo = null;
		private VcaConfiguration globalconfig = null;

		internal VCAConfigurationPluginWrapper Widget = null;

		private SingleVideoDialog m_dialog = null;
		private DateTime m_lastDoubleClick = DateTime.MinValue;

		private VideoButtons m_videoButtons = null;

		/// <summary>
		/// Last configuration read or written through Configuration. BufferedConfiguration falls
		/// back to reading Widget while this is null.
		/// </summary>
		private byte[] vcaConfigBuffer = null;

		private bool m_disposed = false;

		/// <summary>
		/// Each instance takes the static counter's value at construction (0 for the first, 1 for
		/// the second, and so on), and the counter then advances.
		/// </summary>
		private int instnace = inst++;
		#endregion

		private string m_inOption = null;
		public string InOption { get { return m_inOption; } }

		List<VcaConfigTag> m_lasttags = null;
		/// <summary>
		/// Starts true, so EditMode reports false until AlwaysDisabled is set to false.
		/// </summary>
		private bool m_alwaysDisabled = true;
		/// <summary>
		/// Set while UpdateButtonsLocation runs, so that any call arriving during it returns at
		/// once.
		/// </summary>
		private bool updating = false;
		/// <summary>
		/// Current freeze state. Freeze ignores a request for the state it is already in.
		/// </summary>
		private bool m_freeze = false;

		#region Construction

		public VCAPluginControl(VcaPlugin parent)
		{
			InitializeComponent();
			m_parent = parent;
			// The wrapper receives both the plugin and this control. Its events are subscribed
			// before any Activate call, so changes raised during Connect already reach
			// vcaConfigurationChanged and vcaElementChanged.
			Widget = new VCAConfigurationPluginWrapper(parent, this);
			Widget.configurationChanged += OnVcaConfigurationChanged;
			Widget.elementChanged += OnVcaElementChanged;
		}
		#endregion

		#region EventHandling VideoButtons

		internal event Action<int> tabPageSet;

		/// <summary>
		/// CreateVCAConfiguration and RecreatePropertyPanel show the property panel only while this
		/// value is greater than 0.
		/// </summary>
		public int TabPage
		{
			get
			{
				return m_tabPage;
			}
			set
			{
				Log("VcaPluginControl: Set TabPage");
				m_tabPage = value;

				tabPageSet?.Invoke(m_tabPage);
			}
		}

		/// <summary>
		/// Maps toolbar actions to this control. Maximize first tries to open the dialog. If the
		/// video is not hosted here, nothing opens, m_dialog stays null, and SetSize is skipped.
		/// StreamSwitch recreates the panel before taking the buttons' new stream, and that stream
		/// is later used for cache lookups.
		/// </summary>
		private void M_videoButtons_onAction(VideoButtons.Actions targetAction)
		{
			switch (targetAction)
			{
				case VideoButtons.Actions.TimeLineOn:
				case VideoButtons.Actions.TimeLineOff:
					UpdateSize();
					break;
				case VideoButtons.Actions.SwitchToFloating:
					openSingleLiveVideoDialog();
					break;
				case VideoButtons.Actions.SwitchToDocked:
					closeSingleLiveVideoDialog();
					break;
				case VideoButtons.Actions.Maximize:
					if (m_dialog == null) openSingleLiveVideoDialog();
					if (m_dialog != null)
						m_dialog.SetSize(true);
					break;
				case VideoButtons.Actions.SetStandardSize:
					if (m_dialog != null)
						m_dialog.SetSize(false);
					break;
				case VideoButtons.Actions.Play:
					Widget.LiveVideo.FreezeFrame = false;
					break;
				case VideoButtons.Actions.Pause:
					Widget.LiveVideo.FreezeFrame = true;
					break;
				case VideoButtons.Actions.StreamSwitch:
					RecreatePropertyPanel();
					m_stream = m_videoButtons.Stream;
					break;
				case VideoButtons.Actions.ShowPTZ:
					if (Widget.LiveVideo is LiveVideo)
						(Widget.LiveVideo as LiveVideo).ShowCameraControlDialog();
					break;
				case VideoButtons.Actions.AudioSwitchOn:
					if (Widget.LiveVideo is LiveVideo)
						(Widget.LiveVideo as LiveVideo).DecodeAudio = true;
					break;
				case VideoButtons.Actions.AudioSwitchOff:
					if (Widget.LiveVideo is LiveVideo)
						(Widget.LiveVideo as LiveVideo).DecodeAudio = false;
					break;
				case VideoButtons.Actions.ErrorCleared:
					errorState?.Invoke(false);
					break;
				case VideoButtons.Actions.Error:
					errorState?.Invoke(true);
					break;
			}
		}

		private static void Log(string msg)
		{
			CmLog.Log(LoggingCategory.VCA, msg);
		}
		#endregion

		#region Settings

        /// <summary>
        /// The getter reads Widget each time and refreshes the buffer. The setter stores the bytes
        /// before pushing them to Widget.
        /// </summary>
        public byte[] Configuration
		{
			get { vcaConfigBuffer = Widget.VcaConfiguration; return vcaConfigBuffer; }
			set { vcaConfigBuffer = value; Widget.VcaConfiguration = value; }
		}

		public byte[] BufferedConfiguration
		{
			get
			{
				if (vcaConfigBuffer == null)
					return Widget.VcaConfiguration;
				return vcaConfigBuffer;
			}
		}

		/// <summary>
		/// globalconfig starts null, so this must be set before it is read.
		/// </summary>
		public byte[] GlobalConfiguration
		{
			get
			{
				return globalconfig.Buffer;
			}
			set
			{
				globalconfig = new VcaConfiguration(value);
			}
		}

		/// <summary>
		/// While no stream is set, a configured default of 1 or more is adopted and kept. For
		/// example, with the setting at 2 and m_stream at -1, the result is 2; with the setting at
		/// 0, the result stays -1.
		/// </summary>
		public int Stream
		{
			get
			{
				int defaultStream = Settings.Settings.MonitorEncoderStream;

				if (m_stream == -1 && defaultStream >= 1)
				{
					m_stream = defaultStream;
				}

				return m_stream;
			}
			set { m_stream = value; }
		}

		/// <summary>
		/// Extracts four tags and passes them to Widget only when they differ from the last set
		/// passed. Lists of equal length are compared element by element, in order. When
		/// AlwaysUpdate is true, the comparison is skipped and the tags are always pushed.
		/// </summary>
		public void UpdateInternalValues(byte[] configuration)
		{
			VcaConfiguration config = new VcaConfiguration(configuration);
			var tags = config.GetTags(new uint[] { 4194, 4196, 4197, 4198 }, 0u); //Do not susbcribe to everything!
			bool upto_date = false;
			if (!AlwaysUpdate())
			{
				if (m_lasttags != null && tags != null && tags.Count == m_lasttags.Count)
				{
					upto_date = true;
					for (int i = 0; i < tags.Count; i++)
					{
						if (!m_lasttags[i].Equals(tags[i]))
						{
							upto_date = false;
							break;
						}
					}
				}
				else if (tags == null)
				{
					m_lasttags = tags;
					upto_date = true;
				}
			}
			
			if (!upto_date)
			{
				m_lasttags = tags;
				Widget.SetConfigTags(tags);
			}
		}
		#endregion

		#region InterfaceFunctions
		/// <summary>
		/// Returns true when the orientation, surrounding or focal length tag is missing, or when
		/// one of its checked values is zero. For example, roll 5 with tilt 0 gives true. A parse
		/// exception also gives true.
		/// </summary>
		public bool HasNotSet()
		{
			try
			{
				VcaConfiguration config = new VcaConfiguration(BufferedConfiguration);
				CalibCameraOrientation ori = (CalibCameraOrientation)config.GetTag(4096);
				CalibCameraSurrounding sur = (CalibCameraSurrounding)config.GetTag(4098);
				CalibCameraFocalLength foc = (CalibCameraFocalLength)config.GetTag(4130);

				return ori == null || ori.RollAngleInfo == 0 || ori.TiltAngleInfo == 0 || sur == null || sur.ElevationInfo == 0 || foc == null || foc.Info == 0;
			}
			catch (Exception ex)
			{
				Log("VcaPluginControl: HasNotSet Exception: " + ex.Message);
			}
			return true;
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, this reads: incomplete orientation while tag
		/// 4197 exists, or missing or zero focal length while tag 4194 exists. Any exception also
		/// yields true, which makes UpdateInternalValues push the tags.
		/// </summary>
		public bool AlwaysUpdate()
		{
			try
			{
				VcaConfiguration config = new VcaConfiguration(BufferedConfiguration);
				CalibCameraOrientation ori = (CalibCameraOrientation)config.GetTag(4096);
				CalibCameraSurrounding sur = (CalibCameraSurrounding)config.GetTag(4098);
				CalibCameraFocalLength foc = (CalibCameraFocalLength)config.GetTag(4130);
				VcaConfigTag ip = config.GetTag(4194);
				VcaConfigTag overlay = config.GetTag(4197);

				return (ori == null || ori.RollAngleInfo == 0 || ori.TiltAngleInfo == 0) && overlay != null ||
						(foc == null || foc.Info == 0) && ip != null;
			}
			catch (Exception ex)
			{
				Log("VcaPluginControl: AlwaysUpdate Exception: " + ex.Message);
			}
			return true;
		}

		/// <summary>
		/// Sets the option.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		///   <c>true</c> if [successful]; otherwise, <c>false</c>.
		/// </returns>
		public bool SetOption(string key, string value, bool init = false)
		{
			// InOption is non-null only while Widget applies this key. The finally block clears it
			// even when Widget throws. The method returns false when Widget is null or throws.
			m_inOption = key;
			Log("VcaPluginControl: SetOption(" + key + ", " + value + ")");

			try
			{
				if (Widget != null)
				{
					return Widget.SetOption(key, value);
				}
			}
			catch (Exception ex)
			{
				Log("VcaPluginControl: SetOption Exception: " + ex.Message);
			}
			finally
			{
				m_inOption = null;
			}


			return false;
		}

		/// <summary>
		/// Goes through Configuration, so the buffer is refreshed from Widget as a side effect.
		/// </summary>
		public bool HasTag(uint tag)
		{
			var config = new VcaConfiguration(Configuration);
			return config.GetTag(tag) != null;
		}

		/// <summary>
		/// Returns the live video's value only when one exists, the key is not X, Y or Z, and the
		/// value is non-empty. Every other case, exceptions included, yields "".
		/// </summary>
		public string GetOption(string key)
		{
			try
			{
				if (m_liveVideo != null && m_liveVideo.Vca.Config != null && !locationParameter.Contains(key))
				{
					string value = m_liveVideo.Vca.Config.GetOption(key);
					if (value != null && value != "")
					{
						return value;
					}
				}
			}
			catch (Exception ex)
			{
				Log("VcaPluginControl: GetOption Exception: " + ex.Message);
			}
			return "";
		}

		internal event Action<bool> editModeChanged;

		/// <summary>
		/// Edit mode is effective only while AlwaysDisabled is false. Both setters raise
		/// editModeChanged with that combined value. The double-click handler checks the raw
		/// m_editMode instead.
		/// </summary>
		public bool EditMode
		{
			get
			{
				return m_editMode && !m_alwaysDisabled;
			}
			set
			{
				Log("VcaPluginControl: Set EditMode");

				m_editMode = value;
				editModeChanged?.Invoke(!m_alwaysDisabled && m_editMode);
			}
		}

		public bool AlwaysDisabled
		{
			get
			{
				return m_alwaysDisabled;
			}
			set
			{
				Log("VcaPluginControl: Set AlwaysDisabled: " + value.ToString());

				m_alwaysDisabled = value;
				editModeChanged?.Invoke(!m_alwaysDisabled && m_editMode);
			}
		}

		public void DownloadConfiguration()
		{
			Widget?.Download();
		}

		public bool EditPossible
		{
			get
			{
				return m_editPossible;
			}
			set
			{
				m_editPossible = value;
			}
		}

		public int VideoWidth
		{
			get { return m_videoWidth; }
			set { m_videoWidth = value; }
		}

		public int VideoHeight
		{
			get { return m_videoHeight; }
			set { m_videoHeight = value; }
		}

		public void Reset()
		{
			Log("VcaPluginControl: Reset()");

			m_liveVideo?.Vca.Reset();
		}

		#endregion

		#region User Interface

		/// <summary>
		/// Defaults to 16:9 for HD devices and 4:3 otherwise. A device value, when present,
		/// supplies two 16-bit values at byte offsets 2 and 4, which are divided. For example, 16
		/// and 9 give about 1.78. A null array or a zero second value keeps the default.
		/// </summary>
		private Double AspectRatio
		{
			get
			{
				Double Aspect = Device.Capabilities.IsHD ? (Double)16 / (Double)9 : (Double)4 / (Double)3;
				byte[] source = ((RcpPlusValue)Device.GetDeviceValue(DEF.VID_AspectRatio)).GetByteArray(0);
				double x, y;
				if (source == null)
					return Aspect;
				x = ConvertArray.ToInt16(source, 2);
				y = ConvertArray.ToInt16(source, 4);

				if (y == 0)
					return Aspect;

				Aspect = x/y;

				return Aspect;
			}
		}

		/// <summary>
		/// With no width set, the medium preset height is used. Otherwise the height is derived as
		/// width / aspect and replaces VideoHeight when VideoHeight is 0 or larger. For example,
		/// width 640 at 4:3 gives 480: with VideoHeight 500 the result is 480, and with VideoHeight
		/// 400 it stays 400.
		/// </summary>
		private int GetVideoHeight()
		{
			int retVal = VideoHeight;

			if (VideoWidth == 0)
			{
				retVal = Device.Capabilities.IsHD ? LiveVideo.ControlSize16x9Medium.Height : LiveVideo.ControlSize4x3Medium.Height;
			}
			else
			{
				// If there is a configured aspect ratio, the height may become smaller than we want it to be.
				int height = (int)(VideoWidth / (double)AspectRatio);

				if (retVal == 0 || height < VideoHeight)
				{
					retVal = height;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Mirrors GetVideoHeight. For example, VideoHeight 360 at 16:9 gives 640, which is used
		/// when VideoWidth is 0 or larger than 640.
		/// </summary>
		private int GetVideoWidth()
		{
			int retVal = VideoWidth;

			if (VideoHeight == 0)
			{
				retVal = Device.Capabilities.IsHD ? LiveVideo.ControlSize16x9Medium.Width : LiveVideo.ControlSize4x3Medium.Width;
			}
			else
			{
				// If there is a configured aspect ratio, the width may become smaller than we want it to be.
				int width = (int)(VideoHeight * AspectRatio);
				if (retVal == 0 || width < VideoWidth)
				{
					retVal = width;
				}
			}

			return retVal;
		}
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
		}
		protected override void OnInvalidated(InvalidateEventArgs e)
		{
			base.OnInvalidated(e);
		}

		/// <summary>
		/// Horizontal gap between the property panel and the video.
		/// </summary>
		int spaceVideo = WinUtil.REM_1;

		/// <summary>
		/// Sizes the control so that it holds the panel and the fitted video side by side.
		/// </summary>
		internal void UpdateSize()
		{
			this.SuspendLayout();

			var heightPropPanel = m_propertyPanel != null ? m_propertyPanel.Height : PluginDefaultPropertyPanelHeight;
			var widthPropPanel = m_propertyPanel != null ? m_propertyPanel.Width : PluginDefaultPropertyPanelWidth;

			// With a parent and a panel, the requested video height becomes the panel height minus
			// one toolbar row and the gap. The requested width is cleared.
			if (Parent != null && m_propertyPanel != null)
			{
				m_videoWidth = 0;
				m_videoHeight = m_propertyPanel.Height - WinUtil.REM_3_0 - spaceVideo;
			}

			if (m_liveVideo != null)
			{
				// Available video width: the parent width minus panel and gap. Without a parent,
				// VideoWidth is used.
				var width = (Parent != null) ? Parent.Width - (widthPropPanel + spaceVideo) : VideoWidth;

				// Inside a TableLayoutPanel, the width is instead the sum of the spanned columns
				// minus this control's padding, margin, panel and gap. If anything fails, the
				// parent-width value is kept.
				if (Parent != null && Parent is TableLayoutPanel)
				{
					var tableLayout = Parent as TableLayoutPanel;
					try
					{
						var position = tableLayout.GetCellPosition(this);
						var span = tableLayout.GetColumnSpan(this);
						var sum = 0;
						for (int i = position.Column; i < position.Column + span; i++)
						{
							sum += tableLayout.GetColumnWidths()[i];

						}
						width = sum;
						width -= Padding.Left + Padding.Right + Margin.Left + Margin.Right;
						width -= widthPropPanel + spaceVideo;
					}
					catch { }
				}

				m_liveVideo.Control.Location = new Point(widthPropPanel + spaceVideo, 0);
				int maxheight = 0;

				FormsDynTabPage dynTabPage = null;

				// The height limit comes from the active tab page minus REM(15). With no such page
				// it stays 0 when passed to FitSize.
				if (FormsDynTabPage.ActivePage != null)
				{
					dynTabPage = FormsDynTabPage.ActivePage;
					if (dynTabPage != null)
					{
						if (dynTabPage.TabPage != null)
						{
							maxheight = dynTabPage.TabPage.Height - WinUtil.REM(15);
						}
					}
				}

				LiveVideoTools.FitSize(m_liveVideo, width, maxheight);

				// From here on, widthPropPanel holds the total width: panel, gap and video.
				widthPropPanel += m_liveVideo.Control.Width + spaceVideo;

				int height = m_liveVideo.Control.Height + (m_videoButtons != null ? m_videoButtons.Height : 0);

				if (height > heightPropPanel)
					heightPropPanel = height;
			}

			// With the panel hidden, the control shrinks to the video plus its buttons and a
			// REM(5) margin. Without a video, the requested size is used.
			if (m_propertyPanel != null && !m_propertyPanel.Visible)
			{
				heightPropPanel = m_liveVideo != null ? m_liveVideo.Control.Height + WinUtil.REM(5) + (m_videoButtons != null ? m_videoButtons.Height : 0) : VideoHeight;
				widthPropPanel = m_liveVideo != null ? m_liveVideo.Control.Width : VideoWidth;
			}

			Size = new Size(widthPropPanel, heightPropPanel);

			FormsDynTabPage tabPage = (m_parent != null ? m_parent.Info.IDynParentControl : null) as FormsDynTabPage;

			// Scrolling to this control is blocked only while the pending layout is applied.
			if (tabPage != null)
				tabPage.TabPage.PreventScrollToControl = true;

			this.ResumeLayout();

			s_lastHeight = heightPropPanel;

			if (tabPage != null)
				tabPage.TabPage.PreventScrollToControl = false;
		}

		/// <summary>
		/// Keeps the buttons docked under the video with the same width. It does nothing while
		/// re-entered, without a plugin, or while the plugin is frozen. The finally block clears
		/// the guard and restores scrolling on every return path.
		/// </summary>
		private void UpdateButtonsLocation(object sender, EventArgs e)
		{
			if (updating || m_parent == null || m_parent.State == ControlState.Freeze)
				return;

			updating = true;

			var tabpage = m_parent.Info.IDynParentControl as FormsDynTabPage;
			try
			{

				if (tabpage != null)
					tabpage.TabPage.PreventScrollToControl = true;

				if (m_liveVideo == null || m_liveVideo.Control == null || m_videoButtons == null)
					return;

				m_videoButtons.Dock = DockStyle.None;
				m_videoButtons.Anchor = AnchorStyles.Left | AnchorStyles.Top;

				// When the video is hosted elsewhere, such as in the single video dialog, the
				// buttons are left alone.
				if (m_liveVideo.Control.Parent != this) // not floating and not in a dialog
				{
					updating = false;
					return;
				}

				if (!this.Controls.Contains(m_videoButtons))
					this.Controls.Add(m_videoButtons);

				m_videoButtons.Location = new Point(m_liveVideo.Control.Location.X, m_liveVideo.Control.Bottom);
				m_videoButtons.Width = m_liveVideo.Control.Width;

				m_videoButtons.SetMinimumSize(new Size(m_liveVideo.Control.Width, WinUtil.REM_3_0));

				bool showstates = false;

				// States are shown only for a DataSource target profile whose global VCA pages
				// value for this device is "true", compared case-insensitively.
				if (Camera.Lock.TargetProfile == FunctionLock.ProfileType.DataSource)
				{
					IResourceView selectedView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
					ArrayList devices = new ArrayList();
					devices.Add(Device);

					string profile = DynLayoutTools.GPV_globalVcaPages(devices, selectedView, "");
					showstates = profile.ToLower() == bool.TrueString.ToLower();
				}

				m_videoButtons.SetModes(showstates, true, true, m_videoButtons.Recording, m_videoButtons.Export, m_videoButtons.Delete, m_videoButtons.OpenFile);
				m_videoButtons.BringToFront();
			}
			finally
			{
				updating = false;
				if (tabpage != null)
					tabpage.TabPage.PreventScrollToControl = false;
			}
			
		}

		/// <summary>
		/// Freezing detaches the video's events and passes the video to the cache under the camera
		/// ID. Unfreezing calls InitLiveVideo, which asks the cache again, and then rebinds the
		/// buttons to the video it returns.
		/// </summary>
		public void Freeze(bool on)
		{
			if (m_freeze == on) return;

			m_freeze = on;

			if (on)
			{
				RemoveLiveVideoEvents();
				LiveVideoCache.Instnace.Cache(this, m_liveVideo, Camera.ID);
			}
			else
			{
				InitLiveVideo();
				m_videoButtons?.SetVideoControl(m_liveVideo);
			}

			m_videoButtons?.Freeze(on);
		}

		/// <summary>
		/// Only acts on a change of state. Activating builds the panel, video and buttons before
		/// Widget connects. Deactivating releases Widget, removes the panel and closes any dialog.
		/// </summary>
		public void Activate(bool activate)
		{
			Log("VcaPluginControl: Activate(" + activate.ToString() + ")");

			if (m_active == activate)
				return;

			m_active = activate;

			if (m_active)
			{
				CreateVCAConfiguration();
				Widget.Connect(Camera);
			}
			else
			{
				Widget.Release();
				RemovePropertyPanel();
				if (m_dialog != null)
					m_dialog.Close();
				m_dialog = null;
			}
		}

		private string tr(string text)
		{
			return Translator.Translate("VCA", text);
		}

		/// <summary>
		/// Removes the handlers first, so repeated calls never subscribe twice.
		/// </summary>
		private void AddLiveVideoEvents()
		{
			RemoveLiveVideoEvents();

			var video = m_liveVideo;
			if (video == null)
				return;

			if (video.Control != null)
			{
				video.Control.SizeChanged += UpdateButtonsLocation;
				video.Control.LocationChanged += UpdateButtonsLocation;
			}
			video.Vca.removePropertyPanel += RemovePropertyPanel;
			video.Vca.vcaStateChanged += Widget.OnConnectionStateChanged;
			video.doubleClicked += m_liveVideo_doubleClicked;
			video.videoStatusChanged += OnVideoStatusChanged;
			video.playbackChanged += Video_playbackChanged;
		}

		private void RemoveLiveVideoEvents()
		{
			var video = m_liveVideo;
			if (video == null)
				return;
			if (video.Control != null)
			{
				video.Control.SizeChanged -= UpdateButtonsLocation;
				video.Control.LocationChanged -= UpdateButtonsLocation;
			}
			video.Vca.removePropertyPanel -= RemovePropertyPanel;
			video.Vca.vcaStateChanged -= Widget.OnConnectionStateChanged;
			video.doubleClicked -= m_liveVideo_doubleClicked;
			video.videoStatusChanged -= OnVideoStatusChanged;
			video.playbackChanged -= Video_playbackChanged;
		}

		private void Video_playbackChanged(bool obj)
		{
			m_videoButtons?.SetPlaybackActive(obj);
		}

		private void RemoveButtonsEvents()
		{
			if (m_videoButtons == null)
				return;

			m_videoButtons.onAction -= M_videoButtons_onAction;
		}

		/// <summary>
		/// Removes the handler first, so repeated calls never subscribe twice.
		/// </summary>
		private void AddButtonsEvents()
		{
			RemoveButtonsEvents();

			if (m_videoButtons == null)
				return;

			m_videoButtons.onAction += M_videoButtons_onAction;
		}

		/// <summary>
		/// Returns early when the video is already hosted here. Otherwise it asks the cache for a
		/// video matching this owner, device, camera and stream. When none is found, it creates one
		/// from the monitor encoder setting: VDB gives a LiveVideo and JPEG gives a SnapshotView,
		/// sized by GetVideoWidth and GetVideoHeight. A cached video keeps its size.
		/// </summary>
		private void InitLiveVideo()
		{
			if (m_liveVideo != null && m_liveVideo.Control != null && m_liveVideo.Control.Parent == this)
				return;

			var video = LiveVideoCache.Instnace.Get(this, Device, Camera.ID, Stream);

			if (video == null)
			{
				MonitorEncoder encoder = Settings.Settings.MonitorEncoder;
				switch (encoder)
				{
					case MonitorEncoder.VDB:
						video = new LiveVideo(m_parent.Info.Sync, m_parent.Info.IDynParentControl.IResourceView.Targets.FirstCamera(), m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig);
						break;
					case MonitorEncoder.JPEG:
						video = new SnapshotView(m_parent.Info.Sync, m_parent.Info.IDynParentControl.IResourceView.Targets.FirstCamera());
						break;
				}

				video.Control.Size = new Size(GetVideoWidth(), GetVideoHeight());
			}
			m_liveVideo = video;

			video.FreezeWithVCA = false;

			video.Vca.SetPluginID(0);

			// Places the video right of the panel plus the gap, or at the gap alone when no panel
			// exists.
			int leftValue = spaceVideo;
			if (m_propertyPanel != null)
				leftValue += m_propertyPanel.Right;

			video.Control.Location = new Point(leftValue, 0);
			video.Control.Dock = DockStyle.None;
			video.Vca.SupportVcaConfig = true;
			video.OverlayMode = OverlayModeEnum.OverlayCamera;
			video.Vca.VcaDisplayModes = VcaDisplayModes.AllVcaDisplayModes;
			video.Control.BackColor = Color.FromArgb(247, 246, 242);
			video.Control.TabIndex = 2;
			video.ContextMenuEnabled = false;
			if (video is LiveVideo)
				((LiveVideo)video).EnableInWinPTZ = false;
			video.Control.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			if (video.Control.Parent != this)
				Controls.Add(video.Control);
			AddLiveVideoEvents();
		}

		/// <summary>
		/// Creates the buttons once, or again after they are disposed, below the video. Finally it
		/// copies the video's stream into Stream, so later cache lookups and Stream reads use it.
		/// </summary>
		private void InitVideoButtons()
		{
			if (m_liveVideo == null) return;
			if (m_videoButtons == null || m_videoButtons.IsDisposed)
			{
				m_videoButtons = new VideoButtons(m_liveVideo, () => { return this.Camera; });
				m_videoButtons.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                m_videoButtons.Location = new Point(m_liveVideo.Control.Location.X, m_liveVideo.Control.Bottom);
				m_videoButtons.Width = m_liveVideo.Control.Width;

				m_videoButtons.SetMinimumSize(new Size(m_liveVideo.Control.Width, WinUtil.REM_3_0));
			}

			m_videoButtons.SetPlaybackActive(!m_liveVideo.FreezeFrame);

			if (m_videoButtons.Parent != this)
				Controls.Add(m_videoButtons);

			m_videoButtons.SetVideoControl(m_liveVideo);

			AddButtonsEvents();

			UpdateButtonsLocation(m_liveVideo, new EventArgs());

			Stream = m_liveVideo.Stream;
		}

		/// <summary>
		/// Resizes the panel only when its width differs, and that resize does not by itself count
		/// as a change. It returns true when the control is shorter than the panel or the video is
		/// not at the panel's right edge plus the gap.
		/// </summary>
		internal bool UpdatePropertyPanelSize(PropertyPanel pp, Size targetSize)
		{
			bool changed = false;
			if (targetSize.Width != pp.Width)
			{
				pp.Size = targetSize;
			}

			changed |= Height < pp.Size.Height;
			changed |= (m_liveVideo.Control.Left != pp.Right + spaceVideo);
			
			return changed;
		}

		/// <summary>
		/// The order matters: the panel comes first because InitLiveVideo places the video by the
		/// panel's Right, and the buttons come after the video because they need it. Nothing
		/// happens without a plugin or while the plugin is frozen.
		/// </summary>
		public void CreateVCAConfiguration()
		{
			if (m_parent == null || m_parent.State == ControlState.Freeze)
				return;

			SuspendLayout();

			PropertyPanel panel = m_propertyPanel;
			if (panel == null)
			{
				panel = RecreatePropertyPanel();
			}
			// This replaces the EditMode-based visibility set in RecreatePropertyPanel; only the
			// tab page count decides it here.
			panel.Visible = m_tabPage > 0;

			
			InitLiveVideo();
			InitVideoButtons();

			// Check if our layout should be updated.
			bool doUpdate = (Height < (m_liveVideo.Control.Height + m_videoButtons.Height));
			doUpdate |= UpdatePropertyPanelSize(panel, Widget.GetSizeFromPlugin());
			
			if (doUpdate)
			{
				UpdateSize();
			}

			Log("VCA1: this.Size " + Size.Width + " " + Size.Height);
			
			if (m_dialog != null)
				m_dialog.SetVideoControl(Widget.LiveVideo.Control);

			ResumeLayout();

		}

		internal PropertyPanel PropertyPanel { get { return m_propertyPanel; } }

		/// <summary>
		/// The new panel is transparent, anchored top-left, sized to the defaults and brought to
		/// the front. It is visible only in edit mode with a tab page above 0. The old panel is
		/// disposed first.
		/// </summary>
		public PropertyPanel RecreatePropertyPanel()
		{
			RemovePropertyPanel();

			// Create new panel
			PropertyPanel panel = new PropertyPanel();
			Log("VCA1: Create Property Panel " + panel?.ToString());
			panel.BackColor = Color.FromArgb(0, 0, 0, 0);
			panel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			panel.Visible = EditMode && m_tabPage > 0;
			panel.Location = new Point(0, 0);
			panel.Size = new Size(PluginDefaultPropertyPanelWidth, PluginDefaultPropertyPanelHeight);
			panel.TabIndex = 3;
			panel.Enabled = true;
			panel.configurationChanged += m_propertyPanel_configurationChanged;
			panel.elementChanged += m_propertyPanel_elementChanged;
			panel.selectionChanged += m_propertyPanel_selectionChanged;

			Controls.Add(panel);

			panel.BringToFront();

			m_propertyPanel = panel;
			return panel;
		}

		/// <summary>
		/// Unsubscribes, disposes and detaches the panel. It also runs when the live video raises
		/// removePropertyPanel. The VCA panel handle is cleared even when no panel existed.
		/// </summary>
		internal void RemovePropertyPanel()
		{
			if (m_propertyPanel != null)
			{
				m_propertyPanel.configurationChanged -= m_propertyPanel_configurationChanged;
				m_propertyPanel.elementChanged -= m_propertyPanel_elementChanged;
				m_propertyPanel.selectionChanged -= m_propertyPanel_selectionChanged;
				Log("VCA1: Remove Property Panel " + m_propertyPanel?.ToString());
				m_propertyPanel.Dispose();
				if (Controls.Contains(m_propertyPanel)) Controls.Remove(m_propertyPanel);
			}
			m_propertyPanel = null;

			if (m_liveVideo != null)
			{
				m_liveVideo.Vca.PropertyPanel = System.IntPtr.Zero;
			}
		}
        #endregion

		#region Events

		void m_propertyPanel_configurationChanged(bool valueChanged)
		{
			if (vcaConfigurationChanged != null)
				vcaConfigurationChanged(valueChanged);
		}

		void m_propertyPanel_elementChanged()
		{
			if (vcaElementChanged != null)
				vcaElementChanged();
		}

		/// <summary>
		/// Type 0 means nothing is selected. While an element is selected, double-clicks on the
		/// video are ignored.
		/// </summary>
		void m_propertyPanel_selectionChanged(int id, int type)
		{
			if (type == 0) m_elementSelected = false;
			else m_elementSelected = true;
		}

		/// <summary>
		/// Widget changes and property panel changes raise the same public events.
		/// </summary>
		void OnVcaConfigurationChanged(bool valueChanged)
		{
			if (vcaConfigurationChanged != null)
				vcaConfigurationChanged(valueChanged);
		}

		void OnVcaElementChanged()
		{
			if (vcaElementChanged != null)
				vcaElementChanged();
		}

		#endregion

		#region Video Control
		/// <summary>
		/// BeginInvoke posts UpdateSize to the control's thread, where it runs after this handler
		/// returns, once live video is reported.
		/// </summary>
		private void OnVideoStatusChanged(ILiveVideo source, Ixdalin.VideoSDK.AxCameoLib._ICameoEvents_VideoStatusEvent e)
		{
			if (e.status == VideoStatusEnum.LiveVideo)
			{
				BeginInvoke(new Action(UpdateSize));
			}
		}

		/// <summary>
		/// Opens only when the video is hosted in this control. The buttons move into the dialog,
		/// and the size and location handlers are detached so they are not laid out under a video
		/// this control no longer holds.
		/// </summary>
		public void openSingleLiveVideoDialog()
		{
			m_elementSelected = false;

			if (Widget.LiveVideo == null || Widget.LiveVideo.Control == null)
				return;

			if (Widget.LiveVideo.Control.Parent == this)
			{
				m_dialog = new SingleVideoDialog(true, Widget.LiveVideo);
				m_dialog.FormClosed += DialogClosed;
				m_dialog.fullScreenModeChanged += SetButtonSatusFromDialog;

                m_dialog.ShowPlayerNavigation(m_videoButtons);  // Show buttons in dialog

				m_dialog.Show();

				m_liveVideo.Control.SizeChanged -= UpdateButtonsLocation;
				m_liveVideo.Control.LocationChanged -= UpdateButtonsLocation;
			}
		}

		public void closeSingleLiveVideoDialog()
		{
			if (m_dialog != null)
			{
				m_dialog.Close();
				m_dialog = null;
			}
		}

		/// <summary>
		/// Ignored while an element is selected, in raw edit mode, or within 200 ms of the last
		/// handled double-click. For example, handled at t=0, a second double-click at t=150 ms is
		/// dropped. Only handled clicks update the timestamp.
		/// </summary>
		void m_liveVideo_doubleClicked()
		{
			if (m_elementSelected)
				return;
			if ((DateTime.Now - m_lastDoubleClick).TotalMilliseconds <= 200)
				return;
			if (m_editMode)
				return;

			if (m_dialog != null)
				m_dialog.OnDoubleClick();
			else
				openSingleLiveVideoDialog();

			m_lastDoubleClick = DateTime.Now;
		}

		/// <summary>
		/// Takes the buttons back and re-attaches the handlers so the buttons sit under the video
		/// again, then relays out. In every case it unfreezes the frame and refreshes the button
		/// states.
		/// </summary>
		void DialogClosed(object sender, FormClosedEventArgs e)
		{
			if (m_dialog != null)
			{
				m_dialog.FormClosed -= DialogClosed;
				m_dialog.fullScreenModeChanged -= SetButtonSatusFromDialog;
				m_dialog = null;

				if (m_videoButtons != null)
				{
					m_videoButtons.Anchor = AnchorStyles.Top | AnchorStyles.Left;
					Controls.Add(m_videoButtons);
				}

				if (m_liveVideo != null && m_liveVideo.Control != null)
				{
					m_liveVideo.Control.SizeChanged += UpdateButtonsLocation;
					m_liveVideo.Control.LocationChanged += UpdateButtonsLocation;
					UpdateButtonsLocation(m_liveVideo.Control, EventArgs.Empty);
				}

				UpdateSize();
			}

			m_dialog = null;

			if (m_liveVideo != null && m_liveVideo.FreezeFrame)
				m_liveVideo.FreezeFrame = false;

			SetButtonSatusFromDialog();
		}

		/// <summary>
		/// The dialog state is true only for a borderless dialog. The video counts as floating
		/// whenever this control does not host it.
		/// </summary>
		void SetButtonSatusFromDialog()
		{
			bool dialog = m_dialog != null && m_dialog.FormBorderStyle == FormBorderStyle.None;
			bool floating = Widget.LiveVideo.Control.Parent != this;
			m_videoButtons.SetVideoState(dialog, floating);
		}

		#endregion

		public event ConfigChanged vcaConfigurationChanged;
		public event ElementChanged vcaElementChanged;
		public event ErrorState errorState;

		/// <summary>
		/// The shared height is reset on every call, before the disposed check. The cache
		/// notification and Widget release happen only on the first call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			s_lastHeight = 320;
			if (m_disposed)
				return;

			m_disposed = true;

			LiveVideoCache.Instnace.OnOwnerDisposed(this, m_liveVideo);

			Widget.Release();

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Designer generated code

		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// VCAPluginControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Name = "VCAPluginControl";
			this.Size = new System.Drawing.Size(200, s_lastHeight);
			this.MinimumSize = new System.Drawing.Size(200, s_lastHeight);
			this.ResumeLayout(false);
		}
		#endregion

        #region ControlExtensions

        /// <summary>
        /// Returns the new freeze state.
        /// </summary>
        public bool ToggleFreeze()
        {
            this.Widget.LiveVideo.FreezeFrame = !this.Widget.LiveVideo.FreezeFrame;
            return this.Widget.LiveVideo.FreezeFrame;
        }

        /// <summary>
        /// Returns true after attempting to open the dialog, even when the video was not hosted
        /// here and nothing opened. Returns false after closing it.
        /// </summary>
        public bool ToggleEnlarge()
        {
            if (m_dialog == null)
            {
                this.openSingleLiveVideoDialog();
                return true;
            }
            else
            {
                this.closeSingleLiveVideoDialog();
                return false;
            }
        }
        #endregion
    }
}
