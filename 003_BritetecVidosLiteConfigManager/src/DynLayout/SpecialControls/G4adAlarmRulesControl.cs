/*
 * Edits one of twelve alarm rules on all loaded devices at once: the rule's enabled flag, its
 * name, which input option slot each of its four inputs uses, which output option slot each of its
 * four outputs uses, and a period for each output. LoadValues queues a fixed set of read ids for
 * the selected rule, and LoadValuesPriv sends each id to every device. SetValue, RWError and
 * CheckReceiveStatus then count the answers until InitGUI can fill the boxes. Edits go out through
 * Save, or through SaveRcpp after a one-second timer for the name, and ValueWritten with
 * CheckSaveStatus counts confirmations before asking the parent to reload. The m_init flag mutes
 * every change handler while the code itself sets box contents, and CreateControls must run before
 * any member that touches the boxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using britetec = Britetec;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared;
using Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class G4adAlarmRulesControl : FlowLayoutPanel
    {
        /// <summary>
        /// Owner that supplies the devices, the value options and request count for each id, and
        /// the LoadValues, SendEventValueReceived and ReadWriteError hooks that this control calls
        /// back into.
        /// </summary>
        private G4adAlarmRules m_parent;
        /// <summary>
        /// While true, every change handler returns at once, so values the code puts into the boxes
        /// are not written back to the devices. It is set by CreateControls, LoadValues and Reset,
        /// and cleared at their end or by InitGUI.
        /// </summary>
        private bool m_init = true;
        private bool m_sendRequestDone = true;
        /// <summary>
        /// Ids queued by LoadValues for the current rule; LoadValuesPriv reads each of them once
        /// per loaded device.
        /// </summary>
        private ArrayList m_valuesToLoad = new ArrayList();
        /// <summary>
        /// Answers handled so far by SetValue in the current read round; CheckReceiveStatus
        /// compares it with m_valuesToReceive.
        /// </summary>
        private int m_receivedCount;
        /// <summary>
        /// Number of reads issued in the round, counted as ids times devices.
        /// </summary>
        private int m_valuesToReceive;
        /// <summary>
        /// Write confirmations counted by ValueWritten for the current save; Save and SaveRcpp set
        /// it back to zero.
        /// </summary>
        private int m_savedCount;
        /// <summary>
        /// Number of writes issued by the current Save or SaveRcpp call.
        /// </summary>
        private int m_valuesToSave;
        protected ArrayList Devices
        {
            get
            {
                // Devices are fetched through the parent's resource view targets each time this
                // property is read.
                return m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            }
        }
        /// <summary>
        /// Failures reported through RWError. Both status checks add this count to the successes,
        /// so a round with failures still ends, but on the error branch instead of the success
        /// branch.
        /// </summary>
        private int m_rwErrorCount;
        /// <summary>
        /// False while Save or SaveRcpp is still issuing writes, so a confirmation that arrives
        /// during the loop cannot make CheckSaveStatus start a reload early.
        /// </summary>
        private bool m_sendDone;
        /// <summary>
        /// Non-null devices captured by LoadValues; reads, saves and nibble merges use only this
        /// list, not the live Devices property.
        /// </summary>
        private ArrayList m_devices = new ArrayList();

        /// <summary>
        /// Prefix of the name id. LoadValues and the save timer append the 1-based rule number, and
        /// SetValue and RWError match on the prefix alone.
        /// </summary>
        private string CONF_INPUT_PIN_NAME = "rcpp:01081430n";

        private DeviceType m_deviceType;
        /// <summary>
        /// One-shot delay for name edits, created in CreateControls and started by OnNameChanged.
        /// </summary>
        private System.Windows.Forms.Timer m_saveTimer;
        /// <summary>
        /// When true, a finished load does not raise the parent's value-received event. It is set
        /// on a rule change and after a completed save, and only Reset clears it.
        /// </summary>
        private bool m_doNotSendValueReceived;
        /// <summary>
        /// Once a save completes this is set, and from then on Reset keeps the input and output
        /// number selections instead of returning to the first entry; nothing here clears it.
        /// </summary>
        private bool m_doNotResetIoNumber;

        /// <summary>
        /// Each count is the number of option slots read from the devices, and also the bound
        /// SetValue checks on the slot instance taken from an incoming id.
        /// </summary>
        private const int InputOptionTypeCount = 12;
        private const int InputOptionDataCount = 12;
        private const int OutputOptionTypeCount = 12;
        private const int OutputOptionDataCount = 12;

        /// <summary>
        /// Largest digital input count among the loaded devices; when no device is present
        /// LoadValues leaves the previous value in place.
        /// </summary>
        private int DigitalInputCount;
        private int DigitalOutputCount;

        /// <summary>
        /// One container per input option slot, indexed by the slot instance 0..11;
        /// CreateInputOptionValueMap turns them into the choices of the input option box.
        /// </summary>
        private UInt16ValueContainer[] m_ivcInputOptionType = new UInt16ValueContainer[InputOptionTypeCount];
        private UInt16ValueContainer[] m_ivcInputOptionData = new UInt16ValueContainer[InputOptionDataCount];
        /// <summary>
        /// One container per input of the rule, each holding one nibble of the rule's packed input
        /// word as unpacked by SetInputOptions.
        /// </summary>
        private ByteValueContainer[] m_inputs = new Collections.ValueContainer.ByteValueContainer[4];
        private UInt16ValueContainer[] m_ivcOutputOptionType = new UInt16ValueContainer[OutputOptionTypeCount];
        private UInt16ValueContainer[] m_ivcOutputOptionData = new UInt16ValueContainer[OutputOptionDataCount];
        /// <summary>
        /// One container per output of the rule, each holding one nibble of the rule's packed
        /// output word.
        /// </summary>
        private ByteValueContainer[] m_outputs = new Collections.ValueContainer.ByteValueContainer[4];
        /// <summary>
        /// Period for each of the rule's four outputs, filled from the four period ids in order.
        /// </summary>
        private UInt16ValueContainer[] m_ivcOutputOptionOutputPeriod = new UInt16ValueContainer[4];

        private DynComboBox m_enabled;
        private DynTextBox m_name;
        private DynComboBox m_inputOption;
        private DynComboBox m_outputOption;
        private DynComboBox m_outputPeriod;

        /// <summary>
        /// Input number and output number choose which of the four nibbles and periods the option
        /// boxes show, and the alarm rule number's 0-based index is the instance used in every rule
        /// id.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList  m_comboBoxInputNumber;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList  m_comboBoxOutputNumber;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList  m_comboBoxAlarmRuleNumber;

        /// <summary>
        /// Looks up display text in the G4adAlarmRules translation context; the value map strings
        /// pass through it too, keys included.
        /// </summary>
        private static string tr(string text) { return britetec.Translator.Translate("G4adAlarmRules", text); }

        string OutputPeriodValueMap = tr("");
        

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public void CreateControls()
        {
            // Mute handlers, because setting SelectedIndex on the rule box below raises
            // SelectedIndexChanged.
            m_init = true;
            int width = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.GetControlWidth(this);
            m_comboBoxInputNumber = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList();
            m_comboBoxOutputNumber = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList();
            m_comboBoxAlarmRuleNumber = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList();

            SuspendLayout();

            m_comboBoxInputNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_comboBoxInputNumber.Location = new System.Drawing.Point(136, 24);
            m_comboBoxInputNumber.Name = "m_comboBoxInputNumber";
            m_comboBoxInputNumber.Width = width;
            m_comboBoxInputNumber.TabIndex = 2;
            m_comboBoxInputNumber.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxInputNumber_SelectedIndexChanged);

            m_comboBoxOutputNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_comboBoxOutputNumber.Name = "m_comboBoxOutputNumber";
            m_comboBoxOutputNumber.Width = width;
            m_comboBoxOutputNumber.TabIndex = 4;
            m_comboBoxOutputNumber.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxOutputNumber_SelectedIndexChanged);

            m_comboBoxAlarmRuleNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_comboBoxAlarmRuleNumber.Name = "m_comboBoxAlarmRuleNumber";
            m_comboBoxAlarmRuleNumber.Width = width;
            m_comboBoxAlarmRuleNumber.TabIndex = 0;
            m_comboBoxAlarmRuleNumber.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxAlarmRuleNumber_SelectedIndexChanged);
            // Twelve rules, shown as 1..12; the selected index 0..11 becomes the instance in the
            // rule ids.
            for (int iLoop = 1; iLoop <= 12; iLoop++)
                m_comboBoxAlarmRuleNumber.Items.Add(iLoop.ToString());
            m_comboBoxAlarmRuleNumber.SelectedIndex = 0;
            // Four entries each, matching the four slots of m_inputs, m_outputs and the period
            // containers. No selection is made here; Reset sets both boxes to the first entry.
            for (int i = 1; i <= 4; i++)
            {
                m_comboBoxInputNumber.Items.Add(i.ToString());
                m_comboBoxOutputNumber.Items.Add(i.ToString());
            }

            // Shows Yes only for 1, and SetValue maps every other device value to 0, so the box
            // never holds anything else.
            m_enabled = DynControlFactory.CreateDynControl<DynComboBox>("Enabled", m_parent);
            m_enabled.DControl.Width = width;
            m_enabled.DControl.TabIndex = 1;
            m_enabled.DControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_enabled.SetValueMap("0=No|1=Yes");
            m_enabled.valueChanged += OnEnabledChanged;

            m_name = DynControlFactory.CreateDynControl<DynTextBox>("Name ", m_parent);
            m_name.DControl.Width = width;
            m_name.DControl.TabIndex = 4;
            m_name.valueChanged += OnNameChanged;

            m_inputOption = DynControlFactory.CreateDynControl<DynComboBox>("InputOption", m_parent);
            m_inputOption.DControl.Width = width;
            m_inputOption.DControl.TabIndex = 3;
            m_inputOption.DControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_inputOption.valueChanged += OnInputOptionChanged;

            m_outputOption = DynControlFactory.CreateDynControl<DynComboBox>("OutputOption", m_parent);
            m_outputOption.DControl.Width = width;
            m_outputOption.DControl.Height = 20;
            m_outputOption.DControl.TabIndex = 5;
            m_outputOption.DControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_outputOption.valueChanged += OnOutputOptionChanged;

            m_outputPeriod = DynControlFactory.CreateDynControl<DynComboBox>("OutputPeriod", m_parent);
            m_outputPeriod.DControl.Width = width;
            m_outputPeriod.DControl.Height = 20;
            m_outputPeriod.DControl.TabIndex = 6;
            m_outputPeriod.DControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_outputPeriod.valueChanged += OnOutputPeriodChanged;

            // The containers are created only here; LoadValues merely resets them, so it depends
            // on this method having run.
            for (int i = 0; i < InputOptionTypeCount; i++)
                m_ivcInputOptionType[i] = new UInt16ValueContainer();
            for (int i = 0; i < InputOptionDataCount; i++)
                m_ivcInputOptionData[i] = new UInt16ValueContainer();
            for (int i = 0; i < OutputOptionTypeCount; i++)
                m_ivcOutputOptionType[i] = new UInt16ValueContainer();
            for (int i = 0; i < OutputOptionDataCount; i++)
                m_ivcOutputOptionData[i] = new UInt16ValueContainer();
            for (int i = 0; i < 4; i++)
            {
                m_ivcOutputOptionOutputPeriod[i] = new UInt16ValueContainer();
                m_inputs[i] = new ByteValueContainer();
                m_outputs[i] = new ByteValueContainer();
            }


            // With the top-down flow set in InitializeComponent, the order of these Add calls is
            // the on-screen order from top to bottom.
            Controls.Add(m_comboBoxAlarmRuleNumber);

            Controls.Add(m_enabled.Control);
            Controls.Add(m_name.Control);

            Controls.Add(m_comboBoxInputNumber);
            Controls.Add(m_inputOption.Control);

            Controls.Add(m_comboBoxOutputNumber);
            Controls.Add(m_outputOption.Control);
            Controls.Add(m_outputPeriod.Control);

            m_comboBoxAlarmRuleNumber.Label = tr("Alarm rule #");
            m_enabled.Info.Label = tr("Enabled");
            m_name.Info.Label = tr("Name");
            m_comboBoxInputNumber.Label = tr("Input #");
            m_inputOption.Info.Label = tr("Input option");
            m_comboBoxOutputNumber.Label = tr("Output #");
            m_outputOption.Info.Label = tr("Output option");
            m_outputPeriod.Info.Label = tr("Output period");

            // Panel height is the sum of each control's height plus its REM_1 bottom margin; for
            // example, eight controls of height 20 give 8 × (20 + REM_1).
            var height = 0;

            Margin = new Padding(0);
            Padding = new Padding();
            foreach (Control ctrl in Controls)
            {
                ctrl.Margin = new Padding(0, 0, 0, WinUtil.REM_1);
                ctrl.Padding = new Padding(0);
                height = height + ctrl.Height + WinUtil.REM_1;
            }

            Size = new Size(width, height);

            ResumeLayout(false);

            // Created but not started; OnNameChanged starts it and the tick handler stops it after
            // the first tick.
            m_saveTimer = new System.Windows.Forms.Timer();
            m_saveTimer.Interval = 1000;
            m_saveTimer.Tick += new System.EventHandler(this.SaveTimerEventProcessor);

            m_init = false;
        }


        public G4adAlarmRulesControl( G4adAlarmRules parent)
        {
            // Only sets up the panel and its font. CreateControls must be called separately,
            // because LoadValues, Reset and the callbacks all dereference boxes and containers it
            // creates.
            InitializeComponent();
            Font = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.GetFontContent( 
                        Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.Size.Standard).Font;

            m_parent = parent;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Name = "G4adAlarmRulesControl";
            this.FlowDirection = FlowDirection.TopDown;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoSize = true;
            this.Size = new System.Drawing.Size(304, 96);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        



        public void ValueWritten(string id)
        {
            // Confirmations are ignored while the parent is frozen, so they do not count toward
            // the current save.
            if (m_parent==null || m_parent.State == ControlState.Freeze)
                return;

            // Only bicom confirmations are counted here. The ids are compared with the rule
            // selected when the confirmation arrives, not the one selected when the write went
            // out.
            if (!id.StartsWith("bicom:"))
                return;

            int ruleNumber = m_comboBoxAlarmRuleNumber.SelectedIndex;
            if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240101us", ruleNumber)) == 0 ||
                id.CompareTo(BiComValue.SetIdInstance("bicom:000A240401us", ruleNumber)) == 0 ||
                id.CompareTo(BiComValue.SetIdInstance("bicom:000A240501us", ruleNumber)) == 0 ||
                id.CompareTo(BiComValue.SetIdInstance("bicom:000A240601us", ruleNumber)) == 0 ||
                id.CompareTo(BiComValue.SetIdInstance("bicom:000A240701us", ruleNumber)) == 0 ||
                id.CompareTo(BiComValue.SetIdInstance("bicom:000A240801us", ruleNumber)) == 0 ||
                id.CompareTo(BiComValue.SetIdInstance("bicom:000A240901us", ruleNumber)) == 0)
            {
                // Each matching confirmation stands for one device write of the current save.
                m_savedCount++;
                CheckSaveStatus();
            }
        }

        private void InitGUI()
        {
            // The option maps are rebuilt from the slot containers just loaded, so the box offers
            // only slots the devices currently define. The selection is cleared before
            // UpdateInputValues sets the value for the chosen input.
            m_inputOption.SetValueMap(CreateInputOptionValueMap());
            m_inputOption.SetSelectedItem(null);
            UpdateInputValues();       
            
            m_outputOption.SetValueMap(CreateOutputOptionValueMap());
            m_outputOption.SetSelectedItem(null);
            UpdateOutputValues();

            // Re-enables the panel that LoadValues disabled. This is the only place it is enabled
            // again, so a read round that ends with errors leaves it disabled and muted.
            Enabled = true;
            m_init = false;
        }

        public void Freeze(bool on)
        {
            // A pending name write is dropped when freezing, and unfreezing does not restart it.
            if (on)
            {
                m_saveTimer.Stop();
            }
        }
		
        public void LoadValues()
        {
            // With no device list there is nothing to read, and the panel keeps its current state.
            if (Devices == null)
                return;

            // Disable and mute the panel until every answer of the round has come in.
            m_init = true;
            this.Enabled = false;
            m_valuesToLoad.Clear();
            m_devices.Clear();

            m_enabled.RequestCount = m_parent.RequestCount;
            m_name.RequestCount = m_parent.RequestCount;

            // Every container is reset before the new round, so values from the previous rule or
            // device set do not carry over.
            for (var iLoop = 0; iLoop < InputOptionTypeCount; iLoop++)
                m_ivcInputOptionType[iLoop].Reset();
            for (var iLoop = 0; iLoop < InputOptionDataCount; iLoop++)
                m_ivcInputOptionData[iLoop].Reset();

            for (int iLoop = 0; iLoop < 4; iLoop++)
            {
                m_ivcOutputOptionOutputPeriod[iLoop].Reset();
                m_inputs[iLoop].Reset();
                m_outputs[iLoop].Reset();
            }

            for (var iLoop = 0; iLoop < OutputOptionTypeCount; iLoop++)
                m_ivcOutputOptionType[iLoop].Reset();
            for (var iLoop = 0; iLoop < OutputOptionDataCount; iLoop++)
                m_ivcOutputOptionData[iLoop].Reset();

            // Takes the largest count over the devices. For example, devices reporting 2 and 4
            // inputs sort to [2, 4], and DigitalInputCount becomes 4.
            List<int> inputCounts = new List<int>();
            List<int> outputCounts = new List<int>();
            foreach (IDevice device in Devices)
                if (device != null)
                {
                    m_devices.Add(device);
                    inputCounts.Add(device.Capabilities.DigitalInputCount);
                    outputCounts.Add(device.Capabilities.DigitalOutputCount);
                }

            inputCounts.Sort();
            if (inputCounts.Count > 0)
                DigitalInputCount = inputCounts[inputCounts.Count - 1];
            outputCounts.Sort();
            if (outputCounts.Count > 0)
                DigitalOutputCount = outputCounts[outputCounts.Count - 1];


            if (m_devices.Count > 0)
                m_deviceType = ((IDevice)m_devices[0]).Type;
            // With no rule selected, rule 0 is used.
            int ruleNumber = m_comboBoxAlarmRuleNumber.SelectedIndex;
            if (ruleNumber < 0)
                ruleNumber = 0;

            // Counters restart here and LoadValuesPriv recomputes the expected total.
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            m_rwErrorCount = 0;

            // A name is loaded only for rules numbered up to the input count. For example, with
            // DigitalInputCount 2 and index 2 (rule 3), 3 > 2, so the name box is disabled and its
            // id is not queued.
            if ((ruleNumber + 1) <= DigitalInputCount)
            {
                m_name.AlwaysDisabled = false;
                m_valuesToLoad.Add(CONF_INPUT_PIN_NAME + (ruleNumber + 1).ToString());
            }
            else
                m_name.AlwaysDisabled = true;

            // Rule ids use the rule index as their instance, while the option type and data lists
            // are queued for all twelve slots whatever rule is chosen. That makes 55 ids in all,
            // or 56 with the name.
            m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A240101us", ruleNumber));

            for (var iLoop = 0; iLoop < InputOptionTypeCount; iLoop++)
                m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A200101us", iLoop));
            for (var iLoop = 0; iLoop < InputOptionDataCount; iLoop++)
                m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A200201us", iLoop));

            m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A240401us", ruleNumber)); // input
            for (var iLoop = 0; iLoop < OutputOptionTypeCount; iLoop++)
                m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A220101us", iLoop));
            for (var iLoop = 0; iLoop < OutputOptionDataCount; iLoop++)
                m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A220201us", iLoop));
            m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A240501us", ruleNumber)); // output
            m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A240601us", ruleNumber));
            m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A240701us", ruleNumber));
            m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A240801us", ruleNumber));
            m_valuesToLoad.Add(BiComValue.SetIdInstance("bicom:000A240901us", ruleNumber));
            LoadValuesPriv();
        }

        private void LoadValuesPriv()
        {
            // One expected answer per id per device; for example, 56 ids on 2 devices give 112.
            m_valuesToReceive = 0;
            foreach (string id in m_valuesToLoad)
            {
                if (id.Length == 0)
                    continue;
                foreach (IDevice device in m_devices)
                    if (device != null)
                    {
                        m_valuesToReceive++;
                        if (id.StartsWith("bicom:"))
                            device.ReadBiComValue(id, m_parent.GetValueOptions(id));
                        else if (id.StartsWith("rcpp:"))
                            device.ReadDeviceValue(id, m_parent.GetValueOptions(id));
                    }
            }
            m_sendRequestDone = true;
            // Checking here covers answers that arrived while the loop ran, and the case of no
            // devices, where 0 == 0 completes the round at once and InitGUI runs.
            CheckReceiveStatus();
        }

        private void Save(string cmd)
        {
            if (cmd.Length == 0)
                return;
            int ruleNumber = m_comboBoxAlarmRuleNumber.SelectedIndex;
            if (ruleNumber < 0)
                ruleNumber = 0;

            // val stays 0 unless a branch sets it. For the enabled id it is parsed once from the
            // Enabled box before the loop and is the same for every device.
            ushort val = 0;

            // Add instance - 1 (0-indexed)
            string id = BiComValue.SetIdInstance(cmd, ruleNumber);

            if (cmd == "bicom:000A240101us")
            {
                // An unparsable Enabled value returns before any counter is touched, so nothing is
                // written and no reload follows.
                try { val = Convert.ToUInt16(m_enabled.ValueString); } catch { return; }
            }
            // The save counters restart with each call, and m_sendDone stays false until every
            // write of this call has gone out.
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;
            m_sendDone = false;
            BiComValue bv = null;

            foreach (IDevice device in m_devices)
                if (device != null)
                {
                    // Each device's current packed input word is read from that device and only
                    // the chosen input's nibble is replaced, so the other three inputs keep their
                    // per-device values. A device is skipped and not counted when the box shows
                    // mixed values, the text does not parse, or the device has no cached word.
                    if (cmd == "bicom:000A240401us") // input
                    {
                        if (m_inputOption.MultipleValue)
                            continue;
                        ushort iValue = 0;
                        try { iValue = Convert.ToUInt16(m_inputOption.ValueString); }
                        catch { continue; }
                        bv = device.GetBiComValue(id);
                        if (bv == null)
                            continue;
                        // Box item n maps to nibble n-1, and item 0 (None) gives -1, whose low
                        // nibble 0xF is stored. For example, word 0x3021, input index 1 and item 5
                        // give 0x3041.
                        val = SetGetInputOptions(bv.GetUInt16(), m_comboBoxInputNumber.SelectedIndex, iValue - 1);
                    }
                    else if (cmd == "bicom:000A240501us") // output
                    {
                        if (m_outputOption.MultipleValue)
                            continue;
                        ushort iValue = 0;
                        try { iValue = Convert.ToUInt16(m_outputOption.ValueString); }
                        catch { continue; }
                        bv = device.GetBiComValue(id);
                        if (bv == null)
                            continue;
                        // Same merge as for inputs, applied to the chosen output's nibble of the
                        // output word.
                        val = SetGetOutputOptions(bv.GetUInt16(), m_comboBoxOutputNumber.SelectedIndex, iValue - 1);
                    }
                    else if (cmd == "bicom:000A240601us")
                    {
                        if (m_outputPeriod.MultipleValue)
                            continue;
                        ushort iValue = 0;
                        try { iValue = Convert.ToUInt16(m_outputPeriod.ValueString); }
                        catch { continue; }
                        // The period is written as shown in the box, and the matching container is
                        // updated so the value is current before the reload arrives.
                        m_ivcOutputOptionOutputPeriod[0].Reset();
                        m_ivcOutputOptionOutputPeriod[0].Value = iValue;
                        val = iValue;
                    }
                    else if (cmd == "bicom:000A240701us")
                    {
                        if (m_outputPeriod.MultipleValue)
                            continue;
                        ushort iValue = 0;
                        try { iValue = Convert.ToUInt16(m_outputPeriod.ValueString); }
                        catch { continue; }
                        m_ivcOutputOptionOutputPeriod[1].Reset();
                        m_ivcOutputOptionOutputPeriod[1].Value = iValue;
                        val = iValue;
                    }
                    else if (cmd == "bicom:000A240801us")
                    {
                        if (m_outputPeriod.MultipleValue)
                            continue;
                        ushort iValue = 0;
                        try { iValue = Convert.ToUInt16(m_outputPeriod.ValueString); }
                        catch { continue; }
                        m_ivcOutputOptionOutputPeriod[2].Reset();
                        m_ivcOutputOptionOutputPeriod[2].Value = iValue;
                        val = iValue;
                    }
                    else if (cmd == "bicom:000A240901us")
                    {
                        if (m_outputPeriod.MultipleValue)
                            continue;
                        ushort iValue = 0;
                        try { iValue = Convert.ToUInt16(m_outputPeriod.ValueString); }
                        catch { continue; }
                        m_ivcOutputOptionOutputPeriod[3].Reset();
                        m_ivcOutputOptionOutputPeriod[3].Value = iValue;
                        val = iValue;
                    }
                    // Counted only when a write is actually issued, so skipped devices do not hold
                    // the save open.
                    m_valuesToSave++;
                    device.WriteBiComValue(id, val, m_parent.GetValueOptions(id));
                }
            // Also handles the case where no write was issued: 0 == 0 starts the reload at once.
            m_sendDone = true;
            CheckSaveStatus();
        }

        private void SaveRcpp(string cmd, object val)
        {
            if (cmd.Length == 0)
                return;
            int ruleNumber = m_comboBoxAlarmRuleNumber.SelectedIndex;
            if (ruleNumber < 0)
                ruleNumber = 0;
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;
            m_sendDone = false;

            foreach (IDevice device in m_devices)
                if (device != null)
                {
                    m_valuesToSave++;
                    // The same value is written unchanged to each loaded device.
                    device.WriteDeviceValue(cmd, val, m_parent.GetValueOptions(cmd));
                }
            m_sendDone = true;
            CheckSaveStatus();
        }

        public void Reset()
        {
            // Empties all boxes and counters without device access, keeping the input and output
            // numbers once a save has completed.
            m_init = true;
            m_valuesToReceive = 0;
            m_savedCount = 0;
            m_valuesToSave = 0;
            m_receivedCount = 0;
            m_rwErrorCount = 0;
            m_doNotSendValueReceived = false;

            m_enabled.Reset();
            m_name.Reset();

            if (!m_doNotResetIoNumber)
            {
                m_comboBoxInputNumber.SelectedIndex = 0;
                m_comboBoxOutputNumber.SelectedIndex = 0;
            }
            m_inputOption.Reset();
            m_outputOption.Reset();
            m_outputPeriod.Reset();
            m_init = false;
        }

        public void RWError(string id, ValueOptions vo)
        {
            int ruleNumber = m_comboBoxAlarmRuleNumber.SelectedIndex;
            // Accepts the same id set LoadValues queues. Rule ids are compared with the current
            // selection, and slot ids are matched by pattern for any instance. Read failures
            // advance the receive check and write failures advance the save check.
            if (vo.sTag.StartsWith(CONF_INPUT_PIN_NAME)
                || vo.sTag == BiComValue.SetIdInstance("bicom:000A240101us", ruleNumber)
                || BiCom.RegexInputOptionType.Match(vo.sTag).Success
                || BiCom.RegexInputOptionData.Match(vo.sTag).Success
                || vo.sTag == BiComValue.SetIdInstance("bicom:000A240401us", ruleNumber)
                || BiCom.RegexOutputOptionType.Match(vo.sTag).Success
                || BiCom.RegexOutputOptionData.Match(vo.sTag).Success
                || vo.sTag == BiComValue.SetIdInstance("bicom:000A240501us", ruleNumber)
                || vo.sTag == BiComValue.SetIdInstance("bicom:000A240601us", ruleNumber)
                || vo.sTag == BiComValue.SetIdInstance("bicom:000A240701us", ruleNumber)
                || vo.sTag == BiComValue.SetIdInstance("bicom:000A240801us", ruleNumber)
                || vo.sTag == BiComValue.SetIdInstance("bicom:000A240901us", ruleNumber))
            {
                m_rwErrorCount++;
                if (vo.IsReadOperation)
                    CheckReceiveStatus();
                else
                    CheckSaveStatus();
            }
        }

        public void SetValue(string id, object val, ValueOptions vo)
        {
            // Each branch counts one answer even when the value cannot be converted, so the round
            // can still complete; an id that matches no branch is not counted.
            int ruleNumber = m_comboBoxAlarmRuleNumber.SelectedIndex;
            if (id.StartsWith(CONF_INPUT_PIN_NAME))
            {
                // A null name is not shown, but it still counts as an answer.
                if (val != null)
                    m_name.AddValue(id, val, vo);
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240101us", ruleNumber)) == 0)
            {
                // -1 is the fallback when conversion fails, so it and any value other than 1 are
                // shown as 0.
                int iVal = -1;
                try { iVal = Convert.ToInt32(val); }
                catch { }
                m_enabled.AddValue(id, iVal == 1 ? "1" : "0", vo);
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (BiCom.RegexInputOptionType.Match(id).Success)
            {
                // Slot instance taken from the id; an index outside 0..11 is ignored but still
                // counted.
                ruleNumber = BiComValue.GetIdInstance(id, 0);
                if (ruleNumber >= 0 && ruleNumber < InputOptionTypeCount)
                    try
                    {
                        m_ivcInputOptionType[ruleNumber].Value = Convert.ToUInt16(val);
                    }
                    catch
                    {
                    }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (BiCom.RegexInputOptionData.Match(id).Success)
            {
                ruleNumber = BiComValue.GetIdInstance(id, 0);
                if (ruleNumber >= 0 && ruleNumber < InputOptionTypeCount)
                    try
                    {
                        m_ivcInputOptionData[ruleNumber].Value = Convert.ToUInt16(val);
                    }
                    catch
                    {
                    }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240401us", ruleNumber)) == 0)
            {
                try
                {
                    // The rule's packed input word is split into its four per-input nibbles.
                    SetInputOptions(Convert.ToUInt16(val));
                }
                catch
                {
                }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (BiCom.RegexOutputOptionType.Match(id).Success)
            {
                // Output slot ids are parsed with a different second argument than the input ones;
                // the index is bounded by the output slot count.
                ruleNumber = BiComValue.GetIdInstance(id, 32);
                if (ruleNumber >= 0 && ruleNumber < OutputOptionTypeCount)
                    try
                    {
                        m_ivcOutputOptionType[ruleNumber].Value = Convert.ToUInt16(val);
                    }
                    catch
                    { }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (BiCom.RegexOutputOptionData.Match(id).Success)
            {
                ruleNumber = BiComValue.GetIdInstance(id, 32);
                if (ruleNumber >= 0 && ruleNumber < OutputOptionDataCount)
                    try
                    {
                        m_ivcOutputOptionData[ruleNumber].Value = Convert.ToUInt16(val);
                    }
                    catch
                    { }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240501us", ruleNumber)) == 0)
            {
                try
                {
                    // The rule's packed output word is split into its four per-output nibbles.
                    SetOutputOptions(Convert.ToUInt16(val));
                }
                catch
                {
                }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240601us", ruleNumber)) == 0)
            {
                // The four period ids fill indexes 0 through 3 in the same order Save writes them.
                try { m_ivcOutputOptionOutputPeriod[0].Value = Convert.ToUInt16(val); }
                catch { }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240701us", ruleNumber)) == 0)
            {
                try { m_ivcOutputOptionOutputPeriod[1].Value = Convert.ToUInt16(val); }
                catch { }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240801us", ruleNumber)) == 0)
            {
                try { m_ivcOutputOptionOutputPeriod[2].Value = Convert.ToUInt16(val); }
                catch { }
                m_receivedCount++;
                CheckReceiveStatus();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A240901us", ruleNumber)) == 0)
            {
                try { m_ivcOutputOptionOutputPeriod[3].Value = Convert.ToUInt16(val); }
                catch { }
                m_receivedCount++;
                CheckReceiveStatus();
            }
        }

        /// <summary>
        /// Bits 0-3 go to input 0, and each next nibble to the next input. For example, 0x3021
        /// gives inputs 0..3 the values 1, 2, 0 and 3.
        /// </summary>
        private void SetInputOptions(int val)
        {
            int option;
            option = (val & 0xF000) >> 12;
            m_inputs[3].Value = (byte)option;
            option = (val & 0x0F00) >> 8;
            m_inputs[2].Value = (byte)option;
            option = (val & 0x00F0) >> 4;
            m_inputs[1].Value = (byte)option;
            option = (val & 0x000F);
            m_inputs[0].Value = (byte)option;
        }

        /// <summary>
        /// Same nibble split as SetInputOptions, applied to the output word.
        /// </summary>
        private void SetOutputOptions(int val)
        {
            int option;
            option = (val & 0xF000) >> 12;
            m_outputs[3].Value = (byte)option;
            option = (val & 0x0F00) >> 8;
            m_outputs[2].Value = (byte)option;
            option = (val & 0x00F0) >> 4;
            m_outputs[1].Value = (byte)option;
            option = (val & 0x000F);
            m_outputs[0].Value = (byte)option;
        }

        /// <summary>
        /// Replaces nibble id of val with the low nibble of optionVal and returns the new word. An
        /// id outside 0..3, such as -1 with no input selected, returns val unchanged and leaves the
        /// cache untouched.
        /// </summary>
        private ushort SetGetInputOptions(int val, int id, int optionVal)
        {
            int retVal = val;
            switch (id)
            {
                case 0:
                    retVal &= (~0x000F);
                    retVal |= (optionVal & 0x00F) << 0;
                    break;
                case 1:
                    retVal &= (~0x00F0);
                    retVal |= (optionVal & 0x00F) << 4;
                    break;
                case 2:
                    retVal &= (~0x0F00);
                    retVal |= (optionVal & 0x00F) << 8;
                    break;
                case 3:
                    retVal &= (~0xF000);
                    retVal |= (optionVal & 0x00F) << 12;
                    break;
            }
            // Also stores the new option in the per-input cache, so the display matches before the
            // reload.
            if (id >= 0 && id < m_inputs.Length)
            {
                m_inputs[id].Reset();
                m_inputs[id].Value = (byte)optionVal;
            }
            return (ushort)retVal;
        }

        /// <summary>
        /// Output twin of SetGetInputOptions: replaces nibble id with the low nibble of optionVal
        /// and caches it in m_outputs.
        /// </summary>
        private ushort SetGetOutputOptions(int val, int id, int optionVal)
        {
            int retVal = val;
            switch (id)
            {
                case 0:
                    retVal &= (~0x000F);
                    retVal |= (optionVal & 0x00F) << 0;
                    break;
                case 1:
                    retVal &= (~0x00F0);
                    retVal |= (optionVal & 0x00F) << 4;
                    break;
                case 2:
                    retVal &= (~0x0F00);
                    retVal |= (optionVal & 0x00F) << 8;
                    break;
                case 3:
                    retVal &= (~0xF000);
                    retVal |= (optionVal & 0x00F) << 12;
                    break;
            }
            if (id >= 0 && id < m_outputs.Length)
            {
                m_outputs[id].Reset();
                m_outputs[id].Value = (byte)optionVal;
            }
            return (ushort)retVal;
        }

        private void UpdateInputValues()
        {
            // Mixed values across devices are shown as a multiple value, not as one number. The
            // selected input number must be 0..3 here, because it indexes the array directly.
            if (m_inputs[m_comboBoxInputNumber.SelectedIndex].MultipleValue)
            {
                m_inputOption.MultipleValue = true;
                return;
            }
            // Shows nibble+1 so it matches the map keys; nibble 15 gives 16 and is shown as "0"
            // (None). For example, nibble 2 shows item 3, the third option slot.
            int value = m_inputs[m_comboBoxInputNumber.SelectedIndex].Value + 1;
            m_inputOption.ValueString = value == 16 ? "0" : value.ToString();
        }

        private void UpdateOutputValues()
        {
            if (m_outputs[m_comboBoxOutputNumber.SelectedIndex].MultipleValue)
            {
                m_outputOption.MultipleValue = true;
                // The period box is refreshed for the same output whichever branch is taken.
                UpdateOutputPeriod();
                return;
            }
            int value = m_outputs[m_comboBoxOutputNumber.SelectedIndex].Value + 1;
            m_outputOption.ValueString = value == 16 ? "0" : value.ToString();
            UpdateOutputPeriod();
        }

        void UpdateOutputPeriod()
        {
            // A period of 16 shows a map whose only entry is "Not applicable" and disables the
            // box; mixed periods also disable it.
            m_outputPeriod.RequestCount = m_parent.RequestCount;
            if (m_ivcOutputOptionOutputPeriod[m_comboBoxOutputNumber.SelectedIndex].MultipleValue)
            {
                m_outputPeriod.MultipleValue = true;
                m_outputPeriod.DControl.Enabled = false;
                return;
            }
            int value = m_ivcOutputOptionOutputPeriod[m_comboBoxOutputNumber.SelectedIndex].Value;
            m_outputPeriod.SetValueMap(value == 16 ? tr("16=Not applicable") : OutputPeriodValueMap);
            m_outputPeriod.ValueString = value.ToString();
            m_outputPeriod.DControl.Enabled = value == 16 ? false : true;
        }

        /// <summary>
        /// Each entry reads "n=n: label", where n is the slot index + 1, matching the nibble+1
        /// shown by UpdateInputValues. Types 1..DigitalInputCount become alarm inputs, 8 to 11
        /// carry the slot's data text, and 12 to 14 have fixed labels. Other types, and slots with
        /// mixed types, add no entry.
        /// </summary>
        string CreateInputOptionValueMap()
        {
            Hashtable ht = new Hashtable();
            string iValMap = tr("0=None");
            for (int loop = 0; loop < InputOptionTypeCount; loop++)
            {
                if (!m_ivcInputOptionType[loop].MultipleValue)
                {
                    string iVal = "";
                    ushort iOptionValue = m_ivcInputOptionType[loop].Value;
                    // For example, slot 0 with type 2 and DigitalInputCount 4 yields "1=1: Alarm
                    // input 2".
                    if ((iOptionValue >= 1) && iOptionValue <= DigitalInputCount)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Alarm input") + " " + iOptionValue.ToString();
                    }
                    else if (iOptionValue == 8)
                    {
                        if (!m_ivcInputOptionData[loop].MultipleValue)
                        {
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("AUX on") + " " + m_ivcInputOptionData[loop].String;
                        }
                    }
                    else if (iOptionValue == 9)
                    {
                        if (!m_ivcInputOptionData[loop].MultipleValue)
                        {
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("AUX on") + " " + m_ivcInputOptionData[loop].String;
                        }
                    }
                    else if (iOptionValue == 10)
                    {
                        if (!m_ivcInputOptionData[loop].MultipleValue)
                        {
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("AUX off") + " " + m_ivcInputOptionData[loop].String;
                        }
                    }
                    else if (iOptionValue == 11)
                    {
                        if (!m_ivcInputOptionData[loop].MultipleValue)
                        {
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Scene") + " " + m_ivcInputOptionData[loop].String;
                        }
                    }
                    else if (iOptionValue == 12)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Intelligent tracking");
            }
                    else if (iOptionValue == 13)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Motion");
                    }
                    else if (iOptionValue == 14)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("IVA/MOTION+");
                    }

                    // Prevent exception of double entries
                    if (!ht.ContainsKey(iVal))
                    {
                        ht.Add(iVal, iVal);
                        if (iVal.Length > 0)
                            iValMap += "|" + iVal;
                    }
                }
            }
            return iValMap;
        }

        /// <summary>
        /// Same layout as the input map. Types 1 to 3 are numbered alarm outputs, 4 is a plain
        /// alarm output, 5 to 7 carry the slot's data text, 8 and 9 have fixed labels, and 10 is
        /// tracking on or off depending on its data.
        /// </summary>
        string CreateOutputOptionValueMap()
        {
            Hashtable ht = new Hashtable();
            string iValMap = tr("0=None");
            for (int loop = 0; loop < OutputOptionTypeCount; loop++)
            {
                if (!m_ivcOutputOptionType[loop].MultipleValue)
                {
                    string iVal = "";
                    ushort iOptionValue = m_ivcOutputOptionType[loop].Value;
                    if ((iOptionValue >= 1) && iOptionValue <= 3)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Alarm output") + " " + iOptionValue.ToString();
                    }
                    else if (iOptionValue == 4)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Alarm output");
                    }
                    else if (iOptionValue == 5)
                    {
                        if (!m_ivcOutputOptionData[loop].MultipleValue)
                        {                            
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("AUX on") + " " + m_ivcOutputOptionData[loop].String;
                        }
                    }
                    else if (iOptionValue == 6)
                    {
                        if (!m_ivcOutputOptionData[loop].MultipleValue)
                        {
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("AUX off") + " " + m_ivcOutputOptionData[loop].String;
                        }
                    }
                    else if (iOptionValue == 7)
                    {
                        if (!m_ivcOutputOptionData[loop].MultipleValue)
                        {
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Scene") + " " + m_ivcOutputOptionData[loop].String;
                        }
                    }
                    else if (iOptionValue == 8)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("OSD");
                    }
                    else if (iOptionValue == 9)
                    {
                        iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Transmit");
                    }
                    else if (iOptionValue == 10)
                    {
                        if (!m_ivcOutputOptionData[loop].MultipleValue)
                        {
                            // A data value of 7 selects the "on" text, any other single value
                            // "off", and mixed data the neutral label.
                            if (m_ivcOutputOptionData[loop].Value == 7)
                                iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Intelligent tracking on");
                            else
                                iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Intelligent tracking off");
                        }
                        else
                        {
                            iVal = (loop + 1).ToString() + "=" + (loop + 1).ToString() + ": " + tr("Intelligent tracking");
                        }
                    }

                    // Prevent exception of double entries
                    if (!ht.ContainsKey(iVal))
                    {
                        ht.Add(iVal, iVal);
                        if (iVal.Length > 0)
                            iValMap += "|" + iVal;
                    }
                }
            }
            return iValMap;
        }



        private void SaveTimerEventProcessor(Object myObject,
                                                EventArgs myEventArgs)
        {
            // Stopping first makes the timer one-shot; the name id is built from the rule selected
            // at tick time.
            m_saveTimer.Stop();
            int ruleNumber = m_comboBoxAlarmRuleNumber.SelectedIndex;
            if (ruleNumber < 0) ruleNumber = 0;
            SaveRcpp(RcppUtil.ConvertValueToWrite(CONF_INPUT_PIN_NAME + (ruleNumber+1).ToString()), m_name.ValueString);
        }

        /// <summary>
        /// A rule change reloads everything through the parent and does not raise the
        /// value-received event for that load.
        /// </summary>
        private void m_comboBoxAlarmRuleNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_init)
                return;
            m_doNotSendValueReceived = true;
            m_parent.LoadValues();
        }

        private void OnEnabledChanged(IDynControl idc)
        {
            if (m_init)
                return;
            Save("bicom:000A240101us");
        }

        private void OnNameChanged(IDynControl idc)
        {
            if (m_init)
                return;
            // Restarting on each edit means the name is written once, one second after the last
            // change.
            m_saveTimer.Stop();
            m_saveTimer.Start();
        }

        /// <summary>
        /// Changing the input number only redisplays cached values; no device is contacted.
        /// </summary>
        private void m_comboBoxInputNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_init)
                return;
            UpdateInputValues();
        }

        private void OnInputOptionChanged(IDynControl idc)
        {
            if (m_init)
                return;
            Save("bicom:000A240401us");
        }

        private void m_comboBoxOutputNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_init)
                return;
            UpdateOutputValues();
        }

        private void OnOutputOptionChanged(IDynControl idc)
        {
            if (m_init)
                return;
            Save("bicom:000A240501us");
        }

        /// <summary>
        /// The period id is chosen by output number 0..3; with no output selected nothing is saved.
        /// </summary>
        private void OnOutputPeriodChanged(IDynControl idc)
        {
            if (m_init)
                return;
            switch (m_comboBoxOutputNumber.SelectedIndex)
            {
                case 0:
                    Save("bicom:000A240601us");
                    break;
                case 1:
                    Save("bicom:000A240701us");
                    break;
                case 2:
                    Save("bicom:000A240801us");
                    break;
                case 3:
                    Save("bicom:000A240901us");
                    break;
            }
        }

        private void CheckReceiveStatus()
        {
            // Success needs every expected answer and no errors. The received count is cleared so
            // a late duplicate cannot complete the round twice.
            if ((m_receivedCount == m_valuesToReceive) && m_sendRequestDone)
            {
                m_receivedCount = 0;
                InitGUI();
                if (!m_doNotSendValueReceived)
                    m_parent.SendEventValueReceived();
            }
            else if ((m_receivedCount + m_rwErrorCount == m_valuesToReceive) && m_sendRequestDone)
                m_parent.ReadWriteError = true;
        }
        public void CheckSaveStatus()
        {
            // Once all writes are confirmed, the parent reloads with the value-received event
            // muted and the input and output numbers kept.
            if ((m_savedCount == m_valuesToSave) && m_sendDone)
            {
                m_doNotSendValueReceived = true;
                m_doNotResetIoNumber = true;
                m_parent.LoadValues();
            }
            else if ((m_savedCount + m_rwErrorCount == m_valuesToSave) && m_sendDone)
                m_parent.ReadWriteError = true;
        }
    }
}
