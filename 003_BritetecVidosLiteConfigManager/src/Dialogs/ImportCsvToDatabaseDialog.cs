/*
 * Imports devices from a CSV file into the root system configuration through a modal form. Browse
 * runs ParseCsvFileDialog and keeps its header, rows and protocol; OK disables itself and calls
 * Start, which turns each row into a CsvDevice and skips duplicates and devices already stored.
 * Start can first remove all devices through an asynchronous SCAddRemoveItems request.
 * WriteDevicesToDatabase then starts one DeviceCreator per device, and their completions, which
 * may arrive on other threads, are marshalled with BeginInvoke before the counters change.
 * m_addDeviceCount, m_addDeviceSucceeded and m_addDeviceFailed drive the status line and decide
 * whether the dialog closes itself or offers Close, while m_formClosing makes late callbacks
 * return early.
 */
namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    using System;
    using System.Collections.Generic;

    using System.ComponentModel;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.SystemConfig;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;
    using Britetec.VidosLite.ConfigManager.Icons;
    using System.Collections.Specialized;
    using Britetec.VidosLite.ConfigManager.Logging;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

    /// <summary>
    /// The ImportCsvToDatabaseDialog class.
    /// </summary>
    public class ImportCsvToDatabaseDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Helper function to translate.
        /// </summary>
        /// <param name="text">String to translate.</param>
        /// <returns>Returns a translated the string.</returns>
        private static string tr(string text)
        {
            // Uses the dialog's own translation context for all user-visible texts.
            return Britetec.Translator.Translate("ImportCsvToDatabaseDialog", text);
        }

        /// <summary>
        /// CSV header.
        /// </summary>
        private CsvHeader m_csvHeader = null;

        /// <summary>
        /// CSV items.
        /// </summary>
        private List<CsvItem> m_csvItems = new List<CsvItem>();

        /// <summary>
        /// Protocol for all devices (empty if protocol in csv is defined).
        /// </summary>
        private string m_deviceProtocol = "";

        /// <summary>
        /// CSV device lists.
        /// </summary>
        private List<CsvDevice> m_csvDevices = new List<CsvDevice>();

        /// <summary>
        /// Devices creation and connection progress count.
        /// </summary>
        private int m_addDeviceCount = 0;

        /// <summary>
        /// Number of successfully added devices.
        /// </summary>
        private int m_addDeviceSucceeded = 0;

        /// <summary>
        /// Number of failed devices.
        /// </summary>
        private int m_addDeviceFailed = 0;

        /// <summary>
        /// Is the form closing.
        /// </summary>
        private bool m_formClosing = false;

        /// <summary>
        /// List of operations that might be executed if the database is first cleared.
        /// </summary>
        private List<SCAddRemoveItems> m_scAddRemoveItems = new List<SCAddRemoveItems>();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Read-only, so it is filled only by Browse; its TextChanged handler enables or disables
        /// OK.
        /// </summary>
        private System.Windows.Forms.TextBox m_textBoxSourceFile;
        private System.Windows.Forms.Label m_labelSourceFile;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonSelectSourceFile;
        /// <summary>
        /// When checked, Start skips the already-in-database check and removes all devices before
        /// writing.
        /// </summary>
        private System.Windows.Forms.CheckBox m_checkBoxClearDatabase;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private StatusStrip m_statusStrip;
        private ToolStripStatusLabel m_toolStripStatusLabel;
        /// <summary>
        /// Its state is passed to each device creator as connectToDevice.
        /// </summary>
        private System.Windows.Forms.CheckBox m_checkBoxAddOnlineDevicesOnly;
        #region Constructor, Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportCsvToDatabaseDialog"/> class.
        /// </summary>
        public ImportCsvToDatabaseDialog()
        {
            // Builds the controls and wires their handlers before the icon and colours are
            // applied.
            InitializeComponent();

            // Icons, colors
            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;
        }

        #endregion

        #region Start, CheckAddStatus

        /// <summary>
        /// Start reading CSV and add devices.
        /// </summary>
        private void Start()
        {
            // Drop devices and counts of an earlier run
            foreach (var oldDevice in m_csvDevices)
            {
                // If Start runs again, devices of the earlier run are detached so their late
                // completions cannot count toward the new totals.
                oldDevice.deviceCreatorFinished -= new CsvDevice.DeviceCreatorFinished(DeviceCreatorFinishedInvoke);
            }
            m_csvDevices.Clear();
            m_addDeviceCount = 0;
            m_addDeviceSucceeded = 0;
            m_addDeviceFailed = 0;

            // Parse CSV items
            StringCollection errors = new StringCollection();
            StringCollection warnings = new StringCollection();
            var databaseConfig = SystemConfigCollection.RootSystemConfig;
            // Maps each device URL to the first line it appeared on, for the duplicate message.
            Dictionary<string, int> urlDictionary = new Dictionary<string, int>();
            foreach (var csvItem in m_csvItems)
            {
                // Parse                
                CsvDevice csvDevice = CsvDevice.Create(m_csvHeader, csvItem, m_deviceProtocol);
                // Create has already shown the error, so the import is abandoned and nothing is
                // removed or written.
                if (csvDevice == null)
                {
                    this.Close();
                    return;
                }

                // Add to device dictionary
                var deviceURL = csvDevice.URL.URL;
                if (urlDictionary.ContainsKey(deviceURL))
                {
                    warnings.Add(string.Format(tr("Multiple appearance of device with URL {0} (csv file: lines {1} and {2})"), csvDevice.URL, urlDictionary[deviceURL], csvItem.LineNumber));
                    continue;
                }

                urlDictionary.Add(deviceURL, csvItem.LineNumber);

                // Device already exists in database
                if (!m_checkBoxClearDatabase.Checked && databaseConfig.GetDeviceByUrlID(csvDevice.URL.ID) != null)
                {
                    // This check runs only when the database is not cleared first; such a row is
                    // reported and left out.
                    errors.Add(string.Format(tr("Device with URL {0} is already in the database (csv file: line {1})."), csvDevice.URL, csvItem.LineNumber));
                    continue;
                }

                // Create device and add to list
                csvDevice.InitDeviceCreator(m_checkBoxAddOnlineDevicesOnly.Checked);
                // The creator is built here but started only in WriteDevicesToDatabase;
                // m_addDeviceCount is the total number of completions awaited.
                csvDevice.deviceCreatorFinished += new CsvDevice.DeviceCreatorFinished(DeviceCreatorFinishedInvoke);
                m_csvDevices.Add(csvDevice);
                m_addDeviceCount++;
            }

            // Present errors if any
            if (warnings.Count > 0)
            {
                // Any duplicate URL aborts the import: the list is shown and the dialog closes
                // before anything is removed or written.
                var messageListDialog = new MsgListDialog(tr("List of errors:"), "", warnings, tr("Error"), MessageBoxButtons.OK);
                messageListDialog.ShowDialog();
                this.Close();
                return;
            }

            // Present warnings if any
            if (errors.Count > 0)
            {
                // Devices already in the database are listed, and the import continues with the
                // remaining rows.
                var messageListDialog = new MsgListDialog(tr("List of warnings:"), "", errors, tr("Warning"), MessageBoxButtons.OK);
                messageListDialog.ShowDialog();
            }

            // Continue
            PrintStatus();

            // No device to add
            if (m_addDeviceCount == 0)
            {
                // With nothing to add, only the button text changes and the dialog stays open.
                m_buttonCancel.Text = tr("Close");
                return;
            }

            // Clear database if requested, otherwise write device directly to database
            if (m_checkBoxClearDatabase.Checked)
            {
                m_toolStripStatusLabel.Text += ", " + tr("Removing all devices...");

                // Removal runs asynchronously and replies through
                // scAddRemoveItemsRemoveDevices_replyInvoke; the request stays in
                // m_scAddRemoveItems while pending, and writing waits for that reply.
                var removeDevices = new SCAddRemoveItems(scAddRemoveItemsRemoveDevices_replyInvoke, databaseConfig,
                    "/system/devices", null);
                m_scAddRemoveItems.Add(removeDevices);

                CmLog.Log(
                    LoggingType.Info,
                    $"{nameof(ImportCsvToDatabaseDialog)}: Remove all devices. Database \"{databaseConfig.ID}\"");

                removeDevices.Start();
                return;
            }
            // Without clearing, devices are written at once to the same configuration used for the
            // checks above.
            WriteDevicesToDatabase(databaseConfig);
        }

        /// <summary>
        /// Show status.
        /// </summary>
        private void PrintStatus()
        {
            // Remaining is derived from the counters; example: 5 devices, 2 added, 1 failed shows
            // 2 remaining.
            m_toolStripStatusLabel.Text = string.Format(tr("Devices added: {0}, adding failed: {1}, remaining to add: {2}"),
                m_addDeviceSucceeded, m_addDeviceFailed, m_addDeviceCount - m_addDeviceSucceeded - m_addDeviceFailed);
        }

        /// <summary>
        /// Check if done.
        /// </summary>
        private void CheckAddStatus()
        {
            PrintStatus();
            // Runs once every device has reported; example: 5 devices with 4 added and 1 failed
            // show "Finished" and a Close button, while 5 of 5 added close the dialog.
            if (m_addDeviceSucceeded + m_addDeviceFailed == m_addDeviceCount)
            {
                if (m_addDeviceSucceeded == m_addDeviceCount)
                {
                    this.Close();
                    return;
                }

                m_toolStripStatusLabel.Text += ", " + tr("Finished");
                m_buttonCancel.Text = tr("Close");
            }
        }


        /// <summary>
        /// Write the current device list to the database.
        /// </summary>
        /// <param name="systemConfig">Database.</param>
        private void WriteDevicesToDatabase(ISystemConfig systemConfig)
        {
            // Create groups dictionary
            var groupCreator = new CsvDeviceGroupConverter(systemConfig, m_csvDevices);
            // The converter runs on the same device list before any creator starts, and each
            // device's Group is copied onto its creator afterwards.
            groupCreator.ConvertDbToDeviceGroups();

            // Add devices and connect to device
            foreach (var csvDevice in m_csvDevices)
            {
                // Add device to csv list
                csvDevice.DeviceCreator.Group = csvDevice.Group;
                // Creation runs asynchronously, and each completion comes back through
                // DeviceCreatorFinishedInvoke.
                csvDevice.DeviceCreator.Start();
            }
        }

        #endregion


        #region Events: DeviceCreatorFinishedInvoke, DeviceCreatorFinished, ScAddRemoveItemsInvoke

        /// <summary>
        /// Delegate for DeviceCreatorFinishedInvoke().
        /// </summary>
        /// <param name="succeeded">Succeeded.</param>
        private delegate void DeviceCreatorFinishedDelegate(bool succeeded);

        /// <summary>
        /// DeviceCreatorFinished event invoke.
        /// </summary>
        /// <param name="succeeded">Succeeded.</param>
        private void DeviceCreatorFinishedInvoke(bool succeeded)
        {
            // Handlers are detached in FormClosing, but a completion may already be under way, so
            // it returns here without touching the form.
            if (m_formClosing)
            {
                return;
            }

            // Form has been created in another thread, need invoke
            this.BeginInvoke(new DeviceCreatorFinishedDelegate(DeviceCreatorFinished), succeeded);
        }

        /// <summary>
        /// Device has been added to database.
        /// </summary>
        /// <param name="succeeded">True if successful.</param>
        private void DeviceCreatorFinished(bool succeeded)
        {
            // Checked again on the UI thread because the queued call can run after closing has
            // begun.
            if (m_formClosing)
            {
                return;
            }

            if (succeeded)
            {
                m_addDeviceSucceeded++;
            }
            else
            {
                m_addDeviceFailed++;
            }

            CheckAddStatus();
        }

        /// <summary>
        /// SerializableCollection instance finished.
        /// </summary>
        /// <param name="source">AddRemoveItems instance.</param>
        /// <param name="success">Success.</param>
        private void scAddRemoveItemsRemoveDevices_replyInvoke(object source, bool success)
        {
            // Calls from any object that is not an SCAddRemoveItems are ignored.
            var instance = source as SCAddRemoveItems;
            if (instance == null)
            {
                return;
            }

            // Remove from list
            lock (m_scAddRemoveItems)
            {
                // Removed under a lock because this callback can run off the UI thread.
                m_scAddRemoveItems.Remove(instance);
            }
            // The request is disposed here; the UI-thread continuation uses only the success flag.
            instance.Dispose();

            // Check if form has been closed
            if (m_formClosing)
            {
                return;
            }

            // Form has been created in another thread, need invoke
            BeginInvoke(new Action<SCAddRemoveItems, bool>(scAddRemoveItemsRemoveDevices_reply), instance, success);
        }

        /// <summary>
        /// SerializableCollection instance finished.
        /// </summary>
        /// <param name="instance">SCAddRemoveItems instance.</param>
        /// <param name="success">Success.</param>
        private void scAddRemoveItemsRemoveDevices_reply(SCAddRemoveItems instance, bool success)
        {
            // Check if form has been closed
            if (m_formClosing)
            {
                return;
            }

            PrintStatus();
            if (success)
            {
                // Fetch database
                var systemConfig = SystemConfigCollection.RootSystemConfig;
                // The root configuration is fetched again after the removal, before the devices
                // are written to it.
                systemConfig.FetchConfig(false);

                // Write devices to database
                WriteDevicesToDatabase(systemConfig);
            }
            else
            {
                // On failure nothing is written, and the status keeps showing every device as
                // remaining.
                m_toolStripStatusLabel.Text += ", " + tr("Error removing devices");
                TopMostMessageBox.Show(tr("An error occurred removing the devices."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_buttonCancel.Text = tr("Close");
            }
        }

        /// <summary>
        /// SerializableCollection instance finished.
        /// </summary>
        /// <param name="instance">SCAddRemoveItems instance.</param>
        /// <param name="success">Success.</param>
        private void scAddRemoveItems_replyInvoke(SCAddRemoveItems instance, bool success)
        {
            // Remove from list
            lock (m_scAddRemoveItems)
            {
                // Same removal and disposal as in the remove-devices reply, under the same lock.
                m_scAddRemoveItems.Remove(instance);
            }
            instance.Dispose();

            // Check if form has been closed
            if (m_formClosing)
            {
                return;
            }

            // Form has been created in another thread, need invoke
            this.BeginInvoke(new Action<SCAddRemoveItems, bool>(scAddRemoveItems_reply), instance, success);
        }

        /// <summary>
        /// SCAddRemoveItems instance finished.
        /// </summary>
        /// <param name="instance">SCAddRemoveItems instance.</param>
        /// <param name="success">Success.</param>
        private void scAddRemoveItems_reply(SCAddRemoveItems instance, bool success)
        {
            // Check if form has been closed
            if (m_formClosing)
            {
                return;
            }

            // No more reserve checks pending?
            if (m_scAddRemoveItems.Count == 0)
            {
                // Once no request is pending, the dialog closes if every device was added;
                // otherwise it shows the counts with "Finished" and a Close button.
                if (m_addDeviceSucceeded == m_addDeviceCount)
                {
                    this.Close();
                    return;
                }

                PrintStatus();
                m_toolStripStatusLabel.Text += ", " + tr("Finished");
                m_buttonCancel.Text = tr("Close");
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Form is closing, clean up.
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">FormClosingEventArgs.</param>
        private void ImportCsvToDatabaseDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set first so every pending callback returns early.
            m_formClosing = true;
            foreach (var csvDevice in m_csvDevices)
            {
                // Detaches from every device of the current run.
                csvDevice.deviceCreatorFinished -= new CsvDevice.DeviceCreatorFinished(DeviceCreatorFinishedInvoke);
            }
        }

        /// <summary>
        /// Select source file button.
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">EventArgs.</param>
        private void m_buttonSelectSourceFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Only .csv files are offered.
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            m_textBoxSourceFile.Text = openFileDialog.FileName;
            // Setting the text raises TextChanged, which enables OK.
            if (string.IsNullOrEmpty(m_textBoxSourceFile.Text))
            {
                return;
            }

            // The previous selection is dropped before parsing, so a cancelled parse leaves no
            // stale data.
            m_csvHeader = null;
            m_csvItems.Clear();
            m_deviceProtocol = "";

            // Open parse dialog
            var parseCsvFileDialog = new ParseCsvFileDialog(m_textBoxSourceFile.Text);
            var result = parseCsvFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                m_csvHeader = parseCsvFileDialog.CsvHeader;
                m_csvItems = parseCsvFileDialog.CsvItems;
                m_deviceProtocol = parseCsvFileDialog.DeviceProtocol;
                return;
            }
            // Clearing the text on cancel disables OK through TextChanged, so Start cannot run
            // without parsed data.
            m_textBoxSourceFile.Text = "";
        }

        /// <summary>
        /// Clear database, import CSV.
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">EventArgs.</param>
        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            // Disabled before Start so a second click cannot begin a parallel import.
            m_buttonOK.Enabled = false;
            Start();
        }

        /// <summary>
        /// Text changed, check if empty.
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">EventArgs.</param>
        private void m_textBoxSourceFile_TextChanged(object sender, EventArgs e)
        {
            // OK is enabled exactly when a file path is shown.
            m_buttonOK.Enabled = m_textBoxSourceFile.Text.Length > 0;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose(), not from the
            // finalizer.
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
            this.m_textBoxSourceFile = new System.Windows.Forms.TextBox();
            this.m_labelSourceFile = new System.Windows.Forms.Label();
            this.m_buttonSelectSourceFile = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_checkBoxClearDatabase = new System.Windows.Forms.CheckBox();
            this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_checkBoxAddOnlineDevicesOnly = new System.Windows.Forms.CheckBox();
            this.m_statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_textBoxSourceFile
            // 
            this.m_textBoxSourceFile.Location = new System.Drawing.Point(15, 37);
            this.m_textBoxSourceFile.Name = "m_textBoxSourceFile";
            this.m_textBoxSourceFile.ReadOnly = true;
            this.m_textBoxSourceFile.Size = new System.Drawing.Size(473, 20);
            this.m_textBoxSourceFile.TabIndex = 0;
            this.m_textBoxSourceFile.TextChanged += new System.EventHandler(this.m_textBoxSourceFile_TextChanged);
            // 
            // m_labelSourceFile
            // 
            this.m_labelSourceFile.AutoSize = true;
            this.m_labelSourceFile.Location = new System.Drawing.Point(12, 19);
            this.m_labelSourceFile.Name = "m_labelSourceFile";
            this.m_labelSourceFile.Size = new System.Drawing.Size(165, 13);
            this.m_labelSourceFile.TabIndex = 1;
            this.m_labelSourceFile.Text = "Select the name of the source file";
            // 
            // m_buttonSelectSourceFile
            // 
            this.m_buttonSelectSourceFile.AdjustSize = false;
            this.m_buttonSelectSourceFile.DefaultChars = -1;
            this.m_buttonSelectSourceFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonSelectSourceFile.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonSelectSourceFile.Label = "Browse";
            this.m_buttonSelectSourceFile.Location = new System.Drawing.Point(505, 35);
            this.m_buttonSelectSourceFile.Name = "m_buttonSelectSourceFile";
            this.m_buttonSelectSourceFile.ReadOnly = false;
            this.m_buttonSelectSourceFile.Size = new System.Drawing.Size(75, 23);
            this.m_buttonSelectSourceFile.TabIndex = 2;
            this.m_buttonSelectSourceFile.Text = "Browse";
            this.m_buttonSelectSourceFile.UseVisualStyleBackColor = false;
            this.m_buttonSelectSourceFile.Click += new System.EventHandler(this.m_buttonSelectSourceFile_Click);
            // 
            // m_checkBoxClearDatabase
            // 
            this.m_checkBoxClearDatabase.AutoSize = true;
            this.m_checkBoxClearDatabase.Location = new System.Drawing.Point(15, 105);
            this.m_checkBoxClearDatabase.Name = "m_checkBoxClearDatabase";
            this.m_checkBoxClearDatabase.Size = new System.Drawing.Size(202, 17);
            this.m_checkBoxClearDatabase.TabIndex = 3;
            this.m_checkBoxClearDatabase.Text = "Empty current database before import";
            this.m_checkBoxClearDatabase.UseVisualStyleBackColor = true;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.AdjustSize = false;
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.DefaultChars = -1;
            this.m_buttonOK.Enabled = false;
            this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonOK.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonOK.Label = "OK";
            this.m_buttonOK.Location = new System.Drawing.Point(422, 94);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.ReadOnly = false;
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 4;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = false;
            this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.AdjustSize = false;
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DefaultChars = -1;
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonCancel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonCancel.Label = "Cancel";
            this.m_buttonCancel.Location = new System.Drawing.Point(503, 94);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.ReadOnly = false;
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 5;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = false;
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripStatusLabel});
            this.m_statusStrip.Location = new System.Drawing.Point(0, 129);
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.Size = new System.Drawing.Size(588, 22);
            this.m_statusStrip.SizingGrip = false;
            this.m_statusStrip.TabIndex = 6;
            this.m_statusStrip.Text = "statusStrip1";
            // 
            // m_toolStripStatusLabel
            // 
            this.m_toolStripStatusLabel.Name = "m_toolStripStatusLabel";
            this.m_toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // m_checkBoxAddOnlineDevicesOnly
            // 
            this.m_checkBoxAddOnlineDevicesOnly.AutoSize = true;
            this.m_checkBoxAddOnlineDevicesOnly.Location = new System.Drawing.Point(15, 76);
            this.m_checkBoxAddOnlineDevicesOnly.Name = "m_checkBoxAddOnlineDevicesOnly";
            this.m_checkBoxAddOnlineDevicesOnly.Size = new System.Drawing.Size(138, 17);
            this.m_checkBoxAddOnlineDevicesOnly.TabIndex = 7;
            this.m_checkBoxAddOnlineDevicesOnly.Text = "Add online devices only";
            this.m_checkBoxAddOnlineDevicesOnly.UseVisualStyleBackColor = true;
            // 
            // ImportCsvToDatabaseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(588, 151);
            this.Controls.Add(this.m_checkBoxAddOnlineDevicesOnly);
            this.Controls.Add(this.m_statusStrip);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_checkBoxClearDatabase);
            this.Controls.Add(this.m_buttonSelectSourceFile);
            this.Controls.Add(this.m_labelSourceFile);
            this.Controls.Add(this.m_textBoxSourceFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportCsvToDatabaseDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import Data";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportCsvToDatabaseDialog_FormClosing);
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
