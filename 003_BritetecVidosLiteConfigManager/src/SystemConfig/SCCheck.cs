/*
 * Reconciles the device entries stored in a system configuration with the devices DeviceManager
 * currently knows, restoring MAC, URL, type, product and variant IDs, firmware and camera lists
 * where they differ. Check walks every SCDevice and calls CheckMacAndURL first. For matched
 * devices it then calls CheckTypes, and for CheckRange.All it also calls CheckCameras; each edit
 * adds to a per-device change counter. Devices with a positive count are queued in
 * SCAddRemoveItems as XPath-keyed XML. Starting that queue hands over the continuation, and its
 * reply callback marks the range done. m_abortCheck, set by Dispose or ShowMsgAndContinue, ends
 * the loops early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using SDev=Britetec.VidosLite.ConfigManager.Resources.Devices;
using Utility = Britetec.VidosLite.ConfigManager.Utility.Ut;



namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCCheck
	{

		//Constructor
		public SCCheck(ISystemConfig systemConfig)
		{
			// AddRemoveItemReply is handed to the queue so that finishing the queued writes flips
			// CheckRunning and CheckDone for the current range.
			m_systemConfig = systemConfig;
			m_addRemoveItems = new SCAddRemoveItems(new Action<Object, Boolean>(AddRemoveItemReply), systemConfig);
			Reset();
		}
		
		public void Dispose()
		{
			// The abort flag is set first so a device or camera loop still running breaks at its
			// next check. A cleared m_systemConfig makes later Check calls return at once.
			m_abortCheck = true;
			m_systemConfig = null;
			if (m_addRemoveItems != null)
			{
			    m_addRemoveItems.Dispose();
				m_addRemoveItems = null;
			}
		}
		
		public void Reset()
		{
			// Clears all three state flags for both ranges, so CheckExecuted, CheckRunning and
			// CheckDone start false.
			for (int i=0; i<CheckRangeCount; ++i)
			{
				CheckExecuted[i] = false;
				CheckRunning[i] = false;
				CheckDone[i] = false;
			}
		}

		public void Check(CheckRange checkRange, IEnumerable<IDevice> devices, System.Action continueWith)
		{
			// Without a configuration the continuation still runs so the caller is not left
			// waiting; the range flags stay as they were.
			if (m_systemConfig == null)
			{
			    continueWith?.Invoke();
				return;
			}

			// A null filter becomes an empty list, which the device match below treats as no
			// restriction at all.
			if (devices == null)
				devices = new List<IDevice>();

			bool dbCameraChanged = false;
			m_checkRange = checkRange;
			// Only the slot of the requested range is reset, so the other range keeps its flags.
			// The abort flag and the dialog answer are cleared so a previous pass cannot stop or
			// pre-answer this one.
			CheckExecuted[(int)m_checkRange] = false;
			CheckRunning[(int)m_checkRange] = true;
			CheckDone[(int)m_checkRange] = false;
			m_abortCheck = false;
			m_dialogResult = DialogResult.None;
            // The queue is emptied before refilling so entries from an earlier pass are not
            // written again.
            m_addRemoveItems.Clear();

            foreach(SCDevice scDevice in m_systemConfig.SCDeviceCollection.Devices)
			{
				if (scDevice == null)
					continue;

				String scDeviceId = scDevice.ID;
				Url scDeviceUrl = scDevice.UpdatableURL;
				String scDeviceMac = scDevice.MAC;

				// An entry with no URL object, an empty ID or an empty URL string is queued with a
				// null value under the XPath for an empty id attribute, and it gets no further
				// checks.
				if (scDeviceUrl == null || scDeviceId.Length == 0 || scDeviceUrl.URL.Length == 0)
				{
					//Remove entry
					m_addRemoveItems.Set("/system/devices/device[@id='']", null);
					Log(LoggingType.WARN, CreateLogMessage("Removed device with empty id and url."));
					continue;
				}

				// Counts edits to this one device; any value above zero queues its XML at the end
				// of the iteration.
				int dbChanged = 0;

				// Restore MAC or URL if necessary

				bool bUseMac = CheckMacAndURL(scDevice, scDeviceId, ref scDeviceUrl, ref scDeviceMac, ref dbChanged);

				if (m_abortCheck == true) break;

				// CheckMacAndURL returns false only on paths that edit nothing, so dbChanged is
				// still zero here and the call queues nothing.
				if (bUseMac == false)
				{
					// Insert/Update device
					AddItemToAddRemoveItemsList(dbChanged, scDevice);
					continue;
				}

				// Restore device type if necessary

				var dev = DeviceManager.TryGetDeviceByUrlIdOrPortAndMacAddress(scDeviceUrl, scDeviceMac);
				// Type and camera checks are skipped when the device is unknown to the manager,
				// lies outside a non-empty filter, has an unknown type, or has no initial values.
				// Example: with three devices in the filter and dev not among them, this branch
				// runs.
				if (dev == null || (devices.Count() > 0 && !devices.Contains(dev)) || dev.Type == DeviceType.Unknown || dev.InitialValuesState == InitialValuesState.None)
				{
					// An RCPP device that offers type IDs and reports a hardware version still
					// gets its type restored in this branch.
					if (dev != null && dev.DeviceClassType == DeviceClassType.Rcpp && dev.RcppDeviceClass.DeviceTypeIDsAvailable && !string.IsNullOrEmpty(dev.HWVersion))
					{
						CheckTypes(scDevice, dev, ref dbChanged);
					}

					// Insert/Update device
					AddItemToAddRemoveItemsList(dbChanged, scDevice);
					continue;
				}

				CheckTypes(scDevice, dev, ref dbChanged);

				// Check cameras and camera info only in All-Mode
				if (m_checkRange == CheckRange.All)
				{
					bool cameraListChanged = false;
					// cameraListChanged from any device raises dbCameraChanged, which triggers one
					// collective notification after the loop.
					CheckCameras(scDevice, ref dbChanged, out cameraListChanged, dev);
					if (cameraListChanged == true)
					{
						dbCameraChanged = true;
					}

					if (m_abortCheck == true) break;
				}

				AddItemToAddRemoveItemsList(dbChanged, scDevice);
			}


			// With work queued, Running and Done are set later by AddRemoveItemReply. With nothing
			// queued, they are set here and the continuation runs at once.
			if (m_addRemoveItems.ItemsCount > 0)
			{
                if (dbCameraChanged == true)
                {
					// A copy of s_dictDevices is passed, so receivers never hold the static
					// dictionary itself.
					SystemConfigCollection.OnDBCollectiveChanged(m_systemConfig.ID, new Dictionary<SCNodeType, bool>(s_dictDevices));
                }

				m_addRemoveItems.Start(continueWith);
			}
			else
			{
				CheckRunning[(int)m_checkRange] = false;
				CheckDone[(int)m_checkRange] = true;
			    continueWith?.Invoke();
			}

			// CheckExecuted turns true in both branches once the pass has been set up. Whether the
			// writes have finished is tracked by CheckDone.
			CheckExecuted[(int)m_checkRange] = true;
		}

		/// <summary>
		/// Raises changed once for a restored type or for changed product and variant IDs, and once
		/// more for a new firmware string. Example: a wrong type plus a new SWVersion gives two
		/// increments.
		/// </summary>
		private void CheckTypes(SCDevice scDevice, IDevice device, ref int changed)
		{
			if (device.TypeInfo.Name != scDevice.Type)
			{
				// Restore
				string old = scDevice.Type;
				// For a type mismatch, the stored type and hardware ID are overwritten.
				// Storage-manager-family devices take their variant ID from the device itself;
				// other RCPP devices take product and variant IDs from TryGetDeviceTypeIDs.
				scDevice.Type = device.TypeInfo.Name;
                if (device.RcppDeviceClass != null)
				{
                    scDevice.HardwareID = DeviceTypes.GetRcppHwId(Utility.Ut.ParseAsciiHex(device.HWVersion));

                    if (RcppDevice.IsStorageManagerFamilyT(device.Type))
                    {
                        // Special case: 'VariantID' must be the S/N of VRM (storage part only)
                        scDevice.VariantID = device.GetVariantIdOrSubmodelType();
                    }
                    else
                    {
                        uint productID, variantID, hwID;
                        if (device.RcppDeviceClass.TryGetDeviceTypeIDs(out productID, out variantID, out hwID) == true)
                        {
                            scDevice.ProductID = productID;
                            scDevice.VariantID = variantID;
                        }
                    }
				}

				changed++;
				Log(LoggingType.WARN, CreateLogMessage(string.Format("Restored device type. \"{0}\" -> \"{1}\"", old, scDevice.Type), scDevice));
			}
			else if (device.RcppDeviceClass != null && !RcppDevice.IsStorageManagerFamilyT(device.Type))
			{
				// When the type already matches, a non-storage RCPP device only has its product
				// and variant IDs compared. Both differing still counts as one change.
				bool hasChanged = false;
				uint productID, variantID, hwID;

				if (device.RcppDeviceClass.TryGetDeviceTypeIDs(out productID, out variantID, out hwID) == true)
				{
					if (scDevice.ProductID != productID)
					{
						scDevice.ProductID = productID;
						hasChanged = true;
					}
					if (scDevice.VariantID != variantID)
					{
						scDevice.VariantID = variantID;
						hasChanged = true;
					}
				}

				if (hasChanged == true)
				{
					changed++;
					Log(LoggingType.WARN, CreateLogMessage(String.Format("Restored product/variant id's."), scDevice));
				}
			}

			// An empty SWVersion never clears the stored firmware.
			if (!String.IsNullOrEmpty(device.SWVersion) && device.SWVersion != scDevice.Firmware)
			{
				scDevice.Firmware = device.SWVersion;
				changed++;
			}
		}

		/// <summary>
		/// Returns true when the entry can go on to the type checks. url and mac come back holding
		/// any restored values, so the caller's DeviceManager lookup uses them. Fields of scDevice
		/// and, in one case, of the manager's own device are edited in place.
		/// </summary>
		bool CheckMacAndURL(SCDevice scDevice, string id, ref Url url, ref string mac, ref int changed)
		{
			IDevice manDev = DeviceManager.TryGetDeviceByUrlIdOrPortAndMacAddress(url, mac);
			if (manDev != null)
			{
				return true;
			}

			// Three lookups: by MAC and port, the number of devices sharing the URL ID, and one
			// device by URL ID; the branches below compare them.
			IDevice macDev = DeviceManager.GetDeviceByMacAddressAndPort(mac, url.Port);
			int devOnPortCount = DeviceManager.GetDeviceListByUrlID(url.ID).Count();
			IDevice urlDev = DeviceManager.GetDeviceByUrlID(url.ID);

			// The two lookups agree here on the same device.
			if (macDev != null && macDev == urlDev)
			{
				return true;
			}

            // Neither lookup matched. Unless both MAC and ID are empty, a single device at the
            // same IP address is adopted. This happens only when no other entry in this
            // configuration already uses its URL ID and it reports a MAC.
            if (macDev == null && urlDev == null)
            {
                if (mac.Length == 0 && id.Length == 0)
                {
                    // Cannot evaluate at this point 
                    Log(LoggingType.IMPORTANT, CreateLogMessage("Empty URL and MAC."));
                    return false;
                }
                else
                {
                    // Maybe IP address changed
                    IEnumerable<IDevice> ipDevices = DeviceManager.GetDeviceListByIpAddress(url.IpAddress);
                    if (ipDevices.Count() == 1)
                    {
                        // Working with center device here
                        IDevice device = ipDevices.First();
                        SCDevice existingSCDevice = m_systemConfig.SCDeviceCollection.GetDeviceByUrlID(device.URL.ID);
                        if (existingSCDevice == null && device.MacAddress.Length > 0)
                        {
                            // ID and MAC address can be reset
                            scDevice.MAC = device.MacAddress;
                            scDevice.SetUrl(device.URL);
                            mac = device.MacAddress;
                            url = device.URL.Clone();
                            changed++;
                            Log(LoggingType.WARN, CreateLogMessage("Restored ID and MAC.", scDevice));
                            return true;
                        }
                    }
                    return false;
                }
            }

			// MAC matched but URL ID did not. A manager device with a URL ID gives its URL to the
			// entry. A manager device with an empty URL string gets the entry's URL, and both can
			// happen. changed rises by one even if neither inner branch ran.
			if (macDev != null && urlDev == null)
			{
				// Maybe URL has changed
				if (macDev.URL.ID.Length > 0)
				{
					// Have a system ID
					scDevice.SetUrl(macDev.URL);
					url = macDev.URL.Clone();
					Log(LoggingType.WARN, CreateLogMessage("Restored URL.", scDevice));
				}
				if (macDev.URL.URL.Length == 0)
				{
					// Total system reset so that URL is empty is likely, due to lack of UPnP entry
					url = scDevice.URL.Clone();
					macDev.SetUrl(url);
					Log(LoggingType.WARN, CreateLogMessage("Restored URL", scDevice));
				}
				changed++;
			}
			else if (macDev == null && urlDev != null)
			{
				// Maybe Mac has changed
				if (devOnPortCount == 1 && urlDev.MacAddress.Length > 0 && (scDevice.MAC.CompareTo(urlDev.MacAddress) != 0))
				{
					scDevice.MAC = urlDev.MacAddress;
					mac = urlDev.MacAddress;
					changed++;
					Log(LoggingType.WARN, CreateLogMessage("Restored MAC.", scDevice));
				}
			}
			else if (macDev != urlDev && macDev.URL.Port == urlDev.URL.Port)
			{
				// Maybe ID has changed and has not been cleared in another device
				scDevice.SetUrl(macDev.URL);
				url = macDev.URL.Clone();
				changed++;
				Log(LoggingType.WARN, CreateLogMessage("Restored URL.", scDevice));
			}

			return true;
		}

		private void CheckCameras(SCDevice scDevice, ref int changed, out bool cameraListChanged, IDevice device)
		{
			// && binds tighter than ||, so the last two HasFlag tests form one condition: the
			// device has neither the camera nor the transcoder feature.
			if (device.Type == DeviceType.Unknown || device.Type == DeviceType.WitnessDppLicenseDongle ||
				device.Type == DeviceType.ServiceDongle || !device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera) && !device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Transcoder))
			{
				// Camera check not possible
				cameraListChanged = false;
				return;
			}

			cameraListChanged = false;

			// When both the general and the RCPP capabilities report zero video inputs, every
			// stored camera is dropped, counted as one change.
			if (device.Capabilities != null && device.Capabilities.VideoInputCount == 0 && device.Capabilities.TryGetRcpp(out var rcppCapability) && rcppCapability != null && rcppCapability.NbrVideoIn == 0)
			{
				// Remove obsolete cameras
				if (scDevice.Elements != null && scDevice.Count > 0)
				{
					scDevice.Clear();
					changed++;
					cameraListChanged = true;
					Log(LoggingType.WARN, CreateLogMessage("Removed obsolete cameras.", scDevice));
				}
				return;
			}

			// Chooses the source of valid camera numbers. When true, the valid numbers are 1 to
			// VideoInputCount; otherwise they are the keys of the first encoder stream section.
			// Example: VideoInputCount 2 with stored cameras 1, 2 and 3 marks camera 3 obsolete.
			bool hasVideoInputCount = false;
			if (device.RcppDeviceClass != null && device.InitialValuesState == InitialValuesState.Complete &&
				device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera) && device.Capabilities != null)
			{
				hasVideoInputCount = true;
			}

			// Check registered cameras and remove obsolete ones

			List<SCCamera> obsoleteCameras = new List<SCCamera>();
			// Obsolete cameras are collected first and removed after the loop, so Elements is not
			// changed while being enumerated.
			foreach(SCCamera scCamera in scDevice.Elements)
			{
				if (hasVideoInputCount == true)
				{
					if (scCamera.IDNum > device.Capabilities.VideoInputCount)
						obsoleteCameras.Add(scCamera);
				}
				else
				{
					// RCPP only for now
					if (!device.Capabilities.TryGetCommon(out var confCommon))
						return;

					if (!confCommon.SectionVideoEncoderStream1.ContainsKey(scCamera.IDNum))
						obsoleteCameras.Add(scCamera);
				}
			}

			foreach(SCCamera scCamera in obsoleteCameras)
			{
				scDevice.Remove(scCamera);
				changed++;
				cameraListChanged = true;
				Log(LoggingType.WARN, CreateLogMessage("Removed obsolete camera.", scDevice, scCamera));
			}

			obsoleteCameras.Clear();

			if (hasVideoInputCount == true)
			{
				// Check registered cameras and add non-registered    
				for (int i = 1; i <= device.Capabilities.VideoInputCount; ++i)
				{
					bool cameraAdded;
					CheckCameras(scDevice, ref changed, device, i, out cameraAdded);
					if (cameraAdded == true)
					{
						cameraListChanged = true;
					}

					if (m_abortCheck == true) break;
				}
			}
			else
			{
				// Check registered cameras and add non-registered    only for RCPP for now
				if (device.Capabilities.TryGetCommon(out var confCommon))
				{
					foreach (KeyValuePair<int, SectionVideo> keyPair in confCommon.SectionVideoEncoderStream1)
					{
						bool cameraAdded;
						CheckCameras(scDevice, ref changed, device, keyPair.Key, out cameraAdded);
						if (cameraAdded == true)
						{
							cameraListChanged = true;
						}
					}
					// Here abort is checked only after all encoder stream keys have been
					// processed.
					if (m_abortCheck == true) return;
				}
			}
		}

		/// <summary>
		/// Finds the stored camera whose IDNum equals cameraID, creates it when absent, or renames
		/// it to the device's non-empty sub-device name. Coding and privileges are then checked for
		/// either case.
		/// </summary>
		void CheckCameras(SCDevice scDevice, ref int changed, IDevice device, int cameraID, out bool cameraAdded)
		{
			cameraAdded = false;

			SCCamera scCamera = null;
			foreach (SCCamera scCameraCurr in scDevice.Elements)
			{
				if (scCameraCurr != null && scCameraCurr.IDNum == cameraID)
				{
					scCamera = scCameraCurr;
					break;
				}
			}

			// Check for NonRegistered
			if (scCamera == null)
			{
				string camName = "";
				if (device.Camera.TryGetValue(cameraID, out ISubDevice subDev) && subDev != null)
				{
					camName = subDev.Name;
				}
				// Fallback name when the device offers none. Example: camera 3 on device "Lobby"
				// becomes "Lobby/Camera 3" with the setting on, else "Camera 3".
				if (String.IsNullOrEmpty(camName))
				{
					if (Settings.Settings.DbCamNameConjuncted == true)
						camName = device.Name + "/Camera " + cameraID.ToString();
					else
						camName = "Camera " + cameraID.ToString();
				}

				changed++;

				// The new element is created from the device entry's own XML document, so it can
				// be attached to that entry.
				XmlElement newXml = scDevice.DbXML.OwnerDocument.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.camera]);
				newXml.SetAttribute("id", cameraID.ToString());
				newXml.SetNodeValue("name", camName);

				// Create new camera with xml
				scCamera = new SCCamera();
				scCamera.Create(newXml, scDevice.m_systemConfig, true);
				scDevice.Add(scCamera);
				Log(LoggingType.WARN, CreateLogMessage("Created camera " + cameraID.ToString() + ".", scDevice));
				cameraAdded = true;
			}
			else
			{
				if (device.Camera.TryGetValue(cameraID, out ISubDevice subDev) && subDev != null)
				{
					if (scCamera.Name != subDev.Name && !String.IsNullOrEmpty(subDev.Name))
					{
						scCamera.Name = subDev.Name;
						changed++;
					}
				}
			}

			CheckCamera(ref scCamera, ref changed, device);
		}

		void CheckCamera(ref SCCamera scCamera, ref int changed, IDevice device)
		{
			// Check COMMON -> VideoEncoderStream params
			switch(device.Type)
			{
				case DeviceType.CAMERA_SINGLE:
				case DeviceType.CAMERA_DUAL:
				case DeviceType.TRANSCODER_MPEG4:
					if (device.Capabilities.TryGetCommon(out var confCommon) && scCamera.Coding != SectionVideo.GetCompressionDBString(confCommon.VideoCompression))
					{
						scCamera.Coding = SectionVideo.GetCompressionDBString(confCommon.VideoCompression);
						changed++;
						Log(LoggingType.WARN, CreateLogMessage("Created camera video compression.", null, scCamera));
					}
					break;

				// Not to be inserted
				default:
					if (scCamera.Coding.Length > 0)
					{
						scCamera.Coding = "";
						changed++;
						Log(LoggingType.WARN, CreateLogMessage("Removed obsolete camera video compression.", null, scCamera));
					}
					break;
			}

			// Check privileges
			if (m_remote == true)
			{
				DeviceType scDeviceType = DeviceType.Unknown;
				if (m_systemConfig.Device != null)
				{
					scDeviceType = m_systemConfig.Device.Type;
				}
				if (scCamera.Privileges == null)
				{
					if (RcppDevice.IsStorageManagerFamilyT(scDeviceType))
					{
						// No camera privileges: For remote device VRM audio bit must be created etc.
						scCamera.Privileges = new SCPrivileges(uint.MaxValue, SCPrivileges.PermParsedEn.R);
						changed++;
						Log(LoggingType.WARN, CreateLogMessage("Created camera privileges.", null, scCamera));
					}
					else if (scDeviceType == DeviceType.RcppGeneric)
					{
						scCamera.Privileges = new SCPrivileges(uint.MaxValue, uint.MaxValue, uint.MaxValue);
						changed++;
						Log(LoggingType.WARN, CreateLogMessage("Created camera privileges.", null, scCamera));
					}
				}
			}
		}

		bool ShowMsgAndContinue()
		{
		    // The question is asked at most once per Check pass, since m_dialogResult is reset
		    // there. Any answer but Yes sets the abort flag.
		    if (m_dialogResult == DialogResult.None)
			{
				m_dialogResult = TopMostMessageBox.Show(
					tr("Ambiguous entries in the database found: Invalid or obsolete device IP address, MAC address or device type." + 
					"\nDo you want to restore the database?"),
					tr("Database Check"),
					System.Windows.Forms.MessageBoxButtons.YesNo,
					System.Windows.Forms.MessageBoxIcon.Warning, null);
			}
		    if (m_dialogResult == DialogResult.Yes)
		    {
		        return true;
		    }

		    m_abortCheck = true;
		    return false;
		}

		void AddItemToAddRemoveItemsList(int changed, SCDevice scDevice)
		{
			// Queues the entry's current inner XML under an XPath that selects the device by its
			// ID; untouched devices are not written.
			if (changed > 0)
			{
				m_addRemoveItems.Set("/system/devices/device[@id='" + scDevice.ID + "']", scDevice.CurrentXML.InnerXml);
			}
		}

		void Log(LoggingType loggingType, string msg)
		{
			CmLog.Log(loggingType, msg);
		}

		string CreateLogMessage(string msg)
		{
			return CreateLogMessage(msg, null, null);
		}

		string CreateLogMessage(string msg, SCDevice scDevice)
		{
			return CreateLogMessage(msg, scDevice, null);
		}

		string CreateLogMessage(string msg, SCDevice scDevice, SCCamera scCamera)
		{
			// Builds a text such as "SCCheck: msg Database ID: '…', Device ID: …, URL ID: …,
			// Camera ID: …", where each part after msg appears only when its object is present.
			string loggingMessage = "SCCheck: " + msg + " ";
			if (m_systemConfig != null)
			{
				loggingMessage += "Database ID: '" + m_systemConfig.ID + "'";
			}
			if (scDevice != null)
			{
				loggingMessage += ", Device ID: " + scDevice.ID + ", URL ID: " + scDevice.URL.ID;
			}
			if (scCamera != null)
			{
				loggingMessage += ", Camera ID: " + scCamera.ID;
			}
			return loggingMessage;
		}

		private void AddRemoveItemReply(Object instance, Boolean success)
		{
			// The success flag is ignored, so a failed write still marks the range done. The slot
			// is chosen from m_checkRange at reply time.
			CheckRunning[(int)m_checkRange] = false;
			CheckDone[(int)m_checkRange] = true;
		}
		
		ISystemConfig m_systemConfig;
        SCAddRemoveItems m_addRemoveItems;
        bool m_remote;
		
		CheckRange m_checkRange;
		private string tr(string text)
		{
			return Britetec.Translator.Translate("SCCheck", text);
		}

		/// <summary>
		/// Must equal the number of CheckRange values, because the three state arrays are indexed
		/// by the enum.
		/// </summary>
		const int CheckRangeCount = 2;
		string[] m_checkRangeName = {"all", "base"};
        public bool[] CheckExecuted = new bool[CheckRangeCount];
        public bool[] CheckRunning = new bool[CheckRangeCount];
        bool[] CheckDone = new bool[CheckRangeCount];

		/// <summary>
		/// Marks only the devices node as changed in the collective change notification.
		/// </summary>
		static Dictionary<SCNodeType, bool> s_dictDevices = new Dictionary<SCNodeType, bool>
		{
				{ SCNodeType.devices, true }
		};

		DialogResult m_dialogResult;
		bool m_abortCheck;

		public enum CheckRange
        {
            All = 0,
            Base = 1
		}
	}
}
