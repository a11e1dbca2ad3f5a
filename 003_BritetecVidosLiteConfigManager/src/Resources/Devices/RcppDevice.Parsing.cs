/*
 * Turns values read from a device connection into device state: camera lists, date and time,
 * device type and features, MAC address, capability blocks, recording profiles, schedules and
 * holidays, remote-device entries and local HTTP ports. Most parse methods take a value plus a
 * descriptor index and keep one table entry per index, removing it when the payload is empty.
 * After connecting, the privilege level and server certificate trust are checked and the result is
 * reported. The code also reacts to URL and credential changes, handles timer, recording-manager
 * and HTTP callbacks, and hands onvif-prefixed requests to a helper device that is created on
 * demand. Dispose tears all of this down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;

using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using DevComponents.DotNetBar;
using System.Windows.Forms;
using System.Reflection;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Microsoft.Win32;
using System.Net.Sockets;
using SSLConnLevel = Britetec.VidosLite.ConfigManager.Utility.CMSecurity.TrustLevel;
using Microsoft.Web.WebView2.WinForms;

// ReSharper disable once CheckNamespace
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	using static DynLayout.SpecialControls.DateTime2;
	using System.Collections.Concurrent;
	using System.Timers;

	public partial class RcppDevice : Device
	{
		public override void UpdateCameras(IEnumerable<SCCamera> cameras, int count)
		{
			if (cameras == null)
				return;

			// When the device already has the expected number of cameras, existing ones are only
			// renamed by matching IDNum. Otherwise the whole list is rebuilt, and a duplicate
			// IDNum in the input makes SortedList.Add throw.
			if (Camera.Count() == count)
			{
				foreach (var cam in cameras)
				{
					if(TryGetCamera(cam.IDNum, out Camera device))
						device.Name = cam.Name;
				}
			}
			else
			{
				var camList = new SortedList<int, ISubDevice>();
				foreach (var cam in cameras)
				{
					var camDev = new Camera(cam.IDNum, this);
					camList.Add(cam.IDNum, camDev);
				}

				UpdateCameras(camList);
			}
		}

		private void SendCameraPropertyChangedEvent(RcpPlusValue rcppValue, ushort camId)
		{
			if (m_shutdown)
				return;

			// Camera id 0 is routed to camera 1, so values reported without a camera index still
			// reach the first camera.
			if (camId == 0) camId = 1;

			if (TryGetCamera(camId, out Camera camera))
			{
				camera.CheckAndSendRcpNamePropertyChange(rcppValue);
			}
		}

		protected override DateTime GetDateTime()
		{
			// Firmware at or above version 785 is read from the TimeHybrid tag, and older firmware
			// from the Dt|Get tag. If there is no cached value or it does not parse, the base
			// implementation supplies the time.
			var tagCode = RcpPlusValue.GetRcppTagCode(SWVersionInt >= 785
				? OpCode.TimeHybrid
				: (OpCode.Dt | OpCode.Get));
			var valSet = (RcpPlusValue)m_rcpPlusValues[tagCode];
			if (valSet != null && valSet.TryGetValue(0, out var dtObj))
			{
				var dtCont = DateTimeContainer.ParseDateTime(dtObj.ToString());
				if (dtCont != null)
					return dtCont.DateTime;
			}

			return base.GetDateTime();
		}

		internal System.Net.Security.SslPolicyErrors SslPolicyError(X509Certificate2 certificate)
		{
			// With no certificate given, the first certificate the client received from the remote
			// side is checked instead.
			if (certificate == null)
				certificate = RcppClientCertificateExtension.GetRemoteCertificates(Client).FirstOrDefault();

			return CMSecurity.GetSslPolicyErrors(certificate, URL.IpAddress, URL.Host, URL.DomainName);
		}

		// Check the privilege level of the device.
		// This method compares the privilege level that came from the device to the connection trust level of this device.
		private void CheckRcppPrivilegeLevel()
		{
		    // We don't have an RCPP client yet - probably because the call we're responding to
		    // arrived before `Connect` was called.
		    var client = m_rcpClient;
		    if (client == null)
		        return;

			// Do nothing if the pingTimer is running.
			if ((m_pingTimer != null) && m_pingTimer.Enabled)
				return;

			// Only AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS or level 2 leave the device Idle. Any other
			// level marks it as an authentication failure.
			LastAuthLevel = client.getPrivilegeLevel();

			Status = LastAuthLevel == AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS || LastAuthLevel == 2
                    ? DeviceStatus.Idle
                    : DeviceStatus.AuthenticationFailure;

            var cert = TLS.ServerCertificate.FirstOrDefault();

            // Certificate validation runs only while the trust level is still Unknown, so later
            // privilege checks do not repeat it.
            if (TrustLevel == SSLConnLevel.Unknown)
            {
                var result = CMSecurity.ValidationWithCmPolicies.Invoke(URL.URL, cert, TLS.ServerCertificate, SslPolicyError(cert), TLS);
                string trustStatus = null;

                if (result.Trust != CMSecurity.TrustLevel.Trusted)
                {
                    // A connection that presented no server certificate, or that is not https, is
                    // reported as not secure. A failed https certificate gets the trust-issue
                    // text, plus a warning if the certificate changed.
                    if (TLS.ServerCertificate.Count() == 0 || URL.Protocol != "https")
                    {
                        trustStatus = CMSecurity.NotSecureConnection;
                    }
                    else
                    {
                        trustStatus = CMSecurity.CertificateTrustIssue;
                        TLS.TrustException(out var trustIsChanged);
                        if (trustIsChanged)
                        {
                            trustStatus += $"{Environment.NewLine}{CMSecurity.CertificateChangedWarning}";
                        }
                    }

                    // The validator's message is appended on a new line and given a closing period
                    // if it lacks one, e.g. "Name mismatch" becomes "Name mismatch.".
                    if (!string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        trustStatus += $"{Environment.NewLine}{result.ErrorMessage}";
                        if (!trustStatus.EndsWith("."))
                            trustStatus += ".";
                    }
                }

                // This is reported for trusted results too, and in that case trustStatus stays
                // null.
                CertificateValidationFinished(new X509Certificate2Collection(TLS.ServerCertificate.ToArray()), result.Trust, trustStatus);
            }
        }
        
		public void ParseDeviceProperties()
		{
			GetDeviceTypeIDs(out var vendorID, out var buildingBlockID1);

			// Parse failures fall back to 0, which clears every bit tested below.
			var hwVer = Ut.ParseAsciiHex(HWVersion, 0, 0);
			var ctn = CTN;

			// A known type overrides the CTN string with the type's name for the lookup.
			if (Type != 0 && Type != DeviceType.Undefined)
				ctn = TypeInfo.Name;

			var deviceProps = TypeInfo.Platform;
			if (ConfDeviceCapabilities != null)
				deviceProps = ConfDeviceCapabilities.PlatformType;

			var deviceFeatures = DeviceFeature.None;

			if (ConfDeviceCapabilities != null)
			{
				// Feature flags are combined from the per-type table, a non-zero WiFi value and
				// either PTZ flag. For example, a PTZ camera with WiFi yields WLAN|PTZ plus any
				// table flags.
				if (FeaturesByDeviceType.TryGetValue(ConfDeviceCapabilities.DeviceType, out var newDeviceFeatures))
					deviceFeatures |= newDeviceFeatures;

				if(ConfDeviceCapabilities.WiFi != 0)
					deviceFeatures |= DeviceFeature.WLAN;

				if (ConfDeviceCapabilities.PtzCamera || ConfDeviceCapabilities.E_PTZ)
					deviceFeatures |= DeviceFeature.PTZ;
			}

			var type = DeviceTypes.GetDeviceType(hwVer, vendorID, buildingBlockID1, ctn, deviceProps, deviceFeatures);
			// A zero lookup result never replaces the current type. A changed type is assigned and
			// the device is queued for a database check.
			if (type != 0 && TypeInfo.DeviceType != type)
			{
				
				Type = type;
				DeviceManager.AddDeviceToCheckDatabase(this);
			}
			

			// Bit 1 of the hardware version marks mass storage: 0x03 sets it, 0x05 does not.
			m_hasMassStorage = (hwVer & 2) != 0;
		}

		private void ParseMacAddress(RcpPlusValue rcppValue)
		{
			var value = rcppValue.GetByteArray(0);
			// Only a payload of exactly six bytes is used. Any other payload, or an empty
			// formatted string, keeps the previous MAC address.
			if (value == null || value.Length != 6)
				return;

			var parsed = NetUtil.GetMacAddressString(value, 0);
			if (parsed.Length > 0)
				MacAddress = parsed;
		}

		private void ParseDeviceCapability(RcpPlusValue rcppValue) => ParseDeviceCapability(rcppValue.GetByteArray(0));
		private void ParseDeviceCapability(byte[] arr)
		{
			m_deviceCapability = new ConfCapabilityList(arr);

			// Cameras are rebuilt only when their count differs from the number of entries in the
			// first video encoder stream section, using that section's keys as camera ids.
			// Listeners are then told that the sub-device list changed.
			if (Camera.Count != m_deviceCapability.SectionVideoEncoderStream1.Count)
			{
				var camList = new SortedList<int, ISubDevice>();
				foreach (var cam in m_deviceCapability.SectionVideoEncoderStream1)
				{
					camList.Add(cam.Key, new Camera(cam.Key, this));
				}

				UpdateCameras(camList);
				subDeviceListChanged?.Invoke(this);
			}
		}

		private void ParseDeviceCapabilities(RcpPlusValue rcppValue)
		{
			// The capabilities object is created on first use and refilled on later replies. The
			// third argument is the inverse of LoadBicomCameraFeatures, and cameras are recreated
			// afterwards.
			ConfDeviceCapabilities ??= new ConfDeviceCapabilities();

			ConfDeviceCapabilities.Set(rcppValue.GetByteArray(0), null, !LoadBicomCameraFeatures);

			CreateCameras();
		}

		private void ParseBiComSubcomponentsList(RcpPlusValue rcppValue, ushort numDesc)
		{
			// When no properties object exists yet, one is created for the current Type and
			// stored, so the subcomponent list has somewhere to live.
			if (!Capabilities.TryGetBiCom(out var biComProps))
			{
				biComProps = new BiComDeviceProperties(Type);
				m_biComDeviceProperties = biComProps;
			}
			biComProps.SubcomponentCollection = new BiComSubcomponentCollection(rcppValue.GetByteArray(numDesc));
		}

		private void ParseStorageReport(RcpPlusValue rcppValue, ushort numDesc)
		{
			if (rcppValue == null)
			{
				return;
			}
			byte[] arr = rcppValue.GetByteArray(numDesc);

			// The flag is true when the family check for VIPX against 592 passes or the type is
			// VIP_X1600XFM4. LowerV250 receives its inverse before the report is parsed.
			bool lowerThan250 = RcppUtil.IsDeviceFamily(this, VersionTools.DeviceFamilyType.VIPX, ">", 592);

			if (Type == DeviceType.VIP_X1600XFM4)
			{
				lowerThan250 = true;
			}

			if (m_storageReport == null)
					m_storageReport = new StorageReport();

			if (m_storageReport != null)
			{
				m_storageReport.LowerV250 = !lowerThan250;
				m_storageReport.Set(arr);
			}
		}

		private void ParseHDRecordProfiles(RcpPlusValue rcppValue, ushort numDesc)
		{
			byte[] arr = rcppValue.GetByteArray(numDesc);
            // A null or empty payload drops the profile entry for this descriptor index. Otherwise
            // the existing entry is refilled in place or a new one is added.
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordProfiles.ContainsKey(numDesc))
                {
                    m_HDRecordProfiles.Remove(numDesc);
                }
                return;
            }

			if (m_HDRecordProfiles.ContainsKey(numDesc))
				((HDRecordProfiles)m_HDRecordProfiles[numDesc]).Set(arr);
			else
				m_HDRecordProfiles.Add(numDesc, new HDRecordProfiles(arr));
		}

		private void ParseHDRecordProfilesSecondary(RcpPlusValue rcppValue, ushort numDesc)
		{
			byte[] arr = rcppValue.GetByteArray(numDesc);
            // This follows the same remove, refill or add rule as the primary profiles, applied to
            // the secondary table.
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordProfilesSecondary.ContainsKey(numDesc))
                {
                    m_HDRecordProfilesSecondary.Remove(numDesc);
                }

                return;
            }

			if (m_HDRecordProfilesSecondary.ContainsKey(numDesc))
				((HDRecordProfiles)m_HDRecordProfilesSecondary[numDesc]).Set(arr);
			else
				m_HDRecordProfilesSecondary.Add(numDesc, new HDRecordProfiles(arr));
		}

		private void ParseHDRecordSchedule(RcpPlusValue rcppValue, ushort numDesc)
		{
			byte[] arr = rcppValue.GetByteArray(numDesc);
            // An empty payload removes the schedule for this index. A non-empty one updates the
            // existing schedule object, or adds one if none exists.
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordSchedule.ContainsKey(numDesc))
                {
                    m_HDRecordSchedule.Remove(numDesc);
                }
                return;
            }

			if (m_HDRecordSchedule.ContainsKey(numDesc))
				((HDRecordSchedule)m_HDRecordSchedule[numDesc]).Set(arr);
			else
				m_HDRecordSchedule.Add(numDesc, new HDRecordSchedule(arr));
		}

		private void ParseHDRecordScheduleSecondary(RcpPlusValue rcppValue, ushort numDesc)
		{
			byte[] arr = rcppValue.GetByteArray(numDesc);
            // The secondary schedule table follows the same rule as the primary one, keyed by
            // descriptor index.
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordScheduleSecondary.ContainsKey(numDesc))
                {
                    m_HDRecordScheduleSecondary.Remove(numDesc);
                }
                return;
            }

			if (m_HDRecordScheduleSecondary.ContainsKey(numDesc))
				((HDRecordSchedule)m_HDRecordScheduleSecondary[numDesc]).Set(arr);
			else
				m_HDRecordScheduleSecondary.Add(numDesc, new HDRecordSchedule(arr));
		}

		private void ParseHDRecordHolidays(RcpPlusValue rcppValue, ushort numDesc)
		{
			byte[] arr = rcppValue.GetByteArray(numDesc);
            // The holiday table is keyed by descriptor index: an empty payload removes the entry,
            // and a non-empty one updates or adds it.
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordHolidays.ContainsKey(numDesc))
                {
                    m_HDRecordHolidays.Remove(numDesc);
                }

                return;
            }

			if (m_HDRecordHolidays.ContainsKey(numDesc))
				((HDRecordHolidays)m_HDRecordHolidays[numDesc]).Set(arr);
			else
				m_HDRecordHolidays.Add(numDesc, new HDRecordHolidays(arr));
		}

		private void ParseAddRemoteDevice(RcpPlusValue rcppValue, ushort numDesc)
		{
			if (rcppValue == null)
			{
				return;
			}

			byte[] arr = rcppValue.GetByteArray(numDesc);
			if (m_confAddRemoteDeviceCollection == null)
				m_confAddRemoteDeviceCollection = new ConfAddRemoteDeviceCollection();

			// An existing entry is cleared and refilled rather than replaced, so other references
			// to that object stay valid. CreateDevices runs after every reply.
			ConfAddRemoteDevice confAddRemoteDevice = m_confAddRemoteDeviceCollection.GetByIndex(numDesc);
			if (confAddRemoteDevice == null)
				m_confAddRemoteDeviceCollection.Add(numDesc, new ConfAddRemoteDevice(arr));
			else
			{
				confAddRemoteDevice.Clear();
				confAddRemoteDevice.Set(arr);
			}
			CreateDevices();
		}

		private void ParseLocalHttpPort(RcpPlusValue rcppValue, ushort numDesc)
		{
			if (rcppValue == null)
			{
				return;
			}

			if (m_xmlDeviceDetails == null)
				m_xmlDeviceDetails = new XmlDeviceDetails();

            // The details object is created lazily, and the port is read as a 16-bit value at the
            // given descriptor index.
            m_xmlDeviceDetails.HTTPPort = rcppValue.GetUInt16(numDesc);
		}

        private void ParseLocalHttpsPort(RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }

            if (m_xmlDeviceDetails == null)
                m_xmlDeviceDetails = new XmlDeviceDetails();

            // The HTTPS port uses the same lazy details object as the HTTP port.
            m_xmlDeviceDetails.HTTPSPort = rcppValue.GetUInt16(numDesc);
        }

        public static object GetValueObjectFromDevice(RcppDevice device, ushort tagCode, ushort numDescr)
		{
			object valObj = null;
			// The result is null when the device is null, the tag has no cached value, or the
			// descriptor index is absent.
			if (device != null)
			{
				RcpPlusValue rcppValue = device.GetDeviceValue(tagCode);
				if (rcppValue != null && rcppValue.TryGetValue(numDescr, out object obj))
					valObj = obj;
			}

			return valObj;
		}

		public static RcppDataType GetDataType(OpCode opCode)
		{
			uint operation = (uint)opCode;
			// The data type sits in bits 8–15 of the opcode. For example, 0x0C12 masks to 0x0C00,
			// shifts to 0x0C and maps to POctet, while unlisted codes give None.
			operation &= 0xFF00;
			ushort checkData = (ushort)(operation >> 8);
			switch (checkData)
			{
				case 0x00:
					return RcppDataType.Flag;
				case 0x01:
					return RcppDataType.TOctet;
				case 0x02:
					return RcppDataType.TWord;
				case 0x04:
					return RcppDataType.TInt;
				case 0x08:
					return RcppDataType.TDWord;
				case 0x0C:
					return RcppDataType.POctet;
				case 0x10:
					return RcppDataType.PString;
				case 0x14:
					return RcppDataType.PUnicode;
				default:
					return RcppDataType.None;
			}
		}

		public static OpCode ConvertOpCodeToWrite(uint opCode)
		{
			// ORing in the Set flag turns a read opcode into its write form, and applying it twice
			// changes nothing.
			opCode |= (uint)OpCode.Set;

			return (OpCode)opCode;
		}

		public static uint ConvertOpCodeToWriteRUint(uint opCode)
		{
			return opCode |= (uint)OpCode.Set;
		}

		private static bool isGARTEVODevice(DeviceType type)
		{
			// While MainStartup.m_library is set, no type counts as a match, which widens the
			// storage-manager family check below.
			if (MainStartup.m_library)
				return false;

			switch (type)
			{
				case DeviceType.VSC_3200:
				case DeviceType.VSC_6400:
				case DeviceType.VSC_6400_2:
					return true;
			}

			return false;
		}

		public static bool IsStorageManagerFamilyT(DeviceType type)
		{
			// The family is read from bits 24..27 of the device type. A type matching 0x3000000
			// still counts as outside the family when isGARTEVODevice accepts it.
			return ((int)type & 0xF000000) == 0x3000000 && !isGARTEVODevice(type);
		}
		public static bool IsStorageManagerFamilyT(uint hwID)
		{
			// Only bits 8–15 are compared. For example, 0x12F834 masks to 0xF800 and matches,
			// while 0x12F734 does not.
			switch (hwID & 0xFF00)
			{
				case 0xF800:
				case 0xF900:
				case 0xFC00:
					return true;
			}

			return false;
		}
		public static bool IsStorageManagerFamilyT(byte hwID)
		{
			// The byte is promoted to int before subtracting, so values below 0xF8 go negative and
			// wrap to a huge uint. For example, 0xF7 gives 0xFFFFFFFF and fails, leaving only
			// 0xF8, 0xF9 and 0xFC as matches.
			if ((uint)(hwID - 0xf8) <= 1 || hwID == 0xfc)
				return true;

			return false;
		}

		protected override void OnUrlChanged(DBProperty name, object oldVal, object newVal)
		{
			var newCredential = m_url.Credential;
			// Object == compares references here. The method stops early only when it receives the
			// same object and the stored credential has the same user name and password.
			if (oldVal == newVal && m_credential != null
				&& m_credential.UserName == newCredential.UserName
				&& SecureStringTools.IsEqual(m_credential.SecurePassword, newCredential.SecurePassword))
				return;

			// Setting this flag before the base call means any URL or credential change forces a
			// reconnect.
			m_reconnect = true;
			base.OnUrlChanged(name, oldVal, newVal);

			if (name == DBProperty.URL || name == DBProperty.UrlID)
			{
				string oldUrl = (oldVal == null ? string.Empty : oldVal.ToString());
				string newUrl = (newVal == null ? string.Empty : newVal.ToString());
				if (oldUrl != newUrl)
				{
					// Moving to the not-configured address queues a read of the device's IP
					// address. The name is re-derived when either side uses that address or no
					// name is known yet.
					bool oldIsDefaultIP = oldUrl.Contains(NotConfiguredIP);
					bool newIsDefaultIP = newUrl.Contains(NotConfiguredIP);
					if (newIsDefaultIP)
					{
						AddRcppValue(OpCode.IpAddress | OpCode.Get);
					}

					TrySetName(oldIsDefaultIP || newIsDefaultIP || m_deviceName == null);
				}
			}

			// The HTTP client is rebuilt only if one already exists, so it picks up the new URL
			// without being created early.
			if (m_httpClient != null)
				InitHttpClient();
		}

		private void LoadInitialValuesTimerEvent(Object source, ElapsedEventArgs e)
		{
			// The timer is disabled first so loading runs once per firing. A null synchronizing
			// object is passed because this runs on a timer thread.
			m_loadInitialValuesTimer.Enabled = false;
			LoadInitialValues(LoadInitialValuesMode.All, (ISynchronizeInvoke)null);
		}

		private void PingTimerEvent(Object source, ElapsedEventArgs e)
		{
			if (m_shutdown)
				return;

			// The device is marked Unreachable before pinging, and the ping reply can set a new
			// status. Disabling the timer also lets CheckRcppPrivilegeLevel run again.
			m_pingTimer.Enabled = false;
			Status = DeviceStatus.Unreachable;
			Ping(PingProtocolEn.Default, new ValueOptions { ReadTimeout = 1000 });
		}

		private void OnRecordingManagerStatusChanged(RMAction action, int recording, bool succeeded, IDeviceBase device)
		{
			// The event is raised on the DeviceManager synchronizing object through BeginInvoke,
			// so recording-manager threads do not block on subscribers.
			if (recordingManagerStatusChanged != null)
				DeviceManager.SynchronizingObject.BeginInvoke(
					new Action<IDevice, RMAction, int, bool>(RecordingManagerStatusChangedSync), this, action, recording, succeeded);

			// A successful recording start triggers a status check for this device's URL id.
			if (action == RMAction.StartRecording & succeeded)
			{
				RecordingStatusMonitor.CheckStatus(URL.ID);
			}
		}

		private void RecordingManagerStatusChangedSync(IDevice device, RMAction action, int recording, bool succeeded)
		{
			// Subscribers are checked again because they may detach before the queued call runs.
			if (recordingManagerStatusChanged != null)
				recordingManagerStatusChanged(device, action, recording, succeeded);
		}

		private void OnHttpValueResponse(string id, object val, ValueOptions vo)
		{
			if (m_shutdown)
				return;

			if (vo == null || vo.Tag == null)
				return;

			// The tag holds the requested path and selects the handler, and responses for other
			// paths are ignored.
			string path = vo.Tag.ToString();
			string data = val?.ToString();
			switch (path)
			{
				case "/config.js":

					// On success, the config.js text replaces the subcomponent collection. The
					// ConfigJS property change is sent whether or not loading succeeded.
					if (!vo.Error)
					{
						if (!Capabilities.TryGetBiCom(out var biComProps))
						{
							biComProps = new BiComDeviceProperties(Type);
							m_biComDeviceProperties = biComProps;
						}

						biComProps.SubcomponentCollection = ConfigJS.Parse(data);
						SendPropertyChangedEvent(DBProperty.ConfigJS);
					}
					else
						SendPropertyChangedEvent(DBProperty.ConfigJS);

					break;
				case "/autodetect.xml":

					if (!vo.Error)
					{
						// Initialize the autodetect xml collection only if it is required.
						if (m_autodetectXmlCollection == null)
							m_autodetectXmlCollection = new AutodetectXmlCollection();

						// Items are cleared before parsing, so entries from an earlier response do
						// not remain. The response event carries success or the error message.
						m_autodetectXmlCollection.AutodetectItems.Clear();
						m_autodetectXmlCollection.Parse(data);
						SendLoadAutodetectXmlResponseEvent(true, "");
					}
					else
						SendLoadAutodetectXmlResponseEvent(false, vo.ErrorMessage);

					break;
			}
		}

		// queries some subset of each device type values
		public override void RequestAsync(IEnumerable<DeviceValueRequest> requestList)
		{
			// This is a deferred query, so it is evaluated again on every use, including inside
			// the callback below.
			var onvifRequests = requestList.Where(r => r.Path.StartsWith("onvif"));
			if (onvifRequests.Count() > 0)
			{
				
				// An onvif device whose initial values have at least started is reused directly.
				// Otherwise one is created, the MAC address is copied to it, and the requests wait
				// for its initial values.
				if (m_onvifDevice != null && m_onvifDevice.InitialValuesState != InitialValuesState.None)
				{
					m_onvifDevice.RequestAsync(onvifRequests);
				}
				else
				{
					// try to create OnvifDevice to query onvif information
					CreateOnvifDevice();
					m_onvifDevice.MacAddress = MacAddress;

					// The sync mode comes from the first onvif request. If loading does not
					// complete, every request gets error -1 instead of a value.
					m_onvifDevice.LoadInitialValues(LoadInitialValuesMode.All, onvifRequests.First().ValueOptions.Sync,
						() =>
						{
							if (m_onvifDevice.InitialValuesState == InitialValuesState.Complete)
							{
								m_onvifDevice.RequestAsync(onvifRequests);
							}
							else
							{
								foreach (var request in onvifRequests)
								{
									request.ValueOptions?.SendError(-1, "Loading initial values failed.");
								}
							}
						});
				}
			}
		}

		#region Dispose

		public override void Dispose()
		{
			base.Dispose();

			// Disconnecting before the timers are stopped and nulled keeps late callbacks from
			// reconnecting or pinging a disposed device.
			Disconnect();

			if (m_loadInitialValuesTimer != null)
				m_loadInitialValuesTimer.Stop();
			m_loadInitialValuesTimer = null;

			if (m_pingTimer != null)
			{
				m_pingTimer.Stop();
				m_pingTimer.Elapsed -= PingTimerEvent;
			}

			if (m_recordingManager != null)
			{
				// The handler is detached before disposal so the recording manager cannot call
				// back into this device while it is being torn down.
				m_recordingManager.actionStatusChanged -= OnRecordingManagerStatusChanged;
				m_recordingManager.Dispose();
			}

			if (m_recordingSettingsDump != null)
			{
				m_recordingSettingsDump.Dispose();
				m_recordingSettingsDump = null;
			}

			m_HDRecordProfilesSecondary?.Clear();
			m_HDRecordProfiles?.Clear();
			m_HDRecordSchedule?.Clear();
			m_HDRecordScheduleSecondary?.Clear();
			m_HDRecordHolidays?.Clear();

			m_HDRecordProfilesSecondary = null;
			m_HDRecordProfiles = null;
			m_HDRecordSchedule = null;
			m_HDRecordScheduleSecondary = null;
			m_HDRecordHolidays = null;

            m_confAddRemoteDeviceCollection?.Clear();

            m_messageSubscriptions?.Clear();
            // Each value cache and callback queue is cleared under the same lock object other
            // threads use for it: the collection itself, its SyncRoot, or the BiCom command queue.
            if (m_rcpPlusValues != null)
            {
                lock (m_rcpPlusValues)
                {
                    m_rcpPlusValues.Clear();
                }
            }

            if (m_biComValues != null)
            {
                lock (m_biComValues)
                {
                    m_biComValues.Clear();
                }
            }

            if (m_rcpCallbackWriteQueue != null)
            {
                lock (m_rcpCallbackWriteQueue.SyncRoot)
                {
                    m_rcpCallbackWriteQueue.Clear();
                }
            }

            if (m_rcpCallbackReadQueue != null)
            {
                lock (m_rcpCallbackReadQueue.SyncRoot)
                {
                    m_rcpCallbackReadQueue.Clear();
                }
            }

            lock (m_bicomCommandQueue)
            {
                m_bicomProgressList.Clear();
                m_bicomCommandQueue.Clear();
                m_biComValues?.Clear();
            }

            m_cameras?.Clear();

			// References are released only after the collections are cleared, so nothing is left
			// pointing at half-cleared state.
			m_biComDeviceProperties = null;
			m_storageReport = null;
			ConfDeviceCapabilities = null;
			m_pingTimer = null;
			m_clusterGroupSettings = null;
			m_rcpClient = null;
			m_autodetectXmlCollection = null;
			m_biComSubComponentVersion = null;

            XmlDeviceDetails?.Dispose();
            XmlDeviceDetails = null;
            
            base.Dispose();
		}

		#endregion
	}
}
