/*
 * Creates a backup certificate and installs it, with its usage assignments, on all target devices
 * of the dialog. LoadValues asks every device for its certificate list and usage options. When the
 * last device replies, ProcessReceivedValuesFromValueForwarder keeps the trusted usages that all
 * devices offer and reads their current assignments. On SubjectCreate, CreateCert obtains a
 * certificate, uploads it, re-reads the lists to find its label and appends that label to each
 * kept usage, reporting progress at 5, 50, 75, 85 and 100. Device callbacks reach the UI through
 * Info.Sync, and the shared m_cts lets SubjectCancel stop the chain between steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Certificates.Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class VrmBackupKey : KeyStoreCM
    {
        /// <summary>
        /// Keys of registered controls, compared in RegisterControl, OnValueChanged and
        /// SetProgress; these three are also left out of the generic value refresh.
        /// </summary>
        internal const string CreateDialog = "CreateDialog";
        internal const string Progress = "Progress";
        internal const string Add = "Add";

        /// <summary>
        /// Checked by every step of CreateCert and passed to its waits. It is replaced on Add and
        /// Reset and cancelled by SubjectCancel. The continuations read the field itself, so they
        /// see whichever source is current when they run.
        /// </summary>
        CancellationTokenSource m_cts = new CancellationTokenSource();
        /// <summary>
        /// Last value passed to SetProgress; SetValuesForRegistredControls reapplies it after the
        /// base refresh. It is set back to 0 when progress reaches 100.
        /// </summary>
        int m_lastProgress;
        /// <summary>
        /// Set once the create dialog has been shown, and cleared when it closes or on Reset; while
        /// set, SetValuesForRegistredControls returns at once.
        /// </summary>
        bool m_ignoreUpdatge;
        /// <summary>
        /// Collects receive errors from all device replies of one LoadValues round; LoadValues
        /// clears it before sending.
        /// </summary>
        bool m_readError;

        DynDialog m_createDialog;

        /// <summary>
        /// One ValueCollection per device, set in LoadValues; the upload, usage writes and usage
        /// reads are queued into it and sent together.
        /// </summary>
        DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        /// <summary>
        /// The only usages a backup certificate is assigned to; their order matches the counters in
        /// ProcessReceivedValuesFromValueForwarder.
        /// </summary>
        static ConfCertificateUsageOptions.UsageEn[] recUsage = new ConfCertificateUsageOptions.UsageEn[] { ConfCertificateUsageOptions.UsageEn.REC_1_Trusted, ConfCertificateUsageOptions.UsageEn.REC_2_Trusted };

        /// <summary>
        /// The entries of recUsage that every device offers, filled after a successful load and
        /// cleared on Reset; the new certificate is added to each of them.
        /// </summary>
        List<ConfCertificateUsageOptions.UsageEn> m_avaialbleUsages = new List<ConfCertificateUsageOptions.UsageEn>();

        private IEnumerable<IDevice> Devices
        {
            get
            {
                return Info.IDynParentControl.IResourceView.Targets.Devices;
            }
        }

        protected override bool CacheEnabled
        {
            get
            {
                return false;
            }
        }

        static string tr(string text)
        {
            return Translator.Translate("VrmBackupKey", text);
        }

        #region Overrides

        /// <summary>
        /// Handlers are removed before they are added, so registering the same dialog twice does
        /// not run CreateDialogShown or CreateDialogClosed twice per event.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);

            if (key == CreateDialog)
            {
                m_createDialog = iDynControl as DynDialog;
                m_createDialog.DControl.Shown -= CreateDialogShown;
                m_createDialog.DControl.FormClosed -= CreateDialogClosed;
                m_createDialog.DControl.Shown += CreateDialogShown;
                m_createDialog.DControl.FormClosed += CreateDialogClosed;
            }
        }

        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            // Only the dialog currently held is unhooked; deregistering another control under the
            // same key leaves it in place.
            if (key == CreateDialog && m_createDialog == iDynControl)
            {
                m_createDialog.DControl.Shown -= CreateDialogShown;
                m_createDialog.DControl.FormClosed -= CreateDialogClosed;
                m_createDialog = null;
            }
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            // Add gives a fresh cancellation source, so a cancel from an earlier run does not stop
            // the next one. It then shows the dialog and asks the parent control to reload values.
            if (GetKey(iDynControl) == Add && m_createDialog != null)
            {
                m_cts = new CancellationTokenSource();
                m_createDialog.Show();
                Info.IDynParentControl.LoadValues(null);
            }

            // SubjectCreate disables every control except the cancel button and the dialog inside
            // one Suspend/ResumeLayout pair, so the layout is recomputed once. SetProgress(0)
            // hides the bar before the chain starts. CreateDialogShown re-enables the controls the
            // next time the dialog is shown.
            if (GetKey(iDynControl) == "SubjectCreate")
            {
                if(m_createDialog != null && m_createDialog.Control != null)
                {
                    m_createDialog.Control.SuspendLayout();
                }
                SetProgress(0);
                foreach (var item in m_registeredControlsByKey)
                {
                    if (item.Key != "SubjectCancel" && item.Key != CreateDialog)
                    {
                        item.Value.AlwaysDisabled = true;
                    }
                }
                if (m_createDialog != null && m_createDialog.Control != null)
                {
                    m_createDialog.Control.ResumeLayout();
                }
                CreateCert();
            }

            if (GetKey(iDynControl) == "SubjectCancel")
            {
                // Cancelling stops the chain at its next IsCancellationRequested check, or throws
                // out of a pending wait that was given the token.
                m_cts.Cancel();
            }
        }

        /// <summary>
        /// Does nothing while the create dialog is open. Otherwise the action controls and the
        /// progress bar are excluded from the base refresh, and progress is then restored from
        /// m_lastProgress.
        /// </summary>
        protected override void SetValuesForRegistredControls(params string[] excludeList)
        {
            if(m_ignoreUpdatge)
            {
                return;
            }
            List<string> exList = new List<string>(excludeList);
            exList.Add(Add);
            exList.Add(CreateDialog);
            exList.Add(Progress);
            exList.Add("SubjectCancel");
            base.SetValuesForRegistredControls(exList.ToArray());
            SetProgress(m_lastProgress);
        }

        /// <summary>
        /// Besides the base reset, this clears the kept usages and swaps in a new cancellation
        /// source; m_readError is cleared separately in LoadValues.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_ignoreUpdatge = false;
            m_avaialbleUsages.Clear();
            m_cts = new CancellationTokenSource();
        }

        public override void LoadValues()
        {
            // With no device list nothing is reset, so state from the previous load stays.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            Reset();
            m_readError = false;

            // Each device gets a fresh ValueCollection, replacing any left from an earlier load.
            foreach (var d in Devices)
            {
                m_deviceValueCollection[d] = new ValueCollection();
            }

            // The same request table, asking for the certificate list and the usage options, is
            // sent to every device; ValueForwarderDoneRead counts the replies.
            Hashtable ht = new Hashtable();
            ht.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_CERTIFICATE_LIST), new ForwarderValue(RcppOpCodes.CONF_CERTIFICATE_LIST, 0, 1, 5000, 0));
            ht.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_CERTIFICATE_USAGE_OPTIONS), new ForwarderValue(RcppOpCodes.CONF_CERTIFICATE_USAGE_OPTIONS, 0, 1, 5000, 0));


            foreach(var d in Devices)
            {
                new ValueForwarderLoadTask(this, d, ht, ValueForwarderDoneRead);
            }
        }

        /// <summary>
        /// Re-enables all registered controls, undoing what SubjectCreate disabled, then refreshes
        /// and validates them. m_ignoreUpdatge is set last so this refresh still runs but later
        /// ones are skipped while the dialog stays open. A frozen control skips all of this.
        /// </summary>
        void CreateDialogShown(object sender, EventArgs e)
        {
            if(State == ControlState.Freeze)
            {
                return;
            }
            if (m_createDialog != null && m_createDialog.Control != null)
            {
                m_createDialog.Control.SuspendLayout();
            }

            foreach (var item in m_registeredControlsByKey)
            {
                item.Value.AlwaysDisabled = false;
            }
            SetValuesForRegistredControls();
            Validate();

            if (m_createDialog != null && m_createDialog.Control != null)
            {
                m_createDialog.Control.ResumeLayout();
            }

            m_ignoreUpdatge = true;
        }

        void CreateDialogClosed(object sender, EventArgs e)
        {
            m_ignoreUpdatge = false;
        }

        #endregion

        #region Propertys

        protected override int SignatureValidity
        {
            get
            {
                return 7300;
            }
        }

        /// <summary>
        /// Defaults for the subject fields by distinguished-name attribute: country, state,
        /// locality, organisation and common name. Any other name gets an empty string.
        /// </summary>
        protected override string GetDefaultCertName(string name)
        {
            string defaultVal = string.Empty;
            switch (name)
            {
                case "C":
                    defaultVal = "DE";
                    break;
                case "S":
                    defaultVal = "Example State";
                    break;
                case "L":
                    defaultVal = "Example City";
                    break;
                case "O":
                    defaultVal = "Example Organization";
                    break;
                case "CN":
                    defaultVal = GetCommonName();
                    break;
            }
            return defaultVal;
        }

        /// <summary>
        /// Only the first target device is used, and its MAC address replaces a null or empty name.
        /// Example: a device named Cam1 gives "Backup VRM Cam1".
        /// </summary>
        private string GetCommonName()
        {
            string name = Info.IDynParentControl.IResourceView.Targets.Devices.First().Name;
            if (string.IsNullOrEmpty(name))
            {
                name = Info.IDynParentControl.IResourceView.Targets.Devices.First().MacAddress;
            }

            return String.Format("Backup VRM {0}", name);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs the creation as a chain of continuations that may run off the UI thread. Each step
        /// checks cancellation first and reports a failure through DisplayError, which resets
        /// progress and re-enables Add.
        /// </summary>
        void CreateCert()
        {
            var valid = KeyStoreValid();

            // Creation needs a valid key store and create mode; if either fails, only a message
            // box is shown and nothing is sent.
            valid &= IsCreateMode;

            if (valid)
            {
                // m_creating holds the subject common name for this run and is cleared by
                // SetProgress(100) or DisplayError.
                m_creating = GetSlave("Subject_CN").ValueString;
                Task<X509Certificate2> ret = null;

                // When NewCertRequest is false, the certificate in the Certificate field is used.
                // Otherwise a self-signed one is created with both dates converted to UTC. Missing
                // dates yield a null result, which the next step reports as not created.
                if (!NewCertRequest)
                {
                    ret = Task.FromResult(GetCertificateFromKey(GetSlave("Certificate").ValueString));
                }
                else if (DC_validFrom != null && DC_validUntil != null)
                {
                    ret = KeyStoreGUI.CreateSelfSignedCertificate(this,
                        CurrentKeyStore,
                        GetSlave("KeyType").ValueString,
                        TimeZoneInfo.ConvertTimeToUtc(DC_validFrom.Value),
                        TimeZoneInfo.ConvertTimeToUtc(DC_validUntil.Value),
                        GetSlave("Password").ValueString);
                }
                else
                {
                    ret = Task.FromResult((X509Certificate2)null);
                }

                SetProgress(5);

                ret.ContinueWith((Task<X509Certificate2> t) =>
                {
                    if (m_cts.IsCancellationRequested)
                    {
                        return;
                    }

                    string path = GetSlave("Path").ValueString;

                    // The run also fails when the key is not kept in a file or when Path does not
                    // exist on disk.
                    if (t.Result == null || KeyLocation != Store.KeyLocation.File || !System.IO.File.Exists(path))
                    {
                        DisplayError(tr("Certificate not created."));
                        return;
                    }

                    SetProgress(50);

                    // The async lambda makes ContinueWith return a task wrapping another task; the
                    // inner awaits still run in order.
                    UploadCertificate(t.Result).ContinueWith(async task1 =>
                    {
                        if (m_cts.IsCancellationRequested)
                        {
                            return;
                        }

                        if (!task1.Result.Result)
                        {
                            DisplayError(tr("Certificate upload error.") + (task1.Result.ErrorMessage != null ? " " + task1.Result.ErrorMessage : ""));
                            return;
                        }

                        SetProgress(75);

                        // One IoTag counts the replies to the re-read; the callback releases its
                        // semaphore when the count reaches the device count, so the wait below
                        // ends once all devices have answered.
                        IoTag tag = new IoTag();

                        List<ConfCertificateList> certs = new List<ConfCertificateList>();

                        Hashtable ht = new Hashtable();
                        ht.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_CERTIFICATE_LIST), new ForwarderValue(RcppOpCodes.CONF_CERTIFICATE_LIST, 0, 1, 60000, 0));

                        foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
                        {
                            new ValueForwarderLoadTask(
                                device, 
                                ht, 
                                (IDevice d, ValueForwarderEventArgs a) => { 
                                    // A reply that arrives while the control is frozen is not
                                    // counted, so the wait below then runs until it times out.
                                    if(State == ControlState.Freeze)
                                    {
                                        return;
                                    }
                                    RcpPlusValue rcpPlusValue = d.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_CERTIFICATE_LIST));
                                    if (rcpPlusValue != null)
                                    {
                                        certs.Add(new ConfCertificateList(rcpPlusValue.GetByteArray(0), d));
                                    }

                                    if (!a.Success)
                                    {
                                        tag.Result = false;
                                    }
                                    // Example: with three devices the third reply makes IoCount 3
                                    // and releases. The CurrentCount check keeps Release from
                                    // going past the semaphore's maximum of 1.
                                    if (++tag.IoCount == Devices.Count())
                                    {
                                        if (tag.Semaphore.CurrentCount == 0)
                                        {
                                            tag.Semaphore.Release();
                                        }
                                    }
                                }, 
                                null);
                        }

                        try
                        {
                            // A timeout returns false without throwing and keeps the lists
                            // gathered so far; cancellation throws, the lists are cleared and the
                            // check below ends the chain.
                            await tag.Semaphore.WaitAsync(60000, m_cts.Token);
                        }
                        catch(Exception)
                        {
                            certs.Clear();
                        }

                        if (m_cts.IsCancellationRequested)
                        {
                            return;
                        }

                        SetProgress(85);

                        string certId = null;

                        // The new entry is found as a self-signed item (issuer and subject common
                        // name equal) whose NotAfter matches the created certificate. The first
                        // match across the devices wins, and its label is used for all of them.
                        foreach (var item in certs)
                        {
                            foreach (var listItem in item)
                            {
                                if (listItem.IssuerCommonName == listItem.SubjectCommonName && listItem.NotAfter == ConfCertificateListItem.GetNotAfter(t.Result))
                                {
                                    certId = listItem.EntryLabel;
                                    break;
                                }
                            }
                            if (certId != null)
                            {
                                break;
                            }
                        }

                        if (certId != null)
                        {
                            // Awaiting here keeps this step from finishing before the usage write
                            // has been handled.
                            await SaveCertifificateUsage(certId, m_avaialbleUsages.ToArray()).ContinueWith((task3) =>
                            {
                                if (m_cts.IsCancellationRequested)
                                {
                                    return;
                                }

                                if (task3.Result.Result)
                                {
                                    SetProgress(100);
                                }
                                else
                                {
                                    DisplayError(tr("Certificate upload error.") + (task3.Result.ErrorMessage != null ? " " + task3.Result.ErrorMessage : ""));
                                }
                            }, m_cts.Token);
                        }
                        else
                        {
                            DisplayError(tr("Certificate upload error."));
                        }
                    }, m_cts.Token);
                }, m_cts.Token);
            }
            else
            {
                TopMostMessageBox.Show(tr("Target key store configuration invalid."), tr("Error"));
            }
        }

        /// <summary>
        /// Stores the value first so a later refresh can restore it, then runs again on the UI
        /// thread if needed. Any value above 0 shows the bar. A value of 100 or more ends the run:
        /// it hides the bar, re-enables Add, relabels the cancel button Close, resets
        /// m_lastProgress and shows a confirmation.
        /// </summary>
        void SetProgress(int p)
        {
            m_lastProgress = p;

            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Action(() =>
                {
                    SetProgress(p);
                }), null);
            }
            else
            {
                GetSlave(Progress).Visible = p > 0;
                GetSlave(Progress).ValueString = p.ToString();

                if (p >= 100)
                {
                    m_creating = null;
                    GetSlave(Progress).Visible = false;
                    GetSlave(Add).AlwaysDisabled = false;
                    GetSlave("SubjectCancel").ValueString = tr("Close");
                    m_lastProgress = 0;
                    TopMostMessageBox.Show(tr("Backup certificate created."), tr("Information"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Moves to the UI thread the same way as SetProgress, shows the message, then clears the
        /// run state; SetProgress(0) hides the bar.
        /// </summary>
        void DisplayError(string message)
        {
            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Action(() =>
                {
                    DisplayError(message);
                }), null);
            }
            else
            {
                TopMostMessageBox.Show(message, tr("Error"));
                m_creating = null;
                SetProgress(0);
                GetSlave(Add).AlwaysDisabled = false;
            }
        }

        /// <summary>
        /// Called once per device reply to the LoadValues request, and adds that reply's error
        /// messages before counting it.
        /// </summary>
        void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if(State == ControlState.Freeze)
            {
                return;
            }
            AddErrorMessages(args);
            foreach (KeyValuePair<ushort, ForwarderValue> kv in args.Values)
            {
                if (kv.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    m_readError = true;
                }
            }
            ReceivedCount += 1;
            // Runs only when the last device replies; counting relies on ReceivedCount being reset
            // in Reset. Receive errors of earlier replies are collected in m_readError.
            if (ReceivedCount == Devices.Count())
            {
                bool errorFound = m_readError;
                foreach (var d in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    if (!errorFound)
                    {
                        foreach (KeyValuePair<ushort, ForwarderValue> kv in args.Values)
                        {
                            if (kv.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                ReadWriteError = true;
                                errorFound = true;
                            }
                        }
                    }
                }

                // On any error the group shows its error message and processing is skipped, so
                // m_avaialbleUsages stays empty and no usage reads are queued.
                if (errorFound)
                {
                    ReadWriteError = true;
                    SetErrorMessageInGroup(ParentControl);
                }
                else
                {
                    ProcessReceivedValuesFromValueForwarder();
                }
            }
        }

        /// <summary>
        /// Completion token for one batch of device requests. The semaphore starts empty with a
        /// maximum of 1, so a single Release wakes the waiter, and Result and ErrorMessage carry
        /// the outcome back.
        /// </summary>
        private class IoTag
        {
            public int IoCount = 0;
            public SemaphoreSlim Semaphore = new SemaphoreSlim(0, 1);
            public bool Result = true;
            public string ErrorMessage;
        }

        /// <summary>
        /// Converts the certificate to PEM, splits it into items under a label from
        /// m_deviceValueCollection, and queues one CONF_CERTIFICATE_w write per device, all sharing
        /// one IoTag. OnCertificateUpload releases the tag when all queued writes have finished.
        /// </summary>
        async Task<IoTag> UploadCertificate(X509Certificate2 cert)
        {
            IoTag tag = new IoTag();
            string pem = CertificateValueContainer.GetPEM(cert);

            var certItems = Utility.X509Reader.ReadContent(pem, m_deviceValueCollection.GetUniqueLabel(null), true);

            ConfTagCollection confTagCollection = new ConfTagCollection();

            confTagCollection.AddTag(0, certItems.CertificateLabel);
            confTagCollection.AddTag(1, 0);
            confTagCollection.AddTag(2, certItems.GetAllItemsBase64());
            confTagCollection.AddTag(3, 1);

            // The same tag array goes to every device, so the certificate carries the same label
            // on each, which the single-label lookup in CreateCert depends on.
            foreach (var dvk in m_deviceValueCollection)
            {
                ValueCollection vc = dvk.Value;
                ValueOptions vo = GetValueOptions(OnCertificateUpload, tag);
                vc.RWValueItems.Add(vo, new RWValueItem(RcppOpCodes.CONF_CERTIFICATE_w, 0, confTagCollection.GetArray(), RcppDataType.POctet, vo));
            }
            m_deviceValueCollection.SendDeviceValues();

            try
            {
                // After a 5 second timeout the tag is returned with Result set to false.
                if (!await tag.Semaphore.WaitAsync(5000))
                {
                    tag.Result = false;
                }
                return tag;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// For each device and usage, the write lists the key labels already assigned to that usage
        /// on the device, followed by certIDs. Existing assignments are kept and the new one
        /// appended. Example: REC_1 holding labels A and B becomes A, B, new. The wait works as in
        /// UploadCertificate.
        /// </summary>
        async Task<IoTag> SaveCertifificateUsage(string certIDs, params ConfCertificateUsageOptions.UsageEn[] usages)
        {
            IoTag tag = new IoTag();

            foreach (var dvk in m_deviceValueCollection)
            {
                ValueCollection vc = dvk.Value;
                foreach (var usage in usages)
                {
                    ValueOptions vo = GetValueOptions(OnCertificateUpload, tag);
                    ConfTagCollection confTagCollection = new ConfTagCollection();

                    confTagCollection.AddTag(0, (uint)usage);

                    foreach (var item in vc.CertificateUsage.Values.Where(cu => cu.ID == (uint)usage))
                    {
                        foreach (var keyLabel in item.CertificateKeyLabel)
                        {
                            confTagCollection.AddTag(1, keyLabel);
                        }
                    }

                    confTagCollection.AddTag(1, certIDs);
                    vc.RWValueItems.Add(vo, new RWValueItem(RcppOpCodes.CONF_CERTIFICATE_USAGE_w, 0, confTagCollection.GetArray(), RcppDataType.POctet, vo));
                }
            }
            m_deviceValueCollection.SendDeviceValues();

            try
            {
                if (!await tag.Semaphore.WaitAsync(5000))
                {
                    tag.Result = false;
                }
                return tag;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Shared completion callback for the upload and usage writes; when ProcessValue returns
        /// false the reply goes no further.
        /// </summary>
        void OnCertificateUpload(string id, object val, ValueOptions vo)
        {
            if(State == ControlState.Freeze)
            {
                return;
            }
            if (!m_deviceValueCollection.ProcessValue(id, null, vo))
            {
                return;
            }
            // The batch counts as done only when every pending write on all devices has finished;
            // an error is recorded on whichever reply it appears.
            if (vo.Error && vo.Tag is IoTag errTag)
            {
                errTag.Result = false;
                errTag.ErrorMessage = RcppDevice.GetErrorString(vo.Status, 0);
            }
            if (m_deviceValueCollection.RWDone())
            {
                if (vo.Tag is IoTag tag)
                {
                    // The CurrentCount check keeps a second completion from releasing past the
                    // maximum of 1.
                    if (tag.Semaphore != null && tag.Semaphore.CurrentCount == 0)
                    {
                        tag.Semaphore.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike OnCertificateUpload, this passes the received value to ProcessValue. After the
        /// last queued read, it refreshes the controls and raises the value-received event on the
        /// UI thread.
        /// </summary>
        void OnCertificateUsageLoaded(string id, object val, ValueOptions vo)
        {
            if(State == ControlState.Freeze)
            {
                return;
            }
            if (!m_deviceValueCollection.ProcessValue(id, val, vo))
            {
                return;
            }
            if (m_deviceValueCollection.RWDone())
            {
                Info.Sync.BeginInvoke(new Action(() =>
                {

                    SetValuesForRegistredControls();
                    SendEventValueReceived();
                }), null);
            }
        }

        /// <summary>
        /// Parses each device's usage options and certificate list and counts, for each recUsage
        /// entry, how many devices offer it. Only usages offered by all devices are kept. Example:
        /// with two devices, REC_1 offered by both and REC_2 by one gives counts {2, 1}, so only
        /// REC_1 is kept. For each kept usage a read is queued on every device; if none is kept, an
        /// error is shown instead.
        /// </summary>
        void ProcessReceivedValuesFromValueForwarder()
        {
            int[] usageFound = new int[recUsage.Length];
            foreach (var kv in m_deviceValueCollection)
            {
                ValueCollection vc = kv.Value;
                RcpPlusValue rcpPlusValue = kv.Key.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_CERTIFICATE_USAGE_OPTIONS));
                if (rcpPlusValue != null)
                {
                    vc.CertificateUsageOptions = new ConfCertificateUsageOptions(rcpPlusValue.GetByteArray(0));

                    foreach (var item in vc.CertificateUsageOptions.CertificateUsages)
                    {
                        int i = Array.IndexOf(recUsage, (ConfCertificateUsageOptions.UsageEn)item.ID);
                        if (i != -1)
                        {
                            usageFound[i] += 1;
                        }
                    }
                }

                rcpPlusValue = kv.Key.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_CERTIFICATE_LIST));
                if (rcpPlusValue != null)
                {
                    vc.CertificateList = new ConfCertificateList(rcpPlusValue.GetByteArray(0), kv.Key);
                }
            }

            for (int i = 0; i != recUsage.Length; i += 1)
            {
                if (usageFound[i] == m_deviceValueCollection.Count)
                {
                    m_avaialbleUsages.Add(recUsage[i]);
                }
            }

            if (m_avaialbleUsages.Count > 0)
            {
                foreach (var kv in m_deviceValueCollection)
                {
                    ValueCollection vc = kv.Value;

                    foreach (var usage in m_avaialbleUsages)
                    {
                        ConfTagCollection confTagCollection = new ConfTagCollection();
                        confTagCollection.AddTag(0, (uint)usage);
                        ValueOptions vo = GetValueOptions(OnCertificateUsageLoaded, null);
                        vc.RWValueItems.Add(vo, new RWValueItem(RcppOpCodes.CONF_CERTIFICATE_USAGE_r, 0, confTagCollection.GetArray(), RcppDataType.POctet, vo));
                    }
                }
                m_deviceValueCollection.SendDeviceValues();
            }
            else
            {
                AddErrorMessage(tr("Invalid certificates configuration"));
                SetErrorMessageInGroup(ParentControl);
            }
        }

        #endregion
    }
}
