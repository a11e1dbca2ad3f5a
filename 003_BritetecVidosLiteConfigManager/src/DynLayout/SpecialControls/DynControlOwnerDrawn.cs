/*
 * Provides a layout control named "recstatus" that shows the state of one of two recordings (index
 * 0 or 1) across the current targets. It also has a checkable button that starts or stops that
 * recording on every target camera. LoadValues hands the targets to the wrapped control's logic
 * and sets the button. Recording-manager events refresh the button and write audit entries, and
 * they are subscribed only while the control is unfrozen. The button's enabled state comes from
 * the Storage property, which, for unknown storage, reads span data asynchronously and
 * re-evaluates the button once every expected read has returned; Reset re-arms that lookup.
 */
using System.Collections;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Resources;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.RcpPlus;
using Britetec.Forms;
using ImageButton = Britetec.Forms.ImageButton;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Linq;
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class DynRecStatus : DynControl<RecStatusControl>
    {
        /// <summary>
        /// Shared by all instances and built lazily by GetClassInfo on first use.
        /// </summary>
        private static ClassInfo m_classInfo = null;

        private bool m_initialized = false;
        /// <summary>
        /// Added to Control.Controls in the constructor; its Checked state decides whether a click
        /// stops or starts recording on the targets.
        /// </summary>
        private RecStartStopbutton m_recordingButton = null;

        /// <summary>
        /// Zero-based: the attribute value 1 or 2 is stored as 0 or 1, and it indexes Recording[]
        /// and forms the bit mask 1 &lt;&lt; m_recording.
        /// </summary>
        private int m_recording = 0;    //recording index
        /// <summary>
        /// Counts outstanding span-data read callbacks; set by Storage and decremented by
        /// OnRecSpanReadDone.
        /// </summary>
        private int m_storageInfoToLoad = 0;
        /// <summary>
        /// Makes Storage issue the span-data reads at most once until Reset clears it.
        /// </summary>
        private bool m_spanManagerRequested = false;

        /// <summary>
        /// Info about the class
        /// </summary>
        /// <returns></returns>
        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Returns the class info
        /// </summary>
        /// <returns></returns>
        public static new ClassInfo GetClassInfo()
        {
            // Built once; later calls return the same instance, so the factory delegates are
            // shared by all layouts.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("recstatus");
                m_classInfo.SetProperties(DCProperties.ValueString);
                // Each call of the factory yields a new control; the attributes argument is not
                // used.
                m_classInfo.createControl =
                    (Attributes a) =>
                    {
                        return new DynRecStatus();
                    };
                m_classInfo.createWebControl =
                (Attributes a) =>
                {
                    return new Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.WebRecordingStatus();
                };
            }
            return m_classInfo;
        }

        /// <summary>
        /// Sets the attribute.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="val">The value.</param>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            // Orientation only changes layout and returns early, so it never touches the recording
            // index or the label.
            if(key == "iconsorientation")
            {
                AlignControls(val);
                return;
            }

            if (key != "recording")
                return;

            int v = DynLayoutTools.ToInt(val);
            // Values outside 1..2 keep the previous index but still rewrite the label, e.g. "3"
            // keeps index 0 and labels the control with 3.
            if (v >= 1 && v <= 2)
            {
                m_recording = v - 1;
            }
            Info.Label = RecordingStatus.tr(string.Format("Recording {0} control", v));
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Changes are only cleared once the control is attached to a parent.
            if (Info.IDynParentControl != null)
            {
                IsValueChanged = false;
            }
        }

        /// <summary>
        /// Retrieves the storage class of the recording for the given targets
        /// </summary>
        /// <value>The storage.</value>
        StorageClass Storage
        {
            get
            {
                // Starts at Off; each device with a non-Off class overwrites it, so the result is
                // the class of the last non-Off device in enumeration order, e.g. classes Unknown,
                // Off, Buffered give Buffered.
                StorageClass ret = StorageClass.Off;

                List<IDevice> nonLocalDevices = new List<IDevice>();

                // Devices whose manager has no entry at this index are skipped entirely.
                foreach (IDevice d in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    if (d.RecordingManager.Recording[m_recording] != null)
                    {
                        StorageClass sc = d.RecordingManager.Recording[m_recording].StorageClass;
                        if (sc != StorageClass.Off) //set the target state if at least one camera is active (off is default)
                            ret = sc;
                        if (sc == StorageClass.Unknown)
                            nonLocalDevices.Add(d);
                    }
                }

                // Span reads are only requested when the overall result is Unknown, and only once
                // per Reset, so reading this property has side effects.
                if(ret == StorageClass.Unknown && !m_spanManagerRequested)
                {
                    m_spanManagerRequested = true;
                    // Expects two read callbacks (spans 1 and 2) per device reporting firmware >=
                    // 1024u, while other devices add 0; e.g. three unknown devices of which two
                    // qualify give a count of 4.
                    m_storageInfoToLoad = nonLocalDevices.Select(d => { return d.IsDeviceFirmwareVersion(">=", 1024u) ? 2 : 0; }).Sum();
                    foreach (IDevice dev in nonLocalDevices)
                    {
                        // The span manager is only created after the StreamingEncoderLocalEvents
                        // read calls back; the callback does not look at its arguments.
                        dev.RcppDeviceClass.ReadDeviceValue(OpCode.StreamingEncoderLocalEvents, 0, new ValueOptions(
                            (s, o, v) =>
                            {
                                // Each DeviceStorageInfo routes read results to OnRecSpanReadDone
                                // and write results to the empty OnRecSpanWriteDone.
                                DeviceStorageInfo storageInfo = new DeviceStorageInfo(dev, OnRecSpanReadDone, OnRecSpanWriteDone);
                                storageInfo.SpanMgr.ReadRecSpanData(1);
                                storageInfo.SpanMgr.ReadRecSpanData(2);
                            }, null));
                    }
                }

                return ret;
            }
        }

        private void ToggleButton()
        {
            ToggleButton(RecorderActive);
        }

        /// <summary>
        /// Toggles the button.
        /// </summary>
        /// <param name="active">if set to <c>true</c> [active].</param>
        private void ToggleButton(bool active)
        {
            // While frozen, the button keeps its current look and enabled state.
            if (State == ControlState.Freeze)
            { 
                return;
            }

            // Checked is the negation of the running state, and the click handler stops recording
            // when Checked and starts it otherwise.
            m_recordingButton.Checked = !active;

            StorageClass sc = Storage;
            // Buffered always disables; Off disables unless a recording is already running; any
            // other class, Unknown included, enables. E.g. Off with an active recorder gives
            // enabled.
            bool enabled = (sc != StorageClass.Buffered) && ((sc != StorageClass.Off) || active);
            // AlwaysDisabled, the wrapped control and the button are kept in step.
            AlwaysDisabled = !enabled;
            DControl.Enabled = enabled;
            m_recordingButton.Enabled = enabled;
        }

        /// <summary>
        /// Enables the button at read done
        /// </summary>
        private void OnRecSpanReadDone(RecSpanManager sender, bool success, RecSpanManager.RecSpanMgrData[] info, ushort rec, IDevice device)
        {
            if (State == ControlState.Freeze)
                return;

            // Only the callback that brings the counter to zero acts; on a frozen control the
            // counter is not decremented.
            if(--m_storageInfoToLoad == 0)
            {
                StorageClass sc = Storage;
                // The decision runs through BeginInvoke on the device manager's synchronizing
                // object. Storage is read again there and does not re-request reads, because the
                // flag is still set.
                DeviceManager.SynchronizingObject.BeginInvoke((Action)(() =>
                {
                    if (Storage != StorageClass.Unknown)
                    {
                        ToggleButton();
                    }
                    else
                    {
                        // If the storage class is still Unknown after all reads, the control is
                        // locked instead of toggled.
                        LockControl("");
                    }
                }), null);
            }
        }

        /// <summary>
        /// Processes the write done (nothing yet)
        /// </summary>
        private void OnRecSpanWriteDone(RecSpanManager sender, bool success, RecSpanManager.RecSpanMgrData[] info, IDevice device)
        {
        }

        /// <summary>
        /// Loads the values.
        /// </summary>
        public override void LoadValues()
        {
            SetState(ControlState.Loading);

            // True if any target reports firmware >= 1024u; passed to the logic as its
            // local-devices flag.
            bool localDevices = Info.IDynParentControl.IResourceView.Targets.Devices.Any(d => { return d.IsDeviceFirmwareVersion(">=", 1024u); });

            // The button is set before the logic starts, so this first Storage read may already
            // launch span reads.
            ToggleButton();

            if (DControl != null)
                DControl.BringToFront();

            ArrayList dl = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            // On a null device list the method returns while the state is still Loading.
            if (dl == null)
                return;

            bool monitoring = true;
            // Without a monitor control, monitoring is assumed on; otherwise it is the inverse of
            // its Suspend flag.
            if(Info.IDynParentControl.IResourceView.IConfigView.DevSysMonitorControl != null)
            {
                monitoring = !Info.IDynParentControl.IResourceView.IConfigView.DevSysMonitorControl.Suspend;
            }

            // The last argument is a bit mask of the recording: index 0 gives 1, index 1 gives 2.
            DControl.Logic.Initiate(Info.IDynParentControl.IResourceView.Targets, true, localDevices, monitoring, 1 << m_recording);

            SetState(ControlState.Loaded);
        }

        /// <summary>
        /// Saves the values.
        /// </summary>
        public override void SaveValues()
        {
            // Frozen controls skip the restart and keep IsValueChanged, but the saved event is
            // sent either way.
            if (State != ControlState.Freeze)
            {
                DControl.Logic.RestartRunningRecordings();
                IsValueChanged = false;
            }
            SendEventValueSaved();
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            // Initialize runs only on the first Reset.
            if (!m_initialized)
            {
                Initialize();
                m_initialized = true;
            }
            // Clearing the flag lets the next Storage read issue the span reads again.
            m_spanManagerRequested = false;
            IsValueChanged = false;
        }

        /// <summary>
        /// Freezes the specified on.
        /// </summary>
        /// <param name="on">if set to <c>true</c> [on].</param>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            // Freezing stops the wrapped control and detaches the status handlers from every
            // target device; unfreezing starts it and attaches them, so handlers are only active
            // after Freeze(false).
            if (on)
            {
                DControl.Stop();
                foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    device.RecordingManager.statusChanged -= OnRecordingStatusChanged;
                    device.RecordingManager.actionStatusChanged -= OnActionStatusChanged;
                }
            }
            else
            {
                DControl.Start();
                foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    device.RecordingManager.statusChanged += OnRecordingStatusChanged;
                    device.RecordingManager.actionStatusChanged += OnActionStatusChanged;
                }
            }
        }

        /// <summary>
        /// Indicates whether the recorder is active
        /// </summary>
        private bool RecorderActive
        {
            get
            {
                // Returns on the first camera whose device reports this recording running for that
                // camera ID; with no cameras the result is false.
                foreach (var cam in Info.IDynParentControl.IResourceView.Targets.Cameras)
                {
                    if (cam.Device.RecordingManager.RecordingRunning(m_recording, cam.ID))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DynRecStatus() {
            // m_control must be set first because the following lines go through Control and
            // DControl.
            m_control = new RecStatusControl();

            Control.Controls[0].Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // Sizes are design units times Scale.WinScale, truncated, e.g. at scale 1.5 the
            // control is 49 by 88 pixels.
            DControl.Width = (int)(33 * Scale.WinScale);
            DControl.Height = (int)(59 * Scale.WinScale);

            m_recordingButton = new RecStartStopbutton();
            m_recordingButton.BackColor = ColorScheme.ControlBackgroundColor;
            m_recordingButton.Icon = "\uE083"; //play
            // The array holds the scheme's image colors twice in a row, so its length is twice the
            // scheme's.
            Color[] clrs = new Color[ColorScheme.ImageControlColors.Length * 2];
            Array.Copy(ColorScheme.ImageControlColors, clrs, ColorScheme.ImageControlColors.Length);
            Array.Copy(ColorScheme.ImageControlColors, 0, clrs, ColorScheme.ImageControlColors.Length, ColorScheme.ImageControlColors.Length);
            m_recordingButton.Colors = clrs;
            int x = (int)(2 * Scale.WinScale);
            int y = (int)(35 * Scale.WinScale);
            m_recordingButton.Location = new Point(x, y);
            m_recordingButton.Enabled = false;
            m_recordingButton.ForeColor = IxdalinColors2.IxdalinDarkGray;
            // The button fills the area right of and below its location, e.g. at scale 1 it sits
            // at (2, 35) with size 31 by 24.
            m_recordingButton.Size = new Size(DControl.Width - x, DControl.Height - y);
            m_recordingButton.Checkable = true;
            m_recordingButton.Click += m_RecordingButton_Click;
            Control.Controls.Add(m_recordingButton);
            // The label starts at Recording 1, since m_recording is 0 until SetAttribute changes
            // it.
            Info.Label = RecordingStatus.tr(string.Format("Recording {0} control", m_recording + 1));
        }

        /// <summary>
        /// Aligns the control placement on vCodec
        /// and updates its width and height 
        /// to get equal view to the recording icon
        /// </summary>
        /// <param name="orientation">The orientation: parallel or perpendicular</param>
        private void AlignControls(string orientation)
        {
            // Only "parallel" is handled; any other value keeps the constructor layout, and the
            // button's size is not changed here.
            if(orientation == "parallel")
            {
                DControl.Width = (int)(60 * Scale.WinScale);
                DControl.Height = (int)(33 * Scale.WinScale);
                int x = (int)(33 * Scale.WinScale);
                int y = (int)(5 * Scale.WinScale);
                m_recordingButton.Location = new Point(x, y);
            }
        }

        /// <summary>
        /// Called when [action status changed].
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="recording">The recording.</param>
        /// <param name="succeeded">if set to <c>true</c> [succeeded].</param>
        /// <param name="device">The device.</param>
        private void OnActionStatusChanged(RMAction action, int recording, bool succeeded, IDeviceBase device)
        {
            if (State == ControlState.Freeze)
                return;

            // Events for the other recording index are ignored.
            if (recording != m_recording)
                return;

            // Only succeeded actions are audited, but the button is refreshed in both cases.
            if (succeeded)
            {
                //actions succeeded, make an audit entry
                IoTarget target = new IoTarget();
                // Camera is tested before IDevice; a device of neither kind sends the audit with
                // an unset target.
                if (device is Camera)
                    target.Set(Enumerable.Empty<IDevice>(), new Camera[] { device as Camera }, TargetMode.VideoInputs);
                else if (device is IDevice)
                    target.Set(new IDevice[] { device as IDevice }, Enumerable.Empty<Camera>(), TargetMode.Devices);

                // AutoStartRecording is logged as started and any other action as stopped.
                SendAuditEvent(RecordingStatus.tr(action == RMAction.AutoStartRecording ? "Recording started" : "Recording stopped"),
                    string.Empty, target);
            }
            ToggleButton();
            if (DControl != null)
                DControl.Logic.Cnt = 0;
        }


        /// <summary>
        /// Called when [recording status changed].
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="line">The line.</param>
        /// <param name="recording">The recording.</param>
        /// <param name="running">if set to <c>true</c> [running].</param>
        private void OnRecordingStatusChanged(IDevice device, int line, int recording, bool running)
        {
            // Uses the same freeze and index filtering as OnActionStatusChanged, but writes no
            // audit entry.
            if (State == ControlState.Freeze)
                return;

            if (recording != m_recording)
                return;

            ToggleButton();
            if (DControl != null)
                DControl.Logic.Cnt = 0;
        }


        /// <summary>
        /// Starts or stops recording type 'm_recording' (Recording 1 or 2) on all targets.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void m_RecordingButton_Click(object sender, EventArgs e)
        {
            //get device connections:
            Dictionary<string, SCDevice> dict = new Dictionary<string, SCDevice>();
            // Builds one system-config entry per device URL ID; when IDs repeat, the first
            // device's entry is kept.
            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                SCDevice ec = SystemConfigCollection.GetSCDevice(dev.URL.ID);
                if (!dict.ContainsKey(dev.URL.ID))
                {
                    dict.Add(dev.URL.ID, ec);
                }
            }

            foreach (Camera c in Info.IDynParentControl.IResourceView.Targets.Cameras)
            {
                SCDevice ed = null;
                // A camera whose device ID is missing leaves ed null, and that null is passed to
                // StartRecording.
                dict.TryGetValue(c.Device.URL.ID, out ed);
                // The same Checked value decides for all cameras, so one click either stops or
                // starts recording on every target camera.
                if (m_recordingButton.Checked)
                {
                    c.Device.RecordingManager.StopRecording(m_recording, c.ID);
                }
                else
                {
                    c.Device.RecordingManager.StartRecording(m_recording, c.ID, ed);
                }
            }
        }
    }

    /// <summary>
    /// Start/Stop recording button
    /// </summary>
    public class RecStartStopbutton : ImageButton
    {

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Britetec.Forms.ImageButton" /> is checked.
        /// </summary>
        /// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
        public override bool Checked
        {
            get
            {
                return base.Checked;
            }
            set
            {
                // The base state is stored first; the icon is then picked from the new value and
                // the button repainted.
                base.Checked = value;
                SetImage(null, -1);
                if (value)
                {
                    Icon = "\uE082";
                }
                else
                {
                    Icon = "\uE083";
                }

                Invalidate();
            }
        }
    }
}
