/*
 * Collects the inputs for certificate generation on one or more devices: subject fields, key type,
 * subject alternative names, custom extensions, usage and, for SCEP, the CA server data. The
 * constructor shapes the form from the dialog type and from each device's certificate-store
 * capability. It then starts reads for any host address or DNS name that is not yet cached. Once
 * every read has answered, or when none was needed, UpdatePlaceholders and FinishInit fill in the
 * common name and the SAN list. Create raises dialogStatusChanged with Generate, after which
 * GetSettings builds per-device settings, resolving placeholders and falling back to a supported
 * key type. Closing sets a flag that makes late device callbacks return early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.IO;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using static Britetec.VidosLite.ConfigManager.Certificates.Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Raises dialogStatusChanged with Generate when Create is pressed and with Close while the
    /// form is closing; all other results are read back through GetSettings and the public
    /// accessors.
    /// </summary>
    public class CertificateDialog : Form
    {
        public delegate void DialogStatusChangedEvent(CertificateDialogStatusEn status);
        public event DialogStatusChangedEvent dialogStatusChanged;
        /// <summary>
        /// All user-facing strings go through the translator under the "CertificateDialog" context,
        /// so any new text must be wrapped the same way.
        /// </summary>
        private static string tr(string text) { return Translator.Translate("CertificateDialog", text); }

        private Certificates.DeviceValueCollection m_deviceValueCollection;
        /// <summary>
        /// Maps key type id to display name; a trailing "*" marks types that not every device
        /// supports, and the key UInt32.MaxValue is handled specially in GetSettings and
        /// KeyTypesControl_SelectedIndexChanged.
        /// </summary>
        private Dictionary<uint, string> m_keyTypesDict;
        /// <summary>
        /// Maps a usage id to its bit value; GetUsages matches selected usage entries against these
        /// values.
        /// </summary>
        private Dictionary<uint, uint> m_usageBits;
        private CertificateDialogTypeEn m_certificateDialogType;
        /// <summary>
        /// Parallel to the combo box items: both are filled from the same enumeration of keyTypes,
        /// so combo index i corresponds to m_keyTypes[i]. It stays null when no key types are
        /// passed, so KeyType must not be read in that case.
        /// </summary>
        private uint[] m_keyTypes;
        private System.Drawing.Color CountryBackColor;
        private DynSetBoxControl m_setBoxControlUsage;

        private bool changedByUser = false;
        /// <summary>
        /// Number of asynchronous reads started in the constructor; FinishInit runs once
        /// m_missingValuesLoadingFinished reaches this count.
        /// </summary>
        private int m_missingValuesLoading;
        private int m_missingValuesLoadingFinished;
        private ToolTip m_toolTip = new ToolTip();
        private GenericDynControlsDialog m_addDialog;

        private string m_powerShellScriptFile = String.Empty; 

        /// <summary>
        /// Placeholder tokens with sample values; the tokens are what users may type, and
        /// UpdatePlaceholders overwrites each value with the first device's value when it is
        /// non-empty. The same dictionary instance is handed to the common name box and the SAN
        /// entry box.
        /// </summary>
        public Dictionary<string, string> m_contentPlaceholder = new Dictionary<string, string>(){ {"${IP}", "192.168.0.1"}, {"${MAC}", "00-00-00-00-00-00"}, { "${SERIALNUMBER}", "0123456789"}, { "${HOSTNAME}", "devel.net" } };

        public CertificateDialogTypeEn CertificateDialogType { 
            get { return m_certificateDialogType;  } 
            set { m_certificateDialogType = value;  } }

        /// <summary>
        /// Assumes the combo box has a selection; an index of -1 would not resolve to a key.
        /// </summary>
        public uint KeyType { get { return m_keyTypes[m_comboBoxKeyType.SelectedIndex]; } }
        public Design.IxdalinStyle2018.DropDownList KeyTypesControl { get { return m_comboBoxKeyType; } }

        public DynSetBoxControl Usage
        {
            get
            {
                return m_setBoxControlUsage;
            }
        }

        /// <summary>
        /// Returns the text box for an X.500 subject attribute abbreviation, or null for any other
        /// key. This lets the constructor copy a CA subject into matching fields without knowing
        /// which attributes are present.
        /// </summary>
        public Design.IxdalinStyle2018.TextBox this[string i]
        {
            get
            {
                switch (i)
                {
                    case "CN":
                        return m_textBoxCommonName.DControl;
                    case "DC":
                        return m_textBoxDomainComponent.DControl;
                    case "OU":
                        return m_textBoxOrganizationUnitName;
                    case "O":
                        return m_textBoxOrganizationName;
                    case "C":
                        return m_textBoxCountryName.DControl;
                    case "ST":
                        return m_textBoxStateOrProvinceName;
                    case "L":
                        return m_textBoxLocalityName;
                    default:
                        return null;
                }
            }
        }

        public string PowerShellScriptFile
        {
            get
            {
                return m_powerShellScriptFile;
            }
        }

        private List<Control> m_rows = new List<Control>();

        /// <summary>
        /// Set from OnClosing and OnClosed, and checked by the asynchronous paths so they do
        /// nothing once closing has started.
        /// </summary>
        private bool m_closing = false;

        public CertificateDialog(CertificateDialogTypeEn certificateDialogType, Dictionary<uint, string> keyTypes, Certificates.DeviceValueCollection deviceValueCollection, Dictionary<uint, uint> usageBits = null)
        {
            // Usage editing has its own dialog, so that type is rejected before any state is
            // stored.
            if (certificateDialogType == CertificateDialogTypeEn.UsageEdit)
                throw new NotSupportedException("Use other dialog for the usage editing!");
            m_certificateDialogType = certificateDialogType;
            m_deviceValueCollection = deviceValueCollection;
            m_keyTypesDict = keyTypes;
            m_usageBits = usageBits;
            // Counts devices that either lack certificate store support or report a software
            // version below 0x00000610. Such devices are limited to the single server usage entry
            // below.
            int numDeviceWithoutCertificateStore = 0;

            foreach (var dvc in deviceValueCollection)
            {
                bool CertificateStoreSupported = false;
                ValueCollection valueCollection = dvc.Value;
                if (valueCollection != null && valueCollection.CertificateOptions != null)
                {
                    CertificateStoreSupported = valueCollection.CertificateOptions.CertificateStoreSupport;
                }
                if (!CertificateStoreSupported || dvc.Key.SWVersionInt < 0x00000610)
                {
                    numDeviceWithoutCertificateStore++;
                }
            }

            // Three cases: with no usage bits the usage controls are hidden later; when every
            // device has a store, the collection's own usage map is used; otherwise only the
            // one-entry map "1=HTTPS server" is offered.
            string usageValueMap = usageBits == null
                ? null
                : (numDeviceWithoutCertificateStore == 0 ? deviceValueCollection.ValueMapUsageOwnCert : "1=HTTPS server");

            // Chooses the default key type as the index of the last entry without a "*". For
            // example, with entries RSA-A, RSA-B*, ECC the loop ends at index 2. If every entry is
            // starred, the start value Count - 1 remains.
            int firstPriorityKeyTypeIndex = keyTypes.Count - 1;

            foreach (KeyValuePair<uint, String> typeKvp in keyTypes)
            {
                if (typeKvp.Value.EndsWith("*"))
                    continue;
                firstPriorityKeyTypeIndex = keyTypes.Keys.ToList<uint>().IndexOf(typeKvp.Key);
            }

            InitializeComponent();
            // Subscribed before any controls are shown so that every later panel resize recomputes
            // the minimum size and the button positions.
            m_panel.SizeChanged += OnPanelSizeChanged;

           
                              
            // The four SCEP fields are visible only for the SCEP type. EnableSetButton checks them
            // only for that type, too.
            m_textBoxServerIP.Visible = m_spinBoxServerPort.Visible = m_textBoxServicePath.Visible = m_textBoxChallengePassword.Visible = ( m_certificateDialogType == CertificateDialogTypeEn.SCEP );
            if(m_certificateDialogType == CertificateDialogTypeEn.SCEP)
            {
                m_spinBoxServerPort.ValueString = "80";
                m_textBoxServicePath.ValueString = "service";                                
                // Pre-fills the challenge password from the first device's URL password, exposed
                // as plain text only inside the callback.
                SecureStringTools.UseUnsafe(m_deviceValueCollection.FirstOrDefault().Key.URL.SecurePassword, (pwd) =>
                {
                    m_textBoxChallengePassword.ValueString = pwd;                    
                });
            }

            StringBuilder toolTipText = new StringBuilder();
            toolTipText.Append(tr("Allowed placeholders: "));
            // The flag inserts ", " before every token except the first. The result reads "Allowed
            // placeholders: ${IP}, ${MAC}, ${SERIALNUMBER}, ${HOSTNAME}".
            bool single = false;
            foreach (KeyValuePair<string, string> device in m_contentPlaceholder)
            {
                if(single == true)
                    toolTipText.Append(", ");
                single = true;
                toolTipText.Append(device.Key);

            }
            m_textBoxCommonName.ToolTipText = tr("Minimum length 5 characters\r\nASCII characters only\r\n" + toolTipText.ToString());
            m_textBoxDomainComponent.ToolTipText = tr("Characters: Letters (a-z), numbers (0-9), and hyphens (-) are permitted. Umlauts are also allowed with many TLDs (such as .de).") + "\r\n" +
                tr("Hyphen rules: Hyphens may not appear at the beginning or end of a domain name. They may also not appear in the third position in combination with the fourth character (e.g., ab--cde.de).") + "\r\n" +
                tr("Length: Maximum 63 characters for the domain name itself (excluding the extension). One- and two-letter domains are often not permitted.") + "\r\n\r\n" +
                tr("Examples: example.com, subdomain.example.com");
            m_textBoxDomainComponent.AllowedContent = ContentType.host;

            m_textBoxCountryName.ToolTipText = tr("Two-letter ISO-3166 country code");

            // All devices limited gives one warning, a mix gives another. When any device is
            // limited, usage is fixed to entry "1" and locked.
            if (numDeviceWithoutCertificateStore == deviceValueCollection.Count)
            {
                Usage.SetDisplayStatus(ControlStatus.Warning, tr("Only server certificate supported"));
            }
            else if (numDeviceWithoutCertificateStore > 0 && numDeviceWithoutCertificateStore != deviceValueCollection.Count)
            {
                Usage.SetDisplayStatus(ControlStatus.Warning, tr("Older devices only support server certificates"));
            }
            if (numDeviceWithoutCertificateStore > 0)
            {
                Usage.SelectedValue = "1";
                Usage.Enabled = false;
            }

            BackColor = ColorScheme.DialogBackgroundColor;

            if (usageValueMap != null)
            {
                m_setBoxControlUsage.SetValueMap(usageValueMap);
                
            }
            else
            {
                m_setBoxControlUsage.Visible = false;
                m_textBoxPowerShellScriptFile.Visible = false;
                m_buttonPowerShellScript.Visible = false;
            }

            // The buttons are added to the form itself rather than to the flowing panel.
            // PositionButtons places them, and BringToFront keeps them above the panel.
            Controls.Add(m_buttonCreate);
            Controls.Add(m_buttonCancel);
            m_buttonCancel.BringToFront();
            m_buttonCreate.BringToFront();

            // Called once by hand so the minimum size and button positions are correct before the
            // first real resize event.
            OnPanelSizeChanged(this, new EventArgs());

            CountryBackColor = m_textBoxCountryName.DControl.BackColor;

            switch (m_certificateDialogType)
            {
                case CertificateDialogTypeEn.Certificate:
                    Text = tr("Generate certificate");
                    break;
                case CertificateDialogTypeEn.SigningRequest:
                    Text = tr("Generate signing request");
                    break;
                case CertificateDialogTypeEn.SCEP:
                    Text = tr("Generate SCEP certificate");
                    break;
            }

            // Without key types the constructor stops here: no combo items, no handlers and no
            // value loading, so FinishInit is never reached.
            if (keyTypes.Count == 0)
                return;
            foreach (KeyValuePair<uint, string> typeKvp in keyTypes)
            {
                m_comboBoxKeyType.Items.Add(typeKvp.Value);
            }
            m_keyTypes = keyTypes.Keys.ToArray<uint>();

            m_comboBoxKeyType.SelectedIndex = firstPriorityKeyTypeIndex;
            m_textBoxCountryName.DControl.TextChanged += OnTextBoxCountryName_TextChanged;
            m_textBoxCommonName.DControl.MinLength = 5;
            m_textBoxCommonName.AllowedContent = ContentType.cert;

            m_setBoxSan.valueChanged += OnSetBoxSanValueChanged;            
            m_setBoxCustomExtension.valueChanged += OnSetBoxCustomExtensionValueChanged;
            // Copies the CA subject into the matching fields; CN is skipped because the common
            // name is filled per device in FinishInit, and unknown attributes give null from the
            // indexer and are ignored.
            CertificateInfo ci = MicroCA.CertificateInfo;
            if(ci != null && ci.Subject != null) 
            {
                foreach(var subject in ci.Subject)
                {
                    if (subject.Key == "CN")
                        continue;
                   if(this[subject.Key] != null)
                        this[subject.Key].Text = subject.Value;                   
                }
            }


            KeyTypesControl.SelectedIndexChanged += this.KeyTypesControl_SelectedIndexChanged;           
            // Each device may need up to two reads, the DNS name and the host address. Every read
            // that is started raises the expected-response count.
            foreach (var dvc in m_deviceValueCollection)
            { 
                if(LoadValueIfMissing(dvc.Key, OpCode.UPDATE2_ID_TRANSMISSION_DNS_NAME))
                    m_missingValuesLoading++;
                if (LoadValueIfMissing(dvc.Key, OpCode.UPDATE2_ID_NETWORK_HOST_ADDRESS))
                    m_missingValuesLoading++;
            }
            // With everything already cached, initialization completes at once; otherwise
            // OnMissingValueResponse finishes it after the last response.
            if (m_missingValuesLoading == 0)
            {
                UpdatePlaceholders(this.m_deviceValueCollection.FirstOrDefault().Key);
                FinishInit();
            }

        }

        private void PositionButtons()
        {
            // Cancel sits one REM_1 from the right edge and REM_0_5 above the bottom. Create sits
            // left of Cancel with a REM_1 gap, both sharing the same bottom margin.
            this.m_buttonCancel.Location = new System.Drawing.Point(this.ClientSize.Width - (this.m_buttonCancel.Width + WinUtil.REM_1), this.ClientSize.Height - (this.m_buttonCancel.Height + WinUtil.REM_0_5));
            this.m_buttonCreate.Location = new System.Drawing.Point(this.m_buttonCancel.Left - (this.m_buttonCreate.Width + WinUtil.REM_1), this.ClientSize.Height - (this.m_buttonCreate.Height + WinUtil.REM_0_5));
        }

        private void OnPanelSizeChanged(object sender, EventArgs e)
        {
            // The minimum width covers the panel plus its right padding and margin. The minimum
            // height also reserves REM_2 and one button height for the buttons below the panel.
            this.MinimumSize = new System.Drawing.Size(m_panel.Right + this.m_panel.Padding.Right + this.m_panel.Margin.Right,
                                                        m_panel.Bottom + m_panel.Padding.Bottom + m_panel.Margin.Bottom + WinUtil.REM_2 + this.m_buttonCancel.Height);
            PositionButtons();
        }

        private void FinishInit()
        {
            // Can be reached from a queued callback after the form has gone away, so it returns
            // without touching the controls.
            if (this.Disposing || this.IsDisposed || m_closing)
                return;
            // With a single device the common name becomes its domain or IPv4 address, and the SAN
            // list appears only if an address is found. With several devices the common name is
            // marked as multiple and left empty. The SAN list then gets the ${IP} token, which
            // GetSettings expands per device.
            if (this.m_deviceValueCollection.Count == 1)
            {
                this.m_textBoxCommonName.ValueString = this.CommonNameForDevice(this.m_deviceValueCollection.FirstOrDefault().Key);
                string ip = this.IPSan(this.m_deviceValueCollection.FirstOrDefault().Key);
                if (!string.IsNullOrEmpty(ip))
                {
                    this.m_setBoxSan.Visible = true;
                    this.AddItemToSanControl(ip);
                }
            }
            else
            {
                this.m_textBoxCommonName.MultipleValue = true;
                this.m_textBoxCommonName.ValueString = String.Empty;
                this.m_setBoxSan.Visible = true;                
                this.AddItemToSanControl("${IP}");
            }
            this.UpdateDialogHeight();
            // Re-evaluates the Create button after the fields were filled programmatically.
            this.EnableSetButton(null, new EventArgs());
        }

        private void AddItemToSanControl(string val)
        {
            // Values already present are not added twice. Otherwise the map is rebuilt from all
            // items as "value=display" pairs joined by "|", and every value is selected. For
            // example, items a and b give the map "a=a|b=b" and the selection "a|b".
            List<ValueMapItem> list = this.m_setBoxSan.DControl.Items;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Value == val)
                    return;
            }
            list.Add(new ValueMapItem(val, val));
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            foreach (ValueMapItem vmt in list)
            {
                if (sb.Length > 0)
                    sb.Append("|");
                sb.Append(vmt.Value + "=" + vmt.DisplayString);
                if (sb2.Length > 0)
                    sb2.Append("|");
                sb2.Append(vmt.Value);
            }

            this.m_setBoxSan.SetValueMap(sb.ToString());
            this.m_setBoxSan.DControl.SelectedValue = sb2.ToString();
        }

        /// <summary>
        /// Works like AddItemToSanControl but without the duplicate check. The OID is the item
        /// value and the content is its display string.
        /// </summary>
        private void AddItemToCustomExtensionControl(string oid, string content)
        {
            List<ValueMapItem> list = this.m_setBoxCustomExtension.DControl.Items;
            list.Add(new ValueMapItem(oid, content));
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            foreach (ValueMapItem vmt in list)
            {
                if (sb.Length > 0)
                    sb.Append("|");
                sb.Append(vmt.Value + "=" + vmt.DisplayString);
                if (sb2.Length > 0)
                    sb2.Append("|");
                sb2.Append(vmt.Value);
            }
            this.m_setBoxCustomExtension.SetValueMap(sb.ToString());
            this.m_setBoxCustomExtension.DControl.SelectedValue = sb2.ToString();
        }

        private void UpdatePlaceholders(IDevice device )
        {
            if (this.Disposing || this.IsDisposed || m_closing)
                return;
            // Iterates over a copy of the keys because values are assigned through the indexer
            // inside the loop, which would invalidate an enumerator over the dictionary itself.
            List<string> keys = m_contentPlaceholder.Keys.ToArray<string>().ToList<string>();

            foreach (string placeholder in keys)
            {
                string value = GetPlaceholderValue(device, placeholder);
                // Empty device values keep the previous sample value, so the common name box
                // always has something to show for each token.
                if(!string.IsNullOrEmpty(value))
                {
                    m_contentPlaceholder[placeholder] = value;
                }
            }
            this.m_textBoxCommonName.ContentPlaceholder = this.m_contentPlaceholder;
        }

        private bool LoadValueIfMissing(IDevice device, OpCode opCode)
        {
            bool missing = false;
            // A value counts as missing when the device has none cached or its string is empty. In
            // that case an asynchronous read is started whose answer goes to
            // OnMissingValueResponse.
            RcpPlusValue rcpPlusValue = device.GetDeviceValue(opCode);
            if(rcpPlusValue == null)
                missing = true;
            else
            {
                string val = rcpPlusValue.GetString();
                if(string.IsNullOrEmpty(val))
                    missing = true;
            }
            if(missing)
                device.ReadDeviceValue(opCode, 0, new ValueOptions(OnMissingValueResponse));

            return missing;
        }
        private void UpdateDialogHeight()
        {
           
            // Width follows the panel plus REM_0_25. Height is the panel bottom plus REM_4, which
            // leaves room for the buttons placed under the panel.
            this.ClientSize = new Size(this.m_panel.Width + WinUtil.REM_0_25, WinUtil.REM_4 + this.m_panel.Bottom);
        }

        private void EnableSetButton(object sender, EventArgs e)
        {
            bool ValidSCEPData = true;
            if(m_certificateDialogType == CertificateDialogTypeEn.SCEP)
            {
                // For SCEP the server must pass the host content check, and the service path and
                // challenge password must be non-empty.
                ValidSCEPData = this.m_textBoxServerIP.IsValidData() && this.m_textBoxServicePath.ValueString.Length > 0 && this.m_textBoxChallengePassword.ValueString.Length > 0;
            }
            
            // The common name must validate, and the country code must be printable and not
            // flagged as an error by OnTextBoxCountryName_TextChanged. The other subject fields do
            // not affect the button.
            m_buttonCreate.Enabled = ValidSCEPData
                                && this.m_textBoxCommonName.IsValidData()
                                && DynTextBoxBase<DynTextBoxControl>.IsPrintable(m_textBoxCountryName.DControl.Text)
                                && m_textBoxCountryName.DControl.Status != ControlStatus.Error;
        }

        /// <summary>
        /// Finds a replacement key type for a device. The start value is the largest id among the
        /// unstarred entries other than UInt32.MaxValue, or the first key if there are none.
        /// </summary>
        private uint GetStrongestKey(IDevice device, bool onlyRSA)
        {
            var supportedKeys = m_keyTypesDict.Where(x => x.Key != UInt32.MaxValue && !x.Value.EndsWith("*"));
            uint maxKeyType = supportedKeys.Count() > 0 ? supportedKeys.Max(x => x.Key) : m_keyTypesDict.FirstOrDefault().Key;
            ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
            int maxSecLevel = 0;
            // Devices with a certificate store and a key type list are checked against that list;
            // all others are checked against the default key types.
            if(valueCollection.CertificateOptions != null && valueCollection.CertificateOptions.CertificateStoreSupport
                && valueCollection.CertificateRequestOptions != null && valueCollection.CertificateRequestOptions.NumberOfSupportedKeyTypes > 0)
            {
                foreach(ConfItemIntIdAndStringVal keyType in valueCollection.CertificateRequestOptions.KeyType)
                {
                    // The security level table decides which key wins, and only a strictly higher
                    // level replaces the current choice, so the first entry wins a tie. If two
                    // entries map to 2 and 3, the one with 3 is chosen. Names missing from the
                    // table never win.
                    if(onlyRSA && !keyType.Value.Contains("RSA"))
                        continue;
                    int secLevel = 0;
                    if (CertificatesCreatorDialog.seciurityLevel.TryGetValue(keyType.Value, out secLevel) && secLevel > maxSecLevel)
                    {
                        maxSecLevel = secLevel;
                        maxKeyType = keyType.ID;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<uint, string> keyType in CertificatesCreatorDialog.defaultKeyTypes)
                {
                    if (onlyRSA && !keyType.Value.Contains("RSA"))
                        continue;
                    int secLevel = 0;
                    if (CertificatesCreatorDialog.seciurityLevel.TryGetValue(keyType.Value, out secLevel) && secLevel > maxSecLevel)
                    {
                        maxSecLevel = secLevel;
                        maxKeyType = keyType.Key;
                    }
                }
            }            

            return maxKeyType;
        }

        /// <summary>
        /// Finds each device's highest-level key name, then returns the one whose level is lowest
        /// across the devices. Devices below 0x00000600 and storage manager devices are skipped.
        /// Devices where no name matches the level table are ignored, and if none remain the
        /// translated "Unknown" is returned.
        /// </summary>
        private string GetWeakestKey()
        {
            string weakestKey = tr("Unknown");
            int minSecLevel = Int32.MaxValue;

            foreach (var device in this.m_deviceValueCollection.Keys)
            {
                if (device.SWVersionInt < 0x00000600 || device.IsStorageManagerFamily)
                    continue;
                ValueCollection valueCollection = this.m_deviceValueCollection.GetValueCollection(device);
                int tmpSecLevel = 0;
                string tmpWeakestKey = null;
                if (valueCollection.CertificateOptions != null && valueCollection.CertificateOptions.CertificateStoreSupport
                    && valueCollection.CertificateRequestOptions != null && valueCollection.CertificateRequestOptions.NumberOfSupportedKeyTypes > 0)
                {
                    foreach (ConfItemIntIdAndStringVal keyType in valueCollection.CertificateRequestOptions.KeyType)
                    {
                        int secLevel = 0;
                        if (CertificatesCreatorDialog.seciurityLevel.TryGetValue(keyType.Value, out secLevel) && secLevel > tmpSecLevel)
                        {
                            tmpSecLevel = secLevel;
                            tmpWeakestKey = keyType.Value;
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<uint, string> keyType in CertificatesCreatorDialog.defaultKeyTypes)
                    {
                        int secLevel = 0;
                        if (CertificatesCreatorDialog.seciurityLevel.TryGetValue(keyType.Value, out secLevel) && secLevel > tmpSecLevel)
                        {
                            tmpSecLevel = secLevel;
                            tmpWeakestKey = keyType.Value;
                        }
                    }
                }
                // A level of 0 means nothing matched the table for this device, so the device does
                // not affect the result.
                if (tmpSecLevel != 0 && tmpSecLevel < minSecLevel)
                {
                    minSecLevel = tmpSecLevel;
                    weakestKey = tmpWeakestKey;
                }
            }
            return weakestKey;
        }


        /// <summary>
        /// Each selected usage value n stands for bit 1 &lt;&lt; (n - 1), so value 3 gives bit 4.
        /// Every usage id in m_usageBits with that bit value is added. Value 0 is skipped before
        /// the shift, and without m_usageBits the list stays empty.
        /// </summary>
        private List<uint> GetUsages()
        {
            List<uint> usages = new List<uint>();
            foreach (var item in Usage.SelectedItemsVM)
            {
                uint value = (uint)item.ValueAsInt;
                if (value == 0)
                    continue;
                uint bitPos = 1U << ((int)value - 1);
                if (m_usageBits != null)
                {
                    foreach (KeyValuePair<uint, uint> typeKvp in m_usageBits)
                    {
                        if (typeKvp.Value == bitPos)
                        {
                            usages.Add(typeKvp.Key);
                        }
                    }
                }
            }
            return usages;
        }

        private List<string> GetUsageNames()
        {
            List<string> usages = new List<string>();
            foreach (var item in Usage.SelectedItemsVM)
            {
                usages.Add(item.DisplayString);
            }
            return usages;
        }

        /// <summary>
        /// Prefers the device's domain name and falls back to its IPv4 address, which may itself be
        /// empty.
        /// </summary>
        private string CommonNameForDevice(IDevice device)
        {
            if (!string.IsNullOrEmpty(device.URL.DomainName))
                return device.URL.DomainName;
            return device.URL.IpAddressV4;

        }

        /// <summary>
        /// Tries the cached network host address first, then the URL's IPv4 address, then its IPv6
        /// address, and returns an empty string if none is set.
        /// </summary>
        private string IPSan(IDevice device)
        {
            RcpPlusValue val = device.GetDeviceValue(OpCode.UPDATE2_ID_NETWORK_HOST_ADDRESS);
            if (val != null)
            {
                string strval = val.GetString();
                if (!string.IsNullOrEmpty(strval))
                    return strval;
            }

            if (!string.IsNullOrEmpty(device.URL.IpAddressV4))
                return device.URL.IpAddressV4;
            if (!string.IsNullOrEmpty(device.URL.IpAddressV6))
                return device.URL.IpAddressV6;                         
            return string.Empty;
        }

        /// <summary>
        /// Builds the settings for one device from the current form state. It is meant to be called
        /// once per device after Create, while the inputs are disabled.
        /// </summary>
        public CertificatesCreatorDialog.CertSettings GetSettings(IDevice device)
        {
            CertificatesCreatorDialog.CertSettings settings = new CertificatesCreatorDialog.CertSettings();
            switch (this.m_certificateDialogType)
            {
                case CertificateDialogTypeEn.Certificate:
                    settings.RequestType = ConfCertificateRequestTypeEn.CreateSelfSignedCertificate;
                    break;
                case CertificateDialogTypeEn.SigningRequest:
                    settings.RequestType = ConfCertificateRequestTypeEn.CreatePKCS10CSR;
                    break;
                case CertificateDialogTypeEn.SCEP:
                    settings.RequestType = ConfCertificateRequestTypeEn.SCEP;
                    break;
                default:
                    settings.RequestType = ConfCertificateRequestTypeEn.CreateSelfSignedCertificate;
                    break;
            }
            // The prefix and the common name form the base for a label that the device collection
            // makes unique, for example "ssc_" plus the common name for a self-signed certificate.
            string prefix = "";
            switch (settings.RequestType)
            {
                case ConfCertificateRequestTypeEn.CreateSelfSignedCertificate:
                    prefix = "ssc_";
                    break;
                case ConfCertificateRequestTypeEn.CreatePKCS10CSR:
                    prefix = "src_";
                    break;
                case ConfCertificateRequestTypeEn.SCEP:
                    prefix = "scep_";
                    break;
            }
            settings.Usages.AddRange(this.GetUsages());
            settings.UsageNames = this.GetUsageNames();
            
            // In multiple-device mode the common name field is empty, so each device gets its own
            // domain or IPv4 address instead of expanded text.
            settings.CN_CommonName = this.m_textBoxCommonName.MultipleValue ? this.CommonNameForDevice(device) : ReplacePlaceholders(device, this.m_textBoxCommonName.ValueString);
            settings.FileName = this.m_deviceValueCollection.GetUniqueLabel(prefix+settings.CN_CommonName);
            if (!string.IsNullOrEmpty(this.m_textBoxDomainComponent.ValueString))
                settings.DC_DomainComponent = this.m_textBoxDomainComponent.ValueString;

            List<ValueMapItem> saniItems = this.m_setBoxSan.DControl.SelectedItemsVM;
            int sanItemCount = 0;
            // Empty items still count toward the limit, because the counter is increased before
            // the empty check.
            foreach (ValueMapItem item in saniItems)
            {
                sanItemCount++;
                if (sanItemCount > 4)     //MAX_NUMBER_OF_SAN == 4 
                    break;
                if (!string.IsNullOrEmpty(item.Value))
                    settings.SANs.Add(this.ReplacePlaceholders(device, item.Value));
            }

            List<ValueMapItem> customExtensionItems = this.m_setBoxCustomExtension.DControl.SelectedItemsVM;
            sanItemCount = 0;
            // Only the first 8 selected items are read. Each item's content is stored as the key
            // and its OID as the value.
            foreach (ValueMapItem item in customExtensionItems)
            {
                sanItemCount++;
                if (sanItemCount > 8)     //MAX_NUMBER_OF_EXT == 8
                    break;
                if (!string.IsNullOrEmpty(item.Value))
                    settings.CustomExtensions.Add(item.DisplayString, item.Value);
            }

            settings.O_OrganizationName = this.m_textBoxOrganizationName.Text;
            settings.OU_OrganizationalUnitName = this.m_textBoxOrganizationUnitName.Text;
            settings.L_LocalityName = this.m_textBoxLocalityName.Text;
            settings.C_CountryName = this.m_textBoxCountryName.DControl.Text;
            settings.ST_StateOrProvinceName = this.m_textBoxStateOrProvinceName.Text;
            // A starred or UInt32.MaxValue selection is kept only if this device supports it.
            // Otherwise the device's strongest supported key is used, restricted to RSA when the
            // selected name contains "RSA".
            if (this.KeyType == UInt32.MaxValue || this.m_keyTypesDict[this.KeyType].EndsWith("*"))
            {
                settings.KeyType = this.KeyType;
                if(!this.IsKeySupported(device, this.KeyType))
                {
                    settings.KeyType = this.GetStrongestKey(device, this.m_keyTypesDict[this.KeyType].Contains("RSA"));
                }
            }
            else
                settings.KeyType = this.KeyType;
            // Looks up the display name of the final key type, which may be the fallback rather
            // than the selected entry.
            settings.KeyTypeHumanReadable = this.m_keyTypesDict[settings.KeyType];
            if(this.m_certificateDialogType == CertificateDialogTypeEn.SCEP)
            {
                settings.CAServerFQHN = this.m_textBoxServerIP.ValueString;
                // The port text from the spin box is converted here; the box itself limits input
                // to 1 through 65535.
                settings.CAServerPort = GuardedConvert.ToUInt32(this.m_spinBoxServerPort.ValueString, 10);
                settings.ServicePath = this.m_textBoxServicePath.ValueString;
               
                settings.ChallengePassword = this.m_textBoxChallengePassword.ValueString;
                
            }
            return settings;
        }

        /// <summary>
        /// Values are fetched live from the given device, not taken from m_contentPlaceholder, so
        /// each device gets its own address, MAC and names. A token whose value is empty stays in
        /// the text unchanged.
        /// </summary>
        private string ReplacePlaceholders(IDevice device, string text)
        {
            string replaced = text;
            foreach(KeyValuePair < string, string > placeholder in m_contentPlaceholder)
            {
                string value = GetPlaceholderValue(device, placeholder.Key);
                if (! string.IsNullOrEmpty(value))
                {
                    replaced = replaced.Replace(placeholder.Key, value);
                }
            }
            return replaced;
        }

        /// <summary>
        /// Unknown tokens give an empty string. For ${HOSTNAME}, an uncached DNS name also gives an
        /// empty string, while a cached but empty one falls back to IPSan.
        /// </summary>
        private string GetPlaceholderValue(IDevice device, string placeholder)
        {
            string value = string.Empty;
            switch (placeholder)
            {
                case "${IP}":
                    value = IPSan(device);
                    break;
                case "${MAC}":
                    value = device.MacAddress;
                    break;
                case "${SERIALNUMBER}":
                    value = device.SerialNumber;
                    break;
                case "${HOSTNAME}":
                    RcpPlusValue val = device.GetDeviceValue(OpCode.UPDATE2_ID_TRANSMISSION_DNS_NAME);
                    if(val != null)
                    {
                        value = val.GetString();
                        if (string.IsNullOrEmpty(value))
                            value = IPSan(device);
                    }
                    break;
            }

            return value;
        }

        /// <summary>
        /// Devices with a store and a key type list must list the id explicitly; all others are
        /// checked against the default key types.
        /// </summary>
        private bool IsKeySupported(IDevice device, uint keyType)
        {
            ValueCollection valueCollection = this.m_deviceValueCollection.GetValueCollection(device);
            if (valueCollection.CertificateOptions != null && valueCollection.CertificateOptions.CertificateStoreSupport
                    && valueCollection.CertificateRequestOptions != null && valueCollection.CertificateRequestOptions.NumberOfSupportedKeyTypes > 0)
            {
                foreach (ConfItemIntIdAndStringVal kt in valueCollection.CertificateRequestOptions.KeyType)
                {
                    if (kt.ID == keyType)
                        return true;
                }
                return false;
            }
            return CertificatesCreatorDialog.defaultKeyTypes.ContainsKey(keyType);
        }

        private void CertificateDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.dialogStatusChanged != null)
                this.dialogStatusChanged(CertificateDialogStatusEn.Close);
         
        }

        /// <summary>
        /// RegionInfo throws for names it does not recognise, and the empty catch then leaves valid
        /// false. A recognised two-letter code such as "DE" passes, while an unknown one is marked
        /// with "Entry not valid".
        /// </summary>
        private void OnTextBoxCountryName_TextChanged(object sender, EventArgs e)
        {
            bool valid = false;
            try
            {
                valid = DynTextBoxBase<DynTextBoxControl>.IsPrintable(m_textBoxCountryName.DControl.Text) && (new System.Globalization.RegionInfo(m_textBoxCountryName.DControl.Text)) != null;
            }
            catch { }

            m_textBoxCountryName.DControl.SetDisplayStatus(valid ? ControlStatus.Ok : ControlStatus.Error, valid ? null : tr("Entry not valid"));

            // Runs after the status is set, because EnableSetButton reads that status.
            EnableSetButton(sender, e);
        }

        private void OnButtonCreate_Click(object sender, EventArgs e)
        {
            // Locks the Create button and the subject inputs before notifying listeners, so the
            // values read through GetSettings cannot change during generation.
            this.m_buttonCreate.Enabled = false;
            this.m_textBoxCommonName.DControl.Enabled = false;
            this.m_textBoxCountryName.DControl.Enabled = false;
            this.m_textBoxStateOrProvinceName.Enabled = false;
            this.m_textBoxLocalityName.Enabled = false;
            this.m_textBoxOrganizationName.Enabled = false;
            this.m_textBoxOrganizationUnitName.Enabled = false;
            if(this.dialogStatusChanged != null)
                this.dialogStatusChanged(CertificateDialogStatusEn.Generate);
        }

        private void KeyTypesControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (KeyTypesControl != null && KeyTypesControl.SelectedItem != null)
            {
                if (this.m_keyTypesDict.ContainsKey(UInt32.MaxValue))
                    KeyTypesControl.SetDisplayStatus(ControlStatus.Warning, String.Format(tr("Weakest key {0}"), GetWeakestKey()));

                // A trailing "*" on the selected name shows the warning that some devices are
                // unsupported; any other selection clears the status.
                bool valid = KeyTypesControl.SelectedItem.ToString().EndsWith("*");
                KeyTypesControl.SetDisplayStatus(valid ? ControlStatus.Warning : ControlStatus.Ok, valid ? tr("*Not all devices supported") : String.Empty);
            }
        }
        private void OnSetBoxSanValueChanged(IDynControl idc)
        {
            // Allows adding only while fewer than 4 SANs are selected, the same limit GetSettings
            // applies.
            this.m_buttonAddSan.Enabled = this.m_setBoxSan.DControl.SelectedItemsVM.Count < 4;
        }
        private void OnAddSan(object sender, System.EventArgs e)
        {
            // Opens a modal one-field dialog whose text box accepts host names, IPv4 or IPv6
            // addresses and placeholder tokens. OK tracks the box's validity through
            // OnAddSanDialogValueChanged.
            Dictionary<string, IDynControl> dynControls = new Dictionary<string, IDynControl>();
            DynTextBox textboxSan = new DynTextBox();
            textboxSan.DControl.Label = tr("Subject alternative name");
            textboxSan.AllowedContent = ContentType.host | ContentType.ipv4 | ContentType.ipv6;
            textboxSan.ContentPlaceholder = m_contentPlaceholder;
            textboxSan.ValueString = string.Empty;
            textboxSan.valueChanged += OnAddSanDialogValueChanged;
            dynControls.Add("SAN", textboxSan);
            m_addDialog = new GenericDynControlsDialog(tr("Add SAN"), dynControls);
            m_addDialog.TopMost = true;
            m_addDialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            m_addDialog.GetButton(DialogResult.OK).Enabled = textboxSan.IsValidData();

            if (m_addDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.AddItemToSanControl(textboxSan.ValueString);
            }
            // After the modal dialog returns, the handler is detached and the dialog disposed. The
            // add-button state and the dialog height are then refreshed for the possibly longer
            // list.
            textboxSan.valueChanged -= OnAddSanDialogValueChanged;
            m_addDialog.Dispose();
            this.OnSetBoxSanValueChanged(null);
            this.UpdateDialogHeight();
        }
        private void OnAddSanDialogValueChanged(IDynControl idc)
        {
            // Guards against events that arrive before the dialog exists or when it has no OK
            // button.
            if (m_addDialog == null)
                return;
            Design.IxdalinStyle2018.Button ok = m_addDialog.GetButton(System.Windows.Forms.DialogResult.OK);
            if (ok == null)
                return;
            ok.Enabled = idc.IsValidData();
        }
        private void OnAddCustomExtension(object sender, System.EventArgs e)
        {
            // Opens a modal dialog asking for an OID and its content. OK starts disabled and is
            // enabled only by OnAddCustomExtensionDialogValueChanged.
            Dictionary<string, IDynControl> dynControls = new Dictionary<string, IDynControl>();
            DynTextBox textboxOid = new DynTextBox();
            textboxOid.DControl.Label = tr("OID");
            textboxOid.ToolTipText = tr("");
            textboxOid.AllowedContent = ContentType.oid;
            textboxOid.ValueString = string.Empty;
            textboxOid.valueChanged += OnAddCustomExtensionDialogValueChanged;
            dynControls.Add("OID", textboxOid);
            DynTextBox textboxContent = new DynTextBox();
            textboxContent.DControl.Label = tr("Content");
            textboxContent.ToolTipText = tr("User defined text (Base64 string/HEX string)");
            textboxContent.ValueString = string.Empty;
            textboxContent.valueChanged += OnAddCustomExtensionDialogValueChanged;
            dynControls.Add("Content", textboxContent);
            this.m_addDialog = new GenericDynControlsDialog(tr("Add custom extension"), dynControls);
            this.m_addDialog.TopMost = true;
            this.m_addDialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            this.m_addDialog.GetButton(DialogResult.OK).Enabled = false;
            if (this.m_addDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.AddItemToCustomExtensionControl(textboxOid.ValueString, textboxContent.ValueString);
            }
            textboxOid.valueChanged -= OnAddCustomExtensionDialogValueChanged;
            this.m_addDialog.Dispose();
            this.OnSetBoxCustomExtensionValueChanged(null);
            this.UpdateDialogHeight();
        }

        private void OnAddCustomExtensionDialogValueChanged(IDynControl idc)
        {
            if (m_addDialog == null)
                return;
            Design.IxdalinStyle2018.Button ok = m_addDialog.GetButton(System.Windows.Forms.DialogResult.OK);
            if (ok == null)
                return;
            // OK needs a valid OID and non-empty content in either hex or Base64 form.
            IDynControl idcOid;
            if (!m_addDialog.DynControls.TryGetValue("OID", out idcOid))
                return;
            if (!idcOid.IsValidData())
            {
                ok.Enabled = false;
                return;
            }
            IDynControl idcContent;
            if (!m_addDialog.DynControls.TryGetValue("Content", out idcContent))
                return;
            if (idcContent.ValueString.Length == 0)
            {
                ok.Enabled = false;
                return;
            }
            byte[] data = null;
            // A hex string gets a one-byte array only so that the final check passes. Any other
            // content must decode from Base64 to at least one byte, and a decoding exception is
            // swallowed, which leaves OK disabled.
            if (Ut.IsHexString(idcContent.ValueString))
            {
                data = new byte[1];
            }
            if (data == null || data.Length == 0)
            {
                try
                {
                    data = Convert.FromBase64String(idcContent.ValueString);
                }
                catch { }
            }
            ok.Enabled = !(data == null || data.Length == 0);
        }

        private void OnSetBoxCustomExtensionValueChanged(IDynControl idc)
        {
            // Allows adding only while fewer than 8 extensions are selected, matching the cap in
            // GetSettings.
            this.m_buttonAddCustomExtension.Enabled = this.m_setBoxCustomExtension.DControl.SelectedItemsVM.Count < 8;
        }

        private void OnPowerShellScript(object sender, EventArgs e)
        {
            string initialDirectory = "";
            // Starts browsing at the root of the first fixed drive, or uses an empty initial
            // directory when there is none.
            DriveInfo driveInfo = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).FirstOrDefault();
            if (driveInfo != null)
            {
                initialDirectory = driveInfo.RootDirectory.FullName;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = initialDirectory;
            openFileDialog.Filter = "PowerShell command files (*.ps1)|*.ps1";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            // The file does not have to exist yet, so a new script name can be chosen;
            // "ad_import.ps1" is offered as the default.
            openFileDialog.CheckFileExists = false;
            openFileDialog.FileName = "ad_import.ps1";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // FileInfo turns the chosen name into a full path. If that throws, the
                    // exception is swallowed and the previous path stays in place.
                    FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
                    this.m_powerShellScriptFile = fileInfo.FullName;
                    m_textBoxPowerShellScriptFile.Text = this.m_powerShellScriptFile;

                }
                catch { }
            }
            openFileDialog.Dispose();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Set before the base handlers run, so any device response already queued returns
            // early.
            m_closing = true;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            m_closing = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// Called once per started read, possibly off the UI thread. The id and value are not used,
        /// because only the number of answers matters.
        /// </summary>
        private void OnMissingValueResponse(string id, object val, ValueOptions vo)
        {
            if (this.Disposing || this.IsDisposed || m_closing)
                return;
            // The counter is increased inside the marshaled delegate, so it is changed and
            // compared on the invoking thread rather than on the response thread.
            EventHandler callonmainthread =
            ((sender, args) =>
            {
                this.m_missingValuesLoadingFinished++;
                if (this.m_missingValuesLoadingFinished == this.m_missingValuesLoading)
                {
                    this.UpdatePlaceholders(this.m_deviceValueCollection.FirstOrDefault().Key);
                    this.FinishInit();
                }

            });
            // Marshals through the form when its handle exists. Otherwise the device manager's
            // synchronizing object is used, because BeginInvoke on the form needs a handle.
            if (this.IsHandleCreated && !this.IsDisposed)
                this.BeginInvoke(callonmainthread);
            else
                Resources.Devices.DeviceManager.SynchronizingObject.BeginInvoke(callonmainthread, new object[] { this, EventArgs.Empty });

        }
        /// <summary>
        /// Disposes the designer component container, if one was created, before the base form
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_panel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_textBoxServerIP = new DynLayout.DynTextBox();
            this.m_spinBoxServerPort = new DynLayout.DynSpinBox();
            this.m_textBoxServicePath = new DynLayout.DynTextBox();
            this.m_textBoxChallengePassword = new DynLayout.DynTextBox();
            this.m_comboBoxKeyType = new Design.IxdalinStyle2018.DropDownList(null, true);
            this.m_textBoxCommonName = new DynLayout.DynTextBox();
            this.m_textBoxDomainComponent = new DynLayout.DynTextBox();
            this.m_textBoxCountryName = new DynLayout.DynTextBox();
            this.m_textBoxStateOrProvinceName = new Design.IxdalinStyle2018.TextBox(Design.IxdalinStyle2018.TextBox.TextStyle.BottomBorder | Design.IxdalinStyle2018.TextBox.TextStyle.WarningRect);
            this.m_textBoxLocalityName = new Design.IxdalinStyle2018.TextBox(Design.IxdalinStyle2018.TextBox.TextStyle.BottomBorder | Design.IxdalinStyle2018.TextBox.TextStyle.WarningRect);
            this.m_textBoxOrganizationName = new Design.IxdalinStyle2018.TextBox(Design.IxdalinStyle2018.TextBox.TextStyle.BottomBorder | Design.IxdalinStyle2018.TextBox.TextStyle.WarningRect);
            this.m_textBoxOrganizationUnitName = new Design.IxdalinStyle2018.TextBox(Design.IxdalinStyle2018.TextBox.TextStyle.BottomBorder | Design.IxdalinStyle2018.TextBox.TextStyle.WarningRect);
            this.m_setBoxSan = new DynLayout.DynSetBox();
            this.m_buttonAddSan = new Design.IxdalinStyle2018.Button();
            this.m_setBoxCustomExtension = new DynLayout.DynSetBox();
            this.m_buttonAddCustomExtension = new Design.IxdalinStyle2018.Button();
            this.m_setBoxControlUsage = new DynLayout.DynSetBoxControl();
            this.m_textBoxPowerShellScriptFile = new Design.IxdalinStyle2018.TextBox(Design.IxdalinStyle2018.TextBox.TextStyle.BottomBorder | Design.IxdalinStyle2018.TextBox.TextStyle.WarningRect);
            this.m_buttonPowerShellScript = new Design.IxdalinStyle2018.Button();
            this.m_buttonCreate = new Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Design.IxdalinStyle2018.Button();
            this.m_panel.SuspendLayout();
            this.SuspendLayout();
            //
            // m_tableLayoutPanel
            //
            int controlWidth = m_textBoxCommonName.DControl.GetControlWidth();
            this.m_panel.Name = "m_tableLayoutPanel";
            this.m_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_panel.AutoSize = true;
            this.m_panel.Location = new System.Drawing.Point(0);
            this.m_panel.Margin = new Padding(0);
            this.m_panel.Padding = new Padding(WinUtil.REM_1);
            this.m_panel.TabIndex = 3;
            this.m_panel.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left));
            this.m_panel.Location = new Point();
            //
            // m_textBoxServerIP
            //

            m_textBoxServerIP.DControl.Name = "m_textBoxServerIP";
            m_textBoxServerIP.DControl.Width = controlWidth;
            m_textBoxServerIP.DControl.TabIndex = 5;
            m_textBoxServerIP.DControl.TextChanged += this.EnableSetButton;
            m_textBoxServerIP.DControl.Label = tr("Server IP");
            m_textBoxServerIP.SetAttribute("contentcheck", "host");
            m_textBoxServerIP.DControl.Padding = new Padding(0);
            m_textBoxServerIP.DControl.Margin = new Padding(0);
            //
            // m_spinBoxServerPort
            //
            m_spinBoxServerPort.DControl.Name = "m_spinBoxServerPort";
            m_spinBoxServerPort.DControl.Width = controlWidth;
            m_spinBoxServerPort.DControl.TabIndex = 5;
            m_spinBoxServerPort.DControl.Label = tr("Server port");
            m_spinBoxServerPort.DControl.Padding = new Padding(0);
            m_spinBoxServerPort.DControl.Margin = new Padding(0);
            m_spinBoxServerPort.Minimum = 1;
            m_spinBoxServerPort.Maximum = 65535;
            //
            // m_textBoxServicePath
            //
            m_textBoxServicePath.DControl.Name = "m_textBoxServicePath";
            m_textBoxServicePath.DControl.Width = controlWidth;
            m_textBoxServicePath.DControl.TabIndex = 5;
            m_textBoxServicePath.DControl.TextChanged += this.EnableSetButton;
            m_textBoxServicePath.DControl.Label = tr("Service path");                      
            m_textBoxServicePath.DControl.Padding = new Padding(0);
            m_textBoxServicePath.DControl.Margin = new Padding(0);

            //
            // m_textBoxChallengePassword
            //
            m_textBoxChallengePassword.DControl.Name = "m_textBoxChallengePassword";
            m_textBoxChallengePassword.DControl.Width = controlWidth;
            m_textBoxChallengePassword.DControl.TabIndex = 5;
            m_textBoxChallengePassword.DControl.TextChanged += this.EnableSetButton;
            m_textBoxChallengePassword.DControl.Label = tr("Challenge password");
            m_textBoxChallengePassword.DControl.PasswordChar = '*';
            m_textBoxChallengePassword.DControl.Padding = new Padding(0);
            m_textBoxChallengePassword.DControl.Margin = new Padding(0);
            //
            // m_comboBoxKeyType
            //
            
            m_comboBoxKeyType.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxKeyType.Name = "m_comboBoxKeyType";
            m_comboBoxKeyType.Width = controlWidth;
            m_comboBoxKeyType.TabIndex = 5;
            m_comboBoxKeyType.Label = tr("Key type");
            m_comboBoxKeyType.Padding = new Padding(0);
            m_comboBoxKeyType.Margin = new Padding(0);
            //
            // m_textBoxCommonName
            //      
            m_textBoxCommonName.DControl.Name = "m_textBoxCommonName";
            m_textBoxCommonName.DControl.Width = controlWidth;
            m_textBoxCommonName.DControl.TabIndex = 5;
            m_textBoxCommonName.DControl.TextChanged += this.EnableSetButton;
            m_textBoxCommonName.DControl.Label = tr("Common name");
            m_textBoxCommonName.DControl.Padding = new Padding(0);
            m_textBoxCommonName.DControl.Margin = new Padding(0);
            //
            // m_textBoxDomainComponent
            //

            m_textBoxDomainComponent.DControl.Name = "m_textBoxDomainComponent";
            m_textBoxDomainComponent.DControl.Width = controlWidth;
            m_textBoxDomainComponent.DControl.TabIndex = 5;
            m_textBoxDomainComponent.DControl.TextChanged += this.EnableSetButton;
            m_textBoxDomainComponent.DControl.Label = tr("Domain");
            m_textBoxDomainComponent.DControl.Padding = new Padding(0);
            m_textBoxDomainComponent.DControl.Margin = new Padding(0);            
            m_textBoxDomainComponent.ValueString = string.Empty; 
            //
            // m_textBoxCountryName
            //
            
            m_textBoxCountryName.DControl.Name = "m_textBoxCountryName";
            m_textBoxCountryName.DControl.Width = controlWidth;
            m_textBoxCountryName.DControl.TabIndex = 6;
            m_textBoxCountryName.DControl.TextChanged += this.EnableSetButton;
            m_textBoxCountryName.DControl.Label = tr("Country code");
            m_textBoxCountryName.DControl.Padding = new Padding(0);
            m_textBoxCountryName.DControl.Margin = new Padding(0);
            m_textBoxCountryName.DControl.MinLength = 2;
            m_textBoxCountryName.DControl.MaxLength = 2;
            //
            // m_textBoxStateOrProvinceName
            //

            m_textBoxStateOrProvinceName.Name = "m_textBoxStateOrProvinceName";
            m_textBoxStateOrProvinceName.Width = controlWidth;
            m_textBoxStateOrProvinceName.TabIndex = 7;
            m_textBoxStateOrProvinceName.TextChanged += this.EnableSetButton;
            m_textBoxStateOrProvinceName.Label = tr("Province");
            m_textBoxStateOrProvinceName.Padding = new Padding(0);
            m_textBoxStateOrProvinceName.Margin = new Padding(0);

            //
            // m_textBoxLocalityName
            //
            
            m_textBoxLocalityName.Name = "m_textBoxLocalityName";
            m_textBoxLocalityName.Width = controlWidth;
            m_textBoxLocalityName.TabIndex = 8;
            m_textBoxLocalityName.TextChanged += this.EnableSetButton;
            m_textBoxLocalityName.Label = tr("City");
            m_textBoxLocalityName.Padding = new Padding(0);
            m_textBoxLocalityName.Margin = new Padding(0);

            //
            // m_textBoxOrganizationName
            //
            
            m_textBoxOrganizationName.Name = "m_textBoxOrganizationName";
            m_textBoxOrganizationName.Width = controlWidth;
            m_textBoxOrganizationName.TabIndex = 9;
            m_textBoxOrganizationName.TextChanged += this.EnableSetButton;
            m_textBoxOrganizationName.Label = tr("Organization name");
            m_textBoxOrganizationName.Padding = new Padding(0);
            m_textBoxOrganizationName.Margin = new Padding(0);

            //
            // m_textBoxOrganizationUnitName
            //

            m_textBoxOrganizationUnitName.Name = "m_textBoxOrganizationUnitName";
            m_textBoxOrganizationUnitName.Width = controlWidth;
            m_textBoxOrganizationUnitName.TabIndex = 10;
            m_textBoxOrganizationUnitName.TextChanged += this.EnableSetButton;
            m_textBoxOrganizationUnitName.Label = tr("Organization unit");
            m_textBoxOrganizationUnitName.Padding = new Padding(0);
            m_textBoxOrganizationUnitName.Margin = new Padding(0);
            //
            // m_setBoxSan
            //
           
            this.m_setBoxSan.DControl.Name = "m_setBoxSan";
            this.m_setBoxSan.DControl.Width = controlWidth;
            this.m_setBoxSan.DControl.TabIndex = 14;
            this.m_setBoxSan.DControl.TextChanged += this.EnableSetButton;
            this.m_setBoxSan.DControl.Label = tr("Subject alternative name");
            this.m_setBoxSan.DControl.Padding = new Padding(0);
            this.m_setBoxSan.DControl.Margin = new Padding(0);
            this.m_setBoxSan.ValueString = string.Empty;

            //
            // m_buttonAddSan
            //
           
            this.m_buttonAddSan.Name = "m_buttonAddSan";
            this.m_buttonAddSan.Width = (controlWidth / 2) - WinUtil.REM_1;
            this.m_buttonAddSan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonAddSan.TabIndex = 15;
            this.m_buttonAddSan.Text = tr("Add SAN");
            this.m_buttonAddSan.UseVisualStyleBackColor = true;
            this.m_buttonAddSan.Click += new System.EventHandler(this.OnAddSan);
            //
            // m_setBoxCustomExtension
            //
            this.m_setBoxCustomExtension.DControl.Name = "m_setBoxCustomExtension";
            this.m_setBoxCustomExtension.DControl.Width = controlWidth;
            this.m_setBoxCustomExtension.DControl.TabIndex = 16;
            this.m_setBoxCustomExtension.DControl.TextChanged += this.EnableSetButton;
            this.m_setBoxCustomExtension.DControl.Label = tr("Custom extension");
            this.m_setBoxCustomExtension.DControl.Padding = new Padding(0);
            this.m_setBoxCustomExtension.DControl.Margin = new Padding(0);
            this.m_setBoxCustomExtension.ValueString = string.Empty;

            //
            // m_buttonAddCustomExtension
            //           
            this.m_buttonAddCustomExtension.Name = "m_buttonAddCustomExtension";
            this.m_buttonAddCustomExtension.Width = (controlWidth / 2) - WinUtil.REM_1;
            this.m_buttonAddCustomExtension.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonAddCustomExtension.TabIndex = 17;
            this.m_buttonAddCustomExtension.Text = tr("Add custom extension");
            this.m_buttonAddCustomExtension.UseVisualStyleBackColor = true;
            this.m_buttonAddCustomExtension.Click += new System.EventHandler(this.OnAddCustomExtension);
            //
            // m_setBoxControlUsage
            //
            
            this.m_setBoxControlUsage.Name = "m_textBoxOrganizationUnitName";
            this.m_setBoxControlUsage.Width = controlWidth;
            this.m_setBoxControlUsage.TabIndex = 18;
            this.m_setBoxControlUsage.Label = tr("Usage");
            this.m_setBoxControlUsage.Padding = new Padding(0);
            this.m_setBoxControlUsage.Margin = new Padding(0);
            //
            // m_textBoxPowerShellScriptFile
            //

            m_textBoxPowerShellScriptFile.Name = "m_textBoxPowerShellScriptFile";
            m_textBoxPowerShellScriptFile.Width = controlWidth;
            m_textBoxPowerShellScriptFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            m_textBoxPowerShellScriptFile.TabIndex = 19;
            m_textBoxPowerShellScriptFile.Label = tr("Power Shell script file");          
            m_textBoxPowerShellScriptFile.ReadOnly = true;

            //
            // m_buttonPowerShellScript
            //
           
            this.m_buttonPowerShellScript.Name = "m_buttonAddPowerShellScript";
            this.m_buttonPowerShellScript.Width = controlWidth;
            this.m_buttonPowerShellScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonPowerShellScript.TabIndex = 20;
            this.m_buttonPowerShellScript.Text = tr("Power Shell script for AD import");
            this.m_buttonPowerShellScript.UseVisualStyleBackColor = true;
            this.m_buttonPowerShellScript.Click += new System.EventHandler(this.OnPowerShellScript);
            //
            // m_buttonCancel
            //
            
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Width = (controlWidth / 2) - WinUtil.REM_1;
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));           
            this.m_buttonCancel.TabIndex = 19;
            this.m_buttonCancel.Text = tr("Cancel");
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            //
            // m_buttonCreate
            //

                      
            this.m_buttonCreate.Name = "m_buttonCreate";
            this.m_buttonCreate.Width = (controlWidth / 2);
            this.m_buttonCreate.TabIndex = (controlWidth / 2) - WinUtil.REM_1;            
            this.m_buttonCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCreate.Text = tr("Create");
            this.m_buttonCreate.UseVisualStyleBackColor = true;
            this.m_buttonCreate.Click += new System.EventHandler(this.OnButtonCreate_Click);
            //
            // CertificateDialog
            //
            this.m_panel.Controls.Add(m_textBoxServerIP.DControl);
            this.m_panel.Controls.Add(m_spinBoxServerPort.DControl);
            this.m_panel.Controls.Add(m_textBoxServicePath.DControl);
            this.m_panel.Controls.Add(m_textBoxChallengePassword.DControl);
            this.m_panel.Controls.Add(m_comboBoxKeyType);
            this.m_panel.Controls.Add(m_textBoxCommonName.DControl);
            this.m_panel.Controls.Add(m_textBoxDomainComponent.DControl);
            this.m_panel.Controls.Add(m_textBoxCountryName.DControl);
            this.m_panel.Controls.Add(m_textBoxStateOrProvinceName);
            this.m_panel.Controls.Add(m_textBoxLocalityName);
            this.m_panel.Controls.Add(m_textBoxOrganizationName);
            this.m_panel.Controls.Add(m_textBoxOrganizationUnitName);
            this.m_panel.Controls.Add(m_setBoxSan.DControl);
            this.m_panel.Controls.Add(m_buttonAddSan);
            this.m_panel.Controls.Add(m_setBoxCustomExtension.DControl);
            this.m_panel.Controls.Add(m_buttonAddCustomExtension);
            this.m_panel.Controls.Add(m_setBoxControlUsage);
            this.m_panel.Controls.Add(m_textBoxPowerShellScriptFile);
            this.m_panel.Controls.Add(m_buttonPowerShellScript);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.m_buttonCancel;
            this.Controls.Add(m_panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

            this.Margin = new System.Windows.Forms.Padding(0);
            this.Padding = new System.Windows.Forms.Padding(0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CertificateDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Certificate";
            this.FormClosing += new FormClosingEventHandler(CertificateDialog_FormClosing);
            m_panel.ResumeLayout(false);
            m_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Top-down auto-sizing panel holding every input. Its size drives MinimumSize and
        /// UpdateDialogHeight, and its SizeChanged event repositions the buttons.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel m_panel;
        private DynLayout.DynTextBox m_textBoxServerIP;
        private DynLayout.DynSpinBox m_spinBoxServerPort;
        private DynLayout.DynTextBox m_textBoxServicePath;
        private DynLayout.DynTextBox m_textBoxChallengePassword;
        /// <summary>
        /// Its items are filled in the constructor in the same order as m_keyTypes.
        /// </summary>
        private Design.IxdalinStyle2018.DropDownList m_comboBoxKeyType;
        /// <summary>
        /// Holds the common name and the placeholder dictionary. In multiple-device mode it is
        /// flagged as multiple and left empty.
        /// </summary>
        private DynLayout.DynTextBox m_textBoxCommonName;
        private DynLayout.DynTextBox m_textBoxDomainComponent;
        private DynLayout.DynTextBox m_textBoxCountryName;
        private Design.IxdalinStyle2018.TextBox m_textBoxStateOrProvinceName;
        private Design.IxdalinStyle2018.TextBox m_textBoxLocalityName;
        private Design.IxdalinStyle2018.TextBox m_textBoxOrganizationName;
        private Design.IxdalinStyle2018.TextBox m_textBoxOrganizationUnitName;
        /// <summary>
        /// Holds the selected SANs as a "|"-joined value map rebuilt by AddItemToSanControl; at
        /// most 4 are read into the settings.
        /// </summary>
        private DynLayout.DynSetBox m_setBoxSan;
        private Design.IxdalinStyle2018.Button m_buttonAddSan;
        /// <summary>
        /// Holds the custom extensions as OID-to-content items rebuilt by
        /// AddItemToCustomExtensionControl; at most 8 are read into the settings.
        /// </summary>
        private DynLayout.DynSetBox m_setBoxCustomExtension;
        private Design.IxdalinStyle2018.Button m_buttonAddCustomExtension;
        private Design.IxdalinStyle2018.TextBox m_textBoxPowerShellScriptFile;
        private Design.IxdalinStyle2018.Button m_buttonPowerShellScript;
        /// <summary>
        /// Added to the form itself rather than to the panel, and placed by PositionButtons.
        /// </summary>
        private Design.IxdalinStyle2018.Button m_buttonCreate;
        private Design.IxdalinStyle2018.Button m_buttonCancel;
    }
}
