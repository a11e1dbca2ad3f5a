/*
 * Builds a row of relay toggles, labelled as alarm outputs, for one or more devices and keeps each
 * toggle in step with those devices. DynRelayStatesBase.LoadValues resets the relays and has
 * CreateRelays lay out one button and label per relay. It then reads each relay's on state and
 * name from every target device. AddValue routes each answer by its integer tag to the matching
 * Relay, which updates its button or label only once every expected device has answered. Pushed
 * DIOut messages update relays afterwards. A button click writes the new state to all devices and
 * sends an audit event after the last reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Button without any UI: it only records an image file name per state and a checked flag.
    /// </summary>
    public class WebImageButton : IImageButton
    {
        public WebImageButton() { }

        public event Britetec.VidosLite.ConfigManager.Controls.ImageButton.CheckedChangedEvent checkedChanged;
        
        public Dictionary<Controls.ImageButton.ButtonState, string> States
        {
            get { return m_states; }
        }

        private Dictionary<Controls.ImageButton.ButtonState, string> m_states = new Dictionary<Controls.ImageButton.ButtonState, string>();
        private int m_width;
        private int m_height;
        private bool m_checked;

        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        public int Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        public bool Checked
        {
            get
            {
                return m_checked;
            }
            set
            {
                m_checked = value;
            }
        }

        public static string tr(string text)
        {
            return Britetec.Translator.Translate("DynRelayStates", text);
        }

        /// <summary>
        /// Unlike setting Checked directly, Check also raises checkedChanged. A Relay turns that
        /// into its stateChanged event, which leads to a device write.
        /// </summary>
        public void Check(bool value)
        {
            Checked = value;

            if (checkedChanged != null)
            {
                checkedChanged(value);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same state is registered twice, so each
        /// state can be set only once per button.
        /// </summary>
        public void SetImageState(string fileName, string ext, Controls.ImageButton.ButtonState state)
        {
            m_states.Add(state, fileName + ext);
        }
    }

    /// <summary>
    /// Windows Forms button used by FormsDynRelayStates; the image for each state is loaded through
    /// the icon manager.
    /// </summary>
    public class FormsImageButton : Controls.ImageButton, IImageButton
    {
        public override void SetImageState(string fileName, string ext, Controls.ImageButton.ButtonState state)
        {
            SetImage(Icons.IconManager.GetImage(fileName, ext), state);
        }

        public Dictionary<Controls.ImageButton.ButtonState, string> States
        {
            get { return GetImages; }
        }

        public void Check(bool val)
        {
            Checked = val;
        }
        
        /// <summary>
        /// The explicit interface members forward to the control's own Width and Height.
        /// </summary>
        int IImageButton.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }

        int IImageButton.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }
    }

    /// <summary>
    /// Pairs one button and one label for a single relay number. It merges the on states and names
    /// reported by several devices into what those two controls show.
    /// </summary>
    public class Relay<TLabel, TImageButon> : IRelay
           where TLabel : Controls.Forms.Interfaces.IControl, new()
           where TImageButon : IImageButton, new()
    {
        private int m_relayID;
        private bool m_error;
        /// <summary>
        /// These counts hold how many device answers LoadValues expects for the state and for the
        /// name. Each is raised by one per device and set back to zero by Reset.
        /// </summary>
        private int m_stateToReceive;
        private int m_nameToReceive;
        private IImageButton m_ImageButton;
        private Controls.Forms.Interfaces.IControl m_label;

        private string tr(string text)
        {
            return Britetec.Translator.Translate("DynRelayStates", text);
        }

        /// <summary>
        /// Each of the six button states gets its own image. Hooking checkedChanged here is what
        /// lets a click reach stateChanged. The Checked = false that follows does not raise the
        /// event on WebImageButton, where only Check raises it.
        /// </summary>
        private void CreateRelay()
        {
            ImageButton = new TImageButon();
            ImageButton.Width = 32;
            ImageButton.Height = 32;
            ImageButton.SetImageState("btn_relay", ".gif", Controls.ImageButton.ButtonState.Released);
            ImageButton.SetImageState("btn_relay_over", ".gif", Controls.ImageButton.ButtonState.ReleasedMouseOver);
            ImageButton.SetImageState("btn_relay_down", ".gif", Controls.ImageButton.ButtonState.ReleasedMouseDown);
            ImageButton.SetImageState("btn_relayon", ".gif", Controls.ImageButton.ButtonState.Pressed);
            ImageButton.SetImageState("btn_relayon_over", ".gif", Controls.ImageButton.ButtonState.PressedMouseOver);
            ImageButton.SetImageState("btn_relayon_down", ".gif", Controls.ImageButton.ButtonState.PressedMouseDown);
            ImageButton.checkedChanged += ImageButton_checkedChanged;
            ImageButton.Checked = false;

            Label = new TLabel();
            Label.AutoSize = true;

        }
        /// <summary>
        /// Keyed by device, so repeated answers from one device overwrite its entry instead of
        /// counting twice.
        /// </summary>
        private Dictionary<Resources.Devices.IDevice, bool> m_stateByDevice = new Dictionary<Resources.Devices.IDevice, bool>();        
        private Collections.ValueContainer.StringValueContainer m_svcName = new Collections.ValueContainer.StringValueContainer();

        public Relay()
        {
            CreateRelay();
        }

        public Relay(int id)
        {
            m_relayID = id;
            CreateRelay();
            Label.Text = tr("Alarm output") + " " + id.ToString();
        }

        public event StateChangedEvent stateChanged;

        public int ID
        {
            get
            {
                return m_relayID;
            }
            set
            {
                m_relayID = value;
            }
        }

        /// <summary>
        /// Reads and sets the button directly; setting it does not go through Check.
        /// </summary>
        public bool State
        {
            get
            {
                return ImageButton.Checked;
            }
            set
            {                
                ImageButton.Checked = value;
            }
        }

        public int StateToReceive
        {
            get
            {
                return m_stateToReceive;
            }
            set
            {
                m_stateToReceive = value;
            }
        }

        public int NameToReceive
        {
            get
            {
                return m_nameToReceive;
            }
            set
            {
                m_nameToReceive = value;
            }
        }

        public bool Error
        {
            set
            {
                m_error = value;
            }
        }

        public IImageButton ImageButton
        {
            get
            {
                return m_ImageButton;
            }
            set
            {
                m_ImageButton = value;
            }
        }

        public Controls.Forms.Interfaces.IControl Label
        {
            get
            {
                return m_label;
            }
            set
            {
                m_label = value;
            }
        }

        public void SetID(int id)
        {
            m_relayID = id;
            Label.Text = tr("Alarm output") + " " + id.ToString();
        }
 
        /// <summary>
        /// Ignored while the relay is in error. The button changes only when the number of devices
        /// heard from equals StateToReceive. At that point all stored values are fed into a
        /// BoolValueContainer. Unless the container reports multiple values, the button takes the
        /// combined value; otherwise it keeps its previous state. Example: with StateToReceive 2,
        /// device A's answer stores one entry and waits, and device B's answer brings the count to
        /// 2 and triggers the merge.
        /// </summary>
        public void SetOn(Resources.Devices.IDevice device, bool on)
        {
            if (m_error)
            {
                return;
            }

            if(!m_stateByDevice.ContainsKey(device))
            {
                m_stateByDevice.Add(device, on);
            }
            else
            {
                m_stateByDevice[device] = on;
            }

            if(m_stateToReceive == m_stateByDevice.Count)
            {
                Collections.ValueContainer.BoolValueContainer boolValueContainer = new Collections.ValueContainer.BoolValueContainer();
                foreach(KeyValuePair<Resources.Devices.IDevice, bool> pair in m_stateByDevice)
                {
                    boolValueContainer.Value = pair.Value;
                }

                if (!boolValueContainer.MultipleValue)
                {
                    ImageButton.Checked = boolValueContainer.Value;
                }
            }
        }

        /// <summary>
        /// Each name is added to the container. Once NameToReceive names have arrived, the label
        /// shows the single name, or the translated "multiple" text when the container reports
        /// differing names. Until then the label keeps its previous text.
        /// </summary>
        public void SetName(string name)
        {
            if (m_error)
            {
                return;
            }

            m_svcName.Value = name;
            if (m_nameToReceive == m_svcName.ValueCount)
            {
                if(!m_svcName.MultipleValue)
                {
                    Label.Text = m_svcName.Value;
                }
                else
                {
                    Label.Text = Translations.Multiple;
                }                
            }
        }

        public void SetError(bool err)
        {
            m_error = err;
        }

        /// <summary>
        /// Returns the relay to its state before loading. Per-device values and names are
        /// forgotten, the error is cleared, both expected counts become zero, and the default
        /// translated label with the ID is restored.
        /// </summary>
        public void Reset()
        {
            m_stateByDevice.Clear();
            m_error = false;
            m_svcName.Reset();
            m_stateToReceive = 0;
            m_nameToReceive = 0;
            Label.Text = tr("Alarm output") + " " + ID.ToString();
        }

        /// <summary>
        /// Forwards the button change together with this relay, so the owner knows which relay ID
        /// to write.
        /// </summary>
        public void ImageButton_checkedChanged(bool _checked)
        {
            if (stateChanged != null)
            {
                stateChanged(this, _checked);
            }
        }
    }

    public class DynRelayStatesBase<T> : DynControl<object>, Resources.Devices.IMessageConsumer
         where T : class, Controls.Forms.Interfaces.IControl, new()
    {
        /// <summary>
        /// Only DIOut is subscribed, so pushed messages carry relay on states.
        /// </summary>
        private Britetec.RcpPlus.OpCode[] m_subscribedOpcodes = new Britetec.RcpPlus.OpCode[1];

        private static int m_instances = 0;

        /// <summary>
        /// Relays are keyed by relay number. The same numbers are used as read tags in LoadValues
        /// and as message indices in MessageReceived.
        /// </summary>
        public Dictionary<int, IRelay> m_relayById = new Dictionary<int, IRelay>();
        /// <summary>
        /// Stays -1 unless the relayid attribute sets it. A positive value restricts the control to
        /// that one relay.
        /// </summary>
        public int m_relayId = -1;

        private bool m_messageSubscribed = false;

        public DynRelayStatesBase()
        {
            m_control = new T();            
            m_subscribedOpcodes[0] = Britetec.RcpPlus.OpCode.DIOut;
        }

        private string tr(string text)
        {
            return Britetec.Translator.Translate("DynRelayStates", text);
        }

        public T DControl
        {
            get { return m_control as T; }
        }

        public int RelayId
        {
            set
            {
                m_relayId = value;
            }
        }

        public Dictionary<int, IRelay> Relays
        {
            get { return m_relayById; }
        }

        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Built once and shared by all instances through the static field. Its factory creates a
        /// FormsDynRelayStates whatever T is.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                if (m_classInfo == null)
                {
                    m_classInfo = new ClassInfo();

                    m_classInfo.SetName("relaystates");
                    m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                }
                return m_classInfo;
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new FormsDynRelayStates();
        }

        /// <summary>
        /// The base class sees every attribute first. A relayid value that Convert.ToInt32 rejects,
        /// with a FormatException or OverflowException, is logged and leaves the previous relay id
        /// unchanged.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "relayid")
            {
                try
                {
                    RelayId = Convert.ToInt32(val);
                }
                catch (Exception e)
                {
                    Logging.CmLog.Log(LoggingType.Error, "DynRelayStates.SetAttribute relayid: " + e.Message);
                }
            }
        }

        public override void LoadValues()
        {
            // Reset comes first, so the per-relay counters raised below start from zero for this
            // load.
            Reset();
            if (m_relayId > 0)
            {
                if (m_relayById.Count != 1)
                {
                    (this as ICreateRelay).CreateRelays(m_relayId, 1);                    
                }
            }
            else
            {
                // min starts at 1000 and max at 0. With no target devices they stay that way,
                // which calls CreateRelays(1, 0) and leaves no relays unless 1000 already exist.
                // Example: devices with 2 and 4 outputs give min 2 and max 4, so relays 1 to 4 are
                // built whenever the current count is not 2.
                int min = 1000;
                int max = 0;
                foreach (Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    if (device.Capabilities.DigitalOutputCount < min)
                    {
                        min = device.Capabilities.DigitalOutputCount;
                    }
                    if (device.Capabilities.DigitalOutputCount > max)
                    {
                        max = device.Capabilities.DigitalOutputCount;
                    }
                }
                if (m_relayById.Count != min)
                {
                    (this as ICreateRelay).CreateRelays(1, max);
                }                              
            }

            // Every relay asks every device for two values, its state and its name, both tagged
            // with the relay number so AddValue can route them. Example: 4 relays and 3 devices
            // give RequestCount 24, and each relay expects 3 states and 3 names.
            int sum = 0;
            
            foreach (KeyValuePair<int, IRelay> relayPair in m_relayById)
            {                                          
                foreach (Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    sum += 2;
                    m_relayById[relayPair.Key].StateToReceive += 1;
                    device.ReadDeviceValue(Britetec.RcpPlus.OpCode.DIOut, (UInt16)relayPair.Key, GetValueOptions(null).IntTag(relayPair.Key));
                    m_relayById[relayPair.Key].NameToReceive += 1;                    
                    device.ReadDeviceValue(Britetec.RcpPlus.OpCode.TCXHS, (UInt16)relayPair.Key, GetValueOptions(null).IntTag(relayPair.Key));                    
                }                
            }
            RequestCount = sum;
            // Subscribing after the reads lets pushed DIOut changes keep the relays current. The
            // flag stops a second subscription on later loads.
            if (!m_messageSubscribed)
            {
                SubscribeMessages(true);
            }
        }

        /// <summary>
        /// Null values return before ReceivedCount is raised. Values whose tag names no known relay
        /// also return uncounted. The first id prefix carries a bool, which is passed to SetOn with
        /// the answering device; the second carries the name text.
        /// </summary>
        public override void AddValue(string id, object val, Utility.ValueOptions vo = null)
        {
            if (val == null) return;

            if (id.StartsWith("rcpp:01C10030"))
            {
                if (!m_relayById.ContainsKey(vo.iTag))
                {
                    return;
                }
                m_relayById[vo.iTag].SetOn(vo.Device, (bool)val);
            }
            else
            if (id.StartsWith("rcpp:01091430"))
            {
                if (!m_relayById.ContainsKey(vo.iTag))
                {
                    return;
                }
                m_relayById[vo.iTag].SetName(val.ToString());
            }
            ReceivedCount++;
            CheckReceiveStatus();
        }

        /// <summary>
        /// Puts the addressed relay into error, so its later SetOn and SetName calls are ignored
        /// until Reset or a pushed message clears it. Only failed reads re-check the receive
        /// status; failed writes just set ReadWriteError.
        /// </summary>
        public override void RWError(string id, Utility.ValueOptions vo)
        {
            if (id.StartsWith("rcpp:01C10030"))
            {
                if (!m_relayById.ContainsKey(vo.iTag))
                {
                    return;
                }
                m_relayById[vo.iTag].SetError(true);            
            }
            else
            if (id.StartsWith("rcpp:01091430"))
            {
                if (!m_relayById.ContainsKey(vo.iTag))
                {
                    return;
                }
                m_relayById[vo.iTag].SetError(true);
            }
            ReadWriteError = true;

            if (vo.IsReadOperation)
            {
                CheckReceiveStatus();
            }
        }

        /// <summary>
        /// Pushed updates are ignored while frozen, for other opcodes, for null values and for
        /// relay numbers that have no relay here. A valid push clears the relay's error first,
        /// because SetOn would otherwise drop the value, and then notifies listeners that the value
        /// changed.
        /// </summary>
        public void MessageReceived(Resources.Devices.IDevice device, Britetec.RcpPlus.OpCode opcode, UInt16 num, object val)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            if (opcode != Britetec.RcpPlus.OpCode.DIOut)
            {
                return;
            }

            if (val == null)
            {
                return;
            }

            if (!m_relayById.ContainsKey(num))
            {
                return;
            }

            m_relayById[num].SetError(false);
            m_relayById[num].SetOn(device, (bool)val);

            SendEventValueChanged();
        }

        /// <summary>
        /// A frozen control stops listening for pushed messages, and unfreezing subscribes again.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            m_instances += on ? -1 : +1;

            SubscribeMessages(!on);
        }

        public override void Reset()
        {
            base.Reset();
            foreach (KeyValuePair<int, IRelay> relayPair in m_relayById)
            {                
                relayPair.Value.Reset();
            }
        }

        /// <summary>
        /// Returns at once when the subscription is already in the wanted state. With no target
        /// devices nothing is subscribed and the flag stays false, so a later call tries again.
        /// Each device receives the parent's Sync object with its subscription.
        /// </summary>
        internal void SubscribeMessages(bool on)
        {
            if (m_messageSubscribed == on)
            {
                return;
            }
            if (Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                m_messageSubscribed = false;
                return;
            }
            foreach (Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                if (on)
                {
                    device.SubscribeMessage(this, m_subscribedOpcodes, Info.IDynParentControl.Sync);
                }
                else
                {
                    device.UnSubscribeMessage(this, m_subscribedOpcodes);
                }
            }
            m_messageSubscribed = on;
        }

        /// <summary>
        /// Wenn der User mit der Maus auf einen Button klickt, wird das hier wirksam.
        /// </summary>
        public void relay_stateChanged(IRelay relay, bool _on)
        {
            // This snapshot is passed as the tag of every write. Each response removes its own
            // device from it, so the count reaches zero once every device has answered.
            List<Resources.Devices.IDevice> targets = Info.IDynParentControl.IResourceView.Targets.Devices.ToList<Resources.Devices.IDevice>();
            // The Saving state lasts until every target device has answered the write. If a device
            // never answers, the control stays in Saving.
            SetState(ControlState.Saving);
            foreach (Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                // Every device gets the same relay ID and value, and each callback carries the
                // shared targets list as its tag.
                device.WriteDeviceValue(Britetec.RcpPlus.OpCode.DIOutWR, (ushort)relay.ID, _on, new Utility.ValueOptions(this,
                   new Resources.Devices.Device.ValueResponseEvent((id, val, vo) =>
                   {
                       // A callback whose tag is not a device list is ignored.
                       if (!(vo.Tag is IEnumerable<Resources.Devices.IDevice> pl))
                       {
                           return;
                       }

                       List<Resources.Devices.IDevice> tose = targets;
                       bool done;
                       lock (tose)
                       {
                           // Remove returns false for a device that was already removed, so a
                           // duplicate answer cannot finish the write early. The lock keeps each
                           // removal and the count check together when answers overlap.
                           done = tose.Remove(vo.Device) && tose.Count == 0;
                       }
                       if (done)
                       {
                           // The audit entry records the translated action, the new value, the
                           // target set and the relay's current label text.
                           SendAuditEvent(_on ? tr("Enabled") : tr("Disabled"), _on.ToString(),
                               Info.IDynParentControl.IResourceView.Targets,
                               relay.Label.Text);
                           setreadonly();
                       }
                   }
                 ), targets));
            }
            // Local helper that returns the control to Idle once the last answer has been handled.
            void setreadonly()
            {
                SetState(ControlState.Idle);
            }
        }
    }

    /// <summary>
    /// Windows Forms version that lays the relays out in a two-row table inside a user control.
    /// </summary>
    public class FormsDynRelayStates : DynRelayStatesBase<Controls.Forms.UserControl>, ICreateRelay
    {
        // Tabcelle, legt die Position der einzelnen Relays im Control fest
        public TableLayoutPanel m_tableLayoutPanel = new TableLayoutPanel();

        /// <summary>
        /// The user control starts at 18x45 and the table sizes itself. The SizeChanged handler
        /// keeps the user control the same size as the table.
        /// </summary>
        public FormsDynRelayStates() : base()
        {
            DControl.SuspendLayout();
            DControl.Name = "DynRelayStatesControl";
            DControl.Size = new System.Drawing.Size(18, 45);
            DControl.ResumeLayout(false);


            m_tableLayoutPanel.Height = 10;
            m_tableLayoutPanel.Width = 70;
            m_tableLayoutPanel.AutoSize = true;
            DControl.Controls.Add(m_tableLayoutPanel);

            m_tableLayoutPanel.SizeChanged += new EventHandler(m_tableLayoutPanel_SizeChanged);
        }

        /// <summary>
        /// Rebuilds from scratch: panel children, styles and the Relays map are cleared, so earlier
        /// relays are dropped. One column is added per relay; row 0 holds the buttons and row 1 the
        /// labels.
        /// </summary>
        public void CreateRelays(int startIndex, int count)
        {
            TableLayoutPanel tableLayoutPanel = m_tableLayoutPanel;
            tableLayoutPanel.Controls.Clear();
            tableLayoutPanel.ColumnStyles.Clear();
            tableLayoutPanel.RowStyles.Clear();
            Relays.Clear();
            tableLayoutPanel.ColumnCount = count;
            tableLayoutPanel.RowCount = 2;
            for (int index = startIndex; index < startIndex + count; index++)
            {
                tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            }
            // Row and column styles are cleared and added again on every call.
            tableLayoutPanel.RowStyles.Add(new RowStyle());
            tableLayoutPanel.RowStyles.Add(new RowStyle());

            for (int index = startIndex; index < startIndex + count; index++)
            {
                IRelay iRelay = new Relay<Controls.Forms.Label, FormsImageButton>(index);
                // This subscription connects a click on the relay's button to relay_stateChanged,
                // which writes the state to the devices.
                iRelay.stateChanged += relay_stateChanged;
                if (iRelay.ImageButton is Control)
                {
                    // The column is index - 1, so startIndex 1 with count 4 fills columns 0 to 3.
                    tableLayoutPanel.Controls.Add(iRelay.ImageButton as Control, index - 1, 0);
                }
                if (iRelay.Label is Control)
                {
                    tableLayoutPanel.Controls.Add(iRelay.Label as Control, index - 1, 1);
                }
                Relays.Add(index, iRelay);

                // When the control's own label is set, it becomes the tooltip of every relay
                // button.
                if (!string.IsNullOrEmpty(Info.Label))
                {
                    SetToolTip(Info.Label, iRelay.ImageButton as Control, true);
                }
            }
            // Copies the table size at once; later size changes follow through
            // m_tableLayoutPanel_SizeChanged.
            DControl.Width = tableLayoutPanel.Width;
            DControl.Height = tableLayoutPanel.Height;
        }

        private void m_tableLayoutPanel_SizeChanged(object sender, EventArgs e)
        {
            DControl.Width = m_tableLayoutPanel.Width;
            DControl.Height = m_tableLayoutPanel.Height;

        }

    }

}
