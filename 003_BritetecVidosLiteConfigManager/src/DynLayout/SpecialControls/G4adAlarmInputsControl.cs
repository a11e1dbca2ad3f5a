/*
 * Builds and runs a top-down panel for editing the alarm inputs of one or more selected devices: a
 * number picker selects one of 12 inputs, and type, data, name and trigger controls show and edit
 * that input. LoadValues reads the selected input from every device, SetValue gathers the replies
 * and CheckReceiveStatus fills the GUI once all have arrived. Edit handlers write to every device,
 * and ValueWritten with CheckSaveStatus count acknowledgements before the parent reloads.
 * CreateControls must run before LoadValues, which uses the controls it builds.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using static IEnumerableExtensions;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class G4adAlarmInputsControl : System.Windows.Forms.FlowLayoutPanel
    {
        /// <summary>
        /// G4adAlarmInputs
        /// </summary>
        private G4adAlarmInputs m_parent = null;//! Pointer to the upper dynlayout
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// While true, every edit handler returns at once, so values set in code during
        /// CreateControls or LoadValues are not written back to the devices; InitGUI and the end of
        /// CreateControls set it to false.
        /// </summary>
        private bool m_init = true;
        bool m_sendRequestDone = true;

        /// <summary>
        /// Read handshake: LoadValues counts one request per value asked of each device into
        /// m_valuesToReceive, SetValue adds one to m_receivedCount per matching reply, and
        /// CheckReceiveStatus compares the two.
        /// </summary>
        private int m_receivedCount = 0;
        private int m_valuesToReceive = 0;

        /// <summary>
        /// Write handshake: each Save method counts one write per device into m_valuesToSave,
        /// ValueWritten adds one acknowledgement to m_savedCount, and CheckSaveStatus compares the
        /// two.
        /// </summary>
        private int m_savedCount = 0;
        private int m_valuesToSave = 0;

        /// <summary>
        /// Counts read and write errors from RWError; a round that ends with errors is detected by
        /// adding this to the received or saved count.
        /// </summary>
        private int m_rwErrorCount = 0;

        /// <summary>
        /// Builds a new list from the parent's resource view on every access, so repeated calls in
        /// one method re-query the parent; LoadValues copies its non-null entries into m_devices
        /// for later writes.
        /// </summary>
        protected System.Collections.ArrayList Devices
        {
            get
            {
                return m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            }
        }

        /// <summary>
        /// Snapshot of the non-null devices taken by LoadValues; every save loop and every
        /// DigitalInputCount lookup uses it, and its first entry decides the device type and BiCom
        /// type for the whole selection.
        /// </summary>
        private ArrayList m_devices = new ArrayList();

        private DynComboBox m_comboBoxInputOptionType;

        private DynComboBox m_comboBoxInputOptionData;

        private DynSlider m_sliderInputOptionData;

        private DynTextBox m_textBoxInputPinName;

        private DynCheckBox m_checkBoxAlarmInputVal;

        /// <summary>
        /// Its zero-based SelectedIndex is the channel used to build every BiCom id and to pick the
        /// value maps; the user sees the index plus one.
        /// </summary>
        private DropDownList m_comboBoxAlarmInputNumber;

        /// <summary>
        /// Stays false while a Save method is still issuing writes, so acknowledgements that arrive
        /// inside the loop cannot complete the save before all writes are counted.
        /// </summary>
        private bool m_sendDone = false;
        /// <summary>
        /// When true, a finished read does not raise the parent's value-received event or set its
        /// error flag; it is set before any reload this control starts itself and cleared only by
        /// Reset.
        /// </summary>
        private bool m_doNotSendValueReceived = false;
        /// <summary>
        /// Set only by SaveInputPinName so that the save's completion skips the reload;
        /// CheckSaveStatus clears it again.
        /// </summary>
        private bool m_doNotReloadSettings = false;

        /// <summary>
        /// Debounces name edits: each change restarts the 1000 ms timer and the name is written
        /// only after a second with no further change.
        /// </summary>
        private Timer m_saveTimer;

        private BiComDeviceType m_bicomDeviceType = BiComDeviceType.Undefined;
        private DeviceType m_deviceType;

        /// <summary>
        /// Holds the input option data read from the devices; UpdateDataControls copies it into the
        /// combo box or the slider, depending on whether the selected input is a physical one.
        /// </summary>
        private UInt16ValueContainer m_ivcInputOptionData = new UInt16ValueContainer();

        /// <summary>
        /// Results of the family version checks made in LoadValues; V300 and V400 use a strict
        /// greater-than test and V551 uses greater-or-equal.
        /// </summary>
        private bool m_isVipXFamilyV300 = false;
        private bool m_isVipXFamilyV400 = false;

        private bool m_isBEVipXFamilyV551 = false;
        /// <summary>
        /// Sub-component version of the first device; the G4 type map offers option 14 only when it
        /// exceeds 0x010A0000, and it stays 0 when no BiCom capabilities are found.
        /// </summary>
        private int m_sysCtrlVersion = 0;

        private static string tr(string text)
        {
            return Translator.Translate("G4adAlarmInputs", text);
        }

        /// <summary>
        /// Builds the six child controls in tab order, fills the number picker with 1 to 12 and
        /// sizes the panel to fit them; m_init stays true throughout, so the picker's first
        /// selection does not start a reload.
        /// </summary>
        public void CreateControls()
        {
            m_init = true;
            int m_controlWidth = IxdalinStyle.GetControlWidth(this);
            this.SuspendLayout();

            m_comboBoxAlarmInputNumber = new DropDownList();
            m_comboBoxAlarmInputNumber.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxAlarmInputNumber.Name = "m_comboBoxAlarmInputNumber";
            m_comboBoxAlarmInputNumber.Width = m_controlWidth;
            m_comboBoxAlarmInputNumber.TabIndex = 0;
            m_comboBoxAlarmInputNumber.SelectedIndexChanged += new EventHandler(m_comboBoxAlarmInputNumber_SelectedIndexChanged);

            for (int i = 1; i <= 12; i++)
            {
                m_comboBoxAlarmInputNumber.Items.Add(i.ToString());
            }

            // Selecting index 0 here raises SelectedIndexChanged, which m_init causes to be
            // ignored.
            m_comboBoxAlarmInputNumber.SelectedIndex = 0;

            m_comboBoxInputOptionType = DynControlFactory.CreateDynControl<DynComboBox>("InputOptionType", m_parent);
            m_comboBoxInputOptionType.DControl.Width = m_controlWidth;
            m_comboBoxInputOptionType.DControl.TabIndex = 1;
            m_comboBoxInputOptionType.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxInputOptionType.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnInputOptionTypeChanged);

            m_comboBoxInputOptionData = DynControlFactory.CreateDynControl<DynComboBox>("comboBoxInputOptionData", m_parent);
            m_comboBoxInputOptionData.DControl.Width = m_controlWidth;
            m_comboBoxInputOptionData.DControl.TabIndex = 2;
            m_comboBoxInputOptionData.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxInputOptionData.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnInputOptionDataChanged);

            // The slider is shared by the AUX, pre-position and temperature meanings; it starts at
            // 1 to 99, and UpdateDataControls widens it to -40 to 150 for the temperature types.
            m_sliderInputOptionData = DynControlFactory.CreateDynControl<DynSlider>("sliderInputOptionDat", m_parent);
            m_sliderInputOptionData.DControl.Width = m_controlWidth;
            m_sliderInputOptionData.DControl.BackColor =  this.BackColor;;
            m_sliderInputOptionData.Minimum = 1;
            m_sliderInputOptionData.Maximum = 99;
            m_sliderInputOptionData.DControl.TabIndex = 3;
            m_sliderInputOptionData.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnInputOptionDataChanged);

            m_textBoxInputPinName = DynControlFactory.CreateDynControl<DynTextBox>("InputPinName", m_parent);
            m_textBoxInputPinName.DControl.Width = m_controlWidth;
            m_textBoxInputPinName.DControl.TabIndex = 4;
            m_textBoxInputPinName.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnInputPinNameChanged);

            m_checkBoxAlarmInputVal = DynControlFactory.CreateDynControl<DynCheckBox>("AlarmInputVal", m_parent);
            m_checkBoxAlarmInputVal.DControl.Width = m_controlWidth;
            m_checkBoxAlarmInputVal.DControl.TabIndex = 5;
            m_checkBoxAlarmInputVal.DControl.Text = tr("Triggering of alarm mail and alarm connect");
            m_checkBoxAlarmInputVal.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnAlarmInputValChanged);

            m_comboBoxAlarmInputNumber.Label = tr("Alarm input #");
            m_comboBoxInputOptionType.Info.Label = tr("Type");
            m_comboBoxInputOptionData.Info.Label = tr("Alarm input");
            m_textBoxInputPinName.Info.Label = tr("Name");
            m_sliderInputOptionData.Info.Label = tr("AUX");

            this.Controls.Add(m_comboBoxAlarmInputNumber);
            this.Controls.Add(m_comboBoxInputOptionType.Control);
            this.Controls.Add(m_comboBoxInputOptionData.Control);
            this.Controls.Add(m_sliderInputOptionData.Control);
            this.Controls.Add(m_textBoxInputPinName.Control);
            this.Controls.Add(m_checkBoxAlarmInputVal.Control);

            // The timer is created here but only started by OnInputPinNameChanged.
            m_saveTimer = new Timer();
            m_saveTimer.Interval = 1000;
            m_saveTimer.Tick += new System.EventHandler(SaveTimerEventProcessor);


            // Each child gets a bottom margin of WinUtil.REM_1, so the panel height is the sum of
            // child heights plus one REM_1 per child; for example, six 24-pixel controls with a
            // REM_1 of 8 give 192.
            int height = 0;
            this.Margin = new Padding(0);
            this.Padding = new Padding(0);
            foreach (Control c in this.Controls)
            {

                c.Margin = new Padding(0, 0, 0, WinUtil.REM_1);
                c.Padding = new Padding(0);
                height = height + c.Height + WinUtil.REM_1;
            }
            this.Size = new Size(m_controlWidth, height);
            this.ResumeLayout(false);
            this.PerformLayout();
            m_init = false;
        }

        /// <summary>
        /// Only sets up the panel itself and stores the parent; CreateControls must be called
        /// afterwards to build the child controls.
        /// </summary>
        public G4adAlarmInputsControl(G4adAlarmInputs parent)
        {
            InitializeComponent();
            this.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            m_parent = parent;
        }

        /// <summary>
        /// Releases the designer container when disposing from code; child controls are released by
        /// the base panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the panel to stack children top to bottom and to grow and shrink with them, so the
        /// 304 by 240 size is replaced once controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // G4adAlarmInputsControl
            // 
            this.Name = "G4adAlarmInputsControl";
            this.FlowDirection = FlowDirection.TopDown;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoSize = true;
            this.Size = new Size(304, 240);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Counts a write acknowledgement only when its id is one of the four written ids for the
        /// currently selected channel, and ignores everything while the parent is missing or
        /// frozen.
        /// </summary>
        public void ValueWritten(string id)
        {
            if (m_parent is null || m_parent.State == ControlState.Freeze) return;

            int channel = m_comboBoxAlarmInputNumber.SelectedIndex;

            // The BiCom ids get the channel as their instance, while the RCP+ ids are fixed; the
            // pin name and trigger writes use ids ending in 31 while their reads in LoadValues use
            // ids ending in 30.
            if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A200101us", channel)) == 0
                || id.CompareTo(BiComValue.SetIdInstance("bicom:000A200201us", channel)) == 0
                || id == "rcpp:01081431n1"
                || id == "rcpp:008C0131n1")
            {
                m_savedCount++;
                CheckSaveStatus();
            }
        }


        /// <summary>
        /// InitGUI if all values are read
        /// </summary>
        void InitGUI()
        {
            UpdateDataControls();


            this.Enabled = true;
            m_init = false;
        }

        /// <summary>
        /// Stopping the timer drops a pending name save; turning the freeze off does nothing here.
        /// </summary>
        public void Freeze(bool on)
        {
            if (on == true)
            {
                this.m_saveTimer.Stop();
            }
        }

        /// <summary>
        /// Load the values from the devices
        /// </summary>
        public void LoadValues()
        {
            if (Devices == null) return;

            m_init = true;
            this.Enabled = false;

            m_devices.Clear();
            System.Collections.IEnumerator myEnumerator = Devices.GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                IDevice tmpDevice = (IDevice)myEnumerator.Current;

                if (tmpDevice != null)
                {
                    m_devices.Add(tmpDevice);
                }
            }

            // The first device alone decides the device type and BiCom type; with no devices both
            // keep their previous values.
            if (m_devices.Count > 0)
            {
                m_deviceType = ((IDevice)m_devices[0]).Type;

                if (((IDevice)m_devices[0]).Capabilities.TryGetBiCom(out var devProperties)) m_bicomDeviceType = devProperties.Type;
            }

            m_isVipXFamilyV300 = RcppUtil.IsDeviceFamily(Devices,
                VersionTools.DeviceFamilyType.All, ">", 0x0300u);
            m_isVipXFamilyV400 = RcppUtil.IsDeviceFamily(Devices,
                VersionTools.DeviceFamilyType.All, ">", 0x0400u);
            m_isBEVipXFamilyV551 = RcppUtil.IsDeviceFamily(Devices,
                VersionTools.DeviceFamilyType.All, ">=", 0x0551u);



            if (m_devices.Count > 0 && ((IDevice)m_devices[0]).Capabilities.TryGetBiCom(out var deviceBicomProperties))
            {
                m_sysCtrlVersion = deviceBicomProperties.SubcomponentCollection.GetSysCtrlVersion();
            }
            
            // The value maps are rebuilt on every load because their entries depend on the
            // selected input number and the device type.
            CreateInputOptionTypeValueMap();
            CreateInputOptionDataValuMap();

            int channel = m_comboBoxAlarmInputNumber.SelectedIndex;
            // A picker with no selection is treated as input 1.
            if (channel < 0) channel = 0;

            m_receivedCount = 0;
            m_valuesToReceive = 0;

            m_rwErrorCount = 0;

            m_ivcInputOptionData.Reset();
            m_textBoxInputPinName.Reset();
            m_checkBoxAlarmInputVal.Reset();

            // The dyn controls receive the parent's request count, which they presumably compare
            // with the number of replies they get.
            m_textBoxInputPinName.RequestCount = m_parent.RequestCount;
            m_checkBoxAlarmInputVal.RequestCount = m_parent.RequestCount;

            // The name box is shown only for input 1 on devices that fail the V400 check, although
            // the name is read for input 1 on every device.
            if (m_isVipXFamilyV400 == false && channel == 0)
            {
                m_textBoxInputPinName.DControl.Visible = true;
            }
            else
            {
                m_textBoxInputPinName.DControl.Visible = false;
            }

            if (channel == 0)
            {
                // For VIP X Family V3 the alarm input value only relevant if alarm input number is 1
                // because there is only alarm input possible AlarmInputValue-object
                if (m_isVipXFamilyV300)
                {
                    m_checkBoxAlarmInputVal.Visible = false;
                }
                else
                {
                    m_checkBoxAlarmInputVal.Visible = true;
                }
            }
            else
            {
                m_checkBoxAlarmInputVal.Visible = false;
            }

            // Each device gets two BiCom reads for the selected channel, plus the name read and,
            // unless V300, the trigger read for input 1; for two non-V300 devices on input 1 that
            // is 8 expected replies, on input 2 it is 4.
            string id = "";

            myEnumerator = m_devices.GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                IDevice tmpDevice = (IDevice)myEnumerator.Current;
                if (tmpDevice != null)
                {
                    // The expected count is raised before each request is sent, so a reply that
                    // comes back at once is matched against a count that already includes it.
                    m_valuesToReceive++;

                    id = BiComValue.SetIdInstance("bicom:000A200101us", channel);

    
                    tmpDevice.ReadBiComValue(id, m_parent.GetValueOptions(id));

                    m_valuesToReceive++;

                    id = BiComValue.SetIdInstance("bicom:000A200201us", channel);

                    tmpDevice.ReadBiComValue(id, m_parent.GetValueOptions(id));

                    if (channel == 0)
                    {
                        m_valuesToReceive++;

                        tmpDevice.ReadDeviceValue((Britetec.RcpPlus.OpCode)0x01081430u, 1, m_parent.GetValueOptions("rcpp:01081430n1"));
                        if (m_isVipXFamilyV300 == false)
                        {
                            m_valuesToReceive++;

                            tmpDevice.ReadDeviceValue((Britetec.RcpPlus.OpCode)0x008C0130u, 1, m_parent.GetValueOptions("rcpp:008C0130n1"));
                        }
                    }

                }
            }

            // Checking here covers the case of no devices, where zero expected equals zero
            // received and the GUI is filled at once.
            m_sendRequestDone = true;
            CheckReceiveStatus();
        }

        /// <summary>
        /// Save the inputoption type.
        /// </summary>
        private void SaveInputOptionType()
        {
            int channel = m_comboBoxAlarmInputNumber.SelectedIndex;

            switch (m_deviceType)
            {
                case DeviceType.ADEM_IP2:
                case DeviceType.G4_AutoDome:
                    if (channel >= 2) break;
                    else return;
                case DeviceType.AutoDome_Junior_HD:
                    // For the device type with a BiCom sub-switch, the first BiCom type writes
                    // from channel 4, the second from channel 1, and any other BiCom type writes
                    // on every channel.
                    switch (m_bicomDeviceType)
                    {
                        case BiComDeviceType.LantronixXPort:    // single II
                            if (channel >= 4) break;
                            else return;
                        case BiComDeviceType.LantroniDevicePort: // lite
                            if (channel >= 1) break;
                            else return;
                        default:
                            break;
                    }
                    break;
                default:
                    if (channel >= 7) break;
                    else return;
            }

            // When the devices disagree the combo shows a multiple value, and nothing is written.
            if (m_comboBoxInputOptionType.MultipleValue == true)
                return;

            ushort inputOptionType = 0;
            // A value that does not convert to a 16-bit unsigned number ends the save silently,
            // before any counters change.
            try
            {
                inputOptionType = Convert.ToUInt16(m_comboBoxInputOptionType.ValueString);
            }
            catch
            {
                return;
            }

            string id = BiComValue.SetIdInstance("bicom:000A200101us", channel);

            m_valuesToSave = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;
            m_sendDone = false;

            System.Collections.IEnumerator myEnumerator = m_devices.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                IDevice tmpDevice = (IDevice)myEnumerator.Current;
                if (tmpDevice != null)
                {
                    m_valuesToSave++;

                    tmpDevice.WriteBiComValue(id, inputOptionType, m_parent.GetValueOptions(id));
                }
            }

            m_sendDone = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Save the input options data
        /// </summary>
        private void SaveInputOptionData()
        {
            // Takes the data from the combo box for physical inputs and from the slider for the
            // rest, using the same input counts as UpdateDataControls.
            int channel = m_comboBoxAlarmInputNumber.SelectedIndex;

            ushort data = 0;

            int unitChannel = 0;
            switch (m_deviceType)
            {
                case DeviceType.ADEM_IP2:
                case DeviceType.G4_AutoDome:
                    unitChannel = 2;
                    break;
                case DeviceType.AutoDome_Junior_HD:
                    switch (m_bicomDeviceType)
                    {
                        case BiComDeviceType.LantronixXPort:    // single II
                            unitChannel = 4;
                            break;
                        case BiComDeviceType.LantroniDevicePort: // lite
                            unitChannel = ((IDevice)m_devices[0]).Capabilities?.DigitalInputCount ?? 0;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    unitChannel = 7;
                    break;

            }

            // Example: with seven physical inputs, channel 6 (input 7) uses the combo and channel
            // 7 (input 8) uses the slider.
            if (channel < unitChannel)
            {
                if (m_comboBoxInputOptionData.MultipleValue == true) return;
                try
                {
                    data = Convert.ToUInt16(m_comboBoxInputOptionData.ValueString);
                }
                catch
                {
                    return;
                }
            }
            else
            {
                if (m_sliderInputOptionData.MultipleValue == true) return;
                try
                {
                    data = Convert.ToUInt16(m_sliderInputOptionData.ValueString);
                }
                catch
                {
                    return;
                }
            }

            string id = BiComValue.SetIdInstance("bicom:000A200201us", channel);

            // The error count from an earlier round is not cleared here, unlike in
            // SaveInputOptionType.
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_sendDone = false;

            System.Collections.IEnumerator myEnumerator = m_devices.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                IDevice tmpDevice = (IDevice)myEnumerator.Current;
                if (tmpDevice != null)
                {
                    m_valuesToSave++;

                    tmpDevice.WriteBiComValue(id, data, m_parent.GetValueOptions(id));
                }
            }

            m_sendDone = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Save the input pinname
        /// </summary>
        private void SaveInputPinName()
        {
            if (m_textBoxInputPinName.MultipleValue == true)
                return;
            // The name is taken as it is when the timer fires, so only the last edit is sent.
            string pinName = m_textBoxInputPinName.ValueString;

            m_valuesToSave = 0;
            m_savedCount = 0;
            m_sendDone = false;
            m_doNotReloadSettings = true;   // do not read settings after saving

            System.Collections.IEnumerator myEnumerator = m_devices.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                IDevice tmpDevice = (IDevice)myEnumerator.Current;
                if (tmpDevice != null)
                {
                    m_valuesToSave++;

                    tmpDevice.WriteDeviceValue((Britetec.RcpPlus.OpCode)0x01081431u, 1, pinName, m_parent.GetValueOptions("rcpp:01081431n1"));
                }
            }

            m_sendDone = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Save the alarm input val
        /// Alarmmail bzw. AlarmConnect
        ///  
        /// </summary>
        private void SaveAlarmInputVal()
        {
            if (m_checkBoxAlarmInputVal.MultipleValue == true)
                return;

            byte val = 0;
            if (m_checkBoxAlarmInputVal.ValueString.ToLower() == "true")
            {
                val = 1;
            }
            else
            {
                val = 2;
            }

            m_valuesToSave = 0;
            m_savedCount = 0;
            m_sendDone = false;

            System.Collections.IEnumerator myEnumerator = m_devices.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                IDevice tmpDevice = (IDevice)myEnumerator.Current;
                if (tmpDevice != null)
                {
                    m_valuesToSave++;

                    tmpDevice.WriteDeviceValue((Britetec.RcpPlus.OpCode)0x008C0131u, 1, val, m_parent.GetValueOptions("rcpp:008C0131n1"));
                }
            }

            m_sendDone = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            m_init = true;//try to cancel events

            m_valuesToReceive = 0;
            m_savedCount = 0;
            m_valuesToSave = 0;
            m_receivedCount = 0;
            m_doNotSendValueReceived = false;
            m_doNotReloadSettings = false;

            m_init = false;
        }

        /// <summary>
        /// Decides between the combo and the slider for the data value, using the same physical
        /// input counts as SaveInputOptionData, and loads the received value into whichever one is
        /// enabled.
        /// </summary>
        private void UpdateDataControls()
        {
            int possibleAlarmInputs = 0;
            switch (m_deviceType)
            {
                case DeviceType.ADEM_IP2:
                case DeviceType.G4_AutoDome:
                    possibleAlarmInputs = 2;
                    break;
                case DeviceType.AutoDome_Junior_HD:
                    switch (m_bicomDeviceType)
                    {
                        case BiComDeviceType.LantronixXPort:    // single II
                            possibleAlarmInputs = 4;
                            break;
                        case BiComDeviceType.LantroniDevicePort: // lite
                            possibleAlarmInputs = ((IDevice)m_devices[0]).Capabilities?.DigitalInputCount ?? 0;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    possibleAlarmInputs = 7;
                    break;

            }

            m_sliderInputOptionData.Reset();

            int selectedAlarmInputNumber = m_comboBoxAlarmInputNumber.SelectedIndex;
            // Example: SelectedIndex 2 becomes input 3, which is beyond a two-input device, so the
            // slider branch runs.
            selectedAlarmInputNumber++;//CamInterface 0 based interface numbers are displayed as 1 based interface numbers to the user
            if (selectedAlarmInputNumber <= possibleAlarmInputs)
            {
                m_comboBoxInputOptionData.DControl.Enabled = true;
                if (m_ivcInputOptionData.MultipleValue == false)
                {
                    m_comboBoxInputOptionData.ValueString = m_ivcInputOptionData.Value.ToString();
                }
                else
                {
                    m_comboBoxInputOptionData.MultipleValue = true;
                }
                m_sliderInputOptionData.DControl.Enabled = false;
            }
            else
            {
                m_comboBoxInputOptionData.DControl.Enabled = false;

                // With a mixed type the slider stays disabled, because its meaning depends on the
                // type.
                if (m_comboBoxInputOptionType.MultipleValue == true)
                {
                    m_sliderInputOptionData.DControl.Enabled = false;
                }
                else
                {
                    // Only types 9, 10, 11, 15 and 16 use the slider, and only when both type and
                    // data agree across devices; any other type leaves it disabled.
                    if ((m_comboBoxInputOptionType.MultipleValue == false && m_ivcInputOptionData.MultipleValue == false) &&
                        (m_comboBoxInputOptionType.ValueString == "9" ||
                        m_comboBoxInputOptionType.ValueString == "10" ||
                        m_comboBoxInputOptionType.ValueString == "11" ||
                        m_comboBoxInputOptionType.ValueString == "15" ||
                        m_comboBoxInputOptionType.ValueString == "16"))
                    {
                        switch (m_comboBoxInputOptionType.ValueString)
                        {
                            case "9":
                            case "10":
                                m_sliderInputOptionData.Info.Label = tr("AUX");
                                break;
                            case "11":
                                m_sliderInputOptionData.Info.Label = tr("Pre-position");
                                break;
                            case "15":
                            case "16":
                                m_sliderInputOptionData.Info.Label = tr("Temperature [°C]");
                                // The temperature range is set here, while the AUX and
                                // pre-position cases keep whatever range the slider already has.
                                m_sliderInputOptionData.Minimum = -40;
                                m_sliderInputOptionData.Maximum = 150;
                                break;
                            default:
                                break;
                        }

                        m_sliderInputOptionData.DControl.Enabled = true;
                        m_sliderInputOptionData.ValueString = m_ivcInputOptionData.Value.ToString();
                    }
                    else
                    {
                        m_sliderInputOptionData.DControl.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the type map builder from the device type chosen in LoadValues; every device type
        /// not named falls back to the G4 map.
        /// </summary>
        private void CreateInputOptionTypeValueMap()
        {
            switch (m_deviceType)
            {
                case DeviceType.ADEM_IP2:
                case DeviceType.G4_AutoDome:
                    CreateInputOptionTypeValueMapADEIP2();
                    break;
                case DeviceType.AutoDome_Junior_HD:
                    CreateInputOptionTypeValueMapMIC550();
                    break;
                default:
                    CreateInputOptionTypeValueMapG4();
                    break;
            }

        }

        /// <summary>
        /// CreateInputOptionTypeValueMapADEIP2
        /// </summary>
        private void CreateInputOptionTypeValueMapADEIP2()
        {
            int selectedAlarmInputNumber = m_comboBoxAlarmInputNumber.SelectedIndex + 1;
            string map = "";

            if (selectedAlarmInputNumber <= 2)
            {
                // Example: input 2 gives the single entry "2=Alarm input 2", in the "value=label"
                // form that SetValueMap takes.
                map = selectedAlarmInputNumber.ToString() + "=" + tr("Alarm input") + " " + selectedAlarmInputNumber.ToString();
            }
            else
            {
                map = tr("0=None|9=AUX on|10=AUX off|11=Scene|14=IVA/MOTION+");
            }

            m_comboBoxInputOptionType.SetValueMap(map);
            // Clearing the selection makes the next received type value pick the item.
            m_comboBoxInputOptionType.SetSelectedItem(null);
        }

        /// <summary>
        ///CreateInputOptionTypeValueMapMIC550
        /// </summary>
        private void CreateInputOptionTypeValueMapMIC550()
        {
            int selectedAlarmInputNumber = m_comboBoxAlarmInputNumber.SelectedIndex + 1;

            string map = "";

            int possibleAlarmInputs = ((IDevice)m_devices[0]).Capabilities?.DigitalInputCount ?? 0;

            if (selectedAlarmInputNumber <= possibleAlarmInputs)
            {
                map = selectedAlarmInputNumber.ToString() + "=" + tr("Alarm input") + " " + selectedAlarmInputNumber.ToString();
            }
            else
            {
                map = tr("0=None|9=AUX on|10=AUX off|11=Scene|14=IVA/MOTION+");
                // The two temperature types, which use the slider's -40 to 150 range, are offered
                // only for the second BiCom type.
                if (m_bicomDeviceType == BiComDeviceType.LantroniDevicePort)
                {
                    map = map + "|" + tr("15=High temperature|16=Low temperature");
                }
            }

            m_comboBoxInputOptionType.SetValueMap(map);
            m_comboBoxInputOptionType.SetSelectedItem(null);
        }

        /// <summary>
        /// Inputs 1 to 7 are physical; above that, options 11 and 12 need PTZ on the devices, 12
        /// and 13 need VCA, and 14 needs the sub-component version check.
        /// </summary>
        private void CreateInputOptionTypeValueMapG4()
        {
            int selectedAlarmInputNumber = m_comboBoxAlarmInputNumber.SelectedIndex + 1;

            string map = "";

            
            if (selectedAlarmInputNumber <= 7)
            {
                map = selectedAlarmInputNumber.ToString() + "=" + tr("Alarm input") + " " + selectedAlarmInputNumber.ToString();
            }
            else
            {
                map = tr("0=None|9=AUX on|10=AUX off");

                if (DynLayoutTools.G4ADIsPTZAvailable(Devices))
                {
                    map += tr("|11=Scene");
                }

                if (DynLayoutTools.G4ADIsVCAAvailable(Devices))
                {
                    // With the V551 check passed, tracking and motion detection are offered
                    // whatever devices are selected; without it, they are offered only when none
                    // of the devices is of the type named in the ContainsDevice call.
                    if (m_isBEVipXFamilyV551 == true)
                    {
                        if (DynLayoutTools.G4ADIsPTZAvailable(Devices))
                        {
                            map += tr("|12=Intelligent tracking");
                        }

                        map += tr("|13=Motion detection");

                    }
                    else if (RcppUtil.ContainsDevice(Devices, new string[] { "VG4_AutoDome" }) == false)
                    {
                        if (DynLayoutTools.G4ADIsPTZAvailable(Devices))
                        {
                            map += tr("|12=Intelligent tracking");
                        }

                        map += tr("|13=Motion detection");
                    }
                }

                if (m_sysCtrlVersion > 0x010A0000)
                {
                    map += tr("|14=IVA/MOTION+");
                }
            }
            
            m_comboBoxInputOptionType.SetValueMap(map);
            m_comboBoxInputOptionType.SetSelectedItem(null);
        }

        /// <summary>
        /// Picks the data map builder, using the same device type fallback as
        /// CreateInputOptionTypeValueMap.
        /// </summary>
        private void CreateInputOptionDataValuMap()
        {
            switch (m_deviceType)
            {
                case DeviceType.ADEM_IP2:
                case DeviceType.G4_AutoDome:
                    CreateInputOptionDataValuMapADEIP2();
                    break;
                case DeviceType.AutoDome_Junior_HD:
                    CreateInputOptionDataValuMapMIC550();
                    break;
                default:
                    CreateInputOptionDataValuMapG4();
                    break;
            }
        }

        /// <summary>
        /// Only inputs 1 and 2 get entries; for higher inputs the map is empty and the slider
        /// carries the value.
        /// </summary>
        private void CreateInputOptionDataValuMapADEIP2()
        {
            int selectedAlarmInputNumber = m_comboBoxAlarmInputNumber.SelectedIndex + 1;
            string map = "";

            if (selectedAlarmInputNumber > 0 && selectedAlarmInputNumber <= 2)
            {
                map = tr("0=Alarm on Close") + "|1=" + tr("Alarm on Open");
            }

            m_comboBoxInputOptionData.SetValueMap(map);
            m_comboBoxInputOptionData.SetSelectedItem(null);
        }

        /// <summary>
        /// CreateInputOptionDataValuMapG4
        /// </summary>
        private void CreateInputOptionDataValuMapG4()
        {
            int selectedAlarmInputNumber = m_comboBoxAlarmInputNumber.SelectedIndex + 1;
            string map = "";

            if (selectedAlarmInputNumber > 0 && selectedAlarmInputNumber <= 2)
            {
                map = tr("0=Off") + "|1=" + tr("On");
            }
            if (selectedAlarmInputNumber > 2 && selectedAlarmInputNumber <= 7)
            {
                if (m_isVipXFamilyV300)
                {
                    map = tr("0=Open") + "|1=" + tr("Close");
                }
                else
                {
                    map = tr("0=Normal") + "|1=" + tr("not normal");

                }
            }

            m_comboBoxInputOptionData.SetValueMap(map);
            m_comboBoxInputOptionData.SetSelectedItem(null);
        }

        /// <summary>
        /// The same two entries are used whatever input is selected; for inputs beyond
        /// DigitalInputCount the combo is disabled anyway.
        /// </summary>
        private void CreateInputOptionDataValuMapMIC550()
        {
            string map = tr("0=Normal") + "|1=" + tr("not normal");

            m_comboBoxInputOptionData.SetValueMap(map);
            m_comboBoxInputOptionData.SetSelectedItem(null);
        }

        /// <summary>
        /// Accepts a reply only for the four read ids of the selected channel; each accepted reply
        /// is counted even when its value cannot be used, so a single bad value does not stall the
        /// load.
        /// </summary>
        public void SetValue(string id, object val, ValueOptions vo)
        {
            int channel = m_comboBoxAlarmInputNumber.SelectedIndex;

            if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A200101us", channel)) == 0)
            {
                int value = -1;
                try
                {
                    value = Convert.ToInt32(val);
                }
                catch
                { }

                // A value that fails to convert stays at -1 and is not added to the combo box,
                // which then keeps no value for that device.
                if (value >= 0)
                {
                    m_comboBoxInputOptionType.AddValue(id, value.ToString(), vo);

                }

                m_receivedCount++;
                CheckReceiveStatus();
                return;
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:000A200201us", channel)) == 0)
            {
                try
                {
                    // A failed conversion keeps the container's earlier value.
                    m_ivcInputOptionData.Value = Convert.ToUInt16(val);
                }
                catch
                { }

                m_receivedCount++;
                CheckReceiveStatus();
                return;
            }
            else if (id == "rcpp:01081430n1")
            {
                // A null name is counted but not added to the text box.
                if (val != null)
                {
                    m_textBoxInputPinName.AddValue(id, val.ToString(), vo);
                }

                m_receivedCount++;
                CheckReceiveStatus();
                return;
            }
            else if (id == "rcpp:008C0130n1")
            {
                int value = -1;
                try
                {
                    value = Convert.ToInt32(val);
                }
                catch
                { }

                //In user verw. 1 = trigger Mail/Connect, in device 2 = trigger Connect, 0 = transparent -> True/False
                m_checkBoxAlarmInputVal.AddValue(id, value == 1 ? "true" : "false", vo);
                
                m_receivedCount++;
                CheckReceiveStatus();
                return;
            }
        }


        /// <summary>
        /// RWError
        /// </summary>
        public void RWError(string id, ValueOptions vo)
        {
            int channel = m_comboBoxAlarmInputNumber.SelectedIndex;

            if (vo.sTag == BiComValue.SetIdInstance("bicom:000A200101us", channel)
                && vo.sTag == BiComValue.SetIdInstance("bicom:000A200201us", channel)
                && vo.sTag == "rcpp:01081430n1"
                && vo.sTag == "rcpp:008C0130n1")
            {
                return;
            }

            m_rwErrorCount++;

            if (vo.IsReadOperation)
            {
                CheckReceiveStatus();
            }
            else
            {
                CheckSaveStatus();
            }
        }

        /// <summary>
        /// Stops the timer before saving so the name is written once per pause in typing.
        /// </summary>
        private void SaveTimerEventProcessor(Object myObject,
                                             EventArgs myEventArgs)
        {

            m_saveTimer.Stop();
            SaveInputPinName();

        }

        /// <summary>
        /// Changing the input number reloads all values for the new channel and suppresses the
        /// value-received event for this and later loads until Reset.
        /// </summary>
        private void m_comboBoxAlarmInputNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_init == true) return;

            m_doNotSendValueReceived = true;
            m_parent.LoadValues();
        }

        private void OnInputOptionTypeChanged(IDynControl idc)
        {
            if (m_init == true) return;

            SaveInputOptionType();
        }

        private void OnInputOptionDataChanged(IDynControl idc)
        {
            if (m_init == true) return;

            SaveInputOptionData();
        }

        private void OnInputPinNameChanged(IDynControl idc)
        {
            // Restarting the timer means only the last change in a burst of typing is saved, one
            // second after it.
            if (m_init == true) return;

            m_saveTimer.Stop();
            m_saveTimer.Start();
        }

        private void OnAlarmInputValChanged(IDynControl idc)
        {
            if (m_init == true) return;
            
            SaveAlarmInputVal();
        }

        /// <summary>
        /// All replies in: fill the GUI and, unless suppressed, tell the parent. Some replies
        /// failed: once received plus errors reach the expected count, set the parent's error flag
        /// without filling the GUI, so the panel stays disabled.
        /// </summary>
        private void CheckReceiveStatus()
        {
            if (m_receivedCount == m_valuesToReceive && m_sendRequestDone == true)
            {
                // The received count is cleared so that a later stray reply cannot match the
                // expected count a second time.
                m_receivedCount = 0;
                InitGUI();

                if (m_doNotSendValueReceived == false)
                {
                    m_parent.SendEventValueReceived();
                }
            }
            else if (m_receivedCount + m_rwErrorCount == m_valuesToReceive && m_sendRequestDone == true)
            {
                if (m_doNotSendValueReceived == false)
                {
                    m_parent.ReadWriteError = true;
                }
            }
        }

        /// <summary>
        /// After every write has been acknowledged, the parent reloads so the controls show what
        /// the devices now hold, except after a name save, which skips the reload once; if errors
        /// made up the shortfall, only the parent's error flag is set.
        /// </summary>
        public void CheckSaveStatus()
        {
            if (m_savedCount == m_valuesToSave && m_sendDone == true)
            {
                if (m_doNotReloadSettings == true)
                {
                    m_doNotReloadSettings = false;
                    return;
                }

                m_doNotReloadSettings = false;
                // The reload caused by a save does not raise the value-received event.
                m_doNotSendValueReceived = true;
                m_parent.LoadValues();
            }
            else if (m_savedCount + m_rwErrorCount == m_valuesToSave && m_sendDone == true)
            {
                m_parent.ReadWriteError = true;
            }
        }
    }
}
