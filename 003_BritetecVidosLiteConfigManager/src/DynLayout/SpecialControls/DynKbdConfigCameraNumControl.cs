/*
 * Edits keyboard salvo tours across several devices at once. KbdConfigSalvo is the dynamic-layout
 * wrapper: it creates KbdConfigSalvoControl and forwards load, save, reset and callback calls to
 * it. CreateControls must run, through FinishControlCreation, before anything is loaded.
 * LoadValues starts one load task per device; when the last one reports back, InitGUI builds the
 * camera choices shared by all devices and SetCurrentSalvo fills the controls from each device's
 * 14-byte table for the selected tour. SaveValues patches changed fields into each table and
 * writes it back, then write and error callbacks are counted until CheckSaveStatus reports the
 * outcome.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Britetec;
	using Britetec.RcpPlus;
	using Britetec.VidosLite.ConfigManager;
	using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
	using Britetec.VidosLite.ConfigManager.RcppTools;
	using Britetec.VidosLite.ConfigManager.Utility;
	using Britetec.VidosLite.ConfigManager.Resources.Devices;
	
	using CR = System.Drawing.Color;

	/// <summary>
	/// Summary description for KbdConfigSalvoControl.
	/// </summary>
	public class KbdConfigSalvoControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components = null;

		//---------- user code starts here

        static string tr(string text)   // ease resource handling
        {
            return Translator.Translate("KbdConfigSalvoControl", text);
        }


        /// <summary>
        /// Ten camera combo boxes, laid out in two rows of five; box i maps to byte i+4 of a tour
        /// table.
        /// </summary>
        const int CameraNumCount = 10;

        /// <summary>
        /// Tours are offered as 1 to 5 in the tour combo box; the number is used as the table
        /// index.
        /// </summary>
        const int SalvoCount = 5;
        /// <summary>
        /// InitGUI checks camera indices 1 to 32 on every device to build the shared choice list.
        /// </summary>
        const int KbdConfigCameraCount = 32;
        //----- Designer variables
        private System.Windows.Forms.Label m_labelTour;
        private System.Windows.Forms.ComboBox m_comboBoxTour;
        private DynSpinBox m_duration;
        private System.Windows.Forms.Label m_labelDuration;
        private System.Windows.Forms.Label m_labelCameraNum;
        private System.Windows.Forms.Label m_labelDurationUnit;

        //----- Control variables
        KbdConfigSalvo m_parent;

        /// <summary>
        /// While true, OnValueChanged and the tour selection handler ignore events, so filling
        /// controls from code does not mark the page as edited.
        /// </summary>
        bool m_init = false;

        //----- Counter for sent reads and writes
        private bool m_sendRequestRunning = false;
        /// <summary>
        /// Counts ValueWritten callbacks since the last SaveValues.
        /// </summary>
        private int m_savedCount = 0;
        /// <summary>
        /// Number of load tasks started by LoadValues, or of writes issued by SaveValues;
        /// completion checks compare against it.
        /// </summary>
        private int m_requestCount = 0;
        /// <summary>
        /// Counts RWError callbacks since the last SaveValues or Reset.
        /// </summary>
        private int m_rwErrorCount = 0;

        //----- Receive Counter
        private int m_receiveCount = 0;

        //----- Device table
        private List<IDevice> m_devices = new List<IDevice>();

        //----- Sub controls
        private DynComboBox[] m_cameraNum = new DynComboBox[CameraNumCount];

        /// <summary>
        /// Only labels are set up here; the spin box and combo boxes are created later in
        /// CreateControls.
        /// </summary>
        public KbdConfigSalvoControl(KbdConfigSalvo parent)
        {
            InitializeComponent();

            //----- Initialization
            m_labelTour.Text = tr("Tour");
            m_labelDuration.Text = tr("Dwell period");
            m_labelCameraNum.Text = tr("Sequence of scenes");

            m_parent = parent;
		}

        public void CreateControls()
        {
            m_init = true;

            for (int i = 1; i <= SalvoCount; i++)
            {
                m_comboBoxTour.Items.Add(i.ToString());
            }
            // Raises SelectedIndexChanged, but m_init is true, so SetCurrentSalvo is skipped while
            // no devices are loaded.
            m_comboBoxTour.SelectedIndex = 0;

            //----- Create Duration controls
            m_duration = DynControlFactory.CreateDynControl<DynSpinBox>("duration", (IDynControlGroup)m_parent);
            m_duration.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_duration.DControl.Top = m_labelDuration.Top;
            m_duration.DControl.Left = 200;
            m_duration.DControl.Width = 50;
            m_duration.DControl.TabIndex = 1;
            m_duration.Minimum = 0;
            // This range matches the UInt16 stored in bytes 0-1 of a tour table.
            m_duration.Maximum = 65535;
            m_duration.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            Controls.Add(m_duration.Control);

            //----- Create CameraNum controls
            int aTop = m_labelCameraNum.Top;
            int aLeft = 200;
            for (int i = 0; i < CameraNumCount; i++)
            {
                // Ids run from "CameraNum/0" to "CameraNum/9", each created with the parent as its
                // group.
                m_cameraNum[i] = DynControlFactory.CreateDynControl<DynComboBox>(
                    "CameraNum/" + i.ToString(), (IDynControlGroup)m_parent);
                m_cameraNum[i].DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                m_cameraNum[i].DControl.Top = aTop;
                m_cameraNum[i].DControl.Left = aLeft;
                m_cameraNum[i].DControl.Width = 70;
                m_cameraNum[i].DControl.Height = 20;
                m_cameraNum[i].DControl.TabIndex = i + 1;
                m_cameraNum[i].DControl.DropDownStyle = ComboBoxStyle.DropDownList;
                m_cameraNum[i].valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
                Controls.Add(m_cameraNum[i].Control);

                // Each box starts its width plus CameraNumCount (10) pixels further right: 200,
                // 280, 360, 440, 520.
                aLeft += m_cameraNum[i].DControl.Width + CameraNumCount;
                // After the fifth box (i == 4), the layout wraps to a second row 30 px lower,
                // starting again at 200.
                if (i == 4)
                {
                    aTop += 30;
                    aLeft = 200;
                }
            }

            m_init = false;
        }

		/// <summary>
		/// Lädt alle Werte aus den Dev's.
		/// </summary>
		public void LoadValues()
		{
            IEnumerable<IDevice> aDevices = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;

            // With no device list, nothing is loaded and m_init keeps its current value.
            if (aDevices == null)
                return;

            m_init = true;

            //----- Init variables
            m_receiveCount = m_requestCount = 0;

            //----- Init device table
            m_devices.Clear();

            foreach (IDevice aDevice in aDevices)
            {
                m_devices.Add(aDevice);
            }

            //----- Init device valueList
            Hashtable nValueList = new Hashtable();
            // The salvo table and the camera table are both requested from every device by the
            // same value list.
            nValueList.Add(RcpPlusValue.GetRcppTagCode(OpCode.KBD_CONFIG_SALVO_CMD),
                new ForwarderValue(OpCode.KBD_CONFIG_SALVO_CMD, 1, SalvoCount, 5000, 0));

            nValueList.Add(RcpPlusValue.GetRcppTagCode(OpCode.KBD_CONFIG_CAMERA_SUCCESS_CMD),
                new ForwarderValue(OpCode.KBD_CONFIG_CAMERA_SUCCESS_CMD, 1, KbdConfigCameraCount, 5000, 0));

            //----- Init load device tasks
            foreach (IDevice aDevice in m_devices)
            {
                // Ends equal to the number of devices; ValueForwarderDone compares its receive
                // counter against this.
                m_requestCount++;
                new ValueForwarderLoadTask(m_parent, aDevice, nValueList, new ValueForwarderDoneEvent(ValueForwarderDone));
            }
		}
        /// <summary>
        /// Runs once per finished load task, and is ignored when the parent is gone or frozen. Only
        /// the call that makes m_receiveCount reach m_requestCount checks errors and fills the GUI.
        /// </summary>
        private void ValueForwarderDone(IDevice device, ValueForwarderEventArgs args)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            m_receiveCount++;
            if (m_receiveCount == m_requestCount)
            {
                //----- Check for receive errors, e.g. mode
                bool nRWError = false;

                // Stops at the first value in args.Values with a receive error and flags it on the
                // parent.
                foreach (IDevice aDevice in m_devices)
                {
                    if (!nRWError)
                    {
                        foreach (KeyValuePair<ushort,ForwarderValue> kvp in args.Values)
                        {
                            if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                m_parent.ReadWriteError = true;
                                nRWError = true;
                                break;
                            }
                        }
                    }
                    else
                        break;
                }

                // On an error the GUI is not filled, no value-received event is sent, and m_init
                // stays true.
                if (nRWError)
                {
                    return;
                }

                //----- Initialize GUI
                InitGUI();

                m_parent.SendEventValueReceived();
            }
        }

        /// <summary>
        /// Requires CreateControls to have run, since the sub controls are reset here.
        /// </summary>
        public void Reset()
        {
            m_init = true;

            //----- Initialize device table
            m_devices.Clear();

            m_rwErrorCount = 0;

            m_duration.Reset();
            for (int i = 0; i < CameraNumCount; i++)
            {
                m_cameraNum[i].Reset();
            }

            m_init = false;
        }

        /// <summary>
        /// Failed writes count toward save completion, so only write operations recheck the save
        /// status; failed reads are only counted.
        /// </summary>
        public void RWError(string id, ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            m_rwErrorCount++;

            if (!vo.IsReadOperation)
                CheckSaveStatus();
        }

        /// <summary>
        /// Byte layout of the 14-byte tour table: bytes 0-1 hold the duration and bytes 4-13 hold
        /// the ten cameras. Bytes 2-3 are written back exactly as they were read.
        /// </summary>
        public void SaveValues()
        {
            m_requestCount = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;

            // Keeps CheckSaveStatus from reporting while writes are still being issued, even if a
            // ValueWritten arrives in the middle of the loop.
            m_sendRequestRunning = true;

            int nTourIndex = m_comboBoxTour.SelectedIndex + 1;

            byte[] aByteArray = null;
            RcpPlusValue aValue = null;

            //----- Write device tables
            foreach (IDevice aDevice in m_devices)
            {
                //----- Read current table
                aValue = aDevice.GetDeviceValue((ushort)0x0a3e);

                if (aValue != null)
                {
                    aByteArray = aValue.GetByteArray((ushort)nTourIndex);
                    // Devices whose table is missing or not 14 bytes are skipped and are not
                    // counted as requests.
                    if (aByteArray != null && aByteArray.Length == 14)
                    {
                        //----- Check for modified values
                        if (!m_duration.MultipleValue && m_duration.IsValueChanged)
                        {
                            int nValue = Convert.ToInt32(m_duration.ValueString);
                            ConvertArray.FromUInt16(ref aByteArray, 0, (ushort)nValue);
                        }
                        for (int i = 0; i < CameraNumCount; i++)
                        {
                            if (!m_cameraNum[i].MultipleValue && m_cameraNum[i].IsValueChanged)
                            {
                                // The value-map key (0 to 32) becomes the stored byte.
                                aByteArray[i + 4] = Convert.ToByte(m_cameraNum[i].ValueString);
                            }
                        }

                        m_requestCount++;

                        //----- Write access of the salvo table
                        aDevice.WriteDeviceValue(OpCode.KBD_CONFIG_SALVO_CMD + 1, (ushort)nTourIndex, aByteArray,
                            m_parent.GetValueOptions(null));
                    }
                }
            }

            m_sendRequestRunning = false;

            // If no device had a valid table, m_requestCount is 0, so the saved event fires right
            // away.
            CheckSaveStatus();
        }

        public void ValueWritten(string id, ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            m_savedCount++;

            CheckSaveStatus();
        }

        /// <summary>
        /// Example: with two devices, camera 3 present on both and camera 5 on one, the map becomes
        /// "0=-|3=3". A camera counts as present on a device when byte 0 of its entry is nonzero.
        /// </summary>
        public void InitGUI()
        {
            RcpPlusValue aValue = null;
            int[] nCamCounter = new int[KbdConfigCameraCount];

            foreach (IDevice aDevice in m_devices)
            {
                for (int i = 1; i <= KbdConfigCameraCount; i++)
                {
                    aValue = aDevice.GetDeviceValue((ushort)0x0a31);

                    if (aValue != null)
                    {
                        byte[] aByteArray = aValue.GetByteArray((ushort)i);
                        if (aByteArray != null &&
                            aByteArray.Length > 0 && aByteArray[0] != 0)
                        {
                            nCamCounter[i-1]++;
                        }
                    }
                }
            }
            
            // With no devices, every count is 0 and equals nNumOfDevs, so all 32 cameras are
            // offered.
            int nNumOfDevs = m_devices.Count;

            //----- Build CameraNum valueMap
            string nCamValueMapString = "0=-";
            for (int i = 1; i <= KbdConfigCameraCount; i++)
            {
                if (nCamCounter[i - 1] == nNumOfDevs)
                {
                    nCamValueMapString += "|" + i + "=" + i;
                }
            }

            //----- Init GUI controls
            m_duration.RequestCount = nNumOfDevs;

            for (int i = 0; i < CameraNumCount; i++)
            {
                m_cameraNum[i].SetValueMap(nCamValueMapString);
                m_cameraNum[i].RequestCount = nNumOfDevs;
            }

            // Cleared before SetCurrentSalvo, so later user edits mark the page as changed.
            m_init = false;

            SetCurrentSalvo();
        }


        /// <summary>
        /// Resets the controls, then adds one value per device with a valid table, so MultipleValue
        /// reflects whether the devices agree.
        /// </summary>
        private void SetCurrentSalvo()
        {
            int nTourIndex = m_comboBoxTour.SelectedIndex + 1;

            m_duration.Reset();

            for (int i = 0; i < CameraNumCount; i++)
            {
                m_cameraNum[i].Reset();
            }

            byte[] aByteArray = null;
            RcpPlusValue aValue = null;

            foreach (IDevice aDevice in m_devices)
            {
                aValue = aDevice.GetDeviceValue((ushort)0x0a3e);

                if (aValue != null)
                {
                    aByteArray = aValue.GetByteArray((ushort)nTourIndex);
                    if (aByteArray != null && aByteArray.Length == 14)
                    {
                        // Bytes 0-1 give the duration; bytes i+4 give camera box i.
                        int nValue = ConvertArray.ToUInt16(aByteArray, 0);
                        m_duration.AddValue(null, nValue.ToString(), null);

                        for (int i = 0; i < CameraNumCount; i++)
                        {
                            m_cameraNum[i].AddValue(null, aByteArray[i+4].ToString(), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: with 3 writes, 3 ValueWritten calls send the saved event, while 2 ValueWritten
        /// calls plus 1 RWError set ReadWriteError. Nothing happens until one of these sums reaches
        /// m_requestCount.
        /// </summary>
        public void CheckSaveStatus()
        {
            if (m_savedCount == m_requestCount && !m_sendRequestRunning)
            {
                m_parent.SendEventValueSaved();
            }
            else if (m_savedCount + m_rwErrorCount == m_requestCount && !m_sendRequestRunning)
            {
                m_parent.ReadWriteError = true;
            }
        }

        /// <summary>
        /// The controls are reloaded from cached device values, so unsaved edits for the previous
        /// tour vanish from the display.
        /// </summary>
        private void m_comboBoxTour_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if(m_init)
                return;

            SetCurrentSalvo();
        }

        // Event methods
        private void OnValueChanged(IDynControl idc)
        {
            if (m_init)
                return;

            m_parent.IsValueChanged = true;
        }



		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
            this.m_labelTour = new System.Windows.Forms.Label();
            this.m_comboBoxTour = new System.Windows.Forms.ComboBox();
            this.m_labelDuration = new System.Windows.Forms.Label();
            this.m_labelCameraNum = new System.Windows.Forms.Label();
            this.m_labelDurationUnit = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_labelTour
            // 
            this.m_labelTour.AutoSize = true;
            this.m_labelTour.Location = new System.Drawing.Point(3, 11);
            this.m_labelTour.Name = "m_labelTour";
            this.m_labelTour.Size = new System.Drawing.Size(29, 13);
            this.m_labelTour.TabIndex = 0;
            this.m_labelTour.Text = "Tour";
            // 
            // m_comboBoxTour
            // 
            this.m_comboBoxTour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxTour.FormattingEnabled = true;
            this.m_comboBoxTour.Location = new System.Drawing.Point(200, 8);
            this.m_comboBoxTour.Name = "m_comboBoxTour";
            this.m_comboBoxTour.Size = new System.Drawing.Size(121, 21);
            this.m_comboBoxTour.TabIndex = 1;
            this.m_comboBoxTour.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxTour_SelectedIndexChanged);
            // 
            // m_labelDuration
            // 
            this.m_labelDuration.AutoSize = true;
            this.m_labelDuration.Location = new System.Drawing.Point(3, 46);
            this.m_labelDuration.Name = "m_labelDuration";
            this.m_labelDuration.Size = new System.Drawing.Size(65, 13);
            this.m_labelDuration.TabIndex = 2;
            this.m_labelDuration.Text = "Dwell period";
            // 
            // m_labelCameraNum
            // 
            this.m_labelCameraNum.AutoSize = true;
            this.m_labelCameraNum.Location = new System.Drawing.Point(3, 78);
            this.m_labelCameraNum.Name = "m_labelCameraNum";
            this.m_labelCameraNum.Size = new System.Drawing.Size(105, 13);
            this.m_labelCameraNum.TabIndex = 3;
            this.m_labelCameraNum.Text = "Sequence of scenes";
            // 
            // m_labelDurationUnit
            // 
            this.m_labelDurationUnit.AutoSize = true;
            this.m_labelDurationUnit.Location = new System.Drawing.Point(257, 46);
            this.m_labelDurationUnit.Name = "m_labelDurationUnit";
            this.m_labelDurationUnit.Size = new System.Drawing.Size(12, 13);
            this.m_labelDurationUnit.TabIndex = 4;
            this.m_labelDurationUnit.Text = "s";
            // 
            // KbdConfigSalvoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_labelDurationUnit);
            this.Controls.Add(this.m_labelCameraNum);
            this.Controls.Add(this.m_labelDuration);
            this.Controls.Add(this.m_comboBoxTour);
            this.Controls.Add(this.m_labelTour);
            this.Name = "KbdConfigSalvoControl";
            this.Size = new System.Drawing.Size(604, 140);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

    }

	/// <summary>
	/// DynControl
	/// </summary>
	public class KbdConfigSalvo : DynControl<KbdConfigSalvoControl>, IDynControlGroup
	{
        /// <summary>
        /// Builds a new ClassInfo on each get, tying the name "kbdconfigsalvo" to the static
        /// factory.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                return new ClassInfo("kbdconfigsalvo", CreateDynControl);
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new KbdConfigSalvo();
        }

        /// <summary>
        /// Resets first so stale devices and values from an earlier load are cleared.
        /// </summary>
        public override void LoadValues()
        {
            Reset();
            DControl.LoadValues();
        }

        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }


        //----- IDynControlGroup
        protected List<IDynControl> m_childControls = new List<IDynControl>();

        /// <summary>
        /// The control gets this wrapper as its parent; its sub controls are created later in
        /// FinishControlCreation.
        /// </summary>
        public KbdConfigSalvo()
        {
            m_control = new KbdConfigSalvoControl(this);
        }

        public override void FinishControlCreation()
        {
            DControl.CreateControls();
        }

        public IEnumerable<IDynControl> ChildControls
        {
            get { return m_childControls; }
        }

        /// <summary>
        /// A control that is already in the list is ignored, so it is never added twice.
        /// </summary>
        public void AddControl(IDynControl control)
        {
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }


    }
}
