/*
 * Lets the user pick a common name, a key type and a request type, then sends one creation request
 * to each selected device and shows each device's progress in a list. Start builds a CertSettings
 * object per device and starts a CertificateTask with it. The task encodes the settings as tags,
 * writes the certificate store command and follows the device's progress messages. The form serves
 * as the ISynchronizeInvoke target, so task callbacks reach ShowState on the UI thread, where the
 * state column of the device's row is updated. Closing the form stops every task's subscription.
 * ASN1ExtensionCertUsage separately reads the extended key usage from a DER encoded request or
 * certificate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Creates a certificate, or a signing request, on each selected device: the device makes the
    /// key and the certificate itself from the subject and key type given here, and the dialog
    /// shows each device's progress. Also holds the key types a device offers when it does not
    /// list its own, their strength, and the settings of one creation request.
    /// </summary>
    public class CertificatesCreatorDialog : Form
    {
        /// <summary>
        /// Nulls are removed, and the order here is the order of both the rows and the tasks.
        /// </summary>
        private readonly List<IDevice> m_devices;
        private readonly TextBox m_commonName = new TextBox();
        private readonly ComboBox m_keyType = new ComboBox();
        private readonly ComboBox m_requestType = new ComboBox();
        private readonly ListView m_listView = new ListView();
        private readonly Design.IxdalinStyle2018.Button m_buttonStart = new Design.IxdalinStyle2018.Button();
        /// <summary>
        /// The tasks are kept so that OnFormClosed can stop every subscription.
        /// </summary>
        private readonly List<CertificateTask> m_tasks = new List<CertificateTask>();

        public static void ShowCertificatesCreatorDialog(IIoTarget targets, IDynControl trigger = null)
        {
            // The using block disposes the form once the modal dialog returns.
            using (var dialog = new CertificatesCreatorDialog(targets.Devices))
                dialog.ShowDialog();
        }

        private CertificatesCreatorDialog(IEnumerable<IDevice> devices)
        {
            m_devices = devices.Where(d => d != null).ToList();
            Text = tr("Create certificates");
            BackColor = ColorScheme.DialogBackgroundColor;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(560, 380);

            // Labels and inputs are paired by index, with rows 34 pixels apart; label text sits 3
            // pixels lower than its input, so row 2 has its label at y 83 and its input at y 80.
            var labels = new[] { tr("Common name (empty: device address)"), tr("Key type"), tr("Create") };
            var inputs = new Control[] { m_commonName, m_keyType, m_requestType };
            for (int i = 0; i < inputs.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Bounds = new Rectangle(12, 15 + i * 34, 220, 20) });
                inputs[i].SetBounds(240, 12 + i * 34, 308, 24);
                Controls.Add(inputs[i]);
            }
            m_keyType.DropDownStyle = m_requestType.DropDownStyle = ComboBoxStyle.DropDownList;
            // The combo shows the dictionary's values in enumeration order; Start maps
            // SelectedIndex back to a key with ElementAt over the same dictionary, so the two
            // positions must keep matching.
            m_keyType.Items.AddRange(defaultKeyTypes.Values.ToArray());
            // The last entry, EC P256, is selected by default.
            m_keyType.SelectedIndex = m_keyType.Items.Count - 1;
            m_requestType.Items.AddRange(new object[] { tr("Self-signed certificate"), tr("Certificate signing request") });
            // Index 0 maps to a self-signed certificate in Start, and any other index maps to a
            // PKCS#10 signing request.
            m_requestType.SelectedIndex = 0;

            m_listView.SetBounds(12, 114, 536, 214);
            m_listView.View = View.Details;
            m_listView.Columns.Add(tr("Device"), 200);
            m_listView.Columns.Add(tr("Address"), 120);
            m_listView.Columns.Add(tr("State"), 200);
            foreach (var device in m_devices)
                m_listView.Items.Add(new ListViewItem(new[] { device.Name, device.URL.ID, string.Empty }) { Tag = device });

            m_buttonStart.SetBounds(300, 338, 120, 30);
            m_buttonStart.Text = tr("Start");
            m_buttonStart.Click += (s, e) => Start();
            var close = new Design.IxdalinStyle2018.Button { Text = tr("Close"), DialogResult = DialogResult.Cancel, Bounds = new Rectangle(428, 338, 120, 30) };
            Controls.AddRange(new Control[] { m_listView, m_buttonStart, close });
            CancelButton = close;
            IxdalinDialog.SetStartPosition(this);
        }

        private void Start()
        {
            // The button is never enabled again, so one dialog sends its requests only once.
            m_buttonStart.Enabled = false;
            var requestType = m_requestType.SelectedIndex == 0 ? ConfCertificateRequestTypeEn.CreateSelfSignedCertificate : ConfCertificateRequestTypeEn.CreatePKCS10CSR;
            foreach (var device in m_devices)
            {
                var settings = new CertSettings
                {
                    RequestType = requestType,
                    KeyType = defaultKeyTypes.Keys.ElementAt(m_keyType.SelectedIndex),
                    KeyTypeHumanReadable = (string)m_keyType.SelectedItem,
                    CN_CommonName = m_commonName.Text.Length > 0 ? m_commonName.Text
                                  : !string.IsNullOrEmpty(device.URL.DomainName) ? device.URL.DomainName : device.URL.IpAddressV4,
                };
                // The label is a prefix plus the common name: "src_" for a signing request, "ssc_"
                // for a self-signed certificate, so a self-signed certificate for CN cam1 is
                // labelled "ssc_cam1".
                settings.FileName = (requestType == ConfCertificateRequestTypeEn.CreatePKCS10CSR ? "src_" : "ssc_") + settings.CN_CommonName;
                // The form is passed as the sync object, so the task's callbacks run on the UI
                // thread.
                var task = new CertificateTask(device, settings, this, ShowState);
                m_tasks.Add(task);
                // The tasks start one after another without waiting, so all devices work in
                // parallel.
                task.Start();
            }
        }

        private void ShowState(CertificateTask task)
        {
            // Rows are matched by reference to their device; every device got a row in the
            // constructor, so First finds one.
            var item = m_listView.Items.Cast<ListViewItem>().First(i => i.Tag == task.Device);
            item.SubItems[2].Text = task.StateText;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stopping only ends the subscription; a request the device has already received is
            // not withdrawn.
            m_tasks.ForEach(t => t.Stop());
            base.OnFormClosed(e);
        }

        private static string tr(string text)
        {
            // Every text is translated under the dialog's context name, and the nested classes use
            // the same context.
            return Translator.Translate("CertificatesCreatorDialog", text);
        }

        /// <summary> Key types by their request id (ConfCertificateRequestKeyTypeEn). </summary>
        public static readonly Dictionary<uint, string> defaultKeyTypes = new Dictionary<uint, string>
        {
            { (uint)ConfCertificateRequestKeyTypeEn.RSA1024bit, "RSA 1024bit" },
            { (uint)ConfCertificateRequestKeyTypeEn.RSA2048bit, "RSA 2048bit" },
            { (uint)ConfCertificateRequestKeyTypeEn.EllipticCurveP256, "EC P256" },
        };

        /// <summary> Strength of a key type by its name; the higher, the stronger. </summary>
        public static readonly Dictionary<string, int> seciurityLevel = new Dictionary<string, int>
        {
            { "RSA 1024bit", 1 },
            { "RSA 2048bit", 2 },
            { "EC P256", 3 },
            { "RSA 3072bit", 3 },
            { "RSA 4096bit", 4 },
            { "EC P384", 5 },
        };

        /// <summary>
        /// The subject, key, usages and CA server of one certificate or signing request for a
        /// device, and its encoding as a certificate store command.
        /// </summary>
        public class CertSettings
        {
            /// <summary>
            /// The request type decides which tags GetTags writes; only SCEP adds the CA server
            /// fields.
            /// </summary>
            public ConfCertificateRequestTypeEn RequestType;
            public string FileName = string.Empty;
            public uint KeyType;
            public string KeyTypeHumanReadable = string.Empty;
            public List<uint> Usages = new List<uint>();
            /// <summary>
            /// The usage names appear only in the ToString text.
            /// </summary>
            public List<string> UsageNames = new List<string>();
            public string CN_CommonName = string.Empty;
            public string DC_DomainComponent = string.Empty;
            public string O_OrganizationName = string.Empty;
            public string OU_OrganizationalUnitName = string.Empty;
            public string L_LocalityName = string.Empty;
            public string C_CountryName = string.Empty;
            public string ST_StateOrProvinceName = string.Empty;
            /// <summary>
            /// Each entry becomes an IP address name if it parses as IPv4 or IPv6, and a DNS name
            /// otherwise.
            /// </summary>
            public List<string> SANs = new List<string>();
            /// <summary> Extension OID to its text value. </summary>
            public Dictionary<string, string> CustomExtensions = new Dictionary<string, string>();
            /// <summary>
            /// The CA server, port, service path and challenge password are written only for SCEP
            /// requests.
            /// </summary>
            public string CAServerFQHN = string.Empty;
            public uint CAServerPort;
            public string ServicePath = string.Empty;
            public string ChallengePassword = string.Empty;

            /// <summary> Adds the request tags; empty texts are left out. </summary>
            public void GetTags(ConfTagCollection tags)
            {
                // The label, key type and request type are always written, even when their values
                // are empty or zero.
                tags.AddTag((ushort)ConfCertificateRequestTagEn.CertificateKeyLabel, FileName);
                tags.AddTag((ushort)ConfCertificateRequestTagEn.KeyType, KeyType);
                tags.AddTag((ushort)ConfCertificateRequestTagEn.Type, (uint)RequestType);
                AddText(tags, ConfCertificateRequestTagEn.CommonName, CN_CommonName);
                AddText(tags, ConfCertificateRequestTagEn.OrganizationName, O_OrganizationName);
                AddText(tags, ConfCertificateRequestTagEn.OrganizationalUnitName, OU_OrganizationalUnitName);
                AddText(tags, ConfCertificateRequestTagEn.LocalityName, L_LocalityName);
                AddText(tags, ConfCertificateRequestTagEn.CountryName, C_CountryName);
                AddText(tags, ConfCertificateRequestTagEn.StateOrProvinceName, ST_StateOrProvinceName);
                if (RequestType == ConfCertificateRequestTypeEn.SCEP)
                {
                    AddText(tags, ConfCertificateRequestTagEn.CAServerIP, CAServerFQHN);
                    // For SCEP the port is written even when it is 0.
                    tags.AddTag((ushort)ConfCertificateRequestTagEn.CAServerPort, CAServerPort);
                    AddText(tags, ConfCertificateRequestTagEn.ServicePath, ServicePath);
                    AddText(tags, ConfCertificateRequestTagEn.ChallengePassword, ChallengePassword);
                }
                // The extension tag is written only when there are SANs or custom extensions.
                var extensions = GetExtensions();
                if (extensions != null)
                    tags.AddTag((ushort)ConfCertificateRequestTagEn.ASN1Extension, extensions);
            }

            private static void AddText(ConfTagCollection tags, ConfCertificateRequestTagEn tag, string text)
            {
                // Null and empty strings are both skipped.
                if (!string.IsNullOrEmpty(text))
                    tags.AddTag((ushort)tag, text);
            }

            /// <summary>
            /// DER encoded X.509 extensions: the subject alternative names (IP addresses or DNS
            /// names) and the custom extensions as UTF8 strings; null when there are none.
            /// </summary>
            private byte[] GetExtensions()
            {
                var generator = new X509ExtensionsGenerator();
                // Empty entries are dropped before the SANs are classified.
                var names = SANs.Where(s => !string.IsNullOrEmpty(s))
                                .Select(s => IPAddress.TryParse(s, out _) ? new GeneralName(GeneralName.IPAddress, s) : new GeneralName(GeneralName.DnsName, s))
                                .ToArray();
                if (names.Length > 0)
                    generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(names));
                foreach (var extension in CustomExtensions)
                    generator.AddExtension(new DerObjectIdentifier(extension.Key), false, new DerUtf8String(extension.Value));
                // An empty generator gives null, so GetTags leaves the extension tag out.
                return generator.IsEmpty ? null : generator.Generate().GetDerEncoded();
            }

            /// <summary> The request as the action log shows it. </summary>
            public override string ToString()
            {
                var text = new StringBuilder();
                // This yields text such as "Create certificate ssc_cam1, CN=cam1, key EC P256",
                // with a usage list appended when names are present.
                text.AppendFormat(RequestType == ConfCertificateRequestTypeEn.CreatePKCS10CSR ? tr("Create signing request {0}") : tr("Create certificate {0}"), FileName);
                text.AppendFormat(", CN={0}", CN_CommonName);
                if (!string.IsNullOrEmpty(O_OrganizationName))
                    text.AppendFormat(", O={0}", O_OrganizationName);
                text.AppendFormat(", {0} {1}", tr("key"), KeyTypeHumanReadable);
                if (UsageNames.Count > 0)
                    text.AppendFormat(", {0} {1}", tr("usage"), string.Join(", ", UsageNames));
                return text.ToString();
            }
        }

        /// <summary>
        /// Certificate creation on one device: sends the creation command and follows the
        /// device's progress messages until it reports the end.
        /// </summary>
        public class CertificateTask : IMessageConsumer
        {
            /// <summary>
            /// The same array is used to subscribe and to unsubscribe.
            /// </summary>
            private static readonly OpCode[] s_progress = { OpCode.CMCertificateRequestProgress };
            private readonly CertSettings m_settings;
            private readonly System.ComponentModel.ISynchronizeInvoke m_sync;
            private readonly Action<CertificateTask> m_changed;

            public IDevice Device { get; }
            /// <summary>
            /// This is the text shown in the dialog's state column.
            /// </summary>
            public string StateText { get; private set; } = string.Empty;
            /// <summary>
            /// Once this is set, later calls to SetState are ignored.
            /// </summary>
            public bool Finished { get; private set; }

            /// <param name="changed">called on the sync object's thread when the state changes</param>
            public CertificateTask(IDevice device, CertSettings settings, System.ComponentModel.ISynchronizeInvoke sync, Action<CertificateTask> changed)
            {
                Device = device;
                m_settings = settings;
                m_sync = sync;
                m_changed = changed;
            }

            public void Start()
            {
                var tags = new ConfTagCollection();
                m_settings.GetTags(tags);
                // The task subscribes before writing, so progress that arrives right after the
                // write is not missed.
                Device.SubscribeMessage(this, s_progress, m_sync);
                SetState(tr("Sending request"), false);
                // The write callback handles only errors, falling back to a generic text when the
                // device gives none; on success the state stays "Sending request" until progress
                // messages arrive.
                Device.WriteDeviceValue(OpCode.CMCertificateStoreCommand, 0, tags.GetArray(), new ValueOptions(m_sync, (id, val, vo) =>
                {
                    if (vo.Error)
                        SetState(string.IsNullOrEmpty(vo.ErrorMessage) ? tr("General error") : vo.ErrorMessage, true);
                }));
            }

            public void Stop()
            {
                Device.UnSubscribeMessage(this, s_progress);
            }

            public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
            {
                // Other opcodes and payloads that are not byte arrays are ignored; every progress
                // message from the device is taken for this task.
                if (opCode != OpCode.CMCertificateRequestProgress || !(val is byte[] data))
                    return;
                var progress = new ConfCertificateRequestProgress(data);
                // The task ends on any status whose enum value is at or above
                // RequestCompletedSuccessfully, which covers success and the error statuses
                // ordered after it.
                SetState(GetRequestProgressText(progress), progress.Status >= ConfCertificateRequestProgressStatusEn.RequestCompletedSuccessfully);
            }

            private void SetState(string text, bool finished)
            {
                // The first final state is kept, so a late error from the write callback cannot
                // overwrite a completion.
                if (Finished)
                    return;
                StateText = text;
                Finished = finished;
                // The task unsubscribes before notifying the dialog, so no further progress
                // reaches it.
                if (finished)
                    Stop();
                m_changed(this);
            }

            public static string GetRequestProgressText(ConfCertificateRequestProgress progress)
            {
                // Statuses not listed here, including unknown ones, are shown as a general error.
                switch (progress.Status)
                {
                    case ConfCertificateRequestProgressStatusEn.GeneratingRequest: return tr("Generating request");
                    case ConfCertificateRequestProgressStatusEn.SendingRequest: return tr("Sending request");
                    case ConfCertificateRequestProgressStatusEn.RequestCompletedSuccessfully: return tr("Completed");
                    case ConfCertificateRequestProgressStatusEn.FileAlreadyExistsError: return tr("A certificate with this name exists already");
                    case ConfCertificateRequestProgressStatusEn.NoFreeKeyEntryError: return tr("No free key entry");
                    case ConfCertificateRequestProgressStatusEn.NoStorageSpaceError: return tr("No storage space");
                    case ConfCertificateRequestProgressStatusEn.ServerError: return tr("Server error");
                    case ConfCertificateRequestProgressStatusEn.DecryptError: return tr("Decryption error");
                    case ConfCertificateRequestProgressStatusEn.EntryNotfoundError: return tr("Entry not found");
                    case ConfCertificateRequestProgressStatusEn.NoCertificateFoundForKeyError: return tr("No certificate found for the key");
                    case ConfCertificateRequestProgressStatusEn.ErrorParsingTheKeyStructureOrKeyTypeNotSupported: return tr("Key type not supported");
                    default: return tr("General error");
                }
            }
        }

        /// <summary>
        /// The certificate usages a signing request or certificate asks for in its extended key
        /// usage: 0 for server authentication (HTTPS), 1 for client authentication.
        /// </summary>
        public class ASN1ExtensionCertUsage
        {
            /// <summary>
            /// Maps the server and client authentication key purpose OIDs to usage numbers 0 and 1;
            /// all other purposes are ignored.
            /// </summary>
            private static readonly Dictionary<string, uint> s_usages = new Dictionary<string, uint>
            {
                { KeyPurposeID.id_kp_serverAuth.Id, 0 },
                { KeyPurposeID.id_kp_clientAuth.Id, 1 },
            };

            public List<uint> Usage { get; } = new List<uint>();

            /// <param name="der">DER encoded PKCS#10 request or X.509 certificate</param>
            /// <param name="extKeyUsageFound">whether it has an extended key usage extension</param>
            public ASN1ExtensionCertUsage(byte[] der, out bool extKeyUsageFound)
            {
                // The flag stays false unless an extended key usage extension is found below.
                extKeyUsageFound = false;
                X509Extensions extensions = null;
                try
                {
                    // The data is parsed as a PKCS#10 request first; if that throws, it is parsed
                    // as an X.509 certificate, and an error from that parse leaves the
                    // constructor.
                    var attributes = new Pkcs10CertificationRequest(der).GetCertificationRequestInfo().Attributes;
                    // A request without attributes yields an empty sequence instead of failing.
                    foreach (var attribute in attributes?.OfType<Asn1Encodable>().Select(AttributePkcs.GetInstance) ?? Enumerable.Empty<AttributePkcs>())
                    {
                        // Only the extension request attribute is read, taking its first value; if
                        // there are several such attributes, the last one wins.
                        if (attribute.AttrType.Equals(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest))
                            extensions = X509Extensions.GetInstance(attribute.AttrValues[0]);
                    }
                }
                catch (System.Exception)
                {
                    extensions = new X509Certificate(der).CertificateStructure.TbsCertificate.Extensions;
                }
                // Without the extension, Usage stays empty and the flag stays false.
                var extension = extensions?.GetExtension(X509Extensions.ExtendedKeyUsage);
                if (extension == null)
                    return;
                extKeyUsageFound = true;
                foreach (var purpose in ExtendedKeyUsage.GetInstance(extension.GetParsedValue()).GetAllUsages())
                {
                    // Only known purposes are added, in the order the extension lists them.
                    if (s_usages.TryGetValue(purpose.Id, out uint usage))
                        Usage.Add(usage);
                }
            }
        }
    }
}
