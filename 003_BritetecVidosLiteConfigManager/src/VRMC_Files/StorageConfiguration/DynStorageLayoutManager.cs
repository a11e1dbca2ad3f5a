/*
 * Runs the storage basic-configuration page of the dynamic layout for the first selected iSCSI
 * device. Loading waits for the current system configuration to connect. SetInternals then builds
 * one StorageValidation per Reset, and each registered control is filled by ContinueLoadValueSync,
 * which picks a value by matching the control ID. Capacity loads queue the validator on
 * IscsiRequestSizeQueue, and the results come back through IIscsiConfig_DataChanged to update the
 * capacity, LUN, spare and RAID controls and decide which are enabled. Buttons and SaveValues
 * delete LUNs, reset the array or open a setup dialog, and closing that dialog reloads the page.
 */
namespace Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration
{
	using System;
    using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using Ixdalin.StoreManagerUI;
	using static Ixdalin.StoreManagerUI.Storage.VrmDb;
	using static Config;
	using Britetec.Util;
	using Britetec.VidosLite.ConfigManager.Components.NetApp;
	using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
	using Britetec.VidosLite.ConfigManager.DynLayout;
	using Britetec.VidosLite.ConfigManager.Resources.Devices;
	using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
	using Britetec.VidosLite.ConfigManager.SystemConfig;
	using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
	using Britetec.VidosLite.ConfigManager.Utility;
	using static Britetec.VidosLite.ConfigManager.DynLayout.ClassInfo;
	using ValueType = Ixdalin.StoreManagerUI.ValueType;

	/// <summary>
	/// Registered under the layout name "storagelayoutmanager" through GetClassInfo, which builds
	/// it with CreateDynControl for both desktop and web layouts.
	/// </summary>
	public class DynStorageLayoutManager : DynControlManager<object>
	{
		public DynStorageLayoutManager()
		{
		}

		/// <summary>
		/// ID of the system configuration captured by SetInternals. CurrentISystemConfig resolves
		/// it again, and the delete and setup calls pass it so their changes go to that database.
		/// </summary>
		protected string m_currentDatabaseID;
		/// <summary>
		/// Set while the access-denied message box is open, so that data events handled during the
		/// modal dialog do not stack a second box.
		/// </summary>
		protected bool m_AccessMessageBoxVisible;
		/// <summary>
		/// Created by SetInternals and dropped by Reset. While it is null, IsStateValid fails, so
		/// most handlers return early. Its presence also tells SetInternals that setup has already
		/// been done.
		/// </summary>
		protected StorageValidation m_validator;
		/// <summary>
		/// Latest dataset received with capacity data. It is read by later loads, the enable logic
		/// and SaveValues, and it is cleared once a setup dialog has been started.
		/// </summary>
		private IscsiStorageLogicalDrive m_IscsiStorageLogicalDrive;
		/// <summary>
		/// Shared by all instances and built on the first GetClassInfo call.
		/// </summary>
		private static Britetec.VidosLite.ConfigManager.DynLayout.ClassInfo m_classInfo = null;
		/// <summary>
		/// Links RAID states to the value strings of the cRaidDP selector, which must match the
		/// keys of its "valuemap" attribute. States missing from this map read back as Unsupported
		/// and are shown as Raid5.
		/// </summary>
		private static Dictionary<RaidState, string> s_raidLevels = new Dictionary<RaidState, string>()
		{
			{ RaidState.Raid5, "1" },
			{ RaidState.Raid6, "2" },
			{ RaidState.RaidDiskPool, "3" }
		};
		public const RaidState c_defaultRaidState = RaidState.Raid5;
		/// <summary>
		/// Control IDs whose edits trigger a revalidation in OnValueChanged.
		/// </summary>
		private static IReadOnlyList<string> s_validationControls = new List<string>()
		{
            "custom:iscsiNrLuns",
			"custom:iscsiCapLuns",
            "custom:iscsiTargetSpares",
            "custom:raidDP"
        };

		/// <summary>
		/// Reset runs first so that the continuation builds a fresh validator. Without a current
		/// system configuration, nothing is loaded.
		/// </summary>
		public override void LoadValues()
		{
            Reset();
            ISystemConfig systemConfig = this.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            if (systemConfig != null)
            {
                // FromCurrentSynchronizationContext captures the calling thread's context, so
                // ContinueLoadValues runs there and may touch controls. The connect status is
                // passed in but not inspected.
                systemConfig.ConnectAsync().ContinueWith(ContinueLoadValues, TaskScheduler.FromCurrentSynchronizationContext());
            }
		}

        public override void Reset()
        {
            // Clearing the validator forces SetInternals to read the device, pool firmware and
            // initiator name again on the next load.
            base.Reset();
            m_validator = null;
        }

        /// <summary>
        /// SetInternals has already posted an error when it returns null. Each LoadValueSync starts
        /// its own connect and continuation, so the values arrive later. SendEventValueReceived
        /// fires as soon as the requests are queued, not when they complete.
        /// </summary>
        public void ContinueLoadValues(Task<DbStatus> status)
        {
            ISystemConfig systemConfig = this.SetInternals();
            if (systemConfig == null)
            {
                return;
            }

            foreach (KeyValuePair<string, IDynControl> controlKvp in m_registeredControlsByKey)
            {
                string id = this.GetKey(controlKvp.Value);
                ValueOptions loadOptions = controlKvp.Value.GetValueOptions(controlKvp.Value);
                // ContinueLoadValueSync writes its result into options.Tag, so the options
                // returned by GetValueOptions must carry the target control as their Tag.
                LoadValueSync(controlKvp.Value.Info.ControlID, loadOptions);
            }

            SendEventValueReceived();
        }

        /// <summary>
        /// The argument picks the offline/authentication message. Otherwise the message says the
        /// configuration must be activated first. In both cases the group shows the error and
        /// ReadWriteError is set.
        /// </summary>
        private void SetConfigurationNotPossible(bool vrmOfline)
        {
            string text = tr("The configuration must be activated before a basic configuration is possible.");
            if (vrmOfline)
            {
                text = tr("VRM is offline or authentication is invalid.");
            }

            this.AddErrorMessage(text);
            this.SetErrorMessageInGroup(base.ParentControl);
            this.ReadWriteError = true;
        }

