/*
 * Tracks the staged loading of a device's initial values and reacts to the outcome, and also
 * handles seal checks, firmware-upload clients, device I/O logging, value-response events, icon
 * choice and the online ping timer. Each reply to an initial-value request carrying m_sid is
 * counted as succeeded or failed. Once the count matches m_initialValuesRequested,
 * ProcessReceivedInitialValues moves on according to m_loadInitialValuesLevel: level 0 leads to
 * L1, level 1 to L11 or L2, level 11 either finishes or goes to L2, and level 2 finishes.
 * Finishing goes through SendInitialValuesReceivedEvent, which stores the final state, may recheck
 * the system-config database and then raises the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using static Britetec.VidosLite.ConfigManager.Components.Repository.SoftwareSeal;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using URLID = System.String;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	public partial class RcppDevice : Device
	{
		/// <summary>
		/// Opcodes for the sealing flag, the stream count and the primary, secondary and external
		/// stream configurations, plus the ping and content-update opcodes; the numeric values are
		/// used as given.
		/// </summary>
		private const OpCode OpCodeSealStatus = RcppOpCodes.CONF_CONFIG_SEALING_ENABLED_r;
		private const OpCode OpCodeStreamCount = (OpCode)0x09000830;
		private const OpCode OpCodeStreamConfiguration = (OpCode)0x090B0C30;
		private const OpCode OpCodeSecondaryStreamConfiguration = (OpCode)0x09130030;
		private const OpCode OpCodeExternalStreamConfiguration = (OpCode)0x0A460030;
		private const OpCode OpCodeDevicePing = OpCode.Ping;
		private const OpCode OpCodeVsmUpdateContent = (OpCode)0x09A50C31;
		/// <summary>
		/// Tag read from the cached values in ProcessLoadInitialValuesOld: a first byte above zero
		/// makes vipx/nbc/vrm_proxy devices read their stream configurations.
		/// </summary>
		private const ushort SnapShotCountTag = 2550;
		/// <summary>
		/// Devices of this type skip the camera-count database check in
		/// SendInitialValuesReceivedEvent.
		/// </summary>
		private const DeviceType NoCameraCheckDeviceType = DeviceType.Storage_Manager;

		/// <summary>
		/// Handles the reply to each initial-value request. Replies that arrive once the state has
		/// left Loading, or whose tag differs from m_sid, are not counted at all.
		/// </summary>
		private void ProcessReceivedInitialValues(string id, object val, ValueOptions vo)
		{
			if (m_initialValuesState != InitialValuesState.Loading)
			{
				return;
			}
			if (vo.Tag == m_sid)
			{
				if (vo.Error)
				{
					/* Read errors on the following values don't block the device
					 * initialization; they are counted as succeeded. */
					if (id == "bicom:0002037001a" || id == "rcpp:0B070C30n0" || id == "rcpp:0BA81030n0" || id == "rcpp:E21D0C30n0")
					{
						m_initialValuesReceiveSucceeded++;
					}
					else
					{
						// Any other read error counts as a failure. At level 0 this ends the load,
						// and at later levels it gives PartialComplete or LoadFailed.
						m_initialValuesReceiveFailed++;
					}
				}
				else
				{
					m_initialValuesReceiveSucceeded++;
				}
				// Every counted reply, good or bad, rechecks whether the current stage is done.
				ProcessReceivedInitialValues();
			}
		}
		/// <summary>
		/// No request is sent when SWVersionInt is below 1616.
		/// </summary>
		public void ReadSealStatus()
		{
			if (SWVersionInt >= 1616u)
			{
				ReadDeviceValue(OpCodeSealStatus, 0, GetValueOption());
			}
		}
		/// <summary>
		/// Takes the status from the first byte of the reply. Broken sets the warning at once,
		/// while Enabled or Disabled with SealCheckEnabled start an asynchronous integrity check
		/// (true or false) whose result arrives in OnSealIntegrityChecked. The icon and security
		/// message are refreshed here and again in that callback.
		/// </summary>
		private void CheckSeal(RcpPlusValue rcppValue)
		{
			SealStatus sealstatus = (SealStatus)rcppValue.GetByte(0);
			if (sealstatus == SealStatus.Broken)
			{
				SetMessage(MessageType.WarningSeal, tr("Seal broken"));
			}
			else if (sealstatus == SealStatus.Enabled && CMSecurity.SealCheckEnabled)
			{
				CMSecurity.CheckSealIntegrity(this, OnSealIntegrityChecked, true);
			}
			else if (sealstatus == SealStatus.Disabled && CMSecurity.SealCheckEnabled)
			{
				CMSecurity.CheckSealIntegrity(this, OnSealIntegrityChecked, false);
			}
			else
			{
				SetMessage(MessageType.WarningSeal, null);
			}
			UpdateIconID();
			UpdateSecurityMessage();
		}
		private void OnSealIntegrityChecked(CMSecurity.SealIntegrity seal, string message)
		{
			// Unknown and Integral both clear the seal warning; any other result shows the message
			// supplied by the check.
			if (seal == CMSecurity.SealIntegrity.Unknown || seal == CMSecurity.SealIntegrity.Integral)
			{
				SetMessage(MessageType.WarningSeal, null);
			}
			else
			{
				SetMessage(MessageType.WarningSeal, message);
			}
			UpdateIconID();
			UpdateSecurityMessage();
		}
		private void ProcessReceivedInitialValues()
		{
			lock (this)
			{
				// Waits while requests are still being sent or replies are outstanding. For
				// example, with 5 requested, 3 succeeded and 1 failed, nothing happens until the
				// fifth reply.
				if (m_waitForAllInitialValuesSend || (m_initialValuesReceiveSucceeded + m_initialValuesReceiveFailed) != m_initialValuesRequested)
				{
					return;
				}
			}
			// No failures gives Complete, failures with at least one success give PartialComplete,
			// and no successes give LoadFailed. For example, 4 succeeded and 1 failed gives
			// PartialComplete, while 0 succeeded and 2 failed gives LoadFailed.
			InitialValuesState state = InitialValuesState.LoadFailed;
			if (m_initialValuesReceiveFailed == 0)
			{
				state = InitialValuesState.Complete;
			}
			else if (m_initialValuesReceiveSucceeded > 0)
			{
				state = InitialValuesState.PartialComplete;
			}
			// Levels other than 0, 1, 11 and 2 do nothing here.
			switch (m_loadInitialValuesLevel)
			{
				case 0:
					// Level 0 continues only when it had no failures; otherwise the load ends with
					// PartialComplete or LoadFailed.
					if (m_initialValuesReceiveFailed == 0)
					{
						ParseDeviceProperties();
						LoadInitialValuesL1();
					}
					else
					{
						SendInitialValuesReceivedEvent(state);
					}
					break;
				case 1:
					ParseDeviceProperties();
					if (m_checkAccessOption)
					{
						LoadInitialValuesL11();
					}
					else
					{
						LoadInitialValuesL2();
					}
					break;
				case 11:
					// In force-password mode the load stops at this stage. Here the event is sent
					// before sub-devices are created, whereas level 2 creates them first.
					if (ConfDeviceCapabilities != null && ConfDeviceCapabilities.IsInForcePwdMode)
					{
						ParseDeviceProperties();
						if (Type == DeviceType.Unknown)
						{
							CreateNewDeviceType();
						}
						SendInitialValuesReceivedEvent(state);
						if (SupportSubDevices)
						{
							CreateDevices();
						}
					}
					else
					{
						LoadInitialValuesL2();
					}
					break;
				case 2:
					// The old-style stream reads run before ParseDeviceProperties at this level.
					if (m_loadInitialValuesOld)
					{
						ProcessLoadInitialValuesOld();
					}
					ParseDeviceProperties();
					// Warns when a device identified by the JSON type scheme belongs to a project
					// not listed in DeviceTypes.SupportedProjects.
					if (TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson
						&& !DeviceTypes.SupportedProjects.Contains(TypeInfo.ProjectCodeName))
					{
						SetMessage(MessageType.Warning, string.Format(tr("This program version has only preliminary support for configuration of device type {0}."), TypeInfo.Name));
					}
					// Storage-manager-family devices skip RecordingManager initialisation.
					if (!IsStorageManagerFamily)
					{
						RecordingManager.Init(this, false);
					}
					if (Type == DeviceType.Unknown)
					{
						CreateNewDeviceType();
					}
					if (SupportSubDevices)
					{
						CreateDevices();
					}
					SendInitialValuesReceivedEvent(state);
					break;
			}
		}
		private void SendInitialValuesReceivedEvent(InitialValuesState finaleState)
		{
			m_initialValuesState = finaleState;
			// The booting warning is cleared only when more than one value succeeded, so a single
			// success leaves it set.
			if (m_initialValuesReceiveSucceeded > 1)
			{
				SetMessage(MessageType.WarningBooting, null);
			}

			// The camera count comes from Capabilities first and falls back to m_deviceCapability
			// while still -1; it stays -1 when neither is available.
			int cameraCount = -1;
			if (Capabilities != null)
			{
				cameraCount = Capabilities.VideoInputCount;
			}
			if (cameraCount == -1 && m_deviceCapability != null)
			{
				cameraCount = m_deviceCapability.VideoInputCount;
			}

			URLID deviceId = URL.ID;

			SCDevice scDevice = SystemConfigCollection.GetSCDevice(deviceId);
			// Runs only when at least one value succeeded. For example, if the device reports 4
			// inputs but Camera holds 2, or the stored SCDevice lists a different count, the
			// database is rechecked.
			if (Type != NoCameraCheckDeviceType && m_initialValuesReceiveSucceeded > 0)
			{
				if (cameraCount != Camera.Count() || (scDevice != null && scDevice.CameraCount != cameraCount))
				{
					SystemConfigCollection.CheckDatabase(new List<IDevice> { this });
				}
			}

			SendInitialValuesReceivedEvent(this);

			// The tree-property events fire once after NotifyDeviceIsOnline set the flag, and only
			// on Complete; a partial load leaves the flag set for a later complete load.
			if (m_updateDeviceTreeOnInitialValuesLoaded && finaleState == InitialValuesState.Complete)
			{
				m_updateDeviceTreeOnInitialValuesLoaded = false;
				SendPropertyChangedEvent(new[] { DBProperty.Name });
				SendPropertyChangedEvent(new[] { DBProperty.URL });
				SendPropertyChangedEvent(new[] { DBProperty.HWVersion });
				SendPropertyChangedEvent(new[] { DBProperty.SWVersion });
			}
		}
		private void ProcessLoadInitialValuesOld()
		{
			RcpPlusValue rcppValue;
			// Stream counts are read for devices with mass storage, or for vipx/nbc/vrm_proxy
			// devices whose cached snapshot count is above zero.
			bool readStreamCount = HasMassStorage;
			if (!readStreamCount && RcppUtil.AllDeviceFamilyMatch(this, "vipx", "nbc", "vrm_proxy"))
			{
				rcppValue = GetDeviceValue(SnapShotCountTag);
				if (rcppValue != null && rcppValue.GetByte(0) > 0)
				{
					readStreamCount = true;
				}
			}
			if (readStreamCount)
			{
				rcppValue = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCodeStreamCount));
				// A missing cached stream count means no reads. Otherwise, a count of 2 reads
				// descriptors 1 and 2: primary and secondary each time, plus external when
				// RecordingCount is above 1.
				if (rcppValue != null)
				{
					uint count = rcppValue.GetUInt32(0);
					for (ushort num2Descr = 1; num2Descr <= count; num2Descr++)
					{
						ReadDeviceValue(OpCodeStreamConfiguration, num2Descr, GetValueOption());
						ReadDeviceValue(OpCodeSecondaryStreamConfiguration, num2Descr, GetValueOption());
						if (RecordingManager.RecordingCount > 1)
						{
							ReadDeviceValue(OpCodeExternalStreamConfiguration, num2Descr, GetValueOption());
						}
					}
				}
			}
		}
		/// <summary>
		/// The reply is routed through OnHttpValueResponse with the path as the command, and the
		/// read timeout is raised to 15000.
		/// </summary>
		public void LoadAutodetectXml()
		{
			ValueOptions vo = new ValueOptions(OnHttpValueResponse, "/autodetect.xml");
			vo.ReadTimeout = 15000;
			HttpDownloadStringAsync(new DeviceValueRequest("/autodetect.xml", vo));
		}
		private void SendLoadAutodetectXmlResponseEvent(bool successful, string errorMessage)
		{
			// Raised only when a handler is attached. The error flag is the inverse of successful,
			// and the collection is attached only on success.
			if (loadAutodetectXmlResponse != null)
			{
				CMEventArgs ev = new CMEventArgs(!successful, errorMessage);
				if (successful)
				{
					ev.Result = m_autodetectXmlCollection;
				}
				loadAutodetectXmlResponse(this, ev);
			}
		}
		public void LoadConfigJS()
		{
			// Same route as autodetect.xml, with the default read timeout.
			ValueOptions vo = new ValueOptions(OnHttpValueResponse, "/config.js");
			HttpDownloadStringAsync(new DeviceValueRequest("/config.js", vo));
		}
		internal RcpClient CreateFirmwareUploadClient()
		{
			RcpClient client = null;
			// An empty or rcpp protocol connects over HttpUrl with the URL's credentials; any
			// other protocol uses the default client.
			if (string.IsNullOrEmpty(URL.Protocol) || URL.Protocol == "rcpp")
			{
				client = CreateRcpClient(HttpUrl, new NetworkCredential(m_url.Username, m_url.SecurePassword));
			}
			else
			{
				client = CreateRcpClient();
			}
			// A null client gets no ping and is returned as null; otherwise a ping with timeout
			// 5000 is sent, answered through rcpCallbackPing.
			client?.sendRequest(5000, OpCodeDevicePing, 0, 0, new RcpCallback(rcpCallbackPing), new ValueOptions());
			return client;
		}
		/// <summary>
		/// Wraps a fresh client for the RCP+ upload path and returns null when no client could be
		/// built.
		/// </summary>
		private IFirmwareUpload CreateRcppFirmwareUpload()
		{
			RcpClient client = CreateFirmwareUploadClient();
			if (client == null)
			{
				return null;
			}
			return new RcppFirmwareUpload(this, client, SendFirmwareUploadStatusChangedEvent);
		}
		/// <summary>
		/// The same, but wrapped in NetFirmwareUpload, which is what PrepareToFirmwareUpload stores
		/// in args.Client.
		/// </summary>
		private IFirmwareUpload CreateNetClientUpload()
		{
			RcpClient client = CreateFirmwareUploadClient();
			if (client == null)
			{
				return null;
			}

			return new NetFirmwareUpload(this, client, SendFirmwareUploadStatusChangedEvent);
		}
		public override CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args)
		{
			base.PrepareToFirmwareUpload(args);
			args.Client = CreateNetClientUpload();
			return new CMMethodReturnValue();
		}
		/// <summary>
		/// Relies on args.Client being set by PrepareToFirmwareUpload. An errNo of 0 is success;
		/// any other value is returned as an error carrying that code.
		/// </summary>
		public override CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args)
		{
			base.StartFirmwareUpload(args);
			if (args.Client == null)
			{
				return new CMMethodReturnValue(true, tr("Internal firmware update client not existing"));
			}
			int errNo = args.Client.StartFirmwareUpload(args);
			if (errNo == 0)
			{
				return new CMMethodReturnValue(errNo);
			}
			else
			{
				return new CMMethodReturnValue(true, tr("Internal firmware update client error"), errNo);
			}
		}
		public override void TerminateFirmwareUpload()
		{
			base.TerminateFirmwareUpload();
			// Aborts on the current Client, if there is one, after the base termination.
			Client?.abortFirmwareUpload();
		}
		private void LogNet(LoggingType logType, RcpHeader hdr, object val = null, ValueOptions vo = null)
		{
			// Unpacks the header into opcode, descriptor number and status for the main overload.
			LogNet(logType, hdr.opCode, hdr.num, val, vo, hdr.status);
		}
		/// <summary>
		/// Does nothing unless device-I/O logging is active.
		/// </summary>
		private void LogNet(LoggingType logType, OpCode opCode, ushort num, object val, ValueOptions vo = null, int status = 0)
		{
			if ((CmLog.Active & CmLog.DeviceIO) == 0)
			{
				return;
			}
			// A command ID already set on the options takes precedence over the one derived from
			// the opcode and descriptor.
			string oc = (vo == null || vo.CommandID == null) ? RcpPlusValue.GetCmd((uint)opCode, num) : vo.CommandID;
			string ocDetail = RcppOpCodeTranslator.GetFromInt((int)opCode);
			if (ocDetail.Length > 0)
			{
				oc = oc + ".  " + ocDetail;
				if (opCode == OpCodeVsmUpdateContent)
				{
					oc = oc + " NumDescr.: " + num.ToString();
				}
			}
			StringBuilder builder = new StringBuilder();
			builder.Append(m_url.ID);
			builder.Append(".  OpCode: ");
			builder.Append(oc);
			// Byte arrays are shown as bin-ASCII only when RCP+ content logging is on; otherwise
			// any value is logged through ToString.
			if (CmLog.Active.HasFlag(LoggingCategory.ContentRCPP) && val != null && val.GetType() == typeof(byte[]))
			{
				builder.Append(".  Value: ");
				builder.Append(ConvertArray.ToBinAscii((byte[])val));
			}
			else if (val != null)
			{
				builder.Append(".  Value: ");
				builder.Append(val.ToString());
			}
			// The status text is added only for error log types.
			if ((logType & IoErrorLogTypes) != 0)
			{
				builder.Append(".  ");
				builder.Append(GetErrorString(status));
			}
			CmLog.Log(logType, builder.ToString());
		}
		/// <summary>
		/// When content logging is on, byte arrays are decoded by the data type parsed from the id.
		/// The four numeric constant types are read from offset 0, and any other type is shown as
		/// bin-ASCII.
		/// </summary>
		private void LogNetBiCom(LoggingType logType, string id, ValueOptions vo, object val)
		{
			if ((CmLog.Active & CmLog.DeviceIO) == 0)
			{
				return;
			}
			string value = "";
			if (CmLog.Active.HasFlag(LoggingCategory.ContentRCPP) && val != null && val.GetType() == typeof(byte[]))
			{
				switch (BiComValue.ParseDataType(id))
				{
					case BiComDataType.ShortConst:
						value = ConvertArray.ToInt16((byte[])val, 0).ToString();
						break;
					case BiComDataType.UShortConst:
						value = ConvertArray.ToUInt16((byte[])val, 0).ToString();
						break;
					case BiComDataType.IntConst:
						value = ConvertArray.ToInt32((byte[])val, 0).ToString();
						break;
					case BiComDataType.UIntConst:
						value = ConvertArray.ToUInt32((byte[])val, 0).ToString();
						break;
					default:
						value = ConvertArray.ToBinAscii((byte[])val);
						break;
				}
			}
			else if (val != null)
			{
				value = val.ToString();
			}

			string ocDetail = BiComOpCodeTranslator.GetFromXmlString(id);
			if (ocDetail.Length > 0)
			{
				id = id + ".  " + ocDetail;
			}
			// For error log types the text is prefixed "Error code" even when it is empty; other
			// types add "Value" only when there is text.
			if ((logType & IoErrorLogTypes) == 0)
			{
				if (value.Length > 0)
				{
					value = ".  Value: " + value;
				}
			}
			else
			{
				value = ".  Error code: " + value;
			}
			CmLog.Log(logType, m_url.ID + ".  OpCode: " + id + ". " + value);
		}
		private void LogNetBiComError(byte error, string id, ValueOptions vo)
		{
			if ((CmLog.Active & CmLog.DeviceIO) == 0)
			{
				return;
			}
			string ocDetail = BiComOpCodeTranslator.GetFromXmlString(id);
			if (ocDetail.Length > 0)
			{
				id = id + ".  " + ocDetail;
			}
			var biComError = (BiComError)error;
			// Falls back to the enum name when BiComErros has no entry. Enum.GetName returns null
			// for an undefined code, which leaves the code text empty.
			if (!BiComErros.TryGetValue(biComError, out var errorStr))
			{
				errorStr = Enum.GetName(biComError.GetType(), biComError);
			}
			CmLog.Log(LoggingType.DeviceIoBiComError, m_url.ID + ".  OpCode: " + id + ".  Error code: " + errorStr);
		}
		/// <summary>
		/// Fills in the command ID when the caller gave none, so that the reply can be matched.
		/// </summary>
		private void SendRcpPlusValueChangedEvent(OpCode opcode, RcpPlusValue rcppValue, ushort numDescr, ValueOptions vo)
		{
			if (vo.CommandID == null)
			{
				vo.CommandID = RcpPlusValue.GetCmd((uint)opcode, numDescr);
			}
			object val = null;
			val = rcppValue.GetValue(numDescr);
			SendValueResponse(vo, val);
		}
		private void SendRcpPlusEvent(RcpHeader hdr, ValueOptions vo)
		{
			if (vo.CommandID == null)
			{
				vo.CommandID = RcpPlusValue.GetCmd((uint)hdr.opCode, hdr.num);
			}
			SendValueResponse(vo, null);
		}
		private void SendRcpPlusRWErrorEvent(OpCode opCode, ushort numDescr, ValueOptions vo)
		{
			if (vo.CommandID == null)
			{
				vo.CommandID = RcpPlusValue.GetCmd((uint)opCode, numDescr);
			}
			// Keeps a caller-supplied error message and uses "Error" only when there is none.
			if (string.IsNullOrEmpty(vo.ErrorMessage))
			{
				vo.ErrorMessage = "Error";
			}
			SendValueResponse(vo, null);
		}
		private void SendShutdownError(ValueOptions vo)
		{
			vo.ErrorMessage = "Device disposed";
			SendValueResponse(vo, null);
		}
		/// <summary>
		/// Nothing is sent after shutdown. When the options handle the response themselves
		/// (SendResponse returns true), the generic response is skipped.
		/// </summary>
		private void SendBiComValueChangedEvent(BiComValue biComValue, ValueOptions vo)
		{
			if (m_shutdown)
			{
				return;
			}
			if (vo != null && vo.SendResponse(biComValue.GetTypedValue(), biComValue.XmlCommandString))
			{
				return;
			}
			SendValueResponse(vo, biComValue.GetTypedValue());
		}
		public void SendSendValueChangedEvent(string urlID, string id, object value)
		{
			// Raised only when a handler is attached.
			if (SendValueChanged != null)
			{
				SendValueChanged(urlID, id, value);
			}
		}
		private void AssignIconSet()
		{
			// Storage-manager-family checks come first: instance 2 picks the secondary icons, and
			// m_isBackupServer picks the failover variant. After that, ModuleO2 gets the iSCSI
			// icon and cameras get the PTZ or main camera icon.
			if (IsStorageManagerFamily)
			{
				if (ManagedRecordingInstance == 2)
				{
					if (m_isBackupServer)
					{
						IconSet = IconIndexSet.VRM_Secondary_Failover;
					}
					else
					{
						IconSet = IconIndexSet.VRM_Secondary;
					}
				}
				else if (m_isBackupServer)
				{
					IconSet = IconIndexSet.VRM_Failover;
				}
				else
				{
					IconSet = IconIndexSet.VRM;
				}
			}
			else if (TypeInfo.DeviceType == DeviceType.ModuleO2)
			{
				IconSet = IconIndexSet.iSCSI;
			}
			else if (Capabilities.DeviceCategory == CommonDeviceCapabilities.DeviceCategoryEn.Camera)
			{
				IconSet = IsPTZCamera ? IconIndexSet.MainCameraPTZ : IconIndexSet.MainCamera;
			}
			else
			{
				IconSet = IconIndexSet.Device;
			}
		}
		public override void NotifyDeviceIsOnline(bool start, bool reloadInitialValues)
		{
			// The timer is created and its handler attached only once, so repeated calls don't
			// stack handlers; start then turns pinging on or off.
			if (m_pingTimer == null)
			{
				m_pingTimer = new Timer(1000.0);
				m_pingTimer.Elapsed += PingTimerEvent;
			}
			m_reloadInitialValues = reloadInitialValues;
			m_reloadWhenOnline = start;
			m_pingTimer.Enabled = start;
			// Set on every call, so the next complete load re-announces name, URL and versions.
			m_updateDeviceTreeOnInitialValuesLoaded = true;
		}
		/// <summary>
		/// Stores the new string under the value's TagCode, whatever numDescr is, and always
		/// overwrites it. Reading "A", then "A", then "B" gives false and then true. The first
		/// sighting returns false when changesOnly is set, and otherwise returns true unless the
		/// new string is null.
		/// </summary>
		private bool CheckChanged(RcpPlusValue val, ushort numDescr, bool changesOnly, out string oldValue)
		{
			string newValue = val.GetString(numDescr);
			m_valueChanged.TryGetValue(val.TagCode, out oldValue);
			m_valueChanged[val.TagCode] = newValue;
			if (changesOnly && oldValue == null)
			{
				return false;
			}
			return oldValue != newValue;
		}
		/// <summary>
		/// Same check with the previous value discarded.
		/// </summary>
		private bool CheckChanged(RcpPlusValue val, ushort numDescr, bool changesOnly)
		{
			string oldValue;
			return CheckChanged(val, numDescr, changesOnly, out oldValue);
		}
	}
}
