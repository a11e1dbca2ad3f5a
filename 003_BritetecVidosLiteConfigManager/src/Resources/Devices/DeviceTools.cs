/*
 * Runs device actions for the configuration UI. It covers bulk commands on sets of devices,
 * creating devices and pools in a system config, deleting devices and pools, session credentials,
 * firmware folder scanning, browser and tool launching, file-upload dialogs, capability checks and
 * view reloads. Creation and deletion run asynchronously: each creator or pending removal request
 * is kept in a static list until its completion callback removes it. Session-authenticated devices
 * are remembered per system config ID in a static dictionary. Init must run before a delayed
 * ResetDevices, because Init wires the one-shot reboot timer to RebootTimer_Elapsed.
 */
using DevComponents.DotNetBar;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml;
using Timer = System.Timers.Timer;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;
using static Garnerex.DormeTra.ConfigManager.Shared.Definitions.DeviceConst;
using System.Management.Instrumentation;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	/// <summary>
	/// Summary description for DeviceTools.
	/// </summary>
	public class DeviceTools
	{
		private static ISynchronizeInvoke m_synchronizingObject;

		// Do not change strings!
		public static string DefaultAmbarellaPath = @"\\fileserver.example\Quantum\Produkte\Test\Ambarella\6.30";
		public static string DefaultOasisPath = @"\\fileserver.example\Quantum\Produkte\Test\Oasis\5.92";
		public static string DefaultVIPXPath = @"\\fileserver.example\Quantum\Produkte\Test\Vip_X\5.93";


		/// <summary>
		/// Translated once, when the type is first initialized, so it keeps the language that was
		/// active at that moment.
		/// </summary>
		public static string s_Error = tr("Error");

        /// <summary>
        /// Created lazily by NewDevice. Each started DeviceCreator is held here until
        /// OnCreateDeviceFinished removes it, so a reference to the creator exists for as long as
        /// creation runs.
        /// </summary>
        private static List<DeviceCreator> m_deviceCreator = null;
		/// <summary>
		/// Removal requests queued by DeletePool that have not yet replied. Every access goes
		/// through a lock on this list, because the adds in DeletePool and the removes in
		/// scAddRemoveItems_reply happen in different callbacks.
		/// </summary>
		private static List<SCAddRemoveItems> m_scAddRemoveItems = new List<SCAddRemoveItems>();

		#region Device management

		/// <summary>
		/// Translates a string.
		/// </summary>
		public static string tr(string text)
		{
			// Every string in this class is looked up under the single "DeviceTools" context.
			return Translator.Translate("DeviceTools", text);
		}

		public static void Init(ISynchronizeInvoke syncObject)
		{
			// Kept for the class as a whole; the reboot timer set up below is independent of it.
			m_synchronizingObject = syncObject;

			// 1000 ms is only the initial value; ResetDevices overwrites Interval with its delay
			// before each start.
			m_rebootTimer.Interval = 1000;
			// AutoReset false makes the timer fire once per Start, so a delayed reset happens
			// exactly once.
			m_rebootTimer.AutoReset = false;
			// Each call to Init adds one more Elapsed subscription to the same static timer.
			m_rebootTimer.Elapsed += RebootTimer_Elapsed;
		}

		/// <summary>
		/// Blink a LED on the device.
		/// </summary>
		public static void BlinkPowerLed(IEnumerable<IDevice> devices)
		{
			// A null sequence returns at once; an empty one simply runs no iterations.
			if (devices == null) return;

			foreach (IDevice device in devices)
			{
				// Only authenticated devices get the LED write; the value 1 is written to
				// LED_DISPLAY in the hardware scope.
				if (device.Status == DeviceStatus.Authenticated)
				{
					device.WriteDeviceValue(OpCode.LED_DISPLAY, ScopeID.SCOPE_ID_HARDWARE, (byte)1, new ValueOptions());
				}
				else
				{
					// workaround
					if (device is RcppDevice)
					{
						byte[] ledblink = new byte[4];
						ledblink[3] = (byte)7;
					}
				}
			}
		}

		/// <summary>
		/// Reload initial values.
		/// </summary>
		public static void ReloadInitialValues(IEnumerable<IDevice> devices)
		{
			if (devices == null) return;

			foreach (IDevice device in devices)
			{
				// All values are reloaded, and the null callback means the caller gets no
				// completion notice.
				device.LoadInitialValues(LoadInitialValuesMode.All, null);
			}
		}

		public static void ResetDevice(IEnumerable<IDevice> devices)
		{
			if (devices == null) return;

			foreach (IDevice device in devices)
			{
				// The same ResetHardware(true) call is used by ResetDevices and by the delayed
				// timer path.
				device.ResetHardware(true);
			}
		}

		public static void SetHardwareToDefaults(IEnumerable<IDevice> devices)
		{
			if (devices == null) return;

			foreach (IDevice device in devices)
			{
				device.SetHardwareToDefaults();
			}
		}

		public static void SetHardwareToFactoryDefaults(IEnumerable<IDevice> devices)
		{
			if (devices == null) return;

			foreach (IDevice device in devices)
			{
				device.SetHardwareToFactoryDefaults();
			}
		}

		/// <summary>
		/// Variant for Device without creator dialog
		/// </summary>		
        public static DeviceCreator NewDevice(string systemConfigID, string group, int poolID)
		{
			//default connect to device is true to keep the existing behaviour
            return NewDevice(systemConfigID, group, poolID, true, true);
		}

		/// <summary>
		/// Variant with settings for Device creator. Note: if parameters are passed you will get a device creator back
		/// </summary>
		/// <param name="systemConfigID">System config id</param>
		/// <param name="group">group id</param>
		/// <param name="poolID">pool id id</param>
		/// <param name="deviceType">required for all devices apart from Recording/Management server. if 0, error is thrown.</param>
		/// <param name="deviceURL">required for all devices apart from Recording/Management server. if null, empty URL is assumed.</param>
		/// <param name="managedbyVRM">required for all devices</param>
		/// <param name="connectToDevice">if true, device will be connected</param>
		/// <returns></returns>
        public static DeviceCreator NewDevice(string systemConfigID, string group, int poolID, DeviceType deviceType
            , Url deviceURL, bool managedbyVRM, bool connectToDevice, DeviceCreator.CompletedEvent onCreated = null)
        {
            // Forces showDialogs to false, so type, URL and VRM flag come from the arguments
            // rather than from a DeviceEditor. The creation closure then runs synchronously and
            // the returned creator is already started. A duplicate URL makes this call throw, so
            // callers must handle exceptions.
            return NewDevice(systemConfigID, group, poolID, false, connectToDevice, deviceType, deviceURL, managedbyVRM, onCreated);
        }


        /// <summary>
        /// Core of both overloads. It builds one closure that checks for duplicates, creates and
        /// starts a DeviceCreator, and wires its completion handlers. In dialog mode the closure is
        /// handed to a modal DeviceEditor, which invokes it; without dialogs it runs immediately.
        /// The return value is whatever the closure last assigned to the captured deviceCreator,
        /// which is null when nothing was created.
        /// </summary>
        private static DeviceCreator NewDevice(string systemConfigID, string group, int poolID, bool showDialogs
            , bool connectToDevice = true, DeviceType deviceType = 0, Url deviceURL = null, bool managedbyVRM = false,  DeviceCreator.CompletedEvent onCreated = null)
        {
			//we retrieve system config because we need to set the properties with it
			var systemConfig = SystemConfigCollection.Get(systemConfigID);
			//if sysconfig is null don't go any further
			if (systemConfig == null)
				return null;

			// For server configs, devices default to VRM-managed. When the config's device has
			// ManagedRecordingInstance equal to 2, that default is turned off and forceVrmMode is
			// set instead. forceVrmMode later sets the recording flag regardless of the user's
			// choice.
			bool isVrmManaged = false;
			bool forceVrmMode = false;

			if (systemConfig.Type == SCDBType.Server)
			{
				isVrmManaged = true;

				if ((systemConfig.Device != null) && (systemConfig.Device.ManagedRecordingInstance == 2))
				{
					isVrmManaged = false;
					forceVrmMode = true;
				}
			}

			// Server configs create known devices only. This flag also decides how a duplicate or
			// a failed creation is reported: a message box for non-server configs, the editor's
			// OnCreateDeviceFinished callback for server configs.
			bool createUnknownDevice = true;
			if (systemConfig.Type == SCDBType.Server)
			{
				createUnknownDevice = false;
			}

			DeviceEditor deviceEditor = null;
			DeviceCreator deviceCreator = null;

			//establish the action for creating the device
			// we do this beforehand because we want to work with closures
			var createDeviceAction = new Action<object>(

				val =>{
					// Fetched again when the action actually runs, because the dialog may stay
					// open for a while. If the config is gone by then, the action quietly does
					// nothing.
					systemConfig = SystemConfigCollection.Get(systemConfigID);
					if (systemConfig == null)
						return;

					// In dialog mode the editor's URL and type replace the method arguments.
					if (showDialogs && deviceEditor != null)
					{
						deviceURL = deviceEditor.URL;
						deviceType = deviceEditor.DeviceType;
					}

					// A null URL becomes an empty Url, so the ID lookups below always have an
					// object to read.
					if (deviceURL == null) deviceURL = new Url();

					bool urlIsIqSystemIp = false;

					// The URL counts as taken when its ID is a key of the system data server
					// dictionary, or when a system config is registered under that URL.
					if (SystemConfigCollection.SystemDataServerDictionary.ContainsKey(deviceURL.ID))
					{
						urlIsIqSystemIp = true;
					}

					if (SystemConfigCollection.GetByURL(deviceURL) != null)
					{
						urlIsIqSystemIp = true;
					}

					SCDevice existingScDevice = systemConfig.SCDeviceCollection.GetDeviceByUrlID(deviceURL.ID);
					// The three error paths are these. In dialog mode for non-server configs a
					// message box is shown. In dialog mode for server configs the editor receives
					// a failed DCEventArgs. Without dialogs an exception is thrown. In every case
					// the return leaves the closure before any creator is built.
					if ((existingScDevice != null) || urlIsIqSystemIp)
					{
						string err = tr("Device with the following ID already exists:") + "\n" + deviceURL.ID;
						if (showDialogs && deviceEditor != null)
						{
							if (createUnknownDevice)
							{
								var dlgResult = TopMostMessageBox.Show(err,
									tr("Error"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Error);
							}
							else deviceEditor.OnCreateDeviceFinished(null, new DCEventArgs(false, err));
						}
						else
						{
							throw new Exception(err);
						}

						return; //closure if-block
					}

					deviceCreator = new DeviceCreator(systemConfig.ID, deviceType, deviceURL, group, showDialogs, connectToDevice, createUnknownDevice);
					
					if (deviceCreator != null)
					{
						// The pool ID is copied from the outer call.
						deviceCreator.PoolID = poolID;

						// The recording flag is only set for server configs, and in dialog mode
						// the VRM checkbox comes from the editor.
						if (systemConfig.Type == SCDBType.Server)
						{
							if (showDialogs && deviceEditor != null)
							{
								managedbyVRM = deviceEditor.ManagedbyVRM;
							}

							// Bit 0 is set when either input is true. For example, forceVrmMode
							// true with managedbyVRM false gives 1; both false gives 0.
							deviceCreator.RecordingFlag = (byte)((forceVrmMode ? 1 : 0) | (managedbyVRM ? 1 : 0));
						}

						// The class's own cleanup handler is subscribed before the caller's
						// onCreated.
						deviceCreator.completed += OnCreateDeviceFinished;
						if (onCreated != null)
						{
							deviceCreator.completed += onCreated;	
						}
						deviceCreator.ShowLicenseErrorMsg = true;

						// The creator is registered before Start, so OnCreateDeviceFinished can
						// remove it even if completion is raised immediately.
						if (m_deviceCreator == null) m_deviceCreator = new List<DeviceCreator>();
						m_deviceCreator.Add(deviceCreator);

						// The editor is told about the result only for server configs, matching
						// the error path above.
						if (deviceEditor != null && createUnknownDevice == false)
						{
							deviceCreator.completed += deviceEditor.OnCreateDeviceFinished;
						}
						deviceCreator.Start();
					}
				}
			);

			//trigger creation
			if (showDialogs)
			{
				// The editor gets the inverted unknown-device flag and the closure as
				// CreateAction. ShowDialog blocks until the user closes it, and the closure runs
				// from inside the dialog.
				deviceEditor = new DeviceEditor(isVrmManaged, !createUnknownDevice);
                if (createDeviceAction != null) deviceEditor.CreateAction = createDeviceAction;

				deviceEditor.ShowDialog();
				deviceEditor.Dispose();
			}
			else //no dialogs
			{
				// Runs synchronously on the caller's thread, so any duplicate exception propagates
				// out of NewDevice.
				createDeviceAction(null); //we leave the parameter blank as there is no use for this parameter at the moment
			}

			// This is null when the config vanished, when a duplicate was found in dialog mode, or
			// when the dialog was closed without creating anything.
			return deviceCreator;
		}


		/// <summary>
		/// Creates a pool entry in a server config's pool collection. With showDialog true, a
		/// missing or unsuitable config returns silently and the name comes from PoolEditor. With
		/// showDialog false, the same failures throw, and poolName is used directly.
		/// </summary>
		public static void NewPool(string systemConfigID, string group, bool showDialog = true, string poolName = "")
		{
			// One untranslated message is used for all three precondition failures: no config, a
			// config that is not a server config, or no pool collection.
			var err = "Remote DB error";
			var systemConfig = SystemConfigCollection.Get(systemConfigID);
			if (systemConfig == null)
			{
				if (showDialog) return;
				else throw new Exception(err);
			}
			else if (systemConfig.Type != SCDBType.Server)
			{
				if (showDialog) return;
				else throw new Exception(err);
			}
			else if (systemConfig.SCPoolCollection == null)
			{
				if (showDialog) return;
				else throw new Exception(err);
			}

			SCPool pool = new SCPool();

			// Builds a detached pools element with one pool child on the shared SCFactory
			// document. It is used only to initialize the SCPool object; the collection's Add is
			// what stores the pool.
			XmlElement root = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.pools]);
			XmlElement newPoolElem = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[pool.NodeType]);
			root.AppendChild(newPoolElem);

			// GetFreeID returns a negative value when no ID is left, which is handled below.
			int freeID = systemConfig.SCPoolCollection.GetFreeID();

			// "D" writes plain decimal digits, for example 4 becomes "4".
			newPoolElem.SetAttribute("id", freeID.ToString("D"));
			pool.Create(newPoolElem, systemConfig, true);

			PoolEditor poolEditor = null;

			// A negative free ID is reported as the pool limit. It is a warning box in dialog mode
			// and an exception otherwise.
			if (freeID < 0)
			{
				string str = DeviceTools.tr("Maximum number of pools has been reached.");

				if (showDialog)
				{
					TopMostMessageBox.Show(str,
						DeviceTools.tr("Warning"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);

					return;
				}
				else throw new Exception(str);
			}
		
			if (showDialog)
			{
				poolEditor = new PoolEditor();
				// The suggested name uses the translated pattern, for example "Pool 3" for ID 3.
				poolEditor.PoolName = string.Format(DeviceTools.tr("Pool {0}"), pool.ID);
				poolEditor.ShowDialog();

				// Any result other than OK abandons the pool before it is added anywhere.
				if (poolEditor.DialogResult != DialogResult.OK)
				{
					poolEditor.Dispose();
					return;
				}
			}

			// In dialog mode the edited name is read while the editor is still alive; it is
			// disposed just below.
			pool.Name = (showDialog ? poolEditor.PoolName : poolName);

			// An empty name falls back to the untranslated "Pool " plus the ID, for example "Pool
			// 3".
			if (pool.Name.Length == 0) pool.Name = "Pool " + pool.ID;

			if (showDialog)
			{
				poolEditor.Dispose();
			}
			
			// sometimes ID was used before

			systemConfig = SystemConfigCollection.Get(systemConfigID);
			// The config is read again because it may have been replaced while the dialog was
			// open; the same silent-or-throw rule applies.
			if (systemConfig == null)
			{
				if (showDialog) return;
				else throw new Exception(err);
			}
			else if (systemConfig.SCPoolCollection == null)
			{
				if (showDialog) return;
				else throw new Exception(err);
			}

			// The free ID is queried again. If another pool took it meanwhile, the pool's XML id
			// attribute is rewritten. For example, 4 was free at the start, pool 4 was added
			// during the dialog, and newID 5 makes the attribute "5".
			int newID = systemConfig.SCPoolCollection.GetFreeID();
			if (newID != freeID)
			{
				XmlElement poolElement = pool.CurrentXML;
				poolElement.SetAttribute("id", newID.ToString("D"));
				pool.Update(poolElement, false);
			}

			// Add puts the pool into the local collection, and Sync then pushes the collection.
			systemConfig.SCPoolCollection.Add(pool);
			systemConfig.SCPoolCollection.Sync();
		}

		/// <summary>
		/// Confirms with the user, destroys every device assigned to the pool, and only then queues
		/// removal of the pool's iSCSI entries and of the pool node itself. Device destruction runs
		/// in parallel, so the removals are chained to the destroyer manager's finished event.
		/// </summary>
		public static void DeletePool(ISystemConfig systemConfig, int poolID)
		{
            if (systemConfig == null) return;

			// The generic device-removal warning is reused, followed by a continue question; any
			// answer but Yes aborts.
			string warning = CommonDefs.DefaultWarningRemoveDevice;
			warning += "\n\n" + DeviceTools.tr("Do you want to continue?");

			DialogResult dres = TopMostMessageBox.Show(warning,
				DeviceTools.tr("Warning"),
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (dres != DialogResult.Yes)
				return;

			List<SCAddRemoveItems> collSCAddRemoveItems = new List<SCAddRemoveItems>();
			//connect destroy all the devices
			List<KeyValuePair<IDevice, SCDevice>> listDestroyDeviceParams = new List<KeyValuePair<IDevice, SCDevice>>();
			// Every device entry of the config whose PoolID matches is gathered.
			foreach (SCDevice coll in systemConfig.SCDeviceCollection.Devices)
			{
				if (coll.PoolID == poolID)
				{
					//#2693 
					//before searching get device by mac-description and mac-numeric
					//only search devices by url if they are really not found with mac
					IDevice device = DeviceManager.GetDeviceByUrlIDAndMacAddress(coll.URL.ID, coll.MAC);

					// When no device matches both URL ID and MAC, every URL ID form is tried. The
					// result can still be null, and it is passed to Delete paired with its
					// SCDevice.
					if (device == null)
					{
						device = DeviceManager.GetDeviceByAllPossibleUrlID(coll.URL);
					}

					listDestroyDeviceParams.Add(new KeyValuePair<IDevice, SCDevice>(device, coll));
				}
			}

			// The variable is declared null first so the lambda can refer to itself and
			// unsubscribe from finished.
			Action<DeviceDestroyerManager, bool> DestoyUnknownDevicesCompleted = null;
			DestoyUnknownDevicesCompleted = (dd, result) =>
			{
				// dd is null when the lambda is called directly because the pool had no devices.
				if (dd != null)
				{
					dd.finished -= DestoyUnknownDevicesCompleted;
				}

				// This runs whether or not every device was destroyed; the result argument is not
				// inspected.
				List<SCAddRemoveItems> colSCRemoveItems = new List<SCAddRemoveItems>();

				//delete associated iscsi settings
				foreach (SCiSCSI iscsiEntry in systemConfig.SCStorageCollection.GetISCSIListByPoolID(poolID))
				{
					// Each iSCSI entry becomes an XPath removal request, for example ID 3 gives
					// "/system/storage/iscsi[@id='3']".
					colSCRemoveItems.Add(new SCAddRemoveItems(scAddRemoveItems_reply, systemConfig, String.Format("/system/storage/iscsi[@id='{0}']", iscsiEntry.ID), null));
				}
				
				//remove entry in pools
				colSCRemoveItems.Add(new SCAddRemoveItems(scAddRemoveItems_reply, systemConfig, String.Format("/system/pools/pool[@id='{0}']", poolID.ToString("D")), null));

				// The pool entry was queued after its iSCSI entries, for example pool 2 gives
				// "/system/pools/pool[@id='2']". All requests are registered under the lock before
				// any is started, so a reply arriving at once finds its item in the list.
				lock (m_scAddRemoveItems)
				{
					m_scAddRemoveItems.AddRange(colSCRemoveItems);
				}

				// Each request reports back to scAddRemoveItems_reply, which removes and disposes
				// it.
				colSCRemoveItems.ForEach(item => item.Start());
			};

			//since devices are removed in parallel, the devices cannot call removal of pools as they are created by the pool so this call to call untill all the devices are destroyed
			if (listDestroyDeviceParams.Count > 0)
			{
				// No warning and no dialogs are shown here, since the user already confirmed
				// above. With a non-empty list and a non-null config, Delete returns a manager.
				var dd = DeviceTools.Delete(listDestroyDeviceParams, systemConfig, false, false);
				dd.finished += DestoyUnknownDevicesCompleted;
			}
			else
			{
				// With no devices in the pool, the iSCSI and pool removals start immediately.
				DestoyUnknownDevicesCompleted(null, true);
			}
		}

		/// <summary>
		/// Completion handler for every creator started by NewDevice. It detaches itself, releases
		/// the creator from the static list, and shows a generic failure box only for
		/// unknown-device (non-server) creations; server-config failures go to the editor instead.
		/// </summary>
		private static void OnCreateDeviceFinished(DeviceCreator dc, DCEventArgs e)
		{
			//Detach the event and delete the thread
			dc.DisconnectEvents();
			dc.completed -= OnCreateDeviceFinished;
			m_deviceCreator.Remove(dc);

			if ((e.Success == false) && (dc.CreateUnknownDevice))
			{
				DialogResult dresult = TopMostMessageBox.Show(tr("Creating device failed."),
					tr("Error"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Destroys the selected devices.
		/// </summary>
		/// <returns>true if completed successfully, otherwise false.</returns>
		public static DeviceDestroyerManager Delete(List<KeyValuePair<IDevice, SCDevice>> devices, ISystemConfig systemConfig, bool showWarning = true, bool showDialogs = true, Action<DeviceDestroyer, bool> onDestroyed = null)
		{
			// Returns null for a null or empty list or a missing config, so no manager is created
			// and no callback ever fires.
			if (devices == null || devices.Count == 0 || systemConfig == null)
				return null;

			// The warning gains the enhanced text for server configs. It is shown only when
			// showDialogs is also true, so showWarning true with showDialogs false proceeds
			// without asking.
			if (showWarning)
			{
				string warning = CommonDefs.DefaultWarningRemoveDevice;

				if (systemConfig.Type == SCDBType.Server)
				{
					warning += "\n\n" + CommonDefs.EnhanceWarningRemoveDevice;
				}

				if (showDialogs)
				{
					DialogResult dres = TopMostMessageBox.Show(warning,
						tr("Warning"),
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Warning);

					if (dres != DialogResult.Yes)
						return null;
				}
			}

			// DeviceDestroyerManagerFinished is handed to the constructor, and that handler
			// detaches itself from finished when it runs.
			DeviceDestroyerManager ddm = new DeviceDestroyerManager(devices, systemConfig, DeviceDestroyerManagerFinished, showDialogs);
			if (ddm != null)
			{
				var destroyers = ddm.Destroyers;
				//adding the event after this method call failed if the job is done immediately because there are no devices to destroy.
				if(onDestroyed != null)
				{
					destroyers.ForEach(destroyer => destroyer.finished += onDestroyed);
					ddm.Start();
				}
				else
				{
					ddm.Start();	
				}

				// The returned manager lets callers such as DeletePool chain more work onto its
				// finished event.
				return ddm;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Maps a system config ID, or "" when none is given, to the devices that received session
		/// credentials. This class only adds entries to it.
		/// </summary>
		private static Dictionary<string, List<IDevice>> s_sessionAuthenticationSet = new Dictionary<string, List<IDevice>>();

		public static bool IsSessionAuthenticationSet(IDevice device, string systemConfigID = "")
		{
			List<IDevice> deviceList = null;
			// True only when a list exists for the ID and contains the device. The default "" key
			// matches the key that SetSessionAuthentication uses for a null ID.
			return  (s_sessionAuthenticationSet.TryGetValue(systemConfigID, out deviceList)  && deviceList != null && deviceList.Contains(device));
		}

		/// <summary>
		/// Asks once for a user and password and applies them to every selected device, or only to
		/// the unauthenticated ones when the checkbox is ticked. It reconnects them, waits briefly
		/// for RCP+ confirmations, and records all of them in the session set. It returns false
		/// when any device is in force-password mode, when the list is empty, or when the dialog is
		/// cancelled.
		/// </summary>
		public static bool SetSessionAuthentication(ArrayList devicesArray, string systemConfigID = "", string label = "", string error = null)
		{
			string user = "";
			string pass = "";
			bool userEnabled = true;
			List<IDevice> devicesForcePwdMode = new List<IDevice>();
			List<IDevice> devices = new List<IDevice>();

			// Copies the ArrayList into a typed list while collecting devices that still have no
			// initial password.
			foreach (IDevice dev in devicesArray)
			{
				devices.Add(dev);
				if (dev.Capabilities.IsInForcePwdMode)
				{
					devicesForcePwdMode.Add(dev);
				}
			}

			if (devices == null || devices.Count == 0)
			{
				return false;
			}

			// A single device in force-password mode blocks the whole operation. Its URL ID is
			// listed in an information dialog, and no credentials are applied to any device.
			if (devicesForcePwdMode.Count > 0)
			{
				ListDialog listDialog = new ListDialog();
				listDialog.Width = 400;
				listDialog.LabelText = tr("No initial password is set for following devices:");
				listDialog.ButtonOK.Enabled = true;
				listDialog.ButtonCancel.Visible = false;
				listDialog.SelectionMode = SelectionMode.None;

				foreach (IDevice frcpwdMode in devicesForcePwdMode)
				{
					listDialog.Add(frcpwdMode.URL.ID, frcpwdMode.URL.ID);
				}

				listDialog.ShowDialog();
				listDialog.Dispose();

				return false;
			}

			// The dialog is prefilled from the first device only. Its username is used, falling
			// back to the type's default admin user, and the username field is disabled when that
			// device is iSCSI.
			IDevice first = devices[0];
			if (first != null)
			{
				user = first.URL.Username;
				userEnabled = !(first.DeviceClassType == DeviceClassType.Iscsi);

				if (string.IsNullOrEmpty(user))
				{
					user = GetDefaultDeviceAdminUser(first.Type);
				}
			}

			var dlg = new PasswordInputDialog(user, pass, tr("Session Authentication"),
					false, userEnabled, GlobalState.Instance.MainViewResource as MainViewResource,true,false,label);
			// '@' and ':' are rejected in the dialog input.
			dlg.CharsDenied = "@:";
			// When this box is ticked, devices that are already authenticated keep their current
			// credentials.
			dlg.CheckBox.Text = tr("Only for not authenticated");
			Design.IxdalinStyle2018.TextBox pwd1Textbox = dlg.PasswordControl.TextBoxPassword1;
      // An optional error text from the caller is shown on the first password box.
      if(error != null)
       pwd1Textbox?.SetDisplayStatus(Design.IxdalinStyle2018.ControlStatus.Error, error);
			var res = dlg.ShowDialog();
			// User and password are copied out before the dialog is disposed.
			string password = dlg.Password;
			string session = dlg.User;
			dlg.Dispose();

			if (res != DialogResult.OK)
			{
				return false;
			}

			// The view is captured now so it can be reloaded after the credentials are applied.
			var formsResourceView = GlobalState.Instance.MainViewResource.GetFormsIResourceView();
			// The initial count is 0 and the maximum is 1, so the semaphore serves as a one-shot
			// signal released when the last confirmation arrives.
			System.Threading.SemaphoreSlim ss = new System.Threading.SemaphoreSlim(0, 1);
			// Counts the RCP+ devices that the loop below will reconnect, using the same filter.
			// For example, three RCP+ devices with the box ticked and one already authenticated
			// give 2.
			int toBeLoaded = devices.Where(d =>
			{
				return d.DeviceClassType == DeviceClassType.Rcpp &&
					(dlg.CheckBox.Checked == false || d.Status != DeviceStatus.Authenticated);
			}).Count();

			Device.ValueResponseEvent reposen = (string cmd, object obj, ValueOptions v) =>
			{
				// Each AUTH_CONFIRM response decrements the counter, and only the step to zero
				// releases. The CurrentCount check keeps the release below the maximum of 1.
				// Example: 2 goes to 1, then to 0 with a release.
				if (--toBeLoaded == 0 && ss.CurrentCount == 0)
					ss.Release();
			};

			foreach (IDevice dev in devices)
			{
				if (dlg.CheckBox.Checked == false || dev.Status != DeviceStatus.Authenticated)
				{
					// Credentials are stored in the device URL before Reconnect, so the new
					// connection uses them.
					dev.URL.Password = dlg.Password;
					dev.URL.Username = dlg.User;
					dev.Reconnect();

					if (dev.DeviceClassType == DeviceClassType.Rcpp)
					{
						// Only RCP+ devices are asked for AUTH_CONFIRM, and only they feed the
						// counter above.
						dev.ReadDeviceValue(OpCode.AUTH_CONFIRM, ScopeID.SCOPE_ID_DRIVER, new ValueOptions(reposen, null));
					}
				}
			};
			// Waits at most 5000 ms on the calling thread. After a timeout the method continues
			// and still returns true.
			if (toBeLoaded > 0)
				ss.Wait(5000);
			List<IDevice> devicesSessionAuthenticated = null;

			// A null ID is normalized to "" so it matches the default key used by
			// IsSessionAuthenticationSet.
			systemConfigID = systemConfigID ?? string.Empty;

			if (s_sessionAuthenticationSet.TryGetValue(systemConfigID, out devicesSessionAuthenticated) == false)
			{
				devicesSessionAuthenticated = new List<IDevice>();
				s_sessionAuthenticationSet.Add(systemConfigID, devicesSessionAuthenticated);
			}

			// Every selected device is recorded, including the ones skipped because they were
			// already authenticated. Duplicates are not added.
			foreach (IDevice device in devices)
			{
				if (device != null && !devicesSessionAuthenticated.Contains(device))
				{
					devicesSessionAuthenticated.Add(device);
				}
			}

			// The grid view and the forms resource view are both reloaded when present, so the new
			// authentication state becomes visible.
			if (GlobalState.Instance.MainWindow.TryGetGridView(out GridView resview))
			{
				resview.Reload();
			}
			if( formsResourceView != null )
			{
				formsResourceView.Reload();
			}
			
			return true;
		}

		public static bool FirmwareUpdateAvailable(string path, string oldVersion, ref string newVersion)
		{
			// An empty path means no update; a null path is not tested here.
			if (path.Length == 0)
			{
				return false;
			}

			bool updateAvailable = false;

			DirectoryInfo rootDir;
			DirectoryInfo[] dirs;
			string dummy;

			// A directory that cannot be opened or listed shows an untranslated error box and
			// reports no update.
			try
			{
				rootDir = new DirectoryInfo(path);
				dirs = rootDir.GetDirectories();
			}
			catch (Exception e)
			{
				TopMostMessageBox.Show("Error open directory \"" + path + "\"\n" + e.Message,
					"Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				return false;
			}
			// The update path found by the overload is discarded; only newVersion reaches the
			// caller.
			dummy = "";
			updateAvailable = FirmwareUpdateAvailable(dirs, oldVersion, ref newVersion, ref dummy);

            return updateAvailable;
		}

		//
		//@Params
		// oldVersion: one digit in the middle has to be ignored
		// e.g. 5903100 and new update directories 05901000_187776
		// updatePath receives the updated path if there is one found with version greater than oldVersion
		public static bool FirmwareUpdateAvailable(DirectoryInfo[] dirs, string oldVersion, ref string newVersion, ref string updatePath)
		{
			// Null or empty versions mean no update.
			if (oldVersion == null || oldVersion.Length == 0)
			{
				return false;
			}

			bool updateAvailable = false;
			// o is the device build number, v is the candidate folder's number, and highest is the
			// largest candidate seen so far.
			int o = 0, v = 0, highest = 0;

			// build numeric version number of device

			try
			{
				// Builds the device build number from oldVersion. The character at index 2 goes
				// first, unless it is '0', and then come the first two characters. For example,
				// "5903100" gives "0" at index 2, which is dropped, plus "59", so o = 59. If
				// oldVersion is shorter than 3 characters, Substring throws and the method returns
				// false.
				string part1 = oldVersion.Substring(2, 1);
				if (part1 == "0") part1 = "";
				part1 += oldVersion.Substring(0, 2);

				o = Convert.ToInt32(part1);
			}
			catch
			{
				return false;
			}

			try
			{
				// The check only asks for one or two digits somewhere in the first two characters
				// of the name. A name shorter than two characters makes Substring throw, and the
				// outer catch then returns false for the whole scan.
				Regex rx = new Regex("[0-9]{1,2}");
				foreach (DirectoryInfo directory in dirs)
				{
					Match match = rx.Match(directory.Name.Substring(0, 2));
					if (match.Success)
					{
						// An empty prefix skips the folder.
						var prefix = StringTools.GetPrefixNumber(directory.Name);
						if (prefix.Length == 0) continue;

						try
						{
							// A prefix that is not numeric or overflows Int32 skips the folder
							// instead of failing the scan.
							v = Convert.ToInt32(prefix);
						}
						catch
						{
							continue;
						}

						// Only builds strictly greater than the device's build count as an update.
						if (v <= o) continue;
						// The match is case-sensitive against the full path, not just the folder
						// name, so any path containing "not" or "use" anywhere is skipped.
						if (directory.FullName.Contains("not")) continue;
						if (directory.FullName.Contains("use")) continue;

						updateAvailable = true;
						// newVersion is overwritten for every qualifying folder, so it ends as
						// "<parent>.<name>" of the last qualifying folder in enumeration order.
						newVersion = directory.Parent?.ToString() + "." + directory.Name;

						// if there is more than one folder with firmware files in folder use binary with highest build number

						if (v >= highest)
						{
							highest = v;
							updatePath = directory.FullName;
						}
					}
				}
			}
			catch (Exception)
			{
				// Any other exception during the scan reports no update, even if an update had
				// already been found.
				return false;
			}

			return updateAvailable;
		}

		/// <summary>
		/// async void, so the caller cannot await it or observe its exceptions. The dialog is shown
		/// only when the asynchronous selection check returns true.
		/// </summary>
		public static async void ShowNetworkSettingsDialog(ArrayList devices, string currentDatabaseID = null)
		{
			if (devices == null)
			{
				return;
			}

			if (devices.Count == 0)
			{
				return;
			}
			
			DeviceNetworkSettingsDialog dlg = new DeviceNetworkSettingsDialog(devices);

			var res = dlg.IsValidSelection(currentDatabaseID);
			// After the await the task has completed, so Result below does not block.
			await res;

			if (res.Result == true)
			{
				dlg.ShowDialog();
			}

			// The dialog is disposed whether it was shown or not.
			dlg.Dispose();
		}

		#endregion

		#region Device detail dialogs

		public static void DeviceInfo(IDevice device)
		{
			if (device == null)
				return;

			//Devices and target do not return system config
			//All other resources search for system config
			DeviceInfoDialogLoader.Load(device, null); 
		}

		public static void DeviceInfo(IDevice device, ISystemConfig systemConfig)
		{
			if (device == null)
				return;

			DeviceInfoDialogLoader.Load(device, systemConfig);
		}

		public static void ShowSettings(IDevice device)
		{
            if (device == null) return;

			// A direct cast: the Devices view must be a FormsDeviceResourceView. The view is
			// activated first, then asked to show the device.
			FormsDeviceResourceView devices = (FormsDeviceResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices);
            if (devices != null)
            {
                GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, false);
                devices.ShowSettings(device);
            }
		}

		public static void ShowSettings(IEnumerable<IDevice> devices)
		{
            // An empty selection does nothing; Count() enumerates the sequence.
            if (devices.Count() == 0) return;

			FormsDeviceResourceView resView = (FormsDeviceResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices);

            if (resView != null)
            {
                GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, false);
                resView.ShowSettings(devices);
            }
		}

		public static void ShowSettingsInWebBrowser(IDevice device)
		{
            if (device == null) return;

			// Picks the settings page path by device type.
			switch (device.Type)
			{
				case DeviceType.Mic400FHD:
				case DeviceType.Mic400NFHD:
				case DeviceType.Mic400HD:
				case DeviceType.Mic600720p:
				case DeviceType.Mic600HD:
				case DeviceType.Mic900FHDSDCS:
				case DeviceType.Mic7000:
				case DeviceType.Mic5000FHD:
				case DeviceType.Mic5000HD:
				case DeviceType.Mic6000FHD:
				case DeviceType.Mic6000HD:
					ShowInWebBrowser(device, "/settingsmain.htm");
					break;
				case DeviceType.CPP4:
				case DeviceType.CPP4_HDONLY:
				case DeviceType.BVC:
					ShowInWebBrowser(device, "");
					break;
				default:
                    // Only for CPPx cameras with SWVersionInt of at least 4208; all other default
                    // types open "/Settings.html".
                    if (device.TypeInfo.IsCPPxCamera && device.SWVersionInt >= 4208)
                    {
                        ShowInWebBrowser(device, "/main.html#/settings/");
                    }
                    else
                    {
                        ShowInWebBrowser(device, "/Settings.html");
                    }
                    break;
			}
		}

		public static void ShowLogExportInWebBrowser(IDevice device)
		{
            if (device == null) return;

            // Only storage-manager-family devices have a log page. Firmware at or above 784, per
            // RcppUtil, selects the monitoring site logbook; older firmware selects
            // query_logs.htm.
            if (device.IsStorageManagerFamily == true)
			{
                ShowInWebBrowser(device, RcppUtil.IsDeviceFirmwareVersion(device, ">=", 784)
                ? "/monitoringsite/index.html#/logbook"
                : "/query_logs.htm");
			}
		}

		public static void ShowDebugInfoInWebBrowser(IDevice device)
		{
			// The null check happens in the two-argument overload.
			ShowInWebBrowser(device, "/dbg");
		}

		public static void ShowInWebBrowser(IDevice device)
		{
            if (device == null) return;
		                
			// iSCSI devices open their controller's IP address with the literal "https:\\" prefix;
			// all other devices open their HttpUrl root.
			if (device is IscsiDevice)
			{
                //use https iscsi should be always available
                ShowInWebBrowser("https:\\" + ((IscsiDevice)device).Controller.URL.IpAddress);
			}
			else
			{
                //http should be available under normal circumstances
                ShowInWebBrowser(device, "");
			}
		}

		public static void ShowInWebBrowser(IDevice device, string path)
		{
            if (device == null) return;

			String url = device.HttpUrl;

			if (url.EndsWith("/") && path.StartsWith("/"))
			{
				url += path.Substring(1);
			}
			else
			{
				url += path;
			}

			ShowInWebBrowser(url);
		}

		public static void ShowInWebBrowser(string url)
		{
			try
			{	
				// The setting is compared as an int against WebBrowserID. A value outside the
				// listed cases launches nothing and raises no error.
				switch (Settings.Settings.WebBrowser)
				{
					case (int)Settings.Settings.WebBrowserID.SystemDefault:
						Process.Start(url);
						break;
					case (int)Settings.Settings.WebBrowserID.InternetExplorer:
						Process.Start("IExplore.exe", url);
						break;
					case (int)Settings.Settings.WebBrowserID.FireFox:
						Process.Start("firefox.exe", url);
						break;
					case (int)Settings.Settings.WebBrowserID.GoogleChrome:
						Process.Start("chrome.exe", url);
						break;
					case (int)Settings.Settings.WebBrowserID.MicrosoftEdge:
						// Edge is reached through its protocol scheme, so the URL becomes part of
						// the start string.
						Process.Start("microsoft-edge:" + url);
						break;
				}
			}
			catch (Exception e)
			{
				// A failed start is both logged, with the URL, and shown to the user.
				CmLog.Log(LoggingType.Error, "Error running Web browser: " + e.Message + " URL: " + url);

				TopMostMessageBox.Show(DeviceTools.tr("Error running Web browser:") + " " + e.Message,
					DeviceTools.tr("Error"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		public static void StartTelnetSession(IDevice device)
		{
			if (device == null) return;

            // The client executable comes from the app config and defaults to telnet.exe; the
            // device IP address is its only argument.
            string telnetExe = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/TelnetClient", "telnet.exe");
			try
			{
				System.Diagnostics.Process.Start(telnetExe, device.URL.IpAddress);
			}
			catch (Exception e)
			{
				TopMostMessageBox.Show("Error running Telnet: " + e.Message,
					"Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		public static void StartDeviceConsole(IEnumerable<IDevice> devices, ISystemConfig systemConfig)
		{
			// An empty selection does nothing. Count() enumerates the sequence each time it is
			// called.
			if (devices.Count() == 0)
            {
                return;
            }

			SystemConsole sconsole = new SystemConsole();
			// The first device is the console's own device. The destination mode switches to the
			// selected devices as soon as two or more are passed.
			sconsole.Device = devices.First();
			sconsole.SystemConfig = systemConfig;
			sconsole.DestDevices = (devices.Count() > 1) ? SystemConsole.DestDevicesEn.SelectedDevices : SystemConsole.DestDevicesEn.Device;
			sconsole.Show();
		}

		public static void StartTransparentDataServerDialog(IDevice device)
		{
			if (device == null) return;

			TransparentDataServerDialog tds = new TransparentDataServerDialog();
			tds.Device = device;
			// The window title shows the name, the OEM type string and the URL ID.
			tds.Text = "Transparent data server " + device.Name + " [" + device.TypeStringOEM + ", " + device.URL.ID + "]";
			tds.Show();
		}

		public static void ShowDeviceValueViewer(IDevice device)
		{
			if (device == null) return;

			DeviceValueViewer dsv = new DeviceValueViewer(device);
			dsv.Show();
		}

		public static void WatchRcpPlusLogging(IDevice device)
		{
			if (device == null) return;

            try
			{
				string logFilePath = Config.GetLogRcppPath(Config.App.ConfigManager);
				// The log file name is the URL ID in file-name form plus ".log".
				String id = device.URL.GetIdAsFileName() + ".log";

				// tail -f follows the file as it grows. The whole path is quoted so spaces in the
				// log folder survive.
				Process.Start("tail.exe", "-f \"" + logFilePath + @"\" + id + "\"");
			}
			catch (Exception e)
			{
				TopMostMessageBox.Show("Error running tail: " + e.Message,
					DeviceTools.tr("Error"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		public static void OpenRcpPlusLogFile(IDevice device)
		{
			if (device == null) return;

			try
			{
				string logFilePath = Config.GetLogRcppPath(Config.App.ConfigManager);
				String id = device.URL.GetIdAsFileName() + ".log";

				// The log file is opened through the shell with whatever program is associated
				// with .log files.
				Process.Start(logFilePath + @"\" + id);
			}
			catch (Exception e)
			{
				TopMostMessageBox.Show("Error load log file: " + e.Message,
					DeviceTools.tr("Error"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		public static void OpenOnvifLogFile(IDevice device)
		{
			if (device == null) return;

			try
			{
				string logFilePath = Config.GetLogOnvifPath();
				String id = device.URL.GetIdAsFileName() + ".log";

				Process.Start(logFilePath + @"\" + id);
			}
			catch (Exception e)
			{
				TopMostMessageBox.Show("Error load log file: " + e.Message,
					DeviceTools.tr("Error"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		public static void OpenRcpPlusLogFileConverted(IDevice device)
		{
			if (device == null) return;

			string logFilePath = Config.GetLogRcppPath(Config.App.ConfigManager);
			// Here the file name is built by replacing ':' with '_' in the URL ID, instead of
			// calling GetIdAsFileName.
			String id = device.URL.ID.Replace(':', '_') + ".log";

			LogConverter.OpenRcppLog(logFilePath + @"\" + id);
		}

		public static void ShowLiveVideoDialog(IIoTarget target)
		{
			if (target == null) return;

			// Forwards the target's devices, cameras and selection mode.
			ShowLiveVideoDialog(target.Devices, target.Cameras, target.SelectionMode);
		}

		public static void ShowLiveVideoDialog(IEnumerable<IDevice> devices, IEnumerable<ISubDevice> cameras, TargetMode targetMode)
		{
			int cnt = devices.Count();

			// The confirmation appears only in expert mode with more than 10 devices; otherwise
			// the dialogs open directly.
			if (Settings.Settings.ExpertMode && cnt > 10)
			{
				if (TopMostMessageBox.Show(string.Format("There are {0} selected devices. Do you really want to open so many dialogs?",
					cnt), "Show live video",
					MessageBoxButtons.OKCancel,
					MessageBoxIcon.Question) != DialogResult.OK)
				{
					return;
				}
			}

			switch (targetMode)
			{
				case TargetMode.Devices:
					// The counter is incremented after each dialog and the loop breaks once it
					// exceeds 16, so at most 17 dialogs open. With 30 devices, dialogs for devices
					// 1 to 17 open.
					int i = 0;
					foreach (IDevice device in devices)
					{
						ShowLiveVideoDialog(device);
						if (++i > 16) break;
					}
					break;
				case TargetMode.VideoInputs:
					// In expert mode every camera whose device URL ID matches one of the devices
					// gets its own dialog, and null cameras ends the method. Otherwise only the
					// first camera is shown.
					if (Settings.Settings.ExpertMode)
					{
						foreach (IDevice device in devices)
						{
							if (cameras == null) return;

							// Each element of cameras must be a Camera, because of the foreach
							// cast.
							foreach (Camera cam in cameras)
							{
								if (cam.Device.URL.ID == device.URL.ID)
								{
									ShowLiveVideoDialog(device, cam.ID,false);
								}
							}
						}
					}
					else
					{
						if (cameras != null && cameras.Count() > 0)
						{
							ShowLiveVideoDialog(cameras.First().Device, cameras.First().ID, false);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Shows a live video display (emulated).
		/// </summary>
		public static void ShowLiveVideoDialog(IDevice device)
		{
			// Video input 0 with the 1:1 view off.
			ShowLiveVideoDialog(device, 0,false);
		}

		/// <summary>
		/// Used by the VIP XD for its 1to1 view
		/// </summary>
		/// <param name="device"></param>
		public static void ShowLiveVideoDialog(IDevice device, int videoInput, bool _1to1View)
		{
            // Without the media feature installed, nothing is shown.
            if (Settings.Settings.MediaFeatureInstaled() == false)
            {
                return;
            }
            LiveVideoDialogLoader.Load(device, videoInput, LiveVideoDialog.EncoderType.One, _1to1View);
		}

		#endregion

		#region Device firmware update

		/// <summary>
		/// Provides a dialog to upload ssl certificates.
		/// </summary>
		/// <param name="devices"></param>
		public static void ShowUploadCertificatesDialog(ArrayList devices, System.Windows.Forms.Control owner, Certificates.Certificates.DeviceValueCollection valueCollection = null)
		{
			// The upload size limit drops from 4040 to 2040 as soon as any selected device has
			// SWVersionInt below 1600. The limit is passed to the file picker.
			int maxSize = 4040;
			
			foreach (IDevice device in devices)
			{
				if (device.SWVersionInt < 1600)
				{
					maxSize = 2040;
					break;
				}
			}

			string filename = Britetec.VidosLite.ConfigManager.Utility.FileTools.ShowOpenFileDialog(owner, tr("Choose a File to Upload"), tr("SSL certificate") + " (*.pem)|*.pem", null, maxSize);
			if (string.IsNullOrEmpty(filename))
				return;

			NetworkDataTransferDialog dlg = new NetworkDataTransferDialog();
			dlg.Text = tr("SSL Certificate Upload");

			// Multipart upload: the file is sent in a part named "file", with its bare file name
			// and octet-stream type.
			dlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;

			dlg.TransferOptions.MimeInfo = new MimeInfo();
			dlg.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
			dlg.TransferOptions.MimeInfo.AddContentDisposition("filename", PathFileTools.GetFileName(filename, true));
			dlg.TransferOptions.MimeInfo.AddContentType("application/octet-stream");

			dlg.TransferOptions.UploadFile = new TargetFile(filename, -1, 0);

			// Runs per target device. It adds a "certUsageHttps" name disposition only when the
			// caller's value collection has an entry for that device with certificate options.
			dlg.TransferOptions.UpdateMimeInfo = delegate(MimeInfo mime, IDevice dev)
			{
				Certificates.Certificates.ValueCollection val = null;

				if (valueCollection != null &&
					valueCollection.TryGetValue(dev, out val) && val	!= null &&
					val != null && val.CertificateOptions != null)
				{
					mime.AddContentDisposition("name", "certUsageHttps");
				}
			};

			dlg.SetDevices(devices);
			dlg.ShowDialog(owner);
			dlg.Dispose();
		}

		public static void ShowUploadImageDialog(IEnumerable<IDevice> devices, System.Windows.Forms.Control owner, string dlgText, string filename)
		{
			// The picked file is what gets uploaded; the filename parameter is only the name
			// announced in the MIME header.
			string name = Britetec.VidosLite.ConfigManager.Utility.FileTools.ShowOpenFileDialog(owner, tr("Choose a File to Upload"), tr("JPEG image") + "|*.jpg", null, -1);
		
			if (string.IsNullOrEmpty(name))
				return;

			NetworkDataTransferDialog dlg = new NetworkDataTransferDialog();
			dlg.Text = dlgText;

			dlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;

			dlg.TransferOptions.MimeInfo = new MimeInfo();
			dlg.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
			dlg.TransferOptions.MimeInfo.AddContentDisposition("filename", filename);
			dlg.TransferOptions.MimeInfo.AddContentType("application/octet-stream");

            //Este is sent to this url
            dlg.TransferOptions.UrlPath = "upload_ext.htm";

			dlg.TransferOptions.UploadFile = new TargetFile(name, -1, 0);

			dlg.SetDevices(devices);
			dlg.ShowDialog(owner);
			dlg.Dispose();
		}

		public static void ShowUploadLLM(ArrayList devices, System.Windows.Forms.Control owner)
		{
			string name = Britetec.VidosLite.ConfigManager.Utility.FileTools.ShowOpenFileDialog(owner, tr("Choose a File to Upload"), tr("LLM files") + "|*.swu", null, -1);

			if (string.IsNullOrEmpty(name))
				return;

			NetworkDataTransferDialog dlg = new NetworkDataTransferDialog();
			dlg.Text = tr("Upload of LLM");

			dlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
			// This upload uses the net client option and posts to upload.htm.
			dlg.TransferOptions.UseNetClient = true;

			dlg.TransferOptions.MimeInfo = new MimeInfo();
			dlg.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
			dlg.TransferOptions.MimeInfo.AddContentDisposition("filename", Path.GetFileName(name));
			dlg.TransferOptions.MimeInfo.AddContentType("application/octet-stream");

			//Este is sent to this url
			dlg.TransferOptions.UrlPath = "upload.htm";

			dlg.TransferOptions.UploadFile = new TargetFile(name, -1, 0);

			dlg.SetDevices(devices);
			dlg.ShowDialog(owner);
			dlg.Dispose();
		}

		/// <summary>
		/// Downloads the maintenance log of each selected device into a folder the user picks: the
		/// support data bundle from iSCSI storage systems, the log file over HTTP from the others.
		/// Each file is saved as "&lt;URL ID&gt;_&lt;file name&gt;".
		/// </summary>
		public static void Download(ArrayList devices, System.Windows.Forms.Control owner)
		{
			string folder;
			// Cancelling the folder picker ends the method before any transfer is set up.
			using (FolderBrowserDialog folderDlg = new FolderBrowserDialog())
			{
				folderDlg.Description = tr("Select directory:");
				if (folderDlg.ShowDialog(owner) != DialogResult.OK)
					return;
				folder = folderDlg.SelectedPath;
			}

			var tasks = new Dictionary<IDevice, NetworkDataTransferDialog.TaskOptions>();
			foreach (IDevice device in devices)
			{
				// iSCSI storage gets the NetApp task type; all other devices fetch the log path
				// over HTTP. The same device listed twice makes Add throw.
				tasks.Add(device, device.DeviceClassType == DeviceClassType.Iscsi
					? new NetworkDataTransferDialog.TaskOptions(NetworkDataTransferDialog.TaskTypeEn.NetApp)
					: new NetworkDataTransferDialog.TaskOptions(MaintenanceLogUrlPath));
			}

			NetworkDataTransferDialog dlg = new NetworkDataTransferDialog();
			dlg.Text = tr("Maintenance Log Download");
			dlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Download;
			dlg.TransferOptions.DownloadFile = new TargetFile(MaintenanceLogFileName, folder);
			dlg.SetDevices(tasks);
			dlg.ShowDialog(owner);
			dlg.Dispose();
		}

		/// <summary>
		/// Path on a device's web server that serves its maintenance log, and the name it is saved under.
		/// </summary>
		private const string MaintenanceLogUrlPath = "maintenance_log.txt";
		private const string MaintenanceLogFileName = "maintenance_log.txt";

		/// <summary>
		/// Loads an image, shrinks it to the resolution the devices support, converts it to the
		/// pixel format they support, and uploads it to upload.htm as logo_&lt;n&gt;x&lt;n&gt;.bmp.
		/// When the original BMP can be sent unchanged it is uploaded directly; otherwise a
		/// temporary BMP is written first.
		/// </summary>
		public static void ShowUploadStampingBitmap(ArrayList devices, System.Windows.Forms.Control owner)
		{
			string name = Britetec.VidosLite.ConfigManager.Utility.FileTools.ShowOpenFileDialog(
				owner,
				tr("Choose a File to Upload"),
				tr("Image files") + "|*.bmp;*.jpg;*.png;*.gif",
				null, -1);

			if (string.IsNullOrEmpty(name))
				return;

			Bitmap image = null;

			try
			{
				// GDI+ needs the source stream to stay open for a Bitmap's lifetime, so the image
				// is copied into an independent Bitmap before the stream closes.
				using (FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					using (var orgImage = new Bitmap(fs))
					{
						image = new Bitmap(orgImage);
					}
				}
			}
			catch
			{
				// Any load failure ends the method silently.
				image?.Dispose();

				return;
			}

			try
			{
				// Any file that is not a BMP must be re-encoded before upload.
				bool needTempBitmap = !name.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase);

				//check if need to resize bmp
				DynLayoutTools.DSImageResolutionEn res = DynLayoutTools.GetDSImageResolution(devices);

				int wh = 0;

				// The side length comes from the devices' common stamping resolution; anything
				// other than 300 or 1024 falls back to 128.
				switch (res)
				{
					case DynLayoutTools.DSImageResolutionEn._300x300:
						wh = 300;
						break;
					case DynLayoutTools.DSImageResolutionEn._1024x1024:
						wh = 1024;
						break;
					default:
						wh = 128;
						break;
				}

				//it must be resize
				if (image.Width > wh || image.Height > wh)
				{
					Bitmap resizedImage = CMImageConverter.Resize(image, wh, wh);

					image.Dispose();
					image = resizedImage;
					needTempBitmap = true;
				}

				//check if need to convert bmp
				PixelFormat format = PixelFormat.Format8bppIndexed;
				
				DynLayoutTools.DSImageColorsEn fileColors = DynLayoutTools.GetDSImageColors(devices);

				if (fileColors == DynLayoutTools.DSImageColorsEn._16M)
				{
					format = PixelFormat.Format24bppRgb;
				}

				//it must be converted
				if (image.PixelFormat != format)
				{
					Bitmap convertedImage = CMImageConverter.ConvertFormat(image, format);

					image.Dispose();
					image = convertedImage;
					needTempBitmap = true;
				}

				// For example, wh = 300 gives "logo_300x300.bmp"; this is the name the device
				// receives.
				string targetFilename = string.Format("logo_{0}x{0}.bmp", wh);

				if (needTempBitmap)
				{
					// A GUID prefix keeps concurrent uploads from overwriting each other's
					// temporary file; the temp folder is created when missing.
					string path = Config.GetTmpPath();
					if (!Directory.Exists(path)) Directory.CreateDirectory(path);
					name = Path.Combine(path, string.Format("{0}_{1}", Guid.NewGuid().ToString("N"), targetFilename));//it save the bmp in tmp folder for upload
					// Through a file stream, so the path is opened as the program's other files are (a native save under
					// Mono does not take the backslash path).
					using (FileStream fs = new FileStream(name, FileMode.Create, FileAccess.Write))
						image.Save(fs, ImageFormat.Bmp);
				}

				NetworkDataTransferDialog dlg = new NetworkDataTransferDialog();
				dlg.Text = DeviceTools.tr("Display Stamping Logo File Upload");

				dlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;

				dlg.TransferOptions.MimeInfo = new MimeInfo();


				// The part is named "stampingbitmap", with the fixed logo file name and type
				// image/bmp.
				dlg.TransferOptions.MimeInfo.AddContentDisposition("name", "stampingbitmap");
				dlg.TransferOptions.MimeInfo.AddContentDisposition("filename", targetFilename);
				dlg.TransferOptions.MimeInfo.AddContentType("image/bmp");

				dlg.TransferOptions.UrlPath = "upload.htm";

				dlg.TransferOptions.UploadFile = new TargetFile(name, -1, 0);

				dlg.SetDevices(devices);
				dlg.ShowDialog(owner);
				dlg.Dispose();
			}
			finally
			{
				// Disposes whichever bitmap is current, whether original, resized or converted.
				image?.Dispose();
			}
		}

		#endregion

		#region Misc

		public static void StartDivarConfigTool(IDevice device)
		{
            // Only DiVAR device classes are handled; other devices return at once.
            if (device == null || (!(device is DivarDevice) && !(device is DivarAN3k5kDevice)))
            {
                return;
            }

			DeviceType type = device.Type;

			switch (type)
			{
				// The query fragment is appended straight to the device's HttpUrl.
				case DeviceType.Divar600:
				case DeviceType.Divar600LanonlyPowerup:
					//Do not use DivarTools.ConfigTool. Divar_Config.exe is only suitable for DivARs and exits for DiBos otherwise 
					ShowInWebBrowser(device, "&config_start=1");
					break;
				case DeviceType.Divar700HD3:
				case DeviceType.Divar700HD5:
				case DeviceType.Divar700XFlexis:
				case DeviceType.Divar700UWFlexis:
				case DeviceType.Divar003Cv2:
				case DeviceType.Divar003C:
				case DeviceType.Divar003Cex:
					// Nothing to do there, open WebUI instead
					ShowInWebBrowser(device);
					break;
				case DeviceType.Divar700:
				case DeviceType.Divar700LanonlyPowerup:
					// The external configuration tool runs hidden with redirected output, started
					// through ProcessExecutorCollection.
					Process p = new Process();
					p.StartInfo.FileName = Settings.Settings.DivarConfigToolExe;
					// A non-empty username is quoted, for example /u"user"; an empty one leaves a
					// bare /u.
					string user = device.URL.Username.Length > 0 ? "\"" + device.URL.Username + "\"" : "";
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.RedirectStandardError = true;

					if (device.URL.SecurePassword.Length > 0)
					{
						// The password is unwrapped only inside Use. It is quoted, used to build
						// the arguments, and after the process starts both the quoted password and
						// the argument string are passed to Overwrite.
						Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.Use(device.URL.SecurePassword, pass =>
							{
								string passwdSafe = "\"" + pass + "\"";
								p.StartInfo.Arguments = string.Format("/h{0} /u{1} /p{2}", device.URL.ID, user, passwdSafe);

								Britetec.VidosLite.ConfigManager.Utility.ProcessExecutorCollection.Add(p).Start();

								Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.Overwrite(passwdSafe);
								Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.Overwrite(p.StartInfo.Arguments);
							}
						);
					}
					else
					{
						// Without a stored password the tool still gets a bare /p switch.
						p.StartInfo.Arguments = string.Format("/h{0} /u{1} /p{2}", device.URL.ID, user, string.Empty);
						Britetec.VidosLite.ConfigManager.Utility.ProcessExecutorCollection.Add(p).Start();
					}
					break;
				// Other DiVAR types are ignored.
				default:
					return;
			}
		}

		public static void PingDevice(IDevice device)
		{
			if (device == null) return;

			try
			{
				string id = "";
				// A valid domain name is preferred over the IP address. ping is run with 10 echo
				// requests and the target is quoted.
				if (device.URL.IsValidDomainName) id = device.URL.DomainName;
				else id = device.URL.IpAddress;

				Process.Start("ping.exe", "-n 10 \"" + id + "\"");
			}
			catch (Exception e)
			{
				TopMostMessageBox.Show("Error running ping: " + e.Message,
					DeviceTools.tr("Error"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Ask if device can be reseted or not.
		/// </summary>
		public static bool ConfirmReboot()
		{
			DialogResult rslt = TopMostMessageBox.Show(DeviceTools.tr("Do you really want to reboot the device?"),
				DeviceTools.tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

			// Only an explicit Yes confirms.
			return (rslt == DialogResult.Yes);
		}

		/// <summary>
		/// Both are shared by ResetDevices and RebootTimer_Elapsed; the list is static, so only one
		/// delayed reset batch exists at a time.
		/// </summary>
		private static Timer m_rebootTimer = new Timer();
		private static List<IDevice> m_rebootDevices = new List<IDevice>();

		/// <summary>
		/// A delay of 0 resets each target device immediately. A positive delay queues them and
		/// starts the one-shot timer with the delay as its interval in milliseconds. A negative
		/// delay queues them but starts no timer.
		/// </summary>
		public static void ResetDevices(IResourceView resView, int delay = 0)
		{
			// Clearing first drops devices queued by an earlier delayed call that has not fired
			// yet.
			m_rebootDevices.Clear();
			foreach (IDevice device in resView.Targets.Devices)
			{
				if (delay == 0)
				{
					device.ResetHardware(true);
				}
				else
				{
					m_rebootDevices.Add(device);
				}
			}

			if (delay > 0)
			{
				m_rebootTimer.Interval = delay;
				m_rebootTimer.Start();
			}

			// The reset message is shown on the selected page for both the immediate and the
			// delayed case.
			var page = resView.SelectedPage;

            if (page != null)
			{
				page.ShowResetDevicesMessage(null);
			}
		}

		private static void RebootTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Resets exactly the devices queued by the last ResetDevices call.
			foreach (IDevice device in m_rebootDevices)
			{
				device.ResetHardware(true);
			}

			//Clear list because it is a static
			m_rebootDevices.Clear();
		}

		public static int GetMinVideoInputCount(IEnumerable<IDevice> devices)
		{
			// An empty sequence gives 0 instead of the sentinel below.
			if (devices.Count() == 0)
            {
                return 0;
            }

			// 100000 is a start value larger than any real count; the loop keeps the minimum.
			// Counts 4, 1 and 2 give 1.
			int vcnt = 100000;
			foreach (IDevice dev in devices)
			{
				if (vcnt > dev.Capabilities.VideoInputCount)
				{
					vcnt = dev.Capabilities.VideoInputCount;
				}
			}
			return vcnt;
		}

		/// <summary>
		/// Rules are applied in order. RCP+ types get srvadmin for the storage manager family and
		/// service otherwise. iSCSI returns empty. The switch then overrides for RTSP by
		/// manufacturer and for DiVAR or DiBos types. A manufacturer that is not listed keeps the
		/// value set so far.
		/// </summary>
		public static string GetDefaultDeviceAdminUser(DeviceType deviceType, string manufacturer = "")
		{
			string user = string.Empty;

            if (Device.IsDeviceClassType(deviceType, DeviceClassType.Rcpp))
            {
				user = RcppDevice.IsStorageManagerFamilyT(deviceType) ? "srvadmin" : "service";
			}

            if (Device.IsDeviceClassType(deviceType, DeviceClassType.Iscsi))
            {
                return string.Empty;
            }

			switch (deviceType)
			{
				//for generic cameras use the manufacturer specific username
				case DeviceType.Rtsp:
					// The manufacturer must match exactly, in the spelling GetManufacturerName
					// produces.
					switch (manufacturer)
					{
						case "AXIS":
							user = "root";
							break;
						case "Sony":
						case "Panasonic":
							user = "admin";
							break;
					}
					break;
				case DeviceType.Divar700:
				case DeviceType.Divar700LanonlyPowerup:
				case DeviceType.DiBos:
					user = "Administrator";
					break;
				case DeviceType.Divar600:
				case DeviceType.Divar600LanonlyPowerup:
				case DeviceType.Divar700HD3:
				case DeviceType.Divar700HD5:
				case DeviceType.Divar700XFlexis:
				case DeviceType.Divar700UWFlexis:
				case DeviceType.Divar003Cv2:
				case DeviceType.Divar003C:
				case DeviceType.Divar003Cex:
					user = "ADMINISTRATOR";
					break;
			}

			return user;
		}

		/// <summary>
		/// Class-based variant. iSCSI and unlisted classes give an empty name. ONVIF depends on the
		/// manufacturer, DiVAR and DiBos classes on the exact type with Administrator as fallback,
		/// and Gartevo always gets Admin.
		/// </summary>
		public static string GetDefaultDeviceAdminUser(DeviceClassType deviceClassType, DeviceType deviceType, string manufacturer = "")
		{
			string user = string.Empty;

			if (deviceClassType == DeviceClassType.Iscsi)
			{
				return string.Empty;
			}

			switch (deviceClassType)
			{
				case DeviceClassType.Rcpp:
					user = RcppDevice.IsStorageManagerFamilyT(deviceType) ? "srvadmin" : "service";
					break;
				case DeviceClassType.Onvif:
					switch (manufacturer)
					{
						case "AXIS":
							user = "root";
							break;
						case "Sony":
						case "Panasonic":
							user = "admin";
							break;
					}
					break;
				case DeviceClassType.Divar:
				case DeviceClassType.DivarAN3k5k:
				case DeviceClassType.DiBos:
					switch (deviceType)
					{
						case DeviceType.Divar600:
						case DeviceType.Divar600LanonlyPowerup:
						case DeviceType.Divar700HD3:
						case DeviceType.Divar700HD5:
						case DeviceType.Divar700XFlexis:
						case DeviceType.Divar700UWFlexis:
						case DeviceType.Divar003Cv2:
						case DeviceType.Divar003C:
						case DeviceType.Divar003Cex:
							user = "ADMINISTRATOR";
							break;
						case DeviceType.DiBos:
							user = "Administrator";
							break;
                        case DeviceType.DiBosAn5xhHd:
                            user = "Admin";
                            break;
                        default:
							user = "Administrator";
							break;
					}
					break;
				case DeviceClassType.Gartevo:
					user = "Admin";
					break;
			}

			return user;
		}

		/// <summary>
		/// Gets the progID of the device.
		/// </summary>
		/// <param name="type">The device type</param>
		/// <returns></returns>
		public static string GetProgID(DeviceType type)
		{
			// Types without a proxy give an empty string.
			switch (type)
			{
				case DeviceType.Divar600:
				case DeviceType.Divar600LanonlyPowerup:
					return "GCA.Divar600.DeviceProxy";
				case DeviceType.Divar700:
				case DeviceType.Divar700LanonlyPowerup:
					return "GCA.Divar700.DeviceProxy";
				case DeviceType.Divar700HD3:
				case DeviceType.Divar700HD5:
				case DeviceType.Divar700XFlexis:
				case DeviceType.Divar700UWFlexis:
				case DeviceType.Divar003Cv2:
				case DeviceType.Divar003C:
				case DeviceType.Divar003Cex:
					return "GCA.DVR5000.DeviceProxy";
				case DeviceType.Rtsp:
					return "GCA.RTSP.DeviceProxy";
				default:
					return "";
			}
		}

		/// <summary>
		/// Gets the name of the device in GUI.
		/// </summary>
		/// <param name="type">The device type.</param>
		/// <param name="biComType">The bi-com device type.</param>
		/// <returns></returns>
		public static string GetGUITypeString(DeviceType type, BiComDeviceType biComType)
		{
			// BiCom types use the BiCom-specific name when the BiCom type is known; every other
			// case falls back to the generic type string.
			switch (type)
			{
				case DeviceType.BiCom3TFixed:
				case DeviceType.BiCom3T:
				case DeviceType.BiCom1TFixed:
				case DeviceType.BiCom1THW:
					if (biComType != BiComDeviceType.Unknown)
					{
						return BiComDeviceProperties.GetDeviceTypeString(biComType);
					}
					break;
			}

			return DeviceTypes.GetTypeString(type);
		}

		public static string GetManufacturerName(string name)
		{
			if (name == null) return "";

			// Matching is case-insensitive and by substring, checked in this order, so a name
			// containing both "sony" and "axis" returns "AXIS".
			string lname = name.ToLower();

			if (lname.Contains("axis")) 
			{
				return "AXIS";
			}

			if (lname.Contains("ixdalin"))
			{
				return "Ixdalin";
			}

			if (lname.Contains("panasonic"))
			{
				return "Panasonic";
			}
			
			if (lname.Contains("sony"))
			{
				return "Sony";
			}

			// Unrecognized names come back unchanged, with the original casing.
			return name;
		}

		public static void AddDevicesToDeviceManager()
		{
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();

			openFileDialog.Filter = "Text files (*.txt)|*.txt*";
			openFileDialog.InitialDirectory = @"C:\";
			openFileDialog.Multiselect = true;

			// The dialog is disposed before the result is checked; the file names were already
			// copied out.
			DialogResult drslt = openFileDialog.ShowDialog();
			string[] filenames = openFileDialog.FileNames;
			openFileDialog.Dispose();

			if (drslt != DialogResult.OK) return;

			AddDevicesToDeviceManager(filenames);
            // The network scan runs only after a confirmed import.
            NetworkScanRcpPlusDevices.Scan();
		}



		/// <summary>
		/// Imports device URLs, one per line, from text files. DeviceAdded events are batched:
		/// collection mode is switched on, every device is added, then the mode is switched off and
		/// the collected events are sent in one go.
		/// </summary>
		private static void AddDevicesToDeviceManager(string[] fileNames)
		{
			if (fileNames.Count() == 0) return;

			DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = true;

			foreach (string fileName in fileNames)
			{
				if (File.Exists(fileName))
				{
					long length = 0;
					// A file whose information cannot be read is skipped without any message.
					try
					{
						FileInfo info = new FileInfo(fileName);
						length = info.Length;
					}
					catch
					{
						continue;
					}

					TextReader reader = new StreamReader(fileName);
					string line = reader.ReadLine();

					while (line != null)
					{
						string l = line.Trim();

						// Blank lines and lines that are not valid URLs are ignored.
						if (l.Length > 0 && NetUtil.IsValidURL(l))
						{ 
							// Every imported device starts as an RCP+ device of unknown type, with
							// the line as both name and URL. It stays in the manager while
							// unreachable, and its initial values are loaded right away.
							IDevice device = new RcppDevice(DeviceType.Unknown, l, new Url(l));

							device.KeepDeviceInDeviceManagerWhileUnreachable = true;

							device.XmlDeviceDetails = new XmlDeviceDetails();
							device.XmlDeviceDetails.IpAddressV4 = device.URL.IpAddressV4;
							DeviceManager.Add(device);

							device.LoadInitialValues(LoadInitialValuesMode.All, null);
						}

						line = reader.ReadLine();
					}

					reader.Close();
				}
			}

			DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
			DeviceManager.SendEventsDeviceAdded();
		}

		#endregion

		#region Check Target Properties

		public static bool IsSender(IDevice device)
		{
			if (device == null)
				return false;

			// A device counts as a sender when its type's feature set has the Encoder flag.
			return device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder);
		}

		public static bool IsCamera(ArrayList devices)
		{
			if (devices == null) return false;
			if (devices.Count == 0) return false;

			foreach (IDevice device in devices)
			{
				// Every device must be in the camera category; an empty list is false.
				if (device.Capabilities.DeviceCategory != CommonDeviceCapabilities.DeviceCategoryEn.Camera) return false;
			}

			return true;
		}

		public static DeviceFeature AndFeatures(ArrayList devices)
		{
			// Starts with all bits set and intersects each device's feature set. {A|B} and {B|C}
			// give B; an empty list gives None.
			DeviceFeature and = DeviceFeature.MaxValue;

			if (devices == null) return DeviceFeature.None;
			if (devices.Count == 0) return DeviceFeature.None;

			foreach (IDevice device in devices)
			{
				and &= device.TypeInfo.FeatureSet;
			}

			return and;
		}


		/// <summary>
		/// Decides whether a settings file can be transferred to all selected devices. An empty
		/// hardware ID asks the user directly, even when showMessages is false. Otherwise the loop
		/// stops at the first problem: an unsupported class, RCP+ mixed with ONVIF, a different
		/// RCP+ hardware ID, or an outdated firmware on one specific type.
		/// </summary>
		public static bool IsPossibleSettingsDistribute(IEnumerable<IDevice> devices, string hardwareID, string sv, bool showMessages=true)
		{
			if (devices == null) return false;
			if (devices.Count() == 0) return false;

			if (hardwareID.Length == 0)
			{
				var dlgResult = TopMostMessageBox.Show(DeviceTools.tr("The settings file does not contain the hardware type. Transferring settings from a different hardware type will cause inconsistent configuration.\nDo you want to continue?"),
					DeviceTools.tr("Warning"),
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning);

				return dlgResult == DialogResult.Yes ? true : false; // #12272 leaving this function appears to be as save an action as choosing another set of settings
			}
			
			bool rcppDevPresent = false;
			bool onvifDevPresent = false;
			string errMsg = "";
			string errMsgMulit = DeviceTools.tr("Multiple device types. Transferring not possible.");

			foreach (IDevice device in devices)
			{
				switch (device.DeviceClassType)
				{
					// DiVAR, DiBos and Gartevo classes cannot receive settings; the message names
					// the first such device.
					case DeviceClassType.Divar:
					case DeviceClassType.DivarAN3k5k:
					case DeviceClassType.DiBos:
					case DeviceClassType.Gartevo:
						errMsg = DeviceCreator.TranslatedMessages.DeviceNotSupported + " " + device.URL.ID;
						break;
					case DeviceClassType.Onvif:
						onvifDevPresent = true;
						if (rcppDevPresent)
							errMsg = errMsgMulit;
						break;

					case DeviceClassType.Rcpp:
						rcppDevPresent = true;
						if (onvifDevPresent)
							errMsg = errMsgMulit;

						// The device's hex HWVersion is parsed, mapped to a hardware ID and
						// formatted as two upper-case hex digits; an ID of 10 becomes "0A". Any
						// difference from the file's ID blocks the transfer.
						if (hardwareID != string.Format("{0:X2}", DeviceTypes.GetRcppHwId(Convert.ToUInt32(device.HWVersion, 16))))
							errMsg = errMsgMulit;

						// This firmware check runs only when no earlier error was found for the
						// device.
						if (errMsg.Length == 0 && device.Type == DeviceType.VIPX1600XFM4 && VersionTools.IsFirmwareVersion(device.SWVersion, "<", "08000592"))
							errMsg = DeviceTools.tr("Settings file has obsolete firmware version.");
						break;
				}

				// The first error ends the scan; classes not listed, such as iSCSI, pass without
				// checks.
				if (errMsg.Length > 0) break;
			}

			// A detected problem returns false. The message is shown only when showMessages is
			// on.
			if (errMsg.Length > 0)
			{
				if (showMessages)
					TopMostMessageBox.Show(errMsg,
						DeviceTools.tr("Transfer Settings"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return false;
			}

			return true;
		}

		/// <summary>
		/// checks whether the devices can be added to a system
		/// </summary>
		/// <param name="devices">the devices to be evaluated</param>
		/// <returns>true if all devices can be added</returns>
		public static bool IsPossibleAddDeviceToSystem(IEnumerable<IDevice> devices)
		{
			// Each refusal is logged with its reason at information level.
			if (devices == null)
			{
				CmLog.Log(LoggingType.Information, "DeviceTools.IsPossibleAddDeviceToSystem: false - devices == null");
				return false;
			}
			if (devices.Count() == 0)
			{
				CmLog.Log(LoggingType.Information, "DeviceTools.IsPossibleAddDeviceToSystem: false - devices.Count == 0");
				return false;
			}

			List<DeviceClassType> types = new List<DeviceClassType>();

			foreach (IDevice device in devices)
			{
				//if device is unknown, it can't be added at all
				if ((device.Type == DeviceType.Unknown) || device.Error != null)
				{
					CmLog.Log(LoggingType.Information, "DeviceTools.IsPossibleAddDeviceToSystem: false - device.Type == DeviceType.Unknown || device.DuplicateAddress");
					return false;
				}

				types.Add(device.DeviceClassType);

				// A device already present in every system config has nowhere left to go.
				if (SystemConfigCollection.DeviceIncludedInAllConfigs(device))
				{
					CmLog.Log(LoggingType.Information, "DeviceTools.IsPossibleAddDeviceToSystem: false - SystemConfigCollection.DeviceIncludedInAllConfigs(device)");
					return false;
				}

				// A storage-manager device that is itself registered as a system config cannot be
				// added.
				if (device.IsStorageManagerFamily && SystemConfigCollection.Get(device.URL.ID) != null)
				{
					CmLog.Log(LoggingType.Information, "DeviceTools.IsPossibleAddDeviceToSystem: false - device.IsStorageManagerFamily && SystemConfigCollection.Get(device.URL.ID) != null");
					return false;
				}
			}

			types = types.Distinct().ToList();

			// iSCSI cannot be mixed with other classes. [Iscsi, Rcpp] is refused, while [Iscsi,
			// Iscsi] reduces to one distinct class and is allowed.
			if (types.Contains(DeviceClassType.Iscsi) && types.Count > 1)
			{
				CmLog.Log(LoggingType.Information, "DeviceTools.IsPossibleAddDeviceToSystem: false - types.Contains(DeviceClassType.Iscsi) && types.Count > 1");
				return false;
			}

			return true;
		}

		/// <summary>
		/// checks whether enough licensed channels are left for the devices
		/// </summary>
		/// <param name="devices">the devices to be checked for</param>
		/// <param name="showMessages">whether to show a message if not enough channels are left</param>
		/// <param name="systemConfig">the system config to be used</param>
		/// <returns>true if enough licensed channels are left</returns>
		public static bool EnoughLicensedChannels(IEnumerable<IDevice> devices, bool showMessages, ISystemConfig systemConfig)
		{
			// Nothing to check means enough channels.
			if (devices == null) return true;
			if (devices.Count() == 0) return true;

			VrmLicenseInformation licInfo = null;

			// Only server configs carry license information; every other config, or a missing
			// license record, passes.
			if (systemConfig is SystemConfigServer)
			{
				licInfo = (systemConfig as SystemConfigServer).VrmLicenseInformation;
			}
			else
			{
				return true;
			}

			if (licInfo == null)
			{
				return true;
			}

			List<bool> resolvedList = null;
			// The remaining channels are licensed minus used, for example 16 minus 10 leaves 6.
			int maxNumber = licInfo.LicensedChannels - licInfo.UsedChannels;
			int usedNumber = 0;

			foreach (IDevice dev in devices)     
			{
				// Running total across devices. With 6 remaining and two devices needing 4 each,
				// the second device makes 8, which exceeds 6 and fails. The resolved list is not
				// used.
				usedNumber += DeviceCreator.GetLicensesNeeded(dev, dev.Capabilities.VideoInputCount, out resolvedList);

				if (usedNumber > maxNumber)
				{
					if (showMessages)
					{
						TopMostMessageBox.Show(tr("Not enough licensed channels."),
							tr("Error"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
					}
					return false;
				}	
			}

            return true;
		}

		/// <summary>
		/// returns whether all devices are online
		/// </summary>
		/// <param name="devices">the list of devices to be evaluated</param>
		/// <param name="showMessages">whether to show the message or not; varies depending on from where this method is called</param>
		/// <returns>true if all devices are online</returns>
		public static bool AllDevicesOnline(System.Collections.ArrayList devices, bool showMessages)
		{
			if (devices == null)
			{
				return false;
			}
			if (devices.Count == 0)
			{
				return false;
			}

			List<List<string>> list = new List<List<string>>();
			List<string> header = new List<string>();
			header.Add(tr("Device"));
			header.Add(tr("Device Type"));

			foreach (IDevice device in devices)
			{
				// Without messages the first offline device returns false at once. With messages
				// all offline devices are collected into rows of URL ID and type name.
				if (!device.StatusAvailable)
				{
					if (showMessages)
					{
						List<string> newItem = new List<string>();
						newItem.Add(device.URL.ID);
						newItem.Add(device.TypeInfo.Name);
						list.Add(newItem);
					}
					else
					{
						return false;
					}
				}
			}

			// The collected rows are shown in one dialog, and the result is false.
			if (list.Count > 0)
			{
				MsgListDialog dlg = new MsgListDialog(DeviceTools.tr("The following devices are offline:"), "",
					header, list, DeviceTools.tr("Error"), MessageBoxButtons.OK);
				dlg.Width = 600;
				dlg.ShowDialog();
				dlg.Dispose();
				return false;
			}

			return true;
		}


		/// <summary>
		/// return whether the devices are unlocked
		/// </summary>
		/// <param name="devices">the list of devices to be evaluated</param>
		/// <param name="showMessages">whether to show the message or not; varies depending on from where this method is called</param>
		/// <returns>true if devices are not locked</returns>
		public static bool AllDevicesUnlocked(System.Collections.ArrayList devices, bool showMessages)
		{
			if (devices == null)
			{
				return false;
			}
			if (devices.Count == 0)
			{
				return false;
			}

			List<List<string>> list = new List<List<string>>();
			List<string> header = new List<string>();
			header.Add(tr("Device"));
			header.Add(tr("Device Type"));

			foreach (IDevice device in devices)
			{
				// Same pattern as AllDevicesOnline, applied to locked devices.
				if (device.Locked)
				{
					if (showMessages)
					{
						List<string> newItem = new List<string>();
						newItem.Add(device.URL.ID);
						newItem.Add(device.TypeInfo.Name);
						list.Add(newItem);
					}
					else
					{
						return false;
					}
				}
			}

			if (list.Count > 0)
			{
				MsgListDialog dlg = new MsgListDialog(DeviceTools.tr("The following devices are locked:"), "",
					header, list, DeviceTools.tr("Error"), MessageBoxButtons.OK);
				dlg.Width = 600;
				dlg.ShowDialog();
				dlg.Dispose();
				return false;
			}

			return true;
		}

		/// <summary>
		/// process whether a device is in the force password mode 
		/// </summary>
		/// <param name="devices">the devices to be evaluated</param>
		/// <returns>true if a device is in the force password mode</returns>
		public static bool DeviceIsInForcePwdMode(System.Collections.ArrayList devices)
		{
			if (devices == null)
			{
				return false;
			}
			if (devices.Count == 0)
			{
				return false;
			}

			foreach (IDevice device in devices)
			{
				// True as soon as any device is in force-password mode.
				if (device.Capabilities.IsInForcePwdMode)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// whether the device is managed by VRM or not
		/// </summary>
		/// <param name="devices">devices to be evaluated</param>
		/// <returns>returns whether the device is managed by VRM or not</returns>
		public static bool DeviceIsManagedByVRM(System.Collections.ArrayList devices)
		{
			// True as soon as any device has a managing VRM in recording entry 0 or 1; an empty
			// list gives false.
			foreach (IDevice dev in devices)
			{
				// Only entries 0 and 1 are checked, which are the primary and secondary
				// recordings. A device without a recording manager (any but RCP+) has none.
				if ((dev.RecordingManager?.Recording != null) && (dev.RecordingManager.Recording.Count() > 0))
				{
					//===
					// check entry 0, which is normally the VRM primary
					//===
					if (dev.RecordingManager.Recording[0] != null)
					{
						if (dev.RecordingManager.Recording[0].ManagingVRM != null)
						{
							return true;
						}
					}

					//===
					// check entry 1 (if exists), which is the DualRed secondary
					//===
					if (dev.RecordingManager.Recording.Count() >= 2)
					{
						if (dev.RecordingManager.Recording[1] != null)
						{
							if (dev.RecordingManager.Recording[1].ManagingVRM != null)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// whether device is valid for certificates upload
		/// </summary>
		/// <param name="devices"></param>
		/// <returns>returns whther device is valid for certificates upload</returns>
		public static bool IsPossibleUploadCertificate(System.Collections.ArrayList devices)
		{
			if (devices == null) return false;
			if (devices.Count == 0) return false;

			foreach (IDevice device in devices)
			{
				// These classes never accept certificate uploads.
				if ((device.DeviceClassType == DeviceClassType.Gartevo) || (device.DeviceClassType == DeviceClassType.DiBos)
					|| (device.DeviceClassType == DeviceClassType.Divar) || (device.DeviceClassType == DeviceClassType.DivarAN3k5k)
					|| (device.DeviceClassType == DeviceClassType.Iscsi))
				{
					return false;
				}
				// Among cameras only the VIPX1XF type is allowed.
				if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
				{
					if(device.Type != DeviceType.VIPX1XF)
						return false;
				}

				// Every non-VIPX1XF device needs SWVersionInt of at least 592; the VIPX1XF is
				// exempt from this check.
				if ((device.Type != DeviceType.VIPX1XF) && (device.SWVersionInt < (uint)592))
				{
					return false;
				}
			}
	
			return true;
		}

		/// <summary>
		/// whether device is valid for stamping bitmap upload
		/// </summary>
		/// <param name="devices"></param>
		/// <returns>returns whther device is valid for stamping bitmap upload</returns>
		public static bool IsPossibleUploadStampingBitmap(System.Collections.ArrayList devices)
		{
			if (devices == null) return false;
			if (devices.Count == 0) return false;

			foreach (IDevice device in devices)
			{
				if ((device.DeviceClassType == DeviceClassType.Gartevo) || (device.DeviceClassType == DeviceClassType.DiBos)
					|| (device.DeviceClassType == DeviceClassType.Divar) || (device.DeviceClassType == DeviceClassType.DivarAN3k5k)
					|| (device.DeviceClassType == DeviceClassType.Iscsi))
				{
					return false;
				}

				// These types are refused regardless of firmware.
				if ((device.Type == DeviceType.VIPXD)
					|| (device.Type == DeviceType.VJD7000)
					|| (device.Type == DeviceType.DSAN2800)
					|| (device.Type == DeviceType.VJD8000)
					|| (device.Type == DeviceType.DivarIP3000)
					|| (device.Type == DeviceType.DivarIP5000)
					|| (device.Type == DeviceType.DivarIP7000))
				{
					return false;
				}

				// 0x0610 is 1552 in decimal; a lower SWVersionInt refuses the whole selection.
				if (device.SWVersionInt < (uint)0x0610)
				{
					return false;
				}
			}

			return true;
		}


        /// <summary>
        /// dicides device is valid for maintenance log download feature
        /// </summary>
        /// <param name="devices"></param>
        /// <returns>true if device is valid</returns>
        public static bool IsPossibleDownloadMaintenanceLog(System.Collections.ArrayList devices)
        {
            if (devices == null || devices.Count == 0) return false;

            foreach (IDevice device in devices)
            {
                // Every device must be authenticated.
                if (device.Status != DeviceStatus.Authenticated)
                    return false;

                switch (device.DeviceClassType)
                {
                    case DeviceClassType.Rcpp:
                        // When the selection contains any DSAN2800, every RCP+ device needs
                        // SWVersionInt of at least 0x1001.
                        if (devices.ContainsDevice(DeviceType.DSAN2800) &&
                            (device.SWVersionInt < (uint)0x1001))  // 4097
                        {
                            return false;
                        }
                        // This firmware check applies to the selection as a whole, through the
                        // list extension.
                        if (devices.IsDeviceFirmwareVersion("<", 1426))
                            return false;
                        break;

                    case DeviceClassType.Iscsi:
                        // QEX-2303
                        string typestring = DeviceTypes.GetTypeString(device.Type);
                        // Among iSCSI systems only types whose type string starts with "DSA E2800"
                        // qualify. Other classes pass.
                        if (typestring.StartsWith("DSA E2800") == false)
                            return false;
                        break;
                }
            }

            return true;
        }

		/// <summary>
		/// decides whether all devices selected are known or not
		/// </summary>
		/// <param name="devices"></param>
		/// <returns>true if device is valid in terms of known/unknown</returns>
		public static bool IsKnownDevice(IEnumerable<IDevice> devices)
		{
			if (devices == null) return false;
			if (devices.Count() == 0) return false;

			foreach (IDevice dv in devices)
			{
				// A single unknown device makes the selection unknown.
				if (dv.Type == DeviceType.Unknown)
					return false;
			}

			return true;
		}


		/// <summary>
		/// decides wheter any of the selected devices belonging to the device platform
		/// </summary>
		/// <param name="devices"></param>
		/// <param name="family"></param>
		/// <returns>true if any belongs to device family</returns>
		public static bool HasFamily(IEnumerable<IDevice> devices, DTPlatform family)
		{
			foreach (IDevice dv in devices)
			{
				// True if any device is on the platform; an empty sequence gives false.
				if (dv.TypeInfo.Platform == family)
					return true;
			}

			return false;
		}

		public static DTPlatform CommonPlatform(IEnumerable<IDevice> devices)
		{
			DTPlatform common = DTPlatform.Unknown;
			bool first = true;

			foreach (IDevice dv in devices)
			{
				// The first device sets the platform, and any mismatch gives Unknown. An empty
				// sequence also gives Unknown.
				if (first) common = dv.TypeInfo.Platform;
				else if (common != dv.TypeInfo.Platform) return DTPlatform.Unknown;
				first = false;
			}

			return common;
		}

        public static int RealVideoInputCount(IDevice device)
		{
			// Devices without the Camera feature have no video inputs.
			if(device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera) == false)
				return 0;

            if (device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera)
            {
                // For multi-sensor cameras the loaded camera list wins. Without it, the CPPxx_4
                // product counts as 4 and everything else as 1.
                if(device.Camera.Count!=0)
                    return device.Camera.Count;
                var cppxCount = device.TypeInfo.ProductID;
                if (cppxCount == (int)DTProductID.CPPxx_4)
                    return 4;

                return 1;
            }
            else
            {
                // at very least every camera has one video input
                return 1;
            }	
		}

		public static bool HasImagePipeFeatures(IDevice device)
		{
			// Things marked with the ImagePipe attribute depend on a core library that
			// sadly doesn't exist on older firmwares. On such devices, these items
			// are non-functional, so they should not show up in the GUI at all.
			if (device.TypeInfo.Platform == DTPlatform.CPP13)
				return false;

			int pid = device.TypeInfo.ProductID;
			// These product IDs are excluded as well; all remaining devices show them.
			switch (pid)
			{
				//#3223 Bug Forbidden on this devices
				case (int)DTProductID.CPPxx_2:
				case (int)DTProductID.CPP4_3: //( product 99 ) msq2 ivq2 nbn2 nbn2 din_7000_moni
				case (int)DTProductID.CPP4_11: //(product 107); dr3010
					return false;
			}

			return true;
		}
		#endregion

		#region Reload & Reset for Config Manager (UI changes!!!)
		/// <summary>
		/// When the main window has a grid view, only that is reloaded. Otherwise the selected
		/// resource view is reloaded. If the page has unsaved changes they are saved first, and the
		/// reload runs from the pageValuesSaved event.
		/// </summary>
		public static void ReloadAll(bool reconnect = true,bool enforceLoadInitialValues = false)
		{
			if (GlobalState.Instance != null)
			{
				GridView gridView;
				if (GlobalState.Instance.MainWindow.TryGetGridView(out gridView))
				{
					gridView.Reload();
				}
				else
				{
					bool resViewReload = true;
					IResourceView resView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();

					if (resView != null)
					{
						string refreshAcion = null;

						// A page whose "refreshAcion" attribute is "reload_values" suppresses both
						// the reconnect and the full view reload. The attribute key must match
						// this spelling exactly.
						if (resView.IConfigView.DynTabControl.SelectedPage != null &&
							resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage != null &&
							resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage.Attributes != null &&
							resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage.Attributes.TryGetValue("refreshAcion", out refreshAcion) == true &&
							refreshAcion == "reload_values")
						{
							reconnect = false;
							resViewReload = false;
						}

						Action<IConfigView, LogicDynTabPage, bool, string> completed = null;

						// The handler unsubscribes itself on its first call, so one save triggers
						// one reload.
						completed = (v, x, y, z) =>
						{
							resView.IConfigView.pageValuesSaved -= completed;

							if (reconnect)
							{
								// Every target device reconnects, and then an RCP+ system option
								// is set with 32 zero bytes.
								resView.Targets.Devices.ForEach(d =>
								{
									d.Reconnect();
								});

								RcpSystem.setOption(5, new byte[32]);
							}

							// enforceLoadInitialValues forces the full reload even on a
							// "reload_values" page. Otherwise only the page's values are loaded
							// again.
							if (resViewReload || enforceLoadInitialValues)
							{
								resView.Reload();
							}
							else
							{
								resView.IConfigView.DynTabControl.SelectedPage?.LoadValues();
							}
						};

						//Only save page if any value is modified
						if (resView.IConfigView.DynTabControl.CheckChangedValues())
						{
							// Subscribing before the save starts means the handler is attached
							// before the save can complete.
							resView.IConfigView.pageValuesSaved += completed;
							resView.IConfigView.DynTabControl.SaveDeviceSettings(true);
						}
						else
						{
							// With nothing to save, the reload runs immediately with placeholder
							// arguments.
							completed(null, null, false, string.Empty);
						}						
					}
				}
			}
		}

		private static void IConfigView_pageValuesSaved(IConfigView configView, LogicDynTabPage arg2, bool arg3, string arg4)
		{
			if (configView != null)
			{
				// The handler detaches itself before reloading the saved view's resource view.
				configView.pageValuesSaved -= IConfigView_pageValuesSaved;
			}

			configView.DynTabControl.ResourceView.Reload();
		}

		private static void IConfigView_pageValuesSaved1(IConfigView configView, LogicDynTabPage arg2, bool arg3, string arg4)
		{
			if (configView != null)
			{
				configView.pageValuesSaved -= IConfigView_pageValuesSaved1;
			}

			// After detaching, the initial values of the selected view's devices are loaded again.
			CompleteReloadInitialValuesFromSelectedResourceViewS1();
		}

		private static void CompleteReloadInitialValuesFromSelectedResourceViewS1(DeviceManager.InitialValuesReceivedEvent onTaskFinished = null)
		{
			if (GlobalState.Instance != null && GlobalState.Instance.MainViewResource != null) 
			{
				// Loads every value for all target devices of the selected resource view; the
				// optional callback reports completion.
				DeviceManager.LoadInitialValues(GlobalState.Instance.MainViewResource.GetSelectedIResourceView().Targets.Devices, LoadInitialValuesMode.All, onTaskFinished);
			}
		}

		/// <summary>
		/// if device is not found in any other cofig, clear the password
		/// </summary>
		/// <param name="deviceUrl"></param>
		/// <param name="systemConfig"></param>
		public static void CheckClearDevicePassword(string deviceUrlID, ISystemConfig systemConfig, bool setDefaultUser = true)
		{
			// An empty ID or a null config returns without a lookup.
			if (deviceUrlID.Length == 0 || systemConfig == null) return;

			// search device based on urlid
			IDevice dev = DeviceManager.GetDeviceByUrlID(deviceUrlID);
			if (dev == null) return;
			bool devFoundInSystem = false;

			var systemConfigAndDevice = SystemConfigCollection.GetSystemConfigAndSCDevice(deviceUrlID);

			foreach (var item in systemConfigAndDevice)
			{
				// Only entries in a config other than the given one count, because the device is
				// treated as leaving that config.
				if (item.Value1 != null && item.Value1.ID != systemConfig.ID)
				{
					devFoundInSystem = true;
					break;
				}
			}

			if (devFoundInSystem == false)
			{
				// When no other config uses the device, the stored password is cleared. RCP+
				// devices may also get their default user back: srvadmin for DeviceServiceType,
				// service for all other types.
				dev.URL.Password = "";

				if (setDefaultUser && 
					dev.DeviceClassType == DeviceClassType.Rcpp)
				{
					switch (dev.Type)
					{
						case DeviceType.DeviceServiceType:
							if (dev.URL.Username != "srvadmin")
							{
								dev.URL.Username = "srvadmin";
							}
							break;
						default:
							if (dev.URL.Username != "service")
							{
								dev.URL.Username = "service";
							}
							break;
					}
				}
			}
		}

		#endregion

		#region Support

		/// <summary>
		/// Write urls of devices to file.
		/// </summary>
		public static void WriteURLsToFile(IEnumerable<IDevice> devices)
		{
			// An empty selection opens no dialog.
			if (devices.Count() == 0) return;

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = DeviceTools.tr("Choose the file Destination");
			saveFileDialog.FileName = "urls.txt";
			saveFileDialog.Filter = "txt files (*.txt)|*.txt";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.CheckFileExists = false;
			DialogResult dres = saveFileDialog.ShowDialog();

			if (dres != DialogResult.OK)
			{
				return;
			}

			try
			{
				TextWriter writer = new StringWriter();


				// The file is overwritten. Each device writes its URL through Use as one line, and
				// every element must be a Device because of the foreach cast.
				using (TextWriter w = new StreamWriter(saveFileDialog.FileName, false))
				{
					foreach (Device dev in devices)
					{
						dev.URL.Use(url => { w.WriteLine(url); });
					}
				}
			}
			catch
			{
				// Write failures are ignored without a message.
				return;
			}
		}

		private static void DeviceDestroyerManagerFinished(DeviceDestroyerManager instance, bool success)
		{
            if (instance != null)
            {
                instance.finished -= DeviceDestroyerManagerFinished;
            }

			// The failure box appears only when the manager was created with dialogs enabled.
			if (!success && (instance.ShowDialogs == true))
			{
				DialogResult result = TopMostMessageBox.Show(DeviceTools.tr("Not all devices could be removed."),
					DeviceTools.tr("Error"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private static void scAddRemoveItems_reply(object instance, bool success)
		{
			if (instance is SCAddRemoveItems inst)
			{
				// The finished request is removed under the same lock used by DeletePool and then
				// disposed; its success value is not inspected.
				lock (m_scAddRemoveItems)
				{
					m_scAddRemoveItems.Remove(inst);
				}

				inst.Dispose();
			}
		}
		#endregion
	}
}
