/*
 * A base dialog for editing the network settings of one or more devices. It stacks a message
 * label, a DHCP check box and four address boxes vertically, with OK and Cancel buttons below.
 * Derived classes supply Validate, which the check box handler calls on each change before
 * UpdateLayout relabels the address boxes. UpdateLayout picks one of three layouts from the DHCP
 * state, an application config flag and the device count given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Label = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Label;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// A dialog to change the IP settings for a collections of <see cref="Devices.IpDeviceInterface">IP devices</see>
    /// </summary>
    public abstract class NetworkSettingsDialog : IxdalinDialog
    {
        #region Data members
        /// <summary>
        /// Holds the device count from the constructor. Zero switches the address fields to a
        /// single device address and hides the range-end box.
        /// </summary>
        protected int m_unitsCount;

        protected Label m_labelMsg;
        protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox m_checkBoxDHCP;
        protected TextBox m_unitIpAddress;
        protected TextBox m_unitIpAddressTo;
        protected TextBox m_subnetMask;
        protected TextBox m_gatewayIpAddress;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Validates the current IP settings.
        /// </summary>
        protected abstract void Validate(object sender, System.EventArgs e);
        #endregion

        #region Constructor

        /// <summary>
        /// Translates the text for this dialog.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        string tr(string text)
        {
            return Britetec.Translator.Translate("NetworkSettingsDialog", text);
        }

        public NetworkSettingsDialog(int deviceCount)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            m_unitsCount = deviceCount;

            // Add OK and Cancel button
            Dictionary<string, DialogResult> buttons = new Dictionary<string, DialogResult>();
            // Each translated caption is a dictionary key mapped to the result its button returns.
            // Dictionary.Add throws on a duplicate key, so OK and Cancel must not translate to the
            // same text.
            buttons.Add(tr("Cancel"), DialogResult.Cancel);
            tr("Cancel");
            buttons.Add(tr("OK"), DialogResult.OK);
            AddButtons(buttons, 8 * IxdalinDialog.REM_1);

            Title = tr("Network settings");

            m_checkBoxDHCP.Text = tr("Automatic IP assignment DHCP");

            m_subnetMask.Label = tr("Subnet mask");
            m_gatewayIpAddress.Label = tr("Gateway address");
            // Runs after the captions above are set, so the address boxes get translated labels
            // for the current check box state.
            UpdateLayout();

            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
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
        #endregion

        #region Generated code
        /// <summary>
        /// Controls are stacked top to bottom: each box's top is the previous control's Bottom plus
        /// REM_05. The ClientSize height is the gateway box's bottom plus REM_4 and REM_1. A size
        /// change moves the controls below it only if it comes before the next Location is
        /// computed.
        /// </summary>
        private void InitializeComponent()
        {
            TextBox dummyControl = new Design.IxdalinStyle2018.TextBox();
            m_labelMsg = new Label();
            m_checkBoxDHCP = new Design.IxdalinStyle2018.CheckBox();
            m_unitIpAddress = new TextBox(TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect);
            m_unitIpAddressTo = new TextBox(TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect);
            m_subnetMask = new TextBox(TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect);
            m_gatewayIpAddress = new TextBox(TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect);
            this.ShowIcon = true;
            this.ShowInTaskbar = true;
            this.SuspendLayout();
            // 
            // m_labelMsg
            // 
            this.m_labelMsg.AutoSize = false;
            this.m_labelMsg.Location = new System.Drawing.Point(IxdalinDialog.REM_05, IxdalinDialog.REM_4);
            this.m_labelMsg.Name = "m_labelMsg";
            this.m_labelMsg.ReadOnly = true;
            this.m_labelMsg.Size = new System.Drawing.Size(38 * IxdalinDialog.REM_1, IxdalinDialog.REM_4);
            this.m_labelMsg.Status = ControlStatus.Default;
            this.m_labelMsg.TabIndex = 0;
            this.m_labelMsg.Text = "Label info";
            // 
            // checkBoxDHCP
            // 
            this.m_checkBoxDHCP.AutoCheck = false;
            this.m_checkBoxDHCP.Label = "DHCP";
            this.m_checkBoxDHCP.Location = new System.Drawing.Point(IxdalinDialog.REM_1, m_labelMsg.Bottom + IxdalinDialog.REM_1);
            this.m_checkBoxDHCP.MinimumSize = new System.Drawing.Size(38 * IxdalinDialog.REM_1, IxdalinDialog.REM_4_5);
            this.m_checkBoxDHCP.Name = "m_checkBoxDHCP";
            this.m_checkBoxDHCP.Size = new System.Drawing.Size(38 * IxdalinDialog.REM_1, IxdalinDialog.REM_4);
            this.m_checkBoxDHCP.TabIndex = 1;
            this.m_checkBoxDHCP.Text = "DHCP";
            this.m_checkBoxDHCP.CheckedChanged += new EventHandler(this.m_checkBoxDHCP_CheckedChanged);
            // 
            // m_unitIpAddressFrom
            // 
            this.m_unitIpAddress.Label = "From";
            this.m_unitIpAddress.Location = new System.Drawing.Point(IxdalinDialog.REM_1, m_checkBoxDHCP.Bottom + IxdalinDialog.REM_05);
            this.m_unitIpAddress.Name = "m_unitIpAddress";
            this.m_unitIpAddress.ReadOnly = false;
            this.m_unitIpAddress.Size = new System.Drawing.Size(38 * IxdalinDialog.REM_1, IxdalinDialog.REM_4_5);
            this.m_unitIpAddress.TabIndex = 2;
            // 
            // m_unitIpAddressTo
            // 
            this.m_unitIpAddressTo.Label = "To";
            this.m_unitIpAddressTo.Location = new System.Drawing.Point(IxdalinDialog.REM_1, m_unitIpAddress.Bottom + IxdalinDialog.REM_05);
            this.m_unitIpAddressTo.Name = "m_unitIpAddressTo";
            this.m_unitIpAddressTo.ReadOnly = false;
            this.m_unitIpAddressTo.Size = new System.Drawing.Size(38 * IxdalinDialog.REM_1, IxdalinDialog.REM_4_5);
            this.m_unitIpAddressTo.TabIndex = 3;
            // 
            // m_subnetMask
            // 
            this.m_subnetMask.Label = "To";
            this.m_subnetMask.Location = new System.Drawing.Point(IxdalinDialog.REM_1, m_unitIpAddressTo.Bottom + IxdalinDialog.REM_05);
            this.m_subnetMask.Name = "m_subnetMask";
            this.m_subnetMask.ReadOnly = false;
            this.m_subnetMask.Size = new System.Drawing.Size(38 * IxdalinDialog.REM_1, IxdalinDialog.REM_4_5);
            this.m_subnetMask.TabIndex = 4;
            // 
            // m_gatewayIpAddress
            // 
            this.m_gatewayIpAddress.Label = "To";
            this.m_gatewayIpAddress.Location = new System.Drawing.Point(IxdalinDialog.REM_1, m_subnetMask.Bottom + IxdalinDialog.REM_05);
            this.m_gatewayIpAddress.Name = "m_gatewayIpAddress";
            this.m_gatewayIpAddress.ReadOnly = false;
            this.m_gatewayIpAddress.Size = new System.Drawing.Size(38 * IxdalinDialog.REM_1, IxdalinDialog.REM_4_5);
            this.m_gatewayIpAddress.TabIndex = 5;
            // 
            // NetworkSettingsDialog
            // 
            this.ClientSize = new System.Drawing.Size(40 * IxdalinDialog.REM_1, m_gatewayIpAddress.Bottom + IxdalinDialog.REM_4 + IxdalinDialog.REM_1);
            this.Controls.Add(this.m_labelMsg);
            this.Controls.Add(this.m_checkBoxDHCP);
            this.Controls.Add(this.m_unitIpAddress);
            this.Controls.Add(this.m_unitIpAddressTo);
            this.Controls.Add(this.m_subnetMask);
            this.Controls.Add(this.m_gatewayIpAddress);
            this.Name = "NetworkSettingsDialog";
            this.Title = "Network settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Event handlers

        protected void UpdateLayout()
        {
            // The DHCP range fields are offered only when this application config flag is set. It
            // is read as false when missing.
            bool allowConfigureDHCP = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/ScanRangeDHCP", false);

            // With DHCP allowed and checked, the range boxes are cleared and enabled again,
            // undoing the check box handler's disabling, and they serve as optional discovery
            // hints. The return skips the static labels below.
            if (m_checkBoxDHCP.Checked && allowConfigureDHCP)
            {
                m_unitIpAddress.Text = "";
                m_unitIpAddressTo.Text = "";

                m_unitIpAddress.Enabled = true;
                m_unitIpAddressTo.Enabled = true;
                m_unitIpAddress.Label = tr("Expected DHCP range begin");
                m_unitIpAddress.SetDisplayStatus(ControlStatus.Default, tr("Optional – used for device discovery."));
                m_unitIpAddressTo.Label = tr("Expected DHCP range end");
                m_unitIpAddressTo.SetDisplayStatus(ControlStatus.Default, tr("Optional – used for device discovery."));
                m_unitIpAddressTo.Visible = true;
                return;
            }

            // Devices to configure: static address range
            if (m_unitsCount > 0)
            {
                m_unitIpAddress.Label = tr("Static IP address range begin");
                m_unitIpAddressTo.Label = tr("Static IP address range end");
            }
            else
            {
                // No devices, invisible label type has no influence
                m_unitIpAddress.Label = tr("Device IP address");
                // The range-end box is hidden here and made visible again only by the DHCP branch.
                m_unitIpAddressTo.Visible = false;
            }

        }

        /// <summary>
        /// Fires on the user's click (the kit's box turns itself, AutoCheck off) and when FillValues
        /// sets the devices' state.
        /// </summary>
        private void m_checkBoxDHCP_CheckedChanged(object sender, System.EventArgs e)
        {
            // The four address fields are disabled while DHCP is checked. This runs before
            // UpdateLayout, which may enable the range boxes again, so the order decides which
            // state wins.
            m_subnetMask.Enabled = !m_checkBoxDHCP.Checked;
            m_gatewayIpAddress.Enabled = !m_checkBoxDHCP.Checked;
            m_unitIpAddress.Enabled = !m_checkBoxDHCP.Checked;
            m_unitIpAddressTo.Enabled = !m_checkBoxDHCP.Checked;
            // Validate is abstract, so each derived dialog decides what the new state makes valid.
            Validate(sender, e);
            UpdateLayout();
        }

        private void m_buttonOk_Click(object sender, System.EventArgs e)
        {
            ((System.Windows.Forms.Button)AcceptButton).Enabled = false;
        }
        #endregion
    }

}
