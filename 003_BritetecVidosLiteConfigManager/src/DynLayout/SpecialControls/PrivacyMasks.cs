using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.PrivacyMasks;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Converters;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Dynamic layout control for privacy masks.
    /// </summary>
    public class PrivacyMasks<T> : DynControl<Object>, IPrivacyMaskDynControl where T : class, IPrivacyMasksView, new()
    {
        #region class variables

        /// <summary>
        /// Lazily filled by GetClassInfo. Each closed generic type PrivacyMasks&lt;T&gt; has its
        /// own static, so each T registers separately.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        private int m_indexLoaded = 0;
        private const int WM_SETREDRAW = 0x000B;
        #endregion

        #region member variables

        private IPrivacyMasksView m_view;
        private bool m_autoReload = false;
        private bool m_checkOrientation = false;
        private bool m_init = false;
        protected List<IDynControl> m_childControls = new List<IDynControl>();
        private PMSharedValues m_sharedValues = new PMSharedValues();

        private UInt16ValueContainer m_orientation = new UInt16ValueContainer();

        private Dictionary<int, IPrivacyMasksPage> m_pages = new Dictionary<int, IPrivacyMasksPage>();

        #endregion

        #region properties

        /// <summary>
        /// Gets the dynamic control.
        /// </summary>
        public T DControl
        {
            get { return m_control as T; }
        }

        /// <summary>
        /// Gets information about the control
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }
        #endregion

        #region static methods

        /// <summary>
        /// Creates log control.
        /// This method is used to register the class and crate the dynamic control by class name.
        /// </summary>
        /// <param name="a">Dynamic settings.</param>
        /// <returns>The new created dynamic control.</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new PrivacyMasks<FormsPrivacyMasksControl>();
        }

        /// <summary>
        /// Gets class info of the interface control.
        /// </summary>
        /// <returns>The class of the interface control.</returns>
        public static ClassInfo GetClassInfo()
        {
            // Created once and reused. The name "privacymasks" is the key the dynamic layout uses
            // to find CreateDynControl.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("privacymasks");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = CreateDynControl;
            }

            return m_classInfo;
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of normal page privacy mask dynamic control.}
        /// </summary>
        public PrivacyMasks() :
            base()
        {
            // Create control
            m_control = new T();
        }

        #endregion

        #region public methods

        /// <summary>
        /// m_view must be assigned here before LoadValues, SaveValues, Freeze or InitGUI run,
        /// because they all dereference it.
        /// </summary>
        public override void FinishControlCreation()
        {
            m_view = DControl;
            DControl.FinishControlCreation(this);
        }

        #region interface IDynControlGroup

        #region properties

        /// <summary>
        /// Gets all child dynamic controls.
        /// </summary>
        public IEnumerable<IDynControl> ChildControls
        {
            get { return m_childControls; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Adds a child dynamic control.
        /// </summary>
        /// <param name="control">Dynamic control to be added.</param>
        public void AddControl(IDynControl control)
        {
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        /// <summary>
        /// Removes a child dynamic control.
        /// </summary>
        /// <param name="control">Dynamic control to be removed.</param>
        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }

        #endregion

        #endregion
        #region interface IPrivacyMaskDynControl

        #region methods

        /// <summary>
        /// Requests the per-input settings for one video input and returns how many requests were
        /// sent: 4, or 5 for domes at firmware 5.60 or later. If index equals the last loaded
        /// index, nothing is sent and 0 is returned. Because m_indexLoaded starts at 0, a first
        /// call with index 0 sends nothing.
        /// </summary>
        public int LoadSelectedSettings(int index)
        {
            int cnt = 0;

            if (index != m_indexLoaded)
            {
                m_indexLoaded = index;

                string cmd;
                // ConvertCommand fills the input index into each template. The same five templates
                // are used for every input.
                cmd = BiComConverter.ConvertCommand("bicom:000638.081us", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                cmd = BiComConverter.ConvertCommand("bicom:000638.A01us", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                cmd = BiComConverter.ConvertCommand("bicom:000638.101us", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                cmd = BiComConverter.ConvertCommand("bicom:000638.B01a", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                cnt += 4;
                if (SharedValues.IsDome &&
                    SharedValues.IsFwVersionBE560)
                {
                    cmd = BiComConverter.ConvertCommand("bicom:000638.C01us", index);
                    SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                    cnt++;
                }
            }
            return cnt;
        }
        #endregion
        #endregion

        #region properties

        /// <summary>
        /// Gets if the control view is initialized or not.
        /// </summary>
        public bool Init
        {
            get { return m_init; }
        }

        /// <summary>
        /// Gets the view pages.
        /// </summary>
        public Dictionary<int, IPrivacyMasksPage> Pages
        {
            get { return m_pages; }
        }

        /// <summary>
        /// Gets the shared properties for all pages. 
        /// </summary>
        public PMSharedValues SharedValues
        {
            get { return m_sharedValues; }
        }

        #endregion

        /// <summary>
        /// Sends 'device value' request to device.
        /// </summary>
        /// <param name="cmd">Device value request ('rcpp:0x20200' or 'bicom:2+457')</param>
        /// <param name="continueWith">Called function or delegate to be called when device responds. If empty, 'AddValue' function is called.</param>
        public void SendValue(string cmd, Device.ValueResponseEvent continueWith = null)
        {
            // The counter is raised before the prefix check, so it counts every call, including
            // commands that start with neither "bicom:" nor "rcpp:" and send nothing.
            m_requestCount++;
            ValueOptions opt = GetValueOptions(cmd);
            // A supplied continuation replaces the default options, so the response goes to
            // continueWith instead of AddValue.
            if (continueWith != null)
            {
                opt = GetValueOptions(continueWith);
            }
            if (cmd.StartsWith("bicom:"))
            {
                m_sharedValues.Device.ReadBiComValue(cmd, opt);
            }
            else if (cmd.StartsWith("rcpp:"))
            {
                m_sharedValues.Device.ReadDeviceValue(cmd, opt);
            }
        }

        public void SendValue(string cmd, object val, Device.ValueResponseEvent continueWith = null)
        {
            // Same routing as the read overload: "bicom:" writes go through BiCom, "rcpp:" writes
            // go through RCP+, and the counter rises for every call.
            m_requestCount++;
            ValueOptions opt = GetValueOptions(cmd);
            if (continueWith != null)
            {
                opt = GetValueOptions(continueWith);
            }
            if (cmd.StartsWith("bicom:"))
            {
                m_sharedValues.Device.WriteBiComValue(cmd, val, opt);
            }
            else if (cmd.StartsWith("rcpp:"))
            {
                m_sharedValues.Device.WriteDeviceValue(cmd, val, opt);
            }
        }

        /// <summary>
        /// Loads the current values from the device.
        /// </summary>
        public override void LoadValues()
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            // Clears orientation, the auto-reload flag and the base value cache before the
            // capability flags below are recomputed from the device.
            Reset();
            m_view.Enabled = false;
            BeginLoad(0);

            // Evaluate capabilities
            m_sharedValues.Device = null;
            // Only the first target device drives the capabilities. The firmware flags, however,
            // are evaluated over the whole device list.
            ArrayList devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            if (devices.Count >= 1)
            {
                m_sharedValues.Device = (IDevice)devices[0];
            }
            // With no target device the method returns after BeginLoad without requesting
            // anything.
            if (m_sharedValues.Device == null)
            {
                return;
            }

            // Set firmware type
            m_sharedValues.FwType = m_sharedValues.Device.TypeInfo.IsCPPxCamera ? DeviceFirmwareType.FW7 : DeviceFirmwareType.FW5;

            // Set firmware version property
            m_sharedValues.IsFwVersionBE450 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0450);
            m_sharedValues.IsFwVersionBE550 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0550);
            m_sharedValues.IsFwVersionBE552 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0552);
            // Each flag means the firmware is at or above the given version. These flags gate
            // later requests, for example the extra dome read in LoadSelectedSettings, which needs
            // 5.60.
            m_sharedValues.IsFwVersionBE560 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0560);
            m_sharedValues.IsFwVersionBE570 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0570);
            m_sharedValues.IsFwVersionBE572 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0572);
            m_sharedValues.IsFwVersionBE580 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0580);
            m_sharedValues.IsFwVersionBE590 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 0x0590);

            // Create pages
            if (m_pages.Count == 0)
            {
                CreateTabPages();
            }

            // Set type of device
            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.RZ425:
                case DeviceType.MIC_7504:
                case DeviceType.MIC_7504_B:
                case DeviceType.MIC_7505_B:
                case DeviceType.NBN_7501_B:
                case DeviceType.NBN_7601_B:
                case DeviceType.NBN_7602_B:
                case DeviceType.NBN_7702_B:
                case DeviceType.NBN_7703_B:
                case DeviceType.MIC_7504_2080_B:
                case DeviceType.NBN_8500:
                case DeviceType.NDP_SERIES:
                case DeviceType.NDC_373:
                case DeviceType.NDC_475:
                case DeviceType.NDE_801:
                case DeviceType.NDE_SERIES:
                case DeviceType.AUTODOME_7000:
                case DeviceType.AUTODOME_7001:
                case DeviceType.AUTODOME_7100i:
                case DeviceType.AUTODOME_7100i_IR:
                case DeviceType.Autodome_Junior_HD:
                case DeviceType.IP_MOTION_DOME_702:
                case DeviceType.PM_SERIES:
                    m_sharedValues.IsDome = true;
                    break;
                default:
                    m_sharedValues.IsDome = false;
                    break;
            }

            // Evaluate if device can rotate for test transmission purposes	
            m_checkOrientation = false;
            // Only these models have their orientation read. InitGUI hides the masks when that
            // read reports value 1 or differing values.
            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.RZ425:
                case DeviceType.MIC_7504:
                case DeviceType.MIC_7504_B:
                case DeviceType.MIC_7505_B:
                case DeviceType.NBN_8500:
                case DeviceType.NDP_SERIES:
                case DeviceType.AUTODOME_7000:
                case DeviceType.AUTODOME_7001:
                case DeviceType.IP_MOTION_DOME_702:
                    m_checkOrientation = true;
                    break;
            }

            // Evaluate BiCom command to set masked video
            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.MIC_7504_B:
                case DeviceType.MIC_7505_B:
				case DeviceType.NBN_7501_B:
				case DeviceType.NBN_7601_B:
				case DeviceType.NBN_7602_B:
				case DeviceType.NBN_7702_B:
				case DeviceType.MIC_7504_2080_B:
				case DeviceType.NBN_7703_B:
                case DeviceType.NBN_8500:
                case DeviceType.NDP_SERIES:
                case DeviceType.Autodome_Junior_HD:
                case DeviceType.NDE_801:
                case DeviceType.PM_SERIES:
                    m_sharedValues.BiComCmd_MaskedVideo = true;
                    break;
                // For these two models the flag is set only at firmware 5.72 or later. Otherwise
                // it keeps whatever value it already had.
                case DeviceType.AUTODOME_7000:
                case DeviceType.AUTODOME_7001:
                    if (m_sharedValues.IsFwVersionBE572)
                    {
                        m_sharedValues.BiComCmd_MaskedVideo = true;
                    }
                    break;
                default:
                    m_sharedValues.BiComCmd_MaskedVideo = false;
                    break;
            }

            // Evaluate if product has X-COVER support
            bool IsXCoverFwVersion = false;
            // X-COVER needs firmware 5.50 or later on one of the listed platforms. The model list
            // below then turns it off again for the named devices.
            if (m_sharedValues.IsFwVersionBE550)
            {
                // Check if CPP4, CPP6 or CPP7
                if (m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP4 ||
                    m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP6 ||
                    m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP7 ||
                    m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP7_3)
                {
                    IsXCoverFwVersion = true;
                }
            }

            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.MIC_7504_B:
                case DeviceType.MIC_7505_B:
                case DeviceType.NBN_7501_B:
                case DeviceType.NBN_7601_B:
				case DeviceType.NBN_7602_B:
				case DeviceType.NBN_7702_B:
				case DeviceType.MIC_7504_2080_B:
				case DeviceType.NBN_7703_B:
                case DeviceType.NBN_8500:
                case DeviceType.NDC_373:
                case DeviceType.NDC_475:
                case DeviceType.NDP_SERIES:
                case DeviceType.AUTODOME_7100i:
                case DeviceType.AUTODOME_7100i_IR:
                case DeviceType.Autodome_Junior_HD:
                case DeviceType.NDE_801:
                case DeviceType.PM_SERIES:
                case DeviceType.NDE_SERIES:
                    IsXCoverFwVersion = false;
                    break;
            }

            // Enables or disables masked video button on pages where this is not supported
            if (IsXCoverFwVersion)
            {
                m_sharedValues.Device.ReadBiComValue("bicom:000403010Bus", GetValueOptions("bicom:000403010Bus"));
            }
            else
            {
                CompleteLoadValues();
            }

            EndLoad();
        }

        private void CompleteLoadValues()
        {
            switch (m_sharedValues.FwType)
            {
                case DeviceFirmwareType.FW5:
                    LoadValuesRcpp();
                    break;
                case DeviceFirmwareType.FW7:
                    LoadValuesBiCom();
                    break;
            }
        }

        /// <summary>
        /// Loads the displayed values.
        /// </summary>
        private void LoadValuesBiCom()
        {
            // Load privacy mask values for dome cameras
            if (m_sharedValues.IsDome)
            {
                LoadValuesBiComDome();
            }

            // Load privacy mask values for box cameras
            else
            {
                LoadValuesBiComCamera();
            }
        }

        private void LoadValuesBiComCamera()
        {
            m_requestCount++;
            m_sharedValues.Device.ReadBiComValue("bicom:000402F001us", GetValueOptions("bicom:000402F001us"));

            // Load privacy mask position and size
            for (int p = 0; p < 4; p++)
            {
                for (int s = 0; s <= 4; s++)
                {
                    m_requestCount++;
                    string command = "bicom:000403..01us";
                    command = command.Replace("..", p.ToString() + s.ToString());
                    m_sharedValues.Device.ReadBiComValue(command, GetValueOptions(command));
                }
            }
        }

        /// <summary>
        /// Each read is counted in m_requestCount before it is sent, so the load can tell when all
        /// responses have arrived.
        /// </summary>
        private void LoadValuesBiComDome()
        {
            // Check orientation/rotation, only for dome cameras
            if (m_checkOrientation)
            {
                m_requestCount++;
                m_sharedValues.Device.ReadBiComValue("bicom:0006011A01us", GetValueOptions("bicom:0006011A01us"));
            }

            // Evaluate 'private zone control' value inside intaller menu
            m_requestCount++;
            m_sharedValues.Device.ReadBiComValue("bicom:0006400001us", GetValueOptions("bicom:0006400001us"));

            // Evaluate 'masked video' value inside X-COVER menu
            if (m_sharedValues.BiComCmd_MaskedVideo)
            {
                m_requestCount++;
                m_sharedValues.Device.ReadBiComValue("bicom:00060A4001us", GetValueOptions("bicom:00060A4001us"));
            }
        }

        private void LoadValuesRcpp()
        {
            // One forwarder entry covers inputs 1 to VideoInputCount. ValueForwarderDone receives
            // the whole set at once instead of AddValue receiving values one by one.
            Hashtable pmValues = new Hashtable() {
                { RcpPlusValue.GetRcppTagCode(OpCode.PRIVACY_MASK_BLURING), 
                    new ForwarderValue(OpCode.PRIVACY_MASK_BLURING, 1, (uint)m_sharedValues.Device.Capabilities.VideoInputCount, 5000)}};
            if (State == ControlState.Freeze)
            {
                return;
            }

            new ValueForwarderLoadTask(this, m_sharedValues.Device, pmValues, ValueForwarderDone);
        }

        /// <summary>
        /// Creates the privacy mask tab pages.
        /// </summary>
        private void CreateTabPages()
        {
            // first and last bound the page keys, both inclusive. Devices mode gives keys
            // 1..VideoInputCount. VideoInputs mode gives a single page keyed by the selected
            // camera ID. Any other mode, or no selected camera, leaves both at 0 and creates one
            // page with key 0.
            int first = 0;
            int last = 0;

            TargetMode mode = this.Info.IDynParentControl.IResourceView.Targets.SelectionMode;
            switch (mode)
            {
                case TargetMode.Devices:                                                // Device target group is selected
                    first = 1;                                                          // ==> first is globals
                    last = m_sharedValues.Device.Capabilities.VideoInputCount;    // ==> last is maximum video input
                    break;
                case TargetMode.VideoInputs:                                            // Camera target group is selected
                    // Evaluate selected camera index
                    if (this.Info.IDynParentControl.IResourceView.Targets.Cameras.Count() > 0)
                    {
                        first = this.Info.IDynParentControl.IResourceView.Targets.Cameras.First().ID;
                        last = first;
                    }
                    break;
                default:
                    break;
            }

            // Create pages
            for (int i = first; i <= last; i++)
            {
                // The second argument is the last page key, which every page receives, not the
                // total page count.
                m_pages.Add(i, m_view.CreatePage(i, last));
            }
        }

        /// <summary>
        /// Function called when value receiving was completed.
        /// </summary>
        /// <param name="device">Device value was received from.</param>
        /// <param name="args">Event arguments.</param>
        private void ValueForwarderDone(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            // Check if any error occured
            bool error = false;
            // A single receive error on any input marks ReadWriteError and skips InitGUI, so the
            // pages stay disabled.
            foreach (KeyValuePair<ushort, ForwarderValue> item in args.Values)
            {
                if (item.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    ReadWriteError = true;
                    error = true;
                }
            }

            // Do not handle received values if an error occured
            if (error)
            {
                return;
            }

            InitGUI();
            SendEventValueReceived();
        }

        /// <summary>
        /// Saves the values to the device.
        /// </summary>
        /// <param name="autoReload">Defines if values shall be read again from device</param>
        public void SaveValues(bool autoReload)
        {
            // Stored for OnValuesSaved. Reset clears it, so a reload happens at most once per
            // save.
            m_autoReload = autoReload;
            SaveValues();
        }

        /// <summary>
        /// Saves the values to the device.
        /// </summary>
        public override void SaveValues()
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            m_view.Enabled = false;
            BeginSave();

            // Call save functions of the page logics
            foreach (KeyValuePair<int, IPrivacyMasksPage> item in m_pages)
            {
                // Every page saves, not only the selected one.
                item.Value.Logic.SaveValues();
            }

            EndSave();
        }

        /// <summary>
        /// Adds a value to the item list (used after reading device data).
        /// </summary>
        /// <param name="id">Value id.</param>
        /// <param name="val">Value to add.</param>
        /// <param name="vo">Value options.</param>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            // m_init stays true while a received value is being applied and is readable through
            // Init. It goes back to false before CheckReceiveStatus.
            m_init = true;


            // The X-COVER maximum is handled before the page check because LoadValues waits for it
            // before loading anything else. A value that cannot be converted leaves PrivacyZoneMax
            // unchanged.
            if (id == "bicom:000403010Bus")
            {
                try { m_sharedValues.PrivacyZoneMax = Convert.ToUInt16(val); }
                catch { }
                CompleteLoadValues();
                CheckReceiveStatus();
                return;
            }

            // Evaluate current value count
            if (m_pages.ContainsKey(m_view.GetSelectedPageID()))
            {
                // Check if command is bicom privacy mask command
                if (BiCom.PrivacyMask.RegExPMPosSave.Match(id).Success)
                {
                    ValueWritten(id, vo);
                    return;
                }
                if (BiCom.PrivacyMask.RegExPMSave.Match(id).Success)
                {
                    ValueWritten(id, vo);
                    return;
                }
                // ReceivedCount rises only when the page accepted the value.
                if (m_pages[m_view.GetSelectedPageID()].Logic.SetValue(id, val, vo)) // The other page elements handling privacy masking changes are handled inside SetValue
                {
                    ReceivedCount += 1;
				}
				switch (id)
				{
					case "bicom:0006012001a":
						ValueWritten(id, vo);
						return;
					case "bicom:0006011A01us":
						ReceivedCount += 1;
						// Evaluate device orientation/rotation value --> This value only exists with Dome cameras
                        if (val != null)
                        {
						    try { m_orientation.Value = Convert.ToUInt16(val); }
						    catch { }
                        }
                        break;
                }
			}

			m_init = false;
			CheckReceiveStatus();
		}

		/// <summary>
		/// Freezes or unfreezes the dynamic control (shows/hides an frozen layer)
		/// </summary>
		/// <param name="on">If true, the control is going to freeze, otherwise unfreezing.</param>
		public override void Freeze(bool on)
		{
			if (m_pages.ContainsKey(m_view.GetSelectedPageID()))
			{
				m_pages[m_view.GetSelectedPageID()].Logic.Activate(!on);
			}
		}

		/// <summary>
		/// Resets all content including view and value cache.
		/// </summary>
		public override void Reset()
		{
			// m_init is raised around base.Reset so Init reads true while the base clears the
			// control.
			m_init = true;
			m_orientation.Reset();
			m_checkOrientation = false;
			m_autoReload = false;

			base.Reset();

			m_init = false;
		}
		#endregion
		#region protected methods

		/// <summary>
		/// Called when all values were loaded.
		/// </summary>
		protected override void OnValuesLoaded()
		{
			InitGUI();
		}

		/// <summary>
		/// Called when all values were saved.
		/// </summary>
		protected override void OnValuesSaved()
		{
			if (m_autoReload)
			{
				// Reset clears m_autoReload, so LoadValues runs only once and does not loop
				// through another save.
				Reset();
				LoadValues();
			}
		}

		/// <summary>
		/// Sets that the value was changed.
		/// Method used by tab pages to notify value change
		/// </summary>
		public new void SetValueChanged()
		{
			base.SetValueChanged();
		}

		/// <summary>
		/// Activate pages
		/// </summary>
		public void ActivatePages(int currentIndex)
		{
			// Activate/deactivate all pages
			foreach (KeyValuePair<int, IPrivacyMasksPage> item in m_pages)
			{
				// Exactly the page whose logic ID equals currentIndex is activated; every other
				// page is deactivated.
				item.Value.Logic.Activate(item.Value.Logic.ID == currentIndex);
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Called when all new values were read.
		/// </summary>
		private void InitGUI()
		{
			// Activate all pages
			m_view.Enabled = true;

            // Disable view repainting
            if (m_view is System.Windows.Forms.Control)
            {
                // Painting is suspended while every page rebuilds so intermediate states are not
                // drawn. It is turned back on at the end of the method.
                FormsPrivacyMasksControl.SendMessage((m_view as System.Windows.Forms.Control).Handle, WM_SETREDRAW, false, 0);
            }

            // Show no privacy mask settings when the device is turned by 90 or 270 degree
            if (m_checkOrientation)
            {
                // Hide controls above
                if (m_orientation.MultipleValue || m_orientation.Value == 1)
                {
                    SetStatus(StatusInfo.MultipleDevices, true);
                    if (m_view is System.Windows.Forms.Control)
                    {
                        FormsPrivacyMasksControl.SendMessage((m_view as System.Windows.Forms.Control).Handle, WM_SETREDRAW, true, 0);
                        (m_view as System.Windows.Forms.Control).Refresh();
                    }
                    return;
                }
            }
			
			// InitGUI for each privacy mask page
			foreach (KeyValuePair<int, IPrivacyMasksPage> item in m_pages)
			{
				item.Value.Logic.InitGUI();
			}

			// Activate current page
			if (m_pages.ContainsKey(m_view.GetSelectedPageID()))
			{
				m_pages[m_view.GetSelectedPageID()].Logic.Activate(true);
			}

            // Enable view repainting
            if (m_view is System.Windows.Forms.Control)
            {
                FormsPrivacyMasksControl.SendMessage((m_view as System.Windows.Forms.Control).Handle, WM_SETREDRAW, true, 0);
                (m_view as System.Windows.Forms.Control).Refresh();
            }
        }
        #endregion
	}
}
