/*
 * Shows and edits the certificate store of the selected devices as one merged table. LoadValues
 * reads options, the certificate list and usage and request options from each device through value
 * forwarders. ProcessReceivedValuesFromValueForwarder decodes them and queues per-usage reads, and
 * when all reads are done AddValue calls InitGUI, which merges equal entries from all devices into
 * CertificateCollection rows and fills the row controls. User actions queue RWValueItems per
 * device and send them; ValueWritten or RWError then run any reboot or reconnect, emit cached
 * audit entries and reload. Device usage IDs map onto local single bits in m_usageBits, so one
 * uint holds a certificate's usages.
 */
using Ixdalin.Trs.WebApp.Host;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System.Threading;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.ConfCertificate;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Device = Britetec.VidosLite.ConfigManager.Resources.Devices.Device;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Implements IMessageConsumer so MessageReceived gets the certificate request progress events
    /// subscribed in GenerateCertificateSignReq; the base class supplies the registered slave
    /// controls that every method here looks up by composed key.
    /// </summary>
    public class Certificates : DynControlManager<object>, IMessageConsumer
    {
        //Translation string
        private static string UploadError = tr("Upload error:");
        private static string DeleteError = tr("Delete error:");
        private static string Error = tr("Error");
        /// <summary>
        /// Public so that other code can recognise the label this control shows in the status
        /// column of signing request rows.
        /// </summary>
        public static string csr = tr("[CSR]");
        private static string InProgress = tr("In progress...");
        private static string Duplicated = tr("A device contains multiple instances of the same certificate.");
        private static string NotExists = tr("The certificate is not present on all selected devices.");
        private static string Sign = tr("Sign");
        private static string View = tr("View");
        private static string GenCert = tr("Generating certificate...");
        private static string GenReq = tr("Generating request...");
        private static string SendReq = tr("Sending request...");
        private static string CertGen = "Certificate generated";
        private static string CSRGen = tr("Certificate request generated");
        private static string GError = tr("General error");
        private static string FileExists = tr("File already exists");
        private static string MaxKeys = tr("Maximum number of keys exceeded");
        private static string NoSpace = tr("No storage space");
        private static string CAError = tr("CA server error");
        private static string DecryptionError = tr("Decryption error - check password");
        private static string EntryNotFound = tr("Entry not found");
        private static string NoCert4Key = tr("No certificate found for given key");

        /// <summary>
        /// The placeholder receives the numeric status value when
        /// GetCertificateRequestProgressStatusMessage has no dedicated text for a status and dialog
        /// type combination.
        /// </summary>
        private static string CertificateRequestError = tr("Certificate request error {0}");

        private static string Password = tr("Password");
        private static string DecryptKeyMessage = tr("Decrypt key");
        private static string TooMany = tr("Too many entries.");
        private static string CertMissing = tr("Certificate missing.");
        private static string PrivKeyMissing = tr("Private key missing.");
        /// <summary>
        /// The placeholder is filled with the same 2400 byte limit that UploadCertificate checks
        /// when the device has no certificate store support.
        /// </summary>
        private static string TooBig = tr("File size exceeds the supported limit of {0} bytes.");
        private static string DeleteQuestion = tr("Do you really want to delete the selected certificate?");
        private static string DeleteQuestionMultiple = tr("Do you really want to delete the selected certificates?");
        private static string DeleteCertMessage = tr("Delete certificate");
        /// <summary>
        /// Formatted with the certificate name in ShowDeviceListDialog, which then lists every
        /// device whose list holds an entry with that subject name or label.
        /// </summary>
        private static string CertConfiguredFor = tr("The certificate '{0}' is configured for following devices:");
        private static string NoECSupport = tr("Elliptic Curve keys not supported.");
        public static string ProvidePasswordMessage = tr("Please provide the password of the encrypted certificate");
        public static string PasswordMessage = tr("Password");
        /// <summary>
        /// Built from the temporary path once, when the class is first used, not on each access.
        /// </summary>
        public static string TmpCert = Config.GetTmpPath() + "/certfile.der";

        /// <summary>
        /// Icon keys for the certificate column by trust level; NoCertificate and Unknown share the
        /// grey icon, so the row cannot tell those two cases apart.
        /// </summary>
        private static Dictionary<CMSecurity.TrustLevel, string> s_icons4TrustLevel = new Dictionary<CMSecurity.TrustLevel, string>()
        {
          { CMSecurity.TrustLevel.Trusted, "cert_green" }, { CMSecurity.TrustLevel.NotTrusted, "cert_yellow" },
        { CMSecurity.TrustLevel.NoCertificate, "cert_grey" }, { CMSecurity.TrustLevel.Unknown, "cert_grey" }
        };
        /// <summary>
        /// Same mapping as s_icons4TrustLevel but with CA icons; ValidationTimer_Elapsed uses it
        /// only for the row whose certificate hash equals the configured MicroCA certificate.
        /// </summary>
        private static Dictionary<CMSecurity.TrustLevel, string> s_icons4TrustLevelMiroCA = new Dictionary<CMSecurity.TrustLevel, string>()
        {
          { CMSecurity.TrustLevel.Trusted, "ca_green" }, { CMSecurity.TrustLevel.NotTrusted, "ca_yellow" },
        { CMSecurity.TrustLevel.NoCertificate, "ca_grey" }, { CMSecurity.TrustLevel.Unknown, "ca_grey" }
        };
        /// <summary>
        /// Maps signature algorithm OIDs to short hash names for the Hash column; two groups of
        /// OIDs map onto the same four names, and SetHash falls back to the OID's friendly name for
        /// any OID not listed here.
        /// </summary>
        private static readonly Dictionary<string, string> hashAlgs = new Dictionary<string, string>()
        {
            { "1.2.840.113549.1.1.5", "SHA1" }, { "1.2.840.113549.1.1.11", "SHA256" },
            { "1.2.840.113549.1.1.12", "SHA384" }, { "1.2.840.113549.1.1.13", "SHA512" },
            { "1.2.840.10045.4.1", "SHA1" }, { "1.2.840.10045.4.3.2", "SHA256" },
            { "1.2.840.10045.4.3.3", "SHA384" }, { "1.2.840.10045.4.3.4", "SHA512" }
        };
        /// <summary>
        /// Set from the "validate" attribute; when false, InitGUI returns right after publishing
        /// the certificate value map, so no row controls are filled and no trust validation starts.
        /// </summary>
        private bool m_validateAfterLoaded = true;
        /// <summary>
        /// Passed to every X509Reader read, so it decides whether a private key found in an
        /// uploaded file is read along with the certificate; set from the "uploadPrivateKey"
        /// attribute.
        /// </summary>
        private bool m_uploadPrivateKey = true;

        /// <summary>
        /// Devices of the current load, refilled by LoadValues; its Count is the number of
        /// callbacks to wait for and the number InitGUI compares each row's value count against.
        /// </summary>
        private ArrayList m_devices = new ArrayList();

        /// <summary>
        /// One ValueCollection per device holding its decoded options, list and usages plus the
        /// read and write items queued for the next SendDeviceValues.
        /// </summary>
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Rows of the table, one per distinct certificate key across all devices; cleared by Reset
        /// and rebuilt in InitGUI from the device lists.
        /// </summary>
        private CertificateCollection m_certificateCollection = new CertificateCollection();
        /// <summary>
        /// Device usage ID to usage name; when two devices report different names for the same ID
        /// the entry becomes "&lt;multiple&gt;", which no name lookup will then match.
        /// </summary>
        private Dictionary<uint, string> m_usages = new Dictionary<uint, string>();
        /// <summary>
        /// Device usage ID to a local single bit, given in order of first appearance: the first ID
        /// gets 1, the second 2, the third 4, and so on. Every UsageBits mask in this class is
        /// built from these bits.
        /// </summary>
        private Dictionary<uint, uint> m_usageBits = new Dictionary<uint, uint>();
        /// <summary>
        /// Starts as a copy of the creator dialog's defaults, then is cleared and refilled with the
        /// key types the devices report; a name gets a trailing "*" when not every device supports
        /// it.
        /// </summary>
        private Dictionary<uint, string> m_KeyTypes = new Dictionary<uint, string>(Dialogs.CertificatesCreatorDialog.defaultKeyTypes);
        /// <summary>
        /// Per-device store support from the last load from device; a differing value between
        /// devices disables the upload button in InitGUI.
        /// </summary>
        private BoolValueContainer m_bvcCertificateStoreSupport;
        private bool m_certificateStoreSupport = false;
        private bool m_canGenerateCSR = false;
        private bool m_canGenerateSelfSignedCert = false;
        /// <summary>
        /// Dialog that is open while a certificate or signing request is being generated; null
        /// otherwise, set back to null on its Close status.
        /// </summary>
        private CertificateDialog m_certificateDialog;
        private string m_saveCertificatePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Usage filter from the "usage" attribute; null shows every certificate, otherwise only
        /// rows holding at least one filtered usage bit are shown and new uploads get only filtered
        /// usages.
        /// </summary>
        private List<ConfCertificateUsageOptions.UsageEn> m_usageFilter;
        /// <summary>
        /// Set from "allUsagesOnUpload"; passed as setUsages when a single file is uploaded to all
        /// devices, so a plain certificate is added to the default trusted usages.
        /// </summary>
        private bool m_setAllPossibleUsagesOnUpload = true;
        /// <summary>
        /// Audit texts grouped by trigger control and device, each text kept once;
        /// SendEventValueSavedWithAudit sends and clears them after a completed write.
        /// </summary>
        private Dictionary<DynLayout.IDynControl, Dictionary<IDevice, List<string>>> m_actionCache = new Dictionary<IDynControl, Dictionary<IDevice, List<string>>>();
        /// <summary>
        /// Strongest follow-up needed after the next successful write; the enum order None,
        /// Reconnect, Reboot lets the usage handler keep only the higher action.
        /// </summary>
        private ActionAfterSave m_afterSave = ActionAfterSave.None;

        /// <summary>
        /// Tells SetRWError which error prefix to use and FinishWritting whether to delay the
        /// reload; reset to Default after each finished write.
        /// </summary>
        private RWModeEn m_rwMode = RWModeEn.Default;

        /// <summary>
        /// Set from "deleteOnSave"; when true a delete only marks the row and SaveValues sends the
        /// delete, otherwise the delete is sent immediately.
        /// </summary>
        private bool m_deleteOnSave = false;

        /// <summary>
        /// Device events this control subscribes to while a generation runs; only the request
        /// progress opcode is listed.
        /// </summary>
        private OpCode[] m_deviceEventOpcodes = new OpCode[]
        {
            OpCode.CMCertificateRequestProgress
        };
        /// <summary>
        /// URL IDs of devices still running a generation; an ID is added on subscribe and removed
        /// when a final progress status arrives.
        /// </summary>
        private HashSet<string> m_subscribedDeviceEvents = new HashSet<string>();

        /// <summary>
        /// Per-device error texts from failed generation progress events; shown in ShowInfoDialog
        /// when the info label is clicked.
        /// </summary>
        private Dictionary<IDevice, string> m_errorMessages = new Dictionary<IDevice, string>();

        /// <summary>
        /// Number of rows in generation progress found by the last InitGUI from device;
        /// CheckInProgressVF compares a fresh count with it to decide whether to reload.
        /// </summary>
        private int m_certsInProgress = 0;
        /// <summary>
        /// Lowest software version among the loaded devices; LoadValues starts it at 0x100000 so
        /// the first device always lowers it. Versions below 0x700 turn usage changes into reboots.
        /// </summary>
        private uint m_minSwVersion;
        /// <summary>
        /// Makes error messages shown by one InitGUI survive only until the next InitGUI, which
        /// clears them.
        /// </summary>
        private bool m_clearErrorsOnNextLoad = false;
        private Task DelayTask;
        /// <summary>
        /// Counts CheckInProgress callbacks; the in-progress check runs once it equals the device
        /// count.
        /// </summary>
        private int m_checkInProgressReceivedCount = 0;

        public Certificates()
            : base()
        {
            //Special case: if we create the object with the default ctor()
            //than we have to provide some m_control,
            //becasue othervise IsTargetAvailable(...) =
            //calls m_control.TargetAvailable(...) and cause NullException
            m_control = new Object();

        }

        /// <summary>
        /// Looks text up under the "Certificates" translation context; the static fields above call
        /// it when the type is first used.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("Certificates", text);
        }

        /// <summary>
        /// Carries one trust result from the validation callback, which may run on another thread,
        /// to ValidationTimer_Elapsed on the UI sync object.
        /// </summary>
        private class ValidationResult
        {
            internal X509Certificate2Collection Certificates;
            internal CMSecurity.TrustLevel TrustLevel;
            internal string ErrorMessage;

            public ValidationResult(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage)
            {
                Certificates = certificates;
                TrustLevel = trustLevel;
                ErrorMessage = errorMessage;

            }
        }

        /// <summary>
        /// Records one audit text for a trigger control and device; a null trigger records nothing,
        /// and the same text given twice yields one entry. The lock guards the nested dictionaries
        /// against SendEventValueSavedWithAudit clearing them at the same time.
        /// </summary>
        private void CacheAction(IDynControl source, IDevice device, string value)
        {
            if (source == null)
                return;

            lock(m_actionCache)
            {
                if (!m_actionCache.ContainsKey(source))
                    m_actionCache[source] = new Dictionary<IDevice, List<string>>();
                if (!m_actionCache[source].ContainsKey(device))
                {
                    m_actionCache[source][device] = new List<string>();
                }
                if (!m_actionCache[source][device].Contains(value))
                {
                    m_actionCache[source][device].Add(value);
                }
            }
        }

        /// <summary>
        /// Callback given to CMSecurity.CalculateTrustLevel. The timer is restarted only when the
        /// queue is empty, so results arriving within the 500 ms interval are applied together in
        /// one timer tick.
        /// </summary>
        protected void CertificateValidationFinished(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage)
        {
            if (m_validationQueue.Count == 0)
            {
                StartValidationTimer();
            }
            m_validationQueue.Enqueue(new ValidationResult(certificates, trustLevel, errorMessage));
        }

        /// <summary>
        /// Concurrent queue because results are enqueued from the validation callback and dequeued
        /// on the timer's sync object.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<ValidationResult> m_validationQueue = new System.Collections.Concurrent.ConcurrentQueue<ValidationResult>();
        private System.Timers.Timer m_validationTimer;
        /// <summary>
        /// Creates the timer on first use with the UI sync object, so Elapsed runs where controls
        /// can be changed; Stop before Start makes the 500 ms count begin again.
        /// </summary>
        private void StartValidationTimer()
        {
            if (m_validationTimer == null)
            {
                m_validationTimer = new System.Timers.Timer();
                m_validationTimer.Interval = 500;
                m_validationTimer.SynchronizingObject = Info.Sync;
                m_validationTimer.Elapsed += new ElapsedEventHandler(ValidationTimer_Elapsed);
            }

            m_validationTimer.Stop();
            m_validationTimer.Start();
        }

        /// <summary>
        /// Drains all queued trust results and applies each to the row whose loaded certificate is
        /// the object that was validated; == on X509Certificate2 compares references, so only the
        /// instance GetCert handed to validation matches.
        /// </summary>
        private void ValidationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stays 0 when no device reports usage ID 0; then GetKeyVM never returns the fixed
            // HTTPS server key.
            uint httpsServBit = 0;
            m_usageBits.TryGetValue(0, out httpsServBit);

            ValidationResult validationResult;
            // Layout is suspended on the first dequeued result only, so an empty queue causes no
            // layout work.
            bool layoutSuspended = false;
            while (m_validationQueue.TryDequeue(out validationResult))
            {
                if (!layoutSuspended)
                {
                    layoutSuspended = true;
                    this.SuspendLayout();
                }

                foreach (var item in m_certificateCollection.Values)
                {
                    var item_X509 = m_deviceValueCollection.GetCert(item);
                    if (item_X509 != null && item_X509 == validationResult.Certificates[0])
                    {
                        // Row controls of the HTTPS server certificate are registered under a
                        // fixed key, so the key must come from GetKeyVM and not from SafeKey.
                        string key = m_certificateCollection.GetKeyVM(item, httpsServBit);
                        // A frozen control must not be changed; the remaining queued results are
                        // left for a later tick.
                        if (this.State == ControlState.Freeze)
                            return;

                        var dc = this.GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.IconCert));
                        var dcStatusField = this.GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Status));

                        string imageKey = string.Empty;

                        string trustLevelAsString = string.Empty;
                        // Leaves the status text empty for a trust level without an entry in
                        // CMSecurity.StatusTrustLevel.
                        CMSecurity.StatusTrustLevel.TryGetValue(validationResult.TrustLevel, out trustLevelAsString);

                        // The MicroCA's own certificate is found by thumbprint string, not by
                        // reference, and gets CA icons and its own tooltip.
                        if (MicroCA.IsCAConfigured && MicroCA.CertificateInfo.Certificate != null && item_X509.GetCertHashString().Equals(MicroCA.CertificateInfo.Certificate.GetCertHashString()))
                        {
                            s_icons4TrustLevelMiroCA.TryGetValue(validationResult.TrustLevel, out imageKey);
                            dc.SetAttribute("tooltip", tr("Show Micro CA certificate...") + "\r\n" + validationResult.ErrorMessage);
                        }
                        else
                        {
                            s_icons4TrustLevel.TryGetValue(validationResult.TrustLevel, out imageKey);
                            dc.SetAttribute("tooltip", tr("Show certificate...") + "\r\n" + validationResult.ErrorMessage);
                        }
                        dcStatusField.ValueString = trustLevelAsString;

                        // The tooltips above already concatenated the message; from here on an
                        // empty string stands for no error.
                        if (validationResult.ErrorMessage == null)
                            validationResult.ErrorMessage = String.Empty;

                        dc.ValueString = imageKey;

                        // The status field turns into a warning only when validation returned a
                        // message.
                        if (!string.IsNullOrEmpty(validationResult.ErrorMessage))
                            dcStatusField.SetStatus(ControlStatus.Warning, validationResult.ErrorMessage);

                        //Valid until
                        dc = this.GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.ValidUntil));
                        // The date is formatted with a fixed day.month.year pattern, regardless of
                        // culture.
                        dc.ValueString = item_X509.NotAfter.Date.ToString("dd.MM.yyyy");

                        // Both dates are compared in UTC against the current UTC time, so local
                        // time zone does not shift the warnings.
                        if (item_X509.NotBefore.ToUniversalTime() > DateTime.UtcNow)
                            dc.SetStatus(ControlStatus.Warning, tr("Invalid"), tr("The certificate is not yet valid."));

                        if (item_X509.NotAfter.ToUniversalTime() < DateTime.UtcNow)
                            dc.SetStatus(ControlStatus.Warning, tr("Expired"), tr("The certificate has expired."));
                    }
                }
            }
            if (layoutSuspended)
            {
                this.ResumeLayout();
            }

            // Stopping after the drain makes the timer fire once per burst;
            // CertificateValidationFinished starts it again for the next result.
            m_validationTimer.Stop();
        }

        /// <summary>
        /// Shows the hash name of the certificate's signature algorithm, using the row's own
        /// certificate when none is passed; with no certificate at all the label becomes empty.
        /// Example: OID 1.2.840.113549.1.1.11 shows SHA256.
        /// </summary>
        private void SetHash(DynLayout.IDynControl hashLabel, X509Certificate2 cert, CertificateValueContainer kvpContainer)
        {
            if (cert == null && kvpContainer.Cert != null)
                cert = kvpContainer.Cert;

            string hashName = string.Empty;
            if (cert != null && !hashAlgs.TryGetValue(cert.SignatureAlgorithm.Value, out hashName))
                hashName = cert.SignatureAlgorithm.FriendlyName;

            hashLabel.ValueString = hashName;
        }

        /// <summary>
        /// Fills the key icon and algorithm text of a row. A green check needs one consistent entry
        /// type with the PrivateKey flag; differing entry types show the multiple text instead of
        /// the algorithm.
        /// </summary>
        private void SetKeyType(DynLayout.IDynControl icon, DynLayout.IDynControl algLabel, X509Certificate2 cert, CertificateValueContainer kvpContainer)
        {
            if (cert == null && kvpContainer.Cert != null)
                cert = kvpContainer.Cert;

            string alg = SupportedKeyInfo.GetCertAlg(cert);
            string image = "Transparent_24";
            // A row counts as missing its private key when a usage that needs one is set on a
            // trusted certificate entry.
            bool privateKeyMissing = UsageRequiresPrivateKey(kvpContainer.UsageBits) && kvpContainer.IsTrustedCertificate;

            if (!kvpContainer.EntryType.MultipleValue)
            {
                var entryType = (ListEntryTypeEn)kvpContainer.EntryType.Value;
                if (entryType.HasFlag(ListEntryTypeEn.PrivateKey))
                    image = "Check_green";
            }
            else
            {
                alg = DynLayout.Translations.Multiple;
            }

            // The missing key state overrides the image chosen above and prefixes the algorithm
            // text, so it also appears in the tooltip.
            if (privateKeyMissing)
            {
                image = "StateErrorRed_24";
                alg = tr("Missing private key.") + "\r\n" + alg;
            }

            icon.SetAttribute("image", image);
            icon.SetAttribute("tooltip", alg);
            algLabel.ValueString = alg;
        }

        /// <summary>
        /// Builds the table. fromDevice recomputes rows, usage masks and capability flags from
        /// device data; false only redraws the current rows after a local edit. trustedUpdate keeps
        /// the rows and redraws only trusted and intermediate certificates. The finally block runs
        /// even when validation is off and the method returns early.
        /// </summary>
        private void InitGUI(bool fromDevice = true, bool trustedUpdate = false)
        {
            this.SuspendLayout();
            m_certsInProgress = 0;
            bool trustedHidden = false;
            try
            {
                if (fromDevice)
                {
                    // Each device writes its value once into these containers; a capability counts
                    // as available only if the container reports no differing values and its value
                    // is true.
                    m_bvcCertificateStoreSupport = new BoolValueContainer();
                    var bvcCanGenerateCSR = new BoolValueContainer();
                    var bvcCanGenerateSelfSigned = new BoolValueContainer();

                    foreach (var pair in m_deviceValueCollection)
                    {
                        var valCol = pair.Value;
                        m_bvcCertificateStoreSupport.Value = valCol.CertificateOptions != null ? valCol.CertificateOptions.CertificateStoreSupport : false;
                        // The code treats command type ID 0 as signing request generation and ID 3
                        // as self-signed certificate generation; the same IDs are checked in
                        // ProcessReceivedValuesFromValueForwarder.
                        bvcCanGenerateCSR.Value = valCol.CertificateRequestOptions != null ? valCol.CertificateRequestOptions.CmdType.Any(x => x.ID == 0) : false;
                        bvcCanGenerateSelfSigned.Value = valCol.CertificateRequestOptions != null ? valCol.CertificateRequestOptions.CmdType.Any(x => x.ID == 3) : false;

                        // Skipped on trustedUpdate because the rows already exist and merging
                        // again would append the same devices to ConfiguredFor.
                        if (valCol.CertificateList != null && !trustedUpdate)
                        {
                            foreach (var item in valCol.CertificateList)
                            {
                                m_certificateCollection.AddOrUpdate(item, pair.Key);
                            }
                        }
                    }

                    // UsageBits is cleared first because it is recomputed below from the usage
                    // lists; rows still generating are counted for the polling at the end.
                    foreach (var cvc in m_certificateCollection.Values)
                    {
                        cvc.UsageBits = 0;
                        if (cvc.IsInProgress)
                            m_certsInProgress++;
                    }

                    // Per device, maps each entry label to the OR of the local bits of all usages
                    // listing it. Example: a label listed under usages with bits 1 and 4 gets 5.
                    // Usage IDs without a local bit are skipped.
                    var usagesPerDevice = new Dictionary<IDevice, Dictionary<string, uint>>();
                    foreach (var pair in m_deviceValueCollection)
                    {
                        var labelUsages = new Dictionary<string, uint>();
                        usagesPerDevice.Add(pair.Key, labelUsages);
                        foreach (var usage in pair.Value.CertificateUsage.Values)
                        {
                            uint bit = 0;
                            if (m_usageBits.TryGetValue(usage.ID, out bit))
                            {
                                foreach (var label in usage.CertificateKeyLabel)
                                {
                                    if (labelUsages.ContainsKey(label))
                                        labelUsages[label] |= bit;
                                    else
                                        labelUsages.Add(label, bit);
                                }
                            }
                        }
                    }

                    // A row's usage is the intersection over the devices that hold it: common
                    // starts with all bits set and is ANDed with each device's mask, and becomes 0
                    // when no device lists its label. Example: masks 5 and 1 give 1 with
                    // MultipleUsage true.
                    foreach (var cvc in m_certificateCollection.Values)
                    {
                        uint common = uint.MaxValue;
                        bool found = false;
                        var deviceUsages = new List<uint>();
                        foreach (var pair in usagesPerDevice)
                        {
                            ValueCollection valCol = null;
                            if (m_deviceValueCollection.TryGetValue(pair.Key, out valCol))
                            {
                                uint usage = 0;
                                string label = valCol.GetCertificateItem(cvc)?.EntryLabel;
                                if (!string.IsNullOrEmpty(label) && pair.Value.TryGetValue(label, out usage))
                                {
                                    found = true;
                                    common &= usage;
                                    deviceUsages.Add(usage);
                                }
                            }
                        }
                        if (!found)
                            common = 0;
                        cvc.UsageBits = common;
                        cvc.MultipleUsage = deviceUsages.Any(u => u != common);
                    }

                    // Capabilities are taken only from the device pass above, so a redraw without
                    // device data keeps the previous flags.
                    m_certificateStoreSupport = !m_bvcCertificateStoreSupport.MultipleValue && m_bvcCertificateStoreSupport.Value;
                    m_canGenerateCSR = !bvcCanGenerateCSR.MultipleValue && bvcCanGenerateCSR.Value;
                    m_canGenerateSelfSignedCert = !bvcCanGenerateSelfSigned.MultipleValue && bvcCanGenerateSelfSigned.Value;
                }

                // Each bit stays 0 when no device reports that usage ID, so the masks built from
                // it below match nothing.
                uint httpsServBit = 0;
                uint cbsBit = 0;
                uint userAuthBit = 0;
                uint trustedBit = 0;
                uint intermediateBit = 0;
                m_usageBits.TryGetValue(0, out httpsServBit);
                m_usageBits.TryGetValue(0x80000004, out cbsBit);
                m_usageBits.TryGetValue(7, out userAuthBit);
                m_usageBits.TryGetValue(0x80000021, out trustedBit);
                m_usageBits.TryGetValue(0x80000022, out intermediateBit);

                // A filter entry with value 0 keeps the HTTPS server entry in the value map;
                // without a filter it is always kept.
                var filterBits = new List<uint>();
                bool showHttpsServer = m_usageFilter == null;
                if (m_usageFilter != null)
                {
                    foreach (var usage in m_usageFilter)
                    {
                        if ((uint)usage == 0)
                            showHttpsServer = true;
                        uint bit = 0;
                        if (m_usageBits.TryGetValue((uint)usage, out bit))
                            filterBits.Add(bit);
                    }
                }

                // Other controls registered for the "ValmapCerts" attribute receive the
                // certificate value map, so they can offer the certificates as choices.
                List<AttributeInfo> attributes = null;
                if (m_registredAttibutesByKey.TryGetValue("ValmapCerts", out attributes))
                {
                    List<uint> exclude = null;
                    // Trusted and intermediate certificates are hidden from the value map only
                    // without filter bits and only when m_excludeTrusted is on; trustedHidden then
                    // makes the finally block show the link that reveals them.
                    if (m_excludeTrusted && filterBits.Count == 0)
                    {
                        if (trustedBit != 0)
                        {
                            if (exclude == null)
                                exclude = new List<uint>();
                            exclude.Add(trustedBit);
                        }
                        if (intermediateBit != 0)
                        {
                            if (exclude == null)
                                exclude = new List<uint>();
                            exclude.Add(intermediateBit);
                        }
                        trustedHidden = exclude != null;
                    }
                    string valueMap = m_certificateCollection.GetValueMap(filterBits, showHttpsServer ? httpsServBit : 0, exclude);
                    foreach (var attr in attributes)
                    {
                        attr.TargetIDynControl.SetAttribute(attr.AttributeName, valueMap);
                    }
                }

                // Leaving here still runs the finally block, so the info label, error display and
                // layout resume happen without row data.
                if (!m_validateAfterLoaded)
                    return;

                // Collects the issuer names of the client certificates the devices use for their
                // current TLS sessions; GetNameInfo with true reads the issuer.
                var clientCNs = new HashSet<string>();
                foreach (var device in m_deviceValueCollection.Keys)
                {
                    var clientCert = device.TLS.ClientCertificate?.FirstOrDefault();
                    if (clientCert != null)
                    {
                        string cn = clientCert.GetNameInfo(X509NameType.SimpleName, true);
                        if (!clientCNs.Contains(cn))
                            clientCNs.Add(cn);
                    }
                }

                foreach (var kvpContainer in m_certificateCollection.Values)
                {
                    if (m_usageFilter != null)
                    {
                        bool pass = false;
                        // A row passes when it has all bits of at least one filter entry; with
                        // only unknown usages in the filter, every row passes.
                        if (filterBits.Count == 0 || filterBits.Any(b => (kvpContainer.UsageBits & b) == b))
                            pass = true;
                        if (!pass)
                            continue;
                    }

                    // On a trusted update only rows holding a trusted or intermediate bit are
                    // redrawn; the others keep their controls.
                    if (trustedUpdate && (kvpContainer.UsageBits & (trustedBit | intermediateBit)) == 0)
                        continue;

                    string key = m_certificateCollection.GetKeyVM(kvpContainer, httpsServBit);
                    // A trusted certificate whose subject name equals an issuer of a session
                    // client certificate is the one the current connection relies on, so its
                    // delete button gets disabled below.
                    bool usedForSession = kvpContainer.IsTrustedCertificate && clientCNs.Contains(kvpContainer.SubjectCommonName);
                    bool usedAsServerCert = (kvpContainer.UsageBits & httpsServBit) != 0;
                    bool protectedUsage = (kvpContainer.UsageBits & (cbsBit | userAuthBit)) != 0;
                    bool cbsUsage = (kvpContainer.UsageBits & cbsBit) != 0;

                    var dcIcon = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.IconCert));
                    var dcStatus = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Status));
                    var dcLabel = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Label));
                    var keyIcon = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Key));
                    var alg = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Alg));
                    var hash = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Hash));

                    // Rows with pending local changes start with the not yet saved or not yet
                    // deleted text; the count checks below apply only to synced rows.
                    string warning = kvpContainer.SyncNeeded
                        ? (kvpContainer.Deleted ? ConfAdvUserManagement2.NotYetDeleted : ConfAdvUserManagement2.NotYetSaved)
                        : string.Empty;

                    // More recorded entry type values than devices means that some device holds
                    // the same certificate more than once.
                    if (!kvpContainer.SyncNeeded && kvpContainer.EntryType.ValueCount > m_devices.Count)
                    {
                        warning = Duplicated;
                        dcIcon.ValueString = "cert_multiple";
                        dcStatus.ValueString = DynLayout.Translations.Multiple;
                    }
                    else
                    {
                        // Fewer values than devices means that some selected device lacks the
                        // certificate; the warning then lists the URL IDs of the devices that do
                        // hold it.
                        if (!kvpContainer.SyncNeeded && kvpContainer.EntryType.ValueCount < m_devices.Count)
                        {
                            warning = NotExists;
                            if (kvpContainer.ConfiguredFor.Count > 0)
                            {
                                warning += "\r\n";
                                warning += tr("Configured on:");
                                warning += "\r\n";
                                warning += string.Join(", \t", kvpContainer.ConfiguredFor.Select(device => device.URL.ID));
                            }
                            dcStatus.ValueString = DynLayout.Translations.Multiple;
                        }

                        // A row in generation has no certificate to show yet, so only the progress
                        // text is displayed.
                        if (kvpContainer.IsInProgress)
                        {
                            dcIcon.Visible = false;
                            dcStatus.ValueString = InProgress;
                        }
                        else if (kvpContainer.IsSigningRequest)
                        {
                            bool canSign = kvpContainer.IsSigningRequest && !kvpContainer.IsEncryptedPrivateKey && !kvpContainer.IsInProgress;
                            // An application configuration mode of 0 disables signing even for an
                            // unencrypted request.
                            if (kvpContainer.IsSigningRequest && (int)KeyStoreCM.AppConfigInfo.ModeAppConfig == 0)
                                canSign = false;

                            dcIcon.SetAttribute("image", "Button_Edit.png");
                            dcIcon.SetAttribute("tooltip", Sign);
                            dcIcon.Visible = canSign && !m_readOnly;
                            dcStatus.ValueString = tr("[CSR]");
                        }
                        else
                        {
                            // The blue icon and "Validating..." stay until the timer applies the
                            // trust result.
                            dcIcon.ValueString = "cert_blue";
                            dcStatus.ValueString = tr("Validating...");
                            bool validated = false;
                            // GetCert may call onLoaded later from a loader and may also return
                            // the certificate now, so onLoaded can run twice; the validated flag
                            // starts trust calculation once, while key type and hash are refreshed
                            // each time on the UI sync object.
                            Action<X509Certificate2> onLoaded = x509 =>
                            {
                                Info.IDynParentControl.Sync.Invoke(new Action(() =>
                                {
                                    SetKeyType(keyIcon, alg, x509, kvpContainer);
                                    SetHash(hash, x509, kvpContainer);
                                    if (validated)
                                        return;
                                    validated = true;
                                    CMSecurity.CalculateTrustLevel(new List<X509Certificate2>() { x509 }, SslPolicyErrors.None, CertificateValidationFinished, null);
                                }), null);
                            };
                            // A non-null result is passed to onLoaded at once; a null result
                            // relies on the callback passed to GetCert.
                            X509Certificate2 x509Cert = m_deviceValueCollection.GetCert(kvpContainer, onLoaded);
                            if (x509Cert != null)
                                onLoaded(x509Cert);
                        }
                    }

                    dcLabel.ValueString = kvpContainer.EntryLabel;

                    // The usage column shows only the intersection computed above, so the warning
                    // tells the user that devices differ.
                    if (kvpContainer.MultipleUsage)
                    {
                        if (warning.Length > 0)
                            warning += "\r\n";
                        warning += tr("The selected devices have different usage for this certificate - intersection displayed.");
                    }

                    var dcWarning = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Warning));
                    string warningImage = "Transparent_24";
                    bool warningVisible = false;
                    // A pending delete shows a minus and a pending add a plus; any other warning
                    // shows the error icon.
                    if (!string.IsNullOrEmpty(warning))
                    {
                        warningImage = "StateError_24";
                        if (kvpContainer.Deleted)
                            warningImage = "minus";
                        else if (kvpContainer.SyncNeeded)
                            warningImage = "plus";
                        warningVisible = true;
                    }
                    dcWarning.SetAttribute("image", warningImage);
                    dcWarning.Visible = warningVisible;
                    if (!string.IsNullOrEmpty(warning))
                    {
                        dcStatus.SetStatus(ControlStatus.Warning, warning);
                        dcWarning.SetAttribute("tooltip", warning);
                    }

                    var dcUsage = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Usage));
                    // Stored so SaveValues, FindModifiedUsages, EnforceSingletons and
                    // EnsureReachability can find this row's usage control.
                    kvpContainer.DC_Usage = dcUsage;

                    // Signing requests get no usage choices; trusted certificates get the trusted
                    // usage map and others the own certificate map, but a row missing its private
                    // key gets the own map.
                    string usageValueMap = string.Empty;
                    if (!kvpContainer.IsSigningRequest)
                        usageValueMap = kvpContainer.IsTrustedCertificate ? m_deviceValueCollection.ValueMapUsageTrustedCert : m_deviceValueCollection.ValueMapUsageOwnCert;

                    bool privateKeyMissing = UsageRequiresPrivateKey(kvpContainer.UsageBits) && kvpContainer.IsTrustedCertificate;
                    if (privateKeyMissing)
                        usageValueMap = m_deviceValueCollection.ValueMapUsageOwnCert;

                    Dictionary<string, string> usageEntries = null;
                    if (!string.IsNullOrEmpty(usageValueMap))
                        usageEntries = ValueMapCreator.ParseValueMap(usageValueMap);
                    else
                        usageEntries = new Dictionary<string, string>();

                    // Usages already set on the row but absent from the chosen map are added so
                    // the control can show them. The index is the bit position plus one: for bit 4
                    // the loop shifts three times and gives 3, matching the numbering in
                    // ProcessReceivedValuesFromValueForwarder.
                    if (kvpContainer.UsageBits != 0)
                    {
                        foreach (var map in m_usageBits)
                        {
                            if ((kvpContainer.UsageBits & map.Value) != 0)
                            {
                                uint bits = map.Value;
                                uint index = 0;
                                while (bits != 0)
                                {
                                    bits >>= 1;
                                    index++;
                                }
                                string usageName = m_usages[map.Key].Replace(" trusted", "");
                                string entry = string.Format("{0}={1}", index, usageName);
                                if (usageValueMap.IndexOf(entry) == -1)
                                {
                                    if (usageEntries.ContainsKey(index.ToString()))
                                        usageEntries[index.ToString()] = usageName;
                                    else
                                        usageEntries.Add(index.ToString(), usageName);
                                }
                            }
                        }
                    }

                    var vmCreator = new ValueMapCreator();
                    vmCreator.AddRange(usageEntries);
                    dcUsage.SetAttribute("valuemap", vmCreator.Create(1));
                    // UsageMultiple stands for differing values and is shown as a multiple value,
                    // not as a number.
                    if (kvpContainer.UsageBits != CertificateValueContainer.UsageMultiple)
                        dcUsage.ValueString = kvpContainer.UsageBits.ToString();
                    else
                        dcUsage.MultipleValue = true;

                    // Removing before adding keeps one handler when InitGUI runs again for the
                    // same control.
                    dcUsage.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(OnUsageChanged);
                    dcUsage.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnUsageChanged);

                    SetKeyType(keyIcon, alg, kvpContainer.Cert, kvpContainer);
                    SetHash(hash, kvpContainer.Cert, kvpContainer);

                    GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.SubjectCN)).ValueString = kvpContainer.SubjectCommonName;
                    GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.IssuerCN)).ValueString = kvpContainer.IssuerCommonName;
                    GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.ValidUntil)).ValueString = kvpContainer.ValidUntil;

                    // Usage is locked for encrypted keys, requests, rows in progress, devices
                    // without store support, rows missing a private key, read-only mode and rows
                    // holding the CBS usage bit.
                    dcUsage.AlwaysDisabled = kvpContainer.IsEncryptedPrivateKey || kvpContainer.IsSigningRequest || kvpContainer.IsInProgress || !m_certificateStoreSupport
                        || privateKeyMissing || m_readOnly || cbsUsage;

                    var dcDelete = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Delete));
                    dcDelete.Visible = !kvpContainer.IsInProgress;
                    GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.Save)).Visible = !kvpContainer.IsInProgress;
                    GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.SelectCert)).Visible = !kvpContainer.IsInProgress;
                    // Delete is blocked for a certificate used by the session, used as HTTPS
                    // server or with pending changes, unless it is missing its private key; the
                    // protected CBS and user authentication usages and read-only mode block it in
                    // every case.
                    dcDelete.AlwaysDisabled = ((usedForSession || usedAsServerCert || kvpContainer.SyncNeeded) && !privateKeyMissing) || protectedUsage || m_readOnly;

                    string deleteTooltip = tr("Delete");
                    if (usedForSession)
                        deleteTooltip = ConfAdvUserManagement2.UsedForCurrentSession;
                    else if (usedAsServerCert)
                        deleteTooltip = ConfAdvUserManagement2.UsedAsServerCertificate;
                    else if (kvpContainer.SyncNeeded)
                        deleteTooltip = kvpContainer.Deleted ? ConfAdvUserManagement2.NotYetDeleted : ConfAdvUserManagement2.NotYetSaved;
                    dcDelete.SetAttribute("tooltip", deleteTooltip);

                    var dcSelect = GetSlave(ControlManagerTools.ComposeTarget(key, CIDs.SelectCert));
                    dcSelect.ValueString = false.ToString();
                    dcSelect.AlwaysDisabled = m_readOnly;
                }

                // Every redraw clears all selections, so the multi-selection buttons start hidden.
                GetSlave(CIDs.SelectALLCert).ValueString = false.ToString();
                foreach (var cont in GetSlaves2(new string[] { CIDs.DeleteSelected, CIDs.SetUsageSelected, CIDs.SignSelected }))
                {
                    cont.Visible = false;
                }

                // The certificate wizard is read-only without a configured MicroCA certificate.
                bool noMicroCA = !MicroCA.IsCAConfigured || MicroCA.CertificateInfo == null || MicroCA.CertificateInfo.Certificate == null;
                GetSlave(CIDs.Certwizard).SetAttribute("readonly", noMicroCA.ToString());
                GetSlave(CIDs.Certwizard).SetAttribute("tooltip", noMicroCA ? tr("MicroCA not configured!") : string.Empty);

                // Upload is blocked when devices disagree on store support, because each case uses
                // a different upload path.
                GetSlave(CIDs.UploadCert).AlwaysDisabled = m_readOnly || (m_bvcCertificateStoreSupport != null && m_bvcCertificateStoreSupport.MultipleValue);
                // Without store support UploadCertificate opens the device upload dialog instead,
                // which the button text reflects.
                if (!m_certificateStoreSupport)
                    GetSlave(CIDs.UploadCert).ValueString = tr("Upload HTTPS server certificate");

                // Generation needs at least one key type, store support and the matching command
                // type on all devices.
                GetSlave(CIDs.GenSigningReq).AlwaysDisabled = m_readOnly || m_KeyTypes == null || m_KeyTypes.Count == 0 || !m_certificateStoreSupport || !m_canGenerateCSR;
                GetSlave(CIDs.GenCert).AlwaysDisabled = m_readOnly || m_KeyTypes == null || m_KeyTypes.Count == 0 || !m_certificateStoreSupport || !m_canGenerateSelfSignedCert;
                GetSlave(CIDs.Certwizard).AlwaysDisabled = m_readOnly;
            }
            finally
            {
                if (trustedHidden)
                {
                    var dcShowTrusted = GetSlave(CIDs.ShowTrusted);
                    dcShowTrusted.ValueString = tr("Show trusted and intermediate certificates...");
                    dcShowTrusted.Visible = true;
                }

                var dcInfo = GetSlave(CIDs.InfoLabel);
                // In read-only mode the info label is shown in red; a click on it is handled in
                // OnValueChanged and opens the advanced service page.
                if (m_readOnly)
                {
                    dcInfo.ValueString = tr("Extended (Security) configuration mode is disabled. Click here to enable it.");
                    dcInfo.Visible = true;
                    if (dcInfo.Control != null)
                        dcInfo.Control.ForeColor = Color.Red;
                }
                else
                {
                    dcInfo.ValueString = "";
                    dcInfo.Visible = false;
                }

                // Errors are shown by one redraw and cleared by the next, so they do not stay
                // visible forever.
                if (m_clearErrorsOnNextLoad)
                {
                    m_clearErrorsOnNextLoad = false;
                    m_errorMessages.Clear();
                }
                if (m_errorMessages.Count > 0)
                {
                    ShowErrorMessage();
                    m_clearErrorsOnNextLoad = true;
                }

                this.ResumeLayout();

                // While rows are generating, CheckInProgress runs after 5 seconds and keeps
                // polling until the count changes.
                if (m_certsInProgress > 0)
                {
                    DelayTask = Task.Delay(5000);
                    DelayTask.ContinueWith(new Action<Task>(CheckInProgress));
                }
            }
        }

        /// <summary>
        /// Trusted and intermediate certificates start hidden when any target device is of the
        /// storage manager family or one of the three listed platforms.
        /// </summary>
        public override void FinishControlCreation()
        {
            base.FinishControlCreation();
            foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                if (device.IsStorageManagerFamily || device.TypeInfo.Platform == DTPlatform.VRM || device.TypeInfo.Platform == DTPlatform.VRM_Proxy || device.TypeInfo.Platform == DTPlatform.VideoJetDecoder)
                    m_excludeTrusted = true;
            }
        }

        /// <summary>
        /// An empty message hides the label and clears its icon; sendeventonclick only selects
        /// which of two text colors is used.
        /// </summary>
        private void SetInfoLabel(string message, string tooltiptext, bool isError, string icon, bool sendeventonclick = false)
        {
            var dcInfo = GetSlave(CIDs.InfoLabel);
            if (!string.IsNullOrEmpty(message))
            {
                dcInfo.SetAttribute("icon", icon);
                dcInfo.ValueString = message;
                dcInfo.ToolTipText = tooltiptext;
                dcInfo.Visible = true;
                dcInfo.SetAttribute("textforecolor", sendeventonclick ? "FF0000FF" : "FF000000");
                return;
            }
            dcInfo.SetAttribute("icon", "");
            dcInfo.ValueString = "";
            dcInfo.Visible = false;
        }

        /// <summary>
        /// Polls the certificate lists while generation runs. A cancelled or faulted delay, a
        /// frozen control or a running load ends the polling chain, since nothing schedules another
        /// check then.
        /// </summary>
        private void CheckInProgress(Task delayTask)
        {
            if (delayTask.IsCanceled || !delayTask.IsCompleted || delayTask.IsFaulted)
                return;

            if (this.State == ControlState.Freeze || this.State == ControlState.Loading)
                return;

            m_checkInProgressReceivedCount = 0;
            Hashtable forwarders = new Hashtable();
            // Only the certificate list is read, with a 5000 ms timeout, so polling costs one
            // request per device.
            forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateList), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CMCertificateList, 0, 1, 5000, 0));

            foreach (IDevice d in m_devices)
            {
                new Britetec.VidosLite.ConfigManager.Resources.Devices.ValueForwarderLoadTask(this, d, forwarders, CheckInProgressVF);
            }
        }

        /// <summary>
        /// Counts the answers; the last device's answer triggers the count of entries still
        /// generating over all devices. A changed count reloads everything, which starts new
        /// polling from InitGUI; an equal count schedules another check in 5 seconds. Example: 2
        /// before and 1 now reloads.
        /// </summary>
        private void CheckInProgressVF(IDevice device, ValueForwarderEventArgs args)
        {
            if (this.State == ControlState.Freeze)
                return;

            m_checkInProgressReceivedCount++;
            if (m_checkInProgressReceivedCount == m_devices.Count)
            {
                int inProgress = 0;
                foreach (IDevice dev in m_devices)
                {
                    var oVal = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateList));
                    if (oVal != null)
                    {
                        var list = new ConfCertificateList(oVal.GetByteArray(0), dev);
                        foreach (var item in list)
                        {
                            if (item.EntryType.HasFlag(ListEntryTypeEn.CertificateGenerationInProgress) || item.EntryType.HasFlag(ListEntryTypeEn.SigningRequestGenerationInProgress))
                                inProgress++;
                        }
                    }
                }

                bool changed = inProgress != m_certsInProgress;
                m_certsInProgress = inProgress;
                if (changed)
                {
                    Reset();
                    LoadValues();
                    return;
                }
                Task.Delay(5000).ContinueWith(new Action<Task>(CheckInProgress));
            }
        }

        /// <summary>
        /// Ignored while loading, so values set by InitGUI do not mark the page as changed; the
        /// reboot flag is stored for the page's reset handling.
        /// </summary>
        private void SetValueChanged(bool reboot)
        {
            if (this.State == ControlState.Loading)
                return;

            m_needReset = reboot;
            this.IsValueChanged = true;
        }

        /// <summary>
        /// Maps a progress status to a message for the dialog type. A status with no dedicated
        /// text, or a generation or completion status for another dialog type, falls through to the
        /// formatted message with the numeric status value.
        /// </summary>
        private string GetCertificateRequestProgressStatusMessage(ConfCertificateRequestProgressStatusEn status, CertificateDialogTypeEn type)
        {
            switch (status)
            {
                case ConfCertificateRequestProgressStatusEn.GeneratingRequest:
                    switch (type)
                    {
                        case CertificateDialogTypeEn.Certificate:
                            return GenCert;
                        case CertificateDialogTypeEn.SigningRequest:
                            return GenReq;
                    }
                    break;

                case ConfCertificateRequestProgressStatusEn.SendingRequest:
                    return SendReq;

                case ConfCertificateRequestProgressStatusEn.RequestCompletedSuccessfully:
                    switch (type)
                    {
                        case CertificateDialogTypeEn.Certificate:
                            return CertGen;
                        case CertificateDialogTypeEn.SigningRequest:
                            return CSRGen;
                    }
                    break;

                case ConfCertificateRequestProgressStatusEn.GeneralError:
                    return GError;
                case ConfCertificateRequestProgressStatusEn.FileAlreadyExistsError:
                    return FileExists;
                case ConfCertificateRequestProgressStatusEn.NoFreeKeyEntryError:
                    return MaxKeys;
                case ConfCertificateRequestProgressStatusEn.NoStorageSpaceError:
                    return NoSpace;
                case ConfCertificateRequestProgressStatusEn.ServerError:
                    return CAError;
                case ConfCertificateRequestProgressStatusEn.DecryptError:
                    return DecryptionError;
                case ConfCertificateRequestProgressStatusEn.EntryNotfoundError:
                    return EntryNotFound;
                case ConfCertificateRequestProgressStatusEn.NoCertificateFoundForKeyError:
                    return NoCert4Key;
            }
            return string.Format(CertificateRequestError, (int)status);
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new Certificates();
        }

        /// <summary>
        /// Class information is created once and shared by all instances; desktop and web layouts
        /// use the same factory.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("certificates");
                m_classInfo.SetProperties(DCProperties.SelfManagedAudit);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;

        }


        /// <summary>
        /// Raised by CertLoaded for every certificate GetCerts loads.
        /// </summary>
        public event System.Action<System.Security.Cryptography.X509Certificates.X509Certificate> certificateLoaded;

        public DeviceValueCollection DevValueCollection { get {  return m_deviceValueCollection; } } 
        public CertificateCollection CertList {  get { return m_certificateCollection; } }


        /// <summary>
        /// Control name suffixes. Row controls are registered as row key plus name through
        /// ControlManagerTools.ComposeTarget; global buttons use the bare name.
        /// </summary>
        public class CIDs
        {
            public const string SubjectCN = "SubjectCN";
            public const string Status = "Status";
            public const string IssuerCN = "IssuerCN";
            public const string ValidUntil = "ValidUntil";
            public const string Key = "Key";
            public const string Alg = "Alg";
            public const string Hash = "Hash";
            public const string Usage = "Usage";
            public const string Delete = "Delete";
            public const string Sign = "Sign";
            public const string Save = "Save";
            public const string Warning = "Warning";
            public const string IconCert = "IconCert";
            public const string UploadCert = "UploadCert";
            public const string GenSigningReq = "GenSigningReq";
            public const string GenCert = "GenCert";
            public const string GenScepCert = "GenScepCert";
            public const string Certwizard = "CertWizard";
            public const string DeleteSelected = "DeleteSelected";
            public const string SignSelected = "SignSelected";
            public const string SetUsageSelected = "SetUsageSelected";
            public const string SelectCert = "SelectCert";
            public const string SelectALLCert = "SelectALLCert";
            public const string Label = "Label";
            public const string InfoLabel = "InfoLabel";
            public const string ShowTrusted = "ShowTrusted";

            /// <summary>
            /// Disabled at the start of each load, so they cannot be used before the devices
            /// answered.
            /// </summary>
            public static string[] BottomButtons = new string[] { UploadCert , GenSigningReq, GenCert, };
        }

        /// <summary>
        /// Dispatches on the control name parsed from the key; cvc is null for global buttons.
        /// Selection controls reset IsValueChanged so ticking rows does not make the page dirty,
        /// and suspendCertSelectEvent stops recursion while SelectCerts sets them.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            if (iDynControl == null)
                return;
            var trg = Britetec.VidosLite.ConfigManager.DynLayout.ControlManagerTools.Parse(iDynControl);
            var cvc = m_certificateCollection.Get(trg.Key);
            switch (trg.Name)
            {
                case CIDs.SelectALLCert:
                    iDynControl.IsValueChanged = false;
                    if (suspendCertSelectEvent)
                        return;
                    SelectCerts(iDynControl.ValueString.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase));
                    SetMultiSelectButtons();
                    break;
                case CIDs.SelectCert:
                    iDynControl.IsValueChanged = false;
                    if (suspendCertSelectEvent)
                        return;
                    SetMultiSelectButtons();
                    break;
                case CIDs.IconCert:
                    //do nothing
                    break;

                case CIDs.SignSelected:
                    foreach (var container in GetSelectedCertificateValueContainer().Where(x => x.IsSigningRequest))
                    {
                        SignCertificate(container, iDynControl);
                    }
                    break;

                case CIDs.DeleteSelected:
                    DeleteCertificats(GetSelectedCertificateValueContainer(), iDynControl);
                    break;

                case CIDs.Key:
                    DecryptKey(cvc);
                    break;

                case CIDs.Delete:
                    AskDeleteCertificate(cvc, iDynControl);
                    break;

                case CIDs.Sign:
                    ViewCertificate(cvc, iDynControl);
                    break;

                case CIDs.Save:
                    SaveCertificate(cvc);
                    break;

                case CIDs.UploadCert:
                        UploadCertificate(iDynControl);
                    break;

                // The dialogs are modal, so LoadValues runs only after they are closed.
                case CIDs.GenSigningReq:
                    ShowCertificateDialog(CertificateDialogTypeEn.SigningRequest);
                    LoadValues();
                    break;

                case CIDs.GenScepCert:
                    ShowCertificateDialog(CertificateDialogTypeEn.SCEP);
                    LoadValues();
                    break;

                case CIDs.Certwizard:
                    //getting the currently selected devices in the treeview and not the "GetDevices()" because these could be filtered beforehand.
                    Britetec.VidosLite.ConfigManager.Dialogs.CertificatesCreatorDialog.ShowCertificatesCreatorDialog(Info.IDynParentControl.IResourceView.Targets, iDynControl);
                    LoadValues();
                    break;

                case CIDs.GenCert:
                    ShowCertificateDialog(CertificateDialogTypeEn.Certificate);
                    LoadValues();
                    break;

                case CIDs.Warning:
                    ShowDeviceListDialog(cvc.SubjectCommonName);
                    break;

                // Compares old and new masks per usage. Below software version 0x700 any change
                // needs a reboot; otherwise a change of usage ID 0 needs a reconnect, and IDs 9,
                // 10, 1 and 0x80000000 need a reboot. Example: version 0x700, changing ID 0 gives
                // Reconnect.
                case CIDs.Usage:
                    ActionAfterSave usageSaveAction = ActionAfterSave.None;
                    var currentUsages = cvc.UsageBits;
                    var newUsages = Convert.ToUInt32(iDynControl.ValueString);
                    foreach (var entry in m_usageBits)
                    {
                        if ((currentUsages & entry.Value) != (newUsages & entry.Value))
                        {
                            bool x9c = (entry.Key == 0);
                            if (m_minSwVersion < 0x700)
                                usageSaveAction = ActionAfterSave.Reboot;
                            else if (x9c)
                                usageSaveAction = ActionAfterSave.Reconnect;
                            if ((entry.Key == 9) || (entry.Key == 10) || (entry.Key == 1) || (entry.Key == 0x80000000))
                                usageSaveAction = ActionAfterSave.Reboot;
                        }
                    }
                    // Only a stronger action replaces the stored one, so a later reconnect-only
                    // change does not downgrade a pending reboot.
                    if (usageSaveAction > m_afterSave)
                        m_afterSave = usageSaveAction;
                    SetValueChanged(m_afterSave == ActionAfterSave.Reboot);
                    break;

                // A click opens the error overview if generation errors exist, otherwise in
                // read-only mode it selects the advanced service page.
                case CIDs.InfoLabel:
                    iDynControl.IsValueChanged = false;
                    if (m_errorMessages.Count > 0)
                    {
                        ShowInfoDialog();
                    }
                    else if (!string.IsNullOrEmpty(iDynControl.ValueString))
                    {
                        if (m_readOnly)
                        {
                            Info.SelectPage("ServiceAdvanced");
                        }
                    }
                    break;

                // Reveals trusted rows by clearing m_excludeTrusted and redrawing only trusted and
                // intermediate certificates, then hides the link.
                case CIDs.ShowTrusted:
                    {
                        iDynControl.IsValueChanged = false;
                        iDynControl.Visible = false;
                        m_excludeTrusted = false;
                        InitGUI(true, true);
                        break;
                    }

                // Handled here so a click does not reach the default branch and mark the page
                // changed.
                case CIDs.SetUsageSelected:
                    break;

                // Any other control change marks the page changed without a reboot.
                default:
                    SetValueChanged(false);
                    break;
            }
        }

        /// <summary>
        /// Icon picture boxes get the click handler that opens the certificate; removing first
        /// avoids a second handler. The valid until column gets a minimum width that fits a sample
        /// date text.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            if (key.EndsWith(Certificates.CIDs.IconCert) && iDynControl is DynPictureBox)
            {
                (iDynControl as DynPictureBox).clicked -= new Action<IDynControl, Keys>(IconClicked);
                (iDynControl as DynPictureBox).clicked += new Action<IDynControl, Keys>(IconClicked);
            }
            if (key.EndsWith(CIDs.ValidUntil) && iDynControl.Control != null)
                iDynControl.Control.MinimumSize = new Size(WinUtil.REM_1 + TextRenderer.MeasureText("XX.XX.XXXX", iDynControl.Control.Font).Width, WinUtil.REM_3_0);
        }

        /// <summary>
        /// Detaches the click handler added in RegisterControl so removed controls no longer call
        /// back.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            if (key.EndsWith(Certificates.CIDs.IconCert) && iDynControl is DynPictureBox)
            {
                (iDynControl as DynPictureBox).clicked -= new Action<IDynControl, Keys>(IconClicked);
            }
        }

        /// <summary>
        /// Sets every row checkbox; the suspend flag stops each change from recomputing the
        /// buttons, which happens once afterwards.
        /// </summary>
        private void SelectCerts(bool selected)
        {
            suspendCertSelectEvent = true;
            foreach (var item in m_registeredControlsByKey.Where(x => x.Key.EndsWith(CIDs.SelectCert)).Select(x => x.Value))
            {
                item.ValueString = selected.ToString();
            }
            SetMultiSelectButtons();
            suspendCertSelectEvent = false;
        }

        private bool suspendCertSelectEvent = false;
        private int m_receivedCount = 0;
        private bool m_readError = false;
        /// <summary>
        /// Sets the select-all box to unchecked, checked or indeterminate. Example: 3 of 5 rows
        /// selected gives indeterminate. Delete shows only if every selected row can be deleted,
        /// and sign only if every selected row is a request not in progress.
        /// </summary>
        private void SetMultiSelectButtons()
        {
            suspendCertSelectEvent = true;
            var list = GetSelectedCertificateValueContainer();

            bool disableDelete = list.Count == 0 || list.Any(x => !IsDeleteEnabled(x));
            int usageEnabled = list.Count(x => IsUsageEnabled(x));
            int signingReq = list.Count(x => x.IsSigningRequest && !x.IsInProgress);

            var dynSelectCertBox = GetSlave(CIDs.SelectALLCert).Control as IDynCheckBoxControl;
            if (list.Count == 0)
            {
                dynSelectCertBox.CheckState = CheckState.Unchecked;
            }
            else if (list.Count == m_certificateCollection.Count)
            {
                dynSelectCertBox.CheckState = CheckState.Checked;
            }
            else
            {
                dynSelectCertBox.CheckState = CheckState.Indeterminate;
            }

            GetSlave(CIDs.DeleteSelected).Visible = !disableDelete;
            GetSlave(CIDs.SignSelected).Visible = list.Count > 0 && signingReq == list.Count;
            GetSlave(CIDs.SetUsageSelected).Visible = false;
            suspendCertSelectEvent = false;
        }

        /// <summary>
        /// Finds ticked rows by checkbox value "True", compared case-insensitively, and resolves
        /// each key to its row; rows without a container are skipped and duplicates removed.
        /// </summary>
        private List<CertificateValueContainer> GetSelectedCertificateValueContainer()
        {
            var selected = new List<CertificateValueContainer>();
            foreach (var control in m_registeredControlsByKey)
            {
                if (control.Key.EndsWith(Certificates.CIDs.SelectCert) && control.Value.ValueString.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
                {
                    var target = ControlManagerTools.Parse(control.Key);
                    var cvc = m_certificateCollection.Get(target.Key);
                    if (cvc != null && !selected.Contains(cvc))
                    {
                        selected.Add(cvc);
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// A row already marked deleted counts as deletable; otherwise its delete control must
        /// exist under the safe key and not be disabled.
        /// </summary>
        private bool IsDeleteEnabled(CertificateValueContainer cvc)
        {
            if (cvc.Deleted)
                return true;

            DynLayout.IDynControl dc = null;
            return m_registeredControlsByKey.TryGetValue($"{cvc.SafeKey}.{Certificates.CIDs.Delete}", out dc) && !dc.AlwaysDisabled;
        }

        /// <summary>
        /// A row's usage counts as editable only when its usage control exists under the safe key
        /// and is not disabled.
        /// </summary>
        private bool IsUsageEnabled(CertificateValueContainer cvc)
        {
            DynLayout.IDynControl dc = null;
            return m_registeredControlsByKey.TryGetValue($"{cvc.SafeKey}.{Certificates.CIDs.Usage}", out dc) && !dc.AlwaysDisabled;
        }

        /// <summary>
        /// Starts a full read. Reset clears earlier data, each device gets an empty
        /// ValueCollection, and every registered control expects one answer per device. The fast
        /// certificate tag is requested only when some device has version 0x600 or higher and is
        /// outside the storage manager family.
        /// </summary>
        public override void LoadValues()
        {
            if (this.Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            this.Reset();

            m_receivedCount = 0;
            m_readError = false;

            m_devices.Clear();
            foreach (var cont in GetSlaves2(CIDs.BottomButtons))
            {
                cont.AlwaysDisabled = true;
            }

            bool excludeTrusted = false;
            m_minSwVersion = 0x100000;
            int certExpDeviceCont = 0;

            foreach (var device in this.Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                m_devices.Add(device);
                m_deviceValueCollection[device] = new ValueCollection();
                if (device.SWVersionInt < m_minSwVersion)
                    m_minSwVersion = device.SWVersionInt;

                if (device.SWVersionInt >= 0x600 && !device.IsStorageManagerFamily)
                    excludeTrusted = true;

                switch (device.Type)
                {
                    case DeviceType.MAVIS:
                    case DeviceType.MAVIS_PTZ_DEC:
                    case DeviceType.VIDEOJET_4K:
                    case DeviceType.VIDEOJET_INTEGRA:
                        certExpDeviceCont++;
                        break;
                }

            }


            foreach (var attrInfo in m_registeredControlsByKey)
            {
                attrInfo.Value.RequestCount = m_devices.Count;
            }

            Hashtable forwarders = new Hashtable();
            forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateOptions), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CMCertificateOptions, 0, 1, 10000, 0));

            forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateList), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CMCertificateList, 0, 1, 20000, 0));

            forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateUsageOptions), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CMCertificateUsageOptions, 0, 1, 10000, 0));

            forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateRequestOptions), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CMCertificateRequestOptions, 0, 1, 10000, 0));
            if (excludeTrusted)
                forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CM_isFastCert), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CM_isFastCert, 0, 1, 5000, 0));

            // Expiration values are read only when all devices belong to the four listed types; a
            // mix of listed and other types makes the page read-only.
            if (certExpDeviceCont == Info.IDynParentControl.IResourceView.Targets.Devices.Count())
            {
                forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CMIS_CertExpirationTimespan), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CMIS_CertExpirationTimespan, 0, 1, 5000, 0));
                forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.CMIS_CertExpirationTimestamp), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue(OpCode.CMIS_CertExpirationTimestamp, 0, 1, 5000, 0));
            }
            else if (certExpDeviceCont > 0)
                m_readOnly = true;

            foreach (IDevice d in m_devices)
            {
                // Each load task calls ValueForwarderDoneRead when its device answered.
                new Britetec.VidosLite.ConfigManager.Resources.Devices.ValueForwarderLoadTask(this, d, forwarders, ValueForwarderDoneRead);
            }
        }

        /// <summary>
        /// Writes local changes. Pending adds are uploaded to the devices in AddFor, or all devices
        /// when null; pending deletes are sent in one batch; usage changes are recorded for the
        /// audit, applied to the usage lists and written back per usage. Then the state becomes
        /// Saving and all queued items are sent.
        /// </summary>
        public override void SaveValues()
        {
            List<CertificateValueContainer> toDelete = new List<CertificateValueContainer>();

            foreach (var cvc in m_certificateCollection.Values)
            {
                if (cvc.SyncNeeded)
                {
                    if (cvc.Deleted)
                        toDelete.Add(cvc);
                    else
                    {
                        if (cvc.Cert == null)
                            continue;

                        foreach (var pair in m_deviceValueCollection)
                        {
                            var valCol = pair.Value;
                            if (valCol == null)
                                continue;

                            if (cvc.AddFor == null || cvc.AddFor.Contains(pair.Key))
                            {
                                // The upload is rebuilt from the certificate's PEM export, which
                                // holds only the certificate, so no private key is sent here.
                                var reader = X509Reader.ReadContent(CertificateValueContainer.GetPEM(cvc.Cert), cvc.EntryLabel, m_uploadPrivateKey);
                                UploadCertificate(this, pair.Key, valCol, reader, cvc.UsageBits, true, false);
                            }
                        }
                    }
                }
            }

            if (toDelete.Count > 0)
                DeleteCertificate(this, toDelete.ToArray());

            foreach (var slave in GetSlaves(null))
            {
                if (slave.IsValueChanged)
                {
                    var trg = ControlManagerTools.Parse(slave);
                    if (trg.Name == CIDs.Usage)
                    {
                        foreach (var certCol in m_deviceValueCollection)
                        {
                            // Finds the list item whose row owns this usage control, so the audit
                            // text can name the certificate for each device that holds it.
                            var value = certCol.Value.CertificateList?.FirstOrDefault(c => c.GuiCertContainer.DC_Usage == slave);
                            if (value != null)
                                CacheAction(slave, certCol.Key, string.Format(tr("Usage for {0} set to {1}"),
                                    value.ToString(), slave.GuiValue));
                        }
                    }
                }
            }

            // Must run before the loop below: with update true it changes the usage label lists
            // that the loop then writes.
            uint modifiedUsage = FindModifiedUsages(true);

            foreach (var pair in m_usageBits)
            {
                if ((pair.Value & modifiedUsage) != 0)
                {
                    foreach (var valCol in m_deviceValueCollection.Values)
                    {
                        if (valCol.CertificateUsage.TryGetValue(pair.Key, out var usage))
                        {
                            // The usage configuration is written as a whole: the usage ID and
                            // every label currently in its list.
                            var tcol = new Britetec.VidosLite.ConfigManager.RcppTools.ConfTagCollection();
                            tcol.AddTag(ConfCertificateUsage.ConfTags.ID, usage.ID);
                            foreach (var key in usage.CertificateKeyLabel)
                                tcol.AddTag(ConfCertificateUsage.ConfTags.CertificateKeyLabel, key);

                            var valueOptions = GetValueOptions();
                            valCol.RWValueItems.Add(valueOptions, new RWValueItem(OpCode.CMCertificateUsageConfiguration, (ushort)0, tcol.GetArray(), RcppDataType.POctet, valueOptions, 0));
                        }
                    }

                }

            }
            SetState(ControlState.Saving);

            m_deviceValueCollection.SendDeviceValues(false);
        }

        /// <summary>
        /// Returns the bits whose assignment differs between the usage controls and the devices'
        /// usage lists; the mask collected per certificate is XORed with the control value. With
        /// update true the lists are changed to match. Example: label under the bit 1 usage,
        /// control 2, gives 3; the label moves from that usage to the bit 2 usage.
        /// </summary>
        private uint FindModifiedUsages(bool update)
        {
            uint res = 0;
            foreach (var entry in m_deviceValueCollection)
            {
                var valCol = entry.Value;
                if (valCol.CertificateList == null)
                    continue;
                foreach (var cert in valCol.CertificateList.Where(c => c.GuiCertContainer != null && c.GuiCertContainer.DC_Usage != null))
                {
                    uint cur = Convert.ToUInt32(cert.GuiCertContainer.DC_Usage.ValueString);
                    uint col = 0;
                    foreach (var usage in valCol.CertificateUsage.Values)
                    {
                        uint cnv = m_usageBits[usage.ID];
                        if (usage.CertificateKeyLabel.Contains(cert.EntryLabel))
                        {
                            if (update && (cnv & cur) == 0)
                                usage.CertificateKeyLabel.Remove(cert.EntryLabel);
                            col |= cnv;
                        }
                        else
                        {
                            if (update && (cnv & cur) != 0)
                                usage.CertificateKeyLabel.Add(cert.EntryLabel);
                        }
                    }
                    res |= (col ^ cur);
                }
            }
            return res;
        }

        /// <summary>
        /// Clears the follow-up action, counters, mode and both collections, so the next InitGUI
        /// starts from device data only.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_needReset = false;
            m_afterSave = ActionAfterSave.None;
            m_receivedCount = 0;
            m_rwMode = RWModeEn.Default;
            m_certificateStoreSupport = false;
            m_deviceValueCollection.Clear();
            m_certificateCollection.Clear();
        }

        /// <summary>
        /// Per-device value collections with helpers that look across all devices.
        /// </summary>
        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            /// <summary>
            /// Returns the desired label if no device already uses it; otherwise, or when none is
            /// given, returns the first random GUID string no device list contains.
            /// </summary>
            public string GetUniqueLabel(string desiredLabel = null)
            {
                if (!string.IsNullOrEmpty(desiredLabel) && !Values.Any(c => c.CertificateList != null && c.CertificateList.Any((cert) => cert.EntryLabel == desiredLabel)))
                    return desiredLabel;
                while (true)
                {
                    string current = Guid.NewGuid().ToString();
                    bool nameExist = false;

                    foreach (var valueCol in this.Values)
                    {
                        if (valueCol != null)
                        {
                            Certificates.ValueCollection item;
                            item = valueCol;
                            if (item.CertificateList != null)
                            {
                                if (item.CertificateList.Any(c => c.EntryLabel == current))
                                {
                                    nameExist = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (!nameExist)
                    {
                        return current;
                    }
                }
            }

            /// <summary>
            /// Returns 0 for a device without a collection.
            /// </summary>
            public int GetCertCount(IDevice dev)
            {
                int count = 0;
                Certificates.ValueCollection certificateCollection = null;
                if (this.TryGetValue(dev, out certificateCollection))
                {
                    count = certificateCollection.CertificateList.Count;
                }

                return count;
            }

            /// <summary>
            /// Returns the certificate of the first device whose item yields one; the callback goes
            /// to each item's loader, so a certificate that is not yet loaded may arrive through it
            /// later. Returns null when no device has it.
            /// </summary>
            public X509Certificate2 GetCert(CertificateValueContainer container, Action<X509Certificate2> callback = null)
            {
                X509Certificate2 x509Cert = null;
                foreach (var vc in this.Values)
                {
                    var cert = vc.GetCertificateItem(container);
                    if (cert != null)
                    {
                        x509Cert = cert.GetX5092Certificate(callback);
                        if (x509Cert != null)
                            return x509Cert;
                    }
                }
                return x509Cert;
            }

            /// <summary>
            /// Awaits each device's certificate in turn and returns the first non-null one, or
            /// null.
            /// </summary>
            public async Task<X509Certificate2> GetCertAsync(CertificateValueContainer container)
            {
                foreach (var vc in this.Values)
                {
                    var cert = vc.GetCertificateItem(container);
                    if (cert != null)
                    {
                        X509Certificate2 x509Cert = await cert.GetX5092CertificateAsync();
                        if (x509Cert != null)
                            return x509Cert;
                    }
                }
                return null;
            }

            /// <summary>
            /// Collects the certificate of every device holding this row, keeping one per
            /// thumbprint, so devices holding the same certificate give one result.
            /// </summary>
            public async Task<IEnumerable<X509Certificate2>> GetCertificates(CertificateValueContainer container)
            {
                var certs = new Dictionary<string, X509Certificate2>();

                foreach (var vc in this.Values)
                {
                    var cert = vc.GetCertificateItem(container);
                    if (cert != null)
                    {
                        var x509Cert = await cert.GetX5092CertificateAsync();
                        if (x509Cert != null)
                        {
                            var certHash = x509Cert.GetCertHashString();
                            if (!certs.ContainsKey(certHash))
                            {
                                certs.Add(certHash, x509Cert);
                            }
                        }
                    }
                }
                return certs.Values;
            }

            /// <summary>
            /// Usage value maps built in ProcessReceivedValuesFromValueForwarder; InitGUI chooses
            /// one per row.
            /// </summary>
            public string ValueMapUsageOwnCert = "";
            public string ValueMapUsageTrustedCert = "";
        }

        /// <summary>
        /// Decoded state of one device plus the RWValueItems inherited from the base that
        /// SendDeviceValues writes or reads.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public ConfCertificateOptions CertificateOptions;
            public ConfCertificateList CertificateList;
            public ConfCertificateUsageOptions CertificateUsageOptions;
            public Dictionary<uint, ConfCertificateUsage> CertificateUsage = new Dictionary<uint, ConfCertificateUsage>();
            public ConfCertificateRequestOptions CertificateRequestOptions;
            public ConfCertificateRequestProgress CertificateRequestProgress;
            public ConfUploadProgress UploadProgress;
            public CertificatesCreatorDialog.CertificateTask CertificateTask;

            /// <summary>
            /// Auto-property that starts as true; nothing shown in this class reads or changes it.
            /// </summary>
            public bool CreateCertificateLocally { get; set; } = true;

            /// <summary>
            /// After the base accepts a value, the payload of the one tag id compared here is
            /// parsed as a usage and stored under its ID, replacing an earlier entry. A new
            /// dictionary is swapped in, so code holding the old reference sees it unchanged.
            /// </summary>
            public override bool ProcessValue(string id, object val, ValueOptions vo = null, bool error = false)
            {
                if (!base.ProcessValue(id, val, vo, error))
                    return false;

                if (id == "rcpp:0BF20C30n0")
                {
                    var conf = new ConfCertificateUsage((byte[])val);
                    Dictionary<uint, ConfCertificateUsage> certUsage = new Dictionary<uint, ConfCertificateUsage>(this.CertificateUsage);

                    if (!certUsage.ContainsKey(conf.ID))
                        certUsage.Add(conf.ID, conf);
                    else
                        certUsage[conf.ID] = conf;

                    this.CertificateUsage = certUsage;
                }
                return true;
            }

            /// <summary>
            /// Matches by reference against the row that AddOrUpdate linked to the item, not by
            /// certificate content.
            /// </summary>
            public ConfCertificateListItem GetCertificateItem(CertificateValueContainer conatiner)
            {
                if (CertificateList != null)
                {
                    foreach (var item in this.CertificateList)
                    {
                        if (item.GuiCertContainer == conatiner)
                            return item;
                    }
                }
                return null;
            }

            public void Clear()
            {
                this.RWValueItems.Clear();
                this.RWValueItemsErrorMessages.Clear();
                this.CertificateOptions = null;
                this.CertificateList.Clear();
                this.CertificateList = null;
                this.CertificateUsageOptions = null;
                this.CertificateUsage.Clear();
                this.CertificateRequestOptions = null;
                this.CertificateRequestProgress = null;
                this.UploadProgress = null;
            }
        }

        /// <summary>
        /// Rows keyed by the list item key; each row keeps a unique Row number that sets the
        /// display order.
        /// </summary>
        public class CertificateCollection : Dictionary<string, CertificateValueContainer>
        {
            /// <summary>
            /// Last HTTPS server bit passed to HttpServerCert, so Get can resolve the fixed key
            /// without being given the bit.
            /// </summary>
            private uint m_httpServerBit = 0;
            protected const string HTTPServID = "HTTPS_server";
            protected const string HTTPServName = "HTTPS server";

            /// <summary>
            /// New keys get a row with the next free Row number: it starts at Count and is raised
            /// while taken, since removals leave gaps. Example: Rows 0 and 2 after a removal give
            /// 3. A known key takes the item's values again and records the device.
            /// </summary>
            public CertificateValueContainer AddOrUpdate(ConfCertificateListItem item, IDevice device)
            {
                string key = item.GetKey();
                CertificateValueContainer cvc = null;
                if (!this.TryGetValue(key, out cvc))
                {
                    cvc = new CertificateValueContainer(item);
                    cvc.Row = this.Count;
                    while (this.Values.Any(c => c.Row == cvc.Row))
                        cvc.Row++;
                    cvc.ConfiguredFor = new List<IDevice>() { device };
                    this.Add(key, cvc);
                }
                else
                {
                    cvc.SetValues(item);
                    cvc.ConfiguredFor.Add(device);
                }

                item.GuiCertContainer = cvc;
                return cvc;
            }

            /// <summary>
            /// Adds a certificate that is not yet on some devices. A new key gives a pending row
            /// for those devices; an existing row gets the new certificate, the added usage bits
            /// and, if any device lacks it, those devices and a pending sync.
            /// </summary>
            public void Add(string label, X509Certificate2 cert, uint usage, IEnumerable<IDevice> missingIn)
            {
                ConfCertificateListItem certItem = new ConfCertificateListItem(label, ListEntryTypeEn.Certificate, cert);

                string key = certItem.GetKey();
                CertificateValueContainer cvc = null;
                if (!this.TryGetValue(key, out cvc))
                {
                    cvc = new CertificateValueContainer(key, label, cert, usage, missingIn);
                    cvc.Row = this.Count;
                    while (this.Values.Any(c => c.Row == cvc.Row))
                        cvc.Row++;
                    this.Add(key, cvc);
                }
                else
                {
                    cvc.UpdatePEM(cert);
                    cvc.UsageBits |= usage;
                    if (missingIn.Count() > 0)
                    {
                        if (cvc.AddFor == null)
                            cvc.AddFor = new List<IDevice>();
                        cvc.AddFor.AddRange(missingIn);
                        cvc.SyncNeeded = true;
                    }
                }

                certItem.GuiCertContainer = cvc;
            }

            /// <summary>
            /// The certificate holding the HTTPS server bit is addressed by a fixed key, so its
            /// controls keep their name when it changes; every other row uses its safe key.
            /// </summary>
            public string GetKeyVM(CertificateValueContainer container, uint httpServerBit)
            {
                if (httpServerBit != 0)
                {
                    var cert = HttpServerCert(httpServerBit);
                    if (container == cert)
                        return HTTPServID;
                }

                return container.SafeKey;
            }

            /// <summary>
            /// The fixed key resolves to the current HTTPS server certificate when one exists;
            /// otherwise the first row with that safe key, or null.
            /// </summary>
            public CertificateValueContainer Get(string safeKey)
            {
                if (safeKey == HTTPServID && m_httpServerBit != 0)
                {
                    var cert = HttpServerCert(m_httpServerBit);
                    if (cert != null)
                        return cert;
                }

                return this.Values.FirstOrDefault(c => c.SafeKey == safeKey);
            }

            /// <summary>
            /// Returns the first row holding all bits of the mask and remembers the mask for Get.
            /// </summary>
            private CertificateValueContainer HttpServerCert(uint httpServerBit)
            {
                m_httpServerBit = httpServerBit;
                foreach (var cvc in this.Values)
                {
                    if ((cvc.UsageBits & httpServerBit) == httpServerBit)
                        return cvc;
                }
                return null;
            }

            /// <summary>
            /// Orders by Row; an excluded mask removes a row even if the filter would keep it, and
            /// an empty filter keeps every row not excluded.
            /// </summary>
            private List<CertificateValueContainer> GetValueContainers(List<uint> filter, List<uint> exclude = null)
            {
                List<CertificateValueContainer> res = new List<CertificateValueContainer>();
                foreach (var cert in this.Values.OrderBy(c => c.Row))
                {
                    if ((exclude != null && exclude.Any((b) => (cert.UsageBits & b) == b)))
                        continue;

                    if (filter.Count == 0 || filter.Any((b) => (cert.UsageBits & b) == b))
                        res.Add(cert);
                }
                return res;
            }

            /// <summary>
            /// Builds "key=name" pairs joined by "|", with the HTTPS server entry first and then
            /// the other rows in Row order. Example: HTTPS_server=HTTPS server|k1=camera.
            /// </summary>
            public string GetValueMap(List<uint> filter, uint httpServerBit, List<uint> exclude = null)
            {
                var res = new StringBuilder();
                var filtred = GetValueContainers(filter, exclude);
                CertificateValueContainer httpsServCert = null;

                if (httpServerBit != 0)
                {
                    httpsServCert = HttpServerCert(httpServerBit);
                }
                if (httpsServCert != null)
                {
                    filtred.Remove(httpsServCert);
                    res.Append($"{HTTPServID}={HTTPServName}");
                }

                foreach (var cert in filtred)
                {
                    if (res.Length > 0)
                        res.Append('|');
                    res.Append(cert.SafeKey);
                    res.Append('=');
                    res.Append(cert.SubjectCommonName);
                }
                return res.ToString();
            }
        }

        public enum RWModeEn
        {
            Default,
            UploadCertificate,
            Create,
            DeleteCertificate,
        }
        /// <summary>
        /// The declaration order is compared with "&gt;" in the usage handler, so Reboot must stay
        /// last.
        /// </summary>
        private enum ActionAfterSave
        {
            None,
            Reconnect,
            Reboot
        }
        /// <summary>
        /// One table row for a certificate, merging the entries of all devices that share its key.
        /// </summary>
        public class CertificateValueContainer
        {
            private string m_key = "";
            private string m_safeKey = "";
            private bool m_syncNeeded = false;
            private bool m_deleted = false;
            public int Row;
            private string m_label;
            private X509Certificate2 m_cert;
            public string m_subjectCommonName;
            public string m_issuerCommonName;
            public string m_validUntil;
            public DynLayout.IDynControl DC_Usage;
            public bool MultipleUsage = false;
            /// <summary>
            /// Local usage bitmask built from m_usageBits; UsageMultiple marks differing values.
            /// </summary>
            public uint UsageBits = 0;
            public const uint UsageMultiple = 0xFFFFFFFF;
            public const uint UsageUndefined = 0xFFFFFFFE;
            /// <summary>
            /// Devices a pending certificate must be uploaded to; SaveValues treats null as all
            /// devices.
            /// </summary>
            public List<IDevice> AddFor;
            public List<IDevice> ConfiguredFor = new List<IDevice>();
            public X509Certificate2 Cert { get { return m_cert; } }
            public string EntryLabel { get { if (m_label == null) return string.Empty; return m_label; } }
            /// <summary>
            /// Getter falls back to the entry label when no name is known. The setter keeps the
            /// first value and turns into the multiple text when a later value differs. Example:
            /// "cam1" then "cam2" gives the multiple text.
            /// </summary>
            public string SubjectCommonName
            {
                get
                {
                    if (string.IsNullOrEmpty(m_subjectCommonName))
                        return EntryLabel;
                    return m_subjectCommonName;
                }
                private set
                {
                    if (m_subjectCommonName == null)
                    {
                        m_subjectCommonName = value;
                    }
                    else
                    {
                        if (m_subjectCommonName != value)
                            m_subjectCommonName = DynLayout.Translations.Multiple;
                    }
                }
            }
            public string IssuerCommonName { get { if (m_issuerCommonName == null) return string.Empty; return m_issuerCommonName; } }
            public string ValidUntil { get { if (m_validUntil == null) return string.Empty; return m_validUntil; } }
            /// <summary>
            /// Setting the key also computes the safe key used in control names.
            /// </summary>
            public string Key
            {
                get
                {
                    return m_key;
                }
                private set
                {
                    m_key = value;
                    m_safeKey = ControlManagerTools.GetSafeKey(m_key);
                }
            }
            internal string SafeKey
            {
                get
                {
                    return m_safeKey;
                }
            }

            /// <summary>
            /// Setting Deleted, to true or false, always marks the row as needing sync.
            /// </summary>
            public bool Deleted { get { return m_deleted; } set { m_deleted = value; m_syncNeeded = true; } }
            public bool SyncNeeded { get { return m_syncNeeded; } set { m_syncNeeded = value; } }
            private ListEntryTypeEn EType { get { return (ListEntryTypeEn)EntryType.Value; } }
            public bool IsTrustedCertificate { get { return ConfCertificateList.IsTrustedCertificate(EType); } }
            public bool IsSigningRequest { get { return EType.HasFlag(ListEntryTypeEn.SigningRequest) || EType.HasFlag(ListEntryTypeEn.SigningRequestGenerationInProgress); } }
            public bool IsEncryptedPrivateKey { get { return EType.HasFlag(ListEntryTypeEn.EncryptedPrivateKey); } }
            public bool IsInProgress { get { return ConfCertificateList.IsInProgress(EType); } }

            /// <summary>
            /// Clears the name first so the setter accepts the new one instead of marking it
            /// multiple, and resets the entry type to a single plain certificate.
            /// </summary>
            public void UpdatePEM(X509Certificate2 cert)
            {
                this.m_cert = cert;
                m_subjectCommonName = null;
                this.SubjectCommonName = cert.GetNameInfo(X509NameType.SimpleName, false);
                this.m_issuerCommonName = cert.GetNameInfo(X509NameType.SimpleName, true);
                this.m_validUntil = ConfCertificateListItem.GetNotAfterHR(ConfCertificateListItem.GetNotAfter(cert));
                this.EntryType.Reset();
                this.EntryType.Value = (int)ListEntryTypeEn.Certificate;
            }

            /// <summary>
            /// Wraps the DER bytes as base64 with line breaks between the PEM header and footer
            /// lines.
            /// </summary>
            public static string GetPEM(X509Certificate2 cert)
            {
                StringBuilder builder = new StringBuilder();

                builder.AppendLine("-----BEGIN CERTIFICATE-----");
                builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
                builder.AppendLine("-----END CERTIFICATE-----");

                return builder.ToString();
            }
            /// <summary>
            /// Each merged device entry writes its type here; the container's value count and
            /// multiple flag are used by InitGUI and SetKeyType.
            /// </summary>
            public Int32ValueContainer EntryType = new Int32ValueContainer();
            public CertificateValueContainer(ConfCertificateListItem item)
            {
                this.Key = item.GetKey();
                this.SetValues(item);
            }
            public void SetValues(ConfCertificateListItem item)
            {
                this.m_label = item.EntryLabel;
                this.EntryType.Value = (int)item.EntryType;
                // A row still being generated shows the in-progress text instead of a subject
                // name.
                this.SubjectCommonName = this.IsInProgress ? InProgress : item.SubjectCommonName;
                this.m_issuerCommonName = item.IssuerCommonName;
                this.m_validUntil = item.NotAfterHR;
            }

            /// <summary>
            /// Row for a local certificate; it starts pending, has a single plain certificate type
            /// and a short date string as its expiry text.
            /// </summary>
            public CertificateValueContainer(string key, string label, X509Certificate2 cert, uint usageBits, IEnumerable<IDevice> forDevices)
            {
                this.Key = key;
                this.m_syncNeeded = true;

                this.m_label = label;

                this.m_cert = cert;
                this.SubjectCommonName = cert.GetNameInfo(X509NameType.SimpleName, false);
                this.m_issuerCommonName = cert.GetNameInfo(X509NameType.SimpleName, true);
                this.m_validUntil = cert.NotAfter.ToShortDateString();

                this.UsageBits = usageBits;
                this.AddFor = new List<IDevice>(forDevices);
                this.EntryType.Value = (int)ListEntryTypeEn.Certificate;
            }

            /// <summary>
            /// Used for audit texts; it lists label, type flags when consistent, names, expiry and
            /// trust, separated by commas.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(tr("entry label: {0}"), this.m_label);
                sb.Append(", ");
                if (!EntryType.MultipleValue)
                {
                    sb.AppendFormat(tr("entry type: {0}"), EnumTools.GetStringSetFlagsFromIntEnumValue<ListEntryTypeEn>((ListEntryTypeEn)EntryType.Value, ','));
                    sb.Append(", ");
                }
                if (!string.IsNullOrEmpty(SubjectCommonName))
                {
                    sb.AppendFormat(tr("subject common name: {0}"), SubjectCommonName);
                    sb.Append(", ");
                }
                if (!string.IsNullOrEmpty(IssuerCommonName))
                {
                    sb.AppendFormat(tr("issuer common name: {0}"), IssuerCommonName);
                    sb.Append(", ");
                }
                if (!string.IsNullOrEmpty(m_validUntil))
                {
                    sb.AppendFormat(tr("not after: {0}"), m_validUntil);
                    sb.Append(", ");
                }
                sb.AppendFormat(tr("is trusted: {0}"), IsTrustedCertificate);
                return sb.ToString();
            }
        }

        private static ClassInfo m_classInfo = null;

        #region Cert Generation
        /// <summary>
        /// Opens the dialog modally; generation runs from its status event while it is still open.
        /// </summary>
        private void ShowCertificateDialog(CertificateDialogTypeEn certificateDialogType)
        {
            m_certificateDialog = new CertificateDialog(certificateDialogType, m_KeyTypes, m_deviceValueCollection);
            m_certificateDialog.dialogStatusChanged += new CertificateDialog.DialogStatusChangedEvent(CertificateDialogStatusChanged);
            var res = m_certificateDialog.ShowDialog();
        }

        /// <summary>
        /// Close releases the dialog; Generate starts the per-device commands and then closes the
        /// dialog from GenerateCertificateSignReq.
        /// </summary>
        private void CertificateDialogStatusChanged(CertificateDialogStatusEn status)
        {
            switch (status)
            {
                case CertificateDialogStatusEn.Close:
                    if (m_certificateDialog != null)
                    {
                        m_certificateDialog.dialogStatusChanged -= new CertificateDialog.DialogStatusChangedEvent(CertificateDialogStatusChanged);
                        m_certificateDialog.Dispose();
                        m_certificateDialog = null;
                    }
                    break;

                case CertificateDialogStatusEn.Generate:
                    GenerateCertificateSignReq(m_certificateDialog.CertificateDialogType);
                    break;
            }
        }

        /// <summary>
        /// For each device: records an audit text, queues the store command with the dialog's
        /// settings and subscribes to progress events. The audit trigger exists only for
        /// certificate and request types; for others CacheAction gets null and records nothing.
        /// Mode Create makes FinishWritting delay the reload for slow devices.
        /// </summary>
        private void GenerateCertificateSignReq(CertificateDialogTypeEn type)
        {
            System.Text.Encoding encoding = new UnicodeEncoding(true, true, true);
            foreach (IDevice device in m_devices)
            {
                var d = this.m_certificateDialog.GetSettings(device);

                DynLayout.IDynControl cnt = null;
                switch (type)
                {
                    case CertificateDialogTypeEn.Certificate:
                        cnt = GetSlave(CIDs.GenCert);
                        break;

                    case CertificateDialogTypeEn.SigningRequest:
                        cnt = GetSlave(CIDs.GenSigningReq);
                        break;
                }
                CacheAction(cnt, device, d.ToString());

                var dcol = new ConfTagCollection();
                d.GetTags(dcol);

                var vc = m_deviceValueCollection[device];

                var valueOptions = GetValueOptions();
                vc.RWValueItems.Add(valueOptions, new RWValueItem(OpCode.CMCertificateStoreCommand, (ushort)0, dcol.GetArray(), RcppDataType.POctet, valueOptions, 0));

                // Subscribe event
                m_subscribedDeviceEvents.Add(device.URL.ID);

                device.SubscribeMessage(this, m_deviceEventOpcodes, this.Info.IDynParentControl.Sync);
            }

            m_certificateDialog.Close();

            m_rwMode = RWModeEn.Create;
            m_deviceValueCollection.SendDeviceValues(false);
        }
        #endregion

        #region Show certificate

        /// <summary>
        /// Asks once for a password and sends a decrypt command to every device that holds the row
        /// under a label; rows without the encrypted key flag are ignored. The label can differ per
        /// device, so it is looked up per device.
        /// </summary>
        private void DecryptKey(CertificateValueContainer cvc)
        {
            if (cvc == null)
                return;
            if (!((ListEntryTypeEn)cvc.EntryType.Value).HasFlag(ListEntryTypeEn.EncryptedPrivateKey))
                return;

            string pwd = "";
            var inputDlg = new StringInputDialog("", Password, DecryptKeyMessage, null);
            inputDlg.PasswordChar = '*';
            inputDlg.TopMost = true;
            if (inputDlg.ShowDialog() != DialogResult.OK)
            {
                inputDlg.Dispose();
                return;
            }
            pwd = inputDlg.Value;
            inputDlg.Dispose();

            foreach (IDevice device in m_devices)
            {
                var valCol = m_deviceValueCollection[device];

                string certLabel = valCol?.GetCertificateItem(cvc)?.EntryLabel;

                if (!string.IsNullOrEmpty(certLabel))
                {
                    var dcol = new Britetec.VidosLite.ConfigManager.RcppTools.ConfTagCollection();
                    dcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateEntryLabel, certLabel);
                    dcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateOperationType, (uint)ConfCertificateAttributes.OperationType.DecryptPrivateKeyCert);
                    dcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateEntryPassword, pwd);

                    var valueOptions = GetValueOptions();
                    valCol.RWValueItems.Add(valueOptions, new RWValueItem(OpCode.CMCertificateStoreCommand, (ushort)0, dcol.GetArray(), RcppDataType.POctet, valueOptions, 0));
                }
            }
            m_deviceValueCollection.SendDeviceValues(false);
        }

        /// <summary>
        /// With store support a file or ZIP is chosen; a ZIP is unpacked into a temporary folder
        /// that is emptied first, and its files are uploaded one by one. Without store support the
        /// device upload dialog is used.
        /// </summary>
        private void UploadCertificate(DynLayout.IDynControl trigger)
        {
            if (m_certificateStoreSupport)
            {
                var ofDialog = new OpenFileDialog();
                ofDialog.Filter = "Certificate files (*.pem;*.cer;*.crt;*.der*.pfx;*.p12)|*.pem;*.cer;*.crt;*.der;*.pfx;*.p12|ZIP files (*.zip)|*.zip";

                var ofRes = ofDialog.ShowDialog();
                if (ofRes != DialogResult.OK)
                    return;

                if (ofDialog.FileName.EndsWith(".zip"))
                {
                    string target = Config.GetTmpPath() + "\\Certificates";
                    if (Directory.Exists(target))
                    {
                        PathFileTools.DeleteDirectory(target, true);
                    }
                    if (!PathFileTools.CreateDirectory(target, true))
                        return;
                    MSCompression.UnZip(target, ofDialog.FileName);
                    List<string> certFiles = new List<string>();
                    if (!PathFileTools.GetFiles(certFiles, target, "*.*", true, true))
                        return;

                    UploadCertificate(certFiles, trigger);
                }
                else
                    UploadCertificate(ofDialog.FileName, trigger);
            }
            else
            {
                DeviceTools.ShowUploadCertificatesDialog(this.m_devices, Form.ActiveForm, this.m_deviceValueCollection);
            }
        }

        /// <summary>
        /// Assigns each file to a device through its name and maps the usage names in it, with
        /// underscores read as spaces, onto local bits. Files matching no device are installed on
        /// all devices after the user agrees. Values are sent only if at least one upload was
        /// queued.
        /// </summary>
        private void UploadCertificate(List<string> certFiles, DynLayout.IDynControl trigger)
        {
            var uploadCount = 0;
            foreach (var certFile in certFiles)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = null;
                var fileName = PathFileTools.GetFileName(certFile, false);

                uint usageBits = 0;
                string ipAddr;
                List<string> usages;
                if (ParseCertFileName(fileName, out ipAddr, out usages))
                {
                    foreach (IDevice device in m_devices)
                    {
                        if (device.URL.ID == ipAddr)
                        {
                            dev = device;

                            foreach (var item in usages)
                            {
                                var entry = item.Replace('_', ' ');
                                foreach (var usage in m_usages)
                                {
                                    if (usage.Value == entry)
                                        usageBits |= m_usageBits[usage.Key];
                                }
                            }

                            break;
                        }
                    }
                }
                if (dev != null)
                {
                    if (UploadCertificate(dev, certFile, trigger, usageBits))
                        uploadCount++;
                }
                else
                {
                    DialogResult res = TopMostMessageBox.Show(tr("Certificate \"" + fileName + "\" could not assign to a specific device.\nDo you want to install this certificate on all devices?"), tr("Upload certificate"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                    if (res == DialogResult.Yes)
                    {
                        foreach (IDevice device in m_devices)
                        {
                            if (UploadCertificate(device, certFile, trigger, usageBits))
                                uploadCount++;
                        }
                    }
                }
            }
            if (uploadCount > 0)
            {
                m_rwMode = RWModeEn.UploadCertificate;
                m_deviceValueCollection.SendDeviceValues(false);
            }
        }

        /// <summary>
        /// Returns false when the file cannot be read. Usages are set only when the file name gave
        /// usage bits.
        /// </summary>
        private bool UploadCertificate(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, string certFile, DynLayout.IDynControl trigger, uint usageBits = 0)
        {
            X509Reader reader = new X509Reader();
            if (!reader.ReadFile(certFile, m_uploadPrivateKey))
            {
                return false;
            }
            if ((CmLog.Active & LoggingCategory.System) != 0)
            {
                CmLog.Log((LoggingType.EventTrace | LoggingType.Platform | LoggingType.UserIO), "Certificate file read: " + certFile);
            }
            UploadCertificate(trigger, device, m_deviceValueCollection[device], reader, usageBits, usageBits != 0);

            return true;
        }

        /// <summary>
        /// A file without a certificate is rejected with a message; otherwise it is queued for
        /// every device and sent at once.
        /// </summary>
        private void UploadCertificate(string certFile, DynLayout.IDynControl trigger)
        {
            X509Reader reader = new X509Reader();
            if (!reader.ReadFile(certFile, m_uploadPrivateKey))
                return;

            if (reader.Certificate == null)
            {
                string message = tr("The file '{0}' doesn't contain certificate.");
                TopMostMessageBox.Show(string.Format(message, certFile), tr("Invalid file"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if ((CmLog.Active & LoggingCategory.System) != 0)
            {
                CmLog.Log(LoggingCategory.System, "Certificate file read: " + certFile);
            }

            foreach (IDevice device in m_devices)
            {
                UploadCertificate(trigger, device, m_deviceValueCollection[device], reader, 0, m_setAllPossibleUsagesOnUpload);
            }
            m_rwMode = RWModeEn.UploadCertificate;
            m_deviceValueCollection.SendDeviceValues(false);
        }

        /// <summary>
        /// Returns the first device usage ID whose name matches exactly; "&lt;multiple&gt;" names
        /// match only that text.
        /// </summary>
        public bool TryGetUsageFromName(string name, out uint usage)
        {
            usage = 0;
            foreach (var entry in m_usages)
            {
                if (entry.Value == name)
                {
                    usage = entry.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a certificate with given usages. The usage mask is per device the OR of bits of
        /// usages passing the filter, then the AND over devices. Devices holding the same
        /// certificate, found by key prefix and thumbprint, get the mask merged into their row;
        /// devices lacking it receive a new pending row.
        /// </summary>
        public async void AddOrUpdateCertificate(X509Certificate2 cert, params ConfCertificateUsageOptions.UsageEn[] usage)
        {
            string name = String.Empty;
            // Name and hash read errors are swallowed, so an unreadable certificate leaves these
            // empty values.
            byte[] hash = new byte[0];
            try
            {
                name = cert.GetNameInfo(X509NameType.SimpleName, false);
                hash = cert.GetCertHash();
            }
            catch (Exception)
            {
            }

            bool allusages = true; uint certUsage = 0;
            List<ConfCertificateUsageOptions.UsageEn> filter = new List<ConfCertificateUsageOptions.UsageEn>(usage);
            // With no explicit usages the configured filter applies; with neither, every usage of
            // every device is included.
            if (filter.Count == 0 && m_usageFilter != null)
            {
                filter = new List<ConfCertificateUsageOptions.UsageEn>(m_usageFilter);
            }

            foreach (ValueCollection item in m_deviceValueCollection.Values.Cast<ValueCollection>())
            {
                uint u = 0;
                foreach (var usageEntry in item.CertificateUsage.Values)
                {
                    if (filter.Count > 0)
                    {
                        bool pass = false;
                        foreach (var usg in filter)
                        {
                            if ((uint)usg == usageEntry.ID)
                            {
                                pass = true;
                                break;
                            }
                        }
                        if (!pass)
                            continue;
                    }
                    u |= m_usageBits[usageEntry.ID];
                }
                if (allusages)
                    certUsage = u;
                else
                    certUsage &= u;
                allusages = false;
            }

            var missingIn = new List<IDevice>(this.m_deviceValueCollection.Keys);
            string key = ConfCertificateListItem.GetKeyFromCert(cert);
            bool changed = false;
            foreach (var pair in m_deviceValueCollection)
            {
                var valCol = pair.Value;
                if (valCol == null || valCol.CertificateList == null)
                    continue;
                bool deviceHasCert = false;
                foreach (var item in valCol.CertificateList)
                {
                    // The key only narrows the search; the thumbprint comparison decides whether
                    // this device holds the certificate.
                    if (item.GetKey().StartsWith(key))
                    {
                        var c = await item.GetX5092CertificateAsync();
                        if (c != null && c.GetCertHash().SequenceEqual(cert.GetCertHash()))
                        {
                            deviceHasCert = true;
                            if (item.GuiCertContainer != null)
                            {
                                var prevUsage = item.GuiCertContainer.UsageBits;
                                item.GuiCertContainer.UsageBits |= certUsage;
                                if (prevUsage != item.GuiCertContainer.UsageBits)
                                {
                                    item.GuiCertContainer.SyncNeeded = true;
                                    changed = true;
                                }
                            }
                        }
                    }
                }

                if (deviceHasCert && missingIn.Contains(pair.Key))
                    missingIn.Remove(pair.Key);
            }

            // The new row uses a fresh unique label, since the label must not exist on any device.
            if (missingIn.Count() > 0)
            {
                m_certificateCollection.Add(m_deviceValueCollection.GetUniqueLabel(), cert, certUsage, missingIn);
                changed = true;
            }

            if (changed)
            {
                bool trusted = usage.Contains(ConfCertificateUsageOptions.UsageEn.ADFS_CA_Trusted) || usage.Contains(ConfCertificateUsageOptions.UsageEn.User_Authentication_Trusted);
                if (m_minSwVersion >= 0x700)
                    trusted = false;
                // The reboot flag passed to SetValueChanged is true only when the usage arguments
                // include an EAP TLS or a recording encryption usage, as set by this and the next
                // assignment.
                trusted = usage.Contains(ConfCertificateUsageOptions.UsageEn.EAP_TLS_Client) || usage.Contains(ConfCertificateUsageOptions.UsageEn.EAP_TLS_Trusted);

                trusted |= usage.Contains(ConfCertificateUsageOptions.UsageEn.RECORDING_1_ENC) || usage.Contains(ConfCertificateUsageOptions.UsageEn.RECORDING_2_ENC);
                InitGUI(false, false);
                SetValueChanged(trusted);
            }
        }

        /// <summary>
        /// Queues the upload of reader's content to one device. Validation errors are shown and
        /// nothing is queued. Otherwise it queues the import, a decrypt command when a password was
        /// given, and usage assignments: the default trusted usages for a plain certificate, or the
        /// usages in usageBits.
        /// </summary>
        public void UploadCertificate(DynLayout.IDynControl trigger, IDevice device, ValueCollection valueCollection, X509Reader reader, uint usageBits, bool setUsages = true, bool signingResult = false)
        {
            string itemsAsBase64 = reader.GetAllItemsBase64();

            StringBuilder sbErrorMessage = new StringBuilder();

            if (reader.Certificate != null)
            {
                var type = Crypto.GetAlgorithmGroup(reader.Certificate);
            }

            if (!reader.HasCertificate)
            {
                if (sbErrorMessage.Length > 0)
                    sbErrorMessage.Append(" ");
                sbErrorMessage.Append(CertMissing);
            }

            // Without store support at most one existing entry is accepted, a private key is
            // required and the base64 content may not exceed 2400 UTF-8 bytes.
            if (!m_certificateStoreSupport)
            {
                if (m_certificateCollection.Values.Count() >= 2)
                    sbErrorMessage.Append(TooMany);

                if (!reader.HasPrivateKey)
                {
                    if (sbErrorMessage.Length > 0)
                        sbErrorMessage.Append(" ");
                    sbErrorMessage.Append(PrivKeyMissing);
                }

                if (Encoding.UTF8.GetByteCount(itemsAsBase64) > 2400)
                {
                    if (sbErrorMessage.Length > 0)
                        sbErrorMessage.Append(" ");
                    sbErrorMessage.Append(string.Format(TooBig, 2400));
                }
            }

            if (sbErrorMessage.Length > 0)
            {
                 TopMostMessageBox.Show(sbErrorMessage.ToString(), Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            StringBuilder action = new StringBuilder(signingResult ? tr("CSR signed.") : tr("File upload"));
            string entryType = "";

            // Type flags sent with the import: 1 for a certificate, 2 for a signing request, which
            // replaces 1, plus 4 for a private key and 8 for an encrypted key. Example:
            // certificate with encrypted key gives 13.
            uint certType = 0;
            if (reader.HasCertificate)
            {
                entryType = tr("certificate");
                certType = 1;
            }

            if (reader.IsSigningRequest)
            {
                entryType = tr("signing request");
                certType = 2;
            }
            if (reader.HasPrivateKey)
            {
                entryType += ", " + tr("private key");
                certType |= 0x00000004;
            }

            if (reader.IsKeyEncrypted)
            {
                entryType += " " + tr("(encrypted)");
                certType |= 0x00000008;
            }

            action.Append(", ");
            action.AppendFormat(tr("type {0}"), entryType);

            // Adds subject, issuer and expiry to the audit text; if the content cannot be parsed
            // as one certificate the details are left out and the audit is still recorded.
            try
            {
                string base64;
                base64 = itemsAsBase64.Replace("-----BEGIN CERTIFICATE-----\r\n", "");
                base64 = base64.Replace("-----BEGIN CERTIFICATE-----\n", "");
                base64 = base64.Replace("-----END CERTIFICATE-----\r\n", "");
                base64 = base64.Replace("-----END CERTIFICATE-----\n", "");
                X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(base64));

                action.AppendFormat(", " + tr("subject {0}"), cert.Subject);
                action.AppendFormat(", " + tr("issuer {0}"), cert.Issuer);
                action.AppendFormat(", " + tr("valid until {0}"), cert.NotAfter.ToLongDateString());
            }
            catch { }
            CacheAction(trigger, device, action.ToString());

            var tcol = new Britetec.VidosLite.ConfigManager.RcppTools.ConfTagCollection();
            tcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateEntryLabel, reader.CertificateLabel);
            // Tags 1 to 3 carry a zero, the combined base64 content and the type flags.
            tcol.AddTag(1, 0u);
            tcol.AddTag(2, itemsAsBase64);
            tcol.AddTag(3, certType);

            var valueOptions = GetValueOptions();
            valueCollection.RWValueItems.Add(valueOptions, new RWValueItem(OpCode.CMCertificateConfigurationImport, (ushort)0, tcol.GetArray(), RcppDataType.POctet, valueOptions, 0));

            // An encrypted key needs a decrypt command with the password after the import.
            if (reader.KeyPassword.Length > 0)
            {
                // Decrypt the encrypted file
                tcol = new Britetec.VidosLite.ConfigManager.RcppTools.ConfTagCollection();
                tcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateEntryLabel, reader.CertificateLabel);
                tcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateOperationType, (uint)ConfCertificateAttributes.OperationType.DecryptPrivateKeyCert);
                tcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateEntryPassword, reader.KeyPassword);

                valueOptions = GetValueOptions();
                valueCollection.RWValueItems.Add(valueOptions, new RWValueItem(OpCode.CMCertificateStoreCommand, (ushort)0, tcol.GetArray(), RcppDataType.POctet, valueOptions, 1));
            }

            //Add ceritificate to the default certificate group
            if (setUsages && reader.HasCertificate && !reader.HasPrivateKey && usageBits == 0)
            {
                var certificateKeyUsages = new List<string>();
                foreach (var item in valueCollection.CertificateUsage.Values)
                {
                    if (m_usageFilter != null)
                    {
                        bool pass = false;
                        foreach (var usg in m_usageFilter)
                        {
                            if ((uint)usg == item.ID)
                            {
                                pass = true;
                                break;
                            }
                        }
                        if (!pass)
                            continue;
                    }
                    if (IsTrustedCertUsage(item.ID) && !IsRecordingUsage(item.ID) && !IsCBSUsage(item.ID))
                    {
                        tcol = new ConfTagCollection();
                        tcol.AddTag(ConfCertificateUsage.ConfTags.ID, item.ID);
                        foreach (var key in item.CertificateKeyLabel)
                            tcol.AddTag(ConfCertificateUsage.ConfTags.CertificateKeyLabel, key);

                        tcol.AddTag(ConfCertificateUsage.ConfTags.CertificateKeyLabel, reader.CertificateLabel);

                        var valueOptions2 = GetValueOptions();
                        valueCollection.RWValueItems.Add(valueOptions2, new RWValueItem(OpCode.CMCertificateUsageConfiguration, (ushort)0, tcol.GetArray(), RcppDataType.POctet, valueOptions2, 2));
                    }
                }
            }

            // Each usage in the mask is rewritten with its existing labels plus the new one.
            // Example: bits 5 give two usage writes.
            if (setUsages && usageBits != 0)
            {
                foreach (var map in m_usageBits)
                {
                    if ((usageBits & map.Value) != 0)
                    {
                        tcol = new ConfTagCollection();

                        tcol.AddTag(ConfCertificateUsage.ConfTags.ID, map.Key);

                        var exisintUsages = valueCollection.CertificateUsage.Values.Where((cu) => cu.ID == map.Key);
                        foreach (var item in exisintUsages)
                        {
                            foreach (var key in item.CertificateKeyLabel)
                                tcol.AddTag(ConfCertificateUsage.ConfTags.CertificateKeyLabel, key);
                        }
                        tcol.AddTag(ConfCertificateUsage.ConfTags.CertificateKeyLabel, reader.CertificateLabel);

                        var valueOptions2 = GetValueOptions();
                        valueCollection.RWValueItems.Add(valueOptions2, new RWValueItem(OpCode.CMCertificateUsageConfiguration, (ushort)0, tcol.GetArray(), RcppDataType.POctet, valueOptions2, 2));

                    }
                }
            }
        }
        #endregion
        #region Cert validation

        /// <summary>
        /// Caches the loaded certificate and forwards it to certificateLoaded subscribers.
        /// </summary>
        private void CertLoaded(X509Certificate2 cert)
        {
            CertificateCache.AddToCache(cert);
            if (certificateLoaded != null)
                certificateLoaded(cert);
        }

        public int GetCertsCount(IDevice device)
        {
            return m_deviceValueCollection.GetCertCount(device);
        }

        /// <summary>
        /// Without onlyForAllDevices, returns every row not marked deleted that has a certificate.
        /// Otherwise a row qualifies only if every device holds it, and with trustedOnly only if
        /// every device's entry is trusted; a device without a collection excludes every row.
        /// </summary>
        public IReadOnlyCollection<X509Certificate2> GetCerts(bool onlyForAllDevices, bool trustedOnly)
        {
            X509Certificate2 cert = null;
            var results = new List<X509Certificate2>();

            if (!onlyForAllDevices)
            {
                foreach (var item in m_certificateCollection.Where(c => !c.Value.Deleted))
                {
                    cert = m_deviceValueCollection.GetCert(item.Value, CertLoaded);
                    if (cert != null)
                        results.Add(cert);
                }
            }
            else
            {
                foreach (var certCont in m_certificateCollection.Values)
                {
                    bool addcert = true;
                    foreach (var pair in m_deviceValueCollection)
                    {
                        var valCol = pair.Value;

                        var ccItem = valCol?.GetCertificateItem(certCont);
                        if (ccItem == null)
                        {
                            addcert = false;
                            break;
                        }
                        if (trustedOnly && !ccItem.IsTrustedCertificate)
                        {
                            addcert = false;
                            break;
                        }
                    }
                    if (addcert)
                    {
                        cert = m_deviceValueCollection.GetCert(certCont, CertLoaded);
                        if (cert != null)
                            results.Add(cert);
                    }
                }
            }
            return results.AsReadOnly();
        }

        /// <summary>
        /// After confirmation: a pending row is only removed locally; with delete on save the row
        /// is marked and redrawn; otherwise the delete is sent now. A null row returns after the
        /// question.
        /// </summary>
        private void AskDeleteCertificate(CertificateValueContainer cvContainer, DynLayout.IDynControl trigger)
        {
            var dlgRes = TopMostMessageBox.Show(DeleteQuestion, DeleteCertMessage, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dlgRes == DialogResult.No)
                return;
            if (cvContainer == null)
                return;

            if (cvContainer.SyncNeeded)
            {
                m_certificateCollection.Remove(cvContainer.Key);
                SetValueChanged(true);
            }
            else if (m_deleteOnSave)
            {
                cvContainer.Deleted = true;
                this.InitGUI(false, false);
                SetValueChanged(true);
            }
            else
            {
                DeleteCertificate(trigger, cvContainer);
                m_rwMode = RWModeEn.DeleteCertificate;
                m_deviceValueCollection.SendDeviceValues(false);
            }
        }

        /// <summary>
        /// Queues a delete for each deletable row on every device that holds it under a label; a
        /// missing device collection is created first. Audit texts are recorded for all deletable
        /// rows, even on devices that lack them.
        /// </summary>
        private void DeleteCertificate(DynLayout.IDynControl trigger, params CertificateValueContainer[] cvContainer)
        {
            foreach (IDevice device in m_devices)
            {
                ValueCollection valueCollection;
                if (!m_deviceValueCollection.TryGetValue(device, out valueCollection))
                {
                    valueCollection = new ValueCollection();
                    m_deviceValueCollection.Add(device, valueCollection);
                }
                if (valueCollection != null)
                {
                    foreach (var item in cvContainer)
                        if (IsDeleteEnabled(item))
                            CacheAction(trigger, device,
                                string.Format(tr("Delete item {0}."), item.ToString()));

                    foreach (var item in cvContainer)
                    {
                        if (IsDeleteEnabled(item))
                        {
                            var certLabel = valueCollection.GetCertificateItem(item)?.EntryLabel;

                            if (!string.IsNullOrEmpty(certLabel))
                            {
                                var dcol = new Britetec.VidosLite.ConfigManager.RcppTools.ConfTagCollection();
                                dcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateEntryLabel, certLabel);
                                dcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateOperationType);
                                dcol.AddTag(ConfCertificateAttributes.ConfTags.CertificateType, (uint)ConfCertificateAttributes.CertAction.DeleteCert);

                                // CertRemoved receives the answer, so errors, writes and reads are
                                // routed back to RWError, ValueWritten and AddValue.
                                ValueOptions valueOptions = GetValueOptions(CertRemoved);
                                valueCollection.RWValueItems.Add(valueOptions, new RWValueItem(OpCode.CMCertificateConfigurationImport, (ushort)0, dcol.GetArray(), RcppDataType.POctet, valueOptions, 0));
                            }
                        }
                    }
                }
            }
        }

        void CertRemoved(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                RWError(id, vo);
                return;
            }

            if (!vo.IsReadOperation)
            {
                this.ValueWritten(id, vo);
            }
            else
                this.AddValue(id, val, vo);
        }

        /// <summary>
        /// A usage ID with the highest bit set is a trusted certificate usage.
        /// </summary>
        private bool IsTrustedCertUsage(uint certUsageID)
        {
            return (certUsageID & 0x80000000) == 0x80000000;
        }

        private bool IsRecordingUsage(uint certUsageID)
        {
            return certUsageID == 0x80000006 || certUsageID == 0x80000007;
        }

        private bool IsCBSUsage(uint certUsageID)
        {
            return certUsageID == 0x80000004;
        }

        /// <summary>
        /// Like AskDeleteCertificate for a list: pending rows are removed locally and with delete
        /// on save rows are marked; otherwise all rows are deleted in one send.
        /// </summary>
        private void DeleteCertificats(List<CertificateValueContainer> toDelete, DynLayout.IDynControl trigger)
        {
            var dlgRes = TopMostMessageBox.Show(DeleteQuestionMultiple, DeleteCertMessage, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dlgRes == DialogResult.No)
                return;

            foreach (var cvContainer in toDelete)
            {
                if (cvContainer != null)
                {
                    if (cvContainer.SyncNeeded)
                    {
                        m_certificateCollection.Remove(cvContainer.Key);
                        SetValueChanged(true);
                    }
                    else if (m_deleteOnSave)
                    {
                        cvContainer.Deleted = true;
                    }
                }
            }

            if (m_deleteOnSave)
            {
                this.InitGUI(false, false);
                SetValueChanged(true);
            }
            else
            {
                DeleteCertificate(trigger, toDelete.ToArray());
                m_rwMode = RWModeEn.DeleteCertificate;
                m_deviceValueCollection.SendDeviceValues(true);
            }
        }

        /// <summary>
        /// A signing request is signed instead of shown. Otherwise the certificate is loaded on a
        /// task, and the displayed flag makes sure that only the first result, direct or from the
        /// loader, is validated and shown on a thread pool thread.
        /// </summary>
        private void ViewCertificate(CertificateValueContainer cvContainer, DynLayout.IDynControl trigger)
        {
            if (m_devices.Count == 0)
                return;
            if (cvContainer == null)
                return;

            if (cvContainer.IsSigningRequest)
            {
                SignCertificate(cvContainer, trigger);
                return;
            }

            bool displayed = false;
            Action<X509Certificate2> onLoaded = c =>
            {
                if (displayed)
                    return;
                displayed = true;

                ThreadPool.QueueUserWorkItem(ValidateCertificate, c);
            };
            Task.Run((Action)(() =>
            {
                X509Certificate2 x509Cert =  m_deviceValueCollection.GetCert(cvContainer, onLoaded);
                if (x509Cert != null)
                    onLoaded(x509Cert);
            }));
        }

        /// <summary>
        /// Signs the request on every device that holds it with the MicroCA key, then uploads the
        /// result. Usages come from the request's extensions mapped onto local bits. If these
        /// include usage 0, older devices need a reboot, after a confirmation that can abort, and
        /// newer ones a reconnect.
        /// </summary>
        private async void SignCertificate(CertificateValueContainer cvContainer, DynLayout.IDynControl trigger)
        {
            bool send = false;
            Store store = Store.Instance;
            store.Open();
            byte[] result = null;
            bool cancelled = false;
            
            CngKeyData keyData = KeyStoreGUI.GetMicroCaCngKeyData(store, out cancelled);
            try
            {
                // A cancelled key prompt or missing key data leaves; the finally block still
                // releases the store.
                if (cancelled || keyData == null)
                    return;

                bool warningShown = false;
                var action = ActionAfterSave.None;

                foreach (IDevice device in m_devices)
                {
                    var valCol = m_deviceValueCollection.GetValueCollection(device);
                    if (valCol != null)
                    {
                        var certItem = valCol.GetCertificateItem(cvContainer);
                        var cert = certItem != null ? await certItem.GetCertificateAsync() : null;
                        if (cert != null && cert.Certificate.Length > 0)
                        {
                            string message = null;
                            result = KeyStoreGUI.SignCSR(out message, cert.Certificate, null, keyData);
                            uint usage = 0;
                            int extensionCount = 0;
                            bool x9c = false;
                            bool extKeyUsageFound;
                            var extensions = new CertificatesCreatorDialog.ASN1ExtensionCertUsage(KeyStoreGUI.FromBase64(cert.Certificate), out extKeyUsageFound);
                            foreach (var certUsage in extensions.Usage)
                            {
                                uint t;
                                x9c |= (certUsage == 0);
                                if (m_usageBits.TryGetValue(certUsage, out t))
                                {
                                    usage |= t;
                                    extensionCount++;
                                }
                            }
                            if (result != null)
                            {
                                string it = valCol.GetCertificateItem(cvContainer)?.EntryLabel;
                                if (!string.IsNullOrEmpty(it))
                                {
                                    if (extKeyUsageFound && extensionCount > 0 && x9c)
                                    {
                                        if (m_minSwVersion < 0x700)
                                        {
                                            if (!warningShown)
                                            {
                                                warningShown = true;
                                                if (this.Info.IDynParentControl.RestartOfDevicesRequired())
                                                    return;
                                            }
                                            action = ActionAfterSave.Reboot;
                                        }
                                        else
                                            action = ActionAfterSave.Reconnect;
                                    }


                                    // Usages are set only when the request had an extended key
                                    // usage with at least one known usage; the last argument marks
                                    // the audit text as a signing result.
                                    UploadCertificate(trigger, device, m_deviceValueCollection[device],
                                        new X509Reader(it, result), usage, extKeyUsageFound && extensionCount > 0,  true);

                                    send = true;
                                }
                            }
                        }
                    }
                }
                if (send)
                {
                    m_afterSave = action;
                    m_deviceValueCollection.SendDeviceValues(false);
                }
            }
            finally
            {
                // Runs on every exit, including the abort after the restart confirmation, so key
                // data and store are always released.
                if (keyData != null)
                    keyData.Dispose();

                store.Close(false);

                if(result == null && cancelled)
                    TopMostMessageBox.Show(tr("The signing request is not compatible!"), "Error");
            }
        }

       

        /// <summary>
        /// Accepts a certificate or its base64 text; unreadable text is logged and shown as an
        /// error on the UI sync object. The certificate dialog is shown on the UI sync object too,
        /// since this runs on a thread pool thread.
        /// </summary>
        private void ValidateCertificate(object o)
        {
            if (o == null)
                return;

            X509Certificate2 x509Cert = o as X509Certificate2;
            if (x509Cert == null)
            {
                try
                {
                    x509Cert = new X509Certificate2(KeyStoreGUI.FromBase64(o.ToString()));
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Error, "Certificates.ViewCertificate: X509Certificate2(): " + ex.Message);
                    DeviceManager.SynchronizingObject.BeginInvoke((Action)(() =>
                    {
                        TopMostMessageBox.Show(ex.Message, Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }), null);

                    return;
                }
            }
            x509Cert.Verify();

            Action act = () => 
            {
                try
                {
                    X509Certificate2UI.DisplayCertificate(x509Cert, GlobalState.Instance.MainWindow.Handle);
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Error, "Certificates.ViewCertificate: X509Certificate2UI.DisplayCertificate: " + ex.Message);
                    TopMostMessageBox.Show(ex.Message, Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            DeviceManager.SynchronizingObject.BeginInvoke(act, null);
        }

        /// <summary>
        /// One device saves a single PEM file named after subject or key plus device id; several
        /// devices save one PEM per device into a temporary folder that is emptied first, then
        /// zipped to the chosen file and removed.
        /// </summary>
        private async void SaveCertificate(CertificateValueContainer cvContainer)
        {
            if (cvContainer == null)
                return;

            var dlgPathAndName = "";
            bool zipFile = false;
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.InitialDirectory = m_saveCertificatePath;
            saveFileDlg.FilterIndex = 1;
            saveFileDlg.CheckFileExists = false;
            saveFileDlg.RestoreDirectory = true;

            if (m_devices.Count == 1)
            {
                saveFileDlg.Filter = "Certificate files (*.pem)|*.pem*";
                var name = cvContainer.Key;
                if (!string.IsNullOrEmpty(cvContainer.m_subjectCommonName))
                    name = cvContainer.m_subjectCommonName;
                saveFileDlg.FileName = PathFileTools.ReplaceIllegalChars($"{name}_{((IDevice)m_devices[0]).URL.GetIdAsFileName()}.pem", '_');
            }
            else
            {
                saveFileDlg.Filter = "ZIP files (*.zip)|*.zip*";
                saveFileDlg.FileName = "Certificates.zip";
                zipFile = true;
            }

            if (saveFileDlg.ShowDialog() != DialogResult.OK)
                return;

            dlgPathAndName = saveFileDlg.FileName;
            saveFileDlg.Dispose();
            if (string.IsNullOrEmpty(dlgPathAndName))
                return;

            string tmpCertificatesPath = Config.GetTmpPath() + "\\Certificates";
            if (Directory.Exists(tmpCertificatesPath))
            {
                PathFileTools.DeleteDirectory(tmpCertificatesPath, true);
            }
            if (!PathFileTools.CreateDirectory(tmpCertificatesPath, true))
                return;

            foreach (IDevice device in m_devices)
            {
                var valCol = m_deviceValueCollection.GetValueCollection(device);
                if (valCol != null)
                {
                    var certItem = valCol.GetCertificateItem(cvContainer);
                    var cert = certItem != null ? await certItem.GetCertificateAsync() : null;
                    if (cert != null && cert.Certificate.Length > 0)
                    {
                        string errorMessage = null;
                        string fileName = "";
                        if(zipFile)
                            fileName = $"{tmpCertificatesPath}/{cvContainer.Key}_{device.URL.GetIdAsFileName()}.pem";
                        else
                            fileName = dlgPathAndName;

                        if (!FileTools.WriteFile(fileName, cert.Certificate, out errorMessage))
                        {
                            TopMostMessageBox.Show(errorMessage, Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            if (zipFile)
            {
                if (File.Exists(dlgPathAndName))
                {
                    PathFileTools.DeleteFile(dlgPathAndName, true);
                }
                MSCompression.Zip(tmpCertificatesPath, dlgPathAndName, true);
                PathFileTools.DeleteDirectory(tmpCertificatesPath, true);

            }
        }
        #endregion



        /// <summary>
        /// Ignored without value options or while frozen. Once every outstanding read and write of
        /// all devices is answered, the table is rebuilt from device data and the value received
        /// event is sent.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (vo == null)
                return;

            if (this.State == ControlState.Freeze)
                return;

            bool success = m_deviceValueCollection.ProcessValue(id, val, vo);

            if (!success)
                return;

            if (m_deviceValueCollection.RWDone())
            {
                this.InitGUI(true, false);
                
                base.SendEventValueReceived();
            }
        }

        /// <summary>
        /// After all writes are answered: errors are shown and nothing reloads. A pending reboot
        /// resets the devices and returns without reload; a pending reconnect reconnects all
        /// devices and blocks for 2 seconds. The finally block always sends the audit and saved
        /// events.
        /// </summary>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            if (vo == null)
                return;

            if (this.State == ControlState.Freeze)
                return;

            bool success = m_deviceValueCollection.ProcessValue(id, null,  vo);
            if (!success)
                return;

            if (m_deviceValueCollection.RWDone())
            {
                var errorMessages = m_deviceValueCollection.RWDoneErrorMessages();
                if (errorMessages.Count > 0)
                {
                    SetRWError(errorMessages);
                    return;
                }

                try
                {
                    if (m_afterSave == ActionAfterSave.Reboot)
                    {
                        m_afterSave = ActionAfterSave.None;
                        DeviceTools.ResetDevices(this.Info.IDynParentControl.IResourceView, 0);
                        this.Info.IDynParentControl.ShowResetDevicesMessage(null);
                        return;
                    }
                    else if (m_afterSave == ActionAfterSave.Reconnect)
                    {
                        m_afterSave = ActionAfterSave.None;
                        foreach (var device in m_devices)
                        {
                            IDevice dev = (IDevice)device;
                            dev.Reconnect();
                        }
                        Task.Delay(2000).Wait();
                    }
                }
                finally
                {
                    this.SendEventValueSavedWithAudit();
                }
                FinishWritting();
            }
        }

        /// <summary>
        /// Sends one audit event per recorded text for its control and device, then clears the
        /// cache under the same lock CacheAction uses.
        /// </summary>
        private void SendEventValueSavedWithAudit()
        {
            lock (m_actionCache)
            {
                foreach (var sc in m_actionCache)
                {
                    foreach (var dev in sc.Value)
                    {
                        foreach (var value in dev.Value)
                        {
                            this.Info.IDynParentControl.OnAuditEvent(new LogicDynTabPage.ControlEvent { Action = ConfigManager.DynLayout.ValueChangedAction.Changed, GuiValue = value, Control = sc.Key, Target = new IoTarget(dev.Key) { SelectionMode = Controls.TargetMode.Devices } });
                        }
                        dev.Value.Clear();
                    }
                    sc.Value.Clear();
                }

                m_actionCache.Clear();
            }

            SendEventValueSaved();
        }

        /// <summary>
        /// After generation on a device with the slow chip, the reload waits 15 seconds and runs on
        /// the UI sync object; otherwise it reloads at once. The mode is reset right away in both
        /// cases.
        /// </summary>
        private void FinishWritting()
        {
            if (m_rwMode == RWModeEn.Create && Info.IDynParentControl.IResourceView.Targets.Devices.Any(x => HasSlowNxpChip(x)))
            {
                Task.Delay(15000).ContinueWith(
                    t => Info.Sync.BeginInvoke(
                        new Action(() => { LoadValues(); }), null));
            }
            else
                LoadValues();

            m_rwMode = RWModeEn.Default;
        }

        /// <summary>
        /// True only for platform CPP13 with version 0x600 or higher whose fast certificate value
        /// reads 6; that value is read only when LoadValues requested it, otherwise this returns
        /// false.
        /// </summary>
        private bool HasSlowNxpChip(IDevice device)
        {
            if (device.TypeInfo.Platform == DTPlatform.CPP13 && device.SWVersionInt >= 0x600)
            {
                var tmpVal = device.GetDeviceValue(OpCode.CM_isFastCert); // id of a nxp chip
                if (tmpVal != null)
                {
                    if (tmpVal.GetUInt32(0) == 6)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records the error; once all answers are in, shows the errors and reloads.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            if (vo == null)
                return;

            if (this.State == ControlState.Freeze)
                return;

            var success = m_deviceValueCollection.ProcessValue(id, null, vo, true);
            if (!success)
                return;
            if (m_deviceValueCollection.RWDone())
            {
                SetRWError(m_deviceValueCollection.RWDoneErrorMessages());
                FinishWritting();
            }
        }

        /// <summary>
        /// Upload and delete errors are shown in a message box, followed by a reload of the whole
        /// page; in every other mode they are added to the control's errors and shown in the group.
        /// </summary>
        private void SetRWError(HashSet<string> errMsg)
        {
            StringBuilder x = new StringBuilder();

            switch (m_rwMode)
            {
                case RWModeEn.UploadCertificate:
                    x.Append(UploadError);
                    break;

                case RWModeEn.DeleteCertificate:
                    x.Append(DeleteError);
                    break;

                default:
                    AddErrorMessage(string.Join("\n", errMsg));
                    SetErrorMessageInGroup(ParentControl);
                    break;
            }
            if (x.Length > 0)
            {
                //Error occured
                x.Append(" ");
                foreach (var item in errMsg)
                {
                    x.Append(item + "\n");
                }
                                    TopMostMessageBox.Show(x.ToString(), Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Info.IDynParentControl.LoadValues(null);
            }
        }

        /// <summary>
        /// Hides trusted and intermediate certificates from the value map; cleared by the show
        /// trusted link.
        /// </summary>
        private bool m_excludeTrusted = false;
        /// <summary>
        /// Set during load for the listed device types when their expiration values do not allow
        /// editing; disables every editing control in InitGUI.
        /// </summary>
        private bool m_readOnly = false;

        /// <summary>
        /// Collects load answers. Any read error, apart from the ignored certificate list tag,
        /// marks a read error; when the last device has answered, either the error is shown or the
        /// values are processed.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (this.State == ControlState.Freeze)
                return;

            AddErrorMessages(args);
            foreach (KeyValuePair<ushort, ForwarderValue> val in args.Values)
            {
                //0x0B9B is CM12_certificateList, its error is ignored as below
                if (val.Key != 0x0B9B && val.Value.RcpPlusValueStatus.ReceiveError > 0)
                    m_readError = true;
            }
            m_receivedCount++;
            if (m_receivedCount == m_devices.Count)
            {
                bool localError = m_readError;
                foreach (IDevice dev in m_devices)
                {
                    if (!localError)
                    {
                        // Errors of earlier devices' args are already in m_readError; the last
                        // device's args are checked here. Tag 0x0B9B is skipped, as the comment
                        // below notes.
                        foreach (KeyValuePair<ushort, ForwarderValue> val in args.Values)
                        {
                            //0x0B9B is CM12_certificateList
                            //Ignore this error because it can appear
                            if (val.Key != 0x0B9B && val.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                this.ReadWriteError = true;
                                localError = true;
                            }
                        }
                    }
                }
                if (localError)
                {
                    this.ReadWriteError = true;
                    this.SetErrorMessageInGroup(this.ParentControl);
                }
                else
                    ProcessReceivedValuesFromValueForwarder();
            }
        }

        /// <summary>
        /// Decodes each device's values into its collection and builds the shared tables: key
        /// types, usage names and bits, and usage value maps. It queues one usage read per usage
        /// option and sends them; the answers pass ValueCollection.ProcessValue and end in
        /// AddValue, which calls InitGUI.
        /// </summary>
        private void ProcessReceivedValuesFromValueForwarder()
        {
            //Fill the collection
            RcpPlusValue oVal = null;

            ValueMapCreator adminCertificateVM = new ValueMapCreator();
            ValueMapCreator adminCA_CertificateVM = new ValueMapCreator();

            m_usageBits.Clear();
            m_usages.Clear();

            bool certStoreSupported = true;
            bool signingRequestSupported = true;
            bool selfSignedCertSupported = true;

            m_KeyTypes.Clear();
            // Counts per key type how many devices support it, so types missing on some devices
            // get a trailing "*".
            Dictionary<uint, int> certTypes = new Dictionary<uint, int>();

            foreach (IDevice dev in m_devices)
            {
                var valCol = m_deviceValueCollection[dev];
                oVal = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateOptions));
                if (oVal != null)
                    valCol.CertificateOptions = new ConfCertificateOptions(oVal.GetByteArray(0));

                if (valCol.CertificateOptions == null || !valCol.CertificateOptions.CertificateStoreSupport)
                    certStoreSupported = false;

                oVal = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateRequestOptions));
                // Request options are used only with store support; otherwise the default key
                // types are counted as supported by this device.
                if (oVal != null && valCol.CertificateOptions != null && valCol.CertificateOptions.CertificateStoreSupport)
                {
                    valCol.CertificateRequestOptions = new ConfCertificateRequestOptions(oVal.GetByteArray(0));
                    foreach (var ct in valCol.CertificateRequestOptions.KeyType)
                    {
                        if (!m_KeyTypes.ContainsKey(ct.ID))
                            m_KeyTypes.Add(ct.ID, ct.Value);
                        if (!certTypes.ContainsKey(ct.ID))
                            certTypes.Add(ct.ID, 0);
                        certTypes[ct.ID]++;
                    }
                }
                else
                {
                    foreach (var item in Dialogs.CertificatesCreatorDialog.defaultKeyTypes)
                    {
                        if (!certTypes.ContainsKey(item.Key))
                            certTypes.Add(item.Key, 0);
                        certTypes[item.Key]++;
                    }
                }

                if (valCol.CertificateRequestOptions == null || !valCol.CertificateRequestOptions.CmdType.Any(x => x.ID == 0))
                    signingRequestSupported = false;
                if (valCol.CertificateRequestOptions == null || !valCol.CertificateRequestOptions.CmdType.Any(x => x.ID == 3))
                    selfSignedCertSupported = false;

                oVal = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateUsageOptions));
                if (oVal != null)
                {
                    valCol.CertificateUsageOptions = new ConfCertificateUsageOptions(oVal.GetByteArray(0));
                    foreach (var cert in valCol.CertificateUsageOptions.CertificateUsages)
                    {
                        string us;
                        if (m_usages.TryGetValue(cert.ID, out us) && us != cert.Value)
                        {
                            m_usages[cert.ID] = "<multiple>";
                        }
                        else if (!m_usages.ContainsKey(cert.ID))
                        {
                            m_usages[cert.ID] = cert.Value;
                            // A new usage ID gets the next free bit and the number cont as its
                            // value map key. Example: the third new ID gets cont 3 and bit 4, the
                            // same index that InitGUI derives from the bit.
                            int cont = m_usageBits.Count + 1;
                            m_usageBits[cert.ID] = (1U << (cont - 1));

                            if (this.IsTrustedCertUsage(cert.ID))
                                adminCA_CertificateVM.Add(cert.Value.Replace(" trusted", ""), cont.ToString());
                            else
                                adminCertificateVM.Add(cert.Value, cont.ToString());
                        }
                        var tcol = new ConfTagCollection();
                        tcol.AddTag(ConfCertificateUsage.ConfTags.ID, cert.ID);
                        var valueOptions = GetValueOptions();
                        // Each usage read gets a 10000 ms timeout.
                        valueOptions.ReadTimeout = 10000;
                        valCol.RWValueItems.Add(valueOptions, new RWValueItem(OpCode.CMCertificateUsage, (ushort)0, tcol.GetArray(), RcppDataType.POctet, valueOptions, 0));
                    }
                }
                oVal = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CMCertificateList));
                if (oVal != null)
                {
                    valCol.CertificateList = new ConfCertificateList(oVal.GetByteArray(0),dev);
                }

                switch (dev.Type)
                {
                    case DeviceType.MAVIS:
                    case DeviceType.MAVIS_PTZ_DEC:
                    case DeviceType.VIDEOJET_4K:
                    case DeviceType.VIDEOJET_INTEGRA:
                        var tmpVal = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CMIS_CertExpirationTimespan)); // expiration timespan
                        var tmpVal2 = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CMIS_CertExpirationTimestamp)); // expiration timestamp 
                        if (tmpVal != null && tmpVal2 != null)
                        {
                            // A listed device is editable only when bit 0 of the timespan is set
                            // and the timestamp is 1; missing values make it read-only. The last
                            // listed device read decides the flag.
                            m_readOnly = (tmpVal.GetInt(0) & 0x01) == 1 && tmpVal2.GetInt(0) == 1;
                        }
                        else
                            m_readOnly = true;
                        break;
                }
            }

            // Example: with three devices, a key type reported by two of them is shown with "*".
            foreach (var item in certTypes)
            {
                if (item.Value != m_devices.Count && m_KeyTypes.ContainsKey(item.Key))
                    m_KeyTypes[item.Key] = m_KeyTypes[item.Key] + "*";
            }

            GetSlave(CIDs.GenSigningReq).AlwaysDisabled = (m_KeyTypes == null || m_KeyTypes.Count == 0 || !certStoreSupported || !signingRequestSupported);
            GetSlave(CIDs.GenCert).AlwaysDisabled = (m_KeyTypes == null || m_KeyTypes.Count == 0 || !certStoreSupported || !selfSignedCertSupported);

            m_deviceValueCollection.ValueMapUsageOwnCert = adminCertificateVM.Create(1);
            m_deviceValueCollection.ValueMapUsageTrustedCert = adminCA_CertificateVM.Create(1);

            m_deviceValueCollection.SendDeviceValues(false);
        }

        /// <summary>
        /// Makes each usage whose device ID is at most 1000 belong to one certificate: those bits
        /// set on the changed control are removed from every other row's control, which is then
        /// marked changed. Example: row A gets 1, row B had 3 and becomes 2.
        /// </summary>
        private void EnforceSingletons(DynLayout.IDynControl dc)
        {
            uint usage = Convert.ToUInt32(dc.ValueString);
            foreach (var map in m_usageBits)
            {
                if (map.Key > 1000)
                {
                    usage &= ~map.Value;
                }
            }
            foreach (var item in m_certificateCollection.Values)
            {
                if (item.DC_Usage == null)
                    continue;
                uint v = Convert.ToUInt32(item.DC_Usage.ValueString);
                uint n = v & usage;
                if (item.DC_Usage != dc && n != 0)
                {
                    item.DC_Usage.ValueString = (v & ~n).ToString();
                    item.DC_Usage.IsValueChanged = true;
                }
            }
        }

        /// <summary>
        /// Warns before usage changes that could lock out the connection: removing a client trust
        /// usage from a certificate that issued a session client certificate, or changing client
        /// trust usages when the user's personal store has no keyed certificate from that issuer.
        /// Cancel returns false.
        /// </summary>
        private bool EnsureReachability(DynLayout.IDynControl dc)
        {
            HashSet<string> cns = new HashSet<string>();
            foreach (var dvce in m_deviceValueCollection.Keys)
            {
                var c = dvce.TLS.ClientCertificate?.FirstOrDefault();
                if (c != null)
                {
                    var cn = c.GetNameInfo(X509NameType.SimpleName, true);
                    if (!cns.Contains(cn))
                    {
                        cns.Add(cn);
                    }
                }
            }

            // Usage names matched exactly; "<multiple>" never matches.
            string[] patterns = new string[] { "User authentication trusted", "ADFS CA trusted" };

            uint trustClient = 0;
            foreach (var map in m_usageBits)
            {
                if (patterns.Contains(m_usages[map.Key]))
                {
                    trustClient |= map.Value;
                }
            }

            bool impactClient = false;
            foreach (var certCnt in m_certificateCollection.Values)
            {
                if ((certCnt.DC_Usage == dc) && ((certCnt.UsageBits & trustClient) != 0) && cns.Contains(certCnt.SubjectCommonName))
                {
                    uint x = Convert.ToUInt32(dc.ValueString);
                    if ((x & trustClient) != trustClient)
                        impactClient = true;
                }
            }
            // StoreName.My without a location opens the current user's personal store, read-only.
            var store = new X509Store(StoreName.My);
            store.Open(OpenFlags.ReadOnly);

            bool vmAffectsClientCertificate = false;
            bool storeContainsClientClientKey = false;
            uint modifyed = this.FindModifiedUsages(false);
            foreach (var entry in m_usageBits)
            {
                if ((modifyed & entry.Value) != 0 && IsTrustedCertUsage(entry.Key) && m_usages[entry.Key].ToLower().Contains("client"))
                {
                    foreach (var item in m_certificateCollection.Values)
                    {
                        if (item.DC_Usage != null && (entry.Value & Convert.ToUInt32(item.DC_Usage.ValueString)) != 0)
                        {
                            vmAffectsClientCertificate = true;
                            string cn = item.IssuerCommonName;
                            int clen = cn.Length;
                            foreach (var storeCert in store.Certificates)
                            {
                                if (storeCert.HasPrivateKey && storeCert.GetNameInfo(X509NameType.SimpleName, true) == cn)
                                {
                                    storeContainsClientClientKey = true;
                                }
                            }
                        }
                    }
                }
            }
            store.Close();


            if (impactClient)
            {
                var dp = TopMostMessageBox.Show(tr("Modifying of the selected trust certificates will disable access to the device!"), tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (dp == DialogResult.Cancel)
                    return false;
            }

            if (vmAffectsClientCertificate && !storeContainsClientClientKey)
            {
                var dp = TopMostMessageBox.Show(tr("Saving the selected client trust certificates will disable access to the device!"), tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (dp == DialogResult.Cancel)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Pairs the n-th entry of m_usages with bit n while shifting the mask, matching the order
        /// in which bits were given. It returns true when a set bit belongs to a usage ID without
        /// the high trusted bit. Example: mask 2 with IDs 0x80000021 then 0 gives true.
        /// </summary>
        public bool UsageRequiresPrivateKey(uint usages)
        {
            foreach (var use in m_usages)
            {
                if ((usages & 0x00000001) != 0 && (use.Key & 0x80000000) == 0)
                    return true;
                usages = usages >> 1;
            }
            return false;
        }

        /// <summary>
        /// Drops text up to the first underscore, then splits host and usages at the first '#';
        /// further usages are separated by '#' or the character 1. Example: "X_host#a_b" gives host
        /// "host" and usage "a_b". It always returns true.
        /// </summary>
        private bool ParseCertFileName(string fileName, out string ipAddr, out List<string> usages)
        {
            //SUP_10.0.0.203#web-admin_rcpp-access
            //OR
            //SUP_10.0.0.203
            ipAddr = "";
            usages = new List<string>();
            string fName = fileName;
            string fn = fName;
            int x = fName.IndexOf('_');
            if (x >= 0)
                fn = fName.Substring(x + 1);

            int i = fn.IndexOf('#');
            if (i < 0)
            {
                ipAddr = fn;
                usages.Clear();
                return true;
            }
            ipAddr = fn.Substring(0, i);
            string usage = fn.Substring(i + 1);
            usages = usage.Split(new char[] { '#', (char)0x01, }).ToList();

            return true;
        }

        /// <summary>
        /// Shown only after every subscribed device reported its final status.
        /// </summary>
        private void ShowErrorMessage()
        {
            if (m_subscribedDeviceEvents.Count == 0 && m_errorMessages.Count > 0)
            {
                SetInfoLabel(tr("Generate certificate failed for some devices. Click here for more details."), "", true, "exclamation", true);
            }
        }

        /// <summary>
        /// Opens the certificate only on a plain click inside a table; clicks with Control or Shift
        /// do nothing here.
        /// </summary>
        private void IconClicked(DynLayout.IDynControl control, Keys keys)
        {
            var trg = ControlManagerTools.Parse(control);
            var cvc = m_certificateCollection.Get(trg.Key);
            this.SuspendLayout();
            if (control.Info.TableLayoutPanel != null)
            {
                if ((keys & (Keys.Control | Keys.Shift)) == 0)
                {
                    ViewCertificate(cvc, control);
                }
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// Lists each failed device with name, URL and error text in a modal tree dialog.
        /// </summary>
        private void ShowInfoDialog()
        {
            if (m_errorMessages.Count == 0)
                return;

            var TreeDialog = new TreeViewDialog(false);
            TreeDialog.Width = 1000;
            TreeDialog.Text = tr("Error overview");

            TreeDialog.TreeListView.AddColumnHead("Device name", 30, false, true);
            TreeDialog.TreeListView.AddColumnHead("URL", 20, false, false);
            TreeDialog.TreeListView.AddColumnHead("Status", 12, false, false);

            foreach (KeyValuePair<IDevice, string> pair in m_errorMessages)
            {
                IDevice d = pair.Key;
                string error = pair.Value;
                DBTreeListViewNode diag = new DBTreeListViewNode(d.Name);
                diag.AddCell(d.URL.URL);
                diag.AddCell(error);
                TreeDialog.TreeListView.AddNode(null, diag);
            }

            TreeDialog.ShowDialog();
            TreeDialog.Dispose();
        }

        /// <summary>
        /// Lists every device whose certificate list holds an entry with this subject name or
        /// label; a device holding several such entries is listed once for each.
        /// </summary>
        private void ShowDeviceListDialog(string certName)
        {
            ListDialog dlg = new ListDialog();
            dlg.Width = 400;

            dlg.LabelText = string.Format(CertConfiguredFor, certName);
            dlg.ButtonOK.Enabled = true;
            dlg.ButtonCancel.Visible = false;
            dlg.SelectionMode = SelectionMode.None;
            foreach (IDevice device in m_devices)
            {
                var valCol = m_deviceValueCollection[device];
                if (valCol != null && valCol.CertificateList != null)
                {
                    foreach (var item in valCol.CertificateList)
                    {
                        if (!string.IsNullOrEmpty(item.SubjectCommonName) && item.SubjectCommonName == certName)
                        {
                            dlg.Add(device.Name, $"{((IDevice)device).URL.ID}\t{device.Name}");
                        }
                        else if (!string.IsNullOrEmpty(item.EntryLabel) && item.EntryLabel == certName)
                        {
                            dlg.Add(device.Name, $"{((IDevice)device).URL.ID}\t{device.Name}");
                        }
                    }
                }
            }

            dlg.ShowDialog();
            dlg.Dispose();
        }

        /// <summary>
        /// Clears the new usages from other rows first, then checks reachability; on cancel this
        /// row's control goes back to its stored usage mask and is no longer marked changed.
        /// </summary>
        private void OnUsageChanged(DynLayout.IDynControl dc)
        {
            EnforceSingletons(dc);
            bool revert = !EnsureReachability(dc);

            if (revert)
            {
                foreach (var item in m_certificateCollection.Values)
                {
                    if (item.DC_Usage == dc)
                    {
                        dc.ValueString = item.UsageBits.ToString();
                        dc.IsValueChanged = false;
                    }
                }
            }
        }


        /// <summary>
        /// Handles progress only for subscribed devices. A final success or error ends the
        /// subscription; errors are stored for the error overview, while generating and sending
        /// statuses are ignored.
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
        {
            if (this.State == ControlState.Freeze)
                return;

            if (val == null)
                return;

            //Update selected device
            if (opCode == OpCode.CMCertificateRequestProgress &&
                (m_subscribedDeviceEvents.Contains(((IDevice)device).URL.ID)))
            {
                var progress = new ConfCertificateRequestProgress((byte[])val);
                bool removeEvents = false;
                switch (progress.Status)
                {
                    case ConfCertificateRequestProgressStatusEn.RequestCompletedSuccessfully:
                        removeEvents = true;
                        break;

                    case ConfCertificateRequestProgressStatusEn.GeneralError:
                    case ConfCertificateRequestProgressStatusEn.FileAlreadyExistsError:
                    case ConfCertificateRequestProgressStatusEn.NoFreeKeyEntryError:
                    case ConfCertificateRequestProgressStatusEn.NoStorageSpaceError:
                    case ConfCertificateRequestProgressStatusEn.ServerError:
                    case ConfCertificateRequestProgressStatusEn.DecryptError:
                    case ConfCertificateRequestProgressStatusEn.EntryNotfoundError:
                    case ConfCertificateRequestProgressStatusEn.NoCertificateFoundForKeyError:
                    case ConfCertificateRequestProgressStatusEn.ErrorParsingTheKeyStructureOrKeyTypeNotSupported:
                        removeEvents = true;
                        m_errorMessages[device] = CertificatesCreatorDialog.CertificateTask.GetRequestProgressText(progress);
                        break;

                    case ConfCertificateRequestProgressStatusEn.GeneratingRequest:
                    case ConfCertificateRequestProgressStatusEn.SendingRequest:
                    default:
                        //do nothing
                        break;

                }
                if (removeEvents)
                {
                    // Unsubscribe event
                    m_subscribedDeviceEvents.Remove(((IDevice)device).URL.ID);
                    device.UnSubscribeMessage(this, m_deviceEventOpcodes);
                }
            }
        }

        /// <summary>
        /// Reads the boolean attributes, where text that is no boolean gives false, and the "usage"
        /// filter. Filter items may be enum names, decimals or hex with a 0x prefix converted to
        /// decimal first; unparsable items are dropped, and all items dropped still leaves an
        /// empty, non-null filter.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            //overwrite default, because atributes are set after initilization
            if (key == "deleteOnSave")
            {
                bool.TryParse(val, out this.m_deleteOnSave);
            }
            if (key == "validate")
            {
                bool.TryParse(val, out this.m_validateAfterLoaded);
            }

            if (key == "uploadPrivateKey")
            {
                bool.TryParse(val, out this.m_uploadPrivateKey);
            }

            if (key == "allUsagesOnUpload")
            {
                bool.TryParse(val, out this.m_setAllPossibleUsagesOnUpload);
            }

            if(key == "usage")
            {
                var filter = val.Split("|".ToCharArray());
                m_usageFilter = new List<ConfCertificateUsageOptions.UsageEn>();
                string uv = string.Empty;
                foreach(var item in filter)
                {
                    ConfCertificateUsageOptions.UsageEn tmp = ConfCertificateUsageOptions.UsageEn.HTTPS_Server;
                    uv = item;
                    if (item.StartsWith("0x"))
                    {
                        uv = item.Substring(2);
                        uint ui = 0;
                        if(uint.TryParse(uv, System.Globalization.NumberStyles.HexNumber, null, out ui))
                        {
                            uv = ui.ToString();
                        }
                    }
                    if(Enum.TryParse<ConfCertificateUsageOptions.UsageEn>(uv, out tmp))
                        m_usageFilter.Add(tmp);
                }
            }
        }
    }
}
