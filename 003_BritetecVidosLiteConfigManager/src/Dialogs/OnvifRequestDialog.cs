/*
 * Sends a typed ONVIF operation to the device behind the resource currently selected in the main
 * view. ShowOnvifRequestDialog creates a single shared modeless instance, and
 * CloseOnvifRequestDialog tears it down. The close step first saves the service index, operation
 * name, aux namespace and window bounds to the application config, and the constructor reads them
 * back. The device is taken from the selected resource's view when the dialog is built and again
 * when Select device is clicked. Sending builds an onvif path from the service and operation, uses
 * the inner XML as the payload, and passes it to the device's ONVIF class to run asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs;

/// <summary>
/// Interface for entering Onvif operation requests.
/// </summary>
public class OnvifRequestDialog : Form
{
  static OnvifRequestDialog m_instance = null;
  /// <summary>
  /// Close raises FormClosing, and that handler calls CloseOnvifRequestDialog again. This flag
  /// makes the nested call return at once, so settings are not written twice and the instance is
  /// not disposed while Close is still running.
  /// </summary>
  static bool m_closeDialogRunning = false;
  private Resources.Devices.IDevice m_device = null;

  private System.ComponentModel.IContainer components = null;
  private Label m_labelService;
  private ComboBox m_comboBoxService;
  private TextBox m_textBoxOperationInnerXML;
  private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonSendRequest;
  private Label m_labelOperation;
  private TextBox m_textBoxOperation;
  private Label m_labelOperationInnerXML;
  private Label m_labelDevice;
  private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonSelectDevice;
  private Label m_labelAuxNamespace;
  private TextBox m_textBoxAuxNamespace;

  public OnvifRequestDialog()
  {
    InitializeComponent();
    BackColor = ColorScheme.DialogBackgroundColor;

    //
    // Create combo box list
    //
    foreach (var service in OnvifServiceCollection.Services.Keys)
      m_comboBoxService.Items.Add(new Britetec.Controls.ComboBoxItem(service.ToString(), service));

    // The service is saved and restored as a position in the combo box, not as a name, so it
    // depends on the order in which the service keys were added above.
    m_comboBoxService.SelectedIndex = GuardedConvert.ToInt32(Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/Service", "0"));
    m_textBoxOperation.Text = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/Operation", "");
    m_textBoxAuxNamespace.Text = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/AuxNamespace", "");
    // When no size is stored, the designer width and height are kept as the defaults.
    Width = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/Width", Width);
    Height = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/Height", Height);
    GetDevice();
  }

  public static void ShowOnvifRequestDialog()
  {
    if (m_instance == null)
      m_instance = new OnvifRequestDialog();

    m_instance.Show();
    m_instance.Focus();
    // The location is restored on every call, including when the instance already existed and is
    // only being brought to the front.
    Config.RestoreDialogLocation("/config/ConfigManager/OnvifRequestDialog", m_instance, 200, 200);
  }

  public static void CloseOnvifRequestDialog()
  {
    if (m_closeDialogRunning)
      return;
    if (m_instance == null) return;
    m_closeDialogRunning = true;

    m_instance.WriteSettings();
    m_instance.Close();
    m_instance.Dispose();
    m_instance = null;
    m_closeDialogRunning = false;
  }
        
  public void WriteSettings()
  {
    // Bounds are saved only in the Normal state, so a minimized or maximized window does not
    // overwrite the stored rectangle.
    if (WindowState == FormWindowState.Normal)
      Config.SetDialogRect("/config/ConfigManager/OnvifRequestDialog", this);

    Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/Service", m_comboBoxService.SelectedIndex.ToString());
    Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/Operation", m_textBoxOperation.Text);
    Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnvifRequestDialog/AuxNamespace", m_textBoxAuxNamespace.Text);
  }

  private void GetDevice()
  {
    var resource = GlobalState.Instance.MainViewResource.GetSelectedResource();
    var view = GlobalState.Instance.MainViewResource.GetIResourceView(resource);
    // Only the first target device is used. If the view is null or has no devices, m_device keeps
    // its earlier value, so clicking Select device does not clear a previous choice.
    if (view != null && view.Targets.Devices.Count() != 0)
      m_device = view.Targets.Devices.First();

    if (m_device != null)
      m_labelDevice.Text = m_device.URL.ID;
    else
      m_labelDevice.Text = "No device selected";
  }

  private void OnvifRequestDialog_FormClosing(object sender, FormClosingEventArgs e)
  {
    CloseOnvifRequestDialog();
  }

  private void m_buttonSendRequest_Click(object sender, EventArgs e)
  {
    // Without a device that exposes an ONVIF class, the click does nothing.
    if (m_device == null || m_device.OnvifDeviceClass == null)
      return;

    List<DeviceValueRequest> paths = new();
    Britetec.Controls.ComboBoxItem service = (Britetec.Controls.ComboBoxItem)m_comboBoxService.SelectedItem;
    VOOnvif vo = new(this, AllPurposeFirst, null);
    vo.EnvelopeAuxNamespace = m_textBoxAuxNamespace.Text;
    // For example, a service whose tag prints as "Device" and the operation "GetDeviceInformation"
    // give the path "onvif:/Device/GetDeviceInformation".
    paths.Add(new DeviceValueRequest($"onvif:/{service.Tag}/{m_textBoxOperation.Text}", m_textBoxOperationInnerXML.Text, vo));
    m_device.OnvifDeviceClass.RequestAsync(paths);
  }

  private void AllPurposeFirst(string id, object val, ValueOptions vo)
  {

  }

  private void m_buttonSelectDevice_Click(object sender, EventArgs e)
  {
    GetDevice();
  }

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
      components.Dispose();

    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    m_labelService = new Label();
    m_comboBoxService = new ComboBox();
    m_textBoxOperationInnerXML = new TextBox();
    m_buttonSendRequest = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
    m_labelOperation = new Label();
    m_textBoxOperation = new TextBox();
    m_labelOperationInnerXML = new Label();
    m_labelDevice = new Label();
    m_buttonSelectDevice = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
    m_labelAuxNamespace = new Label();
    m_textBoxAuxNamespace = new TextBox();
    SuspendLayout();
    // 
    // m_labelService
    // 
    m_labelService.AutoSize = true;
    m_labelService.Location = new System.Drawing.Point(13, 73);
    m_labelService.Name = "m_labelService";
    m_labelService.Size = new System.Drawing.Size(43, 13);
    m_labelService.TabIndex = 0;
    m_labelService.Text = "Service";
    // 
    // m_comboBoxService
    // 
    m_comboBoxService.DropDownStyle = ComboBoxStyle.DropDownList;
    m_comboBoxService.FormattingEnabled = true;
    m_comboBoxService.Location = new System.Drawing.Point(119, 70);
    m_comboBoxService.Name = "m_comboBoxService";
    m_comboBoxService.Size = new System.Drawing.Size(197, 21);
    m_comboBoxService.TabIndex = 1;
    // 
    // m_textBoxOperationInnerXML
    // 
    m_textBoxOperationInnerXML.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    m_textBoxOperationInnerXML.Location = new System.Drawing.Point(15, 198);
    m_textBoxOperationInnerXML.Multiline = true;
    m_textBoxOperationInnerXML.Name = "m_textBoxOperationInnerXML";
    m_textBoxOperationInnerXML.ScrollBars = ScrollBars.Both;
    m_textBoxOperationInnerXML.Size = new System.Drawing.Size(538, 424);
    m_textBoxOperationInnerXML.TabIndex = 2;
    // 
    // m_buttonSendRequest
    // 
    m_buttonSendRequest.Location = new System.Drawing.Point(407, 68);
    m_buttonSendRequest.Name = "m_buttonSendRequest";
    m_buttonSendRequest.Size = new System.Drawing.Size(144, 23);
    m_buttonSendRequest.TabIndex = 3;
    m_buttonSendRequest.Text = "Send request";
    m_buttonSendRequest.UseVisualStyleBackColor = true;
    m_buttonSendRequest.Click += new System.EventHandler(m_buttonSendRequest_Click);
    // 
    // m_labelOperation
    // 
    m_labelOperation.AutoSize = true;
    m_labelOperation.Location = new System.Drawing.Point(13, 108);
    m_labelOperation.Name = "m_labelOperation";
    m_labelOperation.Size = new System.Drawing.Size(53, 13);
    m_labelOperation.TabIndex = 4;
    m_labelOperation.Text = "Operation";
    // 
    // m_textBoxOperation
    // 
    m_textBoxOperation.Location = new System.Drawing.Point(119, 105);
    m_textBoxOperation.Name = "m_textBoxOperation";
    m_textBoxOperation.Size = new System.Drawing.Size(433, 20);
    m_textBoxOperation.TabIndex = 5;
    // 
    // m_labelOperationInnerXML
    // 
    m_labelOperationInnerXML.AutoSize = true;
    m_labelOperationInnerXML.Location = new System.Drawing.Point(12, 173);
    m_labelOperationInnerXML.Name = "m_labelOperationInnerXML";
    m_labelOperationInnerXML.Size = new System.Drawing.Size(104, 13);
    m_labelOperationInnerXML.TabIndex = 6;
    m_labelOperationInnerXML.Text = "Operation inner XML";
    // 
    // m_labelDevice
    // 
    m_labelDevice.AutoSize = true;
    m_labelDevice.Location = new System.Drawing.Point(13, 15);
    m_labelDevice.Name = "m_labelDevice";
    m_labelDevice.Size = new System.Drawing.Size(99, 13);
    m_labelDevice.TabIndex = 7;
    m_labelDevice.Text = "No device selected";
    // 
    // m_buttonSelectDevice
    // 
    m_buttonSelectDevice.Location = new System.Drawing.Point(172, 10);
    m_buttonSelectDevice.Name = "m_buttonSelectDevice";
    m_buttonSelectDevice.Size = new System.Drawing.Size(100, 23);
    m_buttonSelectDevice.TabIndex = 8;
    m_buttonSelectDevice.Text = "Select device";
    m_buttonSelectDevice.UseVisualStyleBackColor = true;
    m_buttonSelectDevice.Click += new System.EventHandler(m_buttonSelectDevice_Click);
    // 
    // m_labelAuxNamespace
    // 
    m_labelAuxNamespace.AutoSize = true;
    m_labelAuxNamespace.Location = new System.Drawing.Point(13, 144);
    m_labelAuxNamespace.Name = "m_labelAuxNamespace";
    m_labelAuxNamespace.Size = new System.Drawing.Size(83, 13);
    m_labelAuxNamespace.TabIndex = 9;
    m_labelAuxNamespace.Text = "Aux namespace";
    // 
    // m_textBoxAuxNamespace
    // 
    m_textBoxAuxNamespace.Location = new System.Drawing.Point(119, 141);
    m_textBoxAuxNamespace.Name = "m_textBoxAuxNamespace";
    m_textBoxAuxNamespace.Size = new System.Drawing.Size(433, 20);
    m_textBoxAuxNamespace.TabIndex = 10;
    // 
    // OnvifRequestDialog
    // 
    AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    AutoScaleMode = AutoScaleMode.Font;
    ClientSize = new System.Drawing.Size(566, 634);
    Controls.Add(m_textBoxAuxNamespace);
    Controls.Add(m_labelAuxNamespace);
    Controls.Add(m_buttonSelectDevice);
    Controls.Add(m_labelDevice);
    Controls.Add(m_labelOperationInnerXML);
    Controls.Add(m_textBoxOperation);
    Controls.Add(m_labelOperation);
    Controls.Add(m_buttonSendRequest);
    Controls.Add(m_textBoxOperationInnerXML);
    Controls.Add(m_comboBoxService);
    Controls.Add(m_labelService);
    MaximizeBox = false;
    Name = "OnvifRequestDialog";
    Text = "Onvif Request";
    FormClosing += new FormClosingEventHandler(OnvifRequestDialog_FormClosing);
    ResumeLayout(false);
    PerformLayout();
  }
}
