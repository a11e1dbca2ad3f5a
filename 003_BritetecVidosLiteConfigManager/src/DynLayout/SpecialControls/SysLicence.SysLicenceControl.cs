/*
 * Shows the licence data of one selected device and sends a new activation key to it. LoadValues
 * asks the device for the licence block, and the reply comes back through SetValue, which stores
 * the raw bytes in m_value and fills the labels through InitGUI and UpdateLicenseInformation.
 * SaveValues sends the typed key over a new RcpClient; CbLicenceSet copies the reply bytes and
 * hands the header to CbLicenceSetSync on the control's thread, which shows an error or refreshes
 * the labels and then reports the save to the parent. The m_init flag is set while code writes to
 * the controls, so that only user edits to the activation key mark the parent as changed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Design.IxdalinStyle2018;
    using SystemConfig;


    public class SysLicenceControl : System.Windows.Forms.FlowLayoutPanel
    {
        #region Private Members

        private SysLicence m_parent;
        private IDevice m_device;
        private RcpClient m_rcpClient = null;
        /// <summary>
        /// Raw reply bytes. Both the read reply in SetValue and the set reply in CbLicenceSet
        /// overwrite it, and UpdateLicenseInformation parses whatever it holds at the time.
        /// </summary>
        private byte[] m_value;
        /// <summary>
        /// Maps each LicenceType to its display text. A type byte with no entry reads back as null
        /// from the Hashtable, which leaves the licence type label empty.
        /// </summary>
        private Hashtable m_translations;
        private TextBox m_textBoxInstallationCode;
        private Label m_labelLicenceTypeValue;
        private Label m_labelLicencedInputsValue;
        private Label m_labelCurrentlyUsedInputsValue;
        private TextBox m_textBoxActivationCode;
        private Label m_labelRemainingDaysValue;

        #endregion

        #region Constructor / Destructor

        static string tr(string text) => Britetec.Translator.Translate("SysLicence", text);

        /// <summary>
        /// While true, OnValueChanged and SetValueChanged ignore text changes, because those
        /// changes come from code and not from the user.
        /// </summary>
        bool m_init = true;
        public SysLicenceControl(SysLicence parent)
        {
            InitializeComponent();
            ((IIxdalinControl)m_labelLicenceTypeValue).Label = tr("License type");
            ((IIxdalinControl)m_labelLicencedInputsValue).Label = tr("Licensed inputs");
            ((IIxdalinControl)m_labelCurrentlyUsedInputsValue).Label = tr("Used inputs");
            m_textBoxInstallationCode.Label = tr("Installation code");
            m_textBoxActivationCode.Label = tr("Activation key");
            ((IIxdalinControl)m_labelRemainingDaysValue).Label = tr("Remaining days");

            m_translations = new Hashtable();
            m_translations.Add(LicenceType.DemoVersion,    tr("Demo version"));
            m_translations.Add(LicenceType.FullVersion,    tr("Full version"));
            m_translations.Add(LicenceType.LicenseExpired, tr("License expired"));
            m_translations.Add(LicenceType.AioVersion,     tr("AIO version"));
            m_translations.Add(LicenceType.GARTEVO,           tr("GARTEVO"));

            m_init = true;
            m_parent = parent;
            m_init = false;

            //repaint control by reload config data if system configuration is disconnected
            SystemConfigCollection.connectionStateChanged += new Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig.ConnectionStateChangedEvent(SystemConfigCollection_connectionStateChanged);
        }
        #endregion

        #region public functions 

        public enum CtrlModeEn
        {
            Server,
            SelDev
        }
        private enum LicenceType
        {
            /// <summary>
            /// Starts at 1, so FullVersion is 2, LicenseExpired 3, AioVersion 4 and GARTEVO 5,
            /// matching the first reply byte.
            /// </summary>
            DemoVersion = 0x01,
            FullVersion,
            LicenseExpired,
            AioVersion,
            GARTEVO
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Dispose the form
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

        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            this.m_labelLicenceTypeValue     = new Label();
            this.m_labelLicencedInputsValue  = new Label();
            this.m_labelCurrentlyUsedInputsValue = new Label();
            this.m_textBoxInstallationCode = new TextBox();
            this.m_textBoxActivationCode   = new TextBox();
            this.m_labelRemainingDaysValue = new Label();

            SuspendLayout();

            this.m_labelLicenceTypeValue.Name = "m_labelLicenceTypeValue";

            this.m_labelLicenceTypeValue.Width = IxdalinStyle.GetControlWidth(this.m_labelLicenceTypeValue);

            this.m_labelLicenceTypeValue.TabIndex = 1;

            this.m_labelLicencedInputsValue.Name = "m_labelLicencedInputsValue";

            this.m_labelLicencedInputsValue.Width = IxdalinStyle.GetControlWidth(this.m_labelLicencedInputsValue);

            this.m_labelLicencedInputsValue.TabIndex = 3;

            this.m_labelCurrentlyUsedInputsValue.Name = "m_labelCurrentlyUsedInputsValue";

            this.m_labelCurrentlyUsedInputsValue.Width = IxdalinStyle.GetControlWidth(this.m_labelCurrentlyUsedInputsValue);

            this.m_labelCurrentlyUsedInputsValue.TabIndex = 5;

            this.m_textBoxInstallationCode.Name = "m_textBoxInstallationCode";
            this.m_textBoxInstallationCode.ReadOnly = true;

            this.m_textBoxInstallationCode.Width = IxdalinStyle.GetControlWidth(this.m_textBoxInstallationCode);

            this.m_textBoxInstallationCode.TabIndex = 7;
            this.m_textBoxInstallationCode.TextChanged += new EventHandler(this.m_textBoxInstallationCode_TextChanged);

            this.m_textBoxActivationCode.Name = "m_textBoxActivationCode";

            this.m_textBoxActivationCode.Width = IxdalinStyle.GetControlWidth(this.m_textBoxActivationCode);

            this.m_textBoxActivationCode.TabIndex = 9;
            this.m_textBoxActivationCode.TextChanged += new EventHandler(this.m_textBoxActivationCode_TextChanged);

            this.m_labelRemainingDaysValue.Name = "m_labelRemainingDaysValue";

            this.m_labelRemainingDaysValue.Width = IxdalinStyle.GetControlWidth(this.m_labelRemainingDaysValue);

            this.m_labelRemainingDaysValue.TabIndex = 12;

            this.Controls.Add(this.m_labelLicenceTypeValue);
            this.Controls.Add(this.m_labelRemainingDaysValue);
            this.Controls.Add(this.m_labelLicencedInputsValue);
            this.Controls.Add(this.m_labelCurrentlyUsedInputsValue);
            this.Controls.Add(this.m_textBoxInstallationCode);
            this.Controls.Add(this.m_textBoxActivationCode);
            this.Name = "SysLicenceControl";

            this.FlowDirection = FlowDirection.TopDown;
            this.Size = new System.Drawing.Size(this.m_labelLicenceTypeValue.Width
                                               , WinUtil.REM(23));
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region Private Functions
        private void InitGUI()
        {
            UpdateLicenseInformation();
            m_init = false;
        }

        #endregion

        #region IDynControl & member functions

        /// <summary>
        /// Load new values
        /// </summary>
        public void LoadValues()
        {
            m_init = true;
            // Reading needs a single target device. With two or more devices an error message is
            // added and no read is issued.
            if (m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.Count() >= 2)
            {
                m_parent.AddErrorMessage(tr("Select only one recorder."));
                return;
            }
            if (m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 0)
            {
                m_device = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.First();
            }

            if (m_device == null)
                return;

            // The reply arrives through AddValue and SetValue under the id "rcpp:D0100C30n0". A
            // read failure arrives through RWError instead.
            m_device.ReadDeviceValue((OpCode)0xD0100C30u, 0x0000, m_parent.GetValueOptions());
        }

        /// <summary>
        /// Save changed values
        /// </summary>
        public void SaveValues()
        {
            // The key must be exactly 32 characters long. A key of any other length shows an error
            // and sends nothing, but the save is still reported to the parent.
            if (m_textBoxActivationCode.Text.Length != 32)
            {
                TopMostMessageBox.Show(tr("Invalid activation key length."), tr("Error"), MessageBoxButtons.OK
                                     , MessageBoxIcon.Error);
                m_parent.SendEventValueSaved();
                return;
            }
            // A new client is built from the device URL and credential for each save. CbLicenceSet
            // receives the reply, with this control passed as the callback object.
            m_rcpClient = new RcpClient(m_device.URL.URL, m_device.URL.Credential);
            RcpOutputStream ros = new RcpOutputStream();
            ros.writeString(m_textBoxActivationCode.Text);
            //
            // callback function is specified here.
            //
            m_rcpClient.sendRequest(5000, (OpCode)(0xD0100C31), ros, CbLicenceSet, this);
        }

        public void CbLicenceSet(Object obj, RcpHeader hdr, RcpInputStream ris)
        {
            if (!IsHandleCreated || this == null)
                return;//the component is no longer existing and someone wants to invoke something on it.
            // Copies every available byte into m_value. A reply with no payload leaves m_value as
            // an empty array, so UpdateLicenseInformation later ignores it.
            int length = ris.available();
            m_value = new byte[length];
            if (length != 0)
            {
                ris.read(m_value, 0, length);
            }
            // The labels must be updated on the control's thread, so only the header is passed on.
            // The payload is already stored in m_value.
            BeginInvoke(new CbLicenceSetDelegate(CbLicenceSetSync), hdr);
        }

        delegate void CbLicenceSetDelegate(RcpHeader hdr);
        private void CbLicenceSetSync(RcpHeader hdr)
        {
            // A non-zero status shows its message through ShowMessage. When the status is zero and
            // the action is 1, the parent is reset, which clears every field, and the labels are
            // then refilled from the reply bytes. The save is reported to the parent in every
            // case.
            if (hdr.status != 0)
            {
                ShowMessage(hdr.status);
            }
            else if (hdr.action == 1)
            {
                m_parent.Reset();
                UpdateLicenseInformation();
            }

            m_parent.SendEventValueSaved();
        }

        /// <summary>
        /// Set a readed value by Vidos device
        /// </summary>
        /// <param name="id">Destination identifier</param>
        /// <param name="val">Value</param>
        public void SetValue(string id, object val)
        {
            switch (id)
            {
            case "rcpp:D0100C30n0":
                if (val == null)
                    break;
                // The value is expected to be a byte array. Its layout is checked only later, in
                // UpdateLicenseInformation.
                m_value = (byte[])val;
                // Fills the labels and clears m_init. The parent is then told that the value has
                // arrived.
                InitGUI();
                m_parent.SendEventValueReceived();
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Notice Vidos device that a value has changed
        /// </summary>
        public void ValueWritten(string id, ValueOptions vo)
        {
            switch (id)
            {
                case "rcpp:D0100C30n0":
                    // Once the write is confirmed, the parent is marked unchanged and the save is
                    // reported.
                    m_parent.IsValueChanged = false;
                    m_parent.SendEventValueSaved();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Notice Vidos device that a read/write error happend
        /// </summary>
        /// <param name="id">Destination identifier</param>
        public void RWError(string id, ValueOptions vo)
        {
            // Only write errors are shown to the user. The low byte of the status selects the
            // message; for example, a status of 0x1070 masks to 0x70. Read errors only set the
            // parent's ReadWriteError flag.
            if (!vo.IsReadOperation)
            {
                ShowMessage(vo.Status & 0xFF);
            }

            m_parent.ReadWriteError = true;
        }


        public void Reset()
        {
            // Clearing the activation box fires its TextChanged handler, and m_init stops that
            // change from marking the parent as changed.
            m_init = true;
            m_labelLicenceTypeValue.Text     = "";
            m_labelRemainingDaysValue.Text   = "";
            m_labelLicencedInputsValue.Text  = "";
            m_labelCurrentlyUsedInputsValue.Text = "";
            m_textBoxInstallationCode.Text   = "";
            m_textBoxActivationCode.Text     = "";
            m_init = false;
        }

        private void SetValueChanged()
        {
            if (m_init)
            {
                return;
            }
            m_parent.IsValueChanged = true;
        }

        private void UpdateLicenseInformation()
        {
            // The reply must be exactly 17 bytes. Byte 0 is the licence type and byte 1 is not
            // used. Bytes 2–3, 4–5 and 6–7 hold the remaining days, the licensed inputs and the
            // used inputs as UInt16 values. Bytes 8–16 form the installation code string. A reply
            // of any other length leaves the labels unchanged.
            if (m_value == null || m_value.Length != 17)
            {
                return;
            }
            Byte validitiyType = (Byte)m_value[0];
            Byte reserved = (Byte)m_value[1];
            UInt16 remainingDays = ConvertArray.ToUInt16(m_value, 2);
            UInt16 maxInputs = ConvertArray.ToUInt16(m_value, 4);
            UInt16 numInputs = ConvertArray.ToUInt16(m_value, 6);
            string mAC = ConvertArray.ToString(m_value, 8, 9);

            // Only the type bytes 1 to 5 have a translation. Any other byte gives null text.
            m_labelLicenceTypeValue.Text = (string)m_translations[(LicenceType)validitiyType];
            m_labelRemainingDaysValue.Text = remainingDays.ToString();
            m_labelLicencedInputsValue.Text = maxInputs.ToString();
            m_labelCurrentlyUsedInputsValue.Text = numInputs.ToString();
            m_textBoxInstallationCode.Text = mAC;
        }

        /// <summary>
        /// Try to translate error code to message and show it
        /// </summary>
        /// <param name="errCode">Error code</param>
        private void ShowMessage(int errCode)
        {
            switch (errCode)
            {
            case 0x70: // RCPP_INVALID_LICENSE
                TopMostMessageBox.Show(
                    tr("Invalid activation key.\nPlease check your key and retry."),
                    tr("Error"));
                break;
            case 0xA0: // RCPP_EACCESS
                TopMostMessageBox.Show(
                    tr("Insufficient authorization level.\nPlease log in as administrator and retry the operation."),
                    tr("Error"));
                break;
            }
        }

        private void OnValueChanged()
        {
            if (m_init)
            {
                return;
            }
            SetValueChanged();
        }

        private void m_textBoxInstallationCode_TextChanged(object sender, EventArgs e)
        {
        }

        private void m_textBoxActivationCode_TextChanged(object sender, EventArgs e)
        {
            // Empty text, such as the text Reset writes, never marks the parent as changed.
            if (m_textBoxActivationCode.Text != "")//if str length > 0
            {
                OnValueChanged();
            }
        }

        /// <summary>
        /// Handler for connected or disconnected databases. If the database is no longer opened
        /// the parent control is reset to repaint the control.
        /// </summary>
        private void SystemConfigCollection_connectionStateChanged(string srvID, SCConnectEventArgs e)
        {
            // Any status other than Opened resets the parent, which clears the shown licence data.
            // Invoke runs synchronously, and only once the control has a window handle.
            if (e.Status != Config.DbStatus.Opened)
            {
                // invoke reset method after control is responsive
                if (IsHandleCreated)
                    Invoke((System.EventHandler)((object sender2, EventArgs e2) =>
                    {
                        m_parent.Reset();
                    }));
            }
        }
        #endregion
    }
}
