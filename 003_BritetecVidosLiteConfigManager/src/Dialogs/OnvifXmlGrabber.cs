/*
 * A Windows Forms dialog that collects a source folder, a destination folder and an XAddr prefix,
 * and passes them to OnvifToolsShared.GrabXmlFromWiresharkObjects when Start is clicked. One form
 * is cached in a static field and shown through ShowOnvifXmlGrabber. Closing the form by any route
 * raises FormClosed, which calls CloseOnvifXmlGrabber; that disposes the form and clears the
 * field, so the next request builds a fresh one. Folder paths picked through the dialogs are kept
 * in static fields, so a new form starts with the last picked paths. Start is enabled only while
 * both paths are non-empty and differ, and this is rechecked whenever either path's text changes.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

#endregion

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class OnvifXmlGrabber : Form
    {
        #region Singleton

        /// <summary>
        /// The cached form; it is null until Instance is first read, and null again after
        /// CloseOnvifXmlGrabber runs.
        /// </summary>
        private static OnvifXmlGrabber m_instance = null;

        /// <summary>
        /// Singleton pattern: Returns the instance of the OnvifXmlGrabber. If no OnvifXmlGrabber exists yet, a new one will be created.
        /// </summary>
        public static OnvifXmlGrabber Instance
        {
            get
            {
                // A disposed form is never handed out here, because CloseOnvifXmlGrabber sets the
                // field to null after disposing it.
                if (m_instance == null)
                {
                    m_instance = new OnvifXmlGrabber();
                }
                return m_instance;
            }
        }

        #endregion Singleton

        public OnvifXmlGrabber()
        {
            this.InitializeComponent();
            this.BackColor = ColorScheme.DialogBackgroundColor;

            // Restore the paths remembered from an earlier form; setting Text raises TextChanged,
            // whose handlers are already attached by InitializeComponent.
            if (!string.IsNullOrEmpty(m_srcPath))
            {
                this.m_textSourcePath.Text = m_srcPath;
            }
            if (!string.IsNullOrEmpty(m_dstPath))
            {
                this.m_textBoxDestPath.Text = m_dstPath;
            }

            // Needed when neither path was restored, because then no TextChanged event has run to
            // set Start's state.
            this.CheckStartButton();
        }

        /// <summary>
        /// Shows the onvif xml grabber form.
        /// </summary>
        public static void ShowOnvifXmlGrabber()
        {
            // Reading Instance creates the form if none exists; Focus brings an already open form
            // forward.
            Instance.Show();
            Instance.Focus();
        }

        /// <summary>
        /// Closes and disposes the onvif xml grabber form.
        /// </summary>
        public static void CloseOnvifXmlGrabber()
        {
            // Close raises FormClosed, whose handler calls this method again; the flag makes that
            // nested call return at once, so it cannot dispose and clear the instance while this
            // outer call is still using it.
            if (m_closeDialogRunning)
            {
                return;
            }
            if (m_instance == null)
            {
                return;
            }
            m_closeDialogRunning = true;
            m_instance.Close();
            m_instance.Dispose();
            m_instance = null;
            m_closeDialogRunning = false;
        }

        #region Destructor

        /// <summary>
        /// See <see cref="System.Windows.Forms.Form"/> for more details.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container, then lets Form release its controls and
            // handle.
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Destructor

        #region InitializeComponent

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_labelSourcePath;
        private System.Windows.Forms.TextBox m_textSourcePath;
        private Design.IxdalinStyle2018.Button m_buttonSelectSourcePath;
        private System.Windows.Forms.Label m_labelDestPath;
        private System.Windows.Forms.TextBox m_textBoxDestPath;
        private Design.IxdalinStyle2018.Button m_buttonSelectDestPath;
        private System.Windows.Forms.Label m_labelXAddrPrefix;
        private System.Windows.Forms.TextBox m_textBoxXAddrPrefix;
        private Design.IxdalinStyle2018.Button m_buttonStart;
        private Design.IxdalinStyle2018.Button m_buttonClose;

        private void InitializeComponent()
        {
            this.m_labelSourcePath = new System.Windows.Forms.Label();
            this.m_textSourcePath = new System.Windows.Forms.TextBox();
            this.m_buttonSelectSourcePath = new Design.IxdalinStyle2018.Button();
            this.m_labelDestPath = new System.Windows.Forms.Label();
            this.m_textBoxDestPath = new System.Windows.Forms.TextBox();
            this.m_buttonSelectDestPath = new Design.IxdalinStyle2018.Button();
            this.m_labelXAddrPrefix = new System.Windows.Forms.Label();
            this.m_textBoxXAddrPrefix = new System.Windows.Forms.TextBox();
            this.m_buttonStart = new Design.IxdalinStyle2018.Button();
            this.m_buttonClose = new Design.IxdalinStyle2018.Button();
            this.button1 = new Design.IxdalinStyle2018.Button();
            this.SuspendLayout();
            //
            // m_labelSourcePath
            //
            this.m_labelSourcePath.AutoSize = true;
            this.m_labelSourcePath.Location = new System.Drawing.Point(12, 19);
            this.m_labelSourcePath.Name = "m_labelSourcePath";
            this.m_labelSourcePath.Size = new System.Drawing.Size(65, 13);
            this.m_labelSourcePath.TabIndex = 0;
            this.m_labelSourcePath.Text = "Source parh";
            //
            // m_textSourcePath
            //
            this.m_textSourcePath.Location = new System.Drawing.Point(109, 16);
            this.m_textSourcePath.Name = "m_textSourcePath";
            this.m_textSourcePath.Size = new System.Drawing.Size(509, 20);
            this.m_textSourcePath.TabIndex = 1;
            this.m_textSourcePath.TextChanged += new System.EventHandler(this.m_textSourcePath_TextChanged);
            //
            // m_buttonSelectSourcePath
            //
            this.m_buttonSelectSourcePath.Location = new System.Drawing.Point(626, 14);
            this.m_buttonSelectSourcePath.Name = "m_buttonSelectSourcePath";
            this.m_buttonSelectSourcePath.Size = new System.Drawing.Size(75, 23);
            this.m_buttonSelectSourcePath.TabIndex = 2;
            this.m_buttonSelectSourcePath.Text = "Select...";
            this.m_buttonSelectSourcePath.UseVisualStyleBackColor = true;
            this.m_buttonSelectSourcePath.Click += new System.EventHandler(this.m_buttonSelectSourcePath_Click);
            //
            // m_labelDestPath
            //
            this.m_labelDestPath.AutoSize = true;
            this.m_labelDestPath.Location = new System.Drawing.Point(12, 53);
            this.m_labelDestPath.Name = "m_labelDestPath";
            this.m_labelDestPath.Size = new System.Drawing.Size(84, 13);
            this.m_labelDestPath.TabIndex = 3;
            this.m_labelDestPath.Text = "Destination path";
            //
            // m_textBoxDestPath
            //
            this.m_textBoxDestPath.Location = new System.Drawing.Point(109, 50);
            this.m_textBoxDestPath.Name = "m_textBoxDestPath";
            this.m_textBoxDestPath.Size = new System.Drawing.Size(509, 20);
            this.m_textBoxDestPath.TabIndex = 4;
            this.m_textBoxDestPath.TextChanged += new System.EventHandler(this.m_textBoxDestPath_TextChanged);
            //
            // m_buttonSelectDestPath
            //
            this.m_buttonSelectDestPath.Location = new System.Drawing.Point(626, 48);
            this.m_buttonSelectDestPath.Name = "m_buttonSelectDestPath";
            this.m_buttonSelectDestPath.Size = new System.Drawing.Size(75, 23);
            this.m_buttonSelectDestPath.TabIndex = 5;
            this.m_buttonSelectDestPath.Text = "Select...";
            this.m_buttonSelectDestPath.UseVisualStyleBackColor = true;
            this.m_buttonSelectDestPath.Click += new System.EventHandler(this.m_buttonSelectDestPath_Click);
            //
            // m_labelXAddrPrefix
            //
            this.m_labelXAddrPrefix.AutoSize = true;
            this.m_labelXAddrPrefix.Location = new System.Drawing.Point(12, 90);
            this.m_labelXAddrPrefix.Name = "m_labelXAddrPrefix";
            this.m_labelXAddrPrefix.Size = new System.Drawing.Size(62, 13);
            this.m_labelXAddrPrefix.TabIndex = 6;
            this.m_labelXAddrPrefix.Text = "XAddrPrefix";
            //
            // m_textBoxXAddrPrefix
            //
            this.m_textBoxXAddrPrefix.Location = new System.Drawing.Point(109, 83);
            this.m_textBoxXAddrPrefix.Name = "m_textBoxXAddrPrefix";
            this.m_textBoxXAddrPrefix.Size = new System.Drawing.Size(135, 20);
            this.m_textBoxXAddrPrefix.TabIndex = 7;
            this.m_textBoxXAddrPrefix.Text = "onvif_";
            //
            // m_buttonStart
            //
            this.m_buttonStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonStart.Location = new System.Drawing.Point(543, 124);
            this.m_buttonStart.Name = "m_buttonStart";
            this.m_buttonStart.Size = new System.Drawing.Size(75, 23);
            this.m_buttonStart.TabIndex = 8;
            this.m_buttonStart.Text = "Start";
            this.m_buttonStart.UseVisualStyleBackColor = true;
            this.m_buttonStart.Click += new System.EventHandler(this.m_buttonStart_Click);
            //
            // m_buttonClose
            //
            this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonClose.Location = new System.Drawing.Point(626, 124);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
            this.m_buttonClose.TabIndex = 9;
            this.m_buttonClose.Text = "Close";
            this.m_buttonClose.UseVisualStyleBackColor = true;
            this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
            //
            // button1
            //
            this.button1.Location = new System.Drawing.Point(626, 85);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "Help";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            //
            // OnvifXmlGrabber
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(713, 159);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.m_buttonClose);
            this.Controls.Add(this.m_buttonStart);
            this.Controls.Add(this.m_textBoxXAddrPrefix);
            this.Controls.Add(this.m_labelXAddrPrefix);
            this.Controls.Add(this.m_buttonSelectDestPath);
            this.Controls.Add(this.m_textBoxDestPath);
            this.Controls.Add(this.m_labelDestPath);
            this.Controls.Add(this.m_buttonSelectSourcePath);
            this.Controls.Add(this.m_textSourcePath);
            this.Controls.Add(this.m_labelSourcePath);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "OnvifXmlGrabber";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Onvif XML Grabber";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnvifXmlGrabber_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion InitializeComponent

        #region Functions

        /// <summary>
        /// Opens a folder browser dialog open and returns the selected directory path.
        /// </summary>
        /// <returns></returns>
        private string SelectPath()
        {
            // Starts browsing at the first fixed drive's root; if the user cancels, the method
            // returns "", which callers write into the path box.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Select directory:";
            folderBrowserDialog.SelectedPath = this.GetDrivePath();
            DialogResult dialogResult = folderBrowserDialog.ShowDialog();
            if(dialogResult == DialogResult.OK)
            {
                return folderBrowserDialog.SelectedPath;
            }
            return "";
        }

        /// <summary>
        /// Returns the standard windows drive path.
        /// </summary>
        /// <returns></returns>
        private string GetDrivePath()
        {
            // Returns "" when no fixed drive is found, and the folder dialog then opens at its
            // default location.
            DriveInfo driveInfo = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).FirstOrDefault();
            if(driveInfo != null)
            {
                return driveInfo.RootDirectory.FullName;
            }
            return "";
        }

        /// <summary>
        /// Check if input fields are filled with valid content and button start is activated;
        /// </summary>
        private void CheckStartButton()
        {
            // The paths are compared as exact strings, so "C:\a" and "c:\a\" count as different
            // and leave Start enabled.
            this.m_buttonStart.Enabled = !string.IsNullOrEmpty(this.m_textSourcePath.Text) 
                && !string.IsNullOrEmpty(this.m_textBoxDestPath.Text)
                && (this.m_textSourcePath.Text != this.m_textBoxDestPath.Text);
        }

        #endregion Functions

        #region Events

        /// <summary>
        /// Runs for the Close button, the title bar and any other close, so the cached instance is
        /// always released.
        /// </summary>
        private void OnvifXmlGrabber_FormClosed(object sender, FormClosedEventArgs e)
        {
            CloseOnvifXmlGrabber();
        }

        private void m_textSourcePath_TextChanged(object sender, EventArgs e)
        {
            CheckStartButton();
        }

        private void m_textBoxDestPath_TextChanged(object sender, EventArgs e)
        {
            CheckStartButton();
        }

        private void m_buttonSelectSourcePath_Click(object sender, EventArgs e)
        {
            // The result goes into both the text box and the static field, so a cancelled dialog
            // clears the remembered path as well as the shown one.
            m_srcPath = this.m_textSourcePath.Text = this.SelectPath();
        }

        private void m_buttonSelectDestPath_Click(object sender, EventArgs e)
        {
            m_dstPath = this.m_textBoxDestPath.Text = this.SelectPath();
        }

        /// <summary>
        /// The Help button: it shows fixed instructions for exporting HTTP objects from a capture
        /// and feeding them to this dialog.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("If wireshark capture contains multiple devices, create new pcapng file that contains items with desired ip-address only:");
            sb.AppendLine("1. Set filter to desired ip-address.");
            sb.AppendLine("2. Menu 'File' -> 'Export Specified Packets...'. Select 'Packet Range' to 'Displayed'");
            sb.AppendLine("");
            sb.AppendLine("Now, extract the xml content from the capture file:");
            sb.AppendLine("1. Open capture file with wireshark.");
            sb.AppendLine("2. Export objects: Menu 'File' -> 'Export Objects' -> 'http…'");
            sb.AppendLine("Convert exported wireshark objects to xml and copy it to the logfiles repository:");
            sb.AppendLine("1. Start Onvif device emulator and open dialog 'Onvif XML Grabber'");
            sb.AppendLine("2. Set source path in CM to the object path.");
            sb.AppendLine("3. Set output path fo the ODE logfiles repository e.g. '.\\LogfilesRepository\\Logs\\Devices\\<device name>\\'");
            sb.AppendLine("4. Click 'Start' button.");
            sb.AppendLine("5. Add path for the logfiles to the „.\\LogfilesRepository\\Emulator\\Devices\\EmulatorConf.xml“, e.g. '<Emulator port='50911' directory='\\Devices\\<device name>\\operations\\'/>'. Set unused port number.");
            sb.AppendLine("6. Update CM database vdb.xml: ODE toolbar „Create vdb.xml“");
            TopMostMessageBox.Show(sb.ToString(), "Help", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, null);
        }

        private void m_buttonStart_Click(object sender, EventArgs e)
        {
            // Typed text counts as well as picked folders; unlike CheckStartButton, this check
            // does not reject equal paths.
            if (string.IsNullOrEmpty(this.m_textSourcePath.Text)
                || string.IsNullOrEmpty(this.m_textBoxDestPath.Text))
            {
                return;
            }

            // Start stays disabled while the grab runs; the call is synchronous on the UI thread,
            // and the XAddr prefix is passed exactly as typed, even if empty.
            m_buttonStart.Enabled = false;
            OnvifToolsShared.GrabXmlFromWiresharkObjects(this.m_textSourcePath.Text, this.m_textBoxDestPath.Text, this.m_textBoxXAddrPrefix.Text);
            m_buttonStart.Enabled = true;
        }

        private void m_buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion Events

        /// <summary>
        /// Shared by all instances: the re-entry guard for CloseOnvifXmlGrabber and the last paths
        /// picked through the folder dialogs.
        /// </summary>
        private static bool m_closeDialogRunning = false;
        private static string m_srcPath = "";
        private static string m_dstPath = "";
        private Design.IxdalinStyle2018.Button button1;
    }
}
