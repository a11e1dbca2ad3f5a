/*
 * Manages a linked-device panel for one or more target devices. LoadValues starts one
 * value-forwarder read per device, and ValueForwarderDoneRead fills m_deviceValueCollection and
 * the display once every device has answered. The Connect and Disconnect actions run a two-stage
 * save: SaveValues writes protocol, IP address and port, and when the base reports those writes
 * done, CheckSavedValues calls SaveValuesS2 to write bind data. When the bind writes finish, the
 * device manager reloads initial values and LoadValues runs again. Scan runs one HTTP task per
 * device, tracked in m_tasks, and fills the edit dialog from the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  /// <summary>
  /// <para>
  /// Handling of the linked device control.
  /// </para>
  /// </summary>
  public class CmLinkedDevice : DynControlManager<object>
  {
    /// <summary>
    /// Built once by GetClassInfo and shared by every instance.
    /// </summary>
    private static ClassInfo m_classInfo = null;

    /// <summary>
    /// Command numbers used after a read to fetch the cached values from each device; read errors
    /// on the discover command are not counted as failures.
    /// </summary>
    private const ushort CmdLinkedDeviceIpAddress = 0x0D4A;
    private const ushort CmdLinkedDevicePort = 0x0D4B;
    private const ushort CmdLinkedDeviceUser = 0x0D4D;
    private const ushort CmdLinkedDeviceProtocol = 0x0D4E;
    private const ushort CmdLinkedDeviceDiscover = 0x0D52;

    /// <summary>
    /// Each device's progress through the two-stage save; RWError moves a device to StageError.
    /// </summary>
    public enum SaveStageEn
    {
      None = 0,
      Stage_Settings = 1,
      Stage_Bind = 2,
      Stage_Finished = 3,
      StageError = -1
    }

    /// <summary>
    /// Per-device values keyed by IDevice; SavePort is a single port written to every device in
    /// SaveValues.
    /// </summary>
    private class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
    {
      public ushort SavePort { get; set; }

      /// <summary>
      /// True as soon as any device's save has failed; OnValueChanged uses it to choose between the
      /// error overview and the info overview.
      /// </summary>
      public bool ReadWriteError
      {
        get
        {
          foreach (KeyValuePair<IDevice, CmLinkedDevice.ValueCollection> pair in this)
          {
            if (pair.Value.SaveStage == SaveStageEn.StageError)
            {
              return true;
            }
          }
          return false;
        }
      }

      /// <summary>
      /// SavePort is cleared as well, so Reset leaves no port from an earlier save.
      /// </summary>
      public override void Clear()
      {
        base.Clear();
        SavePort = 0;
      }
    }

    /// <summary>
    /// Holds what was read from the device, what a scan found, and what the next save will write;
    /// Protocol starts at 1 and the strings start empty when nothing was read.
    /// </summary>
    private class ValueCollection : ValueCollectionBase
    {
      public string IpAddress { get; set; } = "";
      public ushort Port { get; set; }
      public ushort Protocol { get; set; } = 1;
      public string User { get; set; } = "";
      /// <summary>
      /// LinkedDeviceInfo comes from the read in ProcessReceivedValuesFromValueForwarder;
      /// LinkedDeviceDiscoverInfo comes from an HTTP scan and is used only to prefill and fill in
      /// the edit dialog.
      /// </summary>
      public ConfLinkedDeviceDiscover LinkedDeviceInfo;
      public ConfLinkedDeviceDiscover LinkedDeviceDiscoverInfo;
      public SaveStageEn SaveStage { get; set; }
      public string SaveIpAddress { get; set; } = "";
      public string SaveErrorMessage { get; set; } = "";
      /// <summary>
      /// When null, stage two issues no bind write for this device and marks it Stage_Finished.
      /// </summary>
      public ConfLinkedDeviceBind SaveLinkedDeviceBind;
    }

    /// <summary>
    /// Snapshot of the target devices taken in LoadValues; its count decides when all reads have
    /// arrived.
    /// </summary>
    List<IDevice> m_devices;
    DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
    /// <summary>
    /// One pending scan task per device; entries are removed as tasks finish, so an empty
    /// dictionary means the scan is over.
    /// </summary>
    Dictionary<IDevice, HttpNetworkDataTransferTask> m_tasks = new Dictionary<IDevice, HttpNetworkDataTransferTask>();
    /// <summary>
    /// Number of devices with a valid linked device, which InitGUI uses to choose the info line and
    /// button states.
    /// </summary>
    int m_linkedItemCount;
    bool m_readError;
    
    /// <summary>
    /// Keys for the slave controls looked up by GetSlave and dispatched in OnValueChanged.
    /// </summary>
    public class CIDs
    {
      public const string LinkInfo = "LinkInfo";
      public const string DeviceType = "DeviceType";
      public const string DeviceName = "DeviceName";
      public const string Firmware = "Firmware";
      public const string IpAddress = "IpAddress";
      public const string MACAddress = "MACAddress";
      public const string Connect = "Connect";
      public const string Disconnect = "Disconnect";
      internal const string EditDialog = "EditDialog";
      internal const string EditIpAddress = "EditIpAddress";
      internal const string EditPort = "EditPort";
      internal const string EditUserName = "EditUserName";
      internal const string EditPassword = "EditPassword";
      internal const string EditScan = "EditScan";
      internal const string EditConnect = "EditConnect";
      internal const string EditCancel = "EditCancel";
    }

    public CmLinkedDevice()
    {
      // There is no single underlying control, so a plain object fills m_control.
      m_control = new object();
    }
    private DynDialog m_editDialog;
    public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
    {
      base.DeregisterControl(iDynControl, attibuteName, key);
      // Unhooks only when the dialog being deregistered is the one currently held.
      if (key == CIDs.EditDialog && (object)m_editDialog == iDynControl as DynDialog)
      {
        m_editDialog.DControl.Shown -= EditDialogShown;
        m_editDialog.DControl.FormClosed -= EditDialogClosed;
        m_editDialog = null;
      }
    }
    public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
    {
      base.RegisterControl(iDynControl, attibuteName, key);

      if (key == CIDs.EditDialog)
      {
        m_editDialog = iDynControl as DynDialog;
        // The handlers are removed before they are added, so registering the same dialog twice
        // does not attach them twice.
        m_editDialog.DControl.Shown -= EditDialogShown;
        m_editDialog.DControl.FormClosed -= EditDialogClosed;
        m_editDialog.DControl.Shown += EditDialogShown;
        m_editDialog.DControl.FormClosed += EditDialogClosed;
      }
    }
    protected override void OnValueChanged(IDynControl iDynControl)
    {
      // IsValueChanged is cleared after every key, including keys with no case here.
      switch (GetKey(iDynControl))
      {
        case CIDs.LinkInfo:
          if (m_deviceValueCollection.ReadWriteError)
          {
            ShowErrorDialog();
          }
          else
          {
            ShowInfoDialog();
          }
        break;
        case CIDs.Connect:
          ShowEditDialog();
        break;
        case CIDs.Disconnect:
          Disconnect();
        break;
        case CIDs.EditIpAddress:
          CheckEditConnectControl();
        break;
        case CIDs.EditScan:
          Discover();
        break;
      }
      IsValueChanged = false;
    }
    public override ClassInfo ClassInfo
    {
      get
      {
        return GetClassInfo();
      }
    }
    /// <summary>
    /// Attributes are ignored; the same constructor serves both desktop and web creation.
    /// </summary>
    public static IDynControl CreateDynControl(Attributes a)
    {
      // We do not have any attributes right now
      //
      return new CmLinkedDevice();
    }
    public static IDynControl CreateDynControlParams()
    {
      // We do not have any attributes right now
      //
      return new CmLinkedDevice();
    }
    public static ClassInfo GetClassInfo()
    {
      if (m_classInfo == null)
      {
        m_classInfo = new ClassInfo();
        m_classInfo.SetName("CmLinkedDevice");
        m_classInfo.SetProperties(DCProperties.CoverGroupOnError);

        m_classInfo.createControl = CreateDynControl;
        m_classInfo.createWebControl = CreateDynControl;
      }
      return m_classInfo;
    }
    public override void LoadValues()
    {
      // Without a device list the method returns before Reset, so the previous display stays.
      if(Info.IDynParentControl.IResourceView.Targets.Devices == null)
      {
        return;
      }

      Reset();

      m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

      // Shows a loading state and locks both buttons until InitGUI sets them from the read
      // results.
      SetInfoLineContent(tr("Loading..."), "");
      SetConnectedDevicesControlsVisible(false);
      GetSlave(CIDs.Connect).AlwaysDisabled = true;
      GetSlave(CIDs.Disconnect).AlwaysDisabled = true;

      BeginLoad(1);
      
      // The discover read gets a larger timeout argument than the other four values.
      List<ForwarderValue> valuesToRead = new List<ForwarderValue>()
      {
        new ForwarderValue(OpCode.CONF_LINKED_DEVICE_DISCOVER_READ, 0, 1, 10000),
        new ForwarderValue(OpCode.CONF_LINKED_DEVICE_IP_ADDRESS_READ, 0, 1, 5000),
        new ForwarderValue(OpCode.CONF_LINKED_DEVICE_PORT_READ, 0, 1, 5000),
        new ForwarderValue(OpCode.CONF_LINKED_DEVICE_PROTOCOL_READ, 0, 1, 5000),
        new ForwarderValue(OpCode.CONF_LINKED_DEVICE_USER_READ, 0, 1, 5000)
      };
      foreach (IDevice device in m_devices)
      {
        // No reference to the task is kept; results come back only through ValueForwarderDoneRead,
        // once per device.
        ValueForwarderLoadTask valueForwarderTask = new ValueForwarderLoadTask(this, device, valuesToRead, ValueForwarderDoneRead);
      }
      EndLoad();
    }
    /// <summary>
    /// Stage one of a save. Each device is marked Stage_Settings and gets three writes, with
    /// m_requestCount raised once per write. When the base reports the batch done, OnValuesSaved
    /// leads to CheckSavedValues and from there to SaveValuesS2. An empty collection issues no
    /// writes.
    /// </summary>
    public override void SaveValues()
    {
      BeginSave();
      foreach (KeyValuePair<IDevice, ValueCollection> pair in m_deviceValueCollection)
      {
        pair.Value.SaveStage = SaveStageEn.Stage_Settings;
        m_requestCount++;
        // The protocol is always written as 1, whatever value was read.
        pair.Key.WriteDeviceValue(OpCode.CONF_LINKED_DEVICE_PROTOCOL_WRITE, 0, 1, GetValueOptions());
        m_requestCount++;
        pair.Key.WriteDeviceValue(OpCode.CONF_LINKED_DEVICE_IP_ADDRESS_WRITE, 0, pair.Value.SaveIpAddress, GetValueOptions());
        m_requestCount++;
        // Every device receives the same port from the collection, not its own Port value.
        pair.Key.WriteDeviceValue(OpCode.CONF_LINKED_DEVICE_PORT_WRITE, 0, m_deviceValueCollection.SavePort, GetValueOptions());
      }
      EndSave();
    }
    /// <summary>
    /// Stage two of a save: only devices with bind data get a write, and all others are marked
    /// finished at once.
    /// </summary>
    public void SaveValuesS2()
    {
      bool bindIssued = false;
      BeginSave();

      foreach (KeyValuePair<IDevice, ValueCollection> pair in m_deviceValueCollection)
      {
        if (pair.Value.SaveLinkedDeviceBind != null)
        {
          pair.Value.SaveStage = SaveStageEn.Stage_Bind;
          bindIssued = true;
          m_requestCount++;
          pair.Key.WriteDeviceValue(OpCode.CONF_LINKED_DEVICE_BIND_WRITE, 0, pair.Value.SaveLinkedDeviceBind.ToByteArray(), GetValueOptions());
        }
        else
        {
          pair.Value.SaveStage = SaveStageEn.Stage_Finished;
        }
      }
      EndSave();

      // Called directly when this batch issues no requests at all, for example on
      // disconnect. Then no save-completed callback would ever move the state machine forward.
      if (!bindIssued)
      {
        CheckSavedValues();
      }
    }
    protected override void OnValuesSaved()
    {
      // Callbacks are ignored while the control is frozen.
      if (State == ControlState.Freeze)
      {
        return;
      }

      CheckSavedValues();
    }
    public override void RWError(string id, ValueOptions vo)
    {
      if (State == ControlState.Freeze)
      {
        return;
      }

      ValueCollection vc;
      // Errors for devices without an entry are dropped without changing any stage.
      if (!m_deviceValueCollection.TryGetValue(vo.Device, out vc))
        return;

      vc.SaveStage = SaveStageEn.StageError;
      vc.SaveErrorMessage = vo.ErrorMessage;

      // Re-evaluates the save, so a single failure can end the whole save once no device is still
      // waiting for a bind write.
      CheckSavedValues();
    }

    public override void Reset()
    {
      // Clears all per-device values, including SavePort, and the counters that InitGUI and the
      // read callback depend on.
      base.Reset();
      m_deviceValueCollection.Clear();
      m_linkedItemCount = 0;
      m_readError = false;
    }

    private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
    {
      if (State == ControlState.Freeze)
      {
        return;
      }

      // Counts callbacks, not values; with three devices, the third callback triggers processing.
      ReceivedCount++;

      foreach (KeyValuePair<ushort, ForwarderValue> kv in args.Values)
      {
        // A discover read error alone still lets the values be processed, and that device is then
        // shown without linked-device details.
        if (kv.Value.RcpPlusValueStatus.ReceiveError > 0 && kv.Key != CmdLinkedDeviceDiscover)
        {
          m_readError = true;
        }
      }

      if (ReceivedCount == m_devices.Count)
      {
        bool _readWriteError = false;
        if (m_readError)
        {
          // This sets the control's own ReadWriteError, not the collection's computed property of
          // the same name.
          ReadWriteError = true;
          _readWriteError = true;
        }
        if (_readWriteError)
        {
          SetErrorMessageInGroup(ParentControl);
        }
        else
        {
          ProcessReceivedValuesFromValueForwarder();
        }
      }
    }

    /// <summary>
    /// Creates an entry for each device and copies whichever cached values exist; values that are
    /// missing keep their defaults of an empty string, 0, or protocol 1.
    /// </summary>
    private void ProcessReceivedValuesFromValueForwarder()
    {
      foreach (IDevice device in m_devices)
      {
        ValueCollection vc = m_deviceValueCollection.CreateAddValueCollection(device);
        RcpPlusValue rv = device.GetDeviceValue(CmdLinkedDeviceDiscover);
        if (rv != null)
        {
          vc.LinkedDeviceInfo = new ConfLinkedDeviceDiscover(rv.GetByteArray());
        }

        rv = device.GetDeviceValue(CmdLinkedDeviceIpAddress);
        if (rv != null)
        {
          vc.IpAddress = rv.GetString();
        }
        rv = device.GetDeviceValue(CmdLinkedDevicePort);
        if (rv != null)
        {
          vc.Port = rv.GetUInt16();
        }
        rv = device.GetDeviceValue(CmdLinkedDeviceProtocol);
        if (rv != null)
        {
          vc.Protocol = rv.GetUInt16();
        }
        rv = device.GetDeviceValue(CmdLinkedDeviceUser);
        if (rv != null)
        {
          vc.User = rv.GetString();
        }
      }
      InitGUI();
    }

    /// <summary>
    /// Adds exactly one value per device to each detail control, blank when the device has no valid
    /// linked device, so every control holds one value per device. With three devices and two valid
    /// links the count is 2, which shows the multiple-devices line and disables Connect.
    /// </summary>
    private void InitGUI()
    {
      m_linkedItemCount = 0;
      IDynControl idcDeviceType = GetSlave(CIDs.DeviceType);
      IDynControl idcDeviceName = GetSlave(CIDs.DeviceName);
      IDynControl idcFirmware = GetSlave(CIDs.Firmware);
      IDynControl idcIpAddress = GetSlave(CIDs.IpAddress);
      IDynControl idcMACAddress = GetSlave(CIDs.MACAddress);

      IDynControl idcConnect = GetSlave(CIDs.Connect);
      IDynControl idcDisconnect = GetSlave(CIDs.Disconnect);

      foreach (var values in m_deviceValueCollection.Values)
      {
        bool validDevice = false;
        if (values.LinkedDeviceInfo != null && values.LinkedDeviceInfo.IsValid)
        {
          idcDeviceType.AddValue("", values.LinkedDeviceInfo.FriendlyName);
          idcDeviceName.AddValue("", values.LinkedDeviceInfo.UnitName);
          idcFirmware.AddValue("", VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, values.LinkedDeviceInfo.SwVersion.ToBinAscii(), true, true));
          idcIpAddress.AddValue("", values.LinkedDeviceInfo.IPAddressV4);
          idcMACAddress.AddValue("", values.LinkedDeviceInfo.MacAddress);
          validDevice = true;
          m_linkedItemCount++;
        }

        if (!validDevice)
        {
          idcDeviceType.AddValue("", "");
          idcDeviceName.AddValue("", "");
          idcFirmware.AddValue("", "");
          idcIpAddress.AddValue("", "");
          idcMACAddress.AddValue("", "");
        }
      }

      switch (m_linkedItemCount)
      {
        case 0:
          SetInfoLineContent(tr("Currently no device connected"), "");
          idcConnect.AlwaysDisabled = false;
          idcConnect.SetAttribute("name", tr("Connect"));
          idcDisconnect.AlwaysDisabled = true;
        break;
        case 1:
          SetInfoLineContent(tr("Connected device"), "information", true);
          idcConnect.AlwaysDisabled = false;
          idcConnect.SetAttribute("name", tr("Reconnect"));
          idcDisconnect.AlwaysDisabled = false;
        break;
        default:
          SetInfoLineContent(tr("Multiple devices connected. Click for details."), "information", true);
          idcConnect.AlwaysDisabled = true;
          idcDisconnect.AlwaysDisabled = false;
        break;
      }

      SetConnectedDevicesControlsVisible(m_linkedItemCount > 0);

      SendEventValueReceived();
    }

    /// <summary>
    /// Tallies how many devices are in each stage and decides the next step. Example with three
    /// devices: all three in Stage_Settings starts stage two. One error and two in Stage_Settings
    /// gives 1+2+0=3, so the error is shown. Two in Stage_Bind and one in Stage_Finished gives 3,
    /// so values are reloaded.
    /// </summary>
    private void CheckSavedValues()
    {
      Dictionary<SaveStageEn, int> dict = new Dictionary<SaveStageEn, int>();

      foreach(KeyValuePair<IDevice, ValueCollection> pair in m_deviceValueCollection)
      {
        int count;
        if (dict.TryGetValue(pair.Value.SaveStage, out count))
        {
          dict[pair.Value.SaveStage] = count + 1;
        }
        else
        {
          dict[pair.Value.SaveStage] = 1;
        }
      }

      int stageError;
      int stageSettings;
      int stageBind;
      int stageFinished;

      if(!dict.TryGetValue(SaveStageEn.StageError, out stageError))
      {
        stageError = 0;
      }
      if (!dict.TryGetValue(SaveStageEn.Stage_Settings, out stageSettings))
      {
        stageSettings = 0;
      }
      if (!dict.TryGetValue(SaveStageEn.Stage_Bind, out stageBind))
      {
        stageBind = 0;
      }
      if (!dict.TryGetValue(SaveStageEn.Stage_Finished, out stageFinished))
      {
        stageFinished = 0;
      }
      // An empty collection means nothing was saved, so there is nothing to advance.
      if (dict.Count == 0)
      {
        return;
      }
      // A device still in Stage_Bind keeps this branch from being taken.
      if (stageError > 0 && (stageError + stageSettings + stageFinished) == m_deviceValueCollection.Count)
      {
        SetErrorMessage();
        return;
      }
      if (stageSettings == m_deviceValueCollection.Count)
      {
        SaveValuesS2();
        return;
      }
      if((stageBind + stageFinished) == m_deviceValueCollection.Count)
      {
        // The reload ends in InitialValuesReceivedTask, which calls LoadValues and rebuilds the
        // display from fresh reads.
        DeviceManager.LoadInitialValues(m_devices, LoadInitialValuesMode.All, InitialValuesReceivedTask);
      }
    }

    /// <summary>
    /// Writes an empty address and port 443 to every device. With no bind data, stage two issues no
    /// requests and reaches CheckSavedValues directly from SaveValuesS2.
    /// </summary>
    private void Disconnect()
    {
      m_deviceValueCollection.SavePort = 443;
      foreach(KeyValuePair<IDevice, ValueCollection> pair in m_deviceValueCollection)
      {
        pair.Value.SaveIpAddress = "";
        pair.Value.SaveLinkedDeviceBind = null;
      }
      SaveValues();
    }

    private void Discover()
    {
      // Scan and Connect stay disabled until the scan ends, so a second scan cannot add a device
      // that m_tasks already holds, which Dictionary.Add would reject.
      SetEditInfo(tr("Scanning for device..."), ControlStatus.Disabled);
      GetSlave(CIDs.EditScan).AlwaysDisabled = true;
      GetSlave(CIDs.EditConnect).AlwaysDisabled = true;

      foreach (IDevice d in m_devices)
      {
        if (d != null)
        {
          if (d.RcppDeviceClass?.Client != null)
          {
            // The live-check interval is set to -1 while the device is scanned; OnDiscoverTaskDone
            // sets it back to the configured interval.
            d.RcppDeviceClass.Client.setLiveCheckInterval(-1);
          }
        }

        NetworkDataTransferOptions options = new NetworkDataTransferOptions(TimeSpan.FromMinutes(2));
        options.Mode = NetworkDataTransferOptions.ModeEn.Download;
        options.UseNetClient = true;
        // Reads the discover data over HTTP through the device's rcp.xml interface as an octet
        // value, with a two-minute transfer timeout.
        options.UrlPath = "rcp.xml?command=0x0d50&type=P_OCTET&direction=READ";
        HttpNetworkDataTransferTask httpTask = new HttpNetworkDataTransferTask(options, d, "CONF_LINKED_DEVICE_DISCOVER via HTTP " + d.URL.ID, true);
        m_tasks.Add(d, httpTask);
        httpTask.Tag = d;
        httpTask.operationFinished += OnDiscoverTaskDone;
      }
      // Tasks start only after all of them are registered, so a task that finishes early cannot
      // find m_tasks empty and end the scan too soon.
      m_tasks.Values.ToList().ForEach(task => task.Start());
    }

    private void OnDiscoverTaskDone(string urlID, NetworkDataTransferDialog.StateEn state, object Tag, string error, MemoryStream stream)
    {
      IDevice device = Tag as IDevice;
      if (device == null)
      {
        return;
      }

      if (device.RcppDeviceClass?.Client != null)
      {
        device.RcppDeviceClass.Client.setLiveCheckInterval(Configuration.Instance.LiveCheckingIntervalTime);
      }
      
      HttpNetworkDataTransferTask task;
      // Callbacks for tasks no longer tracked are ignored after the live check is restored.
      if (m_tasks.TryGetValue(device, out task))
      {
        task.operationFinished -= OnDiscoverTaskDone;
        m_tasks.Remove(device);
      }
      else
      {
        return;
      }
      if (state == NetworkDataTransferDialog.StateEn.Error)
      {
        ReadWriteError = true;
        SetEditInfo(tr("Error detecting devices"), ControlStatus.Error);
      }
      else if (state == NetworkDataTransferDialog.StateEn.Done)
      {
        try
        {
          var memoryStream = stream;
          // The reader refuses DTDs and resolves no external resources; a parse or deserialization
          // failure falls into the catch below.
          using (XmlReader reader = XmlReader.Create(memoryStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
          {
            XmlSerializer ser = new XmlSerializer(typeof(RcppCgiResponse), new XmlAttributeOverrides());
            RcppCgiResponse rcpResponse = (RcppCgiResponse)ser.Deserialize(reader);
            byte[] data = rcpResponse.GetContentAsBytes();

            // Creates the device's entry if the initial read never made one.
            ValueCollection vc = m_deviceValueCollection.CreateAddValueCollection(device);
            vc.LinkedDeviceDiscoverInfo = new ConfLinkedDeviceDiscover(data);
          }
        }
        catch (Exception ex)
        {
          ReadWriteError = true;
          SetEditInfo(tr("Error processing device information: ") + ex.Message, ControlStatus.Error);
        }
      }
      // The dialog is filled only after the last task has ended and none of them failed; after an
      // error, the status message stays.
      if (m_tasks.Count == 0 && !ReadWriteError)
      {
        EditDialogScanFinished();
      }
    }

    private void SetInfoLineContent(string text, string icon, bool sendeventonclick = false)
    {
      IDynControl idc = GetSlave(CIDs.LinkInfo);
      idc.SetAttribute("icon", icon);
      idc.Visible = true;
      idc.ValueString = text;
      // Clickable text gets its own color and a hand cursor; with empty text, the color and cursor
      // are left unchanged.
      idc.SetAttribute("sendeventonclick", sendeventonclick.ToString());
      if (!string.IsNullOrEmpty(text))
      {
        idc.SetAttribute("textforecolor", sendeventonclick ? "FF0000FF" : "FF000000");
        idc.SetAttribute("cursor", sendeventonclick ? "hand" : "default");
      }
    }

    private void SetConnectedDevicesControlsVisible(bool visible)
    {
      GetSlave(CIDs.DeviceType).Visible = visible;
      GetSlave(CIDs.DeviceName).Visible = visible;
      GetSlave(CIDs.Firmware).Visible = visible;
      GetSlave(CIDs.IpAddress).Visible = visible;
      GetSlave(CIDs.MACAddress).Visible = visible;
    }

    private void SetErrorMessage()
    {
      // Shows the message of the first failed device only; ShowErrorDialog lists all of them.
      foreach(KeyValuePair<IDevice, ValueCollection> pair in m_deviceValueCollection)
      {
        if (pair.Value.SaveStage == SaveStageEn.StageError)
        {
          SetInfoLineContent(tr("Error:") + " " + pair.Value.SaveErrorMessage, "exclamation", true);
          return;
        }
      }
    }
    /// <summary>
    /// Will be called when task for initial loading of all condition values via device manager has ended.
    /// </summary>
    protected virtual void InitialValuesReceivedTask(bool succeeded)
    {
      // succeeded is not checked, so LoadValues runs even after a failed reload.
      LoadValues();
    }

    private void ShowInfoDialog()
    {
      TreeViewDialog dialog = new TreeViewDialog(false);
      dialog.Width = 1000;
      dialog.Text = tr("Connected devices overview");
      dialog.TreeListView.AddColumnHead("Host device", 25, false, true);
      dialog.TreeListView.AddColumnHead("Device type", 20, false, false);
      dialog.TreeListView.AddColumnHead("Device name", 22, false, false);
      dialog.TreeListView.AddColumnHead("Version", 8, false, false);
      dialog.TreeListView.AddColumnHead("IP address", 10, false, false);
      dialog.TreeListView.AddColumnHead("MAC address", 12, false, false);
      foreach (var pair in m_deviceValueCollection)
      {
        // One row per host device, labeled by name and IP address; the five cells show dashes when
        // no valid linked device was read.
        DBTreeListViewNode node = new DBTreeListViewNode(pair.Key.Name + " (" + pair.Key.URL.IpAddress + ")");
        if (pair.Value.LinkedDeviceInfo != null && pair.Value.LinkedDeviceInfo.IsValid)
        {
          node.AddCell(pair.Value.LinkedDeviceInfo.FriendlyName);
          node.AddCell(pair.Value.LinkedDeviceInfo.UnitName);
          node.AddCell(VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, pair.Value.LinkedDeviceInfo.SwVersion.ToBinAscii(), true, true));
          node.AddCell(pair.Value.LinkedDeviceInfo.IPAddressV4);
          node.AddCell(pair.Value.LinkedDeviceInfo.MacAddress);
        }
        else
        {
          node.AddCell("-");
          node.AddCell("-");
          node.AddCell("-");
          node.AddCell("-");
          node.AddCell("-");
        }
        dialog.TreeListView.AddNode(null, node, true);
      }

      // The dialog is modal, and it is disposed once it closes.
      dialog.ShowDialog();
      dialog.Dispose();
    }

    private void ShowErrorDialog()
    {
      TreeViewDialog dialog = new TreeViewDialog(false);
      dialog.Width = 1000;
      dialog.Text = tr("Error overview");
      dialog.TreeListView.AddColumnHead("Device name", 30, false, true);
      dialog.TreeListView.AddColumnHead("URL", 20, false, false);
      dialog.TreeListView.AddColumnHead("Status", 45, false, false);
      foreach (var pair in m_deviceValueCollection)
      {
        DBTreeListViewNode node = new DBTreeListViewNode(pair.Key.Name);
        node.AddCell(pair.Key.URL.URL);
        // Only devices that failed during a save show an error; devices that failed a read show
        // Ok.
        if(pair.Value.SaveStage == SaveStageEn.StageError)
        {
          node.AddCell(tr("Error: ") + pair.Value.SaveErrorMessage);
        }
        else
        {
          node.AddCell(tr("Ok"));
        }
        dialog.TreeListView.AddNode(null, node, true);
      }

      dialog.ShowDialog();
      dialog.Dispose();
    }

    private void ShowEditDialog()
    {
      if (m_editDialog != null)
      {
        m_editDialog.DControl.StartPosition = FormStartPosition.CenterParent;
        // Nothing is saved unless the dialog returns OK.
        DialogResult result = m_editDialog.Show();
        if (result == DialogResult.OK)
        {
          IDynControl idcIpAddress;
          IDynControl idcPort;
          IDynControl idcUserName;
          IDynControl idcPassword;
          GetEditDialogControls(out idcIpAddress, out idcPort, out idcUserName, out idcPassword);
          foreach (var pair in m_deviceValueCollection)
          {
            // When the devices' addresses differ, the field holds several values, so each device
            // takes the address from its own scan result instead of the shared text.
            if (idcIpAddress.MultipleValue && pair.Value.LinkedDeviceDiscoverInfo != null)
            {
              pair.Value.SaveIpAddress = pair.Value.LinkedDeviceDiscoverInfo.IPAddressV4;
            }
            else
            {
              pair.Value.SaveIpAddress = idcIpAddress.ValueString;
            }
            // Bind data is prepared only for a real address; an empty or all-zero address leaves
            // it null, and that device finishes in stage two without a bind write.
            if (!String.IsNullOrEmpty(pair.Value.SaveIpAddress) && pair.Value.SaveIpAddress != "0.0.0.0")
            {
              pair.Value.SaveLinkedDeviceBind = new ConfLinkedDeviceBind(idcUserName.ValueString, idcPassword.ValueString);
            }
            else
            {
              pair.Value.SaveLinkedDeviceBind = null;
            }
          }
          // The port text is parsed in base 10 and shared by all devices.
          m_deviceValueCollection.SavePort = GuardedConvert.ToUInt16(idcPort.ValueString, 10);
          
          SaveValues();
        }
      }
    }

    private void EditDialogShown(object sender, EventArgs e)
    {
      IDynControl idcIpAddress;
      IDynControl idcPort;
      IDynControl idcUserName;
      IDynControl idcPassword;
      // Resets the fields and expects one value per device; the AddValue calls in the loop supply
      // exactly that.
      GetEditDialogControls(out idcIpAddress, out idcPort, out idcUserName, out idcPassword, true);
      foreach (var pair in m_deviceValueCollection)
      {
        idcIpAddress.AddValue("", pair.Value.IpAddress);
        // A port of 0, meaning nothing was read, is shown as 443.
        if (pair.Value.Port != 0)
        {
          idcPort.AddValue("", pair.Value.Port.ToString());
        }
        else
        {
          idcPort.AddValue("", "443");
        }
        idcUserName.AddValue("", pair.Key.URL.Username);
        idcPassword.AddValue("", "");
      }

      // When the devices' addresses differ they cannot be edited as one, so the field is locked.
      if (idcIpAddress.MultipleValue)
      {
        idcIpAddress.AlwaysDisabled = true;
      }
      CheckEditConnectControl();
    }

    private void EditDialogScanFinished()
    {
      IDynControl idcIpAddress;
      IDynControl idcPort;
      IDynControl idcUserName;
      IDynControl idcPassword;
      GetEditDialogControls(out idcIpAddress, out idcPort, out idcUserName, out idcPassword, true);
      int i = 0;
      foreach (var pair in m_deviceValueCollection)
      {
        if (pair.Value.LinkedDeviceDiscoverInfo != null && pair.Value.LinkedDeviceDiscoverInfo.IsValid)
        {
          idcIpAddress.AddValue("", pair.Value.LinkedDeviceDiscoverInfo.IPAddressV4);
          idcPort.AddValue("", pair.Value.LinkedDeviceDiscoverInfo.HttpsPort.ToString());
          idcUserName.AddValue("", pair.Key.URL.Username);
          idcPassword.AddValue("", "");
          i++;
        }
        else
        {
          idcIpAddress.AddValue("", "0.0.0.0");
          idcPort.AddValue("", "443");
          idcUserName.AddValue("", "");
          idcPassword.AddValue("", "");
        }
      }
      // If any device lacks a result, a warning is shown even though other devices were found.
      if (i != m_deviceValueCollection.Count)
      {
        SetEditInfo(tr("Scan finished. No device found."), ControlStatus.Warning);
      }
      else
      {
        SetEditInfo(tr("Scan finished"), ControlStatus.Disabled);
      }
      GetSlave(CIDs.EditScan).AlwaysDisabled = false;
      CheckEditConnectControl();
    }

    private void EditDialogClosed(object sender, EventArgs e)
    {
    }

    private void GetEditDialogControls(out IDynControl idcIpAddress, out IDynControl idcPort, out IDynControl idcUserName, out IDynControl idcPassword, bool reset = false)
    {
      // With reset, each field is cleared and RequestCount is set to the device count before
      // values are added again.
      idcIpAddress = GetSlave(CIDs.EditIpAddress);
      idcPort = GetSlave(CIDs.EditPort);
      idcUserName = GetSlave(CIDs.EditUserName);
      idcPassword = GetSlave(CIDs.EditPassword);
      if (reset)
      {
        idcIpAddress.Reset();
        idcPort.Reset();
        idcUserName.Reset();
        idcPassword.Reset();
        idcIpAddress.RequestCount = m_deviceValueCollection.Count;
        idcPort.RequestCount = m_deviceValueCollection.Count;
        idcUserName.RequestCount = m_deviceValueCollection.Count;
        idcPassword.RequestCount = m_deviceValueCollection.Count;
      }
    }

    private void SetEditInfo(string text, ControlStatus status)
    {
      // Edit status messages are shown on the IP address field.
      IDynControl controlInfo = GetSlave(CIDs.EditIpAddress);
      controlInfo.SetStatus(status, text, text);
    }

    private void CheckEditConnectControl()
    {
      IDynControl idcIpAddress = GetSlave(CIDs.EditIpAddress);
      IDynControl idcConnect = GetSlave(CIDs.EditConnect);
      // Connect is enabled when the field holds several per-device addresses or one address that
      // is neither empty nor 0.0.0.0.
      if (idcIpAddress.MultipleValue ||
         (!String.IsNullOrEmpty(idcIpAddress.ValueString) && idcIpAddress.ValueString != "0.0.0.0"))
      {
        idcConnect.AlwaysDisabled = false;
      }
      else
      {
        idcConnect.AlwaysDisabled = true;
      }
    }



    private static string tr(string text)
    {
      // Translations are looked up using this class name as context.
      return Translator.Translate("CmLinkedDevice", text);
    }
  }
}
