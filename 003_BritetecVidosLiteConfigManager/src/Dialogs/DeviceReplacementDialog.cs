/*
 * Runs a wizard that moves the backed-up configuration image of one device onto another available
 * device of the same type. Loading the form calls Step1, which works out the old device's hardware
 * code and finds a backup holding an RCT image; Step2 lists candidate devices, Step3 checks the
 * chosen device's hardware and firmware, Step4 transfers the image, and Step5, only for a
 * server-type system config, rewrites the old database entry under a fresh GUID. Fields filled by
 * earlier steps (hardware code, backup data, chosen device) are read by later ones, and
 * m_currentStep tells the Back and Next handlers which step to run. A firmware upload started in
 * Step3 re-enters the wizard through a static event that the constructor subscribes and closing
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using IxdalinStyle = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Icons;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  public class DeviceReplacementDialog : Form
  {
    /// <summary>
    /// Looks up every user-visible string under the "DeviceReplacementDialog" context, so all texts
    /// of this dialog share one translation section.
    /// </summary>
    private static string tr(string text) { return Translator.Translate("DeviceReplacementDialog", text); }

    #region member variables

    IDevice m_deviceOld = null;
    IDevice m_deviceNew = null;

    ISystemConfig m_systemConfig = null;

    DeviceBackupData m_deviceBackupData = null;
    BackupData m_backupData = null;

    /// <summary>
    /// Two-character hardware code of the old device, filled in Step1 and compared with the
    /// replacement's code in Step3; it stays empty when it cannot be determined.
    /// </summary>
    string m_hwVersion = "";

    /// <summary>
    /// Current wizard position; the Back and Next handlers switch on it, so each step method sets
    /// it before the user can press either button.
    /// </summary>
    int m_currentStep = 0;

    private ListView m_listViewDevices;
    private ColumnHeader m_columnHeaderName;
    private ColumnHeader m_columnHeaderIpAddress;
    private ColumnHeader m_columnHeaderMAC;
    private IxdalinStyle.Button m_buttonCancel;
    private Label m_labelHead;
    private IxdalinStyle.Button m_buttonBack;
    private IxdalinStyle.Button m_buttonNext;
    private IxdalinStyle.Button m_buttonFinish;
    private Label m_labelBody;
    private System.ComponentModel.Container components = null;
    #endregion

    /// <summary>
    /// True only when a system config was passed in and it is of server type; Step2 then skips the
    /// per-device config lookup, and a successful transfer in Step4 continues into Step5's database
    /// update.
    /// </summary>
    public bool DbIsVRM
    {
      get { return (m_systemConfig != null && m_systemConfig.Type == SCDBType.Server); }
    }

    #region constructor / destructor

    /// <summary>
    /// The texts are translated even when device is null, but the early return then skips the
    /// Closing and upload-event subscriptions, and Step1 returns at once, so the dialog does
    /// nothing.
    /// </summary>
    public DeviceReplacementDialog(IDevice device, ISystemConfig systemConfig = null)
    {
      InitializeComponent();

      this.Text = tr("Device Replacement Wizard");
      m_columnHeaderName.Text = tr("Name");
      m_columnHeaderIpAddress.Text = tr("IP address");
      m_columnHeaderMAC.Text = tr("MAC");
      m_buttonCancel.Text = tr("Cancel");
      m_buttonBack.Text = tr("< Back");
      m_buttonNext.Text = tr("Next >");
      m_buttonFinish.Text = tr("Finish");

      m_deviceOld = device;
      if (m_deviceOld == null) return;

      m_systemConfig = systemConfig;

      Closing += new CancelEventHandler(this_Closing);

      Text += "  [" + m_deviceOld.TypeStringOEM + ", " + m_deviceOld.URL.ID + "]";
      this.Icon = IconManager.CmIcon;

      BackColor = ColorScheme.DialogBackgroundColor;

      // The event is static, so it holds a reference to this form until this_Closing removes the
      // handler again; without that, a later upload would call Step3 on a closed form.
      FirmwareUploadManager.firmwareUploadDone += FirmwareUploadManager_firmwareUploadDone;
    }

    /// <summary>
    /// Runs the wizard modally and disposes it after it closes; the result of ShowDialog is
    /// discarded.
    /// </summary>
    public static void Show(IDevice device, ISystemConfig systemConfig = null)
    {
      DeviceReplacementDialog dlg = new DeviceReplacementDialog(device, systemConfig);
      dlg.ShowDialog();
      dlg.Dispose();
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #endregion
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_listViewDevices = new System.Windows.Forms.ListView();
      this.m_columnHeaderName = new System.Windows.Forms.ColumnHeader();
      this.m_columnHeaderIpAddress = new System.Windows.Forms.ColumnHeader();
      this.m_columnHeaderMAC = new System.Windows.Forms.ColumnHeader();
      this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.m_labelHead = new System.Windows.Forms.Label();
      this.m_buttonBack = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.m_buttonNext = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.m_buttonFinish = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.m_labelBody = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // m_listViewDevices
      // 
      this.m_listViewDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_listViewDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderName,
            this.m_columnHeaderIpAddress,
            this.m_columnHeaderMAC});
      this.m_listViewDevices.FullRowSelect = true;
      this.m_listViewDevices.HideSelection = false;
      this.m_listViewDevices.Location = new System.Drawing.Point(8, 48);
      this.m_listViewDevices.MultiSelect = false;
      this.m_listViewDevices.Name = "m_listViewDevices";
      this.m_listViewDevices.Size = new System.Drawing.Size(560, 256);
      this.m_listViewDevices.TabIndex = 0;
      this.m_listViewDevices.UseCompatibleStateImageBehavior = false;
      this.m_listViewDevices.View = System.Windows.Forms.View.Details;
      this.m_listViewDevices.SelectedIndexChanged += new System.EventHandler(this.m_listViewDevices_SelectedIndexChanged);
      // 
      // m_columnHeaderName
      // 
      this.m_columnHeaderName.Text = "Name";
      this.m_columnHeaderName.Width = 218;
      // 
      // m_columnHeaderIpAddress
      // 
      this.m_columnHeaderIpAddress.Text = "IP address";
      this.m_columnHeaderIpAddress.Width = 100;
      // 
      // m_columnHeaderMAC
      // 
      this.m_columnHeaderMAC.Text = "MAC";
      this.m_columnHeaderMAC.Width = 133;
      // 
      // m_buttonCancel
      // 
      this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_buttonCancel.Location = new System.Drawing.Point(256, 320);
      this.m_buttonCancel.Name = "m_buttonCancel";
      this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.m_buttonCancel.TabIndex = 2;
      this.m_buttonCancel.Text = "Cancel";
      this.m_buttonCancel.Click += new System.EventHandler(this.m_buttonCancel_Click);
      // 
      // m_labelHead
      // 
      this.m_labelHead.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_labelHead.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_labelHead.Location = new System.Drawing.Point(8, 8);
      this.m_labelHead.Name = "m_labelHead";
      this.m_labelHead.Size = new System.Drawing.Size(560, 32);
      this.m_labelHead.TabIndex = 3;
      this.m_labelHead.Text = "Head";
      // 
      // m_buttonBack
      // 
      this.m_buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonBack.Enabled = false;
      this.m_buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_buttonBack.Location = new System.Drawing.Point(336, 320);
      this.m_buttonBack.Name = "m_buttonBack";
      this.m_buttonBack.Size = new System.Drawing.Size(75, 23);
      this.m_buttonBack.TabIndex = 4;
      this.m_buttonBack.Text = "< Back";
      this.m_buttonBack.Click += new System.EventHandler(this.m_buttonBack_Click);
      // 
      // m_buttonNext
      // 
      this.m_buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonNext.Enabled = false;
      this.m_buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_buttonNext.Location = new System.Drawing.Point(416, 320);
      this.m_buttonNext.Name = "m_buttonNext";
      this.m_buttonNext.Size = new System.Drawing.Size(75, 23);
      this.m_buttonNext.TabIndex = 5;
      this.m_buttonNext.Text = "Next >";
      this.m_buttonNext.Click += new System.EventHandler(this.m_buttonNext_Click);
      // 
      // m_buttonFinish
      // 
      this.m_buttonFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonFinish.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_buttonFinish.Enabled = false;
      this.m_buttonFinish.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_buttonFinish.Location = new System.Drawing.Point(496, 320);
      this.m_buttonFinish.Name = "m_buttonFinish";
      this.m_buttonFinish.Size = new System.Drawing.Size(75, 23);
      this.m_buttonFinish.TabIndex = 6;
      this.m_buttonFinish.Text = "Finish";
      this.m_buttonFinish.Click += new System.EventHandler(this.m_buttonFinish_Click);
      // 
      // m_labelBody
      // 
      this.m_labelBody.Location = new System.Drawing.Point(8, 48);
      this.m_labelBody.Name = "m_labelBody";
      this.m_labelBody.Size = new System.Drawing.Size(560, 256);
      this.m_labelBody.TabIndex = 7;
      this.m_labelBody.Text = "Body";
      // 
      // DeviceReplacementDialog
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(578, 352);
      this.Controls.Add(this.m_labelBody);
      this.Controls.Add(this.m_buttonFinish);
      this.Controls.Add(this.m_buttonNext);
      this.Controls.Add(this.m_buttonBack);
      this.Controls.Add(this.m_labelHead);
      this.Controls.Add(this.m_buttonCancel);
      this.Controls.Add(this.m_listViewDevices);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DeviceReplacementDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Device Replacement Wizard";
      this.Load += new System.EventHandler(this.DeviceReplacementDialog_Load);
      this.ResumeLayout(false);

    }
    #endregion

    #region steps

    void Step1()
    {
      if (m_deviceOld == null) return;

      m_currentStep = 1;

      // Cleared first so that the empty check below catches a failure of either source.
      m_hwVersion = "";
      if (!string.IsNullOrEmpty(m_deviceOld.HWVersion))
      {
        // Takes the two characters starting at index 4 of the device's own hardware version
        // string; when the device reports none, the code comes from its system config entry
        // instead.
        m_hwVersion = m_deviceOld.HWVersion.Substring(4, 2);
      }
      else
      {
        SCDevice oldScDevice = m_systemConfig?.GetDeviceByUrlID(m_deviceOld.URL.ID);
        if (oldScDevice == null) return;
        // Formats the numeric hardware ID as two uppercase hex digits so it can be compared with
        // the string slice, e.g. 31 becomes "1F".
        m_hwVersion = string.Format("{0:X2}", oldScDevice.HardwareID);
      }

      if (string.IsNullOrEmpty(m_hwVersion))
      {
        m_labelHead.Text = tr("Error");
        m_labelBody.Text = tr("Unknown hardware verison.");
        return;
      }
      // The wizard stops here unless a backup exists, holds data for this device, and that data
      // contains an RCT image, which is the file Step4 transfers.
      m_backupData = BaseLineView.SearchForBackup(m_deviceOld);

      if (m_backupData == null || !m_backupData.TryGetByDevice(m_deviceOld, out m_deviceBackupData) || m_deviceBackupData == null || !m_deviceBackupData.HasRCT)
      {
        m_labelHead.Text = tr("Aborted.");
        m_labelBody.Text = "";
        m_buttonBack.Enabled = false;
        m_buttonFinish.Enabled = false;
        return;
      }

      m_labelBody.Hide();
      Step2();
    }

    List<string> GetBackupsForDevice(IDevice device, string hw)
    {
      List<string> backups = new List<string>();
      return backups;
    }


    /// <summary>
    /// Rebuilds the list each time it runs, so coming back from a later step shows the current
    /// state of the devices.
    /// </summary>
    void Step2()
    {
      m_currentStep = 2;
      m_labelHead.Text = tr("Select the device you want to integrate:");
      m_labelBody.Hide();
      m_buttonBack.Enabled = false;

      m_listViewDevices.Items.Clear();

      bool isVRM = DbIsVRM;
      ArrayList tempDeviceList = new ArrayList();

      foreach (IDevice device in DeviceManager.Devices)
      {
        if (device.StatusAvailable == true)
        {
          if (device.Type == m_deviceOld.Type)
          {
            // Candidates must be available, of the old device's type and not managed by VRM; each
            // one is tested on its own by wrapping it in a one-element list.
            tempDeviceList.Clear();
            tempDeviceList.Add(device);
            if (!DeviceTools.DeviceIsManagedByVRM(tempDeviceList))
            {
              // Without a server database, a device qualifies only if some system config already
              // holds an entry with its URL ID.
              if(!isVRM)
              {
                ISystemConfig systemConfig = SystemConfigCollection.GetSystemConfigBySCDeviceUrlID(device.URL.ID);
                if (systemConfig == null || systemConfig.SCDeviceCollection.GetDeviceByUrlID(device.URL.ID) == null) continue;
                systemConfig = null;
              }
              // The URL ID goes in the second column because
              // m_listViewDevices_SelectedIndexChanged reads SubItems[1] to look the chosen device
              // up again.
              ListViewItem item = new ListViewItem(device.Name);
              item.SubItems.Add(device.URL.ID);
              item.SubItems.Add(device.MacAddress);

              m_listViewDevices.Items.Add(item);
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs after Next on the selection step and again each time a firmware upload finishes, so the
    /// checks are repeated against the updated device.
    /// </summary>
    private void Step3() 
    {
      m_currentStep = 3;
      m_buttonNext.Enabled = false;

      // The replacement must report the same two characters at index 4 that Step1 stored; on a
      // mismatch the wizard stops here with Next disabled.
      if (string.IsNullOrEmpty(m_deviceNew.HWVersion) || m_deviceNew.HWVersion.Substring(4, 2) != m_hwVersion )
      {
        // error 
        m_labelBody.Show();
        m_labelHead.Text = tr("Error");
        m_labelBody.Text = tr("The hardware version of the replacement device differs from the configuration file entry.");
        return;
      }

      // A firmware mismatch only warns: No continues to Step4 with the current firmware, while Yes
      // starts an upload and returns, leaving FirmwareUploadManager_firmwareUploadDone to call
      // Step3 again.
      if (m_deviceNew.SWVersion != m_deviceOld.SWVersion)
      {
        // show error and ask upload device 
        m_labelBody.Show();
        m_labelHead.Text = tr("Warning");
        m_labelBody.Text = "";

        DialogResult result = TopMostMessageBox.Show(tr("The firmware version of the replacement device differs from the configuration file entry.") + "\n" +
                                                     tr("Upload to the current firmware may result in incomplete configuration.") + "\n" +
                                                     tr("Do you want to update the firmware first?"),
                                                     tr("Error"),
                                                     MessageBoxButtons.YesNo,
                                                     MessageBoxIcon.Exclamation);

        if (result == DialogResult.Yes)
        {
          m_labelHead.Text = tr("Firmware upload");
          m_labelBody.Text = "";
          FirmwareUploadManager.ShowFirmwareUploadDialog(new IDevice[] { m_deviceNew }, null, true);
          return;
        }
      }

      // next step
      Step4();
    }

    private void Step4()
    {
      m_currentStep = 4;
      m_labelBody.Show();
      m_labelHead.Text = tr("Process device replacement");
      m_labelBody.Text = "";
      m_buttonNext.Enabled = false;

      IEnumerable<IDevice> devices = new List<IDevice> { m_deviceNew };

      // The image path joins the backup directory with the image file name recorded for the old
      // device.
      string rctFile = Path.Combine(m_deviceBackupData.Directory, m_deviceBackupData.RTCImageFile);

      TransferDialog trans = new TransferDialog(devices, rctFile, m_backupData.RtcPassword);
      trans.ShowDialog();
      // OK continues (into Step5 only for a server database), Abort ends with Finish enabled, and
      // Cancel also enables Back so the user can return to Step2 and pick another device.
      if (trans.DialogResult == DialogResult.OK || trans.DialogResult == DialogResult.Abort)
      {
        if (trans.DialogResult == DialogResult.OK)
        {
          // next step
          if (DbIsVRM)
          {
            Step5();
          }
          else
          {
            m_labelHead.Text = tr("Device replacement done.");
            m_buttonBack.Enabled = false;
            m_buttonFinish.Enabled = true;
          }
        }
        else if (trans.DialogResult == DialogResult.Abort)
        {
          m_labelHead.Text = tr("Device replacement aborted.");
          m_buttonBack.Enabled = false;
          m_buttonFinish.Enabled = true;
        }
      }
      else if (trans.DialogResult == DialogResult.Cancel)
      {
        m_labelHead.Text = tr("Device replacement canceled.");
        m_buttonBack.Enabled = true;
        m_buttonFinish.Enabled = true;
      }
      trans.Dispose();
    }

    /// <summary>
    /// Copies the old device's database entry, gives it a fresh GUID, points its url, mac and name
    /// at the new device, adds an alternativeGUID element and stores the result in place of the old
    /// entry.
    /// </summary>
    private void Step5()
    {
      m_currentStep = 4;
      m_labelHead.Text = tr("Update VRM database...");

      if (m_systemConfig == null) return;

      // VRM: Update database
      SCDevice scDevice = m_systemConfig.GetDeviceByUrlID(m_deviceOld.URL.ID);
      if (scDevice == null) return;

      XmlDocument doc = new XmlDocument();
      // Loading the OuterXml string builds a separate document, so the edits below do not change
      // scDevice.CurrentXML before the old entry is deleted.
      doc.LoadXml(scDevice.CurrentXML.OuterXml);

      string newGuid = SystemConfigCollection.CreateDeviceGuid(m_systemConfig);
        
      // The same GUID is written to the device and into the root id attribute, so the device and
      // its database entry match.
      m_deviceNew.WriteDeviceValue(OpCode.DEVICE_INFO_GLOBAL_UUID, 0, newGuid, new ValueOptions());

      // Update data
      foreach (XmlAttribute attribute in doc.DocumentElement.Attributes)
      {
        if (attribute.Name == "id")
        {
          attribute.Value = newGuid;
          break;
        }
      }

      // Gathers existing alternativeGUID id numbers; sorted keys let the next free id be taken as
      // the highest plus one.
      SortedList<int, int> guidEntries = new SortedList<int, int>();
      XmlNode node_device = OnvifTools.GetNode(doc.ChildNodes, "device");
      if (node_device == null) return;

      foreach (XmlNode node in node_device.ChildNodes)
      {
        switch (node.LocalName)
        {
          case "url":
            m_deviceNew.URL.UseUnsafe(url => node.InnerText = url);
            break;

          case "mac":
            node.InnerText = m_deviceNew.MacAddress;
            break;

          case "name":
            node.InnerText = m_deviceNew.Name;
            break;

          case "alternativeGUID":
            string attr = OnvifTools.GetAttribute(node, "id");
            if (!string.IsNullOrEmpty(attr))
            {
              int new_id = GuardedConvert.ToInt32(attr);
              if (!guidEntries.ContainsKey(new_id)) guidEntries.Add(new_id, new_id);
            }
            break;
        }
      }

      int last = 0;
      // Get free guid sub entry
      if (guidEntries.Count > 0) last = guidEntries.Last().Key + 1;

      // ID is index of the Guid List
      List<StringPairObject> attribs = new List<StringPairObject>();
      attribs.Add(new StringPairObject("id", last.ToString()));
      // Appends an alternativeGUID element built from that id and the old entry's ID.
      XmlTools.AppendChildElement(doc, "alternativeGUID", scDevice.ID, attribs);

      if (CmLog.Active.HasFlag(LoggingCategory.Database)) CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Database, doc.OuterXml);

      List<KeyValuePair<IDevice, SCDevice>> devicesList = new List<KeyValuePair<IDevice, SCDevice>> ();

      devicesList.Add(new KeyValuePair<IDevice, SCDevice>(m_deviceOld, scDevice));
      // The old device's entry is removed first, and then the edited XML is written at the path
      // keyed by the new GUID.
      DeviceTools.Delete(devicesList, m_systemConfig, false, false, null);

      m_systemConfig.SetValue("/system/devices/device[@id='" + newGuid + "']", doc.OuterXml);

      m_labelHead.Text = tr("Device replacement done.");
      m_buttonBack.Enabled = false;
      m_buttonFinish.Enabled = true;
    }
    #endregion

    /// <summary>
    /// Offers the file names that carry a version after "_sv" and sets result to the chosen name
    /// only when the user confirms with OK; otherwise result stays null.
    /// </summary>
    public static DialogResult SelectFile(IEnumerable<string> names, out string result, string sw)
    { 
      result = null;

      ListDialog dlg = new ListDialog();
      dlg.Width = 400;
      dlg.LabelText = string.Format(tr("No matching rtc image fies found.\nFirmware version of the device is {0}\nSelect desired version:"), VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, sw, true, true));
      dlg.SelectionMode = SelectionMode.One;

      foreach (string fileName in names)
      { 
        int index = fileName.IndexOf("_sv");
        // The marker must not start the name, and the length test makes sure the eight characters
        // after it exist, e.g. "cfg_sv12345678.rct" has the marker at 3 and length 18 > 14, so
        // "12345678" is shown as the version.
        if (index > 0 && (fileName.Length > index + 11))
        {
          dlg.Add(fileName, VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, fileName.Substring(index + 3, 8), true, true));
        }
      }

      DialogResult res = dlg.ShowDialog();
      if (res == DialogResult.OK)
      {
        result = dlg.SelectedItems.Keys.First().ToString();
      }

      dlg.Dispose();

      return res;
    }

    private void FirmwareUploadManager_firmwareUploadDone()
    {
      Step3();
    }

    private void DeviceReplacementDialog_Load(object sender, EventArgs e)
    {
      Step1();
    }

    private void this_Closing(object sender, CancelEventArgs e)
    {
      FirmwareUploadManager.firmwareUploadDone -= FirmwareUploadManager_firmwareUploadDone;
    }

    /// <summary>
    /// The dialog closes through the DialogResult that InitializeComponent gives this button;
    /// Finish closes the same way.
    /// </summary>
    private void m_buttonCancel_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Back from steps 3 and 4 returns to the selection step; Step5 also leaves the step value at
    /// 4.
    /// </summary>
    private void m_buttonBack_Click(object sender, EventArgs e)
    {
      switch (m_currentStep)
      {
        case 4:
        case 3:
          Step2();
          break;
      }

    }

    /// <summary>
    /// From step 2, Next runs the checks in Step3 for the device picked in the list.
    /// </summary>
    private void m_buttonNext_Click(object sender, EventArgs e)
    {
      switch (m_currentStep)
      {
        case 1:
          Step2();
          break;

        case 2:
          Step3();
          break;
      }
    }

    private void m_buttonFinish_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Next is enabled only while a row is selected and its URL ID resolves to a known device; when
    /// the lookup fails, m_deviceNew becomes null and Next keeps its previous state.
    /// </summary>
    private void m_listViewDevices_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_listViewDevices.SelectedItems == null || m_listViewDevices.SelectedItems.Count == 0)
      {
        m_buttonNext.Enabled = false;
        return;
      }
      m_deviceNew = DeviceManager.GetDeviceByUrlID(m_listViewDevices.SelectedItems[0].SubItems[1].Text);
      if (m_deviceNew != null) m_buttonNext.Enabled = true;
    }
  }
}
