namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public class KickRemoteDeviceDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #region Private Members
        private System.Windows.Forms.ListBox m_listbox;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_btnSelect;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_btnCancel;
        private CustomTextField m_textField;
        private System.Windows.Forms.Label m_lbl;
        private System.Windows.Forms.TextBox m_txtPass;
        #endregion

        /// <summary>
        /// Gets/sets the password entered by the user into the dialog
        /// </summary>
        public string Password
        {
            get
            {
                return m_txtPass.Text;
            }
            set
            {
                m_txtPass.Text = value;
            }
        }

        /// <summary>
        /// Sets the IP address the dialog will use to indicate the Storage device the password is to be used on
        /// </summary>
        public string TargetIP
        {
            set
            {
                m_lbl.Text = tr("Password 'service'") + " (" + value + ")";
            }
        }

        /// <summary>
        /// Translates the specified string
        /// </summary>
        /// <param name="text">the string to translate</param>
        /// <returns></returns>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("StorageManagement:KickDeviceDialog", text);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="authenticated">True if the user has been authenticated already - shows a password field if False</param>
        public KickRemoteDeviceDialog(bool authenticated)
        {
            InitializeComponent();

            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;

            Text = tr("Reassign Storage Access Rights");
            m_lbl.Text = tr("Password 'service'");
            m_btnCancel.Text = tr("Cancel");
            m_btnSelect.Text = tr("Remove");
            m_textField.Text = tr("Currently only the devices in the list are allowed to access the storage.") + "\n\n" +
                               tr("You can reassign the storage to the device you are configuring by removing a device from the list below.") + "\n\n" +
                               tr("Note: The change will take effect immediately.");
            m_lbl.Visible = m_txtPass.Visible = !authenticated;
        }

        /// <summary>
        /// Populates the list of devices from which the user has to make a selection
        /// </summary>
        /// <param name="ipAddresses"></param>
        public void SetDeviceList(string[] ipAddresses)
        {
            m_listbox.Items.Clear();

            foreach (string ip in ipAddresses)
            {
                m_listbox.Items.Add(ip);
            }

            if (m_listbox.Items.Count > 0)
            {
                m_listbox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns the BVIE the user has selected in the list
        /// </summary>
        /// <returns></returns>
        public string GetSelectedDevice()
        {
            return m_listbox.SelectedItem.ToString();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            m_listbox = new System.Windows.Forms.ListBox();
            m_btnSelect = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_btnCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_textField = new CustomTextField();
            m_lbl = new System.Windows.Forms.Label();
            m_txtPass = new System.Windows.Forms.TextBox();
            SuspendLayout();
            // 
            // m_listbox
            // 
            m_listbox.FormattingEnabled = true;
            m_listbox.Location = new System.Drawing.Point(12, 151);
            m_listbox.Name = "m_listbox";
            m_listbox.Size = new System.Drawing.Size(305, 69);
            m_listbox.TabIndex = 1;
            // 
            // m_btnSelect
            // 
            m_btnSelect.DialogResult = System.Windows.Forms.DialogResult.OK;
            m_btnSelect.Location = new System.Drawing.Point(161, 226);
            m_btnSelect.Name = "m_btnSelect";
            m_btnSelect.Size = new System.Drawing.Size(75, 23);
            m_btnSelect.TabIndex = 2;
            m_btnSelect.Text = "Kick";
            m_btnSelect.UseVisualStyleBackColor = true;
            // 
            // m_btnCancel
            // 
            m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            m_btnCancel.Location = new System.Drawing.Point(242, 226);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new System.Drawing.Size(75, 23);
            m_btnCancel.TabIndex = 3;
            m_btnCancel.Text = "Cancel";
            m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_textField
            // 
            m_textField.Location = new System.Drawing.Point(13, 13);
            m_textField.Name = "m_textField";
            m_textField.Size = new System.Drawing.Size(304, 106);
            m_textField.TabIndex = 4;
            // 
            // m_lbl
            // 
            m_lbl.AutoSize = true;
            m_lbl.Location = new System.Drawing.Point(12, 128);
            m_lbl.Name = "m_lbl";
            m_lbl.Size = new System.Drawing.Size(35, 13);
            m_lbl.TabIndex = 5;
            m_lbl.Text = "label1";
            // 
            // m_txtPass
            // 
            m_txtPass.Location = new System.Drawing.Point(184, 125);
            m_txtPass.Name = "m_txtPass";
            m_txtPass.PasswordChar = '*';
            m_txtPass.Size = new System.Drawing.Size(133, 20);
            m_txtPass.TabIndex = 6;
            // 
            // KickRemoteDeviceDialog
            // 
            AcceptButton = m_btnSelect;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = m_btnCancel;
            ClientSize = new System.Drawing.Size(329, 260);
            Controls.Add(m_txtPass);
            Controls.Add(m_lbl);
            Controls.Add(m_textField);
            Controls.Add(m_btnCancel);
            Controls.Add(m_btnSelect);
            Controls.Add(m_listbox);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "KickRemoteDeviceDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "KickRemoteDeviceDialog";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }

    internal class CustomTextField : System.Windows.Forms.UserControl
    { 
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(Text, System.Windows.Forms.Control.DefaultFont, System.Drawing.Brushes.Black, ClientRectangle);
        }

    }
}
