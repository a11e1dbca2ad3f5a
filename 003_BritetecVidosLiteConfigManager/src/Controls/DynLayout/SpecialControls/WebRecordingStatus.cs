/*
 * Reports the recording status of the parent view's targets as text, without any GUI. It wraps
 * RecordingStatusLogic. LoadValues initiates the logic for one recording, hooks action-status
 * events and sends a first value string. Freeze(false) starts a 5-second timer and subscribes to
 * recording-state and data-rate messages; Freeze(true) reverses both. Messages and action events
 * reset the logic's Cnt to zero. A timer tick rebuilds the status, target and data-rate text only
 * when the logic reports Update and Cnt is zero. The display-related interface methods are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
    public class WebRecordingStatus : DynControl<object>, IMessageConsumer, IRecordingStatusControl
    {
        /// <summary>
        /// Elapsed runs on a thread-pool thread, so OnTimerElapsed and the value string update
        /// happen off the caller's thread.
        /// </summary>
        private System.Timers.Timer m_timer;
        /// <summary>
        /// Zero-based recording index, 0 or 1. It selects PRIMARY or SECONDARY and the mask 1
        /// &lt;&lt; m_recording passed to the logic.
        /// </summary>
        private int m_recording;
        #region DynControl Members
        /// <summary>
        /// return ControlInfo
        /// </summary>
        public override ClassInfo ClassInfo { get { return DynRecStatus.GetClassInfo(); } }
        #endregion

        private RecordingStatusLogic m_logic = new RecordingStatusLogic();
        /// <summary>
        /// constructor
        /// </summary>
        public WebRecordingStatus()
        {
            m_logic = new RecordingStatusLogic();

            // setting the parent instantly disables the control timer
            m_logic.SetParent(this);
            m_timer = new System.Timers.Timer();
            m_timer.Interval = 5000;
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
            this.ReadOnly = true;
        }

        public override void SetAttribute(string key, string val)
        {
            // Values 1 and 2 become 0 and 1, and any other number becomes 0. int.TryParse also
            // sets 0 on non-numeric input, so that input selects the first recording as well.
            if (key == "recording")
            {
                if (int.TryParse(val, out m_recording))
                {
                    if (m_recording >= 1 && m_recording <= 2)
                        m_recording--;
                    else
                        m_recording = 0;
                }
            }
            base.SetAttribute(key, val);
        }

        public RecordingStatusLogic Logic { get { return m_logic; } }
        public DisplayModeEn DisplayModeParent { set { } }
        public override void Dispose()
        {
            this.Stop();
            base.Dispose();
        }

        public void Stop()
        {
            m_timer.Stop();
        }

        /// <summary>
        /// Does nothing while the timer runs. Otherwise it resets Cnt, checks status at once and
        /// only then starts polling.
        /// </summary>
        public void Start()
        {
            if (!this.m_timer.Enabled)
            {
                m_logic.Cnt = 0;
                m_logic.CheckStatus();
                m_timer.Start();
            }
        }

        public void SetIcon()
        {
            // Do Net, No GUI-Control!
        }

        public void SetToolTipTitle(string title)
        {
            // Do Net, No GUI-Control!
        }

        public void ClearParentControls()
        {
            // Do Net, No GUI-Control!
        }

        public void ClearParent()
        {
            // Do Net, No GUI-Control!
        }

        public void InitLEDs(int ledCols, int ledRows)
        {
            // Do Net, No GUI-Control!
        }

        public void OnStatusReadGUI(LedStatusEn ledStatusCumulative, int[,] outLeds)
        {
            // Do Net, No GUI-Control!
        }

        public void OnReadDoneParent()
        {
            // Do Net, No GUI-Control!
        }

        public void OnSpanSwitchDoneParent()
        {
            // Do Net, No GUI-Control!
        }

        /// <summary>
        /// Cnt is reset to zero by Start, by MessageReceived and by action-status events. A tick
        /// refreshes and sends a value only when the logic also reports Update.
        /// </summary>
        private void OnTimerElapsed(Object target, System.Timers.ElapsedEventArgs arg)
        {
            if (m_logic.Update && m_logic.Cnt == 0)
            {
                m_logic.CheckStatus();

                ValueString = GetValueString();
                SendEventValueReceived();
            }
        }

        public override void LoadValues()
        {
            // initial plist is not needed if iq-presets are always enabled, created by systemdesign independent of
            // avaliability of recording rule targetMode., whereby a pstreamcontroller is only needed if there are more
            // than one camera, which should be the only speciality of vipxSingleCam devices
            // so it should be clear that there shouldn't be an error (even the previous code was copied from streamcontroller)
            //   control was never initiated. but it might not be a problem, better safe than sorry  
            // maybe the iq and nbc check is obsolete, maybe it should be replaced with rcpUtil.IsStreamControllerAvailable

            bool initialPlist = RcppUtil.AllDeviceFamilyMatch(
                Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList(), new string[] { "vipx_v4", "nbc" });

            // Mask example: m_recording 0 gives 1 and m_recording 1 gives 2.
            m_logic.Initiate(Info.IDynParentControl.IResourceView.Targets, true, initialPlist, true, 1 << m_recording);

            // Any action-status change on a target device resets Cnt, which lets the next timer
            // tick refresh.
            Info.IDynParentControl.IResourceView.Targets.Devices.ForEach(d => d.RecordingManager.actionStatusChanged += RecordingManager_actionStatusChanged);

            m_logic.CheckStatus();
            ValueString = GetValueString();
            SendEventValueReceived();
        }
        public override void SaveValues()
        {
            // restart recordings
            m_logic.RestartRunningRecordings();
            SendEventValueSaved();
        }
        public override void Freeze(bool on)
        {
            // Computed before base.Freeze changes State, so only real transitions start or stop
            // the timer and change subscriptions; repeating Freeze(true) does nothing more.
            bool frozenChanged = (on != (this.State == ControlState.Freeze));

            base.Freeze(on);

            if (!frozenChanged)
                return;

            if (on)
            {
                Stop();

                Info.IDynParentControl.IResourceView.Targets.Devices.ForEach(d => d.UnSubscribeMessage(this));
            }
            else
            {
                Start();

                // Subscribes to both opcodes regardless of the recording; MessageReceived filters
                // them by m_recording.
                Info.IDynParentControl.IResourceView.Targets.Devices.ForEach(d =>
                    d.SubscribeMessage(this, new RcpPlus.OpCode[] { DeviceTags.RECSTATE_8, DeviceTags.RECDATARATE_8 }, Info.IDynParentControl.Sync));
            }
        }

        private void CreateNode(System.Xml.XmlWriter xmlWriter, string name, Dictionary<string, string> attributes, string value)
        {
            xmlWriter.WriteStartElement(name);
            foreach (KeyValuePair<string, string> attribute in attributes)
                xmlWriter.WriteAttributeString(attribute.Key, attribute.Value);
            xmlWriter.WriteString(value);
            xmlWriter.WriteEndElement();
        }


        /// <summary>
        /// True when the matching entries cover the whole target. Devices mode needs one entry per
        /// camera across all devices, e.g. devices with 2 and 1 cameras need 3 entries. VideoInputs
        /// mode needs one per selected camera. Other selection modes always pass.
        /// </summary>
        private bool ContainsAll(IIoTarget target, List<RecordingStatusLogic.TargetInfo> list)
        {
            List<RecordingStatusLogic.TargetInfo> entries = Entries(target, list);

            if (target.SelectionMode == TargetMode.Devices)
            {
                if (entries.Count != target.Devices.Sum(d => d.Camera.Count()))
                    return false;
            }
            if (target.SelectionMode == TargetMode.VideoInputs)
            {
                if (entries.Count != target.Cameras.Count())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only entries that belong to the current selection. Devices mode takes every entry
        /// of each device. VideoInputs mode matches device and camera ID. Other modes yield an
        /// empty list.
        /// </summary>
        private List<RecordingStatusLogic.TargetInfo> Entries(IIoTarget target, List<RecordingStatusLogic.TargetInfo> list)
        {
            List<RecordingStatusLogic.TargetInfo> entries = new List<RecordingStatusLogic.TargetInfo>();

            // only add targetInfos which are a in target. this is needed in case of different smart selections to only have the
            // selected items in the mode entry.
            // if the lists are the same, everything is added
            if (target.SelectionMode == TargetMode.Devices)
            {
                foreach (IDevice dev in target.Devices)
                    entries.AddRange(list.Where(ti => ti.Device == dev).ToList());
            }
            if (target.SelectionMode == TargetMode.VideoInputs)
            {
                foreach (Camera cam in target.Cameras)
                    entries.AddRange(list.Where(ti => ti.Device == cam.Device && ti.Camera == cam.ID).ToList());
            }

            return entries;
        }

        /// <summary>
        /// For Status and Target, each entry's value is assigned to the container in turn. Data
        /// rates are collected: one is shown as is, and several are averaged and rounded to even.
        /// For example, 1000 and 1501 average 1250.5, which becomes 1250. labels adds the
        /// translated prefix.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValueContainer Get(IIoTarget target, List<RecordingStatusLogic.TargetInfo> list, RecordingStatusLogic.TargetInfo.Property prop, bool labels = false)
        {
            Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValueContainer container = new Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValueContainer();
            List<uint> datarates = new List<uint>();
            foreach (RecordingStatusLogic.TargetInfo ti in Entries(target, list))
            {
                switch (prop)
                {
                    case RecordingStatusLogic.TargetInfo.Property.Status:
                        container.Value = labels ? RecordingStatus.tr("Status: ") + ti.Status : ti.Status;
                        break;
                    case RecordingStatusLogic.TargetInfo.Property.Target:
                        container.Value = labels ? RecordingStatus.tr("Target: ") + ti.Target : ti.Target;
                        break;
                    case RecordingStatusLogic.TargetInfo.Property.Datarate:
                        datarates.Add(ti.Datarate);
                        break;
                    default:
                        break;
                }
            }

            if (datarates.Count == 1)
                container.Value = labels ? string.Format(RecordingStatus.tr("Data rate: {0} kbps"), datarates.First()) : datarates.First().ToString();
            else if (datarates.Count > 1)
                container.Value = labels ? string.Format(RecordingStatus.tr("Avg. data rate: {0} kbps"), (uint)Math.Round(datarates.Average(d => (double)d))) : ((uint)Math.Round(datarates.Average(d => (double)d))).ToString();

            return container;
        }

        private void Get(System.Xml.XmlWriter xmlWriter, RecordingStatusLogic.TargetInfo.Property prop)
        {
            RecordingStatus.RecStatus.RecordingIndex recIdx = m_recording == 0 ? RecordingStatus.RecStatus.RecordingIndex.PRIMARY : RecordingStatus.RecStatus.RecordingIndex.SECONDARY;
            IIoTarget target = Info.IDynParentControl.IResourceView.Targets;
            // Copies the shared static attribute set so that adding "multiple" never alters
            // defText or defNumber.
            Dictionary<string, string> formatting = new Dictionary<string, string>(prop == RecordingStatusLogic.TargetInfo.Property.Datarate ? defNumber : defText);
            string content = "Unknown";
            // Content stays "Unknown" unless the logic has entries for this recording and they
            // cover the whole target.
            if (m_logic.TargetInfosForRecordings.ContainsKey(recIdx) && ContainsAll(target, m_logic.TargetInfosForRecordings[recIdx]))
            {
                var container = Get(target, m_logic.TargetInfosForRecordings[recIdx], prop);
                if (container.MultipleValue)
                    formatting.Add("multiple", "true");
                content = container.Value;
            }
            CreateNode(xmlWriter, Nodes[prop], formatting, content);
        }

        /// <summary>
        /// Builds one line per property in Nodes' enumeration order, joined with CRLF. It returns
        /// an empty string when the entries are missing or incomplete.
        /// </summary>
        private string GetValueString()
        {
            RecordingStatus.RecStatus.RecordingIndex recIdx = m_recording == 0 ? RecordingStatus.RecStatus.RecordingIndex.PRIMARY : RecordingStatus.RecStatus.RecordingIndex.SECONDARY;
            IIoTarget target = Info.IDynParentControl.IResourceView.Targets;
            StringBuilder sb = new StringBuilder();
            if (m_logic.TargetInfosForRecordings.ContainsKey(recIdx) && ContainsAll(target, m_logic.TargetInfosForRecordings[recIdx]))
            {
                foreach(var kvp in Nodes)
                {
                    var container = Get(target, m_logic.TargetInfosForRecordings[recIdx], kvp.Key, true);
                    if (sb.Length > 0)
                        sb.Append("\r\n");
                    sb.Append(container.Value);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Resets Cnt for any action, recording or device.
        /// </summary>
        private void RecordingManager_actionStatusChanged(RMAction action, int recording, bool succeeded, IDeviceBase device)
        {
            m_logic.Cnt = 0;
        }

        #region IMessageConsumer Members
        /// <summary>
        /// gets called for report messages
        /// </summary>
        /// <param name="device"></param>
        /// <param name="opCode"></param>
        /// <param name="num"></param>
        /// <param name="val"></param>
        public void MessageReceived(IDevice device, RcpPlus.OpCode opCode, ushort num, object val)
        {
            // RECSTATE_8 counts only when m_recording is 0 and RECDATARATE_8 only when it is 1;
            // every other opcode is ignored and leaves Cnt unchanged.
            switch (opCode)
            {
                case DeviceTags.RECSTATE_8:
                    if (m_recording != 0)
                        return;
                    break;
                case DeviceTags.RECDATARATE_8:
                    if (m_recording != 1)
                        return;
                    break;
                default:
                    return;
            }
            m_logic.Cnt = 0;
        }
        #endregion

        /// <summary>
        /// Maps each property to its XML element name and sets which lines GetValueString builds.
        /// </summary>
        private static Dictionary<RecordingStatusLogic.TargetInfo.Property, string> Nodes = new Dictionary<RecordingStatusLogic.TargetInfo.Property, string>()
            {
                { RecordingStatusLogic.TargetInfo.Property.Status, "Status" },
                { RecordingStatusLogic.TargetInfo.Property.Target, "Target" },
                { RecordingStatusLogic.TargetInfo.Property.Datarate, "Datarate" }
            };

        /// <summary>
        /// Shared attribute sets for text and number nodes; Get copies them before adding anything.
        /// </summary>
        private static Dictionary<string, string> defText = new Dictionary<string, string>()
            {
                {"type", "text" },
                {"mode", "readonly" }
            };
        private static Dictionary<string, string> defNumber = new Dictionary<string, string>()
            {
                { "type", "number" },
                { "mode", "readonly" }
            };
    }
}
