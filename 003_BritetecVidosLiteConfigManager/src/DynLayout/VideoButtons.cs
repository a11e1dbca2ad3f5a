/*
 * Shows a strip of toggle icon buttons for a video view, split across left, centre and right flow
 * panels, and turns each click into an Actions value that it either handles itself or passes on
 * through onAction. The constructor makes one button for each Buttons value and places it using
 * the static targetPanel table. SetModes and the feature properties then decide which buttons and
 * extra controls are visible: a stream or recording combo box, ONVIF profile and protocol combo
 * boxes, and a recording-time box. UpdateSize then resizes the strip and positions the centre
 * panel. The timeline control is created lazily and is handed this strip's playback buttons, and
 * Cleanup detaches the handlers that SetVideoControl and CreateButton attach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;
using Ixdalin.VideoSDK.Live;
using Ixdalin.VideoSDK.MediaDatabase;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Per-button state is kept in m_buttons and m_toolTips, and both are keyed by the same button
    /// control objects. The static tables below map each button to its two actions and each action
    /// to its icon and tooltip.
    /// </summary>
    public class VideoButtons : UserControl
    {
        /// <summary>
        /// Filled with exactly three panels in the constructor. Cleanup empties it, after which
        /// layout methods that index it by TargetPanel throw KeyNotFoundException.
        /// </summary>
        private Dictionary<TargetPanel, FlowLayoutPanel> m_panels = new Dictionary<TargetPanel, FlowLayoutPanel>();
        /// <summary>
        /// After construction this holds one entry for every Buttons value. SetModes, SetWidth and
        /// GetItemsCount index it without checks.
        /// </summary>
        private Dictionary<Buttons, DynImageButtonControl> m_buttons = new Dictionary<Buttons, DynImageButtonControl>();
        /// <summary>
        /// UpdateToolTips replaces this dictionary with a new instance, so other code must not keep
        /// a reference to the old one.
        /// </summary>
        private Dictionary<DynImageButtonControl, ToolTip> m_toolTips = new Dictionary<DynImageButtonControl, ToolTip>();

        private TimeLineControl m_timeLineControl;
        /// <summary>
        /// Most features depend on this being a LiveVideo. SetModes masks every feature flag with
        /// that test, and SetVideoControl swaps the instance and moves its event subscriptions.
        /// </summary>
        private ILiveVideo m_liveVideo;
        /// <summary>
        /// Invoked on each use, so every method sees the sub-device current at that moment. Some
        /// call sites invoke it directly and therefore require it to be non-null.
        /// </summary>
        private Func<ISubDevice> m_subDevice;
        /// <summary>
        /// Holds either the .mp4 being recorded or the local recording file selected for playback,
        /// and an empty string means neither. RecordingOn starts only while it is empty, and Export
        /// and Delete work on this path.
        /// </summary>
        private string m_recordingfileName = "";
        /// <summary>
        /// Keeps the path to delete while Delete moves the combo selection, because that move runs
        /// Streamcombobox_valueChanged, which overwrites or clears m_recordingfileName.
        /// </summary>
        private string m_deletefileName = "";

        private DynComboBox m_streamcombobox;
        private TextBox m_recordingtime;
        private DateTime m_recordingStart = new DateTime();
        /// <summary>
        /// Combo ids from 11 upward mapped to recording file paths. TimeLineOn rebuilds it, and
        /// Streamcombobox_valueChanged reads it for ids above 10.
        /// </summary>
        private Dictionary<int, string> m_recordingFilesMap = new Dictionary<int, string>();
        internal DynComboBox m_comboBoxProfile;
        internal DynComboBox m_comboBoxProtocol;
        /// <summary>
        /// A new timer is made on each successful RecordingOn and ticks every 100 ms into OnTick,
        /// and RecordingOff stops it.
        /// </summary>
        private Timer m_timer;

        /// <summary>
        /// These seven flags are written only as the requested value ANDed with "m_liveVideo is
        /// LiveVideo" inside SetModes, so with any other ILiveVideo they all read back false.
        /// </summary>
        private bool m_ptz;
        private bool m_timeline;
        private bool m_streamSelector;
        private bool m_recording;
        private bool m_openFile = false;
        private bool m_export = false;
        private bool m_delete = false;

        /// <summary>
        /// Lower bound for the strip width, set through SetMinimumSize and enforced in UpdateSize
        /// after each size computation.
        /// </summary>
        private Size minSize = Size.Empty;

        /// <summary>
        /// Set once the centre panel has overlapped the right panel and never cleared in this
        /// class. From then on the centre panel stays left-aligned after the left panel's buttons,
        /// and neither UpdateSize nor OnSizeChanged recentres it.
        /// </summary>
        private bool forceLeft = false;

        /// <summary>
        /// These four buttons are visible only while the timeline control exists and is expanded.
        /// SetModes, SetWidth and ActivateTimeLine enforce this.
        /// </summary>
        public VideoButtons.Buttons[] PlaybackButtons = new Buttons[] { Buttons.BackEnd, Buttons.Back, Buttons.Forward, Buttons.ForwardEnd };

        /// <summary>
        /// Writes to both the live-video and VCA logging categories in one call.
        /// </summary>
        private static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.LiveVideo | LoggingCategory.VCA, msg);
        }

        /// <summary>
        /// Panels are built before the buttons because CreateButton adds each button to m_panels by
        /// its target panel. SetVideoControl runs last, after every button exists, because it
        /// resizes the strip through UpdateSize.
        /// </summary>
        public VideoButtons(ILiveVideo liveVideo, Func<ISubDevice> getSubDev)
        {
            m_liveVideo = liveVideo;
            m_subDevice = getSubDev;

            // Starts with one REM_3_0 cell per Buttons value, which is 14 × REM_3_0 wide and one
            // cell high. Setting Size here already raises OnSizeChanged, which is why that
            // override looks the centre panel up with TryGetValue.
            Size = MinimumSize = new System.Drawing.Size(Enum.GetValues(typeof(Buttons)).Length * WinUtil.REM_3_0, WinUtil.REM_3_0);
            MaximumSize = new Size(int.MaxValue, WinUtil.REM_3_0);

            // panel left
            var left = new FlowLayoutPanel();
            // Sized by how many buttons targetPanel assigns to it. That is 2 here, while the
            // centre gets 7 and the right gets 5.
            left.Size = new System.Drawing.Size(targetPanel.Count(x => x.Value == TargetPanel.Left) * WinUtil.REM_3_0, WinUtil.REM_3_0);
            left.Location = new Point(0, 0);
            left.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            left.FlowDirection = FlowDirection.LeftToRight;
            left.Padding = new Padding(0);
            left.Margin = new Padding(0);
            m_panels.Add(TargetPanel.Left, left);

            // panel center
            var center = new FlowLayoutPanel();
            center.Size = new System.Drawing.Size(targetPanel.Count(x => x.Value == TargetPanel.Center) * WinUtil.REM_3_0, WinUtil.REM_3_0);
            // Uses the initial width of 14 cells, so the centre panel of 7 cells starts at x = (14
            // − 7) × REM_3_0 / 2, that is 3.5 cells with integer division.
            center.Location = new Point((Width - center.Width) / 2, 0);
            center.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            center.FlowDirection = FlowDirection.LeftToRight;
            center.Padding = new Padding(0);
            center.Margin = new Padding(0);
            m_panels.Add(TargetPanel.Center, center);

            // panel right
            var right = new FlowLayoutPanel();
            right.Size = new System.Drawing.Size(targetPanel.Count(x => x.Value == TargetPanel.Right) * WinUtil.REM_3_0, WinUtil.REM_3_0);
            // Placed at the right edge, 5 cells from it. AnchorStyles.Right keeps it there as the
            // strip widens, and UpdateSize re-places it after each resize.
            right.Location = new Point(Width - right.Width, 0);
            right.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            // Right-to-left flow puts the first control added on the far right. Buttons are added
            // in enum order, so Audio is rightmost, followed leftwards by PTZ, TimeLine, Delete
            // and Export, and combo boxes added later land left of Export.
            right.FlowDirection = FlowDirection.RightToLeft;
            right.Padding = new Padding(0);
            right.Margin = new Padding(0);
            m_panels.Add(TargetPanel.Right, right);


            // Every Buttons value must have an entry in defaultStates, targetPanel and icons
            // (through its default action), or CreateButton throws while constructing.
            foreach (Buttons b in Enum.GetValues(typeof(Buttons)))
            {
                CreateButton(b);
            }

            Controls.Add(m_panels[TargetPanel.Left]);
            Controls.Add(m_panels[TargetPanel.Center]);
            Controls.Add(m_panels[TargetPanel.Right]);

            // Called with the same object already stored, so it removes and re-adds the same
            // handlers, leaving one subscription each. If the video has no Vca it returns before
            // subscribing or calling UpdateSize.
            SetVideoControl(liveVideo);
        }

        /// <summary>
        /// Creates the timeline on first access. It can still return null when the video is not a
        /// LiveVideo, because CreateTimeLine then does nothing.
        /// </summary>
        internal TimeLineControl TimeLineControl
        {
            get
            {
                if (m_timeLineControl == null)
                    CreateTimeLine();
                return m_timeLineControl;
            }
        }

        /// <summary>
        /// Added to the strip height by UpdateSize, and counts only while the timeline is visible.
        /// </summary>
        private int TimeLineHeight
        {
            get
            {
                if (m_timeLineControl == null || !m_timeLineControl.Visible)
                    return 0;
                return m_timeLineControl.Height;
            }
        }
        static string tr(string text)
        {
            return Translator.Translate("VideoButtons", text);
        }


        /// <summary>
        /// Each button's panel comes from the targetPanel table, and SetModes and GetItemsCount
        /// iterate over these three values.
        /// </summary>
        enum TargetPanel
        {
            Left,
            Center,
            Right,
        }
        /// <summary>
        /// Numbering starts at 1, so default(Actions), the value the reverse icon lookups return
        /// when no icon matches, is not a named member and has no tooltip. StreamSwitch, Error and
        /// ErrorCleared are raised only from code, and Undefined marks "no action" in Button_Click.
        /// </summary>
        public enum Actions
        {
            SwitchToFloating = 1,
            SwitchToDocked,
            Maximize,
            SetStandardSize,
            FastBackward,
            Backward,
            Play,
            Pause,
            Forward,
            FastForward,

            AudioSwitchOn,
            AudioSwitchOff,
            StreamSwitch,
            TimeLineOn,
            TimeLineOff,
            ShowPTZ,
            RecordingOn,
            RecordingOff,
            Export,
            Delete,
            OpenFile,
            Error,
            ErrorCleared,
            Undefined
        }
        /// <summary>
        /// Looked up by action, usually after mapping a button's current icon text back to its
        /// action. Actions without an entry here, such as StreamSwitch or Error, leave the button's
        /// tooltip unchanged.
        /// </summary>
        private static Dictionary<Actions, string> iconsToolTips = new Dictionary<Actions, string>() {
            {Actions.SwitchToFloating   , tr("Detach from layout")},
            {Actions.SwitchToDocked     , tr("Dock in layout")},
            {Actions.Maximize           , tr("Full screen")},
            {Actions.SetStandardSize    , tr("Standard size")},
            {Actions.FastBackward       , "Fast backward"},
            {Actions.Backward           , "Single step backward"},
            {Actions.Play               , tr("Play")},
            {Actions.Pause              , tr("Pause") + "\r\n" + tr("Response depends on I-frame distance")},
            {Actions.Forward            , "Single step forward"},
            {Actions.FastForward        , "Fast forward"},

            {Actions.AudioSwitchOn      , tr("Enable audio")},
            {Actions.AudioSwitchOff     , tr("Disable audio")},
            {Actions.TimeLineOff             , tr("Hide timeline")},
            {Actions.TimeLineOn              , tr("Show timeline")},
            {Actions.ShowPTZ            , tr("PTZ control")},
            {Actions.OpenFile            , tr("Open exported video file")},
            {Actions.RecordingOff       , tr("Stop file recording")},
            {Actions.RecordingOn        , tr("Start file recording")},
            {Actions.Export             , tr("Export video recording file")},
            {Actions.Delete             , tr("Delete video recording file")},
        };
        /// <summary>
        /// The reverse lookups by IconText elsewhere in this class work only because every IconText
        /// in this table is distinct. Colors is null for all but the two recording icons, and
        /// CreateButton and Button_Click copy it onto the button.
        /// </summary>
        private static Dictionary<Actions, DynImageButton.Icon> icons = new Dictionary<Actions, DynImageButton.Icon>() {
            {Actions.SwitchToFloating   ,new DynImageButton.Icon(){ IconText = "\uE2C3", Colors = null}},
            {Actions.SwitchToDocked     ,new DynImageButton.Icon(){ IconText = "\uE176", Colors = null}},
            {Actions.Maximize           ,new DynImageButton.Icon(){ IconText = "\uE184", Colors = null}},
            {Actions.SetStandardSize    ,new DynImageButton.Icon(){ IconText = "\uE186", Colors = null}},
            {Actions.FastBackward       ,new DynImageButton.Icon(){ IconText = "\uE0A1", Colors = null}},
            {Actions.Backward           ,new DynImageButton.Icon(){ IconText = "\uE0A0", Colors = null}},
            {Actions.Play               ,new DynImageButton.Icon(){ IconText = "\uE20B", Colors = null}},
            {Actions.Pause              ,new DynImageButton.Icon(){ IconText = "\uE203", Colors = null}},
            {Actions.Forward            ,new DynImageButton.Icon(){ IconText = "\uE181", Colors = null}},
            {Actions.FastForward        ,new DynImageButton.Icon(){ IconText = "\uE182", Colors = null}},

            {Actions.RecordingOn        ,new DynImageButton.Icon(){ IconText = "\uE481", Colors = new Color[] { IxdalinColors2.IxdalinRed}}},
            {Actions.RecordingOff       ,new DynImageButton.Icon(){ IconText = "\uE482", Colors = new Color[] { IxdalinColors2.IxdalinRed }}},
            {Actions.Export             ,new DynImageButton.Icon(){ IconText = "\uE149", Colors = null}},
            {Actions.Delete             ,new DynImageButton.Icon(){ IconText = "\uE118", Colors = null}},
            {Actions.OpenFile           ,new DynImageButton.Icon(){ IconText = "\uE17D", Colors = null}},

            {Actions.AudioSwitchOn      ,new DynImageButton.Icon(){ IconText = "\uE2AC", Colors = null}},
            {Actions.AudioSwitchOff     ,new DynImageButton.Icon(){ IconText = "\uE2AD", Colors = null}},
            {Actions.TimeLineOff            ,new DynImageButton.Icon(){ IconText = "\uE40B", Colors = null}},
            {Actions.TimeLineOn              ,new DynImageButton.Icon(){ IconText = "\uE40C", Colors = null}},
            {Actions.ShowPTZ            ,new DynImageButton.Icon(){ IconText = "\uE144", Colors = null}},
        };
        /// <summary>
        /// Enum order is the order CreateButton adds buttons, and so the order they appear inside
        /// each flow panel.
        /// </summary>
        public enum Buttons
        {
            MaxMin,
            Resize,
            OpenFile,
            BackEnd,
            Back,
            PlayStop,
            Forward,
            ForwardEnd,
            Recording,
            Audio,
            PTZ,
            TimeLine,
            Delete,
            Export,
        }
        /// <summary>
        /// The action a button performs when a click leaves it checked, and the icon it shows
        /// before its first click and after Freeze. Audio starts on AudioSwitchOff, so its first
        /// click turns audio decoding off.
        /// </summary>
        private static Dictionary<Buttons, Actions> defaultStates = new Dictionary<Buttons, Actions>() {
            {Buttons.Resize     , Actions.SwitchToFloating },
            {Buttons.MaxMin     , Actions.Maximize },
            {Buttons.OpenFile   , Actions.OpenFile},
            {Buttons.BackEnd    , Actions.FastBackward },
            {Buttons.Back       , Actions.Backward },
            {Buttons.PlayStop   , Actions.Pause },
            {Buttons.Forward    , Actions.Forward },
            {Buttons.ForwardEnd , Actions.FastForward },
            {Buttons.Recording  , Actions.RecordingOn },
            {Buttons.Export     , Actions.Export },
            {Buttons.Delete     , Actions.Delete },
            {Buttons.PTZ        , Actions.ShowPTZ },
            {Buttons.TimeLine        , Actions.TimeLineOn },
            {Buttons.Audio      , Actions.AudioSwitchOff },
        };
        /// <summary>
        /// The action fired when a click unchecks a button, and the icon it shows while checked.
        /// OpenFile, the four playback buttons, Export, Delete and PTZ have the same entry here as
        /// in defaultStates, so they fire one action whichever state they are in.
        /// </summary>
        private static Dictionary<Buttons, Actions> alternateStates = new Dictionary<Buttons, Actions>() {
            {Buttons.Resize     , Actions.SwitchToDocked },
            {Buttons.MaxMin     , Actions.SetStandardSize },
            {Buttons.OpenFile   , Actions.OpenFile},
            {Buttons.BackEnd    , Actions.FastBackward },
            {Buttons.Back       , Actions.Backward },
            {Buttons.PlayStop   , Actions.Play },
            {Buttons.Forward    , Actions.Forward },
            {Buttons.ForwardEnd , Actions.FastForward },
            {Buttons.Recording  , Actions.RecordingOff },
            {Buttons.Export     , Actions.Export },
            {Buttons.Delete     , Actions.Delete },
            {Buttons.PTZ        , Actions.ShowPTZ },
            {Buttons.TimeLine        , Actions.TimeLineOff },
            {Buttons.Audio      , Actions.AudioSwitchOn },
        };
        /// <summary>
        /// Decides which flow panel each button lives in, and supplies the per-panel button counts
        /// used for the constructor sizes, SetModes and SetWidth.
        /// </summary>
        private static Dictionary<Buttons, TargetPanel> targetPanel = new Dictionary<Buttons, TargetPanel>() {
            {Buttons.Resize     , TargetPanel.Left },
            {Buttons.MaxMin     , TargetPanel.Left },
            {Buttons.OpenFile   , TargetPanel.Center},
            {Buttons.BackEnd    , TargetPanel.Center },
            {Buttons.Back       , TargetPanel.Center },
            {Buttons.PlayStop   , TargetPanel.Center },
            {Buttons.Forward    , TargetPanel.Center },
            {Buttons.ForwardEnd , TargetPanel.Center },
            {Buttons.Recording  , TargetPanel.Center },
            {Buttons.Export     , TargetPanel.Right },
            {Buttons.Delete     , TargetPanel.Right },
            {Buttons.PTZ        , TargetPanel.Right },
            {Buttons.TimeLine        , TargetPanel.Right },
            {Buttons.Audio      , TargetPanel.Right },
        };

        /// <summary>
        /// The MaxMin icon follows fullScreen and the Resize icon follows floating. The tooltip
        /// block below acts on b as left by the Resize lookup, and UpdateToolTips then rebuilds
        /// every ToolTip from the texts currently set.
        /// </summary>
        public void SetVideoState(bool fullScreen, bool floating)
        {
            DynImageButtonControl b;
            if (m_buttons.TryGetValue(Buttons.MaxMin, out b) && b != null)
                b.Icon = (fullScreen ? icons[Actions.SetStandardSize].IconText : icons[Actions.Maximize].IconText);
            if (m_buttons.TryGetValue(Buttons.Resize, out b) && b != null)
                b.Icon = (floating ? icons[Actions.SwitchToDocked].IconText : icons[Actions.SwitchToFloating].IconText);
            // TryGetValue sets b to null when Resize is missing, so this guard skips the tooltip
            // refresh in that case.
            if (b != null)
            {
                string toolTip = "";
                if (iconsToolTips.TryGetValue(
                        icons.FirstOrDefault(x => x.Value.IconText == b.Icon).Key, out toolTip))
                {
                    ToolTip tt;
                    if (m_toolTips.TryGetValue(b, out tt))
                    {
                        tt.SetToolTip(b, toolTip);
                    }
                }
            }
            UpdateToolTips();
        }
        /// <summary>
        /// A true argument shows the Pause icon, meaning playback is running. OnPlayback and
        /// Control_playbackSpeedChanged call it. The tooltip text is found by mapping the new icon
        /// text back to its action.
        /// </summary>
        public void SetPlaybackActive(bool active)
        {
            DynImageButtonControl b;
            if (m_buttons.TryGetValue(Buttons.PlayStop, out b))
            {
                b.Icon = (active ? icons[Actions.Pause].IconText : icons[Actions.Play].IconText);
                string toolTip = "";
                if (iconsToolTips.TryGetValue(
                        icons.FirstOrDefault(x => x.Value.IconText == b.Icon).Key, out toolTip))
                {
                    // Indexed without TryGetValue. Every button gets a tooltip entry in
                    // CreateButton, and UpdateToolTips keeps the same keys.
                    m_toolTips[b].SetToolTip(b, toolTip);
                }
            }
        }

        /// <summary>
        /// Also subscribed to LiveVideo.onDecodeAudioClicked in SetVideoControl. A true argument
        /// shows the AudioSwitchOff icon so that the next click disables audio.
        /// </summary>
        public void SetAudioActive(bool active)
        {
            DynImageButtonControl b;
            if (m_buttons.TryGetValue(Buttons.Audio, out b))
            {
                b.Icon = (active ? icons[Actions.AudioSwitchOff].IconText : icons[Actions.AudioSwitchOn].IconText);
                string toolTip = "";
                if (iconsToolTips.TryGetValue(
                        icons.FirstOrDefault(x => x.Value.IconText == b.Icon).Key, out toolTip))
                {
                    m_toolTips[b].SetToolTip(b, toolTip);
                }
            }
        }

        /// <summary>
        /// A true argument shows the RecordingOff icon. OnAction calls it after starting or
        /// stopping a file recording, and in the COMException path, so the icon tracks the real
        /// recording state.
        /// </summary>
        public void SetRecordingActive(bool active)
        {
            DynImageButtonControl b;
            if (m_buttons.TryGetValue(Buttons.Recording, out b))
            {
                b.Icon = (active ? icons[Actions.RecordingOff].IconText : icons[Actions.RecordingOn].IconText);
                string toolTip = "";
                if (iconsToolTips.TryGetValue(
                        icons.FirstOrDefault(x => x.Value.IconText == b.Icon).Key, out toolTip))
                {
                    m_toolTips[b].SetToolTip(b, toolTip);
                }
            }
        }
        /// <summary>
        /// Like the other feature setters, this passes the new value together with the current
        /// values of all other flags into SetModes. The stored value is therefore ANDed with the
        /// LiveVideo check and may read back false.
        /// </summary>
        public bool TimeLine
        {
            get
            {
                return m_timeline;
            }
            set
            {
                m_timeline = value;
                SetModes(PtzButton, value, StreamSelector, Recording, Export, Delete, OpenFile);
            }
        }
        public bool StreamSelector
        {
            get
            {
                return m_streamSelector;
            }
            set
            {
                m_streamSelector = value;
                SetModes(PtzButton, TimeLine, value, Recording, Export, Delete, OpenFile);
            }
        }

        public bool PtzButton
        {
            get
            {
                return m_ptz;
            }
            set
            {
                m_ptz = value;
                SetModes(value, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
                // Besides the button visibility set in SetModes, the PTZ state is pushed to the
                // LiveVideo.
                if (m_liveVideo != null && m_liveVideo is LiveVideo)
                    (m_liveVideo as LiveVideo).SetPtz(value);
            }
        }

        public bool Recording
        {
            get
            {
                return m_recording;
            }
            set
            {
                m_recording = value;
                SetModes(PtzButton, TimeLine, StreamSelector, value, Export, Delete, OpenFile);
            }
        }
        public bool OpenFile
        {
            get
            {
                return m_openFile;
            }
            set
            {
                m_openFile = value;
                SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, Delete, value);
            }
        }
        public bool Export
        {
            get
            {
                return m_export;
            }
            set
            {
                m_export = value;
                SetModes(PtzButton, TimeLine, StreamSelector, Recording, value, Delete, OpenFile);
            }
        }
        public bool Delete
        {
            get
            {
                return m_delete;
            }
            set
            {
                m_delete = value;
                SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, value, OpenFile);
            }
        }
        /// <summary>
        /// Stores each flag masked by the LiveVideo check, then for each panel sets button
        /// visibility, creates and shows the stream or ONVIF controls as needed, and resizes the
        /// panel. Finally it passes the total visible button count to UpdateSize so the strip width
        /// matches.
        /// </summary>
        public void SetModes(bool ptz, bool timeline, bool stream, bool recording, bool export, bool delete, bool openFile)
        {
            bool lvPlayback = (m_liveVideo is LiveVideo);
            m_ptz = (ptz && lvPlayback);
            m_timeline = (timeline && lvPlayback);
            m_streamSelector = (stream && lvPlayback);
            m_recording = (recording && lvPlayback);
            m_openFile = (openFile && lvPlayback);
            m_export = (export && lvPlayback);
            m_delete = (delete && lvPlayback);

            // The per-panel totals are summed at the end and handed to UpdateSize, which then
            // skips GetItemsCount.
            Dictionary<TargetPanel, int> numItemsInPanel = new Dictionary<TargetPanel, int>();

            foreach (TargetPanel panel in Enum.GetValues(typeof(TargetPanel)))
            {
                // The Count predicate sets each button's Visible as a side effect while counting
                // it. That makes this loop the place where visibility is actually applied.
                numItemsInPanel[panel] = targetPanel.Count(x =>
                 {
                     if (x.Value != panel)
                     {
                         return false;
                     }
                     else
                     {
                         //check whether button is visible or invisible depending on settings
                         if (PlaybackButtons.Contains(x.Key))
                         {
                             // Playback buttons follow the timeline state rather than any flag
                             // passed in.
                             m_buttons[x.Key].Visible = m_timeLineControl != null && m_timeLineControl.Expanded;
                             return m_buttons[x.Key].Visible;
                         }
                         else if (x.Key == Buttons.PTZ)
                         {
                             m_buttons[x.Key].Visible = m_ptz;
                             return m_ptz;
                         }
                         else if (x.Key == Buttons.TimeLine)
                         {
                             m_buttons[x.Key].Visible = m_timeline;
                             return m_timeline;
                         }
                         else if (x.Key == Buttons.Recording)
                         {
                             m_buttons[x.Key].Visible = m_recording;
                             return m_recording;
                         }
                         else if (x.Key == Buttons.Export)
                         {
                             m_buttons[x.Key].Visible = m_export;
                             return m_export;
                         }
                         else if (x.Key == Buttons.Delete)
                         {
                             m_buttons[x.Key].Visible = m_delete;
                             return m_delete;
                         }
                         else if (x.Key == Buttons.OpenFile)
                         {
                             m_buttons[x.Key].Visible = m_openFile;
                             return m_openFile;
                         }
                         else if (x.Key == Buttons.Audio)
                         {
                             // The audio button needs no flag; it shows whenever the video is a
                             // LiveVideo.
                             m_buttons[x.Key].Visible = lvPlayback;
                             return lvPlayback;
                         }
                         // MaxMin, Resize and PlayStop reach this point. Their Visible property is
                         // never changed here, and they always count as one cell.
                         return true;
                     }
                 });


                // This device check runs inside the panel loop, so it runs three times. The null
                // checks on the combo boxes stop the controls from being created more than once.
                ISubDevice sd = m_subDevice?.Invoke();
                if (sd != null && sd.Device != null && sd.Device.DeviceClassType == DeviceClassType.Onvif)
                {
                    // ONVIF devices get profile and protocol combo boxes instead of the numbered
                    // stream list. CreateOnvifControls may call SetModes again, but by then
                    // m_comboBoxProfile is assigned, so the nested call does not create them
                    // again.
                    if (stream && m_comboBoxProfile == null && lvPlayback)
                    {
                        CreateOnvifControls();
                    }
                    if (m_comboBoxProfile != null)
                    {
                        // Visibility follows the stream argument as passed, not the
                        // LiveVideo-masked m_streamSelector field.
                        m_comboBoxProfile.Visible = stream;
                        m_comboBoxProtocol.Visible = stream;
                    }
                }
                else
                {
                    if (stream && m_streamcombobox == null && lvPlayback)
                    {
                        CreateStreamControl();
                    }
                    if (m_streamcombobox != null)
                    {
                        m_streamcombobox.Visible = stream;
                    }

                    // In the non-ONVIF path the recording-time box is always created. Its text is
                    // cleared here, and it is shown only while recording is requested.
                    if (m_recordingtime == null)
                    {
                        CreateRecordingTimeControl();
                    }
                    if (m_recordingtime != null)
                    {
                        m_recordingtime.Text = "";
                        m_recordingtime.Visible = recording;
                    }
                }
                // Runs after this panel's Visible flags were set, so the panel width matches what
                // will be drawn.
                SetWidth(panel);
            }

            UpdateSize(numItemsInPanel.Values.Sum(x => x));
        }

        /// <summary>
        /// Width is visible buttons × REM_3_0 plus the width of any visible combo box or time box
        /// that sits in this panel. For example, a right panel with 4 visible buttons and the
        /// stream combo box is 4 × REM_3_0 plus the combo box width.
        /// </summary>
        private void SetWidth(TargetPanel panel)
        {
            int items = targetPanel.Count(x =>
            {
                if (x.Value != panel)
                {
                    return false;
                }
                else
                {
                    //check whether button is visible or invisible depending on settings
                    if (PlaybackButtons.Contains(x.Key))
                    {
                        // Reapplies the playback-button rule, because ActivateTimeLine may have
                        // changed Expanded since SetModes last ran.
                        m_buttons[x.Key].Visible = m_timeLineControl != null && m_timeLineControl.Expanded;
                        return m_buttons[x.Key].Visible;
                    }
                    else
                    {
                        return m_buttons[x.Key].Visible;
                    }
                }
            });

            var comboBoxWidth = 0;
            ISubDevice sd = m_subDevice?.Invoke();
            if (sd != null && sd.Device != null && sd.Device.DeviceClassType == DeviceClassType.Onvif)
            {
                if (m_comboBoxProfile != null && m_comboBoxProfile.Visible && m_panels[panel].Controls.Contains(m_comboBoxProfile.Control))
                    comboBoxWidth = m_comboBoxProfile.Control.Width + m_comboBoxProtocol.Control.Width;
                m_panels[panel].Size = new System.Drawing.Size(items * WinUtil.REM_3_0 + comboBoxWidth, WinUtil.REM_3_0);
            }
            else
            {
                if (m_streamcombobox != null && m_streamcombobox.Visible && m_panels[panel].Controls.Contains(m_streamcombobox.Control))
                    comboBoxWidth = m_streamcombobox.Control.Width;
                if (m_recordingtime != null && m_recordingtime.Visible && m_panels[panel].Controls.Contains(m_recordingtime))
                    comboBoxWidth = m_recordingtime.Width;
                m_panels[panel].Size = new System.Drawing.Size(items * WinUtil.REM_3_0 + comboBoxWidth, WinUtil.REM_3_0);
            }
        }

        /// <summary>
        /// Stored in minSize as well, because UpdateSize overwrites MinimumSize with its computed
        /// size but never lets the width drop below minSize.Width.
        /// </summary>
        public void SetMinimumSize(Size s)
        {
            minSize = s;
            MinimumSize = s;
        }


        /// <summary>
        /// Offers at least 2 streams, or more if the device reports more. The handler is attached
        /// only around the GetStreams call so that missing cached values get requested while it
        /// runs. With 3 device streams the map becomes 1=Stream 1|2=Stream 2|3=Stream 3, before
        /// translation of the label.
        /// </summary>
        private void SetStreamVM()
        {
            ISubDevice device = m_subDevice?.Invoke();
            uint numStreams = 2;
            if (device != null)
            {
                ArrayList devArray = new ArrayList();
                devArray.Add(device.Device);

                device.Device.valueMissingInCache += Device_valueMissingInCache;
                var numStreamsDev = DynLayoutTools.GetStreams(devArray, (IResourceView)null, string.Empty);
                device.Device.valueMissingInCache -= Device_valueMissingInCache;
                if (numStreamsDev > numStreams)
                    numStreams = numStreamsDev;
            }
            var map = new System.Text.StringBuilder();
            for (uint i = 1; i <= numStreams; i++)
            {
                if (map.Length > 0)
                {
                    map.Append("|");
                }
                map.AppendFormat(tr("{0}=Stream {0}"), i);
            }
            m_streamcombobox.SetValueMap(map.ToString());
        }
        /// <summary>
        /// Returns 1 when there is no combo box or its value is not numeric. While the timeline is
        /// expanded it can also return recording ids such as 10 or 11 and above. The setter turns
        /// zero and negative values into 1.
        /// </summary>
        public int Stream
        {
            get
            {
                if (m_streamcombobox == null)
                    return 1;
                int id = 0;
                if (!int.TryParse(m_streamcombobox.ValueString, out id))
                    id = 1;
                return id;
            }
            set
            {
                if (m_streamcombobox != null)
                    m_streamcombobox.ValueString = (value <= 0 ? 1 : value).ToString();
            }
        }

        /// <summary>
        /// Builds token=name pairs for the profile combo box and value=name pairs for the protocol
        /// combo box. The video source name is appended only when the device reports more than one
        /// source token. For example, profile token P1 named Main on a two-source device whose
        /// source is named Cam2 gives P1=Main / Cam2.
        /// </summary>
        private void SetOnvifControlsVM()
        {
            ISubDevice device = m_subDevice?.Invoke();
            if (device == null || device.Device == null || device.Device.OnvifDeviceClass == null)
                return;
            var mediaSourceToken = device.Device.OnvifDeviceClass.MediaProfiles.GetVideoSourceSourceToken();
            var numSourceTokens = mediaSourceToken.Count;
            var map = new StringBuilder();

            foreach (var profile in device.Device.OnvifDeviceClass.MediaProfiles.GetProfiles())
            {
                string name = "";
                if (numSourceTokens > 1)
                {
                    var selectedProfile = device.Device.OnvifDeviceClass.MediaProfiles.Get(profile.Token);
                    if (selectedProfile != null)
                        name = selectedProfile.VideoSource.Name;
                }
                if (map.Length > 0)
                {
                    map.Append("|");
                }
                map.AppendFormat("{0}={1}", profile.Token, profile.Name + (String.IsNullOrEmpty(name) ? "" : " / " + name));
            }
            m_comboBoxProfile.SetValueMap(map.ToString());

            // The same StringBuilder is reused for the protocol map once the profile map has been
            // handed over.
            map.Clear();
            foreach (var protocol in device.Device.OnvifDeviceClass.GetStreamProtocols())
            {
                if (map.Length > 0)
                {
                    map.Append("|");
                }
                map.AppendFormat("{0}={1}", protocol.Value, protocol.Name);
            }
            m_comboBoxProtocol.SetValueMap(map.ToString());
        }

        /// <summary>
        /// Counts visible cells without changing any Visible property. Only playback, PTZ and
        /// TimeLine buttons are checked; every other button counts as one cell whether or not it is
        /// shown. UpdateSize uses this when called without a count.
        /// </summary>
        private int GetItemsCount()
        {
            Dictionary<TargetPanel, int> numItemsInPanel = new Dictionary<TargetPanel, int>();

            foreach (TargetPanel panel in Enum.GetValues(typeof(TargetPanel)))
            {
                numItemsInPanel[panel] = targetPanel.Count(x =>
                {
                    if (x.Value != panel)
                    {
                        return false;
                    }
                    else
                    {
                        //check whether button is visible or invisible depending on settings
                        if (PlaybackButtons.Contains(x.Key))
                        {
                            return m_buttons[x.Key].Visible;
                        }
                        else if (x.Key == Buttons.PTZ)
                        {
                            return m_buttons[x.Key].Visible;
                        }
                        else if (x.Key == Buttons.TimeLine)
                        {
                            return m_buttons[x.Key].Visible;
                        }
                        else
                        {
                            return true;
                        }
                    }
                });
            }

            return numItemsInPanel.Values.Sum(x => x);
        }

        /// <summary>
        /// Detaches the timeline, VCA, playback and click handlers, then empties the three
        /// dictionaries. After this, methods that index m_panels or m_buttons throw, so it should
        /// be the last call made on the control.
        /// </summary>
        public void Cleanup()
        {
            if (m_timeLineControl != null)
            {
                m_timeLineControl.Cleanup();
                m_timeLineControl.playbackSpeedChanged -= Control_playbackSpeedChanged;
            }
            if (m_liveVideo.Vca != null)
                m_liveVideo.Vca.vcaStateChanged -= OnStateChanged;
            m_liveVideo.playbackChanged -= OnPlayback;
            foreach (var button in m_buttons.Values)
                button.Click -= Button_Click;
            m_panels.Clear();
            m_buttons.Clear();
            m_toolTips.Clear();
        }
        /// <summary>
        /// A value of -1 means "count the items now". The strip height is one cell plus the
        /// timeline height, and MaximumSize pins that height, so the strip can grow only
        /// horizontally. For example, 6 items with a stream combo of width W and no timeline give
        /// (6 × REM_3_0 + W) by REM_3_0.
        /// </summary>
        void UpdateSize(int items = -1)
        {
            if (items == -1)
                items = GetItemsCount();
            if (items == -1)
                return;
            var size = new Size(items * WinUtil.REM_3_0 + (m_streamcombobox != null ? m_streamcombobox.Control.Width : 0), WinUtil.REM_3_0 + TimeLineHeight);
            if (size.Width < minSize.Width)
                size.Width = minSize.Width;
            MinimumSize = Size = size;
            MaximumSize = new Size(int.MaxValue, WinUtil.REM_3_0 + TimeLineHeight);

            FlowLayoutPanel center = m_panels[TargetPanel.Center];
            FlowLayoutPanel right = m_panels[TargetPanel.Right];
            FlowLayoutPanel left = m_panels[TargetPanel.Left];

            // panel right
            right.Location = new Point(Width - right.Width, 0);

            // The centre panel is sized before its bounds are tested against the right panel.
            SetWidth(TargetPanel.Center);

            // if the panel center intersects the right panel --> forceLeft
            if (center.Bounds.IntersectsWith(right.Bounds))
            {
                forceLeft = true;

                var buttonsCount = m_panels[TargetPanel.Left].Controls.Cast<Control>().Count(ctrl => ctrl.Visible);

                m_panels[TargetPanel.Center].Location = new Point(WinUtil.REM_3_0 * buttonsCount, 0);
            }
            else
            {
                // center panel if we have enough width available
                if (!forceLeft)
                {
                    m_panels[TargetPanel.Center].Location = new Point((Width - center.Width) / 2, 0);
                }
            }
        }
        /// <summary>
        /// Copies each button's current tooltip text into a fresh ToolTip with ShowAlways set, then
        /// swaps in the new dictionary. The keys stay the same button objects, so
        /// m_toolTips[button] lookups keep working.
        /// </summary>
        internal void UpdateToolTips()
        {
            Dictionary<DynImageButtonControl, ToolTip> newToolTips = new Dictionary<DynImageButtonControl, ToolTip>();

            foreach (var kvp in m_toolTips)
            {
                var tt = new ToolTip();
                tt.ShowAlways = true;
                tt.SetToolTip(kvp.Key, kvp.Value.GetToolTip(kvp.Key));
                newToolTips.Add(kvp.Key, tt);
            }

            m_toolTips.Clear();

            m_toolTips = newToolTips;
        }
        /// <summary>
        /// The combo box is added to the right panel after the buttons, so the right-to-left flow
        /// places it left of Export. The valueChanged handler is attached after the initial value
        /// "1" is set. SetWidth and UpdateSize include its width.
        /// </summary>
        public void CreateStreamControl()
        {
            m_streamcombobox = new DynComboBox();
            SetStreamVM();
            m_streamcombobox.Control.Padding = new Padding(0);
            m_streamcombobox.Control.Margin = new Padding(0);
            m_streamcombobox.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_streamcombobox.SetAttribute("width", "14");
            m_streamcombobox.ValueString = "1";
            m_streamcombobox.valueChanged += Streamcombobox_valueChanged;
            m_panels[TargetPanel.Right].Controls.Add(m_streamcombobox.DControl);
        }
        /// <summary>
        /// The box sits in the centre panel after the Recording button, because that panel flows
        /// left to right in insertion order. OnTick writes the elapsed recording time into it.
        /// </summary>
        public void CreateRecordingTimeControl()
        {
            m_recordingtime = new TextBox();
            m_recordingtime.Padding = new Padding(0);
            m_recordingtime.Margin = new Padding(0);
            m_recordingtime.ReadOnly = true;
            m_recordingtime.BorderVisible = false;
            m_recordingtime.ForcedBackColor = IxdalinColors.IxdalinWhite;
            DynSizeTools.SetWidth("7", m_recordingtime);
            m_recordingtime.Location = new Point(m_panels[TargetPanel.Center].Location.X, 0);
            m_panels[TargetPanel.Center].Controls.Add(m_recordingtime);
        }

        /// <summary>
        /// Protocol is added before profile, so in the right-to-left panel the profile box appears
        /// left of the protocol box. After filling both maps it selects the first profile. If the
        /// device can create a PTZ controller for that profile, it enables the PTZ button and
        /// reconnects the video with that profile token, and then it selects the first protocol.
        /// </summary>
        public void CreateOnvifControls()
        {
            m_comboBoxProtocol = new DynComboBox();
            m_comboBoxProtocol.Control.Padding = new Padding(0);
            m_comboBoxProtocol.Control.Margin = new Padding(0);
            m_comboBoxProtocol.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxProtocol.SetAttribute("width", "12");
            m_comboBoxProtocol.valueChanged += OnOnvifProfileProtocolChanged;
            m_comboBoxProtocol.Control.Location = new Point(m_panels[TargetPanel.Right].Location.X - m_comboBoxProtocol.DControl.Width, 0);
            m_panels[TargetPanel.Right].Controls.Add(m_comboBoxProtocol.DControl);

            m_comboBoxProfile = new DynComboBox();
            m_comboBoxProfile.Control.Padding = new Padding(0);
            m_comboBoxProfile.Control.Margin = new Padding(0);
            m_comboBoxProfile.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxProfile.SetAttribute("width", "12");
            m_comboBoxProfile.valueChanged += OnOnvifProfileProtocolChanged;
            m_comboBoxProfile.Control.Location = new Point(m_panels[TargetPanel.Right].Location.X - m_comboBoxProfile.DControl.Width, 0);
            m_panels[TargetPanel.Right].Controls.Add(m_comboBoxProfile.DControl);

            SetOnvifControlsVM();
            // Reads the value the combo box reports for "vmfirstkey" after its map was set. A null
            // or empty value skips the profile selection and the reconnect.
            var val = m_comboBoxProfile.Get("vmfirstkey");
            if (val != null && !String.IsNullOrEmpty(val.ToString()))
            {
                m_comboBoxProfile.ValueString = val.ToString();
                ISubDevice device = m_subDevice();
                if (device != null && device.Device != null && device.Device.OnvifDeviceClass != null)
                {
                    var onvifPTZCtrl = device.Device.OnvifDeviceClass.GetCreatePtzController(val.ToString());
                    if (onvifPTZCtrl != null)
                    {
                        // Re-enters SetModes while m_comboBoxProfile is already assigned, so the
                        // ONVIF controls are not created a second time.
                        SetModes(true, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
                        // The stored Url is passed back unchanged; only the profile token changes
                        // for the new connection.
                        m_liveVideo.Disconnect();
                        m_liveVideo.Connect(device, m_liveVideo.Url, val.ToString());
                    }
                }
            }
            val = m_comboBoxProtocol.Get("vmfirstkey");
            if (val != null && !String.IsNullOrEmpty(val.ToString()))
            {
                m_comboBoxProtocol.ValueString = val.ToString();
            }
        }
        /// <summary>
        /// Checkable makes each click toggle Checked before Click fires, and Button_Click reads
        /// that to pick the icon and action. Icon, colours and tooltip start from the default
        /// action.
        /// </summary>
        void CreateButton(Buttons mode)
        {
            DynImageButtonControl b = new DynImageButtonControl();
            b.Padding = new Padding(0);
            b.Margin = new Padding(0);
            b.MinimumSize = new Size(WinUtil.REM_3_0, WinUtil.REM_3_0);
            b.Icon = icons[defaultStates[mode]].IconText;
            b.Colors = icons[defaultStates[mode]].Colors;
            b.Checkable = true;
            b.Click += Button_Click;
            var action = defaultStates[mode];
            string toolTip = "";

            m_toolTips[b] = new ToolTip();
            m_toolTips[b].ShowAlways = true;

            if (iconsToolTips.TryGetValue(action, out toolTip))
            {
                m_toolTips[b].SetToolTip(b, toolTip);
            }
            // Add throws on a duplicate key. The constructor calls this once per enum value, so
            // every button is registered exactly once.
            m_buttons.Add(mode, b);
            m_panels[targetPanel[mode]].Controls.Add(b);
        }

        /// <summary>
        /// Only a LiveVideo gets a timeline. The control receives this strip's step, play and
        /// timeline buttons so both act on the same instances. It docks at the bottom, which is why
        /// UpdateSize adds TimeLineHeight to the strip height.
        /// </summary>
        void CreateTimeLine()
        {
            if (!(m_liveVideo is LiveVideo))
                return;
            DynImageButtonControl bBack = null;
            DynImageButtonControl bForward = null;
            DynImageButtonControl bStepBack = null;
            DynImageButtonControl bStepFwd = null;
            DynImageButtonControl bPlayStop = null;
            DynImageButtonControl bTimeline = null;
            m_buttons.TryGetValue(Buttons.Back, out bBack);
            m_buttons.TryGetValue(Buttons.Forward, out bForward);
            m_buttons.TryGetValue(Buttons.PlayStop, out bPlayStop);
            m_buttons.TryGetValue(Buttons.TimeLine, out bTimeline);
            m_buttons.TryGetValue(Buttons.BackEnd, out bStepBack);
            m_buttons.TryGetValue(Buttons.ForwardEnd, out bStepFwd);
            // m_subDevice is invoked directly here, so the delegate must be non-null by the time
            // the timeline is first needed.
            m_timeLineControl = new TimeLineControl(m_liveVideo as LiveVideo, m_subDevice(), bBack, bForward, bStepBack, bStepFwd, bPlayStop, bTimeline);
            m_timeLineControl.playbackSpeedChanged += Control_playbackSpeedChanged;
            m_timeLineControl.error += OnError;
            m_timeLineControl.Dock = DockStyle.Bottom;
            Controls.Add(m_timeLineControl);
        }

        /// <summary>
        /// Freezing collapses an expanded timeline through TimeLineOff, which also notifies
        /// onAction listeners. It then resets every button's icon and tooltip to its default state.
        /// Unfreezing only forwards the call to the timeline.
        /// </summary>
        internal void Freeze(bool freeze)
        {
            m_timeLineControl?.Freeze(freeze);
            if (freeze)
            {
                if (m_timeLineControl != null && m_timeLineControl.Expanded)
                    OnAction(Actions.TimeLineOff);
                foreach (var kvp in m_buttons)
                {
                    kvp.Value.Icon = icons[defaultStates[kvp.Key]].IconText;
                    string toolTip = "";
                    var key = icons.FirstOrDefault(x => x.Value.IconText == kvp.Value.Icon).Key;
                    if (iconsToolTips.TryGetValue(key, out toolTip))
                    {
                        m_toolTips[kvp.Value].SetToolTip(kvp.Value, toolTip);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the VCA, playback and audio subscriptions from the current video to lv, then
        /// resizes. If the current video has no Vca, nothing changes, not even m_liveVideo. The new
        /// video must have a non-null Vca, because it is subscribed to without a check.
        /// </summary>
        internal void SetVideoControl(ILiveVideo lv)
        {
            if (m_liveVideo.Vca == null)
                return;
            if (lv is LiveVideo)
                m_timeLineControl?.SetLiveVideo(lv as LiveVideo);
            m_liveVideo.Vca.vcaStateChanged -= OnStateChanged;
            m_liveVideo.playbackChanged -= OnPlayback;
            if (m_liveVideo is LiveVideo)
                (m_liveVideo as LiveVideo).onDecodeAudioClicked -= SetAudioActive;
            m_liveVideo = lv;
            m_liveVideo.Vca.vcaStateChanged += OnStateChanged;
            m_liveVideo.playbackChanged += OnPlayback;
            if (m_liveVideo is LiveVideo)
                (m_liveVideo as LiveVideo).onDecodeAudioClicked += SetAudioActive;
            UpdateSize();
        }
        /// <summary>
        /// The speed handler is always removed first and re-added only when activating, so repeated
        /// calls leave at most one subscription. The timeline and the four step buttons share the
        /// same visibility, and UpdateSize then adjusts height and width.
        /// </summary>
        void ActivateTimeLine(bool active)
        {
            if (m_timeLineControl == null)
                return;
            m_timeLineControl.playbackSpeedChanged -= Control_playbackSpeedChanged;

            if (active)
            {
                m_timeLineControl.playbackSpeedChanged += Control_playbackSpeedChanged;
            }
            m_timeLineControl.Visible = active;
            m_timeLineControl.Expanded = active;

            DynImageButtonControl bBack = null;
            DynImageButtonControl bForward = null;
            DynImageButtonControl bStepBack = null;
            DynImageButtonControl bStepFwd = null;
            if (m_buttons.TryGetValue(Buttons.BackEnd, out bStepBack))
                bStepBack.Visible = active;
            if (m_buttons.TryGetValue(Buttons.Back, out bBack))
                bBack.Visible = active;
            if (m_buttons.TryGetValue(Buttons.Forward, out bForward))
                bForward.Visible = active;
            if (m_buttons.TryGetValue(Buttons.ForwardEnd, out bStepFwd))
                bStepFwd.Visible = active;
            UpdateSize();
        }
        /// <summary>
        /// Builds a ValueForwarderLoadTask for the one command the cache is missing, with no
        /// completion callback and no synchronising object. The task object is not kept afterwards.
        /// </summary>
        private void Device_valueMissingInCache(IDevice device, string command)
        {
            List<ForwarderValue> list = new List<ForwarderValue>();
            list.Add(new ForwarderValue(RcpPlusValue.GetOpCode(command), (int)RcpPlusValue.GetRcppNumDescr(command), 1U, 5000));
            ValueForwarderLoadTask forwarderLoadTask = new ValueForwarderLoadTask(device, list, (ValueForwarderDoneEvent)null, (ISynchronizeInvoke)null);
        }
        /// <summary>
        /// Passes the error text, or null when it clears, to the video picture whenever a TimeLine
        /// button is registered, which is always the case after construction. It then raises Error
        /// or ErrorCleared through OnAction.
        /// </summary>
        void OnError(string error)
        {
            DynImageButtonControl bPlayStop;
            if (m_buttons.TryGetValue(Buttons.TimeLine, out bPlayStop))
                m_liveVideo.SetPictureAsError(error);
            if (error == null)
            {
                OnAction(Actions.ErrorCleared);
            }
            else
            {
                OnAction(Actions.Error);
            }
        }

        /// <summary>
        /// With the timeline expanded, ids up to 10 are recording streams on the device and ids
        /// above 10 are local files from m_recordingFilesMap. Otherwise the id is a live stream
        /// number. Non-numeric values and ids of zero or below are ignored.
        /// </summary>
        void Streamcombobox_valueChanged(IDynControl idc)
        {
            int id = 0;
            if (!int.TryParse(idc.ValueString, out id))
                return;
            // switch to recording playback

            if (id > 0)
            {
                if (m_timeLineControl != null && m_timeLineControl.Expanded)
                {
                    // A local file clears any error picture, loads the file into the timeline and
                    // makes Export and Delete available, since they act on m_recordingfileName.
                    if (id > 10)
                    {
                        OnError(null);
                        // Only a local file can be exported or deleted.
                        m_recordingfileName = m_recordingFilesMap[id];
                        m_timeLineControl.LoadRecording(m_recordingfileName, (uint)id);
                        SetModes(PtzButton, TimeLine, StreamSelector, Recording, true, true, OpenFile);
                    }
                    else if (id <= 10)
                    {
                        // Device recordings have no local file, so Export and Delete are hidden
                        // and the file name is cleared.
                        SetModes(PtzButton, TimeLine, StreamSelector, Recording, false, false, OpenFile);
                        m_recordingfileName = "";
                        m_timeLineControl.LoadRecording((uint)id);
                    }
                }
                else
                {
                    // switch LiveVideo
                    ISubDevice d = (m_liveVideo as LiveVideo)?.m_camera;
                    if (d == null)
                    {
                        return;
                    }

                    SetModes(PtzButton, TimeLine, StreamSelector, Recording, false, false, OpenFile);
                    m_recordingfileName = "";
                    m_liveVideo.Disconnect();
                    m_liveVideo.Connect(d, id);
                    OnAction(Actions.StreamSwitch);
                }
            }
        }

        /// <summary>
        /// Disconnects first, then connects with the URL for the selected profile and protocol. If
        /// no URL is known yet, it requests one and calls itself again, with a null argument, only
        /// if loading succeeds. A failure leaves the video disconnected.
        /// </summary>
        void OnOnvifProfileProtocolChanged(IDynControl idc)
        {
            m_liveVideo.Disconnect();
            var profileToken = m_comboBoxProfile.ValueString;
            var streamProtocol = m_comboBoxProtocol.ValueString;
            ISubDevice device = m_subDevice?.Invoke();
            if (device == null || device.Device == null || device.Device.OnvifDeviceClass == null)
                return;
            var url = device.Device.OnvifDeviceClass.GetStreamUrl(profileToken, streamProtocol);
            if (url == null)
            {
                device.Device.OnvifDeviceClass.LoadStreamUri(profileToken, streamProtocol, (bool successfull) =>
                {
                    if (successfull)
                        OnOnvifProfileProtocolChanged(null);
                });
            }
            else
            {
                m_liveVideo.Connect(device, url, profileToken);
            }
        }

        /// <summary>
        /// Playback running shows the Pause icon, and playback stopped shows Play.
        /// </summary>
        void OnPlayback(bool active)
        {
            SetPlaybackActive(active);
        }

        /// <summary>
        /// The timeline button is usable only in the Playback or Live VCA states, and only for a
        /// LiveVideo.
        /// </summary>
        void OnStateChanged(VcaConfigStates state)
        {
            DynImageButtonControl b;
            if ((m_liveVideo is LiveVideo) && m_buttons.TryGetValue(Buttons.TimeLine, out b))
                b.Enabled = (state == VcaConfigStates.Playback || state == VcaConfigStates.Live);
        }

        /// <summary>
        /// Finds the clicked button by value. Checked after the toggle shows the alternate icon and
        /// fires the default action; unchecked does the reverse. For example, the first click on
        /// Recording shows the RecordingOff icon and fires RecordingOn, and the second click shows
        /// RecordingOn and fires RecordingOff.
        /// </summary>
        void Button_Click(object sender, EventArgs e)
        {
            DynImageButtonControl button = sender as DynImageButtonControl;
            foreach (var item in m_buttons)
            {
                if (item.Value == button)
                {
                    Actions action = Actions.Undefined;
                    if (button.Checked)
                    {
                        button.Icon = icons[alternateStates[item.Key]].IconText;
                        button.Colors = icons[alternateStates[item.Key]].Colors;
                        action = defaultStates[item.Key];
                    }
                    else
                    {
                        button.Icon = icons[defaultStates[item.Key]].IconText;
                        button.Colors = icons[defaultStates[item.Key]].Colors;
                        action = alternateStates[item.Key];
                    }

                    string toolTip = "";
                    // The tooltip follows the icon now shown, which describes what the next click
                    // will do.
                    var key = icons.FirstOrDefault(x => x.Value.IconText == button.Icon).Key;
                    if (iconsToolTips.TryGetValue(key, out toolTip))
                    {
                        m_toolTips[button].SetToolTip(button, toolTip);
                    }

                    if (action != Actions.Undefined)
                    {
                        OnAction(action);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a path in the recordings folder named timestamp_MAC_ID.mp4. The timestamp uses
        /// the yyyyMMddTHHmmss format and the MAC has its dashes removed. TimeLineOn finds these
        /// files by the same suffix and parses the same timestamp format back out of the name.
        /// </summary>
        string GetFileRecordingPath()
        {
            string cameraaddresssanitized = "";
            if (m_liveVideo != null)
            {
                // The sub-device and its MacAddress are used without null checks, so a device must
                // be available whenever recording starts.
                ISubDevice sd = m_subDevice();
                string cameraSN = sd.MacAddress.Replace("-", "") + "_" + sd.ID.ToString();
                cameraaddresssanitized = cameraSN;
            }
            string now = DateTime.Now.ToString("yyyyMMddTHHmmss");
            return Config.GetRecordingsPath() + "\\" + now + "_" + cameraaddresssanitized + ".mp4";
        }

        /// <summary>
        /// Runs local work for the action, then forwards it to onAction listeners. Only Play and
        /// Pause while the timeline is expanded are kept back.
        /// </summary>
        void OnAction(Actions action)
        {
            bool handled = false;

            switch (action)
            {
                // These actions need no local work here and are only forwarded.
                case Actions.SwitchToFloating:
                case Actions.SwitchToDocked:
                case Actions.Maximize:
                case Actions.SetStandardSize:
                case Actions.FastBackward:
                case Actions.Backward:
                case Actions.StreamSwitch:
                    break;
                case Actions.Play:
                    {
                        // While the timeline is expanded, play and pause are not passed on to
                        // listeners.
                        handled = (m_timeLineControl != null && m_timeLineControl.Expanded);
                    }
                    break;
                case Actions.Pause:
                    {
                        handled = (m_timeLineControl != null && m_timeLineControl.Expanded);
                    }
                    break;
                // Rebuilds the stream combo box as a recording list before showing the timeline.
                // Ids 1 and 2 are device recordings, id 10 appears only in expert mode, and ids
                // from 11 upward are local .mp4 files for this camera, labelled with the timestamp
                // parsed from their names.
                case Actions.TimeLineOn:
                    {
                        if (m_timeLineControl == null)
                            CreateTimeLine();
                        if (m_streamcombobox != null)
                        {
                            ISubDevice device = m_subDevice();
                            string camstring = "_" + device.MacAddress.Replace("-", "") + "_" + device.ID.ToString() + ".mp4";
                            // Matches only files whose names end with this camera's MAC and ID
                            // suffix, the same suffix GetFileRecordingPath produces.
                            var recordingFiles = Directory.EnumerateFiles(Config.GetRecordingsPath()).Where(f => f.EndsWith(camstring));

                            // Numbering starts at 11 so local files never clash with the fixed ids
                            // 1, 2 and 10. Three matching files get ids 11, 12 and 13 in
                            // enumeration order.
                            int recordingsNumber = 11;
                            m_recordingFilesMap = recordingFiles.ToDictionary(p => recordingsNumber++, p => p);

                            var map = new StringBuilder();
                            map.Append(tr("1=Recording 1|2=Recording 2"));
                            if (Settings.Settings.ExpertMode)
                                map.Append(tr("|10=File Recording"));

                            foreach (var item in m_recordingFilesMap)
                            {
                                try
                                {
                                    string format = "yyyyMMddTHHmmss";
                                    // Takes the first 15 characters of the file name as the
                                    // timestamp and shows it as yyyy-MM-dd HH:mm:ss. Names that
                                    // fail to parse are left out of the combo box but stay in
                                    // m_recordingFilesMap.
                                    DateTime date = DateTime.ParseExact(Path.GetFileName(item.Value).Substring(0, format.Length),
                                                                                format,
                                                                                System.Globalization.CultureInfo.InvariantCulture);
                                    map.AppendFormat("|{0}={1}", item.Key, date.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                catch (Exception)
                                {

                                }
                            }

                            m_streamcombobox.SetValueMap(map.ToString());
                            // Selects whatever recording stream the timeline currently has loaded,
                            // so the combo box and playback agree.
                            m_streamcombobox.ValueString = m_timeLineControl.RecordingStream.ToString();
                        }
                        ActivateTimeLine(true);
                    }
                    break;
                // Hides the timeline, then restores the live stream list and selects the stream
                // the video is currently connected to.
                case Actions.TimeLineOff:
                    {
                        if (m_timeLineControl != null)
                            ActivateTimeLine(false);
                        if (m_streamcombobox != null)
                        {
                            SetStreamVM();
                            m_streamcombobox.ValueString = m_liveVideo.Stream.ToString();
                        }
                    }
                    break;
                case Actions.AudioSwitchOff:
                    {
                        if (m_liveVideo != null && m_liveVideo is LiveVideo)
                        {
                            (m_liveVideo as LiveVideo).DecodeAudio = false;
                        }
                    }
                    break;
                case Actions.AudioSwitchOn:
                    {
                        if (m_liveVideo != null && m_liveVideo is LiveVideo)
                        {
                            (m_liveVideo as LiveVideo).DecodeAudio = true;
                        }
                    }
                    break;
                // Starts only while no file name is held. While a local recording file is selected
                // for playback, this does nothing locally. A COMException from the start call
                // resets the button and file name and shows an error box.
                case Actions.RecordingOn:
                    {
                        if (m_liveVideo != null && m_liveVideo is LiveVideo && m_recordingfileName == "")
                        {
                            m_recordingfileName = GetFileRecordingPath();
                            try
                            {
                                (m_liveVideo as LiveVideo).StartFileRecording(m_recordingfileName, MediaFileFormatEnum.MP4);
                                m_recordingStart = DateTime.Now;
                                m_timer = new Timer();
                                m_timer.Interval = 100;
                                m_timer.Tick += OnTick;
                                m_timer.Start();
                                SetRecordingActive(true);
                            }
                            catch (System.Runtime.InteropServices.COMException e)
                            {
                                SetRecordingActive(false);
                                m_recordingfileName = "";
                                CmLog.Log(LoggingCategory.Error, e.Message);
                                TopMostMessageBox.Show(String.Format(tr("Cannot export recording! \"{0}\""), e.Message), tr("Error"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                            }
                        }
                    }
                    break;
                // Stops recording and the elapsed-time timer. In expert mode a save dialog
                // follows: cancelling deletes the .mp4 and its .ind file, and choosing another
                // name moves both files. The file name is cleared on every path.
                case Actions.RecordingOff:
                    {
                        if (m_liveVideo != null && m_liveVideo is LiveVideo)
                        {
                            try
                            {
                                (m_liveVideo as LiveVideo).StopFileRecording();
                                m_timer?.Stop();
                                SetRecordingActive(false);

                                if (Settings.Settings.ExpertMode && m_recordingfileName != "")
                                {
                                    var saveFileDialog = new SaveFileDialog();
                                    saveFileDialog.Filter = "video files (*.mp4)|*.mp4|All files (*.*)|*.*";
                                    saveFileDialog.FileName = m_recordingfileName;
                                    saveFileDialog.OverwritePrompt = false;
                                    var retVal = saveFileDialog.ShowDialog();
                                    if (retVal != DialogResult.OK)
                                    {
                                        File.Delete(m_recordingfileName);
                                        string indexFile = Path.ChangeExtension(m_recordingfileName, ".ind");
                                        File.Delete(indexFile);
                                        m_recordingfileName = "";
                                        // Leaves the switch early. The listeners are still
                                        // notified after the switch, and the file name has already
                                        // been cleared.
                                        break;
                                    }
                                    else if (m_recordingfileName != saveFileDialog.FileName)
                                    {
                                        string srcIndexFile = Path.ChangeExtension(m_recordingfileName, ".ind");
                                        string destIndexFile = Path.ChangeExtension(saveFileDialog.FileName, ".ind");
                                        File.Move(m_recordingfileName, saveFileDialog.FileName);
                                        File.Move(srcIndexFile, destIndexFile);
                                    }
                                }
                                m_recordingtime.Text = "";
                            }
                            catch (Exception e)
                            {
                                SetRecordingActive(false);
                                m_recordingfileName = "";
                                CmLog.Log(LoggingCategory.Error, e.Message);
                            }
                        }
                        m_recordingfileName = "";
                    }
                    break;
                // The zip holds the current .mp4 and its .ind index, stored under their bare
                // names. Any failure, including a missing index file, is logged, shown to the
                // user, and the partial archive is removed.
                case Actions.Export:
                    {
                        // m_recordingfileName is the local file selected in the combo box. The
                        // Export button is visible only after such a file has been chosen. An
                        // existing target is deleted first because ZipFile.Open in Create mode
                        // fails on an existing file.
                        var dest = "";
                        try
                        {
                            string mvUrl = Path.ChangeExtension(m_recordingfileName, ".zip");
                            var saveFileDialog = new SaveFileDialog();
                            saveFileDialog.Filter = "video export (*.zip)|*.zip|All files (*.*)|*.*";
                            saveFileDialog.FileName = Path.GetFileName(mvUrl);
                            var retVal = saveFileDialog.ShowDialog();
                            if (retVal == DialogResult.OK)
                            {
                                dest = saveFileDialog.FileName;
                                if (File.Exists(dest))
                                    File.Delete(dest);
                                using (ZipArchive archive = ZipFile.Open(saveFileDialog.FileName, ZipArchiveMode.Create))
                                {
                                    archive.CreateEntryFromFile(m_recordingfileName, Path.GetFileName(m_recordingfileName), CompressionLevel.Optimal);
                                    var idxFile = Path.ChangeExtension(m_recordingfileName, ".ind");
                                    archive.CreateEntryFromFile(idxFile, Path.GetFileName(idxFile), CompressionLevel.Optimal);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log("Cannot write to " + dest + " : " + e);
                            if (dest != "" && File.Exists(dest))
                            {
                                try
                                {
                                    File.Delete(dest);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            TopMostMessageBox.Show(String.Format(tr("Cannot export recording! \"{0}\""), e.Message), tr("Error"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    break;
                // Remembers the selected file, moves the combo selection to the next item, or to
                // the previous one when the last item is selected, and runs the change handler so
                // playback leaves the file. It then moves the .mp4 and its .ind to the recycle bin
                // and rebuilds the list through TimeLineOn.
                case Actions.Delete:
                    {
                        m_deletefileName = m_recordingfileName;
                        // With items at indexes 0 to 4, index 2 moves to 3, and the last index 4
                        // moves back to 3.
                        if (m_streamcombobox.DControl.SelectedIndex < m_streamcombobox.DControl.Items.Count - 1)
                            m_streamcombobox.DControl.SelectedIndex = m_streamcombobox.DControl.SelectedIndex + 1;
                        else
                            m_streamcombobox.DControl.SelectedIndex = m_streamcombobox.DControl.SelectedIndex - 1;
                        string item = m_streamcombobox.DControl.SelectedText;
                        // Called directly so that playback switches away before the file is
                        // removed.
                        Streamcombobox_valueChanged(m_streamcombobox);
                        m_streamcombobox.SetSelectedItem(item);

                        if (m_deletefileName != "")
                        {
                            try
                            {
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile
                                (
                                    //Pfadangabe der zu löschenden Datei
                                    m_deletefileName,
                                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                    //verschieben in Papierkorb
                                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin
                                );
                                string indx = System.IO.Path.ChangeExtension(m_deletefileName, ".ind");
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile
                                (
                                    //Pfadangabe der zu löschenden Datei
                                    indx,
                                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                    //verschieben in Papierkorb
                                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin
                                );
                                // Rebuilding the list drops the deleted file and renumbers the
                                // remaining files from 11.
                                OnAction(Actions.TimeLineOn);
                                m_deletefileName = "";
                            }
                            catch (Exception e)
                            {
                                Log("Cannot remove file " + m_recordingfileName + " : " + e);
                            }
                        }
                    }
                    break;
            }
            // Listeners receive every action except those marked handled above, including Error
            // and ErrorCleared from OnError.
            if (!handled)
                onAction?.Invoke(action);

        }

        /// <summary>
        /// Raised with the action chosen by a click or by internal code, after any local handling.
        /// </summary>
        public event Action<Actions> onAction;

        /// <summary>
        /// Shows elapsed recording time, refreshed every 100 ms. For example, 42 s gives "42 s",
        /// 125 s gives "2:05 min" and 3725 s gives "1:02:05 h", with unit labels passed through tr.
        /// TimeSpan.Hours excludes whole days, so the hour count restarts after 24 hours.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if (m_recordingtime != null)
            {
                DateTime end = DateTime.Now;
                TimeSpan diff = (end - m_recordingStart);
                StringBuilder sb = new StringBuilder();
                var type = tr("s");
                if (diff.Hours > 0)
                {
                    sb.Append(diff.Hours.ToString());
                    sb.Append(":");
                    sb.Append(diff.Minutes.ToString("D2"));
                    sb.Append(":");
                    sb.Append(diff.Seconds.ToString("D2"));
                    type = tr("h");
                }
                else if (diff.Minutes > 0)
                {
                    sb.Append(diff.Minutes.ToString());
                    sb.Append(":");
                    sb.Append(diff.Seconds.ToString("D2"));
                    type = tr("min");
                }
                else
                {
                    sb.Append(diff.Seconds.ToString());
                }
                sb.Append(" ");
                sb.Append(type);
                m_recordingtime.ForeColor = IxdalinColors2.IxdalinRed;
                m_recordingtime.Text = sb.ToString();
            }
        }
        /// <summary>
        /// A speed of zero counts as stopped and shows the Play icon; any other speed shows Pause.
        /// </summary>
        private void Control_playbackSpeedChanged(int speed)
        {
            SetPlaybackActive(speed != 0);
        }

        /// <summary>
        /// Recentres the centre panel on every resize unless forceLeft is set. TryGetValue is
        /// needed because the constructor sets Size before the panels exist.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // If the left and center panel are displayed together center it
            FlowLayoutPanel center;
            if (!forceLeft && m_panels.TryGetValue(TargetPanel.Center, out center))
            {
                center.Location = new Point((Width - center.Width) / 2, 0);
            }
        }

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }
        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }
    }
}