        /// <summary>
        /// Returns the current configuration when the page is usable, and null after posting an
        /// error when it is not. Once a validator exists, the checks are skipped, so repeated calls
        /// from each value load cost little.
        /// </summary>
        private ISystemConfig SetInternals()
        {
            var resourceView = this.Info.IDynParentControl.IResourceView;
            ISystemConfig currentISystemConfig = resourceView.CurrentISystemConfig;

            if (m_validator != null)
            {
                return currentISystemConfig;
            }

            // A missing device reports offline. If the device exists but not all targets are in
            // the database, a read-only configuration reports offline and a writable one reports
            // that activation is needed first.
            if (currentISystemConfig.Device == null ||
                !SystemConfigCollection.AllDevicesInDatabase(resourceView.Targets, resourceView.Targets.Parents, currentISystemConfig))
            {
                SetConfigurationNotPossible(currentISystemConfig.Device == null || currentISystemConfig.ReadOnly);
                return null;
            }
            m_currentDatabaseID = currentISystemConfig.ID;

            // Only the first target device is used, and First throws if there is none. A device
            // that is not an IscsiDevice ends the load with an error.
            IscsiDevice selectedDevice = this.Info.IDynParentControl.IResourceView.Targets.Devices.First() as IscsiDevice;
            if (selectedDevice == null)
            {
                this.AddErrorMessage(tr("Invalid iSCSI device selected."));
                this.SetErrorMessageInGroup(base.ParentControl);
                this.ReadWriteError = true;
                return null;
            }

            // Stays 0 when no storage element matches the device IP or its pool cannot be found.
            int minFwVersion = 0;

            // Storage elements are keyed by the device's IP address, and pools are keyed by the
            // element's PoolID as a string.
            SCiSCSI scIscsi = currentISystemConfig.SCStorageCollection.GetById(selectedDevice.URL.IpAddress) as SCiSCSI;
            if (scIscsi != null)
            {
                SCPool scPool = currentISystemConfig.SCPoolCollection.GetById(scIscsi.PoolID.ToString()) as SCPool;
                if (scPool != null)
                {
                    minFwVersion = scPool.MinFwVersion;
                }
            }

            // The validator gets this manager as well, so it can work with the page's controls
            // through the public helpers below.
            m_validator = new StorageValidation(StorageResourceView.VRM_INITIATOR_NAME(currentISystemConfig), selectedDevice, this, minFwVersion);

            return currentISystemConfig;
        }

		public override ClassInfo ClassInfo
		{
			get { return GetClassInfo(); }
		}

		/// <summary>
		/// The attributes are not used. Every call returns a new manager.
		/// </summary>
		public static IDynControl CreateDynControl(Attributes a)
		{
			return new DynStorageLayoutManager();
		}

		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new Britetec.VidosLite.ConfigManager.DynLayout.ClassInfo();
				m_classInfo.SetName("storagelayoutmanager");
				m_classInfo.createControl += CreateDynControl;
				m_classInfo.createWebControl += CreateDynControl;
            }
			
