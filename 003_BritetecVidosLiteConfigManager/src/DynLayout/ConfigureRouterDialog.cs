/*
 * Shows the ports that will be forwarded to the transcoder and lets the user pick a router from a
 * drop-down list, with the picked entry's Value shown as its address. The caller fills
 * RouterListDataSource with DeviceForComboBox items and sets Ports, then may set SelectedDevice.
 * OnDeviceChanged keeps the address label in step with every selection change. OK and Cancel close
 * the dialog through their DialogResult. DeviceForComboBox holds one list entry and orders entries
 * by their IPv4 address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class ConfigureRouterDialog : Form
    {
        /// <summary>
        /// These strings are translated when the instance is created, before the constructor body
        /// runs, which copies them onto the controls.
        /// </summary>
        private string m_windowNameString = tr("Configure Router");
        private string m_forwrdingInfoString = tr("The following ports will be forwarded to the transcoder:");
        private string m_nameString = tr("Name");
        private string m_addressString = tr("Address");
        private string m_okString = tr("OK");
        private string m_cancelString = tr("Cancel");

        private TableLayoutPanel m_tableLayoutPanel;
        private Label m_forwardingInfo;
        private Label m_forwardingPorts;
        private Label m_nameLabel;
        private Label m_adresLabel;
        private ComboBox m_nameComboBox;
        private Label m_adresValueLabel;
        private SplitContainer m_splitContainer;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_okButton;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_cancelButton;

        /// <summary>
        /// Looks the text up under the "ConfigureRouterDialog" context, so the same English text
        /// can be translated differently in other dialogs.
        /// </summary>
        public static string tr(string text)
        {

            return Translator.Translate("ConfigureRouterDialog", text);
        }

        public int SelectedDevice
        {
            get
            {
                return m_nameComboBox.SelectedIndex;
            }
            set
            {
                // Assigning SelectedIndex raises SelectedIndexChanged, so OnDeviceChanged also
                // updates the label; -1 clears the selection and leaves the address text
                // unchanged.
                m_nameComboBox.SelectedIndex = value;

                List<DeviceForComboBox> tmpList = m_nameComboBox.DataSource as List<DeviceForComboBox>;
                if (tmpList == null || value < 0 || tmpList.Count < value) return;

                this.m_adresValueLabel.Text = tmpList[value].Value;
            }
        }
        public object RouterListDataSource
        {
            get
            {
                return m_nameComboBox.DataSource;
            }
            set
            {
                // Assigning DataSource moves the selection to the first item, so the address label
                // is filled at once; the list then shows each URL and SelectedValue yields Value.
                m_nameComboBox.DataSource = value;
                m_nameComboBox.DisplayMember = "URL";
                m_nameComboBox.ValueMember = "Value";
            }
        }
        /// <summary>
        /// Free text shown under the forwarding info line; the caller formats the port list.
        /// </summary>
        public string Ports
        {
            get
            {
                return m_forwardingPorts.Text;
            }
            set
            {
                m_forwardingPorts.Text = value;
            }
        }

        /// <summary>
        /// Runs on every selection change, including the one raised when DataSource is assigned. It
        /// skips the update unless the list is a List&lt;DeviceForComboBox&gt; and the index is valid.
        /// </summary>
        private void OnDeviceChanged(object sender, EventArgs arg)
        {
            ComboBox senderCombo = sender as ComboBox;
            if (senderCombo == null) return;

            if (senderCombo == m_nameComboBox)
            {
                List<DeviceForComboBox> tmpList = senderCombo.DataSource as List<DeviceForComboBox>;
                if (tmpList == null || senderCombo.SelectedIndex < 0 || senderCombo.SelectedIndex >= tmpList.Count) return;
                m_adresValueLabel.Text = tmpList[senderCombo.SelectedIndex].Value;
            }
        }

        /// <summary>
        /// Six rows: a 5 px spacer, the info text, the ports text, name with combo box, address
        /// with its value, and the buttons; column 1 starts at about 36% of the width.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_forwardingInfo = new System.Windows.Forms.Label();
            this.m_forwardingPorts = new System.Windows.Forms.Label();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_adresLabel = new System.Windows.Forms.Label();
            this.m_nameComboBox = new System.Windows.Forms.ComboBox();
            this.m_adresValueLabel = new System.Windows.Forms.Label();
            this.m_splitContainer = new System.Windows.Forms.SplitContainer();
            this.m_okButton = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_cancelButton = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_tableLayoutPanel.SuspendLayout();
            this.m_splitContainer.Panel1.SuspendLayout();
            this.m_splitContainer.Panel2.SuspendLayout();
            this.m_splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.ColumnCount = 2;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 36.25304F));
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 63.74696F));
            this.m_tableLayoutPanel.Controls.Add(this.m_forwardingInfo, 0, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_forwardingPorts, 0, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_nameLabel, 0, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_adresLabel, 0, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_nameComboBox, 1, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_adresValueLabel, 1, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_splitContainer, 1, 5);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(12, 3);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 6;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(484, 168);
            this.m_tableLayoutPanel.TabIndex = 0;
            // 
            // m_forwardingInfo
            // 
            this.m_forwardingInfo.AutoSize = true;
            this.m_tableLayoutPanel.SetColumnSpan(this.m_forwardingInfo, 2);
            this.m_forwardingInfo.Location = new System.Drawing.Point(3, 5);
            this.m_forwardingInfo.Name = "m_forwardingInfo";
            this.m_forwardingInfo.Size = new System.Drawing.Size(0, 13);
            this.m_forwardingInfo.TabIndex = 0;
            // 
            // m_forwardingPorts
            // 
            this.m_forwardingPorts.AutoSize = true;
            this.m_tableLayoutPanel.SetColumnSpan(this.m_forwardingPorts, 2);
            this.m_forwardingPorts.Location = new System.Drawing.Point(3, 35);
            this.m_forwardingPorts.Name = "m_forwardingPorts";
            this.m_forwardingPorts.Size = new System.Drawing.Size(0, 13);
            this.m_forwardingPorts.TabIndex = 1;
            // 
            // m_nameLabel
            // 
            this.m_nameLabel.AutoSize = true;
            this.m_nameLabel.Location = new System.Drawing.Point(3, 65);
            this.m_nameLabel.Name = "m_nameLabel";
            this.m_nameLabel.Size = new System.Drawing.Size(0, 13);
            this.m_nameLabel.TabIndex = 2;
            // 
            // m_adresLabel
            // 
            this.m_adresLabel.AutoSize = true;
            this.m_adresLabel.Location = new System.Drawing.Point(3, 95);
            this.m_adresLabel.Name = "m_adresLabel";
            this.m_adresLabel.Size = new System.Drawing.Size(0, 13);
            this.m_adresLabel.TabIndex = 3;
            // 
            // m_nameComboBox
            // 
            this.m_nameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_nameComboBox.FormattingEnabled = true;
            this.m_nameComboBox.Location = new System.Drawing.Point(178, 68);
            this.m_nameComboBox.Name = "m_nameComboBox";
            this.m_nameComboBox.Size = new System.Drawing.Size(303, 21);
            this.m_nameComboBox.TabIndex = 4;
            this.m_nameComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDeviceChanged);
            // 
            // m_adresValueLabel
            // 
            this.m_adresValueLabel.AutoSize = true;
            this.m_adresValueLabel.Location = new System.Drawing.Point(178, 95);
            this.m_adresValueLabel.Name = "m_adresValueLabel";
            this.m_adresValueLabel.Size = new System.Drawing.Size(0, 13);
            this.m_adresValueLabel.TabIndex = 5;
            // 
            // m_splitContainer
            // 
            this.m_splitContainer.Location = new System.Drawing.Point(178, 128);
            this.m_splitContainer.Name = "m_splitContainer";
            // 
            // m_splitContainer.Panel1
            // 
            this.m_splitContainer.Panel1.Controls.Add(this.m_okButton);
            // 
            // m_splitContainer.Panel2
            // 
            this.m_splitContainer.Panel2.Controls.Add(this.m_cancelButton);
            this.m_splitContainer.Size = new System.Drawing.Size(257, 31);
            this.m_splitContainer.SplitterDistance = 121;
            this.m_splitContainer.TabIndex = 6;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(3, 5);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(115, 23);
            this.m_okButton.TabIndex = 0;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(3, 5);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(126, 23);
            this.m_cancelButton.TabIndex = 0;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // ConfigureRouterDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 174);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureRouterDialog";
            this.BackColor = ColorScheme.DialogBackgroundColor;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel2.ResumeLayout(false);
            this.m_splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public ConfigureRouterDialog()
        {
            // Must run first, because it creates the controls that the following lines fill.
            InitializeComponent();

            this.BackColor = ColorScheme.DialogBackgroundColor;

            m_forwardingInfo.Text = m_forwrdingInfoString;
            m_nameLabel.Text = m_nameString;
            m_adresLabel.Text = m_addressString;
            m_okButton.Text = m_okString;
            m_cancelButton.Text = m_cancelString;

            // The translated title is used both as the form's Name and its caption.
            this.Name = m_windowNameString;
            this.Text = m_windowNameString;
        }
    }

    /// <summary>
    /// One router entry in the combo box. Two entries are equal when URL and Value match. They sort
    /// by IPv4 address, and an entry with an empty IP sorts before one with an IP.
    /// </summary>
    class DeviceForComboBox : IComparable<DeviceForComboBox>
    {
        private string m_value;
        private string m_URL;
        private string m_IP;
        private string m_IPv6;

        /// <summary>
        /// Set only by the five-argument constructor; otherwise it stays null.
        /// </summary>
        private AutodetectItem m_autodetectItem;

        public string IP { set { m_IP = value; } get { return m_IP; } }
        public string IPv6 { set { m_IPv6 = value; } get { return m_IPv6; } }
        public string URL { set { m_URL = value; } get { return m_URL; } }
        public string Value { set { m_value = value; } get { return m_value; } }
        public AutodetectItem AutodetectItem { set { m_autodetectItem = value; } get { return m_autodetectItem; } }

        public DeviceForComboBox(string url, string ip, string ipv6, string value)
        {
            m_value = value;
            m_URL = url;
            m_IP = ip;
            m_IPv6 = ipv6;
        }

        public DeviceForComboBox(string url, string ip, string ipv6, AutodetectItem autodetectItem, string value)
        {
            m_value = value;
            m_URL = url;
            m_IP = ip;
            m_IPv6 = ipv6;
            m_autodetectItem = autodetectItem;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            DeviceForComboBox tmp = obj as DeviceForComboBox;
            if (tmp == null) return false;

            // IP, IPv6 and AutodetectItem play no part in equality.
            return (tmp.URL == URL && tmp.Value == Value);
        }

        public bool Equals(DeviceForComboBox tmp)
        {
            if (tmp == null)
                return false;
            return (tmp.URL == URL && tmp.Value == Value);
        }

        public int CompareTo(DeviceForComboBox dev)
        {
            // Both IP values must be non-null. Two empty IPs compare equal, and an empty IP on the
            // other entry puts this entry after it.
            if (dev.IP.Length == 0) return IP.Length == 0 ? 0 : 1;
            if (IP.Length == 0) return -1;

            string[] tmpSplitedLocal = IP.Split(new Char[] { ':' })[0].Split(new Char[] { '.' });
            if (tmpSplitedLocal.Length != 4) return 0;

            int[] tmpLocalInt = new int[tmpSplitedLocal.Length];
            string[] tmpSplitedReversed = dev.IP.Split(new Char[] { ':' })[0].Split(new Char[] { '.' }); ;
            int[] tmpReversedInt = new int[tmpSplitedReversed.Length];

            if (tmpSplitedLocal.Length != tmpSplitedReversed.Length) //This comparison is base on IP strings from 'IPAddress' class. If ip format is not proper there is no gurantee that comparison will be correct.
                return URL.CompareTo(dev.URL);

            for (int i = 0; i < tmpSplitedLocal.Length; i++)
            {
                // Only the other entry's part is parsed inside the try; a failure there makes the
                // comparison return equal.
                tmpLocalInt[i] = System.Convert.ToInt32(tmpSplitedLocal[i]);
                try
                {
                    tmpReversedInt[i] = System.Convert.ToInt32(tmpSplitedReversed[i]);

                    if (tmpLocalInt[i] > tmpReversedInt[i])
                        return 1;
                    if (tmpLocalInt[i] < tmpReversedInt[i])
                        return -1;
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }
    }//class DeviceForComboBox
}//namespace
