/*
 * Drives the recording-encryption setting of a VRM on a dynamic configuration page. Slave controls
 * registered under fixed keys show an enable checkbox, input counts and a per-input status tree,
 * while a RecordingEncryption handler does the actual loading and saving. A load starts from
 * LoadValues, or when the control registered under the VRM address key reaches Loaded, which first
 * checks the current system-config server. Results come back through the handler's completion
 * events, are moved onto the UI thread through Sync and are written into the slaves. In default
 * mode each successful load schedules another one five seconds later that keeps the current
 * checkbox value, and lines mode only puts a summary status on the checkbox.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
   public class VrmEncryption : DynControlManager<object>
   {
      enum ControlMode
      {
         @default,
         lines,
      }
      /// <summary>
      /// Runs the queries and writes against the server and reports back through loadCompleated and
      /// saveCompleated, which the constructor hooks to OnLoadDone and OnSaveDone.
      /// </summary>
      private RecordingEncryption m_valueHandler;

      ControlMode Mode;

      #region DynControlManager Implementation

      /// <summary>
      /// Created on first use and shared by all instances; both factory delegates ignore the
      /// attributes and return a new VrmEncryption.
      /// </summary>
      private static ClassInfo m_classInfo;
      public override ClassInfo ClassInfo => GetClassInfo();

      public static ClassInfo GetClassInfo()
      {
         if (m_classInfo == null)
         {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("vrmencryption");
            m_classInfo.createControl = delegate (Attributes a) { return new VrmEncryption(); };
            m_classInfo.createWebControl = delegate (Attributes a) { return new VrmEncryption(); };
         }
         return m_classInfo;
      }

      /// <summary>
      /// Keys under which slave controls are registered and looked up with GetSlave; the Inputs
      /// slave must be a DynTreeControl for the table to be filled.
      /// </summary>
      const string EncryptionEnabled = "EncryptionEnabled";
      const string SupportedCount = "SupportedCount";
      const string ConfiguredCount = "ConfiguredCount";
      const string Inputs = "Inputs";
      const string Count = "Count";

      /// <summary>
      /// Result of ManagedByBySelectedEncryptionCapableVRM, where the first failing test decides
      /// the value; None means every test passed and is the only value that leads to a load.
      /// </summary>
      enum VRM_Error
      {
         InvalidAddress,
         InvalidSystemConfig,
         InvalidInstnace,
         FirmwareBefore382,
         NotContected,
         None
      }
      /// <summary>
      /// Tree nodes cached by track id, so repeated loads update existing rows instead of adding
      /// duplicates; this class only adds entries.
      /// </summary>
      private Dictionary<uint, CNode> Nodes = new Dictionary<uint, CNode>();
      /// <summary>
      /// Registration key of the address control whose changed event starts OnManagingVrmLoaded.
      /// </summary>
      const string VRM = "StorageManagerAddress";

      public VrmEncryption()
      {
         m_control = new object();
         m_valueHandler = new RecordingEncryption();

            m_valueHandler.loadCompleated += OnLoadDone;
            m_valueHandler.saveCompleated += OnSaveDone;
      }

      /// <summary>
      /// Completion of SetEncryption, which may arrive off the UI thread, so it re-posts itself
      /// through Sync first. A null error means success: the saved event is raised and a non-reload
      /// load follows, which also rewrites the checkbox from the server's global setting. A frozen
      /// control ignores the result.
      /// </summary>
      void OnSaveDone(string error)
      {
         if (Info.IDynParentControl.Sync.InvokeRequired)
         {
            Info.IDynParentControl.Sync.BeginInvoke(new Action<string>(OnSaveDone), new object[] { error });
            return;
         }
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (error == null)
         {
            SendEventValueSaved();
            LoadValues(false);
         }
         else
         {
            RWError(Info.ID, new ValueOptions { ErrorMessage = error });
            ReadWriteError = true;
            SetErrorMessageInGroup(ParentControl);
               
         }
      }

      /// <summary>
      /// Takes the handler's load result on the UI thread. On error the ID gets a read/write error,
      /// and only default mode also flags the surrounding group. On success the slaves are filled,
      /// and in default mode a reload with reload=true is posted five seconds later; since that
      /// reload ends here again, refreshing repeats as long as loads succeed and the control is not
      /// frozen.
      /// </summary>
      private void OnLoadDone(bool reload, string errorMessage, int total, int supported, int configured, int recording, int secureCrecording, IReadOnlyDictionary<uint, RecordingEncryption.CameraInfo> inputs, bool globalEncryption)
      {
         if (Info.IDynParentControl.Sync.InvokeRequired)
         {
            Info.IDynParentControl.Sync.BeginInvoke(new Action(() => OnLoadDone(reload, errorMessage, total, supported, configured, recording, secureCrecording, inputs, globalEncryption)), null);
            return;
         }
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (errorMessage != null)
         {
            RWError(Info.ID, new ValueOptions() { ErrorMessage = errorMessage });
            ReadWriteError = true;
            if (Mode == ControlMode.@default)
            {
               SetErrorMessageInGroup(ParentControl);
            }
            return;
         }

         SendEventValueReceived();
         SetValuesForRegistredControls(reload, total, supported, configured, recording, secureCrecording, inputs, globalEncryption);
         if (Mode == ControlMode.@default)
         {
            // Task.Delay runs the continuation on a pool thread, so LoadValues is posted back
            // through Sync.
            System.Threading.Tasks.Task.Delay(5000).ContinueWith(x => Info.IDynParentControl.Sync.BeginInvoke(new Action<bool>(LoadValues), new object[] { true }));
         }
      }

      /// <summary>
      /// Changes from any slave other than the inputs tree, such as the checkbox, go through the
      /// base handling and then mark the manager as changed.
      /// </summary>
      protected override void OnValueChanged(IDynControl iDynControl)
      {
         // To prevent endless loop                        
         if (iDynControl == GetSlave(Inputs))
         {
            return;
         }

         base.OnValueChanged(iDynControl);

         IsValueChanged = true;
      }

      /// <summary>
      /// Lines mode only reports a received value here, because its data arrives through
      /// OnManagingVrmLoaded; default mode starts a full load from the first target device.
      /// </summary>
      public override void LoadValues()
      {
          if (Mode == ControlMode.lines)
         {
            SendEventValueReceived();
         }
         else
         {
            LoadValues(false);
         }
      }

      /// <summary>
      /// Adds column setup for the inputs tree and a changed subscription for the address control
      /// on top of the base registration.
      /// </summary>
      public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
      {
         base.RegisterControl(iDynControl, attibuteName, key);
            // table configuration
            if (key == Inputs)
            {
                var treeControl = iDynControl.Control as DynTreeControl;

                // The tree needs at least three columns (name, address, status); with fewer it is
                // left as is. Otherwise the first two columns stay fixed, column 1 sorts by IP
                // address and column 2 by StatusSort, descending to start with.
                if (treeControl == null || treeControl.TreeView.Columns.Count < 3)
                {
                    return;
                }

                treeControl.TreeView.FixColumnsCount = 2;
                treeControl.TreeView.Columns[1].SortComparer = new IpAddressAdvTreeComparer(treeControl.TreeView.Columns[1], 1);
                treeControl.TreeView.Columns[2].SortComparer = new StatusSort(treeControl.TreeView.Columns[2]);
                treeControl.TreeView.Columns[2].SortDirection = DevComponents.AdvTree.eSortDirection.Descending;
            }

            // Undone in DeregisterControl under the same key check.
            if (key == VRM)
          {
             iDynControl.changed += OnManagingVrmLoaded;
          }

      }
      public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
      {

         base.DeregisterControl(iDynControl, attibuteName, key);
         if (key == VRM)
          {
             iDynControl.changed -= OnManagingVrmLoaded;
          }
      }
      /// <summary>
      /// Entry point from the address control's changed event; the first attempt is never a retry.
      /// </summary>
      void OnManagingVrmLoaded(IDynControl idc, ControlState oldState)
      {
         OnManagingVrmLoaded(idc, oldState, false);
      }
      /// <summary>
      /// Only the Loaded state of the address control does anything. The checkbox is locked with a
      /// loading status while the server is checked, and a failure replaces that with a warning. A
      /// disconnected server gets one ConnectAsync followed by a second pass with isRetry set, and
      /// if it is still disconnected that pass reports the error; while the connect runs, err stays
      /// null and the loading status remains.
      /// </summary>
      void OnManagingVrmLoaded(IDynControl idc, ControlState oldState, bool isRetry)
      {
         // Marshals to the sender's UI thread; when that Sync is null the code runs on the current
         // thread.
         if (idc.Info.IDynParentControl.Sync != null && idc.Info.IDynParentControl.Sync.InvokeRequired)
         {
            idc.Info.IDynParentControl.Sync.BeginInvoke(new Action(() => OnManagingVrmLoaded(idc, oldState, isRetry)), null);

            return;
         }
         if (idc.State == ControlState.Loaded)
         {
            SetEncryptionStatus(ControlStatus.Locked, tr("Loading..."), string.Empty);
            GetSlave(EncryptionEnabled).Visible = true;

            // Example: a CID containing "Recording/1" gives index 0 and any other CID gives 1,
            // which must match the server's instance in ManagedByBySelectedEncryptionCapableVRM.
            int recordingIndex = idc.Info.AbsoluteCID.Contains("Recording/1") ? 0 : 1;

            string err = null;
            SystemConfigServer server;
            switch (ManagedByBySelectedEncryptionCapableVRM(idc.ValueString, recordingIndex, out server))
            {
               case VRM_Error.InvalidAddress:
                  err = tr("Invalid VRM address used");
                  break;
               case VRM_Error.InvalidSystemConfig:
                  err = tr("VRM can not be resolved");
                  break;
               case VRM_Error.InvalidInstnace:
                  err = tr("Incorrect VRM instance");
                  break;
               case VRM_Error.NotContected:
                  if (!isRetry && server?.ConnectionStatus == SCDBConnectionStatus.Disconnected)
                  {
                     // The continuation runs whatever the connect outcome and re-enters through
                     // the Sync check above.
                     server.ConnectAsync().ContinueWith(s => OnManagingVrmLoaded(idc, oldState, true));
                     break;
                  }
                  err = tr("Connection to VRM not established");
                  break;
               case VRM_Error.FirmwareBefore382:
                  err = tr("VRM version too old");
                  break;
               case VRM_Error.None:
                  // When the device has no initial values yet, they are requested first and the
                  // load waits for initialValuesReceived. The handler removes itself on its first
                  // call, so a later event cannot start a second load, and it loads whatever the
                  // success flag says.
                  if (server.Device.InitialValuesState == Resources.Devices.InitialValuesState.None)
                  {
                     Britetec.VidosLite.ConfigManager.Resources.Devices.Device.InitialValuesReceivedEvent onLoaded = null;
                     onLoaded = (device, success) =>
                     {
                        device.initialValuesReceived -= onLoaded;
                        LoadValues(server, false, Info.IDynParentControl.IResourceView.Targets.Cameras);
                     };
                     server.Device.initialValuesReceived += onLoaded;
                     server.Device.LoadInitialValues(LoadInitialValuesMode.All, null);
                  }
                  else
                  {
                     LoadValues(server, false, Info.IDynParentControl.IResourceView.Targets.Cameras);
                  }
                  break;
            }
            if (err != null)
            {
               SetEncryptionStatus(ControlStatus.Warning, err, null);
            }
         }
      }

      /// <summary>
      /// Checks the VRM and returns the current system-config server through server, which stays
      /// null with InvalidAddress and may be null with InvalidSystemConfig. The address string is
      /// only tested for being empty. Example: a backup server, or one managing SecondaryEncrypted,
      /// has instance 1, so a recordingIndex of 0 gives InvalidInstnace. The version is compared
      /// only once the server is not disconnected.
      /// </summary>
      private VRM_Error ManagedByBySelectedEncryptionCapableVRM(string vrmIP, int recordingIndex, out Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigServer server)
      {
         server = null;
         if (String.IsNullOrEmpty(vrmIP))
         {
            return VRM_Error.InvalidAddress;
         }

         server = Info.IDynParentControl.IResourceView.CurrentISystemConfig as Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigServer;
         if (server == null || server.Device == null)
         {
            return VRM_Error.InvalidSystemConfig;
         }

         int vrmRecordingIndex = server.IsBackupServer || server.ManagedRecordingInstance == ManagedRecordingInstance.SecondaryEncrypted ? 1 : 0;
         if (recordingIndex != vrmRecordingIndex)
         {
            return VRM_Error.InvalidInstnace;
         }
         if (server.ConnectionStatus == SCDBConnectionStatus.Disconnected)
         {
            return VRM_Error.NotContected;
         }

         // SWVersionInt below 898 is reported as FirmwareBefore382.
         if (server.Device.SWVersionInt < 898)
         {
            return VRM_Error.FirmwareBefore382;
         }
         return VRM_Error.None;
      }

      /// <summary>
      /// Any status other than Default also disables the checkbox, so Locked and Warning keep it
      /// read-only until a Default status or the lines-mode path in SetValuesForRegistredControls
      /// enables it again.
      /// </summary>
      private void SetEncryptionStatus(ControlStatus status, string message, string tooltip)
      {
         if (Info.IDynParentControl.Sync.InvokeRequired)
         {
            Info.IDynParentControl.Sync.BeginInvoke(new Action<ControlStatus, string, string>(SetEncryptionStatus), new object[] { status, message, tooltip });
            return;
         }

         IDynControl iDynControl = GetSlave(EncryptionEnabled);

         iDynControl.AlwaysDisabled = status != ControlStatus.Default;
         iDynControl.SetStatus(status, message, tooltip);
      }

      /// <summary>
      /// Resolves the server from the first target device's URL, and with no device reports the
      /// connection error without loading. A URL that does not resolve to a SystemConfigServer
      /// passes null on, where the same error is raised after the state has gone to Loading.
      /// </summary>
      private void LoadValues(bool reload = false)
      {
         var device = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
         if (device == null)
         {
            RWError(Info.ID, new ValueOptions { ErrorMessage = m_valueHandler.DBConnectionError });
            return;
         }

         var sc = ((SystemConfigCollection.GetByURL(device.URL) as SystemConfigServer));
         LoadValues(sc, reload);
      }

      /// <summary>
      /// Shared load path for polling and for the address-driven load. Reset(reload) clears the
      /// handler and the slaves, then the state goes to Loading before the handler starts, and the
      /// result comes back through OnLoadDone. cameras is only passed on: the address path supplies
      /// the target cameras and the default path none.
      /// </summary>
      private void LoadValues(Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigServer server, bool reload = false, IEnumerable<Resources.Devices.ISubDevice> cameras = null)
      {
         if (Info.IDynParentControl.Sync.InvokeRequired)
         {
            Info.IDynParentControl.Sync.BeginInvoke(new Action<Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigServer, bool, List<Resources.Devices.ISubDevice>>(LoadValues), new object[] { server, reload, cameras });
            return;
         }

            if (State == ControlState.Freeze)
            {
                return;
            }
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
         {
            return;
         }
         Reset(reload);
         SetState(ControlState.Loading);

         if (server == null)
         {
            RWError(Info.ID, new ValueOptions { ErrorMessage = m_valueHandler.DBConnectionError });
            return;
         }
         m_valueHandler.LoadValues(reload, server, cameras);
      }

      /// <summary>
      /// The checkbox counts as enabled only when its text equals bool.TrueString, so any other
      /// text means disable; the last argument is true only in default mode, and the result arrives
      /// in OnSaveDone.
      /// </summary>
      public override void SaveValues()
      {
            if (State == ControlState.Freeze)
            {
                return;
            }
            SetState(ControlState.Saving);
         m_valueHandler.SetEncryption(this, GetSlave(EncryptionEnabled).ValueString == bool.TrueString, Mode == ControlMode.@default);

      }

      public override void Reset()
      {
         Reset(false);
      }
      /// <summary>
      /// With reload set, the checkbox is taken out of the registered-control map while base.Reset
      /// runs and put back afterwards, so base.Reset cannot reach it through that map;
      /// SetValuesForRegistredControls also skips the checkbox on reload, so polling keeps the
      /// current checkbox value.
      /// </summary>
      public void Reset(bool reload)
      {
         m_valueHandler.Reset();
         ReceivedCount = 0;
         IDynControl iDynControl = null;
         if (reload)
         {
            m_registeredControlsByKey.TryRemove(EncryptionEnabled, out iDynControl);
         }
         base.Reset();
         if (reload && iDynControl != null)
         {
            m_registeredControlsByKey.TryAdd(EncryptionEnabled, iDynControl);
         }
      }
      #endregion

      /// <summary>
      /// Looks the text up under the "VrmEncryption" context; placeholders such as {0} are filled
      /// in after translation.
      /// </summary>
      internal static string tr(string text)
      {
         return Translator.Translate("VrmEncryption", text);
      }

      private string GetCamerName(uint trackID)
      {
         var device = Info.IDynParentControl.IResourceView.Targets.Devices.First();
         if (device != null)
         {
            var sc = SystemConfigCollection.Get(device.URL.ID);
            if (sc != null)
            {
               foreach (var scd in sc.SCDeviceCollection.Elements)
               {
                  if (scd != null)
                  {
                     foreach (var cam in scd.Elements.Where(c => c != null && c.TrackID == trackID))
                     {
                        var devName = scd.Name;
                        if (string.IsNullOrEmpty(devName))
                        {
                           devName = scd.URL.URL;
                        }
                        string camName = cam.Name;
                        if (devName == camName)
                        {
                           return devName;
                        }
                        if (string.IsNullOrEmpty(camName))
                        {
                           camName = $"Line {cam.ID}";
                        }
                        return $"{devName} [{camName}]";
                     }
                  }
               }
            }
         }
         return String.Format(tr("Input {0}"), trackID);
      }

      /// <summary>
      /// Writes a load result into the slaves and is ignored unless the state is Loaded.
      /// </summary>
      private void SetValuesForRegistredControls(bool reload, int total, int supported, int configured, int recording, int secureRecording, IReadOnlyDictionary<uint, RecordingEncryption.CameraInfo> inputs, bool globalEncryption)
      {
            if (State != ControlState.Loaded)
            {
                return;
            }

            // set slave Controls
            if (Mode == ControlMode.@default)
         {
            SuspendLayout();
            // On reload the checkbox keeps its current value, so an unsaved change survives the
            // polling; only a first load copies the global setting.
            if (!reload)
            {
               GetSlave(EncryptionEnabled).ValueString = globalEncryption.ToString();
            }
            GetSlave(Count).ValueString = total.ToString();
            GetSlave(SupportedCount).ValueString = supported.ToString();
            GetSlave(ConfiguredCount).ValueString = configured.ToString();

            var iDynControlCameras = GetSlave(Inputs).Control as DynTreeControl;
            if (iDynControlCameras != null)
            {
               foreach (var kv in inputs)
               {
                  var enc = kv.Value.EncryptionState;
                  CNode child;
                  bool updateNode = true;
                  // A missing or null cache entry creates a node labelled with the reported name,
                  // or with GetCamerName when that is empty, and keyed by the track id text;
                  // existing nodes are updated in place.
                  if (!Nodes.TryGetValue(kv.Key, out child) || child == null)
                  {
                     updateNode = false;
                     child = new CNode((string.IsNullOrEmpty(kv.Value.Name)) ? GetCamerName(kv.Key) : kv.Value.Name, kv.Key.ToString());
                     Nodes[kv.Key] = child;
                  }
                  // SetStyle and StatusSort read this encryption state back from Tag.
                  child.Tag = enc;
                  child.AddColumn(1, kv.Value.IP);
                  child.AddColumn(2, enc.Message);

                  if (!updateNode)
                  {
                     iDynControlCameras.AddNode(child);
                  }
                  else
                  {
                     iDynControlCameras.Update(child);
                  }

               }
                  // Re-sorts by status when no sort column is set or status is already the sort
                  // column, so a sort the user chose on another column is kept.
                  if (iDynControlCameras.TreeView.SortColumnIndex == -1 || iDynControlCameras.TreeView.SortColumnIndex == 2)
                  {
                      // Sort the entries by status
                      iDynControlCameras.TreeView.SortNodes(iDynControlCameras.TreeView.Columns[2], iDynControlCameras.TreeView.Nodes, true);
                  }
                  SetCellStyles();
            }
            ResumeLayout();
         }

         // set status for main control
         if (Mode == ControlMode.lines)
         {
            // Example: total 4 and configured 2 gives True with MultipleValue; supported 3 gives
            // the tooltip "Encryption not supported by 1 input". Unsupported inputs take
            // precedence, and only when all are supported is recording compared, so recording 3
            // with secureRecording 1 reports 2.
            IDynControl dynControl = GetSlave(EncryptionEnabled);
            dynControl.ValueString = (configured != 0).ToString();
            if (configured != 0 && total != configured)
            {
               dynControl.MultipleValue = true;
            }
            string tooltip = String.Empty;
            if (supported != total)
            {
               var failed = total - supported;
               if (failed == 1)
               {
                  tooltip = tr("Encryption not supported by 1 input");
               }
               else
               {
                  tooltip = String.Format(tr("Encryption not supported by {0} inputs"), failed);
               }
            }
            else if (configured > 0 && recording != secureRecording)
            {
               if (tooltip.Length > 0)
               {
                  tooltip += "\r\n";
               }
               var failed = recording - secureRecording;
               tooltip += String.Format(tr("Recording not encrypted for {0} of recording inputs"), failed);
            }

            // Clears the disabled flag set by the Locked status from OnManagingVrmLoaded.
            dynControl.AlwaysDisabled = false;
            if (!String.IsNullOrEmpty(tooltip))
            {
               dynControl.SetStatus(ControlStatus.Warning, tr("Inconsistent state"), tooltip);
            }
            else
            {
               dynControl.SetStatus(ControlStatus.Default, null, null);
            }
         }
      }

      /// <summary>
      /// Styles each top-level node of the inputs tree; without a tree control nothing happens.
      /// </summary>
      private void SetCellStyles()
      {
         var control = GetSlave(Inputs).Control as DynTreeControl;
         if (control == null)
         {
            return;
         }
         foreach (DBTreeListViewNode node in control.TreeView.Nodes)
         {
            SetStyle(node);
         }
      }

      /// <summary>
      /// Reads the EncryptionState stored in the CNode's Tag and styles the status cell in column
      /// 2: the cell is disabled when the state has MessageType None and gets the ControlStatus
      /// from GetMessageTypeFromEncstate.
      /// </summary>
      private void SetStyle(DBTreeListViewNode node)
      {
         if (node == null)
         {
            return;
         }
         var cNode = node.Tag as CNode;
         if (cNode == null)
         {
            return;
         }
         RecordingEncryption.EncryptionState enc = (RecordingEncryption.EncryptionState)cNode.Tag;
         var cellInfo = node.GetCellInfo(2);
         cellInfo.Enabled = enc.MessageType != RecordingEncryption.MessageType.None;
         cellInfo.MessageType = GetMessageTypeFromEncstate(enc);

         node.Invalidate();
      }

      /// <summary>
      /// Both error levels map to Error, Valid maps to Validated, and NotConfigured maps to Default
      /// like any other value.
      /// </summary>
      private ControlStatus GetMessageTypeFromEncstate(RecordingEncryption.EncryptionState enc)
      {
         switch (enc.MessageType)
         {
            case RecordingEncryption.MessageType.Error:
               return ControlStatus.Error;
            case RecordingEncryption.MessageType.ErrorCritical:
               return ControlStatus.Error;
            case RecordingEncryption.MessageType.Warning:
               return ControlStatus.Warning;
            case RecordingEncryption.MessageType.Valid:
               return ControlStatus.Validated;
            case RecordingEncryption.MessageType.NotConfigured:
               return ControlStatus.Default;
            default:
               return ControlStatus.Default;
         }

      }

      /// <summary>
      /// Only a value equal to an enum name in lower case selects a mode, such as "lines"; "Lines"
      /// or an unknown value leaves Mode as it was.
      /// </summary>
      public override void SetAttribute(string key, string val)
      {
         base.SetAttribute(key, val);
         if (key == "mode")
         {
            var names = Enum.GetValues(typeof(ControlMode));
            foreach (var name in names)
            {
               if (name.ToString().ToLower() == val)
               {
                  Mode = (ControlMode)name;
               }
            }
         }
      }
   }

   /// <summary>
   /// Comparer for the status column set up in RegisterControl. Nodes are ordered by the numeric
   /// order of their MessageType, then by track id, and the result is negated unless the header is
   /// ascending. Anything that is not a DBTreeListViewNode carrying a CNode with an EncryptionState
   /// in its Tag compares as equal.
   /// </summary>
   public class StatusSort : IComparer
   {

      DevComponents.AdvTree.ColumnHeader m_header;

      public StatusSort(DevComponents.AdvTree.ColumnHeader header)
      {
         m_header = header;
      }

      public int Compare(object x, object y)
      {
         // The direction is read on every call, so a change of header direction applies to the
         // next sort.
         int multiplier = m_header.SortDirection == DevComponents.AdvTree.eSortDirection.Ascending ? 1 : -1;
         if (x == null || y == null)
         {
            return 0;
         }
         var xNode = x as DBTreeListViewNode;
         var yNode = y as DBTreeListViewNode;
         if (xNode == null || yNode == null)
         {
            return 0;
         }
         if (xNode.Tag == null || yNode.Tag == null)
         {
            return 0;
         }

         CNode xCNode = xNode.Tag as CNode;
         CNode yCNode = yNode.Tag as CNode;
         if (xCNode == null || yCNode == null)
         {
            return 0;
         }

         // A Tag that is not an EncryptionState makes the cast or member access throw; the
         // exception is swallowed and the pair counts as equal.
         try
         {
            RecordingEncryption.EncryptionState xEnc = (RecordingEncryption.EncryptionState)xCNode.Tag;
            RecordingEncryption.EncryptionState yEnc = (RecordingEncryption.EncryptionState)yCNode.Tag;
            var retValue = xEnc.MessageType.CompareTo(yEnc.MessageType);
            if (retValue == 0)
            {
               retValue = xEnc.TrackId.CompareTo(yEnc.TrackId);
            }
            return retValue * multiplier;
         }
         catch (Exception)
         {

         }
         return 0;
      }
   }
}