			return m_classInfo;
		}

        /// <summary>
        /// Looks texts up in the "StorageResourceView" translation context.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("StorageResourceView", text);
        }

		/// <summary>
		/// Looks the configuration up by the stored ID on every access, so it follows the database
		/// captured by SetInternals rather than whichever configuration the view shows now.
		/// </summary>
		public ISystemConfig CurrentISystemConfig
		{
			get { return SystemConfigCollection.Get(m_currentDatabaseID); }
		}

		public IscsiStorageLogicalDrive IscsiStorageLogicalDrive
		{
			get { return m_IscsiStorageLogicalDrive; }
			set { m_IscsiStorageLogicalDrive = value; }
		}

		public bool CheckIfControlExists(StorageControl control)
		{
			return Info.IDynParentControl.GetControlByCID(control.AbsoluteCID) != null;
		}
		/// <summary>
		/// Returns null when the control is absent from the layout or is not a T.
		/// </summary>
		public T GetControlAsType<T>(StorageControl control) where T : class
		{
			IDynControl control_t = GetControlByCID(control.AbsoluteCID);
			return control_t as T;
		}

		protected IDynControl GetControlByCID(string cid)
		{
			return Info.IDynParentControl.GetControlByCID(cid);
		}

		/// <summary>
		/// Handles both the web and the desktop checkbox. A missing control or any other control
		/// type reads as unchecked.
		/// </summary>
		public bool GetCheckBoxStatus(StorageControl control)
		{
			IDynControl listBox = GetControlByCID(control.AbsoluteCID);
            if (listBox != null)
            {
                if (listBox is WebDynCheckBox)
                {
                    return (listBox as WebDynCheckBox).DControl.Checked;
                }
                if (listBox is DynCheckBox)
                {
                    return (listBox as DynCheckBox).DControl.Checked;
                }
            }
            return false;
		}

		/// <summary>
		/// This and the helpers below do nothing when the control is missing, so callers can
		/// address controls that a layout does not contain.
		/// </summary>
		public void SetValueString(StorageControl control, string value)
		{
			IDynControl control_t = GetControlAsType<IDynControl>(control);
			if (control_t != null)
			{

				control_t.ValueString = value;
			}
		}
		public void SetSpinBoxValueMax(StorageControl control, int max)
		{
			IDynControl control_t = GetControlAsType<IDynControl>(control);
			if (control_t != null)
			{
				control_t.SetAttribute("maxval", max.ToString());
			}
		}

		/// <summary>
		/// Reads the "maxval" attribute. A missing control or a value that cannot be converted both
		/// give 0.
		/// </summary>
		public int GetSpinBoxMaxVaue(StorageControl control)
		{
			IDynControl control_t = GetControlAsType<IDynControl>(control);
			if (control_t != null)
			{
				int val = 0;
				try
				{
					val = Convert.ToInt32(control_t.Get("maxval"));
				}
				catch
				{
					return 0;
				}
				return val;
			}
			return 0;
		}

		/// <summary>
		/// For example, "12" gives 12, while "", "Requesting data..." or "Access denied" give 0. A
		/// result of 0 therefore means either zero or unreadable.
		/// </summary>
		public int GetValueStringAsInt(StorageControl control)
		{
			IDynControl control_t = GetControlAsType<IDynControl>(control);
			if (control_t != null)
			{
				int val = 0;
				bool parsed = int.TryParse(control_t.ValueString, out val);
				if(!parsed)
				{ 
					return 0; 
				}
				return val;
			}
			return 0;
		}

		public void SetIsValueChanged(StorageControl control, bool valueChanged)
		{
			IDynControl control_t = GetControlAsType<IDynControl>(control);
			if (control_t != null)
			{
				control_t.IsValueChanged = valueChanged;
			}
		}

		/// <summary>
		/// Reverse lookup on the selector's value string. For example, "2" gives Raid6. With no
		/// match, FirstOrDefault yields the default key, and the Contains check turns that into
		/// Unsupported unless that default is itself in the map.
		/// </summary>
		public RaidState GetCheckBoxRaidState(StorageControl control)
		{
			IDynControl listBox = GetControlByCID(control.AbsoluteCID);

			if (listBox == null) 
				return RaidState.Unsupported;

			RaidState state = s_raidLevels.FirstOrDefault(x => x.Value == listBox.ValueString).Key;

            if (!s_raidLevels.Keys.Contains(state))
            {
                return RaidState.Unsupported;
            }

			return state;
		}

        protected override void OnValueChanged(IDynControl control)
        {
			// Nothing is handled until the validator has node data and a config.
			if (!IsStateValid())
			{
				return;
			}

			// The control's changed flag is cleared before dispatch, whatever the outcome.
			control.IsValueChanged = false;
            if (control is DynButton)
            {
                OnButtonClicked(control);
                return;
            }

			// A successful check re-enables Save and init-LUN. A failed check leaves both buttons
			// as they were.
			if (s_validationControls.Contains(control.Info.ControlID) &&
				m_validator.baseConfigValuesValid(false, IscsiStorageLogicalDrive))
			{
				SetAlwaysDisabled(StorageControl.cSave, false);
                SetAlwaysDisabled(StorageControl.cIscsiInitLuns, false);
			}
        }

		/// <summary>
		/// Computes the capacity text for a dataset and syncs the RAID selector. Spares come from
		/// the target-spares control and are capped at the drive maximum for ESeries data. For
		/// example, 5 requested with a maximum of 2 uses 2. A RaidAll array is computed as Raid5
		/// but keeps the selector enabled; a fixed RAID state shows its value and disables the
		/// selector. Datasets without ESeries data always use Raid5.
		/// </summary>
		private void getCapacity(IscsiStorageLogicalDrive iscsiStorageLogicalDrive, ref string capacity, ref string unit)
		{
			int spares = GetValueStringAsInt(StorageControl.cIscsiTSpares);
			ESeriesStorageLogicalDrive iscsi2 = iscsiStorageLogicalDrive as ESeriesStorageLogicalDrive;
			string valOld = "1";
			bool radioAll = false;
			RaidState state = RaidState.Raid5;
			if (iscsi2 != null && iscsi2.ESeriesIscsiStorageSystem != null)
			{
				int maxSpares = iscsi2.MaximumNumberOfSpares;
				if (spares > maxSpares)
				{
					spares = maxSpares;
				}
				state = iscsi2.ESeriesIscsiStorageSystem.RaidState;
			}
            if (!s_raidLevels.Keys.Contains(state))
            {
                if (state == RaidState.RaidAll)
                {
                    radioAll = true;
                }
                state = RaidState.Raid5; //Default is RAID 5; this is required if le450 uses factory defaults
            }
            valOld = s_raidLevels[state];


            SetValueString(StorageControl.cRaidDP, valOld);
            SetAlwaysDisabled(StorageControl.cRaidDP, !radioAll);
            // The RAID state is passed by its numeric value. The second argument tells the
            // formatter whether the dataset is an ESeries drive.
            Ixdalin.StoreManagerUI.Storage.DiskNode.formatCapacity(iscsiStorageLogicalDrive.AvailableCapacityDisksMB((int)state, spares), (null != iscsi2), ref capacity, ref unit);
        }

		/// <summary>
		/// The unit is shown as the capacity textbox's label. An empty unit leaves the label
		/// unchanged.
		/// </summary>
		public void displayCapacityUnit(string unit)
		{
			if (!String.IsNullOrEmpty(unit))
			{
				IDynTextBox textBox = GetControlByCID(StorageControl.cIscsiCapacity.AbsoluteCID) as IDynTextBox;
				if (textBox != null)
				{
					textBox.Info.Label = unit;
				}
			}
		}

		public void displayCapacity(string capacity, string unit)
		{
			SetValueString(StorageControl.cIscsiCapacity, capacity);

			displayCapacityUnit(unit);
		}

		/// <summary>
		/// For an ESeries dataset, the serial number at the index is used, or "---" when the list
		/// is shorter. Any other dataset leaves val unchanged.
		/// </summary>
		private void loadSerialNumber(string cid, int index, ref string val, ValueOptions options)
		{
			ESeriesStorageLogicalDrive dataset = this.IscsiStorageLogicalDrive as ESeriesStorageLogicalDrive;
			if (dataset != null && dataset.ESeriesIscsiStorageSystem != null)
			{
				if (dataset.ESeriesIscsiStorageSystem.SerialNrs.Count > index)
				{
					val = dataset.ESeriesIscsiStorageSystem.SerialNrs[index];
				}
				else
				{
					val = "---";
				}
			}
		}

        /// <summary>
        /// Despite its name, this returns at once. The value is produced by ContinueLoadValueSync
        /// on the calling thread's context after this control's own connect finishes.
        /// </summary>
        public void LoadValueSync(string id, ValueOptions options)
        {
            ISystemConfig currentISystemConfig = Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            currentISystemConfig.ConnectAsync().ContinueWith((status) =>
            {
                ContinueLoadValueSync(status.Result, id, options);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Fills one control, found by ID substring; the first branch whose name occurs in the ID
        /// wins, so branch order matters. Frozen pages are skipped. Branches that find no dataset
        /// write an empty string, and at the end the value goes to options.Tag unless that is a
        /// button.
        /// </summary>
        public void ContinueLoadValueSync(DbStatus dbStatus, string id, ValueOptions options)
		{
			if (State == ControlState.Freeze)
			{
				return;
			}

			ISystemConfig currentISystemConfig = this.SetInternals();
			if (currentISystemConfig == null || m_validator == null)
			{
				return;
			}
			string val = "";

            IIscsiConfig iscsiConfig = this.m_validator.IscsiConfig;

			// Save stays disabled from here until OnValueChanged validates the inputs again.
			if (id.IndexOf(StorageControl.cIscsiCapacity.ToString()) > -1)
			{
                this.SetAlwaysDisabled(StorageControl.cSave, true);
                if (m_validator.IscsiNodeData != null)
				{
					IscsiStorageLogicalDrive dataset = this.IscsiStorageLogicalDrive;
					if (dataset != null)
					{
						// Capacity is computed here only when the layout has no target-spares
						// control. Otherwise val stays empty, and the capacity arrives through the
						// DataChanged path.
						if (GetControlAsType<IDynControl>(StorageControl.cIscsiTSpares) == null)
						{
							string unit = "";
							getCapacity(dataset, ref val, ref unit);

							displayCapacityUnit(unit);
						}
					}
					else
					{
						val = "";
					}
					if (iscsiConfig == null)
					{
                        if (val == "")
                        {
							val = tr("Device not supported");
						}
					}
					else
					{
						// Removing before adding keeps exactly one DataChanged subscription across
						// repeated loads. The StatusChanged handler is only re-added by
						// SaveValues.
						iscsiConfig.StatusChanged -= new StatusMessageHandler(IIscsiConfig_StatusChanged);
						iscsiConfig.DataChanged -= new DataChangedHandler(IIscsiConfig_DataChanged);
						iscsiConfig.DataChanged += new DataChangedHandler(IIscsiConfig_DataChanged);
						// The answer comes back through IIscsiConfig_DataChanged. Until then the
						// field shows the "Requesting data..." placeholder when there is no
						// computed value.
						IscsiRequestSizeQueue.Instance.Add(iscsiConfig, m_validator, IscsiRequestSizeQueue.Priority.High);
						if (String.IsNullOrEmpty(val))
						{
							val = tr("Requesting data...");
						}
					}
				}
			}
			else if (id.IndexOf(StorageControl.cIscsiInitProgress.ToString()) > -1) // Init progress String
			{
				IscsiStorageLogicalDrive dataset = this.IscsiStorageLogicalDrive;
				if (dataset == null)
				{
					val = "";
				}
				else
				{
					val = this.IscsiStorageLogicalDrive.InitializingProgress.ToString();
				}
			}
			else if (id.IndexOf(StorageControl.cIscsiNrLuns.ToString()) > -1) // Nr Of Luns
			{
				IscsiStorageLogicalDrive dataset = this.IscsiStorageLogicalDrive;
				if (dataset == null)
				{
					val = "";
				}
				else
				{
					val = this.IscsiStorageLogicalDrive.NumberOfLuns.ToString();
				}
			}
			else if (id.IndexOf(StorageControl.cIscsiLunsNr.ToString()) > -1)
			{
				// The LUN count on this control is for display only and is always disabled.
				SetAlwaysDisabled(StorageControl.cIscsiLunsNr, true);
				IscsiStorageLogicalDrive dataset = this.IscsiStorageLogicalDrive;
				ESeriesStorageLogicalDrive iscsi2Dataset = dataset as ESeriesStorageLogicalDrive;
				// An ESeries dataset whose storage system is not yet known shows empty rather than
				// a count.
				if (dataset == null || (iscsi2Dataset != null && iscsi2Dataset.ESeriesIscsiStorageSystem == null))
				{
					val = "";
				}
				else
				{
					val = dataset.NumberOfLuns.ToString();
				}
			}
			else if (Regex.IsMatch(id, @"custom:iscsiSerialNr\d"))
			{
				// The single digit after the prefix is the serial index; for example,
				// "custom:iscsiSerialNr3" reads index 3. Parse errors are swallowed and leave val
				// empty.
				Match match = Regex.Match(id, @"custom:iscsiSerialNr\d");
				try
				{
					int i = int.Parse(Regex.Match(match.Value, @"\d").Value);
                    loadSerialNumber(id, i, ref val, options);
				}
				catch (Exception)
				{
				}
			}
			else if (id.IndexOf(StorageControl.cIscsiCapLuns.ToString()) > -1)
			{
				// ESeries datasets start at "2000" and others at "0". The upper limit always comes
				// from the validator's MaxLunSizeGB.
				ESeriesStorageLogicalDrive iscsi2Dataset = this.IscsiStorageLogicalDrive as ESeriesStorageLogicalDrive;
				if (iscsi2Dataset != null)
				{
					val = "2000";
				}
				else
				{
					val = "0";
				}
				GetControlAsType<IDynControl>(StorageControl.cIscsiCapLuns).SetAttribute("maxval", m_validator.MaxLunSizeGB.ToString());
			}
			else if (id.IndexOf(StorageControl.cIscsiASpares.ToString()) > -1)
			{
				IscsiStorageLogicalDrive dataset = this.IscsiStorageLogicalDrive;
				if (dataset != null)
				{
					val = this.IscsiStorageLogicalDrive.NumberOfSpares.ToString();
				}
				else
				{
					val = "";
				}
			}
			else if (id.IndexOf(StorageControl.cRaidDP.ToString()) > -1)
			{
				// Only arrays whose type supports disk pools offer DDP. Without IscsiNodeData,
				// DDP is not offered.
				TypeInfo typeInfo = m_validator.IscsiNodeData != null ? TypeCollection.get(m_validator.IscsiNodeData.IscsiDbInfo.deviceType) : null;
				// Keys must match the values in s_raidLevels, or GetCheckBoxRaidState reads
				// Unsupported.
				string raidOptions = "1=RAID 5|2=RAID 6 (reliability focused)";
				if(typeInfo != null && typeInfo.DiskpoolSupport)
				{
					raidOptions += "|3=DDP";
				}

				IDynControl ctrl = GetControlAsType<IDynControl>(StorageControl.cRaidDP);
				if (ctrl != null)
				{
					ctrl.SetAttribute("valuemap", raidOptions);

					ESeriesStorageLogicalDrive iscsi2Dataset = this.IscsiStorageLogicalDrive as ESeriesStorageLogicalDrive;
					if (iscsi2Dataset != null && iscsi2Dataset.ESeriesIscsiStorageSystem != null)
					{
						// RaidAll is shown as the Raid5 entry. States outside the map leave the
						// value empty. A disk-pool array also gets both spare controls disabled.
						RaidState state = iscsi2Dataset.ESeriesIscsiStorageSystem.RaidState;
						if (state == RaidState.RaidAll)
						{
							state = RaidState.Raid5; //Default is RAID 5; this is required if le450 uses factory defaults. 
						}
                        if (s_raidLevels.Keys.Contains(state))
                        {
                            val = s_raidLevels[state];
                            if (state == RaidState.RaidDiskPool)
                            {
                                SetAlwaysDisabled(StorageControl.cIscsiTSpares, true);
                                SetAlwaysDisabled(StorageControl.cIscsiASpares, true);
                            }
                        }
                    }
				}
			}
			else if (id.IndexOf(StorageControl.cIscsiInfo.ToString()) > -1) // Info String
			{
				if (this.IscsiStorageLogicalDrive != null)
				{
					val = this.IscsiStorageLogicalDrive.InfoText;
				}
				else
				{
					val = "";
				}
			}
			else if (id.IndexOf(StorageControl.cIscsiTInfo.ToString()) > -1)
			{
                // ignore tool tip text
				val = "";
			}
			else if (id.IndexOf(StorageControl.cHideLastElement.ToString()) > -1)
			{
				// loadValue true keeps enableESeriesGUI from changing the RAID selector's enabled
				// state during a load.
				EnableBaseConfigGUI(this.m_validator.IscsiConfig, IscsiStorageLogicalDrive, true);
				val = "";
			}

            // Buttons take no value. Every other Tag is expected to be an IDynControl.
            if (options.Tag is DynButton)
            {
                return;
            }

            (options.Tag as IDynControl).ValueString = val;
        }

		/// <summary>
		/// Runs when the setup dialog from SaveValues closes. It unhooks itself, re-enables the
		/// main window that SaveValues disabled, clears pending edits and reloads the whole page.
		/// </summary>
		private void BaseSetupOutput_Disposed(object sender, EventArgs e)
		{
			StorageResourceBaseConfigOutput basicStorageConfig = sender as StorageResourceBaseConfigOutput;
			if (basicStorageConfig != null)
			{
				basicStorageConfig.Disposed -= new EventHandler(BaseSetupOutput_Disposed);
			}
			if (GlobalState.Instance != null && GlobalState.Instance.MainWindow != null)
			{
				GlobalState.Instance.MainWindow.Enabled = true;
			}
			this.Info.IDynParentControl.ClearValuesChanged();
			this.Info.IDynParentControl.LoadValues(null);
		}

		/// <summary>
		/// The page is usable only when it is not frozen and the validator has both iSCSI node data
		/// and a config object.
		/// </summary>
		private bool IsStateValid()
        {
            return State != ControlState.Freeze && m_validator != null 
                && m_validator.IscsiNodeData != null && (m_validator.IscsiConfig != null);
        }

        /// <summary>
        /// Save and init-LUN both count as a save. For an ESeries config on a layout with the
        /// LUN-number control, the manager is marked changed only when the array is configurable;
        /// otherwise it is always marked changed. The parent's SaveValues is called either way.
        /// Delete-LUN and hard-reset then follow their own confirm path.
        /// </summary>
        private void OnButtonClicked(IDynControl control)
        {
			if (!IsStateValid())
			{
				return;
			}

			// Buttons are identified by the suffix of their ID, so a button's ID must end with its
			// control name.
			bool isSave = control.Info.ID.EndsWith(StorageControl.cSave.name) || control.Info.ID.EndsWith(StorageControl.cIscsiInitLuns.name);
			bool isDeleteLuns = control.Info.ID.EndsWith(StorageControl.cIscsiDeleteLuns.name);
			bool isHardReset = control.Info.ID.EndsWith(StorageControl.cIscsiHardReset.name);
			IIscsiConfig iscsiConfig = m_validator.IscsiConfig;

            ESeriesConfig conf = iscsiConfig as ESeriesConfig;
		
			if (isSave)
			{
                if (conf != null && CheckIfControlExists(StorageControl.cIscsiLunsNr))
                {
                    ESeriesStorageLogicalDrive dataset = this.IscsiStorageLogicalDrive as ESeriesStorageLogicalDrive;
                    if (dataset != null && dataset.ESeriesIscsiStorageSystem.IsConfigurable)
                    {
                        this.IsValueChanged = true;
                    }
                }
				else
				{
					this.IsValueChanged = true;
				}
			}
			if (isSave)
			{
				Info.IDynParentControl.SaveValues(null);
			}
            // Only ESeries configs get a confirmation and an action. For other configs, or when
            // the user cancels, the page is reloaded.
            if ((isDeleteLuns | isHardReset) && m_validator.IscsiNodeData != null)
            {
				if (conf != null)
                {
                    string message;

					// The device type decides whether the duplex note is added to the warning.
					ISCSIDeviceType type = m_validator.IscsiNodeData.IscsiDbInfo.deviceType;
                    var typeInfo = TypeCollection.get(type);
					if (isDeleteLuns)
					{
						message = tr("You are clearing the basic configuration, all LUNs will be deleted. IP addresses will not be reset.");
                        if (typeInfo.DualControllerSupport)
                        {
                            message += "\n\n" + tr("This is a Duplex disk array: the LUNs of the partner controller will be affected as well.");
                        }
					}
					else
					{
						message = tr("You are resetting the disk array to factory defaults. All settings except for management address and configuration password will be reset, all LUNs will be deleted.");
						message += "\n\n" + tr("The system will not be accessible for the next few minutes.");
						if (typeInfo.DualControllerSupport)
						{
							message += "\n\n" + tr("This is a Duplex disk array: the partner controller will be reset to factory defaults as well.");
						}
					}

					message = message + "\n\n" + tr("All data will be lost. Once you have started, this process cannot be canceled. Do you want to continue anyway?");

					DialogResult result = DialogResult.OK;
					result = MessageBox.Show(message, tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

					if (result == DialogResult.OK)
					{
						// The first two management IPs are the array and its partner, or null when
						// absent. Every storage element in the configuration that matches either
						// one has its spares set to "0" and its targets deleted (delete LUNs), or
						// is removed entirely (hard reset), before the array operation starts.
						var mgmtIp = m_validator.IscsiNodeData.IscsiDbInfo.mgmtips != null && m_validator.IscsiNodeData.IscsiDbInfo.mgmtips.Count > 0 ? m_validator.IscsiNodeData.IscsiDbInfo.mgmtips[0] : null;
						var partnerMgmtIp = m_validator.IscsiNodeData.IscsiDbInfo.mgmtips != null &&  m_validator.IscsiNodeData.IscsiDbInfo.mgmtips.Count > 1 ? m_validator.IscsiNodeData.IscsiDbInfo.mgmtips[1] : null;
						foreach (SCiSCSI scIscsiElement in CurrentISystemConfig.SCStorageCollection.Elements)
						{
							var elementMgmtIp = scIscsiElement.ManagementIP;
							if (elementMgmtIp != null && (elementMgmtIp == mgmtIp || elementMgmtIp == partnerMgmtIp))
							{
								if (isDeleteLuns)
								{
									IscsiUtil.SaveParam(scIscsiElement.ID, "spares", "0", m_currentDatabaseID);
                                    TargetUtil.DeleteTargets(scIscsiElement.ID, m_currentDatabaseID);
								}
								else
								{
									IscsiUtil.DeleteIscsi(scIscsiElement.ID, m_currentDatabaseID);
								}
							}
						}
						// The page is locked first and no reload happens here; the operation on
						// the array runs on its own through DeleteAllLuns, with the flag telling
						// delete-LUNs from hard reset.
						disableStorageGUI(true);
						conf.DeleteAllLuns(m_validator, isDeleteLuns, m_currentDatabaseID, m_validator.IscsiNodeData);
						return;
                    }
                }
				Info.IDynParentControl.LoadValues(null);
			}
		}
		/// <summary>
		/// Only queues IIscsiConfig_DataChangedSync on the parent's Sync invoker and returns
		/// without waiting. Events for a frozen page are dropped.
		/// </summary>
		public void IIscsiConfig_DataChanged(object sender, ValueType type, object dataSet)
		{
            if (State == ControlState.Freeze)
            {
                return;
            }

            Info.IDynParentControl.Sync.BeginInvoke(new Action<object, ValueType, object>(IIscsiConfig_DataChangedSync), new object[]
			{
				sender, type, dataSet
			});
		}

		/// <summary>
		/// Ignores events for other devices (compared by IP) and datasets that are not logical
		/// drives. When connected, only ISCSI_Capacity updates the page. A failed connect resets
		/// the config, fills every field with "Access denied" and disables them.
		/// </summary>
		private void IIscsiConfig_DataChangedSync(object sender, ValueType type, object dataSet)
		{
			if (!IsStateValid())
			{
				return;
			}

			string val = "";
			IIscsiConfig inst = sender as IIscsiConfig;
			if (m_validator.IscsiNodeData == null || inst == null)
			{
				return;
			}
			if (m_validator.IscsiNodeData == null || m_validator.IscsiNodeData.IscsiDbInfo.ip != inst.IP)
			{
				return;
			}
			IscsiStorageLogicalDrive iscsiStorageLogicalDrive = dataSet as IscsiStorageLogicalDrive;
			if (iscsiStorageLogicalDrive == null)
			{
				return;
			}
			if (inst.ConnectSuccess)
			{
				if (type == ValueType.ISCSI_Capacity)
				{
					string unit = "";
					getCapacity(iscsiStorageLogicalDrive, ref val, ref unit);

					displayCapacity(val, unit);

					// After capacity, the progress, both LUN counts, spares, enable states and
					// info text are refreshed from the same dataset. The dataset is stored last,
					// for later loads and SaveValues.
					val = iscsiStorageLogicalDrive.InitializingProgress.ToString();
					SetValueString(StorageControl.cIscsiInitProgress, val);

					val = iscsiStorageLogicalDrive.NumberOfLuns.ToString();
					SetValueString(StorageControl.cIscsiNrLuns, val);

					val = iscsiStorageLogicalDrive.NumberOfLuns.ToString();
					SetValueString(StorageControl.cIscsiLunsNr, val);
					SetAlwaysDisabled(StorageControl.cIscsiLunsNr, true);

					ESeriesStorageLogicalDrive iscsi2Dataset = iscsiStorageLogicalDrive as ESeriesStorageLogicalDrive;
					if (iscsi2Dataset != null)
					{
						// The default is written only while the field still reads "0", so a value
						// the user entered is kept.
						val = "2000";
						if (CheckIfControlExists(StorageControl.cIscsiCapLuns) &&
							GetControlAsType<IDynControl>(StorageControl.cIscsiCapLuns).ValueString == "0")
						{
							SetValueString(StorageControl.cIscsiCapLuns, val);
						}
					}

					val = iscsiStorageLogicalDrive.NumberOfSpares.ToString();
					SetValueString(StorageControl.cIscsiASpares, val);
					// The drive's maximum becomes the spin box limit for target spares.
					SetSpinBoxValueMax(StorageControl.cIscsiTSpares, iscsiStorageLogicalDrive.MaximumNumberOfSpares);

					EnableBaseConfigGUI(inst, iscsiStorageLogicalDrive, false);

					val = iscsiStorageLogicalDrive.InfoText;
					SetValueString(StorageControl.cIscsiInfo, val);

					IscsiStorageLogicalDrive = iscsiStorageLogicalDrive;
					
					return;
				}
			}
			else
			{
				// connect failed
				inst.Reset();
				val = tr("Access denied");

				// Covers the first eight serial-number controls.
				for (int j = 0; j < 8; j++)
				{
					SetValueString(StorageControl.SerialNumbersContols[j], val);
				}

				SetValueString(StorageControl.cIscsiCapacity, val);

				SetValueString(StorageControl.cIscsiNrLuns, val);
				SetAlwaysDisabled(StorageControl.cIscsiNrLuns, true);

				SetValueString(StorageControl.cIscsiLunsNr, val);
				SetAlwaysDisabled(StorageControl.cIscsiLunsNr, true);


				SetValueString(StorageControl.cIscsiCapLuns, val);
				SetAlwaysDisabled(StorageControl.cIscsiCapLuns, true);

				SetValueString(StorageControl.cIscsiTSpares, val);
				SetAlwaysDisabled(StorageControl.cIscsiTSpares, true);

				SetValueString(StorageControl.cIscsiASpares, val);
				SetAlwaysDisabled(StorageControl.cIscsiASpares, true);

				SetValueString(StorageControl.cIscsiInitProgress, val);
				SetAlwaysDisabled(StorageControl.cIscsiInitProgress, true);

				SetValueString(StorageControl.cIscsiInitProgress, val);

				SetAlwaysDisabled(StorageControl.cRaidDP, true);

				SetValueString(StorageControl.cIscsiInfo, val);
				SetAlwaysDisabled(StorageControl.cIscsiInfo, true);

                Logger.Log("StorageResourceView", "Error accessing iSCSI system. Wrong password.");

                // MessageBox.Show is modal but still pumps messages, so queued data events can run
                // meanwhile. The flag lets only the first of them show a box.
                if (!m_AccessMessageBoxVisible)
                {
                    m_AccessMessageBoxVisible = true;
                    var msg = tr("The iSCSI system cannot be accessed.\nPlease check your configuration password and iSCSI type and retry.");
                    MessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    m_AccessMessageBoxVisible = false;
                }
            }
		}

		/// <summary>
		/// Marks the LUN, spare and RAID inputs always disabled, and the four action buttons too
		/// when requested. Controls absent from the layout are skipped.
		/// </summary>
		private void disableStorageGUI(bool disableButtons)
		{
			StorageControl[] disableControlCids = new[]
			{
				StorageControl.cIscsiNrLuns, 
				StorageControl.cIscsiCapLuns, 
				StorageControl.cIscsiLunsNr,
                StorageControl.cIscsiTSpares,
                StorageControl.cIscsiASpares,
                StorageControl.cRaidDP
			};
			foreach (StorageControl cid in disableControlCids)
			{
				IDynControl ctrl = GetControlAsType<IDynControl>(cid);
				if(ctrl != null)
				{
					ctrl.AlwaysDisabled = true;
				}
			}

            if (disableButtons)
            {
                SetAlwaysDisabled(StorageControl.cIscsiDeleteLuns, true);
                SetAlwaysDisabled(StorageControl.cIscsiInitLuns, true);
                SetAlwaysDisabled(StorageControl.cIscsiHardReset, true);
                SetAlwaysDisabled(StorageControl.cSave, true);
            }
        }

		/// <summary>
		/// Without a dataset everything is disabled. An ESeries config with an ESeries dataset is
		/// enabled in detail when its storage system is known, and disabled otherwise. Any other
		/// combination only enables the LUN-count input.
		/// </summary>
		private void EnableBaseConfigGUI(IIscsiConfig conf, IscsiStorageLogicalDrive dataset, bool loadValue)
		{
			if (dataset == null)
			{
				disableStorageGUI(true);
				return;
			}

			ESeriesConfig iscsi2 = conf as ESeriesConfig;
			ESeriesStorageLogicalDrive iscsi2Dataset = dataset as ESeriesStorageLogicalDrive;
			if (iscsi2 != null && iscsi2Dataset != null)
			{
                if (null != iscsi2Dataset.ESeriesIscsiStorageSystem)
                {
                    enableESeriesGUI(loadValue, iscsi2Dataset);
                }
                else
                {
                    disableStorageGUI(true);
                }
                return;
			}

			SetAlwaysDisabled(StorageControl.cIscsiNrLuns, false);
		}

		/// <summary>
		/// Hard reset is enabled first and may be disabled again at the end. The RAID selector is
		/// enabled only when the array reports RaidAll or Unsupported, and it is left alone during
		/// loads. Without the LUN-capacity control the method stops early, leaving the other
		/// buttons as they were.
		/// </summary>
		private void enableESeriesGUI(bool loadValue, ESeriesStorageLogicalDrive iscsi2Dataset)
		{
			if (iscsi2Dataset.ESeriesIscsiStorageSystem == null)
			{
				return;
			}
			SetAlwaysDisabled(StorageControl.cIscsiHardReset, false);

            if (CheckIfControlExists(StorageControl.cRaidDP) && !loadValue)
            {
                SetAlwaysDisabled(StorageControl.cRaidDP, !(iscsi2Dataset.ESeriesIscsiStorageSystem.RaidState == RaidState.RaidAll || iscsi2Dataset.ESeriesIscsiStorageSystem.RaidState == RaidState.Unsupported));
            }

            if (!CheckIfControlExists(StorageControl.cIscsiCapLuns))
            {
                return;
            }
            SetAlwaysDisabled(StorageControl.cIscsiCapLuns, false);

			// Unreadable fields count as 0 here, through GetValueStringAsInt.
			uint newLunSize = (uint)GetValueStringAsInt(StorageControl.cIscsiCapLuns);
			int spares = CheckIfControlExists(StorageControl.cIscsiTSpares) ? GetValueStringAsInt(StorageControl.cIscsiTSpares) : 0;
			int luns = GetValueStringAsInt(StorageControl.cIscsiLunsNr);
            
			IDynControl sparesCtrl = GetControlAsType<IDynControl>(StorageControl.cIscsiTSpares);
			if (sparesCtrl != null)
			{
				sparesCtrl.ClearStatus(ControlStatus.Any);
			}

			SetAlwaysDisabled(StorageControl.cIscsiTSpares, (iscsi2Dataset.MaximumNumberOfSpares <= 0));
			SetAlwaysDisabled(StorageControl.cIscsiASpares, false);

            var storage = iscsi2Dataset.ESeriesIscsiStorageSystem;
            string sIp = iscsi2Dataset.Device.getIp();
            bool isStorageConfigurable = (null != storage) && storage.IsConfigurable;
            // A setup counts as running when a clear thread's key matches the drive's IP as IP1 or
            // IP2. The ToArray snapshot is taken before filtering.
            bool isSetupRunning = Ixdalin.StoreManagerUI.ESeriesConfig.ClearThreads.ToArray().Where(kvp => kvp.Key.IP1 == sIp || kvp.Key.IP2 == sIp).Count() > 0;

			// Stays -1 when no simulation runs or the simulation returns nothing.
			int possibleLuns = -1;
            if (!isStorageConfigurable || isSetupRunning)
			{
                disableStorageGUI(false);
                if (isSetupRunning)
                {
                    GetControlAsType<IDynControl>(StorageControl.cIscsiCapacity).SetStatus(ControlStatus.Warning, tr("Setup is already running. Please try again later."));
                }
			}
			else
			{
                RaidState state = GetCheckBoxRaidState(StorageControl.cRaidDP);
                if (state == RaidState.RaidDiskPool)
                {
                    SetAlwaysDisabled(StorageControl.cIscsiTSpares, true);
                    SetAlwaysDisabled(StorageControl.cIscsiASpares, true);
                }

                // The LUN size is multiplied by 1024, so 2000 becomes 2048000. Spares are read
                // from the control directly, giving 0 when it is absent.
                SetupSettings settings = new SetupSettings((int)state, newLunSize * 1024, (uint)GetValueStringAsInt(StorageControl.cIscsiTSpares));
                ISimulatedStorage afterSetup;
                storage.SimulateSetup(settings, out afterSetup);
                if (null != afterSetup)
                {
                    possibleLuns = (int)afterSetup.ResultingNrLuns;
                }
			}
			// Init-LUN is enabled only for a configurable array with no setup running, and then
			// either when the LUN field reads 0 or when the simulation yields at least one LUN.
			// For example, luns 4 with possibleLuns -1 stays disabled.
			SetAlwaysDisabled(StorageControl.cIscsiInitLuns, !isStorageConfigurable || isSetupRunning || (luns != 0 && !(possibleLuns > 0)));
			SetAlwaysDisabled(StorageControl.cIscsiDeleteLuns, isSetupRunning);
			SetAlwaysDisabled(StorageControl.cIscsiHardReset, isSetupRunning);
		}

		public void SetAlwaysDisabled(StorageControl control, bool disabled)
		{
			IDynControl control_t = GetControlAsType<IDynControl>(control);
			if (control_t != null)
			{
				control_t.AlwaysDisabled = disabled;
			}
		}
		/// <summary>
		/// Marshals the status onto the parent's Sync invoker. SaveValues also calls it directly
		/// with a null sender to finish a save.
		/// </summary>
		public void IIscsiConfig_StatusChanged(object sender, StatusType status)
		{
			Info.IDynParentControl.Sync.BeginInvoke(new Action<StatusType>(SetSaveStatusFinished), new object[]
			{
				status
			});
		}

		/// <summary>
		/// Sets the Saving state, or Error when the page is unusable. The LUN count comes from
		/// iscsiNrLuns, or from iscsiCapLuns when that is empty. It then validates with user
		/// messages, checks the minimum LUN count and asks for confirmation. On Yes, a setup dialog
		/// is started while the main window stays disabled until the dialog closes. On No, the save
		/// finishes successfully.
		/// </summary>
		public override void SaveValues()
		{
			SetState(ControlState.Saving);
			if (!IsStateValid())
			{
                SetState(ControlState.Error);
				return;
			}
			IDynControl dynControl_NrLuns = GetSlave("iscsiNrLuns");
			IDynControl dynControl_CapLuns = GetSlave("iscsiCapLuns");
			String val = dynControl_NrLuns.ValueString;
			if (String.IsNullOrEmpty(val))
			{
				val = dynControl_CapLuns.ValueString;
			}


			if (this.m_validator.IscsiNodeData != null)
			{
                if (IscsiStorageLogicalDrive == null)
                {
                    // Without a dataset from a finished capacity request, the setup cannot be
                    // parameterised, so the save ends as an error.
                    MessageBox.Show(tr("Configuration is not possible while requesting basic information.\nPlease retry later."));
                    SetSaveStatusFinished(StatusType.Error);
                    return;
                }

                if (!this.m_validator.baseConfigValuesValid(true, IscsiStorageLogicalDrive))
				{
					IIscsiConfig_StatusChanged(null, StatusType.Error);
					return;
				}

				string nrLunsString = val;
				// Spaces are stripped before parsing, so "1 2" reads 12. Parse errors leave 0,
				// which then fails the minimum check when that minimum is above 0.
				nrLunsString = nrLunsString.Replace(" ", "");
				int luns = 0;
				try
				{
					luns = Convert.ToInt32(nrLunsString, 10);
				}
				catch
				{
				}
				RaidState raid = GetCheckBoxRaidState(StorageControl.cRaidDP);
				int spares = 0;
				if (CheckIfControlExists(StorageControl.cIscsiTSpares))
				{
					spares = GetValueStringAsInt(StorageControl.cIscsiTSpares);
				}
				
				int min = this.IscsiStorageLogicalDrive.getMinNumberOfLuns();
				if (luns < min)
				{
					MessageBox.Show((String.Format(tr("Invalid number of LUNs. The minimum entry is {0}."), min)), tr("Error"));
					IIscsiConfig_StatusChanged(null, StatusType.Error);
					return;
				}
				DialogResult btnResult = DialogResult.Yes;

				string text = "";
				string caption = "";
				IIscsiConfig instance = this.m_validator.IscsiConfig;
				if (instance is ESeriesConfig)
				{
					text = tr("Basic configuration will use the following configuration:") + "\n";
					// Unsupported adds no RAID text to the confirmation.
					switch (raid)
					{
						case RaidState.Raid5:
							text += "RAID 5";
							break;
						case RaidState.Raid6:
							text += "RAID 6 (reliability focused)";
							break;
						case RaidState.RaidDiskPool:
							text += "DDP";
							break;
					}
					text += "\n\n";
					text += tr("The 'RAID type' parameter will be made unavailable when you store these settings. RAID reconfiguration will then only be possible using the NetApp management tools or by destroying the current configuration.");
					text = text + "\n\n" + tr("Do you really want to proceed with the basic configuration of the iSCSI system?"); 
					caption = tr("Information");
				}
				else
				{
					text = tr("Do you really want to proceed with the basic configuration of the iSCSI system?") + "\n\n" + tr("All data the iSCSI system contains will be overwritten.");
					caption = tr("Warning");
				}
				btnResult = MessageBox.Show(text, caption, MessageBoxButtons.YesNo);

				if (btnResult == DialogResult.Yes)
				{
					if (!(instance is ESeriesConfig))
					{
                        // For configs other than ESeries, targets of the node IP are deleted in
                        // the current database before setup.
                        TargetUtil.DeleteTargets(m_validator.IscsiNodeData.IscsiDbInfo.ip, m_currentDatabaseID);
					}
					if (instance != null)
					{
						// The RAID state is passed by its numeric value.
						StorageResourceBaseConfigOutput basicStorageConfig = new StorageResourceBaseConfigOutput(instance, luns, Convert.ToInt16(raid), spares, this.m_validator);
						basicStorageConfig.Disposed += new EventHandler(BaseSetupOutput_Disposed);
						instance.AddSteps(basicStorageConfig);
						if (GlobalState.Instance != null && GlobalState.Instance.MainWindow != null)
						{
							GlobalState.Instance.MainWindow.Enabled = false;
						}
						try
						{
							// Remove-then-add keeps a single StatusChanged subscription.
							// DataChanged is removed and not re-added here; the next capacity load
							// subscribes it again.
							instance.StatusChanged -= new StatusMessageHandler(IIscsiConfig_StatusChanged);
						}
						catch (Exception)
						{
						}
						try
						{
							instance.DataChanged -= new DataChangedHandler(IIscsiConfig_DataChanged);
						}
						catch (Exception)
						{
						}
						instance.StatusChanged += new StatusMessageHandler(IIscsiConfig_StatusChanged);
						basicStorageConfig.Show();
					}
					// Clearing the dataset makes a new save wait for fresh capacity data.
					IscsiStorageLogicalDrive = null;
					return;
				}
				// Declining still finishes the save, and SetSaveStatusFinished raises ValueSaved.
				IIscsiConfig_StatusChanged(null, StatusType.Finished);
			}
		}

		/// <summary>
		/// Error results end the save silently. Any other status raises ValueSaved.
		/// </summary>
		private void SetSaveStatusFinished(StatusType status)
        {
			if (status != StatusType.Error)
			{
				SendEventValueSaved();
            }
		}

        private delegate void IIscsiConfig_DataChangedDelegate(object sender, string controlId, ValueOptions options, ValueType type, object dataSet);

        private delegate void IIscsiConfig_StatusChangedDelegate(object sender, StatusType status);
    }
}
