/*
 * Binds a dynamic-layout form to certificate key stores (smart card, PKCS12 file, personal store):
 * each registered control is found by a string key, and Get(key) computes its value or value map
 * from the currently selected store. SetValuesForRegistredControls pushes those values into the
 * controls in a fixed order and then recomputes which controls are visible. OnValueChanged reacts
 * to user edits, mostly by refreshing again with the edited keys excluded so the user's choice is
 * not overwritten. The selected location lives in m_lastKeyLocation and import/create behaviour
 * comes from OperationMode flags set through layout attributes. User choices are remembered across
 * instances in the static s_valuesByKeys unless useAppConfig routes loading and saving through
 * AppConfigInfo, and store events and background tasks hand UI work back through Info.Sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
	/// <summary>
	/// The manager has no control of its own; it works through slave controls registered under
	/// string keys, where keys of the form "index.Field" (for example "0.Name") describe one row
	/// per key in the current store.
	/// </summary>
	public class KeyStoreCM : DynControlManager<object>
	{
        /// <summary>
        /// Applied only inside GetKeys(bool), so it shapes the public key list, Delete All, the
        /// per-row values and the row indices used by View and Delete; Get(key) and
        /// GetCertificateFromKey read store.GetKeys() directly and are not filtered by it.
        /// </summary>
        public Func<Dictionary<string, CngKeyData>, Dictionary<string, CngKeyData>> FilterKeys;

		/// <summary>
		/// Trigger event if the Location radio button value was changed evaluate toggleHandler attribute
		/// </summary>
		public event Action locationChanged = null;

        /// <summary>
        /// Trigger event if the target (path or smart card) was changed
        /// </summary>
        public event Action targetChanged = null;

        /// <summary>
        /// Trigger event if the certificate was changed evaluate toggleHandler attribute
        /// </summary>
        public event Action certificateChanged = null;

        /// <summary>
        /// Trigger event if the key parameters were changed
        /// </summary>
        public event Action paramsChanged = null;

        /// <summary>
        /// Enabled the use and popular of <see cref="s_valuesByKeys"/> when new instance of KeyStoreCM is created.
        /// This is a static dictionary that cache the values selected by users.
        /// </summary>
        protected virtual bool CacheEnabled
        {
            // Derived classes can return false to stop OnValueChanged from writing into the shared
            // static cache; reading from the cache in Get is not affected by this switch.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Set by RegisterControl when a control is registered under ValidFrom or ValidUntil and
        /// cleared by DeregisterControl; while null, ValidFrom and ValidUntil fall back to the
        /// current UTC time and one year later.
        /// </summary>
        public DynLayout.IDynDateTimePicker DC_validFrom;
        public DynLayout.IDynDateTimePicker DC_validUntil;

        Store m_store = null;
		/// <summary>
		/// Opens the shared store lazily on first access and subscribes to its list events at that
		/// moment; Dispose unsubscribes and closes it only if this getter has run, so an instance
		/// that never touched Store closes nothing.
		/// </summary>
		Store Store {
			get
			{
				if (m_store == null)
				{
					m_store = Store.Instance;
					m_store.storeListChanged += OnStoreListChanged;
					m_store.keyListChanged += OnStoreKeyListChanged;
					m_store.Open();
				}
				return m_store; 
			}
		}

        /// <summary>
        /// Resolved again on every access from the current location and target, so it follows the
        /// Location, Path and SmartCard controls. Location value 0 (written when the action type is
        /// disabled or set to manual) and Unknown both yield the dummy store.
        /// </summary>
        public KeyStore CurrentKeyStore
        {
            get
            {
                Store.KeyLocation location;
                string target = GetTarget(out location);
                if (location == Store.KeyLocation.Unknown || location == 0)
                {
                    return Britetec.VidosLite.ConfigManager.Certificates.Store.DummyStore;
                }
                string passwordPrompt = null;
                // A password prompt is passed only for PKCS12 files in SignByCA mode;
                // GetCurrentKeyStore never passes one.
                if (location == Store.KeyLocation.File && m_operationMode == OperationMode.SignByCA)
                {
                    passwordPrompt = tr("Please enter the PKCS12 file password:");
                }
                return Store.GetStore(location, target, false, passwordPrompt);
            }
        }

        public bool IsFileKeyStore
        {
            get
            {
                Store.KeyLocation location;
                string target = GetTarget(out location);
                return location == Store.KeyLocation.File;
            }
        }

        public override bool IsValueChanged
        {
            get
            {
                // Outside app-config mode the manager never reports pending changes, matching
                // SaveValues, which only writes anything when useAppConfig is set.
                if (!m_useAppConfig)
                {
                    return false;
                }
                return base.IsValueChanged;
            }
            set
            {
                base.IsValueChanged = value;
            }
        }

        private DateTime ValidFrom
        {
            get
            {
                if (DC_validFrom != null)
                {
                    return DC_validFrom.Value;
                }
                return DateTime.UtcNow;
            }
        }

        private DateTime ValidUntil
        {
            get
            {
                if (DC_validUntil != null)
                {
                    return DC_validUntil.Value;
                }
                return DateTime.UtcNow.AddDays(365);
            }
        }

		#region AttributeValues

		/// <summary>
		/// Valuemap used for Location Radio control
		/// 
		/// Ex.
		/// if valuemapEditable is set,
		/// 
		///    <actionType control="DynRadioUnclickBtn">
		///        <valuemap>
		///            <item value="2" label="Create"/>
		///            <item value="4" label="Manual selection"/>
		///        </valuemap>
		///    </actionType>
		///    String CreateValueMap = "2";
		///    String locationValueMap = this.valuemapEditable;
		///    
		/// if valuemapReadOnly is set.
		///    <actionType control="DynRadioUnclickBtn">
		///        <valuemap>
		///            <item value="1" label="Import"/>
		///            <item value="4" label="Manual selection"/>
		///        </valuemap>
		///    </actionType>
		///    String CreateValueMap = "";
		///    String locationValueMap = this.valuemapReadOnly;
		/// 
		/// </summary>
		private string m_valuemapEditable = "1=Smart card|3=File (p12, pfx)|4=Personal Certificate Store";
		/// <summary>
		/// Extra location items appended after m_valuemapEditable in Import task mode; empty means
		/// nothing is appended.
		/// </summary>
		private string m_valuemapReadOnly = string.Empty;
		/// <summary>
		/// Controls whether Subject_ fields other than Subject_CN may be shown; set through the
		/// subjectDetailsVisible attribute.
		/// </summary>
		private bool m_subjectDetailsVisible = true;
        /// <summary>
        /// int.MaxValue means no upper limit until a maxRSAbits attribute is set; a value of 0
        /// (also the result of an unparsable attribute) disables the upper check in Get(KeyTypes).
        /// </summary>
        private int m_maxRSAbits = int.MaxValue;

        #endregion

        /// <summary>
        /// Combination of OperationMode flags; SetAttribute only ORs flags into it, while the Mode
        /// setter replaces it completely and refreshes all controls except Location, Path and
        /// SmartCard.
        /// </summary>
        private OperationMode m_operationMode = OperationMode.None;
		/// <summary>
		/// Modus used to create new key or to import key/certificate
		/// </summary>
		public OperationMode Mode
		{
			get { return m_operationMode; }
			set 
			{
				m_operationMode = value;
				SetValuesForRegistredControls("Location", "Path", "SmartCard");
			}
		}

        public KeyStoreCM() : base()
		{
            // Gives the base class a plain object as its control value, since all real UI is
            // reached through the registered slave controls.
            m_control = new object();
        }

		/// <summary>
		/// Get the selected Key
		/// </summary>
		public X509Certificate2 GetCertificateFromKey(string keyID)
		{
			if (String.IsNullOrEmpty(keyID)) return null;

			X509Certificate2 cert = null;

			var store = GetCurrentKeyStore(out Store.KeyLocation currentLocation, out string target, false);
			var keys = store.GetKeys();
			foreach (var keyvp in keys.Where(k=> k.Value.Certificate != null))
            {
                if (String.IsNullOrEmpty(keyID) || keyvp.Key == keyID)
                {
                    cert = keyvp.Value.Certificate;
                    break;
                }
            }
			return cert;
		}

		/// <summary>
		/// Holds the common name of a key being created, and null otherwise. While set,
		/// NewCertRequest is true, GenKey is disabled, the Certificate control is hidden, and
		/// TokenKeys/GetKeyValue add an extra "Creating key for ..." row.
		/// </summary>
		protected string m_creating = null;
		/// <summary>
		/// Create self signed certificate
		/// </summary>
        /// <param name="from">Valid from as UTC</param>
        /// <param name="to">Valid to as UTC</param>
		public X509Certificate2 CreateSelfSignedCertificate(IControlManager cm, DateTime from, DateTime to, string password, bool isCA)
		{
			// m_creating is set before the task starts so refreshes during creation already show
			// the pending row.
			m_creating = GetSlave("Subject_CN").ValueString;
            Task<X509Certificate2> t = KeyStoreGUI.CreateSelfSignedCertificate(cm, 
                                                                            CurrentKeyStore,
                                                                            GetSlave("KeyType").ValueString,
																			from,
																			to,
																			password,
                                                                            isCA,
                                                                            CngKeyUsages.Signing);
			// The window blocks until creation finishes. A failure in the task is rethrown from
			// Wait as an AggregateException, and m_creating is cleared in either case.
			try
			{
				t.Wait();
			}
			finally
			{
				m_creating = null;
			}
			// Wait has completed successfully at this point, so Result returns the certificate
			// without blocking again.
			return t.Result;
		}
		
		/// <summary>
		/// Must be paired with UnLockUpdate, which takes the same branch: the tab control's window
		/// lock when the parent has a tab control, otherwise suspending the parent control's
		/// layout.
		/// </summary>
		protected void LockUpdate()
		{
			if (this.Info.IDynParentControl != null && this.Info.IDynParentControl.DynTabControl != null)
			{
				this.Info.IDynParentControl.DynTabControl.LockWindowUpdate();
			}
			else
			{
				if (ParentControl != null && ParentControl.Control != null)
				{
					ParentControl.Control.SuspendLayout();
				}
			}
		}
		
		protected void UnLockUpdate()
		{
			if (this.Info.IDynParentControl != null && this.Info.IDynParentControl.DynTabControl != null)
			{
				this.Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
			}
			else
			{
				if (ParentControl != null && ParentControl.Control != null)
				{
					ParentControl.Control.ResumeLayout();
				}
			}
		}

		/// <summary>
		/// Enabling selects the personal store, disabling writes "0", and the same string is stored
		/// in m_lastKeyLocation so KeyLocation changes at once. A disabled ActionType makes
		/// TaskMode return 0, and the refresh skips Location and ActionType so the values just
		/// written survive.
		/// </summary>
		public void SetValues(bool enabled)
		{
			m_lastKeyLocation = GetSlave("Location").ValueString = (enabled ? (int)Store.KeyLocation.SoftKeyStore : 0).ToString();
            var dic = GetSlave("ActionType");
            dic.AlwaysDisabled = !enabled;
            dic.Visible = enabled;
            GetSlave("Location").SetAttribute("valuemap", Get("Locations").ToString());
            SetValuesForRegistredControls("Location", "ActionType");
		}
        /// <summary>
        /// Holds the location as a numeric string; KeyLocation parses it. "-1" is the value until
        /// Get("Location"), SetValues or a Location change writes a real one.
        /// </summary>
        string m_lastKeyLocation = "-1";
		/// <summary>
		/// Skips null and excluded keys. The value map is applied before the value so the new value
		/// is set against the refreshed item list; an empty map from Get is not applied, and the
		/// value is only written when Get returns non-null.
		/// </summary>
		private void SetControlValue(IDynControl iDynControlReg, params string[] excludeList)
		{
			if (iDynControlReg == null)
				return;
			string key = GetKey(iDynControlReg);

			if (excludeList != null && excludeList.Contains(key))
				return;

			string vm = ValueMapAttribute(iDynControlReg);
			object o = Get(vm);
			if (o != null && !String.IsNullOrEmpty(o.ToString()) && !string.IsNullOrEmpty(vm))
			{
				iDynControlReg.SetAttribute("valuemap", o.ToString());
			}
			o = Get(key);
			if (o != null)
			{
				iDynControlReg.ValueString = o.ToString();
			}
		}

        /// <summary>
        /// Without a certificate, the upload row is shown and enabled only in Create task mode and
        /// no message appears. With one, the issuer lookup runs on a worker task and the result is
        /// marshalled back through the overload below.
        /// </summary>
        private void UpdateCertificateInfo(X509Certificate2 cert, bool toShort)
        {
            if(cert == null)
            {
                var b = TaskMode == TaskModeEnum.Create;
                UpdateCertificateInfo(null, b, b);
                return;
            }
            Task.Run(() =>
            {
                // Example: a certificate is present, toShort is false, the mode is SignByCA and no
                // issuer is found: the message becomes "CA Certificate not found." and the upload
                // row is hidden and disabled. In SelfSigned mode uploadEnable stays false, so the
                // row is hidden even without a message.
                var message = toShort ? tr("Common name to short.") : string.Empty;
                var uploadEnable = false;
                if (cert != null && !this.m_operationMode.HasFlag(OperationMode.SelfSigned))
                {
                    if (DynLayout.SpecialControls.ConfAdvUserManagement2.GetIssuerCert(cert) != null)
                    {
                        uploadEnable = true;
                    }
                    else
                    {
                        if (message.Length > 0) { message += " "; }
                        message += tr("CA Certificate not found.");
                    }
                }
                UpdateCertificateInfo(message, cert != null && !toShort && uploadEnable, cert != null && !toShort && uploadEnable);
            });
        }

        /// <summary>
        /// Runs on the UI thread through Info.Sync; controls in Freeze state are left untouched,
        /// the info line is hidden when the message is empty, and the upload control's value is the
        /// bool text "True" or "False".
        /// </summary>
        private void UpdateCertificateInfo(string message, bool uploadVisible, bool uploadEnabled)
        {
            Info.Sync.BeginInvoke(new Action(() => {
                var info = GetSlave("CertificateIssuerInfo");
                var upload = GetSlave("UploadIssuer");
                if (message == null) { message = string.Empty; }
                if (info.State != ControlState.Freeze)
                {
                    info.SetAttribute("msg", message);
                    info.Visible = !string.IsNullOrEmpty(message);
                }
                if (upload.State != ControlState.Freeze)
                {
                    upload.ValueString = uploadEnabled.ToString();
                    upload.AlwaysDisabled = !uploadEnabled;
                    upload.Visible = uploadVisible;
                }
            }));

        }

        /// <summary>
        /// SignByCA counts as create mode only while MicroCA is configured; SelfSigned always does.
        /// </summary>
        protected bool IsCreateMode { get { return this.Mode.HasFlag(OperationMode.SelfSigned) || ((this.Mode.HasFlag(OperationMode.SignByCA) && MicroCA.IsCAConfigured)); } }

        protected bool IsImportMode { get { return this.Mode.HasFlag(OperationMode.ImportCA) || this.Mode.HasFlag(OperationMode.ImportCASigned) || this.Mode.HasFlag(OperationMode.ImportSelfSigned); } }

        /// <summary>
        /// The numeric values 1, 2 and 4 match the strings KeyImport, KeyCreate and KeyManual and
        /// are the values the ActionType control holds.
        /// </summary>
        internal enum TaskModeEnum
        {
            Import = 1,
            Create = 2,
            Manual = 4,
        }

        /// <summary>
        /// Without a real ActionType control the result comes from the mode flags and may combine
        /// both, e.g. ImportCA|SelfSigned gives Import|Create (3), which equals neither single
        /// value, so the Import and Create branches in SetValuesForRegistredControls are skipped.
        /// With a real control its value replaces the flags, and a disabled or unparsable control
        /// gives 0.
        /// </summary>
        internal TaskModeEnum TaskMode
        {
            get
            {
                TaskModeEnum e = 0;
                if (m_operationMode.HasFlag(OperationMode.ImportCA) || m_operationMode.HasFlag(OperationMode.ImportCASigned) || m_operationMode.HasFlag(OperationMode.ImportSelfSigned)) { e |= TaskModeEnum.Import; }
                if (m_operationMode.HasFlag(OperationMode.SelfSigned) || m_operationMode.HasFlag(OperationMode.SignByCA)) { e |= TaskModeEnum.Create; }
                var control = GetSlave("ActionType");
				if (!(control is DummyDynControl))
				{
					if (control.AlwaysDisabled || !Enum.TryParse(control.ValueString, out e))
					{
						return 0;
					}
				}
                return e;
            }
        }

        protected bool NewCertRequest { get { return m_creating != null || TaskMode.HasFlag(TaskModeEnum.Create); } }

        /// <summary>
        /// Number of days added to now for the ValidUntil picker; read from app config with a
        /// default of 365.
        /// </summary>
        protected virtual int SignatureValidity { get { return AppConfigInfo.SignatureValidity; } }


        /// <summary>
        /// Full refresh. Values come first, in a fixed order, because Get("Location") updates
        /// m_lastKeyLocation and the Path and SmartCard values select the target that later keys
        /// such as Provider, KeyType and Certificate read from. Visibility is recomputed
        /// afterwards. Keys in excludeList keep their current value and, except Location, their
        /// visibility.
        /// </summary>
        protected virtual void SetValuesForRegistredControls(params string[] excludeList)
		{
			SuspendLayout();
            // Undoes the lock applied further down when a smart card is offline, once the store is
            // online again or a file location is chosen.
            if (!excludeList.Contains("Provider") && (CurrentKeyStore.Online || KeyLocation == Store.KeyLocation.File))
            {
				GetSlave("Provider").ClearStatus(ControlStatus.Any);
				GetSlave("KeyType").ClearStatus(ControlStatus.Any);
            }


			// GetSlave returns a DummyDynControl for keys with no registered control; those are
			// skipped here.
			s_controlsOrder.Select(key => GetSlave(key)).Where(c => !(c is DummyDynControl)).ToList().ForEach(c => { SetControlValue(c, excludeList); });
            // ActionType and the two date pickers are left out: ActionType is set by the user or
            // SetValues, and the pickers are reset explicitly below.
            foreach (var kvp in m_registeredControlsByKey.Where(kvp => !s_controlsOrder.Contains(kvp.Key)))
            {
                if (kvp.Key == KnownValues.ActionType) { continue; }
                if (kvp.Value == DC_validFrom || kvp.Value == DC_validUntil)
                {
                    continue;
                }
                SetControlValue(kvp.Value, excludeList);
            }

            var createModeEnabled = NewCertRequest;
            var keyStoreValid = KeyStoreValid();
            var task = TaskMode;
            var importMode = IsCreateMode || IsImportMode;
            // Manual selection never creates anything and treats the store as unusable, which
            // hides every control whose visibility depends on a valid store.
            if (TaskMode == TaskModeEnum.Manual)
            {
                keyStoreValid = false;
                createModeEnabled = false;
            }

			GetSlave(KnownValues.Location).Info.Label = createModeEnabled ? tr("Target") : tr("Source");
            // In create mode the path control becomes a save dialog with checking enabled;
            // otherwise it opens an existing file.
            GetSlave(KnownValues.Path).SetAttribute("mode", createModeEnabled ? "save" : "file");
            GetSlave(KnownValues.Path).SetAttribute("check", createModeEnabled ? "true" : "false");

            // The pickers are reset to local now and now plus SignatureValidity days on every
            // refresh, discarding earlier user edits.
            if (DC_validFrom != null) { DC_validFrom.Value = DateTime.Now; }
            if (DC_validUntil != null) { DC_validUntil.Value = DateTime.Now.AddDays(SignatureValidity); }
            // Read after the values above were written, so it reflects the certificate selection
            // just refreshed.
            X509Certificate2 oldCert = GetCertificateFromKey(GetSlave(KnownValues.Certificate).ValueString);

            var currentLocation = KeyLocation;
			SetRegistredAttributes(excludeList);

            foreach (var key in m_registeredControlsByKey.Keys)
            {
                bool visible = keyStoreValid;
                if (key == "ServiceCertCreate")
                    continue;
                if (key == KnownValues.Location)
                {
                    // Location is shown only in create or import mode with a real, non-manual task
                    // type, even when the store itself is invalid.
                    visible = (IsCreateMode || IsImportMode) && (TaskMode != TaskModeEnum.Manual && TaskMode != 0);
                }
                else if (excludeList.Contains(key))
                    continue;

                // Example: in create mode with subjectDetailsVisible false, Subject_O is hidden
                // while Subject_CN stays visible; in Manual task mode Subject_CN is forced visible
                // although createModeEnabled is false there.
                if (key.StartsWith("Subject_") || CreateNewCertificateKeys.Contains(key))
                {
                    visible &= createModeEnabled;
                    if (key == "Subject_CN")
                    {
                        if (TaskMode == TaskModeEnum.Manual)
                            visible = true;
                    }
                    else
                        visible &= m_subjectDetailsVisible;
                }
                if (key == KnownValues.SubjectCancel || key == KnownValues.SubjectCreate)
                {
                    visible = true;
                }
                if (key == KnownValues.ActionType)
                {
                    visible = !GetSlave(key).AlwaysDisabled;
                }
                GetSlave(key).Visible = visible;
                if (GetSlave(key).Control != null) GetSlave(key).Control.Visible = visible;
            }


            // Overrides whatever the loop above set for KeyType.
            GetSlave(KnownValues.KeyType).Visible = createModeEnabled;


            var showOldCert = !createModeEnabled 
                                && importMode 
                                && oldCert != null;

            // The existing-certificate picker needs import behaviour without a creation request,
            // no creation running, a valid online store and a non-empty selection.
            GetSlave(KnownValues.Certificate).Visible = !createModeEnabled 
                                                        && importMode 
                                                        && m_creating == null
                                                        && keyStoreValid 
                                                        && CurrentKeyStore.Online 
                                                        && !string.IsNullOrEmpty(GetSlave(KnownValues.Certificate).ValueString);
            GetSlave(KnownValues.CertificateValidFrom).Visible = showOldCert;
            GetSlave(KnownValues.CertificateValidUntil).Visible = showOldCert;

            // When creating with a configured MicroCA, the issuer row shows the CA's CN instead of
            // an existing certificate's issuer.
            if(createModeEnabled && MicroCA.IsCAConfigured && m_operationMode.HasFlag(OperationMode.SignByCA))
            {
                showOldCert = true;
                GetSlave(KnownValues.CertificateIssuer).ValueString = MicroCA.CertificateInfo.Subject["CN"];
            }
            GetSlave(KnownValues.CertificateIssuer).Visible = showOldCert;

            var file = currentLocation == Store.KeyLocation.File && importMode;
            GetSlave(KnownValues.Path).Visible = file;
            var smartCard = importMode && currentLocation == Store.KeyLocation.SmartCard;
            GetSlave(KnownValues.TableSmartCard).Visible = smartCard;
            GetSlave(KnownValues.SmartCard).Visible = smartCard;
            GetSlave(KnownValues.SmartCardTable).Visible = smartCard;
            GetSlave(KnownValues.DeleteALL).Visible = importMode & currentLocation == Store.KeyLocation.SoftKeyStore;
            if (!excludeList.Contains(KnownValues.Password))
            {
                // Shown only for a file target while a new certificate is requested.
                GetSlave(KnownValues.Password).Visible = file && createModeEnabled & importMode;
            }

            //Disable certificate generation controls if key store offline
            if (!CurrentKeyStore.Online && KeyLocation == Britetec.VidosLite.ConfigManager.Certificates.Store.KeyLocation.SmartCard)
            {
                string reason = tr("Target keystore not available");
                if (!excludeList.Contains("Provider"))
                {
                    GetSlave("Provider").LockControl(reason);
                    GetSlave("KeyType").LockControl(reason);
                }
            }

            SmartCardStore sst = CurrentKeyStore as SmartCardStore;
            bool IDPrime840Pin = sst != null && sst.CardATR == IDPrime840;
            // & and | bind tighter than &&, so this reads (importMode & IDPrime840Pin) &&
            // (!IsCreateMode | createModeEnabled): shown for the matching card in import or create
            // mode, unless create mode is active without a new certificate request.
            GetSlave("KeyPinCache").Visible = importMode & IDPrime840Pin && !IsCreateMode | createModeEnabled;
			GetSlave("KeyPinCache").AlwaysDisabled = !IDPrime840Pin;
            
            // For a valid store only a pure Import or Create task updates the info line; Import
            // passes Validate's "CN too short" result. For an invalid store outside create mode
            // the MicroCA message is shown.
            if (keyStoreValid)
            {
                if (task==TaskModeEnum.Import)
                    UpdateCertificateInfo(oldCert, Validate());
                else if(task==TaskModeEnum.Create)
                    UpdateCertificateInfo(null, true, true);
            }
            else
            {
                UpdateCertificateInfo(IsCreateMode ? null: tr("MicroCA not configured!"), false, false);
            }

            ResumeLayout();
        }

        /// <summary>
        /// Location 0 or Unknown is invalid, a smart card must be online, and a file counts as
        /// valid as soon as Path is non-empty; other locations are valid.
        /// </summary>
        protected virtual bool KeyStoreValid()
        {
            var keyStoreValid = KeyLocation != 0 && KeyLocation != Britetec.VidosLite.ConfigManager.Certificates.Store.KeyLocation.Unknown;
            if (KeyLocation == Britetec.VidosLite.ConfigManager.Certificates.Store.KeyLocation.SmartCard && !CurrentKeyStore.Online)
            {
                keyStoreValid = false;
            }
            else if (KeyLocation == Britetec.VidosLite.ConfigManager.Certificates.Store.KeyLocation.File)
            {
                keyStoreValid = !string.IsNullOrEmpty(GetSlave(KnownValues.Path).ValueString);
            }

            return keyStoreValid;
        }

        /// <summary>
        /// Besides returning whether the common name is too short, it enables GenKey and
        /// SubjectCreate. Example: a CN of "abcd" has length 4, so cnToShort is true, SubjectCreate
        /// is disabled and true is returned.
        /// </summary>
        public bool Validate()
        {
            bool cnToShort = false;
            var keyStoreValid = KeyStoreValid();
            GetSlave(KnownValues.GenKey).AlwaysDisabled = !keyStoreValid || m_creating != null;

            bool empty = !keyStoreValid;
            bool valid = true;
            string commonName = string.Empty;
            if (!empty)
            {
                string oldSelectedCert = GetSlave(KnownValues.Certificate).ValueString;
                // The placeholder values written by Get(Certificate) when nothing can be listed
                // are treated as no selection.
                if (oldSelectedCert == EmptyCache || oldSelectedCert == InvalidPass)
                    oldSelectedCert = string.Empty;

                commonName = GetSlave("Subject_CN").ValueString;
                if (IsCreateMode)
                {
                    // In create mode without a pending request, the CN checked is the simple name
                    // of the selected existing certificate, or empty if none is selected or found.
                    if (!NewCertRequest)
                    {
                        //If old cert selected get subject from old certificate
                        empty = false;
                        if (!string.IsNullOrEmpty(oldSelectedCert))
                        {
                            commonName = string.Empty;
                            var selectedCert = GetCertificateFromKey(oldSelectedCert);
                            if (selectedCert != null)
                            {
                                commonName = selectedCert.GetNameInfo(X509NameType.SimpleName, false);
                            }
                        }
                    }
                }
                else if(this.TaskMode == TaskModeEnum.Import)
                {
                    // In Import task mode the "common name" checked is the selected certificate's
                    // key name.
                    commonName = GetSlave(KnownValues.Certificate).ValueString;
                }
                

                // The password is only checked for file stores that are not online; an invalid
                // password marks the whole input invalid and shows a warning on the second
                // password box.
                if (KeyLocation == Store.KeyLocation.File && this.CurrentKeyStore != null && !CurrentKeyStore.Online)
                {
                    var c = GetSlave(KnownValues.Password);
                    var pass = c as DynPasswordEdit;
                    var passEdit = pass?.DControl;
                    if (!c.IsValidData())
                    {
                        valid = false;
                        passEdit.TextBoxPassword2.SetDisplayStatus(ControlStatus.Warning, tr("Valid password required"));
                    }
                    else
                    {
                        passEdit.TextBoxPassword2.SetDisplayStatus(ControlStatus.Default);
                    }
                }
            }
            else if(this.TaskMode == TaskModeEnum.Manual)
            {
                commonName = GetSlave("Subject_CN").ValueString;
            }

            cnToShort = commonName != null && commonName.Length < 5;

            // Any of an invalid password, an empty or null CN, or a CN under 5 characters disables
            // SubjectCreate.
            empty = (!valid || string.IsNullOrEmpty(commonName)) || cnToShort;
            GetSlave(KnownValues.SubjectCreate).AlwaysDisabled = empty;

            return cnToShort;

        }

		/// <summary>
		/// Scans every attribute registration and returns the key under which this control's
		/// "valuemap" attribute is registered, or null if it has none; that key is then passed to
		/// Get to build the map.
		/// </summary>
		private string ValueMapAttribute(IDynControl control)
		{
			foreach (KeyValuePair<string, List<AttributeInfo>> controlPair in m_registredAttibutesByKey)
			{
				foreach (AttributeInfo attributeInfo1 in controlPair.Value)
					if (attributeInfo1.TargetIDynControl == control && attributeInfo1.AttributeName == "valuemap")
						return controlPair.Key;
			}
			return null;
		}

		/// <summary>
		/// Hidden controls are not checked. The location rules run afterwards and replace the
		/// result: an offline smart card is always invalid, and for a file location only a
		/// non-empty Path decides.
		/// </summary>
		public override bool IsValidData()
		{
			bool valid = true;
			foreach (var iDynControl in m_registeredControlsByKey.Values)
			{
				if (iDynControl.Visible)
					if (!iDynControl.IsValidData())
					{
						valid = false;
						break;
					}
			}

            if (!CurrentKeyStore.Online && KeyLocation == Store.KeyLocation.SmartCard)
			{
				valid = false;
			}
			else if (KeyLocation == Store.KeyLocation.File)
			{
				valid = !string.IsNullOrEmpty(GetSlave("Path").ValueString);
			}
			return valid;
		}

		/// <summary>
		/// Every registered attribute receives Get(attributeKey) as text, except on targets whose
		/// own key is in excludeList; a null excludeList excludes nothing.
		/// </summary>
		protected void SetRegistredAttributes(params string[] excludeList)
		{
			foreach (KeyValuePair<string, List<AttributeInfo>> controlPair in m_registredAttibutesByKey)
			{
				foreach (AttributeInfo attributeInfo1 in controlPair.Value)
				{
					IDynControl control = attributeInfo1.TargetIDynControl;
					if (control != null)
					{
						string key = GetKey(control);
                        if (excludeList == null || !excludeList.Contains(key))
						    control.SetAttribute(attributeInfo1.AttributeName, Get(controlPair.Key).ToString());
					}
				}
			}
		}

		/// <summary>
		/// Caches the edited value first, then dispatches by key. Most branches refresh with the
		/// changed key excluded so its new value is not replaced by a computed default, then raise
		/// the matching event.
		/// </summary>
		protected override void OnValueChanged(IDynControl iDynControl)
		{
            bool sentvalue = false;
            string key = GetKey(iDynControl);
            if (!m_useAppConfig && CacheEnabled)
            {
                if (!s_valuesByKeys.ContainsKey(key))
                    s_valuesByKeys.Add(key, iDynControl.ValueString);
                else
                    s_valuesByKeys[key] = iDynControl.ValueString;
            }


			if (key == KnownValues.Location)

			{
				m_lastKeyLocation = iDynControl.ValueString;
				// Clearing happens after the Location value was cached above, so it drops that
				// entry too, along with selections made for the previous location.
				if (!m_useAppConfig) { s_valuesByKeys.Clear(); }
                SetValuesForRegistredControls("Location");
                if (locationChanged != null) { locationChanged(); }
                sentvalue = true;
			}
			if (key == KnownValues.DeleteALL)
			{
				// Cancel returns before the changed-flag handling at the end of this method.
				if (TopMostMessageBox.Show(
						"Do you really want to delete the ALL CngKeys?",
						"Delete CngKeys",
						MessageBoxButtons.OKCancel,
						MessageBoxIcon.Exclamation) == DialogResult.Cancel)
					return;

                // GetKeys(false) is filtered by FilterKeys, so only the keys that pass the filter
                // are deleted.
                var keys = GetKeys(false).Keys.ToList();
				foreach (var alias in GetKeys(false).Keys.ToList())
				{
                    RemoveKey(alias);
				}
			}

			if (key == KnownValues.Path)
			{
				SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard);
                if (targetChanged != null) { targetChanged(); }
                Validate();
                sentvalue = true;
			}

			if (key == KnownValues.SmartCard)
			{
				SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard);
                if (targetChanged != null) { targetChanged(); }
                sentvalue = true;
            }
            if (key == KnownValues.ActionType)
            {
                KeyStoreCM_indexValueChanged(iDynControl);
            }

			if (key == KnownValues.Certificate)
			{
				SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard, KnownValues.Certificate);
                certificateChanged?.Invoke();
			}

			if (key == KnownValues.Provider)
			{
				// The chosen provider is stored on the current key store before the refresh, and
				// Provider is excluded so the control keeps the user's choice.
				CurrentKeyStore.CurrentKSP = iDynControl.ValueString;
                SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard, KnownValues.Provider);
                if (paramsChanged != null) { paramsChanged(); }
                sentvalue = true;
            }
            if (key == KnownValues.KeyType || key == KnownValues.ValidFrom || key == KnownValues.ValidUntil)
            {
                if (paramsChanged != null) { paramsChanged(); }
                sentvalue = true;
            }

            if (key == "Subject_CN" || key == KnownValues.Password)
            {
                Validate();
            }

            // m_creating is set before the refresh so the UI shows the pending key;
            // OnKeyCreateionStarted may replace it during generation, and it is cleared and
            // refreshed again once GenerateAndSignKeyPair returns.
            if (GetKey(iDynControl) == KnownValues.GenKey)
			{
				m_creating = GetSlave("Subject_CN").ValueString;
                SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard, KnownValues.Provider);
                if (iDynControl.Control != null && iDynControl.Control.Parent != null)
                {
                    iDynControl.Control.Parent.Focus();
                }

                bool ok = KeyStoreGUI.GenerateAndSignKeyPair(this, CurrentKeyStore, OnKeyCreateionStarted);

				
				m_creating = null;
                SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard, KnownValues.Provider);
			}

            // Only location, target and parameter edits in app-config mode count as unsaved
            // changes; any other edit clears the control's own changed flag, e.g. picking a
            // certificate never marks the manager as changed.
            if (sentvalue && m_useAppConfig)
            {
                IsValueChanged = true;
            }
            else
            {
                iDynControl.IsValueChanged = false;
            }

		}

        /// <summary>
        /// Callback from GenerateAndSignKeyPair; records the common name being created and
        /// refreshes so the pending row appears.
        /// </summary>
        private void OnKeyCreateionStarted(string cn)
        {
            m_creating = cn;
            SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard, KnownValues.Provider);
        }

        private enum KeyEnumerationMode
        {
            SkipCA = 0,
            OnlyCA = 1,
            All = 2
        }

        /// <summary>
        /// Bit flags combined with OR: the three import flags narrow the certificates Get offers,
        /// SelfSigned and SignByCA select create behaviour.
        /// </summary>
        public enum OperationMode
        {
            None = 0,
            ImportCA = 1,
            ImportCASigned = 2,
            ImportSelfSigned = 4,
            SelfSigned = 8,
            SignByCA = 16
        }
        /// <summary>
        /// Returned for the Extensions key; the defaultExtension attribute replaces it.
        /// </summary>
        private string defaultExtension = "1.3.6.1.5.5.7.3.2";

        /// <summary>
        /// Set by the useAppConfig attribute; switches loading to AppConfigInfo during the Loading
        /// state, enables SaveValues writing, and disables the static value cache.
        /// </summary>
        bool m_useAppConfig = false;
        public class CertPair
        {
            public X509Certificate2 Cert;
            public X509Certificate2 CaCert;
        }
        /// <summary>
        /// Static cache of app-config values under the CA path. Only the five keys listed in Values
        /// are reported as found by TryGet, which limits what Get returns during loading and what
        /// SaveValues writes.
        /// </summary>
        internal sealed class AppConfigInfo
        {
            const string XPathCA = @"/config/ConfigManager/Certificates/CA/";

            static Dictionary<string, string> Values = new Dictionary<string, string>()
            {
                { "Location", string.Empty},
                { "SmartCard", string.Empty},
                { "CryptographicServiceProvider", string.Empty},
                { "KeyType", string.Empty},
                { "Path", string.Empty }
            };

            /// <summary>
            /// Reads Location from the config file on every access; the setter writes the enum's
            /// numeric value as text.
            /// </summary>
            public static Store.KeyLocation ModeAppConfig { get { return ParseKeyLocation(Get("Location", true)); } set { Config.SetValue(Config.ConfigFile.AppConfig, Path("Location"), ((int)value).ToString()); } }
            public static int SignatureValidity { get { return Config.GetInt32Value(Config.ConfigFile.AppConfig, Path("SignatureValidity"), 365); } }
            public static string PfxPath { get { return Get("Path", true); } }
            public static string Reader { get { return Get("SmartCard", true); } }
            public static string PKCS11Lib { get { return Get(pkcs11Lib, true); } }

            static string pkcs11Lib = "PKCS11Lib";

            /// <summary>
            /// Example: Path("Location") gives "/config/ConfigManager/Certificates/CA/Location".
            /// </summary>
            public static string Path(string key)
            {
                return XPathCA + key;
            }

            public static void Load()
            {
                // Keys are copied to a list because the dictionary is written while iterating.
                foreach (var key in Values.Keys.ToList())
                {
                    Values[key] = Config.AppConfig.Get(Path(key), string.Empty);
                }
            }

            public static bool TryGet(string key, out string value)
            {
                var found = Values.TryGetValue(key, out value);
                // The stored Path is hidden unless the configured location is a file;
                // ModeAppConfig re-reads the config for this check.
                if (key == "Path" && ModeAppConfig != Britetec.VidosLite.ConfigManager.Certificates.Store.KeyLocation.File)
                {
                    value = string.Empty;
                }

                return found;

            }

            /// <summary>
            /// With load set, the value is re-read from config and added to Values if missing. For
            /// a key absent from Values, TryGetValue sets o to null, so null is returned and
            /// GetInt32 yields 0.
            /// </summary>
            public static string Get(string key, bool load = false)
            {
                if (load)
                {
                    Values[key] = Config.AppConfig.Get(Path(key), string.Empty);
                }
                string o = string.Empty;
                Values.TryGetValue(key, out o);
                if (key == "Path" && ModeAppConfig != Britetec.VidosLite.ConfigManager.Certificates.Store.KeyLocation.File)
                {
                    o = string.Empty;
                }

                return o;
            }

            public static int GetInt32(string key)
            {
                string str = Get(key);
                int i = 0;
                int.TryParse(str, out i);
                return i;
            }

            /// <summary>
            /// The initial Unknown is always overwritten: text that is not an integer becomes -1,
            /// and any integer is cast without a range check, e.g. "3" becomes (KeyLocation)3 and
            /// "abc" becomes (KeyLocation)(-1).
            /// </summary>
            public static Store.KeyLocation ParseKeyLocation(string location)
            {
                Store.KeyLocation loc = Britetec.VidosLite.ConfigManager.Certificates.Store.KeyLocation.Unknown;
                int i = -1;
                if (!int.TryParse(location, out i))
                    i = -1;
                loc = (Store.KeyLocation)i;
                return loc;
            }
        }

        /// <summary>
        /// String keys of the layout controls; several places use the same strings as literals,
        /// e.g. "Subject_CN" and "ServiceCertCreate".
        /// </summary>
        public sealed class KnownValues
        {
            public const string Key = "Key";
            public const string Keys = "Keys";

            public const string KeyType = "KeyType";
            public const string KeyTypes = "KeyTypes";

            public const string SmartCard = "SmartCard";
            public const string TableSmartCard = "TableSmartCard";
            public const string SmartCards = "SmartCards";
            public const string SmartCardTable = "SmartCardTable";

            public const string Provider = "Provider";

            public const string KSPs = "KSPs";

			public const string ActionType = "ActionType";
			public const string ActionTypeMap = "ActionTypeMap";
			public const string TokenKeys = "TokenKeys";

            public const string ValidFrom = "ValidFrom";
            public const string ValidUntil = "ValidUntil";

            public const string Certificate = "Certificate";
            public const string Certificates = "Certificates";

            public const string CertificateIssuer = "CertificateIssuer";
            public const string CertificateValidFrom = "CertificateValidFrom";
            public const string CertificateValidUntil = "CertificateValidUntil";

            public const string CertificateIssuerInfo = "CertificateIssuerInfo";
            
            public const string UploadIssuer = "UploadIssuer";

            public const string ServiceGen = "ServiceCertCreate";
            public const string GenKey = "GenKey";

            public const string SubjectCreate = "SubjectCreate";
            public const string SubjectCancel = "SubjectCancel";

            public const string Location = "Location";
            public const string Locations = "Locations";
            public const string Path = "Path";
            public const string InfoLine = "InfoLine";
            public const string Password = "Password";
            public const string View = "View";
            public const string Delete = "Delete";
            public const string TableSubject = "TableSubject";
            public const string KeyPinCache = "KeyPinCache";
            public const string Extensions = "Extensions";
            public const string DeleteALL = "DeleteAll";

            public const string CSP = "CryptographicServiceProvider";
            
        }


		/// <summary>
		/// Follows m_lastKeyLocation, not the Location control's current text; that field is
		/// updated by SetValues, Location edits and Get("Location").
		/// </summary>
		public Store.KeyLocation KeyLocation
		{
			get { return AppConfigInfo.ParseKeyLocation(m_lastKeyLocation); }
		}

		public string KeyLocationName
		{
			get
			{
                var loc = KeyLocation;
                string name = string.Empty;
                // Locations without an entry in s_keyLocationNames give an empty name.
                if (!s_keyLocationNames.TryGetValue(loc, out name))
                {
                    name = string.Empty;
                }
                return name;
			}
		}

        /// <summary>
        /// Shared by every instance; Get returns a cached value before computing a default whenever
        /// useAppConfig is off.
        /// </summary>
        private static Dictionary<string, string> s_valuesByKeys = new Dictionary<string, string>();
        /// <summary>
        /// Refresh order used by SetValuesForRegistredControls: location first, then the target
        /// keys, then values read from the chosen store.
        /// </summary>
        private static List<string> s_controlsOrder = new List<string>()
        {
            
            "Location",
            "Path",
            "SmartCard",
            "Provider",
            "KeyType",
            "Certificate",
            "CertificateIssuer",
            "CertificateValidFrom",
            "CertificateValidUntil",
        };


        private static Dictionary<Store.KeyLocation, string> s_keyLocationNames = new Dictionary<Store.KeyLocation, string>()
			{   { Store.KeyLocation.File, tr("PKCS12 File") },
				{ Store.KeyLocation.SmartCard, tr("Smart Token") },
				{ Store.KeyLocation.SoftKeyStore, tr("Personal Certificate Store") }
			};

        /// <summary>
        /// Locations in which CreationAllowed permits creating keys.
        /// </summary>
        private static Store.KeyLocation[] EditableLocations = new Store.KeyLocation[]
        {
            Store.KeyLocation.SmartCard,
            Store.KeyLocation.File,
            Store.KeyLocation.SoftKeyStore,
            Store.KeyLocation.TPM
        };
      
        /// <summary>
        /// Relative file paths are placed under the personal folder, e.g. "ca.p12" becomes
        /// Config.GetPersonalPath() + "\ca.p12". During loading in app-config mode the MicroCA
        /// certificate location is used instead of Path. The local-machine store is reported as
        /// SoftKeyStore with the local-machine target, and other locations get an empty target.
        /// </summary>
        public string GetTarget(out Store.KeyLocation location)
        {
            location = KeyLocation;
            string target = string.Empty;
            switch (location)
            {
                case Store.KeyLocation.File:
                    if (m_useAppConfig && State == DynLayout.ControlState.Loading)
                    {
                        target = MicroCA.CertificateLocation;
                    }
                    else
                    {
                        target = GetSlave("Path").ValueString;
                        if (!string.IsNullOrEmpty(target) && !Path.IsPathRooted(target))
                        {
                            return Config.GetPersonalPath() + "\\" + target;
                        }
                    }
                    break;
                case Store.KeyLocation.SmartCard:
                    target = GetSlave(KnownValues.SmartCard).ValueString;
                    break;
                case Store.KeyLocation.SoftKeyStore:
                    target = SoftwareKeyStore.CurrentUser;
                    break;
                case Store.KeyLocation.LocalMachineSoftKeyStore:
                    location = Store.KeyLocation.SoftKeyStore;
                    target = SoftwareKeyStore.LocalMachine;
                    break;
            }
            return target;
        }

        /// <summary>
        /// The first assignment is replaced by GetTarget. With ignoreCAFile, a target equal to the
        /// configured PfxPath is swapped for MicroCA.CertificateLocation. No password prompt is
        /// passed, unlike CurrentKeyStore.
        /// </summary>
        private KeyStore GetCurrentKeyStore(out Store.KeyLocation location, out string target, bool ignoreCAFile)
        {
            location = KeyLocation;
            target = GetTarget(out location);
            if (ignoreCAFile && location == Store.KeyLocation.File && !string.IsNullOrEmpty(target) && target == AppConfigInfo.PfxPath)
            {
                target = MicroCA.CertificateLocation;
            }

            if (location == Store.KeyLocation.Unknown || location == 0)
            {
                return Britetec.VidosLite.ConfigManager.Certificates.Store.DummyStore;
            }

            return Store.GetStore(location, target, false);
        }

        /// <summary>
        /// The public list uses the CA-file swap; the private overload without it backs Delete All,
        /// the row values and the row indices, so both lists must come from the same overload to
        /// keep indices consistent.
        /// </summary>
        public Dictionary<string, CngKeyData> GetKeys()
        {
            return GetKeys(ignoreCAfile: true);
        }
        private Dictionary<string, CngKeyData> GetKeys(bool ignoreCAfile)
        {
            Store.KeyLocation location;
            string target;
            var store = GetCurrentKeyStore(out location, out target, ignoreCAfile);
            var keys = store.GetKeys();
            if(FilterKeys != null) { keys = FilterKeys.Invoke(keys); }
            return keys;
        }

        /// <summary>
        /// Collects the online smart-card targets, adding each with its card name to the value map
        /// when one is given. In app-config mode a configured reader that is not online is still
        /// appended, labelled with "[Offline]", so a saved selection stays in the list.
        /// </summary>
        private List<string> GetOnlineReaders(Store store, Store.KeyLocation location, ValueMapBuilder vmb = null)
        {
            var onlineTargets = new List<string>();
			var configuredReader = string.Empty;
			if (m_useAppConfig) { AppConfigInfo.TryGet("SmartCard", out configuredReader); }
			bool foundConfiguredReader = false;
            foreach (var target in Store.GetTargets(location))
            {
                var trgStore = Store.GetStore(location, target, false);
                if (trgStore.Online)
                {
                    var readerKeystore = trgStore as SmartCardStore;
                    if (readerKeystore != null)
                    {
                        onlineTargets.Add(target);
						if (!string.IsNullOrEmpty(target) && configuredReader == target) { foundConfiguredReader = true; }
						if (vmb != null)
						{
							vmb.AddItem(target, readerKeystore.CardName);
						}
					}
                }
            }
            if (!foundConfiguredReader && !string.IsNullOrEmpty(configuredReader))
            {
                onlineTargets.Add(configuredReader);
                if (vmb != null)
                {
                    vmb.AddItem(configuredReader, string.Format(tr("{0} [Offline]"), configuredReader));
                }
            }
            return onlineTargets;
        }

        /// <summary>
        /// CA is only set from a basic-constraints extension, so whenever it is true the extension
        /// count is non-zero. The result is therefore true only when the certificate is marked as a
        /// CA and also has a key usage extension with KeyCertSign.
        /// </summary>
        public static bool IsCA(X509Certificate2 cert)
        {
            bool noFlags = cert.Extensions.Count == 0;
            bool CA = false;
            var extensionsList = cert.Extensions.GetEnumerator();
            while (extensionsList.MoveNext())
            {
                var extension = extensionsList.Current;
                if (CryptoConstants.KeyUsageOid == extension.Oid.Value)
                {
                    var ext = extension as X509KeyUsageExtension;
                    if (ext.KeyUsages.HasFlag(X509KeyUsageFlags.KeyCertSign))
                        noFlags = true;
                }
                if (CryptoConstants.BasicConstraintsOid == extension.Oid.Value)
                {
                    var ext = extension as X509BasicConstraintsExtension;
                    CA = ext.CertificateAuthority;
                }
            }
            return CA && noFlags;
        }

        /// <summary>
        /// Supplies defaults for subject fields from the MicroCA certificate's subject; CN is never
        /// copied, and the result is empty when no CA certificate is loaded.
        /// </summary>
        protected virtual string GetDefaultCertName(string name)
        {
            string val = string.Empty;
            var CACert = MicroCA.CertificateInfo != null ? MicroCA.CertificateInfo.Certificate : null;
            if (CACert != null && name != "CN")
            {
                MicroCA.CertificateInfo.Subject.TryGetValue(name, out val);
            }
            return val;
        }

        public static bool IsSelfSigned(X509Certificate2 cert)
        {
            // Compares the DER-encoded issuer and subject names byte for byte.
            return cert.IssuerName.RawData.SequenceEqual(cert.SubjectName.RawData);
        }

        /// <summary>
        /// Central value source for every control key. It resolves the store and filtered
        /// certificate list first, then answers in this order: app-config values during loading,
        /// subject defaults, per-row "index.Field" keys, the subjectDetailsVisible flag, the static
        /// cache, and finally the per-key defaults in the switch.
        /// </summary>
        public override object Get(string key)
        {
            if (key == null) return string.Empty;

            Store.KeyLocation location;
            string target;
            var store = GetCurrentKeyStore(out location, out target, false);

            Dictionary<string, CngKeyData> keys = store.GetKeys();
            IEnumerable<KeyValuePair<string, CngKeyData>> fkeys = keys.Where(k => k.Value.Certificate != null);
            int count = fkeys.Count();
            // The filters are applied one after another, so combined import flags narrow the set:
            // ImportSelfSigned together with ImportCASigned leaves no certificate.
            if (m_operationMode.HasFlag(OperationMode.ImportSelfSigned))
            {
                fkeys = fkeys.Where(k => IsSelfSigned(k.Value.Certificate));
            }
            if (m_operationMode.HasFlag(OperationMode.ImportCASigned))
            {
                fkeys = fkeys.Where(k => !IsSelfSigned(k.Value.Certificate));
            }
            if (m_operationMode.HasFlag(OperationMode.ImportCA))
            {
                fkeys = fkeys.Where(k => IsCA(k.Value.Certificate));
            }
            X509Certificate2 oldCert = null;
            string selectedCert = GetSlave(KnownValues.Certificate).ValueString;
            if (fkeys.Count() > 0 && !string.IsNullOrEmpty(selectedCert))
            {
                foreach (var vp in fkeys)
                {
                    if (vp.Key == selectedCert)
                    {
                        oldCert = vp.Value.Certificate;
                        break;
                    }
                }
            }

            ValueMapBuilder vmb = new ValueMapBuilder();

			string value = string.Empty;
            // While loading in app-config mode, stored values win for the five AppConfigInfo keys;
            // KeyType is instead derived from the MicroCA certificate, and Location is also
            // recorded in m_lastKeyLocation so the store follows it.
            if (m_useAppConfig && State == DynLayout.ControlState.Loading)
            {
                if (AppConfigInfo.TryGet(key, out value))
                {
                    switch (key)
					{
						case "KeyType":
							value = SupportedKeyInfo.KeyIDFromCertificate(MicroCA.CertificateInfo.Certificate);
							break;
						case "Location":
							m_lastKeyLocation = value;
							break;
					}
                    return value;
                }
            }

            if (key.StartsWith(MicroCA.certSubjectPrefix))
            {
                return GetDefaultCertName(key.Substring(MicroCA.certSubjectPrefix.Length));
            }

            // Dotted keys such as "2.Size" address one key row and are answered by GetKeyValue.
            if (key.Contains("."))
            {
                return GetKeyValue(key, store);
            }
            

            if (key == "subjectDetailsVisible")
            {
                return m_subjectDetailsVisible.ToString();
            }
            else if (!m_useAppConfig && s_valuesByKeys.TryGetValue(key, out value))
            {
                return value;
            }
			

			switch (key)
			{
				case KnownValues.ServiceGen:
					value = tr("Create certificate...");
					break;

				case KnownValues.CertificateIssuer:
					if (oldCert != null) { value = oldCert.GetNameInfo(X509NameType.SimpleName, true); }
					break;

				case KnownValues.Location:
					value = ((int)defaultKeyLocation).ToString();
					// Recording the default keeps KeyLocation in step with the value pushed into
					// the Location control.
					m_lastKeyLocation = value;
					break;

				case KnownValues.Provider:
					value = store.CurrentKSP;
					break;

				case KnownValues.Password:
					value = string.Empty;
					break;

				// Key types of an additional store come first with the store name appended to ID
				// and label and are not filtered. With rsaOnly, e.g. minRSAbits 2048 and
				// maxRSAbits 3072, RSA 1024 and RSA 4096 are dropped, RSA 2048 is kept, and every
				// non-RSA type is dropped.
				case KnownValues.KeyTypes:
					if(store.AdditionalStore != null)
                    {
						string suffix = store.AdditionalStore.Name;
						store.AdditionalStore.GetSupportedKeys().ForEach(ki => vmb.AddItem(ki.ID + "_" + suffix, ki.name + " " + suffix));
                    }
					List<SupportedKeyInfo> keyTypes = store.GetSupportedKeys().ToList();
                    if (m_rsaOnly)
                    {
                        var fKeyTypes = new List<SupportedKeyInfo>();
                        foreach (var ki in keyTypes)
                        {
                            if (ki.algorithm.Contains("RSA"))
                            {
                                if (m_minRSAbits > 0)
                                {
                                    if (ki.bits < m_minRSAbits)
                                    {
                                        continue;
                                    }
                                }
                                if (m_maxRSAbits > 0)
                                {
                                    if (ki.bits > m_maxRSAbits)
                                    {
                                        continue;
                                    }
                                }
                                fKeyTypes.Add(ki);
                            }
                        }
                        keyTypes = fKeyTypes;
                    }
					keyTypes.ForEach(ki => vmb.AddItem(ki.ID, ki.name));
					value = vmb.Value;
					break;

				// Example: with the default editable map and valuemapReadOnly "5=X" in Import task
				// mode, the result ends "...|4=Personal Certificate Store|5=X".
				case KnownValues.Locations:
					value = m_valuemapEditable;
					if (this.TaskMode == TaskModeEnum.Import && m_valuemapReadOnly.Length > 0)
                    {
						if (value.Length > 0) value += "|";
						value += m_valuemapReadOnly;
					}
					break;
				case KnownValues.SmartCard:
					// The default reader is the first online one, or the configured offline reader
					// if no other is listed; the value stays empty when there is none.
					List<string> onlineTargets = GetOnlineReaders(Store, location);
					if(onlineTargets != null && onlineTargets.Count > 0)
                    {
						value = onlineTargets[0];
					}
					break;

				// Row ids run "0" to n-1 for the keys in the store, plus one more while a key is
				// being created; the rows themselves are filled later on the UI thread by
				// SetKeysOfTarget.
				case KnownValues.TokenKeys:
					int tkId = 0;
                    foreach (var kvp in keys)
					{
						vmb.AddItem(tkId.ToString(), tkId.ToString());
						tkId++;
					}
					if (!string.IsNullOrEmpty(m_creating))
					{
						vmb.AddItem(tkId.ToString(), tkId.ToString());
					}
					value = vmb.Value;
					Info.Sync.BeginInvoke(new Action(() => SetKeysOfTarget(withTokenKeys: false)));
					break;

				case KnownValues.DeleteALL:
					value = "Delete All";
                    break;
                
                case KnownValues.KSPs:
					store.KeyStoreProviders.ForEach(prov => vmb.AddItem(prov, prov));
					value = vmb.Value;
					break;

				case KnownValues.Keys:
					foreach (var item in keys)
					{
						vmb.AddItem(item.Value.Name, String.IsNullOrEmpty(item.Value.GuiNameCN) ? item.Value.Name : item.Value.GuiNameCN);
                    }

					value = vmb.Value;
					break;

				case KnownValues.SmartCards:
                    GetOnlineReaders(Store, location, vmb);
					value = vmb.Value;
					break;

                case KnownValues.Extensions:
                    value = defaultExtension;
                    break;
                case KnownValues.KeyPinCache:
                    value = bool.TrueString;
                    break;
                // With no matching certificate the value is a placeholder: "No access" for a file
                // store that is online, otherwise "Empty". Otherwise the first filtered
                // certificate is selected.
                case KnownValues.Certificate:
                    if (fkeys.Count() == 0)
                    {
                        value = EmptyCache;
                        if (location == Store.KeyLocation.File && CurrentKeyStore != null && CurrentKeyStore.Online)
                        {
                            value = InvalidPass;
                        }
                    }
                    else
                    {
                        if (EditableLocations.Contains(location))
                        {
                            var item = fkeys.FirstOrDefault();
                            if (item.Value != null)
                            {
                                value = item.Value.Name;
                            }
                        }
                        else
                        {
                            var item = fkeys.FirstOrDefault();
                            if (item.Value != null)
                            {
                                value = item.Value.Name;
                            }
                        }
                    }
                    break;
                case KnownValues.Certificates:
                    foreach (var item in fkeys)
                    {
                        vmb.AddItem(item.Value.Name, item.Value.GuiNameCN);
                    }
                    value = vmb.Value;
                    break;
                case KnownValues.Key:
                    var key0 = keys.FirstOrDefault();
                    if (key0.Value != null)
                    {
                        value = key0.Value.Name;
                    }
                    break;
                case KnownValues.GenKey:
                    value = tr("Create");
                    break;
                // Returns the DateTime itself rather than text; callers convert it with ToString.
                case KnownValues.CertificateValidFrom:
                    if (oldCert == null) { break; }
                    else
                    {
                        return oldCert.NotBefore;
                    }
                case KnownValues.CertificateValidUntil:
                    if (oldCert == null) { break; }
                    else
                    {
                        return oldCert.NotAfter;
                    }
                case KnownValues.SubjectCreate:
                    value = tr("Create");
                    break;
                case KnownValues.SubjectCancel:
                    value = tr("Cancel");
                    break;
				// Prefers the defaultKeyType when the store supports it, else the first supported
				// type. In app-config mode the MicroCA certificate's key type, or failing that the
				// first filtered certificate's, wins when supported. The value stays empty when
				// the store lists no key types.
				case KnownValues.KeyType:
					var keyTypesList = store.GetSupportedKeys();
					var dKeyType = keyTypesList.FirstOrDefault();
					if (!string.IsNullOrEmpty(defaultKeyType))
					{
						foreach (var ki in keyTypesList)
						{
							if (ki.ID == defaultKeyType)
							{
								dKeyType = ki;
								break;
							}
						}
					}

					if (m_useAppConfig)
                    {
						if (MicroCA.CertificateInfo.Certificate != null)
						{
							//Load CA values
							var mcaValueKT = SupportedKeyInfo.KeyIDFromCertificate(MicroCA.CertificateInfo.Certificate);
							foreach (var ki in keyTypesList)
							{
								if (ki.ID == mcaValueKT)
								{
									dKeyType = ki;
									break;
								}
							}
						}
						else if (fkeys.Count() > 0)
						{
							//try load values from certificate
							var tpl = fkeys.FirstOrDefault();
							var cdat = tpl.Value;
							if (cdat != null && cdat.Certificate != null)
							{
								var tmpStore = cdat.Certificate;
								var ktpp = SupportedKeyInfo.KeyIDFromCertificate(tmpStore);
								foreach (var ki in keyTypesList)
								{
									if (ki.ID == ktpp)
									{
										dKeyType = ki;
										break;
									}
								}
							}
						}
					}
					if (dKeyType == null) break;
					value = dKeyType.ID;
					break;
                case KnownValues.ActionType:
                    break;

				case KnownValues.ActionTypeMap:
					break;

                default:
                    value = string.Empty;
                    break;
            }
            if (value == null)
            {
                value = string.Empty;
            }
            return value;
		}


        /// <summary>
        /// Creation needs create mode and an editable location; a file location also needs a
        /// non-empty path and a store that is not online.
        /// </summary>
        private bool CreationAllowed(Store.KeyLocation location)
        {
            bool allow = IsCreateMode;
            allow &= EditableLocations.Contains(location);

            if (location == Store.KeyLocation.File)
            {
                allow &= !string.IsNullOrEmpty(GetSlave(KnownValues.Path).ValueString);
                allow &= !CurrentKeyStore.Online;
            }

            return allow;
        }

        /// <summary>
        /// Prefers the DNS name from the alternative names and falls back to the DnsName lookup;
        /// returns empty for a null certificate.
        /// </summary>
        public static string GetKeyName(X509Certificate2 cert, bool forIssuer = false)
        {
            string name = string.Empty;
            if (cert != null)
            {
                name = cert.GetNameInfo(X509NameType.DnsFromAlternativeName, forIssuer);
                if (string.IsNullOrEmpty(name))
                {
                    name = cert.GetNameInfo(X509NameType.DnsName, forIssuer);
                }
            }
            return name;

        }
        /// <summary>
        /// Keys without a certificate use the CNG key name; any exception while reading it leaves
        /// the name empty.
        /// </summary>
        private string GetKeyName(CngKeyData keyInfo)
        {
            var name = string.Empty;
            if (keyInfo.Certificate != null) 
            { 
                name = GetKeyName(keyInfo.Certificate); 
            }
            else
            {
                try { name = keyInfo.Key.KeyName; } catch (Exception) { }
            }

            return name;
        }

        /// <summary>
        /// Parses "index.Field", where index points into GetKeys(false) in enumeration order, e.g.
        /// "2.Size" is the third key's size. Any exception is swallowed and the value built so far,
        /// normally empty, is returned.
        /// </summary>
        public string GetKeyValue(string key, KeyStore store = null)
		{
            string value = string.Empty;
            try
            {
                List<CngKeyData> lstKeys = GetKeys(false).Values.ToList();
                var id = key.Split('.');
                int i = -1;
                if (id.Length == 2 && int.TryParse(id[0], out i) && i < lstKeys.Count())
                {
                    var keyInfo = lstKeys[i];
                    switch (id[1])
                    {
						case "Name":
							value = GetKeyName(keyInfo);
                            break;
                        case "Issuer":
                            if (keyInfo.Certificate != null)
                            {
                                value = keyInfo.Certificate.GetNameInfo(X509NameType.SimpleName, true);
                            }
                            break;
                        case "Usage":
                            // Lists each non-zero CngKeyUsages value fully contained in the key's
                            // usage as a number joined by "|"; Decryption|Signing (3) gives "1|2".
                            var ku = (int)keyInfo.Key.KeyUsage;
                            StringBuilder sbVal = new StringBuilder();
                            foreach (int kui in Enum.GetValues(typeof(CngKeyUsages)).Cast<int>())
                            {
                                if (kui == 0) { continue; }
                                if ((ku & kui) == kui)
                                {
                                    if (sbVal.Length > 0) { sbVal.Append('|'); }
                                    sbVal.Append(kui);
                                }
                            }
                            return sbVal.ToString();
                        // Reads the smart-card PIN info property, copies its bytes into a PIN_INFO
                        // struct through a pinned handle and maps the cache policy to a label. For
                        // the IDPrime840 card the label is replaced: keys with exactly
                        // Decryption|Signing show the "normal" label, all others the "always
                        // prompt" label.
                        case "PinCache":
                            value = PinCacheUnknwon;
                            var sstore = store as SmartCardStore;
                            if (sstore != null)
                            {
                                try
                                {
                                    if (keyInfo.Key.HasProperty("SmartCardPinInfo", CngPropertyOptions.None))
                                    {
                                        CngProperty prop = keyInfo.Key.GetProperty("SmartCardPinInfo", CngPropertyOptions.None);
                                        byte[] propByte = prop.GetValue();
                                        Crypto.PIN_INFO ppp;
                                        GCHandle pinnedPackedStruct = GCHandle.Alloc(propByte, GCHandleType.Pinned);
                                        ppp = (Crypto.PIN_INFO)Marshal.PtrToStructure(pinnedPackedStruct.AddrOfPinnedObject(), typeof(Crypto.PIN_INFO));
                                        pinnedPackedStruct.Free();
                                        if (!PinCache.TryGetValue(ppp.PinCachePolicy.PinCachePolicyType, out value))
                                        {
                                            value = PinCacheUnknwon;
                                        }
                                    }
                                }
                                catch { }
                                if (sstore.CardATR == IDPrime840)
                                {
                                    var newValue = string.Empty;
                                    //"No", Transaction, Yes, Timed
                                    //yes=normal=0
                                    //no=alwaysprompt=3
                                    if (keyInfo.Key.KeyUsage == (CngKeyUsages.Decryption | CngKeyUsages.Signing))
                                    {
                                        PinCache.TryGetValue(Crypto.PIN_CACHE_POLICY_TYPE.PinCacheNormal, out newValue);
                                    }
                                    else
                                    {
                                        PinCache.TryGetValue(Crypto.PIN_CACHE_POLICY_TYPE.PinCacheAlwaysPrompt, out newValue);
                                    }
                                    value = newValue;
                                }
                            }
                            break;
						case "Cert":
							break;
                        // Image name that SetKeysOfTarget applies to the matching ".Cert" control.
                        case "CertImage":

                            if (keyInfo.Certificate != null)
                            {
                                value = "Check_green";
                            }
                            else
                            {
                                value = "no";
                            }
                            break;
                        case "Size":
                            value = keyInfo.Key.KeySize.ToString();
                            break;
                        case "Alg":
                            value = keyInfo.Key.Algorithm.ToString();
                            break;
                        case "KeyType":
                            value = string.Format("{0} {1}", keyInfo.Key.Algorithm.ToString(), keyInfo.Key.KeySize.ToString());
                            break;
                        case "GenCSR":
                            break;
                        case "GenCSRVisible":
                            value = (keyInfo.Certificate == null).ToString();
                            break;
                    }
                }
                else
                {
                    // The row one past the last key is the pending row added by TokenKeys while
                    // m_creating is set.
                    if (!string.IsNullOrEmpty(m_creating) && i == lstKeys.Count() && id[1] == "Name")
                    {
                        return string.Format(tr("Creating key for {0}"), m_creating);
                    }
                }
            }
            catch (Exception) { }

            return value;

		}

		/// <summary>
		/// Fills every per-row control and per-row attribute from Get; ".Cert" controls also get
		/// the image from the matching "CertImage" value, and ".Usage" controls are made read-only
		/// and 55 high.
		/// </summary>
		private void SetKeysOfTarget(bool withTokenKeys = true)
		{
			SuspendLayout();
            foreach (var attrPair in m_registeredControlsByKey.Where(k => k.Key.Contains(".")))
			{
				var o = Get(attrPair.Key);
				if (o != null)
				{
					attrPair.Value.ValueString = o.ToString();
				}
				if (attrPair.Key.EndsWith("Cert"))
				{
					var imageSpecialName = GetKeyValue(attrPair.Key + "Image");
					if (!string.IsNullOrEmpty(imageSpecialName))
					{
						attrPair.Value.SetAttribute("image", imageSpecialName);
					}
				}
				if (attrPair.Key.EndsWith("Usage"))
				{
					attrPair.Value.SetAttribute("height", "55");
					attrPair.Value.SetAttribute("readonly", "true");
				}
			}

			foreach (var attrPair in m_registredAttibutesByKey.Where(k => k.Key.Contains(".")))
			{
				foreach (var attInfo in attrPair.Value)
				{
					IDynControl control = attInfo.TargetIDynControl;
					if (control != null)
					{
						var o = Get(attrPair.Key);
						if (o != null)
						{
							control.SetAttribute(attInfo.AttributeName, o.ToString());
						}
					}
				}
			}
            ResumeLayout();
		}

		public override void SetAttribute(string key, string val)
		{
			// The base class sees every attribute first; the switch then copies the ones this
			// manager interprets into fields.
			base.SetAttribute(key, val);
            string[] arr = null;



            switch (key)
            {
                // TryParse writes 0 or false on failure, so an unparsable minRSAbits or maxRSAbits
                // turns that bound off, and an unparsable boolean becomes false.
                case "minRSAbits": int.TryParse(val, out m_minRSAbits); break;
                case "maxRSAbits": int.TryParse(val, out m_maxRSAbits); break;
                case "rsaOnly": bool.TryParse(val, out m_rsaOnly); break;
                case "useAppConfig": bool.TryParse(val, out m_useAppConfig); break;
                // Tokens are ORed into the existing flags and nothing is cleared here;
                // "SignedByCA" maps to SignByCA in create mode and to ImportCASigned in import
                // mode.
                case "createCertMode":
                    arr = val.Split('|');
                    foreach (var mode in arr)
                    {
                        if (mode == "SelfSigned") m_operationMode |= OperationMode.SelfSigned;
                        if (mode == "SignedByCA") m_operationMode |= OperationMode.SignByCA;
                    }
                    break;
                case "importMode":
                    arr = val.Split('|');
                    foreach (var mode in arr)
                    {
                        if (mode == "CA") m_operationMode |= OperationMode.ImportCA;
                        if (mode == "SignedByCA") m_operationMode |= OperationMode.ImportCASigned;
                        if (mode == "SelfSigned") m_operationMode |= OperationMode.ImportSelfSigned;
                    }
                    break;
                // A failed parse leaves default(KeyLocation), i.e. value 0, which Get("Location")
                // then reports and KeyStoreValid treats as invalid.
                case "defaultKeyLocation": Enum.TryParse(val, out defaultKeyLocation); break;
                case "defaultExtension": defaultExtension = val; break;
                case "valuemapEditable":
                    this.m_valuemapEditable = val;
                    break;
                case "valuemapReadOnly":
                    this.m_valuemapReadOnly = val;
                    break;
                // Applied to the Subject_ controls at once, except Subject_CN; visibility needs a
                // valid store and a new-certificate request and is off in Manual task mode.
                case "subjectDetailsVisible":
                    bool.TryParse(val, out m_subjectDetailsVisible);
                    bool visible = KeyStoreValid() && NewCertRequest && m_subjectDetailsVisible;
                    if (TaskMode == TaskModeEnum.Manual) { visible = false; }
                    foreach (var control in m_registeredControlsByKey.Where(x => x.Key.StartsWith("Subject_")))
                    {
                        if (control.Key == "Subject_CN") { continue; }
                        control.Value.Visible = visible;
                        if (control.Value.Control != null) { control.Value.Control.Visible = visible; }
                    }
                    break;
            }

        }

		/// <summary>
		/// Keys that are shown only while a new certificate is requested, together with every
		/// Subject_ key.
		/// </summary>
		private static List<string> CreateNewCertificateKeys = new List<string>()
        {
            "KeyType" ,
            "ValidFrom" ,
            "ValidUntil" ,
            "Extensions" ,
            "Password",
            "KeyPinCache",

            "SubjectCreate",
            "SubjectCancel"
        };

		private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Created once and shared; desktop and web controls use the same factory method.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("keystorecm");
                m_classInfo.createControl = KeyStoreFactory.CreateDynControl;

                m_classInfo.createWebControl = KeyStoreFactory.CreateDynControl;
            }
            return m_classInfo;
        }

		public override ClassInfo ClassInfo
		{
			get
			{
				return KeyStoreCM.GetClassInfo();
			}
		}

		public override void Dispose()
		{
            if (m_store != null)
            {
                m_store.storeListChanged -= OnStoreListChanged;
                m_store.keyListChanged -= OnStoreKeyListChanged;
                m_store.Close(false);
			}
			base.Dispose();
		}
        
		/// <summary>
		/// Resets every registered control, reloads app config when used, then refreshes all keys
		/// with no exclusions before notifying listeners.
		/// </summary>
		public override void LoadValues()
		{
            Reset();
            if(m_useAppConfig) { AppConfigInfo.Load(); }
			SetValuesForRegistredControls();
            SendEventValueReceived();
		}
		
		/// <summary>
		/// Only relevant when a smart card is selected; re-posts itself to the UI thread. The
		/// reader list is rebuilt, and if the current reader is missing from it or empty, its
		/// cached choice is dropped so Get supplies the first available reader.
		/// </summary>
		private void OnStoreListChanged()
		{
			if (KeyLocation != Store.KeyLocation.SmartCard)
				return;
            
            if (this.Info.Sync.InvokeRequired)
            {
                this.Info.Sync.BeginInvoke(new Action(OnStoreListChanged));
                return;
            }
            var control = GetSlave("SmartCard");
            var tempValue = control.ValueString;
            string key = ValueMapAttribute(control);
            object o = Get(key);
            string vmstring = o != null ? o.ToString(): "";
            if (!string.IsNullOrEmpty(key))
            {
                control.SetAttribute("valuemap", vmstring);
            }
            if (!vmstring.Contains(control.ValueString) || string.IsNullOrEmpty(control.ValueString))
            {
                if (s_valuesByKeys.ContainsKey("SmartCard")) { s_valuesByKeys.Remove("SmartCard"); }
                control.ValueString = Get("SmartCard").ToString();
            }

            SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard);
        }

		/// <summary>
		/// Ignores locations other than file, cache, smart card and the personal store, and in
		/// app-config mode also file and cache. The changed location and target are not compared
		/// with the current ones; any event triggers a refresh on the UI thread.
		/// </summary>
		private void OnStoreKeyListChanged(Store.KeyLocation location, string target)
        {
            if (KeyLocation == Store.KeyLocation.File || KeyLocation == Store.KeyLocation.Cache)
			{
				if (m_useAppConfig) return;
			}
			else if (KeyLocation != Store.KeyLocation.SmartCard && KeyLocation != Store.KeyLocation.SoftKeyStore)
				return;

            if (this.Info.Sync.InvokeRequired)
            {
                this.Info.Sync.BeginInvoke(new Action(() => { OnStoreKeyListChanged(location, target); }));
                return;
            }
            SetValuesForRegistredControls(KnownValues.Location, KnownValues.Path, KnownValues.SmartCard, KnownValues.Provider);
        }

        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            if (key == KnownValues.ValidFrom)
            {
                DC_validFrom = iDynControl as DynLayout.IDynDateTimePicker;
            }
            if (key == KnownValues.ValidUntil)
            {
                DC_validUntil = iDynControl as DynLayout.IDynDateTimePicker;
            }
            if (key.EndsWith(".View"))
            {
                // Removing before adding keeps a control registered twice from firing the handler
                // twice.
                iDynControl.valueChanged -= OnViewClicked;
                iDynControl.valueChanged += OnViewClicked;
            }
            if (key.EndsWith(".Delete"))
            {
                iDynControl.valueChanged -= OnDeleteClicked;
                iDynControl.valueChanged += OnDeleteClicked;
            }
            // The subject table control is taken out of its parent when registered.
            if (key == KnownValues.TableSubject && iDynControl.Control != null && iDynControl.Control.Parent != null)
            {
                iDynControl.Control.Parent.Controls.Remove(iDynControl.Control);
            }
        }

        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            // A picker is cleared only if it is the instance that was stored, so deregistering
            // another control under the same key keeps the current one.
            if (key == KnownValues.ValidFrom && iDynControl == DC_validFrom)
            {
                DC_validFrom = null;
            }
            if (key == KnownValues.ValidUntil && iDynControl == DC_validUntil)
            {
                DC_validUntil = null;
            }
            if (key.EndsWith(".View"))
            {
                iDynControl.valueChanged -= OnViewClicked;
            }
            if (key.EndsWith(".Delete"))
            {
                iDynControl.valueChanged -= OnDeleteClicked;
            }
        }

        /// <summary>
        /// Manual selection ("4") sets Location to "0", i.e. no store; every other action selects
        /// the personal store. Path, SmartCard and Certificate are cleared and excluded from the
        /// refresh so these resets are not overwritten, and Location is marked changed.
        /// </summary>
        private void KeyStoreCM_indexValueChanged(IDynControl idc)
        {
            var excludeList = new List<string>() { KnownValues.Location, KnownValues.Path, KnownValues.SmartCard, KnownValues.Certificate, KnownValues.ActionType };
            GetSlave(KnownValues.Location).ValueString = (idc.ValueString != KeyManual ? (int)Store.KeyLocation.SoftKeyStore : 0).ToString();
            GetSlave(KnownValues.Location).SetAttribute("valuemap", Get(KnownValues.Locations).ToString());
            GetSlave(KnownValues.Path).ValueString = string.Empty;
            GetSlave(KnownValues.SmartCard).ValueString = string.Empty;
            GetSlave(KnownValues.Certificate).ValueString = string.Empty;
            GetSlave(KnownValues.Location).IsValueChanged = true;
            SetValuesForRegistredControls(excludeList.ToArray());
            Validate();
        }

        /// <summary>
        /// Returns the row index from a control's "index.Field" key, e.g. "3.Delete" gives 3; -1 if
        /// none parses. If the control is registered under several keys, the last one scanned wins.
        /// </summary>
        private int KeyIndex(IDynControl idc)
        {
            int index = -1;
            foreach (var kvp in m_registeredControlsByKey.Where(k => k.Value == idc))
            {
                var parts = kvp.Key.Split('.');
                if (parts.Length == 2 && !int.TryParse(parts[0], out index))
                {
                    index = -1;
                }
            }
            return index;
        }

        private CngKeyData GetKeyInfo(IDynControl idc)
        {
            int index = KeyIndex(idc);
            CngKeyData info = null;
            var lstKeys = GetKeys(false).Values.ToList();
            if (index != -1 && lstKeys.Count > index)
            {
                info = lstKeys[index];
            }
            return info;
        }

        /// <summary>
        /// Runs on a worker task behind a wait cursor. The chain gets the MicroCA certificate when
        /// its key name equals this certificate's issuer key name; the dialog is then shown on the
        /// device manager's UI thread with the main window as owner.
        /// </summary>
        private void OnViewClicked(IDynControl idc)
        {
            CngKeyData info = GetKeyInfo(idc);
            if (info != null && info.Certificate != null)
            {
                Task.Run(() =>
                {
                    KeyStoreGUI.WaitCursor = true;
                    try
                    {
                        var chain = new List<X509Certificate2>() { info.Certificate };
                        chain.Add(info.Certificate);
                        if (MicroCA.CertificateInfo != null && MicroCA.CertificateInfo.Certificate != null
                            && GetKeyName(MicroCA.CertificateInfo.Certificate) == GetKeyName(info.Certificate, true))
                        {
                            chain.Add(MicroCA.CertificateInfo.Certificate);
                        }
                        Britetec.VidosLite.ConfigManager.Utility.CMSecurity.AnyChain(chain);
                        info.Certificate.Verify();
                    }
                    finally
                    {
                        KeyStoreGUI.WaitCursor = false;
                    }
                    Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                    {
                        X509Certificate2UI.DisplayCertificate(info.Certificate, GlobalState.Instance.MainWindow.Handle);
                    }), null);
                });
            }
        }

        /// <summary>
        /// Deletes every key whose certificate has one of the given GUI common names; duplicates
        /// are removed first so each key is deleted once. It returns true in every case that
        /// completes.
        /// </summary>
        public bool TryRemoveKey(Store.KeyLocation location, string target, params string[] commonNames)
        {
            var store = Store.GetStore(location, target, false);
            var keyNames = new List<string>();
            foreach (var kvp in store.GetKeys())
            {
                if (kvp.Value != null && kvp.Value.Certificate != null && !string.IsNullOrEmpty(kvp.Value.GuiNameCN) && commonNames.Contains(kvp.Value.GuiNameCN))
                {
                    keyNames.Add(kvp.Key);
                }
            }
            foreach (var keyName in keyNames.Distinct())
            {
                store.DeleteKey(keyName);
            }
            return true;
        }

        private void RemoveKey(string keyName)
        {
            CurrentKeyStore.DeleteKey(keyName);
        }

        private void OnDeleteClicked(IDynControl idc)
        {
            if (idc.Control != null && idc.Control.Parent != null)
            {
                idc.Control.Parent.Focus();
            }
            if (TopMostMessageBox.Show(
                    tr("Do you really want to delete the selected certificate?"),
                    tr("Delete Certificate"),
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                return;

            // The index refers to the same GetKeys(false) list that produced the row, so both must
            // keep the same filter and order.
            int index = KeyIndex(idc);
            var keyNames = GetKeys(false).Keys.ToList();
            if (index != -1 && keyNames.Count > index)
            {
                KeyStoreGUI.WaitCursor = true;
                try
                {
                    RemoveKey(keyNames[index]);
                }
                finally
                {
                    KeyStoreGUI.WaitCursor = false;
                }
            }
        }

        /// <summary>
        /// In app-config mode only keys known to AppConfigInfo whose control value differs from the
        /// stored one are written; the changed flag is cleared and listeners are notified in every
        /// mode.
        /// </summary>
        public override void SaveValues()
        {
            if (m_useAppConfig)
            {
                foreach (var kvp in m_registeredControlsByKey)
                {
                    var control = kvp.Value;
                    if (control != null)
                    {
                        string key = GetKey(control);
                        string value = null;
                        if (AppConfigInfo.TryGet(key, out value) && control.ValueString != value)
                        {
                            Config.SetValue(Config.ConfigFile.AppConfig, AppConfigInfo.Path(key), control.ValueString);
                        }
                    }
                }
            }
            IsValueChanged = false;
            SendEventValueSaved();
        }

        public override void Reset()
        {
            base.Reset();
            foreach (var kvp in m_registeredControlsByKey)
            {
                kvp.Value.Reset();
            }
        }

        /// <summary>
        /// All texts are translated under the "KeyStoreCM" context.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("KeyStoreCM", text);
        }

		bool m_rsaOnly = false;
		int m_minRSAbits = 0;


		/// <summary>
		/// Key type ID preferred by Get(KeyType) when the store supports it.
		/// </summary>
		string defaultKeyType = "RSA_2048";
		Store.KeyLocation defaultKeyLocation = Store.KeyLocation.SoftKeyStore;

		/// <summary>
		/// Values of the ActionType control; they match the TaskModeEnum numbers.
		/// </summary>
		public readonly string KeyImport = ((int)1).ToString();
		public readonly string KeyCreate = ((int)2).ToString();
		public readonly string KeyManual = ((int)4).ToString();
        const uint PinCacheNormal = 0x00000000;
        const uint PinCacheAlwaysPrompt = 0x00000003;
        private static readonly Dictionary<Crypto.PIN_CACHE_POLICY_TYPE, string> PinCache = new Dictionary<Crypto.PIN_CACHE_POLICY_TYPE, string>()
        {   { Crypto.PIN_CACHE_POLICY_TYPE.PinCacheAlwaysPrompt, tr("No") },
            { Crypto.PIN_CACHE_POLICY_TYPE.PinCacheNone, tr("Transaction") },
            { Crypto.PIN_CACHE_POLICY_TYPE.PinCacheNormal, tr("Yes") },
            { Crypto.PIN_CACHE_POLICY_TYPE.PinCacheTimed, tr("Timed") },
        };
        /// <summary>
        /// Formats to "0=" plus the "Yes" label and "|3=" plus the "No" label.
        /// </summary>
        private static readonly string PinCacheVM = string.Format("{0}={1}|{2}={3}",
            PinCacheNormal, PinCache[Crypto.PIN_CACHE_POLICY_TYPE.PinCacheNormal],
            PinCacheAlwaysPrompt, PinCache[Crypto.PIN_CACHE_POLICY_TYPE.PinCacheAlwaysPrompt]);

        static string PinCacheUnknwon = tr("Unknown");
        /// <summary>
        /// Compared with SmartCardStore.CardATR to enable the PIN cache row and its fixed policy
        /// labels.
        /// </summary>
        public const string IDPrime840 = "3B-7F-96-00-00-80-31-80-65-B0-85-03-00-EF-12-0F-FE-82-90-00";
        /// <summary>
        /// Placeholder values for the Certificate control when no certificate can be listed;
        /// Validate treats both as no selection.
        /// </summary>
        public static string EmptyCache = tr("Empty");
        public static string InvalidPass = tr("No access");
    }
}
