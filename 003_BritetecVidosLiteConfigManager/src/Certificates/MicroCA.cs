/*
 * Manages a panel for one local CA certificate, built from dynamic child controls registered by
 * key, and handles the actions on it: load, create, edit, unload, delete, download, show,
 * trust-install and signing certificate requests. The certificate is cached statically in
 * s_certInfo, read on demand from a DER file at CertificateLocation; each step that writes or
 * deletes that file sets s_certInfo to null so the next read of CertificateInfo reloads it. Two
 * flags, m_locationChanged and m_parametersModified, are set by key-store events and subject or
 * date edits. SaveChangesCert uses them to choose between reusing an existing certificate and
 * generating a new self-signed one, and IsValueChanged reports them. Each dialog action ends with
 * Reset followed by LoadValues, which refills the controls from the certificate and clears the
 * flags.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Threading.Tasks;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Child controls are tracked by key in the inherited m_registeredControlsByKey and resolved
    /// through GetSlave. This class also keeps typed references to the few controls it drives
    /// directly; RegisterControl sets them and DeregisterControl clears them.
    /// </summary>
    public class MicroCA : DynControlManager<object>
    {
        #region Initialize
        /// <summary>
        /// Shared across all instances; GetClassInfo creates it on first use and the ClassInfo
        /// property returns it.
        /// </summary>
        static ClassInfo m_classInfo;

        /// <summary>
        /// Set by Dispose. CheckCACertSate and StoreListChanged return early when it is true,
        /// because StoreListChanged can still arrive through BeginInvoke after the manager is gone.
        /// </summary>
        bool m_disposed = false;
        /// <summary>
        /// Marks keys of subject fields, such as "Subject_CN". OnValueChanged, the dialogs and Get
        /// use it to find subject controls, and Get strips it to obtain the subject attribute name.
        /// </summary>
        public static string certSubjectPrefix = "Subject_";

        /// <summary>
        /// Key-store sub-manager registered under "KeyStore". Location, target, parameter and
        /// certificate events from it drive the flags, the info line and the Load button state.
        /// </summary>
        KeyStoreCM m_DC_KeyStore;
        IDynControl m_DC_CommonName;
        IDynControl m_DC_install;
        IDynControl m_DC_infoLine;
        IDynControl m_DC_signFile;

        IDynDateTimePicker m_DC_validFrom;
        IDynDateTimePicker m_DC_validUntil;
        /// <summary>
        /// Set by subject-field edits, validity-date edits and key-store parameter changes. When
        /// set, SaveChangesCert skips the offer to reuse an existing certificate and goes straight
        /// to regeneration.
        /// </summary>
        private bool m_parametersModified = false;
        /// <summary>
        /// Set when the key-store location or target changes. If it is set while
        /// m_parametersModified is not, SaveChangesCert first offers to reuse a CA certificate
        /// already present at the new location. CheckEnableSign keeps signing disabled while it is
        /// set.
        /// </summary>
        private bool m_locationChanged = false;

        private static DateTime s_signatureValidUntil = DateTime.UtcNow.AddYears(1);

        /// <summary>
        /// Keys used to register and look up child controls. The layout must use exactly these
        /// strings. The Table* keys supply read-only summary values through Get.
        /// </summary>
        private sealed class KnownValues
        {
            public const string KeyStore = "KeyStore";
            public const string Install = "Install";
            public const string InfoLine = "InfoLine";
            public const string ValidFrom = "ValidFrom";
            public const string ValidUntil = "ValidUntil";
            public const string SignUntil = "SignUntil";
            public const string SignFile = "SignFile";
            public const string Subject_CN = "Subject_CN";
            public const string TableCAContent = "TableCaContent";

            public const string TableKeyType = "TableKeyType";
            public const string TableStore = "TableStore";
            public const string TableSubject_CN = "TableSubject_CN";
            public const string TableIssuer_CN = "TableIssuer_CN";
            public const string TableValidUntil = "TableValidUntil";

            public const string LoadCA = "LoadCA";
            public const string UnloadCA = "UnloadCA";
            public const string CreateCA = "CreateCA";
            public const string ShowCA = "ShowCA";
            public const string DownloadCA = "DownloadCA";
            public const string OKButton = "OKButton";
            public const string CancelButton = "CancelButton";
            public const string Edit = "Edit";
            public const string DeleteCA = "DeleteCA";
        }

        /// <summary>
        /// Static cache of the loaded CA certificate, shared by every MicroCA instance. Null means
        /// the next CertificateInfo access reads the file again.
        /// </summary>
        private static CertificateInfo s_certInfo;
        /// <summary>
        /// Stays null until CertificateLocation is first read, which then computes and stores the
        /// default path.
        /// </summary>
        private static string s_certificatePath = null;
        /// <summary>
        /// Snapshot taken by CacheData after a successful Create or Edit dialog. It holds the
        /// non-empty subject strings, the key-store value and both dates, so that SetFromCache can
        /// prefill the next Create or Edit dialog.
        /// </summary>
        Dictionary<string, object> m_cache = new Dictionary<string, object>();

        /// <summary>
        /// Called for each child control as the layout is built. It keeps typed references for the
        /// keys this class needs and wires their events. Each handler is removed before it is
        /// added, so registering the same control twice still leaves only one subscription.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);

            switch (key)
            {
                // This literal equals KnownValues.TableCAContent. The table body is detached from
                // its parent at once; it is only shown when the Load, Create or Edit dialogs place
                // it inside a modal popup.
                case "TableCaContent":
                    if (iDynControl.Control != null)
                    {
                        if (iDynControl.Control.Parent != null)
                            iDynControl.Control.Parent.Controls.Remove(iDynControl.Control);
                    }
                    break;

                case KnownValues.Install:
                    m_DC_install = iDynControl;
                    break;

                case KnownValues.InfoLine:
                    m_DC_infoLine = iDynControl;
                    break;

                case KnownValues.Subject_CN:
                    m_DC_CommonName = iDynControl;
                    break;

                case KnownValues.ValidFrom:
                    m_DC_validFrom = iDynControl as IDynDateTimePicker;
                    break;

                case KnownValues.ValidUntil:
                    m_DC_validUntil = iDynControl as IDynDateTimePicker;
                    break;

                case KnownValues.SignFile:
                    m_DC_signFile = iDynControl;
                    m_DC_signFile.valueChanged -= OnSignFile;
                    m_DC_signFile.valueChanged += OnSignFile;
                    break;

                case KnownValues.KeyStore:
                    // Location and target changes share one handler, which sets m_locationChanged.
                    // Parameter changes go to a separate handler, which sets m_parametersModified.
                    m_DC_KeyStore = iDynControl as KeyStoreCM;
                    m_DC_KeyStore.locationChanged -= m_DC_KeyStore_locationChanged;
                    m_DC_KeyStore.targetChanged -= m_DC_KeyStore_locationChanged;
                    m_DC_KeyStore.paramsChanged -= m_DC_KeyStore_paramsChanged;

                    m_DC_KeyStore.locationChanged += m_DC_KeyStore_locationChanged;
                    m_DC_KeyStore.targetChanged += m_DC_KeyStore_locationChanged;
                    m_DC_KeyStore.paramsChanged += m_DC_KeyStore_paramsChanged;

                    // Store-wide list changes re-check whether the configured CA is still present.
                    // This subscription belongs to the key-store registration and is removed in
                    // DeregisterControl and Dispose.
                    Store.Instance.storeListChanged -= StoreListChanged;
                    Store.Instance.storeListChanged += StoreListChanged;
                    break;

            }
        }

      

        /// <summary>
        /// Mirrors RegisterControl. A field is cleared only if it still refers to the control being
        /// removed, so deregistering a stale control leaves a newer registration intact. Event
        /// handlers are detached before the reference is dropped.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            switch (key)
            {
                case KnownValues.Install:
                    if (m_DC_install == iDynControl)
                        m_DC_install = null;
                    break;

                case KnownValues.InfoLine:
                    if (m_DC_infoLine == iDynControl)
                        m_DC_infoLine = null;
                    break;

                case KnownValues.Subject_CN:
                    if (m_DC_CommonName == iDynControl)
                        m_DC_CommonName = null;
                    break;

                case KnownValues.ValidFrom:
                    if (m_DC_validFrom == iDynControl)
                        m_DC_validFrom = null;
                    break;

                case KnownValues.ValidUntil:
                    if (m_DC_validUntil == iDynControl)
                        m_DC_validUntil = null;
                    break;

                case KnownValues.SignFile:
                    if (m_DC_signFile == iDynControl)
                    {
                        m_DC_signFile.valueChanged -= OnSignFile;
                        m_DC_signFile = null;
                    }
                    break;

                case KnownValues.KeyStore:
                    if (m_DC_KeyStore == iDynControl)
                    {
                        m_DC_KeyStore.locationChanged -= m_DC_KeyStore_locationChanged;
                        m_DC_KeyStore.targetChanged -= m_DC_KeyStore_locationChanged;
                        m_DC_KeyStore.paramsChanged -= m_DC_KeyStore_paramsChanged;
                        m_DC_KeyStore = null;
                        Store.Instance.storeListChanged -= StoreListChanged;
                    }
                    break;

            }
        }

        #endregion Initialize

        /// <summary>
        /// Rebuilds m_cache under its lock. For each key in KeyStoreGUI.subjectKeys plus
        /// "KeyStore", the control's string is stored only when it is non-empty. Blank fields are
        /// therefore not cached, and SetFromCache leaves whatever those controls hold at that
        /// moment. The two dates are stored as DateTime values when their pickers exist.
        /// </summary>
        private void CacheData()
        {
            lock (m_cache)
            {
                m_cache.Clear();
                var keysToCache = new List<string>(KeyStoreGUI.subjectKeys);
                keysToCache.Add(KnownValues.KeyStore);
                foreach (var subjectKey in keysToCache)
                {
                    string temp = GetSlave(subjectKey).ValueString;
                    if (!string.IsNullOrEmpty(temp))
                        m_cache[subjectKey] = temp;
                }
                if (m_DC_validFrom != null)
                    m_cache[KnownValues.ValidFrom] = m_DC_validFrom.Value;
                if (m_DC_validUntil != null)
                    m_cache[KnownValues.ValidUntil] = m_DC_validUntil.Value;
            }
        }

        /// <summary>
        /// Writes cached values back. Strings go to the control's ValueString, and DateTime values
        /// go to the date picker registered under the same key. For example, a cached "Subject_CN"
        /// string refills the common-name box, and a cached "ValidFrom" DateTime refills that
        /// picker.
        /// </summary>
        private void SetFromCache()
        {
            foreach (var kvp in m_cache)
            {
                if (kvp.Value is string)
                    GetSlave(kvp.Key).ValueString = kvp.Value as string;
                if (kvp.Value != null && kvp.Value is DateTime)
                {
                    var temp = GetSlave(kvp.Key) as IDynDateTimePicker;
                    temp.Value = (DateTime)kvp.Value;
                }
            }
        }

        /// <summary>
        /// Central handler for child value changes. An edit to any subject field or either validity
        /// date first hides the info line, marks the parameters as modified and resets the install
        /// control to "0", because the edited certificate would not be the one currently trusted.
        /// After that, the key of the control that changed selects one of the actions below.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            // Contains, not StartsWith, is used here. Any ID that includes "Subject_" anywhere
            // counts, for example "TableSubject_CN".
            if (iDynControl.Info.ID.Contains(certSubjectPrefix) || iDynControl == m_DC_validFrom || iDynControl == m_DC_validUntil)
            {
                if (m_DC_infoLine != null)
                    m_DC_infoLine.Visible = false;

                m_parametersModified = true;
                m_DC_install.ValueString = "0";
            }

            IDynControl temp = null;
            string parent = GetKey(iDynControl);

            switch (GetKey(iDynControl))
            {
                case KnownValues.UnloadCA:
                    // Unload is offered only when a certificate is loaded and the saved
                    // application-config location ranks above Off.
                    if (IsCAConfigured)
                        Unload();
                    break;

                case KnownValues.LoadCA:

                    // Load lists Off, smart token, USB file and both certificate stores, and
                    // starts at 0 (Off). The user must pick a store before GetCAcert can find a
                    // certificate and enable OK.
                    m_DC_KeyStore.GetSlave("Location").SetAttribute("valuemap", "0=Off|1=SmartToken|3=USB File|4=Current User Certificate Store|7=Local Machine Certificate Store");
                    m_DC_KeyStore.GetSlave("Location").ValueString = "0"; // Default value is off

                    // The table content control becomes the body of a modal dialog. It is detached
                    // from its tab page, and the dialog is parented to that tab page when the
                    // parent is a FormsDynTabPage.
                    temp = GetSlave(KnownValues.TableCAContent);
                    if (temp != null && temp.Control != null)
                    {
                        FormsDynTabPage parentFormsDynTab = temp.Info.IDynParentControl as FormsDynTabPage;
                        Control parentControl = parentFormsDynTab != null ? parentFormsDynTab.TabPage : null;

                        if (temp.Control.Parent != null)
                            temp.Control.Parent.Controls.Remove(temp.Control);

                        IDynControl okButton = GetSlave(KnownValues.OKButton);
                        IDynControl cancelButton = GetSlave(KnownValues.CancelButton);

                        var title = tr("Load CA");
                        okButton.ValueString = tr("Load");
                        cancelButton.ValueString = tr("Cancel");

                        // Subject fields are hidden while loading. Besides tidying the dialog,
                        // this changes GetCAcert: it compares names only while the Subject_CN
                        // control is visible, so during Load the match rests on the selected
                        // Certificate entry alone.
                        foreach (var kvp in m_registeredControlsByKey.Where(kvp => kvp.Key.StartsWith(certSubjectPrefix)))
                        {
                            kvp.Value.Visible = false;
                        }

                        // No date controls in the load CA dialog
                        if (m_DC_KeyStore != null)
                        {
                            m_DC_KeyStore.Mode = KeyStoreCM.OperationMode.ImportCA;
                            // Restricts the key list to entries that IsCACertificate accepts: a
                            // private key must be available and the KeyUsage extension must allow
                            // KeyCertSign. The filter is set back to null after the dialog closes.
                            m_DC_KeyStore.FilterKeys = klist =>
                            {
                                var klistCA = new Dictionary<string, CngKeyData>();
                                foreach (var kvp in klist)
                                {
                                    if (IsCACertificate(kvp.Value.Certificate, kvp.Value.Key))
                                    {
                                        klistCA.Add(kvp.Key, kvp.Value);
                                    }
                                }
                                return klistCA;
                            };
                        }
                        if (m_DC_validFrom != null)
                            m_DC_validFrom.Visible = false;
                        if (m_DC_validUntil != null)
                            m_DC_validUntil.Visible = false;

                        // OK starts disabled unless GetCAcert already finds a CA certificate.
                        // checkButtonState recomputes this on every location, target or
                        // certificate change and also updates the captured cert, so the
                        // certificate imported after OK is the last one the handler found.
                        Action checkButtonState = null;
                        X509Certificate2 cert = null;
                        if (m_DC_KeyStore != null)
                        {
                            cert = GetCAcert();
                            okButton.AlwaysDisabled = (cert == null);
                            checkButtonState = () =>
                            {
                                cert = GetCAcert();
                                okButton.AlwaysDisabled = (cert == null);
                            };

                            m_DC_KeyStore.locationChanged += checkButtonState;
                            m_DC_KeyStore.targetChanged += checkButtonState;
                            m_DC_KeyStore.certificateChanged += checkButtonState;
                        }

                        // Blocks until the modal dialog closes. The temporary handlers are then
                        // detached so they do not fire during later dialogs.
                        DialogResult result = EditMultipleValuesDialog.CreateGenericAutoSizeDialog(title, temp.Control, okButton, cancelButton, parentControl);

                        m_DC_KeyStore.locationChanged -= checkButtonState;
                        m_DC_KeyStore.targetChanged -= checkButtonState;
                        m_DC_KeyStore.certificateChanged -= checkButtonState;

                        // Only OK with a found certificate imports it. Cancel, or no matching
                        // certificate, leaves the existing certificate file untouched.
                        if (result == DialogResult.OK && cert != null)
                        {
                            Import(cert);
                        }

                        // Restores the visibility and filter changed for the Load dialog, so
                        // Create and Edit see the full set of controls.
                        foreach (var kvp in m_registeredControlsByKey.Where(kvp => kvp.Key.StartsWith(certSubjectPrefix)))
                        {
                            kvp.Value.Visible = true;
                        }

                        if (m_DC_KeyStore != null)
                            m_DC_KeyStore.FilterKeys = null;

                        if (m_DC_validFrom != null)
                            m_DC_validFrom.Visible = true;
                        if (m_DC_validUntil != null)
                            m_DC_validUntil.Visible = true;
                    }

                    // The flags are cleared before Reset and LoadValues so that the Load action is
                    // not reported as an unsaved change. LoadValues clears them again after
                    // refilling the controls.
                    m_locationChanged = false;
                    m_parametersModified = false;
                    Reset();
                    LoadValues();
                    break;

                case KnownValues.CreateCA:
                case KnownValues.Edit:
                    // Create offers Off first and starts at 0. Edit omits Off and starts at the
                    // saved application-config location, converted to its number. The local
                    // machine certificate store is offered by Load only.
                    var mode = "1=SmartToken|3=USB File|4=Current User Certificate Store";
                    var isCreate = GetKey(iDynControl) == KnownValues.CreateCA;
                    if (isCreate)
                        mode = "0=Off|" + mode;
                    m_DC_KeyStore.GetSlave("Location").SetAttribute("valuemap", mode);
                    m_DC_KeyStore.GetSlave("Location").ValueString = isCreate ? "0" : ((int)(KeyStoreCM.AppConfigInfo.ModeAppConfig)).ToString(); // Default value is off

                    temp = GetSlave(KnownValues.TableCAContent);
                    if (temp != null && temp.Control != null)
                    {
                        FormsDynTabPage parentFormsDynTab = temp.Info.IDynParentControl as FormsDynTabPage;
                        Control parentControl = parentFormsDynTab != null ? parentFormsDynTab.TabPage : null;

                        if (temp.Control.Parent != null)
                            temp.Control.Parent.Controls.Remove(temp.Control);

                        IDynControl okButton = GetSlave(KnownValues.OKButton);
                        IDynControl cancelButton = GetSlave(KnownValues.CancelButton);

                        var title = GetKey(iDynControl) == KnownValues.CreateCA ? tr("Create CA") : tr("Edit CA");
                        okButton.ValueString = GetKey(iDynControl) == KnownValues.CreateCA ? tr("Create") : tr("Save");
                        cancelButton.ValueString = tr("Cancel");

                        // Prefills the dialog from the last successful Create or Edit. For Create,
                        // the dates are then replaced by now and now plus SignatureValidity days.
                        // For example, with SignatureValidity 365, ValidUntil is exactly 365 days
                        // after ValidFrom.
                        SetFromCache();

                        if (GetKey(iDynControl) == KnownValues.CreateCA)
                        {
                            if (GetSlave(KnownValues.ValidFrom) is IDynDateTimePicker validFrom && GetSlave(KnownValues.ValidUntil) is IDynDateTimePicker validUntil)
                            {
                                validFrom.Value = DateTime.Now;
                                validUntil.Value = validFrom.Value.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity);
                            }
                        }

                        IDynControl cn = GetSlave(KnownValues.Subject_CN);
                        IDynControl okBtn = GetSlave(KnownValues.OKButton);

                        // Enables OK only when all of these hold: the CN text is at least 5
                        // characters long, every subject control passes IsValidData, and every
                        // key-store slave and the key-store control itself are valid. The
                        // "Password" slave is left out unless the store is file based. For
                        // example, "Test" keeps OK disabled, while "TestCA" passes the length
                        // check.
                        DynLayoutDefs.ValueChangedDelegate onChanged = (t) =>
                        {
                            string text = cn.ValueString;
                            bool valid = true;
                            bool newValid = !string.IsNullOrEmpty(text) && text.Length >= 5;

                            bool allValid = m_registeredControlsByKey.Where(kvp => kvp.Key.StartsWith(certSubjectPrefix))
                            .All(k => k.Value.IsValidData());

                            if (m_DC_KeyStore != null)
                            {
                                List<IDynControl> list = m_DC_KeyStore.GetSlaves().ToList();
                                if (!m_DC_KeyStore.IsFileKeyStore)
                                {
                                    IDynControl cPfxPassword = m_DC_KeyStore.GetSlave("Password");
                                    if (list.Contains(cPfxPassword))
                                        list.Remove(cPfxPassword);
                                }
                                allValid &= list.All(k => k.IsValidData());
                                allValid &= m_DC_KeyStore.IsValidData();
                            }

                            okBtn.AlwaysDisabled = !allValid || !newValid || !valid;
                        };

                        // OK starts disabled. onChanged runs only when a watched value changes, so
                        // OK stays disabled until the user edits a subject field or a key-store
                        // setting.
                        okButton.AlwaysDisabled = true;
                        // Registered certificate controls
                        foreach (var kvp in m_registeredControlsByKey.Where(kvp => kvp.Key.StartsWith(certSubjectPrefix)))
                        {
                            kvp.Value.valueChanged -= onChanged;
                            kvp.Value.valueChanged += onChanged;
                        }
                        // registered store controls
                        if (m_DC_KeyStore != null)
                        {
                            // SelfSigned mode also makes CheckCACertSate hide the info line while
                            // the dialog is open.
                            m_DC_KeyStore.Mode = KeyStoreCM.OperationMode.SelfSigned;
                            foreach (var kvp in m_DC_KeyStore.GetSlaves())
                            {
                                kvp.valueChanged -= onChanged;
                                kvp.valueChanged += onChanged;
                            }
                        }

                        DialogResult result = EditMultipleValuesDialog.CreateGenericAutoSizeDialog(title, temp.Control, okButton, cancelButton, parentControl);

                        // Remove events watching for key re-generation
                        cn.valueChanged -= onChanged;
                        foreach (var kvp in m_registeredControlsByKey.Where(kvp => kvp.Key.StartsWith(certSubjectPrefix)))
                        {
                            kvp.Value.valueChanged -= onChanged;
                        }
                        if (m_DC_KeyStore != null)
                        {
                            foreach (var kvp in m_DC_KeyStore.GetSlaves())
                            {
                                kvp.valueChanged -= onChanged;
                            }
                        }

                        // On OK, the order is: snapshot the values for the next dialog, let
                        // SaveChangesCert reuse or generate a certificate according to the flags,
                        // then flush the store. CacheData must run first, because Reset and
                        // LoadValues below overwrite the controls with values taken from the
                        // certificate.
                        if (result == DialogResult.OK)
                        {
                            CacheData();
                            SaveChangesCert();
                            Store.Instance.Flush();
                        }
                    }

                    // The flags are cleared whether the dialog was confirmed or cancelled, so
                    // edits made in a cancelled dialog are not reported as pending.
                    m_locationChanged = false;
                    //Load the CA for editing, unset the valueChanged flag
                    m_parametersModified = false;
                    Reset();
                    LoadValues();
                    break;

                case KnownValues.DownloadCA:
                    // Download and Show both act on the certificate loaded from
                    // CertificateLocation, not on the current key-store selection.
                    if (CertificateInfo != null && CertificateInfo.Certificate != null)
                    {
                        SaveCertificate(CertificateInfo.Certificate);
                    }
                    break;

                case KnownValues.ShowCA:
                    if (CertificateInfo != null && CertificateInfo.Certificate != null)
                    {
                        // Chain building and verification run on a worker thread. The certificate
                        // window is then opened on the UI thread through
                        // DeviceManager.SynchronizingObject, owned by the main window handle.
                        Task.Run(() =>
                        {
                            List<X509Certificate2> chain = new List<X509Certificate2> { CertificateInfo.Certificate };
                            CMSecurity.AnyChain(chain);
                            CertificateInfo.Certificate.Verify();
                            DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => { X509Certificate2UI.DisplayCertificate(CertificateInfo.Certificate, GlobalState.Instance.MainWindow.Handle); }), null);
                        });
                    }
                    break;

                case KnownValues.Install:
                    // Adds or removes the certificate in the current user's Root store, depending
                    // on the install control's value.
                    InstallCertificate();
                    break;

                case KnownValues.DeleteCA:
                    // RemoveCACert asks for confirmation itself. The view is refreshed whether or
                    // not the user confirmed.
                    RemoveCACert();
                    Reset();
                    LoadValues();
                    break;
            }
        }
        
     
        /// <summary>
        /// Asks for a target file, then writes the certificate as raw DER (filter 1, .crt) or as
        /// PEM text. PEM output is the BeginCert line, the base64 of the DER bytes broken into
        /// 76-character lines, and the EndCert line. Returns without writing if the certificate is
        /// null, the dialog is cancelled or the path is empty.
        /// </summary>
        void SaveCertificate(X509Certificate2 cert)
        {
            if (cert == null)
                return;

            String path = "";
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.CheckPathExists = false;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.DefaultExt = "crt";
            saveFileDialog.Filter = "Certificate files (*.crt)|*.crt*|Certificate files (*.pem)|*.pem*";
            saveFileDialog.AddExtension = true;

            // The default file name tries the DNS name, then the alternative DNS name, then
            // FriendlyName, and finally "MicroCA". Illegal path characters are replaced with '_'.
            // For example, a certificate with none of these names is offered as "MicroCA".
            string fileName = cert.GetNameInfo(X509NameType.DnsName, false);
            if (string.IsNullOrEmpty(fileName))
                fileName = cert.GetNameInfo(X509NameType.DnsFromAlternativeName, false);
            if (string.IsNullOrEmpty(fileName))
                fileName = cert.FriendlyName;
            if (string.IsNullOrEmpty(fileName))
                fileName = "MicroCA";
            
            saveFileDialog.FileName = PathFileTools.ReplaceIllegalChars(String.Format("{0}", fileName), '_');
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;

            path = saveFileDialog.FileName;
            saveFileDialog.Dispose();

            if (string.IsNullOrEmpty(path))
                return;

            // FilterIndex 1 is the .crt entry. The extension is appended when missing, and
            // EndsWith is case-sensitive here, so "ca.CRT" becomes "ca.CRT.crt".
            if (saveFileDialog.FilterIndex == 1)
            {
                if (!path.EndsWith(".crt"))
                    path += ".crt";

                System.IO.File.WriteAllBytes(path, cert.Export(X509ContentType.Cert));

            }
            else
            {
                if (!path.EndsWith(".pem"))
                    path += ".pem";

                StringBuilder builder = new StringBuilder();
                builder.AppendLine(CryptoConstants.BeginCert);
                builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), System.Base64FormattingOptions.InsertLineBreaks));
                builder.AppendLine(CryptoConstants.EndCert);

                System.IO.File.WriteAllText(path, builder.ToString());
            }
        }

        /// <summary>
        /// Fills every registered control except the date pickers, the key store and SignFile with
        /// Get(key). A null from Get leaves the control unchanged, while an empty string clears it.
        /// Dates come from the certificate's NotBefore and NotAfter; with no certificate they
        /// default to now and now plus SignatureValidity days. Attribute bindings are refreshed
        /// last, and the suspend and resume calls around all this batch the layout updates.
        /// </summary>
        private void SetValuesForRegistredControls()
        {
            SuspendLayout();
            foreach (var kvp in m_registeredControlsByKey)
            {
                IDynControl dynControl = kvp.Value;
                if (dynControl != null && dynControl != m_DC_validFrom && dynControl != m_DC_validUntil && dynControl != m_DC_KeyStore)
                {
                    string key = GetKey(dynControl);
                    if (key == KnownValues.SignFile)
                        continue;
                    object value = Get(key);
                    if (value != null)
                        dynControl.ValueString = value.ToString();
                }
            }

            DateTime validFrom = DateTime.Now;
            DateTime validUntil = DateTime.Now.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity);
            // CertificateInfo itself is not null here, because LoadCertificateFile always returns
            // an object; only the certificate inside it can be null.
            if (CertificateInfo.Certificate != null)
            {
                validFrom = CertificateInfo.Certificate.NotBefore;
                validUntil = CertificateInfo.Certificate.NotAfter;
            }

            if (m_DC_validFrom != null)
                m_DC_validFrom.Value = validFrom;
            if (m_DC_validUntil != null)
                m_DC_validUntil.Value = validUntil;

            SetRegistredAttributes();
            ResumeLayout();
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public override bool IsValueChanged
        {
            get
            {
                // Combines both flags with the install control's own change mark. The base value
                // stored by the setter is not consulted.
                return m_locationChanged | m_parametersModified | ((m_DC_install != null) && m_DC_install.IsValueChanged);
            }
            set
            {
                base.IsValueChanged = value;
            }
        }

        /// <summary>
        /// Creates the shared ClassInfo named "microCA" on first call. Both the desktop and the web
        /// factory create a new MicroCA.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("microCA");
                m_classInfo.createControl = createControl => new MicroCA();
                m_classInfo.createWebControl = createControl => new MicroCA();
            }
            return m_classInfo;
        }

        /// <summary>
        /// Returns a display value for a key. Button keys return translated labels whatever the
        /// state. If the selected location is Unknown or Off, every other key returns empty, except
        /// TableSubject_CN, which returns "Not configured". Otherwise the value comes from the
        /// certificate or the key store. Any exception during lookup is swallowed, and the current
        /// retVal is returned instead.
        /// </summary>
        public override object Get(string key)
        {
            string retVal = string.Empty;

            if (key == KnownValues.CreateCA)
            {
                return tr("Create");
            }
            if (key == KnownValues.LoadCA)
            {
                return tr("Load");
            }
            if (key == KnownValues.UnloadCA)
            {
                return tr("Unload");
            }

            Store.KeyLocation keyStoreSelect = Store.KeyLocation.Unknown;
            if (m_DC_KeyStore != null)
            {
                keyStoreSelect = m_DC_KeyStore.KeyLocation;
            }
            if (keyStoreSelect == Store.KeyLocation.Unknown || keyStoreSelect == Store.KeyLocation.Off)
            {
                if (key == KnownValues.TableSubject_CN)
                    return tr("Not configured");
                return string.Empty;
            }
            try
            {
                if (CertificateInfo != null)
                {
                    X509Certificate2 cert = CertificateInfo.Certificate;
                    if (cert!= null)
                    {
                        // The text after the prefix names the subject attribute. For
                        // "TableSubject_CN", idx is 5 and Substring(5 + 8) gives "CN". If the
                        // attribute is missing, TryGetValue sets retVal to null, so
                        // SetValuesForRegistredControls leaves that control unchanged.
                        if (key.Contains(certSubjectPrefix))
                        {
                            int idx = key.IndexOf(certSubjectPrefix);
                            CertificateInfo.Subject.TryGetValue(key.Substring(certSubjectPrefix.Length + idx), out retVal);
                            return retVal;
                        }
                        

                        // Takes the text after "CN=" up to the next comma. For "CN=Root, O=Org",
                        // idx is 0, idx2 is 7 and Substring(3, 4) gives "Root". If the issuer has
                        // no "CN=", the lookup falls through to the later checks and ends with an
                        // empty string.
                        if (key == KnownValues.TableIssuer_CN)
                        {
                            // Extract Issuer_CN
                            var idx = cert.Issuer.IndexOf("CN=");
                            if (idx >= 0)
                            {
                                var idx2 = cert.Issuer.IndexOf(",", idx + 3);
                                if (idx2 > 0)
                                    return cert.Issuer.Substring(idx + 3, idx2 - idx - 3);
                                else
                                    return cert.Issuer.Substring(idx + 3);
                            }
                        }

                        if (key == KnownValues.TableValidUntil)
                        {
                            return cert.NotAfter.ToString();
                        }

                        // Uses the public key OID's friendly name, and appends the key size for
                        // RSA, which gives text such as "RSA 2048".
                        if (key == KnownValues.TableKeyType)
                        {
                            string algo = cert.PublicKey.Oid.FriendlyName;
                            if (algo.StartsWith("RSA"))
                                algo += " " + cert.PublicKey.Key.KeySize.ToString();
                            return algo;
                        }
                    }
                }

                if (key == KnownValues.TableStore && m_DC_KeyStore != null)
                {
                    return m_DC_KeyStore.KeyLocationName;
                }

                // bool.ToString yields "True" or "False", based on whether the certificate's
                // thumbprint is in the current user's Root store.
                if (key == KnownValues.Install)
                {
                    return IsCACertTrusted().ToString();
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// The key store is loaded first because EnableControls reads its KeyLocation. The controls
        /// are then filled and enabled, the flags and every control's change mark are cleared, and
        /// listeners are notified.
        /// </summary>
        public override void LoadValues()
        {
            if (m_DC_KeyStore != null)
                m_DC_KeyStore.LoadValues();

            SetValuesForRegistredControls();
            EnableControls();
            m_parametersModified = false;
            m_locationChanged = false;

            foreach (var idc in m_registeredControlsByKey.Values)
            {
                idc.IsValueChanged = false;
            }

            SendEventValueReceived();
        }

        /// <summary>
        /// No certificate is written here; the Create and Edit dialogs do that through
        /// SaveChangesCert. This only clears the change state and raises the saved event.
        /// </summary>
        public override void SaveValues()
        {
            IsValueChanged = false;
            SendEventValueSaved();
        }

        /// <summary>
        /// After confirmation, this sets the saved location to Off, drops the cache and deletes the
        /// certificate file. Key material in the key store is not touched; only RemoveCACert calls
        /// TryRemoveKey. Failures to delete the file are ignored.
        /// </summary>
        private void Unload()
        {
            if (TopMostMessageBox.Show(tr("Do you really want to unload the CA certificate?"), tr("Unload CA Certificate"),
                   MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                KeyStoreCM.AppConfigInfo.ModeAppConfig = Store.KeyLocation.Off;
                s_certInfo = null;
                if (!string.IsNullOrEmpty(CertificateLocation) && System.IO.File.Exists(CertificateLocation))
                {
                    try
                    {
                        System.IO.File.Delete(CertificateLocation);
                    }
                    catch (Exception)
                    {
                    }
                }

                Reset();
                LoadValues();
            }
        }

        /// <summary>
        /// Does nothing unless both the key store and the certificate are present. Otherwise it
        /// writes the certificate as DER to CertificateLocation and then saves the key-store
        /// control's values.
        /// </summary>
        private void Import(X509Certificate2 cert)
        {
            if (m_DC_KeyStore != null && cert != null)
            {
                System.IO.File.WriteAllBytes(CertificateLocation, cert.Export(X509ContentType.Cert));
                s_certInfo = null; // Zwingt Neuladen
                m_DC_KeyStore.SaveValues();
            }
        }

        /// <summary>
        /// Has two stages. If only the location changed and GetCAcert finds a CA at a File or
        /// SmartCard location, the user may reuse it; Yes writes that certificate and sets
        /// suppresOverwrite, which skips generation. Otherwise, any pending change validates the
        /// target, asks for confirmation and writes a new self-signed certificate. An invalid
        /// target shows an error and returns before the key-store values are saved.
        /// </summary>
        private void SaveChangesCert()
        {
            bool regenerate = false;
            bool suppresOverwrite = false;

            if (!m_parametersModified && m_locationChanged)
            {
                string message = null;
                X509Certificate2 certificate = null;
                if (m_DC_KeyStore != null)
                {
                    certificate = GetCAcert();
                    if (certificate != null)
                    {
                        if (m_DC_KeyStore.KeyLocation == Store.KeyLocation.File)
                            message = tr("A certificate already exists in the given path. Do you want to import it?");
                        else if (m_DC_KeyStore.KeyLocation == Store.KeyLocation.SmartCard)
                            message = tr("Do you want to use the existing certificate?");
                    }
                }
                if (message != null && TopMostMessageBox.Show(message, tr("File exists"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if (certificate != null)
                    {
                        System.IO.File.WriteAllBytes(CertificateLocation, certificate.Export(X509ContentType.Cert));
                        s_certInfo = null; // Zwingt Neuladen
                        suppresOverwrite = true;
                    }
                    else
                        certificate = null;
                }
            }

            Store.KeyLocation keyStoreSelect = Store.KeyLocation.Unknown;
            string pfxPath = string.Empty;
            string pfxPassword = string.Empty;
            if (m_DC_KeyStore != null)
            {
                pfxPassword = m_DC_KeyStore.GetSlave("Password").ValueString;
                // GetTarget returns the file path or reader for the selection and reports the
                // selected location through the out parameter; IsCertificateStoreValid then checks
                // them.
                pfxPath = m_DC_KeyStore.GetTarget(out keyStoreSelect);
            }

            if (m_locationChanged || m_parametersModified)
            {
                if (!suppresOverwrite)
                {
                    if (IsCertificateStoreValid(keyStoreSelect, pfxPath, true))
                    {
                        if (!regenerate)
                        {
                            string message = CertificateInfo.Certificate == null ? tr("Confirm to create a new certificate.") : tr("Do you want to replace the certificate by a new one?\n This action will destroy the current CA certificate.");
                            if (TopMostMessageBox.Show(message, tr("Generate Certificate"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                            {
                                regenerate = true;
                            }
                        }
                        if (regenerate)
                        {
                            // The pickers hold local time, and the certificate is created with UTC
                            // bounds. For example, at UTC+2, 10:00 local becomes 08:00 UTC.
                            DateTime valid_from = TimeZoneInfo.ConvertTimeToUtc(m_DC_validFrom.Value);
                            DateTime valid_until = TimeZoneInfo.ConvertTimeToUtc(m_DC_validUntil.Value);

                            // The new certificate is written only when creation returns one. If it
                            // returns null, the previous certificate file remains.
                            X509Certificate2 certificate = m_DC_KeyStore.CreateSelfSignedCertificate(this, valid_from, valid_until, pfxPassword, true);

                            if (certificate != null)
                            {
                                System.IO.File.WriteAllBytes(CertificateLocation, certificate.Export(X509ContentType.Cert));
                                s_certInfo = null; // Zwingt Neuladen
                            }
                        }
                    }
                    else
                    {
                        TopMostMessageBox.Show(tr("Target key store configuration invalid."), tr("Error"));
                        return;
                    }
                }
            }

            if (m_DC_KeyStore != null)
                m_DC_KeyStore.SaveValues();

            IsValueChanged = false;
        }

        /// <summary>
        /// Checks dates only when the selected location is not Off. ValidFrom must be strictly
        /// earlier than ValidUntil, so equal values also fail and add the translated error message.
        /// </summary>
        public override bool IsValidData()
        {
            bool retVal = true;

            if (m_DC_KeyStore.KeyLocation != Store.KeyLocation.Off)
            {
                if (m_DC_validFrom != null && m_DC_validUntil != null)
                {
                    if (m_DC_validFrom.Value.CompareTo(m_DC_validUntil.Value) >= 0)
                    {
                        AddErrorMessage(tr("The Valid until date must be later than the Valid from date."));
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Translates text in the "MicroCA" context; every user-visible string in this class passes
        /// through here.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("MicroCA", text);
        }

        /// <summary>
        /// The default path is the application data directory plus "/CA/Certificate.der", and the
        /// CA directory is created on first access. Setting a path also clears s_certInfo, so the
        /// next read uses the new file.
        /// </summary>
        public static string CertificateLocation
        {
            get
            {
                if (s_certificatePath == null)
                {
                    string certificateDir = Config.GetApplicationDataDir() + "/CA";
                    if (!System.IO.Directory.Exists(certificateDir))
                        System.IO.Directory.CreateDirectory(certificateDir);
                    s_certificatePath = certificateDir + "/Certificate.der";
                }
                return s_certificatePath;
            }
            set
            {
                s_certInfo = null;
                s_certificatePath = value;
            }
        }

        public static bool IsCAConfigured
        {
            get
            {
                // Needs a loaded certificate and a saved application-config location that ranks
                // above Off in the enum's ordering.
                return CertificateInfo != null && CertificateInfo.Certificate != null && KeyStoreCM.AppConfigInfo.ModeAppConfig > Store.KeyLocation.Off;
            }
        }

        /// <summary>
        /// Reads the certificate on first use and after each invalidation. LoadCertificateFile
        /// always returns an object, so this property does not return null, although the
        /// certificate inside it may be null.
        /// </summary>
        public static CertificateInfo CertificateInfo
        {
            get
            {
                if (s_certInfo == null)
                {
                    s_certInfo = LoadCertificateFile();
                }
                return s_certInfo;
            }
        }

        /// <summary>
        /// Detaches the handlers from the key store and from the shared Store.Instance. It then
        /// sets m_disposed so that callbacks already queued return without touching controls.
        /// </summary>
        public override void Dispose()
        {
            if (m_DC_KeyStore != null)
            {
                m_DC_KeyStore.locationChanged -= m_DC_KeyStore_locationChanged;
                m_DC_KeyStore.targetChanged -= m_DC_KeyStore_locationChanged;
                m_DC_KeyStore.paramsChanged -= m_DC_KeyStore_paramsChanged;
            }
            Store.Instance.storeListChanged -= StoreListChanged;
            m_disposed = true;
            base.Dispose();
        }

        /// <summary>
        /// Opens the current user's Root store read-only and reports whether a certificate with the
        /// same thumbprint is present. Returns false when no certificate is loaded.
        /// </summary>
        private bool IsCACertTrusted()
        {
            bool result = false;
            if (CertificateInfo.Certificate != null)
            {
                X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                var foundCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, CertificateInfo.Certificate.Thumbprint, false);
                result = store.Certificates.Find(X509FindType.FindByThumbprint, CertificateInfo.Certificate.Thumbprint, false).Count > 0;
                store.Close();
            }
            return result;
        }

        /// <summary>
        /// With import true (after a location change), the info line is shown when a CA is present
        /// in the selected store, and the Load button is enabled. With import false (after a store
        /// list change), a warning is shown when the CA is missing. In SelfSigned mode the line is
        /// always hidden. Signing availability is then recomputed.
        /// </summary>
        private void CheckCACertSate(bool import)
        {
            if (m_disposed)
                return;
            // Adjust indication
            if (m_DC_KeyStore != null)
            {
                X509Certificate2 cert = GetCAcert();
                bool caPresent = (cert != null);
                if (m_DC_infoLine != null)
                {
                    string message = string.Empty;
                    bool show = false;
                    if (import)
                    {
                        show = caPresent;
                        // enable "Load"
                        IDynControl loadButton = GetSlave(KnownValues.OKButton);
                        // OKButton is the shared OK control of whichever dialog is open; during
                        // Load it acts as the Load button.
                        loadButton.AlwaysDisabled = false;
                    }
                    else
                    {
                        show = !caPresent;
                        if (!caPresent)
                        {
                            message = tr("Target doesn't contains configured CA certificate.");
                        }
                    }
                    if (m_DC_KeyStore.Mode == KeyStoreCM.OperationMode.SelfSigned)
                    {
                        message = string.Empty;
                        show = false;
                    }
                    m_DC_infoLine.Visible = show;
                    m_DC_infoLine.SetAttribute("msgraw", message);
                }
                CheckEnableSign(m_DC_KeyStore.KeyLocation);
            }
        }

        /// <summary>
        /// Signing is enabled only when all of these hold: the given location equals the saved
        /// application-config location, that saved store is valid, and no location change is
        /// pending.
        /// </summary>
        private void CheckEnableSign(Store.KeyLocation location)
        {
            if (m_DC_signFile != null)
            {
                bool activate = KeyStoreCM.AppConfigInfo.ModeAppConfig == location;
                activate &= IsAppConfigCertificateStoreValid() && !m_locationChanged;
                m_DC_signFile.AlwaysDisabled = !activate;
            }
        }

        /// <summary>
        /// Maps the saved location to its target: File gives PfxPath, SmartCard gives the reader,
        /// SoftKeyStore gives the current user store, and TPM gives the current user's My store
        /// target. LocalMachineSoftKeyStore is checked as SoftKeyStore with the local machine
        /// target. Any other location keeps an empty target and so counts as invalid.
        /// </summary>
        private bool IsAppConfigCertificateStoreValid()
        {
            bool retVal = false;
            if (m_DC_KeyStore != null)
            {
                Store.KeyLocation location = KeyStoreCM.AppConfigInfo.ModeAppConfig;
                string target = string.Empty;
                if (location == Store.KeyLocation.File)
                    target = KeyStoreCM.AppConfigInfo.PfxPath;
                if (location == Store.KeyLocation.SmartCard)
                    target = KeyStoreCM.AppConfigInfo.Reader;
                if (location == Store.KeyLocation.SoftKeyStore)
                    target = SoftwareKeyStore.CurrentUser;
                if (location == Store.KeyLocation.TPM)
                    target = SoftwareKeyStore.GetTarget(StoreLocation.CurrentUser, StoreName.My);
                if (location == Store.KeyLocation.LocalMachineSoftKeyStore)
                {
                    location = Store.KeyLocation.SoftKeyStore;
                    target = SoftwareKeyStore.LocalMachine;
                }

                retVal = IsCertificateStoreValid(location, target, false);
            }

            return retVal;
        }

        /// <summary>
        /// The baseline result is that the target is non-empty. For File, the directory must exist
        /// if one is given and the file name must be non-empty: "C:\missing\ca.pfx" fails, while a
        /// bare "ca.pfx" passes. An exception keeps the baseline. For SmartCard, a reader is enough
        /// when creating; otherwise GetCAcert must also find a CA there.
        /// </summary>
        private bool IsCertificateStoreValid(Store.KeyLocation location, string target, bool isCreate)
        {
            bool retVal = !string.IsNullOrEmpty(target);
            if (location == Store.KeyLocation.File)
            {
                try
                {
                    if (!string.IsNullOrEmpty(target))
                    {
                        string directory = System.IO.Path.GetDirectoryName(target);
                        bool bValid = true;
                        if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                            bValid = false;

                        retVal = bValid && !string.IsNullOrEmpty(System.IO.Path.GetFileName(target));
                    }
                }
                catch (Exception)
                {
                }
            }
            if (location == Store.KeyLocation.SmartCard)
            {
                retVal &= isCreate || GetCAcert() != null;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only when all of these hold: a CNG public key can be obtained for the
        /// certificate's algorithm, a private key is available from the certificate, its CNG key or
        /// the supplied key, and the KeyUsage extension includes KeyCertSign. Any exception or a
        /// missing extension gives false. If there are several KeyUsage extensions, the last one
        /// decides.
        /// </summary>
        public static bool IsCACertificate(X509Certificate2 cert, CngKey key)
        {
            if (cert != null)
            {
                try
                {
                    CngKey cngKey = CngHelper.GetPublicKeyCNG(cert, key?.Provider ?? CngProvider.MicrosoftSoftwareKeyStorageProvider, Crypto.GetAlgorithmGroup(cert, false));   // throws exception if cert contains unsupported algorithm
                    bool hasPrivateKey = cert.HasPrivateKey || CngHelper.HasCngKey(cert) || key != null;
                    if (hasPrivateKey)
                    {
                        X509KeyUsageExtension keyExtension = null;
                        foreach (var ext in cert.Extensions)
                        {
                            if (ext.Oid.Value == CryptoConstants.KeyUsageOid)
                            {
                                keyExtension = ext as X509KeyUsageExtension;
                            }
                        }
                        if (keyExtension == null || (keyExtension.KeyUsages & X509KeyUsageFlags.KeyCertSign) != X509KeyUsageFlags.KeyCertSign)
                            return false;

                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the key store's keys for a CA certificate. An entry matches when its key equals
        /// the visible Certificate path, or when its key name equals the visible Subject_CN text.
        /// Hidden controls contribute null and never match. The first matching CA wins, and null is
        /// returned when the store has no key list.
        /// </summary>
        private X509Certificate2 GetCAcert()
        {
            var list = m_DC_KeyStore.GetKeys();
            IDynControl certControl = m_DC_KeyStore.GetSlave("Certificate");
            IDynControl subjectControl = GetSlave(KnownValues.Subject_CN);

            string path = certControl.Visible ? certControl.ValueString : null;
            string name = subjectControl.Visible ? subjectControl.ValueString : null;
            X509Certificate2 cert = null;

            if (list == null)
                return cert;

            foreach (var kvp in list)
            {
                if (IsCACertificate(kvp.Value.Certificate, kvp.Value.Key))
                {
                    if (!string.IsNullOrEmpty(path) && kvp.Key == path)
                        cert = kvp.Value.Certificate;
                    if (!string.IsNullOrEmpty(name) && name == KeyStoreCM.GetKeyName(kvp.Value.Certificate, false))
                        cert = kvp.Value.Certificate;
                    if (cert != null) break;
                }
            }
            return cert;
        }

        /// <summary>
        /// Pushes Get(key) as a string into every bound attribute of its target control. Targets
        /// that are null and values that are null are skipped.
        /// </summary>
        protected void SetRegistredAttributes()
        {
            foreach (KeyValuePair<string, List<AttributeInfo>> kvp in m_registredAttibutesByKey)
            {
                foreach (var itm in kvp.Value)
                {
                    IDynControl targetIDynControl = itm.TargetIDynControl;
                    if (targetIDynControl != null)
                    {
                        object value = Get(kvp.Key);
                        if (value != null)
                            targetIDynControl.SetAttribute(itm.AttributeName, value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Every registered control except tables, OK, Cancel and LoadCA is enabled only while a
        /// real location (neither Off nor Unknown) is selected. The action buttons are visible only
        /// when a CA is configured, and Create and Load are disabled in that state. The info line
        /// is hidden and signing is recomputed.
        /// </summary>
        private void EnableControls()
        {
            bool storedialogOwner = false;
            Store.KeyLocation keyStoreSelectedLocation = Store.KeyLocation.Unknown;
            if (m_DC_KeyStore != null)
            {
                keyStoreSelectedLocation = m_DC_KeyStore.KeyLocation;
                storedialogOwner = keyStoreSelectedLocation != Store.KeyLocation.Off && keyStoreSelectedLocation != Store.KeyLocation.Unknown;
            }

            foreach (var kvp in m_registeredControlsByKey)
            {
                string key = kvp.Key;
                if ((kvp.Value is DynTableLayoutPanel) || (key == KnownValues.OKButton) || (key == KnownValues.CancelButton) || (key == KnownValues.LoadCA))
                    continue;
                kvp.Value.AlwaysDisabled = !storedialogOwner;
            }

            bool valid = IsCAConfigured;
            GetSlave(KnownValues.DownloadCA).Visible = valid;
            GetSlave(KnownValues.SignFile).Visible = valid;
            GetSlave(KnownValues.ShowCA).Visible = valid;
            GetSlave(KnownValues.Edit).Visible = valid;
            GetSlave(KnownValues.DeleteCA).Visible = valid;
            GetSlave(KnownValues.UnloadCA).Visible = valid;
            GetSlave(KnownValues.Install).Visible = valid;
            GetSlave(KnownValues.CreateCA).AlwaysDisabled = valid;
            GetSlave(KnownValues.LoadCA).AlwaysDisabled = valid;
            if (m_DC_infoLine != null)
                m_DC_infoLine.Visible = false;
            CheckEnableSign(keyStoreSelectedLocation);
        }

        /// <summary>
        /// An install value of "0" removes the certificate from the current user's Root store; any
        /// other value adds it. A CryptographicException from the store is ignored, and nothing
        /// happens when no certificate is loaded.
        /// </summary>
        void InstallCertificate()
        {
            if (CertificateInfo.Certificate != null)
            {
                X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    if (m_DC_install.ValueString != "0")
                        store.Add(CertificateInfo.Certificate);
                    else
                        store.Remove(CertificateInfo.Certificate);
                }
                catch (CryptographicException)
                {
                }
                store.Close();
            }
        }

        /// <summary>
        /// A missing or unreadable file gives a CertificateInfo that wraps a null certificate. Read
        /// errors are logged rather than thrown.
        /// </summary>
        private static CertificateInfo LoadCertificateFile()
        {
            X509Certificate2 cert = null;
            if (System.IO.File.Exists(CertificateLocation))
            {
                try
                {
                    cert = new X509Certificate2(CertificateLocation);
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Error, ex.ToString());
                }
            }

            return new CertificateInfo(cert);
        }

        /// <summary>
        /// After confirmation, removes the key from the saved store by its DNS and alternative DNS
        /// names, sets the saved location to Off, and deletes the PFX file for a File location. It
        /// then deletes the certificate file, ignoring any delete failures. The cache is cleared
        /// whenever the user confirms, even if no CA was configured.
        /// </summary>
        private void RemoveCACert()
        {
            if (TopMostMessageBox.Show(tr("Do you really want to delete the CA certificate?"), tr("Delete CA Certificate"),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
            {
                if (m_DC_KeyStore != null && CertificateInfo != null && CertificateInfo.Certificate != null)
                {
                    Store.KeyLocation location = KeyStoreCM.AppConfigInfo.ModeAppConfig;
                    string target = string.Empty;
                    if (location == Store.KeyLocation.SmartCard)
                        target = KeyStoreCM.AppConfigInfo.Reader;
                    if (location == Store.KeyLocation.File)
                        target = KeyStoreCM.AppConfigInfo.PfxPath;
                    m_DC_KeyStore.TryRemoveKey(location, target, new string[] { CertificateInfo.Certificate.GetNameInfo(X509NameType.DnsName, false), CertificateInfo.Certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false) });

                    KeyStoreCM.AppConfigInfo.ModeAppConfig = Store.KeyLocation.Off;
                    if (location == Store.KeyLocation.File && !string.IsNullOrEmpty(target) && System.IO.File.Exists(target))
                    {
                        try
                        {
                            System.IO.File.Delete(target);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Delete CA Certificate
                    if (!string.IsNullOrEmpty(CertificateLocation) && System.IO.File.Exists(CertificateLocation))
                    {
                        try
                        {
                            System.IO.File.Delete(CertificateLocation);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                s_certInfo = null;
            }
        }

        /// <summary>
        /// Lets the user pick a request file, passes its text to KeyStoreGUI.SignCSR and writes the
        /// returned DER bytes beside it with a ".cer" extension; for example, "req.csr" produces
        /// "req.cer". A null result shows an error instead.
        /// </summary>
        private void OnSignFile(IDynControl idc)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Request (*.csr)|*.csr;|All (*.*)|*.*";
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string error_csr;
                byte[] cert_der = KeyStoreGUI.SignCSR(out error_csr, System.IO.File.ReadAllText(openFileDialog.FileName));
                if (cert_der != null)
                    System.IO.File.WriteAllBytes(System.IO.Path.ChangeExtension(openFileDialog.FileName, "cer"), cert_der);
                else
                    TopMostMessageBox.Show(tr("The signing request is not compatible!"), "Error");
            }
        }

        /// <summary>
        /// Has the same effect as a subject edit in OnValueChanged: the info line is hidden, the
        /// parameters are marked as modified, and trust installation is reset to "0".
        /// </summary>
        private void m_DC_KeyStore_paramsChanged()
        {
            if (m_DC_infoLine != null)
                m_DC_infoLine.Visible = false;

            m_parametersModified = true;
            m_DC_install.ValueString = "0";
        }

        /// <summary>
        /// EnableControls runs before m_locationChanged is set, so its CheckEnableSign call still
        /// sees the old flag. The later CheckCACertSate call runs CheckEnableSign again with the
        /// flag set, which then disables signing.
        /// </summary>
        private void m_DC_KeyStore_locationChanged()
        {
            EnableControls();
            m_locationChanged = true;
            m_DC_install.ValueString = "0";

            CheckCACertSate(true);
        }

        /// <summary>
        /// Returns early when no certificate is loaded or the manager has been disposed. When
        /// raised off the UI thread, it re-posts itself through Info.Sync and does the check there.
        /// </summary>
        private void StoreListChanged()
        {
            if (CertificateInfo.Certificate == null)
                return;

            if (m_disposed)
                return;

            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Action( StoreListChanged), null);
                return;
            }
            // Adjust indication
            CheckCACertSate(false);
        }
    }
}
