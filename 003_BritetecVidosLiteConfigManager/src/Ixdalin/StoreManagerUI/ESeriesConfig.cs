/*
 * Drives an E-Series storage array through its driver for three jobs: reading capacity, running
 * the initial setup, and wiping all volumes. Each job hands a ValueOptions to Driver.Execute; the
 * ValueOptions pairs an action run against the device with a callback that handles the outcome.
 * RequestSize and DoSetup in the base class create the nested capacity or setup reader and run it
 * on its own thread, and both readers read this config's management IP list. DeleteAllLuns runs on
 * a separate thread registered in the static ClearThreads map, keyed by the management IP pair.
 * Its callback removes that thread, rediscovers the iSCSI node and queues a fresh capacity
 * request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Britetec.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout.ESeries;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.RcpPlus;
using Ixdalin.StoreManagerUI.Storage;

namespace Ixdalin.StoreManagerUI
{
	public class ESeriesConfig : IIscsiConfig
	{
		/// <summary>
		/// Device the E-Series driver is looked up from; its type also decides whether the reset
		/// progress dialog is shown.
		/// </summary>
		private IscsiDevice m_device;
		/// <summary>
		/// Controller addresses; both the deletion and the readers stop early if this is null or
		/// empty, and the first two entries form the ClearThreads key.
		/// </summary>
		private List<string> m_managementIPs;
		/// <summary>
		/// Thread started by DeleteAllLuns; the deletion callback removes whichever thread this
		/// field holds from the ClearThreads list.
		/// </summary>
		private Thread m_lunDeleterThread;
		/// <summary>
		/// True selects a soft reset and false a factory default in the deletion action;
		/// DeleteAllLuns sets it before the thread starts.
		/// </summary>
		private bool m_softReset = true;

		private string tr(string text)
		{
			return Britetec.Translator.Translate("StorageIscsi", text);
		}

		/// <summary>
		/// The base receives an empty user name. m_ip is the key the base uses to refuse a second
		/// request for the same address while one runs.
		/// </summary>
		public ESeriesConfig(string ip, List<string> managementips, System.Security.SecureString password, IscsiDevice device)
			: base("", password)
		{
			m_device = device;
			m_ip = ip;
			m_managementIPs = managementips;
		}

		public override void StopThread()
		{
		}

		public override void Reset()
		{
		}

		/// <summary>
		/// Value key built from the first two management IPs. A missing entry stays an empty
		/// string, so a one-address list gives IP2 "", and entries past the second are ignored.
		/// </summary>
		public class ESeriesManagementIPs
		{
			public string IP1 = string.Empty;
			public string IP2 = string.Empty;

			public ESeriesManagementIPs(List<string> ips)
			{
				if (ips.Count > 0)
				{
					IP1 = ips[0];
				}
				if (ips.Count > 1)
				{
					IP2 = ips[1];
				}
			}

			/// <summary>
			/// Compares by position, so the lists [A, B] and [B, A] give different keys.
			/// </summary>
			public override bool Equals(object obj)
			{
				var esmi = obj as ESeriesManagementIPs;
				if (esmi == null)
				{
					return false;
				}
				return (esmi.IP1 == IP1 && esmi.IP2 == IP2);
			}

			/// <summary>
			/// Adds the two string hashes, so keys that are equal under Equals always get the same
			/// hash.
			/// </summary>
			public override int GetHashCode()
			{
				return IP1.GetHashCode() + IP2.GetHashCode();
			}
		}

		/// <summary>
		/// Shared by every instance: it maps a controller pair to the deletion threads running
		/// against it, and a pair's entry is dropped once its list is empty.
		/// </summary>
		public static ConcurrentDictionary<ESeriesManagementIPs, List<Thread>> ClearThreads = new ConcurrentDictionary<ESeriesManagementIPs, List<Thread>>();

		/// <summary>
		/// Index of each tree row that AddSteps creates; the number shown in a row is one more than
		/// its index.
		/// </summary>
		public enum WorkingStep
		{
			retrieveSystemInfo = 0,
			assignHotspares,
			createNewVolGroups,
			createNewVols
		};
		public static int WorkingStepCount = 3;

		/// <summary>
		/// Adds four rows to the output tree, each as tab-separated columns "number, label, pending
		/// text", keyed by WorkingStep so later progress calls find them.
		/// </summary>
		public override void AddSteps(StorageResourceBaseConfigOutput output)
		{
			TreeNode tn = new TreeNode("1\t" + tr("Retrieving system information") + "\t" + output.m_text_pending);
			output.AddTreeNode((int)WorkingStep.retrieveSystemInfo, tn);
			tn = new TreeNode("2\t" + tr("Assigning spare disks") + "\t" + output.m_text_pending);
			output.AddTreeNode((int)WorkingStep.assignHotspares, tn);
			tn = new TreeNode("3\t" + tr("Creating volume groups") + "\t" + output.m_text_pending);
			output.AddTreeNode((int)WorkingStep.createNewVolGroups, tn);
			tn = new TreeNode("4\t" + tr("Creating volumes") + "\t" + output.m_text_pending);
			output.AddTreeNode((int)WorkingStep.createNewVols, tn);
		}

		public List<string> ManagementIPs
		{
			get { return m_managementIPs; }
			set { m_managementIPs = value; }
		}

		/// <summary>
		/// Returns at once; the wipe runs on a new thread. The thread is registered in ClearThreads
		/// before Start, so the callback's removal can find it. AddOrUpdate either creates a list
		/// for this IP pair or appends to the existing one.
		/// </summary>
		public void DeleteAllLuns(StorageValidation validator, bool softReset, string databaseID, IscsiNodeData iscsiNodeData)
		{
			m_softReset = softReset;
			m_lunDeleterThread = new Thread(new ThreadStart(() =>
				{
					deleteAllLunsThread(validator, databaseID, iscsiNodeData);
				}));
			ESeriesManagementIPs key = new ESeriesManagementIPs(m_managementIPs);
			ClearThreads.AddOrUpdate(key, new List<Thread>() { m_lunDeleterThread }, (oldKey, oldVal) =>
				{
					oldVal.Add(m_lunDeleterThread);
					return oldVal;
				});
			m_lunDeleterThread.Start();
		}

		private void deleteAllLunsThread(StorageValidation validator, string databaseID, IscsiNodeData iscsiNodeData)
		{
			Driver esdDriver = Driver.GetEseriesDriver(m_device);
			// Without a driver or any management IP, nothing is executed and the callback never
			// runs.
			if (esdDriver == null || ManagementIPs == null || ManagementIPs.Count == 0)
			{
				return;
			}
			// The first delegate receives the outcome through vo_.Error and vo_.ErrorMessage; the
			// second performs the reset on the device and returns whether it succeeded.
			ValueOptions vo = new ValueOptions(((id, value, vo_) =>
				{
					if (vo_.Error)
					{
						// The error box is posted to the UI thread with BeginInvoke and is not
						// waited for.
						DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
							{
								System.Windows.Forms.MessageBox.Show(vo_.ErrorMessage, "Error");
							}), null);
					}
					// Removes this thread from the shared list and drops the key once the list is
					// empty, so a later DeleteAllLuns for the same pair starts a fresh list.
					List<Thread> threads = null;
					ESeriesManagementIPs key = new ESeriesManagementIPs(m_managementIPs);
					if (ClearThreads.TryGetValue(key, out threads) && threads != null && threads.Contains(m_lunDeleterThread))
					{
						threads.Remove(m_lunDeleterThread);
						if (threads.Count == 0)
						{
							ClearThreads.TryRemove(key, out threads);
						}
					}
					// Runs discovery again so the node's state after the wipe is read back.
					IscsiNode node = new IscsiNode(iscsiNodeData, databaseID);
					ISystemConfig systemConfig = SystemConfigCollection.Get(databaseID);
					new IscsiDiscovery(false, systemConfig).DoDiscovery(node);
					if (systemConfig != null)
					{
						RcpClient client = (systemConfig.Device as RcppDevice).Client;
						if ((object)client != null)
						{
							// Sends this opcode with id 0 on the device's RCP client, but only
							// when a system config and a client exist.
							client.sendRequest(0, (OpCode)0x0B090C31);
						}
					}
					// Queues a high-priority capacity read so the layout shows the capacity after
					// the wipe.
					IscsiRequestSizeQueue.Instance.Add(this, validator, IscsiRequestSizeQueue.Priority.High);
				}), new Func<IESeriesDevice, bool>((IESeriesDevice esd) =>
				{
					bool result;
					if (!m_softReset)
					{
						result = esd.setToFactoryDefault();
					}
					else
					{
						// Picks the partner controller: the first management IP that differs from
						// the device's own IP, and the second entry if none differs. With [A, B],
						// a device at A gives B and a device at B gives A; [A, A] gives A; [A]
						// with the device at A gives "".
						string second = string.Empty;
						foreach (string ip in ManagementIPs)
						{
							if (ip != esd.getIp())
							{
								second = ip;
								break;
							}
						}
						if (string.IsNullOrEmpty(second) && ManagementIPs.Count > 1)
						{
							second = ManagementIPs[1];
						}
						// The dialog opens and closes only for SANtricity-API devices, while the
						// callback forwards each percentage from doSoftReset.
						InitProgressDialog();
						SoftResetCallback callback = new SoftResetCallback();
						callback.progresshandler = new SoftResetCallback.ProgressCallbackHandler(SoftResetProgressHandler);
						result = esd.doSoftReset(callback, second);
						CloseProgressDialog();
					}
					return result;
				}));
			// Random non-negative session id for this request.
			vo.SessionID = (uint)Math.Abs((new Random()).Next());
			esdDriver.Execute(vo);
		}

		private void InitProgressDialog()
		{
			// Other API types get no dialog; the dialog is set to the 0..100 range on the UI
			// thread.
			if (NetAppTools.GetAPIType(m_device.IscsiDeviceType) != NetAppAPIType.SANtricity)
			{
				return;
			}
			Action action = new Action(() =>
				{
					ProgressDialog.Instance.Value = 0;
					ProgressDialog.Instance.Maximum = 100;
					ProgressDialog.Instance.Show();
				});
			DeviceManager.SynchronizingObject.BeginInvoke(action, null);
		}

		private void CloseProgressDialog()
		{
			if (NetAppTools.GetAPIType(m_device.IscsiDeviceType) != NetAppAPIType.SANtricity)
			{
				return;
			}
			Action action = new Action(() =>
				{
					// Closes the dialog and reloads the system devices view so the reset device's
					// state is shown again.
					ProgressDialog.KillDialog();
					Britetec.VidosLite.ConfigManager.GlobalState.Instance.MainViewResource.GetIResourceView(Britetec.VidosLite.ConfigManager.Resources.CM_Resource.SystemDevices).Reload();
				});
			DeviceManager.SynchronizingObject.BeginInvoke(action, null);
		}

		/// <summary>
		/// Posts each percentage to the UI thread to update the shared progress dialog.
		/// </summary>
		protected void SoftResetProgressHandler(int percentage)
		{
			Action action = new Action(() =>
				{
					ProgressDialog.Instance.Value = percentage;
				});
			DeviceManager.SynchronizingObject.BeginInvoke(action, null);
		}

		/// <summary>
		/// The reader gets this config so it can read ManagementIPs when it runs.
		/// </summary>
		protected override CapacityReader createCapacityReader(StorageValidation validator)
		{
			return new ESeriesCapacityReader(this, validator, m_device);
		}

		/// <summary>
		/// The setup reader starts with request type SetupStep1; its result counts toward the
		/// base's finished mask.
		/// </summary>
		protected override SetupReader createSetupReader(int lunCountOrSize, StorageResourceBaseConfigOutput outputWindow, short raidType, int targetSpareDisks, StorageValidation validator)
		{
			return new ESeriesSetupReader(this, lunCountOrSize, raidType, m_outputWindow, RequestTypes.SetupStep1, targetSpareDisks, validator, m_device);
		}

		public override void SetChapPassword(System.Security.SecureString password)
		{
			// CHAP can be set only when the device's driver is the E-Series Driver. The plaintext
			// is exposed only inside SecureStringTools.Use, and a false result throws.
			Driver driver = m_device.Driver as Driver;
			if (driver == null)
			{
				throw new InvalidOperationException("Device doesn't support CHAP password configuration");
			}
			bool success = SecureStringTools.Use(password, driver.SetChapPassword);
			if (!success)
			{
				throw new Exception("Drive returned error");
			}
		}

		/// <summary>
		/// Copies the reader's connect flag before forwarding, so handlers reading ConnectSuccess
		/// see the value for this result.
		/// </summary>
		protected override void m_reader_DataChanged(object sender, ValueType type, object dataSet)
		{
			m_connectSuccess = (sender as ESeriesCapacityReader).ConnectSuccess;
			base.m_reader_DataChanged(sender, type, dataSet);
		}

		/// <summary>
		/// The base version would unsubscribe; this empty override leaves the setup data handler
		/// attached.
		/// </summary>
		protected override void m_reader_DataChanged_Setup(object sender, ValueType type, object dataSet)
		{
		}

		/// <summary>
		/// Its Run executes on the thread started by RequestSize and reads the whole system
		/// information in one driver call.
		/// </summary>
		private class ESeriesCapacityReader : CapacityReader
		{
			private ESeriesConfig m_conf = null;
			private Driver m_esdDriver = null;
			public ESeriesCapacityReader(ESeriesConfig conf, StorageValidation validator, IscsiDevice device)
				: base(validator)
			{
				m_esdDriver = Driver.GetEseriesDriver(device);
				m_conf = conf;
			}

			public override void Run()
			{
				if (m_esdDriver == null || m_conf.ManagementIPs == null || m_conf.ManagementIPs.Count == 0)
				{
					return;
				}
				ESeriesStorageLogicalDrive esld = null;
				// The device action builds esld; the callback publishes it and then the status, so
				// esld is null if the action never ran.
				ValueOptions vo = new ValueOptions(((id, value, vo_) =>
					{
						ChangeData(esld);
						ChangeStatus(vo_.Error ? StatusType.Error : StatusType.Finished);
					}), new Func<IESeriesDevice, bool>((IESeriesDevice esd) =>
					{
						IESeriesIscsiStorageSystem storage = null;
						// The action returns true even when getSystemInformation fails; that
						// failure is carried only in m_connectSuccess.
						m_connectSuccess = esd.getSystemInformation(out storage);
						esld = new ESeriesStorageLogicalDrive(esd, storage);
						return true;
					}));
				vo.SessionID = (uint)Math.Abs((new Random()).Next());
				m_esdDriver.Execute(vo);
			}

			/// <summary>
			/// Nothing to cancel: the capacity read is a single driver call.
			/// </summary>
			public override void Stop()
			{
			}
		}

		/// <summary>
		/// Runs the E-Series initial setup with the chosen RAID level, size and spare count, and
		/// streams log lines, step status and progress into the output window.
		/// </summary>
		private class ESeriesSetupReader : SetupReader
		{
			private RaidState m_raidLevel;
			private int m_targetSpareDisks = 0;
			private ESeriesConfig m_conf = null;
			private Driver m_esdDriver = null;
			private IESeriesDevice m_esd = null;
			private IscsiDevice m_iscsiDevice;

			public ESeriesSetupReader(ESeriesConfig conf, int nbrOfLuns, short raidLevel, StorageResourceBaseConfigOutput outputWindow, RequestTypes requestType, int targetSpareDisks, StorageValidation validator, IscsiDevice device)
				: base(nbrOfLuns, outputWindow, requestType, validator)
			{
				m_raidLevel = (RaidState)raidLevel;
				m_targetSpareDisks = targetSpareDisks;
				m_conf = conf;
				m_iscsiDevice = device;
				m_esdDriver = Driver.GetEseriesDriver(device);
			}

			private string tr(string text)
			{
				return Britetec.Translator.Translate("StorageIscsi", text);
			}

			public override void Run()
			{
				if (m_esdDriver == null || m_conf.ManagementIPs == null || m_conf.ManagementIPs.Count == 0)
				{
					return;
				}
				ValueOptions vo = new ValueOptions(((id, value, vo_) =>
					{
						// The setup result carries no drive, so the data event is raised with
						// null; the status and text then depend on vo_.Error.
						ChangeData(null);
						if (!vo_.Error)
						{
							ChangeStatus(StatusType.Finished);
							m_outputWindow.SetStatusLabelText( tr("Basic configuration was successful. Initialization is in progress. The system is ready to use but full performance will only be available once the initialization process is completed.") );
						}
						else
						{
							ChangeStatus(StatusType.Error);
						}
					}), new Func<IESeriesDevice, bool>((IESeriesDevice esd) =>
						{
							// Chooses the partner controller IP the same way the deletion does:
							// the first address differing from the device's own, otherwise the
							// second entry.
							string second = string.Empty;
							foreach (string ip in m_conf.ManagementIPs)
							{
								if (ip != esd.getIp())
								{
									second = ip;
									break;
								}
							}
							if (string.IsNullOrEmpty(second) && m_conf.ManagementIPs.Count > 1)
							{
								second = m_conf.ManagementIPs[1];
							}

							// The count or size is multiplied by 1024 (2 becomes 2048);
							// Convert.ToUInt32 throws OverflowException on a negative value.
							SetupSettings setupsettings = new SetupSettings((int)m_raidLevel,
																Convert.ToUInt32(m_lunCountOrSize) * 1024,
																Convert.ToUInt32(m_targetSpareDisks));
							SetupCallbacks callbacks = new SetupCallbacks();
							callbacks.outputhandler = new SetupCallbacks.OutputCallbackHandler(displayDetails);
							callbacks.progresshandler = new SetupCallbacks.ProgressCallbackHandler(progressCallback);
							callbacks.stepprogresshandler = new SetupCallbacks.StepProgressCallbackHandler(displayStepProgress);
							// Keeps the device so that Stop can cancel a setup that is already
							// running.
							m_esd = esd;
							return esd.doSetup(setupsettings, callbacks, second);
						}));
				vo.SessionID = (uint)Math.Abs((new Random()).Next());
				m_esdDriver.Execute(vo);
			}

			/// <summary>
			/// Cancels the running setup on the device if it has started, then lets the base set
			/// the cancel flag.
			/// </summary>
			public override void Stop()
			{
				if (m_esd != null)
				{
					m_esd.cancelSetup();
				}
				base.Stop();
			}

			/// <summary>
			/// Forwards the step and status reported by the device to the output window's tree.
			/// </summary>
			protected void progressCallback(int wStep, int Status)
			{
				if (m_outputWindow != null)
				{
					m_outputWindow.SetProgressInfo(wStep, Status);
				}
			}
		}
	}
}
