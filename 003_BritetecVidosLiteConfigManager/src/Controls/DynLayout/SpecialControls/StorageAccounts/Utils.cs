    /*
     * Holds two storage-account helpers: FtpEventsArgs, an event argument carrying a path and a
     * directory string, and StorageAccountsNewDirectoryName, a small fixed-size dialog that asks
     * for a folder name and returns it through DirectoryName.
     */
    using System;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts {
    public class FtpEventsArgs : EventArgs {

        private string m_path = "";
        public string Path {
            get { return m_path; }
            set { m_path = value; }
        }

        private string m_directory = "";
        public string Directory {
            get { return m_directory; }
            set { m_directory = value; }
        }

        public FtpEventsArgs(string path, string dir) {
            Directory = dir;
            Path = path;
        }

    }




    public class StorageAccountsNewDirectoryName : Design.IxdalinStyle2018.IxdalinForm {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Returns the text box contents unchanged, which may be empty; RemoteFsBrowser checks it
        /// only for a duplicate sibling name.
        /// </summary>
        public string DirectoryName {
            get { return m_dirName.Text; }
        }

        private string tr(string text) {
            return Translator.Translate("StorageAccountsNewDirectoryName", text);
        }


        public StorageAccountsNewDirectoryName() {
            InitializeComponent();
            // Setting minimum and maximum to the designed size keeps the dialog from being
            // resized.
            this.MinimumSize = this.MaximumSize = this.Size;
            m_infoLabel.Text = tr("Name");
            buttonOK.Text = tr("OK");
            buttonCancel.Text = tr("Cancel");
            // The translated title is stored in Name and reused as the window caption.
            this.Name = tr("New Directory Name");
            this.Text = this.Name;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label m_infoLabel;
        private System.Windows.Forms.TextBox m_dirName;
        private Design.IxdalinStyle2018.Button buttonOK;
        private Design.IxdalinStyle2018.Button buttonCancel;

        /// <summary>
        /// Keys are handled on the text box because the form sets no AcceptButton or CancelButton.
        /// </summary>
        private void OnKeyPress(object sender, KeyPressEventArgs arg) {

            if (arg.KeyChar == 13) { // enter
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            if (arg.KeyChar == 27) { // escape
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        private void InitializeComponent() {
            this.m_infoLabel = new System.Windows.Forms.Label();
            this.m_dirName = new System.Windows.Forms.TextBox();
            this.buttonOK = new Design.IxdalinStyle2018.Button();
            this.buttonCancel = new Design.IxdalinStyle2018.Button();
            this.SuspendLayout();
            this.m_dirName.Focus();
            this.m_dirName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            // 
            // m_infoLabel
            // 
            this.m_infoLabel.AutoSize = true;
            this.m_infoLabel.Location = new System.Drawing.Point(13, 13);
            this.m_infoLabel.Name = "m_infoLabel";
            this.m_infoLabel.Size = new System.Drawing.Size(35, 13);
            this.m_infoLabel.TabIndex = 0;
            this.m_infoLabel.Text = "Folder name:";
            // 
            // m_dirName
            // 
            this.m_dirName.Location = new System.Drawing.Point(13, 40);
            this.m_dirName.Name = "m_dirName";
            this.m_dirName.Size = new System.Drawing.Size(206, 20);
            this.m_dirName.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(16, 73);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(96, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(123, 73);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(96, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // NewDirectoryName
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(234, 108);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.m_dirName);
            this.Controls.Add(this.m_infoLabel);
            this.Name = "New Directory Name";
            this.Text = "New Directory Name";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
