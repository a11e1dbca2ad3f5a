using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
	/// <summary>
	/// Builds a per-platform index of firmware images from the given files and checks a device
	/// against it. The file list is kept as given, so a fallback list is still possible when no
	/// image matches.
	/// </summary>
	public class FirmwareHelper
	{
		public FirmwareHelper(string[] firmwarePaths)
		{
			m_firmwareFiles = firmwarePaths;
			ConfigurePlatformLookup(firmwarePaths);
		}

		#region Public Methods

		/// <summary>
		/// Tests if the device is compatible with firmware upload operation such that the firmware
		/// upload can be commenced.
		/// </summary>
		internal bool IsPossibleFirmwareUpload(bool checkFirmwareCompatibility, IDevice device, Version minFwVersion, out Message message)
		{
			message = new Message();

			// Check the device exists, and has an IP address configured.
			if (device == null || device.URL == null || device.URL.IpAddress == "192.168.0.1")
			{
				message.Short = FirmwareHelper.tr("Invalid IP address.");
				return false;
			}

			// If device type is unknown, forbid it, but normally this should never happen
			// since there should always be a device type.
			if (device.Type == DeviceType.Unknown)
			{
				message.Short = FirmwareHelper.tr("Unknown type");
				return false;
			}

			// Enable firmware upgrade of other devices except those which are in 'not supported' list.
			//
			// Not allowed to update GARTEVO MGMT because configuration manager does not support the device.
			// Not allowed to update DIBOS nor DIVAR, because the default username+password for
			// these cameras would be considered as an illegal.
			//
			// CPP13-14 device not supported by FW upload since they do not come with 5.x firmware:
			// DVRIP devices without 5.x firmware: DiBos, Divar
			// CPP13-14: GARTEVO MGMT
			// Legacy devices: Ranger, Dinion
			// 
			// Overriding existing settings by forcing the firmware upload is ok,
			// it is the controller device that needs to be able to reject it.
			switch (device.DeviceClassType)
			{
				case DeviceClassType.Divar:
				case DeviceClassType.DiBos:
				case DeviceClassType.Gartevo:
					message.Short = FirmwareHelper.tr("Device not supported");
					return false;
				case DeviceClassType.DivarAN3k5k:
					// Only selected models of this class support firmware upload.
					switch (device.Type)
					{
						case DeviceType.DivarAN3000:
						case DeviceType.DivarAN5000:
						case DeviceType.DivarAN3000Hybrid:
						case DeviceType.DivarAN5000Hybrid:
						case DeviceType.DivarAN3000Ip:
						case DeviceType.DivarAN5000Ip:
						case DeviceType.DivarAN4000:
							break;
						default:
							message.Short = FirmwareHelper.tr("Device not supported");
							return false;
					}
					break;
			}

			if (device.Status == DeviceStatus.Unknown)
			{
				// Tests if the device is up (ping is OK) and has suitable capabilities.
				device.Ping(PingProtocolEn.Default, null);
			}
			else if (device.Status != DeviceStatus.Authenticated)
			{
				// This leads to failure when password is empty
				// device.Status == DeviceStatus.NotAuthenticated
				message.Short = FirmwareHelper.tr("Invalid authentication");
				return false;
			}

			// ONVIF Firmware Upgrade not supported by the selected camera.
			if (device.Type == DeviceType.OnvifGeneric)
			{
				if (device.OnvifDeviceClass != null && device.OnvifDeviceClass.OnvifDeviceInfo != null)
				{
					// Make sure that ONVIF Device supports the HTTP Firmware Upgrade.
					// The SW upgrade part is checked in the WorkerEdit, e.g. error message:
					// Error: request: 15 - ONVIF Device does not support Firmware by HTTP Upgragde Service
					if (!device.OnvifDeviceClass.OnvifDeviceInfo.HttpFirmwareUpgrade)
					{
						message.Short = "Not supported";
						message.ToolTip = FirmwareHelper.tr("Firmware upgrade not supported by device");
						return false;
					}
				}
			}

			// Check the firmware file matching
			if (((device.RcppDeviceClass != null) && device.TypeInfo.IsCPPxCamera) && checkFirmwareCompatibility)
			{
				// On failure the message comes from the file check, replacing the one created
				// above.
				if (!CheckFirmwareFiles(device, minFwVersion, out message, out FirmwarePlatform platform, out Version fwVersion, out SortedDictionary<System.Version, List<Firmware>> firmwares))
				{
					return false;
				}
				// No dependency data, or no entry for this platform, means no intermediate version
				// is required.
				if (m_dependencies?.TryGetValue(platform, out PlatformFirmwares fws) ?? false)
				{
					foreach (Version required in fws.Intermediate)
					{
						// An intermediate version blocks only while it is still ahead of the
						// device, and only if no suitable file has the same major.minor. For
						// example, with current 6.30, required 7.0 is satisfied by a provided
						// 7.0.0123.
						if (required > fwVersion &&
							firmwares.Select(kvp => kvp.Key).Count(provided => (provided.Major == required.Major) && (provided.Minor == required.Minor)) == 0)
						{
							message.Short = tr("Intermediate firmware required");
							message.ToolTip = string.Format(tr("Intermediate firmware version {0} update to required"), required.ToString());
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Updates the firmware file list for a device.
		/// </summary>
		/// <param name="device">Connected device.</param>
		/// <param name="update">Firmware update receiving the list of firmware files.</param>
		public void InitFirmwareList(IDevice device, IFirmwareUpdate update, bool checkFirmwareCompatibility)
		{
			FirmwarePlatform platform = device.GetFirmwarePlatform();

			// The whole chain must succeed before the computed list replaces update.FirmwareFiles.
			// Otherwise the list is left as it was.
			if ((device.RcppDeviceClass != null) &&
				m_firmwareByPlatform.TryGetValue(platform, out SortedList<Version, List<Firmware>> deviceFirmwares) &&
				TryGetMatchingFirmwares(device.RcppDeviceClass, checkFirmwareCompatibility, update.MinVersion, platform, deviceFirmwares, out SortedList<Version, TargetFile> firmwares))
			{
				update.FirmwareFiles = firmwares;
				// If CPP firmware files list is not empty then return calculated firmware files list.
			}

			// If no files in list and firmware files are given, use those instead.
			if (update.FirmwareFiles.Count == 0)
			{
				for (int i = 0; i < m_firmwareFiles.Count(); i++)
				{
					string file = m_firmwareFiles[i];
					// A name like "cam_7_10_0076" yields 7.10.76. A name without a version falls
					// back to 0.0.i, where i is the index in the given list.
					Version version = ExtractVersionFromFileName(Path.GetFileNameWithoutExtension(file));
					if (version == null)
					{
						version = new Version(0, 0, i);
					}
					// A parsed version can equal another file's version, including a 0.0.i
					// fallback. Two entries with one key would make the sorted list ambiguous, so
					// this throws instead.
					if (update.FirmwareFiles.ContainsKey(version))
					{
						throw new Exception($"Duplicate firmware version {version.ToString()} detected for file {file}. Please ensure unique versions for each firmware file.");
					}
					update.FirmwareFiles.Add(version, new TargetFile(file, -1, 0L));
				}
			}
		}

		#endregion

		private bool CheckFirmwareFiles(IDevice device, Version minFirmwareVersion, out Message message, out FirmwarePlatform platform, out Version currentFirmwareVersion, out SortedDictionary<System.Version, List<Firmware>> firmwareFiles)
		{
			message = new Message();
			firmwareFiles = new SortedDictionary<System.Version, List<Firmware>>();
			currentFirmwareVersion = null;

			// Check device type first.
			platform = device.GetFirmwarePlatform();

			// A device version that cannot be parsed stops the check, because every candidate is
			// compared against it.
			if (!Version.TryParse(device.RcppDeviceClass.SWVersionHR, out currentFirmwareVersion))
			{
				message.Short = tr("Invalid firmware version");
				message.ToolTip = string.Format(tr("Current device firmware {0} cannot be correctly interpreted."), device.RcppDeviceClass.SWVersionHR);
				return false;
			}

			if (!m_firmwareByPlatform.TryGetValue(platform, out SortedList<Version, List<Firmware>> firmwares) || firmwares.Count == 0)
			{
				message.Short = tr("No updates detected");
				message.ToolTip = string.Format(tr("Firmware files for the device platform {0} not found"), device.TypeInfo.PlatformSubType);
				return false;
			}

			// A device counts as thermal by its feature flag or by "THERMAL" anywhere in its type
			// name.
			bool isThermal = device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal);
			isThermal |= device.TypeInfo.Name.IndexOf("THERMAL", StringComparison.OrdinalIgnoreCase) >= 0;

			bool hasProductId = TryGetProductVariantID(device, out uint productId, out uint variantId);

			ExcludeReason reason = ExcludeReason.None;

			foreach (var vkvp in firmwares)
			{
				// Only major.minor is compared with the minimum. For example, a file at 7.10.0076
				// passes a minimum of 7.10.
				Version minor = new Version(vkvp.Key.Major, vkvp.Key.Minor);

				if (minFirmwareVersion != null && minor < minFirmwareVersion)
				{
					// The reasons are flags, so each exclusion kind met is recorded once.
					reason |= ExcludeReason.LowerThanMinimum;
				}
				else
				{
					// Equal versions are excluded too, so only a strictly newer build is offered.
					if (vkvp.Key <= currentFirmwareVersion)
					{
						reason |= ExcludeReason.LowerThanCurrent;
						continue;
					}

					var list = new List<Firmware>();
					foreach (Firmware firmware in vkvp.Value)
					{
						// Images from legacy packages are stored without a header and never
						// qualify here.
						if (!firmware.HasHeader)
						{
							continue;
						}
						else if (hasProductId && !firmware.IsSuitableFor(productId, variantId))
						{
							continue;
						}
						// Matched on the file name, not the header.
						if (!isThermal && Path.GetFileNameWithoutExtension(firmware.Path).IndexOf("THERMAL", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							// Do not use thermal files in standard devices.
							continue;
						}

						list.Add(firmware);
					}
					// A version whose images were all filtered out gets no entry, so an empty list
					// never counts as a match.
					if (list.Count > 0)
					{
						firmwareFiles.Add(vkvp.Key, list);
					}
				}
			}

			if (firmwareFiles.Count() == 0)
			{
				// A specific reason is shown only when exactly one kind of exclusion happened. A
				// mix of both, or files dropped by the filters, gets the generic text.
				if (reason == ExcludeReason.LowerThanCurrent)
				{
					message.Short = tr("No updates detected");
					message.ToolTip = string.Format(tr("No firmware update found greater than current version {0}."), currentFirmwareVersion.ToString());
				}
				else if (reason == ExcludeReason.LowerThanMinimum)
				{
					message.Short = tr("No updates detected");
					message.ToolTip = string.Format(tr("No firmware update found greater than minimum required version {0}."), minFirmwareVersion.ToString());
				}
				else
				{
					message.Short = tr("No updates detected");
					message.ToolTip = string.Format(tr("No suitable firmware update found for the device platform {0}. Firmware verification may be disabled if the input is known to be valid."), device.TypeInfo.PlatformSubType);
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// The product ID is read from the first four bytes of the device type value and the
		/// variant ID from the next four.
		/// </summary>
		private bool TryGetProductVariantID(IDevice device, out uint productID, out uint variantID)
		{
			productID = 0;
			variantID = 0;
			RcpPlusValue rcpValue = device.GetDeviceValue(OpCode.INIT_DEVICE_TYPE);
			if (rcpValue != null)
			{
				var data = rcpValue.GetByteArray(0);
				if (data != null && data.Length >= 12)
				{
					productID = ConvertArray.ToUInt32(data, 0);
					variantID = ConvertArray.ToUInt32(data, 4);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With the check enabled, the result holds the needed intermediate versions plus the
		/// newest suitable one. Without it, the result holds the first image of every version for
		/// the platform.
		/// </summary>
		private bool TryGetMatchingFirmwares(
			RcppDevice device,
			bool checkFirmwareCompatibility,
			Version minFirmwareVersion,
			FirmwarePlatform platform,
			SortedList<Version, List<Firmware>> allFirmwares,
			out SortedList<Version, TargetFile> firmwares)
			{
			firmwares = new SortedList<Version, TargetFile>();
			if (checkFirmwareCompatibility && device != null && device.TypeInfo.IsCPPxCamera)
			{
				// This overwrites the platform argument with the one derived from the device.
				if (!CheckFirmwareFiles(device, minFirmwareVersion, out Message message, out platform, out Version currentFirmwareVersion, out SortedDictionary<System.Version, List<Firmware>> suitableFirmwares))
				{
					return false;
				}
				bool hasProductId = TryGetProductVariantID(device, out uint productId, out uint variantId);

				if (m_dependencies?.TryGetValue(platform, out PlatformFirmwares fws) ?? false)
				{
					foreach (Version required in fws.Intermediate)
					{
						if (required > currentFirmwareVersion)
						{
							bool found = false;
							foreach (var kvp in suitableFirmwares)
							{
								if ((kvp.Key.Major == required.Major) && (kvp.Key.Minor == required.Minor))
								{
									// The first image is taken for each version. The list is never
									// empty, because CheckFirmwareFiles only adds non-empty lists.
									var firmware = kvp.Value.FirstOrDefault();
									firmwares.Add(kvp.Key, firmware.TargetFile);
									found = true;
									break;
								}
							}
							if (!found)
							{
								// One missing intermediate version fails the whole selection, so
								// no partial upgrade path is returned.
								return false;
							}
						}
					}
				}

				// A SortedDictionary enumerates in ascending order, so the last pair is the
				// highest version.
				var max = suitableFirmwares.LastOrDefault();
				// The highest version may already have been added as an intermediate, and adding
				// it again would throw.
				if (max.Value != null && !firmwares.ContainsKey(max.Key))
				{
					var firmware = max.Value.FirstOrDefault();
					firmwares.Add(max.Key, firmware.TargetFile);
				}
			}
			else
			{
				foreach (var kvp in allFirmwares)
				{
					var firmware = kvp.Value.FirstOrDefault();
					firmwares.Add(kvp.Key, firmware.TargetFile);
				}
			}
			return true;
		}

		private void ConfigurePlatformLookup(string[] paths)
		{
			foreach (string path in paths)
			{
				// This is reset for each file. Once set, it stays set for every later header of
				// the same file.
				bool markAsLegacy = false;
				FirmwareFileRcpp rcpp = new FirmwareFileRcpp(path);

				foreach (Header header in rcpp.Headers)
				{
					if (header.Platform == FirmwarePlatform.PlatformReserved)
					{
						if (header.Target == UploadTarget.UPLOAD_TARGET_STACKED_FILE)
						{
							// The reserved stacked header is treated as the package's first
							// header, and the checks look at the ones after it.
							var behindLegacy = rcpp.Headers.Skip(1);
							// Skip ==> FPGA-upgrade using rescue boot is not supported

							if (behindLegacy.Any(h => h.SigKeyId != 2u))
							{
								// Starting from version 7.0, CPP13.2 and higher versions should have at least 2 packages inside the package (one is 2nd upgrade loader)
								// Old packages (pre 7) has the signed header (with at least 1 own package).
								markAsLegacy = true;
							}
							// A single distinct platform behind the stacked header marks a legacy
							// package.
							var platformeds = behindLegacy.Select(h => h.Platform).Distinct();
							if (platformeds.Count() == 1)
							{
								// There is only the second loader, must also have firmware images for that platform. Legacy firmware.
								markAsLegacy = true;
							}
							if (rcpp.Headers.Count == 2)
							{
								// Only 2 packages: stacked Skey
								markAsLegacy = true;
							}
						}
					}
					else
					{
						if (!m_firmwareByPlatform.ContainsKey(header.Platform))
						{
							m_firmwareByPlatform[header.Platform] = new SortedList<Version, List<Firmware>>();
						}
						if (!m_firmwareByPlatform[header.Platform].ContainsKey(header.Version))
						{
							m_firmwareByPlatform[header.Platform].Add(header.Version, new List<Firmware>());
						}

						// Legacy images are indexed without a header, so HasHeader is false and
						// TargetFile covers the whole file.
						var fw = new Firmware(path, markAsLegacy ? null : header);
						// This relies on Firmware equality (path and header range) to keep the
						// same image from being listed twice.
						if (!m_firmwareByPlatform[header.Platform][header.Version].Contains(fw))
						{
							m_firmwareByPlatform[header.Platform][header.Version].Add(fw);
						}
					}
				}
			}
		}
		/// <summary>
		/// This returns null when no version-like run is found or it cannot be parsed. The last
		/// match is used, so a version suffix wins over earlier digits.
		/// </summary>
		public static Version ExtractVersionFromFileName(string fileName)
		{
			MatchCollection matches = versionRegex.Matches(fileName);
			if (matches.Count > 0)
			{
				Match last = matches.Cast<Match>().LastOrDefault();
				string versionString = last.Groups[1].Value.Replace('_', '.').Replace('-', '.');
				if (Version.TryParse(versionString, out Version version))
				{
					return version;
				}
			}
			return null;
		}

		internal bool HasFirmwares
		{
			get { return m_firmwareFiles != null && m_firmwareFiles.Length > 0; }
		}

		public static string tr(string text)
		{
			return Translator.Translate("FirmwareUploadDialog", text);
		}

		private string[] m_firmwareFiles;
		private FirmwareDependencies m_dependencies = FirmwareDependencyParser.ParseFromFile(Path.Combine(Config.GetConfPathAppRoot(), "firmware-depedencies.json"));
		// Dictionary: platform: { version, firmware files }
		private Dictionary<FirmwarePlatform, SortedList<System.Version, List<Firmware>>> m_firmwareByPlatform = new Dictionary<FirmwarePlatform, SortedList<System.Version, List<Firmware>>>();

		/// <summary>
		/// This needs 3 or 4 numeric parts separated by '.', '_' or '-', with a first part of 1–2
		/// digits that is not preceded by another digit. For example, "6_60_0065" gives
		/// "6.60.0065".
		/// </summary>
		private static Regex versionRegex = new Regex(@"(?<!\d)(\d{1,2}([._-]\d{1,4}){2,3})", RegexOptions.Compiled);

		private enum ExcludeReason
		{
			None = 0,
			LowerThanCurrent = 1,
			LowerThanMinimum = 2
		}
	}

	internal class Message
	{
		public string Short { get; set; }

		public string ToolTip { get; set; }

		public Message()
		{
			Short = string.Empty;
			ToolTip = string.Empty;
		}
	}

	internal class Firmware
	{
		private Header m_header;

		public string Path { get; private set; }

		public bool HasHeader
		{
			get { return m_header != null; }
		}

		/// <summary>
		/// A header with a valid offset and length selects that section of the file. Otherwise the
		/// whole file is used, marked by -1.
		/// </summary>
		public TargetFile TargetFile
		{
			get
			{
				if (m_header != null && m_header.StartPosition >= 0 && m_header.LengthWithHeader > 0)
				{
				  return new TargetFile(Path, m_header.Version, m_header.Platform, m_header.StartPosition, m_header.LengthWithHeader);
				}
				else
				{
					return new TargetFile(Path, -1, 0);
				}
			}
		}

		public Firmware(string path, Header header)
		{
			Path = path;
			m_header = header;
		}

		public bool IsSuitableFor(uint productId, uint variantId)
		{
			// An image without a header places no product restriction.
			if (m_header == null)
			{
				return true;
			}
			return m_header.IsSuitableFor(productId, variantId);
		}

		/// <summary>
		/// The same path, compared case-insensitively, with the same header offset and length means
		/// the same image. Two headerless entries on one path are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is Firmware))
			{
				return false;
			}
			Firmware another = (Firmware)obj;
			if (!string.Equals(Path, another.Path, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			if (m_header == null && another.m_header == null)
			{
				return true;
			}
			if (m_header == null || another.m_header == null)
			{
				return false;
			}
			return m_header.StartPosition == another.m_header.StartPosition && m_header.LengthWithHeader == another.m_header.LengthWithHeader;
		}

		/// <summary>
		/// Only the path and start position are hashed, which stays consistent with Equals, since
		/// equal objects share both.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 23 + (Path?.ToLowerInvariant().GetHashCode() ?? 0);
			hash = hash * 23 + (m_header?.StartPosition.GetHashCode() ?? 0);
			return hash;
		}
	}
}
