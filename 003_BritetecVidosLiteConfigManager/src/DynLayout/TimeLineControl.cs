/*
 * Embeds a video SDK timeline with time, speed and error labels in a panel, and drives replay of a
 * camera's recordings next to its live video. Loading a recording first tears down live video. It
 * then connects in one of three ways: an RTSP tunnel followed by the device, the device or
 * storage-manager system device directly, or a recording file. The device result builds the data
 * stream, playback controller, timeline line and a recording search, whose handlers set the track
 * state, recording start, end and zoom. Play, step, seek and button handlers share m_speed and
 * m_mode, and each user action goes through OnControlEvent, which sets the live video freeze
 * before notifying valueChanged. Disconnect and DisposeObjects undo the connection and return the
 * mode to live video.
 */
using Ixdalin.VideoSDK;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.AxCameoLib;
using Ixdalin.VideoSDK.CameoLib;
using Ixdalin.VideoSDK.Device;
using Ixdalin.VideoSDK.Live;
using Ixdalin.VideoSDK.MediaDatabase;
using Ixdalin.VideoSDK.Timeline;
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class TimeLineControl : Panel
    {
        /// <summary>
        /// Raised by OnControlEvent just before and just after it writes the live video's
        /// FreezeFrame; the bool is the freeze value being applied, followed by the status and the
        /// event that caused it.
        /// </summary>
        public Action<bool, TLStatus, TLControlEventArgs> beforeFreeze;
        public Action<bool, TLStatus, TLControlEventArgs> afterFreeze;

        /// <summary>
        /// Becomes Recording only after the device connector succeeds and returns to LiveVideo in
        /// DisposeObjects; play, seek, zoom and step reach the SDK only in Recording mode.
        /// </summary>
        private TLModeEn m_mode;
        /// <summary>
        /// Playback speed in hundredths: 100 is normal forward play, negative values play backward,
        /// 0 is paused; IsPlaying and the Play flag of every status are m_speed != 0.
        /// </summary>
        private int m_speed;
        /// <summary>
        /// Forward or Backward while a step button is held, None after release; carried in every
        /// TLStatus.
        /// </summary>
        private TLBackFwStatusEn m_backFwStatus;
        /// <summary>
        /// Written only through Expanded; the play/pause button does nothing while this is false.
        /// </summary>
        private bool m_expanded;
        private int[] ControlHeight;
        private Ixdalin.VideoSDK.Timeline.TLPanel m_timeline;
        private Ixdalin.VideoSDK.DataStream m_videoStream;
        private Ixdalin.VideoSDK.AxCameoLib.AxCameo m_display;
        private Ixdalin.VideoSDK.MediaDatabase.PlaybackController m_playbackController;
        private Label m_currentTimeStart;
        private Label m_currentSpeed;
        private Label m_errorLabel;
        private DynImageButtonControl m_buttonFastBackward;
        private DynImageButtonControl m_buttonBackward;
        private DynImageButtonControl m_buttonPlayPause;
        private DynImageButtonControl m_buttonForward;
        private DynImageButtonControl m_buttonFastForward;
        private DynImageButtonControl m_buttonTimeLine;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("TimeLineControl", text);
        }

        /// <summary>
        /// The playback buttons belong to the video button bar; the timeline takes over their
        /// events. Step buttons step while held, the fast buttons double the speed per click.
        /// </summary>
        public TimeLineControl(Britetec.VidosLite.ConfigManager.Controls.LiveVideo liveVideo, Britetec.VidosLite.ConfigManager.Resources.Devices.ISubDevice camera,
            DynImageButtonControl buttonBackward, DynImageButtonControl buttonForward, DynImageButtonControl buttonFastBackward,
            DynImageButtonControl buttonFastForward, DynImageButtonControl buttonPlayPause, DynImageButtonControl buttonTimeLine)
        {
            // The cast yields null for a sub-device that is not a Camera, and LoadRecording then
            // returns before connecting anything.
            m_camera = camera as Britetec.VidosLite.ConfigManager.Resources.Devices.Camera;
            m_buttonBackward = buttonBackward;
            m_buttonForward = buttonForward;
            m_buttonFastBackward = buttonFastBackward;
            m_buttonFastForward = buttonFastForward;
            m_buttonPlayPause = buttonPlayPause;
            m_buttonTimeLine = buttonTimeLine;
            // Step buttons use MouseDown and MouseUp rather than Click so that a held button keeps
            // stepping through the step timer until release.
            m_buttonBackward.MouseDown += ButtonBackward_MouseDown;
            m_buttonBackward.MouseUp += ButtonBackward_MouseUp;
            m_buttonForward.MouseDown += ButtonForward_MouseDown;
            m_buttonForward.MouseUp += ButtonForward_MouseUp;
            m_buttonFastBackward.Click += Fastback_Click;
            m_buttonFastForward.Click += Fastforward_Click;
            // The timeline button gets no handler here; it is kept so SetInvisible can collapse
            // and disable it.
            m_buttonPlayPause.Click += ButtonPlayPause_Click;

            m_currentTimeStart = new Label() { AutoSize = true };
            m_currentSpeed = new Label() { AutoSize = true };
            m_errorLabel = new Label() { AutoSize = true, ForeColor = System.Drawing.Color.Red };
            FlowLayoutPanel labels = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            labels.Controls.Add(m_currentTimeStart);
            labels.Controls.Add(m_currentSpeed);
            labels.Controls.Add(m_errorLabel);

            m_timeline = new Ixdalin.VideoSDK.Timeline.TLPanel() { Dock = DockStyle.Fill };
            m_timeline.SteppingStarted += M_timeline_SteppingStarted;
            m_timeline.StepPerformed += M_timeline_StepPerformed;
            m_timeline.SeekPerformed += M_timeline_SeekPerformed;
            m_timeline.MouseDown += M_timeline_MouseDown;
            m_timeline.MouseUp += M_timeline_MouseUp;
            // The Fill timeline is added before the Top labels so WinForms docks the labels first
            // and the timeline fills only the space left below them.
            Controls.Add(m_timeline);
            Controls.Add(labels);
            Height = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM(8.0);

            // The 100 ms timer polls until the cameo and the playback controller agree on the
            // time; the 300 ms step timer widens the step while a step button is held.
            m_timer = new System.Windows.Forms.Timer() { Interval = 100 };
            m_timer.Tick += PlaybackTimer;
            m_steptimer = new System.Windows.Forms.Timer() { Interval = 300 };
            m_steptimer.Tick += StepTimer;

            // Two connectors: the RTSP one opens the replay tunnel, the other connects the device
            // or file that provides the media database; each reports to its own ConnectResult
            // handler.
            m_deviceConnectorRtsp = new DeviceConnectorClass();
            m_deviceConnectorRtsp.ConnectResult += RtspDeviceConnector_ConnectResult;
            m_deviceConnector = new DeviceConnectorClass();
            m_deviceConnector.ConnectResult += DeviceConnector_ConnectResult;

            // Start and end begin at the sentinel tick value so the search and looping code can
            // tell an unknown recording time from a real one.
            m_recordingStart = new Time64Class() { UTC = new DateTime(Time64UninitializedTicks) };
            m_recordingEnd = new Time64Class() { UTC = new DateTime(Time64UninitializedTicks) };
            // Replay buttons and timeline stay disabled until a recording is being loaded.
            RecControlsEnabled = false;
            SetLiveVideo(liveVideo);
        }

        bool isFileRecording()
        {
            // Any recording line above 9 is treated as a file recording: ConnectDeviceConnector
            // then connects m_recordingFile instead of a URL, playback loops at the end and the
            // finished search zooms to the file's span.
            return m_recordingLine > 9;
        }

        private static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.LiveVideo | LoggingCategory.VCA, msg);
        }

        private void Error(string msg, string msgUI)
        {
            // A null UI text empties the error label, but the detailed text is still logged as an
            // error.
            ErrorMessage = msgUI;
            CmLog.Log(LoggingType.Error, msg);
        }

        /// <summary>
        /// Timeline object used to define the currently displayed timeline
        /// Provided by the video sdk
        /// </summary>
        public Ixdalin.VideoSDK.Timeline.TLPanel Timeline
        {
            get
            {
                return m_timeline;
            }
        }

        /// <summary>
        /// Networkstream used for replaying recordings (Rtsp tunnel)
        /// </summary>
        public Ixdalin.VideoSDK.DataStream DataStream
        {
            get
            {
                return m_videoStream;
            }

            set
            {
                m_videoStream = value;
            }
        }

        public bool CameraTrainerSpecials { set => m_ctspecial = value; }
        /// <summary>
        /// True for forward and backward play alike; only speed 0 counts as stopped.
        /// </summary>
        public bool IsPlaying { get => m_speed != 0; }
        public TrackSearchStatus TrackStatus { get => m_trackSearchStatus; }
        public Ixdalin.VideoSDK.AxCameoLib.AxCameo Display { set => m_display = value; }

        /// <summary>
        /// Enable Controls for manual recording(currently only used for mob)
        /// </summary>
        public bool RecControlsEnabled
        {
            set
            {
                // Timeline selection is switched off whatever the value; the play/pause and
                // timeline buttons are not changed here.
                m_timeline.Enabled = value;
                m_timeline.EnableSelection = false;
                m_buttonFastBackward.Enabled = value;
                m_buttonFastForward.Enabled = value;
                m_buttonBackward.Enabled = value;
                m_buttonForward.Enabled = value;
            }
        }

        public uint RecordingStream
        {
            get
            {
                // The line set by the last LoadRecording call; 0 until one has been made.
                return m_recordingLine;
            }

        }

        public void SetInvisible()
        {
            // Height 0 as well as Visible false; while expanded, PerformClick raises the timeline
            // button's Click before the button is disabled so it cannot be used again.
            alwaysInvisible = true;
            Visible = false;
            Height = 0;
            if (m_expanded)
            {
                m_buttonTimeLine.PerformClick();
            }
            m_buttonTimeLine.Enabled = false;
        }

        public TLModeEn Mode
        {
            get
            {
                return m_mode;
            }
        }

        public bool Expanded
        {
            get
            {
                return m_expanded;
            }
            set
            {
                // Collapsing while a recording is shown returns to live video.
                if (m_expanded && !value && m_mode == TLModeEn.Recording)
                {
                    ConnectLiveVideo();
                }
                m_expanded = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return m_errorLabel.Text;
            }

            private set
            {
                // Every change also raises the error event, including null when a message is
                // cleared.
                m_errorLabel.Text = value;
                error?.Invoke(value);
            }
        }

        public event Action<TLControlEventArgs> valueChanged;

        public event Action<int> playbackSpeedChanged;

        public event Action<string> error;

        public void Play(int speed, bool force = false)
        {
            Log("Play " + speed.ToString());
            // Nothing happens when the speed is unchanged unless force is set, which
            // SetTrackAvailable uses to refresh the buttons after the mode changed.
            if (m_speed != speed || force)
            {
                m_speed = speed;
                if (speed == 0)
                {
                    m_currentSpeed.Text = string.Empty;
                }
                else
                {
                    // Shown as a multiple of normal speed: 200 gives "2.00x".
                    m_currentSpeed.Text = string.Format("{0:0.00}x", m_speed / 100);
                }

                bool active = (m_mode == TLModeEn.Recording);
                if (active)
                {
                    Log("Timeline playback speed: " + m_speed.ToString());
                    Timeline.Play(m_speed);
                }

                // Outside Recording mode all four buttons are disabled. Paused in Recording mode,
                // the step buttons are on and the fast buttons off; while playing it is the
                // reverse, and fast forward goes off at 1600, fast backward at -1600.
                m_buttonFastForward.Enabled = active && (m_speed != 0) && (m_speed < 1600);
                m_buttonFastBackward.Enabled = active && (m_speed != 0) && (m_speed > -1600);

                m_buttonForward.Enabled = active && (m_speed == 0);
                m_buttonBackward.Enabled = active && (m_speed == 0);

                playbackSpeedChanged?.Invoke(m_speed);
                // OnControlEvent always ends with the live video unfrozen here: a nonzero speed
                // makes status.Play true, and a zero speed is tagged Recording, which never
                // freezes.
                OnControlEvent(new TLControlEventArgs(m_speed != 0 ? ControlEn.LiveVideo : ControlEn.Recording,
                     ControlActionEn.Click, GetStatus()));
            }
        }

        /// <summary>
        /// Ignored outside Recording mode; reported as a timeline MouseUp, which freezes the live
        /// video while paused.
        /// </summary>
        public void Seek(Time64 time)
        {
            if (m_mode == TLModeEn.Recording)
            {
                Log("Timeline seek: " + time.UTC.ToString());
                Timeline.Seek(time.UTC);
                OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseUp, GetStatus()));
            }
        }

        /// <summary>
        /// Ignored outside Recording mode, so the zoom from RecSearchSession_Progress applies only
        /// to a connected recording.
        /// </summary>
        public void Zoom(ITimeInterval interval)
        {
            if (m_mode == TLModeEn.Recording)
            {
                Log("Timeline zoom: " + interval.ToString());
                Timeline.Zoom = interval;
            }
        }

        #region track handling

        /// <summary>
        /// Called once per connection from the first search result; in Recording mode it reports a
        /// Recording MouseUp and, when paused, forces Play(0) so the buttons match the now active
        /// Recording mode.
        /// </summary>
        public void SetTrackAvailable()
        {
            if (m_mode == TLModeEn.Recording)
            {
                OnControlEvent(new TLControlEventArgs(ControlEn.Recording, ControlActionEn.MouseUp, GetStatus()));
                if (m_speed == 0)
                {
                    Play(0, true);
                }
            }
            ErrorMessage = null;
        }
        #endregion

        /// <summary>
        /// Nonzero only when a storage manager supplied the camera's track ID; it then replaces the
        /// recording line as the searched track.
        /// </summary>
        private uint m_trackid = 0;
        private uint m_recordingLine = 0;
        private string m_recordingFile = "";
        /// <summary>
        /// Tick count that marks a start or end time as not yet known; search results and the loop
        /// check compare against it.
        /// </summary>
        private const long Time64UninitializedTicks = 599264352000000000;

        private RcppTools.Url m_url;

        /// <summary>
        /// Disconnect also drops the live video and any replay connection; the poll timer is
        /// stopped afterwards.
        /// </summary>
        public void Cleanup()
        {
            Disconnect();
            m_timer.Stop();
        }

        public void Freeze(bool freeze)
        {
            // While frozen, OnControlEvent drops every event, so neither the live video freeze nor
            // valueChanged is touched. Freezing sets m_speed to 100 directly, without Play, so
            // labels and buttons keep their state, and the VCA state handler is detached.
            // Unfreezing only clears the flag.
            ErrorMessage = null;

            m_freeze = freeze;
            if (freeze)
            {
                m_speed = 100;
                if (m_liveVideo != null)
                {
                    m_liveVideo.Vca.vcaStateChanged -= LiveVideo_vcaStateChanged;
                }
            }
        }

        private DeviceConnector m_deviceConnectorRtsp;
        private DeviceConnector m_deviceConnector;
        private DeviceProxy m_deviceProxyRtsp;
        private DeviceProxy m_deviceProxy;
        private MediaDatabase m_mediaDatabase;
        private MediaSession m_mediaSession;
        /// <summary>
        /// Set once the device connector succeeds and cleared by DisconnectDeviceProxy;
        /// LoadRecording starts a connection only while it is false.
        /// </summary>
        private bool m_cameoConnected = false;
        /// <summary>
        /// Counts reloads after lost stream connections; reset to 0 when the RTSP tunnel connects.
        /// </summary>
        private int m_rtspConnectionRetryCount = 0;

        private Britetec.VidosLite.ConfigManager.Controls.LiveVideo m_liveVideo;
        private Britetec.VidosLite.ConfigManager.Resources.Devices.Camera m_camera;

        private bool m_freeze = false;
        private bool m_ctspecial;

        private bool alwaysInvisible;
        /// <summary>
        /// 1 frozen, 0 running, -1 no live video at the moment a recording was last requested; a
        /// later LiveVideo event freezes the live video unless this is 0.
        /// </summary>
        private int m_lastLiveVideoFreezeState = -1;
        /// <summary>
        /// True until a recording result with a known start arrives; the zoom after a finished
        /// search waits for it.
        /// </summary>
        private bool m_firstRecordingResult;
        private Time64 m_recordingStart;
        private Time64 m_recordingEnd;

        void OnValueResponseEvent(string id, object val, ValueOptions vo)
        {
            // A failed value response hides the control; BeginInvoke needs a window handle, so
            // before one exists the hide is deferred to HandleCreated.
            if (vo.Error)
            {
                // hide myself
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(SetInvisible));
                }
                else
                {
                    HandleCreated += OnHandleCreated;
                }
            }
        }

        void OnHandleCreated(object sender, EventArgs e)
        {
            // Unsubscribing first makes the deferred hide run only once.
            HandleCreated -= OnHandleCreated;
            BeginInvoke(new Action(SetInvisible));
        }

        private void OnControlEvent(TLControlEventArgs controlEventArgs)
        {
            // While frozen by Freeze(true), events are dropped entirely, including the
            // valueChanged notification.
            if (m_freeze)
                return;

            // any mousedown on recording or live video must load/activate live video or recording
            // any mouseup on replay-controls will disable live video, vca and overlays
            if (controlEventArgs.Action == ControlActionEn.MouseDown)
            {
                if (controlEventArgs.Control == ControlEn.LiveVideo)
                {
                    if (!m_ctspecial)
                    {
                        m_liveVideo.HasRecording = false;
                    }
                    ConnectLiveVideo();
                }
                else if (controlEventArgs.Control == ControlEn.Recording)
                {
                    // remember freeze state, because replay freeze is controlled
                    // by live video freeze state
                    if (m_liveVideo != null)
                        m_lastLiveVideoFreezeState = m_liveVideo.FreezeFrame ? 1 : 0;
                    else
                        m_lastLiveVideoFreezeState = -1;
                    LoadRecording();
                }
            }

            // Taken after any connect or load above, so the status already shows the new mode.
            TLStatus status = GetStatus();

            // explicitly freeze/unfreeze live video
            if (m_liveVideo != null && status != null)
            {
                // Timeline and None freeze only on MouseUp; Recording never freezes; LiveVideo
                // freezes unless the live video was running when the recording was requested;
                // other controls such as Step keep true. Example: a timeline MouseDown while
                // paused sets false, the MouseUp sets true.
                bool fzlive = true;
                if (controlEventArgs.Control == ControlEn.Timeline)
                {
                    fzlive = controlEventArgs.Action == ControlActionEn.MouseUp;
                }
                else if (controlEventArgs.Control == ControlEn.None)
                {
                    fzlive = controlEventArgs.Action == ControlActionEn.MouseUp;
                }
                else if (controlEventArgs.Control == ControlEn.Recording)
                {
                    fzlive = false;
                }
                else if (controlEventArgs.Control == ControlEn.LiveVideo)
                {
                    fzlive = m_lastLiveVideoFreezeState != 0;
                }

                // playing can only be started from playback mode (not from live video)
                fzlive = fzlive && !status.Play;

                beforeFreeze?.Invoke(fzlive, status, controlEventArgs);
                m_liveVideo.FreezeFrame = fzlive;
                afterFreeze?.Invoke(fzlive, status, controlEventArgs);
            }

            // notify observer AFTER freezing live video
            valueChanged?.Invoke(controlEventArgs);
        }

        public void SetLiveVideo(Britetec.VidosLite.ConfigManager.Controls.LiveVideo liveVideo)
        {
            // A null argument leaves the previous live video and display in place.
            if (liveVideo == null)
                return;

            m_liveVideo = liveVideo;
            m_display = liveVideo.Display;

            // no freeze frame when track changes
            liveVideo.FreezeWithVCA = false;
            // A frozen live video starts the speed at 0, so the play button then starts playback
            // at 100.
            m_speed = liveVideo.FreezeFrame ? 0 : 100;
        }

        /// <summary>
        /// Signed step count: -1 or +1 when a step button goes down, growing by one in that
        /// direction on each step timer tick.
        /// </summary>
        private int m_step = 0;

        private void M_timeline_SteppingStarted()
        {
            OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseDown, GetStatus()));
        }

        private void M_timeline_StepPerformed()
        {
            // Reported only once the cameo time has caught up with the playback controller;
            // otherwise no MouseUp follows for this step.
            if (CheckAndDisplayTime())
            {
                OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseUp, GetStatus()));
            }
        }

        private void M_timeline_SeekPerformed(Time64 time)
        {
        }

        public TLStatus GetStatus()
        {
            // A new snapshot each call; it does not follow later changes of mode or speed.
            return new TLStatus(m_mode, m_speed != 0, m_backFwStatus);
        }
        /// <summary>
        /// Set on timeline MouseDown and cleared once its MouseUp is reported; if the times were
        /// out of sync at MouseUp, PlaybackTimer reports it later.
        /// </summary>
        private bool m_timelineclicked = false;

        public enum TrackSearchStatus { Unknown, Searching, Found, NotFound }
        /// <summary>
        /// Unknown without a connection, Searching after the search starts, Found with the first
        /// result.
        /// </summary>
        private TrackSearchStatus m_trackSearchStatus = TrackSearchStatus.Unknown;

        /// <summary>
        /// Copy of the live video VCA configuration taken by Disconnect and written back by
        /// RestoreConfig after live video reconnects.
        /// </summary>
        private VcaConfiguration vcaConfigBackup = null;
        private bool initialized = false;
        /// <summary>
        /// Reset by Disconnect so the first search result of each connection calls
        /// SetTrackAvailable exactly once.
        /// </summary>
        private bool firstTrack = true;

        private void M_timeline_MouseDown(object sender, MouseEventArgs e)
        {
            m_timelineclicked = true;
            // A timeline MouseDown unfreezes the live video in OnControlEvent; the flag lets
            // PlaybackTimer send the matching MouseUp if the display lags.
            OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseDown, GetStatus()));
        }

        private void M_timeline_MouseUp(object sender, MouseEventArgs e)
        {
            if (CheckAndDisplayTime())
            {
                m_timelineclicked = false;
                OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseUp, GetStatus()));
            }
        }

        private void SetStep()
        {
            // Outside Recording mode the step count is only logged nowhere and ignored; in it, a
            // count of -3 steps three back from the current position.
            if (m_mode == TLModeEn.Recording)
            {
                Log("Timeline steps: " + m_step);
                Timeline.Step(m_step);
            }
        }

        private void ButtonBackward_MouseDown(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.Backward;
            m_step = -1;
            // Steps once right away and starts the step timer only while paused; while playing
            // only the status changes.
            if (m_speed == 0)
            {
                SetStep();
                m_steptimer.Start();
            }
        }

        private void ButtonBackward_MouseUp(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.None;
            // The step count keeps its last value until the next press resets it to -1 or +1.
            if (m_speed == 0)
            {
                m_steptimer.Stop();
            }
        }

        private void ButtonPlayPause_Click(object sender, EventArgs e)
        {
            if (m_expanded)
            {
                // Paused means this click starts playback at 100; otherwise it pauses. Pausing
                // sets the live video's FreezeWithVCA, starting playback clears it.
                bool playclicked = m_speed == 0;
                m_liveVideo.FreezeWithVCA = !playclicked;
                Play(playclicked ? 100 : 0);
            }
        }

        private void ButtonForward_MouseDown(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.Forward;
            m_step = +1;
            if (m_speed == 0)
            {
                SetStep();
                m_steptimer.Start();
            }
            // In the mode enum's default value a Step MouseDown is reported here, with a matching
            // MouseUp on release while paused.
            if (m_mode == default(TLModeEn))
            {
                OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseDown, GetStatus()));
            }
        }

        private void ButtonForward_MouseUp(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.None;
            if (m_speed == 0)
            {
                m_steptimer.Stop();
                if (m_mode == default(TLModeEn))
                {
                    OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseUp, GetStatus()));
                }
            }
        }

        private void Fastforward_Click(object sender, EventArgs e)
        {
            // Doubles a forward speed: 100, 200, 400, 800, 1600, where Play disables the button;
            // from pause or backward play it restarts at 100.
            if (m_speed > 0)
            {
                Play(m_speed * 2);
            }
            else
            {
                Play(100);
            }
        }

        private void Fastback_Click(object sender, EventArgs e)
        {
            // Mirror of fast forward: -100, -200 and so on down to -1600; from pause or forward
            // play it restarts at -100.
            if (m_speed < 0)
            {
                Play(m_speed * 2);
            }
            else
            {
                Play(-100);
            }
        }

        /// <summary>
        /// tests wether or not the current display time of the playbackController == current time of cameo
        /// </summary>
        /// <returns>Time is synchron between cameo and playbackController</returns>
        private bool CheckAndDisplayTime()
        {
            // Without a live display nothing is compared and the time label is left as it is.
            if (m_display == null || m_display.IsDisposed)
                return false;
            Time64 playbackTime = m_playbackController?.GetCurrentDisplayTime();
            DateTime? time1 = playbackTime?.UTC;
            DateTime? time2 = m_display?.CameoInformation?.Time;
            // Fails when either time is missing, since subtracting a null DateTime? gives null and
            // the pattern does not match; otherwise times under one second apart count as in sync,
            // e.g. 12:00:00.4 and 12:00:00.9.
            bool result = time1 - time2 is TimeSpan diff && diff.Duration().TotalSeconds < 1;

            // Shows the cameo time in local time, or empties the label when the cameo has none.
            m_currentTimeStart.Text = time2?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            return result;
        }
        System.Windows.Forms.Timer m_timer;
        System.Windows.Forms.Timer m_steptimer;

        private bool newStyle = true;

        private void PlaybackTimer(Object myObject, EventArgs myEventArgs)
        {
            // Runs every 100 ms after PlaybackController_PlaybackTime starts it, until the times
            // agree; then any pending timeline MouseUp is reported and polling stops.
            if (CheckAndDisplayTime())
            {
                if (m_timelineclicked)
                {
                    m_timelineclicked = false;
                    OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseUp, GetStatus()));
                }
                m_timer.Stop();
            }
        }

        private void StepTimer(Object myObject, EventArgs myEventArgs)
        {
            // Each tick moves one further in the held direction, -1 to -2 to -3, so a held button
            // steps farther every 300 ms.
            m_step = m_step > 0 ? m_step + 1 : m_step - 1;
            System.Diagnostics.Trace.WriteLine("Step:" + m_step);
            SetStep();
        }

        private void PlaybackController_PlaybackTime(Time64 CurrentPlaybackTime)
        {
            // Polling starts only while paused and out of sync.
            if (!CheckAndDisplayTime() && m_speed == 0)
            {
                m_timer.Start();
            }
            // File recordings loop once the start is known: when playback reaches 100 ms before
            // the end, it seeks back to the start. Example: start 10:00:00 and end 10:05:00 seek
            // back from 10:04:59.9 on.
            if (isFileRecording())
            {
                var sharedT = m_recordingStart.UTC;
                if (sharedT.Ticks != Time64UninitializedTicks)
                {
                    sharedT = CurrentPlaybackTime.UTC;
                    if (sharedT.CompareTo(m_recordingEnd.UTC.AddMilliseconds(-100)) >= 0)
                    {
                        Timeline.PlaybackControler.Seek(m_recordingStart);
                    }
                }
            }
        }

        private void SetUrl(Resources.Devices.IDevice device)
        {
            // A device without HttpUrl leaves m_url null; otherwise the URL takes the user name
            // and secure password of the device URL.
            string httpUrl = device.HttpUrl;
            if (httpUrl == null)
            {
                m_url = null;
            }
            else
            {
                m_url = new RcppTools.Url(device.HttpUrl);

                m_url.Username = device.URL.Username;
                m_url.SecurePassword = device.URL.SecurePassword;
            }
        }

        /// <summary>
        /// load network recording for specific stream. must be already initialized due to
        /// possible block devices settings
        /// </summary>
        public void LoadRecording(uint stream)
        {
            m_recordingLine = stream;
            // An empty file name keeps the network path: isFileRecording depends only on the line.
            m_recordingFile = "";
            LoadRecording();
        }

        public void LoadRecording(String filename, uint stream)
        {
            m_recordingLine = stream;
            m_recordingFile = "file://" + filename;
            LoadRecording();
        }

        private void LoadRecording()
        {
            try
            {
                // Playback is stopped and everything torn down first, so each load starts from a
                // fresh connection.
                ErrorMessage = null;
                Play(0);
                Disconnect();

                // Camera tainer deals with camera without automatically acquired camera
                if (m_camera == null)
                {
                    return;
                }

                // Reset so that only the storage manager lookup below can set a track ID.
                m_trackid = 0;
                uint replay = 1;
                // set or reset url every time, replay, timeline, live video use same camera.

                SetUrl(m_camera.Device);

                if (!m_ctspecial)
                {
                    m_liveVideo.HasRecording = true;
                }

                if (m_liveVideo.SystemConfig != null)
                {

                    // For a storage manager the URL is switched to the system device, the camera
                    // is looked up by its device URL ID and camera ID, and when found its track ID
                    // is used and the device connects directly, without a tunnel.
                    if (m_liveVideo.SystemConfig.IsStorageManagerFamily)
                    {
                        SetUrl(m_liveVideo.SystemConfig.Device);
                        SCDevice scd = m_liveVideo.SystemConfig.GetDeviceByUrlID(m_camera.Device.URL.ID);
                        if (scd != null)
                        {
                            SCCamera sscam = scd.GetCamera(m_camera.ID);
                            System.Xml.XmlElement dbxml = scd.DbXML;
                            if (sscam != null && !m_cameoConnected)
                            {
                                m_trackid = sscam.TrackID;
                                RecControlsEnabled = true;
                                ConnectDeviceConnector();
                                return;
                            }
                        }
                    }
                }

                // Only http and https URLs go on to the tunnel or file path.
                if (m_url == null || (m_url.Protocol != "http" && m_url.Protocol != "https"))
                {
                    Error("Invalid URL", tr("Invalid URL or protocol"));
                    return;
                }

                RecControlsEnabled = true;

                // A file recording connects directly; a network recording opens the tunnel first
                // and connects the device from its result.
                if (!m_cameoConnected)
                {
                    if (isFileRecording())
                    {
                        ConnectDeviceConnector();
                        return;
                    }

                    StartReplay(replay);
                }

            }
            catch (Exception e)
            {
                // Any exception becomes the error message shown to the user.
                Error("Error", e.Message);
            }
        }

        void RestoreConfig()
        {
            // Nothing is written until Disconnect has taken a backup.
            if (m_liveVideo != null && vcaConfigBackup != null)
            {
                m_liveVideo.Vca.ExternalConfiguration = vcaConfigBackup.Buffer;
            }
        }

        private void LiveVideo_vcaStateChanged(VcaConfigStates state)
        {
            Log("Timeline.StateChanged: " + state.ToString());
            if (state == VcaConfigStates.Idle)
            {
                // Goes straight to valueChanged, bypassing OnControlEvent and therefore its freeze
                // handling and the m_freeze check.
                valueChanged?.Invoke(new TLControlEventArgs(ControlEn.Recording, ControlActionEn.Change, new TLStatus(TLModeEn.Recording, IsPlaying, TLBackFwStatusEn.None)));
            }
        }

        private void ConnectLiveVideo()
        {
            // Disconnect takes the VCA backup before the live video is dropped, and RestoreConfig
            // writes it back only after Connect.
            Play(0);
            Disconnect();
            ErrorMessage = null;

            m_liveVideo?.Connect();
            RestoreConfig();
        }

        private void Disconnect()
        {
            // The backup is read from the live video, so it has to be taken before the live video
            // disconnects.
            if (m_liveVideo?.Vca.Config?.Configuration?.Buffer != null)
            {
                vcaConfigBackup = new VcaConfiguration(m_liveVideo.Vca.Config.Configuration.Buffer);
            }
            RecControlsEnabled = false;
            firstTrack = true;
            m_liveVideo?.Disconnect();

            // The proxies are closed only when the device connector had succeeded; a pending
            // tunnel alone is not disconnected here.
            if (m_cameoConnected)
            {
                DisconnectDeviceProxy();
                DisconnectRTSP();
            }

            DisposeObjects();
            // Cleared so the next device connect adds exactly one line.
            this.Timeline.Lines.Clear();
        }

        /// <summary>
        /// Opens the replay of the recording line through the device's RTSP tunnel; the device
        /// itself is connected once the tunnel stands.
        /// </summary>
        private void StartReplay(uint replay)
        {
            string format = m_ctspecial ? urlResultFormatCT : urlResultFormat;
            string progId = m_camera.Device.ProgID;
            m_url.Use(url => m_deviceConnectorRtsp.ConnectAsync(string.Format(format, url.TrimEnd('/'), 1, m_recordingLine, replay), progId));
        }

        /// <summary>
        /// Connects the recording source: the file of a file recording, otherwise the device (or
        /// the system device of a storage manager) for its media database.
        /// </summary>
        private void ConnectDeviceConnector()
        {
            string progId = m_camera.Device.ProgID;
            if (isFileRecording())
            {
                // The camera's ProgID is passed in both cases, also for a file.
                m_deviceConnector.ConnectAsync(m_recordingFile, progId);
            }
            else
            {
                m_url.Use(url => m_deviceConnector.ConnectAsync(url, progId));
            }
        }

        private void DeviceConnector_ConnectResult(ConnectResultEnum ConnectResult, string URL, DeviceProxy pDeviceProxy)
        {
            Log("DynTimeLineBase.DeviceConnectResult: " + ConnectResult.ToString());
            // Tunnelled counts as success here, unlike in the RTSP result handler.
            if (ConnectResult != ConnectResultEnum.Success && ConnectResult != ConnectResultEnum.Reconnected && ConnectResult != ConnectResultEnum.Tunnelled)
            {
                pDeviceProxy?.Disconnect();
                Error("DynTimeLineBase.ConnectResult: " + ConnectResult.ToString(), tr("Cannot connect"));
                return;
            }
            m_deviceProxy = pDeviceProxy;
            m_mediaDatabase = pDeviceProxy.MediaDatabase;
            m_cameoConnected = true;

            // The replay picture comes through the tunnel when there is one.
            DeviceProxy videoProxy = m_deviceProxyRtsp ?? m_deviceProxy;
            m_videoStream = videoProxy.VideoInputs[1].Stream;
            m_videoStream.ConnectionStateChanged += M_videoStream_ConnectionStateChanged;
            m_playbackController = new PlaybackController();
            m_playbackController.PlaybackTime += PlaybackController_PlaybackTime;
            Timeline.PlaybackControler = m_playbackController;
            m_display?.SetVideoStream(m_videoStream);
            m_mode = TLModeEn.Recording;

            // A storage manager keeps the camera under its track ID, a device under its line.
            int track = m_trackid != 0 ? (int)m_trackid : (int)m_recordingLine;
            TLTrackCollection tracks = new TLTrackCollection();
            tracks.Add(new TLTrack(m_mediaDatabase, track));
            Timeline.Lines.Add(new TLLine(m_camera.Name, tracks));

            m_trackSearchStatus = TrackSearchStatus.Searching;
            m_firstRecordingResult = true;
            m_recordingSearch = m_mediaDatabase.CreateSearchSession();
            m_recordingSearch.ResultAvailable += TrackSearchSession_ResultAvailable;
            // Two handlers per event: one keeps the track status, the other the recording start,
            // end, seek and zoom.
            m_recordingSearch.ResultAvailable += RecSearchSession_ResultAvailable;
            m_recordingSearch.Progress += RecSearchSession_Progress;
            m_recordingSearch.Progress += SearchSession_Progress;
            m_recordingSearch.AddIdentifierFilter(track);
            m_recordingSearch.AddEventFilter(EventTypeEnum.Recording);
            m_recordingSearch.Start(5000);
        }

        private SearchSession m_recordingSearch;

        private void TrackSearchSession_ResultAvailable(SearchTypeEnum Type, SearchResult pResult, SearchSession pSearchSession)
        {
            // The first result shows the track has recordings.
            m_trackSearchStatus = TrackSearchStatus.Found;
            // Only the first result calls SetTrackAvailable; later results only keep the status
            // Found.
            if (firstTrack)
            {
                firstTrack = false;
                SetTrackAvailable();
            }
        }

        private void DisconnectDeviceProxy()
        {
            try
            {
                // COM errors are only logged, so the fields are cleared even when the device is
                // already gone.
                m_deviceProxy?.Disconnect();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log("DynTimeLineBase.DisconnectDeviceProxy: " + ex.Message);
            }
            m_deviceProxy = null;
            m_cameoConnected = false;
        }

        private void DisconnectRTSP()
        {
            try
            {
                // Same as DisconnectDeviceProxy: a COM error is logged and the tunnel proxy is
                // cleared anyway.
                m_deviceProxyRtsp?.Disconnect();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log("DynTimeLineBase.DisconnectRTSP: " + ex.Message);
            }
            m_deviceProxyRtsp = null;
        }

        /// <summary>
        /// Drops the objects of the last recording: search, playback controller, stream and
        /// database; the timeline is back in live video mode.
        /// </summary>
        private void DisposeObjects()
        {
            if (m_recordingSearch != null)
            {
                m_recordingSearch.ResultAvailable -= TrackSearchSession_ResultAvailable;
                m_recordingSearch.ResultAvailable -= RecSearchSession_ResultAvailable;
                m_recordingSearch.Progress -= RecSearchSession_Progress;
                m_recordingSearch.Progress -= SearchSession_Progress;
                m_recordingSearch.Stop();
                m_recordingSearch = null;
            }
            if (m_playbackController != null)
            {
                m_playbackController.PlaybackTime -= PlaybackController_PlaybackTime;
                // The timeline's reference is cleared before the controller is disposed.
                Timeline.PlaybackControler = null;
                m_playbackController.Dispose();
                m_playbackController = null;
            }
            if (m_videoStream != null)
            {
                m_videoStream.ConnectionStateChanged -= M_videoStream_ConnectionStateChanged;
                m_videoStream = null;
            }
            m_mediaDatabase = null;
            m_trackSearchStatus = TrackSearchStatus.Unknown;
            m_mode = TLModeEn.LiveVideo;
        }

        /// <summary>
        /// The camera trainer format is the same query without vcd=1.
        /// </summary>
        private static string urlResultFormatCT = "{0}/rtsp_tunnel?rec={1}&line={2}&inst={3}";
        private static string urlResultFormat = "{0}/rtsp_tunnel?rec={1}&line={2}&inst={3}&vcd=1";

        private void RtspDeviceConnector_ConnectResult(ConnectResultEnum ConnectResult, string URL, DeviceProxy pDeviceProxy)
        {
            Log("DynTimeLineBase.ConnectResult: " + ConnectResult.ToString());
            // Only Success and Reconnected open the tunnel; on success the device is connected
            // next, and its result takes the picture from this proxy.
            if (ConnectResult == ConnectResultEnum.Success || ConnectResult == ConnectResultEnum.Reconnected)
            {
                m_deviceProxyRtsp = pDeviceProxy;
                m_rtspConnectionRetryCount = 0;

                ConnectDeviceConnector();
            }
            else
            {
                try
                {
                    // A COM error while closing the failed proxy is shown to the user with its
                    // message.
                    pDeviceProxy?.Disconnect();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Error("DynTimeLineBase.RtspDeviceConnector_ConnectResult: " + ex.Message, ex.Message);
                }
            }
        }

        private void SearchSession_Progress(int Progress, SearchSession pSearchSession)
        {
            // At 100 percent without any result the search reports that no tracks were found.
            if (m_trackSearchStatus != TrackSearchStatus.Found)
            {
                if (Progress == 100)
                    Error("DynTimeLineBase.TrackAvailable: No tracks found", tr("No tracks found"));
            }
        }

        private void RecSearchSession_ResultAvailable(SearchTypeEnum Type, SearchResult pResult, SearchSession pSearchSession)
        {
            if (pResult.EventType == EventTypeEnum.Recording)
            {
                // The start comes from the first result with a known start time; for a file the
                // timeline also seeks there.
                if (m_firstRecordingResult)
                {
                    m_recordingStart = pResult.StartTime;
                    if (m_recordingStart.UTC.Ticks != Time64UninitializedTicks)  //only True with Search for Recording Start and End events
                    {
                        m_firstRecordingResult = false;
                        if (isFileRecording())
                        {
                            Timeline.Seek(m_recordingStart.UTC);
                        }
                    }
                }
                // Updated by every recording result, so the last result received sets the end.
                m_recordingEnd = pResult.EndTime;
            }
        }

        private void RecSearchSession_Progress(int Progress, SearchSession pSearchSession)
        {
            if (Progress == 100 && !m_firstRecordingResult)
            {
                if (isFileRecording())
                {
                    Time64 startTime = new Time64Class();
                    Time64 endTime = new Time64Class();
                    // A margin of one fortieth of the span on each side: a recording from 10:00 to
                    // 10:40 zooms to 09:59 through 10:41.
                    var delta = (m_recordingEnd.UTC.Subtract(m_recordingStart.UTC)).Ticks / 40;
                    startTime.UTC = m_recordingStart.UTC.AddTicks(-delta);
                    endTime.UTC = m_recordingEnd.UTC.AddTicks(delta);
                    Zoom(new TimeInterval64(startTime, endTime));
                }
            }
        }

        private void M_videoStream_ConnectionStateChanged(DataStream pDataStream, ConnectResultEnum State)
        {
            if (State == ConnectResultEnum.ConnectionLost)
            {
                // A null UI text empties the error label while the log keeps the message.
                Error("Connection lost!", null);
                // The post-increment compares the old count, so counts 0, 1 and 2 reload and the
                // fourth loss does not; the count is reset only when the tunnel connects again.
                if (m_rtspConnectionRetryCount++ < 3)
                {
                    // try again
                    LoadRecording();
                }
            }
        }
    }

}
