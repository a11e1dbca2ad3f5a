/*
 * Edits the WLAN settings (operating mode, region code, SSID, WPA pre-shared key) of one or more
 * target devices, lists scanned access points and runs a two-stage connection check. LoadValues
 * fills a table of values to request and starts one ValueForwarderLoadTask per device.
 * ValueForwarderDoneRead counts completions against the parent's RequestCount and fills the GUI
 * through InitGUI once all have arrived. SaveValues and CheckConnection queue writes in a
 * ValueForwarderSaveTasks, whose completions reach ValueForwarderDoneWrite. m_checkConnectionStage
 * is shared state that sends both completion handlers into ProcessCheckConnection while a check
 * runs, and m_receivedCount must be zeroed before each batch.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using Britetec;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.VdnAppearance;
using Appearance = Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class WLANControl : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Owning WLAN control. It supplies the target devices, the freeze state, the expected
        /// completion count (RequestCount), error reporting and the "needreset" attribute.
        /// </summary>
        private WLAN m_parent;

		#region private member

        /// <summary>
        /// Lookup table for GetOpCodeString. Index n yields the upper-case hex digit for nibble
        /// value n (0 to 15).
        /// </summary>
        private static char[] hexmap = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        /// <summary>
        /// Devices the current load or save works on. LoadValues refills it from the parent's
        /// targets, and every later loop (InitGUI, SaveValues, CheckConnection,
        /// ProcessCheckConnection) walks this same list.
        /// </summary>
        public ArrayList m_devices = new ArrayList();
        /// <summary>
        /// Values each ValueForwarderLoadTask requests, keyed by RCP+ tag code. SetForwarderValues
        /// fills it with the five normal entries. Stage 1 of the connection check replaces them
        /// with a single entry, and the next LoadValues restores them.
        /// </summary>
        private Hashtable m_forwarderValues = new Hashtable();

		/// <summary>
		/// True only while CreateControls runs, so OnValueChanged ignores events raised while the
		/// controls are being built.
		/// </summary>
		private bool m_init;
		/// <summary>
		/// Number of forwarder completions received in the current batch. The done handlers act
		/// only when it equals m_parent.RequestCount, so it is set to 0 before each new load, save
		/// or check.
		/// </summary>
		private int m_receivedCount;

        /// <summary>
        /// Aggregates the Ethernet link-status byte over all devices. MultipleValue tells InitGUI
        /// whether the devices disagree.
        /// </summary>
        private ByteValueContainer m_ethLinkStatus = new ByteValueContainer();
        /// <summary>
        /// Set by InitGUI when every device reports link status 7. While true, the Check Connection
        /// button stays disabled.
        /// </summary>
        private bool m_connectedByWlan;

        private string m_externalControlSSID = "";

        /// <summary>
        /// Connection-check state: 0 means no check is running, 1 means SSID/PSK writes are
        /// pending, and 2 means the follow-up read is pending. The done handlers look at it to
        /// decide whether a completion belongs to the check or to a normal load or save.
        /// </summary>
        int m_checkConnectionStage = 0;        

		#endregion

        #region public properties

        public string ExternalControlSSID
        {
            get { return m_externalControlSSID; }
            set { m_externalControlSSID = value; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Builds the designer controls, then replaces their designer texts with translated ones.
        /// The dynamic edit controls are created later, in CreateControls.
        /// </summary>
        public WLANControl(WLAN parent)
        {
            InitializeComponent();

            m_parent = parent;

            m_labelActivate.Text = tr("Activate");
            m_labelRegionCode.Text = tr("Region code");
            m_labelSSID.Text = tr("SSID");
            m_labelPSK.Text = tr("PSK");
            m_buttonCheckConnection.Text = tr("Check Connection");
            m_buttonScan.Text = tr("Scan");
            m_columnHeaderSSID.Text = tr("SSID");
            m_columnHeaderMAC.Text = tr("MAC");
            m_columnHeaderStrength.Text = tr("Signal Level");
            m_columnHeaderchannel.Text = tr("Channel");
            m_columnHeaderEncryption.Text = tr("Encryption");
        }

        #endregion

        #region private helper functions

        /// <summary>
        /// Translates a UI string in the "WLANControl" context. The value maps passed to
        /// SetValueMap also go through it, so the translated map keeps the "value=text|value=text"
        /// form.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("WLANControl", text);
        }

        #endregion

        #region DynControl - Manager members

        /// <summary>
		/// create dynlayout controls
		/// </summary>
		public void CreateControls()
		{
			
			// Suppresses OnValueChanged until the four controls are built and wired; m_init is
			// cleared again at the end of this method.
			m_init = true;

            // *** ComboBoxActivate ***
            m_comboBoxActivate = DynControlFactory.CreateDynControl<DynComboBox>("CONF_WLAN_OPERATING_MODE", m_parent);
            m_comboBoxActivate.DControl.Width = 190;
            m_comboBoxActivate.DControl.TabIndex = 0;
            m_comboBoxActivate.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            // Maps stored value 0 to Off and 1 to Auto. SaveValues later parses the selected value
            // with Convert.ToByte.
            m_comboBoxActivate.SetValueMap(tr("0=Off|1=Auto"));
            m_comboBoxActivate.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            m_panelActivate.Controls.Add(m_comboBoxActivate.Control);

            // *** ComboBoxRegionCode ***
            m_comboBoxRegionCode = DynControlFactory.CreateDynControl<DynComboBox>("CONF_WLAN_REGION_CODE", m_parent);
            m_comboBoxRegionCode.DControl.Width = 190;
            m_comboBoxRegionCode.DControl.TabIndex = 1;
            m_comboBoxRegionCode.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            // Region codes are stored as the numbers before '='. For example, choosing Europe
            // (ETSI) gives ValueString "48", which SaveValues writes as a 16-bit value.
            m_comboBoxRegionCode.SetValueMap(tr("16=USA (FCC)|32=Canada (IC)|48=Europe (ETSI)|49=Spain|50=France|65=Japan"));
            m_comboBoxRegionCode.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            m_panelRegionCode.Controls.Add(m_comboBoxRegionCode.Control);

            // *** TextBoxSSID ***
            m_textBoxSSID = DynControlFactory.CreateDynControl<DynTextBox>("CONF_WLAN_SSID", m_parent);
            m_textBoxSSID.DControl.Width = 190;
            m_textBoxSSID.DControl.TabIndex = 2;
            m_textBoxSSID.Info.ControlID = "";
            m_textBoxSSID.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
			m_panelSSID.Controls.Add(m_textBoxSSID.Control);

            // *** TextBoxPSK ***
            m_textBoxPSK = DynControlFactory.CreateDynControl<DynTextBox>("CONF_WLAN_WPA_PSK", m_parent);
            m_textBoxPSK.DControl.Width = 190;
            // Masks the pre-shared key on screen. GuiValue also leaves the key out of its summary.
            m_textBoxPSK.DControl.PasswordChar = '*';
            m_textBoxPSK.DControl.TabIndex = 3;
            m_textBoxPSK.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            m_panelPSK.Controls.Add(m_textBoxPSK.Control);

			m_init = false;
		}

        /// <summary>
        /// Initializes user controls on the GUI with the values that have been read from the devices
        /// </summary>
        private void InitGUI()
        {
            // Each edit control is told how many values to expect, one per device. The loop below
            // then adds one value per device that reported it, tagged with that value's opcode
            // string.
            m_comboBoxActivate.RequestCount = m_devices.Count;
            m_comboBoxRegionCode.RequestCount = m_devices.Count;
            m_textBoxSSID.RequestCount = m_devices.Count;
            m_textBoxPSK.RequestCount = m_devices.Count;

            m_connectedByWlan = false;

            // Cleared first so the link status aggregates only the devices of this load.
            m_ethLinkStatus.Reset();

            RcpPlusValue curValue = null;
            foreach (IDevice device in m_devices)
            {
                curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_OPERATING_MODE);
                if (curValue != null)
                    m_comboBoxActivate.AddValue(GetOpCodeString(curValue.opCode), curValue.GetInt(0).ToString());

                curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_REGION_CODE);
                if (curValue != null)
                    m_comboBoxRegionCode.AddValue(GetOpCodeString(curValue.opCode), curValue.GetInt(0).ToString());

                curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_SSID);
                if (curValue != null)
                    m_textBoxSSID.AddValue(GetOpCodeString(curValue.opCode), curValue.GetString(0));

                curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_WPA_PSK);
                if (curValue != null)
                    m_textBoxPSK.AddValue(GetOpCodeString(curValue.opCode), curValue.GetString(0));

                curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_ETH1_LINK_STATUS);
                if (curValue != null)
                    m_ethLinkStatus.Value = curValue.GetByte(0);
            }

            // Only a single shared link-status value of 7 counts. If the devices report different
            // values (MultipleValue), m_connectedByWlan stays false.
            if (!m_ethLinkStatus.MultipleValue && m_ethLinkStatus.Value == 7)
                m_connectedByWlan = true;

            m_buttonCheckConnection.Enabled = !m_connectedByWlan;

            // Snapshots the loaded values. OnValueChanged compares against these to decide whether
            // saving needs a device restart; the region code is not part of this comparison.
            m_backupWlanOperatingMode = m_comboBoxActivate.ValueString;
            m_backupSSID = m_textBoxSSID.DControl.Text;
            m_backupPSK = m_textBoxPSK.DControl.Text; 

            // Re-enables the control that LoadValues or SaveValues disabled while requests were in
            // flight.
            this.Enabled = true;
        }

        /// <summary>
        /// Formats opCode as eight upper-case hex digits, with the lowest nibble always written as
        /// '0'. For example, 0x0A1B2C3D gives "0A1B2C30".
        /// </summary>
        private String GetOpCodeString(uint opCode)
        {
            char[] arr = new char[8];
            arr[0] = hexmap[(int)((opCode >> 28) & 0x0f)];
            arr[1] = hexmap[(int)((opCode >> 24) & 0x0f)];
            arr[2] = hexmap[(int)((opCode >> 20) & 0x0f)];
            arr[3] = hexmap[(int)((opCode >> 16) & 0x0f)];
            arr[4] = hexmap[(int)((opCode >> 12) & 0x0f)];
            arr[5] = hexmap[(int)((opCode >> 8) & 0x0f)];
            arr[6] = hexmap[(int)((opCode >> 4) & 0x0f)];
            arr[7] = '0';
            return new string(arr);
        }

        /// <summary>
        /// Get GUI values in string form
        /// </summary>
        public string GuiValue
        {
            get
            {
                // Builds a one-line summary such as "Activate: <value>, Region code: <value>,
                // SSID: <value>." from the translated labels. The PSK is left out.
                StringBuilder gui = new StringBuilder();

                gui.AppendFormat("{0}: {1}, ", m_labelActivate.Text, m_comboBoxActivate.GuiValue);
                gui.AppendFormat("{0}: {1}, ", m_labelRegionCode.Text, m_comboBoxRegionCode.GuiValue);
                gui.AppendFormat("{0}: {1}.", m_labelSSID.Text, m_textBoxSSID.GuiValue);

                return gui.ToString();
            }
        }

        /// <summary>
		/// reset control to unloaded state
		/// </summary>
		public void Reset()
		{     
            // Returns the control to its unloaded state. It also stops any connection check,
            // because the stage goes back to 0.
            m_receivedCount = 0;
            m_checkConnectionStage = 0;

            m_backupWlanOperatingMode = "";
            m_backupSSID = "";
            m_backupPSK = "";

            m_comboBoxActivate.Reset();
            m_comboBoxRegionCode.Reset();
            m_textBoxSSID.Reset();
            m_textBoxPSK.Reset();
            m_labelStatus.Text = "";
            m_labelExclIcon.Visible = false;
            m_toolTipLabelExclIcon.SetToolTip(m_labelExclIcon, "");

            m_ethLinkStatus.Reset();

            // Clears the restart flag that OnValueChanged may have set.
            m_parent.SetAttribute("needreset", "false");
        }

        /// <summary>
        /// Requests the device values
        /// </summary>
        public void LoadValues()
        {
            // Does nothing while the parent is frozen or missing. The same guard appears in every
            // handler that reacts to device data.
            if (m_parent == null || m_parent.State == ControlState.Freeze) return;

            // disables the control until the values are loaded
            this.Enabled = false;

            bool enableCheckConnectionBtn = true;
            bool enableScanListBtn = true;
            // The scan list and Scan button only work with a single target, because
            // m_buttonScan_Click reads the scan from the first device alone.
            if (m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 1)
            {
                enableScanListBtn = false;
            }

            m_buttonCheckConnection.Enabled = enableCheckConnectionBtn;
            m_buttonScan.Enabled = enableScanListBtn;
            m_listView.Enabled = enableScanListBtn;

            ArrayList arr = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();

            if (arr == null) return;

            m_devices.Clear();

            int suppVersionCount = 0;

            foreach (IDevice device in arr)
            {
                m_devices.Add(device);

                // Counts devices whose firmware is at least 1108. The Check Connection button is
                // hidden unless all devices pass this test.
                if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", (uint)1108))
                    suppVersionCount++;
            }

            if (suppVersionCount != m_devices.Count)
                m_buttonCheckConnection.Visible = false;


            // Perform Reset Here
            m_receivedCount = 0;            

            // Restores the full request table, which a connection check may have replaced with its
            // single entry.
            SetForwarderValues();            

            LoadDeviceValues();
        }

        /// <summary>
        /// Starts one asynchronous read per device using the current m_forwarderValues. Each task
        /// reports back through ValueForwarderDoneRead. It is used both for normal loads and for
        /// stage 2 of the connection check.
        /// </summary>
        private void LoadDeviceValues()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze) return;

            // For each device, create a ValueForwarder and load the values
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(m_parent, device, m_forwarderValues, new ValueForwarderDoneEvent(ValueForwarderDoneRead));
            }
        }

        /// <summary>
        /// Builds the request table for a normal load: operating mode, region code, SSID, PSK and
        /// Ethernet link status, each keyed by its RCP+ tag code. Clearing it first prevents a
        /// duplicate-key exception from Hashtable.Add.
        /// </summary>
        private void SetForwarderValues()
        {
            m_forwarderValues.Clear();
            m_forwarderValues.Add(RcpPlusValue.GetRcppTagCode(OpCode.CAM_WLAN_OPERATING_MODE), new ForwarderValue(OpCode.CAM_WLAN_OPERATING_MODE, 0, 1, 5000, 0));
            m_forwarderValues.Add(RcpPlusValue.GetRcppTagCode(OpCode.CAM_WLAN_REGION_CODE), new ForwarderValue(OpCode.CAM_WLAN_REGION_CODE, 0, 1, 5000, 0));
            m_forwarderValues.Add(RcpPlusValue.GetRcppTagCode(OpCode.CAM_WLAN_SSID), new ForwarderValue(OpCode.CAM_WLAN_SSID, 0, 1, 5000, 0));
            m_forwarderValues.Add(RcpPlusValue.GetRcppTagCode(OpCode.CAM_WLAN_WPA_PSK), new ForwarderValue(OpCode.CAM_WLAN_WPA_PSK, 0, 1, 5000, 0));
            m_forwarderValues.Add(RcpPlusValue.GetRcppTagCode(OpCode.CAM_ETH1_LINK_STATUS), new ForwarderValue(OpCode.CAM_ETH1_LINK_STATUS, 0, 1, 5000, 0));
        }

		/// <summary>
		/// Write a new value.
		/// </summary>
		public void SaveValues()
		{
            // disables the control until the values are written
            this.Enabled = false;

            // Startup a task that sets all values
            ValueForwarderSaveTasks forwarderTask = new ValueForwarderSaveTasks(m_parent, m_devices, new ValueForwarderDoneEvent(ValueForwarderDoneWrite));
            RcpPlusValue curValue = null;

            foreach (IDevice device in m_devices)
            {
                // CamWlanOperatingMode
                if (m_comboBoxActivate.IsValueChanged && !m_comboBoxActivate.MultipleValue)
                {
                    curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_OPERATING_MODE);
                    if (curValue != null)
                    {
                        bool parsingSucceded = true;
                        try
                        {
                            // If the combo value cannot be parsed as a byte, Convert throws. The
                            // catch then drops only this field's write; the other fields are still
                            // saved.
                            curValue.SetValue(0, Convert.ToByte(m_comboBoxActivate.ValueString));
                        }
                        catch
                        {
                            parsingSucceded = false;
                        }
                        
                        if (parsingSucceded)
                            forwarderTask[device].Add( 0, OpCode.CTRL_CAM_WLAN_OPERATING_MODE_CTRL_REQ, 0, 0, 0);
                    }
                }

                // CamWlanRegionCode
                if (m_comboBoxRegionCode.IsValueChanged && !m_comboBoxRegionCode.MultipleValue)
                {
                    curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_REGION_CODE);
                    if (curValue != null)
                    {
                        bool parsingSucceded = true;
                        try
                        {
                            // Region codes are written as a 16-bit integer. An unparsable value
                            // skips the write in the same way as the operating mode.
                            curValue.SetValue(0, Convert.ToInt16(m_comboBoxRegionCode.ValueString));
                        }
                        catch
                        {
                            parsingSucceded = false;
                        }

                        if (parsingSucceded)
                            forwarderTask[device].Add(0, OpCode.CTRL_CAM_WLAN_REGION_CODE_CTRL_REQ, 0, 0, 0);
                    }
                }

                // CamWlanSSID
                if (m_textBoxSSID.IsValueChanged && !m_textBoxSSID.MultipleValue)
                {
                    curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_SSID);
                    if (curValue != null)
                    {
                        // SSID and PSK are strings and need no parsing, so their writes are queued
                        // whenever the device has the value cached.
                        curValue.SetValue(0, m_textBoxSSID.ValueString);

                        forwarderTask[device].Add(0, OpCode.CTRL_CAM_WLAN_SSID_CTRL_REQ, 0, 0, 0);
                    }
                }

                // CamWlanWpaPsk
                if (m_textBoxPSK.IsValueChanged && !m_textBoxPSK.MultipleValue)
                {
                    curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_WPA_PSK);
                    if (curValue != null)
                    {
                        curValue.SetValue(0, m_textBoxPSK.ValueString);

                        forwarderTask[device].Add(0, OpCode.CTRL_CAM_WLAN_WPA_PSK_CTRL_REQ, 0, 0, 0);
                    }
                }
            }

            // Reset before Start so ValueForwarderDoneWrite counts only this save's completions.
            m_receivedCount = 0;
            forwarderTask.Start();
		}

		#endregion

		#region IDynControl members + related functions

		/// <summary>
		/// is called by dyncontrol layout, when values are received
		/// </summary>
		/// <param name="id">dyncontrol id</param>
		/// <param name="val">received value</param>
		public void SetValue(String id, Object val, ValueOptions vo)
		{
            // Receives asynchronously read values. Only the scan-list id that m_buttonScan_Click
            // requests is handled. Its byte array is parsed into the list, and Scan is enabled
            // again.
            if (m_parent == null || m_parent.State == ControlState.Freeze) return;

            switch (id)
            {
                case "rcpp:0AC60C30n0":
                    {
                        FillList((byte[])val);
                        m_buttonScan.Enabled = true;

                        break;
                    }
            }
		}

		/// <summary>
		/// Called when the ValueForwarder reads completes the read.
		/// This function is called even if all requests failed.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="args"></param>
		public void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
		{
			// Each load task ends here once, whether or not its requests succeeded. Nothing
			// happens until the count reaches the parent's RequestCount.
			if (m_parent == null || m_parent.State == ControlState.Freeze) return;

			m_receivedCount++;

			if (m_receivedCount == m_parent.RequestCount)
			{
				bool isError = false;
				// Error detection looks at the status values passed to the call that completes the
				// count. As soon as one receive error is found, isError stops further checks.
				foreach (IDevice dev in m_devices)
				{
					if (!isError)
					{
						foreach (KeyValuePair<ushort, ForwarderValue> kvp in args.Values)
						{
							if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
							{
                                // During a connection check, read errors are not reported as
                                // general errors; ProcessCheckConnection shows its own message
                                // instead.
                                if (m_checkConnectionStage == 0)
                                    m_parent.AddErrorMessage(kvp.Value.RcpPlusValueStatus.ErrorMessage);

                                isError = true;
							}
						}
					}
				}

				if (isError)
				{
                    // A failed read during a check ends it with failure. Outside a check, the
                    // method returns without calling InitGUI, so the control stays disabled.
                    if (m_checkConnectionStage > 0)
                        ProcessCheckConnection(false);

					return;
				}

                // A successful read during a check is the stage 2 result. It is handed to
                // ProcessCheckConnection instead of refreshing the GUI.
                if (m_checkConnectionStage > 0)
                {
                    ProcessCheckConnection(true);
                    return;
                }

                // Retrieval works, print GUI data and send Valuechanged
                InitGUI();
			    m_parent.SendEventValueReceived();
			}
		}

		/// <summary>
		/// Called when the ValueForwarder has completed the write of all devices.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="args"></param>
		public void ValueForwarderDoneWrite(IDevice device, ValueForwarderEventArgs args)
		{
            // Each save task ends here. Both SaveValues and CheckConnection route their writes to
            // this handler, and m_checkConnectionStage tells which one started them.
            if (m_parent == null || m_parent.State == ControlState.Freeze) return;

            m_receivedCount++;

            if (m_receivedCount == m_parent.RequestCount)
            {
                foreach (IDevice dev in m_devices)
                {
					// If the args of the completing call report failure, a running check fails at
					// stage 1. Otherwise "Write failed" is reported and the values are not
					// reloaded.
					if (!args.Success)
					{
                        if (m_checkConnectionStage > 0)
                        {
                            ProcessCheckConnection(false);
                            return;
                        }

                        m_parent.AddErrorMessage("Write failed");
                        return;
					}
                }

                if (m_checkConnectionStage > 0)
                {
                    ProcessCheckConnection(true);
                    return;
                }

                // After a normal save, the values are read back unless the device is going to
                // restart (NeedReset). A reload then calls InitGUI again with the fresh data.
                m_parent.SendEventValueSaved();
                if (!m_parent.NeedReset)
                    m_parent.LoadValues();
            }
		}

        /// <summary>
        /// if there was a read error of value
        /// </summary>
        /// <param name="id">dyncontrol id</param>
        /// <param name="vo">valueoption</param>
        public void RWError(string id, ValueOptions vo)
        {
            // Re-enables Scan for any read/write error, because m_buttonScan_Click disabled it
            // before the request.
            m_buttonScan.Enabled = true;

            switch (id)
            {
                case "rcpp:0AC60C30n0":
                    {
                        m_labelStatus.Text = tr("No access point found");
                        break;
                    }
            }
        }

        /// <summary>
        /// Parses the scan result: a 4-byte access-point count, then 50 bytes per entry (32 SSID, 6
        /// MAC, 4 level, 4 channel, 4 flags). For example, a count of 2 needs at least 4 + 100 =
        /// 104 bytes, or nothing is listed. Rows are appended, so the list must be cleared
        /// beforehand (m_buttonScan_Click does this).
        /// </summary>
        private void FillList(byte[] arr)
        {
            // An array of 4 bytes or fewer holds at most the count and no entries, so there is
            // nothing to show.
            if (arr == null || arr.Length <= 4) return;

            int apCount = ConvertArray.ToInt32(arr, 0);

            // apCount * (ssid + mac + level + channel + flags)
            int byteCount = (32 + 6 + 4 + 4 + 4) * apCount;
            int byteUsedCount = 4;

            if (arr.Length < byteUsedCount + byteCount) return;

            for (int i = 0; i < apCount; ++i)
            {
                String ssid = ConvertArray.ToString(arr, byteUsedCount, 32);
                byteUsedCount += 32;

                ListViewItem item = m_listView.Items.Add(ssid);

                // The six MAC bytes become hex text, which FormatMAC splits into pairs.
                String mac = ConvertArray.ToBinAscii(arr, byteUsedCount, 6);
                byteUsedCount += 6;

				item.SubItems.Add(FormatMAC(mac));

                int level = ConvertArray.ToInt32(arr, byteUsedCount);
                byteUsedCount += 4;

                item.SubItems.Add(level.ToString());

                int channel = ConvertArray.ToInt32(arr, byteUsedCount);
                byteUsedCount += 4;

                item.SubItems.Add(channel.ToString());

                int flags = ConvertArray.ToInt32(arr, byteUsedCount);
                byteUsedCount += 4;

                item.SubItems.Add(GetFlagsString(flags));
            }
        }

        /// <summary>
        /// Inserts dashes between byte pairs, for example "001A2B3C4D5E" becomes
        /// "00-1A-2B-3C-4D-5E". Any string that is not exactly 12 characters long is returned
        /// unchanged.
        /// </summary>
        private string FormatMAC(string mac)
        {
            if (mac.Length != 12) return mac;

            string formatted = "";
            int pos = 0;

            for (int i = 0; i < 6; ++i)
            {
                if (i > 0)
                    formatted += "-";

                formatted += mac.Substring(pos, 2);
                pos += 2;
            }

            return formatted;
        }

        /// <summary>
        /// Turns the flag bits into a comma-separated list: bit 0 is WEP, bit 1 is WPA, bit 2 is
        /// WPA2. For example, flags 6 gives "WPA,WPA2", and 0 gives an empty string.
        /// </summary>
        private string GetFlagsString(int flags)
        {
            string result = "";

            if ((flags & 1) == 1)
                result = "WEP";

            if ((flags & 2) == 2)
            {
                if (result.Length > 0)
                    result += ",";

                result += "WPA";
            }

            if ((flags & 4) == 4)
            {
                if (result.Length > 0)
                    result += ",";

                result += "WPA2";
            }

            return result;
        }

        /// <summary>
        /// Starts stage 1 of the connection check: the edited SSID and/or PSK are written to every
        /// device. When the write completes, ValueForwarderDoneWrite calls ProcessCheckConnection,
        /// which moves on to stage 2.
        /// </summary>
        private void CheckConnection()
        {
            // Hides the result icon from a previous check until the new result is known.
            m_labelExclIcon.Visible = false;
            m_toolTipLabelExclIcon.SetToolTip(m_labelExclIcon, "");

            m_buttonCheckConnection.Enabled = false;
            m_checkConnectionStage = 1;

            // Startup a task that sets all values
            ValueForwarderSaveTasks forwarderTask = new ValueForwarderSaveTasks(m_parent, m_devices, new ValueForwarderDoneEvent(ValueForwarderDoneWrite));
            RcpPlusValue curValue = null;

            foreach (IDevice device in m_devices)
            {
                // CamWlanSSID
                if (!m_textBoxSSID.MultipleValue && m_textBoxSSID.IsValueChanged)
                {
                    curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_SSID);
                    if (curValue != null)
                    {
                        curValue.SetValue(0, m_textBoxSSID.ValueString);
                        forwarderTask[device].Add(0, OpCode.CTRL_CAM_WLAN_SSID_CTRL_REQ, 0, 0, 0);
                    }
                }

                // CamWlanWpaPsk
                if (!m_textBoxPSK.MultipleValue && m_textBoxPSK.IsValueChanged)
                {
                    curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_WPA_PSK);
                    if (curValue != null)
                    {
                        curValue.SetValue(0, m_textBoxPSK.ValueString);
                        forwarderTask[device].Add(0, OpCode.CTRL_CAM_WLAN_WPA_PSK_CTRL_REQ, 0, 0, 0);
                    }                
                }
            }

            // Must be zeroed before Start so the write completions for this check are counted
            // correctly.
            m_receivedCount = 0;
            forwarderTask.Start();
        }

        /// <summary>
        /// Advances the connection-check state machine. On failure, it shows a stage-specific error
        /// and returns to stage 0. When stage 1 succeeds, it starts the stage 2 read. When stage 2
        /// succeeds, it evaluates each device's result and returns to stage 0.
        /// </summary>
        private void ProcessCheckConnection(bool successfull)
        {
            bool isError = false;
            string errorMsg = "";

            if (!successfull)
            {
                isError = true;

                switch(m_checkConnectionStage)
                {
                    case 1: errorMsg = tr("Could not write SSID or PSK."); break;
                    // Stage 2 failed, meaning the follow-up read itself returned an error.
                    case 2: errorMsg = tr("Connection check not possible."); break;
                }
                                
                m_buttonCheckConnection.Enabled = true;

                m_checkConnectionStage = 0;
            }
            else
            {
                switch (m_checkConnectionStage)
                {
                    case 1:
                        {
                            m_checkConnectionStage = 2;

                            // Replaces the request table with the single check request and reads
                            // it from every device. Its completion comes back through
                            // ValueForwarderDoneRead with the stage still at 2.
                            m_receivedCount = 0;
                            m_forwarderValues.Clear();                            
                            m_forwarderValues.Add(RcpPlusValue.GetRcppTagCode(OpCode.CTRL_CAM_WLAN_RX_RAMP_CONTROL_CTRL_REQ), new ForwarderValue(OpCode.CTRL_CAM_WLAN_RX_RAMP_CONTROL_CTRL_REQ, 0, 1, 40000, 0));

							LoadDeviceValues();

                            break;
                        }

                    case 2:
                        {
                            bool connected = true;

                            RcpPlusValue curValue = null;
                            foreach (IDevice device in m_devices)
                            {
                                // A device whose check info reads 0 marks the whole check as not
                                // connected. Devices without the cached value are not counted
                                // against the result.
                                curValue = device.GetDeviceValue((ushort)RcpPlusValue.RcppTagCodeEnum.CAM_WLAN_RX_RAMP_CONTROL_CTRL_INFO);
                                if (curValue != null)
                                {
                                    if (curValue.GetInt(0) == 0)
                                    {
                                        connected = false;
                                        break;
                                    }
                                }
                            }

                            if (connected)
                                errorMsg = tr("Connection successfully established.");
                            else
                            {
                                isError = true;
                                errorMsg = tr("No connection could be established. Check the values for SSID and PSK and whether the WLAN is accessible.");
                            }

                            m_checkConnectionStage = 0;
                            m_buttonCheckConnection.Enabled = true;

                            break;
                        }
                }
            }

            // Stage 1 success leaves errorMsg empty, because the check is still running and there
            // is nothing to show yet. Every final result, good or bad, sets the icon and tooltip
            // and shows a top-most message box.
            if (errorMsg.Length > 0)
            {
                m_labelExclIcon.Image = isError ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("ok_16x16.png");
                m_labelExclIcon.Visible = true;

                m_toolTipLabelExclIcon.SetToolTip(m_labelExclIcon, errorMsg);
                TopMostMessageBox.Show(errorMsg, tr("Check Connection"), MessageBoxButtons.OK, isError ? MessageBoxIcon.Error : MessageBoxIcon.Information, null);
            }

        }

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        private ListView m_listView;
        private ColumnHeader m_columnHeaderSSID;
        private ColumnHeader m_columnHeaderMAC;
        private ColumnHeader m_columnHeaderStrength;
        private ColumnHeader m_columnHeaderchannel;
        private ColumnHeader m_columnHeaderEncryption;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonScan;
        private TableLayoutPanel m_tableLayoutPanel;
        private Label m_labelActivate;
        private Label m_labelRegionCode;
        private Label m_labelSSID;
        private Label m_labelPSK;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCheckConnection;
        private Panel m_panelActivate;
        private Panel m_panelRegionCode;
        private Panel m_panelSSID;
        private Panel m_panelPSK;
        private DynComboBox m_comboBoxActivate;
        private DynComboBox m_comboBoxRegionCode;
        private DynTextBox m_textBoxSSID;
        private DynTextBox m_textBoxPSK;
        private Label m_labelStatus;
        private Label m_labelExclIcon;

        /// <summary>
        /// Values captured by InitGUI and cleared by Reset. OnValueChanged compares the current
        /// operating mode, SSID and PSK against them to decide whether saving triggers a device
        /// restart.
        /// </summary>
        private String m_backupWlanOperatingMode = "";
        private String m_backupSSID = "";
        private String m_backupPSK = "";

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Holds the result text of the last connection check for m_labelExclIcon; Reset and
        /// CheckConnection clear it.
        /// </summary>
        private ToolTip m_toolTipLabelExclIcon = new ToolTip();

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WLANControl));
            this.m_listView = new System.Windows.Forms.ListView();
            this.m_columnHeaderSSID = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderMAC = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderStrength = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderchannel = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderEncryption = new System.Windows.Forms.ColumnHeader();
            this.m_buttonScan = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_labelActivate = new System.Windows.Forms.Label();
            this.m_labelRegionCode = new System.Windows.Forms.Label();
            this.m_labelSSID = new System.Windows.Forms.Label();
            this.m_labelPSK = new System.Windows.Forms.Label();
            this.m_panelActivate = new System.Windows.Forms.Panel();
            this.m_panelRegionCode = new System.Windows.Forms.Panel();
            this.m_panelSSID = new System.Windows.Forms.Panel();
            this.m_panelPSK = new System.Windows.Forms.Panel();
            this.m_buttonCheckConnection = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_labelStatus = new System.Windows.Forms.Label();
            this.m_labelExclIcon = new System.Windows.Forms.Label();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderSSID,
            this.m_columnHeaderMAC,
            this.m_columnHeaderStrength,
            this.m_columnHeaderchannel,
            this.m_columnHeaderEncryption});
            this.m_listView.FullRowSelect = true;
            this.m_listView.HideSelection = false;
            this.m_listView.Location = new System.Drawing.Point(6, 186);
            this.m_listView.MultiSelect = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(671, 216);
            this.m_listView.TabIndex = 6;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.View = System.Windows.Forms.View.Details;
            this.m_listView.SelectedIndexChanged += new System.EventHandler(this.m_listView_SelectedIndexChanged);
            // 
            // m_columnHeaderSSID
            // 
            this.m_columnHeaderSSID.Text = "SSID";
            this.m_columnHeaderSSID.Width = 239;
            // 
            // m_columnHeaderMAC
            // 
            this.m_columnHeaderMAC.Text = "MAC";
            this.m_columnHeaderMAC.Width = 134;
            // 
            // m_columnHeaderStrength
            // 
            this.m_columnHeaderStrength.Text = "Signal Level";
            this.m_columnHeaderStrength.Width = 76;
            // 
            // m_columnHeaderchannel
            // 
            this.m_columnHeaderchannel.Text = "Channel";
            this.m_columnHeaderchannel.Width = 76;
            // 
            // m_columnHeaderEncryption
            // 
            this.m_columnHeaderEncryption.Text = "Encryption";
            this.m_columnHeaderEncryption.Width = 111;
            // 
            // m_buttonScan
            // 
            this.m_buttonScan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonScan.Location = new System.Drawing.Point(538, 157);
            this.m_buttonScan.Name = "m_buttonScan";
            this.m_buttonScan.Size = new System.Drawing.Size(136, 23);
            this.m_buttonScan.TabIndex = 5;
            this.m_buttonScan.Text = "Scan";
            this.m_buttonScan.UseVisualStyleBackColor = true;
            this.m_buttonScan.Click += new System.EventHandler(this.m_buttonScan_Click);
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutPanel.ColumnCount = 2;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tableLayoutPanel.Controls.Add(this.m_labelActivate, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelRegionCode, 0, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelSSID, 0, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelPSK, 0, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_panelActivate, 1, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_panelRegionCode, 1, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_panelSSID, 1, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_panelPSK, 1, 3);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(6, 3);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 4;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(508, 116);
            this.m_tableLayoutPanel.TabIndex = 2;
            // 
            // m_labelActivate
            // 
            this.m_labelActivate.AutoSize = true;
            this.m_labelActivate.Location = new System.Drawing.Point(3, 0);
            this.m_labelActivate.Name = "m_labelActivate";
            this.m_labelActivate.Size = new System.Drawing.Size(46, 13);
            this.m_labelActivate.TabIndex = 0;
            this.m_labelActivate.Text = "Activate";
            // 
            // m_labelRegionCode
            // 
            this.m_labelRegionCode.AutoSize = true;
            this.m_labelRegionCode.Location = new System.Drawing.Point(3, 28);
            this.m_labelRegionCode.Name = "m_labelRegionCode";
            this.m_labelRegionCode.Size = new System.Drawing.Size(68, 13);
            this.m_labelRegionCode.TabIndex = 1;
            this.m_labelRegionCode.Text = "Region code";
            // 
            // m_labelSSID
            // 
            this.m_labelSSID.AutoSize = true;
            this.m_labelSSID.Location = new System.Drawing.Point(3, 56);
            this.m_labelSSID.Name = "m_labelSSID";
            this.m_labelSSID.Size = new System.Drawing.Size(32, 13);
            this.m_labelSSID.TabIndex = 2;
            this.m_labelSSID.Text = "SSID";
            // 
            // m_labelPSK
            // 
            this.m_labelPSK.AutoSize = true;
            this.m_labelPSK.Location = new System.Drawing.Point(3, 84);
            this.m_labelPSK.Name = "m_labelPSK";
            this.m_labelPSK.Size = new System.Drawing.Size(28, 13);
            this.m_labelPSK.TabIndex = 3;
            this.m_labelPSK.Text = "PSK";
            // 
            // m_panelActivate
            // 
            this.m_panelActivate.Location = new System.Drawing.Point(257, 3);
            this.m_panelActivate.Name = "m_panelActivate";
            this.m_panelActivate.Size = new System.Drawing.Size(200, 22);
            this.m_panelActivate.TabIndex = 4;
            // 
            // m_panelRegionCode
            // 
            this.m_panelRegionCode.Location = new System.Drawing.Point(257, 31);
            this.m_panelRegionCode.Name = "m_panelRegionCode";
            this.m_panelRegionCode.Size = new System.Drawing.Size(200, 22);
            this.m_panelRegionCode.TabIndex = 5;
            // 
            // m_panelSSID
            // 
            this.m_panelSSID.Location = new System.Drawing.Point(257, 59);
            this.m_panelSSID.Name = "m_panelSSID";
            this.m_panelSSID.Size = new System.Drawing.Size(200, 22);
            this.m_panelSSID.TabIndex = 6;
            // 
            // m_panelPSK
            // 
            this.m_panelPSK.Location = new System.Drawing.Point(257, 87);
            this.m_panelPSK.Name = "m_panelPSK";
            this.m_panelPSK.Size = new System.Drawing.Size(200, 22);
            this.m_panelPSK.TabIndex = 7;
            // 
            // m_buttonCheckConnection
            // 
            this.m_buttonCheckConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCheckConnection.Location = new System.Drawing.Point(538, 128);
            this.m_buttonCheckConnection.Name = "m_buttonCheckConnection";
            this.m_buttonCheckConnection.Size = new System.Drawing.Size(136, 23);
            this.m_buttonCheckConnection.TabIndex = 4;
            this.m_buttonCheckConnection.Text = "Check Connection";
            this.m_buttonCheckConnection.UseVisualStyleBackColor = true;
            this.m_buttonCheckConnection.Click += new System.EventHandler(this.m_buttonCheckConnection_Click);
            // 
            // m_labelStatus
            // 
            this.m_labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_labelStatus.AutoSize = true;
            this.m_labelStatus.ForeColor = System.Drawing.Color.Red;
            this.m_labelStatus.Location = new System.Drawing.Point(6, 410);
            this.m_labelStatus.Name = "m_labelStatus";
            this.m_labelStatus.Size = new System.Drawing.Size(0, 13);
            this.m_labelStatus.TabIndex = 7;
            // 
            // m_labelExclIcon
            // 
            this.m_labelExclIcon.Image = ((System.Drawing.Image)(resources.GetObject("m_labelExclIcon.Image")));
            this.m_labelExclIcon.Location = new System.Drawing.Point(508, 128);
            this.m_labelExclIcon.Name = "m_labelExclIcon";
            this.m_labelExclIcon.Size = new System.Drawing.Size(24, 23);
            this.m_labelExclIcon.TabIndex = 8;
            this.m_labelExclIcon.Visible = false;
            // 
            // WLANControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_labelExclIcon);
            this.Controls.Add(this.m_labelStatus);
            this.Controls.Add(this.m_buttonCheckConnection);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Controls.Add(this.m_buttonScan);
            this.Controls.Add(this.m_listView);
            this.Name = "WLANControl";
            this.Size = new System.Drawing.Size(677, 432);
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void m_buttonCheckConnection_Click(object sender, EventArgs e)
        {
            CheckConnection();
        }

        private void m_buttonScan_Click(object sender, EventArgs e)
        {
            m_listView.Items.Clear();
            m_labelStatus.Text = "";

            IDevice device = null;

            // The scan is always read from the first target device only. LoadValues keeps Scan
            // disabled when there is more than one target.
            if (m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.Count() >= 1)
                device = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.First();

            if (device == null) return;

            // Stays disabled until SetValue delivers the list or RWError reports a failure; both
            // enable it again.
            m_buttonScan.Enabled = false;

            device.ReadDeviceValue("rcpp:0AC60C30n0", m_parent.GetValueOptions());
        }

        private void m_listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_listView.SelectedItems == null) return;

            // Runs only when exactly one row is selected. Clearing the selection, which also
            // raises this event, changes nothing.
            if (m_listView.SelectedItems.Count != 1) return;

            m_textBoxSSID.ValueString = m_listView.SelectedItems[0].Text;
            // Marked as changed explicitly so SaveValues and CheckConnection will write the picked
            // SSID.
            m_textBoxSSID.IsValueChanged = true;

            OnValueChanged(m_textBoxSSID);
        }

        /// <summary>
        /// Shared change handler for all four edit controls and the list selection. It sets
        /// "needreset" to true whenever the operating mode, SSID or PSK differs from the loaded
        /// backups, or back to false when all three match again. In both cases it flags the parent
        /// as changed.
        /// </summary>
        private void OnValueChanged(IDynControl idc)
        {
            if (m_init) return;

            if (m_backupWlanOperatingMode == m_comboBoxActivate.ValueString && m_backupSSID == m_textBoxSSID.DControl.Text && m_backupPSK == m_textBoxPSK.DControl.Text)
            {
                m_parent.SetAttribute("needreset", "false");
                m_labelStatus.Text = "";
            }
            else
            {
                m_parent.SetAttribute("needreset", "true");
                m_labelStatus.Text = tr("Device will be restarted when settings are saved.");
            }

            m_parent.IsValueChanged = true;
        }
	}
}
