/*
 * Edits the alarm-output settings of a set of devices. A drop-down selects an output from 1 to 12,
 * and the other controls show and write that output's type, its data value, its auxiliary
 * parameter and, where supported, its relay name. LoadValues rebuilds the value maps for the first
 * device's type and sends reads for the selected output. SetValue and RWError count the replies,
 * and CheckReceiveStatus re-enables the panel once all of them are in. Each edit handler writes to
 * every device; ValueWritten and RWError count the acknowledgements, and CheckSaveStatus then asks
 * the parent to reload so that the dependent controls follow the new values. The m_init flag mutes
 * the change handlers while code fills the controls itself, and relay-name edits are held back by
 * a one-second timer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Summary description for G4adAlarmOutputsControl.
    /// </summary>
    public class G4adAlarmOutputsControl : FlowLayoutPanel
    {
        /// <summary>
        /// True while the controls are being built or filled by code. Every change handler returns
        /// at once while it is set, so programmatic updates never trigger writes or reloads.
        /// LoadValues sets it and InitGUI clears it.
        /// </summary>
        private bool m_init = true;
        DynComboBox m_comboBoxOutputOptionType;
        DynComboBox m_comboBoxOutputOptionData;
        DynSlider m_sliderOutputOptionData;
        DynComboBox m_comboBoxOutputOptionDataAux;
        DynTextBox m_textBoxRelaisName;
        Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList m_comboBoxAlarmOutputNumber;
        /// <summary>
        /// Holds the non-null devices copied from Devices on each LoadValues. All reads and writes
        /// go to these devices, and the first entry decides m_deviceType and the digital output
        /// count used for visibility.
        /// </summary>
        ArrayList m_devices = new ArrayList();
        G4adAlarmOutputs m_parent;
        /// <summary>
        /// Assigned each device's DigitalOutputCount in LoadValues. The relay-name box is shown
        /// only when MultipleValue is false and Value is above zero.
        /// </summary>
        Int32ValueContainer m_ivcDigitalOutputCount = new Int32ValueContainer();
        /// <summary>
        /// Holds the value read from the data ID. It is kept aside because UpdateDataControls must
        /// know the selected type before it decides whether the value goes to the data combo, the
        /// slider or the aux combo.
        /// </summary>
        UInt16ValueContainer m_ivcOutputOptionData = new UInt16ValueContainer();
        /// <summary>
        /// Read bookkeeping. LoadValues sets m_valuesToReceive to the number of reads issued,
        /// SetValue raises m_receivedCount for each matching reply, and CheckReceiveStatus compares
        /// the two.
        /// </summary>
        int m_receivedCount;
        int m_valuesToReceive;
        /// <summary>
        /// Write bookkeeping. Each save method sets m_valuesToSave to the number of writes it
        /// issues, and ValueWritten raises m_savedCount for each matching acknowledgement.
        /// </summary>
        int m_savedCount;
        int m_valuesToSave;
        /// <summary>
        /// Counts failed reads and writes reported by RWError. A cycle counts as finished with
        /// errors once the successes plus this count reach the expected total.
        /// </summary>
        int m_rwErrorCount;
        /// <summary>
        /// False while a save method is issuing its writes and true after the loop ends.
        /// CheckSaveStatus therefore settles a write cycle only after every write has been issued.
        /// </summary>
        bool m_sendDone;
        /// <summary>
        /// Stays true in this code. CheckReceiveStatus requires it before it treats a read cycle as
        /// complete.
        /// </summary>
        bool m_sendRequestDone = true;
        /// <summary>
        /// Type of the first device in m_devices. It selects which family branch builds the value
        /// maps and updates the controls; the types of the other devices are not consulted.
        /// </summary>
        Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType m_deviceType;
        /// <summary>
        /// Fetched through the parent's resource view on every access, so each use builds a fresh
        /// list. LoadValues returns early when it is null.
        /// </summary>
        protected ArrayList Devices { get { return m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList(); } }
        /// <summary>
        /// Set in LoadValues by RcppUtil.IsDeviceFamily, using "&gt;=" against V551. It selects
        /// which intelligent-tracking rule CreateOutputOptionTypeValueMapG4 applies.
        /// </summary>
        bool m_isBEVipXFamilyV551;
        /// <summary>
        /// When true, a finished read cycle neither raises SendEventValueReceived nor sets
        /// ReadWriteError. A change of output and every reload after a save set it; only Reset
        /// clears it.
        /// </summary>
        bool m_doNotSendValueReceived;
        /// <summary>
        /// Set by SaveRelaisName. The next completed write cycle then returns without calling
        /// m_parent.LoadValues, and CheckSaveStatus clears the flag.
        /// </summary>
        bool m_doNotReloadSettings;
        /// <summary>
        /// Debounce timer for relay-name edits. CreateControls creates it, OnRelaisNameChanged
        /// restarts it, and a tick or Freeze(true) stops it.
        /// </summary>
        System.Windows.Forms.Timer m_saveTimer;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Translates text under the "G4adAlarmOutputs" context. It handles the labels and also
        /// whole value-map strings, keys included.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("G4adAlarmOutputs", text);
        }

        //
        // create the controls
        //
        public void CreateControls()
        {
            // With m_init set, the SelectedIndexChanged raised by setting SelectedIndex below
            // returns at once, and so does any valueChanged fired while the controls are
            // configured.
            m_init = true;

            int w = IxdalinStyle.GetControlWidth(this);

            // alarm output number

            m_comboBoxAlarmOutputNumber = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList(); // storing changed value in temp value m_ivcOutputOption is not necessary, because values will be reloaded on changed event
            this.SuspendLayout();
            m_comboBoxAlarmOutputNumber.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxAlarmOutputNumber.Name = ($"m_comboBoxAlarmOutputNumber");
            m_comboBoxAlarmOutputNumber.Width = w;
            m_comboBoxAlarmOutputNumber.TabIndex = 0;
            m_comboBoxAlarmOutputNumber.SelectedIndexChanged += new System.EventHandler(m_comboBoxAlarmOutputNumber_SelectedIndexChanged);
            // Fixed list of twelve output numbers. The selected index is zero-based, so index 0 is
            // output 1; the family methods add 1 before they compare, and the save and read IDs
            // use the bare index.
            for (int i = 1; i <= 12; i++)
            {
                m_comboBoxAlarmOutputNumber.Items.Add(i.ToString());
            }
            m_comboBoxAlarmOutputNumber.SelectedIndex = 0;

            // output option type

            m_comboBoxOutputOptionType = DynControlFactory.CreateDynControl<DynComboBox>($"OptionType", m_parent);
            m_comboBoxOutputOptionType.DControl.Width = w;
            m_comboBoxOutputOptionType.DControl.TabIndex = 1;
            m_comboBoxOutputOptionType.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxOutputOptionType.valueChanged += OnOutputOptionTypeChanged;

            // output option data

            m_comboBoxOutputOptionData = DynControlFactory.CreateDynControl<DynComboBox>($"comboBoxOutputOptionData", m_parent);
            m_comboBoxOutputOptionData.DControl.Width = w;
            m_comboBoxOutputOptionData.DControl.TabIndex = 2;
            m_comboBoxOutputOptionData.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxOutputOptionData.valueChanged += OnOutputOptionDataChanged;
            
            // output option data aux
            m_sliderOutputOptionData = DynControlFactory.CreateDynControl<DynSlider>($"sliderOutputOptionData", m_parent);
            m_sliderOutputOptionData.DControl.Width = w;
            m_sliderOutputOptionData.DControl.BackColor = BackColor;
            // The slider accepts 1 to 99 for the Scene parameter. SaveOutputOptionDataAux reads it
            // only when the selected type is "7".
            m_sliderOutputOptionData.Minimum = 1;
            m_sliderOutputOptionData.Maximum = 99;
            m_sliderOutputOptionData.DControl.TabIndex = 3;
            // The slider and the aux combo share OnOutputOptionDataAuxChanged;
            // SaveOutputOptionDataAux uses the current type to decide which of the two to read.
            m_sliderOutputOptionData.valueChanged += OnOutputOptionDataAuxChanged;

            m_comboBoxOutputOptionDataAux = DynControlFactory.CreateDynControl<DynComboBox>($"OptionDataAux", m_parent);
            m_comboBoxOutputOptionDataAux.DControl.Width = w;
            m_comboBoxOutputOptionDataAux.DControl.TabIndex = 4;
            m_comboBoxOutputOptionDataAux.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxOutputOptionDataAux.valueChanged += OnOutputOptionDataAuxChanged;

            m_textBoxRelaisName    = DynControlFactory.CreateDynControl<DynTextBox>($"RelaisName", m_parent);
            m_textBoxRelaisName.DControl.Width = w;
            m_textBoxRelaisName.DControl.TabIndex = 5;
            m_textBoxRelaisName.valueChanged += OnRelaisNameChanged;

            // labels
            m_comboBoxAlarmOutputNumber.Label = tr("Alarm output #");
            m_comboBoxOutputOptionType.Info.Label = tr("Type");
            m_comboBoxOutputOptionData.Info.Label = tr("Alarm output");
            m_sliderOutputOptionData.Info.Label = tr("AUX");
            m_textBoxRelaisName.Info.Label = tr("Name");
            m_comboBoxOutputOptionDataAux.Info.Label = tr("Pre-position");
            
            // add controls to flow layout panel
            this.Controls.Add(m_comboBoxAlarmOutputNumber);
            this.Controls.Add(m_comboBoxOutputOptionType.Control);
            this.Controls.Add(m_comboBoxOutputOptionData.Control);
            this.Controls.Add(m_sliderOutputOptionData.Control);
            this.Controls.Add(m_comboBoxOutputOptionDataAux.Control);
            this.Controls.Add(m_textBoxRelaisName.Control);

            // The panel height is the sum of each child's height plus its REM_1 bottom margin. For
            // example, six children 24 high with a REM_1 of 8 give 6 × 32 = 192.
            int h = 0;
            this.Margin = new Padding(0);
            this.Padding = new Padding(0);
            foreach (Control control in this.Controls)
            {
                control.Margin = new Padding(0, 0, 0, WinUtil.REM_1);
                control.Padding = new Padding(0);
                h += control.Height + WinUtil.REM_1;
            }
            this.Size = new Size(w, h);

            // init timer for sending changed value(s) with delay -> default timer process = 100 ms, so change it at least to 1 s
            m_saveTimer = new System.Windows.Forms.Timer();
            // A tick fires only after 1000 ms with no further name edit, so the whole typed text
            // is saved in a single write per device.
            m_saveTimer.Interval = 1000;
            m_saveTimer.Tick += SaveTimerEventProcessor;

            // Layout was suspended while the six children were added and sized, so it is resumed
            // and performed once here.
            this.ResumeLayout(false);
            this.PerformLayout();
            m_init = false;
        }

        /// <summary>
        /// Only InitializeComponent runs here. CreateControls must be called before LoadValues,
        /// Freeze or any save, because those methods use the controls and the timer it creates.
        /// </summary>
        public G4adAlarmOutputsControl(G4adAlarmOutputs parent)
        {
            InitializeComponent();

            this.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            m_parent = parent;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the child controls in Controls are
            // released by base.Dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the name and a default size; CreateControls later replaces Size with the computed
        /// one.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "G4adAlarmOutputsControl";
            this.Size = new System.Drawing.Size(304, 176);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// This is called if a value has been written successfully
        /// </summary>
        /// <param name="id">id of the value</param>
        public void ValueWritten(string id)
        {
            // Acknowledgements that arrive while the parent is frozen are dropped and do not count
            // towards m_savedCount.
            if (m_parent == null || m_parent.State == ControlState.Freeze) return;

            // The IDs are rebuilt from the output selected now. An acknowledgement for a different
            // output, for example after the selection changed, does not match and is not counted.
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;

            // in contrast to CheckSaveStatus the ID has to be checked as here the event based approach is used which by default does not check IDs
            if(id.CompareTo(BiComValue.SetIdInstance("bicom:000A220101us", aoi)) == 0 || 
                id.CompareTo(BiComValue.SetIdInstance("bicom:000A220201us", aoi)) == 0 ||
                id == ("rcpp:01091431n" + (aoi + 1).ToString()))
            {
                // Each matching acknowledgement moves the write cycle forward; CheckSaveStatus
                // decides whether it is finished.
                m_savedCount++;
                CheckSaveStatus();
            }
        }

        /// <summary>
        /// Called from CheckReceiveStatus once every read has arrived. It applies the stored data
        /// value to the controls for the current type and re-enables the panel that LoadValues
        /// disabled.
        /// </summary>
        private void InitGUI()
        {
            // enable gui only, when loading and sending valuse are completely done
            UpdateDataControls();
            this.Enabled = true;

            m_init = false;
        }

        //
        // freeze. All pending requests and senders must be deleted here.
        //
        public void Freeze(bool on)
        {
            // Only a pending relay-name save is cancelled; Freeze(false) changes nothing.
            if (on)
            {
                m_saveTimer.Stop();
            }
        }

        //
        // load all values and request readings
        // 
        public void LoadValues()
        {
            // this can only happen, if the object was freezed with ::Close before the process was called
            if (Devices == null)
            {
                return;
            }

            // The panel stays disabled, and the handlers muted, until every reply has arrived and
            // InitGUI runs.
            m_init = true;
            this.Enabled = false;
            int aoi;
            string id;

            m_devices.Clear();
            // Each device overwrites the container value in turn, so whether devices with
            // different output counts produce a mixed state depends on the container's
            // MultipleValue.
            foreach (IDevice device in Devices)
            {
                if (device != null)
                {
                    m_devices.Add(device);
                    m_ivcDigitalOutputCount.Value = device.Capabilities.DigitalOutputCount;
                }
            }
            if (m_devices.Count > 0)
            {
                m_deviceType = ((IDevice)m_devices[0]).Type;
            }

            m_isBEVipXFamilyV551 = RcppUtil.IsDeviceFamily(Devices, VersionTools.DeviceFamilyType.All, ">=", (uint)Britetec.VidosLite.ConfigManager.RcppTools.RcppUtil.RcppIDVersionMajorMinor.V551);

            // The maps depend on the selected output and on m_deviceType, so they are rebuilt
            // before the reads whose results SetValue places into the controls.
            CreateOutputOptionTypeValueMap();
            CreateOutputOptionDataValuMap();
            CreateOutputOptionDataAuxValueMap();

            // A selection of -1 (none) is treated as output 1.
            aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;
            if (aoi < 0)
            {
                aoi = 0;
            }

            // The counters restart for this read cycle. The stored data value and the name box are
            // cleared so that values from another output do not linger.
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            m_rwErrorCount = 0;
            m_ivcOutputOptionData.Reset();
            m_textBoxRelaisName.Reset();
            m_textBoxRelaisName.RequestCount = m_parent.RequestCount;

            int dio = 0;
            // Only the first device's capabilities are used; with no devices or no capabilities,
            // dio stays 0 and the name box is hidden.
            if (m_devices.Count > 0 && ((IDevice)m_devices[0]).Capabilities != null)
            {
                dio = ((IDevice)m_devices[0]).Capabilities.DigitalOutputCount;
            }

            // Example: the first device reports 2 digital outputs and the container holds 2.
            // Output 2 (index 1) shows the name box, while output 3 (index 2) hides it because 2 <
            // 2 fails.
            if (aoi < dio && m_ivcDigitalOutputCount.MultipleValue == false && m_ivcDigitalOutputCount.Value > 0)
            {
                m_textBoxRelaisName.DControl.Visible = true;
            }
            else
            {
                m_textBoxRelaisName.DControl.Visible = false;
            }

            id = "";

            // Each device gets two reads for the type ID and the data ID, plus a third for the
            // relay name when the name box is shown. Two devices with names visible give
            // m_valuesToReceive = 6.
            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToReceive++;
                    id = BiComValue.SetIdInstance("bicom:000A220101us", aoi);
                    device.ReadBiComValue(id, m_parent.GetValueOptions(id));

                    m_valuesToReceive++;
                    id = BiComValue.SetIdInstance("bicom:000A220201us", aoi);
                    device.ReadBiComValue(id, m_parent.GetValueOptions(id));

                    // append user settable relais name
                    if (aoi < dio && m_ivcDigitalOutputCount.MultipleValue == false && m_ivcDigitalOutputCount.Value > 0) // do that only for devices that provide relais names
                    {
                        m_valuesToReceive++;
                        // The name is requested by opcode, with the one-based output number as its
                        // parameter. SetValue matches the reply as "rcpp:01091430n" followed by
                        // that number.
                        device.ReadDeviceValue(OpCode.CFG_AUXRELAIS_NAME_STRG, (ushort)(aoi + 1), m_parent.GetValueOptions("rcpp:01091430n1"));
                    }
                }
            }
            m_sendRequestDone = true;
            // With no devices both counts are 0, so the cycle completes here and the panel is
            // re-enabled at once; otherwise it waits for SetValue and RWError.
            CheckReceiveStatus();
        }

        /// <summary>
        /// Writes the selected type to the current output on every device. For device types other
        /// than MIC550, outputs 1 to 4 (index 0 to 3) are not written.
        /// </summary>
        private void SaveOutputOptionType()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;

            if (m_deviceType != Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC550_Device && aoi < 4)
            {
                return;
            }

            // Mixed values across devices are not written. A value string that does not convert to
            // a number from 0 to 65535 ends the save without writing.
            if (m_comboBoxOutputOptionType.MultipleValue)
            {
                return;
            }

            UInt16 value = 0;
            try
            {
                value = Convert.ToUInt16(m_comboBoxOutputOptionType.ValueString);
            }
            catch
            {
                return;
            }

            string id = BiComValue.SetIdInstance("bicom:000A220101us", aoi);
            // The counters are reset before writing, and m_sendDone stays false until the loop
            // ends, so no check made during the loop can finish the cycle early.
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;
            m_sendDone = false;

            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToSave++;
                    device.WriteBiComValue(id, value, m_parent.GetValueOptions(id));
                }
            }
            m_sendDone = true;
            // in case if no device is there
            CheckSaveStatus();
        }

        /// <summary>
        /// Writes the data value to the data ID of the current output. For device types other than
        /// MIC550, only outputs 1 to 3 (index 0 to 2) are written.
        /// </summary>
        private void SaveOutputOptionData()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;

            if (m_deviceType != Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC550_Device && aoi > 2)
            {
                return;
            }

            if (m_comboBoxOutputOptionData.MultipleValue)
            {
                return;
            }

            UInt16 value = 0;
            try
            {
                value = Convert.ToUInt16(m_comboBoxOutputOptionData.ValueString);
            }
            catch
            {
                return;
            }

            string id = BiComValue.SetIdInstance("bicom:000A220201us", aoi);
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_sendDone = false;

            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToSave++;
                    device.WriteBiComValue(id, value, m_parent.GetValueOptions(id));
                }
            }
            m_sendDone = true;

            // in case if no device is there
            CheckSaveStatus();
        }

        /// <summary>
        /// Writes to the same data ID as SaveOutputOptionData, taking the value from whichever
        /// parameter control the current type uses. For device types other than MIC550, outputs 1
        /// to 4 are not written.
        /// </summary>
        private void SaveOutputOptionDataAux()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;

            if (m_deviceType != Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC550_Device && aoi < 4)
            {
                return;
            }

            UInt16 value = 0;

            // Example: type "7" with the slider at 12 writes 12, and type "5" with the aux combo
            // on "43" writes 43. Any other type, or a mixed type, writes nothing.
            if (m_comboBoxOutputOptionType.MultipleValue == false && m_comboBoxOutputOptionType.ValueString == "7") // Scene
            {
                if (m_sliderOutputOptionData.MultipleValue)
                {
                    return;
                }
                try
                {
                    value = Convert.ToUInt16(m_sliderOutputOptionData.ValueString);
                }
                catch
                {
                    return;
                }
            }
            else if(m_comboBoxOutputOptionType.MultipleValue == false &&
                (m_comboBoxOutputOptionType.ValueString == "5" || // Aux-On
                 m_comboBoxOutputOptionType.ValueString == "6")) // AUX-Off
            {
                if (m_comboBoxOutputOptionDataAux.MultipleValue)
                {
                    return;
                }
                try
                {
                    value = Convert.ToUInt16(m_comboBoxOutputOptionDataAux.ValueString);
                }
                catch
                {
                    return;
                }
            }
            else
            {
                return;
            }

            string id = BiComValue.SetIdInstance("bicom:000A220201us", aoi);
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_sendDone = false;

            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToSave++;
                    device.WriteBiComValue(id, value, m_parent.GetValueOptions(id));
                }
            }
            m_sendDone = true;

            // in case if no device is there
            CheckSaveStatus();
        }

        /// <summary>
        /// Runs from the timer tick. It writes the name text for output aoi + 1 to every device via
        /// CFG_AUXRELAIS_NAME_UNICODE; names that differ across devices (MultipleValue) are not
        /// written.
        /// </summary>
        private void SaveRelaisName()
        {
            if (m_textBoxRelaisName.MultipleValue)
            {
                return;
            }

            string value = m_textBoxRelaisName.ValueString;
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;

            if (aoi < 0)
            {
                aoi = 0;
            }

            m_valuesToSave = 0;
            m_savedCount = 0;
            m_sendDone = false;
            m_doNotReloadSettings = true; // don't reload all settings, because the type has not be changed and the settings are just already properly displayed

            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToSave++;

                    device.WriteDeviceValue(Britetec.RcpPlus.OpCode.CFG_AUXRELAIS_NAME_UNICODE, (UInt16)(aoi + 1), value, m_parent.GetValueOptions("rcpp:01091431n1"));
                }
            }
            m_sendDone = true;

            // in case if no device is there
            CheckSaveStatus();
        }

        //
        // reset class data
        //
        public void Reset()
        {
            // Clears the counters and both suppression flags. This is the only place where
            // m_doNotSendValueReceived returns to false.
            m_init = true;
            m_ivcDigitalOutputCount.Reset();

            m_valuesToReceive = 0;
            m_savedCount = 0;
            m_valuesToSave = 0;
            m_rwErrorCount = 0;
            m_receivedCount = 0;
            m_doNotSendValueReceived = false;
            m_doNotReloadSettings = false;
            m_init = false;
        }

        /// <summary>
        /// Dispatches on the first device's type: the two ADEIP2 types, MIC550, and all others as
        /// G4. The value-map builders use the same switch, so a new family needs a branch in each
        /// of them.
        /// </summary>
        private void UpdateDataControls()
        {
            switch (m_deviceType)
            {
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDevice:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDome:
                    UpdateDataControlsADEIP2();
                    break;

                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC550_Device:
                    UpdateDataControlsMIC550();
                    break;

                default:
                    UpdateDataControlsG4();
                    break;
            }
        }

        /// <summary>
        /// Only output 1 uses the data combo. From output 2 on, the type decides between the slider
        /// (Scene "7") and the aux combo ("5" or "6").
        /// </summary>
        private void UpdateDataControlsADEIP2()
        {
            // do only what makes sense; don't follow the G4AD guidline
            m_sliderOutputOptionData.Reset();
            m_comboBoxOutputOptionDataAux.Reset();

            // aoi here is the one-based output number, while the save and read methods use the
            // zero-based index.
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            // cams only supports one output that can be configured
            if (aoi <= 1)
            {
                m_comboBoxOutputOptionData.DControl.Enabled = true;
                // When the devices disagree, the data combo is put into its mixed state instead of
                // showing one value.
                if (m_ivcOutputOptionData.MultipleValue == false)
                {
                    m_comboBoxOutputOptionData.ValueString = m_ivcOutputOptionData.Value.ToString();
                }
                else
                {
                    m_comboBoxOutputOptionData.MultipleValue = true;
                }

                m_sliderOutputOptionData.DControl.Enabled = false;
                m_sliderOutputOptionData.DControl.Visible = true;
                return;
            }

            // cam doesn't support options with this ID, so disable all optional contrls
            m_comboBoxOutputOptionData.DControl.Enabled = false;

            // With mixed types, neither parameter control can be chosen, so the slider is shown
            // disabled.
            if (m_comboBoxOutputOptionType.MultipleValue)
            {
                m_sliderOutputOptionData.DControl.Enabled = false;
                m_sliderOutputOptionData.DControl.Visible = true;
                return;
            }

            if (m_comboBoxOutputOptionType.MultipleValue == false && m_ivcOutputOptionData.MultipleValue == false)
            {
                if (m_comboBoxOutputOptionType.ValueString == "7") // Scene; param: Slider 1..99
                {
                    m_comboBoxOutputOptionDataAux.DControl.Visible = false;
                    m_sliderOutputOptionData.DControl.Enabled = true;
                    m_sliderOutputOptionData.DControl.Visible = true;
                    // The slider takes the stored data value; for example, type "7" with a stored
                    // 12 shows 12 on an enabled slider.
                    m_sliderOutputOptionData.ValueString = m_ivcOutputOptionData.Value.ToString();
                    return;
                }
                if (m_comboBoxOutputOptionType.ValueString == "5" || // Aux-On
                    m_comboBoxOutputOptionType.ValueString == "6") // AUX-Off
                {
                    m_sliderOutputOptionData.DControl.Enabled = false;
                    m_sliderOutputOptionData.DControl.Visible = false;
                    m_comboBoxOutputOptionDataAux.DControl.Visible = true;
                    m_comboBoxOutputOptionDataAux.ValueString = m_ivcOutputOptionData.Value.ToString(); // param: aux num
                    return;
                }
            }

            // Any other type, or a mixed stored data value, ends here with the slider shown but
            // disabled.
            m_sliderOutputOptionData.DControl.Enabled = false;
            m_sliderOutputOptionData.DControl.Visible = true;
        }

        /// <summary>
        /// The limit comes from the first device's DigitalOutputCount. Unlike the other branches,
        /// outputs within that limit also go through the type-driven slider and aux-combo logic
        /// below, because there is no early return.
        /// </summary>
        private void UpdateDataControlsMIC550()
        {
            // do only what makes sense; don't follow the G4AD guidline
            m_sliderOutputOptionData.Reset();
            m_comboBoxOutputOptionDataAux.Reset();
            m_comboBoxOutputOptionData.DControl.Enabled = false;

            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            int dio = 0;
            if (((IDevice)m_devices[0]).Capabilities != null)
            {
                dio = ((IDevice)m_devices[0]).Capabilities.DigitalOutputCount;
            }

            // Example: with dio = 2, outputs 1 and 2 enable the data combo while output 3 leaves
            // it disabled; all three then continue to the type checks.
            if (aoi <= dio)
            {
                m_comboBoxOutputOptionData.DControl.Enabled = true;
                if (m_ivcOutputOptionData.MultipleValue == false)
                {
                    m_comboBoxOutputOptionData.ValueString = m_ivcOutputOptionData.Value.ToString();
                }
                else
                {
                    m_comboBoxOutputOptionData.MultipleValue = true;
                }
            }

            if (m_comboBoxOutputOptionType.MultipleValue)
            {
                m_sliderOutputOptionData.DControl.Enabled = false;
                m_sliderOutputOptionData.DControl.Visible = true;
                return;
            }

            if (m_comboBoxOutputOptionType.MultipleValue == false && m_ivcOutputOptionData.MultipleValue == false)
            {
                if (m_comboBoxOutputOptionType.ValueString == "7") // Scene; param: Slider 1..99
                {
                    m_comboBoxOutputOptionDataAux.DControl.Visible = false;
                    m_sliderOutputOptionData.DControl.Enabled = true;
                    m_sliderOutputOptionData.DControl.Visible = true;
                    m_sliderOutputOptionData.ValueString = m_ivcOutputOptionData.Value.ToString();
                    return;
                }
                if (m_comboBoxOutputOptionType.ValueString == "5" || // Aux-On
                    m_comboBoxOutputOptionType.ValueString == "6") // AUX-Off
                {
                    m_sliderOutputOptionData.DControl.Enabled = false;
                    m_sliderOutputOptionData.DControl.Visible = false;
                    m_comboBoxOutputOptionDataAux.DControl.Visible = true;
                    m_comboBoxOutputOptionDataAux.ValueString = m_ivcOutputOptionData.Value.ToString(); // param: aux num
                    return;
                }
            }

            m_sliderOutputOptionData.DControl.Enabled = false;
            m_sliderOutputOptionData.DControl.Visible = true;
        }

        /// <summary>
        /// Outputs 1 to 3 use the data combo and output 4 has no editable parameter. From output 5
        /// on, the type picks the slider or the aux combo, as in the other branches.
        /// </summary>
        private void UpdateDataControlsG4()
        {
            m_sliderOutputOptionData.Reset();
            m_comboBoxOutputOptionDataAux.Reset();

            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            if (aoi <= 3)
            {
                m_comboBoxOutputOptionData.DControl.Enabled = true;
                if (m_ivcOutputOptionData.MultipleValue == false)
                {
                    m_comboBoxOutputOptionData.ValueString = m_ivcOutputOptionData.Value.ToString();
                }
                else
                {
                    m_comboBoxOutputOptionData.MultipleValue = true;
                }
                m_sliderOutputOptionData.DControl.Enabled = false;
                m_sliderOutputOptionData.DControl.Visible = true;
                return;
            }

            if (aoi == 4)
            {
                m_comboBoxOutputOptionData.DControl.Enabled = false;
                m_sliderOutputOptionData.DControl.Enabled = false;
                m_sliderOutputOptionData.DControl.Visible = true;
                return;
            }

            m_comboBoxOutputOptionData.DControl.Enabled = false;

            if (m_comboBoxOutputOptionType.MultipleValue)
            {
                m_sliderOutputOptionData.DControl.Enabled = false;
                m_sliderOutputOptionData.DControl.Visible = true;
                return;
            }

            if (m_comboBoxOutputOptionType.MultipleValue == false && m_ivcOutputOptionData.MultipleValue == false)
            {
                if (m_comboBoxOutputOptionType.ValueString == "7") // Scene
                {
                    m_comboBoxOutputOptionDataAux.DControl.Visible = false;
                    m_sliderOutputOptionData.DControl.Enabled = true;
                    m_sliderOutputOptionData.DControl.Visible = true;
                    m_sliderOutputOptionData.ValueString = m_ivcOutputOptionData.Value.ToString();
                    return;
                }
                else if (m_comboBoxOutputOptionType.ValueString == "5" || // Aux-On
                         m_comboBoxOutputOptionType.ValueString == "6") // AUX-Off
                {
                    m_sliderOutputOptionData.DControl.Enabled = false;
                    m_sliderOutputOptionData.DControl.Visible = false;
                    m_comboBoxOutputOptionDataAux.DControl.Visible = true;
                    m_comboBoxOutputOptionDataAux.ValueString = m_ivcOutputOptionData.Value.ToString();
                    return;
                }
            }

            m_sliderOutputOptionData.DControl.Enabled = false;
            m_sliderOutputOptionData.DControl.Visible = true;
        }

        /// <summary>
        /// Builds the type map for the current output and family. Each builder ends with
        /// SetSelectedItem(null), and the read reply later adds the device value through SetValue.
        /// </summary>
        private void CreateOutputOptionTypeValueMap()
        {
            switch (m_deviceType)
            {
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDevice:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDome:
                    CreateOutputOptionTypeValueMapADEIP2();
                    break;
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC550_Device:
                    CreateOutputOptionTypeValueMapMIC550();
                    break;
                default:
                    CreateOutputOptionTypeValueMapG4();
                    break;
            }
        }

        private void CreateOutputOptionTypeValueMapADEIP2()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            string valueMap = "";

            // Output 1 gets the single entry "1=Alarm output 1"; every other output gets the full
            // option list.
            if (aoi <= 1)
            {
                valueMap = (aoi.ToString() + "=" + tr("Alarm output") + " " + aoi.ToString());
            }
            else
            {
                valueMap = tr("0=None|5=AUX on|6=AUX off|7=Scene|8=OSD|9=Transmit");
            }

            m_comboBoxOutputOptionType.SetValueMap(valueMap);
            m_comboBoxOutputOptionType.SetSelectedItem(null);
        }

        private void CreateOutputOptionTypeValueMapMIC550()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            string valueMap = "";

            int dio = 0;
            if (((IDevice)m_devices[0]).Capabilities != null)
            {
                dio = ((IDevice)m_devices[0]).Capabilities.DigitalOutputCount;
            }

            // Example: with dio = 2, output 2 gets "2=Alarm output 2" and output 3 gets the full
            // option list.
            if (aoi <= dio)
            {
                valueMap = (aoi.ToString() + "=" + tr("Alarm output") + " " + aoi.ToString());
            }
            else
            {
                valueMap = tr("0=None|5=AUX on|6=AUX off|7=Scene|8=OSD|9=Transmit");
            }

            m_comboBoxOutputOptionType.SetValueMap(valueMap);
            m_comboBoxOutputOptionType.SetSelectedItem(null);
        }

        private void CreateOutputOptionTypeValueMapG4()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            string valueMap = "";

            if (aoi <= 3)
            {
                valueMap = (aoi.ToString() + "=" + tr("Alarm output") + " " + aoi.ToString());
            }
            else if (aoi == 4)
            {
                valueMap = tr("4=Alarm output");
            }
            else
            {

                // Example: output 5 where PTZ is available but VCA is not gives "0=None|5=AUX
                // on|6=AUX off|7=Scene|8=OSD|9=Transmit".
                valueMap = tr("0=None|5=AUX on|6=AUX off");

                if (DynLayoutTools.G4ADIsPTZAvailable(Devices))
                {
                    valueMap += tr("|7=Scene");
                }
                valueMap += tr("|8=OSD|9=Transmit");

                // From V551 on, "10" needs both VCA and PTZ. Older families additionally drop it
                // when RcppUtil.ContainsDevice finds the listed device name.
                if (m_isBEVipXFamilyV551)
                {
                    if (DynLayoutTools.G4ADIsVCAAvailable(Devices) && DynLayoutTools.G4ADIsPTZAvailable(Devices))
                    {
                        valueMap += tr("|10=Intelligent tracking");
                    }
                }
                else
                {
                    if (RcppUtil.ContainsDevice(Devices, new string[] { "VG4_AutoDome" }) == false && // prevent to show a selection option that doesn't do anything at all
                        DynLayoutTools.G4ADIsVCAAvailable(Devices) && DynLayoutTools.G4ADIsPTZAvailable(Devices))
                    {
                        valueMap += tr("|10=Intelligent tracking");
                    }
                }
            }

            m_comboBoxOutputOptionType.SetValueMap(valueMap);
            m_comboBoxOutputOptionType.SetSelectedItem(null);
        }

        private void CreateOutputOptionDataValuMap()
        {
            switch (m_deviceType)
            {
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDevice:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDome:
                    CreateOutputOptionDataValuMapADEIP2();
                    break;
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC550_Device:
                    CreateOutputOptionDataValuMapMIC550();
                    break;
                default:
                    CreateOutputOptionDataValuMapG4();
                    break;
            }
        }

        private void CreateOutputOptionDataValuMapADEIP2()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            string valueMap = "";

            // Only output 1 gets a data map; every other output leaves the data combo with an
            // empty map.
            if (aoi == 1)
            {
                valueMap = tr("1=High, 2=Low, >=3=25 Hz (1...203)");
            }

            m_comboBoxOutputOptionData.SetValueMap(valueMap);
            m_comboBoxOutputOptionData.SetSelectedItem(null);
        }

        private void CreateOutputOptionDataValuMapMIC550()
        {
            // The same data map is used for every output; UpdateDataControlsMIC550 decides whether
            // the combo is enabled.
            string valueMap = tr("1=High, 2=Low, 3=25 Hz slow, 4=25 Hz mid, >=9=25 Hz fast (1...203)");

            m_comboBoxOutputOptionData.SetValueMap(valueMap);
            m_comboBoxOutputOptionData.SetSelectedItem(null);
        }

        private void CreateOutputOptionDataValuMapG4()
        {
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex + 1; // Note: +1!

            string valueMap = "";

            // Outputs 1 to 3 get the data map, and outputs 4 and up get an empty one.
            if (aoi >= 1 && aoi <= 3)
            {
                valueMap = tr("1=High, 2=Low, >=3=25 Hz (1...203)");
            }

            m_comboBoxOutputOptionData.SetValueMap(valueMap);
            m_comboBoxOutputOptionData.SetSelectedItem(null);
        }

        private void CreateOutputOptionDataAuxValueMap()
        {
            // These are the auxiliary parameter codes offered for AUX on and AUX off. Each code
            // becomes its own key and label, so "43" appears as "43=43".
            string[] values = {
                                "1",  // "PTZ: Preset (1...512)"
                                "2",  // "PTZ: Presets &1 (1...16)" they are executed serial, so the last one stored in m_ivcOutputOptionData.Value is active
                                "7",  // "PTZ: Scene (1...99)"
                                "8",  // "PTZ: Pattern (1...8)"
                                "18", // "PTZ: Home position (1...1)"
                                "20", // "PTZ: Position setting type (1...3)"
                                "24", // "VCA: Reset all alarms (0...1)"
                                "42", // "PTZ: Auto pan (1...1)"
                                "43", // "Aux relay: (1..8) control (ON/OFF)"
                                "50", // "Misc: ServiceMenu or OSD (1...1)"
                                "51", // "Misc: Stabilization (1...1)"
                                "52", // "Misc: Image Freezer (1...1)"
                                "53", // "Misc: Stop motion (1...1)"
                                "55", // "Misc: MIC Shotset (1...20)"
                                "57", // "PTZ: Forced Line Of Sight (0...99999) Forced line of sight in 1/10 °. Example: a value 3600 stands for a 360° turn"
                                "60", // "PTZ: Mirroring On/Off (1...1)"
                                "78", // "PTZ: Intelligent tracking (0...1)"
                                "80", // "PTZ: Reset position (1...1)"
                                "86", // "Misc: IVA/MDA auto-learn (1...100) [%]"
                                "87", // "Misc: ServiceMenu alarm detail (0...1)"
                                "90", // "Misc: Intelligent LED Mode (0...6) [0=Always off, 1=Always on, 2=Night IR, 3=After Alarm, 4=After Alarm Night IR, 5=Alarm, 6=Alarm Night IR]";
                              };

            int i;
            string valueMap = "";

            switch (m_deviceType)
            {
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDevice:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ADEIP2_ADEDome:
                    // Removes four codes for the ADEIP2 types before the capability checks below.
                    RemoveValuesFromArray(ref values, new string[] { "7", "57", "78", "87" }); // remove only AUTODOME/IVA related stuff
                    break;
            }

            // Codes are blanked rather than removed, so the array length stays the same and the
            // loop below skips the empty entries.
            if (DynLayoutTools.G4ADIsPTZAvailable(Devices) == false)
            {
                RemoveValuesFromArray(ref values, new string[] { "1", "2", "7", "8", "18", "50", "51", "52", "53", "80", "86", "87" });
            }

            if (DynLayoutTools.G4ADIsVCAAvailable(Devices) == false)
            {
                RemoveValuesFromArray(ref values, new string[] { "24" });
            }

            if (DynLayoutTools.G4ADIsVCAAvailable(Devices) == false || 
                DynLayoutTools.G4ADIsPTZAvailable(Devices) == false)
            {
                RemoveValuesFromArray(ref values, new string[] { "78" });
            }

            valueMap = "";
            // addSeperator stays true until the first entry is written, and a pipe is written only
            // before the second and later entries. Example: ["1", "", "24"] gives "1=1|24=24"; if
            // every entry is blank, the map is empty.
            bool addSeperator = true;
            for (i = 0; i < values.Length; i++)
            {
                if (values[i] == "")
                {
                    continue;
                }

                if (addSeperator == false)
                {
                    valueMap += "|";
                }
                valueMap += values[i] + "=" + values[i];
                addSeperator = false;
            }

            m_comboBoxOutputOptionDataAux.SetValueMap(valueMap);
            m_comboBoxOutputOptionDataAux.SetSelectedItem(null);
        }

        //
        // the values received from the other part, check the rcp reference manual
        // if the command you want to use is there. If not, please insert it.
        //
        // params:
        // id (or parameter) of the value
        // value (or content) of the value. This may be an struct or so!
        // 
        public void SetValue(string id, Object val, ValueOptions vo)
        {
            // Routes a read reply by an ID rebuilt from the current selection. Replies with any
            // other ID are ignored and not counted.
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;

            if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A220101us", aoi)) == 0)
            {
                // iVal stays -1 when the conversion fails, and a negative value is not added to
                // the combo. The reply is still counted so that the read cycle can finish.
                int iVal = -1;

                try
                {
                    iVal = Convert.ToInt32(val);
                }
                catch
                {
                }
                if (iVal >= 0)
                {
                    m_comboBoxOutputOptionType.AddValue(id, iVal.ToString(), vo); // storing result in temp value m_ivcOutputOptionType is not necessary, because values will be reloaded on changed event
                }

                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A220201us", aoi)) == 0)
            {
                try // storing result in temp value is necessary, because the selected type has to be considered for correct display which could on the other hand correspond to an invalid data selection that is removing by the drop down choice mapping
                {
                    m_ivcOutputOptionData.Value = Convert.ToUInt16(val);
                }
                catch
                {
                }

                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id == "rcpp:01091430n" + (aoi + 1).ToString()) // relais name -> not supported by devices that don't support the output part
            {
                // The name box receives the ID and options along with the value, so it can compare
                // the values from several devices.
                m_textBoxRelaisName.AddValue(id, val, vo);

                m_receivedCount++;
                CheckReceiveStatus();
            }
        }

        public void RWError(string id, ValueOptions vo)
        {
            // Failed requests are passed in with their ValueOptions, and vo.sTag is compared
            // against this output's IDs.
            int aoi = m_comboBoxAlarmOutputNumber.SelectedIndex;

            if (vo.sTag == BiComValue.SetIdInstance("bicom:000A220101us", aoi) &&
                vo.sTag == BiComValue.SetIdInstance("bicom:000A220201us", aoi) &&
                vo.sTag == "rcpp:01091430n1") // user settable relais name
            {
                // add functionality for further controls, if needed
                return;
            }

            // Every counted failure raises the shared error counter. The read and write completion
            // checks both use it.
            m_rwErrorCount++;

            // The failure is settled against the read cycle or the write cycle according to the
            // operation type carried in ValueOptions.
            if (vo.IsReadOperation)
            {
                CheckReceiveStatus();
                return;
            }
            CheckSaveStatus();
        }

        /// <summary>
        /// Blanks matching entries in place instead of shrinking the array. For example, arr
        /// ["1","7","8"] with val ["7"] becomes ["1","","8"].
        /// </summary>
        private void RemoveValuesFromArray(ref string[] arr, string[] val)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                for(int j = 0; j < val.Length; j++)
                {
                    if(arr[i] == val[j])
                    {
                        arr[i] = "";
                        break;
                    }
                }
            }
        }

        //
        // saving operation is processed with delay of 1s, so that the user can change the text content in one batch
        // 
        private void SaveTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopping the timer first makes each tick one-shot, so one pause in typing leads to
            // exactly one save.
            m_saveTimer.Stop();
            SaveRelaisName();
        }

        private void m_comboBoxAlarmOutputNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            m_doNotSendValueReceived = true; // do not always send value received even via resource selector, as this triggers unneccesary screen refreshs
            // The reload goes through the parent so that the maps, reads and controls are rebuilt
            // for the newly selected output.
            m_parent.LoadValues();
        }

        private void OnOutputOptionTypeChanged(IDynControl idc)
        {
            if (m_init)
            {
                return;
            }
            // Writes the new type at once; the reload that follows a completed save rebuilds the
            // parameter controls for it.
            SaveOutputOptionType();
        }

        private void OnOutputOptionDataChanged(IDynControl idc)
        {
            if (m_init)
            {
                return;
            }
            // Writes the new data value at once; the reload that follows keeps the controls
            // consistent with the devices.
            SaveOutputOptionData();
        }

        private void OnOutputOptionDataAuxChanged(IDynControl idc) // used by slider and m_comboBoxOutputOptionDataAux
        {
            if (m_init)
            {
                return;
            }
            // Called by both the slider and the aux combo; SaveOutputOptionDataAux chooses its
            // source from the current type.
            SaveOutputOptionDataAux();
        }

        private void OnRelaisNameChanged(IDynControl idc)
        {
            if (m_init)
            {
                return;
            }

            // Restarting the timer postpones the save. Typing "a" and then "b" within a second
            // leads to one save, 1 s after "b".
            m_saveTimer.Stop();
            m_saveTimer.Start();
        }

        //
        // Check if read process has been finished
        //
        private void CheckReceiveStatus()
        {
            // A read cycle is complete when every expected reply has arrived through SetValue.
            if ((m_receivedCount == m_valuesToReceive) && m_sendRequestDone == true)
            {

                // The count is reset before InitGUI so that the next read cycle starts from zero.
                m_receivedCount = 0;
                InitGUI();

                if (m_doNotSendValueReceived == false)
                {
                    m_parent.SendEventValueReceived();
                }
            }
            else if (((m_receivedCount + m_rwErrorCount) == m_valuesToReceive) && m_sendRequestDone == true)
            {
                if (m_doNotSendValueReceived == false)
                {
                    m_parent.ReadWriteError = true;
                }
            }
        }

        //
        // Check if write process has been finished
        //
        public void CheckSaveStatus()
        {
            // A write cycle is complete when every write issued by the last save method has been
            // acknowledged. With no devices, 0 equals 0 and the cycle completes as soon as
            // m_sendDone is true.
            if ((m_savedCount == m_valuesToSave) && m_sendDone == true)
            {
                // A relay-name save ends here with no reload, since the displayed settings are
                // unaffected.
                if (m_doNotReloadSettings == true)
                {
                    m_doNotReloadSettings = false;
                    return;
                }

                m_doNotReloadSettings = false;
                m_doNotSendValueReceived = true; // do not always send value received even via resource selector, as this triggers unneccesary screen refreshs
                // Reloading after a type or data write rebuilds the value maps and the control
                // visibility from the newly stored values.
                m_parent.LoadValues();
            }
            else if (((m_savedCount + m_rwErrorCount) == m_valuesToSave) && m_sendDone == true)
            {
                // Some writes failed and the rest succeeded, so the parent is flagged with
                // ReadWriteError and no reload is made.
                m_parent.ReadWriteError = true;
            }
        }
    }
}
