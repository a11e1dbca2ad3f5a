/*
 * Reads and shows the remote-portal registration state of one or more devices and lets the user
 * change the socket knocker mode and connect devices to an account. LoadValues starts one
 * forwarder read per device; once every reply is in, the values are merged into per-device
 * ValueCollections and then into value containers that report MultipleValue when devices disagree.
 * InitGUI fills the slave controls from those values. A one-second timer re-reads only the status
 * values and calls CheckSocketKnockerState. In RemoteControl mode, results go out through
 * dbchanged instead of the group's own events and error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;
using System.Windows.Forms;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class CmCBS : DynControlManager<object>
	{
		#region Members
		/// <summary>
		/// Shared by all instances and built lazily on the first GetClassInfo call.
		/// </summary>
		private static ClassInfo m_classInfo = null;

		/// <summary>
		/// Keys into each device's value cache, read by ProcessReceivedValuesFromValueForwarder
		/// after a forwarder round; a null result leaves the matching ValueCollection field
		/// unchanged.
		/// </summary>
		private const ushort SocketKnockerModeTag = 2908;
		private const ushort SocketKnockerInformationTag = 2968;
		private const ushort CbsInformation2Tag = 3187;
		private const ushort RemotePortalInfoTag = 3328;

		/// <summary>
		/// Default unless SetAttribute receives mode=remoteControl; decides whether results go to
		/// the group's events and error messages or to dbchanged.
		/// </summary>
		private ControlModeEn m_controlMode;
		/// <summary>
		/// Filled by Set("devices"), or replaced from the resource view's targets in LoadValues
		/// when in Default mode; IsMultiselect depends on its count.
		/// </summary>
		private List<IDevice> m_devices;
		/// <summary>
		/// One ValueCollection per device, emptied by Reset before each full load.
		/// </summary>
		private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
		/// <summary>
		/// Sticky within one read round: set by any reply with a receive error and cleared only
		/// when a new round starts in LoadValues or OnKnockerTimerElapsed.
		/// </summary>
		private bool m_readError;

		//timer used to get values for socket knocker
		private Timer m_knockerTimer;

		//NetworkDataTransferDialog dialog.
		private NetworkDataTransferDialog m_commissioningDialog;
		/// <summary>
		/// True only while ShowDialog blocks in OnStartCommissioningDialogTimer, so refreshes can
		/// forward task state checks to the open dialog.
		/// </summary>
		private bool m_commissioningDialogVisible = false;

		/// <summary>
		/// Static state texts for socket knocker states 0 to 2, filled once by the first
		/// constructor under a lock on the dictionary itself.
		/// </summary>
		public static Dictionary<uint, string> m_knockerState = new Dictionary<uint, string>();

		//Socket knocker dialog state can be a "summary" (received in the value of Conf_v_SocketKnockerStatus.State) or a detailed state (received in Conf_v_RemotePortalInfo.Status).
		public static Dictionary<uint, string> m_knockerDialogState = new Dictionary<uint, string>();

		/// <summary>
		/// Per-instance reason texts; reason 0 maps to an empty string, so no info text or icon is
		/// shown for it.
		/// </summary>
		private Dictionary<uint, string> m_knockerStateReason = new Dictionary<uint, string>();

        /// <summary>
        /// Notes appended to the detailed error for action status 224 or 251; set by the first
        /// constructor that finds them empty.
        /// </summary>
        public static string ErrorMsgE0FB01 = "";
        public static string ErrorMsgE0FB02 = "";

        /// <summary>
        /// Sentinel voTag for WriteRcppValue: the write runs without a callback, without
        /// BeginSave/EndSave and without being counted in m_requestCount.
        /// </summary>
        public const string IgnoreEvent = "IgnoreEvent";

		#endregion

		#region Events
		public delegate void ChangedDelegate(string name, object value);
		/// <summary>
		/// Raised only in RemoteControl mode: "ValuesReceived" and "ValuesSaved" with a bool
		/// success value, and "CbsStatus" with a dictionary from device to its status bytes.
		/// </summary>
		public event ChangedDelegate dbchanged;
		#endregion

		#region DynControlManager
		protected override void OnValueChanged(IDynControl iDynControl)
		{
			string ID = GetKey(iDynControl);

			// The else branch takes every other control and also mode 100, which opens the login
			// dialog and must not be marked as a mode change to save.
			if (ID == CIDs.SKMode && iDynControl.ValueString != "100")
			{
				base.OnValueChanged(iDynControl);
			}
			else
			{
				//When the operation mode is changed to 2 ("Select mode"), the valuemap is changed back to a state that cannot return that value.
				//This leads to the control triggering OnValueChanged with the new value, forever, because the control will again change to 2.
				//Remove the changed flag from the control without a "changed" event to prevent the loop.
				iDynControl.IsValueChanged = false;
				IsValueChanged = false;
			}

			string strURL = "";
			switch (ID)
			{
				case CIDs.SKMode:
					// Once the user picks 0 or 1 while the map still offers "2=", the map is
					// reduced. For example, "0=Off|1=On|2=Select mode" with selection 1 becomes
					// "0=Off|1=On", so Select mode can't be picked again.
					object valuemap = iDynControl.Get("valuemap");
					if (valuemap != null)
					{
						string valuemapStr = valuemap.ToString();
						if (valuemapStr.Contains("2=") && GuardedConvert.ToInt32(iDynControl.ValueString) != 2)
						{
							iDynControl.SetAttribute("valuemap", tr("0=Off|1=On"));
						}
					}
					
					if (iDynControl.ValueString == "100")
					{
						ShowDlgConnect();
					}
					else
					{
						// Only real mode changes reach this point, and only these are flagged for
						// SaveValues.
						SetValueChanged();
					}
					
					return;
				case CIDs.Connect:
					ShowDlgConnect();
					return;
				case CIDs.VisitRemotePortal:
					strURL = "https://portal.example";
					// Each device with portal info assigns its URL to the container, which turns
					// MultipleValue when the URLs differ. For example, two devices with the same
					// URL open that URL, while differing or empty URLs keep the default.
					if (m_deviceValueCollection.Count > 0)
					{
						StringValueContainer deviceUrlPreference = new StringValueContainer();
						foreach (KeyValuePair<IDevice, ValueCollection> vcpair in m_deviceValueCollection)
						{
							if (vcpair.Value.RemotePortalInfo != null)
							{
								deviceUrlPreference.Value = vcpair.Value.RemotePortalInfo.DeviceURL;
							}
						}
						if (!deviceUrlPreference.MultipleValue && !string.IsNullOrEmpty(deviceUrlPreference.Value))
						{
							strURL = deviceUrlPreference.Value;
						}
					}
					DeviceTools.ShowInWebBrowser(strURL);
					return;
			}
		}
		#endregion

		#region ControlItf
		public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmCBS();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmCBS();
		}

		/// <summary>
		/// Registers the name "cmcbs" and uses the same factory for desktop and web controls; the
		/// attributes passed to the factory are ignored.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("cmcbs");
				m_classInfo.createControl = CreateDynControl;
				m_classInfo.createWebControl = CreateDynControl;
			}
			return m_classInfo;
		}
		#endregion

		#region Methods
		public override void SetAttribute(string key, string val)
		{
			// Locking here only sets the flag; the IsControlLocked setter starts the timer only
			// when unlocking, so a remote-control instance starts without polling.
			if (key == "mode" && val == "remoteControl")
			{
				m_controlMode = ControlModeEn.RemoteControl;
                IsControlLocked = true;
			}

			base.SetAttribute(key, val);
		}

		public override void Set(string key, object val)
		{
			// Keys other than "devices" are dropped without reaching the base class; a null device
			// list leaves the previous list in place.
			if (key == "devices")
			{
				if(val == null)
				{
					return;
				}
				m_devices = new List<IDevice>((IEnumerable<IDevice>)val);
			}
		}

		public override void LoadValues()
		{
            // A locked control reports values as received without reading anything.
            if (IsControlLocked)
            {
                SendEventValueReceived();
                return;
            }
            Reset();
			m_readError = false;
            
			if (m_controlMode == ControlModeEn.Default)
			{
				// Returning here skips BeginLoad and EndLoad, so no read round starts when the
				// view has no device list.
				if(Info.IDynParentControl.IResourceView.Targets.Devices == null)
				{
					return;
				}
				m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
			}
			
			BeginLoad(1);
			List<ForwarderValue> readList = new List<ForwarderValue> {
					new ForwarderValue(OpCode.CONFIG_CBSMANAGER_SOCKETKNOCKER_MODE, 0, 1, 5000, 0),//Config/Remote Portal/Socket Knocker Mode
					new ForwarderValue(OpCode.STATUS_CBSMANAGER_SOCKETKNOCKER_INFORMATION, 1, 1, 5000, 0),//Status/Info
					new ForwarderValue(OpCode.STATUS_CBSMANAGER_INFORMATION2, 0, 1, 5000, 0) //CBS status
			};
            // Every device gets its own task on the same read list; each reply goes to
            // ValueForwarderDoneRead, which waits until ReceivedCount reaches RequestCount.
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, readList, ValueForwarderDoneRead);
            }
			EndLoad();
		}

		public override void SaveValues()
		{
			// Mixed modes across devices show as MultipleValue, and then nothing is written, so
			// each device keeps its own mode.
			if(GetSlave(CIDs.SKMode).MultipleValue)
			{
				return;
			}

			BeginSave();

			uint writeVal = 0;
			// Default mode writes the selected box value; RemoteControl mode always writes 1.
			if (m_controlMode == ControlModeEn.Default)
			{
				writeVal = GuardedConvert.ToUInt32(GetSlave(CIDs.SKMode).ValueString);
			}
			else
			{
				writeVal = 1;
			}

			foreach (IDevice device in m_devices)
			{
				// Each write is counted so that CheckSaveStatus reports only after SavedCount
				// reaches RequestCount.
				m_requestCount++;
				device.WriteDeviceValue(OpCode.CONFIG_CBSMANAGER_SOCKETKNOCKER_MODE_WRITE, 0, writeVal, GetValueOptions(null));
			}

			EndSave();
		}

		public override void Reset()
		{
			base.Reset();
			// Clearing the per-device values makes the next load rebuild every ValueCollection
			// instead of mixing in stale entries.
			m_deviceValueCollection.Clear();
		}

		public override void Freeze(bool on)
		{
			// The timer exists from the constructor on. While frozen it is stopped, and on
			// unfreeze it restarts only when the control is not locked.
			base.Freeze(on);
			//Stop the knocker timer to prevent commands during sync.
			if (on)
			{
				m_knockerTimer.Stop();
			}
			else
			{
                if (!IsControlLocked)
                {
                    m_knockerTimer.Start();
                }
            }
		}
		#endregion

		private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
		{
			// Replies that arrive while frozen are dropped without being counted.
			if (State == ControlState.Freeze)
			{
				return;
			}
			AddErrorMessages(args);
			foreach (KeyValuePair<ushort, ForwarderValue> kp in args.Values)
			{
				if (kp.Value.RcpPlusValueStatus.ReceiveError > 0)
				{
					m_readError = true;
				}
			}

			++ReceivedCount;
			// Values are evaluated only after the last reply. Receive errors of earlier replies
			// are collected in m_readError; the values of the final callback's args are checked
			// again here, once per device.
			if (ReceivedCount == RequestCount)
			{
				bool errDetected = m_readError;
				foreach (IDevice d in m_devices)
				{
					if (errDetected)
                    {
                        break;
                    }

					foreach (KeyValuePair<ushort, ForwarderValue> kp in args.Values)
					{
						if (kp.Value.RcpPlusValueStatus.ReceiveError > 0)
						{
							ReadWriteError = true;
							errDetected = true;
							break;
						}
					}
				}
				// On any error no values are processed. Default mode marks the group with an error
				// message, while RemoteControl mode reports false through dbchanged.
				if (errDetected)
				{
					ReadWriteError = true;
					if (m_controlMode == ControlModeEn.Default)
					{
						SetErrorMessageInGroup(ParentControl);
					}
					else
					{
						dbchanged?.Invoke("ValuesReceived", false);
					}

					return;
				}

				ProcessReceivedValuesFromValueForwarder();
			}
		}

		/// <summary>
		/// knocker is true for timer rounds. These skip the mode value, which the timer does not
		/// re-read, and end in CheckSocketKnockerState instead of InitGUI, so the mode box is not
		/// rebuilt every second.
		/// </summary>
		private void ProcessReceivedValuesFromValueForwarder(bool knocker = false)
		{
			foreach(IDevice d in m_devices)
			{
				// Gets or creates this device's entry in m_deviceValueCollection.
				ValueCollection vc = m_deviceValueCollection.CreateAddValueCollection(d);

				if (!knocker)
				{
					RcpPlusValue rcppVal = d.GetDeviceValue(SocketKnockerModeTag);
					if (rcppVal != null)
					{
						vc.SocketKnockerMode = rcppVal.GetUInt32(0);
					}
				}

				var rcppValInf2 = d.GetDeviceValue(SocketKnockerInformationTag);
				if (rcppValInf2 != null)
				{
					vc.SocketKnockerStatus = new ConfSocketKnockerStatus(rcppValInf2.GetByteArray(1));
				}

				var rcppVal2 = d.GetDeviceValue(CbsInformation2Tag);
                if (rcppVal2 != null)
				{
					vc.CBSStatus = rcppVal2.GetByteArray(0);
				}

				var rcppVal3 = d.GetDeviceValue(RemotePortalInfoTag);
				if (rcppVal3 != null)
				{
					vc.RemotePortalInfo = new ConfRemotePortalInfo(rcppVal3.GetByteArray(0));
				}

				if (m_commissioningDialogVisible)
				{
					// While the commissioning dialog is open, every refresh lets it re-check the
					// task state of this device by its URL ID.
					m_commissioningDialog.CheckTaskState(d.URL.ID);
				}
			}

			if (knocker)
			{
				CheckSocketKnockerState();
			}
			else
			{
				InitGUI();
			}
		}

		/// <summary>
		/// Values of the first byte of CBSStatus as compared in InitGUI and
		/// CheckSocketKnockerState.
		/// </summary>
		enum CbsStatus
		{
			// registered and CBS system is ready
			Registered = 0,
			// registration process is going on
			OnGoing = 1,
			// not registered and no registration in progress
			UnRegistered = 2
		};

		/// <summary>
		/// Values of the second byte of CBSStatus; 224 and 251 add the two note texts to the
		/// detailed error.
		/// </summary>
		enum CbsActionStatus 
		{
			//OK
			OK = 0,
			//Auth Fail
			ReconfigurationForbidden = 224,
			//Server Error
			MessageError = 251
		};

		private void InitGUI()
		{
			Int32ValueContainer cbsStatus = new Int32ValueContainer();
			IDynControl boxOperationMode = GetSlave(CIDs.SKMode);

			if (m_controlMode == ControlModeEn.Default)
			{
				// Adding each device's mode lets the box show MultipleValue when devices differ.
				foreach (var vcpair in m_deviceValueCollection)
				{
					ValueCollection valueCollection = vcpair.Value;

					boxOperationMode.AddValue("", valueCollection.SocketKnockerMode.ToString(), null);

					if (valueCollection.CBSStatus != null && valueCollection.CBSStatus.Length >= 2 &&
						valueCollection.CBSStatus.Length > 1)
					{
						cbsStatus.Value = valueCollection.CBSStatus[0];
					}
				}
			}

			// Counts as registered only when every device agrees on status 0.
			bool registered = !cbsStatus.MultipleValue && cbsStatus.Value == (int)CbsStatus.Registered;//registered

			IDynControl infoBoxTop = GetSlave(CIDs.UpperInfo);
			//enabled: hide text box
			int SKM = boxOperationMode.MultipleValue ? -1 : GuardedConvert.ToInt32(boxOperationMode.ValueString);
			if ((SKM < 0) || (SKM == 2))
			{
				infoBoxTop.ValueString = tr("Select operation mode 'On' and register your device for free to benefit from the Ixdalin Remote Portal services. " +
				"Select 'Off' if you don't want to connect the device.");
				infoBoxTop.SetAttribute("icon", "information");
			}
			else
			{
				infoBoxTop.ValueString = "";
				infoBoxTop.SetAttribute("icon", "none");
			}

			// Examples: SKM 2 gives "0=Off|1=On|2=Select mode". SKM 1 on a registered device adds
			// "|100=Re-register to different account", and OnValueChanged handles 100 by opening
			// the login dialog.
			string opMap = tr("0=Off|1=On");

			if (SKM == 2)
			{
				opMap += "|2=" + tr("Select mode");
			}
			else if (SKM == 1 & registered)
			{
				opMap += "|100=" + tr("Re-register to different account");
			}

			boxOperationMode.SetAttribute("valuemap", opMap);


			//enabled: SKM == ON
			GetSlave(CIDs.Connect).AlwaysDisabled = (SKM != 1);
			// The state lines are refreshed before values are signalled as received.
			CheckSocketKnockerState();
			if (m_controlMode == ControlModeEn.Default)
			{
				SendEventValueReceived();
			}
			else
			{
				dbchanged?.Invoke("ValuesReceived", true);
			}
		}

		private void CheckSocketKnockerState()
		{
			// RemoteControl mode updates no controls; it only publishes the status bytes of
			// devices with at least two bytes, and only when SendEventCbsStatus is set.
			if (m_controlMode == ControlModeEn.RemoteControl)
			{
				if (SendEventCbsStatus)
				{
					Dictionary<IDevice, byte[]> cbsStates = new Dictionary<IDevice, byte[]>();

					foreach (KeyValuePair<IDevice, ValueCollection> vcpair in m_deviceValueCollection)
					{
						if (vcpair.Value.CBSStatus != null && vcpair.Value.CBSStatus.Length >= 2)
						{
							cbsStates.Add(vcpair.Key, vcpair.Value.CBSStatus);
						}
					}

					dbchanged?.Invoke("CbsStatus", cbsStates);
				}
			}
			else
			{
				//show details about current CBS registration process and state
				UInt32ValueContainer cbsRegState = new UInt32ValueContainer();
				UInt32ValueContainer cbsDetailedState = new UInt32ValueContainer();
				UInt32ValueContainer cbsStatus = new UInt32ValueContainer();
				UInt32ValueContainer cbsActionStatus = new UInt32ValueContainer();

				// Each device's values are assigned to the containers, so any disagreement between
				// devices shows as MultipleValue below.
				foreach (var vcpair in m_deviceValueCollection)
				{
					ValueCollection vc = vcpair.Value;

					if (vc != null)
					{
						//UInt32 state					2d01	
						//initialization state.
						//	˚0 Not running
						//	˚1 Trying to connect
						//	˚2 Ready for cloud service 
						//UInt32 reason					2d02	
						//details about the connection state.
						//	˚0 none
						//	˚1 No details available
						//	˚2 When Operation is set to Auto, Automatic IP assignment (DHCP) must be active to connect to the Ixdalin Remote Portal
						//	˚3 No connection to the server
						//	˚4 Device is not added to CBS system
						//	˚5 Remote Portal is not reachable
						//	˚6 Server not responding

						if (vc.SocketKnockerStatus != null)
						{
							cbsRegState.Value = (uint)vc.SocketKnockerStatus.State;
							cbsDetailedState.Value = (uint)vc.SocketKnockerStatus.Reason;
						}

						//0 - CBS_system_connected(MDNS state = registered)
						//1 - CBS_system_regprogress(registration is ongoing)
						//2 - CBS_system_not_connected(default state, no config received)
						//msg status
						//	0 - MSG_STATUS_OK
						//	224 - MSG_FORBIDDEN_RECONF
						if (vc.CBSStatus != null && vc.CBSStatus.Length >= 2)
						{
							cbsStatus.Value = vc.CBSStatus[0];
							cbsActionStatus.Value = vc.CBSStatus[1];
						}
					}
				}

				string loadState = "";
				string loadMessage = "";
				string detailedError = "";
				InfoLineIcon loadStateIcon = InfoLineIcon.None;
				InfoLineIcon loadMessageIcon = InfoLineIcon.None;
				InfoLineIcon detailedErrorIcon = InfoLineIcon.None;

				// With every device in state 2, the text comes from the registration status and
				// the action status. Any other agreed state is looked up in m_knockerState and
				// prefixed with "State:"; an unmapped state leaves loadState null through
				// TryGetValue.
				if (cbsRegState.MultipleValue)
				{
					loadState = Translations.Multiple;
				}
				else
				{
					if (cbsRegState.Value == 2u)
					{
						//initialization is done => show registration status
						if (cbsStatus.MultipleValue)
						{
							loadState = Translations.Multiple;
						}
						else
						{
							if (cbsStatus.Value == 0)
							{
								loadState = tr("Registered on Ixdalin Remote Portal\r\n(Cloud Service)");
								loadStateIcon = InfoLineIcon.Ok;
							}
							else
							{
								loadState = tr("Ready for cloud service");
								loadStateIcon = InfoLineIcon.Ok;
							}
						}

						if (cbsActionStatus.MultipleValue)
						{
							detailedError = Translations.Multiple;
						}
						else
						{
							if (cbsActionStatus.Value > 0)
							{
								// A known action status such as 3 gives its table text without an
								// icon. An unknown one such as 5 gives a generic error text with
								// the error icon.
								if (!m_knockerDialogState.TryGetValue(cbsActionStatus.Value, out detailedError))
								{
									detailedError = tr(string.Format("An error occurred: {0}", cbsActionStatus.Value));
									detailedErrorIcon = InfoLineIcon.Error;
								}

								if (cbsActionStatus.Value == (uint)CbsActionStatus.ReconfigurationForbidden || //Auth Fail
									cbsActionStatus.Value == (uint)CbsActionStatus.MessageError)		//Server error
								{
									detailedError += "\r\n" + ErrorMsgE0FB01;
									detailedError += "\r\n" + ErrorMsgE0FB02;
									detailedErrorIcon = InfoLineIcon.Error;
								}

								// Statuses above 0xA, for example 225 or 250, get the error icon
								// here even when the table supplied their text.
								if (cbsActionStatus.Value == 0)
								{
									detailedErrorIcon = InfoLineIcon.Ok;
								}
								else if(cbsActionStatus.Value > 0xA)
								{
									detailedErrorIcon = InfoLineIcon.Error;
								}
							}
						}
					}
					else
					{
						if (m_knockerState.TryGetValue(cbsRegState.Value, out loadState))
						{
							loadState = tr(string.Format("State: {0}", loadState));
						}
					}
				}

				if (string.IsNullOrEmpty(loadMessage))
				{
					if (cbsRegState.MultipleValue)
					{
						loadMessage = Translations.Multiple;
					}
					else
					{
						// The reason text comes from the per-instance table. Reason 0 yields ""
						// and no exclamation icon; an unmapped reason yields null.
						m_knockerStateReason.TryGetValue(cbsDetailedState.Value, out loadMessage);
						if (!string.IsNullOrEmpty(loadMessage))
						{
							loadMessageIcon = InfoLineIcon.Exclamation;
						}
					}
				}

				IDynControl slaveState = GetSlave(CIDs.State);
				// The text is assigned only when it differs, so a timer tick with an unchanged
				// state writes no text.
				if (slaveState.ValueString != loadState)
				{
					slaveState.ValueString = loadState;
				}
				slaveState.SetAttribute("icon", loadStateIcon.ToString().ToLower());

				// The detailed error goes on a new line below the reason text. Its icon replaces
				// the state icon when it sorts lower in InfoLineIcon.
				if (!string.IsNullOrEmpty(detailedError))
				{
					if (!string.IsNullOrEmpty(loadMessage))
					{
						loadMessage = loadMessage + "\r\n" + detailedError;
					}
					else
					{
						loadMessage = detailedError;
					}
					if (detailedErrorIcon < loadStateIcon)
					{
						loadStateIcon = detailedErrorIcon;
					}
				}

				IDynControl slaveInfo = GetSlave(CIDs.Info);
				if (slaveInfo.ValueString != loadMessage)
				{
					slaveInfo.ValueString = loadMessage;
				}
				slaveInfo.SetAttribute("icon", loadStateIcon.ToString().ToLower());
				// The info line is shown when it has text or an exclamation icon.
				slaveInfo.Visible = loadMessageIcon != InfoLineIcon.None || !string.IsNullOrEmpty(loadMessage);

				// Mixed statuses count as registered here, which hides Connect and shows
				// VisitRemotePortal.
				bool notRegistered = !cbsStatus.MultipleValue && cbsStatus.Value != 0;

				GetSlave(CIDs.Connect).Visible = notRegistered;
				GetSlave(CIDs.VisitRemotePortal).Visible = !notRegistered;
			}
		}

		/// <summary>
		/// Writes the same value to every device. Normal tags join the save bookkeeping;
		/// IgnoreEvent writes have no callback and are not counted.
		/// </summary>
		internal void WriteRcppValue(OpCode opcode, ushort numDes, string voTag, byte[] value)
		{
			if (voTag != IgnoreEvent)
			{
				BeginSave();
			}

			foreach (IDevice device in m_devices)
			{
				ValueOptions valueOptions = GetValueOptions(voTag);
				if (voTag == IgnoreEvent)
                {
					valueOptions.Callback = null;
                }
				else
				{
					m_requestCount++;
				}
				device.WriteDeviceValue(opcode, numDes, value, valueOptions);
			}

			if (voTag != IgnoreEvent)
			{
				EndSave();
			}
		}

		private void OnKnockerTimerElapsed(object sender, ElapsedEventArgs e)
		{
            // Ticks arrive every 1000 ms on the synchronizing object's thread. They are skipped
            // while locked or frozen.
            if (IsControlLocked || State == ControlState.Freeze)
            {
                return;
            }

            // Resetting the count lets ValueForwarderDoneReadKnocker tell when this round's last
            // device has replied.
            ReceivedCount = 0;
			m_readError = false;

			List<ForwarderValue> readList = new List<ForwarderValue> {
					new ForwarderValue(OpCode.STATUS_CBSMANAGER_SOCKETKNOCKER_INFORMATION, 1, 1, 5000, 0), //Status/Info
					new ForwarderValue(OpCode.STATUS_CBSMANAGER_INFORMATION2, 0, 1, 5000, 0) //CBS status
			};

			//This op code can't be read by all firmware versions. Since this datapoint contains more detailed state information, it is optional.
			int readAbleCount = m_devices.Where(d => { return d.SWVersionInt >= 1904; }).ToArray().Count();
			// Portal info is read only when every device reports SWVersionInt of at least 1904.
			// For example, devices at 1903 and 2000 skip it, and RemotePortalInfo is not refreshed
			// in that round.
			if (readAbleCount == m_devices.Count)
			{
				readList.Add(new ForwarderValue(OpCode.CONFIG_CBSMANAGER_PORTALINFO, 0, 1, 5000, 0));
			}

            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, readList, ValueForwarderDoneReadKnocker);
            }
		}

		private void ValueForwarderDoneReadKnocker(IDevice device, ValueForwarderEventArgs args)
		{
			if (State == ControlState.Freeze)
			{
				return;
			}

			foreach (KeyValuePair<ushort, ForwarderValue> kp in args.Values)
			{
				if (kp.Value.RcpPlusValueStatus.ReceiveError > 0)
				{
					m_readError = true;
				}
			}

			++ReceivedCount;
			// Counts against the device count, not RequestCount, since timer rounds don't call
			// BeginLoad.
			if (ReceivedCount == m_devices.Count)
			{
				// A receive error of an earlier device's reply is collected in m_readError.
				if (m_readError)
				{
					// A failed timer round is dropped without any error message; the next tick
					// tries again.
					return;
				}
				foreach (IDevice d in m_devices)
				{
					foreach (KeyValuePair<ushort, ForwarderValue> kp in args.Values)
					{
						if (kp.Value.RcpPlusValueStatus.ReceiveError > 0)
						{
							return;
						}
					}
				}

				ProcessReceivedValuesFromValueForwarder(true);
			}
		}

		//start dialog for commissioning of multiple devices
		private void OnStartCommissioningDialogTimer()
		{
			if (State == ControlState.Freeze)
			{
				return;
			}
			
			//network data transfer dialog for multiple devices
			m_commissioningDialog = new NetworkDataTransferDialog();
			m_commissioningDialog.Text = tr("Commissioning devices");

			m_commissioningDialog.TransferOptions.Tag = m_deviceValueCollection.CBSCommissionVal;
			m_commissioningDialog.TransferOptions.MsgOnStart = tr("Processing...");

			// Read from the app config, with 10 as the default when the entry is absent.
			m_commissioningDialog.MaxTasksCount = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/CommissioningDevices/Tasks", 10);
			m_commissioningDialog.InitialStatusMsg = tr("Idle");

			//Init dictionary with NetworkDataTransferDialog.TaskOptions for all devices.
			Dictionary<IDevice, NetworkDataTransferDialog.TaskOptions> deviceTaskOptions = new Dictionary<IDevice, NetworkDataTransferDialog.TaskOptions>();
			foreach (IDevice device in m_devices)
			{
                deviceTaskOptions.Add(device, new NetworkDataTransferDialog.TaskOptions(NetworkDataTransferDialog.TaskTypeEn.CBSCommission, m_deviceValueCollection.GetValueCollection(device)));
			}
			m_commissioningDialog.SetDevices(deviceTaskOptions);
            
			m_commissioningDialogVisible = true;
            // ShowDialog blocks, so m_commissioningDialogVisible is true exactly while the dialog
            // is open.
            m_commissioningDialog.ShowDialog();
			m_commissioningDialogVisible = false;

			m_commissioningDialog.Dispose();
			m_commissioningDialog = null;

			// After the dialog the bytes are dropped and the resource view is reloaded, so the
			// registration state is read fresh.
			m_deviceValueCollection.CBSCommissionVal = null;

			ParentControl.Info.IDynParentControl.IResourceView.Reload();
		}

		private void ShowDlgConnect()
		{
			RemotePortalLoginDialog dlg;
			bool removeDevice;
            dlg = RemotePortalLoginDialog.Create(out removeDevice, false);
			dlg.StartPosition = FormStartPosition.Manual;
			IxdalinDialog.SetStartPosition(dlg);
			if (!IsMultiselect)
			{
				// With a single device, the bytes 0,0 are written to the information2 write opcode
				// before the login, without save bookkeeping.
				WriteRcppValue(OpCode.STATUS_CBSMANAGER_INFORMATION2_WRITE, 1, IgnoreEvent, new byte[] { 0, 0 });
			}

			// ShowDialog is modal, so ConnectDialogClosed runs before it returns.
			dlg.FormClosed += ConnectDialogClosed;
			dlg.ShowDialog();
		}

		private void SetConnectionError(string message)
		{
		}

		private void SetStatus(string message)
		{
		}

		private void ConnectDialogClosed(object sender, EventArgs e)
		{
			RemotePortalLoginDialog dlg = sender as RemotePortalLoginDialog;
			if (dlg == null)
			{
				return;
			}

			// Any result other than OK only disposes the dialog and writes nothing.
			if (dlg.DialogResult != DialogResult.OK)
			{
				dlg.Dispose();
				return;
			}
			dlg.FormClosed -= ConnectDialogClosed;

			string userName = dlg.User;
			// When the dialog's system config uses OAuth2, no typed password is used. An empty
			// password also leads to the technical password, fetched asynchronously for the
			// dialog's RemoteID before commissioning.
			string pass = dlg.SystemConfig != null && dlg.SystemConfig.OAuth2 != null ? null : dlg.Password;
			dlg.Dispose();

			if (string.IsNullOrEmpty(pass))
			{
				dlg.SystemConfig.GetTechnicalPassword(dlg.RemoteID, delegate (string technicalPassword, string error)
				{
					if (error != null)
					{
						SetConnectionError(error);
						return;
					}

					ComissionToCBS(userName, technicalPassword);
				});

				SetStatus(tr("Receiving of the technical password..."));
				return;
			}

			ComissionToCBS(userName, pass);
		}

		private void ComissionToCBS(string username, string pass)
		{
			// Layout: byte 1, UTF-8 user name, 0, UTF-8 password, 0. For example, user "ab" and
			// password "c" give {1,'a','b',0,'c',0}, six bytes.
			m_deviceValueCollection.CBSCommissionVal = ConvertArray.Concat(new byte[] { 1 },
				ConvertArray.FromStringUTF8(username), new byte[] { 0x00 }, ConvertArray.FromStringUTF8(pass), new byte[] { 0x00 });

			if (IsMultiselect)
			{
				// Several devices go through the commissioning dialog on the Sync thread. A single
				// device gets the bytes written directly to the action opcode without a callback.
				Info.IDynParentControl.Sync.BeginInvoke(new Action(() => OnStartCommissioningDialogTimer()), null);
				return;
			}

			WriteRcppValue(OpCode.CONFIG_CBSMANAGER_ACTION, 1, IgnoreEvent, m_deviceValueCollection.CBSCommissionVal);
		}

		public bool IsControlLocked
		{
			get
			{
				return m_isControlLocked;
			}
			set
			{
				m_isControlLocked = value;
				// Unlocking starts the timer unless the control is frozen. Locking does not stop
				// it, but OnKnockerTimerElapsed returns early while the control is locked.
				if (!m_isControlLocked && State != ControlState.Freeze)
                {
                    m_knockerTimer.Start();
                }
			}
		}

		private bool m_isControlLocked;

		private void OnDlgCancel()
		{
			//cancel Commissioning
			if (!IsMultiselect)
			{
				// For a single device, a one-byte 0 is written to the action opcode without save
				// bookkeeping.
				WriteRcppValue(OpCode.CONFIG_CBSMANAGER_ACTION, 1, IgnoreEvent, new byte[] { 0 });
			}
		}

		public DeviceValueCollection DeviceValueCollectionP
		{
			get { return m_deviceValueCollection; }
		}

		/// <summary>
		/// Read only in RemoteControl mode; when set, CheckSocketKnockerState publishes "CbsStatus"
		/// through dbchanged.
		/// </summary>
		public bool SendEventCbsStatus { get; set; }

		/// <summary>
		/// Requires m_devices to be set; true for more than one device.
		/// </summary>
		private bool IsMultiselect
		{
			get { return m_devices.Count > 1; }
		}

		private static string tr(string text)
		{
			// Translates with "CmCBS" as the context.
			return Translator.Translate("CmCBS", text);
		}

		#region enumerators
		public enum ControlModeEn
		{
			Default,
			RemoteControl
		}
		#endregion

		/// <summary>
		/// Keys of the slave controls, used with GetKey and GetSlave.
		/// </summary>
		public class CIDs
		{
			public const string UpperInfo = "UpperInfo"; 
			public const string SKMode = "SKMode"; 
			public const string State = "State"; 
			public const string Info = "Info"; 
			public const string InfoConnection = "InfoConnection"; 
			public const string Connect = "Connect";
			public const string VisitRemotePortal = "VisitRemotePortal";
		}

		public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
		{
			/// <summary>
			/// Commissioning bytes built by ComissionToCBS and cleared after the commissioning
			/// dialog closes.
			/// </summary>
			public byte[] CBSCommissionVal;
		}
			
		public class ValueCollection : ValueCollectionBase
		{
			/// <summary>
			/// Filled per device by ProcessReceivedValuesFromValueForwarder; CBSStatus holds the
			/// status byte first and the action status byte second.
			/// </summary>
			public UInt32 SocketKnockerMode = 0;
			public ConfSocketKnockerStatus SocketKnockerStatus;
			public ConfRemotePortalInfo RemotePortalInfo;
			public byte[] CBSStatus;
		}

		public CmCBS()
		{
			m_control = new object();

			//SocketKnockerState
			lock (m_knockerState)
			{
				if (m_knockerState.Count == 0)
				{
					m_knockerState.Add(0, tr("Not running"));
					m_knockerState.Add(1, tr("Trying to connect..."));
					m_knockerState.Add(2, tr("Ready for cloud service"));
				}
			}

			//SocketKnockerStateReason
			
			m_knockerStateReason.Add(0, "");
			m_knockerStateReason.Add(1, tr("No details available"));
			m_knockerStateReason.Add(2, tr("When Operation is set to Auto, Automatic IP assignment (DHCP) must be active to connect to the Ixdalin Remote Portal"));
			m_knockerStateReason.Add(3, tr("No connection to the server"));
			m_knockerStateReason.Add(4, tr("Device is not added to CBS system"));
			m_knockerStateReason.Add(5, tr("Remote Portal is not reachable. Please check your network settings, maybe no valid gateway and DNS is configured."));
			m_knockerStateReason.Add(6, tr("Server not responding. Please try again later."));

			lock (m_knockerDialogState)
			{
				if (m_knockerDialogState.Count == 0)
				{
					// 0	Registered
					m_knockerDialogState.Add(0, tr("Registered"));
					m_knockerDialogState.Add(1, tr("Registering..."));
					m_knockerDialogState.Add(2, tr("Unregistered"));
					m_knockerDialogState.Add(3, tr("Canceled"));

					// 224	Authorization failed.
					m_knockerDialogState.Add(224, tr("Authorization failed. Make sure the user is allowed to register cameras."));	//Reconfiguration forbidden
					m_knockerDialogState.Add(225, tr("Camera conflict. Make sure the camera is not registered to another account."));
					m_knockerDialogState.Add(226, tr("Camera connection failed. Inspect your local network restrictions."));
					m_knockerDialogState.Add(227, tr("Authorization at camera failed. Make sure you use the latest firmware version."));
					m_knockerDialogState.Add(228, tr("Temporary server error. Try again later."));
					m_knockerDialogState.Add(229, tr("Authentication failed. Make sure that password and email address are correct."));

					// 249	Server error = Unexpected error message received from the server
					m_knockerDialogState.Add(249, tr("Unexpected server error. Try again later."));	//Message error
					m_knockerDialogState.Add(250, tr("Server does not answer. Make sure you are connected to the Internet."));	//Timeout
					m_knockerDialogState.Add(251, tr("Server connection failed. Make sure you are connected to the Internet."));    //Connection failed
					m_knockerDialogState.Add(254, tr("Server was not reachable. Make sure you are connected to the Internet."));	//Name resolution failed
					m_knockerDialogState.Add(255, tr("Unexpected error. Try again later."));		//Critical internal error
				}
			}

			if (string.IsNullOrEmpty(ErrorMsgE0FB01))
            {
                ErrorMsgE0FB01 = tr("Note: Make sure the camera is set to the local time of the place of location. Otherwise, connecting to Ixdalin Remote Portal might not be possible.");
                ErrorMsgE0FB02 = tr("In case your login credentials are associated with multiple company accounts in Ixdalin Remote Portal, " +
                        "please also make sure that you have defined a \"default commissioning company\" (Remote Portal > User Settings > My companies). " +
                        "Otherwise the camera does not know which account it belongs to, which prevents a successful registration.");
            }
            
			// The interval is 1000 ms and the timer is not started here. IsControlLocked or
			// Freeze(false) starts it, and Elapsed is marshalled through the device manager's
			// synchronizing object.
			m_knockerTimer = new Timer();
			m_knockerTimer.Interval = 1000;
			m_knockerTimer.Elapsed += OnKnockerTimerElapsed;
			m_knockerTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
		}

		protected override void CheckSaveStatus()
		{
			// Reports only once every counted write has been answered. Default mode uses the
			// group's saved event or error message, while RemoteControl mode reports "ValuesSaved"
			// with true or false through dbchanged.
			if (SavedCount == RequestCount)
			{
				if (!ReadWriteError)
				{
					if (m_controlMode == ControlModeEn.Default)
					{
						SendEventValueSaved();
					}
					else
					{
						dbchanged?.Invoke("ValuesSaved", true);
					}
				}
				else if (m_controlMode == ControlModeEn.Default)
				{
					SetErrorMessageInGroup(ParentControl);
				}
				else
				{
					dbchanged?.Invoke("ValuesSaved", false);
				}
			}
		}
	}
}
